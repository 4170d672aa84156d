using System.Threading.Tasks;
using Parse;
using UnityEngine;
using Xunit;
using ZENVORIA.Logging;

namespace Game.Tests
{
	// The start: the player boots the game, which loads the "MainMenu" scene and shows the
	// main menu with what the game's own code writes on its labels; as it comes up the menu
	// shows the backend's message of the day and checks this version against the backend's.
	public class StartTests
	{
		private static UILabel Label(string name)
		{
			foreach (UILabel label in Object.FindObjectsOfType<UILabel>())
			{
				if (label.name == name && label.enabled)
				{
					return label;
				}
			}
			return null;
		}

		// The main menu scene loaded again (a game in progress is left first): its menu takes the
		// place of the one shown.
		internal static MainMenuModuleV7 ReloadMainMenu()
		{
			GameModelTests.LeaveGame();
			UIModule shown = LazySingletonBehavior<UIManager>.Instance.Root;
			Loader.LoadScene("MainMenu");
			MainMenuModuleV7 menu = null;
			Assert.True(TestSetup.RunFramesUntil(() => (menu = LazySingletonBehavior<UIManager>.Instance.GetFirstChild<MainMenuModuleV7>() as MainMenuModuleV7) != null
				&& LazySingletonBehavior<UIManager>.Instance.Root != shown, 10), "main menu not reloaded");
			return menu;
		}

		// A backend object as the server holds it, changed and saved back (the old value returned).
		private static object SetOnBackend(string className, string objectId, string key, object value)
		{
			Task<ParseObject> fetched = ParseObject.GetQuery(className).GetAsync(objectId, System.Threading.CancellationToken.None);
			Assert.True(TestSetup.RunFramesUntil(() => fetched.IsCompleted, 5) && !fetched.IsFaulted, className + " not fetched");
			object old = fetched.Result[key];
			fetched.Result[key] = value;
			Task saved = fetched.Result.SaveAsync();
			Assert.True(TestSetup.RunFramesUntil(() => saved.IsCompleted, 5) && !saved.IsFaulted, className + " not saved");
			return old;
		}

		[Fact]
		public void StartShowsTheMainMenu()
		{
			if (!TestSetup.Boot())
			{
				// booted by an earlier test, which may have left the menu: the scene loads again
				ReloadMainMenu();
			}

			UILabel account = null;
			Assert.True(TestSetup.RunFramesUntil(() => (account = Label("accountNameValueLabel")) != null && !string.IsNullOrEmpty(account.text), 10));

			Assert.Equal("MainMenuModuleV7", account.transform.parent.name);
			Account primary = AccountManager.PrimaryAccount;
			Assert.Equal(primary == null ? "PLEASE SIGN IN" : "SIGNED IN: " + primary.Username, account.text);
		}

		[Fact]
		public void TheNewsFeedsMessageOfTheDayShowsOnTheMainMenu()
		{
			TestSetup.Boot();
			const string news = "League night this Friday";
			object old = SetOnBackend("NewsFeed", BuildConfiguration.MESSAGE_OF_THE_DAY_OBJECT_ID, "feedData", news);

			MainMenuModuleV7 menu = ReloadMainMenu();

			UILabel motd = System.Array.Find(menu.GetComponentsInChildren<UILabel>(true), l => l.name == "motdLabel");
			bool shown = TestSetup.RunFramesUntil(() => motd.text == news && menu.transform.Find("motdSection").gameObject.activeSelf, 5);
			SetOnBackend("NewsFeed", BuildConfiguration.MESSAGE_OF_THE_DAY_OBJECT_ID, "feedData", old);
			Assert.True(shown, "message of the day not shown: " + motd.text);
		}

		// The check logs its outcome (debug level); another version than the backend's live and
		// dev ones is reported as invalid.
		[Fact]
		public void TheVersionCheckPassesForThisVersionAndReportsAnother()
		{
			TestSetup.Boot();
			RollingLogCapture log = new RollingLogCapture("version", 1000);
			LogLevel level;
			Logger.GetLoggerLevel("UIModule", out level);
			Logger.SetLoggerLevel("UIModule", LogLevel.Debug);
			Logger.AddAppender("UIModule", log);

			ReloadMainMenu();
			bool valid = TestSetup.RunFramesUntil(() => log.ToString().Contains("Valid Version!"), 10);
			object live = SetOnBackend("Version", "0ogAjLseyA", "currentVersion", "0.9");
			object dev = SetOnBackend("Version", "h1DwVA20Gb", "currentVersion", "0.9");
			ReloadMainMenu();
			bool invalid = TestSetup.RunFramesUntil(() => log.ToString().Contains("Version is invalid " + AppVersionInfo.BundleVersion + " vs 0.9"), 10);

			SetOnBackend("Version", "0ogAjLseyA", "currentVersion", live);
			SetOnBackend("Version", "h1DwVA20Gb", "currentVersion", dev);
			Logger.ClearAppender("UIModule");
			Logger.SetLoggerLevel("UIModule", level);
			Assert.True(valid, "version " + AppVersionInfo.BundleVersion + " not valid");
			Assert.True(invalid, "another version not reported");
		}
	}
}
