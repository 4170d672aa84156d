/*
 * Runs the UI step where a golem is pushed to a region. SetData stores the push inputs and caches
 * the game model, focus camera and call-to-action widget. It then takes a map flood overlay from
 * the active map, and the handlers and OnPooled all depend on these. With the chosen behavior, the
 * allowed regions are flooded and the owner picks a destination with taps: one tap previews it,
 * and a second tap on the same region, or a confirm, commits it. Otherwise the destination is
 * resolved at once, a path is drawn and DisplaceGolem is called. FloodComplete stores lastFlood,
 * which CanSelect reads to decide whether a tapped region is allowed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GolemArcana;

public class GolemPushModuleV6 : UIModule
{
    /// <summary>
    /// Read only in Refresh, where its Owner decides whether the tap prompt is shown or the widget
    /// is hidden.
    /// </summary>
    [NonSerialized]
    Ability ability = null;
    [NonSerialized]
    Golem attacker = null;
    [NonSerialized]
    Golem target = null;
    MovementType movementType = MovementType.MovementType_Undefined;
    int distance = 0;
    PushBehavior pushBehavior = PushBehavior.PushBehavior_Undefined;
    bool isAttackerOwner = false;
    /// <summary>
    /// The committed destination, where null means nothing is committed yet. Once it is set, taps
    /// are ignored and a confirm press only broadcasts completion.
    /// </summary>
    Region directedRegion = null;
    [NonSerialized]
    List<Region> validRegions = null;

    GameRoot gameRoot = null;
    [NonSerialized]
    GameModel gameModel = null;
    MapFlood mapFlood = null;
    CallToActionWidget callToActionWidget = null;
    FocusCameraManagerV5 focusCamera = null;
    
    /// <summary>
    /// Set by FloodComplete and read by CanSelect. It is null until a flood has been built, and
    /// CanSelect rejects every region until then.
    /// </summary>
    PathResult lastFlood = null;
    [NonSerialized]
    Region lastRegionSelected = null;

	public static GolemPushModuleV6 CreateMe()
	{
        GolemPushModuleV6  retModule = GolemPushModuleV6.GetModuleByType<GolemPushModuleV6>(null);
        return retModule;
	}

    /// <summary>
    /// Must run before any message arrives, because the handlers dereference gameModel, mapFlood,
    /// callToActionWidget and focusCamera, and this method is what assigns them. It also
    /// dereferences target throughout.
    /// </summary>
    public void SetData(Ability ability, Golem attacker, Golem target, MovementType movementType, int distance, PushBehavior pushBehavior, bool isAttackerOwner, Region directedRegion = null, List<Region> validRegions = null)
    {
        this.ability = ability;
        this.attacker = attacker;
        this.target = target;
        this.movementType = movementType;
        this.distance = distance;
        this.pushBehavior = pushBehavior;
        this.isAttackerOwner = isAttackerOwner;
        this.directedRegion = directedRegion;
        this.validRegions = validRegions;

        gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
        gameModel = gameRoot.GetGameModel();

        focusCamera = gameRoot.FocusCameraManager as FocusCameraManagerV5;
        focusCamera.IsOffset(this, true);
        focusCamera.AddPointOfInterest(this, target as AbstractActor);

        callToActionWidget = gameRoot.GetHudScreenBranch().CallToActionWidget;

        // If the last OnPooled could not return the flood, because gameModel was null then, that
        // old flood is returned here first. This way the module holds only one flood at a time.
        if (mapFlood != null)
        {
            gameModel.activeMap.PoolMapFlood(mapFlood);
        }
        mapFlood = gameModel.activeMap.GetMapFlood();
        int outlineLayer = 0;
        mapFlood.gameObject.layer = outlineLayer;

        SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);

        // Update Visuals.
        if (pushBehavior == PushBehavior.PushBehavior_Chosen)
        {
            // Builds lastFlood and darkens the regions the target cannot end on. The destination
            // stays null until a tap sequence or a confirm commits it.
            UpdateMovementFlood();
            callToActionWidget.SetData(Localize.Strings.T("TAP REGION"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Tap);
        }
        else
        {
            // This needs to be called early because the arrow path doesn't draw to the region under lava.
            if (pushBehavior == PushBehavior.PushBehavior_Drag && directedRegion == null && attacker != null)
            {
                // A dead attacker is dragged towards from its last location. For example, if the
                // attacker's region can fit the target, the target ends there; if it cannot, the
                // target's own region is used, which leads to no displacement below.
                Region startLoc = attacker.Alive ? attacker.CurrentLocation : attacker.LastLocation;
                if (startLoc.CanFit(target))
                {
                    directedRegion = startLoc;
                    // The parameter shadows the field, so both are assigned. The parameter feeds
                    // the path and displacement below, and the field marks the destination as
                    // committed for the message handlers.
                    this.directedRegion = directedRegion;
                }
                else
                {
                    directedRegion = target.CurrentLocation;
                    this.directedRegion = directedRegion;
                }
            }
            else if (pushBehavior == PushBehavior.PushBehavior_Drag && directedRegion == null)
            {
                // With no attacker to drag towards, the target stays put.
                directedRegion = target.CurrentLocation;
                this.directedRegion = directedRegion;
            }

            // Passing false skips the CanSelect check, since lastFlood may not have been built on
            // this branch.
            UpdateMovementPath(directedRegion, false);

            // Completion is not broadcast here. Because the field is now set, the next confirm
            // press broadcasts it through HandleConfirmMessage.
            if (directedRegion != target.CurrentLocation)
            {
                gameModel.DisplaceGolem(target.PID, directedRegion.PID, (int)movementType, Network.player.guid);
                SoundManager.PlaySound(SoundConstants.SFX_GOLEM_PUSH_COMPLETE_00);
            }
        }

        HandleVisibility();
    }

    /// <summary>
    /// The flood is returned and cleared only while gameModel exists. Otherwise the error is logged
    /// and the reference kept, so the next SetData returns it instead.
    /// </summary>
    protected override void OnPooled()
    {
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

    /// <summary>
    /// Refresh runs only on the transition to visible, and it rebuilds the flood from scratch. The
    /// flood object's active state mirrors Visible on every call, while the visibility triggers
    /// start only when the representation has just turned on.
    /// </summary>
    protected override void HandleVisibility()
    {
        bool module_view_changed = SetRepresentationActive(Visible);
        if(module_view_changed && Visible)
        {
            Refresh();
        }
        
        if (mapFlood != null)
        {
            if (Visible)
            {
                mapFlood.gameObject.SetActive(true);
            }
            else
            {
                mapFlood.gameObject.SetActive(false);
            }
        }

        // wait a frame to turn on
        if (module_view_changed && representationOn)
        {
            StartCoroutine(HandleVisibilityTriggers());
        }
    }
    

    /// <summary>
    /// Button messages are handled here only when ConfirmClicked is set. All other messages that
    /// are neither selections nor confirms go to the base handler.
    /// </summary>
    public override void HandleMessage(UIMessage coreMessage)
    {
        var objectSelectMessage = coreMessage as ObjectSelectMessage;
        var buttonMessage = coreMessage as ButtonMessage;
        if (objectSelectMessage != null)
        {
            HandleObjectSelectMessage(objectSelectMessage);
        }
        else if (buttonMessage != null && buttonMessage.ConfirmClicked == true)
        {
            HandleConfirmMessage(buttonMessage);
        }
        else
        {
            base.HandleMessage(coreMessage);
        }
    }

    /// <summary>
    /// Taps count only for the owner, on a region, with the chosen behavior and before any commit.
    /// With confirm held, the tap is resent so that one tap commits at once: the first call records
    /// the region and the second sees the same region. The message is consumed even when it is
    /// ignored.
    /// </summary>
    void HandleObjectSelectMessage(ObjectSelectMessage message)
    {
        if(isAttackerOwner && message.IsRegion && pushBehavior == PushBehavior.PushBehavior_Chosen && directedRegion == null)
        {
            PushRegionSelected(message.Region);
            if(lastRegionSelected != null && message.ConfirmHeld == true && directedRegion == null)
            {
                PushRegionSelected(lastRegionSelected);
            }
        }

        message.Consumed = true;
    }

    /// <summary>
    /// Before a commit, a confirm replays the last tap. That replay commits the region when it is
    /// in the flood and shows the red preview again when it is not. A confirm from a non-owner is
    /// consumed and does nothing.
    /// </summary>
    public void HandleConfirmMessage(ButtonMessage message)
    {
        if (isAttackerOwner)
        {
            if(directedRegion != null)
            {
                gameModel.BroadcastUIDone(this.name);
            }
            else if(lastRegionSelected != null && directedRegion == null)
            {
                PushRegionSelected(lastRegionSelected);
            }
        }

        message.Consumed = true;
    }

    /// <summary>
    /// The tap prompt is shown whenever the game model reports that the ability's owner can be
    /// controlled here, whatever the push behavior. Otherwise the widget is hidden.
    /// </summary>
    void Refresh()
    {
        if (mapFlood != null)
        {
            mapFlood.ClearArrowPath();
            mapFlood.ClearAllRegionFloods();
            UpdateMovementFlood();
        }

        if (focusCamera != null)
        {
            focusCamera.ClearPointsOfInterest(this);
        }

        if (gameModel != null && gameModel.CanControl(ability.Owner))
        {
            // Update buttons
            if (callToActionWidget != null)
            {
                callToActionWidget.SetData(Localize.Strings.T("TAP REGION"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Tap);
            }
        }
        else
        {
            if (callToActionWidget != null)
            {
                callToActionWidget.Hide();
            }
        }
    }

    /// <summary>
    /// Builds the allowed set, then hands it to FloodComplete, which stores it and darkens
    /// everything outside it.
    /// </summary>
    void UpdateMovementFlood()
    {
        mapFlood.ClearAllRegionFloods();
        List<Region> regions;

        if (validRegions == null)
        {
            regions = gameModel.activeMap.GetNeighborRegions(target.CurrentLocation, distance);
            // The loop walks backwards so that RemoveAt never shifts an unvisited entry. For
            // example, with distance 1 and neighbours A, B and C where B fails CanEndHere, the
            // list becomes A and C, and then the current location is appended.
            for (int i = regions.Count - 1; i >= 0; --i) // Remove regions that a golem could not end his turn on.
            {
                Region r = regions[i];
                if (!r.CanEndHere(target, movementType))
                {
                    regions.RemoveAt(i);
                }
            }
            // Adding the current region makes staying put a valid choice. Committing it skips
            // DisplaceGolem in PushRegionSelected.
            regions.Add(target.CurrentLocation);
        }
        else
        {
            regions = validRegions;
        }

        // One default GridPathData is created per region, so the two lists passed to PathResult
        // have equal length.
        List<GridPathData> gridPath = new List<GridPathData>();
        for (int i = 0; i < regions.Count; ++i)
        {
            GridPathData gData = new GridPathData();
            gridPath.Add(gData);
        }
        
        PathResult path = new PathResult(regions, gridPath, true);
        FloodComplete(path);
    }

    /// <summary>
    /// Compares every map cell against the list, so the cost is cells times list length. Regions in
    /// the list keep whatever state ClearAllRegionFloods left them in.
    /// </summary>
    void FloodComplete(PathResult path)
    {
        lastFlood = path;
        // Color
        Region[,] mapRegions = gameModel.activeMap.MapRegions;
        int xSize = mapRegions.GetLength(0);
        int ySize = mapRegions.GetLength(1);

        for (int x = 0; x < xSize; ++x)
        {
            for (int y = 0; y < ySize; ++y)
            {
                if (!path.regionList.Contains(mapRegions[x, y]))
                {
                    mapFlood.SetFloodColor(mapRegions[x, y], MapFlood.darkenColor, MapFlood.darkenColor);
                }
            }
        }
    }

    /// <summary>
    /// When the check is requested and fails, a single-region red line and a negative prompt are
    /// shown. Otherwise FindPath is asked for a path to the region, with PathComplete as its
    /// callback. In both cases the camera refocuses on the region.
    /// </summary>
    void UpdateMovementPath(Region region, bool checkSelection)
    {
        if (checkSelection && !CanSelect(region))
        {
            callToActionWidget.SetData(Localize.Strings.T("GOLEM CANNOT BE PUSHED HERE"), CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_None);
            List<Region> regions = new List<Region>();
            regions.Add(region);
            mapFlood.ConstructMovementLinePath(regions, Color.red);
        }
        else
        {
            gameModel.activeMap.FindPath(PathComplete, target, movementType, 0, 0, true, region);
        }

        focusCamera.ClearPointsOfInterest(this);
        focusCamera.AddPointOfInterest(this, region);
    }

    /// <summary>
    /// This guard covers a path result that arrives after OnPooled has set mapFlood to null.
    /// </summary>
    void PathComplete(PathResult path)
    {
        if (mapFlood == null)
        {
            return;
        }
        mapFlood.ConstructMovementLinePath(path.regionList, Color.white);
    }

    bool CanSelect(Region region)
    {
        if (lastFlood != null && lastFlood.regionList.Contains(region))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Null regions and regions with unknown terrain are ignored. For example, a tap on allowed
    /// region A draws a white path and shows the confirm prompt, and a second tap on A commits it.
    /// A tap on a disallowed region B gives the red line, and tapping B again only repeats that
    /// preview, because CanSelect still fails.
    /// </summary>
    void PushRegionSelected(Region region)
    {
        if(region == null || region.CurrentTerrainType == TerrainType.TerrainType_Unknown)
        {
            return;
        }

        mapFlood.ClearArrowPath();

        if (lastRegionSelected == region && CanSelect(lastRegionSelected))
        {
            directedRegion = region;
            if (region != target.CurrentLocation)
            {
                gameModel.DisplaceGolem(target.PID, directedRegion.PID, (int)movementType, Network.player.guid);
                SoundManager.PlaySound(SoundConstants.SFX_GOLEM_PUSH_COMPLETE_00);
            }
            gameModel.BroadcastUIDone(this.name);
        }
        else
        {
            lastRegionSelected = region;

            // Passing true makes this preview fall back to the red line when the region is outside
            // lastFlood.
            UpdateMovementPath(lastRegionSelected, true);

            if(CanSelect(region))
            {
                callToActionWidget.SetData(Localize.Strings.T("CONFIRM SELECTION"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
                SoundManager.PlaySound(SoundConstants.SFX_STYLUS_POSITIVE_TAP_01);
            }
            else
            {
                SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
            }
        }
    }
}
