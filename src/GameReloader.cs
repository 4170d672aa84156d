/// <summary>
/// Keeps a scenario and two army names in static fields until they are read back or cleared;
/// SetReloadTarget can also call GameRoot.ExitGame at once.
/// </summary>
public static class GameReloader
{

	private static string scenario;	
	private static string armyA;
	private static string armyB;
	
	public static void SetReloadTarget(string scenario, string armyA, string armyB, bool autoReload = false) {
		GameReloader.scenario = scenario;
		GameReloader.armyA = armyA;
		GameReloader.armyB = armyB;
		
		if (autoReload)
			GameRoot.ExitGame();
	}
	
	public static void ClearReloadTarget() {
		armyB = null;
		armyA = null;
		scenario = null;
	}
	
	/// <summary>
	/// True only when all three values are non-null and non-empty, so ClearReloadTarget makes it
	/// false.
	/// </summary>
	public static bool NeedsReload {
		get {
			return !string.IsNullOrEmpty(scenario) && !string.IsNullOrEmpty(armyA) && !string.IsNullOrEmpty(armyB);
		}
	}
	
	public static string Scenario {
		get {
			return scenario;
		}
	}
	
	public static string ArmyA {
		get {
			return armyA;
		}
	}
	
	public static string ArmyB {
		get {
			return armyB;
		}
	}
	
}
