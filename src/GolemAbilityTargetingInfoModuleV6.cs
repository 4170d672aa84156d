/*
 * Drives the on-screen flow of one ability use against golem targets. It shows a preview with
 * per-target widgets, lighting and an optional charge path, then runs the die roll and a timed
 * reveal of hits, misses and kills, and finally steps through any charge, push or teleport
 * follow-ups. SetData fills the preview and enters SETUP. From then on, incoming UI messages
 * advance a ResultsStage state machine, and each enter method first runs the exit step of the
 * stage being left. While the stage is locked in, the module swallows input and holds back army
 * battle-state messages for the end, and owners are told of each phase through optional delegate
 * callbacks. OnPooled undoes the lighting, flood, camera and targeting state that SetData set up.
 */
using GolemArcana;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GolemAbilityTargetingInfoModuleV6 : UIModule
{
	private static readonly string prefabName = "UIPrefabs/GolemAbilityTargetingInfoModuleV6";

	[SerializeField]
	private UILabel targetsLabel;

	/// <summary>
	/// Fixed set of per-target widget slots. Targets beyond its length get no widget, and when
	/// there are more targets than slots, Construct targets are skipped entirely.
	/// </summary>
	[SerializeField]
	private GolemTargetingInfoWidgetAnchorV6[] infoAnchors;

	[SerializeField]
	private GameObject dieRollRoot;

	[SerializeField]
	private GameObject dieRollPrefab;

	[SerializeField]
	private UILabel dieRollValueLabel;

	[SerializeField]
	private GameObject impactVFXPrefab;

	[SerializeField]
	private GameObject missVFXPrefab;

	[SerializeField]
	private GameObject deathVFXPrefab;

	[SerializeField]
	private GameObject targetLightingObject;

	[SerializeField]
	private GameObject aoeTargetLightingObject;

	private Golem attacker;

	private Ability ability;

	/// <summary>
	/// Targeting computed before the roll. It drives the widgets, lighting, camera focus and charge
	/// path, and the deep dive opened before the roll.
	/// </summary>
	private TargetingInfo previewTargetInfo;

	private GolemInfoCarouselV6 infoCarousel;

	private bool isCharging;

	private GameRoot gameRoot;

	private GameModel gameModel;

	private MapFlood mapFlood;

	private CallToActionWidget callToActionWidget;

	private FocusCameraManagerV5 focusCamera;

	/// <summary>
	/// Golems moved onto the targeted-lighting layer. ResetLitGolems puts each one back on the
	/// golem layer, so every golem relit must be listed here or it stays lit.
	/// </summary>
	[NonSerialized]
	private List<Golem> litGolems = new List<Golem>();

	private PathResult lastFlood;

	/// <summary>
	/// Outcome of the real roll, taken from a non-dry-run AbilityDoneMessage. It is read by the
	/// reveal coroutine, the results deep dive and HasAfterAffects.
	/// </summary>
	private TargetingInfo resultsTargetInfo;

	private GameObject dieRollObject;

	private GolemChargeResolutionModuleV6 chargeModule;

	private GolemPushModuleV6 pushModule;

	private GolemTeleportModuleV6 teleportModule;

	private GolemAbilityTargetingDeepDiveInfoModuleV6 deepDiveModule;

	/// <summary>
	/// Push evaluations are resolved one at a time. Messages wait here, and ContinuePush opens the
	/// next one after the current push module is confirmed.
	/// </summary>
	private Queue<EvaluatePushMessage> pushMessages = new Queue<EvaluatePushMessage>();

	/// <summary>
	/// When set, the reveal still updates widgets and releases paused deaths, but spawns no impact
	/// or miss effects, floaties or result sounds.
	/// </summary>
	private bool skipVFX;

	/// <summary>
	/// Armies whose battle state changed while the module was locked in, each recorded once.
	/// OnEndComplete redeploys their messages unless the game model reports a valid end-game
	/// solution.
	/// </summary>
	[NonSerialized]
	private List<Army> changedBattleStateArmies = new List<Army>();

	/// <summary>
	/// Targets with a successful hit during the reveal, each listed once.
	/// </summary>
	private List<ICombatParticipant> affectedTargets = new List<ICombatParticipant>();

	private List<StatusEffect> createdStatusEffects = new List<StatusEffect>();

	/// <summary>
	/// Current stage. Checks elsewhere compare stages by the enum's numeric order.
	/// </summary>
	private ResultsStage resultsStage;

	/// <summary>
	/// Optional owner hooks. They fire when a charge, push or teleport evaluation arrives, when END
	/// is reached, and when the die-roll animation finishes; a null hook is simply skipped.
	/// </summary>
	private ChargeDelegate chargeCallback;

	private PushDelegate pushCallback;

	private TeleportDelegate teleportCallback;

	private EndCompleteDelegate endCompleteCallback;

	private DieRollDelegate onDieRoll;

	public ResultsStage GetResultsStage
	{
		get
		{
			return resultsStage;
		}
	}

	public ChargeDelegate OnChargeCallback
	{
		get
		{
			return chargeCallback;
		}
		set
		{
			chargeCallback = value;
		}
	}

	public PushDelegate OnPushCallback
	{
		get
		{
			return pushCallback;
		}
		set
		{
			pushCallback = value;
		}
	}

	public TeleportDelegate OnTeleportCallback
	{
		get
		{
			return teleportCallback;
		}
		set
		{
			teleportCallback = value;
		}
	}

	public EndCompleteDelegate OnEndCompleteCallback
	{
		get
		{
			return endCompleteCallback;
		}
		set
		{
			endCompleteCallback = value;
		}
	}

	public DieRollDelegate OnDieRollCallback
	{
		get
		{
			return onDieRoll;
		}
		set
		{
			onDieRoll = value;
		}
	}

	public static GolemAbilityTargetingInfoModuleV6 CreateMe()
	{
		return GetModuleByType<GolemAbilityTargetingInfoModuleV6>(prefabName);
	}

	/// <summary>
	/// Prepares the preview for one ability use and returns the stage to SETUP. A pooled module can
	/// be given new data, so per-use lists are cleared and any flood held from before is returned
	/// to the map before a new one is taken.
	/// </summary>
	public void SetData(Golem attacker, Ability ability, TargetingInfo previewTargetInfo, GolemInfoCarouselV6 infoCarousel, bool isCharging = false, bool skipVFX = false)
	{
		affectedTargets.Clear();
		createdStatusEffects.Clear();
		this.attacker = attacker;
		this.ability = ability;
		this.previewTargetInfo = previewTargetInfo;
		this.infoCarousel = infoCarousel;
		this.isCharging = isCharging;
		this.skipVFX = skipVFX;
		gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
		gameModel = gameRoot.GetGameModel();
		focusCamera = gameRoot.FocusCameraManager;
		// Camera registrations are keyed by this module, so OnPooled can drop all of them at once
		// through UnregisterModule.
		focusCamera.IsOffset(this, true);
		focusCamera.AddPointOfInterest(this, previewTargetInfo.TargetGolem);
		focusCamera.ForcedZoom(this, FocusCameraV5.DEFAULT_ZOOM);
		targetsLabel.text = Localize.Strings.T("TARGETS");
		callToActionWidget = gameRoot.GetHudScreenBranch().CallToActionWidget;
		if (mapFlood != null)
		{
			gameModel.activeMap.PoolMapFlood(mapFlood);
		}
		mapFlood = gameModel.activeMap.GetMapFlood();
		mapFlood.gameObject.layer = 0;
		UpdateMovementFlood();
		int anchorIndex = 0;
		ResetLitGolems();
		targetLightingObject.SetActive(false);
		aoeTargetLightingObject.SetActive(false);
		// Slots are assigned in target order. For example, with 3 anchors and targets [Construct,
		// A, B, C, D], the count of 5 exceeds 3, so the Construct is skipped, A, B and C fill the
		// slots, and the loop breaks at D. HandleAbilityDoneMessage repeats this rule so widgets
		// and targets stay paired.
		for (int i = 0; i < previewTargetInfo.Targets.Count; i++)
		{
			if (anchorIndex >= infoAnchors.Length)
			{
				break;
			}
			Golem golem = previewTargetInfo.Targets[i].target as Golem;
			if (golem == null)
			{
				continue;
			}
			if (previewTargetInfo.Targets.Count > infoAnchors.Length && golem is Construct)
			{
				continue;
			}
			GolemTargetingInfoWidgetAnchorV6 golemTargetingInfoWidgetAnchorV = infoAnchors[anchorIndex];
			if (!golemTargetingInfoWidgetAnchorV.ObjectCreated)
			{
				golemTargetingInfoWidgetAnchorV.CreateObject();
			}
			golem.GameRep.SetTargeted(previewTargetInfo.Targets[i].ToHit);
			golem.GameRep.SetSelectionState(SelectionState.SelectionState_Targeted);
			golem.GameRep.transform.SetLayerInChildrenOnly(LayerHelper.TargetedGolemLighting);
			litGolems.Add(golem);
			golemTargetingInfoWidgetAnchorV.Widget.SetData(attacker, ability, golem, isCharging);
			anchorIndex++;
		}
		// A single lit golem gets the single-target light parented to its representation, so the
		// light follows it. Several lit golems share the area light, placed under this module at
		// the first lit golem's world position.
		if (litGolems.Count > 1)
		{
			aoeTargetLightingObject.transform.parent = base.transform;
			aoeTargetLightingObject.transform.localRotation = Quaternion.identity;
			aoeTargetLightingObject.transform.localScale = Vector3.one;
			aoeTargetLightingObject.transform.position = litGolems[0].CurrentLocation.worldPos;
			aoeTargetLightingObject.SetActive(true);
		}
		else if (litGolems.Count == 1)
		{
			targetLightingObject.transform.parent = litGolems[0].GameRep.transform;
			targetLightingObject.transform.localRotation = Quaternion.identity;
			targetLightingObject.transform.localScale = Vector3.one;
			targetLightingObject.transform.localPosition = Vector3.zero;
			targetLightingObject.SetActive(true);
		}
		if (infoCarousel != null)
		{
			infoCarousel.ShowGolemAbility(true, ability);
		}
		changedBattleStateArmies.Clear();
		dieRollValueLabel.enabled = false;
		// Entering SETUP runs the exit step of any stage left over from an earlier use. For
		// example, leaving RESULTS_END destroys a lingering die object, and any open deep dive is
		// closed.
		SetupOnEnter();
		HandleVisibility();
	}

	/// <summary>
	/// Puts every lit golem back on the ordinary golem layer before the list is emptied.
	/// </summary>
	private void ResetLitGolems()
	{
		foreach (Golem litGolem in litGolems)
		{
			litGolem.GameRep.transform.SetLayerInChildrenOnly(LayerHelper.Golem);
		}
		litGolems.Clear();
	}

	/// <summary>
	/// Tears down what SetData set up before the base pooling runs.
	/// </summary>
	protected override void OnPooled()
	{
		ResetLitGolems();
		// The single-target light may still hang under a golem's representation, so it is moved
		// back under this module.
		targetLightingObject.transform.parent = base.transform;
		// The flood is returned only when the game model is known. Otherwise it stays referenced
		// and an error is logged.
		if (mapFlood != null)
		{
			if (gameModel != null)
			{
				gameModel.activeMap.PoolMapFlood(mapFlood);
				mapFlood = null;
			}
			else
			{
				Debug.LogError("Game Model is NULL can't pull MAP FLOOD!");
			}
		}
		if (focusCamera != null)
		{
			focusCamera.UnregisterModule(this);
		}
		if (callToActionWidget != null)
		{
			callToActionWidget.Hide();
		}
		// Clears the targeted marker on every previewed golem, including those that got no widget
		// slot.
		if (previewTargetInfo != null)
		{
			for (int i = 0; i < previewTargetInfo.Targets.Count; i++)
			{
				if (previewTargetInfo.Targets[i].target is Golem)
				{
					Golem golem = previewTargetInfo.Targets[i].target as Golem;
					golem.GameRep.ClearTargeted();
				}
			}
		}
		if (deepDiveModule != null)
		{
			deepDiveModule.Pool();
			deepDiveModule = null;
		}
		if (infoCarousel != null)
		{
			infoCarousel.ShowGolemInfo(true);
		}
		base.OnPooled();
	}

	/// <summary>
	/// Restores the carousel's golem info view while asleep, without the rest of the pooling
	/// cleanup.
	/// </summary>
	public override void OnSleep()
	{
		if (infoCarousel != null)
		{
			infoCarousel.ShowGolemInfo(true);
		}
	}

	/// <summary>
	/// Refresh runs only on the transition to visible. The flood shows while the module is visible
	/// and hidden during AFTER_EFFECTS and END.
	/// </summary>
	protected override void HandleVisibility()
	{
		bool changed = SetRepresentationActive(Visible);
		if (changed && Visible)
		{
			Refresh();
		}
		if (mapFlood != null)
		{
			if (Visible && resultsStage != ResultsStage.AFTER_EFFECTS && resultsStage != ResultsStage.END)
			{
				mapFlood.gameObject.SetActive(true);
			}
			else
			{
				mapFlood.gameObject.SetActive(false);
			}
		}
		if (changed && representationOn)
		{
			StartCoroutine(HandleVisibilityTriggers());
		}
	}

	/// <summary>
	/// Routes each message by type. Golem selection is always blocked. Button, selection and
	/// gesture input is filtered by stage, by lock state and by whether the attacker is
	/// controllable here, and engine-flow messages drive the state machine.
	/// </summary>
	public override void HandleMessage(UIMessage coreMessage)
	{
		UIBlockGolemSelectionMessage uIBlockGolemSelectionMessage = coreMessage as UIBlockGolemSelectionMessage;
		if (uIBlockGolemSelectionMessage != null)
		{
			log.Info("Not allowing you to select a golem!");
			coreMessage.Consumed = true;
			return;
		}
		UIArmyBattleStateChangedMessage uIArmyBattleStateChangedMessage = coreMessage as UIArmyBattleStateChangedMessage;
		// While locked in, the first battle-state change for each army is held back. A repeat for
		// the same army is left unconsumed and is not passed to the base handler.
		if (uIArmyBattleStateChangedMessage != null && LockedInModule())
		{
			if (!changedBattleStateArmies.Contains(uIArmyBattleStateChangedMessage.AffectedArmy))
			{
				changedBattleStateArmies.Add(uIArmyBattleStateChangedMessage.AffectedArmy);
				coreMessage.Consumed = true;
			}
		}
		else
		{
			ButtonMessage buttonMessage = coreMessage as ButtonMessage;
			// Whoever controls the attacker can toggle the deep dive before the roll with preview
			// info, or after the reveal with results info. Confirm after the reveal broadcasts UI
			// done, and during AFTER_EFFECTS every button is swallowed.
			if (buttonMessage != null)
			{
				if (gameModel.CanControl(attacker))
				{
					if (resultsStage == ResultsStage.SETUP || resultsStage == ResultsStage.TARGETING)
					{
						if (buttonMessage.DeepDiveClicked)
						{
							if (deepDiveModule == null)
							{
								deepDiveModule = GolemAbilityTargetingDeepDiveInfoModuleV6.CreateMe();
								gameRoot.GetHudScreenBranch().AddChild(deepDiveModule);
								deepDiveModule.transform.position = Vector3.zero;
								deepDiveModule.SetData(attacker, ability, previewTargetInfo, isCharging);
								SoundManager.PlaySound(SoundConstants.SFX_POPUP_00);
							}
							else
							{
								deepDiveModule.Pool();
								deepDiveModule = null;
								SoundManager.PlaySound(SoundConstants.SFX_STYLUS_BACK_TAP_00);
							}
							coreMessage.Consumed = true;
							return;
						}
					}
					else if (resultsStage == ResultsStage.RESULTS_END || resultsStage == ResultsStage.END)
					{
						if (buttonMessage.ConfirmClicked)
						{
							// Confirm does not return. The same message still gets the deep-dive
							// and cancel checks, and can reach the base handler already marked
							// consumed.
							gameModel.BroadcastUIDone(base.name);
							coreMessage.Consumed = true;
						}
						if (buttonMessage.DeepDiveClicked)
						{
							if (deepDiveModule == null)
							{
								deepDiveModule = GolemAbilityTargetingDeepDiveInfoModuleV6.CreateMe();
								gameRoot.GetHudScreenBranch().AddChild(deepDiveModule);
								deepDiveModule.transform.position = Vector3.zero;
								deepDiveModule.SetData(attacker, ability, resultsTargetInfo, isCharging);
								SoundManager.PlaySound(SoundConstants.SFX_POPUP_00);
							}
							else
							{
								deepDiveModule.Pool();
								deepDiveModule = null;
								SoundManager.PlaySound(SoundConstants.SFX_STYLUS_BACK_TAP_00);
							}
							coreMessage.Consumed = true;
							return;
						}
						if (buttonMessage.CancelClicked || buttonMessage.InfoClicked)
						{
							coreMessage.Consumed = true;
							return;
						}
					}
					else if (resultsStage == ResultsStage.AFTER_EFFECTS)
					{
						coreMessage.Consumed = true;
						return;
					}
				}
				// For every player, whether controlling or not, all buttons are swallowed while
				// hits are being revealed.
				if (resultsStage == ResultsStage.RESULTS)
				{
					coreMessage.Consumed = true;
					return;
				}
				// Any remaining cancel, info or confirm press is swallowed while locked in, for
				// example during DIEROLL.
				if (LockedInModule() && !coreMessage.Consumed && (buttonMessage.CancelClicked || buttonMessage.InfoClicked || buttonMessage.ConfirmClicked))
				{
					buttonMessage.Consumed = true;
					return;
				}
				base.HandleMessage(coreMessage);
			}
			else
			{
				ObjectSelectMessage objectSelectMessage = coreMessage as ObjectSelectMessage;
				if (objectSelectMessage != null)
				{
					// While locked in, selections are swallowed. Once the roll is past and the
					// module is unlocked (RESULTS_END with nothing to resolve, or END), selecting
					// something controllable here or a region finishes this UI and leaves the
					// message unconsumed; any other selection is swallowed. Before the roll
					// nothing is done.
					if (!LockedInModule())
					{
						bool beforeRoll = resultsStage <= ResultsStage.TARGETING;
						if (!beforeRoll)
						{
							bool canControl = gameModel.CanControl(objectSelectMessage.Target);
							bool isRegion = objectSelectMessage.IsRegion;
							if (canControl || isRegion)
							{
								gameModel.BroadcastUIDone(base.name);
							}
							else
							{
								coreMessage.Consumed = true;
							}
						}
					}
					else
					{
						coreMessage.Consumed = true;
					}
				}
				else
				{
					UIGestureMessage uIGestureMessage = coreMessage as UIGestureMessage;
					if (uIGestureMessage != null)
					{
						// Swipes and drags are swallowed from DIEROLL through END, except during
						// AFTER_EFFECTS. Before the roll they pass through.
						if ((uIGestureMessage.IsSwipe || uIGestureMessage.IsDrag) && resultsStage != ResultsStage.AFTER_EFFECTS && (resultsStage >= ResultsStage.RESULTS_END || LockedInModule()))
						{
							coreMessage.Consumed = true;
						}
					}
					else
					{
						AbilityDoneMessage abilityDoneMessage = coreMessage as AbilityDoneMessage;
						if (abilityDoneMessage != null)
						{
							HandleAbilityDoneMessage(abilityDoneMessage);
						}
						else
						{
							UIDoneMessage uIDoneMessage = coreMessage as UIDoneMessage;
							if (uIDoneMessage != null)
							{
								HandleUIDoneMessage(uIDoneMessage);
							}
							else
							{
								EvaluateChargeMessage evaluateChargeMessage = coreMessage as EvaluateChargeMessage;
								if (evaluateChargeMessage != null)
								{
									HandleEvaluateChargeMessage(evaluateChargeMessage);
								}
								else
								{
									EvaluatePushMessage evaluatePushMessage = coreMessage as EvaluatePushMessage;
									if (evaluatePushMessage != null)
									{
										HandleEvaluatePushMessage(evaluatePushMessage);
									}
									else
									{
										EvaluateTeleportMessage evaluateTeleportMessage = coreMessage as EvaluateTeleportMessage;
										if (evaluateTeleportMessage != null)
										{
											HandleEvaluateTeleportMessage(evaluateTeleportMessage);
										}
										else
										{
											RollDiceMessage rollDiceMessage = coreMessage as RollDiceMessage;
											if (rollDiceMessage != null)
											{
												// Starting the die roll does not consume the
												// message, so the base handler still sees it.
												DieRollOnEnter(rollDiceMessage.PrimaryDieRoll);
												base.HandleMessage(coreMessage);
											}
											else
											{
												base.HandleMessage(coreMessage);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// A dry run in SETUP fills the widgets with preview odds and moves to TARGETING; a dry run in
	/// any other stage is ignored. A real result is accepted from SETUP, TARGETING or DIEROLL.
	/// Without a target golem the result is dropped and the stage stays put. Otherwise the reveal
	/// starts, and the message is left unconsumed only when the ability's owner is a Relic.
	/// </summary>
	private void HandleAbilityDoneMessage(AbilityDoneMessage message)
	{
		if (resultsStage == ResultsStage.SETUP && message.IsDryRun)
		{
			if (previewTargetInfo != null)
			{
				int anchorIndex = 0;
				for (int i = 0; i < previewTargetInfo.Targets.Count; i++)
				{
					if (anchorIndex >= infoAnchors.Length)
					{
						break;
					}
					Golem golem = previewTargetInfo.Targets[i].target as Golem;
					if (golem == null || (previewTargetInfo.Targets.Count > infoAnchors.Length && golem is Construct))
					{
						continue;
					}
					GolemTargetingInfoWidgetAnchorV6 golemTargetingInfoWidgetAnchorV = infoAnchors[anchorIndex];
					golemTargetingInfoWidgetAnchorV.Widget.SetTargetingInfo(previewTargetInfo, previewTargetInfo.Targets[i]);
					anchorIndex++;
				}
			}
			resultsStage = ResultsStage.TARGETING;
		}
		else if ((resultsStage == ResultsStage.SETUP || resultsStage == ResultsStage.TARGETING || resultsStage == ResultsStage.DIEROLL) && !message.IsDryRun)
		{
			resultsTargetInfo = message.TargetInfo;
			if (resultsTargetInfo.TargetGolem != null)
			{
				ResultsOnEnter();
				message.Consumed = !(message.TargetInfo.ActiveAbility.Owner is Relic);
			}
			else
			{
				resultsTargetInfo = null;
			}
		}
	}

	/// <summary>
	/// Each UI done advances the follow-up chain one step. From RESULTS_END it enters
	/// AFTER_EFFECTS, and the server finishes charge actions. In AFTER_EFFECTS, a done closes the
	/// open charge module, with the server then finishing push actions, or closes the open push
	/// module and starts the next queued push; with neither open, it ends the flow.
	/// </summary>
	public void HandleUIDoneMessage(UIDoneMessage message)
	{
		if (resultsStage == ResultsStage.RESULTS_END)
		{
			AfterEffectsOnEnter();
			if (Network.isServer)
			{
				gameModel.FinishChargeActions(Network.player.guid);
			}
			message.Consumed = true;
		}
		else if (resultsStage == ResultsStage.AFTER_EFFECTS)
		{
			if (chargeModule != null)
			{
				chargeModule.Pool();
				chargeModule = null;
				if (Network.isServer)
				{
					gameModel.FinishPushActions(Network.player.guid);
				}
				message.Consumed = true;
			}
			else if (pushModule != null)
			{
				pushModule.Pool();
				pushModule = null;
				ContinuePush();
				message.Consumed = true;
			}
			else
			{
				EndOnEnter();
				message.Consumed = true;
			}
		}
	}

	/// <summary>
	/// Notifies the owner, then shows a charge resolution module as a child of this one.
	/// </summary>
	public void HandleEvaluateChargeMessage(EvaluateChargeMessage message)
	{
		OnCharge();
		chargeModule = GolemChargeResolutionModuleV6.CreateMe();
		AddChild(chargeModule);
		chargeModule.SetData(message.Ability, message.ChargeData, message.IsAttackerOwner);
		message.Consumed = true;
	}

	/// <summary>
	/// Only starts a push module when none is open. Otherwise the message waits in the queue until
	/// the current module's UI done.
	/// </summary>
	public void HandleEvaluatePushMessage(EvaluatePushMessage message)
	{
		OnPush();
		pushMessages.Enqueue(message);
		if (pushModule == null)
		{
			ContinuePush();
		}
		message.Consumed = true;
	}

	/// <summary>
	/// Notifies the owner, then shows a teleport module as a child of this one.
	/// </summary>
	public void HandleEvaluateTeleportMessage(EvaluateTeleportMessage message)
	{
		OnTeleport();
		teleportModule = GolemTeleportModuleV6.CreateMe();
		AddChild(teleportModule);
		teleportModule.SetData(message.Ability, message.Target, message.RegionCover, message.IsAttackerOwner);
		message.Consumed = true;
	}

	public void AbilityIsConfirmed()
	{
	}

	/// <summary>
	/// Dequeues until a living target is found, skipping dead ones by recursion. With a queue
	/// [dead, alive], the first call discards the dead entry and opens a module for the alive one.
	/// An empty queue ends the flow through EndOnEnter.
	/// </summary>
	private void ContinuePush()
	{
		if (pushMessages.Count > 0)
		{
			EvaluatePushMessage evaluatePushMessage = pushMessages.Dequeue();
			if (evaluatePushMessage.Target.Alive)
			{
				pushModule = GolemPushModuleV6.CreateMe();
				AddChild(pushModule);
				pushModule.SetData(evaluatePushMessage.Ability, evaluatePushMessage.Attacker, evaluatePushMessage.Target, evaluatePushMessage.MovementType, evaluatePushMessage.Distance, evaluatePushMessage.PushBehavior, evaluatePushMessage.IsAttackerOwner, evaluatePushMessage.DirectedRegion, evaluatePushMessage.ValidRegions);
			}
			else
			{
				ContinuePush();
			}
			if (gameModel.CanControl(attacker) && callToActionWidget != null)
			{
				callToActionWidget.SetData(Localize.Strings.T("CONFIRM TO RESOLVE DISPLACEMENT"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
			}
		}
		else
		{
			EndOnEnter();
		}
	}

	/// <summary>
	/// Redraws the charge path and refocuses the camera on the primary target. The continue prompt
	/// shows at END only for whoever controls the attacker; for anyone else the prompt is hidden.
	/// </summary>
	private void Refresh()
	{
		if (mapFlood != null)
		{
			mapFlood.ClearArrowPath(null);
			mapFlood.ClearAllRegionFloods();
			UpdateMovementFlood();
		}
		if (focusCamera != null)
		{
			focusCamera.ClearPointsOfInterest(this);
			focusCamera.AddPointOfInterest(this, previewTargetInfo.TargetGolem);
		}
		if (gameModel.CanControl(attacker))
		{
			if (callToActionWidget != null && resultsStage == ResultsStage.END)
			{
				callToActionWidget.SetData(Localize.Strings.T("CONFIRM TO CONTINUE"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
			}
		}
		else if (callToActionWidget != null)
		{
			callToActionWidget.Hide();
		}
	}

	/// <summary>
	/// Locked from DIEROLL through AFTER_EFFECTS, except at RESULTS_END with nothing to resolve.
	/// For example, RESULTS_END with push data gives true, RESULTS_END with none gives false, and
	/// TARGETING gives false.
	/// </summary>
	public bool LockedInModule()
	{
		bool finished = resultsStage == ResultsStage.RESULTS_END && !HasAfterAffects();
		finished = finished || resultsStage == ResultsStage.END;
		bool beforeRoll = resultsStage < ResultsStage.DIEROLL;
		return !finished && !beforeRoll;
	}

	/// <summary>
	/// Before RESULTS_END it logs a warning and returns false. From then on it looks for charge
	/// data or non-empty push or teleport lists, and null results count as none.
	/// </summary>
	public bool HasAfterAffects()
	{
		if (resultsStage >= ResultsStage.RESULTS_END)
		{
			if (resultsTargetInfo != null)
			{
				return resultsTargetInfo.chargeData != null || (resultsTargetInfo.pushData != null && resultsTargetInfo.pushData.Count > 0) || (resultsTargetInfo.teleportData != null && resultsTargetInfo.teleportData.Count > 0);
			}
		}
		else
		{
			log.Warn("Not sure if we even have the after affects evaluated before this point!");
		}
		return false;
	}

	/// <summary>
	/// Only a charge draws a path: the old arrow is cleared, then a path is requested from the
	/// attacker to the primary target's region.
	/// </summary>
	private void UpdateMovementFlood()
	{
		if (isCharging)
		{
			mapFlood.ClearArrowPath(null);
			UpdateMovementPath(previewTargetInfo.TargetGolem.CurrentLocation);
		}
	}

	private void UpdateMovementPath(Region region)
	{
		// Uses the attacker's first movement entry, and the result comes back through
		// PathComplete.
		GolemMovement golemMovement = attacker.GetGolemMovement(0);
		gameModel.activeMap.FindPath(PathComplete, attacker, golemMovement.MoveType, 1, 0, attacker.MoveIsDiagonal(golemMovement.MoveType), region, true);
	}

	private void PathComplete(PathResult path)
	{
		// A result that arrives when no flood is held is dropped. The region list is copied before
		// being handed to the flood.
		if (!(mapFlood == null))
		{
			List<Region> regionList = new List<Region>(path.regionList);
			mapFlood.ConstructMovementLinePath(regionList, Color.white);
		}
	}

	/// <summary>
	/// Runs the exit step of the stage being left, then closes any deep dive, so every stage change
	/// drops it. NONE and TARGETING have no exit step.
	/// </summary>
	private void OnExit()
	{
		switch (resultsStage)
		{
		case ResultsStage.SETUP:
			SetupOnExit();
			break;
		case ResultsStage.DIEROLL:
			DieRollOnExit();
			break;
		case ResultsStage.RESULTS:
			ResultsOnExit();
			break;
		case ResultsStage.RESULTS_END:
			ResultsEndOnExit();
			break;
		case ResultsStage.AFTER_EFFECTS:
			AfterEffectsOnExit();
			break;
		case ResultsStage.END:
			EndOnExit();
			break;
		}
		if (deepDiveModule != null)
		{
			deepDiveModule.Pool();
			deepDiveModule = null;
		}
	}

	private void SetupOnEnter()
	{
		OnExit();
		resultsStage = ResultsStage.SETUP;
	}

	private void SetupOnExit()
	{
	}

	private void DieRollOnEnter(int primaryDieRoll)
	{
		OnExit();
		resultsStage = ResultsStage.DIEROLL;
		StartCoroutine(DieRollCoroutine(primaryDieRoll));
	}

	/// <summary>
	/// Sets up the die display, waits, fades the value in, then notifies the owner.
	/// </summary>
	private IEnumerator DieRollCoroutine(int primaryDieRoll)
	{
		int dieRoll = primaryDieRoll;
		// A roll of 100 is shown as 00. Other values are padded to two digits, so 7 shows as 07.
		if (dieRoll == 100)
		{
			dieRoll = 0;
		}
		dieRollValueLabel.text = dieRoll.ToString("00");
		SoundManager.PlaySound(SoundConstants.SFX_DIE_ROLL_00);
		dieRollObject = UnityEngine.Object.Instantiate(dieRollPrefab) as GameObject;
		dieRollObject.transform.parent = dieRollRoot.transform;
		dieRollObject.transform.localPosition = Vector3.zero;
		dieRollObject.transform.localScale = Vector3.one;
		// The 0.5 s wait plus the 1 s hold means about 1.5 s pass before the die-roll callback
		// fires.
		yield return new WaitForSeconds(0.5f);
		dieRollValueLabel.enabled = true;
		dieRollValueLabel.alpha = 0f;
		TweenAlpha.Begin(dieRollValueLabel.gameObject, 0.2f, 1f);
		yield return new WaitForSeconds(1f);
		OnDieRoll();
	}

	private void DieRollOnExit()
	{
	}

	private void ResultsOnEnter()
	{
		OnExit();
		resultsStage = ResultsStage.RESULTS;
		StartCoroutine("ResultsCoroutine");
	}

	/// <summary>
	/// Deaths of killed golems are paused first, so each stays on the board until its own result is
	/// revealed, and is released right after. Each shown target waits 1 s, so three shown targets
	/// take about three seconds before RESULTS_END.
	/// </summary>
	private IEnumerator ResultsCoroutine()
	{
		for (int i = 0; i < resultsTargetInfo.Targets.Count; i++)
		{
			TargetingInfo.TargetInfo tinfo = resultsTargetInfo.Targets[i];
			if (tinfo.Killed)
			{
				Golem target = tinfo.target as Golem;
				if (target != null)
				{
					target.PauseDeath = true;
				}
			}
		}
		int infoCount = 0;
		for (int i = 0; i < resultsTargetInfo.Targets.Count; i++)
		{
			bool found = false;
			// Prefers the slot whose widget already shows this target, as assigned during the
			// preview.
			for (int k = 0; k < infoAnchors.Length; k++)
			{
				if (resultsTargetInfo.Targets[i].target == infoAnchors[k].Widget.Target)
				{
					TargetingInfo.TargetInfo tinfo = resultsTargetInfo.Targets[i];
					Golem target = tinfo.target as Golem;
					GolemTargetingInfoWidgetAnchorV6 infoAnchor = infoAnchors[k];
					if (!infoAnchor.ObjectCreated)
					{
						infoAnchor.CreateObject();
					}
					infoAnchor.Widget.SetToResults(resultsTargetInfo, tinfo);
					infoCount++;
					if (tinfo.success.Value && !affectedTargets.Contains(tinfo.target))
					{
						affectedTargets.Add(tinfo.target);
					}
					if (!skipVFX)
					{
						if (tinfo.success.Value)
						{
							GameObject prefab = UnityEngine.Object.Instantiate(impactVFXPrefab) as GameObject;
							prefab.transform.parent = target.GameRep.thisTransform;
							prefab.transform.localPosition = Vector3.zero;
							prefab.transform.localScale = Vector3.one;
							// On doubles the floatie is chosen in order: super crit first, then
							// lucky, else a plain crit.
							if (Rules.RolledDoubles(resultsTargetInfo.ActiveAbility.Owner, tinfo.target, resultsTargetInfo.primaryDieRoll))
							{
								if (Rules.CheckRolledSuperCriticalHit(tinfo.target, resultsTargetInfo.primaryDieRoll))
								{
									target.GameRep.ShowFloatie(Localize.Strings.T("SUPER CRIT!"), Constants.WHITE_COLOR);
								}
								else if (Rules.CheckRolledLucky(resultsTargetInfo.ActiveAbility.Owner, tinfo.target, resultsTargetInfo.primaryDieRoll, tinfo.cachedToHit))
								{
									target.GameRep.ShowFloatie(Localize.Strings.T("LUCKY!"), Constants.WHITE_COLOR);
								}
								else
								{
									target.GameRep.ShowFloatie(Localize.Strings.T("CRIT!"), Constants.WHITE_COLOR);
								}
							}
							PlayHitResultSound(ability.Owner, tinfo.target, resultsTargetInfo.primaryDieRoll, tinfo.cachedToHit);
						}
						else
						{
							GameObject prefab2 = UnityEngine.Object.Instantiate(missVFXPrefab) as GameObject;
							prefab2.transform.parent = target.GameRep.thisTransform;
							prefab2.transform.localPosition = Vector3.zero;
							prefab2.transform.localScale = Vector3.one;
							target.GameRep.ShowFloatie(Localize.Strings.T("MISSED!"), Constants.WHITE_COLOR);
							PlayMissResultSound();
						}
					}
					if (tinfo.Killed)
					{
						target.PauseDeath = false;
					}
					yield return new WaitForSeconds(1f);
					found = true;
					break;
				}
			}
			if (!found)
			{
				// Once every anchor is used, remaining unmatched targets get no widget, and their
				// held deaths are released.
				if (infoCount >= infoAnchors.Length)
				{
					Golem skippedGolem = resultsTargetInfo.Targets[i].target as Golem;
					if (resultsTargetInfo.Targets[i].Killed && skippedGolem != null)
					{
						skippedGolem.PauseDeath = false;
					}
					continue;
				}
				// A target with no matching widget takes the slot at index infoCount. It shows
				// impact and hit sound on success, but no floatie, and nothing on a miss.
				TargetingInfo.TargetInfo tinfo = resultsTargetInfo.Targets[i];
				Golem target = tinfo.target as Golem;
				if (tinfo.success.Value && !affectedTargets.Contains(tinfo.target))
				{
					affectedTargets.Add(tinfo.target);
				}
				GolemTargetingInfoWidgetAnchorV6 infoAnchor = infoAnchors[infoCount];
				if (!infoAnchor.ObjectCreated)
				{
					infoAnchor.CreateObject();
				}
				infoAnchor.Widget.SetToResults(resultsTargetInfo, tinfo);
				infoCount++;
				if (!skipVFX && tinfo.success.Value)
				{
					GameObject prefab3 = UnityEngine.Object.Instantiate(impactVFXPrefab) as GameObject;
					prefab3.transform.parent = target.GameRep.thisTransform;
					prefab3.transform.localPosition = Vector3.zero;
					prefab3.transform.localScale = Vector3.one;
					PlayHitResultSound(ability.Owner, tinfo.target, resultsTargetInfo.primaryDieRoll, tinfo.cachedToHit);
				}
				if (tinfo.Killed && target != null)
				{
					target.PauseDeath = false;
				}
				yield return new WaitForSeconds(1f);
			}
		}
		ResultsEndOnEnter();
	}

	private void ResultsOnExit()
	{
	}

	/// <summary>
	/// Only whoever controls the attacker gets a prompt: resolve displacement when follow-ups
	/// exist, otherwise continue.
	/// </summary>
	private void ResultsEndOnEnter()
	{
		OnExit();
		resultsStage = ResultsStage.RESULTS_END;
		if (gameModel.CanControl(attacker) && callToActionWidget != null)
		{
			if (HasAfterAffects())
			{
				callToActionWidget.SetData(Localize.Strings.T("CONFIRM TO RESOLVE DISPLACEMENT"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
			}
			else
			{
				callToActionWidget.SetData(Localize.Strings.T("CONFIRM TO CONTINUE"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
			}
		}
	}

	/// <summary>
	/// Removes the die and its value when the reveal stage is left, whether by moving into
	/// AFTER_EFFECTS or by a reused module resetting.
	/// </summary>
	private void ResultsEndOnExit()
	{
		if (dieRollObject != null)
		{
			dieRollObject.SetActive(false);
			UnityEngine.Object.Destroy(dieRollObject);
			dieRollObject = null;
		}
		dieRollValueLabel.enabled = false;
	}

	private void AfterEffectsOnEnter()
	{
		OnExit();
		resultsStage = ResultsStage.AFTER_EFFECTS;
	}

	private void AfterEffectsOnExit()
	{
	}

	/// <summary>
	/// Sets END before notifying, so the callback and Refresh see the final stage.
	/// </summary>
	private void EndOnEnter()
	{
		OnExit();
		resultsStage = ResultsStage.END;
		OnEndComplete();
	}

	private void EndOnExit()
	{
	}

	/// <summary>
	/// A critical hit takes precedence over lucky, and anything else plays the plain hit sound.
	/// </summary>
	private void PlayHitResultSound(ICombatParticipant attacker, ICombatParticipant target, int dieRoll, int rollTarget)
	{
		string sFX_DIE_ROLL_HIT_ = SoundConstants.SFX_DIE_ROLL_HIT_00;
		if (Rules.CheckCriticalHit(attacker, target, dieRoll, rollTarget))
		{
			sFX_DIE_ROLL_HIT_ = SoundConstants.SFX_DIE_ROLL_CRIT_00;
		}
		else if (Rules.CheckRolledLucky(attacker, target, dieRoll, rollTarget))
		{
			sFX_DIE_ROLL_HIT_ = SoundConstants.SFX_DIE_ROLL_LUCKY_00;
		}
		else
		{
			sFX_DIE_ROLL_HIT_ = SoundConstants.SFX_DIE_ROLL_HIT_00;
		}
		SoundManager.PlaySound(sFX_DIE_ROLL_HIT_);
	}

	private void PlayMissResultSound()
	{
		string sFX_DIE_ROLL_MISS_ = SoundConstants.SFX_DIE_ROLL_MISS_00;
		SoundManager.PlaySound(sFX_DIE_ROLL_MISS_);
	}

	private void OnCharge()
	{
		if (chargeCallback != null)
		{
			chargeCallback();
		}
	}

	private void OnPush()
	{
		if (pushCallback != null)
		{
			pushCallback();
		}
	}

	private void OnTeleport()
	{
		if (teleportCallback != null)
		{
			teleportCallback();
		}
	}

	/// <summary>
	/// EndOnExit runs only after a registered callback. Held army messages are redeployed only when
	/// no valid end-game solution exists. The victory check then runs as a coroutine on the game
	/// model rather than on this module.
	/// </summary>
	private void OnEndComplete()
	{
		if (endCompleteCallback != null)
		{
			endCompleteCallback();
			EndOnExit();
		}
		if (!gameModel.HasValidEndGameSolution())
		{
			for (int i = 0; i < changedBattleStateArmies.Count; i++)
			{
				LazySingletonBehavior<UIManager>.Instance.DeployMessage(new UIArmyBattleStateChangedMessage(changedBattleStateArmies[i]));
			}
		}
		gameModel.StartCoroutine(gameModel.AttemptOnVictoryEndRoutine(false));
	}

	private void OnDieRoll()
	{
		if (onDieRoll != null)
		{
			onDieRoll();
		}
	}

	/// <summary>
	/// Order matters. For example, resultsStage &lt;= TARGETING covers NONE, SETUP and TARGETING,
	/// and &gt;= RESULTS_END covers the last three stages.
	/// </summary>
	public enum ResultsStage
	{
		NONE = 0,
		SETUP = 1,
		TARGETING = 2,
		DIEROLL = 3,
		RESULTS = 4,
		RESULTS_END = 5,
		AFTER_EFFECTS = 6,
		END = 7
	}

	public delegate void ChargeDelegate();

	public delegate void PushDelegate();

	public delegate void TeleportDelegate();

	public delegate void EndCompleteDelegate();

	public delegate void DieRollDelegate();
}
