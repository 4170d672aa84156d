/// <summary>
/// The stand-in scenario of a game joined through a QR invite (ServerManager.QR_JOIN_SCENARIONAME):
/// the joining device doesn't play the host's scenario itself, and its lobby lets one account take
/// more than one position.
/// </summary>
public class QRJoinGameDummyScenario : Scenario
{
}
