using System;
using System.Collections;

/// <summary>
///  A class used to wrap an existing GolemEvent with a time tracker and bool indicating wheter or not
///  they are participating.  This class handles:
///  
///  1) Tracking the amount of time that has elapsed since the last check
///  2) Tracking whether or not any given player is participating in that event
/// 
///  Ideally setting up a tracked event effectively keeps the event relatively "in sync" to all clients
///  that are participating, purely because the sync locks the event's time to the time that this has
///  been participating in that event.
/// </summary>
public class TrackedGolemEvent {

    /// <summary>
    /// 24 hours in milliseconds to determine when the event will expire and should be removed from a
    /// players pending event list.
    /// </summary>
    public const double TwentyFourHoursInMS = (1000.0 * 60.0 * 60.0 * 24.0);

    // Whether or not the local character is participating in the event
    private bool isParticipating;

    // The actual golem event itself
    private GolemEvent golemEvent;

    // The amount of time that has elapsed since this tracked golem event was instantiated and the last
    // time it was updated.
    private TimeSpan accumulatedTime;

    // The date/time of when this tracked golem event's time was last updated.
    private DateTime lastTimeSync;

    /// <summary>
    /// Instantiate the tracked golem event.
    /// </summary>
    /// <param name="golemEvent"></param>
    public TrackedGolemEvent(GolemEvent golemEvent) {
        this.golemEvent = golemEvent;
        accumulatedTime = TimeSpan.Zero;
        lastTimeSync = DateTime.UtcNow;
    }

    /// <summary>
    /// Instantiate from JSON
    /// </summary>
    /// <param name="json">JSON.</param>
    public TrackedGolemEvent(string json) {
        Hashtable hashtable = (Hashtable)fastJSON.JSON.Parse(json);
        FromHashtable(hashtable);
    }

    /// <summary>
    /// Instantiate from hashtable
    /// </summary>
    /// <param name="hashtable">Hashtable.</param>
    public TrackedGolemEvent(Hashtable hashtable) {
        FromHashtable(hashtable);
    }

    /// <summary>
    /// Update the member data based on the hashtable.
    /// </summary>
    /// <param name="hashtable">Hashtable.</param>
    private void FromHashtable(Hashtable hashtable) {
        golemEvent = new GolemEvent((Hashtable)hashtable["golemEvent"]);
        lastTimeSync = GolemArcana.ArmyReference.StringToDateTime((string)hashtable["lastTimeSync"]);
        // The stored value is read back as a double and truncated to whole milliseconds, which
        // must fit in an int; a 24-hour cap is about 86,400,000 ms, well within range.
        accumulatedTime = new TimeSpan(0, 0, 0, 0, (int)((double)hashtable["accumulatedTime"]));
        isParticipating = (bool)hashtable["isParticipating"];

        // Time that passed while the event sat in storage is added here, so an event saved 20
        // hours in and loaded 5 hours later becomes expired on load.
        UpdateTime();                                               // Update and see if this event has expired; this should keep
    }                                                               // all players and the server in sync.

    public bool Expired {
        get { return accumulatedTime.TotalMilliseconds >= TwentyFourHoursInMS; }
    }

    public string ID {
        get { return golemEvent.ID; }
    }

    public GolemEvent TrackedEvent {
        get { return golemEvent; }
    }

    /// <summary>
    /// Gets a value indicating whether or not this character is participating in this event.
    /// </summary>
    /// <value><c>true</c> if is participating; otherwise, <c>false</c>.</value>
    public bool IsParticipating {
        // Participation reads false after expiry, even though the underlying flag is left as it
        // is.
        get { return isParticipating && !Expired;  }
    }

    /// <summary>
    /// Converts itself to a hashtable.
    /// </summary>
    /// <returns>The hashtable.</returns>
    public Hashtable ToHashtable() {
        // Bringing the time up to date before saving means the stored lastTimeSync and
        // accumulatedTime agree with each other at the moment of saving.
        UpdateTime();

        Hashtable hashtable = new Hashtable();
        hashtable["golemEvent"] = golemEvent.ToHashtable();
        hashtable["lastTimeSync"] = GolemArcana.ArmyReference.DateTimeToString(lastTimeSync);
        hashtable["accumulatedTime"] = accumulatedTime.TotalMilliseconds;
        // The saved value is the property, so an expired event is written out as not
        // participating.
        hashtable["isParticipating"] = IsParticipating;

        return hashtable;
    }

    /// <summary>
    /// Converts itself to JSON.
    /// </summary>
    /// <returns>The JSON.</returns>
    public string ToJSON() {
        return NGUIJson.jsonEncode(ToHashtable());
    }

    /// <summary>
    /// Note that this character is participating in this event.
    /// </summary>
    public void SetToParticipating() {
        isParticipating = true;
    }

    /// <summary>
    /// Clears the fact that this character is participating in this event.
    /// </summary>
    public void ClearParticipation() {
        isParticipating = false;
    }

    /// <summary>
    /// Updates the time tracked by this tracked event.  If it has expired, then immediately notify the
    /// golem event manager that it needs to be removed.
    /// </summary>
    public void UpdateTime() {
        // Once expired, time stops accumulating and the manager is not notified again.
        if (Expired) {
            return;
        }

        DateTime currentTime = DateTime.UtcNow;

        // Whichever way the clock has moved since the last sync, the gap is added as a positive
        // span, so accumulated time only ever grows.
        if (DateTime.Compare(currentTime, lastTimeSync) > 0) {
            accumulatedTime += currentTime - lastTimeSync;
        }
        else {
            accumulatedTime += lastTimeSync - currentTime;
        }

        lastTimeSync = currentTime;

        // This check follows the one at the top of the method, so the manager is told about the
        // expiry only once, on the update where the 24-hour mark is crossed.
        if (Expired) {
            LazySingletonBehavior<GolemEventManager>.Instance.OnTrackedEventEnded(this);
        }
    }

    /// <summary>
    /// Forces the end of this golem event.
    /// </summary>
    public void ForceEnd() {
        // One millisecond past 24 hours, so the update below always reaches the expiry threshold
        // and fires the end notification.
        TimeSpan newTime = new TimeSpan(0, 0, 0, 0, ((int)TwentyFourHoursInMS) + 1);
        // Pushing the last sync into the past lets the normal update path add the full span
        // instead of setting the accumulated time directly.
        lastTimeSync = DateTime.UtcNow - newTime;
        UpdateTime();
    }

    public override string ToString() {
        return string.Format("[TrackedGolemEvent: Expired={0}, ID={1}, TrackedEvent={2}, IsParticipating={3}, accumulatedTime={4}, lastTimeSync={5}]",
                             Expired, ID, TrackedEvent, IsParticipating, accumulatedTime.ToString(), lastTimeSync.ToString());
    }
}
