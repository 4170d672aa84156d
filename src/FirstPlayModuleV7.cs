/*
 * Drives the first-play flow: a start screen, an opening video, stylus pairing, then loading a
 * tutorial scenario and launching a game on a newly created server. Progress is kept in the static
 * currentState, so it outlives any one module instance, and Initialize uses it either to show the
 * begin screen or to pool the module at once. Initialize subscribes to the OIDManager pairing
 * events and OnPooled removes them, so the label updates only while the module is live. The
 * scenario is fetched asynchronously through ContentManager; its success callback builds the
 * Scenario and creates the server, and OnServerInitialized then flags skipSetupMenus and launches
 * the game.
 */
using UnityEngine;
using ZENVORIA.Logging;

public class FirstPlayModuleV7 : UIModule
{
	/// <summary>
	/// Type of the callback that CreateMe stores and OnPooled runs before the module unsubscribes
	/// and returns to its pool.
	/// </summary>
	public delegate void OnPooledCallback();

    private const string prefabName = "UIPrefabs/FirstPlayModuleV7";
    private static ILog log = Logger.GetLogger("FirstPlayModuleV7");
    /// <summary>
    /// Static, and the shown code only ever sets it to true, so after one press of the kickstarter
    /// button every later OnTutorialScenario in this class loads K001 instead of L001.
    /// </summary>
    private static bool kickstarterButtonPressed = false;

    private const string tutorialScenarioName = "L001";

    private const string kickstarterTutorialScenarioName = "K001";
    
   
    /// <summary>
    /// Assigned by CreateMe; OnPooled invokes it when it is set.
    /// </summary>
    private OnPooledCallback onPooledCallback = null;
	
    
    [SerializeField]
    private GameObject[] allRepresentations = null;
    [SerializeField]
    private GameObject beginStateRepresentation = null;
    [SerializeField]
	private GameObject stylusStateRepresentation = null;
    [SerializeField]
    private UILabel stylusButtonLabel = null;

    private StylusManagerV7 stylusManager;
    
    /// <summary>
    /// Static so the flow's progress survives pooling and re-creation of the module; it starts at
    /// BEGIN and only the methods below advance it.
    /// </summary>
    private static ExperienceState currentState = ExperienceState.BEGIN;

    /// <summary>
    /// Set to true only in OnServerInitialized and cleared by Initialize and OnSkipClicked, so it
    /// reads true only after the tutorial server has come up in this run.
    /// </summary>
    private static bool skipSetupMenus = false;
    public static bool SkipSetupMenus
    {
        get { return skipSetupMenus; }
    }
    
    public enum ExperienceState
    {
        BEGIN,
        TUTORIAL_VIDEO,
        TUTORIAL_SCENARIO,
        STYLUS_PAIRING,
        SKIPPED,
        FINISHED,
    }

    /// <summary>
    /// The module comes from GetModuleByType with the prefab path, and the callback is stored on
    /// it; callers are expected to call Initialize afterwards.
    /// </summary>
    public static FirstPlayModuleV7 CreateMe(OnPooledCallback onPooledCallback)
    {
        FirstPlayModuleV7 module = UIModule.GetModuleByType<FirstPlayModuleV7>(FirstPlayModuleV7.prefabName);
        module.onPooledCallback = onPooledCallback;
        return module;
    }
    
    public void Initialize()
    {
        FirstPlayModuleV7.skipSetupMenus = false;

        // Subscribing comes before the state checks so that the Pool calls below run OnPooled,
        // which removes these same three handlers again.
        SceneSingletonBehavior<OIDManager>.Instance.OnDevicePaired += OnStylusPaired;
        SceneSingletonBehavior<OIDManager>.Instance.OnDeviceLost += OnStylusLost;
        SceneSingletonBehavior<OIDManager>.Instance.OnDeviceDisconnected += OnStylusDisconnected;

        // TUTORIAL_VIDEO and STYLUS_PAIRING match none of these checks, so in those states the
        // representations are left as they were.
        if (FirstPlayModuleV7.currentState == ExperienceState.SKIPPED ||
            FirstPlayModuleV7.currentState == ExperienceState.FINISHED)
        {
            Pool();
        }
        if (FirstPlayModuleV7.currentState == ExperienceState.BEGIN)
        {
            OnlySetThisRepActive(beginStateRepresentation);
        }
        if (FirstPlayModuleV7.currentState == ExperienceState.TUTORIAL_SCENARIO) {
            // we don't want them to get into bad situations, if they're in the middle and get interrupted don't do that
            FirstPlayModuleV7.currentState = ExperienceState.FINISHED;
            Pool();
        }
    }
    
    void Awake()
	{
        this.isFullscreen = true;
	}
	
	/// <summary>
	/// The callback runs first, then the OIDManager handlers are removed, and only then does the
	/// base class finish pooling.
	/// </summary>
	protected override void OnPooled()
	{
		if(this.onPooledCallback != null)
		{
			this.onPooledCallback();
		}
		
        SceneSingletonBehavior<OIDManager>.Instance.OnDevicePaired -= OnStylusPaired;
        SceneSingletonBehavior<OIDManager>.Instance.OnDeviceLost -= OnStylusLost;
        SceneSingletonBehavior<OIDManager>.Instance.OnDeviceDisconnected -= OnStylusDisconnected;

        base.OnPooled();
    }

    /// <summary>
    /// Every entry in allRepresentations is toggled, active only if it is the given object; passing
    /// null, as OnTutorialScenario does, hides them all.
    /// </summary>
    private void OnlySetThisRepActive(GameObject rep)
    {
        foreach (GameObject thisRep in allRepresentations)
        {
            thisRep.SetActive(rep == thisRep);
        }
    }

    private void OnBegin()
    {
        OnlySetThisRepActive(beginStateRepresentation);
    }

	/// <summary>
	/// The state passes through TUTORIAL_VIDEO and is overwritten with STYLUS_PAIRING straight
	/// away, because OnStylusPair runs right after the video starts.
	/// </summary>
	public void OnStartClicked()
	{
        FirstPlayModuleV7.currentState = ExperienceState.TUTORIAL_VIDEO;
        GolemArcana.VideoHelper.PlayVideo(GolemArcana.VideoHelper.OPENING_VIDEO);
		// skip the watching video for now
		OnStylusPair();
    }

    public void OnKickstarterStartClicked() 
    {
        // Must be set before OnStartClicked, because that call chain ends in OnTutorialScenario,
        // which reads this flag to pick the scenario name.
        kickstarterButtonPressed = true;
        OnStartClicked();
    }

    public void OnSkipClicked()
    {
        FirstPlayModuleV7.currentState = FirstPlayModuleV7.ExperienceState.SKIPPED;
        FirstPlayModuleV7.skipSetupMenus = false;
        Pool();
    }

	/// <summary>
	/// The stylus manager is added as a child module and kept in a field so SkipPairingClicked can
	/// pool it later.
	/// </summary>
	private void OnStylusPair()
    {
        FirstPlayModuleV7.currentState = ExperienceState.STYLUS_PAIRING;
        OnlySetThisRepActive(stylusStateRepresentation);
        stylusManager = StylusManagerV7.CreateMe(StylusManagerV7.Mode.StylusManagment, false);
        AddChild(stylusManager);
	}

    /// <summary>
    /// The three device handlers ignore the device name and recompute the button label from the
    /// total connected count.
    /// </summary>
    private void OnStylusPaired(string device)
    {
        StylusConnectionChange();
    }

    private void OnStylusLost(string device)
    {
        StylusConnectionChange();
    }

    private void OnStylusDisconnected(string device)
    {
        StylusConnectionChange();
    }

    private void StylusConnectionChange()
    {
        // Any connected device, e.g. a count of 1, shows CONTINUE; a count of 0 shows SKIP STYLUS.
        if (SceneSingletonBehavior<OIDManager>.Instance.ConnectedDeviceCount > 0)
        {
            stylusButtonLabel.text = Localize.Strings.T("CONTINUE");
        }
        else
        {
            stylusButtonLabel.text = Localize.Strings.T("SKIP STYLUS");
        }
    }
    
	public void SkipPairingClicked()
	{
        // The stylus manager is null if pairing never started, so it is only pooled when it
        // exists.
        if (this.stylusManager != null)
        {
            stylusManager.Pool();
        }

        OnTutorialScenario();
    }

    private void OnStylusManagerPooled()
    {
        OnTutorialScenario();
    }
	
    private void OnTutorialScenario()
    {
        FirstPlayModuleV7.currentState = ExperienceState.TUTORIAL_SCENARIO;
        OnlySetThisRepActive(null);

        string startScenarioName = tutorialScenarioName;
        if (kickstarterButtonPressed)
        {
            startScenarioName = kickstarterTutorialScenarioName;
        }
        var scenario1 = LazySingletonBehavior<ContentManager>.Instance.GetJSONDataFileByName(startScenarioName);
        // Loading is asynchronous: ScenarioLoadedCallback or ScenarioFailedToLoad runs later, and
        // the state is already TUTORIAL_SCENARIO, which a later Initialize turns into FINISHED.
        LazySingletonBehavior<ContentManager>.Instance.LoadContentAsync(scenario1, this.ScenarioLoadedCallback, ScenarioFailedToLoad, true);
    }


    private void ScenarioLoadedCallback(string fileURL, byte[] scenarioBytes)
    {
        log.Info("Attempting to launch scenario");
        Scenario scenario = new Scenario();
        scenario.LoadJSONFromFile(fileURL, scenarioBytes, null);
        SoundManager.PlaySound(SoundConstants.SFX_SCENARIO_START_00);
        Account user = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
        // Without a primary account the server name falls back to this prefix, giving "LocalGame:"
        // followed by the scenario's ID.
        string userName = "LocalGame";
        if (user != null)
        {
            userName = user.Username;
        }
        string scenarioName = userName + ":" + scenario.scenarioID;
        BackgroundManager.ShowLoadingBackground();
        ServerManager.CreateServer(scenarioName, scenario.scenarioID, scenario.numberOfArmies, 0);
    }

    private void ScenarioFailedToLoad(string url, string error)
    {
        // Dismissing the error popup pools this module, so a failed load ends the first-play flow.
        Popup.ShowPopup(this, Localize.Strings.T("Error")
                        , Localize.Strings.T("Failed to load tutorial scenario: {0} :{1}", url, error)
                        , delegate () { this.Pool(); return; }, null, Popup.PopupSize.Small, true);
    }

    void OnServerInitialized()
    {
        // Set before LaunchGame so that code reading SkipSetupMenus during the launch already sees
        // true.
        FirstPlayModuleV7.skipSetupMenus = true;
        ServerManager.LaunchGame();
    }
}
