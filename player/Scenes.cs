using System;
using GolemArcana;
using UnityEngine;

/// <summary>
/// What the game's scenes and shipped prefabs hold, for the engine stand-in: the entry of each
/// scene the game loads, the prefabs the game loads by a path that names no component, and the
/// first scene. Scene objects are built the way the stand-in builds a prefab (their serialized
/// references filled) and wake once built.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// Registers the scene entries and the prefab paths with the engine stand-in.
	/// </summary>
	public static void Register()
	{
		EngineLoop.RegisterScene("MainMenu", () => UIScene("MainMenuRoot", typeof(UIModule), root =>
		{
			// The root module holds the main menu (which opens its screens under itself) and, in
			// front of what else the root takes, the debug module (it sets a signed-in account's
			// development state).
			SceneObject("MainMenuModuleV7", root.transform, typeof(MainMenuModuleV7)).SetActive(true);
			DebugModule debug = SceneObject("DebugModule", root.transform, typeof(DebugModule), typeof(NetworkView)).GetComponent<DebugModule>();
			debug.priority = true;
			debug.gameObject.SetActive(true);
			EngineLoop.FillReferences(root);
		}));
		EngineLoop.RegisterScene("Game", () =>
		{
			// GameRoot finds the GameModel on the "Game" object when it wakes.
			SceneObject("Game", null, typeof(NetworkView), typeof(GameModel)).SetActive(true);
			UIScene("GameRoot", typeof(GameRoot), root =>
			{
				// The debug branch holds the debug module (the game model and scenario triggers
				// use its trigger log; its RPCs go through its own network view).
				UIModule debugBranch = root.GetComponent<GameRoot>().GetDebugScreenBranch();
				SceneObject("DebugModule", debugBranch.transform, typeof(DebugModule), typeof(NetworkView)).SetActive(true);
				EngineLoop.FillReferences(debugBranch.gameObject);
			});
		});
		EngineLoop.RegisterScene("MapBuilder", () => UIScene("MapBuilderRoot", typeof(MapBuilderModuleV7), null));

		// the map's prefabs, as the game model instantiates them and takes their components
		Resources.RegisterPrefab("Prefabs/Tiles/RegionPrefab", region => TouchArea(region, new Vector3(50f, 0f, 50f)), typeof(RegionRepresentation));
		Resources.RegisterPrefab("Prefabs/Tiles/TileBase", typeof(Tile));
		Resources.RegisterPrefab("Prefabs/ConstructPrefabs/Construct", typeof(GolemRepresentation));

		// What a tap on the map meets (the game's picking, the map builder): a region's box over its
		// cell, on the touch input layer. The game's region has its origin at its cell's corner;
		// the map builder's regions and zones are centred on theirs, a zone lying over the tiles.
		Resources.RegisterPrefab("Prefabs/MapBuilder/Region", region => TouchArea(region, Vector3.zero), typeof(RegionRepresentation));
		Resources.RegisterPrefab("Prefabs/MapBuilder/Zone", zone => TouchArea(zone, new Vector3(0f, 10f, 0f)), typeof(MapBuilderZone));
		Resources.RegisterAsset(typeof(MapBuilderMapModuleV7), "mapRegionPrefab", "Prefabs/MapBuilder/Region");
		Resources.RegisterAsset(typeof(MapBuilderMapModuleV7), "mapZonePrefab", "Prefabs/MapBuilder/Zone");

		// A golem's body, on the golem layer, fills the quarter of its region that it stands on.
		Resources.RegisterPrefab("Prefabs/GolemPrefabs/GolemRepresentation", body =>
		{
			body.layer = LayerHelper.Golem;
			BoxCollider box = body.AddComponent<BoxCollider>();
			box.center = new Vector3(0f, 24f, 0f);
			box.size = new Vector3(48f, 48f, 48f);
		}, typeof(GolemRepresentation));

		// the game screen's player tabs: one per player army, up to four
		Resources.RegisterArrayLength(typeof(GameSuperviewModuleV7), "playerTabBannerWidgetAnchors", 4);

		// the map builder's tray makes its four tabs when it starts (the prefab holds four empty tab
		// slots) and each tab's CreateMe ties it to the tray
		Resources.RegisterArrayLength(typeof(MapBuilderOptionsTrayV7), "tabs", 4);
		foreach (string tab in new string[] { "tabs", "tilesTab", "zonesTab", "scenarioDataTab", "menuTab", "activeTab" })
			Resources.RegisterEmptyReference(typeof(MapBuilderOptionsTrayV7), tab);
		Resources.RegisterEmptyReference(typeof(MapBuilderTabModuleV7), "parentTray");
		// the map builder's per-army boxes and tabs: eight, one for each army a scenario can hold
		foreach (string box in new string[] { "armyButtons", "armySelectedIcons", "armyUnselectedIcons", "armyRootObjects" })
			Resources.RegisterArrayLength(typeof(MapBuilderDeploymentPopupModuleV7), box, 8);
		foreach (string box in new string[] { "PlayerTabButtons", "PlayerTabObjects", "PlayerTabBackgrounds", "PlayerTabFrames", "PlayerTabLabels", "AllianceButtons", "allianceButtonObjects", "allianceSelectedIcons", "allianceButtonBackgrounds", "allianceButtonFrames" })
			Resources.RegisterArrayLength(typeof(MapBuilderScenarioDataTabModuleV7), box, 8);

		// the army creator's faction choice: the labels of its three factions
		foreach (string labels in new string[] { "chooseFactionTheLabels", "chooseFactionTitleLabels", "chooseFactionDescriptionLabels", "chooseFactionUsesGolemsLabels" })
			Resources.RegisterArrayLength(typeof(ArmyBuilderArmyModuleV7), labels, 3);

		// tab bars hold up to five tabs (the army creator's golem editor: all, faction, two codices,
		// owned); the faction tab's icon sits on its tab
		Resources.RegisterArrayLength(typeof(TabManagerModuleV7), "tabButtons", 5);
		Resources.RegisterHolder(typeof(ArmyBuilderGolemModuleV7), "factionTabButton", typeof(TabButtonModuleV7));

		// an ancient one's army overview card: its miracle, blessing and curse slots
		foreach (string slots in new string[] { "abilityMainWidgets", "abilityGreenPucks", "abilityRedPucks", "abilityCostLabels" })
			Resources.RegisterArrayLength(typeof(AncientOneArmyOverviewWidgetV7), slots, 3);

		// the scenario lobby's seat sign-in screen: one page for each of its five steps
		Resources.RegisterArrayLength(typeof(ScenarioLobbyAccountSignInModuleV7), "AccountPages", 5);

		// UI prefabs holding more than the module their path names: the module's Awake takes the
		// network view (for its RPCs) or the panel (for its depth)
		Resources.RegisterPrefab("UIPrefabs/ArmyDeploymentModuleV6", typeof(ArmyDeploymentModuleV6), typeof(NetworkView));
		foreach (Type popup in new Type[] { typeof(NoStylusPopup), typeof(BannerClipSelectPopupV7), typeof(InsufficientFundsPopup), typeof(PurchaseConfirmPopup), typeof(PurchaseScenarioConfirmPopup), typeof(SaveGamePopup) })
			Resources.RegisterPrefab("UIPrefabs/" + popup.Name, popup, typeof(UIPanel));

		// the account screen: one page for each of its sub-states, each page showing its own
		// title; the log-in, sign-up and edit pages' text fields
		Resources.RegisterArrayLength(typeof(AccountSignInModuleV7), "AccountPages", 7);
		Resources.RegisterArrayLength(typeof(AccountSignInModuleV7), "titleLabel", 7);
		Resources.RegisterParent(typeof(AccountSignInModuleV7), "titleLabel", "AccountPages");
		Resources.RegisterArrayLength(typeof(AccountSignInModuleV7), "InputFieldsLogin", 2);
		Resources.RegisterArrayLength(typeof(AccountSignInModuleV7), "InputFieldsCreateAccount", 5);
		Resources.RegisterArrayLength(typeof(AccountSignInModuleV7), "InputFieldsEditAccount", 5);

		// a widget anchor's prefab holds the widget that its typed Widget asks for
		foreach (Type anchor in typeof(UIWidgetAnchor).Assembly.GetTypes())
		{
			if (anchor.IsSubclassOf(typeof(UIWidgetAnchor)) && anchor.GetProperty("Widget") != null)
				Resources.RegisterAsset(anchor, "prefab", anchor.GetProperty("Widget").PropertyType.Name);
		}

		// the main menu's advertisement shows the shipped default ad until the server's ads are in
		Resources.RegisterValue(typeof(MainMenuModuleV7), "defaultAdImage", new string[] { "Ad_Default" });

		// the credits screen reads the shipped credits text
		Resources.RegisterAsset(typeof(CreditsModuleV7), "creditsSource", "Credits");

		// the map builder's capture zone boxes, one for each of eight armies, as the deployment
		// popup's; a region's four occupancy marks and three cover values (warsprite, ogre, titan)
		foreach (string box in new string[] { "armyButtons", "armyVPInputs", "armySelectedIcons", "armyUnselectedIcons", "armyRootObjects" })
			Resources.RegisterArrayLength(typeof(MapBuilderCapturePopupModuleV7), box, 8);
		Resources.RegisterArrayLength(typeof(RegionInfoWidgetV7), "occupySprites", 4);
		foreach (string cover in new string[] { "coverCircles", "coverValues", "coverText" })
			Resources.RegisterArrayLength(typeof(RegionCoverInfoWidgetV7), cover, 3);

		// a move bar holds its mesh, which is stretched to the length of each step
		Resources.RegisterFinish<GameObject>(typeof(MapFlood), "moveBarPrefab", (flood, bar) =>
		{
			GameObject mesh = new GameObject("Mesh");
			mesh.AddComponent<MeshRenderer>();
			mesh.transform.SetParent(bar.transform, false);
		});

		// list rows that are their own button: a press finds the row on the pressed button
		Resources.RegisterOwnObject(typeof(SelectScenarioListItemWidgetV7), "button");
		Resources.RegisterOwnObject(typeof(MainMenuListItemWidgetV7), "button");

		// a tab bar's tab is pressed on its "Background", a button that tells the bar, and the bar
		// sends its message to the screen that holds it
		Resources.RegisterFinish<GameObject[]>(typeof(TabManagerModuleV7), "tabButtons", (bar, tabs) =>
		{
			foreach (GameObject tab in tabs)
			{
				GameObject background = new GameObject("Background");
				background.transform.SetParent(tab.transform, false);
				background.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)bar, "OnTabButton"));
			}
		});
		Resources.RegisterEmptyReference(typeof(TabManagerModuleV7), "messageTarget");
		TabMessage(typeof(SelectScenarioScenarioModuleV7), "scenarioTabManager", "OnFilterValueChange");
		TabMessage(typeof(ArmyBuilderArmyModuleV7), "armyTabManager", "FilterArmies");
		TabMessage(typeof(ArmyBuilderGolemModuleV7), "golemTabManager", "FilterGolemSet");
		TabMessage(typeof(GameSuperviewModuleV7), "armyTabManager", "ViewArmy");

		// drop-down lists: the scenario list's filters (army points and players) show their choice
		// on the screen's labels and refilter the list; the scenario data tab's player count
		// reshapes its army tabs
		DropDown(typeof(SelectScenarioScenarioModuleV7), "apvPopup", "apValueDropdownLabel", "OnFilterValueChange", "500", "1000", "2000", "3000");
		DropDown(typeof(SelectScenarioScenarioModuleV7), "numPlayersPopup", "numPlayersDropdownLabel", "OnFilterValueChange", "2", "3", "4");
		DropDown(typeof(MapBuilderScenarioDataTabModuleV7), "numberOfPlayersDropdown", null, "OnNumberOfPlayersDropdownSelectionChanged");
		// the settings screen's volume slider calls its handler when it changes
		Resources.RegisterFinish<UISlider>(typeof(SettingsModuleV7), "volumeSlider", (settings, slider) => slider.onChange.Add(new EventDelegate((MonoBehaviour)settings, "OnVolumeChanged")));
		// where that army tab bar sits for two to eight armies
		Resources.RegisterArrayLength(typeof(MapBuilderScenarioDataTabModuleV7), "TabOffsetPositions", 7);
		// the loading label shows with the loading screen's other parts
		Resources.RegisterParent(typeof(BackgroundManager), "loadText", "loadElements");
	}

	// The tab bar in this field of the screen sends it this message when a tab is pressed.
	private static void TabMessage(Type screen, string field, string message)
	{
		Resources.RegisterFinish<TabManagerModuleV7>(screen, field, (owner, bar) =>
		{
			bar.messageTarget = owner.gameObject;
			bar.message = message;
		});
	}

	// The drop-down list in this field of the screen offers these items, the first one chosen,
	// shows its choice on the screen's label of that name (or its own) and calls the screen's
	// handler when it changes.
	private static void DropDown(Type screen, string field, string label, string handler, params string[] items)
	{
		Resources.RegisterFinish<UIPopupList>(screen, field, (owner, list) =>
		{
			list.items.AddRange(items);
			if (label != null)
				list.textLabel = owner.transform.Find(label).GetComponent<UILabel>();
			// the stored choice, shown on the label before any handler is wired
			if (items.Length > 0)
				list.value = items[0];
			list.onChange.Add(new EventDelegate((MonoBehaviour)owner, handler));
		});
	}

	/// <summary>
	/// The first scene: the backgrounds shown behind every screen, the boot object, which puts up
	/// the managers and loads the main menu, the account manager, which signs the saved primary
	/// account back in and tells the main menu once that is up, and the debug console.
	/// </summary>
	public static void LoadFirstScene()
	{
		SceneObject("BackgroundManager", null, typeof(BackgroundManager)).SetActive(true);
		SceneObject("Initializer", null, typeof(Initializer)).SetActive(true);
		SceneObject("AccountManager", null, typeof(AccountManager)).SetActive(true);
		SceneObject("DebugConsole", null, typeof(ZENVORIA.DebugConsole.DebugConsole)).SetActive(true);
	}

	// A scene's UI: its camera, which takes the touches and clicks, and the UI root with
	// TempUIInitializer, holding the (inactive) root module, which TempUIInitializer hands to the
	// UIManager and shows on its Start. content places what else the scene holds under the root
	// module before anything wakes.
	private static void UIScene(string moduleObjectName, Type module, Action<GameObject> content)
	{
		SceneObject("UI Camera", null, typeof(Camera), typeof(UICamera)).SetActive(true);
		GameObject ui = SceneObject("UI Root", null);
		GameObject root = SceneObject(moduleObjectName, ui.transform, module);
		if (content != null)
			content(root);
		ui.AddComponent<TempUIInitializer>();
		ui.SetActive(true);
	}

	// A box over one 100 by 100 cell of the map, on the layer that taps are tested against.
	private static void TouchArea(GameObject go, Vector3 center)
	{
		go.layer = LayerHelper.TouchInput;
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.center = center;
		box.size = new Vector3(100f, 1f, 100f);
	}

	// An inactive object holding the components, their stored references filled as in a prefab.
	private static GameObject SceneObject(string name, Transform parent, params Type[] components)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		if (parent != null)
			go.transform.SetParent(parent, false);
		foreach (Type t in components)
		{
			if (go.GetComponent(t) == null)
				go.AddComponent(t);
		}
		EngineLoop.FillReferences(go);
		return go;
	}
}
