/*
 * Holds the match state that every machine keeps in step and the steps that bring a match up.
 * Awake finds or creates the network view, action environment, map and content library. Start
 * hooks the pen's events, then either restores a save (the host then calls LoadGame) or loads the
 * hosted scenario, after which the host builds its map. Ability results are routed to the ability
 * on top of the targeting stack. Each handshake sends a player's "done" to the host; the host
 * records it, rebroadcasts it buffered and, once all players are done, broadcasts the finish that
 * every machine resolves.
 */
using ActionEngine;
using GolemArcana;
using ZENVORIA.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The state of the match: scenario, map, armies and their units, turn order, the targeting
/// stacks, scenario variables, handshakes and the events the UI listens to.
/// </summary>
public partial class GameModel : MonoBehaviour
{
    /// <summary>
    /// serverLog is written only on the host, in the deployment handshakes.
    /// </summary>
    private static ILog log = ZENVORIA.Logging.Logger.GetLogger("GameModel");
    private static ILog serverLog = ZENVORIA.Logging.Logger.GetLogger("GameModel.Server");

    // OID codes and letters handed out to golems for deduction, in order. Past the end the last
    // one is reused.
    private static readonly int[] AVAILABLE_OIDS = new int[] { 32024, 24017, 32021, 40019, 32032, 24019, 32017, 40032, 24024, 32019, 24021, 24032 };
    private static readonly string[] AVAILABLE_STRINGS = new string[] { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L" };
    /// <summary>
    /// These indices are static, so they outlive a GameModel; Awake sets them back to -1 (nothing
    /// handed out yet) so each match starts from the first entry.
    /// </summary>
    private static int currentOIDIndex = -1;
    private static int currentString = -1;

    // Facings given to armies in join order when the scenario names none.
    private static readonly GameFacing[] defaultFacings = new GameFacing[] { GameFacing.GameFacing_East, GameFacing.GameFacing_West, GameFacing.GameFacing_North, GameFacing.GameFacing_South };

    #region State

    /// <summary>
    /// These fields are kept out of serialization; on a loaded game RestoreFromSave and Start set
    /// them instead.
    /// </summary>
    [NonSerialized]
    public Scenario activeScenario;
    [NonSerialized]
    public Map activeMap;
    [NonSerialized]
    public GameModelParticipant participant;
    [NonSerialized]
    public NetworkView thisNetworkView;
    [NonSerialized]
    public ArmyDeploymentModuleV6 armyDeploymentModule;
    [NonSerialized]
    public Handshake activeHandshake = new Handshake();
    [NonSerialized]
    public TargetingInfo lastTargetInfo;
    /// <summary>
    /// Seeded from the clock in Awake and replaced by the save's seed in RestoreFromSave, so a
    /// resumed match keeps its saved seed.
    /// </summary>
    public int randomSeed;
    public bool HACK_enablePushThroughDislacement = false;

    /// <summary>
    /// Replaced whole from the save on load, with empty collections when the save has none.
    /// </summary>
    public Dictionary<string, int> scenarioIntVars = new Dictionary<string, int>();
    public Dictionary<string, string> scenarioStringVars = new Dictionary<string, string>();
    public List<EncounterPopup> scenarioPopups = new List<EncounterPopup>();

    private ActionEnvironment environment;
    private OIDManager oidManager;
    private Army worldArmy;
    /// <summary>
    /// Also holds the world army, which is why IsGameInitialized compares armies.Count - 1 with the
    /// scenario's army count.
    /// </summary>
    private List<Army> armies = new List<Army>();
    private List<Alliance> alliances = new List<Alliance>();
    /// <summary>
    /// Army GUIDs in turn order; when deployment finishes the army at index 0 takes the turn.
    /// </summary>
    private List<int> armyOrder = new List<int>();
    private Dictionary<int, Golem> allGolems = new Dictionary<int, Golem>();
    private Dictionary<int, Knight> allKnights = new Dictionary<int, Knight>();
    private Dictionary<int, AncientOne> allAncientOnes = new Dictionary<int, AncientOne>();
    private Dictionary<int, Relic> allRelics = new Dictionary<int, Relic>();
    private Dictionary<int, ValkaliMetaData> valkaliLookup = new Dictionary<int, ValkaliMetaData>();
    /// <summary>
    /// Used as a stack: the last element is the targeting being resolved, the first the one that
    /// began the chain.
    /// </summary>
    private List<TargetingInfo> targetInfoStack = new List<TargetingInfo>();
    private List<TargetingInfo> targetInfoPreviewStack = new List<TargetingInfo>();
    private List<StatusEffect> createdStatusEffects = new List<StatusEffect>();
    private List<string> autosaves = new List<string>();
    private List<int> invalidCodes = new List<int>();
    private EndGameResult endGameResult = new EndGameResult();
    /// <summary>
    /// The unit counts IsGameInitialized waits for; on a load they are set to the restored
    /// dictionaries' sizes, so the check passes at once.
    /// </summary>
    private int totalGolemCount;
    private int totalKnightCount;
    private int totalAncientOneCount;
    /// <summary>
    /// -1 while no filter is set; SetFilterOID and a save change it.
    /// </summary>
    private int filterOID = -1;
    private int lastOIDRead = -1;
    private bool abilityActive;
    private bool errorPopupOpen;
    /// <summary>
    /// Set only by FinishGameInit.
    /// </summary>
    private bool gameInitializedDone;
    private Golem lastGolemSelected;
    private ManaWell lastManaWellUsed;

    public List<Region> AllDeploymentZones = new List<Region>();
    public List<Region> AllCaptureLocations = new List<Region>();
    public List<Region> AllObjectiveMarkers = new List<Region>();

    public ActionEnvironment Environment { get { return environment; } }
    public GameResultTracker Tracker { get; private set; }
    public JSONLibrary JSONLibrary { get { return SceneSingletonBehavior<JSONLibrary>.Instance; } }

    public List<Army> Armies { get { return armies; } }
    public List<Alliance> Alliances { get { return alliances; } }
    public Army WorldArmy { get { return worldArmy; } }
    /// <summary>
    /// Returns a new array on each call, so callers cannot change the turn order through it.
    /// </summary>
    public int[] ArmyOrder { get { return armyOrder.ToArray(); } }
    public bool ArmyOrderSet { get; private set; }
    public List<string> AutoSaves { get { return autosaves; } }

    public int CurrentArmy { get; private set; }
    public int CurrentArmyOrder { get; private set; }
    public int CurrentDeployingArmy { get; private set; }
    public int CurrentPhase { get; private set; }
    public int CurrentRound { get; private set; }
    public int NumberOfPhasesInRound { get; private set; }
    /// <summary>
    /// Looked up from CurrentArmy, which is -1 until deployment finishes.
    /// </summary>
    public Army CurrentActiveArmy { get { return GetArmy(CurrentArmy); } }

    public bool GameInitialized { get; private set; }
    public bool GameStarted { get; private set; }

    /// <summary>The save being resumed, taken from ServerManager.loadFromSave when the model starts.</summary>
    public GolemSaveFile ActiveSaveFile { get; private set; }
    public bool LoadFromSave { get { return ActiveSaveFile != null; } }

    public int LastOIDRead { get { return lastOIDRead; } }
    public Golem LastGolemSelected { get { return lastGolemSelected; } }
    public ManaWell LastManaWellUsed { get { return lastManaWellUsed; } }

    /// <summary>
    /// True once the map is built and every army has received its makeup and all of the units
    /// it announced (golems with their dummy, knights, ancient ones and the relics its makeup
    /// assigns).
    /// </summary>
    public bool IsGameInitialized
    {
        get
        {
            // Any of these still missing means the match is not built yet.
            if (activeMap == null || !activeMap.isInitialized || worldArmy == null || activeScenario == null)
            {
                return false;
            }
            // The world army is one of the armies, so a scenario with 2 armies needs 3 entries
            // before the check goes on.
            if (armies.Count - 1 < activeScenario.numberOfArmies)
            {
                return false;
            }
            // Only golems whose makeup names a relic bring one, so the expected relic count is
            // summed from the makeups rather than kept as a total.
            int relicCount = 0;
            for (int i = 0; i < armies.Count; i++)
            {
                Army army = armies[i];
                if (army == worldArmy)
                {
                    continue;
                }
                // An army whose makeup has not arrived yet holds the check back.
                if (!army.ArmyMakeupJSONSet || army.ArmyMakeup.selectedGolems == null)
                {
                    return false;
                }
                for (int g = 0; g < army.ArmyMakeup.selectedGolems.Length; g++)
                {
                    if (!string.IsNullOrEmpty(army.ArmyMakeup.selectedGolems[g].assignedRelic))
                    {
                        relicCount++;
                    }
                }
            }
            // Compared with >= so a count beyond the announced total still passes.
            return allGolems.Count >= totalGolemCount && allKnights.Count >= totalKnightCount
                && allAncientOnes.Count >= totalAncientOneCount && allRelics.Count >= relicCount;
        }
    }

    #endregion

    #region Events

    public delegate void GameCompleteDelegate(EndGameResult result);
    public delegate void GameModelReadyDelegate();
    public delegate void GolemDelegate(Golem golem);
    public delegate void RegionDelegate(Region region);
    public delegate void ConstructDelegate(Construct construct);

    public event GameCompleteDelegate OnGameComplete;
    public event GameModelReadyDelegate OnGameModelReady;
    public event GolemDelegate OnGolemCreated;
    public event GolemDelegate OnGolemSelected;
    public event RegionDelegate OnRegionSelected;
    public event ConstructDelegate OnConstructSelected;

    #endregion

    #region Life Cycle

    void Awake()
    {
        // The handshakes below send their RPCs through this view, so one is added when the object
        // lacks it.
        thisNetworkView = GetComponent<NetworkView>();
        if (thisNetworkView == null)
        {
            thisNetworkView = gameObject.AddComponent<NetworkView>();
        }
        // The action environment and the content library live in the scene; a scene built
        // without them gets them here, the environment on this object.
        environment = SceneSingletonBehavior<ActionEnvironment>.Instance;
        if (environment == null)
        {
            environment = gameObject.AddComponent<ActionEnvironment>();
        }
        participant = new GameModelParticipant(this);
        // The mask keeps the low 31 bits of the tick count, so the cast always gives a
        // non-negative int.
        randomSeed = (int)(DateTime.UtcNow.Ticks & 0x7fffffff);
        UnityEngine.Random.seed = randomSeed;
        // -1 means no army has the turn; it stays so until deployment finishes.
        CurrentArmy = CurrentArmyOrder = -1;
        NumberOfPhasesInRound = 1;
        // Reset here because the indices are static and would otherwise carry over from an earlier
        // match.
        currentOIDIndex = -1;
        currentString = -1;

        // The map is searched for among the children, then anywhere in the scene, and only then
        // built from the prefab.
        activeMap = GetComponentInChildren<Map>();
        if (activeMap == null)
        {
            activeMap = UnityEngine.Object.FindObjectOfType(typeof(Map)) as Map;
        }
        if (activeMap == null)
        {
            // Built at run time, so the region prefab the scene's map would hold is set here.
            GameObject mapObject = (GameObject)Instantiate(Resources.Load("Prefabs/Map"));
            mapObject.name = "Map";
            activeMap = mapObject.GetComponent<Map>();
            activeMap.defaultRegionPrefab = Resources.Load("Prefabs/Tiles/RegionPrefab") as GameObject;
        }
        activeMap.SetGameModel(this);

        JSONLibrary library = JSONLibrary;
        if (library == null)
        {
            library = new GameObject("JSONLibrary").AddComponent<JSONLibrary>();
        }
        // The library gets the environment before Init, and Init runs only if nothing has loaded
        // it already.
        library.SetActiveEnvironment(environment);
        if (!library.Loaded)
        {
            library.Init();
        }
    }

    void Start()
    {
        // With no OIDManager in the scene no pen handlers are attached and scans never reach this
        // model.
        oidManager = SceneSingletonBehavior<OIDManager>.Instance;
        if (oidManager != null)
        {
            oidManager.OnOIDCodeRead += new OIDCodeRead(HandleScan);
            oidManager.OnButtonClicked += new ButtonEvent(ButtonClicked);
            oidManager.OnButtonDown += new ButtonEvent(ButtonDown);
            oidManager.OnButtonUp += new ButtonEvent(ButtonUp);
        }
        LoadValkaliData();

        // Every player reports through this handshake once the match is built or loaded.
        activeHandshake.Initialize();
        // Taken before any scenario loading, since a save brings its own scenario and map.
        ActiveSaveFile = ServerManager.loadFromSave;
        if (LoadFromSave)
        {
            // Every machine restores the state; only the host then calls LoadGame, and no machine
            // goes on to load a scenario.
            RestoreFromSave(ActiveSaveFile);
            if (Network.isServer)
            {
                LoadGame(Network.player.guid);
            }
            return;
        }

        // Without host data no scenario is loaded and no map is ever created.
        if (ServerManager.serverHostData == null)
        {
            log.Error("No hosted game names the scenario to play");
            return;
        }
        // a device that joins through a QR invite doesn't play the host's scenario
        activeScenario = ServerManager.GetServerScenarioName() == ServerManager.QR_JOIN_SCENARIONAME ? new QRJoinGameDummyScenario()
            : Scenario.LoadScenario(ServerManager.GetServerScenarioName(), this);
        // The map waits for the scenario, so it is built from a coroutine rather than here.
        StartCoroutine(CreateMapWhenScenarioReady());
    }

    /// <summary>
    /// The host builds the scenario's map once the scenario has loaded; the other players get it
    /// through the buffered CreateMap call.
    /// </summary>
    private IEnumerator CreateMapWhenScenarioReady()
    {
        // Checked once per frame; a scenario that never becomes ready keeps this coroutine waiting
        // for good.
        while (!activeScenario.IsReady)
        {
            yield return null;
        }
        if (Network.isServer)
        {
            string mapJSON = JSONSerializer_Structs.SerializeToString_MapReference(activeScenario.mapLayout);
            // The map reference goes out as JSON with a fresh unique id and the host's guid as
            // sender.
            CreateMap(mapJSON, ServerManager.GetNextUniqueID(), Network.player.guid);
        }
    }

    void OnDestroy()
    {
        if (oidManager != null)
        {
            // Removing with new delegate instances works because delegates compare equal when
            // target and method match.
            oidManager.OnOIDCodeRead -= new OIDCodeRead(HandleScan);
            oidManager.OnButtonClicked -= new ButtonEvent(ButtonClicked);
            oidManager.OnButtonDown -= new ButtonEvent(ButtonDown);
            oidManager.OnButtonUp -= new ButtonEvent(ButtonUp);
        }
    }

    /// <summary>
    /// Takes the match state back from a save; LoadGame then rebuilds the scene objects.
    /// </summary>
    private void RestoreFromSave(GolemSaveFile save)
    {
        randomSeed = save.randomSeed;
        UnityEngine.Random.seed = randomSeed;
        if (ServerManager.Instance != null)
        {
            // Moves the id counter to the saved value, so ids handed out after the load continue
            // from where the save left off.
            ServerManager.Instance.ForceUpdateNextUID(save.nextUniqueID);
        }
        // A save without a participant gets a new one; either way it is pointed at this model.
        participant = save.gameModelParticipant ?? new GameModelParticipant(this);
        participant.SetGameModel(this);
        filterOID = save.filterOID;
        lastOIDRead = save.lastOIDRead;
        // Each ?? keeps these collections non-null when the save lacks them.
        invalidCodes = save.invalidCodes ?? new List<int>();
        scenarioIntVars = save.scenarioIntVars ?? new Dictionary<string, int>();
        scenarioStringVars = save.scenarioStringVars ?? new Dictionary<string, string>();
        AllDeploymentZones = save.AllDeploymentZones ?? new List<Region>();
        AllCaptureLocations = save.AllCaptureLocations ?? new List<Region>();
        AllObjectiveMarkers = save.AllObjectiveMarkers ?? new List<Region>();
        // The map is loaded before the scenario, which is taken from the save and pointed at this
        // model.
        activeMap.Load(save.activeMap);
        activeScenario = save.GetLoadableScenario();
        activeScenario.activeModel = this;
        // The scenario's trigger stack is created when the save holds none.
        if (activeScenario.activeTriggers == null)
        {
            activeScenario.activeTriggers = new Stack<ScenarioTrigger>();
        }
        CurrentRound = save.currentRound;
        CurrentPhase = save.currentPhase;
        CurrentArmy = save.currentArmy;
        CurrentArmyOrder = save.currentArmyOrder;
        NumberOfPhasesInRound = save.numberOfPhasesInRound;
        // The turn order is copied and marked set, since a saved game's order is already decided.
        armyOrder = new List<int>(save.armyOrder);
        ArmyOrderSet = true;
        armies = save.armies;
        alliances = save.alliances;
        allGolems = save.allGolems;
        allKnights = save.allKnights;
        allAncientOnes = save.allAncientOnes;
        allRelics = save.allRelics;
        autosaves = new List<string>(save.AutoSaves);
        // Setting the totals from what was restored makes IsGameInitialized count every saved unit
        // as received.
        totalGolemCount = allGolems.Count;
        totalKnightCount = allKnights.Count;
        totalAncientOneCount = allAncientOnes.Count;
        worldArmy = null;
        // The world army is the one with player number -1; if none has it, worldArmy stays null
        // and IsGameInitialized stays false.
        for (int i = 0; i < armies.Count; i++)
        {
            if (armies[i].PlayerNumber == -1)
            {
                worldArmy = armies[i];
                break;
            }
        }
        // A game is saved with no one connected, so its players were all on the machine that
        // saved it: each army goes to this run's id, a local player's keeping its number.
        foreach (Army army in GetPlayerArmies())
        {
            // Everything from the first '~' on is kept: an id "abc~2" becomes this run's guid plus
            // "~2", and an id with no '~' becomes the bare guid.
            int local = army.playerId.IndexOf('~');
            army.OverrideOwnerPlayer(Network.player.guid + (local < 0 ? string.Empty : army.playerId.Substring(local)));
        }
        // A save without a tracker gets a new one when FinishGameInit runs.
        if (save.gameResultTracker != null)
        {
            Tracker = save.gameResultTracker.GenerateTracker(gameObject);
        }
    }

    /// <summary>
    /// Marks the model initialised and starts the result tracker; runs once per match, on a new
    /// game from InitializeGame and on a loaded one from FinishLoadGame.
    /// </summary>
    private void FinishGameInit()
    {
        gameInitializedDone = true;
        // A tracker restored from the save is kept rather than replaced.
        if (Tracker == null)
        {
            Tracker = gameObject.AddComponent<GameResultTracker>();
        }
    }

    public IEnumerator WaitForSeconds(float seconds)
    {
        yield return new UnityEngine.WaitForSeconds(seconds);
    }

    #endregion

    #region Turn State

    public void SetCurrentArmy(int armyGUID)
    {
        CurrentArmy = armyGUID;
    }

    /// <summary>
    /// True when the army's turn is on and it is played on this machine.
    /// </summary>
    public bool ArmyIsInPhase(Army army)
    {
        // Only the army whose GUID matches CurrentArmy is in its phase.
        if (army == null || army.GUID != CurrentArmy)
        {
            return false;
        }
        // The army counts as local when it belongs to this machine's player or to a player
        // ServerManager reports as local here.
        return army.playerId == Network.player.guid || ServerManager.IsLocalPlayerID(army.playerId);
    }

    /// <summary>
    /// True when the participant's army is in its phase on this machine and nothing is resolving.
    /// </summary>
    public bool CanControl(ICombatParticipant target)
    {
        // Nothing can be controlled while an ability is resolving or a handshake is waiting.
        if (target == null || abilityActive || WaitingForHandshake())
        {
            return false;
        }
        return ArmyIsInPhase(target.Army);
    }

    public bool WaitingForHandshake()
    {
        return activeHandshake.isWaiting;
    }

    /// <summary>
    /// A local match can be saved between actions once it has started.
    /// </summary>
    public bool CanSaveGame
    {
        get
        {
            // No connected peers means the match is local, so a save cannot leave other machines
            // out of step.
            return GameStarted && !abilityActive && !WaitingForHandshake() && Network.connections.Length == 0;
        }
    }

    public void SetLastGolemSelected(Golem golem)
    {
        lastGolemSelected = golem;
    }

    public void SetLastManaWellUsed(ManaWell manaWell)
    {
        lastManaWellUsed = manaWell;
    }

    public void SetFilterOID(int oid)
    {
        filterOID = oid;
    }

    public ValkaliMetaData GetValkaliMaskMetaData(int oidCode)
    {
        ValkaliMetaData data;
        valkaliLookup.TryGetValue(oidCode, out data);
        return data;
    }

    public void DisplayLocalPopup(string message, string header, Popup.PopupSize size)
    {
        // Stays true until the popup's close callback clears it.
        errorPopupOpen = true;
        Popup popup = Popup.CreateMe(header, message, () => { errorPopupOpen = false; }, null, size);
        LazySingletonBehavior<UIManager>.Instance.Root.AddChild(popup);
    }

    #endregion

    #region Targeting

    /// <summary>The targeting being resolved now: the top of the stack, or null.</summary>
    public TargetingInfo CurrentTargetInfo
    {
        // Null when nothing is being targeted.
        get { return targetInfoStack.Count > 0 ? targetInfoStack[targetInfoStack.Count - 1] : null; }
    }

    /// <summary>The targeting that started the current chain: the bottom of the stack, or null.</summary>
    public TargetingInfo InitialTargetInfo
    {
        get { return targetInfoStack.Count > 0 ? targetInfoStack[0] : null; }
    }

    public TargetingInfo CurrentTargetInfoPreview
    {
        get { return targetInfoPreviewStack.Count > 0 ? targetInfoPreviewStack[targetInfoPreviewStack.Count - 1] : null; }
    }

    public void PushTargetingInfo(TargetingInfo info)
    {
        targetInfoStack.Add(info);
    }

    public void RemoveTargetingInfo(TargetingInfo info)
    {
        // List.Remove takes out the first matching entry wherever it sits, not only the top.
        targetInfoStack.Remove(info);
    }

    public void PushTargetingInfoPreview(TargetingInfo info)
    {
        targetInfoPreviewStack.Add(info);
    }

    public void RemoveTargetingInfoPreview(TargetingInfo info)
    {
        targetInfoPreviewStack.Remove(info);
    }

    public void QueuePush(Push.PushData push)
    {
        // Pushes are queued on the current targeting; with none they are logged and dropped.
        TargetingInfo info = CurrentTargetInfo;
        if (info == null)
        {
            log.Error("QueuePush with no targeting info");
            return;
        }
        info.pushData.Add(push);
    }

    /// <summary>
    /// Forgets what the previous ability flagged, before a new one is run.
    /// </summary>
    private void ClearScratchpad()
    {
        // Clears the status effects flagged and the last targeting kept from the previous ability.
        createdStatusEffects.Clear();
        lastTargetInfo = null;
    }

    public void FlagStatusEffectCreated(StatusEffect effect)
    {
        // A status effect is recorded once however often it is flagged.
        if (!createdStatusEffects.Contains(effect))
        {
            createdStatusEffects.Add(effect);
        }
    }

    /// <summary>
    /// The ability being resolved reports the death when it reaches its kill step; with no
    /// ability running, the death is resolved at once.
    /// </summary>
    public void FlagForDeath(ICombatParticipant killer, Golem golem)
    {
        Ability ability = FlaggingAbility();
        if (ability != null)
        {
            ability.AddKilledGolem(killer, golem);
            return;
        }
        // With no killer given the golem is passed as its own killer.
        GolemDeathAction death = new GolemDeathAction(killer ?? golem, golem);
        new ActionInvocation(environment, death).RunImmediate();
    }

    public void FlagAsDamaged(Golem golem)
    {
        // With no ability running, damage, hurt and heal flags are not recorded anywhere.
        Ability ability = FlaggingAbility();
        if (ability != null)
        {
            ability.AddDamagedGolem(golem);
        }
    }

    public void FlagAsHurt(Golem golem)
    {
        Ability ability = FlaggingAbility();
        if (ability != null)
        {
            ability.AddHurtGolem(golem);
        }
    }

    public void FlagAsHealed(Golem golem)
    {
        Ability ability = FlaggingAbility();
        if (ability != null)
        {
            ability.AddHealedGolem(golem);
        }
    }

    private Ability FlaggingAbility()
    {
        TargetingInfo info = CurrentTargetInfo;
        // The ability comes from the top targeting, so flags go to whichever ability is innermost
        // in the chain.
        return info == null ? null : info.ActiveAbility;
    }

    #endregion

    #region Handshakes

    [RPC]
    public void HandshakeInitializeGameDone(string sendingPlayer)
    {
        log.Debug("HandshakeInitializeGameDone from sendingPlayer " + sendingPlayer);
        // On the host the done player is recorded at once; a client forwards its own done to the
        // host.
        if (Network.isServer)
        {
            HandshakeInitializeGamePlayer(sendingPlayer, Network.player.guid);
        }
        else if (!activeHandshake.hasSentDone)
        {
            // hasSentDone keeps a client from forwarding its done more than once in this
            // handshake.
            activeHandshake.hasSentDone = true;
            thisNetworkView.RPC("HandshakeInitializeGameDone", RPCMode.Server, sendingPlayer);
        }
    }

    [RPC]
    public void HandshakeInitializeGamePlayer(string donePlayer, string sendingPlayer)
    {
        // Only calls stamped with the host's id change state; any other call is forwarded to the
        // host re-stamped with the host's id.
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            // A done from a player the handshake does not list is ignored.
            if (activeHandshake.donePlayers.ContainsKey(donePlayer))
            {
                activeHandshake.donePlayers[donePlayer] = true;
            }
            if (Network.isServer)
            {
                // Buffered, so a machine that joins later still receives every recorded done.
                thisNetworkView.RPC("HandshakeInitializeGamePlayer", RPCMode.OthersBuffered, donePlayer, Network.player.guid);
                // hasSentFinish makes sure the finish is sent once even when more dones arrive
                // after all players are done.
                if (!activeHandshake.hasSentFinish && activeHandshake.AllPlayersDone)
                {
                    activeHandshake.hasSentFinish = true;
                    HandshakeInitializeGameFinish(Network.player.guid);
                }
            }
        }
        else
        {
            thisNetworkView.RPC("HandshakeInitializeGamePlayer", RPCMode.Server, donePlayer, ServerManager.hostPlayer);
        }
    }

    [RPC]
    public void HandshakeInitializeGameFinish(string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            // Runs on every machine: the host calls it directly and the others receive the
            // buffered RPC.
            activeHandshake.Resolve(true);
            if (Network.isServer)
            {
                thisNetworkView.RPC("HandshakeInitializeGameFinish", RPCMode.OthersBuffered, Network.player.guid);
            }
            // A loaded game finishes rebuilding its scene objects; a new game announces that the
            // model is ready.
            if (LoadFromSave)
            {
                FinishLoadGame();
            }
            else
            {
                BroadcastGameModelReady();
            }
        }
        else
        {
            thisNetworkView.RPC("HandshakeInitializeGameFinish", RPCMode.Server, ServerManager.hostPlayer);
        }
    }

    [RPC]
    public void HandshakeArmyDeploymentStart(string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            // Every machine restarts the shared handshake so deployment is counted as a new round
            // of dones.
            activeHandshake.Initialize();
            if (Network.isServer)
            {
                serverLog.Info("HandshakeArmyDeploymentStart");
                thisNetworkView.RPC("HandshakeArmyDeploymentStart", RPCMode.OthersBuffered, Network.player.guid);
            }
        }
        else
        {
            thisNetworkView.RPC("HandshakeArmyDeploymentStart", RPCMode.Server, ServerManager.hostPlayer);
        }
    }

    [RPC]
    public void HandshakeArmyDeploymentDone(string sendingPlayer)
    {
        log.Debug("HandshakeArmyDeploymentDone from sendingPlayer " + sendingPlayer);
        if (Network.isServer)
        {
            HandshakeArmyDeploymentPlayer(sendingPlayer, Network.player.guid);
        }
        else if (!activeHandshake.hasSentDone)
        {
            activeHandshake.hasSentDone = true;
            thisNetworkView.RPC("HandshakeArmyDeploymentDone", RPCMode.Server, sendingPlayer);
        }
    }

    [RPC]
    public void HandshakeArmyDeploymentPlayer(string donePlayer, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            if (activeHandshake.donePlayers.ContainsKey(donePlayer))
            {
                activeHandshake.donePlayers[donePlayer] = true;
            }
            if (Network.isServer)
            {
                thisNetworkView.RPC("HandshakeArmyDeploymentPlayer", RPCMode.OthersBuffered, donePlayer, Network.player.guid);
                if (!activeHandshake.hasSentFinish && activeHandshake.AllPlayersDone)
                {
                    activeHandshake.hasSentFinish = true;
                    HandshakeArmyDeploymentFinish(Network.player.guid);
                }
            }
        }
        else
        {
            thisNetworkView.RPC("HandshakeArmyDeploymentPlayer", RPCMode.Server, donePlayer, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Deployment is over on every machine: the first army in the order (the world) takes the
    /// turn and the host ends it, which hands play to the first player.
    /// </summary>
    [RPC]
    public void HandshakeArmyDeploymentFinish(string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            activeHandshake.Resolve(true);
            // The first army in the order takes the turn; an empty order leaves no army with the
            // turn.
            GameStarted = true;
            CurrentArmyOrder = 0;
            CurrentArmy = armyOrder.Count > 0 ? armyOrder[0] : -1;
            if (Network.isServer)
            {
                serverLog.Info("HandshakeArmyDeploymentFinish");
                thisNetworkView.RPC("HandshakeArmyDeploymentFinish", RPCMode.OthersBuffered, Network.player.guid);
                // When the world army goes first the host ends its turn at once, which passes play
                // on to the next army.
                if (worldArmy != null && CurrentArmy == worldArmy.GUID)
                {
                    HandshakeEndTurnStart(CurrentArmy, Network.player.guid);
                }
            }
        }
        else
        {
            thisNetworkView.RPC("HandshakeArmyDeploymentFinish", RPCMode.Server, ServerManager.hostPlayer);
        }
    }

    #endregion
}
