/// <summary>
/// The QR stream channels: each kind of transfer is written and read on its own channel, so a code
/// of one kind is refused where another is expected (QRCodeStreamReader.READ_STATUS.WRONG_CHANNEL).
/// </summary>
public static class QRCODE_READER_MODE
{
	/// <summary>
	/// A finished game's result, scanned by the event host.
	/// </summary>
	public const int SCANNING_GAME_RESULT_CODE = 1;

	/// <summary>
	/// An event, scanned by a participant.
	/// </summary>
	public const int SCANNING_EVENT_CODE = 2;

	/// <summary>
	/// A host's invitation to a player position (QRCodeScenarioInvite).
	/// </summary>
	public const int SCANNING_GAME_CODE = 3;

	/// <summary>
	/// The invited player's answer, scanned back by the host (QRCodeScenarioJoin).
	/// </summary>
	public const int SCANNING_PLAYER_CODE = 4;
}
