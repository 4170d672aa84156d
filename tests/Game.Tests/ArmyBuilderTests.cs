using System;
using GolemArcana;
using Xunit;

namespace Game.Tests
{
	// The army creator: from the main menu a signed-in player starts a new army, picks its
	// faction and names it, adds a golem with a knight from the shipped content and saves the
	// army; it is stored on the account and listed again when the army creator opens next.
	public class ArmyBuilderTests
	{
		// A press on the first row of the list that holds data (not a header), until it is taken.
		private static void PressFirstRow(UIModule list, Func<ArmyBuilderListItemWidgetV7, bool> pressed)
		{
			ArmyBuilderListItemWidgetV7 row = null;
			Assert.True(TestSetup.RunFramesUntil(() => (row = Array.Find(list.GetComponentsInChildren<ArmyBuilderListItemWidgetV7>(), r => r.data != null)) != null, 5), "list empty");
			row.SendMessage("OnClick");
			Assert.True(TestSetup.RunFramesUntil(() => pressed(row), 5), "row not taken");
		}

		private static ArmyBuilderArmyModuleV7 OpenArmyCreator(MainMenuModuleV7 menu)
		{
			menu.OnArmyBuilderPress();
			ArmyBuilderArmyModuleV7 armies = null;
			Assert.True(TestSetup.RunFramesUntil(() => (armies = MapBuilderTests.Find<ArmyBuilderArmyModuleV7>()) != null, 5), "army creator not open");
			return armies;
		}

		[Fact]
		public void NewArmyWithAGolemAndKnightIsSavedAndListedAgain()
		{
			// the player logs in on the main menu (its debug module sets the account's development
			// state, which picks the golems and knights listed)
			Account player = AccountTests.Player();
			MapBuilderTests.MainMenu(player);
			AccountManager.Instance.SignOut(player);
			AccountTests.RunJob(() => AccountManager.Instance.SignIn(player.Username, AccountTests.Password));
			player = AccountTests.Player();
			MainMenuModuleV7 menu = MapBuilderTests.MainMenu(player);
			string name = "Army " + Guid.NewGuid().ToString("N").Substring(0, 8);
			ArmyBuilderArmyModuleV7 armies = OpenArmyCreator(menu);

			armies.OnNewArmy();
			armies.OnNewArmyFactionDurani();
			Array.Find(armies.GetComponentsInChildren<UIInput>(true), i => i.name == "enterNameTitleInput").value = name;
			armies.OnNewArmyPopupSave();
			Assert.Equal(name, armies.selectedArmy.Label.text);
			Assert.Equal(Faction.Faction_Durani_Empire, ((ArmyReference)armies.selectedArmy.data).Makeup.declaredFaction);
			Assert.Equal(Faction.Faction_Durani_Empire, armies.faction);

			armies.OnAddGolem();
			ArmyBuilderGolemModuleV7 golems = MapBuilderTests.Find<ArmyBuilderGolemModuleV7>();
			PressFirstRow(golems, r => r.IsOn);
			golems.OnRadioButtonPressKnight();
			PressFirstRow(golems, r => golems.GetComponentInChildren<ArmyBuilderKnightDataWidgetV7>() != null);
			golems.OnSave();
			MapBuilderTests.PressOK();
			Assert.Single(armies.CurrentGolems);
			armies.OnSave();
			ArmyReference stored = null;
			Assert.True(TestSetup.RunFramesUntil(() => (stored = player.GetSavedArmies().Find(a => a.ArmyName == name)) != null, 10), "army not stored");
			GolemSelection golem = Assert.Single(stored.Makeup.selectedGolems);
			Assert.Single(golem.assignedKnights);

			armies.OnBack();
			armies = OpenArmyCreator(MapBuilderTests.MainMenu(player));
			Assert.True(TestSetup.RunFramesUntil(() => Array.Exists(armies.GetComponentsInChildren<ArmyBuilderListItemWidgetV7>(), r => r.data is ArmyReference && r.Label.text == name), 10), "army not listed");
		}
	}
}
