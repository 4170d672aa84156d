/*
 * Shows one ability (blessing, curse or miracle) of an ancient one as a carousel page and lets the
 * controlling player use it. SetData caches the game root's services, takes a map flood from the
 * active map and creates both widgets; HandleVisibility then calls Refresh when the page turns
 * visible. Refresh picks the call-to-action: miracles are confirmed map-wide, other types get a
 * targeting child whose callbacks tint the tapped region and push a targeting preview, and
 * unaffordable abilities explain why. OnConfirm is reached from a confirm button or a
 * punch-through callback, uses the ability and refreshes. OnPooled returns the preview, targeting
 * child and flood.
 */
using System;
using UnityEngine;
using GolemArcana;

public class AncientOneAbilityModuleV6 : UIModule
{
    static string prefabName = "UIPrefabs/AncientOneAbilityModuleV6";
    /// <summary>
    /// Given Refresh as its callback in SetData; while it reports IsDisplacing, HandleMessage skips
    /// its own confirm handling but still passes the message to the helper.
    /// </summary>
    DisplacementHelper displacementHelper = new DisplacementHelper();

    public static AncientOneAbilityModuleV6 CreateMe()
    {
        return UIModule.GetModuleByType<AncientOneAbilityModuleV6>(prefabName);
    }

    [SerializeField]
    AncientOneInfoWidgetAnchorV6 infoAnchor;
    [SerializeField]
    UILabel description;
    [SerializeField]
    UILabel abilityType;
    [SerializeField]
    AncientOneAbilityWidgetAnchorV6 abilityAnchor;

    AncientOneInfoWidgetV6 infoWidget;
    AncientOneAbilityWidgetV6 abilityWidget;

    Ability ability;
    AncientOne ancientOne;

    MapFlood mapFlood;
    GameRoot gameRoot;
    GameModel gameModel;

    CallToActionWidget callToActionWidget;

    FocusCameraManagerV5 focusCamera;

    AbilityTargetingModuleV6 targetingModule;

    /// <summary>
    /// The preview currently pushed onto the game model, kept so ClearPreviewTargeting removes
    /// exactly this instance before a new one is pushed, or when the page sleeps or is pooled.
    /// </summary>
    TargetingInfo previewTargetInfo;
    AncientOneInfoCarouselV6 parentCarousel;

    public void SetData(AncientOne ancientOne, Ability ability, AncientOneInfoCarouselV6 carousel = null)
    {
        this.ancientOne = ancientOne;
        // An existing targeting module is re-pointed only when the ability actually changes. A
        // module created later gets the ability in InitializeTargetingAndSelection instead.
        if (this.targetingModule != null && this.ability != ability)
        {
            this.targetingModule.SetData(ability);
        }
        this.ability = ability;
        // A null carousel keeps the earlier parent, so a later SetData call without one still lets
        // OnConfirm hide the carousel's mana label.
        if (carousel != null)
        {
            this.parentCarousel = carousel;
        }
        gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
        gameModel = gameRoot.GetGameModel();
        focusCamera = gameRoot.FocusCameraManager;
        callToActionWidget = gameRoot.GetHudScreenBranch().CallToActionWidget;
        displacementHelper.SetData(gameModel, this, callToActionWidget, Refresh);

        // A flood held from an earlier SetData call goes back to the map's pool before a fresh one
        // is taken, so repeated calls hold at most one flood.
        if (mapFlood != null)
        {
            gameModel.activeMap.PoolMapFlood(mapFlood);
        }
        mapFlood = gameModel.activeMap.GetMapFlood();
        // Layer 0 is Unity's Default layer.
        mapFlood.gameObject.layer = 0;

        // Miracles are used map-wide in OnConfirm, so no region tint should remain on the new
        // flood.
        if (ability.type == AbilityType.AbilityType_Miracle)
        {
            mapFlood.ClearAllRegionFloods();
        }

        // Anchors create their widgets once; later SetData calls reuse the widgets already
        // created.
        if (!abilityAnchor.ObjectCreated)
        {
            abilityAnchor.CreateObject();
        }
        this.abilityWidget = abilityAnchor.Widget;

        if (!infoAnchor.ObjectCreated)
        {
            infoAnchor.CreateObject();
        }
        this.infoWidget = infoAnchor.Widget;

        // Refresh runs from here only when visibility actually changes to visible, so a hidden
        // page is not rebuilt until it is shown.
        HandleVisibility();
    }

    /// <summary>
    /// Rebuilds the page from ancientOne and ability and does nothing until SetData has supplied
    /// both. A player who can't control the ancient one gets the call-to-action hidden; otherwise
    /// it asks to confirm (miracle), to tap a region (other types, once the targeting child exists)
    /// or shows why the ability can't be used. It always finishes by re-centering the camera on the
    /// full board and clearing region tints, which also wipes a selection tint left by a targeting
    /// callback.
    /// </summary>
    void Refresh()
    {
        if (ancientOne == null || ability == null)
        {
            return;
        }
        infoWidget.SetData(ancientOne);
        if (gameModel.CanControl(ancientOne))
        {
            if (CanAfford())
            {
                if (ability.type == AbilityType.AbilityType_Miracle)
                {
                    // A preview with no target shows the miracle's effect without picking a
                    // region.
                    SetPreviewTargeting(null);
                    callToActionWidget.SetData(Localize.Strings.T("CONFIRM TO ACTIVATE"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Tap);
                }
                else
                {
                    InitializeTargetingAndSelection();
                    callToActionWidget.SetData(Localize.Strings.T("TAP REGION"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Tap);
                }
            }
            else
            {
                // Pooling the targeting child here means OnConfirm takes its no-module branch,
                // which re-checks CanAfford before using anything.
                ShutdownTargetingAndSelection();

                string ctaString = Localize.Strings.T("CANNOT AFFORD");
                Rules.AbilityUseStatus result = Rules.GetAbilityUseStatus(ability);
                // Flags are checked in the order AP, mana, uses left, and only the first one set
                // is reported; a status with both NOT_ENOUGH_AP and NOT_ENOUGH_MANA shows the AP
                // message.
                if ((result & Rules.AbilityUseStatus.NOT_ENOUGH_AP) > 0)
                {
                    ctaString = Localize.Strings.T("CANNOT AFFORD: NOT ENOUGH AP");
                }
                else if ((result & Rules.AbilityUseStatus.NOT_ENOUGH_MANA) > 0)
                {
                    ctaString = Localize.Strings.T("CANNOT AFFORD: NOT ENOUGH MANA");
                }
                else if ((result & Rules.AbilityUseStatus.NOT_ENOUGH_USES_LEFT) > 0)
                {
                    // For example Current 3 gives "CAN ONLY USE 3 TIMES PER ROUND", 1 gives the
                    // once-per-round text, and 0 or below reads as shut down.
                    int numUsesLeft = ability.UsesPerRound.Current;
                    if (numUsesLeft > 1)
                    {
                        ctaString = Localize.Strings.T("CAN ONLY USE {0} TIMES PER ROUND", numUsesLeft);
                    }
                    else if (numUsesLeft < 1)
                    {
                        ctaString = Localize.Strings.T("ABILITY IS SHUT DOWN, CANNOT USE");
                    }
                    else
                    {
                        ctaString = Localize.Strings.T("CAN ONLY USE ONCE PER ROUND");
                    }
                }

                callToActionWidget.SetData(ctaString, CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_None);
            }
        }
        else
        {
            callToActionWidget.Hide();
        }

        description.text = ability.StatModSourceDescriptionLocalize;
        switch (ability.type)
        {
            // Any unlisted type falls through to the plain "ABILITY" label.
            default:
            case AbilityType.AbilityType_Ability:
                abilityType.text = Localize.Strings.T("ABILITY");
                break;
            case AbilityType.AbilityType_Blessing:
                abilityType.text = Localize.Strings.T("BLESSING");
                break;
            case AbilityType.AbilityType_Curse:
                abilityType.text = Localize.Strings.T("CURSE");
                break;
            case AbilityType.AbilityType_Miracle:
                abilityType.text = Localize.Strings.T("MIRACLE");
                break;
        }
        abilityWidget.SetData(ancientOne, ability);

        focusCamera.IsOffset(this, true);
        focusCamera.SetPointOfInterestToFullBoard(this);

        if (mapFlood != null)
        {
            mapFlood.ClearAllRegionFloods();
        }
    }


    /// <summary>
    /// True when the use status carries none of the three resource flags; any other flags the
    /// status may hold don't block use here.
    /// </summary>
    bool CanAfford()
    {
        Rules.AbilityUseStatus avoidResults = Rules.AbilityUseStatus.NOT_ENOUGH_AP | Rules.AbilityUseStatus.NOT_ENOUGH_MANA | Rules.AbilityUseStatus.NOT_ENOUGH_USES_LEFT;
        Rules.AbilityUseStatus canUseResult = Rules.GetAbilityUseStatus(ability);
        return ((avoidResults & canUseResult) == 0);
    }

    /// <summary>
    /// Creates the targeting child and wires its callbacks only once. While a module exists,
    /// further calls do nothing, so callbacks are never bound twice.
    /// </summary>
    void InitializeTargetingAndSelection()
    {
        if (this.targetingModule == null)
        {
            this.targetingModule = AbilityTargetingModuleV6.CreateMe();
            this.targetingModule.SetData(this.ability);
            AddChild(targetingModule);

            CreateTargetingCallbacks();
        }
    }

    /// <summary>
    /// Nulling the field after pooling lets the next InitializeTargetingAndSelection create a fresh
    /// module.
    /// </summary>
    void ShutdownTargetingAndSelection()
    {
        if (this.targetingModule != null)
        {
            this.targetingModule.Pool();
            this.targetingModule = null;
        }
    }

    void CreateTargetingCallbacks()
    {
        if (this.targetingModule == null)
        {
            return;
        }
        // On a valid pick the camera centres on the target's region, the region is tinted green,
        // the prompt switches to confirm and the ability is previewed on that target.
        this.targetingModule.OnValidTargetSelectedCallback = delegate(ICombatParticipant target)
        {
            focusCamera.ClearPointsOfInterest(this);
            focusCamera.AddPointOfInterest(this, target.CurrentLocation);

            mapFlood.ClearAllRegionFloods();
            mapFlood.SetFloodColor(target.CurrentLocation, Region.REGIONCOLOR_GREEN_LOW, Region.REGIONCOLOR_GREEN_HIGH);
            callToActionWidget.SetData(Localize.Strings.T("CONFIRM TO ACTIVATE"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);

            SetPreviewTargeting(target);
        };
        this.targetingModule.OnRegionAlreadyContainsBlessingOrCurseCallback = delegate(Region location, AbilityType abilityType)
        {
            // Uses the type label Refresh wrote, so a blessing page reads "REGION ALREADY CONTAINS
            // A BLESSING".
            callToActionWidget.SetData(Localize.Strings.T("REGION ALREADY CONTAINS A {0}", this.abilityType.text), CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_None);
        };
        // Confirms straight away only if the current target is still selectable. The die-roll flag
        // is not used; OnConfirm passes SKIP_DIE_ROLL.
        this.targetingModule.OnValidTargetPunchThroughCallback = delegate(bool useManualDieRoll)
        {
            if (targetingModule.CanSelectCurrentTarget())
            {
                OnConfirm();
            }
        };
        // A friendly golem is handed to object selection instead: the game screen's children are
        // pooled and an ObjectSelectMessage is deployed, which the carousel answers by pooling
        // itself. Any other target is tinted red with a negative prompt and sound.
        this.targetingModule.OnGenericCantTargetCallback = delegate(ICombatParticipant target, OIDCode code)
        {
            // Check for golem select OIDCodes.
            if (target.ParticipantType == ParticipantType.ParticipantType_Golem)
            {
                Golem golem = target as Golem;
                if (GolemUtils.CheckAffiliation(AbilityTargetAffiliationType.AbilityTargetAffiliationType_Friendly, ancientOne.Army, golem.Army))
                {
                    gameRoot.GetGameScreenBranch().PoolChildren();
                    LazySingletonBehavior<UIManager>.Instance.DeployMessage(new ObjectSelectMessage(target, code));
                    return;
                }
            }

            focusCamera.ClearPointsOfInterest(this);
            focusCamera.AddPointOfInterest(this, target.CurrentLocation);

            mapFlood.ClearAllRegionFloods();
            mapFlood.SetFloodColor(target.CurrentLocation, Region.REGIONCOLOR_RED_LOW, Region.REGIONCOLOR_RED_HIGH);
            callToActionWidget.SetData(Localize.Strings.T("CANNOT TARGET"), CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_None);

            SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
        };
        this.targetingModule.OnOutOfRangeCallback = delegate(Region location)
        {
            // This should never happen.
            log.Error("Out Of Range generated during AncientOne targeting?");

            SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
        };
        this.targetingModule.OnEmptyRegionCallback = delegate(Region location)
        {
            // This should never happen.
            log.Error("Empty Region generated during AncientOne targeting?");

            SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
        };
        this.targetingModule.OnMountainTargetedCallback = delegate(Region location)
        {
            focusCamera.ClearPointsOfInterest(this);
            focusCamera.AddPointOfInterest(this, location);

            mapFlood.ClearAllRegionFloods();
            mapFlood.SetFloodColor(location, Region.REGIONCOLOR_RED_LOW, Region.REGIONCOLOR_RED_HIGH);
            // The region's type name, from RegionInfoModuleV7.TypeString, is put into the message.
            callToActionWidget.SetData(Localize.Strings.T(string.Format("CANNOT TARGET {0}", RegionInfoModuleV7.TypeString(location))), CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_None);

            SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
        };
        this.targetingModule.OnLOSBlockedCallback = delegate(Region location, Region blockingRegion)
        {
            // This should never happen.
            log.Error("LOS Blocked generated during AncientOne targeting?");

            SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
        };
    }

    /// <summary>
    /// Repeated calls are no-ops after the first, since the field is nulled.
    /// </summary>
    void ClearPreviewTargeting()
    {
        if (previewTargetInfo != null)
        {
            gameModel.RemoveTargetingInfoPreview(previewTargetInfo);
        }
        previewTargetInfo = null;
    }

    void SetPreviewTargeting(ICombatParticipant target)
    {
        ClearPreviewTargeting();
        previewTargetInfo = new TargetingInfo(gameModel, ability, 0);
        if (target != null)
        {
            previewTargetInfo.SetTarget(target, false);
        }
        gameModel.PushTargetingInfoPreview(previewTargetInfo);
    }

    /// <summary>
    /// With no targeting module (as for miracles or unaffordable abilities) it re-checks CanAfford
    /// and uses the ability map-wide with the default successful roll; with a module it confirms
    /// only when the current target is selectable. Each path that uses the ability tells the army
    /// an ancient one was used and hides the carousel's mana label. Refresh runs even if nothing
    /// was used.
    /// </summary>
    void OnConfirm()
    {
        if (targetingModule == null)
        {
            if (CanAfford())
            {
                ancientOne.Army.OnAncientOneUsed();

                gameModel.UseAbility(ancientOne.PID, ability.PID, GolemArcana.Rules.TARGET_MAP_WIDE_ID, Rules.DEFAULT_DIE_ROLL_SUCCESS, false, false, Network.player.guid);
                parentCarousel.HideManaCostLabel();

                if (ability.type == AbilityType.AbilityType_Miracle)
                {
                    SoundManager.PlaySound(SoundConstants.SFX_MIRACLE_ACTIVATED_00);
                    // The miracle effect is spawned at the map's centre at unit scale.
                    GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load("VFX/fx_Miracle", typeof(GameObject)));
                    obj.transform.position = gameModel.activeMap.GetCenter();
                    obj.transform.localScale = Vector3.one;
                }
            }
        }
        else if (targetingModule.CanSelectCurrentTarget())
        {
            ancientOne.Army.OnAncientOneUsed();

            targetingModule.OnConfirm(Rules.SKIP_DIE_ROLL);
            parentCarousel.HideManaCostLabel();
        }
        // Refresh re-reads the use status, so after the last use of the round the prompt turns
        // into the negative explanation.
        Refresh();
    }

    /// <summary>
    /// Confirm clicks are acted on only when not displacing and the player controls the ancient
    /// one. The helper and base class see every message, consumed or not.
    /// </summary>
    public override void HandleMessage(UIMessage coreMessage)
    {
        if (displacementHelper.IsDisplacing == false)
        {
            ButtonMessage message = coreMessage as ButtonMessage;
            if (message != null)
            {
                if (gameModel.CanControl(ancientOne))
                {
                    if (message.ConfirmClicked)
                    {
                        OnConfirm();
                        coreMessage.Consumed = true;
                    }
                }
            }
        }
        displacementHelper.HandleMessage(coreMessage);

        base.HandleMessage(coreMessage);
    }

    /// <summary>
    /// SetRepresentationActive returns whether visibility changed. Showing refreshes, hiding clears
    /// region tints, and visibility triggers start only when the representation has just turned on.
    /// </summary>
    protected override void HandleVisibility()
    {
        bool changingVisibility = SetRepresentationActive(Visible);
        if (changingVisibility)
        {
            if (Visible)
            {
                Refresh();
            }
            else
            {
                if (mapFlood != null)
                {
                    mapFlood.ClearAllRegionFloods();
                }
            }
        }

        if (changingVisibility && representationOn)
        {
            StartCoroutine(HandleVisibilityTriggers());
        }
    }

    /// <summary>
    /// Only the preview is removed; the targeting child and flood stay for when the page wakes.
    /// </summary>
    public override void OnSleep()
    {
        ClearPreviewTargeting();
    }

    /// <summary>
    /// Releases the preview, targeting child, displacement state, flood, camera registration and
    /// call-to-action before the base pools the page.
    /// </summary>
    protected override void OnPooled()
    {
        ClearPreviewTargeting();
        ShutdownTargetingAndSelection();
        displacementHelper.Reset();

        if (mapFlood != null)
        {
            // Without a game model the flood stays referenced and only an error is logged.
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

        base.OnPooled();
    }
}
