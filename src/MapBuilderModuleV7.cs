/*
 * Central controller of the map builder that owns the options tray, title bar and map submodules
 * and holds the one Scenario being edited. Awake registers the instance as the static MapBuilder
 * and creates the submodules, and Start waits until the options tray reports isInitialized before
 * initializing the map and creating a default scenario. NewScenario and LoadScenario swap the
 * active scenario and push it into the scenario data tab and the map. SaveScenario validates the
 * map, copies tiles and zones from the map module into the scenario, serializes it to JSON and
 * writes it under the signed-in account's folder, and DeleteScenario removes that file. A pooled
 * popup serves as the working spinner during these steps.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using GolemArcana;
using Localize;

/// <summary>
/// Provides the central core for the Map Builder UI, orchestrating the creation, loading, saving, and deleting of scenarios
/// </summary>
public class MapBuilderModuleV7 : UIModule
{
	public const string SCENARIO_EXTENSION = ".scn";

	[UnityEngine.SerializeField]
	private UnityEngine.GameObject spinnerObject = null;

	[UnityEngine.SerializeField]
	private UILabel spinnerText = null;

	private SaveGamePopup savePopup = null;

	private MapBuilderOptionsTrayV7 optionsTray = null;
	public MapBuilderOptionsTrayV7 OptionsTray { get { return optionsTray; } }

	private MapBuilderTitleBarModuleV7 titleBar = null;
	public MapBuilderTitleBarModuleV7 TitleBar { get { return titleBar; } }

	private MapBuilderMapModuleV7 mapModule = null;
	public MapBuilderMapModuleV7 MapModule  { get { return mapModule; } }

	private Account primaryAccount = null;
	public Account PrimaryAccount  { get { return primaryAccount; } }

	private Scenario activeScenario = null;
    public Scenario ActiveScenario {  get { return activeScenario; } }

	private bool isModified = false;
	/// <summary>
	/// Reads through the static instance, so it only works between InitializeSubModules and
	/// OnPooled.
	/// </summary>
	public static bool IsModified { get { return _mapBuilder.isModified; } }

	/// <summary>
	/// Static so other modules can mark unsaved edits without holding a reference to the builder;
	/// the title bar is refreshed at once, so titleBar must exist.
	/// </summary>
	public static void FlagAsModified()
	{
		_mapBuilder.isModified = true;
		_mapBuilder.titleBar.RefreshTitle();
	}
	
	private void ClearModified()
	{
		isModified = false;
		titleBar.RefreshTitle();
	}

	private const string prefabName = "UIPrefabs/MapBuilderModuleV7";

	// Color values
	public static UnityEngine.Color MAPBUILDER_DARK_COLOR			= new UnityEngine.Color(0.1020f, 0.1020f, 0.1020f, 1.0f);
	public static UnityEngine.Color MAPBUILDER_GREY_HEADER_COLOR	= new UnityEngine.Color(0.3456f, 0.3456f, 0.3456f, 1.0f);
	public static UnityEngine.Color MAPBUILDER_GREY_BORDER_COLOR	= new UnityEngine.Color(0.5686f, 0.5686f, 0.5686f, 1.0f);
	public static UnityEngine.Color MAPBUILDER_GRID_COLOR			= new UnityEngine.Color(0.3020f, 0.3020f, 0.3020f, 1.0f);
	public static UnityEngine.Color MAPBUILDER_INACTIVE_GREY_COLOR	= new UnityEngine.Color(0.3294f, 0.3294f, 0.3294f, 1.0f);
	public static UnityEngine.Color MAPBUILDER_ACTIVE_WHITE_COLOR	= new UnityEngine.Color(0.8863f, 0.8863f, 0.8863f, 1.0f);
	public static UnityEngine.Color MAPBUILDER_HIGHLIGHT_BOX_COLOR	= new UnityEngine.Color(0.4902f, 0.5f, 0.2706f, 1.0f);
	public static UnityEngine.Color MAPBUILDER_HIGHLIGHT_FRAME_COLOR= new UnityEngine.Color(0.898f, 0.9294f, 0.4f, 1.0f);
	public static UnityEngine.Color MAPBUILDER_MANAWELL_BOX_COLOR	= new UnityEngine.Color(0.4510f, 0.3176f, 0.4627f, 1.0f);
	public static UnityEngine.Color MAPBUILDER_MANAWELL_FRAME_COLOR = new UnityEngine.Color(0.8667f, 0.4275f, 0.8941f, 1.0f);

	public static bool saveInProgress = false;
	public static bool saveResult = false;

	/// <summary>
	/// Set by InitializeSubModules and cleared in OnPooled; the static members here and the menu
	/// and popup modules reach the builder through it.
	/// </summary>
	private static MapBuilderModuleV7 _mapBuilder = null;
	public static MapBuilderModuleV7 MapBuilder
	{
		get
		{
			return _mapBuilder;
		}
	}

    public static MapBuilderModuleV7 CreateMe()
    {
        MapBuilderModuleV7 ret = UIModule.GetModuleByType<MapBuilderModuleV7>(prefabName);
        return ret;
    }

	public void InitializeSubModules()
    {
		// Registered before the submodules are created, so MapBuilder is already set by the time
		// they exist.
		_mapBuilder = this;
		spinnerObject.SetActive(false);
		HideWorkingSpinner();

		// Each submodule is created only when missing, so calling this again adds no duplicates.
		if (mapModule == null)
		{
			mapModule = MapBuilderMapModuleV7.CreateMe();
			AddChild(mapModule);
        }

        if (optionsTray == null)
        {
			optionsTray = MapBuilderOptionsTrayV7.CreateMe();
			AddChild(optionsTray);
        }

		if (titleBar == null)
		{
			titleBar = MapBuilderTitleBarModuleV7.CreateMe();
			AddChild(titleBar);
		}
	}

	void Awake()
	{
		manager = LazySingletonBehavior<UIManager>.Instance;
		InitializeSubModules();
	}

	void Start()
	{
		isFullscreen = false;
        StartCoroutine(WaitForInitialization());
	}

	/// <summary>
	/// Polls once per frame until the tray's FinishInitialization sets isInitialized. NewScenario
	/// uses the tray's scenarioDataTab and tilesTab, so it cannot run earlier.
	/// </summary>
	private System.Collections.IEnumerator WaitForInitialization()
	{
		while (!optionsTray.isInitialized)
		{
			yield return null;
		}
        mapModule.Initialize();
		NewScenario();
        BackgroundManager.HideLoadingBackground();

		// Without an account the builder still opens for viewing; SaveScenario later refuses to
		// save while primaryAccount is null.
		primaryAccount = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
		if (primaryAccount == null)
		{
			Popup noAccountDialog = Popup.CreateMe(Strings.T("Not Signed In"), Strings.T("You are not currently signed into a Golem Arcana account. You may view Scenarios, but you must be signed into an Account in order to save."), null, null, Popup.PopupSize.Small);
			noAccountDialog.SetIsFullscreen(false);
			AddChild(noAccountDialog);
		}
	}
	
	public void NewScenario(string scenarioName = "New Scenario", int numberOfArmies = 2, int apv = 500)
	{
        log.Info("New Scenario: "+ scenarioName + " , " + numberOfArmies + ", " + apv);
		if (activeScenario != null)
		{
			activeScenario = null;
		}
		activeScenario = new Scenario();
		SetDefaultScenarioData(scenarioName, numberOfArmies, apv);
		titleBar.SetTitle(scenarioName);
		titleBar.SetStatusText("CREATED!");
		optionsTray.scenarioDataTab.SetData(activeScenario);
		optionsTray.tilesTab.DeselectAllTileWidgets();
		mapModule.SetData(activeScenario);
	}

	public void SetDefaultScenarioData(string scenarioName, int numberOfArmies, int apv)
	{
		activeScenario.uiRep = new UIRep(scenarioName, string.Empty, string.Empty, "A Player-made Scenario.");
		// The UserScenario prefix is what LoadScenarioCoroutine and the menu's delete check use to
		// tell user scenarios from built-in ones.
		activeScenario.scenarioID = string.Format("UserScenario{0}", GenerateRandomScenarioID());
		activeScenario.isUserScenario = true;
		activeScenario.numberOfArmies = numberOfArmies;
		activeScenario.roundLimit = -1;
		activeScenario.developmentState = DevelopmentState.DevelopmentState_Released;

		// The rule arrays are indexed directly, so they must already hold numberOfArmies slots.
		// For example, 2 armies and apv 500 give rules at indexes 0 and 1, each allowing 0 to 500
		// build points with the descriptions "500 point Army" and "Be the Last Golem Standing".
		for (int i = 0; i < activeScenario.numberOfArmies; i++)
		{
			VictoryPointRule newVictoryPointRule = new VictoryPointRule();
			newVictoryPointRule.uiRep = new UIRep(String.Empty, String.Empty, String.Empty, String.Empty);
			newVictoryPointRule.applicableArmyIdx = i;
			newVictoryPointRule.armyDestructionBonus = 0;
			newVictoryPointRule.lastArmyStandingBonus = 5;
			newVictoryPointRule.golemDestructionMultiplier = 0.2f;
			newVictoryPointRule.warspriteDestructionVP = 0;
			newVictoryPointRule.ogreDestructionVP = 0;
			newVictoryPointRule.titanDestructionVP = 0;
			newVictoryPointRule.colossusDestructionVP = 0;
			newVictoryPointRule.victoryPointLimit = 5;
			activeScenario.victoryPointRules[i] = newVictoryPointRule;

			ArmyManaRule newArmyManaRule = new ArmyManaRule();
			newArmyManaRule.applicableArmyIdx = i;
			newArmyManaRule.baseManaPerTurn = 0;
			newArmyManaRule.deadGolemManaMultiplier = 0.2f;

			ArmyMakeupRule newArmuMakeupRule = new ArmyMakeupRule(i);
			newArmuMakeupRule.uiRep = new UIRep(String.Empty, String.Empty, String.Empty, String.Empty);
			newArmuMakeupRule.applicableArmyIdx = i;
			newArmuMakeupRule.minBuildPoints = 0;
			newArmuMakeupRule.maxBuildPoints = apv;
			newArmuMakeupRule.descriptions = new string[] { Strings.T("{0} point Army", apv), Strings.T("Be the Last Golem Standing") };
			activeScenario.armyMakeupRules[i] = newArmuMakeupRule;
		}
	}

	public void LoadScenario(Scenario scenario)
	{
		UIModule.log.Info("Load Scenario: " + scenario.ScenarioName + ", " + scenario.scenarioID);
		ShowWorkingSpinner(Strings.T("PLEASE WAIT. LOADING"));
		StartCoroutine(LoadScenarioCoroutine(scenario));
	}

	private System.Collections.IEnumerator LoadScenarioCoroutine(Scenario scenario)
	{
		titleBar.LoadClicked();
		activeScenario = scenario;
		// The coroutine has no yield before its end, so StartCoroutine runs it to completion at
		// once and the spinner is hidden in the same call. The passed Scenario becomes the active
		// one as it is, and isUserScenario is recomputed from the ID prefix instead of taken from
		// the loaded data.
		activeScenario.isUserScenario = activeScenario.scenarioID.StartsWith("UserScenario");
		titleBar.SetTitle(activeScenario.ScenarioName);
        titleBar.SetStatusText(Strings.T("LOADED!"));
		optionsTray.scenarioDataTab.SetData(activeScenario);
		optionsTray.tilesTab.DeselectAllTileWidgets();
		mapModule.SetData(activeScenario);
		HideWorkingSpinner();

		yield break;
	}

	public bool SaveScenario()
	{
		// The saved name comes from the title bar, so a rename there reaches the scenario only
		// here; the description is always reset to the default text.
		activeScenario.uiRep = new UIRep(TitleBar.ScenarioTitle, string.Empty, string.Empty, Strings.T("A Player-made Scenario."));
		UIModule.log.Info("Saving Scenario: " + activeScenario.ScenarioName);
		mapModule.CloseAllZonePopups();
		ShowWorkingSpinner(Strings.T("PLEASE WAIT. SAVING"));

		// The checks run in this order. Each failure shows one popup, hides the spinner and
		// returns false before the scenario's tile and zone arrays are touched.
		List<GridPoint> overlappingTiles = mapModule.ValidateMapLayout();
		if(overlappingTiles.Count > 0)
		{
			string description = Strings.T("The Scenario cannot be saved because it has one or more Tiles overlapping.");
			// A list holding only GridPoint.invalid is reported as an empty map rather than as
			// overlapping tiles.
			if (overlappingTiles.Count == 1 && overlappingTiles[0] == GridPoint.invalid)
			{
				description = Strings.T("The Scenario cannot be saved because it has no Tiles!");
			}
			Popup errorDialog = Popup.CreateMe(Strings.T("Invalid Tile Placement"), description, delegate () {	}, null, Popup.PopupSize.Small);
			errorDialog.SetIsFullscreen(false);
			AddChild(errorDialog);
			errorDialog.SetPanelDepth(100);
			HideWorkingSpinner();
			return false;
		}

		if(!mapModule.ValidateDeploymentZones())
		{
			Popup errorDialog = Popup.CreateMe(Strings.T("Invalid Deployment Zones"), Strings.T("The Scenario cannot be saved because one or more Armies do not have a valid Deployment Zone set."), delegate () { }, null, Popup.PopupSize.Small);
			errorDialog.SetIsFullscreen(false);
			AddChild(errorDialog);
			errorDialog.SetPanelDepth(100);
			HideWorkingSpinner();
			return false;
		}

		if (!mapModule.ValidateZonePlacement())
		{
			Popup errorDialog = Popup.CreateMe(Strings.T("Invalid Zone Placement"), Strings.T("The Scenario cannot be saved because it has one or more Zones that are not placed on a valid Tile."), delegate () { }, null, Popup.PopupSize.Small);
			errorDialog.SetIsFullscreen(false);
			AddChild(errorDialog);
			errorDialog.SetPanelDepth(100);
			HideWorkingSpinner();
			return false;
		}

		if (primaryAccount == null)
		{
			Popup errorDialog = Popup.CreateMe(Strings.T("Not Signed In"), Strings.T("You muse be signed into a Golem Arcana account in order to save Scenarios."), delegate () { }, null, Popup.PopupSize.Small);
			errorDialog.SetIsFullscreen(false);
			AddChild(errorDialog);
			errorDialog.SetPanelDepth(100);
			HideWorkingSpinner();
			return false;
		}
		
		// TileInstance Collection
		List<TileInstance> tileInstances = new List<TileInstance>();

		for (int i = 0; i < mapModule.createdTiles.Count; i++)
		{
			Tile thisTile = mapModule.createdTiles[i];
			TileInstance info = new TileInstance();
			// Tile names take the form setName-setID_id in lower case; for example setName "Core",
			// setID 1 and id 7 give "core-1_7".
			info.tileName = (string.Format("{0}-{1}_{2}", thisTile.tileRef.setName, thisTile.tileRef.setID, thisTile.tileRef.id)).ToLower();
			info.tilePos = thisTile.tileLocation;
			info.tileOrientation = (int)thisTile.tileOrientation;
			tileInstances.Add(info);
		}

		activeScenario.requiredMapTiles = tileInstances.ToArray();

		// Zone Data
		List<DeploymentLocation> deployData = new List<DeploymentLocation>();
		List<CaptureZone> captureData = new List<CaptureZone>();
		List<ManaDistributionRule> manaRulesData = new List<ManaDistributionRule>();

		// Every zone carries all three data objects, and each is given the zone's position
		// converted from world coordinates to a region index. Only the one matching zoneType is
		// kept, and zones of any other type are left out of the save.
		for (int i = 0; i < mapModule.createdZones.Count; i++)
		{
			MapBuilderZone mapZone = mapModule.createdZones[i];
			DeploymentLocation currentDeploymentLocation = mapZone.deploymentData;
			CaptureZone currentCaptureZone = mapZone.captureData;
			ManaDistributionRule currentManaRule = mapZone.manaRule;
			GridPoint currentLocation = mapZone.zoneLocation;
			currentLocation = mapModule.convertWorldPointToRegionIndex(currentLocation.x, currentLocation.y);

			currentDeploymentLocation.position = currentLocation;
			currentCaptureZone.position = currentLocation;
			currentManaRule.position = currentLocation;

			switch (mapZone.zoneType)
			{
				case ZoneType.ZoneType_Deployment:
					deployData.Add(currentDeploymentLocation);
					break;
				case ZoneType.ZoneType_Control:
					captureData.Add(currentCaptureZone);
					break;
				case ZoneType.ZoneType_ManaWell:
					manaRulesData.Add(currentManaRule);
					break;
			}
		}
		activeScenario.deploymentLocations = deployData.ToArray();
		activeScenario.captureLocations = captureData.ToArray();
		activeScenario.manaDistributionRules = manaRulesData.ToArray();
		// The file is named after scenarioID, so each save of a scenario overwrites the same file
		// until SaveCopy gives it a new ID.
		string json = JSONSerializer_Scenario.SerializeToString(activeScenario);
		bool success = WriteToFile(json, activeScenario.scenarioID);

		if (!success)
		{
            log.Error("scenario writetofile failed for " + activeScenario.scenarioID);
		}
		else
		{
			titleBar.SetStatusText(Strings.T("SAVED!"));
		}

		HideWorkingSpinner();
		return success;
	}
	
	/// <summary>
	/// Writes UTF-8 bytes to AccountSaveLocation/&lt;lowercased
	/// username&gt;/UserScenarios/&lt;fileName&gt;.scn, creating the folders as needed and
	/// replacing any existing file. Any exception is logged and returned as false.
	/// </summary>
	public bool WriteToFile(string json, string fileName)
	{
		try
		{
			string usernameToUse = primaryAccount.Username.ToLower();

			string accountFolder = Utilities.CombineAsPath(AccountManager.AccountSaveLocation, usernameToUse);
			string userScenarioFolder = "UserScenarios";

			if(!Directory.Exists(accountFolder))
			{
				// The account folder must sit directly under AccountSaveLocation; a username that
				// puts it anywhere else makes the method return false without creating it. This
				// check runs only while the folder does not exist yet.
				if (Path.GetDirectoryName(accountFolder) != AccountManager.AccountSaveLocation) // prevent directory traversal!
				{
                    log.Warn("User Tried Saving To An Invalid Directory! "
                            + accountFolder);
					return false;
				}
				Directory.CreateDirectory(accountFolder);
			}
			accountFolder = Utilities.CombineAsPath(accountFolder, userScenarioFolder);
			if (!Directory.Exists(accountFolder))
			{
				Directory.CreateDirectory(accountFolder);
			}
			
			string fileWithExt = string.Format("{0}{1}", fileName, SCENARIO_EXTENSION);
			string fileToCreate = Utilities.CombineAsPath(accountFolder, fileWithExt);
			byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(json);

			File.WriteAllBytes(fileToCreate, jsonBytes);
		}
		catch(Exception e)
		{
            log.Error("Unable To Save file: " + fileName
                    + ", error: " + e.ToString());
            return false;
		}
		return true;
	}

	public void DeleteScenario()
	{
		ShowWorkingSpinner(Strings.T("PLEASE WAIT. DELETING"));
		StartCoroutine(DeleteScenarioCoroutine());
	}
	
	/// <summary>
	/// Builds the same path WriteToFile uses, from scenarioID. A missing file is ignored, and with
	/// no account nothing is deleted. With no yield before the end, the work completes inside the
	/// StartCoroutine call.
	/// </summary>
	private System.Collections.IEnumerator DeleteScenarioCoroutine()
	{
		if (primaryAccount == null)
		{
			HideWorkingSpinner();
			yield break;
		}

		string usernameToUse = primaryAccount.Username.ToLower();

		string accountFolder = Utilities.CombineAsPath(AccountManager.AccountSaveLocation, usernameToUse);
		string userScenarioFolder = "UserScenarios";

		accountFolder = Utilities.CombineAsPath(accountFolder, userScenarioFolder);
		string fileWithExt = string.Format("{0}{1}", activeScenario.scenarioID, SCENARIO_EXTENSION);
		string fileToDelete = Utilities.CombineAsPath(accountFolder, fileWithExt);
		if (File.Exists(fileToDelete))
		{
			File.Delete(fileToDelete);
		}

        HideWorkingSpinner();
		yield break;
    }


    /// <summary>
    /// Keeps at most one spinner popup: any earlier one is pooled before a new one is created and
    /// placed at panel depth 100.
    /// </summary>
    public void ShowWorkingSpinner(string displayText = "")
    {
        if (null != savePopup)
        {
            savePopup.Pool();
        }
		savePopup = SaveGamePopup.CreateMe(null ,null);
		savePopup.ShowSavingSection(displayText);
        AddChild(savePopup);
		savePopup.SetPanelDepth(100);
    }


    /// <summary>
    /// With no spinner showing, this only clears the field, so a call does not need a matching
    /// ShowWorkingSpinner.
    /// </summary>
    public void HideWorkingSpinner()
    {
        if (null != savePopup)
        {
			savePopup.Pool();
        }

        savePopup = null;
    }

	/// <summary>
	/// Builds nine characters, because the loop runs for i from 0 to 8, each picked from the
	/// letters and digits in s; callers add the "UserScenario" prefix.
	/// </summary>
	public static string GenerateRandomScenarioID()
	{
		string s = "abcdefghijklmnopqrstuvwxyz0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		StringBuilder builder = new StringBuilder();
		for (int i = 0; i <= 8; i++)
		{
			int idx = UnityEngine.Random.Range(0, s.Length - 1);
			builder.Append(s.Substring(idx, 1));
		}
		return builder.ToString();
	}

	/// <summary>
	/// Pools the three submodules and clears the static MapBuilder, so static accessors such as
	/// IsModified fail after this. It then releases loaded textures and content bundles and forces
	/// a garbage collection.
	/// </summary>
	protected override void OnPooled()
	{
		optionsTray.Pool();
		optionsTray = null;

		titleBar.Pool();
		titleBar = null;

		mapModule.Pool();
		mapModule = null;

		_mapBuilder = null;
		activeScenario = null;

        TextureManager.ClearAllLoadedTextures(false);
        ContentManager contentMan = LazySingletonBehavior<ContentManager>.Instance;
        contentMan.CleanLoadedBundles();
        GC.Collect();

		base.OnPooled();
	}
}
