/*
 * A slide-out tray holds the sound and autosave options, help, save, concede and stylus controls,
 * and a few shortcut buttons. Start pushes the tray just past the camera's view, then seeds the
 * checkmarks and slider from SaveManager and SoundManager; LateUpdate redraws them whenever those
 * sources change elsewhere, and enables end-turn and save by whether the active army is in its
 * phase. SetOnscreen is the one place that opens or closes the tray: it plays the position tween,
 * flips the screen blocker and the superview's input lock, and closes any open stylus picker or
 * save popup. While the tray is open, HandleMessage swallows most messages so the game underneath
 * gets no input.
 */
using UnityEngine;
using System.Collections;
using GolemArcana;
using System;
using Localize;
using System.Collections.Generic;

/// <summary>
/// UI module that CreateMe fetches by prefab path; OnPooled also releases its help child, so a
/// reused tray builds a fresh one.
/// </summary>
public class OptionsTrayModuleV6 : UIModule
{
	// We need sometimes changing box colliders to be moved offscreen so touches no longer get flagged as NGUI clicks
	const float SOME_TINY_VALUE = 130.0f; // I originally thought this number was too small, but it's actually still slightly off screen

	// This should match OptionsTrayMenuV7 !!!! Unity Hates modularity
	// All of the buttons
	[SerializeField] GameObject optionsModule;
	/// <summary>
	/// Only one of optionsModule and helpModule is active at a time, chosen by the two Toggle
	/// methods; each handle is shown or hidden by MatchHandleState and ResetHandleState.
	/// </summary>
	[SerializeField] GameObject optionsHandle;
	[SerializeField] GameObject helpModule;
	[SerializeField] GameObject helpHandle;
	[SerializeField] Vector3 offscreenPos;
	[SerializeField] Vector3 onscreenPos;
	/// <summary>
	/// PlayForward opens the tray and PlayReverse closes it; Awake makes TweenFinished its only
	/// finish callback.
	/// </summary>
	[SerializeField] TweenPosition positioning;
	[SerializeField] GameObject muteCheckmarkOn;
	[SerializeField] GameObject muteCheckmarkOff;
	[SerializeField] UISlider volumeSlider;
	[SerializeField] GameObject autoSaveCheckmarkOn;
	[SerializeField] GameObject autoSaveCheckmarkOff;
	[SerializeField] UIButton endTurnButton;
	[SerializeField] UIButton concedeButton;
    [SerializeField] UIButton saveGameButton;
	[SerializeField] UITexture stylusBackground;
	/// <summary>
	/// Enabled exactly while the tray is onscreen, except while the save popup is open.
	/// </summary>
	[SerializeField] BoxCollider screenBlocker;
	/// <summary>
	/// Only its bounds are read, by PositionMenu, to test whether the tray still overlaps the
	/// camera view.
	/// </summary>
	[SerializeField] BoxCollider positioner;

	[SerializeField] GameObject eventManageButton;
	/// <summary>
	/// Each frame a render message arrives, these are redepthed to the module depth plus
	/// basePanelDepth.
	/// </summary>
	[SerializeField] UIPanel[] panels;
	
	GameRoot gameRoot;
	GameModel gameModel;
	SoundManager soundManager;
	
	/// <summary>
	/// These caches hold the last value pushed into the widgets; LateUpdate compares them with the
	/// live sources, so an outside change is redrawn once rather than every frame.
	/// </summary>
	float cachedVolume;
	bool cachedControl = true;
	bool cachedMute;
	bool cachedAutoSave;
	/// <summary>
	/// inControl is the value last applied to the end-turn button; cachedControl is the fresh
	/// reading from the game model.
	/// </summary>
	bool inControl = true;
	bool onscreen = false;
	
	/// <summary>
	/// Non-null exactly while the stylus picker opened from this tray is alive; CloseStylusManager
	/// nulls it.
	/// </summary>
	ScenarioLobbyStylusModuleV7 stylusManager = null;
	HelpModuleV7 helpManager;
	SaveGamePopup savePopup;
    Popup saveInProgressPopup;

    // Should we unlock saving a game
    bool disableSave;

	/// <summary>
	/// Picks the HandleStylusSelection branch: true applies the chosen stylus to every player army,
	/// false asks to bind it to the current army only.
	/// </summary>
	bool defaultAllArmiesStylusToPrimaryStylus = false;

	UIPanel basePanel;
	/// <summary>
	/// Depth of this object's own UIPanel at Awake, used as the offset for every entry in panels.
	/// </summary>
	int basePanelDepth;

	/// <summary>
	/// When false, closing the tray leaves the help handle as ForceHelpModuleVisible set it.
	/// </summary>
	bool allowHelpModuleVisibilityToChange = true;


	static string prefabName = "UIPrefabs/OptionsTrayV6";
	public static OptionsTrayModuleV6 CreateMe ()
	{
		return UIModule.GetModuleByType<OptionsTrayModuleV6>( prefabName );
	}
	
	void Awake()
	{
        soundManager = SceneSingletonBehavior<SoundManager>.Instance;
        GetControlClasses();
        if ( gameModel != null )
        {
            // Both flags start equal, so LateUpdate touches the buttons only after the phase
            // really changes.
            cachedControl = inControl = gameModel.ArmyIsInPhase( gameModel.CurrentActiveArmy );
        }
        stylusBackground.enabled = false;
        // Clearing first leaves TweenFinished as the single finish callback.
        positioning.onFinished.Clear();
        positioning.onFinished.Add( new EventDelegate( new EventDelegate.Callback( TweenFinished )));
        basePanel = GetComponent<UIPanel>();
        basePanelDepth = basePanel.depth;
		
        // A missing primary account or the named account (compared ignoring case) keeps the button
        // hidden; any other account leaves the prefab's state.
        if ( disableSave )
        {
            Account persistentAccount = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
            if ( persistentAccount == null || persistentAccount.Username.Equals( "example_user", StringComparison.OrdinalIgnoreCase ) == true )
            {
                saveGameButton.gameObject.SetActive( false );
            }
        }
        else
        {
            saveGameButton.gameObject.SetActive( true );
        }

        defaultAllArmiesStylusToPrimaryStylus = true;
	}
	
	// Use this for initialization
	void Start ()
	{
		// Positioning runs before the widgets are seeded; each Set call writes the same value back
		// to its source and draws the matching checkmark or slider.
		PositionMenu();
        SetAutoSave( GolemArcana.SaveManager.AutoSaveEnabled );
        SetMute( soundManager.Mute );
        SetVolume( soundManager.GlobalVolume );
	}
	
	void Update ()
	{
		// This is the FakePen catch since the stylus module is always there in background scenarios
		if ( Visible == false || VisuallyBlocked == true )
		{
			return;
		}
		
		// The help module is built once, on the first visible frame after the module is in a
		// manager's tree.
		if ( helpManager == null && manager != null )
		{
			helpManager = HelpModuleV7.CreateMe ();
			AddChild( helpManager );
			// Parenting under helpModule means toggling helpModule shows or hides the help content
			// too.
			helpManager.transform.parent = helpModule.transform; // Set Transform to be the parent
			helpManager.transform.localPosition = Vector3.zero;
			helpManager.transform.localScale = Vector3.one;
		}	
		
		// Keeps retrying every visible frame until the UI root is a GameRoot with a model.
		if ( gameModel == null || gameRoot == null )
		{
			GetControlClasses ();
		}
	}
	
	public override void HandleMessage( UIMessage coreMessage )
	{
		UIRenderUpdateMessage renderMessage = coreMessage as UIRenderUpdateMessage;
		if ( renderMessage != null && panels != null )
		{	// If we need these to be dynamically damped
			for ( int i=0; i<panels.Length; ++i )
			{
				// Example: module depth 5 plus a base depth of 10 sets every listed panel to 15.
				panels[i].depth = ( renderMessage.GetModuleDepth() + basePanelDepth );
			}
		}
		if ( onscreen == false )
		{
			if ( gameRoot != null )
			{
				// Only a swipe delivered while this tray is the rightmost leaf of the game root
				// can open it.
				if ( gameRoot.GetRightMostLeaf() == this)
				{ // Add the delta.x > 0 so that differentiate between a drag and an inertia flick
					UIGestureMessage gestureMessage = coreMessage as UIGestureMessage;
					if ( gestureMessage != null && gestureMessage.IsSwipe == true )
					{
						if( ((gestureMessage.Delta.x) > 0.0f))
						{	//Only open the tray at the most rightward portion of the screen
							// The swipe must start within a quarter of the DPI value from x = 0;
							// at DPI 264 that means a starting x of at most 66.
							if ( gestureMessage.StartingPosition.x <= ( gestureMessage.DPI * 0.25f ))
							{	
								// Opening by swipe sends later stylus picks to the current army
								// only.
								defaultAllArmiesStylusToPrimaryStylus = false;
								SetOnscreen(true);
								coreMessage.Consumed = true;
							}
						}
					}
				}
			}
		}
		else
		{
			ControlCardMessage ccMessage = coreMessage as ControlCardMessage;
			if ( ccMessage != null )
			{	// Any input that expands a status card should hide this tray
				SetOnscreen(false);
				// A control-card message always closes the tray but is consumed only when it is
				// flagged MainMenu.
				coreMessage.Consumed = ccMessage.MainMenu;
			}
			else if ( renderMessage == null && ( coreMessage is UIArmyBattleStateChangedMessage ) == false )
			{	//We don't want to taint it at all
				// Render updates and battle-state changes still pass through; every other message
				// stops here while the tray is open.
				coreMessage.Consumed = true;
			}
		}
		
		GenericTextMessage genericTextMessage = coreMessage as GenericTextMessage;
		// Checked whether the tray is open or closed; it reopens or closes the stylus picker in
		// all-armies mode.
		if ( genericTextMessage != null && genericTextMessage.progress == "show_stylus_manager" )
		{ // From reset stylus button, maintain current state
			defaultAllArmiesStylusToPrimaryStylus = true;
			StylusManagerClicked();
		}
		
		base.HandleMessage( coreMessage ); // Default the base handle message
	}
	
	protected override void LateUpdate()
	{
        if ( cachedAutoSave != GolemArcana.SaveManager.AutoSaveEnabled )
        {
            SetAutoSave( GolemArcana.SaveManager.AutoSaveEnabled );
        }
        if ( cachedMute != soundManager.Mute )
        {
            SetMute( soundManager.Mute );
        }
		if ( cachedVolume != soundManager.GlobalVolume )
        {
            SetVolume( soundManager.GlobalVolume );
        } 
		
		if ( gameModel != null )
		{
			// Re-read every frame, but the buttons change only when the in-phase result flips; the
			// save button then takes CanSaveGame as it is at that moment.
			cachedControl = gameModel.ArmyIsInPhase( gameModel.CurrentActiveArmy);
			if ( inControl != cachedControl )
			{
				inControl = cachedControl;
				endTurnButton.isEnabled = inControl;
                saveGameButton.isEnabled = gameModel.CanSaveGame;
			}
		}

        // The event management button shows only for emissary or dev accounts; the activeSelf
        // checks skip redundant SetActive calls.
        Account selectedAccount = AccountManager.PrimaryAccount;
        if (selectedAccount != null)
        {
            if (selectedAccount.IsEmissaryAccount || selectedAccount.IsDevAccount)
            {
                    if (!eventManageButton.activeSelf)
                        eventManageButton.SetActive(true);
            }
            else
            {
                if (eventManageButton.activeSelf)
                    eventManageButton.SetActive(false);
            }
        }
        else
        {
            if (eventManageButton.activeSelf)
                eventManageButton.SetActive(false);
        }

        base.LateUpdate();
    }
	
	protected override void OnPooled()
	{
		if ( helpManager != null )
		{
			helpManager.Pool();
			helpManager = null;
		}
		
		base.OnPooled();
	}
	
	void SetOnscreen( bool value )
	{
		// Repeating the current state would replay the tween, so it returns early.
		if ( value == onscreen )
		{
			return;
		}
		
		positioning.enabled = true;
		// The direction comes from the old state, before onscreen is overwritten.
		if ( onscreen == true )
		{
			positioning.PlayReverse();
		}
		else
		{
			positioning.PlayForward();
		}
		onscreen = value;
		screenBlocker.enabled = onscreen;
		GameSuperviewModuleV7.disableInput = onscreen;
		// Both opening and closing the tray dismiss the stylus picker and the save popup.
		if ( stylusManager != null )
		{
			CloseStylusManager();
		}
		if ( savePopup != null )
        {
			CloseSaveGamePopup();
		}
	}
	
	void TweenFinished()
	{	
		// The tween fires this after both directions; handles are reset only once the tray has
		// finished closing.
		if (  onscreen == false )
		{
			ResetHandleState();
		}
	}
	
	void SetAutoSave( bool autoSave )
	{
		cachedAutoSave = autoSave;
		autoSaveCheckmarkOn.SetActive( cachedAutoSave );
        autoSaveCheckmarkOff.SetActive ( !cachedAutoSave );
		// Writes back to SaveManager so a click persists; LateUpdate then sees no difference.
		SaveManager.AutoSaveEnabled = cachedAutoSave;
	}

	void SetMute( bool mute )
	{
		cachedMute = mute;
		muteCheckmarkOn.SetActive( cachedMute );
        muteCheckmarkOff.SetActive ( !cachedMute );
		soundManager.Mute = cachedMute;
	}

	void SetVolume( float volume )
	{
		cachedVolume = volume;
		volumeSlider.value = cachedVolume;
		soundManager.GlobalVolume = cachedVolume;
	}
	
	void GetControlClasses()
	{
        // gameModel is refreshed only when the root is a GameRoot, otherwise it keeps its last
        // value.
        gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
		if ( gameRoot != null )
		{
			gameModel = gameRoot.GetGameModel();
		}
	}
	
	// Just to make sure the right edge of the menu is on the right side of the screen for ipads
	void PositionMenu()
	{
		Camera camera = NGUITools.FindCameraForLayer( LayerMask.NameToLayer("NGUI") );
		if ( camera != null )
		{
			Transform t = this.gameObject.transform;
			Plane[] frustum = GeometryUtility.CalculateFrustumPlanes( camera.projectionMatrix );
			if ( frustum != null && frustum.Length > 0 )
			{
				// Steps the tray 2 local units along −x until the positioner's bounds leave the
				// frustum; there is no step limit, so it loops until they do.
				bool onscreen = GeometryUtility.TestPlanesAABB( frustum, positioner.bounds );
				// This is because unity's collider don't align nicely with NGUI's Anchoring
				while ( onscreen )
				{
					t.localPosition = new Vector3( t.localPosition.x - 2, t.localPosition.y, t.localPosition.z );
					onscreen = GeometryUtility.TestPlanesAABB( frustum, positioner.bounds );
				}
			}
		}
	}
	
	bool IsOnScreen( Vector3 viewportPosition )
	{
		// Viewport coordinates inside [0,1] on x and y, with z at least 0 in front of the camera;
		// (0.5, 1.2, 3) fails on y.
		bool xTest = viewportPosition.x <= 1.0f && viewportPosition.x >= 0.0f;
		bool yTest = viewportPosition.y <= 1.0f && viewportPosition.y >= 0.0f;
		bool zTest = viewportPosition.z >= 0.0f;
		return xTest && yTest && zTest;
	}
	
	public void AncientOnesClicked()
	{ // Temporary for testing, Consider a "Coming Soon" Popup
        // Injects a fixed code as if read by the fake pen device, then closes the tray.
        OIDManager.ForceOIDCode(FakePen.FAKE_PEN_DEVICE_NAME, 89504);
		SetOnscreen(false);
	}

	public void ArmiesClicked()
	{
		HUDBranch hudBranch = GetGameRootHelper.GetGameRoot(LazySingletonBehavior<UIManager>.Instance.Root).GetHudScreenBranch();
		// Input is unlocked before the overview call so the superview accepts it;
		// SetOnscreen(false) then keeps it unlocked.
		GameSuperviewModuleV7.disableInput = false;
		hudBranch.gameSuperViewModule.OnOverviewPressed();
		SetOnscreen(false);
	}
	// These two button do almost exactly the same thing
	public void MapClicked()
	{
		HUDBranch hudBranch = GetGameRootHelper.GetGameRoot(LazySingletonBehavior<UIManager>.Instance.Root).GetHudScreenBranch();
		GameSuperviewModuleV7.disableInput = false;
		hudBranch.gameSuperViewModule.OnOverviewPressed();
		SetOnscreen(false);
	}

	public void EnterDiceClicked()
	{ // Temporary for testing, Consider a "Coming Soon" Popup
        OIDManager.ForceOIDCode(FakePen.FAKE_PEN_DEVICE_NAME, 89529);
		SetOnscreen(false);
	}

	public void StylusManagerClicked()
	{
		// Acts as a toggle: a second press closes the picker this tray opened.
		if ( stylusManager != null )
		{
			CloseStylusManager();
		}
		else
		{
			if ( gameRoot != null )
			{
				UIModule root = gameRoot.GetHudScreenBranch();
				if ( root != null )
				{
					// The background shows while the picker is open; CloseStylusManager hides it
					// again.
					stylusBackground.enabled = true;
					stylusManager = ScenarioLobbyStylusModuleV7.CreateMe();
					root.AddChild( stylusManager);
					stylusManager.SetData( HandleStylusSelection, StylusManagerV7.Mode.Gameplay );
					StartCoroutine( MonitorStylusManager() );
				}
			}
		}
	}
	
	void HandleStylusSelection( string stylusName )
	{
		// An empty name is ignored and leaves the mode flag unchanged.
		if ( !string.IsNullOrEmpty(stylusName) )
		{
			if ( defaultAllArmiesStylusToPrimaryStylus == false )
			{
				Army currentArmy = gameModel.GetArmy( gameModel.CurrentArmy );
				if ( currentArmy == null )
				{ // This should never happen
					Popup.ShowPopup( this, Strings.T( "ERROR" ), Strings.T( "No current army, cannot associate stylus {0}", stylusName ), null, null, Popup.PopupSize.Small );
				}
				else
				{
					// The stylus is bound only if the player confirms; cancel does nothing.
					Popup.ShowPopup( this, Strings.T( "Stylus Select" ), Strings.T( "Associate stylus {0} with Army {1}", stylusName, currentArmy.ArmyName ), ()=>{ currentArmy.UpdateStylus( stylusName );}, ()=>{ return; }, Popup.PopupSize.Small );
				}
			}
			else
			{
				// The picker is told first, then every player army takes the stylus, and the flag
				// clears so the next pick goes per army.
				stylusManager.StylusSelected( stylusName );
				List<Army> list = gameModel.GetPlayerArmies();
				foreach ( Army army in list )
				{
					army.UpdateStylus( stylusName );
				}
				defaultAllArmiesStylusToPrimaryStylus = false;
			}
		}
	}
	
	IEnumerator MonitorStylusManager()
	{
		// Waits one frame so the newly added picker can be found in the tree.
		yield return null;
		UIManager manager = LazySingletonBehavior<UIManager>.Instance;
		while ( stylusManager != null )
		{
			// If the picker vanished on its own, the reference is released; the loop also ends
			// when another path closes it.
			UIModule activeStylusManager = manager.GetFirstChild<StylusManagerV7>();
			if ( activeStylusManager == null )
			{ // Watch for emergent reset stylus
				CloseStylusManager();
				yield break;
			}
			yield return null;
		}
	}
	
	void CloseStylusManager()
	{
		stylusBackground.enabled = false;
		// Callers check stylusManager is non-null before calling this.
		stylusManager.Pool();
		stylusManager = null;
	}

	public void SaveGameClicked()
	{
        if (disableSave)
        {
            Account persistentAccount = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
            if (persistentAccount == null || persistentAccount.IsDevAccount == false)
            {
                Popup.ShowPopup(this, Strings.T("Error"), Strings.T("Save games are currently disabled"), null, null, Popup.PopupSize.Small);
                return;
            }
        }

		if ( gameModel.CanSaveGame == true )
		{
			if ( PrimaryAccountCanSaveGame() == true )
			{
				// DidSave and DidNotSave each clear savePopup when the popup finishes.
				savePopup = SaveGamePopup.CreateMe( DidSave, DidNotSave );
				gameRoot.GetHudScreenBranch().AddChild( savePopup );
				// The blocker is switched off while the save popup is open, so the popup can
				// receive touches; DidNotSave switches it back on, and DidSave leaves it as the
				// closed tray sets it.
				screenBlocker.enabled = false;
			}
			else
			{
				gameRoot.AddChild(Popup.CreateMe( Strings.T( "Error" ), Strings.T( "Custom Scenarios cannot be saved if the account that created them is not present in the game." ), null, null, Popup.PopupSize.Small ));
			}
		}
		else if ( gameRoot != null )
		{
			gameRoot.AddChild(Popup.CreateMe( Strings.T( "Error" ), Strings.T( "Cannot save game right now" ), null, null, Popup.PopupSize.Small ));
		}
		else
		{
			AddChild( Popup.CreateMe( Strings.T( "Error" ), Strings.T( "Cannot save game right now" ), null, null, Popup.PopupSize.Small ));
		}
	}
	
	void CloseSaveGamePopup()
	{
		// Safe to call when no popup is open.
		if ( savePopup == null )
		{
			return;
		}
		savePopup.Pool();
		savePopup = null;
	}
	
	void DidSave()
	{
		SetOnscreen( false );
		// The closed tray leaves the blocker off.
		screenBlocker.enabled = onscreen;
		savePopup = null;
	}
	
	void DidNotSave()
	{
		// The tray is still open, so the blocker returns.
		screenBlocker.enabled = true;
		savePopup = null;
	}
	
	/// <summary>
	/// Standard scenarios always pass, and so does a missing primary account, with a warning; a
	/// user scenario passes if any non-world army belongs to the primary account. Otherwise, when
	/// every army but one is a guest, scenario ownership decides: with 4 armies and 3 of them
	/// guests, 3 equals 4−1 and ownership is checked, while 2 guests give false.
	/// </summary>
	bool PrimaryAccountCanSaveGame()
	{
		// Standard game, don't let this cause any troubles
		if ( gameModel.activeScenario.isUserScenario == false )
		{
			return true;
		}

		// Games are always saved by someone that is in the game
		Account account = AccountManager.PrimaryAccount;
		if ( account == null )
		{
			log.Warn("A NULL primary user has managed to load a custom scenario. They win the ability to save the game." );
			return true;
		}
		int guestArmies = 0;
		foreach ( Army army in gameModel.Armies )
		{
			if ( army == gameModel.WorldArmy )
			{
				continue;
			}
			if ( army.AccountID == account.ID )
			{
				return true;
			}
			else if ( army.AccountID == "Guest" )
			{
				++guestArmies;
			}
		}
		if ( guestArmies == (gameModel.Armies.Count-1))
		{
			return account.OwnsCustomScenario( gameModel.activeScenario.scenarioID );
		}
		return false;
	}

	public void OptionsClicked()
	{
		if ( gameModel != null )
		{
			// Placeholder: shows a coming-soon popup through the game model.
			gameModel.DisplayLocalPopup(Strings.T("Full Options Menu in development"), Strings.T("Coming Soon"), Popup.PopupSize.Small);
		}
	}

	public void MainMenuClicked()
	{
		if ( gameRoot != null )
		{
			gameRoot.AddChild( Popup.CreateMe( Strings.T("Exit Game"), Strings.T("Leave current game?"), ExitGame, ()=>{SoundManager.PlaySound( SoundConstants.SFX_STYLUS_BACK_TAP_00 );}, Popup.PopupSize.Small ) );
		}
		else
		{
			AddChild( Popup.CreateMe( Strings.T("Exit Game"), Strings.T("Leave current game?"), ExitGame, ()=>{SoundManager.PlaySound( SoundConstants.SFX_STYLUS_BACK_TAP_00 );}, Popup.PopupSize.Small ) );
		}
		// The tray closes at once, whatever the player answers in the popup.
		SetOnscreen(false);
	}
	
	void ExitGame()
	{
        // If a save is running, a wait popup with no OK handler stays up until
        // ExitWhenSaveComplete exits.
        if ( SaveManager.SaveInProgress == false )
        {
		    SoundManager.PlaySound( SoundConstants.SFX_ACTION_INITIATE_00 );
		    GameRoot.ExitGame();
        }
        else
        {
            saveInProgressPopup = Popup.CreateMe(Strings.T("Please Wait"), Strings.T("Save is in Progress"), null, null, Popup.PopupSize.Small);
            saveInProgressPopup.ClearOKHandler();
            if (gameRoot != null)
            {
                gameRoot.AddChild(saveInProgressPopup);
            }
            else
            {
                AddChild(saveInProgressPopup);
            }
            StartCoroutine(ExitWhenSaveComplete());
        }
	}

    IEnumerator ExitWhenSaveComplete()
    {
        // Polls once a frame and waits one extra frame before removing the wait popup and exiting.
        while (SaveManager.SaveInProgress == true)
        {
            yield return null;
        }
        yield return null; // One last breath for prettiness
        saveInProgressPopup.Pool();
        saveInProgressPopup = null;
        GameRoot.ExitGame();
    }

	public void EndTurnClicked()
	{
		// LateUpdate drives isEnabled from the in-phase check, so out-of-phase presses are
		// ignored.
		if ( endTurnButton.isEnabled == true )
		{
            OIDManager.ForceOIDCode(FakePen.FAKE_PEN_DEVICE_NAME, 89515);
		    SetOnscreen(false);
        }
	}

	public void ConcedeClicked()
	{
        if ( concedeButton.isEnabled == true )
        {
			if ( gameModel == null )
			{ // This will never happen since the concede button is disabled when the game is in the end of game state
				return;
			}
			// Popups attach to the game root when there is one, otherwise to this tray.
			UIModule root = gameRoot as UIModule;
			if ( root == null )
			{
				root = this;
			}
			if ( gameModel.HasValidEndGameSolution() == true )
			{
				string title = Strings.T("The Game has Finished");
				string message = Strings.T("You can't concede once the game is finished.");
				// A finished game only shows a notice, and its OK closes the tray.
				Popup.ShowPopup( root, title, message, ()=>{ SetOnscreen(false);}, null, Popup.PopupSize.Small );
			}
			else
			{
				Army currentArmy = gameModel.GetArmy( gameModel.CurrentArmy );
				if ( currentArmy == null || currentArmy == gameModel.WorldArmy )
				{ // This will never happen since the menu is not swipeable if we're not the active army or we're the world army
					return;
				}
				
				string title = Localize.Strings.T( "Are you sure?" );
				string message = Localize.Strings.T( "{0}, once you concede, your army will forefit the battle.", currentArmy.ArmyName );	
				// The tray closes before the confirm appears; confirming concedes this army's GUID
				// for the local network player.
				SetOnscreen(false);
				Popup.ShowPopup( root, title, message, ()=>{ gameModel.ArmyConcedes( currentArmy.GUID, Network.player.guid );}, ()=> { SoundManager.PlaySound( SoundConstants.SFX_STYLUS_BACK_TAP_00 );}, Popup.PopupSize.Small );
			}
		}
	}

    public void VolumeChanged()
    {
        SetVolume( volumeSlider.value );
    }

    public void MuteClicked()
    {
        SetMute( !cachedMute );
    }

    public void AutoSaveClicked()
    {
		SetAutoSave( !cachedAutoSave );
	}

	public void ToggleOptionsExpanded ()
	{
		// Resets the flag, so stylus picks made after opening options go to the current army.
		defaultAllArmiesStylusToPrimaryStylus = false;
		helpModule.SetActive ( false );
		optionsModule.SetActive( true );
		if ( onscreen == false )
		{
			// When the tray is closed, only the chosen pane's handle is shown as it opens.
			MatchHandleState();
		}
		ToggleExpanded ();
	}
	
	public void ToggleHelpExpanded()
	{
		helpModule.SetActive( true );
		optionsModule.SetActive( false );
		if ( onscreen == false )
		{
			MatchHandleState();
		}		
		ToggleExpanded ();
	}
	
	public void ToggleExpanded()
	{	// Assume no switching between menus and assume that we match the current state
		SetOnscreen( !onscreen );
		// onscreen is read after the flip, so opening plays SWIPE_BACK_01 and closing plays
		// SWIPE_00.
		SoundManager.PlaySound( onscreen == true ? SoundConstants.SFX_STYLUS_SWIPE_BACK_01 : SoundConstants.SFX_STYLUS_SWIPE_00 );
	}
	
	void MatchHandleState()
	{
		// activeInHierarchy hides both handles when their parent is inactive.
		helpHandle.SetActive ( helpModule.activeInHierarchy );
		optionsHandle.SetActive( optionsModule.activeInHierarchy );		
	}
	
	void ResetHandleState()
	{
		if ( allowHelpModuleVisibilityToChange == true )
		{
			helpHandle.SetActive( true );
		}
		optionsHandle.SetActive( true );	
	}
	
	public void ForceHelpModuleVisible ( bool isvisible)
	{
		// The flag stays as given until the next call with true.
		allowHelpModuleVisibilityToChange = isvisible; // It is assumed the user will want to reset this
		helpModule.SetActive ( isvisible );	
		MatchHandleState();
	}
	
	public void EventManagementClicked ()
	{
		GolemEventsModule eventsModule = GolemEventsModule.CreateMe ();
		// The events module attaches to this tray's parent when there is one, so it can stay after
		// the tray closes.
		if ( TreeParent != null )
		{
			TreeParent.AddChild( eventsModule );
		}
		else
		{
			AddChild( eventsModule );
		}
		eventsModule.SetData( true );
		SetOnscreen( false );
	}

}
