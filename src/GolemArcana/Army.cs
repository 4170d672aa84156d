/*
 * Keeps one player's side of a match: its units keyed by PID in a deployed dictionary and an
 * undeployed dictionary, its mana, action points, victory points, battle state and status effects.
 * The army makeup arrives as JSON chunks. BeginSetArmyMakeupJSON records the expected total
 * length, and SetArmyMakeupJSON appends chunks until that length is reached, then parses the
 * makeup and resolves the army name and colour. Turn methods walk the units through ForEach
 * visitors that filter the unit dictionary by type. Status effects are booked twice: the owned
 * list of the army they sit on and the created list of the creator's army, with Add and Remove
 * keeping both in step.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using ZENVORIA.Logging;
using System.Security.Cryptography;
using System.Text;

namespace GolemArcana
{
  /// <summary>
  /// Serializable; ArmyColor is marked NonSerialized and is rebuilt by SetArmyColor rather than
  /// stored.
  /// </summary>
  [Serializable]
  public class Army
  {
    /// <summary>
    /// Each ForEach method calls these visitors once per matching unit, in the unit dictionary's
    /// enumeration order, which is not sorted.
    /// </summary>
    public delegate void GolemVisitor(Golem g);
    public delegate void KnightVisitor(Knight k);
    public delegate void AncientOneVisitor(AncientOne ao);
    public delegate void RelicVisitor(Relic r);
    public delegate void RegionVisitor(Region r);

    /// <summary>
    /// NotStarted and Unused share the first value, which is the default of battleState. A new army
    /// therefore starts as Unused until a real golem is deployed or an ancient one is used.
    /// </summary>
    public enum ArmyBattleState : int
    {
      ArmyBattleState_Unused,
      ArmyBattleState_Active,     
      ArmyBattleState_Eliminated, 
      ArmyBattleState_Withdraw,   
      ArmyBattleState_Abandon,
      ArmyBattleState_NotStarted = ArmyBattleState_Unused,
    }

    /// <summary>
    /// Per-army camera zoom and Y rotation, initialised from the FocusCameraV5 defaults in the
    /// cameraSettings field below.
    /// </summary>
    [Serializable]
    public class CameraSettings
    {
      public CameraSettings(float zoom, float rotationY)
      {
        this.zoom = zoom;
        this.rotationY = rotationY;
      }

      public float zoom;
      public float rotationY;
    }

    /// <summary>
    /// Unique id given at construction; SetArmyAsRemovedFromBattle also passes it to
    /// DestroyArmyGlobalEffects.
    /// </summary>
    private int guid;
    private string _playerId;
    private int playerNumber;
    private BannerClip bannerClip;
    
    [NonSerialized]
    public Color ArmyColor;

    public CameraSettings cameraSettings = new CameraSettings(FocusCameraV5.DEFAULT_ZOOM, FocusCameraV5.DEFAULT_ROTATION_Y);

    /// <summary>
    /// Expected character length of the whole makeup JSON, set by BeginSetArmyMakeupJSON and
    /// compared against the accumulated string by ArmyMakeupJSONSet.
    /// </summary>
    private int armyMakeupJSONTotalSize;

    private Alliance team;
    [NonSerialized] private static ILog log = ZENVORIA.Logging.Logger.GetLogger("Army");

    private Golem dummyGolem;

    /// <summary>
    /// Both dictionaries are keyed by participant PID. OnGolemDeployed removes a golem from
    /// undeployedUnits, but AddParticipant does not touch it, so a unit can sit in both at once.
    /// </summary>
    private Dictionary<int, ICombatParticipant> undeployedUnits = new Dictionary<int, ICombatParticipant>();
    private Dictionary<int, ICombatParticipant> units = new Dictionary<int, ICombatParticipant>();

    private int currentMana;
    private int baseManaPerTurn;
    private int currentAP;
    private int totalBaseAP;
    /// <summary>
    /// Base AP per phase index, filled by SetAPPerPhase and read by SetAPFromPhase.
    /// </summary>
    private int[] phaseBaseAPs;
    /// <summary>
    /// Added to the base AP each time AP is set. apPenaltyDuration counts down once per application
    /// and clears the penalty when it reaches 0. A duration of 0 set from outside is never
    /// decremented, so that penalty stays. Example: penalty -2, duration 2, base 5 gives 3, then 3,
    /// then 5.
    /// </summary>
    private int apPenalty;
    private int apPenaltyDuration;

    private int victoryPoints;

    private Faction faction;
    private string armyName = string.Empty;
    private string username = string.Empty;
    private string accountID = string.Empty;
    private Codex primaryCodex;

    public List<ArmyObjective> victoryPointObjectives = new List<ArmyObjective>();

    /// <summary>
    /// Cleared by EnemyArmyInitialized when an enemy shares this faction, and never set back to
    /// true.
    /// </summary>
    private bool factionIsUnique =  true;

    private ArmyBattleState battleState;
    /// <summary>
    /// Stays -1 until SetArmyAsRemovedFromBattle records the current round.
    /// </summary>
    private int roundRemovedFromBattle = -1;
    private bool lastArmyStanding;
    private int gameRanking;

    /// <summary>
    /// ownedStatusEffects holds effects applied to this army's units; createdStatusEffects holds
    /// effects this army's units created, wherever they sit.
    /// </summary>
    private List<StatusEffect> ownedStatusEffects = new List<StatusEffect>();
    private List<StatusEffect> createdStatusEffects = new List<StatusEffect>();

    /// <summary>
    /// Faction, alliance and makeup are not set here. ArmyMakeup stays null until
    /// ClearArmyMakeupData or a completed SetArmyMakeupJSON, and RefreshArmyColor reads it.
    /// </summary>
    public Army(int uniqueID, string ownerPlayer, int playerNumber, string stylusName, GameFacing preferedFacing)
    {
      _playerId = ownerPlayer;
      guid = uniqueID;
      this.playerNumber = playerNumber;
      this.SelectedStylusName = stylusName;
      this.PreferedFacing = preferedFacing;
    }

    public int GUID
    { 
      get { return guid; } 
    }

    public List<StatusEffect> OwnedStatusEffects
    { 
      get { return ownedStatusEffects; } 
    }

    public List<StatusEffect> CreatedStatusEffects
    { 
      get { return createdStatusEffects; } 
    }

    public string playerId
    {
      get { return _playerId; }
    }

    public int PlayerNumber
    {
      get { return playerNumber; }
    }

    public string ArmyName
    {
      get { return armyName; }
      set
      {
        armyName = value;
      }
    }

    public string Username
    {
      get { return username; }
      set
      {
        username = value;
      }
    }
    public string AccountID
    {
      get { return accountID; }
      set
      {
        accountID = value;
      }
    }

    public BannerClip BannerClip
    {
      get
      {
        return bannerClip;
      }
      set
      {
        bannerClip = value;
      }
    }

    /// <summary>
    /// This is to support AI without having to make a loadout of their armies
    /// </summary>
    public ArmyMakeup ArmyMakeup
    {
      get;
      private set;
    }
    /// <summary>
    /// This is the raw red,green,blue data from the flag maker tool
    /// </summary>
    public string ArmyMakeupJSON
    {
      get;
      private set;
    }
    /// <summary>
    /// Returns true when all the army makeup data has been received
    /// </summary>
    public bool ArmyMakeupJSONSet
    {
      // Example: expected total 1200 and chunks of 500, 500 and 200 give false, false, then true.
      // An empty or null string is never complete, even when the expected total is 0.
      get { return !String.IsNullOrEmpty(ArmyMakeupJSON) && ArmyMakeupJSON.Length == armyMakeupJSONTotalSize; }
    }

    public Alliance Team
    {
      get { return team; }
    }

    public bool HasDummy
    {
      get { return dummyGolem != null; }
    }

    public Golem DummyGolem
    {
      get { return dummyGolem; }
      set { dummyGolem = value; }
    }

    public int CurrentMana
    {
      get { return currentMana; }
    }

    public int BaseManaPerTurn
    {
      get { return baseManaPerTurn; }
    }

    public int CurrentAP
    {
      get { return currentAP; }
    }

    public int TotalBaseAP
    {
      get { return totalBaseAP; }
    }

    public int APPenalty
    {
      set { apPenalty = value; }
      get { return apPenalty; }
    }

    public int APPenaltyDuration
    {
      set { apPenaltyDuration = value; }
      get { return apPenaltyDuration; }
    }

    public int VictoryPoints
    {
      get { return victoryPoints; }
    }

    public Faction Faction
    {
      get { return faction; }
    }

    public void SetFaction(Faction faction)
    {
      this.faction = faction;
    }

    public GameFacing PreferedFacing { get; set; }

    public bool UseAwayColors
    {
      get
      {
        // Only the second player, by playerNumber 1, switches to away colours, and only when
        // EnemyArmyInitialized saw an enemy of the same faction.
        return playerNumber == 1 && !factionIsUnique;
      }
    }

    public void EnemyArmyInitialized(Army army)
    {
      if (this.faction == army.faction)
      {
        factionIsUnique = false;
      }
    }

    public string SelectedStylusName { get; private set; }

    public void UpdateStylus(string name)
    {
      this.SelectedStylusName = name;
    }

    ~Army()
    {
    }

    /// <summary>
    /// Resets to an empty makeup and a white colour, so RefreshArmyColor can run before any JSON
    /// arrives.
    /// </summary>
    public void ClearArmyMakeupData()
    {
      ArmyMakeupJSON = null;
      armyMakeupJSONTotalSize = 0;
      ArmyMakeup = new ArmyMakeup();
      ArmyColor = Color.white;
    }

    /// <summary>
    /// Must come before the chunks: it restarts the accumulated string and sets the length that
    /// completes it.
    /// </summary>
    public void BeginSetArmyMakeupJSON(int totalMakeupJSONSize)
    {
      ArmyMakeupJSON = string.Empty;
      armyMakeupJSONTotalSize = totalMakeupJSONSize;
    }

    /// <summary>
    /// Returns true only for the chunk that brings the length exactly to the expected total. A
    /// chunk that pushes past the total never completes the makeup, and later chunks keep returning
    /// false.
    /// </summary>
    public bool SetArmyMakeupJSON(string json)
    {
      ArmyMakeupJSON += json;

      if (ArmyMakeupJSONSet)
      {
        // fastJSON parses the text into a Hashtable, which the interpreter turns into the
        // ArmyMakeup struct data.
        ArmyMakeup = JSONInterpreter_Structs.InterpretArmyMakeup((Hashtable) fastJSON.JSON.Parse(ArmyMakeupJSON));
        // Any name set earlier through ArmyName is replaced here.
        this.ArmyName = ArmyMakeup.uiRep.name;//this just takes the army name that the player put in
        if(ArmyMakeup.bannerData != null)
        {
          // The third banner entry is passed as the BannerPart_Color id. A negative id skips the
          // lookup and falls back to the player colour.
          if(ArmyMakeup.bannerData[2] >= 0)
          {
            // ArmyColor changes only when BannerUtils invokes SetArmyColor with the looked-up
            // data.
            BannerUtils.GetBannerData(ArmyMakeup.bannerData[2], BannerPart.BannerPart_Color, SetArmyColor);
          }
          else
          {
            SetArmyColor(null);
          }
        }
        else
        {
          SetArmyColor(null);
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Repeats the colour resolution from the end of SetArmyMakeupJSON using the current makeup.
    /// ArmyMakeup must be non-null, since its bannerData is read.
    /// </summary>
    public void RefreshArmyColor()
    {
      if (ArmyMakeup.bannerData != null)
      {
        if (ArmyMakeup.bannerData[2] >= 0)
        {
          BannerUtils.GetBannerData(ArmyMakeup.bannerData[2], BannerPart.BannerPart_Color, SetArmyColor);
        }
        else
        {
          SetArmyColor(null);
        }
      }
      else
      {
        SetArmyColor(null);
      }
    }

    void SetArmyColor(Hashtable data)
    {
      // JSON numbers arrive as doubles, so each channel is unboxed as double and then truncated to
      // int before scaling. Example: Red 255, Green 128, Blue 0 gives (1, 0.502, 0).
      if(data != null)
      {
        int red = (int) (double)data["Red"];
        int green = (int)(double)data["Green"];
        int blue = (int)(double)data["Blue"];
        ArmyColor = new Color(red / 255f, green / 255f, blue / 255f);
      }
      else
      {
        // Without banner data, the colour comes from GolemUtils.playerColors indexed by player
        // number.
        ArmyColor = GolemUtils.playerColors[PlayerNumber];
      }
    }

    public void OverrideOwnerPlayer(string ownerPlayer)
    {
      _playerId = ownerPlayer;
    }

    /// <summary>
    /// MD5 of the ASCII bytes of GetArmyString, so two armies with the same figures hash alike.
    /// Each byte is written in lowercase hex with no padding, so a byte below 16 gives a single
    /// character, and the result is 16 to 32 characters long.
    /// </summary>
    public string GetArmyStringHash()
    {
      string hash = string.Empty;
      using (MD5 md5 = MD5.Create())
      {
        string orderedArmy = GetArmyString();
        byte[] data = Encoding.ASCII.GetBytes(orderedArmy);
        byte[] crypto = md5.ComputeHash(data);

        for (int i = 0; i < crypto.Length; ++i)
          hash += crypto[i].ToString("x");
      }
      return hash;
    }

    /// <summary>
    /// Order matters
    /// </summary>
    public string GetArmyString()
    {
      // Each golem becomes its figure number followed by its knights' figure numbers in sorted
      // order. Those strings are sorted, then the sorted ancient one figure numbers are appended.
      // Example: golem G2 with knights K9 and K1, golem G1 alone, and ancient A5 give
      // "G1G2K1K9A5". Relics are not part of the string.
      List<string> ancientOnes = new List<string>();
      List<string> golemAndKnightStrings = new List<string>();

      ForEachGolem(delegate(Golem g)
      {
        List<string> knightStrings = new List<string>();
        g.ForEachKnight(delegate(Knight k)
        {
          knightStrings.Add(k.FigureNumber);
        }
                       );
        knightStrings.Sort();
        string golemAndKnightFigures = g.FigureNumber;
        for (int i = 0; i < knightStrings.Count; ++i)
          golemAndKnightFigures += knightStrings[i];
        golemAndKnightStrings.Add(golemAndKnightFigures);
      });
      // Sorting the golem strings makes the result independent of the order the golems were added
      // in, matching the ancient one sort below.
      golemAndKnightStrings.Sort();

      ForEachAncientOne(ao =>
                        {
                          ancientOnes.Add(ao.FigureNumber);
                        }
      );
      // Sorting makes the result independent of the order the unit dictionary enumerates in. Two
      // armies with the same figures give the same string whatever order the units were added
      // in.
      ancientOnes.Sort();

      string orderedArmy = string.Empty;
      for (int i = 0; i < golemAndKnightStrings.Count; ++i)
        orderedArmy += golemAndKnightStrings[i];

      for (int i = 0; i < ancientOnes.Count; ++i)
        orderedArmy += ancientOnes[i];


      return orderedArmy;
    }

    public Codex PrimaryCodex
    {
      get
      {
        // Computed lazily and cached. While the field equals Codex_None it is recomputed on each
        // read, for example when the army has no golems yet. Once set, later unit changes do not
        // alter it.
        if (primaryCodex == Codex.Codex_None)
        {
          int[] weights = new int[6];
          // The six slots count golems per codex value, indexed by the codex cast to int.
          ForEachGolem(golem => ++weights[(int)golem.codex]);

          int currentMax = 0;
          for (int i = 0; i < weights.Length; ++i)
          {
            if (weights[i] > 0)
            {
              // Strict greater-than lets the lowest codex index win ties. Example: counts
              // [0,2,3,3,0,0] give codex 2.
              if (weights[i] > currentMax)
              {
                currentMax = weights[i];
                primaryCodex = (Codex)i;
              }
            }
          }
        }
      	return primaryCodex;
      }
    }

    /// <summary>
    /// Only leaving the old alliance happens here; the new alliance is just stored.
    /// </summary>
    public void SetAlliance(Alliance alliance)
    {
      if (team != null)
      {
        team.RemoveFromAllies(this);
      }
      team = alliance;
    }

    // Unit stuff
    public void AddParticipant(ICombatParticipant participant)
    {
      if (participant == null)
      {
        return;
      }

      // A duplicate is detected by reference through a linear scan of the values. A different
      // participant with an already used PID reaches Dictionary.Add and throws ArgumentException.
      if (units.ContainsValue(participant))
      {
        log.Warn(participant.Name + " double add to army");
        return;
      }
      units.Add(participant.PID, participant);
    }

    public void RemoveParticipant(ICombatParticipant participant)
    {
      // A PID that is not present is ignored.
      units.Remove(participant.PID);
    }

    public void AddUndeployedParticipant(ICombatParticipant participant)
    {
      if (participant == null)
      {
        return;
      }

      if (undeployedUnits.ContainsValue(participant))
      {
        log.Warn(participant.Name + " double add to undeployed units");
        return;
      }
      undeployedUnits.Add(participant.PID, participant);
    }

    /// <summary>
    /// Only OnGolemDeployed calls this, once a golem leaves the undeployed pool.
    /// </summary>
    private void RemoveUndeployedParticipant(ICombatParticipant participant)
    {
      undeployedUnits.Remove(participant.PID);
    }

    /// <summary>
    /// Returns null and logs an error when the PID is absent or belongs to a participant that is
    /// not a golem.
    /// </summary>
    public Golem GetUndeployedGolem(int pid)
    {
      ICombatParticipant participant;
      if (undeployedUnits.TryGetValue(pid, out participant) == true)
      {
        if (participant is Golem)
        {
          return participant as Golem;
        }
      }
        
      log.Error("Could not find undeployed Golem by PID: " + pid);
      return null;
    }

    public Golem GetGolem(int pid)
    {
      ICombatParticipant participant;
      if (units.TryGetValue(pid, out participant) == true)
      {
        if (participant is Golem)
        {
          return participant as Golem;
        }
      }
        
      log.Error("Could not find Golem by PID: " + pid);
      return null;
    }

    /// <summary>
    /// Looks up the same PID-keyed dictionary as GetGolem. The parameter is a PID despite its name.
    /// </summary>
    public Knight GetKnight(int guid)
    {
      ICombatParticipant participant;
      if (units.TryGetValue(guid, out participant) == true)
      {
        if (participant is Knight)
        {
          return participant as Knight;
        }
      }

      log.Error("Could not find Knight by GUID: " + guid);
      return null;
    }

    public List<AncientOne> GetAncientOnes()
    {
      List<AncientOne> ancients = new List<AncientOne>();
      foreach(var unit in units)
      {
        AncientOne a = unit.Value as AncientOne;
        if(a != null)
        {
          ancients.Add(a);
        }
      }
      return ancients;
    }

    /// <summary>
    /// Returns the lowest mana cost over every ability of every ancient one. The alternate cost is
    /// used when AbilityHelper says so, and CalculateCost(0) otherwise. With no ancient ones or no
    /// abilities it returns int.MaxValue, which no mana total can reach.
    /// </summary>
    public int CheapestAncientAbilityCost()
    {
      int ret = int.MaxValue;
      foreach (var unit in units)
      {
        AncientOne a = unit.Value as AncientOne;
        if (a != null)
        {
          for (int i = 0; i < a.AbilityCount; ++i)
          {
            Ability ability = a.GetAbility(i);
            int manaCost = AbilityHelper.UseAlternateCost(ability) ? ability.costAlt.manaCost.Current : ability.CalculateCost(0).manaCost.Current;
            if (manaCost < ret)
            {
              ret = manaCost;
            }
          }
        }
      }
      return ret;
    }
    public int ParticipantCount
    {
      get { return units.Count; }
    }

    /// <summary>
    /// Counts units whose runtime type is assignable to T, so a subclass counts for its base type.
    /// </summary>
    public int CalculateTypeCount<T>()
    {
      int typeCount = 0;

      foreach (var unit in units)
      {
        if (unit.Value is T)
        {
          ++typeCount;
        }
      }
      return typeCount;
    }

    public IEnumerable<ICombatParticipant> AllParticipants
    {
      // A live view of the dictionary values. Adding or removing units while enumerating it throws
      // InvalidOperationException.
      get { return units.Values; }
    }

    /// <summary>
    /// First in dictionary enumeration order, not in deployment or PID order.
    /// </summary>
    public Golem FirstAliveGolem
    {
      get 
      { 
        foreach (var pair in units)
        {
          Golem g = pair.Value as Golem;
          if (g != null && g.Alive)
          {
            return g;
          }
        }    
        return null;
      }
    }

    public ICombatParticipant FirstUnit
    {
      get 
      { 
        foreach (var pair in units)
        {
          if (pair.Value != null)
          {
            return pair.Value;
          }
        }    
        return null;
      }
    }

    /// <summary>
    /// The visitor must not add or remove units, since the dictionary is being enumerated. The same
    /// holds for the other ForEach methods below.
    /// </summary>
    public void ForEachGolem(GolemVisitor visitor)
    {
      foreach (var pair in units)
      {
        Golem g = pair.Value as Golem;
        if (g != null)
        {
          visitor(g);
        }
      }
    }

    public void ForEachAncientOne(AncientOneVisitor visitor)
    {
      foreach (var pair in units)
      {
        AncientOne ao = pair.Value as AncientOne;
        if (ao != null)
        {
          visitor(ao);
        }
      }
    }

    public void ForEachRegion(RegionVisitor visitor)
    {
      foreach (var pair in units)
      {
        Region r = pair.Value as Region;
        if (r != null)
        {
          visitor(r);
        }
      }
    }

    public void ForEachKnight(KnightVisitor visitor)
    {
      foreach (var pair in units)
      {
        Knight k = pair.Value as Knight;
        if (k != null)
        {
          visitor(k);
        }
      }
    }

    public void ForEachRelic(RelicVisitor visitor)
    {
      foreach (var pair in units)
      {
        Relic r = pair.Value as Relic;
        if (r != null)
        {
          visitor(r);
        }
      }
    }

    /// <summary>
    /// Matches by reference through a linear scan of the values.
    /// </summary>
    public bool ContainsGolem(Golem golem)
    {
      return units.ContainsValue(golem);
    }

    // Unit stuff

    public void ApplyAPPenalty()
    {
      // Adds the penalty to the current AP, clamped at zero, and counts down its duration the same
      // way as SetAPFromPhase. Example: AP 4 with penalty -6 gives 0.
      if (apPenalty != 0)
      {
        currentAP = Mathf.Max(currentAP + apPenalty, 0);
        if (apPenaltyDuration > 0)
        {
          --apPenaltyDuration;
          if (apPenaltyDuration == 0)
          {
            apPenalty = 0;
          }
        }
      }
    }

    /// <summary>
    /// Resets the selection of living golems, then turns whatever AP is left into mana. AP itself
    /// is not reset here, and the tracker records the amount converted.
    /// </summary>
    public void EndTurn(GameModel model)
    {
      ForEachGolem(delegate(Golem g)
      {
        if (g.Alive)
        {
          g.GameRep.SetSelectionState(SelectionState.SelectionState_Default);
        }
      });
      ModifyMana(currentAP);
      model.Tracker.WriteSingleEvent("mg", "mga", currentAP.ToString());
    }

    public void PerformPreUpkeep()
    {
      // Only living golems run pre-upkeep, but every ancient one does.
      ForEachGolem(delegate(Golem g)
      {
        if (g.Alive)
        {
          g.PerformPreUpkeep();
        }
      });

      ForEachAncientOne(delegate(AncientOne ao)
      {
        ao.PerformPreUpkeep();
      }); 
    }

    public void PerformUpkeep()
    {

      ForEachGolem(delegate(Golem g)
      {
        // Selection is reset for every golem, dead ones included; only living golems run upkeep.
        g.GameRep.SetSelectionState(SelectionState.SelectionState_Default);
        if (g.Alive)
        {
          g.PerformUpkeep();
        }
      });

      ForEachAncientOne(delegate(AncientOne ao)
      {
        ao.PerformUpkeep();
      }); 
    }

    public bool GatherBaseMana(GameModel model)
    {
      // baseManaPerTurn comes from the latest SetAPPerPhase call. The result says whether any mana
      // was gained, while ModifyMana keeps the total at zero or above.
      int manaGained = baseManaPerTurn;
      ModifyMana(manaGained);
      model.Tracker.WriteSingleEvent("mg", "mgb", manaGained.ToString());

      return manaGained > 0;
    }

    public bool GatherManaFromControlledRegions(GameModel model)
    {
      log.Info(armyName + " gathering mana from controlled regions");

      List<Region> occupiedRegions = new List<Region>();

      bool gainedSomeMana = false;
      ForEachGolem(delegate(Golem g)
      {
        if (g.Alive)
        {
          Region r = g.CurrentLocation;
          if (r != null)
          {
            // Several golems can share a region, so each region is gathered at most once, on
            // behalf of the first living golem met there.
            if (occupiedRegions.Contains(r) == false)
            {
              occupiedRegions.Add(r);

              // The contested-collection flag is read from that first golem, not from the largest
              // one that later collects.
              bool GolemCollectManaOverride = g.HasStatusFlag(StatusFlags.StatusFlags_CollectManaWhenContested);
              bool regionCollectManaOverride = r.HasStatusFlag(StatusFlags.StatusFlags_CollectManaWhenContested);
              if (r.GetControllingArmy() == this || GolemCollectManaOverride || regionCollectManaOverride)
              {
                Golem biggestGolem = r.GetLargestGolem(null);

                // The well is spared if the largest golem or any of its knights carries
                // SkipManaWellDepletion.
                bool dontDepleteWell = biggestGolem.HasStatusFlag(StatusFlags.StatusFlags_SkipManaWellDepletion);

                biggestGolem.ForEachKnight(delegate(Knight k)
                {
                  if (k.HasStatusFlag(StatusFlags.StatusFlags_SkipManaWellDepletion))
                  {
                    dontDepleteWell = true;
                  }
                });

                int manaCollected = r.CollectMana(biggestGolem.golemClass, dontDepleteWell);
                if (manaCollected > 0)
                {
                  ModifyMana(manaCollected);
                  gainedSomeMana = true;

                  biggestGolem.GameRep.ShowFloatie(Localize.Strings.T("{0} Mana", manaCollected), Constants.WHITE_COLOR);
                  // The exhausted message appears when this collection has switched the well off.
                  if (r.ManaWell != null && r.ManaWell.CurrentState == ManaWell.ManaWellState.ManaWellState_Off)
                  {
                    biggestGolem.GameRep.ShowFloatie(Localize.Strings.T("Mana Well Exhausted"), Constants.WHITE_COLOR);
                  }
                  // One burst effect is parented to the collecting golem, and one mana-point
                  // effect is placed at the region's world position.
                  GameObject vfxGameObj = (GameObject)GameObject.Instantiate(Resources.Load("VFX/Golem_ManaBurst", typeof(GameObject)));
                  vfxGameObj.transform.parent = biggestGolem.GameRep.thisTransform;
                  vfxGameObj.transform.localPosition = Vector3.zero;
                  vfxGameObj.transform.localScale = Vector3.one;

                  vfxGameObj = (GameObject)GameObject.Instantiate(Resources.Load("VFX/grid_fx_manapoint", typeof(GameObject)));
                  vfxGameObj.transform.parent = biggestGolem.CurrentLocation.GameRep.thisTransform;
                  vfxGameObj.transform.position = biggestGolem.CurrentLocation.GameRep.worldPos;
                  vfxGameObj.transform.localScale = Vector3.one;

                  model.Tracker.OnManaWellGather(manaCollected, r);
                  model.SetLastManaWellUsed(r.ManaWell);

                  // Every OnManaWellUsed trigger runs immediately in stack pop order, once for
                  // each successful gather.
                  Stack<ScenarioTrigger> statusTriggers = model.activeScenario.GetTriggersForEvent(StatusEffectEvent.StatusEffectEvent_OnManaWellUsed, false);
                  while (statusTriggers.Count > 0)
                  {
                    ScenarioTrigger nextTrigger = statusTriggers.Pop();
                    ActionEngine.ActionInvocation invocation = new ActionEngine.ActionInvocation(model.Environment, nextTrigger);
                    invocation.RunImmediate();
                  }
                }
              }
            }
          }
        }
      });

      if (gainedSomeMana)
      {
        // Plays once per call, however many regions gave mana.
        SoundManager.PlaySound(SoundConstants.SFX_MANA_WELL_SUCCESS_00);
      }

      return gainedSomeMana;
    }

    public int GainVictoryPointsForKill(Golem targetGolem)
    {
      // Reads the active scenario's rule before the self-kill check, so GameModelAccessors.Model
      // must be set.
      VictoryPointRule vRule = GameModelAccessors.Model.activeScenario.GetVictoryPointRule(this);
      // A golem of this same army gives 0 and records nothing.
      if (targetGolem.Army == this) //maybe something has gone truely awry?
      {
        return 0;
      }
      int killedValue = 0;

      if (vRule.UsesClassVP)
      {
        killedValue = vRule.GetVPForGolemClass(targetGolem.golemClass);
      }
      else
      {
        // Truncated product. Example: 150 build points with a multiplier of 0.5 gives 75.
        killedValue = (int)(targetGolem.TotalBuildPoints * vRule.golemDestructionMultiplier);
      }

      string vpMessage = string.Empty;
      if (killedValue > 0)
      {
        vpMessage = Localize.Strings.T("Kill: {0}", targetGolem.Name);
        ModifyVictoryPoints(killedValue, vpMessage);
      }

      if (targetGolem.Army.AreAllDead())
      {
        // The bonus is added to the returned value even when it is zero or negative, but it is
        // recorded as victory points only when it is positive.
        killedValue += vRule.armyDestructionBonus;
        if (vRule.armyDestructionBonus > 0)
        {
          vpMessage = Localize.Strings.T("Destroyed Army: {0}", targetGolem.Army.ArmyName);
          ModifyVictoryPoints(vRule.armyDestructionBonus, vpMessage);
        }
      }
      return killedValue;
    }

    public ArmyBattleState BattleState
    {
      get { return battleState; }
    }

    public int RoundRemovedFromBattle
    {
      get { return roundRemovedFromBattle; }
    }

    public bool IsLastArmyStanding
    {
      get { return lastArmyStanding; }
    }

    public int GameRanking
    {
      get { return gameRanking; }
      set { gameRanking = value; }
    }

    public void SetAsLastArmyStanding()
    {
      // Repeat calls only log, so the bonus is awarded once.
      if (lastArmyStanding == true)
      {
        log.Info("army already set as last army remaining");
        return;
      }
      log.Info("army set as last army standing");
      lastArmyStanding = true;

      VictoryPointRule vRule = GameModelAccessors.Model.activeScenario.GetVictoryPointRule(this);
      ModifyVictoryPoints(vRule.lastArmyStandingBonus, Localize.Strings.T("Last Army Standing"));
    }

    public void OnGolemDeployed(Golem golem)
    {
      // Dummy golems never activate the army. The golem is still removed from the undeployed pool
      // below whatever the state.
      if (battleState == ArmyBattleState.ArmyBattleState_Unused && !golem.IsDummy)
      {
        log.Info("Army is now in play because golem was deployed!");
        battleState = ArmyBattleState.ArmyBattleState_Active;
        LazySingletonBehavior<UIManager>.Instance.DeployMessage(new UIArmyBattleStateChangedMessage(this));
        GameModel model = GameModelAccessors.Model;
        if (model != null)
        {
          model.Tracker.OnArmyActivated(this);
        }
      }

      RemoveUndeployedParticipant(golem);
    }

    public void OnAncientOneUsed()
    {
      // Activates an unused army like a golem deployment but does no undeployed bookkeeping.
      if (battleState == ArmyBattleState.ArmyBattleState_Unused)
      {
        log.Info("Army is now in play because ancient one was used!");
        battleState = ArmyBattleState.ArmyBattleState_Active;
        LazySingletonBehavior<UIManager>.Instance.DeployMessage(new UIArmyBattleStateChangedMessage(this));
        GameModel model = GameModelAccessors.Model;
        if (model != null)
        {
          model.Tracker.OnArmyActivated(this);
        }
      }
    }

    // For when an army has been withdrawn/concede
    private void SetArmyAsRemovedFromBattle(ArmyBattleState removedFromBattleState)
    {
      // Validate our new state
      if (removedFromBattleState == ArmyBattleState.ArmyBattleState_Active)
      {
        log.Error("Setting Army to Alive");
        return;
      }

      if (removedFromBattleState == ArmyBattleState.ArmyBattleState_Unused)
      {
        log.Error("Setting Army to Unused (initial state)");
        return;
      }

      // Validate our current state
      if ((battleState != ArmyBattleState.ArmyBattleState_Active) && (battleState != ArmyBattleState.ArmyBattleState_Unused))
      {
        log.Error("Setting Army To Removed More Than Once");
        return;
      }

      // We need to clean this up here in case we call early removal
      if (!AreAllDead())
      {
        log.Warn("shouldn't need to clean up any other golems");
        ForEachGolem(delegate(Golem g)
                     {
                       if(g is Construct == false)
                       {
                         if (g.Alive || g.MyDeploymentState == GolemEnum.GOLEM_UNDEPLOYED)
                         {
                           g.Withdrawn();
                         }
                       }
                     }
        );
      }

      GameModel model = GameModelAccessors.Model;
      // Unlike the activation paths, this assumes the model is non-null.
      model.DestroyArmyGlobalEffects(guid);
      if (removedFromBattleState == ArmyBattleState.ArmyBattleState_Eliminated)
      {
        model.Tracker.OnArmyEliminated(this);
      }
      else if (removedFromBattleState == ArmyBattleState.ArmyBattleState_Withdraw)
      {
        model.Tracker.OnArmyConcede(this);
      }
      else
      {
        log.Error("NO ANALYTICS FOR THIS STATE");
      }
      // The state and round are written after the analytics call, so the tracker sees the army's
      // previous state.
      battleState = removedFromBattleState;
      roundRemovedFromBattle = model.CurrentRound;
      LazySingletonBehavior<UIManager>.Instance.DeployMessage(new UIArmyBattleStateChangedMessage(this));
    }

    /// <summary>
    /// Elimination happens only when AreAllDead holds; SetArmyAsRemovedFromBattle refuses a second
    /// removal.
    /// </summary>
    public void CheckForArmyDestroyed()
    {
      if (AreAllDead())
      {
        SetArmyAsRemovedFromBattle(ArmyBattleState.ArmyBattleState_Eliminated);
      }
    }

    public void ArmyConcedes()
    {
      // Withdraws the same golems that SetArmyAsRemovedFromBattle would. If the army was already
      // removed, the golems are still withdrawn, but the state change is refused with an error
      // log.
      ForEachGolem(delegate(Golem g)
                   {
                     if(g is Construct == false)
                     {
                       if (g.Alive || g.MyDeploymentState == GolemEnum.GOLEM_UNDEPLOYED)
                       {
                         g.Withdrawn();
                       }
                     }
                   }
      );

      SetArmyAsRemovedFromBattle(ArmyBattleState.ArmyBattleState_Withdraw);
    }

    public void OnDeploymentRoundLimitReached()
    {
      log.Info("Deployment Round Limit reached for army : " + armyName);
      
      // Golems never deployed are withdrawn whatever the battle state.
      ForEachGolem(delegate(Golem golem)
      {
        if (golem.MyDeploymentState == GolemEnum.GOLEM_UNDEPLOYED)
        {
          golem.Withdrawn();          
        }
      }
      );

      // have to be active. If we are in the other state we are already removed from battle.
      if (battleState == ArmyBattleState.ArmyBattleState_Unused)
      {
        ArmyConcedes();
      }
      else if (battleState == ArmyBattleState.ArmyBattleState_Active)
      {       
        CheckForArmyDestroyed();
      }
    }

    public bool AreAllDead()
    {
      // Constructs are ignored, and a golem that is alive or still undeployed keeps the army in
      // play. Example: one dead golem and one undeployed golem give false. An army with no golems
      // counts as all dead.
      bool areDead = true;

      ForEachGolem(delegate(Golem g)
                   {
                     if(g is Construct == false)
                     {
                       if (g.Alive || g.MyDeploymentState == GolemEnum.GOLEM_UNDEPLOYED)
                       {
                         areDead = false;
                       }
                     }
                   }
      );

      return areDead;
    }

    public bool HasUndeployedUnits()
    {
      return undeployedUnits.Count > 0;
    }

    public bool CodexIsValid(Codex codex)
    {
      // A codex is valid if it matches the faction, or if any golem in the army already uses it.
      if (GolemEnum.CodexMatchesFaction(codex, faction))
      {
        return true;
      }
      foreach (var pair in units)
      {
        ICombatParticipant p = pair.Value;
        if (p is Golem)
        {
          if ((p as Golem).codex == codex)
          {
            return true;
          }
        }
      }
      return false;
    }

    public void SetAPFromPhase(int phase)
    {
      // SetAPPerPhase must have run first, since the array's Length is read. A bad index only logs
      // and leaves AP unchanged.
      if (phase < 0  || phase >= phaseBaseAPs.Length)
      {
        log.Warn("Failed to SetAPFromPhase with a bad index of " + phase);
      }
      else
      {
        // The penalty is added to the phase base, not to the current AP, and clamped at zero.
        currentAP = Mathf.Max(phaseBaseAPs[phase] + apPenalty, 0);
        if (apPenaltyDuration > 0)
        {
          --apPenaltyDuration;
          if (apPenaltyDuration == 0)
          {
            apPenalty = 0;
          }
        }
      }
    }

    public void ModifyAP(int value)
    {
       // Clamped so AP never drops below zero.
       currentAP = Mathf.Max(currentAP + value, 0);
    }

    public void ModifyMana(int value)
    {
      currentMana = Mathf.Max(currentMana + value, 0);
    }

    public void ModifyVictoryPoints(int value, string message)
    {
      // Not clamped: negative values can take the total below zero. Each change is logged as a
      // completed objective for display and reported to the tracker as "vm".
      victoryPoints += value;

      ArmyObjective armyObj = new ArmyObjective();
      armyObj.uiRep = new UIRep(message,string.Empty,string.Empty,string.Empty, null);
      armyObj.intValue = value;
      armyObj.status = ObjectiveStatus.ObjectiveStatus_Completed;
      victoryPointObjectives.Add(armyObj);
      GameModelAccessors.Model.Tracker.OnVictoryPointsChanged(this, value, message, "vm");
    }

    public void SetVictoryPoints(int value, string message)
    {
      // Replaces the total. The objective record and tracker event carry the new total rather than
      // a difference.
      victoryPoints = value;

      ArmyObjective armyObj = new ArmyObjective();
      armyObj.uiRep = new UIRep(message,string.Empty,string.Empty,string.Empty, null);
      armyObj.intValue = value;
      armyObj.status = ObjectiveStatus.ObjectiveStatus_Completed;
      victoryPointObjectives.Add(armyObj);
      GameModelAccessors.Model.Tracker.OnVictoryPointsChanged(this, value, message, "vs");
    }

    public int GetKnightCount()
    {
      // Sums each golem's KnightCount instead of counting Knight entries in the unit dictionary.
      int totalKnights = 0;
      ForEachGolem(g =>
                   {
                     totalKnights += g.KnightCount;
                   }
      );
      return totalKnights;
    }

    public int GetAncientOnesCount()
    {
      int count = 0;
      ForEachAncientOne(ao =>
                   {
                     ++count;
      }
      );
      return count;
    }

    public int GolemCount()
    {
      int count = 0;
      ForEachGolem(g =>
                   {
                     ++count;
                   }
      );
      return count;
    }

    public int AliveGolemCount()
    {
      int count = 0;
      ForEachGolem(g =>
                   {
                     if(g.Alive)
                     {
                       ++count;
                     }
                   }
      );
      return count;
    }

    /// <summary>
    /// The army's point value: the build points of everything it fields.
    /// </summary>
    public int getArmyTotalAPV()
    {
      return GetTotalBuildPoints();
    }

    public int GetTotalBuildPoints()
    {
      int totalPoints = 0;

      // Golems, relics, knights and ancient ones each add their own build points; participants of
      // any other type add nothing.
      foreach (var pair in units)
      {
        ICombatParticipant participant = pair.Value;
        if (participant is Golem)
        {
          totalPoints += (participant as Golem).TotalBuildPoints;
        }
        else if (participant is Relic)
        {
          totalPoints += (participant as Relic).TotalBuildPoints;
        }
        else if (participant is Knight)
        {
          totalPoints += (participant as Knight).TotalBuildPoints;
        }
        else if (participant is AncientOne)
        {
          totalPoints += (participant as AncientOne).TotalBuildPoints;
        }
      }
      return totalPoints;
    }

    public void SetAPPerPhase(int phase, int ap, int baseMana)
    {
      // The array is sized only on the first call, to phase + 1. A later call with a higher phase
      // is not stored, yet it still overwrites totalBaseAP and baseManaPerTurn. Example: a first
      // call for phase 2 gives length 3, and a phase 3 base is dropped.
      if (phaseBaseAPs == null)
      {
        phaseBaseAPs = new int[phase + 1];
      }
      totalBaseAP = ap;
      if (phase < phaseBaseAPs.Length)
      {
        phaseBaseAPs[phase] = ap;
      }
      baseManaPerTurn = baseMana;
    }

    // Status Effect Methods
    public void AddStatusEffect(StatusEffect effect)
    {
      // The effect's creator must belong to an army, which records the effect in its created list.
      ownedStatusEffects.Add(effect);
      effect.Creator.Army.AddCreatedStatusEffect(effect);
    }

    public bool RemoveStatusEffect(StatusEffect effect)
    {
      // The creator's created list is cleaned even when this army does not own the effect. The
      // result says only whether the owned list held it.
      effect.Creator.Army.RemoveCreatedStatusEffect(effect);
      return ownedStatusEffects.Remove(effect);
    }

    public void RemoveStatusEffectsFromSource(Ability source)
    {
      // Walking backwards keeps RemoveAt from shifting unvisited entries. The two methods below
      // rely on the same order.
      for (int i = ownedStatusEffects.Count - 1; i >= 0; --i)
      {
        if (ownedStatusEffects[i].Source == source)
        {
          ownedStatusEffects[i].Creator.Army.RemoveCreatedStatusEffect(ownedStatusEffects[i]);
          ownedStatusEffects.RemoveAt(i);
        }
      }
    }

    public void RemoveStatusEffectsTargeting(ICombatParticipant target)
    {
      for (int i = ownedStatusEffects.Count - 1; i >= 0; --i)
      {
        if (ownedStatusEffects[i].Target == target)
        {
          ownedStatusEffects[i].Creator.Army.RemoveCreatedStatusEffect(ownedStatusEffects[i]);
          ownedStatusEffects.RemoveAt(i);
        }
      }
    }

    public void RemoveStatusEffectsFromSourceTargeting(Ability source, ICombatParticipant target)
    {
      for (int i = ownedStatusEffects.Count - 1; i >= 0; --i)
      {
        if (ownedStatusEffects[i].Source == source && ownedStatusEffects[i].Target == target)
        {
          ownedStatusEffects[i].Creator.Army.RemoveCreatedStatusEffect(ownedStatusEffects[i]);
          ownedStatusEffects.RemoveAt(i);
        }
      }
    }

    public bool PIDHasStatusEffects(int pid)
    {
      // True when any owned effect targets a participant with this PID.
      return ownedStatusEffects.Find(x => x.Target.PID == pid) == null ? false : true;
    }

    public bool HasStatusEffectFrom(Ability source)
    {
      return ownedStatusEffects.Find(x => x.Source == source) == null ? false : true;
    }

    public bool HasStatusEffectsTargetingOwner(ICombatParticipant target, Ability source)
    {
      return ownedStatusEffects.Find(x => x.Source == source && x.Target == target) == null ? false : true;
    }

    public List<StatusEffect> CopyStatusEffectsFor(int pid)
    {
      // FindAll builds a new list, so changing it does not change ownedStatusEffects. The same
      // applies to the copy methods below.
      return ownedStatusEffects.FindAll(x => x.Target.PID == pid);
    }

    public List<StatusEffect> CopyStatusEffectsWithEventsFor(int pid, StatusEffectEvent e)
    {
      return ownedStatusEffects.FindAll(x => x.Target.PID == pid && x.HasStatusEvent(e));
    }

    public List<StatusEffect> CopyStatusEffectsForSource(Ability source)
    {
      return ownedStatusEffects.FindAll(x => x.Source == source);
    }

    public List<StatusEffect> CopyStatusEffectsTargeting(ICombatParticipant target)
    {
      return ownedStatusEffects.FindAll(x => x.Target == target);
    }

    public List<StatusEffect> CopyStatusEffectsCreatedBy(ICombatParticipant creator)
    {
      // Filters the effects owned by this army by creator, not the createdStatusEffects list.
      return ownedStatusEffects.FindAll(x => x.Creator == creator);
    }

    public void AddCreatedStatusEffect(StatusEffect effect)
    {
      createdStatusEffects.Add(effect);
    }

    public void RemoveCreatedStatusEffect(StatusEffect effect)
    {
      createdStatusEffects.Remove(effect);
    }

    public List<StatusEffect> CopyCreatedStatusEffectsForSource(Ability source)
    {
      // Searches the effects this army created, wherever they are owned.
      return createdStatusEffects.FindAll(x => x.Source == source);
    }

    public string ParticipantsString()
    {
      // Writes build points and faction as comma-separated lines, then one line per ancient one
      // and per golem. A golem's knights and carried relic are appended with leading commas after
      // its line break. For example, golem G1 with knight K1 followed by G2 gives "G1 (n)", then
      // ",K1 (k)G2 (m)".
      var builder = new System.Text.StringBuilder();
      builder.AppendLine("buildPointValue,"+GetTotalBuildPoints());
      builder.AppendLine("faction,"+faction.ToString());
      builder.AppendLine("Ancients");
      ForEachAncientOne(ancient=>{
          builder.AppendLine(string.Format("{0} ({1})", ancient.FigureNumber, ancient.uiRep.name));
        });
      builder.AppendLine("Golems");
      ForEachGolem(golem=>{
          builder.AppendLine(string.Format("{0} ({1})", golem.FigureNumber, golem.uiRep.name));
          golem.ForEachKnight(
            knight=>{
              builder.Append(string.Format(",{0} ({1})", knight.FigureNumber, knight.uiRep.name));
            }
          );
          if(golem.CarriedRelic != null)
            builder.Append(string.Format(",{0} ({1})", golem.CarriedRelic.FigureNumber, golem.CarriedRelic.uiRep.name));
        }
      );
      return builder.ToString();
    }

  }
}
