using System;
using System.Collections.Generic;
using Parse;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Events: the main menu's events screen lists the events the backend holds as hosted by the
	// signed-in player, under their headings; one is hosted from its row and ended, and is then
	// listed as past.
	public class EventTests
	{
		// An event running now, on the backend, hosted by the signed-in player.
		private static void HostedEvent(string name)
		{
			ParseObject golemEvent = new ParseObject("GolemEvent");
			foreach (string text in new[] { "location", "address", "scenarioUnlockCode", "calendarLocation", "hostName" })
				golemEvent[text] = string.Empty;
			foreach (string count in new[] { "uniquePlayers", "gamesCompleted", "emissaryPointsEarned" })
				golemEvent[count] = 0;
			golemEvent["name"] = name;
			golemEvent["startTime"] = DateTime.UtcNow.AddHours(-1);
			golemEvent["endTime"] = DateTime.UtcNow.AddHours(5);
			golemEvent["started"] = golemEvent["ended"] = false;
			golemEvent["owner"] = ParseUser.CurrentUser;
			System.Threading.Tasks.Task saved = golemEvent.SaveAsync();
			Assert.True(TestSetup.RunFramesUntil(() => saved.IsCompleted, 5) && !saved.IsFaulted, "event not saved");
		}

		// The list as the table lays it out, below the account's header: each heading, and each
		// row's event.
		private static List<string> Rows(GolemEventsModule events)
		{
			List<string> rows = new List<string>();
			foreach (Transform row in events.GetComponentInChildren<UITable>().transform)
			{
				if (row.gameObject.activeSelf && row.gameObject.GetComponents(typeof(EventsHeaderWidget)).Length == 0)
					rows.Add(Array.Find(row.GetComponentsInChildren<UILabel>(), l => !string.IsNullOrEmpty(l.text)).text);
			}
			return rows;
		}

		[Fact]
		public void AnEndedEventIsListedAsPastAndNotHostedAgain()
		{
			Account player = AccountTests.Player();
			MainMenuModuleV7 menu = MapBuilderTests.MainMenu(player);
			// the menu's ping hands the backend session to the player, whose events are listed
			MainMenuModuleV7.OnMainMenuPing();
			Assert.True(TestSetup.RunFramesUntil(() => ParseUser.CurrentUser != null && ParseUser.CurrentUser.ObjectId == player.ID, 10), "session not the player's");
			HostedEvent("Open Day");
			HostedEvent("League Night");
			player.SyncEvents();
			Assert.True(TestSetup.RunFramesUntil(() => !player.SyncingEvents, 5), "events not synced");

			menu.OnManageEventsPress();
			GolemEventsModule events = MapBuilderTests.Find<GolemEventsModule>();
			List<string> listed = Rows(events);
			Assert.Equal("Events Ready to be Hosted", listed[0]);

			// HOST EVENT on the first row, then END EVENT on it, confirmed
			events.GetComponentsInChildren<IdleHostEventWidget>()[0].IdleButtonClicked();
			Assert.Equal(new[] { "Currently Hosting", listed[1], "Events Ready to be Hosted", listed[2] }, Rows(events));
			events.GetComponentInChildren<ActiveHostEventWidget>().EndEventClicked();
			MapBuilderTests.PressOK();

			Assert.Equal(new[] { "Events Ready to be Hosted", listed[2], "Past Hosted Events", listed[1] }, Rows(events));
		}
	}
}
