using GolemArcana;

/// <summary>
/// Sent when an army's battle state changes (for example when it is destroyed or conquered).
/// </summary>
public class UIArmyBattleStateChangedMessage : UIMessage
{
	public Army AffectedArmy { get; private set; }

	public UIArmyBattleStateChangedMessage(Army affectedArmy) : base()
	{
		MessageName = "UIArmyBattleStateChangedMessage";
		AffectedArmy = affectedArmy;
	}
}
