/// <summary>
/// Names the QR stream channels for the player, as the code printed on the other device calls it.
/// </summary>
public static class QRStreamChannelHelper
{
	public static string GetChannelName(int channel)
	{
		switch (channel)
		{
			case QRCODE_READER_MODE.SCANNING_GAME_RESULT_CODE:
				return Localize.Strings.T("GAME RESULT");
			case QRCODE_READER_MODE.SCANNING_EVENT_CODE:
				return Localize.Strings.T("EVENT");
			case QRCODE_READER_MODE.SCANNING_GAME_CODE:
				return Localize.Strings.T("GAME");
			case QRCODE_READER_MODE.SCANNING_PLAYER_CODE:
				return Localize.Strings.T("PLAYER");
			default:
				return Localize.Strings.T("UNKNOWN");
		}
	}
}
