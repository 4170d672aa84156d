/*
 * Runs the deployment step for a golem that is not yet on the map. SetData takes the golem's first
 * movement entry and asks the active map for the regions where this golem may spawn. It makes
 * those regions camera points of interest and darkens every other region through a map flood
 * borrowed from the map. Region taps reach HandleMessage: the first tap on a region selects it,
 * showing a preview, a path line, prompt text and a region info child, and a confirm then deploys
 * through DoMove. lastRegionSelected decides between selecting and confirming. SetData must run
 * before any message arrives, because gameModel and movement are used without null checks.
 */
using UnityEngine;
using System.Collections.Generic;

using GolemArcana;

public class GolemDeploymentModuleV6 : UIModule
{
    [SerializeField]
    private GameObject movementSection;

    [SerializeField]
    private UILabel movementLabel;

    /// <summary>
    /// Widget anchor that SetData creates on first use and then rebinds to the golem and movement
    /// on each call.
    /// </summary>
    [SerializeField]
    private GolemMovementWidgetAnchorV6 moveAnchor;

    [System.NonSerialized]
    private Golem golem;

    /// <summary>
    /// The golem's movement entry at index 0, used for cost checks, preview targeting, the
    /// deep-dive popup and the confirm text.
    /// </summary>
    [System.NonSerialized]
    private GolemMovement movement;

    private GameRoot gameRoot;

    [System.NonSerialized]
    private GameModel gameModel;

    /// <summary>
    /// Borrowed from the active map with GetMapFlood and handed back with PoolMapFlood. The module
    /// holds at most one at a time.
    /// </summary>
    private MapFlood mapFlood;
    private CallToActionWidget callToActionWidget;

    /// <summary>
    /// The region picked by the first tap; selecting the same valid region again deploys. Null
    /// means nothing is pending. Refresh and DoMove clear it, and so does the golem's own region in
    /// UpdateMovementPath.
    /// </summary>
    [System.NonSerialized]
    private Region lastRegionSelected;

    // Specific Colossus obliterate variables
    bool isObliterating = false;

    // List of spawn locations for the selected golem
    [System.NonSerialized]
    private List<Region> spawnLocations = new List<Region>();

    private FocusCameraManagerV5 focusCamera;
    RegionInfoModuleV7 regionInfoModule;
    GolemInfoCarouselV6 infoCarousel;

    static readonly string prefabName = "UIPrefabs/GolemDeploymentModuleV6";
    /// <summary>
    /// Gets the module through UIModule.GetModuleByType with the prefab path. Nothing is bound yet,
    /// so SetData must follow, as GolemInfoCarouselV6 does.
    /// </summary>
    public static GolemDeploymentModuleV6 CreateMe()
    {
        return UIModule.GetModuleByType<GolemDeploymentModuleV6>(prefabName);
    }

    //
    // public interface(s)
    //

    //
    // game-side interface
    //
    public void SetData(Golem golem, GolemInfoCarouselV6 infoCarousel)
    {
        this.golem = golem;
        // Deployment always works from index 0; DoMove later looks the movement up again by its
        // MoveType.
        this.movement = golem.GetGolemMovement(0);
        this.infoCarousel = infoCarousel;

        gameRoot = UIManager.Instance.Root as GameRoot;
        gameModel = gameRoot.GetGameModel();

        focusCamera = gameRoot.FocusCameraManager;
        // The matching UnregisterModule call is made in OnPooled.
        focusCamera.IsOffset(this, true);

        // Get the spawn locations for this golem
        spawnLocations.Clear();
        // The list is replaced by the map's result. CanMoveTo, UpdateMovementFlood and Refresh all
        // read this list, so it must stay unchanged between SetData calls.
        spawnLocations = gameModel.activeMap.GetAllValidSpawnLocationsForGolem(golem);
        for (int i = 0; i < spawnLocations.Count; i ++) {
            focusCamera.AddPointOfInterest(this, spawnLocations[i]);
        }


        movementLabel.text = Localize.Strings.T("DEPLOYMENT");
        // The widget is built only once; later SetData calls reuse it.
        if(moveAnchor.ObjectCreated == false)
        {
            moveAnchor.CreateObject();
        }
        moveAnchor.Widget.SetData(golem, movement );

        callToActionWidget = gameRoot.GetHudScreenBranch().CallToActionWidget;

        // On a repeated SetData, the flood already held is returned before a new one is taken, so
        // this module never holds two floods.
        if(mapFlood != null) gameModel.activeMap.PoolMapFlood(mapFlood);
        mapFlood = gameModel.activeMap.GetMapFlood();

        int defaultLayer = 0;
        
        // Layer 0 is Unity's Default layer.
        mapFlood.gameObject.layer = defaultLayer;

        // Builds the darkening right away; HandleVisibility may rebuild it again through Refresh
        // when the module is visible.
        UpdateMovementFlood();

        HandleVisibility();
    }

    /// <summary>
    /// Releases what the module holds: the preview, the flood (only while gameModel is known,
    /// otherwise it logs), the camera registration, the prompt and the deep-dive popup. The base
    /// pooling runs last.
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
                Debug.LogError("Game Model is NULL can't pull MAP FLOOD!");
            }
        }

        if(focusCamera != null)
        {
            focusCamera.UnregisterModule(this);
        }

        if (callToActionWidget != null)
        {
            callToActionWidget.Hide();
        }

        if (deepDiveModule != null)
        {
            deepDiveModule.Pool();
            deepDiveModule = null;
        }

        base.OnPooled();
    }

    protected override void HandleVisibility()
    {
        // When the module is shown, Refresh resets the selection and rebuilds the visuals; when it
        // is hidden, the deep-dive popup is closed.
        bool representationActive = SetRepresentationActive(Visible);

        if (representationActive)
        {
            if (Visible)
            {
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

        // While Hidden is raised, as DoSelect does during a pending selection, the flood's active
        // state is left alone. Otherwise it follows Visible.
        if (!Hidden && mapFlood != null)
        {
            if (!Visible && mapFlood.gameObject.activeSelf)
            {
                mapFlood.gameObject.SetActive(false);
            }
            else if (Visible && !mapFlood.gameObject.activeSelf)
            {
                mapFlood.gameObject.SetActive(true);
            }
        }

		if ( representationActive && representationOn )
		{
			StartCoroutine( HandleVisibilityTriggers() );
		}
    }

    public override void OnSleep()
    {
        if (deepDiveModule != null)
        {
            deepDiveModule.Pool();
            deepDiveModule = null;
        }

        // Hidden is lowered so that a module put to sleep mid-selection does not stay hidden.
        ClearPreviewTargeting();

        Hidden = false;
    }

    public override void HandleMessage(UIMessage coreMessage)
    {
        ObjectSelectMessage selectObjectMessage = coreMessage as ObjectSelectMessage;
        if (selectObjectMessage != null)
        {
            if (gameModel.CanControl(golem) && selectObjectMessage.IsRegion)
            {
                Region region = selectObjectMessage.Region;
                
                // Re-tapping the selected region ends here. A plain second tap therefore never
                // deploys; deployment comes from a tap with confirm held or from the confirm
                // button.
                if (region == lastRegionSelected)
                {
                    log.Debug("Already Selected This Region - doing nothing!");
                    selectObjectMessage.Consumed = true;
                    return;
                }

                // This call selects the region through DoSelect. It does nothing when the golem
                // can't act, can't afford the move, or the region is invalid.
                MovementRegionSelected(region);

                // if user is holding down the confirm button - attempt to confirm the movement - this will handle rotation messages while holding a region
                if( lastRegionSelected != null && selectObjectMessage.ConfirmHeld )
                {
                    // lastRegionSelected now holds the tapped region, so this second call takes
                    // the DoMove branch when the region is a valid spawn. A tap with confirm held
                    // therefore deploys in one step.
                    MovementRegionSelected( lastRegionSelected );
                    selectObjectMessage.Consumed = true;
                }
                else if(lastRegionSelected != null ) //If we've got a region and this select was attempting a rotate on a target
                {
                    selectObjectMessage.Consumed = true;    //This way, the menu won't disappear when the user does this
                }
            }
        }

        ButtonMessage buttonMessage = coreMessage as ButtonMessage;
        if (buttonMessage != null)
        {
            // For a controlling player, the confirm button consumes the message even when no
            // region is selected.
            if (gameModel.CanControl(golem) && buttonMessage.ConfirmClicked)
            {
                if(lastRegionSelected != null)
                {
                    MovementRegionSelected(lastRegionSelected);
                }

                coreMessage.Consumed = true;
                return;
            }

            if(buttonMessage.DeepDiveClicked)
            {
                // The deep-dive button toggles the popup: it opens it bound to the golem and
                // movement, or pools the open one, with a different sound for each.
                if (deepDiveModule == null)
                {
                    deepDiveModule = GolemMovementDeepDiveInfoModuleV6.CreateMe();
                    gameRoot.GetHudScreenBranch().AddChild(deepDiveModule);
                    deepDiveModule.transform.position = Vector3.zero;
                    deepDiveModule.SetData(golem, movement);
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

        base.HandleMessage(coreMessage);
    }

    //
    // Private interface(s)
    // 

    private bool CanAfford()
    {
        // Only these four shortage flags block the move; any other flag from GetAbilityUseStatus
        // is ignored. For example, a status holding just NOT_ENOUGH_MANA gives a non-zero AND, so
        // the result is false.
        GolemArcana.Rules.AbilityUseStatus mask = GolemArcana.Rules.AbilityUseStatus.NOT_ENOUGH_AP
            | GolemArcana.Rules.AbilityUseStatus.NOT_ENOUGH_HP
            | GolemArcana.Rules.AbilityUseStatus.NOT_ENOUGH_MANA
            | GolemArcana.Rules.AbilityUseStatus.NOT_ENOUGH_USES_LEFT;

        GolemArcana.Rules.AbilityUseStatus status = GolemArcana.Rules.GetAbilityUseStatus(movement);
        return((mask & status) == 0);
    }

    private bool CanMoveTo(Region region)
    {
        // Membership in the spawn list is the only test. Terrain and fit are checked elsewhere,
        // only to pick the error text.
        if( spawnLocations.Count > 0 && spawnLocations.Contains(region)) {
            return true;
        }

        return false;
    }
    private void Refresh()
    {
        // Clears any pending selection, then rebuilds the flood, the camera targets, the prompt
        // and an untargeted preview.
        lastRegionSelected = null;

        if (mapFlood != null)
        {
            mapFlood.ClearArrowPath();
            mapFlood.ClearAllRegionFloods();
            UpdateMovementFlood();
        }

        if (focusCamera != null)
        {
            focusCamera.ClearPointsOfInterest(this);
            // This restores all spawn regions as targets after UpdateMovementPath narrowed the
            // camera to one region.
            focusCamera.AddPointOfInterest(this, spawnLocations.ToArray());
        }

        if ( callToActionWidget != null )
        {
            // Players who can't control the golem get no prompt. Controlling players see the tap
            // prompt, or the cannot-afford prompt when CanAfford fails.
            if (gameModel.CanControl(golem))
            {
                if( CanAfford() )
                {
                    callToActionWidget.SetData(Localize.Strings.T("TAP REGION"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Tap);
                }
                else
                {
                    callToActionWidget.SetData(Localize.Strings.T("CANNOT AFFORD"), CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_None);
                }
            }
            else
            {
                callToActionWidget.Hide();
            }
        }

        if(regionInfoModule != null)
        {
            regionInfoModule.Pool();
            regionInfoModule = null;
        }

        SetPreviewTargeting(null);
    }

    private void UpdateMovementFlood()
    {
        // A copy is taken so that adding the current location below leaves spawnLocations, which
        // CanMoveTo relies on, untouched.
        List<Region> squadMovableRegions = new List<Region>(spawnLocations.ToArray());

        mapFlood.ClearAllRegionFloods();

        // When the move can't be afforded, the golem's current region is also left lit. For
        // example, with spawns {A, B}, the golem at C and too little AP, A, B and C stay lit and
        // every other region gets darkenColor.
        if (!CanAfford())
        {
            if( (golem.CurrentLocation != null) && !squadMovableRegions.Contains(golem.CurrentLocation)) {
                squadMovableRegions.Add(golem.CurrentLocation);
            }      
        }

        Region[,] array = gameModel.activeMap.MapRegions;
        int x = array.GetLength(0);
        int y = array.GetLength(1);
        for (int i = 0; i < x; i++)
        {
            for (int j = 0; j < y; j++) {
                Region region = array[i, j];
                if (!squadMovableRegions.Contains(region)) {
                    this.mapFlood.SetFloodColor(region, MapFlood.darkenColor, MapFlood.darkenColor);
                }
            }
        }
    }

    private void UpdateMovementPath(Region region)
    {
        // Chooses the prompt and the one-step line for the tapped region, then points the camera
        // at lastRegionSelected.
        if (region == golem.CurrentLocation)
        {
            lastRegionSelected = null;
            callToActionWidget.SetData(Localize.Strings.T("GOLEM ALREADY IN THIS REGION"), CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_None);
        }
        else if(!CanMoveTo(region))
        {
            SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
            // The error text is tested in this order: the terrain rule first, then region fit, and
            // anything else is reported as a speed shortfall.
            bool cannotEndInTerrain = !GolemArcana.Rules.CanEndMoveInTerrain(
                region.CurrentTerrainType,
                movement.MoveType,
                golem.golemClass);

            if (cannotEndInTerrain)
            {
                callToActionWidget.SetData(Localize.Strings.T("GOLEM CANNOT MOVE HERE"), CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_None);
            }
            else if (!region.CanFit(golem))
            {
                callToActionWidget.SetData(Localize.Strings.T("GOLEM CANNOT FIT"), CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_None);
            }
            else
            {
                callToActionWidget.SetData(Localize.Strings.T("NOT ENOUGH MOVEMENT SPEED"), CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_None);
            }

            List<Region> path = new List<Region>();
            path.Add(region);
            mapFlood.ConstructMovementLinePath(path, Color.red);
        }
        else
        {
            List<Region> path = new List<Region>();
            path.Add(region);
            mapFlood.ConstructMovementLinePath(path, Color.white);

            // For example, a cost of 2 with a Walk move fills the confirm text with 2 and the
            // localized WALK name.
            callToActionWidget.SetData(Localize.Strings.T("CONFIRM {0} AP TO {1}", movement.GetCost(), MovementName()), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
        }

        focusCamera.ClearPointsOfInterest(this);
        focusCamera.AddPointOfInterest(this, lastRegionSelected);
    }

    private string MovementName()
    {
        // WalkAlt shares the WALK label. Any other move type gives an empty name in the confirm
        // text.
        switch (movement.MoveType)
        {
            case MovementType.MovementType_WalkAlt:
            case MovementType.MovementType_Walk:
                return Localize.Strings.T("WALK");
            case MovementType.MovementType_Fly:
                return Localize.Strings.T("FLY");
            case MovementType.MovementType_Swim:
                return Localize.Strings.T("SWIM");
        }

        return string.Empty;
    }

    private void MovementRegionSelected(Region region)
    {
        // Any failed guard ignores the tap entirely, so the selection, the arrow path and the
        // prompt stay as they were.
        if ((region == null) || (region.CurrentTerrainType == TerrainType.TerrainType_Invalid) || !gameModel.CanControl(golem) || !CanAfford())
        {
            return;
        }

        mapFlood.ClearArrowPath();

        if( lastRegionSelected == region && CanMoveTo(region))  //If it's the same region and it's a valid movement location
        {
            DoMove(region);
        }
        else
        {
            DoSelect(region);
        }
    }

    private void DoSelect(Region region)
    {
        // Selecting the pending region again, or the golem's own region, changes nothing.
        if (region == lastRegionSelected || region == golem.CurrentLocation)
        {
            return;
        }

        // Set before UpdateMovementPath, which reads it for the camera target.
        lastRegionSelected = region;
        SetPreviewTargeting(lastRegionSelected);
        UpdateMovementPath(lastRegionSelected);

        if (CanMoveTo(region) && region != golem.CurrentLocation)
        {
            // Recomputed only on a valid selection. When a Colossus picks a region whose
            // obstruction size is above zero, DoMove switches to the obliterate ability.
            isObliterating = region.CurrentObstructionSize > 0 && golem.golemClass == GolemClass.GolemClass_Colossus;
            SoundManager.PlaySound(SoundConstants.SFX_STYLUS_POSITIVE_TAP_01);
        }
        else
        {
            SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
        }

        // Any earlier region info child is pooled first, so only one exists at a time.
        if (regionInfoModule != null)
        {
            regionInfoModule.Pool();
            regionInfoModule = null;
        }

        regionInfoModule = RegionInfoModuleV7.CreateMe();
        regionInfoModule.SetData(region, golem, movement, infoCarousel);
        AddChild(regionInfoModule);

        // Stays raised while the region info child is up; DoMove and OnSleep lower it.
        Hidden = true;
    }

    private void DoMove(Region region) {
        // The movement PID is looked up by move type. When obliterating, the obliterate move is
        // first registered with the game model, and the Colossus obliterate ability's PID is used
        // instead.
        int movementId = golem.GetGolemMovement(movement.MoveType).PID;
        if (isObliterating)
        {
            gameModel.SetColossusObliterateMoveAbility(golem.PID, movementId, Network.player.guid);
            movementId = golem.colossusObliterateAbility.PID;
        }

        SoundManager.PlaySound(SoundConstants.SFX_GOLEM_DEPLOYMENT_00);

        gameModel.UseAbility(golem.PID, movementId, region.PID, 100, false, false, Network.player.guid);
        log.Debug(golem.ToString() + " is moving to region " + region.mapIndex);

        // Clears the selection state after the ability call, so the next tap starts a fresh
        // selection.
        lastRegionSelected = null;
        isObliterating = false;
        Hidden = false;

        // Rebinds the info carousel to this golem, with an OIDCode built from the golem's own
        // code, before StartingLocation is set.
        infoCarousel.SetData(golem, new OIDCode(golem.OIDCode));

        golem.StartingLocation = region;
    }

    private void ClearPreviewTargeting()
    {
        // Removes the pushed preview if there is one. Called again with nothing pushed, it only
        // resets the field.
        if (previewTargetInfo != null)
        {
            gameModel.RemoveTargetingInfoPreview(previewTargetInfo);
        }

        previewTargetInfo = null;
    }

    private void SetPreviewTargeting(ICombatParticipant target)
    {
        // Replaces rather than stacks, so the game model holds at most one preview from this
        // module. A null target pushes an untargeted preview for the movement.
        ClearPreviewTargeting();

        previewTargetInfo = new TargetingInfo(gameModel, movement, 0);
        if (target != null)
        {
            previewTargetInfo.SetTarget(target);
        }

        gameModel.PushTargetingInfoPreview(previewTargetInfo);
    }

    /// <summary>
    /// Non-null while the deep-dive popup is open. HandleMessage toggles it, and OnPooled, OnSleep
    /// and HandleVisibility close it.
    /// </summary>
    GolemMovementDeepDiveInfoModuleV6 deepDiveModule = null;

    /// <summary>
    /// The preview currently pushed to the game model, or null when none is.
    /// </summary>
    TargetingInfo previewTargetInfo;
}
