using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GolemArcana;

/// <summary>
/// A playable scenario: its map, deployment, victory and mana rules, and its scripted triggers.
/// The public fields are the keys of the scenario JSON that JSONInterpreter_Scenario reads and
/// JSONSerializer_Scenario writes.
/// </summary>
[Serializable]
public class Scenario
{
	/// <summary>
	/// The scenario lists of the scenario screen, in tab order.
	/// </summary>
	public enum ListType
	{
		LIST_TUTORIAL,
		LIST_STORY,
		LIST_MULTIPLAYER,
		LIST_OBJECTIVE,
		LIST_MY
	}

	private static ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger("Scenario");

	public UIRep uiRep;
	public DevelopmentState developmentState;
	public string scenarioID = string.Empty;
	public ScenarioType scenarioType;
	public string features;
	public string tags = string.Empty;
	public bool allowManualDiceEntry;
	public bool isTutorial;
	public bool allowScreenTaps;
	public bool isUserScenario;
	public int roundLimit = -1;
	public int numberOfArmies = 2;
	public DeploymentType deploymentType = DeploymentType.DeploymentType_AllOn;
	public int deploymentRoundLimit = -1;
	public DeploymentOrder deploymentOrder = DeploymentOrder.DeploymentOrder_PlayerOrder;
	public Dictionary<int, VictoryPointRule> victoryPointRules = new Dictionary<int, VictoryPointRule>();
	public Dictionary<int, ArmyManaRule> armyManaRules = new Dictionary<int, ArmyManaRule>();
	public Dictionary<int, ArmyMakeupRule> armyMakeupRules = new Dictionary<int, ArmyMakeupRule>();
	public Dictionary<int, ArmyMakeup> prebuiltArmies = new Dictionary<int, ArmyMakeup>();
	public TileInstance[] requiredMapTiles = new TileInstance[0];
	public DeploymentLocation[] deploymentLocations = new DeploymentLocation[0];
	public DeploymentLocation[] artifactLocations = new DeploymentLocation[0];
	public CaptureZone[] captureLocations = new CaptureZone[0];
	public ManaDistributionRule[] manaDistributionRules = new ManaDistributionRule[0];
	public string[] eventUnlockCodes = new string[0];
	public MapReference mapLayout;

	public Dictionary<StatusEffectEvent, List<ScenarioTrigger>> scenarioTriggers = new Dictionary<StatusEffectEvent, List<ScenarioTrigger>>();
	public Dictionary<string, ScenarioTrigger> namedScenarioTriggers = new Dictionary<string, ScenarioTrigger>();
	public List<ScenarioTrigger> allScenarioTriggers = new List<ScenarioTrigger>();
	/// <summary>The triggers running now, innermost on top.</summary>
	[NonSerialized]
	public Stack<ScenarioTrigger> activeTriggers = new Stack<ScenarioTrigger>();
	[NonSerialized]
	public GameModel activeModel;

	[NonSerialized]
	private bool isReady;

	public string ScenarioName { get { return uiRep.name; } }
	public bool AllowScreenTaps { get { return allowScreenTaps; } }

	/// <summary>True once the scenario's data has been read.</summary>
	public bool IsReady { get { return isReady; } }

	/// <summary>
	/// Starts loading the shipped scenario of that id; IsReady turns true once it is read.
	/// </summary>
	public static Scenario LoadScenario(string scenarioID, GameModel model)
	{
		Scenario scenario = new Scenario();
		scenario.scenarioID = scenarioID;
		ContentManager content = LazySingletonBehavior<ContentManager>.Instance;
		string url = content.GetJSONDataFileByName(scenarioID);
		if (string.IsNullOrEmpty(url))
		{
			log.Error("No scenario file for " + scenarioID);
			return scenario;
		}
		content.LoadContentAsync(url, (string loadedUrl, byte[] bytes) =>
		{
			scenario.LoadJSONFromFile(loadedUrl, bytes, model);
		}, (string failedUrl, string error) =>
		{
			log.Error("Could not load scenario " + failedUrl + ": " + error);
		}, true);
		return scenario;
	}

	/// <summary>
	/// Reads the scenario from the bytes of its JSON file. Triggers are built only when a model is
	/// given, since they need its action environment.
	/// </summary>
	public void LoadJSONFromFile(string url, byte[] bytes, GameModel model = null)
	{
		if (bytes == null)
		{
			log.Error("Scenario file " + url + " has no data");
			return;
		}
		Hashtable json = (Hashtable)fastJSON.JSON.Parse(Encoding.UTF8.GetString(bytes));
		JSONInterpreter_Scenario.InterpretScenario(json, this, model);
		isReady = true;
	}

	public ArmyMakeupRule GetArmyMakeupRule(int armyIndex)
	{
		ArmyMakeupRule rule;
		if (!armyMakeupRules.TryGetValue(armyIndex, out rule))
		{
			rule = new ArmyMakeupRule(armyIndex);
		}
		return rule;
	}

	public ArmyManaRule GetArmyManaRule(int armyIndex)
	{
		ArmyManaRule rule;
		if (!armyManaRules.TryGetValue(armyIndex, out rule))
		{
			rule = JSONInterpreter_Scenario.InterpretArmyManaRule(new Hashtable());
			rule.applicableArmyIdx = armyIndex;
		}
		return rule;
	}

	public VictoryPointRule GetVictoryPointRule(int armyIndex)
	{
		VictoryPointRule rule;
		if (!victoryPointRules.TryGetValue(armyIndex, out rule))
		{
			rule = JSONInterpreter_Scenario.InterpretVictoryPointRule(new Hashtable());
			rule.applicableArmyIdx = armyIndex;
		}
		return rule;
	}

	public VictoryPointRule GetVictoryPointRule(Army army)
	{
		return GetVictoryPointRule(army.PlayerNumber);
	}

	public int GetVictoryPointLimit(Army army)
	{
		return GetVictoryPointRule(army).victoryPointLimit;
	}

	/// <summary>
	/// The triggers for an event, the first listed on top. With resetFired each one is re-armed
	/// first, so it can fire again on this occurrence of the event.
	/// </summary>
	public Stack<ScenarioTrigger> GetTriggersForEvent(StatusEffectEvent triggeringEvent, bool resetFired = true)
	{
		Stack<ScenarioTrigger> stack = new Stack<ScenarioTrigger>();
		List<ScenarioTrigger> triggers;
		if (scenarioTriggers.TryGetValue(triggeringEvent, out triggers))
		{
			for (int i = triggers.Count - 1; i >= 0; i--)
			{
				if (resetFired)
				{
					triggers[i].ResetFiredFlag();
				}
				stack.Push(triggers[i]);
			}
		}
		return stack;
	}

	/// <summary>
	/// The ability-complete triggers that match the kind of participant that used the ability.
	/// </summary>
	public Stack<ScenarioTrigger> GetAbilityCompleteTriggersForParticipant(ICombatParticipant owner)
	{
		StatusEffectEvent triggeringEvent;
		if (owner is Golem)
		{
			triggeringEvent = StatusEffectEvent.StatusEffectEvent_OnGolemAbilityComplete;
		}
		else if (owner is Knight)
		{
			triggeringEvent = StatusEffectEvent.StatusEffectEvent_OnKnightAbilityComplete;
		}
		else if (owner is Relic)
		{
			triggeringEvent = StatusEffectEvent.StatusEffectEvent_OnRelicAbilityComplete;
		}
		else if (owner is AncientOne)
		{
			triggeringEvent = StatusEffectEvent.StatusEffectEvent_OnAncientOneAbilityComplete;
		}
		else
		{
			return new Stack<ScenarioTrigger>();
		}
		return GetTriggersForEvent(triggeringEvent, false);
	}

	public ScenarioTrigger GetTriggerByName(string triggerName)
	{
		ScenarioTrigger trigger = null;
		if (triggerName != null && !namedScenarioTriggers.TryGetValue(triggerName, out trigger))
		{
			log.Warn("No scenario trigger named " + triggerName);
		}
		return trigger;
	}

	/// <summary>
	/// Takes the finished trigger off the running stack, if any is running.
	/// </summary>
	public void TryPopTrigger()
	{
		if (activeTriggers.Count > 0)
		{
			activeTriggers.Pop();
		}
	}

	/// <summary>
	/// True when the relic is one the scenario places as an artifact.
	/// </summary>
	public bool CheckIfRelicIsArtifact(Relic relic)
	{
		if (relic == null || artifactLocations == null)
		{
			return false;
		}
		for (int i = 0; i < artifactLocations.Length; i++)
		{
			if (!string.IsNullOrEmpty(artifactLocations[i].relatedData) && artifactLocations[i].relatedData == relic.FigureNumber)
			{
				return true;
			}
		}
		return false;
	}
}
