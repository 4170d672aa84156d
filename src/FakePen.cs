/// <summary>
/// The pen that the game drives itself when no device is attached: screen controls send its codes
/// through OIDManager.ForceOIDCode and its buttons as ButtonMessages under this device name.
/// </summary>
public static class FakePen
{
	public const string FAKE_PEN_DEVICE_NAME = "FAKE_STYLUS";

	/// <summary>
	/// The pen's button events, numbered as the buttons that ButtonMessage reads: confirm is the
	/// pen lifted after a tap, 2 is cancel (the overview closes with it) and 3 deep dive (the one
	/// button GameModel forwards while held).
	/// </summary>
	public enum EventID
	{
		BUTTON_PEN_UP = 1,
		BUTTON_GUI_CANCEL = 2,
		BUTTON_DEEP_DIVE = 3,
	}
}
