using System;
using GolemArcana;

/// <summary>
/// An invited player's answer to a QRCodeScenarioInvite, scanned back by the host on the player
/// channel: who takes the position, and the army they bring if any.
/// </summary>
public class QRCodeScenarioJoin
{
	private const string COMPACT_TAG = "J";
	private const char SEPARATOR = '|';

	public int PlayerPosition { get; private set; }
	public string PlayerID { get; private set; }
	public string PlayerName { get; private set; }
	public ArmyMakeup? OptionalArmyMakeup { get; private set; }

	private QRCodeScenarioJoin()
	{
	}

	/// <summary>
	/// The answer for the invited position, as FromCompactData reads it: who takes it and the army
	/// they bring.
	/// </summary>
	public static string ToCompactData(int playerPosition, string playerID, string playerName, ArmyMakeup army)
	{
		return string.Join(SEPARATOR.ToString(), COMPACT_TAG, playerPosition.ToString(), Uri.EscapeDataString(playerID), Uri.EscapeDataString(playerName), army.ToCompactData());
	}

	/// <summary>
	/// Reads "J|position|player id|player name|army": id and name are escaped, and the army is the
	/// ArmyMakeup's own compact data, empty when the player brings none. Null for data that is not
	/// a join, or whose army does not read back.
	/// </summary>
	public static QRCodeScenarioJoin FromCompactData(string data)
	{
		if (string.IsNullOrEmpty(data))
		{
			return null;
		}

		string[] parts = data.Split(new char[] { SEPARATOR }, 5);
		int playerPosition;
		if (parts.Length != 5 || parts[0] != COMPACT_TAG || !int.TryParse(parts[1], out playerPosition) || playerPosition < 0)
		{
			return null;
		}

		QRCodeScenarioJoin join = new QRCodeScenarioJoin();
		join.PlayerPosition = playerPosition;
		join.PlayerID = Uri.UnescapeDataString(parts[2]);
		join.PlayerName = Uri.UnescapeDataString(parts[3]);

		if (parts[4].Length > 0)
		{
			ArmyMakeup makeup = ArmyMakeup.CreateFromCompactData(parts[4]);
			if (!makeup.Valid)
			{
				return null;
			}
			join.OptionalArmyMakeup = makeup;
		}

		return join;
	}
}
