/*
 * Turns the GameModel on the same object into a match log. EnsureTracking opens the file through
 * GameResultManager the first time the tracker starts or an event arrives, writes the header,
 * opens the events array and subscribes to the model's end-of-match event. Every public Write and
 * On method funnels into WriteEvent, which stamps the round and the seconds since start and then
 * flushes. OnGameComplete closes the array and the object, closes the writer and asks the manager
 * to upload the file named by gameId. After that, writingEvents stays false and the writer stays
 * set, so later events are dropped and no new log is opened.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZENVORIA.Json;
using ZENVORIA.Logging;
using GolemArcana;

/// <summary>
/// Writes the result log of the match its GameModel plays: a JSON object with the game id, start
/// time, scenario and armies, then an "events" array with one object per tracked event (its type
/// "zt", the round "zr" and its values), and at the end the end time and the winning army's index.
/// Each event is flushed to the log file at once, so a saved match can carry on the same log.
/// </summary>
public class GameResultTracker : MonoBehaviour
{
    private static ILog log = ZENVORIA.Logging.Logger.GetLogger("GameResultTracker");

    /// <summary>
    /// Names the log file (gameId + ".json") and the upload; StartLog draws a fresh one each time
    /// it opens a log.
    /// </summary>
    public Guid gameId;

    private JsonWriter writer;
    /// <summary>
    /// True from the opening of the events array until the log is closed; event writes check it
    /// through EnsureTracking.
    /// </summary>
    private bool writingEvents;
    private DateTime startTime;
    private string scenarioTag;
    private EndGameResult endGameResult;
    /// <summary>
    /// Highest round any event saw; it is written as "rounds" at the end and reused as the round
    /// when the model is gone.
    /// </summary>
    private int maxRound;
    private int saveCount;
    private int resumeCount;
    /// <summary>
    /// Keeps the handler from being added twice, since EnsureTracking runs on every event.
    /// </summary>
    private bool subscribed;

    /// <summary>
    /// Looked up on every use, so it can be null once the component is gone; each caller checks it.
    /// </summary>
    private GameModel Model { get { return GetComponent<GameModel>(); } }

    private void Start()
    {
        EnsureTracking();
    }

    /// <summary>
    /// True while the log takes events: opens it the first time it is needed (a tracker restored
    /// from a save already has its writer) and listens for the end of the match.
    /// </summary>
    private bool EnsureTracking()
    {
        // StartLog runs only while no writer exists, so at most one log is opened per writer.
        if (writer == null && !StartLog())
        {
            return false;
        }
        GameModel model = Model;
        if (!subscribed && model != null)
        {
            model.OnGameComplete += OnGameComplete;
            subscribed = true;
        }
        // A writer that exists but was closed at match end gives false here, so events after the
        // end are dropped.
        return writingEvents;
    }

    private bool StartLog()
    {
        GameModel model = Model;
        // With no model or no scenario yet, nothing is opened and the next event or call tries
        // again; a recorded result also blocks a restart.
        if (model == null || model.activeScenario == null || endGameResult != null)
        {
            return false;
        }

        gameId = Guid.NewGuid();
        startTime = DateTime.UtcNow;
        scenarioTag = model.activeScenario.scenarioID;
        writer = GameResultManager.Instance.CreateWriterForTracking(gameId);

        writer.WriteObjectStart();
        writer.WriteObjectField("guid", gameId.ToString());
        writer.WriteObjectField("startTime", startTime.ToString("o"));
        writer.WriteObjectFieldName("scenario");
        writer.WriteObjectStart();
        writer.WriteObjectField("id", scenarioTag);
        writer.WriteObjectField("name", model.activeScenario.uiRep.name);
        writer.WriteObjectEnd();
        writer.WriteObjectFieldName("armies");
        writer.WriteArrayStart();
        // OnGameComplete looks the victor up in the same filtered list, so index 0 there is the
        // first army written here.
        foreach (Army army in PlayerArmies(model))
        {
            writer.WriteObjectStart();
            // The army name stands in when the army has no username.
            writer.WriteObjectField("name", string.IsNullOrEmpty(army.Username) ? army.ArmyName : army.Username);
            writer.WriteObjectField("army", army.ArmyName);
            writer.WriteObjectField("faction", army.Faction.ToString());
            writer.WriteObjectEnd();
        }
        writer.WriteArrayEnd();
        writer.WriteObjectFieldName("events");
        writer.WriteArrayStart();
        // The header reaches the disk before any event is written.
        writer.Flush();
        writingEvents = true;
        return true;
    }

    private static List<Army> PlayerArmies(GameModel model)
    {
        // Every army except the world army, in the model's order.
        return model.Armies.FindAll(army => army != model.WorldArmy);
    }

    private void WriteEvent(string type, params string[] keyValues)
    {
        if (!EnsureTracking())
        {
            return;
        }
        GameModel model = Model;
        // With the model gone, the highest round so far is reused; with rounds 1, 3 and 2 logged,
        // maxRound ends at 3.
        int round = model != null ? model.CurrentRound : maxRound;
        maxRound = Mathf.Max(maxRound, round);

        writer.WriteObjectStart();
        writer.WriteObjectField("zt", type);
        writer.WriteObjectField("zr", round);
        // Whole seconds since the log started, truncated: 95.8 seconds gives 95.
        writer.WriteObjectField("zs", (int)(DateTime.UtcNow - startTime).TotalSeconds);
        // Arguments are read as key and value pairs; a trailing key with no value is skipped, so
        // ("a", "1", "b") writes only a.
        for (int i = 0; i + 1 < keyValues.Length; i += 2)
        {
            writer.WriteObjectField(keyValues[i], keyValues[i + 1]);
        }
        writer.WriteObjectEnd();
        writer.Flush();
    }

    public void WriteSingleEvent(string type, string key, string value)
    {
        WriteEvent(type, key, value);
    }

    public void WriteGameSaved()
    {
        saveCount++;
        WriteEvent("gs", "count", saveCount.ToString());
    }

    public void WriteGameResumed()
    {
        resumeCount++;
        WriteEvent("gr", "count", resumeCount.ToString());
    }

    public void OnArmyActivated(Army army)
    {
        WriteEvent("aa", "army", army.ArmyName);
    }

    public void OnArmyEliminated(Army army)
    {
        WriteEvent("ae", "army", army.ArmyName);
    }

    public void OnArmyConcede(Army army)
    {
        WriteEvent("ac", "army", army.ArmyName);
    }

    public void OnVictoryPointsChanged(Army army, int value, string message, string type)
    {
        // The caller's type string becomes the event's "zt", so the caller decides how victory
        // point events are told apart.
        WriteEvent(type, "army", army.ArmyName, "vp", value.ToString(), "msg", message);
    }

    public void OnManaWellGather(int mana, Region region)
    {
        WriteEvent("mw", "mana", mana.ToString(), "region", region != null ? region.Name : string.Empty);
    }

    public void OnGolemMovementActivated(Golem golem, int apCost, Region from, MovementType movementType)
    {
        WriteEvent("gm", "tp", golem.PID.ToString(), "ap", apCost.ToString(),
            "from", from != null ? from.Name : string.Empty,
            "to", golem.location.Current != null ? golem.location.Current.Name : string.Empty,
            "move", movementType.ToString());
    }

    public void OnAbilityActivation(TargetingInfo targetingInfo)
    {
        Ability ability = targetingInfo.ActiveAbility;
        WriteEvent("ab", "ability", ability != null ? ability.Name : string.Empty,
            "region", targetingInfo.TargetRegion != null ? targetingInfo.TargetRegion.Name : string.Empty);
    }

    public void OnScenarioTriggerActivated(string triggerName)
    {
        WriteEvent("st", "trigger", triggerName);
    }

    public void OnEncounterOptionSelected(string optionText)
    {
        WriteEvent("eo", "option", optionText);
    }

    /// <summary>
    /// Closes the log with the end time and the winner, and hands it to the result manager.
    /// </summary>
    private void OnGameComplete(EndGameResult result)
    {
        // Also opens the log if none is open yet, so a match with no logged events still gets a
        // header and an end.
        if (!EnsureTracking())
        {
            return;
        }
        endGameResult = result;
        GameModel model = Model;

        // Closes the events array that StartLog opened; the fields after it belong to the outer
        // object.
        writer.WriteArrayEnd();
        writer.WriteObjectField("endTime", DateTime.UtcNow.ToString("o"));
        writer.WriteObjectField("rounds", maxRound);
        writer.WriteObjectField("saves", saveCount);
        writer.WriteObjectField("resumes", resumeCount);
        Army victor = result.AbsoluteVictoryArmy ?? result.VictoryArmy;
        // An index of -1 (no victor, no model, or an army outside the player list) leaves out the
        // "victor" field.
        int victorIndex = victor != null && model != null ? PlayerArmies(model).IndexOf(victor) : -1;
        if (victorIndex >= 0)
        {
            writer.WriteObjectField("victor", victorIndex);
        }
        writer.WriteObjectEnd();
        writer.Close();
        // Cleared so that late events and a second completion find the log closed.
        writingEvents = false;

        if (model != null)
        {
            model.OnGameComplete -= OnGameComplete;
        }
        subscribed = false;
        log.Info("Game result " + gameId + " complete");
        // The upload starts only after the writer is closed, because the manager reads and then
        // deletes that same file.
        GameResultManager.Instance.UploadResult(gameId);
    }

    private void OnDestroy()
    {
        // Only a log that is still taking events is closed here; a finished log was already closed
        // in OnGameComplete.
        if (writer != null && writingEvents)
        {
            writer.Close();
        }
    }
}
