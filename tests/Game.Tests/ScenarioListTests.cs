using System;
using Xunit;

namespace Game.Tests
{
	// Hosting: from the main menu a signed-in player presses HOST (and NEW GAME where games are
	// saved) and picks a shipped scenario from the list, by its tabs and its army point and
	// player filters; pressing a row selects the scenario and shows its data. JOIN needs an
	// account.
	public class ScenarioListTests
	{
		private static string[] Shown(SelectScenarioScenarioModuleV7 list)
		{
			return Array.ConvertAll(list.GetComponentsInChildren<SelectScenarioListItemWidgetV7>(), r => r.name);
		}

		internal static void PressTab(TabManagerModuleV7 tabs, Scenario.ListType tab)
		{
			tabs.tabButtons[(int)tab].transform.Find("Background").SendMessage("OnClick");
		}

		// HOST on the main menu (and NEW GAME where games are saved: HOST lists them first), once the
		// list holds the shipped scenarios.
		internal static SelectScenarioScenarioModuleV7 OpenList(Account player)
		{
			MapBuilderTests.MainMenu(player).OnHostPress();
			SelectScenarioScenarioModuleV7 list = null;
			Assert.True(TestSetup.RunFramesUntil(() =>
			{
				MainMenuPlayModuleV7 saved = MapBuilderTests.Find<MainMenuPlayModuleV7>();
				if (saved != null)
				{
					saved.NewGameClicked();
				}
				return (list = MapBuilderTests.Find<SelectScenarioScenarioModuleV7>()) != null && list.GetComponentsInChildren<SelectScenarioListItemWidgetV7>(true).Length >= 2;
			}), "scenario list not loaded");
			return list;
		}

		[Fact]
		public void TheHostPicksAShippedBattleByTabAndFilter()
		{
			SelectScenarioScenarioModuleV7 list = OpenList(AccountTests.Player());
			TabManagerModuleV7 tabs = list.GetComponentInChildren<TabManagerModuleV7>();
			UIPopupList[] filters = list.GetComponentsInChildren<UIPopupList>();
			UIPopupList players = Array.Find(filters, f => f.name == "numPlayersPopup");
			UIPopupList points = Array.Find(filters, f => f.name == "apvPopup");

			PressTab(tabs, Scenario.ListType.LIST_TUTORIAL);
			Assert.Equal(new[] { "First Steps" }, Shown(list));
			PressTab(tabs, Scenario.ListType.LIST_MY);
			Assert.DoesNotContain("Plains Skirmish", Shown(list));
			PressTab(tabs, Scenario.ListType.LIST_MULTIPLAYER);
			Assert.Equal(new[] { "Plains Skirmish" }, Shown(list));
			players.value = "3";
			Assert.Empty(Shown(list));
			players.value = "2";
			points.value = "1000";
			Assert.Empty(Shown(list));
			points.value = "500";

			list.GetComponentInChildren<SelectScenarioListItemWidgetV7>().SendMessage("OnClick");
			Assert.Contains(list.GetComponentsInChildren<UILabel>(), l => l.name == "r_scenarioTitleLabel" && l.text == "Plains Skirmish");
			list.OnBack();
		}

		[Fact]
		public void JoinWithNoAccountSaysAnAccountIsNeeded()
		{
			MainMenuModuleV7 menu = MapBuilderTests.MainMenu(AccountTests.Player());
			AccountTests.SignOut();

			menu.OnJoinPress();

			Popup popup = MapBuilderTests.Find<Popup>();
			Assert.NotNull(popup);
			Assert.Contains(popup.GetComponentsInChildren<UILabel>(), l => l.text == "Account Needed!");
			Assert.Null(MapBuilderTests.Find<JoinMenuModule>());
			MapBuilderTests.PressOK();
			AccountTests.Player();
		}
	}
}
