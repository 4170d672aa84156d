/*
 * Wraps an ArmyMakeup with the metadata used to decide where an army lives and whether it needs
 * syncing. State is derived from serverID and owner: no serverID means built-in (no owner) or
 * local (owner), a serverID means cloud, and only local and cloud armies may be modified or
 * deleted. Modification and sync times are kept to whole seconds so they survive a round trip
 * through SAVE_TIME_FORMAT and can be compared; SyncLessThanModifed is true when the army has
 * changed since its last sync. AddToWriter and CreateFromJSON write and read the same four keys,
 * while the compact form carries only the makeup.
 */
using ZENVORIA.Json;
using ZENVORIA.Logging;
using System;
using System.Collections;
using System.Globalization;

namespace GolemArcana {
  public class ArmyReference {
    public const string SAVE_TIME_FORMAT = "MM/dd/yyyy HH:mm:ss";
    private static ILog log = Logger.GetLogger("ArmyReference");
    private static int count = 0;

    private Account owner = null;
    private ArmyMakeup makeup;

    private string serverID = string.Empty;
    /// <summary>
    /// MinValue means never synced, so any real modification time compares later and
    /// SyncLessThanModifed is true.
    /// </summary>
    private DateTime lastCloudSyncAt = DateTime.MinValue;
    /// <summary>
    /// Truncated to whole seconds to match UtcNowUpToSeconds, since SAVE_TIME_FORMAT has no
    /// milliseconds.
    /// </summary>
    private DateTime lastModifiedAt = new DateTime( DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 
                                                    DateTime.UtcNow.Hour, DateTime.UtcNow.Minute, DateTime.UtcNow.Second );

    /// <summary>
    /// Used only by CreateFromJSON, which fills every field through Initialize straight after.
    /// </summary>
    private ArmyReference() {
    }

    public ArmyReference( ArmyMakeup makeup ) {
      Initialize( makeup, string.Empty, ArmyReference.UtcNowUpToSeconds(), DateTime.MinValue, null );
    }

    public ArmyReference( ArmyMakeup makeup, Account owner ) {
      Initialize( makeup, string.Empty, ArmyReference.UtcNowUpToSeconds(), DateTime.MinValue, owner );
    }

    public ArmyReference( ArmyMakeup makeup, string serverID, Account owner ) {
      Initialize( makeup, serverID, ArmyReference.UtcNowUpToSeconds(), DateTime.MinValue, owner );
    }

    public ArmyReference( ArmyMakeup makeup, string serverID, DateTime lastModifiedAt, DateTime lastCloudSyncAt, Account owner ) {
      Initialize( makeup, serverID, lastModifiedAt, lastCloudSyncAt, owner );
    }

    #region test
    /// <summary>
    /// Round-trips the makeup through the compact string and logs the JSON of both copies so they
    /// can be compared by eye.
    /// </summary>
    public void TestCompactAndBack() {
      string data = this.ToCompactData();

      ArmyReference newRef = ArmyReference.CreateFromCompactData( data );
      
      Hashtable attributesBefore = JSONSerializer_Structs.SerializeToHashtable_ArmyMakeup( this.makeup );
      Hashtable attributesAfter = JSONSerializer_Structs.SerializeToHashtable_ArmyMakeup( newRef.Makeup );
      UnityEngine.Debug.LogError( "ORIGINAL ARMY" );
      UnityEngine.Debug.LogError( NGUIJson.jsonEncode( attributesBefore ) );

      UnityEngine.Debug.LogError( "NEW ARMY" );
      UnityEngine.Debug.LogError( NGUIJson.jsonEncode( attributesAfter ) );
    }
    #endregion

    public override string ToString() {
      return string.Format( "[ArmyReference: Owner={0}, ServerID={1}, LastCloudSyncAt={2}, LastModifiedAt={3}, " + 
                                "SyncLessThanModifed={4}, Makeup={5}, ArmyName={6}, State={7}, CanCopy={8}, CanModify={9}, CanDelete={10}]", 
        Owner, ServerID, DebugDateTimeToString( LastCloudSyncAt ), DebugDateTimeToString( LastModifiedAt ),
        SyncLessThanModifed, Makeup, ArmyName, State, CanCopy, CanModify, CanDelete
      );
    }

    // -- SYNC RELATED HELPERS -- //

    public Account Owner {
      get { return owner; }
      set { owner = value; }
    }

    public string ServerID {
      get { return serverID; }
      set { serverID = value; }
    }

    /// <summary>
    /// Is set everytime our local copy becomes synced with the cloud copy
    /// </summary>
    public DateTime LastCloudSyncAt {
      get { return lastCloudSyncAt; }
    }

    /// <summary>
    /// Copying the modification time, rather than reading the clock, makes SyncLessThanModifed
    /// false until the next SetAsModified gives a strictly later second.
    /// </summary>
    public void OnSyncedWithCloud() {
      lastCloudSyncAt = lastModifiedAt;
      log.Debug( "synced with cloud " + ToString() );
    }

    /// <summary>
    /// Is set everytime our local copy is modified
    /// </summary>
    public DateTime LastModifiedAt {
      get { return lastModifiedAt; }
    }

    /// <summary>
    /// True when the sync date is earlier than the modify date
    /// </summary>
    public bool SyncLessThanModifed {
      get { return DateTime.Compare( lastCloudSyncAt, lastModifiedAt ) < 0; }
    }

    // -- DATA MEMBERS -- //

    // Army Makeup
    public ArmyMakeup Makeup {
      get { return makeup; }
      set { makeup = value; }
    }

    public string ArmyName {
      // An unset makeup has no name yet.
      get { return makeup.uiRep.name; }
      set { makeup.uiRep.name = value; }
    }

    // -- ACTION HELPERS -- //

    public ReferenceState State {
      // Example: serverID "" with owner null gives BUILT_IN, serverID "" with an owner gives
      // LOCAL, and any non-empty serverID gives CLOUD whatever the owner.
      get {
        if ( string.IsNullOrEmpty( serverID ) ) {
          return owner == null ? ReferenceState.BUILT_IN : ReferenceState.LOCAL;
        }
        return ReferenceState.CLOUD;
      }
    }

    public bool CanCopy {
      get { return true; }
    }

    public bool CanModify {
      get { return ( State == ReferenceState.CLOUD || State == ReferenceState.LOCAL ); }
    }

    public bool CanDelete {
      get { return ( State == ReferenceState.CLOUD || State == ReferenceState.LOCAL ); }
    }

    /// <summary>
    /// Two calls within the same second yield the same value, so a change made in the same second
    /// as a sync leaves SyncLessThanModifed false.
    /// </summary>
    public void SetAsModified() {
      lastModifiedAt = UtcNowUpToSeconds();
    }

    /// <summary>
    /// Drops milliseconds so a value written with DateTimeToString and parsed back with
    /// StringToDateTime compares equal to the original.
    /// </summary>
    public static DateTime UtcNowUpToSeconds() {
      DateTime now = DateTime.UtcNow;
      return new System.DateTime( now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second );
    }

    // -- SERIALIZATION/DESERIALIZATION HELPERS -- //

    public string ToCompactData() {
      return makeup.ToCompactData();
    }

    /// <summary>
    /// The result has no serverID and no owner, so its State is BUILT_IN; any exception from
    /// parsing is logged and turned into null.
    /// </summary>
    public static ArmyReference CreateFromCompactData( string data ){
      try {
        return new ArmyReference( ArmyMakeup.CreateFromCompactData( data ) );
      } catch ( Exception e ) {
        log.Warn( "Unable To Recompile Error: " + e.ToString() );
      }
      return null;
    }

    public static ArmyReference CreateFromJSON( Hashtable json, Account owner ) {
      try {
        var invariantCulture = CultureInfo.InvariantCulture;
        ArmyMakeup armyMakeup = JSONInterpreter_Structs.InterpretArmyMakeup( (Hashtable)json["armyMakeup"] );
        DateTime lastModifiedAt = ArmyReference.UtcNowUpToSeconds();
        DateTime lastCloudSyncAt = DateTime.MinValue;
        string serverID = (string)json["serverID"];
        try {
          log.Debug( " From JSON lastModifiedAt " + (string)json["lastModifiedAt"] );
          // On a parse failure lastModifiedAt stays at the current second, which makes the army
          // look newer than any earlier sync time.
          lastModifiedAt = DateTime.ParseExact( (string)json["lastModifiedAt"], SAVE_TIME_FORMAT, invariantCulture );
        } catch { 
          log.Warn( "Unable to parse lastModifiedAt from json. Using latest time to force update" );
        }
        if ( json.ContainsKey( "lastCloudSyncAt" ) ) { // we we havent added this before this version
          try {
            log.Debug( " From JSON lastCloudSyncAt " + (string)json["lastCloudSyncAt"] );
            // A present but unreadable value stays MinValue, so the army is treated as never
            // synced.
            lastCloudSyncAt = DateTime.ParseExact( (string)json["lastCloudSyncAt"], SAVE_TIME_FORMAT, invariantCulture );
          } catch { 
            log.Warn( "Unable to parse lastCloudSyncAt. Using DateTime.MinValue to force update" );
          }
        }
        else {
          ArmyReference.log.Warn( "Didn't contain key: lastCloudSyncAt. Was this the first run since army save system has been updated?" );
          // A missing key is treated as already in sync: both times become equal, so
          // SyncLessThanModifed is false.
          lastCloudSyncAt = lastModifiedAt;
        }
        log.Debug( "Final lastModifiedAt " + DebugDateTimeToString( lastModifiedAt ) );
        log.Debug( "Final lastCloudSyncAt " + DebugDateTimeToString( lastCloudSyncAt ) );
        ArmyReference result = new ArmyReference();
        result.Initialize( armyMakeup, serverID, lastModifiedAt, lastCloudSyncAt, owner );
        return result;
      } catch ( Exception e ) {
        // Any failure, such as a missing or non-Hashtable armyMakeup or a non-string serverID,
        // ends here and the method returns null.
        ArmyReference.log.Error( "Failed To Create Saved Army: " + e.ToString() );
      }
      return null;
    }

    private void Initialize( ArmyMakeup makeup, string serverID, DateTime lastModifiedAt, DateTime lastCloudSyncAt, Account owner  ) {
      this.makeup = makeup;
      this.serverID = serverID;
      this.lastModifiedAt = lastModifiedAt;
      this.lastCloudSyncAt = lastCloudSyncAt;
      this.owner = owner;
    }

    /// <summary>
    /// Writes serverID, both times in SAVE_TIME_FORMAT and the makeup as an embedded JSON object,
    /// matching the keys CreateFromJSON reads.
    /// </summary>
    public void AddToWriter( ZENVORIA.Json.JsonWriter writer ) {
      Hashtable army_dictionary = JSONSerializer_Structs.SerializeToHashtable_ArmyMakeup( makeup );
      string army_json = NGUIJson.jsonEncode( army_dictionary );

      writer.WriteObjectStart();
        writer.WriteObjectField( "serverID", serverID );
        writer.WriteObjectField( "lastModifiedAt", DateTimeToString( lastModifiedAt ) );
        writer.WriteObjectField( "lastCloudSyncAt", DateTimeToString( lastCloudSyncAt ) );
        writer.WriteObjectFieldName( "armyMakeup" );
        writer.WriteJSONObjectFromString( army_json );
      writer.WriteObjectEnd();
    }

    public static DateTime StringToDateTime( string time ) {
      var invariantCulture = CultureInfo.InvariantCulture;
      return DateTime.ParseExact( time, SAVE_TIME_FORMAT, invariantCulture );
    }

    public static string DateTimeToString( DateTime dateTime ) {
      return dateTime.ToString( SAVE_TIME_FORMAT, CultureInfo.InvariantCulture );
    }

    public static string DebugDateTimeToString( DateTime dateTime ) {
      // Shows the milliseconds that the save format drops, which is how an untruncated time can be
      // told apart from a saved one.
      return DateTimeToString( dateTime ) + " ms = " + dateTime.Millisecond.ToString();
    }

    // -- ENUMS AND TYPES -- //
    
    public enum ReferenceState {
      CLOUD,
      LOCAL,
      BUILT_IN
    }
  }
}
