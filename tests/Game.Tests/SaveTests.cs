using System;
using System.IO;
using Ionic.Zlib;
using GolemArcana;
using UnityEngine;
using Xunit;
using ZENVORIA.Logging;

namespace Game.Tests
{
	// Saves: SaveManager writes the game in progress and lists it, and the saved game starts
	// again as it was; an army saved to the player's account is kept on disk and in the cloud.
	public class SaveTests
	{
		[Fact]
		public void SavedGameLoadsBackAsItWas()
		{
			GameModel model = GameModelTests.StartGame();
			Army first = model.GetArmyByIndex(0);
			Golem golem = GameModelTests.FirstGolem(first);
			int golemId = golem.PID, regionId = golem.CurrentLocation.PID, currentArmy = model.CurrentArmy;
			string name = "test " + Guid.NewGuid().ToString("N");

			Assert.True(SaveManager.SaveGame(name, model, false, false));
			GameModelTests.LeaveGame();

			// the main menu lists the save, and loading it shows the loading screen
			GolemSaveHeader header = Array.Find(SaveManager.LoadAllHeaders(), h => h.FileName == name);
			Assert.NotNull(header);
			// the load runs its steps as the content manager's buffered processes, which report a failure
			RollingLogCapture steps = new RollingLogCapture("load", 100000);
			Logger.AddAppender("ContentManager", steps);
			BackgroundManager.ShowLoadingBackground();
			SaveSynchronizer.StartSavedGame(header);

			GameModel loaded = null;
			bool done = TestSetup.RunFramesUntil(() => (loaded = (GameModel)UnityEngine.Object.FindObjectOfType(typeof(GameModel))) != null
				&& loaded != model && loaded.GameInitialized);
			Logger.ClearAppender("ContentManager");
			Assert.True(done, "saved game did not load");
			string log = steps.ToString();
			int failed = log.IndexOf("Buffered process failed");
			Assert.True(failed < 0, failed < 0 ? null : log.Substring(failed, Math.Min(400, log.Length - failed)));
			Assert.Equal(currentArmy, loaded.CurrentArmy);
			Assert.Equal(model.Armies.Count, loaded.Armies.Count);
			Golem back = loaded.GetGolem(golemId);
			Assert.NotNull(back);
			Assert.Equal(regionId, back.CurrentLocation.PID);
		}

		// A game of the signed-in player saved in an earlier run (its armies belong to that run's
		// player id), the main menu's HOST list of saves, and that save's row in it.
		private static LoadGameEntryListItemV7 RowOfAGameSavedInAnEarlierRun(Action<string> damage)
		{
			Account player = AccountTests.Player();
			GameModel model = GameModelTests.StartGame();
			foreach (Army army in model.Armies)
			{
				army.AccountID = player.ID;
				army.OverrideOwnerPlayer(army.playerId.Replace(Network.player.guid, "earlier run"));
			}
			string name = "test " + Guid.NewGuid().ToString("N");
			Assert.True(SaveManager.SaveGame(name, model, false, false));
			damage(Path.Combine(SaveManager.SAVE_PATH, name + SaveManager.SAVE_EXT));

			MapBuilderTests.MainMenu(player).OnHostPress();
			LoadGameEntryListItemV7 row = null;
			Assert.True(TestSetup.RunFramesUntil(() => (row = Array.Find(UnityEngine.Object.FindObjectsOfType<LoadGameEntryListItemV7>(), r => r.SaveHeader != null && r.SaveHeader.FileName == name)) != null, 10), "save not listed");
			return row;
		}

		[Fact]
		public void GameSavedInAnEarlierRunIsPlayedByThisRunsPlayers()
		{
			RowOfAGameSavedInAnEarlierRun(path => { }).LoadClicked();

			GameModel loaded = null;
			Assert.True(TestSetup.RunFramesUntil(() => (loaded = MapBuilderTests.Find<GameModel>()) != null && loaded.GameInitialized), "saved game did not load");
			Army inTurn = loaded.GetArmy(loaded.CurrentArmy);
			Assert.True(TestSetup.RunFramesUntil(() => loaded.CanControl(GameModelTests.FirstGolem(inTurn)), 5), "the army in turn can't be played");
		}

		[Fact]
		public void SaveWithDamagedGameDataGivesTheMenuBackWithAMessage()
		{
			// the game data after the header is cut short
			LoadGameEntryListItemV7 row = RowOfAGameSavedInAnEarlierRun(path =>
			{
				byte[] data = GZipStream.UncompressBuffer(File.ReadAllBytes(path));
				Array.Resize(ref data, data.Length / 2);
				File.WriteAllBytes(path, GZipStream.CompressBuffer(data));
			});

			row.LoadClicked();

			Assert.True(TestSetup.RunFramesUntil(() => Array.Exists(UnityEngine.Object.FindObjectsOfType<UILabel>(), l => l.text == "Save File Error" && l.GetComponentInParent<Popup>() != null), 5), "no message");
			Assert.False(BackgroundManager.IsLoading);
			Assert.NotNull(LazySingletonBehavior<UIManager>.Instance.GetFirstChild<MainMenuModuleV7>());
			SaveManager.DeleteSave(row.SaveHeader.FileName);
		}

		[Fact]
		public void SavedArmyLoadsBackFromDiskAndReachesTheCloud()
		{
			Account account = AccountTests.Player();
			ArmyMakeup makeup = GameModelTests.Makeup("G3", "K101", Faction.Faction_Durani_Empire, 0);
			makeup.uiRep.name = "Saved " + Guid.NewGuid().ToString("N");
			ArmyReference army = new ArmyReference(makeup);

			account.SaveArmy(army);

			ArmyReference back = Account.LoadFromDisk(account.Username).GetSavedArmyReferences().Find(a => a.ArmyName == makeup.uiRep.name);
			Assert.NotNull(back);
			Assert.Equal("G3", back.Makeup.selectedGolems[0].golemId);
			Assert.True(TestSetup.RunFramesUntil(() => !string.IsNullOrEmpty(army.ServerID)), "army not saved to the cloud");
		}
	}
}
