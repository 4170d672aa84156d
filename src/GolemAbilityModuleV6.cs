/*
 * Drives the on-screen panel for one golem ability. SetData wires up the ability widget, the focus
 * camera and a map flood borrowed from the active map. For a golem the player controls and an
 * active ability, it also creates a targeting module and installs this class's callbacks on it.
 * Each visibility change to shown runs a dry run and Refresh, which resets the camera, rebuilds
 * the movement and ability floods and picks the call-to-action prompt. A valid tap pushes a
 * preview TargetingInfo, may open a targeting info module and asks for confirmation; the
 * punch-through callback then reaches OnConfirm. OnPooled and OnSleep release the preview and
 * child modules.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using CielaSpike;
using GolemArcana;

public class GolemAbilityModuleV6 : UIModule
{
    /// <summary>
    /// The widget object behind this anchor is created in SetData the first time it is needed and
    /// reused on later calls.
    /// </summary>
    [SerializeField]
    private GolemAbilityWidgetAnchorV6 abilityAnchor;
    [SerializeField]
    private UILabel abilityLabel;
    [SerializeField]
    private GameObject specialRoot;
    [SerializeField]
    private UILabel specialLabel;
    [SerializeField]
    private UILabel descriptionLabel;

	private Golem golem = null;
    private Ability ability;
    private int abilityIndex;
    /// <summary>
    /// When true, SetData builds no targeting module and deep dive clicks are handed to the base
    /// class, so the panel only displays the ability.
    /// </summary>
    private bool isPassive = false;

	private GameRoot gameRoot;
	private GameModel gameModel;
    /// <summary>
    /// Taken from activeMap in SetData and handed back with PoolMapFlood, either before a new one
    /// is taken or in OnPooled; null while none is held.
    /// </summary>
    private MapFlood mapFlood = null;
    private CallToActionWidget callToActionWidget = null;
    private FocusCameraManagerV5 focusCamera = null;
    /// <summary>
    /// Regions the golem can reach for a charge. It is set to null at the start of
    /// UpdateMovementFlood and stays null until the path search reports back or an empty result is
    /// stored.
    /// </summary>
    private PathResult movementFlood = null;

    private AbilityTargetingModuleV6 targetingModule = null;
    /// <summary>
    /// The TargetingInfo this module has pushed into the game model as a preview.
    /// SetPreviewTargeting clears it before pushing a new one, so this module has at most one
    /// preview there.
    /// </summary>
    private TargetingInfo previewTargetInfo = null;
    private GolemAbilityTargetingInfoModuleV6 targetingInfoModule = null;
    private GolemInfoCarouselV6 infoCarousel = null;

    /// <summary>
    /// These three flags are set one at a time by the targeting info module's charge, push and
    /// teleport callbacks and cleared by Refresh. While any of them is set, HandleVisibility still
    /// toggles the map flood even when Hidden is true.
    /// </summary>
    private bool inCharge = false;
    private bool inPush = false;
    private bool inTeleport = false;

    private GolemAbilityDeepDiveInfoModuleV6 deepDiveModule = null;

    private string TargetingInfoBookmark()
    {
        return "targetingInfo";
    }

    private static readonly string prefabName = "UIPrefabs/GolemAbilityModuleV6";

	/// <summary>
	/// SetData supplies the golem, ability, camera, flood and prompt widget that the other methods
	/// read, so it is expected to follow this call.
	/// </summary>
	public static GolemAbilityModuleV6 CreateMe()
	{
        return UIModule.GetModuleByType<GolemAbilityModuleV6>(prefabName);
	}

    /// <summary>
    /// Can be called again on the same instance; the flood held from an earlier call is returned to
    /// the map before a new one is taken.
    /// </summary>
    public void SetData(Golem golem, Ability ability, GolemInfoCarouselV6 infoCarousel, bool isPassive = false)
    {
        this.golem = golem;
        this.ability = ability;
        this.abilityIndex = ability.Index;
        this.infoCarousel = infoCarousel;
        this.isPassive = isPassive;

        gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
        gameModel = gameRoot.GetGameModel();
        focusCamera = gameRoot.FocusCameraManager;
        focusCamera.IsOffset(this, true);
        // Only a deployed golem becomes a camera point of interest here; Refresh adds the golem
        // again whenever it is alive.
        if (golem.MyDeploymentState == DeploymentState.DeploymentState_Deployed)
        {
            focusCamera.AddPointOfInterest(this, golem);
        }

        abilityLabel.text = Localize.Strings.T("ABILITY");
        specialLabel.text = Localize.Strings.T("SPECIAL");
        
        if (!abilityAnchor.ObjectCreated)
        {
            abilityAnchor.CreateObject();
        }
        abilityAnchor.Widget.SetData(ability, isPassive, true);
        callToActionWidget = gameRoot.GetHudScreenBranch().CallToActionWidget;

        // Grab a Map flood, in case we need one.
        if (mapFlood != null)
        {
            // Handing back the old flood first keeps a repeated SetData from holding two floods at
            // once.
            gameModel.activeMap.PoolMapFlood(mapFlood);
        }

        mapFlood = gameModel.activeMap.GetMapFlood();
        int uiLayerNum = 0;
        mapFlood.gameObject.layer = uiLayerNum;
        // This runs before the targeting module is created, so CanAfford here takes its
        // non-charging branch and uses only the rules status.
        UpdateMovementFlood();

		// Grab Targeting module if possible
        if (gameModel.CanControl(golem) && !isPassive)
        {
            // Without this module, Refresh sets no prompt for an active ability and no tap
            // callbacks exist.
            targetingModule = AbilityTargetingModuleV6.CreateMe();
            targetingModule.SetData(ability);
            AddChild(targetingModule);
            // The callbacks are installed right after the child is added, so every tap result is
            // routed back into this module.
            SetupTargetingCallbacks();
        }

        if (ability.IsSpecial)
        {
            specialRoot.gameObject.SetActive(true);
            descriptionLabel.text = ability.StatModSourceDescriptionLocalize;
        }
        else
        {
            specialRoot.gameObject.SetActive(false);
        }
        // Applies the current visibility at once, which can run the dry run and Refresh before
        // SetData returns.
        HandleVisibility();
    }

    /// <summary>
    /// The preview is cleared while gameModel is still set. Then the flood goes back to the map,
    /// the camera registration is dropped, the prompt is hidden and both child modules are pooled,
    /// all before the base class runs.
    /// </summary>
    protected override void OnPooled()
    {
        ClearPreviewTargeting();

        if (mapFlood != null)
        {
            if (gameModel != null)
            {
                gameModel.activeMap.PoolMapFlood(mapFlood);
                mapFlood = null;
            }
            else
            {
                // If gameModel was never set, the flood is kept and only an error is logged.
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

        if (targetingInfoModule != null)
        {
            targetingInfoModule.Pool();
            targetingInfoModule = null;
        }

        if (deepDiveModule != null)
        {
            deepDiveModule.Pool();
            deepDiveModule = null;
        }

        base.OnPooled();
    }

    /// <summary>
    /// Unlike OnPooled, this keeps the map flood and the camera registration. It resets Hidden so
    /// the panel is not left hidden by an unfinished targeting info step.
    /// </summary>
    public override void OnSleep()
    {
        // If we go to sleep, just pool the module then.
        if (targetingInfoModule != null)
        {
            targetingInfoModule.Pool();
            targetingInfoModule = null;
        }

        if (deepDiveModule != null)
        {
            deepDiveModule.Pool();
            deepDiveModule = null;
        }

        ClearPreviewTargeting();
        Hidden = false;
    }

    protected override void HandleVisibility()
    {
        // The dry run and Refresh run only when this returns true while Visible. When it returns
        // true while not Visible, an open deep dive panel is pooled instead.
        bool newVis = SetRepresentationActive(Visible);
        if (newVis)
        {
            if (Visible)
            {
                DummyDryRun();
                Refresh();
            }
            else
            {
                if (deepDiveModule != null)
                {
                    deepDiveModule.Pool();
                    deepDiveModule = null;
                }
            }
        }

        // While Hidden, the flood's active state is left as it is unless a charge, push or
        // teleport flag is set.
        if ((!Hidden || (inCharge || inPush || inTeleport)) && mapFlood != null)
        {
            mapFlood.gameObject.SetActive(Visible);
        }

        // The visibility-trigger coroutine starts only when SetRepresentationActive returned true
        // and the representation is on.
        if (newVis && representationOn)
        {
            StartCoroutine(HandleVisibilityTriggers());
        }
    }

    /// <summary>
    /// A deep dive click toggles the deep dive panel. The first click creates it under the HUD at
    /// the world origin, and the next click pools it. Each such click is marked consumed, so the
    /// base class never sees it; passive modules pass every message to the base class.
    /// </summary>
    public override void HandleMessage(UIMessage coreMessage)
    {
        ButtonMessage msg = coreMessage as ButtonMessage;
        if ((msg != null) && (msg.DeepDiveClicked) && !isPassive)
        {
            if(deepDiveModule == null)
            {
                deepDiveModule = GolemAbilityDeepDiveInfoModuleV6.CreateMe();
                gameRoot.GetHudScreenBranch().AddChild(deepDiveModule);
                deepDiveModule.transform.position = Vector3.zero;
                deepDiveModule.SetData(golem,ability);
                SoundManager.PlaySound(SoundConstants.SFX_POPUP_00);
            }
            else
            {
                deepDiveModule.Pool();
                deepDiveModule = null;
                SoundManager.PlaySound(SoundConstants.SFX_STYLUS_BACK_TAP_00);
            }
            coreMessage.Consumed = true;
        }
        else
        {
            base.HandleMessage(coreMessage);
        }
    }

    #region Refresh Events
    /// <summary>
    /// Uses the ability against the dummy target with the default success roll, passing the same
    /// two flags that SetPreviewTargeting passes. It is skipped for golem passives and for golems
    /// the player cannot control.
    /// </summary>
    private void DummyDryRun()
    {
        // let's not dry run if bad things
        if (gameModel == null || golem == null || ability == null)
        {
            return;
        }

        if (gameModel.CanControl(golem) && ability.type != AbilityType.AbilityType_GolemPassive)
        {

            gameModel.UseAbility(golem.PID, ability.PID, Rules.TARGET_DUMMY_ID, Rules.DEFAULT_DIE_ROLL_SUCCESS, true, false, Network.player.guid);
        }
    }

    // whenever we get activated after being in the deep dive module.  Refresh
    // everything
    private void Refresh()
    {
        // let's not dry run if bad things
        if (gameModel == null || golem == null || ability == null)
        {
            return;
        }

        // Clearing the charge, push and teleport flags lets HandleVisibility return to its normal
        // flood handling after a targeting info step.
        inCharge = false;
        inPush = false;
        inTeleport = false;

        if (focusCamera != null && golem.Alive)
        {
            // The golem becomes the only point of interest. AbilityFloodComplete later sets a
            // tile-distance zoom once the lit regions are known.
            focusCamera.ForcedZoom(this, -1f);
            focusCamera.ClearPointsOfInterest(this);
		    focusCamera.AddPointOfInterest(this, golem);
        }

        if (mapFlood != null)
        {
            // Arrow paths and region floods are cleared before UpdateMovementFlood, which removes
            // any red marker left by ShowInvalidTargetRegions.
            mapFlood.ClearArrowPath();
            mapFlood.ClearAllRegionFloods();
            UpdateMovementFlood();
        }

        if (gameModel.CanControl(golem))
        {
            if (isPassive)
            {
                if (callToActionWidget != null)
                {
                    callToActionWidget.Hide();
                }
            }
            else if (targetingModule != null)
            {
                // The ability is handed to the targeting module again before GetTargetState is
                // read to pick the prompt.
                targetingModule.SetData(ability);
                if (callToActionWidget != null)
                {
                    if (CanAfford())
                    {
                        // The prompt text follows the target state; any other state hides the
                        // prompt.
                        switch (targetingModule.GetTargetState)
                        {
                            case AbilityTargetingModuleV6.TargetState.REGION:
                                callToActionWidget.SetData(Localize.Strings.T("TAP REGION"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Tap);
                                break;
                            case AbilityTargetingModuleV6.TargetState.SINGLE_GOLEM:
                                callToActionWidget.SetData(Localize.Strings.T("TAP GOLEM"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Tap);
                                break;
                            case AbilityTargetingModuleV6.TargetState.REGION_AND_GOLEMS:
                                callToActionWidget.SetData(Localize.Strings.T("TAP REGION OR GOLEM"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Tap);
                                break;
                            default:
                                // probably don't have a valid target, so no CTA.
                                callToActionWidget.Hide();
                                break;
                        }
                    }
                    else
                    {
                        // Only the first failing reason is shown, checked in the order AP, HP,
                        // mana, then uses. For example, a status with both NOT_ENOUGH_HP and
                        // NOT_ENOUGH_MANA shows the HP message.
                        string msg = Localize.Strings.T("CANNOT AFFORD");
                        Rules.AbilityUseStatus status = Rules.GetAbilityUseStatus(ability);
                        if ((status & Rules.AbilityUseStatus.NOT_ENOUGH_AP) > 0)
                        {
                            msg = Localize.Strings.T("CANNOT AFFORD: NOT ENOUGH AP");
                        }
                        else if ((status & Rules.AbilityUseStatus.NOT_ENOUGH_HP) > 0)
                        {
                            msg = Localize.Strings.T("CANNOT AFFORD: NOT ENOUGH HP");
                        }
                        else if ((status & Rules.AbilityUseStatus.NOT_ENOUGH_MANA) > 0)
                        {
                            msg = Localize.Strings.T("CANNOT AFFORD: NOT ENOUGH MANA");
                        }
                        else if ((status & Rules.AbilityUseStatus.NOT_ENOUGH_USES_LEFT) > 0)
                        {
                            // With UsesPerRound.Current at 3 the message names three uses per
                            // round, 1 gives the once-per-round text, and 0 or less reports the
                            // ability as shut down.
                            int usesPerRound = ability.UsesPerRound.Current;
                            if (usesPerRound > 1)
                            {
                                msg = Localize.Strings.T("CAN ONLY USE {0} TIMES PER ROUND", usesPerRound);
                            }
                            else if (usesPerRound < 1)
                            {
                                msg = Localize.Strings.T("ABILITY IS SHUT DOWN, CANNOT USE");
                            }
                            else
                            {
                                msg = Localize.Strings.T("CAN ONLY USE ONCE PER ROUND");
                            }
                        }

                        callToActionWidget.SetData(msg, CallToActionWidget.ActionType.ActionType_Negative);
                    }
                }
            }
        }
        else if (callToActionWidget != null)
        {
            callToActionWidget.Hide();
        }
        // Each Refresh that passes the null check ends by pushing a preview with no target. This
        // first removes the previous preview and calls FinishDryRun.
        SetPreviewTargeting(null);
    }
    #endregion

    #region SetupTargetingCallbacks

    /// <summary>
    /// The callbacks read and replace this module's fields, such as targetingInfoModule, Hidden and
    /// the three flags. They use gameRoot, mapFlood, focusCamera and callToActionWidget as set by
    /// SetData.
    /// </summary>
    private void SetupTargetingCallbacks()
    {
        targetingModule.OnValidTargetSelectedCallback = (target) =>
        {
        
            // An unaffordable tap cancels targeting; a charging tap also shows the not-enough-AP
            // prompt first.
            if (!CanAfford())
            {
                if (targetingModule.IsCharging)
                {
                    callToActionWidget.SetData(Localize.Strings.T("CANNOT CHARGE: NOT ENOUGH AP"), CallToActionWidget.ActionType.ActionType_Negative);
                }
                targetingModule.OnCancel();
                return;
            }

            // order matters a lot here.  This checks to see if the player tapped a
            // charge tile, but not on anything that it can charge into.  We want
            // to flip currentTarget back to first.
            if (targetingModule.IsCharging && movementFlood != null && !movementFlood.regionList.Contains(target.CurrentLocation)
                && targetingModule.OnOutOfRangeCallback != null)
            {
                // could be a cancel since we are outside of charge range
                targetingModule.OnCancel();
                // The cancel runs first, then the tapped region is reported through the
                // out-of-range callback, so the tap ends with a red marker and an OUT OF RANGE or
                // TOO CLOSE prompt.
                targetingModule.OnOutOfRangeCallback(target.CurrentLocation);
                return;
            }

			// Update the camera
			focusCamera.ClearPointsOfInterest(this);
			focusCamera.AddPointOfInterest(this, target.CurrentLocation);

            // remove tile
            mapFlood.ClearArrowPath();
            Cost cost;
            if (targetingModule.IsCharging)
            {
                // A charge is priced from the golem's location to the target's location; any other
                // use takes the ability's own cost.
                cost = Rules.CalculateChargeCost(golem, ability, golem.CurrentLocation, target.CurrentLocation);
            }
            else
            {
                cost = ability.CalculateCost();
            }

            // The confirm prompt shows one cost, the first nonzero of AP, HP and mana in that
            // order. With AP 0, HP 2 and mana 5 it shows 2 HP; with all three at zero it shows 0
            // and an empty icon.
            int confirmValue = 0;
            string confirmIcon = string.Empty;

            if (cost.apCost.Current > 0)
            {
                confirmValue = cost.apCost.Current;
                confirmIcon = Localize.Strings.T("AP");
            }
            else if (cost.hpCost.Current > 0)
            {
                confirmValue = cost.hpCost.Current;
                confirmIcon = Localize.Strings.T("HP");
            }
            else if (cost.manaCost.Current > 0)
            {
                confirmValue = cost.manaCost.Current;
                confirmIcon = Localize.Strings.T("MANA");
            }
            // This has to run before the check below: it fills previewTargetInfo, whose
            // TargetGolem decides whether an info module is built.
            SetPreviewTargeting(target);

            // for various reasons, we want to nuke the targetingInfoModule now and rebuilt it. 
            if (targetingInfoModule != null)
            {
                targetingInfoModule.Pool();
                targetingInfoModule = null;
            }

            // Only a golem target gets an info module, and Hidden stays true while it is open.
            if (previewTargetInfo.TargetGolem != null)
            {
                targetingInfoModule = GolemAbilityTargetingInfoModuleV6.CreateMe();
                targetingInfoModule.SetData(golem, ability, previewTargetInfo, infoCarousel, targetingModule.IsCharging);
                AddChild(targetingInfoModule);

                Hidden = true;
                
                targetingInfoModule.OnChargeCallback = delegate()
                {
                    inCharge = true;
                    inPush = false;
                    inTeleport = false;
                };

                targetingInfoModule.OnPushCallback = delegate()
                {
                    inCharge = false;
                    inPush = true;
                    inTeleport = false;
                };

                targetingInfoModule.OnTeleportCallback = delegate()
                {
                    inCharge = false;
                    inPush = false;
                    inTeleport = true;
                };

                targetingInfoModule.OnEndCompleteCallback = delegate()
                {
                    // After the result plays out, a living golem gets the panel back: Hidden is
                    // cleared, Refresh runs, the info module is pooled and the carousel is
                    // refreshed. If the golem died, the whole carousel is pooled instead.
                    if (golem.Alive)
                    {
                        Hidden = false;
                        Refresh();
                        targetingInfoModule.Pool();
                        targetingInfoModule = null;
                        infoCarousel.RefreshStatusTicker();
                        // reset to 0
                        infoCarousel.InfoCarousel.JumpToIndex(0);
                    }
                    else // we just died
                    {
                        infoCarousel.Pool();
                    }
                };

                targetingInfoModule.OnDieRollCallback = delegate()
                {
                    // Tells the targeting module that the die roll has finished.
                    targetingModule.DieRollDone = true;
                };
            }


            // The three values fill the format, for example cost 2, icon AP, then the upper-case
            // ability name.
            callToActionWidget.SetData(Localize.Strings.T("CONFIRM {0} {1} {2}", confirmValue, confirmIcon,
                                                           AbilityName()),
                                            CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
        };

        targetingModule.OnValidTargetPunchThroughCallback = (useManualDieRoll) =>
        {
            // Forwards the targeting module's manual-roll choice to OnConfirm.
            OnConfirm(useManualDieRoll);
        };

        targetingModule.OnGenericCantTargetCallback = (target, code) =>
        {
            // A dead golem that is not undeployed only gets a popup with its name. A friendly
            // golem otherwise opens in the first info carousel found under the UI manager,
            // together with the code. Everything else, including a friendly golem when no carousel
            // exists, falls through to a red CANNOT TARGET.
            if (target.ParticipantType == ParticipantType.ParticipantType_Golem)
            {
                Golem targetGolem = target as Golem;
                if (!targetGolem.Alive && targetGolem.MyDeploymentState != DeploymentState.DeploymentState_Undeployed)
                {
                    gameRoot.AddChild(Popup.CreateMe(targetGolem.StatModSourceNameLocalize, Localize.Strings.T("Golem is dead")));
                    return;
                }
                // friendly target;
                if(GolemUtils.CheckAffiliation(AbilityTargetAffiliationType.AbilityTargetAffiliationType_Friendly,golem.Army,targetGolem.Army))
                {
					GolemInfoCarouselV6 carousel = (GolemInfoCarouselV6)	LazySingletonBehavior<UIManager>.Instance.GetFirstChild<GolemInfoCarouselV6>();
                    if(carousel != null)
                    {
                        carousel.SetData(target as Golem,code);
                        return;
                    };
                }
            }

            if (targetingInfoModule != null)
            {
                Hidden = false;
                Refresh();
                targetingInfoModule.Pool();
                targetingInfoModule = null;
            }

            // failure
            Region regionToTarget = target.CurrentLocation;
            string msg = Localize.Strings.T("CANNOT TARGET");
            ShowInvalidTargetRegions(regionToTarget, msg);
        };

        targetingModule.OnOutOfRangeCallback = (location) =>
        {
            string msg = Localize.Strings.T("OUT OF RANGE");
            if (ability.CurrentAbilityKeyword == AbilityKeyword.AbilityKeyword_Ranged
                && location == golem.CurrentLocation)
            {
                // For a ranged ability, tapping the golem's own region reports TOO CLOSE rather
                // than OUT OF RANGE.
                msg = Localize.Strings.T("TOO CLOSE");
            }
            ShowInvalidTargetRegions(location, msg);
        };

        targetingModule.OnEmptyRegionCallback = (location) =>
        {
            string msg = Localize.Strings.T("EMPTY REGION");
            ShowInvalidTargetRegions(location, msg);
        };

        targetingModule.OnMountainTargetedCallback= (location) =>
        {
            // The region type is formatted in before localizing, so the lookup key contains the
            // type text.
            string msg = Localize.Strings.T(string.Format("CANNOT TARGET {0}", RegionInfoModuleV7.TypeString(location)));
            ShowInvalidTargetRegions(location, msg);
        };

        targetingModule.OnLOSBlockedCallback = (location, blockingRegion) =>
        {
            string msg = Localize.Strings.T("LINE OF SIGHT BLOCKED");
            // The red marker goes on the blocking region, not on the region that was tapped.
            ShowInvalidTargetRegions(blockingRegion, msg);
        };
    }

    /// <summary>
    /// Points the camera at the region, draws a one-region red path there and closes any open info
    /// module through Refresh. The negative prompt is set after that Refresh, so it replaces
    /// whatever prompt Refresh chose.
    /// </summary>
    private void ShowInvalidTargetRegions(Region location, string failureMessage)
    {
        // Update the camera
		focusCamera.ClearPointsOfInterest(this);
		focusCamera.AddPointOfInterest(this, location);

        List<Region> maxMoveRegion = new List<Region>();
        maxMoveRegion.Add(location);
        mapFlood.ClearArrowPath();
        mapFlood.ConstructMovementLinePath(maxMoveRegion, Color.red);

        if (targetingInfoModule != null)
        {
            Hidden = false;
            Refresh();
            targetingInfoModule.Pool();
            targetingInfoModule = null;
        }

        callToActionWidget.SetData(failureMessage, CallToActionWidget.ActionType.ActionType_Negative);
        SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
    }

    private string AbilityName()
    {
        return ability.NameLocalize.ToUpperInvariant();
    }

    #endregion
 
    /// <summary>
    /// With no preview held, this only ends the ability's dry run.
    /// </summary>
    private void ClearPreviewTargeting()
    {
        if (previewTargetInfo != null)
        {
            gameModel.RemoveTargetingInfoPreview(previewTargetInfo);
        }
        previewTargetInfo = null;

        if (ability != null)
        {
            ability.FinishDryRun();
        }
    }

    /// <summary>
    /// A preview is pushed even for a null target. Only when a target exists is the ability run
    /// against it, with the default success roll and the same flags as DummyDryRun.
    /// </summary>
    private void SetPreviewTargeting(ICombatParticipant target)
    {
        ClearPreviewTargeting();

        previewTargetInfo = new TargetingInfo(gameModel, ability);
        if (target != null)
        {
            // Don't track, since we use this all over the place.
            previewTargetInfo.SetTarget(target, false);
        }
        gameModel.PushTargetingInfoPreview(previewTargetInfo);
        
        if (target != null)
        {
            gameModel.UseAbility(golem.PID, ability.PID, target.PID, Rules.DEFAULT_DIE_ROLL_SUCCESS, true, false, Network.player.guid);
        }
    }

    #region movementFlood
    /// <summary>
    /// Normally true only when none of the four shortage bits is set in the status. While charging,
    /// that result is replaced by a check that the charge cost with no destination fits the army's
    /// current AP and that uses are left, so HP and mana are not checked then. For example, a
    /// status with only NOT_ENOUGH_MANA gives false, yet the same ability can pass while charging.
    /// </summary>
    private bool CanAfford()
    {
        Rules.AbilityUseStatus statusToCheck = Rules.AbilityUseStatus.NOT_ENOUGH_AP | Rules.AbilityUseStatus.NOT_ENOUGH_HP | Rules.AbilityUseStatus.NOT_ENOUGH_MANA | Rules.AbilityUseStatus.NOT_ENOUGH_USES_LEFT;
        Rules.AbilityUseStatus status = Rules.GetAbilityUseStatus(ability);

        bool canAfford = (statusToCheck & status) == 0;

        if (targetingModule != null && targetingModule.IsCharging)
        {
            Cost chargeCost = Rules.CalculateChargeCost(golem, ability, golem.CurrentLocation, null);
            canAfford = (chargeCost.apCost.Current <= golem.Army.CurrentAP && ability.HasUsesLeft);
        }
        return canAfford;
    }

    /// <summary>
    /// A construct skips the path search. A living golem that can afford a keyword-free ability
    /// gets a FindPath flood, reported to MovementFloodComplete. Every other case stores an empty
    /// flood.
    /// </summary>
    private void UpdateMovementFlood()
    {
        // movement flood determines all lightened floods. 
        movementFlood = null;
        if (golem is Construct)
        {
            UpdateAbilityFlood(true);
        }
        else if (golem.Alive && CanAfford() && ability.CurrentAbilityKeyword == AbilityKeyword.AbilityKeyword_None)
        {
            MovementType movementType = golem.GetGolemMovementType(0);
            gameModel.activeMap.FindPath(MovementFloodComplete, golem,
                                          movementType, 1, 0,
                                          golem.MoveIsDiagonal(movementType), null, true);
        }
        else
        {
            // golem must be dead, no ability to assign, so no interactive regions
            movementFlood = new PathResult(new List<Region>(), new List<GridPathData>(), true);
            UpdateAbilityFlood(false);
        }
    }

    /// <summary>
    /// Ignored once the flood has been handed back, such as when the search finishes after
    /// OnPooled.
    /// </summary>
    private void MovementFloodComplete(PathResult path)
    {
        if (mapFlood == null)
        {
            return;
        }

        movementFlood = path;
        UpdateAbilityFlood(false);
    }

    /// <summary>
    /// Builds the lit set. If the ability is affordable and its range is above 0, the set is every
    /// neighbor within that range. Otherwise it is the golem's own region plus charge targets:
    /// regions within the golem's speed whose charge AP fits the army's AP, that allow a charge,
    /// hold opposing golems and were reached by movementFlood. For example, range 0 and speed 3
    /// give the own region plus any qualifying region within 3.
    /// </summary>
    private void UpdateAbilityFlood(bool isConstruct)
    { 
        mapFlood.ClearAllRegionFloods();

        int abilityRange = ability.range.Current;
        List<Region> regions = new List<Region>();
        // add ability range
        if (CanAfford() && abilityRange > 0)
        {
            regions = gameModel.activeMap.GetNeighborRegions(golem.CurrentLocation, ability.range.Current);
        }
        else
        {
            regions.Add(golem.CurrentLocation);
            if (!isConstruct && CanAfford() && ability.CurrentAbilityKeyword == AbilityKeyword.AbilityKeyword_None)
            {
                // add charge range
                List<Region> chargeRange = gameModel.activeMap.GetNeighborRegions(golem.CurrentLocation, golem.GetGolemMovement(0).speed.Current);
                for (int i = 0; i < chargeRange.Count; i++)
                {
                    int distance = Rules.CalculateChargeCost(golem, ability, golem.CurrentLocation, chargeRange[i]).apCost.Current;
                    if (golem.Army.CurrentAP >= distance && chargeRange[i].CanCharge(golem, ability) && chargeRange[i].ContainsOpposingGolems(golem.Army)
                        && movementFlood.regionList.Contains(chargeRange[i]))
                    {
                        regions.Add(chargeRange[i]);
                    }
                }
            }
        }

        // Each region gets an empty GridPathData so the two lists match in length.
        List<GridPathData> pathRegions = new List<GridPathData>();
        for (int i = 0; i < regions.Count; i++)
        {
            pathRegions.Add(new GridPathData());
        }
        PathResult path = new PathResult(regions, pathRegions, true);
        AbilityFloodComplete(path);
    }

    /// <summary>
    /// Darkens every map region not in the lit set, then zooms to the chess-step distance of the
    /// farthest lit region; lit regions at distances 0, 2 and 3 give a zoom of 3. The zoom is
    /// skipped if the golem has no location or the list holds null.
    /// </summary>
    private void AbilityFloodComplete(PathResult path)
    {
        Region[,] regions = gameModel.activeMap.MapRegions;
        int mapWidth = regions.GetLength(0);
        int mapHeight = regions.GetLength(1);
        for (int x = 0; x < mapWidth; ++x)
        {
            for (int y = 0; y < mapHeight; ++y)
            {
                if (!path.regionList.Contains(regions[x, y]))
                {
                    mapFlood.SetFloodColor(regions[x, y], MapFlood.darkenColor, MapFlood.darkenColor);
                }
            }
        }

        if (golem.CurrentLocation != null && path.regionList.Contains(null) == false)
        {
            int longestDistance = int.MinValue;
            int distance = 0;
            for (int i = 0; i < path.regionList.Count; i++)
            {
                distance = IsoMath.ChessStepDistance(golem.CurrentLocation.worldGridPos, path.regionList[i].worldGridPos);
                if (distance > longestDistance)
                {
                    longestDistance = distance;
                }
            }
            focusCamera.ForcedZoomTileDistance(this, longestDistance);
        }
    }
    #endregion

    private void OnConfirm(bool useManualDieRoll)
    {
        // A confirm that arrives once the info module is at its results stage or later is dropped.
        if (targetingInfoModule != null && targetingInfoModule.GetResultsStage >= GolemAbilityTargetingInfoModuleV6.ResultsStage.RESULTS)
        {
            return;
        }
        // A base accuracy bonus of 100 or more skips the roll; below that, the flag picks a manual
        // or an automatic roll. For example, base 100 with a manual request still skips.
        int dieRollBehavior = ability.accuracyBonus.Base >= 100 ? Rules.SKIP_DIE_ROLL : useManualDieRoll == true ? Rules.MANUAL_DIE_ROLL : Rules.NEEDS_DIE_ROLL;
        bool confirmed = targetingModule.OnConfirm(dieRollBehavior);

        // Because we're going to call pool later we show to clean this up now because gameModel will start returning false for Have
        if (confirmed && targetingInfoModule!=null)
        {
            // The info module is told first, then the prompt is hidden.
            targetingInfoModule.AbilityIsConfirmed();
            if (callToActionWidget != null)
            {
                callToActionWidget.Hide();
            }
        }
    }
}
