/*
 * Runs the pre-game deployment screen, in which each army in turn places its golems on its
 * deployment regions, then starts the game-start triggers and removes itself. CreateMe wires the
 * module to the model, the HUD widgets and a map flood. The host picks the deployment order and
 * relays each step to clients through buffered RPCs. Then SetActiveArmy, YieldForOtherDeployment
 * and SetupDeployment run once per army, and FinishDeploying and WaitForTriggers close the phase.
 * Input is routed through HandleMessage and allowed only while canDeploy is set; the selected
 * golem and region, the undo stack and the valid spawn list are shared by the selection, spawn and
 * flood-drawing methods.
 */
using UnityEngine;
using System.Collections; 
using System.Collections.Generic; 
using GolemArcana; 
// UIModule for which military deploys first 
public class ArmyDeploymentModuleV6 : UIModule
{ 
	[System.NonSerialized] 
	private GameModel gameModel; 
	private GameRoot gameRoot; 

	[System.NonSerialized]
	private Army deployingArmy;

	/// <summary>
	/// Number of armies that have finished deploying on this instance; FinishDeploying compares it
	/// with the length of ArmyOrder to decide when the phase ends.
	/// </summary>
	private int deployedArmyCount;
	/// <summary>
	/// Gate for player input: HandleMessage swallows every non-render message while this is false.
	/// It is set only by SetupDeployment and cleared when waiting for other players or finishing.
	/// </summary>
	private bool canDeploy;
	
	private FocusCameraManagerV5 focusCameraManager; 

	[System.NonSerialized]
	private Golem selectedGolem;
	[System.NonSerialized]
	private Region selectedRegion;
	[System.NonSerialized]
	private DeploymentLocation[] deploymentLocations;
	[System.NonSerialized] 
	List<Region> validSpawnLocations = new List<Region>(); 
	[System.NonSerialized] 
	Stack<Golem> golemSpawnStack = new Stack<Golem>();

	/// <summary>
	/// Region-highlighting overlay borrowed from the active map in CreateMe and handed back to it
	/// in OnPooled.
	/// </summary>
	MapFlood mapFlood;

	// for region label prefab 
	[SerializeField]
	GameObject RegionLabelPrefab;
	[SerializeField]
	GameObject RegionSigilPrefab;
	[SerializeField]
	private GameObject golemDeploymentWidgetPrefab;
	[SerializeField]
	private GameObject armyData;
	/// <summary>
	/// One list widget per golem of the deploying army, rebuilt from scratch by SetActiveArmy.
	/// </summary>
	private List<GolemDeploymentWidgetV6> armyItems = new List<GolemDeploymentWidgetV6>();
	[SerializeField]
	private UIPanel dragPanel;
	[SerializeField]
	private UIGrid listGrid;
	[SerializeField]
	private UIScrollBar scrollBar;
	[SerializeField]
	private UIPanel borderPanel;
	[SerializeField]
	public UIScrollView scrollView;

	[SerializeField] private UISprite undoButton;
	[SerializeField] private UILabel undoLabel;
	[SerializeField] private UISprite doneButton;
	[SerializeField] private UILabel doneLabel;
	[SerializeField]
	private GameObject deploymentPrompt;
	private List<GameObject> playerNameLabels = new List<GameObject>();
	[SerializeField]
	private UILabel playerNameLabel;
	[SerializeField]
	private UILabel armyNameLabel;
	[SerializeField]
	private UILabel promptLabel;

	[SerializeField]
	BannerWidgetAnchorV7 l_bannerWidgetAnchor;
	[SerializeField]
	BannerWidgetAnchorV7 r_bannerWidgetAnchor;
	/// <summary>
	/// Flag numbers already taken by the deploying army's golems, shared with every widget so none
	/// offers a taken number.
	/// </summary>
	private List<int> usedBannerNumbers = new List<int>();

	NetworkView thisNetworkView; 

	private CallToActionWidget callToActionWidget;
	private PlayerInfoWidgetV6 playerInfoBarWidget;

	private Popup waitingPopup;

	/// <summary>
	/// Keeps Initialize to a single run, since SetActiveArmy may call it again when a client
	/// receives the buffered RPC.
	/// </summary>
	private bool initialized;

	/// <summary>
	/// Fetches the module prefab and binds it to the model before Initialize runs. The map flood
	/// must be assigned before SetSpawnFloods, which draws every army's deployment zones with fill
	/// and without an army filter.
	/// </summary>
	public static ArmyDeploymentModuleV6 CreateMe(GameModel model)
	{
		ArmyDeploymentModuleV6 module = GetModuleByType<ArmyDeploymentModuleV6>( "UIPrefabs/ArmyDeploymentModuleV6" );
		module.gameModel = model; 
		module.deployedArmyCount = 0;
		module.canDeploy = false;

		HUDBranch hudBranch = GetGameRootHelper.GetGameRoot( LazySingletonBehavior<UIManager>.Instance.Root ).GetHudScreenBranch();
		module.callToActionWidget = hudBranch.CallToActionWidget;
		module.playerInfoBarWidget = hudBranch.PlayerInfoBarWidget;

		module.mapFlood = model.activeMap.GetMapFlood(); 
		// Layer 0 is Unity's default layer, so the flood is drawn and picked with ordinary scene
		// objects.
		module.mapFlood.gameObject.layer = 0; 
		// set the clickable regions to show they can be clicked! 
		module.SetSpawnFloods();
	
		return module;
	}

	// Use this for initialization

	void Awake()
	{
		// The host allocates a fresh view ID and publishes it under this object's name, and
		// clients look the ID up, so RPCs sent on this view reach the same module on every
		// machine.
		thisNetworkView = networkView; 

		if(Network.isServer) 
		{ 			
			thisNetworkView.viewID = Network.AllocateViewID();
			// for syncing id's network wide... 
			RPCSynchronizer.Instance.SyncNetworkId(name,thisNetworkView.viewID,Network.player.guid); 			
		}
		else
		{
			RPCSynchronizer.Instance.AssignNetworkViewID(gameObject);
		}
		
		// Turns off the game superview's input for as long as the module lives; OnPooled turns it
		// back on.
		GameSuperviewModuleV7.disableInput = true;
	}

	/// <summary>
	/// Only the host chooses the deployment order: tutorials force player order, a "chosen" order
	/// asks the host through a popup with one button per order, and any other scenario uses its
	/// configured order. Clients instead show a waiting popup, which SetActiveArmy removes when the
	/// host activates the first army.
	/// </summary>
	public void Initialize()
	{
		if(initialized)
		{
			return;
		}

		initialized = true;
		Hidden = false;

		// gameRoot has to be set here because SetActiveArmy reads the focus camera manager from
		// it.
		gameRoot = GetGameRootHelper.GetGameRoot(this);

		if(Network.isServer)
		{
			if(gameModel.activeScenario.isTutorial)
			{
				StartCoroutine(ReshuffleDeploymentOrder(DeploymentOrder.DeploymentOrder_PlayerOrder));
			}
			else if(gameModel.activeScenario.deploymentOrder == DeploymentOrder.DeploymentOrder_Chosen)
			{
				ArmyDeploymentOrderPopup choosePopup = ArmyDeploymentOrderPopup.CreateMe(delegate()
				{
					StartReshuffleDeploymentOrder((int)DeploymentOrder.DeploymentOrder_PlayerOrder, Network.player.guid);
				}, delegate()
				{
					StartReshuffleDeploymentOrder((int)DeploymentOrder.DeploymentOrder_Random, Network.player.guid);
				}, 
				delegate()
				{
					StartReshuffleDeploymentOrder((int)DeploymentOrder.DeploymentOrder_ArmyNumber, Network.player.guid);
				}, true);

				AddChild(choosePopup);
			}
			else
			{
				StartReshuffleDeploymentOrder((int)gameModel.activeScenario.deploymentOrder, Network.player.guid);
			}
		}
		else
		{
			waitingPopup = Popup.CreateMe(Localize.Strings.T("PLEASE WAIT"), Localize.Strings.T("WAITING FOR SERVER"), null, null, Popup.PopupSize.Small, true);
			waitingPopup.ClearOKHandler();
			AddChild(waitingPopup);
		}
	}
	/// <summary>
	/// Every RPC in this class follows the same relay pattern. A call carrying
	/// ServerManager.hostPlayer as sender runs locally, and on the server it is also rebroadcast to
	/// other machines with buffering, so late joiners replay it. A call from anyone else is
	/// forwarded to the server, tagged as coming from the host.
	/// </summary>
	[RPC]
	private void StartReshuffleDeploymentOrder(int order, string sendingPlayer)
	{
		DeploymentOrder deploymentOrder = (DeploymentOrder) order;

		if(sendingPlayer == ServerManager.hostPlayer)
		{
			StartCoroutine(ReshuffleDeploymentOrder(deploymentOrder));
			
			if(Network.isServer)
			{
				thisNetworkView.RPC("StartReshuffleDeploymentOrder", RPCMode.OthersBuffered, order, Network.player.guid);
			}
		}
		else
		{
			thisNetworkView.RPC("StartReshuffleDeploymentOrder", RPCMode.Server, order, ServerManager.hostPlayer);
		}
	}

	/// <summary>
	/// The model sets the order asynchronously, so the coroutine polls ArmyOrderSet once per frame
	/// before reading the army at the current deploying index.
	/// </summary>
	public IEnumerator ReshuffleDeploymentOrder(DeploymentOrder newOrder)
	{
		BackgroundManager.ShowLoadingBackground();
		gameModel.SetDeploymentOrder((int)newOrder, Network.player.guid);
		
		while(!gameModel.ArmyOrderSet)
		{
			yield return null;
		}

		Army startingArmy = gameModel.GetArmy(gameModel.ArmyOrder[gameModel.CurrentDeployingArmy]);
		SetActiveArmy(startingArmy.GUID, Network.player.guid);
	}

	/// <summary>
	/// Resets the whole screen for the army with the given GUID. It points the camera at that
	/// army's spawn regions, fills the name labels and banners, rebuilds the golem list and clears
	/// the undo stack. It then waits for input through YieldForOtherDeployment. FinishDeploying
	/// calls it again for each later army.
	/// </summary>
	[RPC]
	public void SetActiveArmy(int army, string sendingPlayer)
	{
		log.Info(string.Format("{3} SetActiveArmy {0} from {1} Is{2}",army.ToString(),sendingPlayer, Network.isServer ? "Server" : "Client", Network.player.guid) );
		if(sendingPlayer == ServerManager.hostPlayer)
		{
			log.Debug("Sender was host");
			if(Network.isServer)
			{
				thisNetworkView.RPC("SetActiveArmy", RPCMode.OthersBuffered, army, Network.player.guid);
			}

			// A client may get this buffered RPC before ever running Initialize, so it initializes
			// here; the waiting popup that creates is pooled just below.
			if(!initialized)
			{
				Initialize();
			}	
			
			if(waitingPopup != null)
			{
				waitingPopup.Pool();
				waitingPopup = null;
			}

			deployingArmy = gameModel.GetArmy(army);
			gameModel.SetCurrentArmy(deployingArmy.GUID);

			focusCameraManager = gameRoot.FocusCameraManager; 
			focusCameraManager.IsOffset(this,true);
			focusCameraManager.ClearPointsOfInterest(this);
		
			List<Region> spawnLocations = gameModel.activeMap.GetAllSpawnLocationsForArmy(deployingArmy); 
			focusCameraManager.AddPointOfInterest(this, spawnLocations.ToArray()); 

			playerNameLabel.text = ServerManager.playerData[deployingArmy.playerId].name;
			armyNameLabel.text = deployingArmy.ArmyName;
	
			promptLabel.text = Localize.Strings.T("DEPLOY YOUR GOLEMS");

			l_bannerWidgetAnchor.Widget.SetData(deployingArmy.ArmyMakeup, deployingArmy.PlayerNumber);
			r_bannerWidgetAnchor.Widget.SetData(deployingArmy.ArmyMakeup, deployingArmy.PlayerNumber);

			// Old widgets are unparented and deactivated before Destroy, because Unity destroys
			// objects only at the end of the frame and the grid would otherwise still lay them
			// out.
			for( int i = 0; i < armyItems.Count; i++ )
			{
				armyItems[i].gameObject.transform.parent = null;
				armyItems[i].gameObject.SetActive(false);
				GameObject.Destroy(armyItems[i].gameObject);
				
			}
			armyItems.Clear();
			// CreateGolemData refills this list with each golem's flag number as the widgets are
			// built, and only after that are the numbers pushed to the widgets.
			usedBannerNumbers.Clear();

			deployingArmy.ForEachGolem(delegate(Golem g) {
				this.CreateGolemData(g); } );

			listGrid.repositionNow = true;

			SetUsuableBannerNumbersForGolemWidgets();

			golemSpawnStack.Clear();

			playerInfoBarWidget.Hide();
			callToActionWidget.Hide();
			
			SetPlayerNameLabels();
			
			deploymentPrompt.SetActive(true);
			armyData.SetActive(false);

			log.Info("Deploying army: " +deployingArmy.ArmyName+", currentDeployingArmy: "+gameModel.CurrentDeployingArmy+", playerid: "+deployingArmy.playerId);
			
			// Only the all-on type hides the loading background here; with the other types the
			// screen moves on without player input.
			if(gameModel.activeScenario.deploymentType == DeploymentType.DeploymentType_AllOn)
			{
				BackgroundManager.HideLoadingBackground();
			}

			log.Info("Starting to yield for input");
			StartCoroutine(YieldForOtherDeployment(true));
		}
		else
		{
			thisNetworkView.RPC("SetActiveArmy", RPCMode.Server, army, ServerManager.hostPlayer);
		}
	}

	private void SetUsuableBannerNumbersForGolemWidgets()
	{
		// go through ALL of the banner widgets and tell them which banner numbers are used (don't use populated array which contains just new stuff)
		foreach (GolemDeploymentWidgetV6 gw in armyItems)
		{
			gw.SetUsedBannerNumbers(usedBannerNumbers);
		}
	}

	/// <summary>
	/// Rebuilds the taken flag numbers from the golems themselves rather than from the widgets,
	/// then pushes them to every widget.
	/// </summary>
	public void UpdateUsedBannerNumbers()
	{
		usedBannerNumbers.Clear();
		deployingArmy.ForEachGolem(delegate(Golem g)
		{	
			usedBannerNumbers.Add(g.FlagNumber);
		});
		
		SetUsuableBannerNumbersForGolemWidgets();
	}

	/// <summary>
	/// Keeps only one widget's banner-number popup open at a time.
	/// </summary>
	public void HideBannerNumberPopups(GolemDeploymentWidgetV6 currentWidget)
	{
		foreach (GolemDeploymentWidgetV6 gw in armyItems)
		{
			if(gw != currentWidget)
			{
				gw.HideBannerNumberPopup();
			}
		}
	}
	/// <summary>
	/// Blocks input, optionally plays a cue and pauses 0.3 seconds, and shows the waiting prompt.
	/// In all-on deployment it then polls every frame until the local player is in phase for the
	/// deploying army. With other deployment types the loop ends at once and setup starts straight
	/// away.
	/// </summary>
	private IEnumerator YieldForOtherDeployment(bool playSound)
	{
		log.Info("YieldForInput");
		canDeploy = false;

		if(playSound) 
		{
			SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00); 
			yield return new WaitForSeconds(0.3f); 
		}

		yield return null;

		callToActionWidget.SetData(Localize.Strings.T("WAITING FOR OTHER PLAYERS..."), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_None);
		
		while(gameModel.activeScenario.deploymentType == DeploymentType.DeploymentType_AllOn && !IControlActiveArmy())
		{
			yield return null;
		}

		log.Info("Calling SetupDeployment");
		SetupDeployment();
	}

	/// <summary>
	/// Automatic deployment places every golem and finishes, all-on waits for the player to place
	/// golems, and all-off finishes at once with nothing placed.
	/// </summary>
	public void SetupDeployment()
	{
		canDeploy = true;

		switch(gameModel.activeScenario.deploymentType)
		{
			case DeploymentType.DeploymentType_Automatic:
			{
				AutoDeploy();
			}
			break;
			case DeploymentType.DeploymentType_AllOn:
			{
				callToActionWidget.Hide();
				ShowDeploymentPrompt(string.Empty, string.Empty, string.Empty);
			}
			break;
			case DeploymentType.DeploymentType_AllOff:
			{
				HandleDone();
			}
			break;
		}
	}

	/// <summary>
	/// Skips golems already deployed and golems whose spawn region has invalid terrain. Each of the
	/// others is spawned through the same selection-and-DoSpawn path a player uses, so each is also
	/// pushed on the undo stack. If golems are left over in all-on mode, HandleDone shows the
	/// undeployed popup again.
	/// </summary>
	private void AutoDeploy()
	{
		deployingArmy.ForEachGolem(delegate(Golem g) {
			if(g.MyDeploymentState == DeploymentState.DeploymentState_Deployed)
			{
				return;
			}
			Region spawnLocation = gameModel.activeMap.GetSpawnLocationForGolem(g);
			log.Info("Golem "+g.ToString()+" spawning at "+spawnLocation.ToString());
			if(spawnLocation.CurrentTerrainType == TerrainType.TerrainType_Invalid)
			{
				log.Warn("Failed to find a region to spawn golem on! " + g.ToString());
				return;
			}
			
			selectedGolem = g;
			selectedRegion = spawnLocation;
			
			DoSpawn();
		} );
		
		ClearSelection();
		HandleDone();
	}

	/// <summary>
	/// The arguments are not read; only the prompt and army list visibility change.
	/// </summary>
	public void ShowDeploymentPrompt(string armyName, string playerName, string promptText)
	{
		deploymentPrompt.SetActive(true);
		armyData.SetActive(false);
	}

	/// <summary>
	/// Only the machine controlling the deploying army swaps the prompt for the golem list.
	/// </summary>
	public void HideDeploymentPrompt()
	{
		if(!IControlActiveArmy())
		{
			return;
		}

		deploymentPrompt.SetActive(false);
		armyData.SetActive(true);
		
		callToActionWidget.SetData(Localize.Strings.T("SELECT A GOLEM TO DEPLOY"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Tap);
	}

	/// <summary>
	/// In all-on mode with golems still unplaced, the player chooses between auto-deploying the
	/// rest or the follow-up warning, and the phase does not advance here. Otherwise the finish is
	/// relayed to all machines.
	/// </summary>
	public void HandleDone()
	{
		log.Info("HandleDone");
		if(gameModel.activeScenario.deploymentType == DeploymentType.DeploymentType_AllOn && deployingArmy.HasUndeployedUnits())
		{
			log.Info("You have un deployed golems!");
			Popup.ShowPopup(this, Localize.Strings.T("You Have Undeployed Golems"),Localize.Strings.T("Do you wish to Auto-Deploy?"),delegate() {
				AutoDeploy();
			}, delegate() {
				WarnUndeployed();
			}, Popup.PopupSize.Small, true);
			return;
		}

		log.Info("Starting FinishDeploying");
		StartFinishDeploying(Network.player.guid);
	}

	private void WarnUndeployed()
	{
		// Confirming ends this army's turn with golems still unplaced; the back button only closes
		// the popup and leaves deployment running.
		AddChild(Popup.CreateMe(Localize.Strings.T("You Have Undeployed Golems"), Localize.Strings.T("Do you wish to continue? Remaining golems will need to be deployed in-game using move actions."),delegate() 
			{ 
				SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
				StartFinishDeploying(Network.player.guid);
				log.Info("Continue anyway clicked");
			},
			delegate() {		
				SoundManager.PlaySound(SoundConstants.SFX_STYLUS_BACK_TAP_00);
				log.Info("lets finish deploying golems clicked");
		 	}, Popup.PopupSize.Small, true));
	}

	[RPC]
	private void StartFinishDeploying(string sendingPlayer)
	{
		if(sendingPlayer == ServerManager.hostPlayer)
		{
			StartCoroutine(FinishDeploying(sendingPlayer));

			if(Network.isServer)
			{
				thisNetworkView.RPC("StartFinishDeploying", RPCMode.OthersBuffered, Network.player.guid);
			}
		}
		else
		{
			thisNetworkView.RPC("StartFinishDeploying", RPCMode.Server, ServerManager.hostPlayer);
		}
	}

	/// <summary>
	/// Records the current deploying index, waits a frame, and asks the model to advance. It then
	/// polls until the index changes, so it never reads the next army before the model has moved
	/// on. Example: with three entries in ArmyOrder, the first finish makes the count 1, below 2,
	/// so the next army is activated; the second makes it 2 and the game-start triggers begin.
	/// </summary>
	public IEnumerator FinishDeploying(string sendingPlayer)
	{
		log.Info("FinishDeploying");
		canDeploy = false;

		int lastArmy = gameModel.CurrentDeployingArmy;

		yield return null;

		gameModel.DeployNextArmy(gameModel.CurrentDeployingArmy, Network.player.guid);
		
		while(lastArmy == gameModel.CurrentDeployingArmy)
		{
			yield return null;
		}

		deployedArmyCount++;
		log.Info("Checkpoint, last army != gameModel.CurrentDeployingArmy: "+deployedArmyCount+" out of "+gameModel.ArmyOrder.Length);

		//because we start at 0, we subtract one
		if(deployedArmyCount >= gameModel.ArmyOrder.Length-1)
		{
			log.Info("Calling Waiting for triggers");
			StartCoroutine(WaitForTriggers(sendingPlayer));
		}
		else
		{
			log.Info("Deploying next army");
			// Each new army starts from the auto-deploy label; DoSpawn switches it to ready once
			// every golem is placed.
			doneLabel.text = Localize.Strings.T("AUTO-DEPLOY");
			Army nextArmy = gameModel.GetArmy(gameModel.ArmyOrder[gameModel.CurrentDeployingArmy]);
			SetActiveArmy(nextArmy.GUID, Network.player.guid);
		}
	}

	/// <summary>
	/// Announces the start of the handshake and waits until it is initialized. It then pops and
	/// runs each game-start trigger, yielding until each invocation completes. It reports the
	/// handshake done and waits until no machine is still waiting, and only then pools the module,
	/// which restores the HUD and input.
	/// </summary>
	public IEnumerator WaitForTriggers(string sendingPlayer)
	{
		yield return null;
		
		log.Info("WaitForTriggers");

		callToActionWidget.SetData(Localize.Strings.T("WAITING FOR OTHER PLAYERS..."), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_None);
		gameModel.HandshakeArmyDeploymentStart(sendingPlayer);
		BackgroundManager.ShowLoadingBackground();
		while(!gameModel.activeHandshake.Initialized)
		{
			yield return null;
		}

		log.Info("Waiting Done, Running triggers");
		
		Stack<ScenarioTrigger> startGameTriggers = gameModel.activeScenario.GetTriggersForEvent(StatusEffectEvent.StatusEffectEvent_OnGameStart, true);
		
		while(startGameTriggers.Count > 0)
		{
			ScenarioTrigger trigger = startGameTriggers.Pop();
			ActionEngine.ActionInvocation startGameInvocation = new ActionEngine.ActionInvocation(gameModel.Environment, trigger);
			yield return startGameInvocation.Run();
		}

		log.Debug("HANDSHAKE COMPLETE");

		gameModel.HandshakeArmyDeploymentDone(Network.player.guid);

		while(gameModel.activeHandshake.isWaiting)
		{
			yield return null;
		}

		Pool();
	}

	/// <summary>
	/// Render updates set both panel depths before anything else, so the list draws at the module's
	/// depth even while input is blocked.
	/// </summary>
	public override void HandleMessage( UIMessage coreMessage )
	{
		UIRenderUpdateMessage renderUIMessage = coreMessage as UIRenderUpdateMessage; 
		if(renderUIMessage != null)
		{
			dragPanel.depth = renderUIMessage.GetModuleDepth();
			borderPanel.depth = renderUIMessage.GetModuleDepth();
		}

		if(!canDeploy)
		{
			// While blocked, every message except render updates is marked consumed before
			// reaching the base class, so input cannot leak to modules beneath.
			coreMessage.Consumed = !(coreMessage is UIRenderUpdateMessage);
			base.HandleMessage(coreMessage);
			return;
		}

		ObjectSelectMessage selectMessage = coreMessage as ObjectSelectMessage;
		if(selectMessage != null)
		{
			if(selectMessage.IsGolem)
			{
				SelectGolem(selectMessage.Golem);
				coreMessage.Consumed = true;
			}
			else if(selectMessage.IsRegion)
			{
				SelectRegion(selectMessage.Region);
				coreMessage.Consumed = true;
			}
		}

		OIDCodeMessage oidMessage = coreMessage as OIDCodeMessage;
		if(!coreMessage.Consumed && oidMessage != null)
		{
			OIDCode code = oidMessage.Code;
			if(code.CodeType == OIDCodeType.OIDCode_Golem)
			{
				// Several golems can share one printed code, so a repeated code scan cycles
				// through those of the deploying army still to be placed.
				List<Golem> matches = gameModel.GetAllGolemsMatchingOID(code.RootCode);
				
				int matchCount = matches.Count;
				
				if(matchCount == 1)
				{
					SelectGolem(matches[0]);
					coreMessage.Consumed = true;
				}
				else if(matchCount > 1)
				{
					List<Golem> validDeploy = new List<Golem>();
					for(int i = 0; i < matches.Count; i ++)
					{
						Golem g = matches[i];
						if(g.MyDeploymentState == DeploymentState.DeploymentState_Deployed ||
							g.Army != deployingArmy)
						{
							continue;
						}
						validDeploy.Add(g);
					}
					// idx starts past the end, so when the selected golem is not in the list the
					// increment falls back to the first entry. Example: with golems A, B and C and
					// B selected, idx goes 1 to 2 and C is chosen; with C selected, idx goes 2 to
					// 3, which wraps to A.
					int idx = validDeploy.Count;
					int firstValid = int.MaxValue;
					for(int i = 0; i < validDeploy.Count; i ++)
					{
						Golem g = validDeploy[i];
						if(i < firstValid)
						{
							firstValid = i;
						}
						if(selectedGolem == null)
						{
							SelectGolem(g);
							coreMessage.Consumed = true;
							idx = -1;
							break;
						}
						
						if(g == selectedGolem)
						{
							idx = i;
						}
					}
					if(idx >= 0 && firstValid < int.MaxValue)
					{
						idx ++;
						if(idx >= validDeploy.Count)
						{
							idx = firstValid;
						}
						
						SelectGolem(validDeploy[idx]);
						coreMessage.Consumed = true;
					}
				}
			}
		}

		// Control-card messages are swallowed so that no card reaches the game during deployment.
		ControlCardMessage cardMessage = coreMessage as ControlCardMessage;
		if(!coreMessage.Consumed && cardMessage != null)
		{
			coreMessage.Consumed = true;
		}

		ButtonMessage buttonMessage = coreMessage as ButtonMessage; 

		// note: the ARMY DEPLOYMENT module is PAUSED
		// therefore, we setup our own interactions with the player
		if(!coreMessage.Consumed && buttonMessage != null)
		{
			if(buttonMessage.ConfirmClicked)
			{
				// Confirm finishes the turn once every golem is placed; otherwise it spawns only
				// when a golem and a valid region are both selected.
				if(!deployingArmy.HasUndeployedUnits())
				{
					SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
					HandleDone();
					coreMessage.Consumed = true;
				}
				else if(selectedGolem != null && selectedRegion != null && IsValidRegion())
				{
					DoSpawn();
					coreMessage.Consumed = true;
				}
				
				HideDeploymentPrompt();
			} 
			else if(buttonMessage.CancelClicked)
			{
				ClearSelection();
				coreMessage.Consumed = true;
			}
			else if(buttonMessage.InfoClicked)
			{
				coreMessage.Consumed = true;
				// armyItems holds only the deploying army's golems, so no army check is needed
				// here. Unlike the code-scan branch, idx starts at -1, so nothing is chosen when
				// the selected golem is not in the list. Otherwise the same wrap-around cycling
				// applies.
				if(deployingArmy.HasUndeployedUnits())
				{
					HideDeploymentPrompt();
					
					List<Golem> validDeploy = new List<Golem>();
					for(int i = 0; i < armyItems.Count; i ++)
					{
						GolemDeploymentWidgetV6 item = armyItems[i];
						Golem g = item.Golem;
						if(g.MyDeploymentState == DeploymentState.DeploymentState_Deployed)
						{
							continue;
						}
						validDeploy.Add(g);
					}
					
					int idx = -1;
					int firstValid = int.MaxValue;
					for(int i = 0; i < validDeploy.Count; i ++)
					{
						Golem g = validDeploy[i];
						if(i < firstValid)
						{
							firstValid = i;
						}
						if(selectedGolem == null)
						{
							SelectGolem(g);
							coreMessage.Consumed = true;
							idx = -1;
							break;
						}
						
						if(g == selectedGolem)
						{
							idx = i;
						}
					}
					if(idx >= 0 && firstValid < int.MaxValue)
					{
						idx ++;
						if(idx >= validDeploy.Count)
						{
							idx = firstValid;
						}
						SelectGolem(validDeploy[idx]);
						coreMessage.Consumed = true;
					}
				}
			}
		}
		if(!coreMessage.Consumed)
		{
			base.HandleMessage(coreMessage);
		}
	}

	/// <summary>
	/// The local position and scale are reset after parenting so the widget keeps its prefab size
	/// inside the grid, and the scroll bar returns to the top as each item is added.
	/// </summary>
	void CreateGolemData(Golem golem)
	{
		GameObject item = Instantiate(golemDeploymentWidgetPrefab) as GameObject;
		item.transform.parent = listGrid.transform;
		item.transform.localPosition = Vector3.zero;
		item.transform.localScale = Vector3.one;

		GolemDeploymentWidgetV6 widget = item.GetComponent<GolemDeploymentWidgetV6>();
		
		armyItems.Add(widget);
		
		widget.SetData(this, golem, deployingArmy.BannerClip);
		usedBannerNumbers.Add(golem.FlagNumber);
		listGrid.repositionNow  = true;

		scrollBar.value = 0f;
	}

	/// <summary>
	/// Rejects golems of other armies and golems already deployed. Otherwise it marks the golem's
	/// widget, scrolls the list to it, and recomputes the valid spawn regions. Those regions drive
	/// the camera, the prompt and the map overlay.
	/// </summary>
	public void SelectGolem(Golem golem)
	{
		if(golem.Army != deployingArmy)
		{
			log.Warn("Cannot spawn golem for opposing army! " + golem.Name);
			return;
		}
		else if(golem.MyDeploymentState == DeploymentState.DeploymentState_Deployed)
		{
			// golems that just got run over or exploded are considered deployed because they loaded back into
			// the world (as dirt) and do not appear in the GolemDeploymentModule list
			log.Warn(golem.Name+" is already spawned!");
			return;
		}
		
		selectedGolem = golem;

		HideDeploymentPrompt();

		for(int i = 0; i < armyItems.Count; i ++)
		{
			GolemDeploymentWidgetV6 widget = armyItems[i];
			widget.SetSelectedStatus(widget.Golem == selectedGolem);
			
			if(widget.Golem == selectedGolem)
			{
				// update deployment card
				SetScrollViewToGolem(widget);
			}
		}

		validSpawnLocations.Clear();
		validSpawnLocations = gameModel.activeMap.GetAllValidSpawnLocationsForGolem(golem);

		focusCameraManager.ClearPointsOfInterest(this);
		focusCameraManager.AddPointOfInterest(this, validSpawnLocations.ToArray());

		callToActionWidget.SetData(Localize.Strings.T("SELECT A DEPLOYMENT REGION FOR {0}", golem.NameLocalize), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Tap);

		UpdateMapFlood(true, true, true);
	}

	/// <summary>
	/// No validity check happens here; UpdateSelectedHighlight reports it, and the confirm button
	/// rechecks it with IsValidRegion.
	/// </summary>
	void SelectRegion(Region region)
	{
		selectedRegion = region;
		
		UpdateSelectedHighlight();
	}

	/// <summary>
	/// Drops both selections, redraws every army's zones with fill, and unmarks every widget.
	/// SelectGolem, DoSpawn and HandleUndo all end with this reset.
	/// </summary>
	void ClearSelection()
	{
		selectedGolem = null;
		selectedRegion = null;
		
		mapFlood.ClearAllRegionFloods();
		mapFlood.ClearArrowPath(null);
		
		scrollView.ResetPosition();
		SetSpawnFloods(true ,false);
		
		for(int i = 0; i < armyItems.Count; i ++)
		{
			GolemDeploymentWidgetV6 widget = armyItems[i];
			widget.SetSelectedStatus(false);
		}
		
		HideDeploymentPrompt();
	}

	/// <summary>
	/// After ResetPosition the list is at the top, so the move is relative to that. The widget's y
	/// position is negated, half the clip height is subtracted and half a cell is added. Example: a
	/// widget at y -200 in a 400-high clip with 100-high cells gives 200 - 200 + 50 = 50.
	/// </summary>
	private void SetScrollViewToGolem(GolemDeploymentWidgetV6 widget)
	{
		scrollView.ResetPosition();
		
		Vector3 offset = widget.transform.localPosition;
		offset.x = 0;
		offset.y = offset.y * - 1 - scrollView.panel.baseClipRegion.w * 0.5f + listGrid.cellHeight * 0.5f;
		offset.z = 0;
		scrollView.MoveRelative(offset);
	}

	/// <summary>
	/// Requires selectedGolem and selectedRegion to be set, and pushes the golem for undo before
	/// the model moves it.
	/// </summary>
	void DoSpawn()
	{
		golemSpawnStack.Push(selectedGolem);
		
		selectedGolem.StartingLocation = selectedRegion;
		
		// Spawning is expressed as the golem's first movement ability targeting the chosen region.
		gameModel.UseAbility(selectedGolem.PID, selectedGolem.GetGolemMovement(0).PID, selectedRegion.PID, 100, false, true, Network.player.guid);
		
		if(gameModel.activeScenario.deploymentType != DeploymentType.DeploymentType_Automatic)
		{
			SoundManager.PlaySound(SoundConstants.SFX_GOLEM_DEPLOYMENT_00);
		}
		
		ClearSelection();

		// if all units are placed, update the prompt
		if(!deployingArmy.HasUndeployedUnits())
		{
			doneLabel.text = Localize.Strings.T("READY");
			callToActionWidget.SetData(Localize.Strings.T("ALL UNITS DEPLOYED! PRESS CONFIRM OR TAP READY TO FINISH"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
		}
	}

	/// <summary>
	/// Reverses the latest spawn by sending the same movement ability with -1 as target. It then
	/// puts the golem back among the army's undeployed participants, hides its model, and shuts
	/// down its passive with the passive flag cleared.
	/// </summary>
	public void HandleUndo()
	{
		if(golemSpawnStack.Count > 0)
		{
			Golem g = golemSpawnStack.Pop();
			gameModel.UseAbility(g.PID, g.GetGolemMovement(0).PID, -1, 100, false, true, Network.player.guid);
			g.StartingLocation = null;
			g.GameRep.gameObject.SetActive(false);
			g.MyDeploymentState = DeploymentState.DeploymentState_Undeployed;
			deployingArmy.AddUndeployedParticipant(g);
			
			GolemUtils.ShutdownPassive(g, null, true);
			g.passiveInitalized = false;

			SoundManager.PlaySound(SoundConstants.SFX_ACTION_FLY_00);
			
			ClearSelection();
		}
	}

	/// <summary>
	/// Sigils are rebuilt from scratch each time, skipping the world army and the local
	/// participant's own army.
	/// </summary>
	void SetPlayerNameLabels()
	{
		while(playerNameLabels.Count > 0)
		{
			GameObject label = playerNameLabels[0];
			playerNameLabels.RemoveAt(0);
			Destroy(label);
		}
		
		for(int i = 0; i < gameModel.Armies.Count; i++)
		{
			Army army = gameModel.Armies[i];
			if(army == gameModel.WorldArmy || army == gameModel.participant.Army)	
			{
				continue;
			}
			SetPlayerNameLabel(army);
		}
	}

	/// <summary>
	/// A sigil is placed 5 units up over the first deployment zone found for the army, and it is
	/// tracked so both this class and OnPooled can destroy it. An army with no zones gets an error
	/// log and no sigil.
	/// </summary>
	void SetPlayerNameLabel(Army army)
	{
		float x = 0f;
		float z = 0f;
		float count = 0f;

		Region firstZone = null;
		List<Region> deploymentZones = gameModel.AllDeploymentZones;
		
		for(int i = 0; i < deploymentZones.Count; i++)
		{
			Region r = deploymentZones[i];
			if(r == null)
			{
				continue;
			}
			if(!r.IsDeploymentZoneForArmy(army.PlayerNumber))
			{
				continue;
			}
			
			if(firstZone == null)
			{
				firstZone = r;
			}
			
			x += r.worldPos.x;
			z += r.worldPos.z;
			count += 1;
		}

		if(firstZone == null)
		{
			log.Error("Army "+army.ArmyName+" has no deployment zones!");
			return;
		}

		GameObject label = Instantiate(RegionSigilPrefab) as GameObject;
		playerNameLabels.Add(label);
		label.layer = 0;


		label.transform.position = new Vector3(firstZone.worldPos.x, 5f, firstZone.worldPos.z);

		MapIcon icon = label.GetComponent<MapIcon>();
		icon.SetData(army);
	}

	/// <summary>
	/// Only validSpawnLocations is read here: each region of the map grid not in it is darkened,
	/// and each valid one is outlined in the deploying army's color.
	/// </summary>
	void UpdateMapFlood(bool forActiveArmyOnly, bool checkValidSpawns,  bool doSpawnOutlines)
	{
		mapFlood.ClearAllRegionFloods();
		mapFlood.ClearArrowPath(null);		


		Color playerColor = deployingArmy.ArmyColor;

		//gotta paint the whole map..
		Region[,] regions = gameModel.activeMap.MapRegions;
		int regionsLong = regions.GetLength(0);
		int regionsTall = regions.GetLength(1);
		for(int i=0; i < regionsLong; i++)
		{
			for(int j=0; j < regionsTall; j++)
			{
				Region region = regions[i,j];
				
				if(!validSpawnLocations.Contains(region))
				{
					mapFlood.SetFloodColor(region, MapFlood.darkenColor, MapFlood.darkenColor);
				}
				else
				{
					List<Region> regionPath = new List<Region>();
					regionPath.Add(region);
					mapFlood.ConstructMovementLinePath(regionPath, playerColor); 
				}
			}
		}
	}

	/// <summary>
	/// Needs both a golem and a region. It redraws only the deploying army's zones, then shows one
	/// of three results: the golem already has a location, the region is not valid (red outline
	/// with a negative sound), or the region is valid (white outline with a confirm prompt).
	/// </summary>
	void UpdateSelectedHighlight()
	{
		if(selectedGolem == null || selectedRegion == null)
		{
			return;
		}
		
		SetSpawnFloods(true, true);
		mapFlood.ClearArrowPath(null);

		if(selectedGolem.CurrentLocation != null)
		{
			callToActionWidget.SetData(Localize.Strings.T("GOLEM ALREADY DEPLOYED"), CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_Tap);
			SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
		}
		else if(!CanMoveTo(selectedRegion))	
		{
			callToActionWidget.SetData(Localize.Strings.T("GOLEM CANNOT DEPLOY HERE"), CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_Tap);
			
			SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
			
			List<Region> path = new List<Region>();
			path.Add(selectedRegion);
			mapFlood.ConstructMovementLinePath(path, Color.red);
		}
		else
		{
			List<Region> path = new List<Region>();
			path.Add(selectedRegion);
			mapFlood.ConstructMovementLinePath(path, Color.white);
			
			callToActionWidget.SetData(Localize.Strings.T("PRESS CONFIRM TO DEPLOY"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
		}
	}

	/// <summary>
	/// Zones whose army bitfield names no army are skipped. A zone for exactly one army uses that
	/// army's color, and a zone shared by several uses white. The fill is drawn at 0.4 alpha and
	/// the outline at full alpha.
	/// </summary>
	void SetSpawnFloods(bool doFill=true, bool forActiveArmyOnly = false)
	{
		List<Region> deploymentZones = gameModel.AllDeploymentZones;
		for(int i = 0; i < deploymentZones.Count; i++)
		{
			Region r = deploymentZones[i];
			if(r == null)
			{
				continue;
			}
			if(forActiveArmyOnly && !r.IsDeploymentZoneForArmy(deployingArmy.PlayerNumber))
			{
				continue;
			}
			
			var armies = new List<Region>();
			armies.Add(r);
			
			int[] applicableArmies = GolemUtils.ConvertFromBitfield(r.DeploymentData.applicableArmyIdx);
			if(applicableArmies.Length < 1)
			{
				continue;
			}
			Color playerColor = Color.white;
			if(applicableArmies.Length == 1)
			{
				Army army = gameModel.GetArmyByIndex(applicableArmies[0]);
				playerColor = army.ArmyColor;
			}
			
			playerColor.a = 0.4f;
			if(doFill)
			{
				mapFlood.SetFloodColor(r, playerColor, playerColor);
			}
			
			playerColor.a = 1f;
			mapFlood.ConstructMovementLinePath(armies, playerColor);
		}
	}


	/// <summary>
	/// True when the model reports the deploying army as in phase on this machine; it gates both
	/// the wait loop and the prompt hiding.
	/// </summary>
	private bool IControlActiveArmy()
	{
		return gameModel.ArmyIsInPhase(deployingArmy);
	}

	private bool IsValidRegion()
	{
		if(selectedRegion == null)
		{
			return false;
		}

		return validSpawnLocations.Contains(selectedRegion);
	}

	/// <summary>
	/// Returns false for an empty list as well as for a region not in it.
	/// </summary>
	private bool CanMoveTo(Region region)
	{
		if(validSpawnLocations.Count > 0 && validSpawnLocations.Contains(region))
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Undoes the module's hold on shared state: it releases the camera, hides the call-to-action
	/// widget, shows the player info bar and destroys the sigils. It hands the flood back to the
	/// map only while the model is still set, and re-enables superview input before base pooling.
	/// </summary>
	protected override void OnPooled()
	{	
		if(focusCameraManager != null)
		{
			focusCameraManager.SetFixedTopDownMap(this, false, false);
			focusCameraManager.UnregisterModule(this);
		}

		if(callToActionWidget != null)
		{
			callToActionWidget.Hide();
		}

		if(playerInfoBarWidget != null)
		{
			playerInfoBarWidget.Show();
		}
		
		// destroy player name labels
		while(playerNameLabels.Count > 0)
		{
			GameObject label = playerNameLabels[0];
			playerNameLabels.RemoveAt(0);
			Destroy(label);
		}

		if(mapFlood != null)
		{
			if(gameModel != null)
			{
				gameModel.activeMap.PoolMapFlood(mapFlood);
				mapFlood = null;
			}
			else
			{
				Debug.LogError("Game Model is NULL can't pull MAP FLOOD!");
			}
		}
		HUDBranch gameModuleBranch = GetGameRootHelper.GetGameRoot( LazySingletonBehavior<UIManager>.Instance.Root ).GetHudScreenBranch();

		gameModuleBranch.OptionsTray.ForceHelpModuleVisible(true);
		GameSuperviewModuleV7.disableInput = false;
		
		base.OnPooled();
	}
}
