/*
 * Edits a scenario's settings and per-army rules through one tab of the map builder options tray.
 * SetData loads scenario values into eight-slot local arrays indexed by army. TabSelected pushes
 * one slot into the shared widgets, and ApplyLocalData pulls widget state back into the selected
 * slot, or into every active slot when ALL is chosen, so it must run before the selection changes.
 * Hiding the tab calls ApplyChanges, which rebuilds the scenario's victory point, mana and makeup
 * rules for each army from those arrays. The skipApplyLocal flag keeps freshly loaded arrays from
 * being overwritten by stale widgets until the player count callback first runs.
 */
using GolemArcana;
using NGettext;
using System.Collections.Generic;
using System;
using UnityEngine;

public class MapBuilderScenarioDataTabModuleV7 : MapBuilderTabModuleV7
{
	// Every UI Widget in this Module!

	// SCENARIO OPTIONS
	[SerializeField] UIInput scenarioNameInput;
	[SerializeField] UIPopupList APVDropdown;
	[SerializeField] UIPopupList numberOfPlayersDropdown;
	[SerializeField] UIButton roundLimitButton;
	[SerializeField] GameObject roundLimitCheckedIcon;
	[SerializeField] GameObject roundLimitUncheckedIcon;
	[SerializeField] UIPopupList roundLimitDropdown;

	/// <summary>
	/// True when the scenario has a round limit; ApplyChanges writes -1 as the limit when this is
	/// false.
	/// </summary>
	private bool roundLimitUsed;

	// PER-PLAYER OPTIONS
	[SerializeField] Transform PlayerTabOffset;
	[SerializeField] UIButton[] PlayerTabButtons;
	[SerializeField] GameObject[] PlayerTabObjects;
	[SerializeField] UISprite[] PlayerTabBackgrounds;
	[SerializeField] UISprite[] PlayerTabFrames;
	[SerializeField] UILabel[] PlayerTabLabels;
	[SerializeField] UIButton AllButton;
	[SerializeField] UISprite AllButtonBackground;
	[SerializeField] UISprite AllButtonFrame;
	[SerializeField] UILabel AllButtonLabel;
	[SerializeField] UISprite OuterTabFrame;

	/// <summary>
	/// When true, ApplyLocalData copies the widget values into every active army instead of only
	/// selectedTab, and no player tab is highlighted.
	/// </summary>
	private bool allSelected;

	/// <summary>
	/// Indexed by player count minus two, so counts 2 through 8 use entries 0 through 6; counts of
	/// 0 or 1 leave the tab bar where it is.
	/// </summary>
	[SerializeField] Vector3[] TabOffsetPositions;

	// Victory conditions
	[SerializeField] UIButton LastGolemStandingRadioButton;
	[SerializeField] UIButton VPTotalRadioButton;
	[SerializeField] GameObject LastGolemStandingSelectedIcon;
	[SerializeField] UIWidget VPTotalWidget;
	[SerializeField] GameObject VPTotalSelectedIcon;
	[SerializeField] UIInput VPToWinInput;

	// Alliances
	[SerializeField] UIButton[] AllianceButtons;
	[SerializeField] GameObject[] allianceButtonObjects;
	[SerializeField] GameObject[] allianceSelectedIcons;
	[SerializeField] UISprite[] allianceButtonBackgrounds;
	[SerializeField] UISprite[] allianceButtonFrames;

	// "Get VP for..."
	[SerializeField] GameObject VPEarningDisabledOverlay;

	// DESTROYED GOLEMS
	[SerializeField] UIButton golemKillsButton;
	[SerializeField] UIWidget GolemKillsWidget;
	[SerializeField] GameObject golemKillsCheckedIcon;
	[SerializeField] GameObject golemKillsUncheckedIcon;

	[SerializeField] UIInput warspriteVPInput;
	[SerializeField] UIInput ogreVPInput;
	[SerializeField] UIInput titanVPInput;
	[SerializeField] UIInput colossusVPInput;

	[SerializeField] UIButton zoneControlButton;
	[SerializeField] GameObject zoneControlCheckedIcon;
	[SerializeField] GameObject zoneControlUncheckedIcon;

	/// <summary>
	/// Stays -1 until a tab has been chosen; ApplyLocalData does nothing while it is negative.
	/// </summary>
	private int selectedTab = - 1;

	// LOCAL DATA
	// Scenario
	private Scenario scenario;
	private int numberOfPlayers;

	// Per-Player
	private bool[] isLastManStanding = new bool[8];
	private int[] VPToWin = new int[8];
	/// <summary>
	/// Bit i set means alliance box i is ticked for the army in this slot; for example 5 (binary
	/// 101) ticks boxes 0 and 2.
	/// </summary>
	private int[] allianceBitfield = new int[8];
	private bool[] VPBasedOnGolemKills = new bool[8];
	private int[] warspriteVP = new int[8];
	private int[] ogreVP = new int[8];
	private int[] titanVP = new int[8];
	private int[] colossusVP = new int[8];
	private bool[] VPBasedOnZoneControl = new bool[8];

	// "other stuff"
	private List<string> activeRoundLimitOptions = new List<string> {"5", "10", "15", "20", "25", "30"};
	private List<string> inactiveRoundLimitOptions = new List<string> {"--"};

	/// <summary>
	/// Set by SetData and cleared only by OnNumberOfPlayersDropdownSelectionChanged; while set,
	/// ApplyLocalData returns early so widgets left from an earlier state cannot overwrite the
	/// values just loaded.
	/// </summary>
	private bool skipApplyLocal;

	// Hooking into the GameObject "factory"
	private static readonly string prefabName = "UIPrefabs/MapBuilderScenarioDataTabModuleV7";
	public static new MapBuilderScenarioDataTabModuleV7 CreateMe (MapBuilderOptionsTrayV7 parentTray) {
		MapBuilderScenarioDataTabModuleV7 module = UIModule.GetModuleByType<MapBuilderScenarioDataTabModuleV7> (prefabName);
		module.parentTray = parentTray;
		return module;
	}

	// Obviously this method sets all of the UI Widgets to their base state.
	public void SetData (Scenario scenario) {
		skipApplyLocal = true;
		this.scenario = scenario;

		// The build point dropdown shows only army 0's maximum; ApplyChanges later gives this same
		// value to every army.
		GolemArcana.ArmyMakeupRule armyMakeupRule = scenario.GetArmyMakeupRule(0);

		// SCENARIO OPTIONS
		scenarioNameInput.value = Localize.Strings.T(scenario.uiRep.name);
		APVDropdown.value = armyMakeupRule.maxBuildPoints.ToString();

		int limit = scenario.roundLimit;
		// A limit of 0 or below means no limit: the dropdown then shows "--" and offers only that
		// option.
		roundLimitUsed = (limit > 0);
		roundLimitDropdown.value = (limit > 0) ? limit.ToString() : "--";
		roundLimitDropdown.items = roundLimitUsed
			? activeRoundLimitOptions
			: inactiveRoundLimitOptions;
		roundLimitCheckedIcon.SetActive(roundLimitUsed);

		// PER-PLAYER OPTIONS
		for (int i = 0; i < 8; i++) {
			ResetLocalData(i);
		}

		this.numberOfPlayers = scenario.numberOfArmies;
		numberOfPlayersDropdown.value = numberOfPlayers.ToString();
	}

	public void ResetLocalData (int idx) {
		GolemArcana.ArmyMakeupRule armyMakeupRule = scenario.GetArmyMakeupRule(idx);
		GolemArcana.VictoryPointRule victoryPointRule = scenario.GetVictoryPointRule(idx);
		// Any positive last-army-standing bonus marks the slot as last golem standing;
		// ApplyChanges writes that mode back with a bonus of 5.
		isLastManStanding[idx] = (victoryPointRule.lastArmyStandingBonus > 0);
		VPToWin[idx] = victoryPointRule.victoryPointLimit;
		allianceBitfield[idx] = armyMakeupRule.alliances;
		// Golem-kill scoring counts as on when any of the four destruction values is positive,
		// e.g. 0, 0, 3, 0 turns it on.
		VPBasedOnGolemKills[idx] =
			victoryPointRule.warspriteDestructionVP > 0 ||
			victoryPointRule.ogreDestructionVP > 0 ||
			victoryPointRule.titanDestructionVP > 0 ||
			victoryPointRule.colossusDestructionVP > 0;
		warspriteVP[idx] = victoryPointRule.warspriteDestructionVP;
		ogreVP[idx] = victoryPointRule.ogreDestructionVP;
		titanVP[idx] = victoryPointRule.titanDestructionVP;
		colossusVP[idx] = victoryPointRule.colossusDestructionVP;
		// Zone control is not read from the rules; TabSelected recomputes it from the map's
		// control zones each time a tab is shown.
		VPBasedOnZoneControl[idx] = false; // For now...
	}

	public override void SetOnscreen (bool value) {
		// Captured before calling the base so it reflects the state prior to this call.
		bool visibilityChanged = (value != IsOnScreen);
		base.SetOnscreen (value);

		// Show or hide all UI Handles in scene.
		(MapBuilderModuleV7.MapBuilder.MapModule).SetTileControlsVisible(!IsOnScreen);

		// The title bar's own name input is disabled while this tab is shown, so the name is
		// edited only here; on hide ApplyChanges passes it back through SetTitle.
		if (visibilityChanged) {
			(MapBuilderModuleV7.MapBuilder.TitleBar.scenarioNameInput).enabled = !IsOnScreen;
		}

		if (visibilityChanged) {
			// On show, the title bar's name is copied in, then the current widgets are saved and
			// the selected tab redrawn; on hide every edit is written to the scenario.
			if (IsOnScreen) {
				scenarioNameInput.value = MapBuilderModuleV7.MapBuilder.TitleBar.ScenarioTitle;
				this.ApplyLocalData();
				TabSelected(selectedTab);
			} else {
				this.ApplyChanges();
			}
		}
	}

	public void OnUseRoundLimitClicked () {
		SetRoundLimitUsed(!roundLimitUsed);
	}

	public void SetRoundLimitUsed (bool isUsed) {
		roundLimitUsed = isUsed;
		roundLimitCheckedIcon.SetActive(isUsed);

		// Enabling the limit always starts it at 5 rounds; disabling leaves "--" as the only
		// choice.
		if (isUsed) {
			roundLimitDropdown.value = "5";
			roundLimitDropdown.items = activeRoundLimitOptions;
		} else {
			roundLimitDropdown.value = "--";
			roundLimitDropdown.items = inactiveRoundLimitOptions;
		}
	}

	public void OnNumberOfPlayersDropdownSelectionChanged () {
		// An empty selection is treated as 0 players, which hides every tab and alliance box and
		// leaves the tab bar offset unchanged.
		if (string.IsNullOrEmpty(numberOfPlayersDropdown.value)) {
			numberOfPlayersDropdown.value = "0";
		}
		numberOfPlayers = Convert.ToInt32(numberOfPlayersDropdown.value);
		// numberOfPlayers is updated first because ApplyLocalData and TabSelected loop over it;
		// e.g. dropping from 4 to 3 players means box 3's tick is no longer written into the
		// bitfield.
		RefreshTabs(numberOfPlayers);
		RefreshAllianceBox(numberOfPlayers);
		// We do this to clear out the extra fields.
		ApplyLocalData();
		// Change to the first tab; the only one guaranteed to exist.
		TabSelected(0);
		// Cleared last, so the first call after SetData skips saving widgets and only redraws tab
		// 0 from the loaded arrays.
		skipApplyLocal = false;
	}

	// Refreshes the Tab Bar yb hiding or showing certain tabs based on one param:
	// the current number of players in the game (aka, the number of tabs).s
	public void RefreshTabs (int numberOfActiveTabs) {
		// Character count is shorter if I start at the end; no numbers to consider.
		for (int i = 7; i >= 0; i--) {
			// Tab i stays visible only for i below the count, e.g. 3 players shows tabs 0 to 2.
			PlayerTabObjects[i].SetActive(i < numberOfActiveTabs);
		}

		// Adjust the offset of the tab object.
		if (numberOfActiveTabs > 1 && numberOfActiveTabs <= 8) {
			PlayerTabOffset.localPosition = TabOffsetPositions[numberOfActiveTabs - 2];
		}
	}

	/* UI callbacks next! Not as lame! */
	public void OnTabClicked () {
		// UIButton.current identifies which button raised this shared click callback.
		UIButton button = UIButton.current;

		for (int i = 0; i < numberOfPlayers; i++) {
			// This should only be true once.
			if (PlayerTabButtons[i] == button) {
				// Widget values are saved into the previous selection (every army if ALL was
				// active) before allSelected is cleared and the new tab is drawn.
				ApplyLocalData();
				allSelected = false;
				TabSelected(i);
				return;
			}
		}

		// We have to add this check here because the conditions are different.
		// ALL can only be selected when no others are selected.
		if (!allSelected && AllButton == button) {
			// Only after confirmation are the current widgets saved, ALL switched on and tab 0's
			// values drawn as the starting point for editing all armies; cancelling changes
			// nothing, and clicking ALL while it is already on does nothing.
			Popup popup = Popup.CreateMe (Localize.Strings.T("Override Other Settings"), Localize.Strings.T("Tapping \"ALL\" will overwrite the existing settings for individual Armies."), () => {
				this.ApplyLocalData(); 
				allSelected = true; 
				TabSelected(0); 
			}, () => {
				// Do nothing
			}, Popup.PopupSize.Small, true);
			popup.SetIsFullscreen(false);
			LazySingletonBehavior<UIManager>.Instance.Root.AddChild(popup);
			popup.SetPanelDepth(100);
		}
	}

	public void TabSelected (int tabNumber) {
		// selectedTab must be set first because RefreshAllianceValues below writes into
		// allianceBitfield[selectedTab].
		selectedTab = tabNumber;

		// The very exciting ALL button.
		AllButtonBackground.color = allSelected
			? MapBuilderModuleV7.MAPBUILDER_HIGHLIGHT_BOX_COLOR
			: Color.black;
		AllButtonFrame.color = allSelected
			? MapBuilderModuleV7.MAPBUILDER_HIGHLIGHT_FRAME_COLOR
			: MapBuilderModuleV7.MAPBUILDER_GREY_BORDER_COLOR;
		AllButtonLabel.color = allSelected
			? Color.white
			: MapBuilderModuleV7.MAPBUILDER_GREY_BORDER_COLOR;
		OuterTabFrame.color = allSelected
			? MapBuilderModuleV7.MAPBUILDER_HIGHLIGHT_FRAME_COLOR
			: MapBuilderModuleV7.MAPBUILDER_GREY_BORDER_COLOR;

		// Change the colors of the buttons we support right now.
		for (int i = 0; i < numberOfPlayers; i++) {
			// With ALL active no individual tab is highlighted, not even the one whose values are
			// shown.
			bool isHighlighted = (!allSelected && i == selectedTab);
			PlayerTabBackgrounds[i].color = isHighlighted
				? MapBuilderModuleV7.MAPBUILDER_HIGHLIGHT_BOX_COLOR
				: Color.black;
			PlayerTabFrames[i].color = isHighlighted
				? MapBuilderModuleV7.MAPBUILDER_HIGHLIGHT_FRAME_COLOR
				: MapBuilderModuleV7.MAPBUILDER_GREY_BORDER_COLOR;
		}

		// In last golem standing mode the VP input shows 5 rather than the stored target, and the
		// VP area is dimmed.
		bool mustBeAlone = isLastManStanding[selectedTab];
		LastGolemStandingSelectedIcon.SetActive(mustBeAlone);
		VPTotalSelectedIcon.SetActive(!mustBeAlone);
		VPToWinInput.value = mustBeAlone ? "5" : VPToWin[selectedTab].ToString();
		VPTotalWidget.alpha = mustBeAlone ? 0.5f : 1.0f;
		VPEarningDisabledOverlay.SetActive(mustBeAlone);

		// Re-ticking boxes from the slot's own bitfield writes the same bits back, so the stored
		// value does not change.
		RefreshAllianceValues(allianceBitfield[selectedTab]);

		// With golem-kill scoring off the four inputs show 0, and ApplyLocalDataToTab then stores
		// zeros as well.
		bool shouldSteal = VPBasedOnGolemKills[selectedTab];
		GolemKillsWidget.alpha = shouldSteal ? 1.0f : 0.5f;
		golemKillsCheckedIcon.SetActive(shouldSteal);
		warspriteVPInput.value = shouldSteal ? warspriteVP[selectedTab].ToString() : "0";
		ogreVPInput.value = shouldSteal ? ogreVP[selectedTab].ToString() : "0";
		titanVPInput.value = shouldSteal ? titanVP[selectedTab].ToString() : "0";
		colossusVPInput.value = shouldSteal ? colossusVP[selectedTab].ToString() : "0";

		// Zone control is on for this army when any control zone on the map lists it in its
		// capture data; the result replaces the stored flag on every redraw.
		List<MapBuilderZone> zones = MapBuilderModuleV7.MapBuilder.MapModule.createdZones;
		bool captureZoneIsSetToHere = false;
		for (int i = 0; i < zones.Count; i++) {
			MapBuilderZone zone = zones[i];
			if (zone.zoneType != ZoneType.ZoneType_Control) { continue; }
			if (zone.captureData.CaptureZoneContainsArmy(selectedTab)) {
				captureZoneIsSetToHere = true;
			}
		}
		VPBasedOnZoneControl[selectedTab] = captureZoneIsSetToHere;
		zoneControlCheckedIcon.SetActive(captureZoneIsSetToHere);
	}

	public void OnUseLastGolemStandingClicked () {
		// These handlers only change widgets; ApplyLocalDataToTab later reads
		// LastGolemStandingSelectedIcon.activeSelf to decide the mode, so the icon state is what
		// gets stored.
		LastGolemStandingSelectedIcon.SetActive(true);
		VPTotalSelectedIcon.SetActive(false);
		VPEarningDisabledOverlay.SetActive(true);
		VPTotalWidget.alpha = 0.5f;
	}

	public void OnUseVPTotalClicked () {
		LastGolemStandingSelectedIcon.SetActive(false);
		VPTotalSelectedIcon.SetActive(true);
		VPEarningDisabledOverlay.SetActive(false);
		VPTotalWidget.alpha = 1.0f;
	}

	public void OnAllianceBoxClicked () {
		UIButton button = UIButton.current;
		// Only the first numberOfPlayers alliance buttons are matched; clicks on any other button
		// are ignored.
		for (int i = 0; i < numberOfPlayers; i++) {
			if (AllianceButtons[i] == button) {
				ToggleAllianceBox(i);
				return;
			}
		}
	}

	public void RefreshAllianceBox (int numberOfArmies) {
		// Character count is shorter if I start at the end; no numbers to consider.
		for (int i = 7; i >= 0; i--) {
			allianceButtonObjects[i].SetActive(i < numberOfArmies);
		}
	}

	public void RefreshAllianceValues (int bitfield) {
		for (int i = 0; i < 8; i++) {
			// Bit i maps to box i; for bitfield 6 (binary 110) boxes 1 and 2 are ticked and the
			// rest cleared.
			bool tick = (bitfield & (1 << i)) != 0 ? true : false;
			SetAllianceBoxChecked(i, tick);
		}
	}

	public void ToggleAllianceBox (int idx) {
		// Bit idx is tested in the entry of the army whose tab is shown.
		bool isChecked = (allianceBitfield[selectedTab] & (1 << idx)) != 0;
		// Flips only bit idx; e.g. bitfield 6 with idx 1 becomes 4.
		SetAllianceBoxChecked(idx, !isChecked);
	}

	public void SetAllianceBoxChecked (int idx, bool isChecked) {
		// The icon and the bitfield are changed together here; ApplyLocalDataToTab rebuilds the
		// bitfield from these icons, so they must agree.
		allianceSelectedIcons[idx].SetActive(isChecked);
		if (isChecked) {
			// Set this bit to 1.
			allianceBitfield[selectedTab] = allianceBitfield[selectedTab] | (1 << idx);
		} else {
			// set to 0.
			allianceBitfield[selectedTab] = allianceBitfield[selectedTab] & ~(1 << idx);
		}
	}

	public void OnUseGolemKillsClicked () {
		// Toggles the flag directly in the array, unlike the victory mode handlers, enables or
		// disables the four inputs and sets them to 1, 2, 3 and 5.
		bool isChecked = !VPBasedOnGolemKills[selectedTab];
		VPBasedOnGolemKills[selectedTab] = isChecked;
		golemKillsCheckedIcon.SetActive(isChecked);
		GolemKillsWidget.alpha = isChecked ? 1.0f : 0.5f;
		warspriteVPInput.enabled = isChecked;
		ogreVPInput.enabled = isChecked;
		titanVPInput.enabled = isChecked;
		colossusVPInput.enabled = isChecked;

		if (isChecked) {
			warspriteVPInput.value = "1";
			ogreVPInput.value = "2";
			titanVPInput.value = "3";
			colossusVPInput.value = "5";
		} else {
			warspriteVPInput.value = "1";
			ogreVPInput.value = "2";
			titanVPInput.value = "3";
			colossusVPInput.value = "5";
		}
	}

	public void OnUseZoneControlClicked () {
		// Zone control cannot be switched here: the flag comes from the capture zones, so each
		// branch only shows a popup explaining where to change it.
		if (VPBasedOnZoneControl[selectedTab]) {
			Popup popup = Popup.CreateMe (Localize.Strings.T("Capture Zones set for Army"),
				Localize.Strings.T("If you do not want to earn VP for zone capture, uncheck the box for this Army in a Capture Zone's properties to remove it."),
				null, null, Popup.PopupSize.Small, true);
			popup.SetIsFullscreen(false);
			LazySingletonBehavior<UIManager>.Instance.Root.AddChild(popup);
			popup.SetPanelDepth(100);
			return;
		}
		if (!VPBasedOnZoneControl[selectedTab]) {
			Popup popup = Popup.CreateMe (Localize.Strings.T("No Capture Zones set for Army"),
				Localize.Strings.T("To earn Victory Points for capturing zones, check the box for this Army in a Capture Zone's properties and set the VP earned."),
				null, null, Popup.PopupSize.Small, true);
			popup.SetIsFullscreen(false);
			LazySingletonBehavior<UIManager>.Instance.Root.AddChild(popup);
			popup.SetPanelDepth(100);
			return;
		}
	}

	public void ApplyLocalData() {
		// Skipped before any tab is chosen and while freshly loaded data must not be overwritten.
		if (selectedTab < 0 || skipApplyLocal) {
			return;
		}

		// With ALL active the same widget values are copied into every active army, replacing
		// their individual settings.
		if (allSelected) {
			for (int i = 0; i < numberOfPlayers; i++) {
				ApplyLocalDataToTab(i);
			}
		} else {
			ApplyLocalDataToTab(selectedTab);
		}
	}

	private void ApplyLocalDataToTab (int idx) {
		// Each value is read from the widgets, not the arrays, so the icon states set by the click
		// handlers decide what is stored.
		bool mustBeAlone = LastGolemStandingSelectedIcon.activeSelf;
		isLastManStanding[idx] = mustBeAlone;

		// Empty inputs are replaced with 0 before conversion because Convert.ToInt32 throws
		// FormatException on an empty string.
		if (String.IsNullOrEmpty(VPToWinInput.value)) {
			VPToWinInput.value = "0";
		}

		// Last golem standing stores 1000 as the target; ApplyChanges ignores it and writes a
		// limit of 5 in that mode.
		VPToWin[idx] = mustBeAlone ? 1000 : Convert.ToInt32(VPToWinInput.value);

		int bitfield = 0;

		// Only boxes for active armies count: with 3 players and boxes 0 and 2 ticked the bitfield
		// is 5, and any higher bits are dropped.
		for (int i = 0; i < numberOfPlayers; i++) {
			if (allianceSelectedIcons[i].activeSelf) {
				bitfield |= (1 << i);
			}
		}
		allianceBitfield[idx] = bitfield;

		bool golemKillsChecked = golemKillsCheckedIcon.activeSelf;
		VPBasedOnGolemKills[idx] = golemKillsChecked;
		// When golem-kill scoring is off all four values are stored as 0, which ResetLocalData
		// reads back as off.
		if (golemKillsChecked) {
			if (String.IsNullOrEmpty(warspriteVPInput.value)) {
				warspriteVPInput.value = "0";
			}
			warspriteVP[idx] = Convert.ToInt32(warspriteVPInput.value);
			if (String.IsNullOrEmpty(ogreVPInput.value)) {
				ogreVPInput.value = "0";
			}
			ogreVP[idx] = Convert.ToInt32(ogreVPInput.value);
			if (String.IsNullOrEmpty(titanVPInput.value)) {
				titanVPInput.value = "0";
			}
			titanVP[idx] = Convert.ToInt32(titanVPInput.value);
			if (String.IsNullOrEmpty(colossusVPInput.value)) {
				colossusVPInput.value = "0";
			}
			colossusVP[idx] = Convert.ToInt32(colossusVPInput.value);
		} else {
			warspriteVP[idx] = 0;
			ogreVP[idx] = 0;
			titanVP[idx] = 0;
			colossusVP[idx] = 0;
		}
	}

	// Applies all UI info to the passed Scenario
	public void ApplyChanges () {
		// Runs first so edits on the visible tab reach the arrays before they are copied into the
		// scenario.
		ApplyLocalData();

		string scenarioName = scenarioNameInput.value;

		MapBuilderModuleV7.MapBuilder.TitleBar.SetTitle(scenarioName);
		scenario.uiRep = new UIRep(scenarioName, string.Empty,
		    string.Empty, Localize.Strings.T("A Player-made Scenario."), null);

		// These flags and the deployment settings below are set the same way for every saved
		// scenario.
		scenario.allowManualDiceEntry = true;
		scenario.isTutorial = false;
		scenario.allowScreenTaps = false;

		// -1 marks no round limit, matching SetData, which treats any value of 0 or below as
		// unused.
		int roundLimitNumber = -1;
		if (roundLimitUsed) {
			if (String.IsNullOrEmpty(roundLimitDropdown.value)) {
				roundLimitDropdown.value = "0";
			}
			roundLimitNumber = Convert.ToInt32(roundLimitDropdown.value);
		}
		scenario.roundLimit = roundLimitNumber;

		if (String.IsNullOrEmpty(numberOfPlayersDropdown.value)) {
			numberOfPlayersDropdown.value = "0";
		}
		// Rules are rebuilt for indices 0 up to this count; array slots above it are kept locally
		// but not saved.
		int armyCount = Convert.ToInt32(numberOfPlayersDropdown.value);
		scenario.numberOfArmies = armyCount;
		// Most of these rules don't change ever.
		scenario.deploymentType = DeploymentType.DeploymentType_AllOn;
		scenario.deploymentRoundLimit = -1;
		scenario.deploymentOrder = DeploymentOrder.DeploymentOrder_Chosen;

		scenario.victoryPointRules.Clear();
		scenario.armyMakeupRules.Clear();
		scenario.armyManaRules.Clear();

		for (int idx = 0; idx < armyCount; idx++) {
			GolemArcana.VictoryPointRule victoryPointRule = new GolemArcana.VictoryPointRule();
			// Nothing too interesting here.
			victoryPointRule.uiRep = new UIRep (string.Empty, string.Empty,
			                                    string.Empty, string.Empty, null);
			victoryPointRule.applicableArmyIdx = idx;

			// Last golem standing: the 5-point bonus equals the 5-point limit, and every
			// destruction value is zeroed.
			if (isLastManStanding[idx]) {
				victoryPointRule.victoryPointLimit = 5;
				victoryPointRule.armyDestructionBonus = 0;
				victoryPointRule.lastArmyStandingBonus = 5;
				victoryPointRule.golemDestructionMultiplier = 0f;
				victoryPointRule.warspriteDestructionVP = 0;
				victoryPointRule.ogreDestructionVP = 0;
				victoryPointRule.titanDestructionVP = 0;
				victoryPointRule.colossusDestructionVP = 0;
			} else {
				// Error safeguard
				if (VPToWin[idx] < 1) {
					VPToWin[idx] = 1;
				}

				// A target below 1 was raised to 1 above, e.g. an entered 0 is saved as 1; it is
				// also written to the VP input, which therefore ends showing the last army's
				// target.
				victoryPointRule.victoryPointLimit = VPToWin[idx];
				VPToWinInput.value = VPToWin[idx].ToString();

				// Only the per-type destruction values differ between these branches; both zero
				// the bonuses and the multiplier.
				if (VPBasedOnGolemKills[idx]) {
					victoryPointRule.armyDestructionBonus = 0;
					victoryPointRule.lastArmyStandingBonus = 0;
					victoryPointRule.golemDestructionMultiplier = 0f;
					victoryPointRule.warspriteDestructionVP = warspriteVP[idx];
					victoryPointRule.ogreDestructionVP = ogreVP[idx];
					victoryPointRule.titanDestructionVP = titanVP[idx];
					victoryPointRule.colossusDestructionVP = colossusVP[idx];
				} else {
					victoryPointRule.armyDestructionBonus = 0;
					victoryPointRule.lastArmyStandingBonus = 0;
					victoryPointRule.golemDestructionMultiplier = 0f;
					victoryPointRule.warspriteDestructionVP = 0;
					victoryPointRule.ogreDestructionVP = 0;
					victoryPointRule.titanDestructionVP = 0;
					victoryPointRule.colossusDestructionVP = 0;
				}
			}

			scenario.victoryPointRules[idx] = victoryPointRule;

			// Mana rules are the same for every army: no base mana and a 0.20 multiplier for dead
			// golems.
			GolemArcana.ArmyManaRule armyManaRule = new GolemArcana.ArmyManaRule();
			armyManaRule.applicableArmyIdx = idx;
			armyManaRule.baseManaPerTurn = 0;

			// Mostly these can change, but I'll set 'em once anyway.
			armyManaRule.deadGolemManaMultiplier = 0.20f;
			armyManaRule.deadWarspriteMana = 0;
			armyManaRule.deadOgreMana = 0;
			armyManaRule.deadTitanMana = 0;
			armyManaRule.deadColossusMana = 0;
			scenario.armyManaRules[idx] = armyManaRule;

			GolemArcana.ArmyMakeupRule armyMakeupRule = new GolemArcana.ArmyMakeupRule();
			// No need for that here
			armyMakeupRule.uiRep = new UIRep (string.Empty, string.Empty,
			                                  string.Empty, string.Empty, null);
			armyMakeupRule.applicableArmyIdx = idx;
			armyMakeupRule.minBuildPoints = 0;
			if (String.IsNullOrEmpty(APVDropdown.value)) {
				APVDropdown.value = "0";
			}
			// Every army gets the same maximum from the build point dropdown, and the minimum is
			// always 0.
			armyMakeupRule.maxBuildPoints = Convert.ToInt32(APVDropdown.value);
			armyMakeupRule.alliances = allianceBitfield[idx];
			// Both descriptions take the saved values, e.g. a maximum of 300 and a target of 10
			// are passed as the format arguments.
			armyMakeupRule.descriptions = new string[] {
				Localize.Strings.T("{0} point Army", armyMakeupRule.maxBuildPoints),
				isLastManStanding[idx]
					? Localize.Strings.T("Be the Last Golem Standing")
					: Localize.Strings.T("{0} Victory Points to Win ", VPToWin[idx])
			};

			scenario.armyMakeupRules[idx] = armyMakeupRule;
		}
	}
}
