/*
 * Popup that reads a name, an army point value and a player count from its inputs, asks the map
 * builder to start a new scenario with them and then pools itself. While it is open, it passes
 * render updates on at a raised depth and consumes every other message.
 */
using System;
using GolemArcana;

/// <summary>
/// Provides all of the UI control functions for creating a NEW scenario from scratch, including its name, army point value and number of players.
/// </summary>
public class MapBuilderNewScenarioPopupModuleV7 : MapBuilderPopupModuleV7
{
	[UnityEngine.SerializeField]
	private UIInput scenarioNameInput = null;

	[UnityEngine.SerializeField]
	private UIPopupList scenarioAPVDropdown = null;

	[UnityEngine.SerializeField]
	private UIPopupList scenarioNumberOfPlayersDropdown = null;

	/// <summary>
	/// path to prefab for use with <see cref="UIModule.GetModuleByType{T}(string)" />.
	/// </summary>
	private const string prefabName = "UIPrefabs/MapBuilderNewScenarioPopupModuleV7";

	public static MapBuilderNewScenarioPopupModuleV7 CreateMe()
	{
		MapBuilderNewScenarioPopupModuleV7 ret = UIModule.GetModuleByType<MapBuilderNewScenarioPopupModuleV7>(prefabName);
		return ret;
	}

	public void OnConfirmClicked()
	{
		string newScenarioName = "New Scenario";
		if (!string.IsNullOrEmpty(scenarioNameInput.value))
		{ 
			newScenarioName = scenarioNameInput.value;
		}

		// An empty dropdown is set to "0" and so parses as 0. For example, "500" and "2" lead to
		// NewScenario(name, 2, 500). Convert.ToInt32 throws on text that is not a number.
		if (string.IsNullOrEmpty(scenarioAPVDropdown.value))
		{
			scenarioAPVDropdown.value = "0";
		}
		int apv = Convert.ToInt32(scenarioAPVDropdown.value);

		if (string.IsNullOrEmpty(scenarioNumberOfPlayersDropdown.value))
		{
			scenarioNumberOfPlayersDropdown.value = "0";
		}
		int numberOfArmies = Convert.ToInt32(scenarioNumberOfPlayersDropdown.value);

        MapBuilderModuleV7.MapBuilder.NewScenario(newScenarioName, numberOfArmies, apv);
		Pool();
	}

	public void OnCancelClicked()
	{
		Pool();
	}

	public override void HandleMessage(UIMessage coreMessage)
	{
		if (!coreMessage.Consumed)
		{
			if (coreMessage is UIRenderUpdateMessage)
			{
				UIRenderUpdateMessage renderMessage = coreMessage as UIRenderUpdateMessage;
				if (renderMessage != null)
				{
					int depth = renderMessage.GetModuleDepth();
					renderMessage.SetModuleDepth(depth + 100);
				}
			}

			// Render updates stay unconsumed so they keep propagating, with depth 5 becoming 105
			// so the popup draws above the builder; any other message is marked consumed before
			// the base handler sees it.
			coreMessage.Consumed = (!(coreMessage is UIRenderUpdateMessage));
		}

		base.HandleMessage(coreMessage);
	}

	protected override void OnPooled()
	{
		base.OnPooled();
	}
}
