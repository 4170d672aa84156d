/*
 * Holds one event record and converts it between a Parse object, a JSON string, a Hashtable and a
 * comma-separated QR string. The string and hashtable constructors both lead to FromHashtable,
 * which overwrites only fields whose keys are present, so absent keys keep the initial empty
 * string, DateTime.MinValue, zero or false. ToHashtable writes the reverse, leaving out values
 * still at those defaults, and ToJSON encodes that table. The QR form carries only identity, name,
 * place, host and time fields and is read back by building a hashtable for the hashtable
 * constructor.
 */
using System;
using System.Collections;
using fastJSON;
using GolemArcana;
using Parse;
using UnityEngine;

public class GolemEvent {
    
    // Default values should match Parse values
    private const double DEFAULT_GAMES_TRACKED = 0.0;
    private const double DEFAULT_EMISSARY_POINTS_EARNED = 0.0;
    private const bool DEFAULT_ENDED_STARTED = false;

    #region MemberVariables
    private string id = String.Empty;
    private string hostID = String.Empty;
    private string scenarioUnlockCode = String.Empty;
    private string name = String.Empty;
    private string location = String.Empty;
    private string address = String.Empty;
    private string hostName = String.Empty;
    private string calendarLocation = String.Empty;

    /// <summary>
    /// MinValue marks an unset time; ToHashtable writes a time only when it is later than this.
    /// </summary>
    private DateTime startTime = DateTime.MinValue;
    private DateTime endTime = DateTime.MinValue;

    private bool startedEvent = false;
    private bool endedEvent = false;

    /// <summary>
    /// Counts are held as doubles; FromParseObject reads them as int and widens them.
    /// </summary>
    private double uniquePlayers = 0.0;
    private double gamesCompleted = 0.0;
    private double emissaryPointsEarned = 0.0;

    private const string salt = "SALT_PLACEHOLDER";
    private const string pepper = "PEPPER_PLACEHOLDER";
    private const string paprika = "PAPRIKA_PLACEHOLDER";
    #endregion

    #region Properties

    public string ID { get { return id; } }

    public string HostID { get { return hostID; } }

    public string ScenarioUnlockCode { get { return scenarioUnlockCode; } }

    public string Name { get { return name; } }

    public string Location { get { return location; } }

    public string Address { get { return address; } }

    public string HostName { get { return hostName; } }

    public string CalendarLocation { get { return calendarLocation; } }

    public DateTime StartTime { get { return startTime; } }

    public DateTime EndTime { get { return endTime; } }

    public bool StartedEvent { get { return startedEvent; } }

    public bool EndedEvent { get { return endedEvent; } }

    public double UniquePlayers { get { return uniquePlayers; } }

    public double GamesCompleted { get { return gamesCompleted; } }

    public double EmissaryPointsEarned { get { return emissaryPointsEarned; } }

    #endregion Properties

    #region GolemEventConstructors

    public GolemEvent(ParseObject parseObject) {
        FromParseObject(parseObject);
    }

    public GolemEvent(string json) {
        FromJSON(json);
    }

    public GolemEvent(Hashtable hashtable) {
        FromHashtable(hashtable);
    }

    #endregion GolemEventConstructors

    #region GolemEventConversion

    /// <summary>
    /// Reads each field with Get except the owner, which uses TryGetValue so that a missing owner
    /// leaves hostID empty.
    /// </summary>
    private void FromParseObject(ParseObject parseObject) {
        id = parseObject.ObjectId;
        name = parseObject.Get<string>("name");
        location = parseObject.Get<string>("location");
        address = parseObject.Get<string>("address");
        scenarioUnlockCode = parseObject.Get<string>("scenarioUnlockCode");
        startTime = parseObject.Get<DateTime>("startTime");
        endTime = parseObject.Get<DateTime>("endTime");
        calendarLocation = parseObject.Get<string>("calendarLocation");
        hostName = parseObject.Get<string>("hostName");

        uniquePlayers = parseObject.Get<int>("uniquePlayers");
        gamesCompleted = parseObject.Get<int>("gamesCompleted");
        emissaryPointsEarned = parseObject.Get<int>("emissaryPointsEarned");

        // The Parse keys are started and ended, while the hashtable form uses startedEvent and
        // endedEvent.
        startedEvent = parseObject.Get<bool>("started");
        endedEvent = parseObject.Get<bool>("ended");

        ParseUser host = null;
        if (parseObject.TryGetValue("owner", out host)) {
            hostID = host.ObjectId;
        }
    }

    private void FromJSON(string json) {
        FromHashtable((Hashtable)JSON.Parse(json));
    }

    /// <summary>
    /// Each field keeps its current value when its key is absent, so a partial table updates only
    /// the fields it names. Times go through the DateTime overload, which parses a string; other
    /// values are unboxed directly, so each must already be stored as the field's type, for example
    /// a double for uniquePlayers.
    /// </summary>
    private void FromHashtable(Hashtable hashtable) {
        id = GetValueFromTableIfKeyExists("id", hashtable, id);
        name = GetValueFromTableIfKeyExists("name", hashtable, name);
        location = GetValueFromTableIfKeyExists("location", hashtable, location);
        address = GetValueFromTableIfKeyExists("address", hashtable, address);
        scenarioUnlockCode = GetValueFromTableIfKeyExists("scenarioUnlockCode", hashtable, scenarioUnlockCode);
        startTime = GetValueFromTableIfKeyExists("startTime", hashtable, startTime);
        endTime = GetValueFromTableIfKeyExists("endTime", hashtable, endTime);
        calendarLocation = GetValueFromTableIfKeyExists("calendarLocation", hashtable, calendarLocation);
        hostName = GetValueFromTableIfKeyExists("hostName", hashtable, hostName);

        uniquePlayers = GetValueFromTableIfKeyExists("uniquePlayers", hashtable, uniquePlayers);
        gamesCompleted = GetValueFromTableIfKeyExists("gamesCompleted", hashtable, gamesCompleted);
        emissaryPointsEarned = GetValueFromTableIfKeyExists("emissaryPointsEarned", hashtable, emissaryPointsEarned);

        startedEvent = GetValueFromTableIfKeyExists("startedEvent", hashtable, startedEvent);
        endedEvent = GetValueFromTableIfKeyExists("endedEvent", hashtable, endedEvent);
        hostID = GetValueFromTableIfKeyExists("hostID", hashtable, hostID);
    }
    
    /// <summary>
    /// Strings are written only when non-empty, times only when set, and counts and flags only when
    /// they differ from their defaults. An event with zero games completed that has not started
    /// gets no gamesCompleted or startedEvent key, and a fresh object built from the table gets
    /// those same defaults back.
    /// </summary>
    public Hashtable ToHashtable() {
        Hashtable hashtable = new Hashtable();

        AddValueToHashtable("id", hashtable, id);
        AddValueToHashtable("name", hashtable, name);
        AddValueToHashtable("location", hashtable, location);
        AddValueToHashtable("address", hashtable, address);
        AddValueToHashtable("scenarioUnlockCode", hashtable, scenarioUnlockCode);
        AddValueToHashtable("startTime", hashtable, startTime);
        AddValueToHashtable("endTime", hashtable, endTime);
        AddValueToHashtable("calendarLocation", hashtable, calendarLocation);
        AddValueToHashtable("hostName", hashtable, hostName);

        // uniquePlayers uses the games default; all three count defaults are 0.0, so any nonzero
        // count is written.
        AddValueToHashtable("uniquePlayers", hashtable, uniquePlayers, DEFAULT_GAMES_TRACKED);
        AddValueToHashtable("gamesCompleted", hashtable, gamesCompleted, DEFAULT_GAMES_TRACKED);
        AddValueToHashtable("emissaryPointsEarned", hashtable, emissaryPointsEarned, DEFAULT_EMISSARY_POINTS_EARNED);

        AddValueToHashtable("startedEvent", hashtable, startedEvent, DEFAULT_ENDED_STARTED);
        AddValueToHashtable("endedEvent", hashtable, endedEvent, DEFAULT_ENDED_STARTED);
        AddValueToHashtable("hostID", hashtable, hostID);
        return hashtable;
    }
    
    public string ToJSON() {
        // Encodes with NGUIJson, while the string constructor parses with fastJSON.
        return NGUIJson.jsonEncode(ToHashtable());
    }

    /// <summary>
    /// Fields are joined with commas; commas inside the name, location, host name and calendar
    /// location are written as %2C so the fields split back cleanly.
    /// </summary>
    public string ToQRText() {

        // Turn the object into something similar 
        // to the QRText stored for armies
        // Note that the "User A Short name
        // is replaced with the Unique Scenario ID 
        // for the scenario. This ensures that the
        // scenario is unlocked upon scanning.
        string usefulEventData = 
            id + "," +
            hostID + "," +
            scenarioUnlockCode + "," +
            EscapeQRField(name) + "," +
            EscapeQRField(location) + "," +
            EscapeQRField(hostName) + "," +
            ArmyReference.DateTimeToString(startTime) + "," +
            ArmyReference.DateTimeToString(endTime) + "," +
            EscapeQRField(calendarLocation);
        // Nine fields in a fixed order that FromQRText reads back by position. id, hostID and
        // scenarioUnlockCode are not escaped, so they must contain no commas; address, counts and
        // flags are not carried.
        return usefulEventData;
    }

    public static GolemEvent FromQRText(string usefulParticipantData) {
        // Splitting on each comma gives the fields, and the %2C sequences survive the split to be
        // unescaped per field. A name of A, B is written as A%2C B and read back as A, B.
        string[] split = usefulParticipantData.Split(new char[]{','});
        GolemEvent golemEvent = null;
        // Fewer than nine parts makes an index go out of range; any exception inside this block
        // leaves the result null, so callers must check for null.
        try {
            Hashtable hashtable = new Hashtable();
            int i = 0;
            hashtable.Add("id", split[i++]);
            hashtable.Add("hostID", split[i++]);
            hashtable.Add("scenarioUnlockCode", split[i++]);
            hashtable.Add("name", UnescapeQRField(split[i++]));
            hashtable.Add("location", UnescapeQRField(split[i++]));
            hashtable.Add("hostName", UnescapeQRField(split[i++]));
            // Times stay strings here; FromHashtable converts them with its DateTime overload.
            hashtable.Add("startTime", split[i++]);
            hashtable.Add("endTime", split[i++]);
            hashtable.Add("calendarLocation", UnescapeQRField(split[i++]));
            golemEvent = new GolemEvent(hashtable);

        } catch (Exception) {

        }
        return golemEvent;
    }

    #endregion GolemEventConversions

    #region UtilityFunctions

    /// <summary>
    /// Null and empty values pass through unchanged.
    /// </summary>
    private static string EscapeQRField(string value) {
        if (String.IsNullOrEmpty(value)) {
            return value;
        }
        return value.Replace(",", "%2C");
    }

    private static string UnescapeQRField(string value) {
        if (String.IsNullOrEmpty(value)) {
            return value;
        }
        return value.Replace("%2C", ",");
    }

    /// <summary>
    /// Null strings are left out as well as empty ones.
    /// </summary>
    private void AddValueToHashtable(string key, Hashtable table, string value) {
        //Only add the hashtable if the value is different from the default
        if (!String.IsNullOrEmpty(value)) {
            table.Add(key, value);
        }
    }

    private void AddValueToHashtable(string key, Hashtable table, double value, double defaultValue) {
        //Only add the hashtable if the value is different from the default
        if (value != defaultValue) {
            table.Add(key, value);
        }
    }

    private void AddValueToHashtable(string key, Hashtable table, bool value, bool defaultValue) {
        //Only add the hashtable if the value is different from the default
        if (value != defaultValue) {
            table.Add(key, value);
        }
    }

    /// <summary>
    /// Times are written as text by ArmyReference.DateTimeToString, the form that the DateTime read
    /// overload parses with StringToDateTime.
    /// </summary>
    private void AddValueToHashtable(string key, Hashtable table, DateTime value) {
        //Only add the hashtable if the value is different from the default
        if (DateTime.Compare(value, DateTime.MinValue) > 0) {
            table.Add(key, ArmyReference.DateTimeToString(value));
        }
    }

    /// <summary>
    /// Picked over the generic overload for DateTime fields because the default argument is a
    /// DateTime; the stored value must be a string.
    /// </summary>
    private DateTime GetValueFromTableIfKeyExists(string key, Hashtable table, DateTime defaultValue) {
        if (table.Contains(key)) {
            return ArmyReference.StringToDateTime((string)table [key]);
        }
        return defaultValue;
    }

    /// <summary>
    /// Unboxes the stored object to T, so a value boxed as a different type, such as an int for a
    /// double field, throws InvalidCastException.
    /// </summary>
    private T GetValueFromTableIfKeyExists<T>(string key, Hashtable table, T defaultValue) {
        if (table.Contains(key)) {
            return (T)table[key];
        }
        return defaultValue;
    }
    
    #endregion UtilityFunctions
}
