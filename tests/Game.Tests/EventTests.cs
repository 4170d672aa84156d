using System;
using System.Collections.Generic;
using Parse;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Events: the main menu's events screen lists the events the backend holds as hosted by the
	// signed-in player, under their headings; one is hosted from its row, which starts it on the
	// backend, counts a game result read for it once, and is ended, which stops hosting it and
	// lists it as past.
	public class EventTests
	{
		// An event running now, on the backend, hosted by the signed-in player.
		private static string HostedEvent(string name)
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
			return golemEvent.ObjectId;
		}

		// The event as the backend holds it now.
		private static ParseObject OnBackend(string id)
		{
			System.Threading.Tasks.Task<ParseObject> fetched = ParseObject.GetQuery("GolemEvent").GetAsync(id, System.Threading.CancellationToken.None);
			Assert.True(TestSetup.RunFramesUntil(() => fetched.IsCompleted, 5) && !fetched.IsFaulted, "event not fetched");
			return fetched.Result;
		}

		// What the events screen's scan does with a game result code it read (no camera is
		// attached here): the code that a player's device shows after a game of its active event.
		private static GolemEventManager.EventEndGameResult ReadGameResult(string eventId, string gameId, string playerId)
		{
			GolemEventManager events = LazySingletonBehavior<GolemEventManager>.Instance;
			events.SetEventAsActive(eventId, string.Empty);
			string code = GolemEventManager.GenerateEndGameQRData(3, gameId, new List<string> { playerId });
			events.SetEventAsActive(null, null);
			return events.HandleEndGameQRData(code);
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
		public void AHostedEventCountsAGameResultOnceAndIsListedAsPastOnceEnded()
		{
			Account player = AccountTests.Player();
			MainMenuModuleV7 menu = MapBuilderTests.MainMenu(player);
			// the menu's ping hands the backend session to the player, whose events are listed
			MainMenuModuleV7.OnMainMenuPing();
			Assert.True(TestSetup.RunFramesUntil(() => ParseUser.CurrentUser != null && ParseUser.CurrentUser.ObjectId == player.ID, 10), "session not the player's");
			string openDay = HostedEvent("Open Day"), leagueNight = HostedEvent("League Night");
			player.SyncEvents();
			Assert.True(TestSetup.RunFramesUntil(() => !player.SyncingEvents, 5), "events not synced");

			menu.OnManageEventsPress();
			GolemEventsModule events = MapBuilderTests.Find<GolemEventsModule>();
			List<string> listed = Rows(events);
			Assert.Equal("Events Ready to be Hosted", listed[0]);

			// HOST EVENT on the first row, then END EVENT on it, confirmed
			events.GetComponentsInChildren<IdleHostEventWidget>()[0].IdleButtonClicked();
			Assert.Equal(new[] { "Currently Hosting", listed[1], "Events Ready to be Hosted", listed[2] }, Rows(events));
			string hosted = listed[1] == "Open Day" ? openDay : leagueNight;
			Assert.True(TestSetup.RunFramesUntil(() => OnBackend(hosted).Get<bool>("started"), 5), "event not started on the backend");

			// a game's result read twice counts once
			Assert.True(ReadGameResult(hosted, "game-1", player.ID).Valid);
			Assert.True(TestSetup.RunFramesUntil(() => player.MyHostedEvents.Find(e => e.ID == hosted).GamesCompleted == 1, 5), "game not counted");
			Assert.Equal("This game result was already scanned.", ReadGameResult(hosted, "game-1", player.ID).Message);

			events.GetComponentInChildren<ActiveHostEventWidget>().EndEventClicked();
			MapBuilderTests.PressOK();

			Assert.Equal(new[] { "Events Ready to be Hosted", listed[2], "Past Hosted Events", listed[1] }, Rows(events));
			Assert.True(TestSetup.RunFramesUntil(() => OnBackend(hosted).Get<bool>("ended"), 5), "event not ended on the backend");
			Assert.Equal("This game result is not for an event you are hosting.", ReadGameResult(hosted, "game-2", player.ID).Message);
			Assert.Equal(1, Convert.ToInt32(OnBackend(hosted)["gamesCompleted"]));
			// the past event's stats count the game and its player
			Array.Find(events.GetComponentsInChildren<IdleHostEventWidget>(), w => Array.Exists(w.GetComponentsInChildren<UILabel>(), l => l.text == listed[1])).IdleButtonClicked();
			Assert.Contains(MapBuilderTests.Find<Popup>().GetComponentsInChildren<UILabel>(), l => l.text.StartsWith("Unique Players: 1\nGames Completed: 1\n"));
			MapBuilderTests.PressOK();
			events.CloseButtonClicked();
		}
	}
}
