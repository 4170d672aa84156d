using System;
using GolemArcana;
using UnityEngine;
using Xunit;
using ZENVORIA.Logging;

namespace Game.Tests
{
	// Saved games: SaveManager writes the game in progress and lists it, and the saved game
	// starts again as it was.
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
	}
}
