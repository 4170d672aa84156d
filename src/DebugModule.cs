/*
 * Draws an in-game developer and tester overlay with Unity's immediate-mode GUI, and applies
 * logging, dev-state and manifest settings driven by the primary account. Start publishes the
 * instance in a static field, which the static die-roll and damage setters use to send RPCs. Start
 * also decides tester status from a local file or a dev primary account. HandleMessage reacts to
 * primary-account sign-in, creation and sign-out, and swallows selection messages while the
 * in-game panel is open. Update finds the scene root, watches hotkeys and, every tenth frame,
 * writes debug text onto each map region through one of three string builders. OnGUI draws the bug
 * button, the main-menu panel or the in-game panel; game changes go out as RPCs to every peer, and
 * fake pen codes go to OIDManager.
 */
using ZENVORIA.Scripting;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using GolemArcana;

public class DebugModule : UIModule
{
    private static ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger("UIModule.Debug");
    /// <summary>
    /// Open state of the in-game panel. Only OnDisplayToggle flips it, and that method also makes
    /// the module fullscreen while open; Ctrl+D, the Debug Menu button and FakeCode all reach it.
    /// </summary>
    private bool menuExpanded = false;
    /// <summary>
    /// Open state of the smaller panel, used when no GameRoot exists in the scene and a
    /// MainMenuRoot was found.
    /// </summary>
    private bool mainMenuExpanded = false;
    private bool memoryDebugExpanded = false;
    /// <summary>
    /// Wanted state of the region info checkbox. Update compares it with isRenderingRegionInfo and
    /// pushes any change to every region, so the two can differ for up to one frame.
    /// </summary>
    private bool renderRegionInfoToggle = false;

    private const bool ALLOW_SUPER_TESTER = true;
    private const string SUPER_TESTER_MASTER_KEY = "<SUPER_TESTER_MASTER_KEY>";
    /// <summary>
    /// Set only by CheckSuperTester from the tester file; IsSuperTester also accepts a dev primary
    /// account.
    /// </summary>
    private static bool isSuperTester = false;
    public static bool IsSuperTester
    {
        // Re-reads the primary account on every call, which includes every GUI pass; a null
        // account counts as not dev.
        get
        {
            Account a = AccountManager.Instance.GetPrimaryAccount();
            return isSuperTester || (null != a && a.IsDevAccount);
        }
    }
    /// <summary>
    /// Filled from the tester file in CheckSuperTester, and left empty when the file is absent or
    /// unreadable.
    /// </summary>
    private string trackingAPIKey = string.Empty;
    public string TrackingAPIKey { get { return trackingAPIKey; } }
    private string trackingProjectID = string.Empty;
    public string TrackingProjectID { get { return trackingProjectID; } }

    public NetworkView thisNetworkView;
    /// <summary>
    /// Static handle set in Start. The static die-roll and damage setters and the mana and AP
    /// buttons send their RPCs through its NetworkView, so they need Start to have run first.
    /// </summary>
    public static DebugModule _debugModule;
    
    #region ControlCardFields

    private bool showControlCardUI;//bool is to check if Control Card UI is on our screen
    private bool showTriggerDebug;//bool set to show trigger debugging

    #endregion //ControlCard Fields

    #region TriggerDebugging

    private bool showScenarioVarsTab = false;
    public Vector2 triggerScrollPosition = Vector2.zero;
    public Vector2 scenarioVarScrollPosition = Vector2.zero;
    /// <summary>
    /// OnGUI joins these entries and shows them in the trigger panel; the Clear button empties the
    /// list.
    /// </summary>
    public List<string> triggerExecutionStrings = new List<string>();
    public bool hideTriggerConditionFailures = false;

    #endregion //Trigger Debugging

    #region AutomatedBugSubmissionFields

    /// <summary>
    /// Set by the log capture's error callback and drawn in red under the top-right buttons;
    /// pressing Report Bug clears it.
    /// </summary>
    private string errorReceivedMessage = string.Empty;

    #endregion //AutomatedBugSubmissionFields

    /// <summary>
    /// When true, OnGUI returns before drawing anything.
    /// </summary>
    private bool popupBlocks = false;
    /// <summary>
    /// Cached scene roots, found by name in Update. Which of them is non-null decides what the
    /// Debug Menu button opens.
    /// </summary>
    private GameObject mainMenuActive;
    private GameObject uiroot;
    /// <summary>
    /// Raw text of the input fields. It is cleared each time the in-game panel opens or closes, and
    /// after each Set press.
    /// </summary>
    private string desiredMana = string.Empty;
    private string desiredAP = string.Empty;
    private string desiredNextDamageAmount = string.Empty;
    /// <summary>
    /// Control name given to both fake code text fields, so OnGUI can tell when a field has focus
    /// and Return should send its code.
    /// </summary>
    private static readonly string codeInputControl = "oidfaker";
    private string fakeOIDCode = string.Empty;

    private bool updateEnableRemotePlay = false;
    /// <summary>
    /// Created only on Android and iPhone players. It stays null elsewhere and is passed to
    /// BugSubmitter either way.
    /// </summary>
    private ZENVORIA.Logging.RollingLogCapture rollingLogCapture;

    /// <summary>
    /// Frame counter that lets Update rebuild region text on every tenth frame only.
    /// </summary>
    private int renderFrameSkip = 0;
    /// <summary>
    /// Applied state of region info; it lags renderRegionInfoToggle until Update syncs the two.
    /// </summary>
    private bool isRenderingRegionInfo = false;
    private bool isRenderingRegionInfoMana = false;
    #region Movement & Attack Info
    /// <summary>
    /// Set through SetMovementInfo. While non-null, region text shows movement rules for this golem
    /// instead of attack path or base info.
    /// </summary>
    private Golem movingGolem = null;
    private MovementType movingGolemMovementType;
    /// <summary>
    /// Region returned by Rules.LOSBlocked for the current attack path; the attack path text flags
    /// it as BLOCK.
    /// </summary>
    private Region LOSBlockedRegion = null;
    private List<Region> attackPath = null;
    #endregion // Movement and Attack Info
    /// <summary>
    /// Latched true from the frame either Ctrl key goes down until the frame either one goes up;
    /// see Update.
    /// </summary>
    private bool controlPressed = false;

    /// <summary>
    /// These keep the previous values, so AOTEmitter and PlayerPrefs are only called when a toggle
    /// actually changes, not on every GUI pass.
    /// </summary>
    private bool fastReflectionEnabled = true;
    private bool lastFastReflectionEnabled = true;
    private bool lastUseDebugLabels = true;

    /// <summary>
    /// Starts at LIVE. HandleMessage replaces it with the primary account's dev state whenever that
    /// state is not NONE.
    /// </summary>
    public static int activeDevelopmentStates = (int)GolemArcana.ServerConstants.DevState.LIVE;

    /// <summary>
    /// -1 and 0 mean no override. The Clear methods and OnPooled restore these values.
    /// </summary>
    private static int desiredNextDieRollValue = -1;
    private static int desiredNextDamageAmountValue = 0;
    public static int DesiredNextDieRollValue
    {
        get
        { return desiredNextDieRollValue; }
        // The setter does not write the field directly. It sends SetNextDieRollValue with
        // RPCMode.All, which also runs on this instance, so the field changes when the RPC
        // arrives. With no NetworkView the value is dropped.
        set
        {
            if (_debugModule.thisNetworkView != null)
            {
                _debugModule.thisNetworkView.RPC("SetNextDieRollValue", RPCMode.All, value);
            }
        }
    }
    /// <summary>
    /// Resets only the local copy; other peers keep their value until they clear it too.
    /// </summary>
    public static void ClearDesiredNextDieRollValue()
    {
        desiredNextDieRollValue = -1;
    }
    public static int DesiredNextDamageAmountValue
    {
        get
        { return DebugModule.desiredNextDamageAmountValue; }
        // Works like the die-roll setter: the value arrives through SetNextDamageAmountValue on
        // every peer, this one included.
        set
        {
            if (_debugModule.thisNetworkView != null)
            {
                _debugModule.thisNetworkView.RPC("SetNextDamageAmountValue", RPCMode.All, value);
            }
        }
    }
    public static void ClearDesiredNextDamageAmountValue()
    {
        desiredNextDamageAmountValue = 0;
    }

    public static DebugModule CreateMe()
    {
        return GetModuleByType<DebugModule>(null);
    }

    void Awake()
    {
        // Cached in Awake so the view exists before Start publishes this instance for the RPC
        // senders.
        thisNetworkView = networkView;
    }
    void Start()
    {
        // Log capture and Unity log forwarding are set up only on Android and iPhone players;
        // elsewhere rollingLogCapture stays null.
        if ((Application.platform == RuntimePlatform.Android) ||
            (Application.platform == RuntimePlatform.IPhonePlayer))
        {
            rollingLogCapture = new ZENVORIA.Logging.RollingLogCapture("mobile_log_capture", 1000);
            // When the capture sees an error and errors may open the interface, the callback turns
            // debug drawing on and sets the red notice. The flag is read when the error happens,
            // so later changes made by HandleMessage still take effect.
            rollingLogCapture.SetErrorReceivedCallback(
                () =>
                {
                    if (BuildConfiguration.ERRORS_OPEN_DEBUG_INTERFACE)
                    {
                        ToggleDebug.DEBUG_ENABLED = true;
                        errorReceivedMessage = "AN ERROR WAS ENCOUNTERED!";
                    }
                }
            );
            // Registered under the empty logger name; OnPooled and OnDestroy clear appenders under
            // that same name.
            ZENVORIA.Logging.Logger.AddAppender(string.Empty, rollingLogCapture);
            ZENVORIA.Logging.Logger.IsCapturingUnityLogs = true;
        }
        // Must happen before any static setter or RPC button is used, since those dereference
        // _debugModule.
        _debugModule = this;
        // Runs before the IsSuperTester check, so the file result is already known.
        CheckSuperTester();
        if(IsSuperTester)
        {
            log.Debug("Super Tester Mode. Stored isSuperTester state: " + isSuperTester);
            // Restores the debug label choice that the main-menu checkbox saved in PlayerPrefs: 1
            // means on, and a missing key means off.
            Settings.UseDebugLabels = PlayerPrefs.GetInt("Settings.UseDebugLabels", 0) == 1;
            lastUseDebugLabels = Settings.UseDebugLabels;
        }

        HandleVisibility();
    }
    void CheckSuperTester()
    {
        try
        {
            // Tester data comes from TesterInfo/TesterInfoData.txt under the process working
            // directory.
            string directoryPath = Directory.GetCurrentDirectory();
            if (Directory.Exists(directoryPath + "/TesterInfo") &&
                File.Exists(directoryPath + "/TesterInfo/TesterInfoData.txt"))
            {
                string[] lines = File.ReadAllLines(directoryPath + "/TesterInfo/TesterInfoData.txt");
                if (lines != null)
                {
                    // Only fixed lines are read: index 5 for the key, 9 for the tracking API key
                    // and 13 for the project ID, that is the 6th, 10th and 14th lines. A shorter
                    // file throws at the first missing line, and the empty catch absorbs the
                    // exception; isSuperTester may already be set by then.
                    string masterKey = lines[5];
                    isSuperTester = masterKey == SUPER_TESTER_MASTER_KEY;
                    trackingAPIKey = lines[9];
                    trackingProjectID = lines[13];
                }
            }
        }
        catch { }
    }

    public override void HandleMessage(UIMessage coreMessage)
    {
        // While the in-game panel is open, selection messages are marked consumed and the method
        // returns early, so they never reach the base handler.
        ObjectSelectMessage osm = coreMessage as ObjectSelectMessage;
        if (menuExpanded && (osm != null))
        {
            // Debug menu is expanded, only pass along click messages
            coreMessage.Consumed = true;
            return;
        }
        AccountStateChangedMessage accountStateChangedMessage = coreMessage as AccountStateChangedMessage;
        if (accountStateChangedMessage != null)
        {
            // Settings change only for sign-in, creation and sign-out, and only when the message
            // concerns the primary account.
            if (accountStateChangedMessage.AccountState == AccountStateChangedMessage.State.SIGN_IN ||
                accountStateChangedMessage.AccountState == AccountStateChangedMessage.State.CREATED ||
                accountStateChangedMessage.AccountState == AccountStateChangedMessage.State.SIGN_OUT)
            {
                Account a = accountStateChangedMessage.Account;
                if (accountStateChangedMessage.IsFromAccount(AccountManager.Instance.GetPrimaryAccount()))
                {
                    // Dev accounts also make errors open the debug interface, and they get DEV
                    // state if they had none.
                    if (a.IsDevAccount)
                    {
                        // Dev accts log everything so we can discover bugs with the least amount of friction possible.
                        ZENVORIA.Logging.Logger.SetLoggerLevel(string.Empty, ZENVORIA.Logging.LogLevel.Debug);
                        BuildConfiguration.ERRORS_OPEN_DEBUG_INTERFACE = true;
                        BuildConfiguration.MESSAGE_OF_THE_DAY_OBJECT_ID = "XzSLg14Sgi";
                        if (a.CurrentDevState == (int)ServerConstants.DevState.NONE)
                        {
                            a.SetDevState(ServerConstants.DevState.DEV);
                        }
                    }
                    else
                    {
                        // Non-dev accts only log warnings and above
                        ZENVORIA.Logging.Logger.SetLoggerLevel(string.Empty, ZENVORIA.Logging.LogLevel.Warn);
                        // A NONE dev state is replaced once: beta accounts get LIVE_BETA and other
                        // accounts get LIVE, each with its own message-of-the-day object. An
                        // existing state is kept.
                        if (a.CurrentDevState == (int)ServerConstants.DevState.NONE)
                        {
                            if (a.IsBetaAccount)
                            {
                                a.SetDevState(ServerConstants.DevState.LIVE_BETA);
                                BuildConfiguration.MESSAGE_OF_THE_DAY_OBJECT_ID = "fgeVlVdvix";
                            }
                            else
                            {
                                a.SetDevState(ServerConstants.DevState.LIVE);
                                BuildConfiguration.MESSAGE_OF_THE_DAY_OBJECT_ID = "dlnEmvDzA1";
                            }
                        }
                        // Beta non-dev accounts still let errors open the debug interface; plain
                        // accounts do not.
                        BuildConfiguration.ERRORS_OPEN_DEBUG_INTERFACE = a.IsBetaAccount;
                    }
                    // Example: a beta account starting at NONE becomes LIVE_BETA above, so
                    // activeDevelopmentStates takes that value. An account still at NONE leaves
                    // the previous value in place.
                    if (a.CurrentDevState != (int)ServerConstants.DevState.NONE)
                    {
                        // Update allowed dev states to current server account's server state is allowed
                        activeDevelopmentStates = a.CurrentDevState;
                    }
                    // The account's stored manifest name overrides the content manager's pointer;
                    // the manifest checkboxes in OnGUI write it back through SetServerManifest.
                    ContentManager.SERVER_MANIFEST_NAME = a.CurrentServerManifest;
                }
            }
        }
        // All other messages, account messages included, continue to the base handler.
        base.HandleMessage(coreMessage);
    }

    /// <summary>
    /// Opening or closing the in-game panel clears the three numeric inputs and makes the module
    /// fullscreen while open, then asks the UI to re-render.
    /// </summary>
    void OnDisplayToggle()
    {
        desiredMana = string.Empty;
        desiredAP = string.Empty;
        desiredNextDamageAmount = string.Empty;
        menuExpanded = !menuExpanded;
        isFullscreen = menuExpanded;
        manager.DeployMessage(new UIRenderUpdateMessage());
    }

    void OnMainMenuDisplayToggle()
    {
        mainMenuExpanded = !mainMenuExpanded;
        manager.DeployMessage(new UIRenderUpdateMessage());
    }

    /// <summary>
    /// RPC targets: on each receiving peer they set the static overrides that the public properties
    /// read.
    /// </summary>
    [RPC]
    void SetNextDieRollValue(int val)
    {
        desiredNextDieRollValue = val;
    }
    [RPC]
    void SetNextDamageAmountValue(int val)
    {
        desiredNextDamageAmountValue = val;
    }

    /// <summary>
    /// Runs once per GUI event and rebuilds everything on each pass. Three gates skip it entirely:
    /// a hidden module, popupBlocks, or debug being disabled.
    /// </summary>
    void OnGUI()
    {
        if (!Visible)
        {
            return;
        }
        if (popupBlocks)
        {
            return;
        }
        if (!ToggleDebug.DEBUG_ENABLED)
        {
            return;
        }

        Account account = AccountManager.PrimaryAccount;
        // Scales the GUI matrix; every rectangle below uses the scaled width and height from
        // OnGUIScaleHack.
        OnGUIScaleHack.ScaleGUIMatrix();
        // Very limited debug tools for when not in debug mode!
        const float BUTTON_SIZE_PCT = 0.15f;
        // The button area is a square 15% of the scaled width, at the top right. With a width of
        // 1000 it is 150 by 150 at x 850.
        float buttonSize = BUTTON_SIZE_PCT * OnGUIScaleHack.ScreenWidthHack;
        //Report Automated Bug Submitter
        Rect r = new Rect(OnGUIScaleHack.ScreenWidthHack - buttonSize, 0f, buttonSize, buttonSize);
        GUILayout.BeginArea(r);
        {
            GUILayout.BeginHorizontal();
            {
                if (GUILayout.Button("Report\nBug"))
                {
                    errorReceivedMessage = string.Empty;
                    // Clears the red error notice and opens the bug submitter with the mobile log
                    // capture, which is null on other platforms.
                    AddChild(BugSubmitter.CreateMe(true, rollingLogCapture));                    
                }
                // With no GameRoot, only super testers on a main menu get a button, and it opens
                // the main-menu panel. In game, everyone past the gates gets a button for the
                // in-game panel.
                if (uiroot == null)
                {
                    if (IsSuperTester && mainMenuActive != null)
                    {
                        if (GUILayout.Button("Debug\nMenu"))
                        {
                            OnMainMenuDisplayToggle();
                        }
                    }
                }
                else
                {
                    if (GUILayout.Button("Debug\nMenu"))
                    {
                        OnDisplayToggle();
                    }
                }
            }
            GUILayout.EndHorizontal();
            if (!string.IsNullOrEmpty(errorReceivedMessage))
            {
                Color originalColor = GUI.color;
                GUI.color = Color.red;
                GUILayout.Label(errorReceivedMessage);
                GUI.color = originalColor;
            }
        }
        GUILayout.EndArea();


        // Panel on the right half of the screen. On a 1000 by 800 scaled screen it starts at x
        // 490, y 200 and measures 500 by 360; the box is padded 8 units around it.
        if (mainMenuExpanded)
        {
            r = new Rect((OnGUIScaleHack.ScreenWidthHack * 0.5f) - 10, 0 + (OnGUIScaleHack.ScreenHeightHack * 0.25f),
                OnGUIScaleHack.ScreenWidthHack * 0.5f, OnGUIScaleHack.ScreenHeightHack * 0.45f);
            GUI.Box(UnityTools.PadRect(r, 8f), string.Empty);

            GUILayout.BeginArea(r);
            {
                GUILayout.BeginVertical();
                if (IsSuperTester)
                {
                    memoryDebugExpanded = GUILayout.Toggle(memoryDebugExpanded, "Log Memory Information");
                    if (memoryDebugExpanded)
                    {
                        GUILayout.BeginHorizontal();
                        if (GUILayout.Button("Textures"))
                        {
                            // Each of these buttons logs the names of all loaded objects of one
                            // type, one per line, in a single Debug.Log call.
                            Object[] textures = Resources.FindObjectsOfTypeAll(typeof(Texture2D));
                            string debugString = "All Loaded Textures:\n";
                            foreach (Object o in textures)
                            {
                                debugString = debugString + o.name + "\n";
                            }
                            Debug.Log(debugString);
                        }

                        if (GUILayout.Button("Meshes"))
                        {
                            Object[] textures = Resources.FindObjectsOfTypeAll(typeof(Mesh));
                            string debugString = "All Loaded Meshes:\n";
                            foreach (Object o in textures)
                            {
                                debugString = debugString + o.name + "\n";
                            }
                            Debug.Log(debugString);
                        }
                        if (GUILayout.Button("Materials"))
                        {
                            Object[] textures = Resources.FindObjectsOfTypeAll(typeof(Material));
                            string debugString = "All Loaded Materials:\n";
                            foreach (Object o in textures)
                            {
                                debugString = debugString + o.name + "\n";
                            }
                            Debug.Log(debugString);
                        }
                        GUILayout.EndHorizontal();
                    }
                }
                RenderPerformanceOptions();
                GUILayout.BeginHorizontal();
                {
                    // Comparing with lastUseDebugLabels limits the PlayerPrefs write to the pass
                    // where the checkbox actually changes.
                    bool isUsingDebugLabels = Settings.UseDebugLabels;
                    isUsingDebugLabels = GUILayout.Toggle(isUsingDebugLabels, "Use Debug FigureNumber Labels");
                    if (isUsingDebugLabels != lastUseDebugLabels)
                    {
                        lastUseDebugLabels = isUsingDebugLabels;
                        Settings.UseDebugLabels = isUsingDebugLabels;
                        PlayerPrefs.SetInt("Settings.UseDebugLabels", isUsingDebugLabels ? 1 : 0);
                    }
                    IAP.Instance.devsSeeAllSKUs = GUILayout.Toggle(IAP.Instance.devsSeeAllSKUs, "Show ALL SKUs");
                }
                GUILayout.EndHorizontal();
                if (account != null && account.IsDevAccount)
                {
                    GUILayout.BeginHorizontal();
                    {
                        // Shown only to dev accounts; the setter is called only on an actual
                        // change.
                        updateEnableRemotePlay = GUILayout.Toggle(UIManager.ShowRemotePlayFeatures, "Enable remote play");
                        if (updateEnableRemotePlay != UIManager.ShowRemotePlayFeatures)
                        {
                            UIManager.ShowRemotePlayFeatures = updateEnableRemotePlay;
                        }
                    }
                    GUILayout.EndHorizontal();
                }
                // Flipping debug localization deploys a language change for the system language,
                // so localized text refreshes.
                bool useDebugLoc = Localize.Strings.useDebugLocalization;
                Localize.Strings.useDebugLocalization =
                    GUILayout.Toggle(Localize.Strings.useDebugLocalization, "Use Debug Localization");
                if (Localize.Strings.useDebugLocalization != useDebugLoc)
                {
                    UIManager.Instance.DeployMessage(new LanguageChangedMessage(Application.systemLanguage));
                }

                Localize.Strings.dontLocalizeFormattedStrings = GUILayout.Toggle(Localize.Strings.dontLocalizeFormattedStrings, "Don't Localize Formatted Strings"); ;

                GUILayout.BeginHorizontal();
                {
                    // The three manifest checkboxes act as one radio group, greyed out while a
                    // content update is not possible.
                    GUI.enabled = ContentManager.Instance.CanDoContentUpdate();
                    string serverManifest = ContentManager.SERVER_MANIFEST_NAME;
                    // Clicking an unchecked box returns true and selects its name. Clicking the
                    // checked box returns false but leaves serverManifest unchanged, so one choice
                    // always stays selected.
                    if (GUILayout.Toggle(serverManifest == "Manifest.txt", "Live Manifest"))
                    {
                        serverManifest = "Manifest.txt";
                    }
                    if (GUILayout.Toggle(serverManifest == "STAGED_Manifest.txt", "Staged Manifest"))
                    {
                        serverManifest = "STAGED_Manifest.txt";
                    }
                    if (GUILayout.Toggle(serverManifest == "DEV_Manifest.txt", "Dev Manifest"))
                    {
                        serverManifest = "DEV_Manifest.txt";
                    }
                    // A new choice updates the static name, stores it on the account when there is
                    // one, then tells the content manager that its pointer moved.
                    if (ContentManager.SERVER_MANIFEST_NAME != serverManifest)
                    {
                        ContentManager.SERVER_MANIFEST_NAME = serverManifest;
                        if (null != account)
                        {
                            account.SetServerManifest(serverManifest);
                        }
                        ContentManager.Instance.OnManifestPointerChanged();
                    }
                    GUI.enabled = false;
                }
                GUILayout.EndHorizontal();

                // content updating
                bool canContentUpdate = ContentManager.Instance.CanDoContentUpdate();
                GUI.enabled = canContentUpdate;
                {
                    GUI.enabled = canContentUpdate;
                    // Re-fetches the current manifest without changing the pointer; enabled only
                    // when a content update is possible.
                    if (GUILayout.Button("FORCE GRAB CURRENT MANIFEST", GUILayout.MinHeight(45f), GUILayout.MinWidth(150f)))
                    {
                        ContentManager.Instance.OnManifestPointerChanged();
                    }
                    GUI.enabled = true;
                }
                // The vertical group closes here, so the rows below are laid out directly in the
                // area.
                GUILayout.EndVertical();

                GUILayout.BeginHorizontal();
                {
                    GUI.enabled = ContentManager.Instance.CanClearCachedData();
                    if (GUILayout.Button("CLEAR CACHED DATA", GUILayout.MinHeight(45f), GUILayout.MinWidth(150f)))
                    {
                        ContentManager.Instance.ClearCachedData();
                    }
                    GUI.enabled = true;
                    if (GUILayout.Button("RESET FIRST USER FLOW", GUILayout.MinHeight(45f), GUILayout.MinWidth(150f)))
                    {
                        Initializer.ResetFirstLaunch();
                    }
                }
                GUILayout.EndHorizontal();
                if (GUILayout.Button("LOG CONTENT MANAGER STATUS", GUILayout.MinHeight(45f), GUILayout.MinWidth(150f)))
                {
                    ContentManager.Instance.LogStatus();
                }
                #region FakeOIDCodeMenu
                GUILayout.BeginHorizontal();
                // Named so its focus can be checked; sending on Return is handled only in the
                // in-game panel.
                GUI.SetNextControlName(codeInputControl);
                fakeOIDCode = GUILayout.TextField(fakeOIDCode);
                if (GUILayout.Button("Transmit fake OID Code"))
                {
                    // Passes false, so the code is sent without toggling the in-game panel.
                    FakeCode(fakeOIDCode, false);
                }
                GUILayout.EndHorizontal();
                #endregion //FakeOIDCodeMenu
            }
            GUILayout.EndArea();
        }

        if (menuExpanded)
        {
            // In-game panel: same placement as the main-menu panel, but 50% of the scaled height
            // tall.
            r = new Rect((OnGUIScaleHack.ScreenWidthHack*0.5f) - 10, 0 + (OnGUIScaleHack.ScreenHeightHack * 0.25f), 
                OnGUIScaleHack.ScreenWidthHack*0.5f, OnGUIScaleHack.ScreenHeightHack*0.5f);
            GUI.Box(UnityTools.PadRect(r, 8f), string.Empty);

            GUILayout.BeginArea(r);
            {
                RenderPerformanceOptions();
                GUILayout.BeginHorizontal();
                {
                    // This only changes the wanted state; Update applies it to the regions on the
                    // next frame.
                    renderRegionInfoToggle =
                        GUILayout.Toggle(renderRegionInfoToggle, "(R) Render Region Info");
                    // The mana checkbox is greyed out unless region info is on.
                    GUI.enabled = renderRegionInfoToggle;
                    isRenderingRegionInfoMana = 
                        GUILayout.Toggle(isRenderingRegionInfoMana, "(KP 1) Show Region Mana");
                    GUI.enabled = true;
                }
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                {
                    UIManager.Instance.LogMessageHandling =
                        GUILayout.Toggle(UIManager.Instance.LogMessageHandling, "[Log] UI Messages");
                    // The checkbox shows the inverse of QUIET_LOGS, so checking it turns stat
                    // modification logging on.
                    Modification.QUIET_LOGS =
                        !GUILayout.Toggle(!Modification.QUIET_LOGS, "[Log] Stat Mods");
                    UIGestures.ShowLogs =
                        GUILayout.Toggle(UIGestures.ShowLogs, "[Log] UI Gestures");
                }
                GUILayout.EndHorizontal();
                if (GUILayout.Button("Set StatMods Dirty"))
                {
                    GolemArcana.Modification.MarkAllModificationsDirty();
                }
                GUI.enabled = true;
                if (IsSuperTester)
                {
                    GUILayout.FlexibleSpace();
                    StatusEffectDescriptionWidgetV7.UseFallbackDescriptions =
                        GUILayout.Toggle(StatusEffectDescriptionWidgetV7.UseFallbackDescriptions, "Use Fallback Descriptions for Status Ticker");
                    GameModelAccessors.Model.HACK_enablePushThroughDislacement =
                        GUILayout.Toggle(GameModelAccessors.Model.HACK_enablePushThroughDislacement, "Skip blocked Regions during Displacement");
                    GUILayout.BeginHorizontal();
                    {
                        GUILayout.Label("Modify Current Armies Mana By");
                        desiredMana = GUILayout.TextField(desiredMana);
                        if (GUILayout.Button("Set"))
                        {
                            try
                            {
                                // The text is parsed as a double and truncated toward zero: 2.7
                                // gives 2 and -3.9 gives -3. A parse failure lands in the catch
                                // and only logs a warning; the field is cleared either way.
                                int manaValue = (int)System.Convert.ToDouble(desiredMana);
                                GameRoot gameRoot = UIManager.Instance.Root as GameRoot;
                                if (gameRoot != null)
                                {
                                    GameModel gameModel = gameRoot.GetGameModel();
                                    // Targets whichever army is current on this client and sends
                                    // the change to every peer, this one included.
                                    int armyID = (gameModel.CurrentArmy);
                                    if (_debugModule.thisNetworkView != null)
                                    {
                                        _debugModule.thisNetworkView.RPC("ModifyArmyMana", RPCMode.All, armyID, manaValue);
                                    }
                                }
                            }
                            catch
                            {
                                log.Warn("Failed To Modify Mana Value");
                            }
                            desiredMana = string.Empty;
                        }
                    }
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    {
                        GUILayout.Label("Modify Current Armies AP By");
                        desiredAP = GUILayout.TextField(desiredAP);
                        if (GUILayout.Button("Set"))
                        {
                            try
                            {
                                int apValue = (int)System.Convert.ToDouble(desiredAP);
                                GameRoot gameRoot = UIManager.Instance.Root as GameRoot;
                                if (gameRoot != null)
                                {
                                    GameModel gameModel = gameRoot.GetGameModel();
                                    int armyID = (gameModel.CurrentArmy);
                                    if (_debugModule.thisNetworkView != null)
                                    {
                                        _debugModule.thisNetworkView.RPC("ModifyArmyAP", RPCMode.All, armyID, apValue);
                                    }
                                }
                            }
                            catch
                            {
                                log.Warn("Failed To Modify AP Value");
                            }
                            desiredAP = string.Empty;
                        }
                    }
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    {
                        GUILayout.Label("Set Next Damage Amount");
                        desiredNextDamageAmount = GUILayout.TextField(desiredNextDamageAmount);
                        if (GUILayout.Button("Set"))
                        {
                            // Parsed and truncated like the mana amount, then sent to every peer
                            // through the static property.
                            int dmgAmount = (int)System.Convert.ToDouble(desiredNextDamageAmount);
                            DesiredNextDamageAmountValue = dmgAmount;
                            desiredNextDamageAmount = string.Empty;
                        }
                    }
                    GUILayout.EndHorizontal();
                    if (GUILayout.Button("Kill Golem On Next Attack"))
                    {
                        // Sets both overrides through their RPC setters, so each peer gets a die
                        // roll of 100 and damage of 500.
                        DesiredNextDieRollValue = 100;
                        DesiredNextDamageAmountValue = 500;
                    }
                }
                #region FakeOIDCodeMenu
                GUILayout.BeginHorizontal();
                GUI.SetNextControlName(codeInputControl);
                fakeOIDCode = GUILayout.TextField(fakeOIDCode);
                if (GUILayout.Button("Transmit fake OID Code"))
                {
                    // Passes true, so the in-game panel closes before the code is sent.
                    FakeCode(fakeOIDCode, true);
                }
                GUILayout.EndHorizontal();
                #endregion //FakeOIDCodeMenu
                GUILayout.FlexibleSpace();
                GUILayout.BeginHorizontal();
                {
                    // The two checkboxes exclude each other: checking one clears the other, and
                    // unchecking one leaves both off.
                    if (GUILayout.Toggle(showControlCardUI, "Show Control Card UI"))
                    {
                        showControlCardUI = true;
                        showTriggerDebug = false;
                    }
                    else
                    {
                        showControlCardUI = false;
                    }
                    if (GUILayout.Toggle(showTriggerDebug, "Show Trigger Debugging"))
                    {
                        showTriggerDebug = true;
                        showControlCardUI = false;
                    }
                    else
                    {
                        showTriggerDebug = false;
                    }
                }
                GUILayout.EndHorizontal();
            }
            GUILayout.EndArea();

            if (showTriggerDebug)
            {
                // Trigger panel on the left: 5% in from the edge, 10% down, 40% wide and 80% tall.
                r = new Rect((OnGUIScaleHack.ScreenWidthHack * 0.05f), 0 + (OnGUIScaleHack.ScreenHeightHack * 0.1f),
                    OnGUIScaleHack.ScreenWidthHack * 0.4f, OnGUIScaleHack.ScreenHeightHack * 0.8f);
                GUI.Box(UnityTools.PadRect(r, 8f), string.Empty);

                GUILayout.BeginArea(r);
                {
                    GUILayout.BeginHorizontal();
                    {
                        // The tab button names the current tab and switches to the other tab on
                        // click.
                        if (showScenarioVarsTab)
                        {
                            if (GUILayout.Button("Showing Scenario Variables"))
                            {
                                showScenarioVarsTab = false;
                            }
                        }
                        else
                        {
                            if (GUILayout.Button("Showing Trigger Execution"))
                            {
                                showScenarioVarsTab = true;
                            }
                        }
                    }
                    GUILayout.EndHorizontal();
                    if (showScenarioVarsTab)
                    {
                        // Rebuilt on every GUI pass from the model's dictionaries. A missing root
                        // or model shows an error line and logs the error on each pass.
                        string scenarioVars = string.Empty;
                        var gameRoot = UIManager.Instance.Root as GameRoot;
                        if (gameRoot == null)
                        {
                            log.Error("No Game Root");
                            scenarioVars = "ERROR: No Game Root";
                        }
                        else
                        {
                            var gameModel = gameRoot.GetGameModel();
                            if (gameModel == null)
                            {
                                log.Error("No Game Model");
                                scenarioVars = "ERROR: No Game Model";
                            }
                            else
                            {
                                scenarioVars = "NOTE: Any variables not listed here are uninitialized, and are set to 0 for ints or \"\" for strings.\n\nIntegers:\n";
                                if (gameModel.scenarioIntVars == null || gameModel.scenarioIntVars.Count == 0)
                                {
                                    scenarioVars += "No Integer Variables\n";
                                }
                                else
                                {
                                    foreach (KeyValuePair<string, int> kv in gameModel.scenarioIntVars)
                                    {
                                        scenarioVars += kv.Key + ": " + kv.Value + "\n";
                                    }
                                }
                                scenarioVars += "\n\nStrings:\n";
                                if (gameModel.scenarioStringVars == null || gameModel.scenarioStringVars.Count == 0)
                                {
                                    scenarioVars += "No String Variables\n";
                                }
                                else
                                {
                                    foreach (KeyValuePair<string, string> kv in gameModel.scenarioStringVars)
                                    {
                                        scenarioVars += kv.Key + ": " + kv.Value + "\n";
                                    }
                                }
                            }
                        }

                        scenarioVarScrollPosition = GUILayout.BeginScrollView(
                            scenarioVarScrollPosition, GUILayout.Width(OnGUIScaleHack.ScreenWidthHack * 0.4f),
                            GUILayout.Height(OnGUIScaleHack.ScreenHeightHack * 0.8f));
                        {
                            GUILayout.Label(scenarioVars);
                        }
                        GUILayout.EndScrollView();
                    }
                    else
                    {
                        GUILayout.BeginHorizontal();
                        {
                            if (GUILayout.Button("Clear Trigger Execution Strings"))
                            {
                                triggerExecutionStrings.Clear();
                            }
                            hideTriggerConditionFailures = GUILayout.Toggle(hideTriggerConditionFailures, "Hide Trigger Conditional Failures");
                        }
                        GUILayout.EndHorizontal();
                        System.Text.StringBuilder triggerStrings = new System.Text.StringBuilder();
                        // Entries are concatenated with no separator, so each one must carry its
                        // own line breaks.
                        for (int i = 0; i < triggerExecutionStrings.Count; ++i)
                        {
                            triggerStrings.Append(triggerExecutionStrings[i]);
                        }
                        triggerScrollPosition = GUILayout.BeginScrollView(
                            triggerScrollPosition, GUILayout.Width(OnGUIScaleHack.ScreenWidthHack * 0.4f),
                            GUILayout.Height(OnGUIScaleHack.ScreenHeightHack * 0.8f));
                        {
                            GUILayout.Label(triggerStrings.ToString());
                        }
                        GUILayout.EndScrollView();
                    }
                }
                GUILayout.EndArea();
            }


            if (showControlCardUI)
            {
                // Each control card button sends a fixed code with toggleDisplay left at its
                // default of true, which closes the in-game panel first.
                r = new Rect((OnGUIScaleHack.ScreenWidthHack * 0.25f) - 10, 0 + (OnGUIScaleHack.ScreenHeightHack * 0.25f),
                    OnGUIScaleHack.ScreenWidthHack * 0.25f - 20, OnGUIScaleHack.ScreenHeightHack * 0.5f);
                GUI.Box(UnityTools.PadRect(r, 8f), string.Empty);

                GUILayout.BeginArea(r);
                GUILayout.Label("Control Card");
                GUILayout.BeginHorizontal();
                if (GUILayout.Button("End Turn"))
                {
                    this.FakeCode(89515);
                }
                if (GUILayout.Button("Map"))
                {
                    this.FakeCode(89503);
                }
                GUILayout.EndHorizontal();
                if (GUILayout.Button("Ancient Ones"))
                {
                    this.FakeCode(89504);
                }
                GUILayout.BeginHorizontal();
                if (GUILayout.Button("AO Left Arrow"))
                {
                    this.FakeCode(89505);
                }
                if (GUILayout.Button("AO Right Arrow"))
                {
                    this.FakeCode(89506);
                }
                GUILayout.EndHorizontal();
                if (GUILayout.Button("Lucky Charm 1"))
                {
                    this.FakeCode(89510);
                }
                if (GUILayout.Button("Lucky Charm 2"))
                {
                    this.FakeCode(89511);
                }
                if (GUILayout.Button("Lucky Charm 3"))
                {
                    this.FakeCode(89512);
                }
                if (GUILayout.Button("Lucky Charm 4"))
                {
                    this.FakeCode(89513);
                }
                if (GUILayout.Button("Lucky Charm 5"))
                {
                    this.FakeCode(89514);
                }
                GUILayout.EndArea();
            }
            // Releasing Return while a field named codeInputControl has focus sends the typed code
            // and closes the panel. This check runs only while the in-game panel is open.
            if (Event.current.type == EventType.KeyUp)
            {
                if (Event.current.keyCode == KeyCode.Return)
                {
                    if (GUI.GetNameOfFocusedControl() == codeInputControl)
                    {
                        FakeCode(fakeOIDCode, true);
                    }
                }
            }

        }
    }

    /// <summary>
    /// Draws the log level and fast reflection controls for super testers only; both panels call
    /// it.
    /// </summary>
    void RenderPerformanceOptions()
    {
        if (!IsSuperTester)
        {
            return;
        }
        GUILayout.Label("Log Level");
        GUILayout.BeginHorizontal();
        {
            // Levels 0 to 3 appear as a radio row labelled with the enum names. If the current
            // level cannot be read, level 0 is shown as selected.
            const int logLevelMax = 3;
            int logLevel = 0;
            ZENVORIA.Logging.LogLevel currLevel = ZENVORIA.Logging.LogLevel.Debug;
            if (ZENVORIA.Logging.Logger.GetLoggerLevel(string.Empty, out currLevel))
            {
                logLevel = (int)currLevel;
            }
            for (int i = 0; i <= logLevelMax; ++i)
            {
                // Clicking an unselected level makes its toggle return true and moves logLevel.
                // Later toggles test against the updated value, so the old choice redraws
                // unchecked. Example: current level 2, click 0: at i=0 logLevel becomes 0, then
                // i=2 draws unchecked.
                if (GUILayout.Toggle((i == logLevel), ((ZENVORIA.Logging.LogLevel)i).ToString()))
                {
                    logLevel = i;
                }
            }
            // Writes the root logger level only when the selection differs from the level read on
            // this pass.
            if (logLevel != (int)currLevel)
            {
                ZENVORIA.Logging.Logger.SetLoggerLevel(string.Empty, (ZENVORIA.Logging.LogLevel)logLevel);
            }
        }
        GUILayout.EndHorizontal();
        fastReflectionEnabled = GUILayout.Toggle(fastReflectionEnabled, "Enable Fast Reflection");
        if (fastReflectionEnabled != lastFastReflectionEnabled)
        {
            lastFastReflectionEnabled = fastReflectionEnabled;
            ActionEngine.AOTEmitter.EnableFastReflection(fastReflectionEnabled);
        }
    }

    /// <summary>
    /// Parses the text field contents as an int and forwards them to the int overload. Text that is
    /// not a number is logged as an error, and the field keeps its text.
    /// </summary>
    private void FakeCode(string s_code, bool toggleDisplay = true)
    {
        int code;
        if (int.TryParse(fakeOIDCode, out code))
        {
            FakeCode(code, toggleDisplay);
        }
        else
        {
            log.Error("Fake OID Code: Could not parse " + fakeOIDCode);
        }
    }
    /// <summary>
    /// Optionally flips the in-game panel, then forces the code through OIDManager as if the fake
    /// pen device had read it, and clears the text field.
    /// </summary>
    private void FakeCode(int code, bool toggleDisplay = true)
    {
        if (toggleDisplay)
        {
            OnDisplayToggle();
        }
        OIDManager.ForceOIDCode(FakePen.FAKE_PEN_DEVICE_NAME, code);
        fakeOIDCode = string.Empty;
    }
    [RPC]
    void ModifyArmyMana(int armyID, int mana)
    {
        GameRoot gameRoot = UIManager.Instance.Root as GameRoot;
        if (gameRoot != null)
        {
            GameModel gameModel = gameRoot.GetGameModel();
            gameModel.GetArmy(armyID).ModifyMana(mana);
        }
    }
    [RPC]
    void ModifyArmyAP(int armyID, int ap)
    {
        GameRoot gameRoot = UIManager.Instance.Root as GameRoot;
        if (gameRoot != null)
        {
            GameModel gameModel = gameRoot.GetGameModel();
            gameModel.GetArmy(armyID).ModifyAP(ap);
        }
    }
    
    #region RegionRenderDebugInfo

    /// <summary>
    /// A non-null golem makes movement text take priority over attack path and base text until the
    /// golem is set back to null.
    /// </summary>
    public void SetMovementInfo(Golem golem, MovementType movementType)
    {
        movingGolem = golem;
        movingGolemMovementType = movementType;
    }
    /// <summary>
    /// A null path clears the blocked region as well; otherwise Rules.LOSBlocked finds the blocker
    /// for this attacker along the path.
    /// </summary>
    public void SetAttackPathInfo(Golem attacker, List<Region> attackPath)
    {
        this.attackPath = attackPath;
        if (this.attackPath != null)
        {
            LOSBlockedRegion = GolemArcana.Rules.LOSBlocked(attacker, this.attackPath);
        }
        else
        {
            LOSBlockedRegion = null;
        }
    }



    void Update()
    {
        // Scene roots are looked up by name only while neither one is cached, and once one is
        // found the other search stops. A destroyed root compares equal to null in Unity, so the
        // search resumes.
        if (uiroot == null && mainMenuActive == null)
        {
            uiroot = GameObject.Find("GameRoot");
        }
        if (mainMenuActive == null && uiroot == null)
        {
            mainMenuActive = GameObject.Find("MainMenuRoot");
        }
        // Applies the region info checkbox by setting RenderDebugText on every non-null cell of
        // the active map grid.
        if (renderRegionInfoToggle != isRenderingRegionInfo)
        {
            isRenderingRegionInfo = !isRenderingRegionInfo;
            if (manager.Root is GameRoot)
            {
                GameRoot gameRoot = (GameRoot)manager.Root;
                Region[,] regions = gameRoot.GetGameModel().activeMap.MapRegions;
                for (int i = 0; i < regions.GetLength(0); ++i)
                {
                    for (int j = 0; j < regions.GetLength(1); ++j)
                    {
                        Region region = regions[i, j];
                        if (region != null)
                        {
                            region.GameRep.RenderDebugText = isRenderingRegionInfo;
                        }
                    }
                }
            }
        }
        // Two steps keep controlPressed latched: it is set on the frame Left or Right Ctrl goes
        // down and cleared on the frame either goes up. Holding Ctrl and pressing D toggles the
        // in-game panel.
        controlPressed = controlPressed || QueryControlKey(true);
        controlPressed = controlPressed && QueryControlKey(false);
        // Control
        if (controlPressed && Input.GetKeyDown(KeyCode.D))
        {
            OnDisplayToggle();
        }
        // R and Keypad0 act only while the in-game panel is open.
        if (menuExpanded && Input.GetKeyDown(KeyCode.R))
        {
            renderRegionInfoToggle = !renderRegionInfoToggle;
        }
        if (menuExpanded && Input.GetKeyDown(KeyCode.Keypad0))
        {
            isRenderingRegionInfoMana = !isRenderingRegionInfoMana;
        }
        ++renderFrameSkip;
        // True once every ten frames, at counts 10, 20, 30 and so on; region text is rebuilt only
        // on those frames.
        bool evenFrame = (renderFrameSkip % 10) == 0;
        if (isRenderingRegionInfo && evenFrame)
        {
            // Same priority as GetCurrrentRegionInfoText: movement first, then attack path, then
            // base.
            if (movingGolem != null)
            {
                SetTextOnRegions(GetMovementRegionInfoString);
            }
            else if (attackPath != null)
            {
                SetTextOnRegions(GetAttackPathRegionInfoString);
            }
            else
            {
                SetTextOnRegions(GetBaseRegionInfoString);
            }
        }

        //Control Card
        if (Input.GetKeyUp(KeyCode.Keypad1))
        {
            // Keypads 1 to 5 send fixed codes. Passing menuExpanded closes the panel if it is open
            // and leaves it closed otherwise.
            this.FakeCode(89510, this.menuExpanded);
        }
        if (Input.GetKeyUp(KeyCode.Keypad2))
        {
            this.FakeCode(89511, this.menuExpanded);
        }
        if (Input.GetKeyUp(KeyCode.Keypad3))
        {
            this.FakeCode(89512, this.menuExpanded);
        }
        if (Input.GetKeyUp(KeyCode.Keypad4))
        {
            this.FakeCode(89513, this.menuExpanded);
        }
        if (Input.GetKeyUp(KeyCode.Keypad5))
        {
            this.FakeCode(89514, this.menuExpanded);
        }
    }

    /// <summary>
    /// With pressed true, the result is whether either Ctrl key went down this frame. With pressed
    /// false, the result is whether neither Ctrl key went up this frame.
    /// </summary>
    private bool QueryControlKey(bool pressed)
    {
        bool result;
        if (pressed)
        {
            result = Input.GetKeyDown(KeyCode.LeftControl);
            if (!result)
            {
                result = Input.GetKeyDown(KeyCode.RightControl);
            }
        }
        else
        {
            result = !Input.GetKeyUp(KeyCode.LeftControl);
            if (result)
            {
                result = !Input.GetKeyUp(KeyCode.RightControl);
            }
        }
        return result;
    }


    /// <summary>
    /// Public lookup of one region's text, using the same movement, attack path and base priority
    /// as Update.
    /// </summary>
    public string GetCurrrentRegionInfoText(Region region)
    {
        if (movingGolem != null)
        {
            return GetMovementRegionInfoString(region);
        }
        if (attackPath != null)
        {
            return GetAttackPathRegionInfoString(region);
        }
        return GetBaseRegionInfoString(region);
    }

    string GetBaseRegionInfoString(Region region)
    {
        string regionType = region.CurrentTerrainType.ToString();
        // Drops the first 12 characters, the length of TerrainType_, so every terrain type name
        // must be at least that long.
        regionType = regionType.Remove(0, "TerrainType_".Length);
        string mapIndexString = "[" + region.mapIndex + "]";
        string coverString = "\nCover: " + region.GetRegionCoverString();
        string elevationString = "\nElevation: " + region.CurrentElevation;
        string obstructionString = "\nObstructions: " + region.CurrentObstructionSize;
        string subregionString = "\nUsed Sub Regions: " + region.OccupiedSubRegions;
        // The mana line appears only when the mana display option is on.
        string manaText = isRenderingRegionInfoMana ? "\nMana: " + region.CurrentMana : string.Empty;
        string oidCodeText = "\nOIDCode: " + region.OIDCode;
        string inactiveRelicCountString = "\nInactive Relic Count: " + region.inactiveRelics.Count;
        string activeRelicString = "\nActive Relic: " + (region.ActiveRelic != null ? region.ActiveRelic.Name : "None");
        string activeConstructString = "\nActive Construct: " + (region.ActiveConstruct != null ? region.ActiveConstruct.Name : "None");
        string capturePointString = region.IsCapturePoint ? "\nCapture Point" : string.Empty;

        return regionType + " Region " + mapIndexString + oidCodeText + elevationString + coverString + obstructionString +
            subregionString + manaText + inactiveRelicCountString + activeRelicString + 
            activeConstructString + capturePointString;
    }

    /// <summary>
    /// Adds a path marker to the base text at the first position where the region occurs on
    /// attackPath; regions off the path get base text only.
    /// </summary>
    string GetAttackPathRegionInfoString(Region region)
    {
        string regionInfo = GetBaseRegionInfoString(region);
        string attackPathInfo = string.Empty;
        int lastPathIndex = attackPath.Count - 1;
        int firstPathIndex = 0;
        for (int i = 0; i < attackPath.Count; ++i)
        {
            if (attackPath[i] == region)
            {
                // END is tested before BEGIN, so a one-region path shows END. On a three-region
                // path, index 0 shows BEGIN, index 1 shows Index 1, and index 2 shows END.
                if (i == lastPathIndex)
                {
                    attackPathInfo = "\nATTACK PATH: END";
                }
                else if (i == firstPathIndex)
                {
                    attackPathInfo = "\nATTACK PATH: BEGIN";
                }
                else
                {
                    attackPathInfo = "\nATTACK PATH: Index " + i;
                }
                // BLOCK is added only for a region that lies on the path.
                if (region == LOSBlockedRegion)
                {
                    attackPathInfo += "\nATTACK PATH: BLOCK";
                }
                break;
            }
        }
        return regionInfo + attackPathInfo;
    }

    /// <summary>
    /// Uses a shorter base without OID, elevation, relic or construct lines, then adds the rule
    /// checks for movingGolem with its stored movement type.
    /// </summary>
    string GetMovementRegionInfoString(Region region)
    {
        string regionType = region.CurrentTerrainType.ToString();
        regionType = regionType.Remove(0, "TerrainType_".Length);
        string mapIndexString = "[" + region.mapIndex + "]";
        string obstructionString = "\nObstructions: " + region.CurrentObstructionSize;
        string subregionString = "\nUsed Sub Regions: " + region.OccupiedSubRegions;
        string coverString = "\nCover: " + region.GetRegionCoverString();
        string manaText = isRenderingRegionInfoMana ? "\nMana: " + region.CurrentMana : string.Empty;
        string regionInfo = regionType + " Region " + mapIndexString + coverString + obstructionString +
            subregionString + manaText;

        Golem golem = movingGolem;
        MovementType movementType = movingGolemMovementType;
        GolemMovement movement = golem.GetGolemMovement(movementType);
        bool canEndMoveInTerrain = Rules.CanEndMoveInTerrain(region.CurrentTerrainType, movementType, golem.golemClass);
        bool canMoveThroughTerrain = Rules.CanMoveThroughTerrain(region.CurrentTerrainType, movementType, golem.golemClass);
        bool canMoveThroughEnemy = Rules.CanMoveThroughEnemyRegion(golem, movementType);
        bool canMoveThroughFullRegion = Rules.CanMoveThroughFullRegion(movementType);
        int moveThroughCost = Rules.GetMoveThroughCost(region, movement, golem.golemClass);
        int endMoveCost = Rules.GetEndMoveCost(region, movement, golem.golemClass);
        bool canFit = region.CanFit(golem);
        bool hasEnemies = region.ContainsOpposingGolems(golem.Army);

        regionInfo += "\nCan Fit: " + canFit + "\n";
        regionInfo += "Enter\\Stay  Terrain: " + canEndMoveInTerrain + "\n";
        regionInfo += "Enter\\Leave Terrain: " + canMoveThroughTerrain + "\n";
        regionInfo += "Enter\\Leave Cost: " + moveThroughCost + "\n";
        regionInfo += "Enter\\Stay Cost: " + endMoveCost + "\n";
        // Through Full is listed only where the golem cannot fit. Enemies Stop is listed only
        // where opposing golems stand, and it is the negation of canMoveThroughEnemy.
        if (!canFit)
        {
            regionInfo += "Through Full: " + canMoveThroughFullRegion + "\n";
        }
        if (hasEnemies)
        {
            regionInfo += "Enemies Stop: " + !canMoveThroughEnemy + "\n";
        }
        return regionInfo;
    }
    /// <summary>
    /// Signature shared by the three string builders, so SetTextOnRegions can take any of them.
    /// </summary>
    private delegate string RegionTextDelegate(Region region);

    /// <summary>
    /// Writes one builder's output into DebugText of every non-null region. Does nothing when
    /// region info is off or the root is not a GameRoot.
    /// </summary>
    void SetTextOnRegions(RegionTextDelegate regionTextDelegate)
    {
        if (!isRenderingRegionInfo) return;
        if (manager.Root is GameRoot)
        {
            GameRoot gameRoot = (GameRoot)manager.Root;
            Region[,] regions = gameRoot.GetGameModel().activeMap.MapRegions;
            for (int i = 0; i < regions.GetLength(0); ++i)
            {
                for (int j = 0; j < regions.GetLength(1); ++j)
                {
                    Region region = regions[i, j];
                    if (region != null)
                    {
                        region.GameRep.DebugText = regionTextDelegate(region);
                    }
                }
            }
        }
    }

    #endregion //RegionRenderDebugInfo

    protected override void OnPooled()
    {
        // Returning to the pool restores the no-override values and clears appenders under the
        // empty logger name, the same name the mobile capture was added under.
        desiredNextDamageAmountValue = 0;
        desiredNextDieRollValue = -1;
        ZENVORIA.Logging.Logger.ClearAppender(string.Empty);
        base.OnPooled();
    }

    void OnDestroy()
    {
        // Destruction clears the appenders under the same empty logger name.
        ZENVORIA.Logging.Logger.ClearAppender(string.Empty);
    }
}
