using System;
using GolemArcana;
using Xunit;

namespace Game.Tests
{
	// The army creator: from the main menu a signed-in player starts a new army, picks its
	// faction and names it; the army list shows it, selected for its golems to be added.
	public class ArmyBuilderTests
	{
		[Fact]
		public void NewArmyOfAFactionIsListedUnderItsName()
		{
			Account player = AccountTests.Player();
			MainMenuModuleV7 menu = MapBuilderTests.MainMenu(player);
			string name = "Army " + Guid.NewGuid().ToString("N").Substring(0, 8);
			menu.OnArmyBuilderPress();
			ArmyBuilderArmyModuleV7 armies = null;
			Assert.True(TestSetup.RunFramesUntil(() => (armies = MapBuilderTests.Find<ArmyBuilderArmyModuleV7>()) != null, 5), "army creator not open");

			armies.OnNewArmy();
			armies.OnNewArmyFactionDurani();
			Array.Find(armies.GetComponentsInChildren<UIInput>(true), i => i.name == "enterNameTitleInput").value = name;
			armies.OnNewArmyPopupSave();

			Assert.Equal(name, armies.selectedArmy.Label.text);
			Assert.Equal(Faction.Faction_Durani_Empire, ((ArmyReference)armies.selectedArmy.data).Makeup.declaredFaction);
			Assert.Equal(Faction.Faction_Durani_Empire, armies.faction);
		}
	}
}
