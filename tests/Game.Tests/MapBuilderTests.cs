using System;
using System.IO;
using GolemArcana;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The scenario creator: from the main menu a signed-in player opens the map builder, drags a
	// tile onto the map, picks three armies on the scenario data tab, drags a deployment zone for
	// them, names the scenario and saves it to the account; the load list shows it and pressing
	// it (and OK) puts the tile, the zone and the armies back; a tap selects the tile for its
	// controls.
	public class MapBuilderTests
	{
		internal static T Find<T>() where T : Component
		{
			foreach (T found in UnityEngine.Object.FindObjectsOfType<T>())
			{
				if (found.gameObject.activeInHierarchy)
				{
					return found;
				}
			}
			return null;
		}

		// The main menu (a game in progress is left first), once the content is in and the
		// signed-in player's account is synced.
		internal static MainMenuModuleV7 MainMenu(Account player)
		{
			TestSetup.Boot();
			GameModelTests.LeaveGame();
			MainMenuModuleV7 menu = null;
			Assert.True(TestSetup.RunFramesUntil(() => (menu = LazySingletonBehavior<UIManager>.Instance.GetFirstChild<MainMenuModuleV7>() as MainMenuModuleV7) != null
				&& LazySingletonBehavior<ContentManager>.Instance.Ready && !AccountManager.Instance.WaitingForActiveUserSwitch() && player.CanEnterArmyBuilder), "main menu not ready");
			return menu;
		}

		// The popup on top answered with OK.
		internal static void PressOK()
		{
			Popup popup = null;
			Assert.True(TestSetup.RunFramesUntil(() => (popup = Find<Popup>()) != null, 5), "no popup");
			popup.HandleOK();
			EngineLoop.RunFrame();
		}

		// A tap on the board at this point of the world, as the map's camera shows it.
		internal static void TapOnMap(Vector3 world)
		{
			Vector3 at = Find<FocusCameraV5>().thisCamera.WorldToScreenPoint(world);
			Input.SetMousePosition(at);
			LazySingletonBehavior<UIManager>.Instance.DeployMessage(new UIGestureMessage(UIGestures.GestureType.TAP, 0f, at, at, Screen.dpi));
		}

		// A press on a list row, then a move of the pointer to the right of it, as a drag starts.
		private static void DragRight(MonoBehaviour row, Action hoverOver, Action dragged)
		{
			Input.SetMousePosition(UICamera.currentCamera.WorldToScreenPoint(row.transform.position));
			hoverOver();
			Input.SetMousePosition(Input.mousePosition + new Vector3(40, 0, 0));
			dragged();
		}

		[Fact]
		public void PlacedTileAndZoneAreSavedAndLoadedBack()
		{
			Account player = AccountTests.Player();
			MainMenuModuleV7 menu = MainMenu(player);
			menu.OnScenarioBuilderPress();
			Assert.True(TestSetup.RunFramesUntil(() => MapBuilderModuleV7.MapBuilder != null && MapBuilderModuleV7.MapBuilder.PrimaryAccount != null), "map builder not open");
			MapBuilderModuleV7 builder = MapBuilderModuleV7.MapBuilder;
			MapBuilderMapModuleV7 map = builder.MapModule;
			MapBuilderOptionsTrayV7 tray = builder.OptionsTray;

			tray.tilesTab.ToggleExpanded();
			MapBuilderTileWidgetV7 tile = tray.tilesTab.GetComponentInChildren<MapBuilderTileWidgetV7>();
			DragRight(tile, tile.OnHoverOver, tile.TileSelected);
			map.HandleRelease();
			Tile placed = Assert.Single(map.createdTiles);
			tray.scenarioDataTab.ToggleExpanded();
			Array.Find(tray.scenarioDataTab.GetComponentsInChildren<UIPopupList>(), l => l.name == "numberOfPlayersDropdown").value = "3";
			// army 0 takes army 1 as its ally; army 1's own tab shows none of that
			UIButton[] buttons = tray.scenarioDataTab.GetComponentsInChildren<UIButton>(true);
			UIButton.current = Array.FindAll(buttons, b => b.name == "AllianceButtons")[1];
			tray.scenarioDataTab.OnAllianceBoxClicked();
			UIButton.current = Array.FindAll(buttons, b => b.name == "PlayerTabButtons")[1];
			tray.scenarioDataTab.OnTabClicked();
			Assert.DoesNotContain(tray.scenarioDataTab.GetComponentsInChildren<Transform>(true), t => t.name == "allianceSelectedIcons" && t.gameObject.activeSelf);
			tray.zonesTab.ToggleExpanded();
			MapBuilderZoneIconWidgetV7 zone = Array.Find(tray.zonesTab.GetComponentsInChildren<MapBuilderZoneIconWidgetV7>(), z => z.GetComponentInChildren<UILabel>().text == "Deployment Zone");
			DragRight(zone, zone.OnHoverOver, zone.ItemSelected);
			map.HandleRelease();
			MapBuilderDeploymentPopupModuleV7 armies = Find<MapBuilderDeploymentPopupModuleV7>();
			armies.ToggleArmyBox(0);
			armies.ToggleArmyBox(1);
			Assert.False(map.ValidateDeploymentZones());
			armies.ToggleArmyBox(2);
			armies.ClosePopup();
			Assert.True(map.ValidateDeploymentZones());

			builder.TitleBar.scenarioNameInput.value = "Test Skirmish";
			tray.menuTab.SaveScenarioClicked();
			string folder = Path.Combine(Application.persistentDataPath, "Accounts", player.Username.ToLower(), "UserScenarios");
			Assert.Single(Directory.GetFiles(folder, "*" + MapBuilderModuleV7.SCENARIO_EXTENSION));

			builder.TitleBar.LoadClicked();
			SelectScenarioListItemWidgetV7 saved = null;
			Assert.True(TestSetup.RunFramesUntil(() => (saved = Array.Find(UnityEngine.Object.FindObjectsOfType<SelectScenarioListItemWidgetV7>(),
				r => r.data is Scenario && ((Scenario)r.data).ScenarioName == "Test Skirmish")) != null, 10), "saved scenario not listed");
			saved.SendMessage("OnClick");
			PressOK();
			Assert.True(TestSetup.RunFramesUntil(() => map.createdTiles.Count == 1 && map.createdTiles[0] != placed && map.createdZones.Count == 1, 5), "scenario not loaded back");
			Assert.Equal(3, builder.ActiveScenario.numberOfArmies);

			// a tap on the tile (away from the zone on it) selects it, so its delete button removes it
			EngineLoop.RunFrame();
			TapOnMap(map.createdTiles[0].regions[0].GameRep.thisTransform.position);
			map.DeleteTile();
			Assert.Empty(map.createdTiles);

			tray.menuTab.DiscardAndExitClicked();
			PressOK();
			Assert.True(TestSetup.RunFramesUntil(() => LazySingletonBehavior<UIManager>.Instance.GetFirstChild<MainMenuModuleV7>() != null, 10), "main menu not reached");
		}
	}
}
