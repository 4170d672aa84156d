using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The start: the player boots the game, which loads the "MainMenu" scene and shows the
	// main menu with what the game's own code writes on its labels.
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

		[Fact]
		public void StartShowsTheMainMenu()
		{
			if (!TestSetup.Boot())
			{
				// booted by an earlier test, which may have left the menu: the scene loads again
				// and its menu takes the place of the one shown
				UIModule shown = LazySingletonBehavior<UIManager>.Instance.Root;
				Loader.LoadScene("MainMenu");
				Assert.True(TestSetup.RunFramesUntil(() => LazySingletonBehavior<UIManager>.Instance.GetFirstChild<MainMenuModuleV7>() != null && LazySingletonBehavior<UIManager>.Instance.Root != shown, 10));
			}

			UILabel account = null;
			Assert.True(TestSetup.RunFramesUntil(() => (account = Label("accountNameValueLabel")) != null && !string.IsNullOrEmpty(account.text), 10));

			Assert.Equal("MainMenuModuleV7", account.transform.parent.name);
			Account primary = AccountManager.PrimaryAccount;
			Assert.Equal(primary == null ? "PLEASE SIGN IN" : "SIGNED IN: " + primary.Username, account.text);
		}
	}
}
