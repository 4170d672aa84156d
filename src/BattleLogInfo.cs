using GolemArcana;

/// <summary>
/// One line of the battle log: who acted, where, and the text shown for it.
/// </summary>
public class BattleLogInfo
{
	public Golem ActiveGolem;
	public string ActivePlayer;
	public Region Region;
	public string summary;
}
