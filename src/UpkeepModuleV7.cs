/*
 * Shows a modal round-start screen for one army and lets a caller wait until player input arrives.
 * SetData re-adds the module to its parent after resetting the game branch, points the camera at
 * the army, fills the labels and banners, and hides the HUD call-to-action widget. Yield polls the
 * unyield flag each frame. HandleMessage sets that flag for object-select, control-card or button
 * messages and consumes them, and Unyield sets it directly. OnPooled unregisters from the focus
 * camera and restores the call-to-action text.
 */
using UnityEngine;
using System.Collections;



using GolemArcana;

/// <summary>
/// Appears at the begining of the prepare stage of each round, displays who's turn it is
/// </summary>
public class UpkeepModuleV7 : UIModule
{
	#region members
	#region serialized fields
	[SerializeField] private UILabel scenarioLabel;
	[SerializeField] private UILabel playerNameLabel;
	[SerializeField] private UILabel nextTurnLabel;
	[SerializeField] private UILabel confirmLabel;
	[SerializeField] private BannerWidgetAnchorV7 l_bannerAnchor;
	[SerializeField] private BannerWidgetAnchorV7 r_bannerAnchor;
	#endregion
	#region state
	private static readonly string 				prefabName = "UIPrefabs/UpkeepModuleV7";
	
	private GameRoot							gameRoot;
	private GameModel							gameModel;
	private FocusCameraManagerV5				focusCamera;
	private Army								army;
	private Scenario							activeScenario;
	private CallToActionWidget					callToActionWidget;
#endregion
	private PlayerInfoWidgetV6 playerInfoBarWidget;
	
	/// <summary>
	/// Flag that YieldRoutine waits on; SetData resets it to false so each showing waits for fresh
	/// input.
	/// </summary>
	private bool unyield = false;
	#endregion

	#region creation
	public static UpkeepModuleV7 CreateMe()
	{
		return UIModule.GetModuleByType<UpkeepModuleV7>(prefabName);
	}
	
	public void SetData(Army army)
	{
		// this modal screen is always visible
		Hidden = false;
		unyield = false;
		
		// reattach the object in the modal position, after the 3d render
		gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
		gameModel = gameRoot.GetGameModel();
		
		// the army is the only thing we need form the game engine to describe the state of the player
		this.army = army;
		
		// attach the camera so it knows where to focus
		focusCamera = gameRoot.FocusCameraManager;
		gameRoot.SetCameraToArmy(this, this.army);
		
		activeScenario = gameModel.activeScenario;
		// The parent is saved before DetachFromParent so the module can be added back to the same
		// parent after ResetGameBranch(true).
		UIModule oldtreeParent = TreeParent;
		
		DetachFromParent();
		if (gameRoot != null)
		{
			gameRoot.ResetGameBranch(true);
		}
		oldtreeParent.AddChild(this);
		
		// setup the table of contents
		scenarioLabel.text = Localize.Strings.T("Round {0}: {1}", 
		                                        gameModel.CurrentRound + 1,
		                                        activeScenario.ScenarioName);
		playerNameLabel.text = string.Format("{0}", army.ArmyName);
		SetNextTurnMessage();
		confirmLabel.text = Localize.Strings.T("Press Confirm to Continue");
		
		// update the playerInfo
		HUDBranch hudBranch = GetGameRootHelper.GetGameRoot(LazySingletonBehavior<UIManager>.Instance.Root).GetHudScreenBranch();
		callToActionWidget = hudBranch.CallToActionWidget;
		callToActionWidget.Hide();
		
		playerInfoBarWidget = hudBranch.PlayerInfoBarWidget;
		playerInfoBarWidget.SetData(army);
		
		// play fanfare
		StartCoroutine(PlayStartTurnSound());
		
		// Each banner anchor creates its widget only on the first SetData; later calls reuse it
		// and only update its data.
		if (!l_bannerAnchor.ObjectCreated)
		{
			l_bannerAnchor.CreateObject();
		}
		l_bannerAnchor.Widget.SetData(army.ArmyMakeup, army.PlayerNumber);
		
		if (!r_bannerAnchor.ObjectCreated)
		{
			r_bannerAnchor.CreateObject();
		}
		r_bannerAnchor.Widget.SetData(army.ArmyMakeup, army.PlayerNumber);
	}
	
	/// <summary>
	/// The deployment text appears only when roundLimit is non-negative and the current active army
	/// still has undeployed units. Otherwise the label shows this army's victory points against the
	/// scenario limit. With roundLimit 3, round 1 gives 2 remaining rounds, round 3 gives the
	/// final-round warning and round 4 says deploying is over.
	/// </summary>
	private void SetNextTurnMessage()
	{
		int currentRound = gameModel.CurrentRound;
		int roundLimit = activeScenario.deploymentRoundLimit;
		
		if (roundLimit >= 0 &&
		    gameModel.CurrentActiveArmy.HasUndeployedUnits())
		{
			string deploymentMessage = string.Empty;
			
			if (currentRound > roundLimit)
			{
				deploymentMessage = Localize.Strings.T("You can no longer deploy Golems.");
			}
			else if (currentRound == roundLimit)
			{
				deploymentMessage = Localize.Strings.T("THIS IS YOUR FINAL ROUND TO DEPLOY GOLEMS!");
			}
			else
			{
				int remainingDeployRounds = roundLimit - currentRound;
				deploymentMessage = Localize.Strings.T("You have {0} rounds to deploy your remaining Golems", remainingDeployRounds);
			}
			
			nextTurnLabel.text = deploymentMessage;
		}
		else
		{
			nextTurnLabel.text = Localize.Strings.T("{0} / {1} Victory Points", 
			                                        army.VictoryPoints, 
			                                        activeScenario.GetVictoryPointLimit(army));
		}
	}

	/// <summary>
	/// Plays the sting at once and ends; the yield break only makes the method an iterator for
	/// StartCoroutine.
	/// </summary>
	private IEnumerator PlayStartTurnSound()
	{
		string soundToPlay = SoundConstants.SFX_TURN_START_STING;

		SoundManager.PlaySound(soundToPlay);

		yield break;
	}
	#endregion
	
	#region lifecycle
	/// <summary>
	/// Restores the select prompt on the call-to-action widget that SetData hid; both null checks
	/// cover a module pooled before SetData ran.
	/// </summary>
	protected override void OnPooled()
	{
		if (focusCamera != null)
		{
			focusCamera.UnregisterModule(this);
		}
		
		if (callToActionWidget != null)
		{
			callToActionWidget.SetData(Localize.Strings.T("Select a Golem, Knight, or Ancient One"),
			                           CallToActionWidget.ActionType.ActionType_Neutral,
			                           CallToActionWidget.IconType.IconType_Tap);
		}

		base.OnPooled();
	}
	#endregion
	
	#region message handling
	/// <summary>
	/// Upkeep doesn't listen to messages, because we consume all of them, as we are stopping the game flow
	/// </summary>
	public override void HandleMessage(UIMessage coreMessage)
	{
		ObjectSelectMessage osm = coreMessage as ObjectSelectMessage;
		if (osm != null)
		{
			unyield = true;
			coreMessage.Consumed = true;
		}
		
		ControlCardMessage controlCardMessage = coreMessage as ControlCardMessage;
		if (controlCardMessage != null)
		{
			unyield = true;
			coreMessage.Consumed = true;
		}
		
		ButtonMessage buttonMessage = coreMessage as ButtonMessage;
		if (buttonMessage != null)
		{
			unyield = true;
			coreMessage.Consumed = true;
		}
		
		// Messages of other types reach the base handler only if they are not already marked
		// consumed.
		if (!coreMessage.Consumed)
		{
			base.HandleMessage(coreMessage);
		}
	}
	#endregion
	
	#region Event wait
	/// <summary>
	/// Returns the started coroutine so a caller can yield on it and resume once unyield is set and
	/// the screen is hidden.
	/// </summary>
	public Coroutine Yield()
	{
		return StartCoroutine(YieldRoutine());
	}

	public IEnumerator YieldRoutine()
	{
		while (!unyield) 
		{
			yield return null;
		}
		
		Hidden = true;
	}
	#endregion

	#region configuration
	protected override void HandleVisibility()
	{
		// Refresh runs only when SetRepresentationActive reports a change while Visible, and the
		// trigger coroutine only on a change with representationOn set.
		bool changed = SetRepresentationActive(Visible);
		
		if (changed && Visible) 
		{
			Refresh();
		}
		
		if (changed && representationOn)
		{
			StartCoroutine(HandleVisibilityTriggers());
		}
	}
	
	private void Refresh()
	{
	}
	
	/// <summary>
	/// Releases a pending Yield without going through HandleMessage.
	/// </summary>
	public void Unyield()
	{
		unyield = true;
	}
	#endregion
}
