using System;

/// <summary>
/// A host's invitation to one player position of its scenario, handed over as a QR code on the
/// game channel. The invited player answers with a QRCodeScenarioJoin under the same security code.
/// </summary>
public class QRCodeScenarioInvite
{
	private const string COMPACT_TAG = "I";
	private const char SEPARATOR = '|';

	private string scenarioID;
	private string securityCode;

	public int PlayerPosition { get; private set; }

	/// <summary>
	/// The code the invited player's answer is written under.
	/// </summary>
	public string SecurityCode { get { return securityCode; } }

	public QRCodeScenarioInvite(Scenario activeScenario, int playerPosition, string securityCode)
		: this(activeScenario.scenarioID, playerPosition, securityCode)
	{
	}

	private QRCodeScenarioInvite(string scenarioID, int playerPosition, string securityCode)
	{
		this.scenarioID = scenarioID != null ? scenarioID : string.Empty;
		this.securityCode = securityCode != null ? securityCode : string.Empty;
		PlayerPosition = playerPosition;
	}

	/// <summary>
	/// The invite as one line, e.g. "I|Scenario01|2|K7Q": the scenario and the code are escaped, so
	/// they hold no separator.
	/// </summary>
	public string ToCompactData()
	{
		return string.Join(SEPARATOR.ToString(), COMPACT_TAG, Uri.EscapeDataString(scenarioID), PlayerPosition.ToString(), Uri.EscapeDataString(securityCode));
	}

	/// <summary>
	/// The invite that ToCompactData wrote, or null for data that is not one.
	/// </summary>
	public static QRCodeScenarioInvite CreateFromCompactData(string data)
	{
		if (string.IsNullOrEmpty(data))
		{
			return null;
		}

		string[] parts = data.Split(SEPARATOR);
		int playerPosition;
		if (parts.Length != 4 || parts[0] != COMPACT_TAG || !int.TryParse(parts[2], out playerPosition) || playerPosition < 0)
		{
			return null;
		}

		return new QRCodeScenarioInvite(Uri.UnescapeDataString(parts[1]), playerPosition, Uri.UnescapeDataString(parts[3]));
	}
}
