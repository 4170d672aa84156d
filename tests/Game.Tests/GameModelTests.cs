using GolemArcana;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// A game: the host's GameModel builds the scenario's map from the shipped data, takes two
	// armies, deploys them and lets the army whose turn it is move a golem.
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
				Assert.True(TestSetup.RunFramesUntil(() => LazySingletonBehavior<UIManager>.Instance.GetFirstChild<MainMenuModuleV7>() != null, 10), "main menu not reached");
			}
		}

		// Hosts the shipped scenario S001 with two armies of one golem each (the first with an
		// ancient one), deploys both and runs to the first army's turn, as the lobby, the
		// deployment screen and the players do.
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

			string[][] armies = { new[] { "G1", "K101" }, new[] { "G2", "K102" } };
			Faction[] factions = { Faction.Faction_Durani_Empire, Faction.Faction_Gudanna_Dominion };
			for (int i = 0; i < 2; i++)
			{
				ArmyMakeup makeup = Makeup(armies[i][0], armies[i][1], factions[i], i);
				makeup.selectedAncientOnes = i == 0 ? new[] { "A1" } : makeup.selectedAncientOnes;
				string json = JSONSerializer_Structs.SerializeToString_ArmyMakeup(makeup);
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

			// the first army's golem moves two regions on, for an action point
			Golem mover = FirstGolem(first);
			Region target = model.activeMap.GetRegionFromIndex(2, 1);
			int ap = first.CurrentAP;
			model.UseAbility(mover.PID, mover.GetGolemMovement(0).PID, target.PID, Rules.NEEDS_DIE_ROLL, false, false, ServerManager.hostPlayer);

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

			// the melee ability's targeting, as its screen holds it: the golem is tapped, then confirmed
			AbilityTargetingModuleV6 targeting = AbilityTargetingModuleV6.CreateMe();
			LazySingletonBehavior<UIManager>.Instance.Root.AddChild(targeting);
			targeting.SetData(mine.GetAbility(0));
			targeting.HandleMessage(new ObjectSelectMessage(theirs, null));
			Assert.True(targeting.IsCharging);
			Assert.True(targeting.OnConfirm(Rules.SKIP_DIE_ROLL));

			Assert.True(TestSetup.RunFramesUntil(() => model.lastTargetInfo != null && model.lastTargetInfo.chargeData != null, 5), "no charge");
			Assert.Equal(model.activeMap.GetRegionFromIndex(1, 1), model.lastTargetInfo.chargeData.adjacentRegion);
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
