/*
 * Drives the main menu screen. Awake clears leftover game state, starts the menu music and picks
 * the remote-play or QR-only layout. The Start coroutine waits for the content manifest, loads the
 * default ad URLs, labels the signed-in account, may open the first-play flow, then calls SetData.
 * On its first frame Update starts three endless coroutines (news feed, data-fetch spinner,
 * content-update polling) and a version-number job. After that, each frame it raises the static
 * ping and reset callbacks, mirrors content status and retries a failed version check. Button
 * handlers usually stash widgets or pool children before adding one child module, and
 * HandleMessage reacts to depth, account, language and remote-play messages.
 */
using GolemArcana;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

//-----------------------------------------------------------------
//-----------------------------------------------------------------
public class MainMenuModuleV7 : UIModule
{
  //---------------------------------------------------------------
  public delegate void MainMenuPingCallback();
  /// <summary>
  /// Static, so OnPooled does not clear it. HandlePing invokes it every 120th frame, and only while
  /// this menu has no child modules.
  /// </summary>
  public static MainMenuModuleV7.MainMenuPingCallback OnMainMenuPing = null;

  //---------------------------------------------------------------
  public delegate void MainMenuResetCallback(MainMenuModuleV7 mainMenuModule);
  /// <summary>
  /// Raised by HandleReset once per idle stretch, meaning the module has a tree parent and no
  /// children. It receives this module.
  /// </summary>
  public static MainMenuModuleV7.MainMenuResetCallback OnMainMenuReset;

  /// <summary>
  /// Units per second in motdScroll's local space. For example, with a 600-wide panel (edge 300)
  /// and a 400-wide label, one pass runs from 300 to -700, which is 1000 units or 12.5 seconds.
  /// </summary>
  public const float   MOTD_SCROLL_SPEED = 80;

  //---------------------------------------------------------------
  [SerializeField] private UIPanel      thisPanel;
  [SerializeField] private GameObject   leftSection;
  [SerializeField] private UILabel      accountNameValueLabel;

  [SerializeField] private GameObject   motdSection;
  /// <summary>
  /// HandleMessage sets both this panel and thisPanel to the depth carried by each render update
  /// message.
  /// </summary>
  [SerializeField] private UIPanel      motdPanel;
  /// <summary>
  /// UpdateMOTDPosition moves this object along x, and motdLabel's printed width decides when it
  /// wraps back.
  /// </summary>
  [SerializeField] private GameObject   motdScroll;
  [SerializeField] private UILabel      motdLabel;

  /// <summary>
  /// UpdateFetchingDataIcon shows this object while content is not ready or is downloading in the
  /// background. It rotates fetchingDataIcon and switches fetchingDataLabel between the fetching
  /// and validating texts.
  /// </summary>
  [SerializeField] private GameObject   fetchingDataObject;
  [SerializeField] private UILabel      fetchingDataLabel;
  [SerializeField] private UISprite     fetchingDataIcon;
  /// <summary>
  /// Update copies ContentManager.ManagerStatus into this label each frame and disables the label
  /// while that status is empty.
  /// </summary>
  [SerializeField] private UILabel      fetchingDataMessage;

  /// <summary>
  /// Its enabled state also works as a once-only flag: the bad-data popup is added only while the
  /// label is still disabled.
  /// </summary>
  [SerializeField] private UILabel      badDefaultDataLabel;

  [SerializeField] private GameObject   notificationsButton;
  [SerializeField] private GameObject   notificationsDisplay;

  [SerializeField] private GameObject   CreateWidget;
  [SerializeField] private GameObject   HostJoinWidget;

  /// <summary>
  /// Each of these three is non-null only while its module is open. StashWidgets pools each one and
  /// nulls the reference.
  /// </summary>
  private AccountSignInModuleV7          accountModule;
  private SettingsModuleV7            settingsModule;
  private StylusManagerV7             stylusManager;

  /// <summary>
  /// StashWidgets deactivates every entry, so a null entry would throw there.
  /// </summary>
  [SerializeField] private GameObject[] stashableWidgets;

  //---------------------------------------------------------------
  //---------------------------------------------------------------
  private Vector3     notificationButtonScale;

  [SerializeField] private GameObject joinButton;
  [SerializeField] private GameObject joinQRButton;
  
  /// <summary>
  /// Holds the last news feed text; empty means nothing is shown. CheckMessageOfTheDay compares new
  /// text against it so the scroll is reset only when the text changes.
  /// </summary>
  private string            MOTD = string.Empty;

  /// <summary>
  /// Start reads index 0 of adAnchors, adAnchorAdSlots, defaultAdImage and defaultAdUrl, so each
  /// must have at least one entry.
  /// </summary>
  [SerializeField] private AdvertisementWidgetAnchorV7[]  adAnchors;
  [SerializeField] private int[]                          adAnchorAdSlots;
  [SerializeField] private string[]                       defaultAdImage;
  private string[]                                        defaultAdUrl;

  /// <summary>
  /// Set together with validLiveVersionNumber when a version job succeeds. Each flag is an exact
  /// match of the bundle version against one of the job's two numbers.
  /// </summary>
  private bool validDevVersionNumber = false;
  private bool ValidVersionNumber { get { return validDevVersionNumber || validLiveVersionNumber; } }

  private bool validLiveVersionNumber = false;
  private bool didNotConnect = false;
  /// <summary>
  /// Automatic retries left for the version check. It counts down on each failed job, and the error
  /// popup's OK button restores it to 10.
  /// </summary>
  int numTries = 10;
  
  /// <summary>
  /// Null between jobs. Update polls IsFinished each frame and nulls the job once its result is
  /// handled.
  /// </summary>
  private CheckVersionNumber      versionNumberJob = null;

  private MainMenuListItemWidgetV7[]  restrictedItems;

  /// <summary>
  /// This flag gates the host, join, army builder, scenario builder and stylus actions.
  /// </summary>
  private bool IsContentReady { get { return LazySingletonBehavior<ContentManager>.Instance.Ready; } }
  private bool IsContentDowloadingInBackground { get { return LazySingletonBehavior<ContentManager>.Instance.IsDownloadDataRoutineRunning(); } }

  /// <summary>
  /// Holds the module HandleDataStateButton created, so it is not created twice. OnPooled clears
  /// it.
  /// </summary>
  ApplicationStateModuleV7 stateManager = null;
  
  private PushNotificationsManager pushManager;

  [SerializeField] private GameObject notificationItemPrefab;
  [SerializeField] private UIScrollView notificationScrollView;
  [SerializeField] private UIGrid notificationGrid;

  private List<RemoteNotificationWidgetV7> notificationItems = new List<RemoteNotificationWidgetV7>();

  [SerializeField] private UISprite newsTabSprite;
  [SerializeField] private UISprite invitesTabSprite;

  [SerializeField] private GameObject newsTab;
  [SerializeField] private GameObject invitesTab;
  [SerializeField] private GameObject fullNewsTab;

  private string notificationTabMode = "news";
  private int throbCount;
  private bool allowThrob;
  private int offsetY;
  private bool isConnecting = false;

  //---------------------------------------------------------------
  // grey bar thingys
  [SerializeField] private GameObject joinGameWidget;



  //---------------------------------------------------------------
  private PublicGameLobbyModuleV7 remote;

  /// <summary>
  /// Makes OnMainMenuReset fire once per idle stretch. HandleReset clears it whenever the module
  /// gains a child or loses its parent, and OnPooled clears it too.
  /// </summary>
  private bool didReset = false;

  private MainMenuListItemWidgetV7 manageEventsButton;
  private MainMenuListItemWidgetV7 dataStateButton;

  private List<HostData> hostList = new List<HostData>();
  /// <summary>
  /// Set from the game ID of the most recent RemotePlayMessage.
  /// </summary>
  private string remoteGameIDToFind = string.Empty;

  private List<PushNotificationObject> invitations = new List<PushNotificationObject>();
  private List<PushNotificationObject> newsItems = new List<PushNotificationObject>();

  //---------------------------------------------------------------
  // VIEW ONLY
  //---------------------------------------------------------------
  public void SetData()
  {
    // Both notification objects are hidden before any account checks run.
    notificationsButton.SetActive(false);
    notificationsDisplay.SetActive(false);

    Account primaryAccount = AccountManager.PrimaryAccount;
    if ( primaryAccount != null )
    {
      // A primary account without a session token gets a popup. Its OK button signs that account
      // out and opens the account screen, which also stashes widgets and pools this menu's
      // children.
      if ( string.IsNullOrEmpty(primaryAccount.SessionToken) )
      {
        string title = Localize.Strings.T("Golem Arcana version ") + AppVersionInfo.BundleVersion;
        string description = Localize.Strings.T("Some new Golem Arcana features require reauthenticating your account. Please Sign In again before continuing.");

        AddChild( Popup.CreateMe(title, description,
          () =>
        {
          LazySingletonBehavior<AccountManager>.Instance.SignOut(primaryAccount);
          OnAccountSettingsPress();
        },
          null, Popup.PopupSize.Small, true) );
      }
    }

    // SIGN_IN is passed here whatever the account's actual state, including when primaryAccount is
    // null.
    UpdateRestrictedOptions( primaryAccount, AccountStateChangedMessage.State.SIGN_IN );

    // Gives dev, beta and alpha accounts the application state module.
    HandleDataStateButton();
    HandleManageEventsButton();
  }

  //---------------------------------------------------------------
  //---------------------------------------------------------------
  private void Awake()
  {
    // Clears action variables, loaded bundles, ads and textures so each arrival at the menu starts
    // without state left from a previous scene.
    SceneSingletonBehavior<ActionEngine.ActionEnvironment>.Instance.ClearVariables();
    LazySingletonBehavior<ContentManager>.Instance.CleanLoadedBundles();
    AdvertisementWidgetV7.CleanAdvertisements();
    TextureManager.ClearAllLoadedTextures( true );

    //---------------------------------------------------------------
    //---------------------------------------------------------------
    isFullscreen = true;

    // Only the primary account stays signed in on the menu.
    LazySingletonBehavior<AccountManager>.Instance.SignOutAllButPrimary();



    SoundManager.PlayLoopingSound(SoundConstants.MUS_MAIN_MENU_LOOP_MIX1);
    
    // The message of the day stays hidden until CheckMessageOfTheDay delivers non-empty text.
    ShowMessageOfTheDay(false);
    
    // Start waits until this value is non-null before it opens any popup or child module.
    manager = LazySingletonBehavior<UIManager>.Instance;

    notificationsButton.SetActive(false);

    // Called again on account changes and when a GenericTextMessage asks for it.
    SetRemotePlayFeatures();
  }

  private void SetRemotePlayFeatures() 
  {
    // The two layouts exclude each other. With remote play, the news and invites tabs and a plain
    // join button are shown; without it, a single full news tab and the QR join button are shown.
    if (UIManager.ShowRemotePlayFeatures)
    {
      newsTab.SetActive(true);
      invitesTab.SetActive(true);
      fullNewsTab.SetActive(false);

      joinButton.SetActive(true);
      joinQRButton.SetActive(false);
    }
    else
    {
      newsTab.SetActive(false);
      invitesTab.SetActive(false);
      fullNewsTab.SetActive(true);

      joinButton.SetActive(false);
      joinQRButton.SetActive(true);
    }
  }

  //---------------------------------------------------------------
  private IEnumerator Start()
  {
    // Polls once per frame until ContentManager reports that the manifest is loaded.
    while (!LazySingletonBehavior<ContentManager>.Instance.HasLoadedManifest)
    {
      yield return null;
    }

    // The streaming-assets file is read through WWW with a file URL built by
    // ContentManager.FileURLTo.
    WWW www = new WWW(ContentManager.FileURLTo(Path.Combine(Application.streamingAssetsPath, "defaultAdURLs.txt")));

    yield return www;

    // Splitting with "||".ToCharArray() splits on each '|' character, and RemoveEmptyEntries drops
    // the empty piece between a pair. So "a||b" gives ["a","b"], and so does "a|b".
    defaultAdUrl = www.text.Split("||".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

    // Only the first anchor is created if needed and filled with its default ad.
    AdvertisementWidgetAnchorV7 anchor = adAnchors [ 0 ];
    if ( !anchor.ObjectCreated )
    {
      anchor.CreateObject();
    }

    // Needs the URL file to yield at least one entry, or indexing defaultAdUrl[0] throws.
    anchor.Widget.SetData( adAnchorAdSlots [ 0 ], defaultAdImage[ 0 ], defaultAdUrl[ 0 ] );

    //---------------------------------------------------------------
    Account primaryAccount = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();

    if ( primaryAccount != null )
    {
      // Start sets the label once here; after that HandleMessage keeps it current on account
      // changes.
      accountNameValueLabel.text = Localize.Strings.T( "SIGNED IN:" ) + " " + primaryAccount.Username;
    }
    else
    {
      accountNameValueLabel.text = Localize.Strings.T( "PLEASE SIGN IN" );
    }

    //---------------------------------------------------------------
    // We need two frames for LazySingletonBehavior<UIManager>.Instance to not be null
    // Unsure why it's not initialized properly, likely an execution order issue...
    while ( manager == null )
    {
      yield return null;
    }

    // On first launch the first-play module is added as a child before SetData runs.
    // OnFirstPlayComplete is its completion callback.
    if ( Initializer.IsFirstLaunch )
    {
      FirstPlayModuleV7 firstPlayModule = FirstPlayModuleV7.CreateMe( OnFirstPlayComplete );
      AddChild( firstPlayModule );
      firstPlayModule.Initialize();
    }

    // Waits for the unused-asset unload to finish before SetData and the background are shown.
    yield return Resources.UnloadUnusedAssets();

    SetData();

    //---------------------------------------------------------------
    BackgroundManager.ShowMainMenuBackground();
    
    //---------------------------------------------------------------
    Check64bit();
  }

  /// <summary>
  /// Resets the start and reset flags so that a reused instance restarts its background routines on
  /// the next Update and can raise OnMainMenuReset again. StopAllCoroutines ends the endless loops,
  /// which never exit by themselves.
  /// </summary>
  protected override void OnPooled()
  {
    this.didReset = false;
    this.didStartRoutines = false;

    this.StopAllCoroutines();

    this.stateManager = null;

    base.OnPooled();
  }

  //---------------------------------------------------------------
  //---------------------------------------------------------------
  public void StashWidgets()
  {
    // The Unity object bool test treats a destroyed module as false, so such a reference is
    // skipped rather than pooled.
    if ( accountModule )
    {
      accountModule.Pool();
      accountModule = null;
    }

    if ( settingsModule )
    {
      settingsModule.Pool();
      settingsModule = null;
    }

    if ( stylusManager )
    {
      this.stylusManager.Pool();
      this.stylusManager = null;
    }

    for ( int i = 0; i < this.stashableWidgets.Length; ++i )
    {
      this.stashableWidgets [ i ].SetActive( false );
    }

    // The play module is looked up through the UI manager rather than among this module's own
    // fields, and it is pooled if found.
    UIModule playModule = LazySingletonBehavior<UIManager>.Instance.GetFirstChild<MainMenuPlayModuleV7>();
    if ( playModule != null )
    {
      playModule.Pool();
    }
  }

  //---------------------------------------------------------------
  //---------------------------------------------------------------
  private void UpdateRestrictedOptions( Account primary, AccountStateChangedMessage.State state )
  {
  }
  
  //---------------------------------------------------------------
  private void Update()
  {
    // Escape leads to the same exit prompt as a stylus cancel message.
    if (Input.GetKeyDown(KeyCode.Escape))
    {
      OnExit();
    }

    // The three background routines and the version check start on the first Update, not in
    // Start. The routines are started by name so CheckMessageOfTheDay can later be stopped and
    // restarted by the same name.
    if ( !this.didStartRoutines )
    {
      this.StartCoroutine( "CheckMessageOfTheDay" );
      this.StartCoroutine( "UpdateFetchingDataIcon" );
      this.StartCoroutine( "CheckForDownloadData" );

      // The version check starts on the same first frame as the three named routines.
      this.versionNumberJob = new CheckVersionNumber();
      this.versionNumberJob.StartJob( this );

      this.didStartRoutines = true;
    }

    // Ping and reset are checked every frame, before the status label and version handling.
    this.HandlePing();

    this.HandleReset();

    //---------------------------------------------------------------
    // VERSION NUMBER
    if ( !string.IsNullOrEmpty( LazySingletonBehavior<ContentManager>.Instance.ManagerStatus ) )
    {
      // The message label is enabled only while the status text is non-empty.
      fetchingDataMessage.enabled = true;
      fetchingDataMessage.text = LazySingletonBehavior<ContentManager>.Instance.ManagerStatus;
    }
    else
    {
      fetchingDataMessage.enabled = false;
    }

    // A finished job is handled once and then nulled, or replaced by a retry, so its result is
    // never processed twice.
    if ( versionNumberJob != null && versionNumberJob.IsFinished )
    {
      if ( versionNumberJob.Failed )
      {
        // didNotConnect is true only when the failed job reports the invalid version sentinel.
        this.didNotConnect = (versionNumberJob.VersionNumber == CheckVersionNumber.INVALID_VERSION_NUMBER);

        // numTries starts at 10. The first failure leaves 9 and retries at once; the tenth failure
        // leaves 0 and shows the error popup instead.
        numTries--;
        versionNumberJob = null;
        if (numTries > 0)
        {
          versionNumberJob = new CheckVersionNumber();
          versionNumberJob.StartJob(this);
        }
        else 
        {
          string messageStr = Localize.Strings.T( "Couldn't connect to server to verify version number.\nPlease make sure you are connected to the internet and try again." );
          ZENVORIA.Analytics.Analytics.TrackException( "Cannot fetch current version", false );

          Popup popup = Popup.CreateMe( Localize.Strings.T( "Error" ), messageStr,
            () => { SoundManager.PlaySound( SoundConstants.SFX_ACTION_INITIATE_00 );
                      // OK grants ten fresh retries and starts a new job. Cancel does nothing, so
                      // versionNumberJob stays null and no further check runs.
                      numTries = 10;
                      this.versionNumberJob = new CheckVersionNumber();
                      this.versionNumberJob.StartJob( this );
            },
            () => { }, 
            Popup.PopupSize.Small,
            true );

          AddChild( popup );
        }
      }
      else
      {
        // These are exact string comparisons of the bundle version against the live and dev
        // numbers from the job.
        this.validLiveVersionNumber = AppVersionInfo.BundleVersion == this.versionNumberJob.VersionNumber;
        this.validDevVersionNumber = AppVersionInfo.BundleVersion == this.versionNumberJob.DevVersionNumber;

        if ( validLiveVersionNumber )
        {
          log.Debug("Version matches LIVE version number");
        }
        else if ( validDevVersionNumber )
        {
          log.Debug("Version matches DEV version number");
        }
        else 
        {
          log.Debug("No Version Number Match.");
        }

        // An invalid version is only logged and tracked here; nothing on the menu is blocked by
        // it.
        if ( ValidVersionNumber )
        {
          log.Debug( "Valid Version!" );
        }
        else
        {
          string message = string.Format( "Version is invalid {0} vs {1}", AppVersionInfo.BundleVersion, this.versionNumberJob.VersionNumber );
          ZENVORIA.Analytics.Analytics.TrackException( message, false );
          log.Debug( message );
        }

        this.versionNumberJob = null;
      }
    }

    if ( badDefaultDataLabel != null )
    {
      // Enabling the label right away keeps this popup from being added again on later frames.
      if (LazySingletonBehavior<ContentManager>.Instance.DefaultDataInvalid && badDefaultDataLabel.enabled == false)
      {
        badDefaultDataLabel.enabled = true;
        AddChild( Popup.CreateMe("Game Built With Bad Data",
                                 "Please Let A Soft Update To Finish Before Continuing",
                                 null,
                                 null,
                                 Popup.PopupSize.Small,
                                 true) );
      }
    }
  }

  private void HandlePing()
  {
    // Fires every 120 frames, about every two seconds at 60 fps. It needs this menu to have no
    // child module and at least one subscriber.
    if ( ( Time.frameCount % 120 ) == 0 &&
        this.ChildCount == 0 &&
        OnMainMenuPing != null )
    {
      OnMainMenuPing();
    }
  }

  private void HandleReset()
  {
    // Edge detection: the callback fires on the first idle frame, and didReset holds it off until
    // the menu is busy or detached again.
    if ( this.TreeParent != null &&
        this.ChildCount == 0 )
    {
      if ( !this.didReset )
      {
        if ( OnMainMenuReset != null )
        {
          OnMainMenuReset(this);
        }

        this.didReset = true;
      }
    }
    else
    {
      this.didReset = false;
    }
  }

  //---------------------------------------------------------
  // MOTD
  //---------------------------------------------------------
  private void UpdateMOTDPosition()
  {
    // Scrolling runs only while the MOTD section is active.
    if ( motdSection.activeSelf )
    {
      Vector3 localPos = motdScroll.transform.localPosition;
      Vector2 labelSize = motdLabel.printedSize;
      Vector2 panelSize = motdPanel.GetViewSize();

      // Uses half the panel's view width as its right edge, measured from the panel's centre.
      float screenRightEdge = panelSize.x * 0.5f;

      localPos.x -= Time.deltaTime * MOTD_SCROLL_SPEED;
    
      // For example, with a panel 600 wide (edge 300) and a label 400 wide, x wraps back to 300
      // once it passes -700, when the label has fully left the left side.
      if ( localPos.x < -( screenRightEdge + labelSize.x ) )
      {
        localPos.x = screenRightEdge;
      }

      motdScroll.transform.localPosition = localPos;
    }
  }

  protected override void LateUpdate()
  {
    // Re-shows the message of the day after every child module has closed, provided there is text
    // to show.
    if ( ChildCount == 0 && !motdSection.activeSelf && !string.IsNullOrEmpty(MOTD) )
    {
      ShowMessageOfTheDay( true );
    }

    this.UpdateMOTDPosition();
    
    base.LateUpdate ();
  }

  protected override void HandleVisibility ()
  {
    // The result of SetRepresentationActive decides whether the refresh and the visibility
    // triggers run this time.
    bool shouldRun = SetRepresentationActive(Visible);
    if ( shouldRun && Visible )
    {
      Refresh();
    }
    if ( shouldRun && representationOn )
    {
      // Visibility triggers start only when the representation is on, which can differ from
      // Visible.
      StartCoroutine( HandleVisibilityTriggers() );
    }
  }
  
  void Refresh()
  {
    // Refresh puts the menu background back and re-shows non-empty MOTD text when the module
    // becomes visible.
    BackgroundManager.ShowMainMenuBackground();

    if ( !string.IsNullOrEmpty(this.MOTD) )
    {
      ShowMessageOfTheDay( true );
    }
  }

  //-----------------------------------------------------------------
  //-----------------------------------------------------------------
  public override void HandleMessage(UIMessage coreMessage)
  {
    UIRenderUpdateMessage renderMessage = coreMessage as UIRenderUpdateMessage;
    if ( renderMessage != null )
    {
      motdPanel.depth = renderMessage.GetModuleDepth();
      thisPanel.depth = renderMessage.GetModuleDepth();
    }

    AccountStateChangedMessage accountState = coreMessage as AccountStateChangedMessage;
    if ( accountState != null )
    {
      // Account messages go to UpdateRestrictedOptions first, whichever account they concern.
      UpdateRestrictedOptions( accountState.Account, accountState.AccountState );

      Account primary = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
      // The account label changes only for messages about the primary account, or for any account
      // message when no primary account exists.
      if ( primary == null || accountState.IsFromAccount( primary ) )
      {
        // SIGN_IN, CREATED and LINK count as signed in; every other state shows the sign-in
        // prompt.
        if ( accountState.AccountState == AccountStateChangedMessage.State.SIGN_IN ||
            accountState.AccountState == AccountStateChangedMessage.State.CREATED ||
            accountState.AccountState == AccountStateChangedMessage.State.LINK )
        {
          accountNameValueLabel.text = Localize.Strings.T( "SIGNED IN:" ) + " " + accountState.Account.Username;
        }
        else
        {
          accountNameValueLabel.text = Localize.Strings.T( "PLEASE SIGN IN" );
        }

        if(primary != null){
          SetRemotePlayFeatures();
        }
      }

      // Each account message re-checks the state module, then restarts the news feed routine. That
      // routine waits one frame before fetching, so a feed is requested on the next frame rather
      // than after the ten-minute wait.
      HandleDataStateButton();
      HandleManageEventsButton();

      this.StopCoroutine( "CheckMessageOfTheDay" );
      this.StartCoroutine( "CheckMessageOfTheDay" );
    }

    LanguageChangedMessage languageMessage = coreMessage as LanguageChangedMessage;
    if ( languageMessage != null )
    {
      // A language change clears the UI pool and reloads the MainMenu scene, so every label is
      // rebuilt in the new language.
      LazySingletonBehavior<UIManager>.Instance.ClearPool();
      Loader.LoadScene( "MainMenu", (int)Loader.Orientation.StandardPortrait );
    }


    //---------------------------------------------------------------
    // REMOTE UI CODE
    //---------------------------------------------------------------

    RemotePlayMessage remotePlayMessage = coreMessage as RemotePlayMessage;
    if ( remotePlayMessage != null )
    {
      Debug.Log("RemotePlayMessage received, setting remoteGameIDToFind: " + remotePlayMessage.gameID);
      // The message is marked consumed after its game ID is stored.
      remoteGameIDToFind = remotePlayMessage.gameID;
      coreMessage.Consumed = true;
    }

    GenericTextMessage gtm = coreMessage as GenericTextMessage;
    if ( gtm != null ) {
      // Only a GenericTextMessage whose progress text equals this exact value re-applies the
      // remote-play layout.
      if (gtm.progress == "UpdateRemoteUIFeatures")
      {
        SetRemotePlayFeatures();
      }
    }

    //---------------------------------------------------------------
    // END REMOTE UI CODE
    //---------------------------------------------------------------

    OIDCodeMessage oidCode = coreMessage as OIDCodeMessage;
    // A cancel click or hold from the stylus opens the same exit prompt as Escape.
    if ( oidCode != null && ( oidCode.ButtonModifier.CancelClicked || oidCode.ButtonModifier.CancelHeld ) )
    {
      OnExit();
    }

    base.HandleMessage(coreMessage);
  }

  public void OnExit()
  {
    // The exit prompt uses Yes and No buttons. No does nothing.
    Popup.ShowPopup(this, Localize.Strings.T("Exit Game"), Localize.Strings.T("Would you like to close Golem Arcana?"),
      () =>
      {
        // Volume levels are cached before Application.Quit ends the app.
        SceneSingletonBehavior<SoundManager>.Instance.CacheVolumeLevels();
        
        Application.Quit();
    
    },
      () => { }, Popup.PopupSize.Small, true)
      .SetOkCancelText(Localize.Strings.T("Yes"), Localize.Strings.T("No"));
  }

  //---------------------------------------------------------------
  private void Check64bit()
  {
  }

  //---------------------------------------------------------------
  private void HandleManageEventsButton()
  {
  }

  private void HandleDataStateButton()
  {
    Account primaryAccount = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();

    // Only dev, beta and alpha accounts get the application state module.
    if ( primaryAccount != null && (primaryAccount.IsDevAccount || primaryAccount.IsBetaAccount || primaryAccount.IsAlphaAccount) )
    {
      // The module is attached to the UI manager's root rather than to this menu, and stateManager
      // keeps it from being created again.
      if ( this.dataStateButton == null && this.stateManager == null )
      {
        this.stateManager = ApplicationStateModuleV7.CreateMe();
        LazySingletonBehavior<UIManager>.Instance.Root.AddChild( this.stateManager );
      }
    }
    else if ( this.dataStateButton != null )
    {
      UIModule ApplicationStateModule = LazySingletonBehavior<UIManager>.Instance.GetFirstChild<ApplicationStateModuleV7>();
      if ( ApplicationStateModule != null )
      {
        // This removal branch runs only when no privileged account is signed in and
        // dataStateButton is non-null.
        ApplicationStateModule.Pool();
      }
    }
  }

  private void HandleJoinButton()
  {
    if ( AccountManager.PrimaryAccount == null )
    {
    }
  }

  //---------------------------------------------------------------
  private void ShowMessageOfTheDay(bool show)
  {
    // Toggles the whole section; UpdateMOTDPosition and LateUpdate both read its activeSelf.
    motdSection.SetActive( show );
  }

  //-----------------------------------------------------------------
  //-----------------------------------------------------------------
  void OnFirstPlayComplete()
  {
  }

  //---------------------------------------------------------------
  public void OnAccountSettingsPress()
  {
    // An open account module is pooled before a new one is created, so only one exists at a time.
    if ( accountModule != null )
    {
      accountModule.Pool();
      accountModule = null;
    }

    StashWidgets();

    Account primary = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();

    // Every child is pooled first, so the account module becomes this menu's only child.
    this.PoolChildren();

    accountModule = AccountSignInModuleV7.CreateMe();
    AddChild( accountModule );

    // AccountSettingsClosed is passed as the close callback and clears accountModule, so the next
    // open creates a fresh module.
    accountModule.Initialize( primary, Network.player.guid, -1, false, null, AccountSettingsClosed );
  }

  private void AccountSettingsClosed()
  {
    accountModule = null;
  }

  //---------------------------------------------------------------
  public void OnBattlePress()
  {
    this.StashWidgets();
    // Widgets are stashed first, so only the host and join choice stays visible.
    this.HostJoinWidget.SetActive(true);
  }

  public void OnHostPress()
  {
    this.StashWidgets();
    this.HandleHostPress();
  }

  public void OnJoinPress()
  {
    this.StashWidgets();
    this.HandleJoinPress();
  }

  public void ExternalOnHostPress()
  {
    // Unlike OnHostPress, this path does not stash widgets before starting the host flow.
    this.HandleHostPress();
  }

  private bool OnPlayPath()
  {
    // Shared gate for host and join. If content is not ready it shows a wait popup and returns
    // false, and the caller adds no module.
    if ( !this.IsContentReady )
    {
      string title = Localize.Strings.T( "PLEASE WAIT" );
      string message = Localize.Strings.T( "PLEASE WAIT FOR CONTENT UPDATE TO FINISH" );
      this.AddChild( Popup.CreateMe(  title, message, null, null, Popup.PopupSize.Small, true ) );

      return false;
    }

    // Before a play module opens, the state module hides its options, children are pooled and the
    // MOTD is hidden.
    if ( stateManager != null )
    {
        stateManager.ShowOptions( false );
    }

    SoundManager.PlaySound( SoundConstants.SFX_SCENARIO_SELECT_00 );
    PoolChildren();

    ShowMessageOfTheDay( false );

    return true;
  }

  private void HandleHostPress()
  {
    if ( OnPlayPath() )
    {
      MainMenuPlayModuleV7 playModule = MainMenuPlayModuleV7.CreateMe();
      AddChild( playModule );

      playModule.Initialize();
    }
  }

  private void HandleJoinPress()
  {    
    if ( OnPlayPath() )
    {
      // Needs a signed-in account. Online, it shows the join chooser when remote play is on, or
      // goes straight to QR join when it is off.
      if ( AccountManager.PrimaryAccount != null )
      {
        if (SceneSingletonBehavior<GolemArcana.IAP>.Instance.InternetAvailable) 
        {
          if (UIManager.ShowRemotePlayFeatures) 
          {
            joinGameWidget.SetActive(true);
          }
          else 
          {
            OnQRGamePress();
          }
        }
        else
        {
          // Without internet, the join menu opens directly, whichever remote-play setting is
          // active.
          JoinMenuModule joinModule = JoinMenuModule.CreateMe();
          AddChild( joinModule );
              
          joinModule.Initialize();
        }
      }
      else
      {
        AddChild( Popup.CreateMe(  Localize.Strings.T( "Account Needed!" ),  
                                   Localize.Strings.T( "Please sign in to your account to join other games." ), 
                                   null, 
                                   null,
                                   Popup.PopupSize.Small, 
                                   true ) );
      }
    }
  }

  public void OnQRGamePress()
  {
    JoinMenuModule joinModule = JoinMenuModule.CreateMe();
    AddChild( joinModule );
                
    joinModule.Initialize();
    // Closes the join chooser after the QR join module is added.
    OnJoinGameClosePress();
  }

  public void OnRemoteGamePress()
  {
    // The remote lobby module is kept in remote, and the join chooser is closed once it is
    // initialized.
    remote = PublicGameLobbyModuleV7.CreateMe();
    AddChild( remote );
                
    remote.InitModule();
    OnJoinGameClosePress();
  }  

  public void OnFindInvitationsPressed()
  {
    joinGameWidget.SetActive(false);
  }

  public void OnJoinGameClosePress()
  {
    joinGameWidget.SetActive(false);
  }

  private void HandlePlayPress()
  {
    if ( !this.IsContentReady )
    {
      return;
    }
  }



  public void OnManageEventsPress()
  {
    // This path has no content-ready or account check; it only stashes widgets before opening the
    // events module.
    StashWidgets();

    GolemEventsModule events = GolemEventsModule.CreateMe();
    AddChild( events );

    events.SetData( false );
  }
  
  public void OnStylusManagerPress()
  {
    if ( !this.IsContentReady )
    {
      return;
    }

    PoolChildren();

    ShowMessageOfTheDay( false );

    OIDManager oidManager = SceneSingletonBehavior<OIDManager>.Instance;
    // While the OID manager is not initialized, a wait popup is shown and a coroutine opens the
    // stylus manager once it is.
    if ( !oidManager.Initialized )
    {
      this.AddChild( Popup.CreateMe( Localize.Strings.T("Please wait"), Localize.Strings.T("Bluetooth LE is initializing"), null,null, Popup.PopupSize.Small, true) );
      this.StartCoroutine( this.ShowStylusManagerWhenReady( oidManager ) );
    }
    else
    {
      this.ShowStylusManager();
    }
  }

  private IEnumerator ShowStylusManagerWhenReady( OIDManager oidManager )
  {
    // Polls once per frame with no timeout. OnPooled's StopAllCoroutines ends it.
    while ( !oidManager.Initialized )
    {
      yield return null;
    }

    this.ShowStylusManager();
  }

  private void ShowStylusManager()
  {
    // If Bluetooth is not OK, a not-supported popup appears instead of the stylus manager.
    if ( !SceneSingletonBehavior<OIDManager>.Instance.BluetoothOK )
    {
      this.AddChild( Popup.CreateMe( Localize.Strings.T("Sorry"), Localize.Strings.T("Bluetooth LE is not supported on your device"), null,null, Popup.PopupSize.Small, true) );
    }
    else
    {
      this.stylusManager = StylusManagerV7.CreateMe( StylusManagerV7.Mode.StylusManagment, true );
      AddChild( this.stylusManager );
    }
  }

  //---------------------------------------------------------------
  public void OnCreatePress()
  {
    this.StashWidgets();
    this.CreateWidget.SetActive(true);
  }

  public void OnArmyBuilderPress()
  {
    // The checks run in order: content, then stash, account, active-user switch and cloud sync.
    // Widgets are already stashed when a later check refuses with a popup.
    if ( !this.IsContentReady )
    {
      return;
    }

    StashWidgets();

    Account primary = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
    if ( primary == null )
    {
      this.AddChild( Popup.CreateMe( Localize.Strings.T("Account Needed!"), Localize.Strings.T("Please sign in to your account to use the Army Creator."), null,null, Popup.PopupSize.Small, true) );
      return;
    }

    // An active-user switch still in progress blocks entry and asks the user to retry.
    if ( LazySingletonBehavior<AccountManager>.Instance.WaitingForActiveUserSwitch() )
    {
      this.AddChild( Popup.CreateMe( Localize.Strings.T("Validating Primary Account"), Localize.Strings.T("Please try again in a few seconds."), null,null, Popup.PopupSize.Small, true) );
      return;
    }

    if ( !primary.CanEnterArmyBuilder )
    {
      this.AddChild( Popup.CreateMe( Localize.Strings.T("Army Creator Syncing With Cloud"), Localize.Strings.T("Please try again in a few seconds."), null,null, Popup.PopupSize.Small, true) );
      return;
    }

    PoolChildren();

    ShowMessageOfTheDay( false );
    SoundManager.PlaySound( SoundConstants.SFX_ARMY_SELECT_00 );

    ArmyBuilderModuleV7 armyBuilderModule = ArmyBuilderModuleV7.CreateMe();
    AddChild( armyBuilderModule );

    // The army builder receives the primary account that passed the checks.
    armyBuilderModule.SetData( primary );
  }

  public void OnScenarioBuilderPress()
  {
    if ( !this.IsContentReady )
    {
      return;
    }

    StashWidgets();

    Account primary = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
    if ( primary == null )
    {
      this.AddChild( Popup.CreateMe( Localize.Strings.T("Account Needed!"), Localize.Strings.T("Please sign in to your account to use the Scenario Creator."), null,null, Popup.PopupSize.Small, true) );
      return;
    }

    // The scenario builder uses the same CanEnterArmyBuilder flag as the army builder.
    if(!primary.CanEnterArmyBuilder)
    {
      this.AddChild( Popup.CreateMe( Localize.Strings.T("Scenario Creator Syncing With Cloud"), Localize.Strings.T("Please try again in a few seconds."), null,null, Popup.PopupSize.Small, true) );
      return;
    }


    PoolChildren();

    ShowMessageOfTheDay( false );
    SoundManager.PlaySound( SoundConstants.SFX_ARMY_SELECT_00 );
    
    // The UI tree is burned before the MapBuilder scene loads in landscape orientation.
    UIManager.Instance.BurnTree();
    Loader.LoadScene( "MapBuilder", (int)Loader.Orientation.Landscape );
  }

  //---------------------------------------------------------------
  public void OnHamburgerPress()
  {
    // Acts as a toggle: a second press pools the open settings module instead of opening another.
    if ( settingsModule )
    {
      settingsModule.Pool();
      settingsModule = null;
    }
    else
    {
      this.StashWidgets();

      settingsModule = SettingsModuleV7.CreateMe();
      AddChild( settingsModule );
      settingsModule.Initialize( AccountManager.Instance.GetPrimaryAccount(), this );
    }
  }

  //---------------------------------------------------------------
  private IEnumerator CheckMessageOfTheDay()
  {
    // Waits one frame before the first fetch. HandleMessage restarts this routine by name, which
    // also resets this wait.
    yield return null;

    while ( true )
    {
      GetCurrentNewsFeedJob job = new GetCurrentNewsFeedJob( (message) => 
      {
        log.Warn( "GOT NEWS FEED MESSAGE: " + message );

        // Identical text leaves the label and scroll position untouched, so the scroll does not
        // jump back on each poll.
        if ( message != this.MOTD )
        {
          this.MOTD = message;

          motdLabel.text = this.MOTD;
          this.motdLabel.MakePixelPerfect();

          Vector3 localPos = this.motdScroll.transform.localPosition;
          Vector2 panelSize = this.motdPanel.GetViewSize();

          float screenRightEdge = panelSize.x * 0.5f;

          // New text starts just past the panel's right edge and scrolls in from there.
          localPos.x = screenRightEdge;

          this.motdScroll.transform.localPosition = localPos;

          // Empty text hides the section, and LateUpdate will not re-show it.
          this.ShowMessageOfTheDay( !string.IsNullOrEmpty( MOTD) );
        }
      } );

      job.StartJob( this );

      // Waits 10 * 60 = 600 seconds, ten minutes, between feed requests.
      yield return new WaitForSeconds(10 * 60);
    }
  }

  //---------------------------------------------------------------
  private IEnumerator UpdateFetchingDataIcon()
  {
    yield return null;

    this.fetchingDataObject.SetActive( false );
    while ( true )
    {
      // Idles one frame at a time while content is ready and nothing downloads in the background.
      while ( this.IsContentReady && !this.IsContentDowloadingInBackground )
      {
        yield return null;
      }

      // After this half-second delay the spinner loop runs only if work is still pending. Work
      // that finishes within half a second never shows the icon.
      yield return new WaitForSeconds( 0.5f );

      Transform iconTransform = this.fetchingDataIcon.transform;

      // Trace: counter rises by 2 per second, so the icon turns from 0 to -180 in half a second.
      // It then pauses for one second and turns from -180 to -360, and so on.
      float goalAngle = -180;
      float initialAngle = 0;
      float currentAngle = 0;

      float counter = 0;

      this.fetchingDataObject.SetActive( true );
      while ( !this.IsContentReady || this.IsContentDowloadingInBackground )
      {
        Vector3 localEuler = iconTransform.eulerAngles;
        currentAngle = Mathf.Lerp( initialAngle, goalAngle, counter );

        iconTransform.rotation = Quaternion.Euler( localEuler.x, localEuler.y, currentAngle );

        counter += Time.deltaTime * 2.0f;

        if ( counter >= 1.0f )
        {
          // Mathf.Lerp clamps t, so currentAngle equals goalAngle here, and the next half-turn
          // starts exactly where this one ended.
          yield return new WaitForSeconds( 1.0f );

          goalAngle -= 180.0f;
          initialAngle = currentAngle;

          counter = 0;
        }

        // The label says fetching while a background download runs, otherwise validating.
        if ( this.IsContentDowloadingInBackground )
        {
          this.fetchingDataLabel.text = Localize.Strings.T( "FETCHING DATA" );
        }
        else
        {
          this.fetchingDataLabel.text = Localize.Strings.T( "VALIDATING DATA" );
        }

        yield return null;
      }

      this.fetchingDataObject.SetActive( false );
    }
  }

  /// <summary>
  /// Set on the first Update once the routines start, and reset by OnPooled.
  /// </summary>
  private bool didStartRoutines = false;

  private IEnumerator CheckForDownloadData()
  {
    yield return null;

    while ( true )
    {
      yield return new WaitForSeconds(1.0f);

      bool skipUpdateCheck = false;

      if ( !skipUpdateCheck && LazySingletonBehavior<ContentManager>.Instance.CanDoContentUpdate(true) )
      {
        // After an update starts, the routine waits 30 seconds before asking again. Otherwise it
        // asks about once a second.
        LazySingletonBehavior<ContentManager>.Instance.DoContentUpdate();

        yield return new WaitForSeconds(30.0f);
      }
      else
      {
        yield return null;
      }
    }
  } 
}
