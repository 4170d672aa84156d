using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Parse;
using UnityEngine;
using ZENVORIA.Logging;

/// <summary>
/// The events this device hosts or takes part in (kept across runs), the event the next game counts
/// for, and the game results that a host scans from the players' end-game codes.
/// </summary>
public class GolemEventManager : LazySingletonBehavior<GolemEventManager>
{
	private static ILog log = ZENVORIA.Logging.Logger.GetLogger("GolemEventManager");

	private const string PREFS_KEY = "GolemEventManager.TrackedEvents";
	private const string END_GAME_PREFIX = "GAMERESULT";
	private const char FIELD_SEPARATOR = ',';
	private const char PARTICIPANT_SEPARATOR = ';';

	/// <summary>
	/// What scanning an end-game code came to: when valid, the hosted event it was recorded for.
	/// </summary>
	public class EventEndGameResult
	{
		public bool Valid { get; private set; }
		public string Message { get; private set; }
		public GolemEvent MatchingEvent { get; private set; }

		public EventEndGameResult(bool valid, string message, GolemEvent matchingEvent)
		{
			Valid = valid;
			Message = message;
			MatchingEvent = matchingEvent;
		}
	}

	private static string activeEventID = string.Empty;
	private static string activeScenarioUnlockCode = string.Empty;

	private List<TrackedGolemEvent> trackedEvents;
	private Dictionary<string, List<string>> recordedGames = new Dictionary<string, List<string>>();
	private bool loading;

	public static string ActiveEventID
	{
		get { return activeEventID; }
	}

	/// <summary>
	/// The active event's scenario unlock codes, separated by commas.
	/// </summary>
	public static string ActiveScenarioUnlockCode
	{
		get { return activeScenarioUnlockCode; }
	}

	public void SetEventAsActive(string eventID, string scenarioUnlockCode)
	{
		activeEventID = eventID ?? string.Empty;
		activeScenarioUnlockCode = scenarioUnlockCode ?? string.Empty;
	}

	/// <summary>
	/// Sent when a game starts: an active event that has ended no longer counts the game.
	/// </summary>
	private void OnGameStarted()
	{
		GetAllTrackedEvents();
		if (!string.IsNullOrEmpty(activeEventID) && Find(activeEventID) == null)
		{
			log.Info("Active event " + activeEventID + " has ended");
			SetEventAsActive(null, null);
		}
	}

	#region Tracking

	private List<TrackedGolemEvent> Tracked
	{
		get
		{
			if (trackedEvents == null)
			{
				Load();
			}
			return trackedEvents;
		}
	}

	private TrackedGolemEvent Find(string eventID)
	{
		return Tracked.Find(tracked => tracked.ID == eventID);
	}

	public List<TrackedGolemEvent> GetAllTrackedEvents()
	{
		foreach (TrackedGolemEvent tracked in new List<TrackedGolemEvent>(Tracked))
		{
			tracked.UpdateTime();
		}
		return new List<TrackedGolemEvent>(Tracked);
	}

	public bool IsEventBeingTracked(GolemEvent golemEvent)
	{
		TrackedGolemEvent tracked = Find(golemEvent.ID);
		return tracked != null && !tracked.Expired;
	}

	/// <summary>
	/// A tracked event expires 24 hours after it started being tracked; any other once it is ended or past its end time.
	/// </summary>
	public bool IsEventExpired(GolemEvent golemEvent)
	{
		TrackedGolemEvent tracked = Find(golemEvent.ID);
		if (tracked != null)
		{
			tracked.UpdateTime();
			return tracked.Expired;
		}
		return golemEvent.EndedEvent || (golemEvent.EndTime > DateTime.MinValue && DateTime.UtcNow > golemEvent.EndTime);
	}

	public bool IsParticipatingInEvent(GolemEvent golemEvent)
	{
		TrackedGolemEvent tracked = Find(golemEvent.ID);
		return tracked != null && tracked.IsParticipating;
	}

	/// <summary>
	/// Starts hosting: the event is tracked from now, and marked started on the backend.
	/// </summary>
	public void HostEvent(GolemEvent golemEvent)
	{
		if (IsEventBeingTracked(golemEvent))
		{
			return;
		}
		Tracked.RemoveAll(tracked => tracked.ID == golemEvent.ID);
		Tracked.Add(new TrackedGolemEvent(golemEvent));
		Save();
		UpdateBackendEvent(golemEvent.ID, "started");
	}

	public void ParticipateInEvent(GolemEvent golemEvent)
	{
		TrackedGolemEvent tracked = Find(golemEvent.ID);
		if (tracked == null)
		{
			tracked = new TrackedGolemEvent(golemEvent);
			Tracked.Add(tracked);
		}
		tracked.SetToParticipating();
		Save();
	}

	public void StopParticipatingInEvent(GolemEvent golemEvent)
	{
		TrackedGolemEvent tracked = Find(golemEvent.ID);
		if (tracked != null)
		{
			tracked.ClearParticipation();
			Tracked.Remove(tracked);
		}
		if (activeEventID == golemEvent.ID)
		{
			SetEventAsActive(null, null);
		}
		Save();
	}

	/// <summary>
	/// Ends the event now; an event that is not tracked is marked ended on the backend directly.
	/// </summary>
	public void ForceEndEvent(GolemEvent golemEvent)
	{
		TrackedGolemEvent tracked = Find(golemEvent.ID);
		if (tracked != null)
		{
			tracked.ForceEnd();
		}
		else
		{
			UpdateBackendEvent(golemEvent.ID, "ended");
		}
	}

	/// <summary>
	/// Called by a tracked event once its time is up: it is no longer tracked, and a hosted one is marked ended,
	/// on the backend and in the account's hosted events.
	/// </summary>
	public void OnTrackedEventEnded(TrackedGolemEvent trackedEvent)
	{
		if (loading)
		{
			return;
		}
		Tracked.Remove(trackedEvent);
		recordedGames.Remove(trackedEvent.ID);
		if (activeEventID == trackedEvent.ID)
		{
			SetEventAsActive(null, null);
		}
		if (IsHostedByMe(trackedEvent.TrackedEvent))
		{
			UpdateBackendEvent(trackedEvent.ID, "ended");
			// the account's copy ends too, so the event is listed as past and not hosted again
			Hashtable ended = new Hashtable();
			ended["endedEvent"] = true;
			UpdateHostedEvent(trackedEvent.ID, ended);
		}
		Save();
	}

	/// <summary>
	/// The account's copy of an event it hosts takes these values, and the account is saved.
	/// </summary>
	private static void UpdateHostedEvent(string eventID, Hashtable values)
	{
		Account account = AccountManager.PrimaryAccount;
		int index = account == null ? -1 : account.MyHostedEvents.FindIndex(hosted => hosted.ID == eventID);
		if (index >= 0)
		{
			Hashtable updated = account.MyHostedEvents[index].ToHashtable();
			foreach (DictionaryEntry value in values)
			{
				updated[value.Key] = value.Value;
			}
			account.MyHostedEvents[index] = new GolemEvent(updated);
			account.Save();
		}
	}

	private static bool IsHostedByMe(GolemEvent golemEvent)
	{
		Account account = AccountManager.PrimaryAccount;
		return account != null && !string.IsNullOrEmpty(golemEvent.HostID) && golemEvent.HostID == account.ID;
	}

	#endregion

	#region End Game Results

	/// <summary>
	/// The code a player shows the host after a game of the active event: the event, the game, the rounds and the players.
	/// </summary>
	public static string GenerateEndGameQRData(int roundsPlayed, string gameId, List<string> participantIds)
	{
		string participants = participantIds == null ? string.Empty : string.Join(PARTICIPANT_SEPARATOR.ToString(), participantIds.ToArray());
		return string.Join(FIELD_SEPARATOR.ToString(), new string[] { END_GAME_PREFIX, activeEventID, gameId ?? string.Empty, roundsPlayed.ToString(), participants });
	}

	/// <summary>
	/// Records a scanned game result for the hosted event it names, once per game.
	/// </summary>
	public EventEndGameResult HandleEndGameQRData(string qrData)
	{
		string[] fields = qrData == null ? new string[0] : qrData.Split(FIELD_SEPARATOR);
		int rounds;
		if (fields.Length != 5 || fields[0] != END_GAME_PREFIX || string.IsNullOrEmpty(fields[1]) || string.IsNullOrEmpty(fields[2]) || !int.TryParse(fields[3], out rounds))
		{
			return new EventEndGameResult(false, Localize.Strings.T("This is not a GAME RESULT code."), null);
		}

		TrackedGolemEvent tracked = Find(fields[1]);
		if (tracked == null || !IsHostedByMe(tracked.TrackedEvent))
		{
			return new EventEndGameResult(false, Localize.Strings.T("This game result is not for an event you are hosting."), null);
		}
		tracked.UpdateTime();
		if (tracked.Expired)
		{
			return new EventEndGameResult(false, Localize.Strings.T("This event has ended."), tracked.TrackedEvent);
		}

		List<string> games;
		if (!recordedGames.TryGetValue(tracked.ID, out games))
		{
			games = new List<string>();
			recordedGames[tracked.ID] = games;
		}
		if (games.Contains(fields[2]))
		{
			return new EventEndGameResult(false, Localize.Strings.T("This game result was already scanned."), tracked.TrackedEvent);
		}
		games.Add(fields[2]);
		Save();

		List<string> players = new List<string>(fields[4].Split(new char[] { PARTICIPANT_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries));
		StartCoroutine(RecordGame(tracked.ID, fields[2], players));
		return new EventEndGameResult(true, Localize.Strings.T("Game result recorded."), tracked.TrackedEvent);
	}

	/// <summary>
	/// Adds the game and its players to the event on the backend, and counts its games and unique players.
	/// </summary>
	private IEnumerator RecordGame(string eventID, string gameId, List<string> players)
	{
		ParseObject golemEvent = new ParseObject("GolemEvent");
		golemEvent.ObjectId = eventID;
		var fetchTask = golemEvent.FetchAsync(CancellationToken.None);
		while (!fetchTask.IsCompleted)
		{
			yield return null;
		}
		string error;
		if (!TaskUtil.TaskSuccess(fetchTask, out error))
		{
			log.Warn("Couldn't fetch event " + eventID + " to record game " + gameId + ": " + error);
			yield break;
		}

		List<object> games = StoredList(golemEvent, "games");
		List<object> allPlayers = StoredList(golemEvent, "players");
		games.Add(gameId);
		foreach (string player in players)
		{
			if (!allPlayers.Contains(player))
			{
				allPlayers.Add(player);
			}
		}
		golemEvent["games"] = games;
		golemEvent["players"] = allPlayers;
		golemEvent["gamesCompleted"] = games.Count;
		golemEvent["uniquePlayers"] = allPlayers.Count;

		var saveTask = golemEvent.SaveAsync();
		while (!saveTask.IsCompleted)
		{
			yield return null;
		}
		if (!TaskUtil.TaskSuccess(saveTask, out error))
		{
			log.Warn("Couldn't record game " + gameId + " for event " + eventID + ": " + error);
			yield break;
		}
		// the account's copy shows the counts in the event's stats
		Hashtable counts = new Hashtable();
		counts["gamesCompleted"] = (double)games.Count;
		counts["uniquePlayers"] = (double)allPlayers.Count;
		UpdateHostedEvent(eventID, counts);
	}

	private static List<object> StoredList(ParseObject parseObject, string key)
	{
		IList<object> stored;
		return parseObject.TryGetValue(key, out stored) && stored != null ? new List<object>(stored) : new List<object>();
	}

	#endregion

	#region Storage

	/// <summary>
	/// Sets a flag ("started" or "ended") on the event's backend object.
	/// </summary>
	private void UpdateBackendEvent(string eventID, string flag)
	{
		if (string.IsNullOrEmpty(eventID))
		{
			return;
		}
		ParseObject golemEvent = new ParseObject("GolemEvent");
		golemEvent.ObjectId = eventID;
		golemEvent[flag] = true;
		StartCoroutine(SaveBackendEvent(golemEvent, flag));
	}

	private IEnumerator SaveBackendEvent(ParseObject golemEvent, string flag)
	{
		var saveTask = golemEvent.SaveAsync();
		while (!saveTask.IsCompleted)
		{
			yield return null;
		}
		string error;
		if (!TaskUtil.TaskSuccess(saveTask, out error))
		{
			log.Warn("Couldn't mark event " + golemEvent.ObjectId + " " + flag + ": " + error);
		}
	}

	private void Load()
	{
		trackedEvents = new List<TrackedGolemEvent>();
		string json = PlayerPrefs.GetString(PREFS_KEY, string.Empty);
		if (string.IsNullOrEmpty(json))
		{
			return;
		}
		loading = true;
		try
		{
			Hashtable saved = (Hashtable)fastJSON.JSON.Parse(json);
			foreach (Hashtable entry in (ArrayList)saved["events"])
			{
				TrackedGolemEvent tracked = new TrackedGolemEvent(entry);
				if (tracked.Expired)
				{
					continue;
				}
				trackedEvents.Add(tracked);
				ArrayList games = entry["recordedGames"] as ArrayList;
				if (games != null)
				{
					recordedGames[tracked.ID] = new List<string>((string[])games.ToArray(typeof(string)));
				}
			}
		}
		catch (Exception e)
		{
			log.Warn("Couldn't read tracked events: " + e.Message);
		}
		finally
		{
			loading = false;
		}
	}

	private void Save()
	{
		ArrayList events = new ArrayList();
		foreach (TrackedGolemEvent tracked in new List<TrackedGolemEvent>(Tracked))
		{
			Hashtable entry = tracked.ToHashtable();
			if (tracked.Expired)
			{
				continue;
			}
			List<string> games;
			if (recordedGames.TryGetValue(tracked.ID, out games))
			{
				entry["recordedGames"] = new ArrayList(games);
			}
			events.Add(entry);
		}
		Hashtable saved = new Hashtable();
		saved["events"] = events;
		PlayerPrefs.SetString(PREFS_KEY, NGUIJson.jsonEncode(saved));
		PlayerPrefs.Save();
	}

	#endregion
}
