using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Settings: the main menu's menu button opens the settings screen, whose changes are kept and
	// read back when it opens again, and whose credits list the shipped credits; in a game the
	// options tray's help lists the shipped help entries, and a row opens its entry.
	public class SettingsTests
	{
		private static T Named<T>(Component holder, string name) where T : Component
		{
			return Array.Find(holder.GetComponentsInChildren<T>(true), c => c.name == name);
		}

		[Fact]
		public void AChangedSettingIsKeptAndReadBack()
		{
			MainMenuModuleV7 menu = MapBuilderTests.MainMenu(AccountTests.Player());
			menu.OnHamburgerPress();
			SettingsModuleV7 settings = MapBuilderTests.Find<SettingsModuleV7>();
			bool autoSave = Named<UISprite>(settings, "autoSaveCheckOn").enabled;
			float volume = Named<UISlider>(settings, "volumeSlider").value;

			// autosave ticked the other way and the volume slider moved to half, then the screen
			// closed (a second press of the menu button) and opened again
			settings.OnAutoSaveGamePressed();
			Named<UISlider>(settings, "volumeSlider").value = 0.5f;
			menu.OnHamburgerPress();
			menu.OnHamburgerPress();
			settings = MapBuilderTests.Find<SettingsModuleV7>();

			Assert.Equal(!autoSave, Named<UISprite>(settings, "autoSaveCheckOn").enabled);
			Assert.Equal(!autoSave, GolemArcana.SaveManager.AutoSaveEnabled);
			Assert.Equal(0.5f, Named<UISlider>(settings, "volumeSlider").value);
			settings.OnAutoSaveGamePressed();
			Named<UISlider>(settings, "volumeSlider").value = volume;
			menu.OnHamburgerPress();
		}

		[Fact]
		public void TheCreditsListTheirEntries()
		{
			MainMenuModuleV7 menu = MapBuilderTests.MainMenu(AccountTests.Player());
			menu.OnHamburgerPress();
			MapBuilderTests.Find<SettingsModuleV7>().OnCreditsClicked();
			CreditsModuleV7 credits = MapBuilderTests.Find<CreditsModuleV7>();

			// top to bottom, as they scroll by
			CreditsEntry[] shown = credits.GetComponentsInChildren<CreditsEntry>();
			Array.Sort(shown, (a, b) => b.transform.localPosition.y.CompareTo(a.transform.localPosition.y));
			string[] entries = Array.ConvertAll(shown, e => Named<UILabel>(e, "header").text + ": " + Named<UILabel>(e, "entries").text);

			Assert.Equal(new[] { "Design: The design team", "Programming: The programming team", "Art: The art team" }, entries);
			credits.OnCloseClicked();
			menu.OnHamburgerPress();
		}

		[Fact]
		public void AHelpEntryOpensFromItsRow()
		{
			GameModelTests.StartGame();
			MainMenuListItemWidgetV7 row = null;
			Assert.True(TestSetup.RunFramesUntil(() => (row = Array.Find(UnityEngine.Object.FindObjectsOfType<MainMenuListItemWidgetV7>(),
				r => r.GetComponentInParent<HelpModuleV7>() != null && r.Label.text == "How to Play")) != null, 5), "help not listed");

			row.SendMessage("OnClick");

			EncounterPopupFullscreen entry = MapBuilderTests.Find<EncounterPopupFullscreen>();
			Assert.NotNull(entry);
			Assert.Equal("How to Play", Named<UILabel>(entry, "titleLabel").text);
			Assert.StartsWith("Move your golems", Named<UILabel>(entry, "messageLabel").text);
			UITexture picture = Named<UITexture>(entry, "popupImage");
			Assert.True(TestSetup.RunFramesUntil(() => picture.enabled && picture.mainTexture != null, 5), "help picture not shown");
			LazySingletonBehavior<UIManager>.Instance.DeployMessage(new ButtonMessage(FakePen.FAKE_PEN_DEVICE_NAME, (int)ButtonTypes.Confirm));
			Assert.True(TestSetup.RunFramesUntil(() => MapBuilderTests.Find<EncounterPopupFullscreen>() == null, 5), "help entry not closed");
		}
	}
}
