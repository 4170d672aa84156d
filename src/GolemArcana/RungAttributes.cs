/*
 * Declares the plain data shared by the game's board and rules code: serializable tile description
 * and placement structs, and enums for status effects, terrain, zones and obstructions. Each
 * TileInstance embeds its TileReference by value, so copying an instance copies the reference's
 * fields, but the regions array is still shared. The enums other than the flag sets number their
 * members from zero, so inserting or reordering a member changes the value of every member after
 * it.
 */
namespace GolemArcana {
  /// <summary>
  /// A default instance has null strings, a null regions array and zero for every int, so code
  /// reading regions must allow for null.
  /// </summary>
  [System.Serializable]
  public struct TileReference {
    public string setName;
    public string setID;
    public string id;
    public DevelopmentState developmentState;
    public int bottomLeftOIDCode;
    public int width;
    public int depth;
    public RegionReference[] regions;
  }

  /// <summary>
  /// tileName is stored apart from tileRef.id and tileRef.setName, and nothing here keeps them in
  /// step.
  /// </summary>
  [System.Serializable]
  public struct TileInstance {
    public string tileName;
    public TileReference tileRef;
    public GridPoint tilePos;
    public int tileOrientation;
  }

  /// <summary>
  /// Automatic has value 0, so an unset field of this type holds it.
  /// </summary>
  public enum StatusEffectAges {
    StatusEffectAges_Automatic,
    StatusEffectAges_OnCreatorTurn,
    StatusEffectAges_OnTargetTurn,
    StatusEffectAges_OnWorldTurn,
    StatusEffectAges_OnNextMatchingTurn,

  };

  public enum StatusEffectEvent {
    StatusEffectEvent_OnEnter,
    StatusEffectEvent_OnRemain,
  StatusEffectEvent_OnExit,
  StatusEffectEvent_OnTick,
  StatusEffectEvent_OnCreate,
  StatusEffectEvent_OnCreateFinish,
  StatusEffectEvent_OnDestroy,
  StatusEffectEvent_OnDamageFromOther,
  StatusEffectEvent_OnDamageFromSelf,
  StatusEffectEvent_OnDamageFromAny,
  StatusEffectEvent_OnHit,
  StatusEffectEvent_OnHurt,
  StatusEffectEvent_OnHealed,
  StatusEffectEvent_OnMiss,
  StatusEffectEvent_OnMissed,
  StatusEffectEvent_OnLucky,
  StatusEffectEvent_OnCrit,
  StatusEffectEvent_OnDeath,
  StatusEffectEvent_OnKillingBlow,
  StatusEffectEvent_OnMoveBegin,
  StatusEffectEvent_OnMoveEnd,
  StatusEffectEvent_OnDisplacementBegin,
  StatusEffectEvent_OnDisplacementEnd,
  StatusEffectEvent_OnAge,
  StatusEffectEvent_OnGolemAbilityComplete,
  StatusEffectEvent_OnKnightAbilityComplete,
  StatusEffectEvent_OnRelicAbilityComplete,
  StatusEffectEvent_OnAncientOneAbilityComplete,
  StatusEffectEvent_OnTurnBegin,
  StatusEffectEvent_OnTurnEnd,
  StatusEffectEvent_OnNewRound,
  /// <summary>
  /// A marker, not an event: it has value 31, members after it are larger and members before it are
  /// smaller, so one comparison splits the two groups.
  /// </summary>
  StatusEffectEvent_TRIGGER_EVENTS_BEGIN,
  StatusEffectEvent_OnGameStart,
  StatusEffectEvent_OnGameEnd,
  StatusEffectEvent_OnArtifactPickup,
  StatusEffectEvent_OnArtifactDropoff,
  StatusEffectEvent_OnVictoryPointsGained,
  StatusEffectEvent_OnManaGained,
  StatusEffectEvent_OnManaWellUsed,
  StatusEffectEvent_OnUIModuleActivated,
  StatusEffectEvent_OnUIModuleGolemInfo,
  StatusEffectEvent_OnUIModuleGolemMoveInfo,
  StatusEffectEvent_OnUIModuleGolemAbilityInfo,
  StatusEffectEvent_OnUIModuleAncientOneInfo,
  StatusEffectEvent_OnUIModuleKnightInfo,
  StatusEffectEvent_OnUIModuleKnightAbilityInfo,
  StatusEffectEvent_OnUIModuleGolemAbilityTargeting,
  StatusEffectEvent_OnUIModuleRegionInfo,
  StatusEffectEvent_OnOIDCode,
  StatusEffectEvent_OnEncounterClosed,
  StatusEffectEvent_OnEncounterResponse1,
  StatusEffectEvent_OnEncounterResponse2,
  StatusEffectEvent_OnTargetSelected,
  StatusEffectEvent_NoEvent,
  /// <summary>
  /// Members before it run from 0 to 53 without gaps, so this is 54, with the marker and NoEvent
  /// counted; new members must go before it to keep that true.
  /// </summary>
  StatusEffectEvent_COUNT
  };

  public enum StatusEffectType {
    // icons which are "good" for clairvoyant
    StatusEffectType_Buff,
    // icons which are "bad" for clairvoyant
    StatusEffectType_Debuff,
    // damaging status over time
    StatusEffectType_DOT,
    StatusEffectType_Generic
  };

  /// <summary>
  /// Each named bit is a distinct power of two, so values combine with OR and are tested with AND;
  /// for example IgnoresTerrainCover | BlocksLOS is 16 + 64 = 80.
  /// </summary>
  [System.Flags]
  public enum StatusFlags {
    StatusFlags_None = 0,
    STATUS_NONE = StatusFlags_None,
    // will still animate, but never hits or crits
    StatusFlags_IgnoreCritAndLucky = 1 << 0,
    // will still animate, hit then miss/crit then lucky
    StatusFlags_DodgeCritAndLucky = 1 << 1,
    StatusFlags_TerrainModAppliesToMelee = 1 << 2,
    StatusFlags_IgnoresInterveningTerrainCover = 1 << 3,
    StatusFlags_IgnoresTerrainCover = 1 << 4,
    StatusFlags_CollectManaWhenContested = 1 << 5,
    StatusFlags_BlocksLOS = 1 << 6,
    StatusFlags_SkipManaWellDepletion = 1 << 7,
    StatusFlags_ForcedCritical = 1 << 8,
    StatusFlags_ShutDown = 1 << 9,
    StatusFlags_IgnoreDisplacement = 1 << 10,
  }

  public enum TerrainType {
    TerrainType_Invalid,
    TerrainType_Plains,
    TerrainType_Hills,
    TerrainType_Mountains,
    TerrainType_Chasms,
    TerrainType_Shallows,
    TerrainType_Deeps,
    TerrainType_Deserts,
    TerrainType_Wastes,
    TerrainType_Void,
    // obsolete, just here for data compatibility
    TerrainType_Pit,
    /// <summary>
    /// Swamps has value 11 only because it follows Pit, so removing Pit would renumber it.
    /// </summary>
    TerrainType_Swamps,
    /// <summary>
    /// These three aliases share 0 with Invalid; ToString on 0 may return any of the four names.
    /// </summary>
    TerrainType_None = TerrainType_Invalid,
    TerrainType_Undefined = TerrainType_Invalid,
    TerrainType_Unknown = TerrainType_Invalid,
  };

  public enum ZoneType {
    ZoneType_Deployment,
    ZoneType_Control,
    ZoneType_ManaWell
  };

  /// <summary>
  /// Bit flags, so Trees | House is 1 + 4 = 5.
  /// </summary>
  [System.Flags]
  public enum TerrainObstruction {
    TerrainObstruction_None = 0,
    TerrainObstruction_Trees = 1 << 0,
    TerrainObstruction_Boulders = 1 << 1,
    TerrainObstruction_House = 1 << 2,
    TerrainObstruction_Buildings = 1 << 3,
  }
}
