/*
 * Runs the movement step for one golem. It floods the map with reachable regions, lets the player
 * select a region to preview a path, and moves there on confirm, keeping the call-to-action prompt
 * in step throughout. SetData wires in the shared camera, the map flood and the displacement
 * helper, then requests a flood. FindPath answers through the FloodComplete and PathComplete
 * callbacks, which store lastFlood and draw the path. lastRegionSelected holds the pending choice:
 * DoSelect previews it, and a confirm press, or a selection made with confirm held, runs DoMove.
 * Refresh resets that choice, and OnPooled and OnSleep release child modules and preview
 * targeting, while OnPooled also releases the flood and camera registration.
 */
using UnityEngine;
using System.Collections.Generic;
using GolemArcana;

public class GolemMovementModuleV6 : UIModule
{
    private static readonly string prefabName = "UIPrefabs/GolemMovementModuleV6";
    
    #region Inspector

    [SerializeField]
    private GameObject movementSection;

    [SerializeField]
    private UILabel movementLabel;

    [SerializeField]
    private GolemMovementWidgetAnchorV6 moveAnchor;

    #endregion Inspector

    #region Member Variables

    private Golem golem;
    private GolemMovement movement;

    private GameRoot gameRoot;
    private GameModel gameModel;
    private MapFlood mapFlood;
    private CallToActionWidget callToActionWidget;
    private Region lastRegionSelected = null;

    /// <summary>
    /// The result of the last reachability flood. CanMoveTo tests regions against its region list.
    /// </summary>
    private PathResult lastFlood = null;
    /// <summary>
    /// Set in DoSelect and read by DoMove to choose which ability to use.
    /// </summary>
    private bool isObliterating = false;

    private FocusCameraManagerV5 focusCamera;
    private RegionInfoModuleV7 regionInfoModule;
    private GolemInfoCarouselV6 infoCarousel;
    private GolemMovementDeepDiveInfoModuleV6 deepDiveModule;

    /// <summary>
    /// The single targeting preview this module has pushed to the game model, or null.
    /// </summary>
    private TargetingInfo previewTargetInfo = null;

    private DisplacementHelper displacementHelper = new DisplacementHelper();

    #endregion member variables

    #region Initialization
    public static GolemMovementModuleV6 CreateMe()
    {
        return UIModule.GetModuleByType<GolemMovementModuleV6>(prefabName);
    }

    public void SetData(GolemArcana.Golem golem, GolemMovement movement, GolemInfoCarouselV6 infoCarousel)
    {
        this.golem = golem;
        this.movement = movement;

        this.infoCarousel = infoCarousel;

        // The cast is not null-checked here, so SetData expects the UI root to be a GameRoot.
        gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
        gameModel = gameRoot.GetGameModel();

        focusCamera = gameRoot.FocusCameraManager;
        // Camera calls are keyed by this module, and OnPooled unregisters it.
        focusCamera.IsOffset(this, true);
        focusCamera.AddPointOfInterest(this, golem);

        movementLabel.text = Localize.Strings.T("MOVEMENT");

        if (!moveAnchor.ObjectCreated)
            moveAnchor.CreateObject();

        moveAnchor.Widget.SetData(golem, movement);

        callToActionWidget = gameRoot.GetHudScreenBranch().CallToActionWidget;

        // A flood left over from an earlier SetData call is returned before a new one is fetched,
        // so the module holds at most one flood.
        if (mapFlood != null)
            gameModel.activeMap.PoolMapFlood(mapFlood);
        mapFlood = gameModel.activeMap.GetMapFlood();

        int layer = 0;
        mapFlood.gameObject.layer = layer;

        // Refresh is passed as the helper's callback, so a displacement can reset the view through
        // it.
        displacementHelper.SetData(gameModel, this, callToActionWidget, Refresh);

        // Requests the reachability flood first. HandleVisibility may then call Refresh, which
        // clears and floods again.
        UpdateMovementFlood();
        HandleVisibility();
    }

    protected override void OnPooled()
    {
        ClearPreviewTargeting();
        displacementHelper.Reset();

        // The flood is returned only when a game model exists. Otherwise the error is logged and
        // the reference is kept.
        if (mapFlood != null)
        {
            if (gameModel != null)
            {
                gameModel.activeMap.PoolMapFlood(mapFlood);
                mapFlood = null;
            }
            else
                Debug.LogError("Game Model is NULL can't pull MAP FLOOD!");
        }

        if (focusCamera != null)
            focusCamera.UnregisterModule(this);

        if (callToActionWidget != null)
            callToActionWidget.Hide();

        if (deepDiveModule != null)
        {
            deepDiveModule.Pool();
            deepDiveModule = null;
        }

        base.OnPooled();
    }

    protected override void HandleVisibility()
    {
        // SetRepresentationActive reports whether visibility actually changed. Refresh, and
        // pooling the popup on hide, run only on a change.
        bool changed = this.SetRepresentationActive(Visible);
        if (changed)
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

        // The flood object's active state follows Visible only while the module is not Hidden.
        // DoSelect sets Hidden while a region info child is shown, which leaves the flood as it
        // is.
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

        //This is Coroutine is waiting for the Special Effects Viewer to finish playing,
        //Visibility Change Now occures BEFORE Effect Plays and is Multicast, Coroutine should ONLY
        //be executing once.
        if (changed && this.representationOn)
        {
            StartCoroutine(HandleVisibilityTriggers());
        }
    }

    #endregion initialization

    #region Clean Up
    /// <summary>
    /// Resetting Hidden lets the next visibility pass sync the flood again.
    /// </summary>
    public override void OnSleep()
    {
        if (regionInfoModule != null)
        {
            regionInfoModule.Pool();
            regionInfoModule = null;
        }
        if (deepDiveModule != null)
        {
            deepDiveModule.Pool();
            deepDiveModule = null;
        }

        ClearPreviewTargeting();
        Hidden = false;
    }

    #endregion Clean Up 

    #region UI Messages

    public override void HandleMessage(UIMessage coreMessage)
    {
        // While a displacement is in progress, selection and button handling are skipped, and
        // messages go only to the helper and the base class.
        if (!displacementHelper.IsDisplacing)
        {
            ObjectSelectMessage selectMessage = coreMessage as ObjectSelectMessage;
            if (selectMessage != null && gameModel.CanControl(golem) && selectMessage.IsRegion)
            {
                Region selectedRegion = selectMessage.Region;
                // Reselecting the pending region is consumed and ignored. Moving is left to the
                // confirm button.
                if (selectedRegion == lastRegionSelected)
                {
                    log.Debug("Already Selected This Region - doing nothing!");
                    selectMessage.Consumed = true;
                    return;
                }
                else
                {
                    // With confirm held there is no tap sound. The second call then finds the
                    // region it just selected as pending and moves into it, if that region is
                    // reachable.
                    MovementRegionSelected(selectedRegion, !selectMessage.ConfirmHeld);
                    if (lastRegionSelected != null && selectMessage.ConfirmHeld)
                    {
                        MovementRegionSelected(lastRegionSelected, !selectMessage.ConfirmHeld);
                        selectMessage.Consumed = true;
                    }
                    else if (lastRegionSelected != null)
                    {
                        // The selection is consumed only when a region ended up pending. Otherwise
                        // it carries on to the helper and the base class.
                        selectMessage.Consumed = true;
                    }
                }
            }

            ButtonMessage button = coreMessage as ButtonMessage;
            if (button != null)
            {
                if (gameModel.CanControl(golem) && button.ConfirmClicked)
                {
                    if (lastRegionSelected != null)
                    {
                        MovementRegionSelected(lastRegionSelected, false);
                    }
                    // Confirm is consumed even when there is no pending region.
                    coreMessage.Consumed = true;
                    return;
                }
                else if (button.DeepDiveClicked)
                {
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
        }
        displacementHelper.HandleMessage(coreMessage);
        base.HandleMessage(coreMessage);
    }

    #endregion UI Messages

    #region Game Logic Messages

    private bool CanAfford()
    {
        // Can't move if you don't have enough of the resource to spend
        Rules.AbilityUseStatus checkFlags = Rules.AbilityUseStatus.NOT_ENOUGH_AP | Rules.AbilityUseStatus.NOT_ENOUGH_HP | Rules.AbilityUseStatus.NOT_ENOUGH_MANA | Rules.AbilityUseStatus.NOT_ENOUGH_USES_LEFT;
        Rules.AbilityUseStatus status = Rules.GetAbilityUseStatus(movement);
        return (checkFlags & status) == 0;
    }

    private bool CanMoveTo(Region region)
    {
        if (lastFlood != null && lastFlood.regionList.Contains(region))
        {
            return true;
        }
        return false;
    }

    void Refresh()
    {
        if (focusCamera != null)
        {
            focusCamera.ForcedZoom(this, -1);
            focusCamera.ClearPointsOfInterest(this);
            focusCamera.AddPointOfInterest(this, golem);
        }

        // Clears the pending selection, clears the drawn path and floods, then floods again.
        lastRegionSelected = null;
        if (mapFlood != null)
        {
            mapFlood.ClearArrowPath(null);
            mapFlood.ClearAllRegionFloods();
            UpdateMovementFlood();
        }

        if (callToActionWidget != null)
        {
            if (gameModel.CanControl(golem))
            {
                // Can't move if you don't have enough of the resource to spend
                if (CanAfford())
                {
                    callToActionWidget.SetData(Localize.Strings.T("TAP REGION"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Tap);
                }
                else
                {
                    string cannotAffordMessage = Localize.Strings.T("CANNOT AFFORD");

                    Rules.AbilityUseStatus checkFlags = Rules.GetAbilityUseStatus(movement);

                    // AP
                    if (((int)checkFlags & (int)Rules.AbilityUseStatus.NOT_ENOUGH_AP) > 0)
                    {
                        cannotAffordMessage = Localize.Strings.T("CANNOT AFFORD: NOT ENOUGH AP");
                    }

                    // Resource
                    if (((int)checkFlags & (int)Rules.AbilityUseStatus.NOT_ENOUGH_HP) > 0)
                    {
                        cannotAffordMessage = Localize.Strings.T("CANNOT AFFORD: NOT ENOUGH HP");
                    }
                    else if (((int)checkFlags & (int)Rules.AbilityUseStatus.NOT_ENOUGH_MANA) > 0)
                    {
                        cannotAffordMessage = Localize.Strings.T("CANNOT AFFORD: NOT ENOUGH MANA");
                    }
                    else if (((int)checkFlags & (int)Rules.AbilityUseStatus.NOT_ENOUGH_USES_LEFT) > 0)
                    {
                        int usesPerRound = movement.UsesPerRound.Current;
                        // A uses count above 1 gives the "N times" message, below 1 gives "shut
                        // down", and exactly 1 gives "once".
                        if (usesPerRound > 1)
                        {
                            cannotAffordMessage = Localize.Strings.T("CAN ONLY USE {0} TIMES PER ROUND", usesPerRound);
                        }
                        else if (usesPerRound < 1)
                        {
                            cannotAffordMessage = Localize.Strings.T("ABILITY IS SHUT DOWN, CANNOT USE");
                        }
                        else
                        {
                            cannotAffordMessage = Localize.Strings.T("CAN ONLY USE ONCE PER ROUND");
                        }
                    }

                    callToActionWidget.SetData(cannotAffordMessage, CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_None);
                }
            }
            else
            {
                callToActionWidget.Hide();
            }
        }

        if (regionInfoModule != null)
        {
            regionInfoModule.Pool();
            regionInfoModule = null;
        }
        // Replaces any earlier preview with one that has no target.
        SetPreviewTargeting(null);
    }

    void UpdateMovementFlood()
    {
        mapFlood.ClearAllRegionFloods();
        if (CanAfford())
        {
            // No destination region is passed, so the result is the whole reachable set, delivered
            // to FloodComplete.
            gameModel.activeMap.FindPath(FloodComplete, golem, movement.MoveType, 1, 0, golem.MoveIsDiagonal(movement.MoveType), null, false);
        }
        else
        {
            // If the move cannot be afforded, nothing is reachable: every region except the
            // golem's own is darkened, and the camera zooms to zero tiles. lastFlood is not
            // updated in this branch.
            Region[,] mapRegions = gameModel.activeMap.MapRegions;
            int dimX = mapRegions.GetLength(0);
            int dimY = mapRegions.GetLength(1);

            // Darken all regions except for the one the Golem is standing in.
            for (int x = 0; x < dimX; ++x)
                for (int y = 0; y < dimY; ++y)
                    if (mapRegions[x, y] != golem.CurrentLocation)
                        mapFlood.SetFloodColor(mapRegions[x, y], MapFlood.darkenColor, MapFlood.darkenColor);
            focusCamera.ForcedZoomTileDistance(this, 0);
            return;
        }
    }

    void UpdateMovementPath(Region region)
    {
        if (region == golem.CurrentLocation)
        {
            lastRegionSelected = null;
            callToActionWidget.SetData(Localize.Strings.T("GOLEM ALREADY IN THIS REGION"), CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_None);
        }
        else if (!CanMoveTo(region))
        {
            // The failure reasons are checked in order: terrain where the move cannot end, then a
            // lack of room for the golem, then, by elimination, a lack of speed.
            bool invalidTerrain = !Rules.CanEndMoveInTerrain(region.CurrentTerrainType, movement.MoveType, golem.golemClass);
            if (invalidTerrain)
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
            List<Region> noPathRegion = new List<Region>();
            noPathRegion.Add(region);
            // A red line is drawn to the single unreachable region.
            mapFlood.ConstructMovementLinePath(noPathRegion, Color.red);
        }
        else
        {
            gameModel.activeMap.FindPath(PathComplete, golem, movement.MoveType, 1, 0, golem.MoveIsDiagonal(movement.MoveType), region, false);
        }

        focusCamera.ClearPointsOfInterest(this);
        // lastRegionSelected may be null here when the golem's own region was chosen.
        focusCamera.AddPointOfInterest(this, lastRegionSelected);
    }

    private void PathComplete(PathResult path)
    {
        // OnPooled sets mapFlood to null, and this check stops a callback that arrives afterwards
        // from drawing.
        if (mapFlood == null)
            return;

        mapFlood.ConstructMovementLinePath(path.regionList, Color.white);

        // The prompt shows the cost from GetCost(1) and the movement name in upper case.
        callToActionWidget.SetData(Localize.Strings.T("CONFIRM {0} AP TO {1}", movement.GetCost(1), MovementName()), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
    }

    private void FloodComplete(PathResult path)
    {
        if (mapFlood == null)
            return;

        lastFlood = path;

        Region[,] mapRegions = gameModel.activeMap.MapRegions;
        int dimX = mapRegions.GetLength(0);
        int dimY = mapRegions.GetLength(1);

        // Darken all regions except for ones the Golem is able to move to.
        for (int x = 0; x < dimX; ++x)
            for (int y = 0; y < dimY; ++y)
                if (!path.regionList.Contains(mapRegions[x, y]))
                    mapFlood.SetFloodColor(mapRegions[x, y], MapFlood.darkenColor, MapFlood.darkenColor);

        // The zoom distance is the farthest reachable region's step distance from the golem. For
        // example, regions 1, 2 and 4 steps away give 4. An empty region list leaves int.MinValue.
        int maxIslandRegionDist = int.MinValue;
        int regionDist = 0;
        for (int i = 0; i < path.regionList.Count; ++i)
        {
            regionDist = IsoMath.ChessStepDistance(golem.CurrentLocation.worldGridPos, path.regionList[i].worldGridPos);
            if (regionDist > maxIslandRegionDist)
            {
                maxIslandRegionDist = regionDist;
            }
        }

        focusCamera.ForcedZoomTileDistance(this, maxIslandRegionDist);
    }

    #endregion game logic messages

    #region Data Helpers

    private string MovementName()
    {
        return movement.NameLocalize.ToUpperInvariant();
    }

    #endregion data helpers

    #region Region Selection
    void MovementRegionSelected(Region region, bool shouldPlayTapSound)
    {
        // Invalid terrain, a golem the player cannot control, or an unaffordable move all ignore
        // the selection.
        if (region == null || region.CurrentTerrainType == TerrainType.TerrainType_Invalid || !gameModel.CanControl(golem) || !CanAfford())
            return;

        // The previous arrow path is cleared before either a move or a new preview.
        mapFlood.ClearArrowPath(null);

        // A move needs the region to be already pending and also within the last flood.
        if (lastRegionSelected == region && CanMoveTo(region))
        {
            DoMove(region);
        }
        else
        {
            DoSelect(region, shouldPlayTapSound);
        }
    }

    void DoSelect(Region region, bool shouldPlayTapSound)
    {
        // Returns early on a repeat selection or on the golem's own region, so neither sound nor
        // region info is produced.
        if (region == lastRegionSelected || region == golem.CurrentLocation)
            return;

        lastRegionSelected = region;
        SetPreviewTargeting(lastRegionSelected);

        UpdateMovementPath(lastRegionSelected);

        if (CanMoveTo(region) && region != golem.CurrentLocation)
        {
            // An obliterating move applies only to a reachable region that has an obstruction, and
            // only when the golem is a Colossus.
            isObliterating = region.CurrentObstructionSize > 0 && golem.golemClass == GolemClass.GolemClass_Colossus;
            if (shouldPlayTapSound)
            {
                SoundManager.PlaySound(SoundConstants.SFX_STYLUS_POSITIVE_TAP_01);
            }
        }
        else
        {
            if (shouldPlayTapSound)
            {
                SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
            }
        }

        if (regionInfoModule != null)
        {
            regionInfoModule.Pool();
            regionInfoModule = null;
        }

        // Any earlier region info module is pooled above, so a new one is created for each
        // selection.
        regionInfoModule = RegionInfoModuleV7.CreateMe();
        regionInfoModule.SetData(region, golem, movement, infoCarousel);
        this.AddChild(regionInfoModule);

        Hidden = true;
    }

    void DoMove(Region region)
    {
        // The default ability is the golem's movement of this type, looked up by move type.
        int abilityPID = golem.GetGolemMovement(movement.MoveType).PID;
        if (isObliterating)
        {
            // For an obliterating move, the model is first told to set the colossus ability. That
            // ability's PID then replaces the movement's PID.
            gameModel.SetColossusObliterateMoveAbility(golem.PID, abilityPID, Network.player.guid);
            abilityPID = golem.colossusObliterateAbility.PID;
        }

        switch (movement.MoveType)
        {
            case MovementType.MovementType_Walk:
            case MovementType.MovementType_WalkAlt:
                SoundManager.PlaySound(SoundConstants.SFX_ACTION_WALK_00);
                break;
            case MovementType.MovementType_Fly:
                SoundManager.PlaySound(SoundConstants.SFX_ACTION_FLY_00);
                break;
            default:
                SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
                break;
        }
        gameModel.UseAbility(golem.PID, abilityPID, region.PID, 100, false, false, Network.player.guid);
        log.Debug(golem.ToString() + " is moving to region " + region.mapIndex);

        // invalidate
        lastRegionSelected = null;
        isObliterating = false;

        // reset the current view
        Hidden = false;
        if (regionInfoModule != null)
        {
            regionInfoModule.Pool();
            regionInfoModule = null;
        }

        infoCarousel.RefreshStatusTicker();
        infoCarousel.InfoCarousel.JumpToIndex(0);
    }

    private void ClearPreviewTargeting()
    {
        if (previewTargetInfo != null)
        {
            // Removes the preview this module pushed, so that at most one preview from it is
            // active at a time.
            gameModel.RemoveTargetingInfoPreview(previewTargetInfo);
        }
        previewTargetInfo = null;
    }

    private void SetPreviewTargeting(ICombatParticipant target)
    {
        ClearPreviewTargeting();
        // The preview is rebuilt for this movement on every call. A null target pushes it with no
        // target set.
        previewTargetInfo = new TargetingInfo(gameModel, movement);
        if (target != null)
        {
            previewTargetInfo.SetTarget(target);
        }
        gameModel.PushTargetingInfoPreview(previewTargetInfo);
    }

    #endregion region selection
}
