using GolemArcana;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// A game: the host's GameModel builds the scenario's map from the shipped data, takes two
	// armies, deploys them and lets the army whose turn it is move a golem through its movement
	// screen.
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
			return makeup;
		}

		// Leaves a game in progress for the main menu, as the game's exit does.
		internal static void LeaveGame()
		{
			if (Network.isServer)
			{
				GameRoot.ExitGame();
				Assert.True(TestSetup.RunFramesUntil(() => LazySingletonBehavior<UIManager>.Instance.Root is MainMenuModuleV7, 10), "main menu not reached");
			}
		}

		// Hosts the shipped scenario S001 with two armies of one golem each, deploys both and
		// runs to the first army's turn, as the lobby, the deployment screen and the players do.
		internal static GameModel StartGame()
		{
			TestSetup.Boot();
			ContentManager content = LazySingletonBehavior<ContentManager>.Instance;
			Assert.True(TestSetup.RunFramesUntil(() => content.Ready));
			LeaveGame();
			ServerManager.CreateServer("Test", "S001", 2, 0);
			Assert.True(TestSetup.RunFramesUntil(() => !string.IsNullOrEmpty(ServerManager.hostPlayer)));
			string me = Network.player.guid;
			ServerManager.playerData[me] = new PlayerData("P1", me, "acc1");

			GameModel old = (GameModel)Object.FindObjectOfType(typeof(GameModel));
			Application.LoadLevel("Game");
			GameModel model = null;
			Assert.True(TestSetup.RunFramesUntil(() => (model = (GameModel)Object.FindObjectOfType(typeof(GameModel))) != null && model != old
				&& model.activeMap != null && model.activeMap.isInitialized), "map not built");

			string[][] armies = { new[] { "G001", "K101" }, new[] { "G002", "K102" } };
			Faction[] factions = { Faction.Faction_Durani_Empire, Faction.Faction_Gudanna_Dominion };
			for (int i = 0; i < 2; i++)
			{
				string json = JSONSerializer_Structs.SerializeToString_ArmyMakeup(Makeup(armies[i][0], armies[i][1], factions[i], i));
				int armyId = ServerManager.GetNextUniqueID();
				model.BeginCreateArmy(me, armyId, (int)factions[i], 100 + i, 1, 1, 0, json.Length, string.Empty, ServerManager.hostPlayer, i + 1);
				model.CreateArmy(me, armyId, json, ServerManager.hostPlayer);
			}
			Assert.True(TestSetup.RunFramesUntil(() => model.GameInitialized), "game not initialized");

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
			model.HandshakeArmyDeploymentDone(me);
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
		public void AnAbilityNeedsTheActionPointsItCosts()
		{
			GameModel model = StartGame();
			Army first = model.GetArmyByIndex(0);
			Ability move = FirstGolem(first).GetGolemMovement(0);
			Assert.Equal(Rules.AbilityUseStatus.OK, Rules.GetAbilityUseStatus(move) & Rules.AbilityUseStatus.NOT_ENOUGH_AP);

			first.ModifyAP(-first.CurrentAP);

			Assert.Equal(Rules.AbilityUseStatus.NOT_ENOUGH_AP, Rules.GetAbilityUseStatus(move) & Rules.AbilityUseStatus.NOT_ENOUGH_AP);
		}
	}
}
