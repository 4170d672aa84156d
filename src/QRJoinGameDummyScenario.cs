using GolemArcana;

/// <summary>
/// The stand-in scenario of a game joined through a QR invite (ServerManager.QR_JOIN_SCENARIONAME):
/// the joining device doesn't play the host's scenario itself, and its lobby lets one account take
/// more than one position. It holds the positions up to the invited one, read from the invite that
/// the join stored (ServerManager.ReadQRInviteData); the host checks the army against its own rules.
/// </summary>
public class QRJoinGameDummyScenario : Scenario
{
	public QRCodeScenarioInvite Invitation { get; private set; }

	public QRJoinGameDummyScenario()
	{
		Invitation = QRCodeScenarioInvite.CreateFromCompactData(ServerManager.ReadQRInviteData());
		scenarioID = ServerManager.QR_JOIN_SCENARIONAME;
		numberOfArmies = Invitation.PlayerPosition + 1;
		for (int i = 0; i < numberOfArmies; i++)
		{
			ArmyMakeupRule rule = new ArmyMakeupRule(i);
			rule.maxBuildPoints = int.MaxValue;
			armyMakeupRules[i] = rule;
		}
	}
}
