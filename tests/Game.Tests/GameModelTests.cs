using System.Collections.Generic;
using GolemArcana;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// A game: the host's GameModel builds the scenario's map from the shipped data, its lobby
	// seats two players with their armies, the armies deploy and the army whose turn it is moves
	// a golem through its movement screen.
	public class GameModelTests
	{
		internal static Golem FirstGolem(Army army)
		{
			Golem first = null;
			army.ForEachGolem(g => { if (!g.IsDummy && first == null) first = g; });
			return first;
		}

		// The upkeep screen at a turn's start waits for a tap; tap it.
		private static void TapUpkeep()
		{
			UpkeepModuleV7 upkeep = (UpkeepModuleV7)Object.FindObjectOfType(typeof(UpkeepModuleV7));
			if (upkeep != null && !upkeep.Hidden)
			{
				upkeep.Unyield();
			}
		}

		internal static ArmyMakeup Makeup(string golem, string knight, Faction faction, int index)
		{
			ArmyMakeup makeup = new ArmyMakeup();
			makeup.uiRep = new UIRep("Army" + index, string.Empty, string.Empty, string.Empty);
			makeup.applicableArmyIdx = index;
			makeup.declaredFaction = faction;
			GolemSelection selection = new GolemSelection();
			selection.golemId = golem;
			selection.armyOrderIdx = 0;
			selection.assignedKnights = new[] { knight };
			makeup.selectedGolems = new[] { selection };
			makeup.selectedAncientOnes = new string[0];
			makeup.bannerData = new[] { -1, -1, -1, -1, -1, -1 };
			return makeup;
		}

		// Leaves a game in progress for the main menu, as the game's exit does.
		internal static void LeaveGame()
		{
			if (Network.isServer)
			{
				GameRoot.ExitGame();
				// a player leaves once the turn's autosave is written
				Assert.True(TestSetup.RunFramesUntil(() => LazySingletonBehavior<UIManager>.Instance.GetFirstChild<MainMenuModuleV7>() != null && !SaveManager.SaveInProgress, 10), "main menu not reached");
			}
		}

		// The player's saved armies for the lobby: one golem with a knight of its faction, for two
		// factions of the shipped content, the first with an ancient one.
		internal static string[] SaveArmies(Account player)
		{
			GolemArcanaMetaData content = null;
			ContentManager.LoadMetaData(m => content = m);
			Assert.True(TestSetup.RunFramesUntil(() => content != null), "no content");
			DevelopmentState any = (DevelopmentState)~0;
			List<string> names = new List<string>();
			foreach (GolemMetaData golem in content.GolemsByDevelopmentState(any))
			{
				KnightMetaData knight = content.KnightsByDevelopmentState(any).Find(k => k.Faction == golem.Faction);
				string name = "Lobby " + golem.Faction;
				if (knight == null || names.Contains(name))
				{
					continue;
				}
				names.Add(name);
				if (player.GetSavedArmies().Find(a => a.ArmyName == name) == null)
				{
					ArmyMakeup makeup = Makeup(golem.FigureNumber, knight.FigureNumber, golem.Faction, 0);
					makeup.uiRep.name = name;
					makeup.buildPointValue = golem.TotalBuildPoints + knight.TotalBuildPoints;
					if (names.Count == 1)
					{
						AncientOneMetaData ancient = content.AncientOnesByDevelopmentState(any)[0];
						makeup.selectedAncientOnes = new[] { ancient.FigureNumber };
						makeup.buildPointValue += ancient.TotalBuildPoints;
					}
					SaveArmy(player, makeup);
				}
			}
			Assert.True(names.Count >= 2, "content has no two factions");
			return names.ToArray();
		}

		// An army saved to the account, once the cloud holds it (a new army syncs as the one
		// unsynced army of the account).
		internal static void SaveArmy(Account player, ArmyMakeup makeup)
		{
			ArmyReference army = new ArmyReference(makeup);
			player.SaveArmy(army);
			Assert.True(TestSetup.RunFramesUntil(() => !string.IsNullOrEmpty(army.ServerID)), "army not saved to the cloud");
		}

		// From the main menu the signed-in player starts a game server and the game, as a play
		// press does: what is open over the menu closes (the first-play screen of a first launch),
		// then, once the server is up, the game scene loads.
		internal static void LaunchGame(Account player, string serverName, string scenario, int players)
		{
			MapBuilderTests.MainMenu(player).PoolChildren();
			ServerManager.CreateServer(serverName, scenario, players, 0);
			Assert.True(TestSetup.RunFramesUntil(() => !string.IsNullOrEmpty(ServerManager.hostPlayer)));
			ServerManager.LaunchGame();
		}

		// The signed-in player hosts the shipped scenario S001 and gets the game's lobby: HOST (and
		// NEW GAME where games are saved), the BATTLES tab, the scenario's row, BEGIN.
		internal static ScenarioLobbyPositionModuleV7 HostS001(Account player)
		{
			SelectScenarioScenarioModuleV7 list = ScenarioListTests.OpenList(player);
			ScenarioListTests.PressTab(list.GetComponentInChildren<TabManagerModuleV7>(), Scenario.ListType.LIST_MULTIPLAYER);
			SelectScenarioListItemWidgetV7 row = null;
			Assert.True(TestSetup.RunFramesUntil(() => (row = System.Array.Find(list.GetComponentsInChildren<SelectScenarioListItemWidgetV7>(), r => ((Scenario)r.data).scenarioID == "S001")) != null), "S001 not listed");
			row.SendMessage("OnClick");
			list.OnBeginScenarioPress();
			ScenarioLobbyPositionModuleV7 positions = null;
			Assert.True(TestSetup.RunFramesUntil(() => (positions = MapBuilderTests.Find<ScenarioLobbyPositionModuleV7>()) != null && positions.AllPlayerPositions.Length == 2), "no lobby");
			return positions;
		}

		// On the lobby's army list a press on the army of that name, then on its select button,
		// which takes once the army's figures are loaded and opens the screen that follows.
		internal static T ChooseArmy<T>(string army) where T : Component
		{
			ArmyBuilderListItemWidgetV7 row = null;
			Assert.True(TestSetup.RunFramesUntil(() => (row = System.Array.Find(UnityEngine.Object.FindObjectsOfType<ArmyBuilderListItemWidgetV7>(),
				r => r.gameObject.activeInHierarchy && r.Label.text == army)) != null, 10), army + " not listed");
			row.SendMessage("OnClick");
			ScenarioLobbyArmyModuleV7 armies = MapBuilderTests.Find<ScenarioLobbyArmyModuleV7>();
			T next = null;
			Assert.True(TestSetup.RunFramesUntil(() => { armies.OnSelectArmyClicked(); return (next = MapBuilderTests.Find<T>()) != null; }, 10), army + " not taken");
			return next;
		}

		// A press on a seat, the player's choice on its sign-in screen, the army of that name and no
		// stylus for it.
		internal static void TakeSeat(ScenarioLobbyPositionModuleV7 positions, int seat, System.Action<ScenarioLobbyAccountSignInModuleV7> signIn, string army)
		{
			positions.AllPlayerPositions[seat].OnClicked();
			signIn(MapBuilderTests.Find<ScenarioLobbyAccountSignInModuleV7>());
			ChooseArmy<ScenarioLobbyStylusModuleV7>(army).OnFinalize();
			MapBuilderTests.PressOK();
			Assert.True(positions.AllPlayerPositions[seat].IsReady, "seat " + seat + " not ready");
		}

		// Hosts S001 and seats the signed-in player and a guest on this device, each with a saved
		// army (the first with an ancient one), begins, deploys both armies and runs to the first army's turn, as the players do.
		internal static GameModel StartGame()
		{
			TestSetup.Boot();
			Account player = AccountTests.Player();
			string[] armyNames = SaveArmies(player);
			ScenarioLobbyPositionModuleV7 positions = HostS001(player);
			GameModel model = (GameModel)UnityEngine.Object.FindObjectOfType(typeof(GameModel));

			TakeSeat(positions, 0, signIn => signIn.ConfirmUsePrimaryAccountClicked(), armyNames[0]);
			TakeSeat(positions, 1, signIn => { signIn.GotoGuestAccountClicked(); signIn.ConfirmSignInLocalClicked(); }, armyNames[1]);
			MapBuilderTests.Find<ScenarioLobbyModuleV7>().OnBeginClicked();
			Assert.True(TestSetup.RunFramesUntil(() => model.GameInitialized), "game not initialized");
			Assert.Equal(new[] { player.Username, "Guest 2" }, new[] { model.GetArmyByIndex(0).Username, model.GetArmyByIndex(1).Username });

			// deployment: each army's golem moves onto its army's deployment zone
			foreach (Army army in new[] { model.GetArmyByIndex(0), model.GetArmyByIndex(1) })
			{
				Golem golem = FirstGolem(army);
				Region zone = model.activeMap.GetAllSpawnLocationsForArmy(army)[0];
				model.SetCurrentArmy(army.GUID);
				golem.StartingLocation = zone;
				model.UseAbility(golem.PID, golem.GetGolemMovement(0).PID, zone.PID, 100, false, true, ServerManager.hostPlayer);
				Assert.True(TestSetup.RunFramesUntil(() => golem.CurrentLocation == zone, 5), golem + " not deployed");
			}
			model.HandshakeArmyDeploymentStart(ServerManager.hostPlayer);
			model.HandshakeArmyDeploymentDone(Network.player.guid);
			Army first = model.GetArmyByIndex(0);
			Assert.True(TestSetup.RunFramesUntil(() => { TapUpkeep(); return model.GameStarted && model.CurrentArmy == first.GUID && !model.WaitingForHandshake(); }), "first turn not reached");
			return model;
		}

		[Fact]
		public void TwoArmiesDeployAndAGolemMoves()
		{
			GameModel model = StartGame();
			Army first = model.GetArmyByIndex(0);

			// the first army's golem moves two regions on, for an action point: the stylus reads
			// the golem's move code, the region is tapped, the game asks to confirm, and confirm is
			// pressed
			Golem mover = FirstGolem(first);
			Region target = model.activeMap.GetRegionFromIndex(2, 1);
			int ap = first.CurrentAP;
			model.SendObjectSelectMessage(mover, FakePen.FAKE_PEN_DEVICE_NAME, new OIDCode(mover.OIDCode + OIDCode.GOLEM_MOVE_ONE_START - 1));
			// the map darkens where the golem can't go
			Assert.True(TestSetup.RunFramesUntil(() => System.Array.Exists(Object.FindObjectsOfType<RegionFlood>(), r => r.regionMaterial.color == MapFlood.darkenColor), 5), "no movement area");
			model.SendObjectSelectMessage(target, FakePen.FAKE_PEN_DEVICE_NAME, null);
			Assert.True(TestSetup.RunFramesUntil(() => System.Array.Exists(Object.FindObjectsOfType<UILabel>(), l => l.text == "CONFIRM 1 AP TO WALK"), 5), "no move prompt");
			LazySingletonBehavior<UIManager>.Instance.DeployMessage(new ButtonMessage(FakePen.FAKE_PEN_DEVICE_NAME, (int)ButtonTypes.Confirm));

			Assert.True(TestSetup.RunFramesUntil(() => mover.CurrentLocation == target, 5), mover + " did not move");
			Assert.True(TestSetup.RunFramesUntil(() => first.CurrentAP < ap, 2), "the move cost no action point");
		}

		[Fact]
		public void OnlyTheArmyInTurnControlsItsGolemsUntilItEndsTheTurn()
		{
			GameModel model = StartGame();
			Army first = model.GetArmyByIndex(0), second = model.GetArmyByIndex(1);
			Golem mine = FirstGolem(first), theirs = FirstGolem(second);
			Assert.True(model.CanControl(mine));
			Assert.False(model.CanControl(theirs));

			// GameRoot's end-turn button
			model.ChangePhaseUI(ServerManager.hostPlayer);
			model.HandshakeEndTurnStart(model.CurrentArmy, Network.player.guid);

			Assert.True(TestSetup.RunFramesUntil(() => { TapUpkeep(); return model.CurrentArmy == second.GUID && !model.WaitingForHandshake(); }), "turn not handed on");
			Assert.False(model.CanControl(mine));
			Assert.True(model.CanControl(theirs));
		}

		[Fact]
		public void BeginIsRefusedWhileAPositionIsEmpty()
		{
			TestSetup.Boot();
			Account player = AccountTests.Player();
			string[] armyNames = SaveArmies(player);
			ScenarioLobbyPositionModuleV7 positions = HostS001(player);
			GameModel model = (GameModel)UnityEngine.Object.FindObjectOfType(typeof(GameModel));
			TakeSeat(positions, 0, signIn => signIn.ConfirmUsePrimaryAccountClicked(), armyNames[0]);

			MapBuilderTests.Find<ScenarioLobbyModuleV7>().OnBeginClicked();

			Popup refused = MapBuilderTests.Find<Popup>();
			Assert.NotNull(refused);
			Assert.Contains(refused.GetComponentsInChildren<UILabel>(), l => l.text == "PLAYER 2: AVAILABLE");
			EngineLoop.RunFrame();
			Assert.Single(model.Armies);
			Assert.NotNull(MapBuilderTests.Find<ScenarioLobbyModuleV7>());
		}

		// On a first launch the first-play screen opens over the main menu; skipping the stylus
		// pairing starts the tutorial scenario, whose armies are its prebuilt ones, with no lobby.
		[Fact]
		public void FirstPlayTutorialGetsItsPrebuiltArmiesWithoutTheLobby()
		{
			MainMenuModuleV7 menu = MapBuilderTests.MainMenu(AccountTests.Player());
			Initializer.ResetFirstLaunch();
			Loader.LoadScene("MainMenu");
			FirstPlayModuleV7 firstPlay = null;
			Assert.True(TestSetup.RunFramesUntil(() => MapBuilderTests.Find<MainMenuModuleV7>() != menu && (firstPlay = MapBuilderTests.Find<FirstPlayModuleV7>()) != null, 10), "no first-play screen");

			firstPlay.OnStartClicked();
			firstPlay.SkipPairingClicked();

			GameModel model = null;
			Assert.True(TestSetup.RunFramesUntil(() => (model = (GameModel)UnityEngine.Object.FindObjectOfType(typeof(GameModel))) != null && model.GameInitialized), "tutorial not started");
			Assert.True(model.activeScenario.isTutorial);
			Assert.Null(MapBuilderTests.Find<ScenarioLobbyPositionModuleV7>());
			for (int i = 0; i < model.activeScenario.numberOfArmies; i++)
			{
				Assert.Equal(model.activeScenario.prebuiltArmies[i].uiRep.name, model.GetArmyByIndex(i).ArmyName);
			}
		}

		[Fact]
		public void AnAbilityNeedsTheActionPointsItCosts()
		{
			GameModel model = StartGame();
			Army first = model.GetArmyByIndex(0);
			Ability move = FirstGolem(first).GetGolemMovement(0);
			Assert.Equal(Rules.AbilityUseStatus.OK, Rules.GetAbilityUseStatus(move) & Rules.AbilityUseStatus.NOT_ENOUGH_AP);

			first.ModifyAP(-first.CurrentAP);

			Assert.Equal(Rules.AbilityUseStatus.NOT_ENOUGH_AP, Rules.GetAbilityUseStatus(move) & Rules.AbilityUseStatus.NOT_ENOUGH_AP);
		}

		// GameRoot's end-turn button, then the next army's upkeep tapped.
		private static void EndTurn(GameModel model, Army next)
		{
			model.ChangePhaseUI(ServerManager.hostPlayer);
			model.HandshakeEndTurnStart(model.CurrentArmy, Network.player.guid);
			Assert.True(TestSetup.RunFramesUntil(() => { TapUpkeep(); return model.CurrentArmy == next.GUID && !model.WaitingForHandshake(); }), "turn not handed on");
		}

		// Uses a figure's ability as its screen does and runs it to its end.
		private static TargetingInfo Use(GameModel model, ICombatParticipant user, Ability ability, int targetID, int dieRoll)
		{
			TargetingInfo before = model.lastTargetInfo;
			model.UseAbility(user.PID, ability.PID, targetID, dieRoll, false, false, ServerManager.hostPlayer);
			Assert.True(TestSetup.RunFramesUntil(() => model.lastTargetInfo != null && model.lastTargetInfo != before, 5), ability + " did not run");
			return model.lastTargetInfo;
		}

		[Fact]
		public void AnAttackRolledOverItsChanceToHitMissesAndDealsNoDamage()
		{
			GameModel model = StartGame();
			Army second = model.GetArmyByIndex(1);
			Golem target = FirstGolem(model.GetArmyByIndex(0)), shooter = FirstGolem(second);
			EndTurn(model, second);
			Ability dart = shooter.GetAbility(0);
			int health = target.CurrentHealth;

			Assert.Equal(false, Use(model, shooter, dart, target.PID, Rules.DEFAULT_DIE_ROLL_FAILURE).Targets[0].success);
			Assert.Equal(health, target.CurrentHealth);
			Assert.Equal(true, Use(model, shooter, dart, target.PID, Rules.DEFAULT_DIE_ROLL_SUCCESS).Targets[0].success);
			Assert.True(target.CurrentHealth < health);

			// a hit that kills the first army's only golem scores the titan's kill and the army's
			// destruction once each (S001: 10 and 10)
			int points = second.VictoryPoints;
			target.ModifyHealth(target.CurrentHealth - 1, Operation.Operation_Subtract);
			Use(model, shooter, dart, target.PID, Rules.DEFAULT_DIE_ROLL_SUCCESS);
			Assert.True(TestSetup.RunFramesUntil(() => second.VictoryPoints != points, 10), "the kill scored nothing");
			Assert.Equal(points + 20, second.VictoryPoints);
		}

		[Fact]
		public void AKnightsPushDisplacesTheTargetGolem()
		{
			GameModel model = StartGame();
			Golem mine = FirstGolem(model.GetArmyByIndex(0)), theirs = FirstGolem(model.GetArmyByIndex(1));
			Knight knight = mine.GetKnight(0);

			Push.PushData push = Assert.Single(Use(model, knight, knight.GetAbility(0), theirs.PID, Rules.DEFAULT_DIE_ROLL_SUCCESS).pushData);
			Assert.Same(theirs, push.pushed);
			Assert.Equal(1, push.distance);
		}

		[Fact]
		public void AKnightsTeleportDisplacesTheTargetGolem()
		{
			GameModel model = StartGame();
			Army second = model.GetArmyByIndex(1);
			Golem mine = FirstGolem(model.GetArmyByIndex(0)), theirs = FirstGolem(second);
			EndTurn(model, second);
			Knight knight = theirs.GetKnight(0);

			Teleport.TeleportData teleport = Assert.Single(Use(model, knight, knight.GetAbility(0), mine.PID, Rules.DEFAULT_DIE_ROLL_SUCCESS).teleportData);
			Assert.Same(mine, teleport.target);
		}

		[Fact]
		public void AMeleeGolemChargesAGolemWithinItsMoveAndStopsBesideIt()
		{
			GameModel model = StartGame();
			Golem mine = FirstGolem(model.GetArmyByIndex(0)), theirs = FirstGolem(model.GetArmyByIndex(1));
			// their golem stands two regions from mine, within its move
			Region near = model.activeMap.GetRegionFromIndex(2, 1);
			model.UseAbility(theirs.PID, theirs.GetGolemMovement(0).PID, near.PID, 100, false, true, ServerManager.hostPlayer);
			Assert.True(TestSetup.RunFramesUntil(() => theirs.CurrentLocation == near && model.CanControl(mine), 5), "not placed");
			int health = theirs.CurrentHealth;

			// the stylus reads the golem's melee ability, the map lights where it can charge, their
			// golem is tapped on the board and the charge confirmed
			model.SendObjectSelectMessage(mine, FakePen.FAKE_PEN_DEVICE_NAME, new OIDCode(mine.OIDCode + OIDCode.GOLEM_ATTACK_ONE_START - 1));
			Assert.True(TestSetup.RunFramesUntil(() => System.Array.Exists(Object.FindObjectsOfType<RegionFlood>(), r => r.regionMaterial.color == MapFlood.darkenColor), 5), "no charge area");
			Assert.NotEqual(MapFlood.darkenColor, MapBuilderTests.Find<MapFlood>().GetRegionFlood(near).regionMaterial.color);
			MapBuilderTests.TapOnMap(theirs.GameRep.thisTransform.position + new Vector3(0f, 24f, 0f));
			Assert.True(TestSetup.RunFramesUntil(() => System.Array.Exists(Object.FindObjectsOfType<UILabel>(), l => l.text == "CONFIRM 3 AP STONE FIST"), 5), "no charge prompt");
			LazySingletonBehavior<UIManager>.Instance.DeployMessage(new ButtonMessage(FakePen.FAKE_PEN_DEVICE_NAME, (int)ButtonTypes.Confirm));

			Assert.True(TestSetup.RunFramesUntil(() => model.lastTargetInfo != null && model.lastTargetInfo.chargeData != null, 5), "no charge");
			Assert.Equal(model.activeMap.GetRegionFromIndex(1, 1), model.lastTargetInfo.chargeData.adjacentRegion);
			// the results are confirmed: the golem moves in, into the charged region where its golem
			// was pushed out, else beside it
			GolemAbilityTargetingInfoModuleV6 results = MapBuilderTests.Find<GolemAbilityTargetingInfoModuleV6>();
			Assert.True(TestSetup.RunFramesUntil(() => results.GetResultsStage == GolemAbilityTargetingInfoModuleV6.ResultsStage.RESULTS_END, 5), "no results");
			LazySingletonBehavior<UIManager>.Instance.DeployMessage(new ButtonMessage(FakePen.FAKE_PEN_DEVICE_NAME, (int)ButtonTypes.Confirm));
			Assert.True(TestSetup.RunFramesUntil(() => mine.CurrentLocation == (theirs.CurrentLocation == near ? model.lastTargetInfo.chargeData.adjacentRegion : near), 5), "did not charge in");
			Assert.True(theirs.CurrentHealth < health);
		}

		[Fact]
		public void AnAncientOnesMiracleReachesEveryEnemyGolemForItsMana()
		{
			GameModel model = StartGame();
			Army first = model.GetArmyByIndex(0);
			Golem mine = FirstGolem(first), theirs = FirstGolem(model.GetArmyByIndex(1));
			AncientOne ancient = first.GetAncientOnes()[0];
			int mana = first.CurrentMana, myDodge = mine.CurrentDodge, theirDodge = theirs.CurrentDodge;

			Use(model, ancient, ancient.Miracle, Rules.TARGET_MAP_WIDE_ID, Rules.DEFAULT_DIE_ROLL_SUCCESS);

			Assert.True(theirs.CurrentDodge < theirDodge);
			Assert.Equal(myDodge, mine.CurrentDodge);
			Assert.True(first.CurrentMana < mana);
		}
	}
}
