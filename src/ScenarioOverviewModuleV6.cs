/*
 * Fullscreen screen that lists, per shown army, its player widget, victory points, name and
 * objectives, plus the scenario's name and description. CreateMe marks the module fullscreen, and
 * Refresh runs each time the module turns visible, looking the game root and model up again. While
 * the screen shows, the HUD module is hidden and the map background is shown; OnSleep shows the
 * HUD again and, once the game has started, hides the loading background.
 */
using System;
using System.Collections.Generic;
using GolemArcana;
using UnityEngine;

public class ScenarioOverviewModuleV6 : UIModule
{
	private static readonly string prefabName = "UIPrefabs/ScenarioOverviewModuleV6";

	[SerializeField]
	private PlayerInfoWidgetAnchorV6[] playerAnchors;

	[SerializeField]
	private UILabel scenarioLabel;

	[SerializeField]
	private UILabel scenarioNameLabel;

	[SerializeField]
	private UILabel[] vpLabels;

	[SerializeField]
	private UILabel scenarioDescriptionLabel;

	[SerializeField]
	private UILabel[] armyLabels;

	[SerializeField]
	private UILabel[] playerLabels;

	[SerializeField]
	private UILabel[] objectivesLabels;

	[SerializeField]
	private UILabel[] objectivesListLabels;

	private GameRoot gameRoot;

	private GameModel gameModel;

	public static ScenarioOverviewModuleV6 CreateMe()
	{
		ScenarioOverviewModuleV6 moduleByType = UIModule.GetModuleByType<ScenarioOverviewModuleV6>(prefabName);
		moduleByType.Initialize();
		return moduleByType;
	}

	private void Initialize()
	{
		isFullscreen = true;
	}

	protected override void HandleVisibility()
	{
		bool changed = SetRepresentationActive(Visible);
		if (changed && Visible)
		{
			Refresh();
		}
		if (changed && representationOn)
		{
			StartCoroutine(HandleVisibilityTriggers());
		}
	}

	public override void OnSleep()
	{
		if (gameRoot != null)
		{
			gameRoot.GetHudScreenBranch().HUDModule.Hidden = false;
		}
		// The loading background is hidden only once the game has started.
		if (gameModel != null && gameModel.GameStarted)
		{
			BackgroundManager.HideLoadingBackground();
		}
	}

	private void Refresh()
	{
		gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
		gameModel = gameRoot.GetGameModel();
		if (gameRoot != null)
		{
			// Hidden here and shown again in OnSleep.
			gameRoot.GetHudScreenBranch().HUDModule.Hidden = true;
		}
		Scenario activeScenario = gameModel.activeScenario;
		List<Army> armies = gameModel.Armies;
		int slot = 0;
		int i = 0;
		// slot counts shown armies and indexes the label arrays; armies past the last anchor are
		// dropped, and the label arrays are indexed by slot so they need at least as many entries
		// as playerAnchors.
		for (int count = armies.Count; i < count; i++)
		{
			if (slot >= playerAnchors.Length)
			{
				break;
			}
			Army army = armies[i];
			if (army == gameModel.WorldArmy)
			{
				continue;
			}
			PlayerInfoWidgetAnchorV6 playerInfoWidgetAnchorV = playerAnchors[slot];
			if (!playerInfoWidgetAnchorV.ObjectCreated)
			{
				playerInfoWidgetAnchorV.CreateObject();
			}
			playerInfoWidgetAnchorV.Widget.SetData(army);
			vpLabels[slot].text = army.VictoryPoints.ToString();
			armyLabels[slot].text = Localize.Strings.T("ARMY");
			playerLabels[slot].text = army.ArmyName;
			objectivesLabels[slot].text = Localize.Strings.T("OBJECTIVES");
			string descriptions = string.Empty;
			// Objectives are looked up by the army's player number, not by display slot, since the
			// world army is skipped; an army with no rule shows an empty list.
			if (activeScenario.victoryPointRules.ContainsKey(army.PlayerNumber))
			{
				// Each description becomes a dash line, e.g. Hold A and Hold B build "- Hold A\n-
				// Hold B\n", and the trim below drops the last newline.
				VictoryPointRule victoryPointRule = activeScenario.victoryPointRules[army.PlayerNumber];
				for (int j = 0; j < victoryPointRule.descriptions.Length; j++)
				{
					descriptions += string.Format("- {0}\n", victoryPointRule.descriptions[j]);
				}
			}
			descriptions = descriptions.TrimEnd('\n');
			objectivesListLabels[slot].text = descriptions;
			slot++;
		}
		scenarioLabel.text = Localize.Strings.T("SCENARIO");
		// The scenario's name and description are used as localization keys.
		scenarioNameLabel.text = Localize.Strings.T(activeScenario.uiRep.name);
		scenarioDescriptionLabel.text = Localize.Strings.T(activeScenario.uiRep.description);
		BackgroundManager.ShowMapBackground();
	}
}
