/*
 * Acts as the root UI module of a match: it ties the scene's GameModel to the game-screen and HUD
 * branches, the focus camera and the picking module. Awake finds the model on the "Game" object
 * and creates the camera manager, and Awake must finish before Start builds the camera and starts
 * an endless wander coroutine. Init then hooks the end-of-game screen and builds the default info
 * carousel. HandleMessage passes each UI message to a handler chosen by its type; most handlers
 * reset the game-screen branch and open a carousel or popup. The count of open army-out popups
 * delays the results screen until all of them are closed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using GolemArcana;

public class GameRoot : UIModule
{
    /// <summary>
    /// Found in Awake on the scene object named "Game"; Awake throws if it is missing, so the rest
    /// of the class mostly assumes it is set, although the message handlers still guard against
    /// null.
    /// </summary>
    private GameModel gameModel;

    private const int LEFT_MOUSE_BUTTON = 0;
    private const int RIGHT_MOUSE_BUTTON = 1;
    private const int CAM_DEPTH = 3;

    /// <summary>
    /// The game-screen branch holds the lobby, the info carousels and the results screen, and
    /// ResetGameBranch pools all of its children; the HUD branch holds the end-turn popups, the
    /// army-out popups and the options tray.
    /// </summary>
    [SerializeField] UIModule gameScreenBranch;
    [SerializeField] UIModule debugScreenBranch;
    [SerializeField] HUDBranch hudScreenBranch;

    public UIModule GetGameScreenBranch() { return gameScreenBranch; }
    public UIModule GetDebugScreenBranch() { return debugScreenBranch; }
    public HUDBranch GetHudScreenBranch() { return hudScreenBranch; }

    private const float CAM_STARTX = -65f;
    private const float CAM_STARTZ = -500f;
    /// <summary>
    /// These bookmark keys must match in two places: ResetGameBranch registers the army and map
    /// overview pages under them, and the control-card handler jumps to them.
    /// </summary>
    private const string ARMY_OVERVIEW_BOOKMARK = "La Army Overview";
    private const string MAP_OVERVIEW_BOOKMARK = "La Map Overview";

    /// <summary>
    /// Replaced by a new carousel on every ResetGameBranch call; the Map and Armies card branches
    /// call ResetGameBranch(true) first, so the carousel exists before they jump to a bookmark.
    /// </summary>
    private UIInfoCarousel defaultInfoCarousel = null;

    /// <summary>
    /// Created in InitCamera and passed to both the camera manager and the picking module.
    /// </summary>
    private FocusCameraV5 focusCamera = null;
    private GamePickingModule gamePickingModule = null;
    private Golem selectedGolem = null;

    /// <summary>
    /// Built in Awake, so it exists before Start calls InitCamera; HandleMessage still checks it
    /// for null before forwarding gestures and messages.
    /// </summary>
    private FocusCameraManagerV5 focusCameraModule;
    public FocusCameraManagerV5 FocusCameraManager { get { return focusCameraModule; } }

    /// <summary>
    /// Scans only the direct children of the game-screen branch and returns the first one that
    /// casts to the deduction module, or null if there is none. The next ResetGameBranch pools
    /// whatever it returns.
    /// </summary>
    public GolemDeductionModuleV7 GetDeductionModule()
    {
        UIModule[] children = gameScreenBranch.GetChildren();

        foreach (UIModule child in children)
        {
            if (child as GolemDeductionModuleV7 != null)
            {
                return child as GolemDeductionModuleV7;
            }
        }

        return null;
    }

    /// <summary>
    /// Does not construct anything: it returns whatever UIModule.GetModuleByType yields for
    /// GameRoot when given a null argument.
    /// </summary>
    public static GameRoot CreateMe()
    {
        return UIModule.GetModuleByType<GameRoot>(null);
    }

    /// <summary>
    /// Runs when the model raises OnGameModelReady (see Awake). It hooks ShowVictoryScreen before
    /// building the default carousel, and each call adds one more subscription.
    /// </summary>
    public void Init()
    {
        gameModel.OnGameComplete += this.ShowVictoryScreen;
        ResetGameBranch(true);
    }

    /// <summary>
    /// Needs focusCameraModule and gameModel from Awake. The camera object is named after the
    /// FocusCameraV5 type and parented to this object, so it belongs to the UI root's hierarchy.
    /// </summary>
    public void InitCamera()
    {
        // Initialize the camera.
        Camera cameraSceneObject = (new GameObject(typeof(FocusCameraV5).Name)).AddComponent<Camera>();
        cameraSceneObject.transform.parent = gameObject.transform;

        // Add Skybox
        Skybox skybox = cameraSceneObject.gameObject.AddComponent<Skybox>();
        // The skybox depends on screen width. A 1280-pixel screen gets "GolemSkybox"; a screen of
        // exactly 1024 pixels or less gets the low-res material.
        skybox.material = Resources.Load<Material>(Screen.width > 1024 ? "GolemSkybox" : "GolemSkyboxLowRes");

        focusCamera = cameraSceneObject.gameObject.AddComponent<FocusCameraV5>();
        focusCameraModule.SetFocusCamera(focusCamera);
        focusCameraModule.SetGameModel(gameModel);

        // The picking module is inserted at child index 0, ahead of any existing children, and
        // then tied to the same focus camera that renders the board.
        gamePickingModule = (GamePickingModule)AddChildAtIndex(GamePickingModule.CreateMe(), 0);
        gamePickingModule.Initialize(focusCamera);
    }

    /// <summary>
    /// Frames one army for a given UI module. The method clears that module's points of interest,
    /// adds every living golem and tracks the bounding box of their grid positions. It then forces
    /// a zoom in tiles from that box. If the army still has undeployed units, the point of interest
    /// switches to the whole board.
    /// </summary>
    public void SetCameraToArmy(UIModule module, Army army)
    {
        focusCameraModule.ClearPointsOfInterest(module);

        // These start at opposite extremes, so the first living golem sets both the minimum and
        // the maximum.
        int minX = Int32.MaxValue;
        int minY = Int32.MaxValue;
        int maxX = Int32.MinValue;
        int maxY = Int32.MinValue;

        // Set army points of interest.
        army.ForEachGolem(delegate(Golem g)
        {
            if (g.Alive)
            {
                // Include all golems in calculation of focus radius.
                focusCameraModule.AddPointOfInterest(module, g);

                GridPoint gp = g.CurrentLocation.worldGridPos;
                if (gp.x < minX) minX = gp.x;
                if (gp.x > maxX) maxX = gp.x;
                if (gp.y < minY) minY = gp.y;
                if (gp.y > maxY) maxY = gp.y;
            }
        });

        // Radius is square so this should ensure it is as small as possible to keep all golems in frame.
        int zoom = Mathf.Max((maxX - minX)/2, (maxY - minY)/2);
        // The zoom is half of the larger box side, and integer division truncates it. For golems
        // spanning x 2..9 and y 4..8, this gives max(7/2, 4/2) = max(3, 2) = 3 tiles.
        focusCameraModule.ForcedZoomTileDistance(module, zoom);

        if (army.HasUndeployedUnits())
        {
            // This runs after the zoom has been forced, so undeployed units switch the point of
            // interest to the full board while the computed zoom is still set.
            focusCameraModule.SetPointOfInterestToFullBoard(module);
        }
    }



    /// <summary>
    /// Static so that popup callbacks can call it. It burns down the whole UI tree before dropping
    /// the network connection.
    /// </summary>
    public static void ExitGame()
    {
        UIManager.Instance.BurnTree();
        Network.Disconnect();
    }

    /// <summary>
    /// Switches the module's camera view to overhead at maximum zoom and adds every living golem of
    /// every army as a point of interest.
    /// </summary>
    public void SetCameraToMap(UIModule module)
    {
        focusCameraModule.ClearPointsOfInterest(module);
        focusCameraModule.IsOverhead(module, true);
        focusCameraModule.ForcedZoom(module, FocusCameraV5.MAX_ZOOM);

        List<Army> armies = gameModel.Armies;
        for (int i = 0; i < armies.Count; ++i)
        {
            Army army = armies[i];
            army.ForEachGolem(delegate(Golem g)
            {
                if (g.Alive)
                {
                    focusCameraModule.AddPointOfInterest(module, g);
                }
            });
        }
    }

    public void SetCameraToWander(UIModule module)
    {
        focusCameraModule.ClearPointsOfInterest(module);
        focusCameraModule.SetWander(module);
    }

    /// <summary>
    /// An endless coroutine started in Start. Each pass asks the camera manager for a new wander
    /// enumerator but only advances it once. It yields that step, then waits a random 10 to 60
    /// seconds, then fetches a fresh enumerator: Random.Range(0, 6) returns 0..5, so a roll of 2
    /// gives (2+1)*10 = 30 s. A null or empty enumerator costs one frame before the next try.
    /// </summary>
    private IEnumerator UpdateCameraWander()
    {
        while (true)
        {
            IEnumerator wander = focusCameraModule.Wander();
            while (wander != null && wander.MoveNext() == true)
            {
                yield return wander.Current;
                yield return new WaitForSeconds((UnityEngine.Random.Range(0, 6) + 1) * 10f);
                wander = focusCameraModule.Wander();
            }
            yield return null;
        }
    }

    public GameModel GetGameModel() { return gameModel; }

    /// <summary>
    /// Order matters here: the model lookup and the throw come first, so a missing model stops
    /// Awake before Init is subscribed and before the camera manager exists.
    /// </summary>
    private void Awake()
    {
        if(gameModel == null)
        {
            GameObject game = GameObject.Find("Game");

            if(game != null)
            {
                gameModel = game.GetComponent<GameModel>();
            }
        }

        if(gameModel == null)
        {
            throw new MissingFieldException("GameRoot cannot find GameModel");
        }
        // a new game is ready once every army is built (a loaded one calls Init itself)
        gameModel.OnGameModelReady += Init;

        // isFullscreen and manager are inherited fields. manager is what GetGameRoot reads to
        // reach this root.
        isFullscreen = false;
        manager = UIManager.Instance;

        // InitCamera in Start depends on this manager existing, and so does the wander coroutine.
        focusCameraModule = new FocusCameraManagerV5();
    }

    [SerializeField] GameObject background = null;
    [SerializeField] Camera backgroundCamera = null;

    /// <summary>
    /// InitCamera must run before the wander coroutine starts, because Wander goes through the
    /// camera manager that InitCamera gives its focus camera.
    /// </summary>
    private void Start()
    {
        InitCamera();
        StartCoroutine(UpdateCameraWander());

        // a new game seats its players and their armies in the scenario lobby
        if (ServerManager.loadFromSave == null)
        {
            // The lobby gets the same model whose OnGameModelReady event triggers Init.
            ScenarioLobbyModuleV7 lobby = ScenarioLobbyModuleV7.CreateMe();
            gameScreenBranch.AddChild(lobby);
            lobby.SetData(gameModel);
        }
    }    

    /// <summary>
    /// The flags are tested in a fixed order and only the first match acts. The Ancient One, Map,
    /// Armies and EndTurn branches consume the message. The MainMenu branch and the fallback branch
    /// do not consume it, so HandleMessage passes those on to the base module.
    /// </summary>
    private void HandleControlCardMessage(ControlCardMessage message)
    {
        if(gameModel == null)
        {
            log.Warn("blocking this message because our game model is null");
            return;
        }

        if(message.AncientOne || message.AOLeft || message.AORight)
        {
            // The army is looked up by the model's CurrentArmy id, so the card always shows the
            // current turn's army, not a chosen one.
            Army army = gameModel.GetArmy(gameModel.CurrentArmy);

            if(army.GetAncientOnesCount() > 0)
            {
                // The branch is reset without the board before the Ancient One carousel is added,
                // so any open carousel or lobby is pooled first.
                ResetGameBranch(false);

                var aoCarousel = AncientOneInfoCarouselV6.CreateMe();
                SoundManager.PlaySound(SoundConstants.SFX_ANCIENT_ONE_SCREEN_OPEN_2);
                gameScreenBranch.AddChild(aoCarousel);
                aoCarousel.SetData(army);

                message.Consumed = true;
            }
            else // no ancient ones
            {
                gameScreenBranch.AddChild(
                    Popup.CreateMe(
                            army.ArmyName,
                            Localize.Strings.T("This army contains no Ancient Ones."),
                            null,
                            null,
                            Popup.PopupSize.Small,
                            false
                        )
                    );
                SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
                message.Consumed = true;
            }
        }
        else if(message.Map)
        {
            ResetGameBranch(true);
            defaultInfoCarousel.JumpToBookmark(MAP_OVERVIEW_BOOKMARK);
            SoundManager.PlaySound(SoundConstants.SFX_CAMERA_WHOOSH_00);
            message.Consumed = true;
        }
        else if(message.Armies || message.ArmiesLeft || message.ArmiesRight)
        {
            ResetGameBranch(true);
            defaultInfoCarousel.JumpToBookmark(ARMY_OVERVIEW_BOOKMARK);
            SoundManager.PlaySound(SoundConstants.SFX_ARMY_SELECT_00);
            message.Consumed = true;
        }
        else if(message.EndTurn)
        {
            BackgroundManager.HideLoadingBackground();
                        
            // The cast truncates the current AP. With 2.7 AP, overheal is 2 and the text offers to
            // convert 2 AP to mana; with 0.5 AP, overheal is 0 and the plain end-turn text stays.
            int overheal = (int)gameModel.GetArmy(gameModel.CurrentArmy).CurrentAP;
			string endTurnInstructionText = Localize.Strings.T("Press Confirm to end your turn");
			if (overheal > 0){
				endTurnInstructionText = Localize.Strings.T("Press Confirm to Convert {0} AP to Mana", overheal);
			}
            Popup popup = Popup.CreateMe(
                                Localize.Strings.T("End Turn"),
								endTurnInstructionText,
                                null,
                                null,
                                Popup.PopupSize.Small,
                                false
                            );

            // On confirm, the handler switches the phase UI for the host player and starts the
            // end-turn handshake for the current army under the local player's guid. It then
            // releases the camera settings that the popup registered below.
            popup.AddOKHandler(delegate
            {
                SoundManager.PlaySound(SoundConstants.SFX_END_TURN_CONFIRM_00);

                gameModel.ChangePhaseUI(ServerManager.hostPlayer);
                
                gameModel.HandshakeEndTurnStart(gameModel.CurrentArmy, Network.player.guid);
                
                focusCameraModule.UnregisterModule(popup);

            });

            // Cancel only undoes the camera registration; the turn is unchanged.
            popup.AddCancelHandler(delegate
            {
                SoundManager.PlaySound(SoundConstants.SFX_STYLUS_BACK_TAP_00);
                focusCameraModule.UnregisterModule(popup);
            }
            );

            // While the popup is open, selections inside it go through the normal object-select
            // handler. If that handler consumes the message, it has opened a carousel or a
            // dead-unit popup, so the end-turn popup is pooled and its camera registration
            // released.
            popup.AddUIMessageHandler(delegate(UIMessage popupMessage)
            {
                var popupObjSelectMessage = popupMessage as ObjectSelectMessage;
                if(popupObjSelectMessage != null)
                {
                    HandleObjectSelectMessage(popupObjSelectMessage);

                    if(popupMessage.Consumed == true)
                    {
                        SoundManager.PlaySound(SoundConstants.SFX_STYLUS_BACK_TAP_00);
                        popup.Pool();
                        focusCameraModule.UnregisterModule(popup);
                    }
                }
            });

            hudScreenBranch.AddChild(popup);
            SoundManager.PlaySound(SoundConstants.SFX_END_TURN_00);

            // The popup registers with the camera manager as its own module, with no offset and a
            // full-board view. Each exit path above unregisters it.
            focusCameraModule.IsOffset(popup, false);
            focusCameraModule.SetPointOfInterestToFullBoard(popup);

            message.Consumed = true;
        }
        else if (message.MainMenu)
        {
            // Not consumed, so the message still reaches the base module and the camera manager.
            hudScreenBranch.OptionsTray.ToggleOptionsExpanded();
        }
        else
        {


            SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
        }
    }

    /// <summary>
    /// Cancel only returns to the default carousel once the game has been initialized. Otherwise
    /// the negative tap plays unless deep dive is held, and in that case the message stays
    /// unconsumed for the base module.
    /// </summary>
    private void HandleButtonMessage(ButtonMessage message)
    {
        if(message.CancelClicked && gameModel.GameInitialized == true)
        {
            ResetGameBranch(true);
            message.Consumed = true;
            SoundManager.PlaySound(SoundConstants.SFX_STYLUS_BACK_TAP_00);
        }
        else if(message.DeepDiveHeld == false)
        {
            SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
        }
    }

    protected override void HandleVisibility()
    {
        base.HandleVisibility();
    }

    /// <summary>
    /// Called for every message; it acts only on golem scans. Region scans are accepted but do
    /// nothing, and only the first scanned golem is shown.
    /// </summary>
    private void HandleScanMessage(UIMessage message){
        ScanMessage scanMessage = message as ScanMessage;
        if (scanMessage != null){
            if(scanMessage.IsGolems)
            {
                ResetGameBranch(false);
                Golem golem = scanMessage.Golems[0];
                // A golem that died after deployment gets a popup instead of a carousel. The popup
                // is added to this root, not to the game-screen branch, so the next
                // ResetGameBranch does not pool it. A golem that was never deployed still gets a
                // carousel.
                if(!golem.Alive && golem.MyDeploymentState != DeploymentState.DeploymentState_NotDeployed){
                    AddChild(
                        Popup.CreateMe(
                            golem.StatModSourceNameLocalize,
                            Localize.Strings.T("Golem is dead"),
                            null,
                            null,
                            Popup.PopupSize.Small,
                            true
                        )
                    );
                    SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
                    message.Consumed = true;
                    return;
                }
                GolemInfoCarouselV6 golemInfoCarousel = (GolemInfoCarouselV6)gameScreenBranch.AddChild(GolemInfoCarouselV6.CreateMe());
                golemInfoCarousel.SetData(golem, scanMessage.Code);

                // The first matching case picks the sound: a deployed golem below 25% health gets
                // the low-health cue, then a golem of the active army gets the initiate cue, and
                // any other golem gets the target cue. A deployed friendly golem at 20% health
                // plays the low-health sound.
                if(golem.Alive && golem.MyDeploymentState == DeploymentState.DeploymentState_Deployed
                    && golem.CurrentHealthPercentage < 0.25f){
                    SoundManager.PlaySound(SoundConstants.SFX_GOLEM_LOW_HEALTH_00);
                }
                else if (golem.Army == golem.ActiveModel.CurrentActiveArmy){
                    SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
                }
                else {
                    SoundManager.PlaySound(SoundConstants.SFX_ACTION_TARGET_SELECTED_00);
                }

                scanMessage.Consumed = true;
            }
            else if(scanMessage.IsRegions)
            {
            }
        }
    }

    /// <summary>
    /// Follows the same pattern for golems, constructs, regions and relics. Each kind resets the
    /// branch without the board and shows a popup for a dead deployed unit, or otherwise an info
    /// carousel. Any other selection plays the negative tap and stays unconsumed.
    /// </summary>
    private void HandleObjectSelectMessage(ObjectSelectMessage message)
    {
        if(gameModel == null)
        {
            log.Warn("blocking this message because our game model is null");
            return;
        }

        if(message.IsGolem)
        {
            ResetGameBranch(false);

            Golem golem = message.Golem;
            if(!golem.Alive && golem.MyDeploymentState != DeploymentState.DeploymentState_NotDeployed)
            {
                AddChild(
                    Popup.CreateMe(
                        golem.StatModSourceNameLocalize,
                        Localize.Strings.T("Golem is dead"),
                        null,
                        null,
                        Popup.PopupSize.Small,
                        true
                    )
                );
                SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
                message.Consumed = true;
                return;
            }
            GolemInfoCarouselV6 golemInfoCarousel = (GolemInfoCarouselV6)gameScreenBranch.AddChild(GolemInfoCarouselV6.CreateMe());
            golemInfoCarousel.SetData(golem, message.Code);

            if(golem.Alive && golem.MyDeploymentState == DeploymentState.DeploymentState_Deployed
                && golem.CurrentHealthPercentage < 0.25f){
                SoundManager.PlaySound(SoundConstants.SFX_GOLEM_LOW_HEALTH_00);
            }
            else if (golem.Army == golem.ActiveModel.CurrentActiveArmy){
                SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
            }
            else {
                SoundManager.PlaySound(SoundConstants.SFX_ACTION_TARGET_SELECTED_00);
            }
            message.Consumed = true;
        }
        else if(message.IsConstruct)
        {
            ResetGameBranch(false);

            Construct c = message.Construct;
            if(!c.Alive && c.MyDeploymentState != DeploymentState.DeploymentState_NotDeployed)
            {
                AddChild(
                    Popup.CreateMe(
                        message.Construct.StatModSourceNameLocalize,
                        Localize.Strings.T("Construct is dead"),
                        null,
                        null,
                        Popup.PopupSize.Small,
                        true
                    )
                );
                SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
                message.Consumed = true;
                return;
            }
            GolemInfoCarouselV6 constructInfoCarousel = (GolemInfoCarouselV6)gameScreenBranch.AddChild(GolemInfoCarouselV6.CreateMe());
            constructInfoCarousel.SetData(c, message.Code);

            if(c.Alive && c.MyDeploymentState == DeploymentState.DeploymentState_Deployed
                && c.CurrentHealthPercentage < 0.25f){
                SoundManager.PlaySound(SoundConstants.SFX_GOLEM_LOW_HEALTH_00);
            }
            else if (c.Army == c.ActiveModel.CurrentActiveArmy){
                SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
            }
            else {
                SoundManager.PlaySound(SoundConstants.SFX_ACTION_TARGET_SELECTED_00);
            }
            message.Consumed = true;
        }
        else if(message.IsRegion)
        {
            ResetGameBranch(false);

            var regionInfoCarousel = (RegionInfoCarouselV7)gameScreenBranch.AddChild(RegionInfoCarouselV7.CreateMe());
            regionInfoCarousel.SetData(message.Region);

            SoundManager.PlaySound(SoundConstants.SFX_STYLUS_POSITIVE_TAP_01);
            message.Consumed = true;
        }
        else if(message.IsRelic)
        {

            ResetGameBranch(false);

            Relic r = message.Relic;
            // A relic is shown through the golem that carries it, so the dead check and the
            // carousel both use that golem.
            Golem golem = r.Golem;

            ResetGameBranch(false);

            if(!golem.Alive && golem.MyDeploymentState != DeploymentState.DeploymentState_NotDeployed)
            {
                AddChild(
                    Popup.CreateMe(
                        golem.StatModSourceNameLocalize,
                        Localize.Strings.T("Golem is dead"),
                        null,
                        null,
                        Popup.PopupSize.Small,
                        true
                    )
                );
                SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
                message.Consumed = true;
                return;
            }
            GolemInfoCarouselV6 golemInfoCarousel = (GolemInfoCarouselV6)gameScreenBranch.AddChild(GolemInfoCarouselV6.CreateMe());
            golemInfoCarousel.SetData(golem, message.Code);

            if(golem.Alive && golem.MyDeploymentState == DeploymentState.DeploymentState_Deployed
                && golem.CurrentHealthPercentage < 0.25f){
                SoundManager.PlaySound(SoundConstants.SFX_GOLEM_LOW_HEALTH_00);
            }
            else if (golem.Army == golem.ActiveModel.CurrentActiveArmy){
                SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
            }
            else {
                SoundManager.PlaySound(SoundConstants.SFX_ACTION_TARGET_SELECTED_00);
            }
            message.Consumed = true;
        }
        else
        {
            SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
        }
    }

    /// <summary>
    /// Counts army-out popups that are still open. It goes up when one is shown and down in its OK
    /// handler. The results screen waits for it to reach zero, and reaching zero also triggers the
    /// current army's auto end-turn check.
    /// </summary>
    int numActiveArmyDestroyedPopups = 0;

    /// <summary>
    /// Does nothing while the results screen is a child of the game-screen branch. A switch to the
    /// Active state is only a turn change. Withdrawal is titled as a concession, and elimination or
    /// any other non-active state as destroyed.
    /// </summary>
    private void HandleArmyBattleStateChangeMessage(UIArmyBattleStateChangedMessage armyBattleStateChangeMessage)
    {
        UIModule[] gameScreenChildren = gameScreenBranch.GetChildren();
        for (int i = 0; i < gameScreenChildren.Length; i++) {
            if(gameScreenChildren[i] as EndGameResultsModule != null){
                //don't do anythign if game results are on screen
                return;
            }
        }

        Army army = armyBattleStateChangeMessage.AffectedArmy;

        if (army.BattleState == Army.ArmyBattleState.ArmyBattleState_Active){    
            //just a normal turn change, we don't need a popup
        }
        else {

            string popUpTitle = string.Empty;

            if (army.BattleState == Army.ArmyBattleState.ArmyBattleState_Eliminated){
                popUpTitle = Localize.Strings.T("ARMY {0} DESTROYED!", army.ArmyName);
            }
            else if(army.BattleState == Army.ArmyBattleState.ArmyBattleState_Withdraw)
            {
                popUpTitle = Localize.Strings.T("ARMY {0} CONCEDED!", army.ArmyName);
            }
            else {
                popUpTitle = Localize.Strings.T("ARMY {0} DESTROYED!", army.ArmyName);
            }

            string popUpMessage = Localize.Strings.T("THIS ARMY HAS BEEN REMOVED FROM THE BATTLE FIELD.");
            // The third argument is the OK handler and the fourth, null here, the cancel handler;
            // this is the same order the player-lost popup uses.
            Popup armyDestroyedPopup = Popup.CreateMe(popUpTitle, popUpMessage, delegate() {
                numActiveArmyDestroyedPopups--;

                // if the current army is out of the battle, auto end its turn
                if (numActiveArmyDestroyedPopups == 0) {
                    int currentArmyGUID = gameModel.CurrentArmy;
                    Army _currentArmy = gameModel.GetArmy(currentArmyGUID);

                    if (_currentArmy != null && (_currentArmy.BattleState == Army.ArmyBattleState.ArmyBattleState_Eliminated 
                                                 || _currentArmy.BattleState == Army.ArmyBattleState.ArmyBattleState_Withdraw)) {
                        // Only the server instance starts the end-turn handshake for an eliminated
                        // or withdrawn current army; clients just close the popup.
                        if (Network.isServer) {
                            log.Info("Auto End Turn For Eliminated Player");
                            gameModel.HandshakeEndTurnStart(currentArmyGUID, Network.player.guid);
                        }
                    }
                }
            }, null, Popup.PopupSize.Small, true);

            // The count goes up before the popup is added to the HUD, so its OK handler cannot run
            // before the increment.
            numActiveArmyDestroyedPopups++;

            hudScreenBranch.AddChild(armyDestroyedPopup);
        }
    }

    /// <summary>
    /// Each typed handler runs only if the message matches its type, and the scan handler sees
    /// every message first. Unconsumed messages then go to the base module, and the camera manager
    /// receives every message whether consumed or not.
    /// </summary>
    public override void HandleMessage(UIMessage coreMessage)
    {
        HandleScanMessage(coreMessage);

        ObjectSelectMessage objectSelectMessage = coreMessage as ObjectSelectMessage;
        if(objectSelectMessage != null) HandleObjectSelectMessage(objectSelectMessage);

        ButtonMessage buttonMessage = coreMessage as ButtonMessage;
        if(buttonMessage != null) HandleButtonMessage(buttonMessage);

        ControlCardMessage controlCardMessage = coreMessage as ControlCardMessage;
        if(controlCardMessage != null) HandleControlCardMessage(controlCardMessage);

        UIGestureMessage gestureMessage = coreMessage as UIGestureMessage;
        if(gestureMessage != null && focusCameraModule != null) focusCameraModule.HandleGestureMessage(gestureMessage);

        UIArmyBattleStateChangedMessage armyBattleStateChangeMessage = coreMessage as UIArmyBattleStateChangedMessage;
        if (armyBattleStateChangeMessage != null) HandleArmyBattleStateChangeMessage(armyBattleStateChangeMessage);

        NetworkPlayerLostMessage playerLostMessage = coreMessage as NetworkPlayerLostMessage;
        if (playerLostMessage != null) {
            
            // With more than two entries in the server's player data, the match can continue, so
            // the popup offers to concede the lost player or abandon the game. With two or fewer
            // entries, the only choice is to return to the main menu.
            if(ServerManager.playerData.Count > 2){

                if(BackgroundManager.IsLoading) BackgroundManager.HideLoadingBackground();

                // The lost player's army is looked up by their network id; if none is found, a
                // warning is logged and the game exits.
                Army playerArmy = gameModel.GetArmy(playerLostMessage.PlayerNetworkId);
                if (playerArmy != null) {
                    Popup popup = Popup.CreateMe(Localize.Strings.T("Player Lost"),
                        Localize.Strings.T("Concede Player {0} and continue or Abandon Game?", playerLostMessage.PlayerName),
                        delegate() {
                            // The concession is sent with the local player's guid, as the end-turn
                            // handshake is.
                            gameModel.ArmyConcedes(playerArmy.GUID, Network.player.guid);
                        },
                        delegate() {
                            ExitGame();
                        }, Popup.PopupSize.Small, true);
                    popup.SetOkCancelText(Localize.Strings.T("Concede and Continue"), Localize.Strings.T("Abandon Game"));
                    AddChild(popup);
                }
                else {
                    log.Warn(string.Format("{0} disconnected but their Army could not be found in the game", playerLostMessage.PlayerName));
                    AddChild(Popup.CreateMe(Localize.Strings.T("Player {0} Lost", playerLostMessage.PlayerName),
                                  Localize.Strings.T("Returning to Main Menu"), delegate() {
                                      ExitGame();
                                  }, null, Popup.PopupSize.Small, true));

                }
            }
            else{
                AddChild(Popup.CreateMe(Localize.Strings.T("Player {0} Lost", playerLostMessage.PlayerName),
                                        Localize.Strings.T("Returning to Main Menu"), delegate() {
                                            ExitGame();
                                        }, null, Popup.PopupSize.Small, true));
            }
        }

        //process unconsumed messages
        if(!coreMessage.Consumed) {
            base.HandleMessage(coreMessage);
        }

        if(focusCameraModule != null) {
            // This runs after the base module, so the camera also sees messages that an earlier
            // handler consumed.
            focusCameraModule.HandleMessage(coreMessage);
        }
    }

    /// <summary>
    /// Pools every child of the game-screen branch, turns off the HUD overview if it is on, and
    /// builds a new default carousel. The carousel has four pages in a fixed order: game, army
    /// (bookmarked), scenario and map (bookmarked). An optional extra module is added last.
    /// </summary>
    public void ResetGameBranch(bool showBoard, UIModule addToInfoCarousel = null)
    {
        gameScreenBranch.PoolChildren();

        if (hudScreenBranch.gameSuperViewModule != null && hudScreenBranch.gameSuperViewModule.overviewState == OverViewState.ON){
            hudScreenBranch.gameSuperViewModule.SetOverviewState(OverViewState.OFF);
        }

        defaultInfoCarousel = UIInfoCarousel.CreateMe(false);
        gameScreenBranch.AddChild(defaultInfoCarousel);

        defaultInfoCarousel.AddUIModule(GameOverviewModuleV6.CreateMe());
        defaultInfoCarousel.AddUIModule(ArmyOverviewModuleV7.CreateMe(), ARMY_OVERVIEW_BOOKMARK);
        defaultInfoCarousel.AddUIModule(ScenarioOverviewModuleV7.CreateMe());
        defaultInfoCarousel.AddUIModule(MapOverviewModuleV6.CreateMe(), MAP_OVERVIEW_BOOKMARK);

        if (addToInfoCarousel != null)
        {
            defaultInfoCarousel.AddUIModule(addToInfoCarousel);
        }
    }

    /// <summary>
    /// Subscribed in Init to the model's OnGameComplete event. It runs as a coroutine so that it
    /// can wait for open popups.
    /// </summary>
    public void ShowVictoryScreen(EndGameResult endGameResult)
    {
        StartCoroutine(ShowVictoryScreenRoutine(endGameResult));
    }

    /// <summary>
    /// Waits one frame at a time until no army-out popups are open, then pools both branches, which
    /// also clears the HUD popups. It shows the results with the tracker's game id, or an empty
    /// string without a tracker, and the current round. While the results screen is on the
    /// game-screen branch, later battle-state changes are ignored.
    /// </summary>
    private IEnumerator ShowVictoryScreenRoutine(EndGameResult endGameResult)
    {
        // Wait for popups to be done.
        while (numActiveArmyDestroyedPopups > 0)
        {
            yield return null;
        }

        gameScreenBranch.PoolChildren();
        hudScreenBranch.PoolChildren();

        string gameId = string.Empty;

        // Get GUID
        if (gameModel != null && gameModel.Tracker != null)
        {
            gameId = gameModel.Tracker.gameId.ToString();
        }

        var gameResults = EndGameResultsModule.CreateMe();
        gameScreenBranch.AddChild(gameResults);
        gameResults.SetData(endGameResult, gameId, gameModel.CurrentRound);

    }

    protected override void OnPooled()
    {
        base.OnPooled();
    }
}
