/*
 * Runs the UI step where a golem is teleported to a region. The allowed destinations are every map
 * region whose cover equals the given RegionCover, and the movement type comes from the target
 * itself. SetData caches the game model, camera and widget, switches the camera to a fixed
 * top-down map view, and builds the flood at once. There is no immediate-destination branch here:
 * the owner always picks by tapping. A first tap previews the region, and a second tap on the same
 * region, or a confirm, commits it through DisplaceGolem and BroadcastUIDone. lastFlood, set by
 * FloodComplete, is what CanSelect checks each tapped region against.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GolemArcana;

public class GolemTeleportModuleV6 : UIModule
{
    [NonSerialized]
    Ability ability = null;
    [NonSerialized]
    Golem target = null;
    /// <summary>
    /// This is the only filter on destinations: a region is allowed exactly when its
    /// CurrentRegionCover equals this value.
    /// </summary>
    RegionCover regionCover = RegionCover.RegionCover_Undefined;
    bool isAttackerOwner = false;
    /// <summary>
    /// Taken from the target in SetData, and then used for both FindPath and DisplaceGolem.
    /// </summary>
    MovementType movementType = MovementType.MovementType_Undefined;
    [NonSerialized]
    Region directedRegion = null;

    GameRoot gameRoot = null;
    [NonSerialized]
    GameModel gameModel = null;
    MapFlood mapFlood = null;
    CallToActionWidget callToActionWidget = null;
    FocusCameraManagerV5 focusCamera = null;
    
    PathResult lastFlood = null;
    /// <summary>
    /// The region from the first tap. A second tap on the same region commits it if CanSelect
    /// accepts it.
    /// </summary>
    [NonSerialized]
    Region lastRegionSelected = null;

	public static GolemTeleportModuleV6 CreateMe()
	{
        GolemTeleportModuleV6  retModule = GolemTeleportModuleV6.GetModuleByType<GolemTeleportModuleV6>(null);
        return retModule;
	}

    /// <summary>
    /// Must run before any message arrives, because the handlers dereference gameModel, mapFlood,
    /// callToActionWidget and focusCamera, which this method assigns.
    /// </summary>
    public void SetData(Ability ability, Golem target, RegionCover regionCover, bool isAttackerOwner)
    {
        this.ability = ability;
        this.target = target;
        this.regionCover = regionCover;
        this.isAttackerOwner = isAttackerOwner;
        movementType = target.GetGolemMovementType();

        gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
        gameModel = gameRoot.GetGameModel();

        focusCamera = gameRoot.FocusCameraManager as FocusCameraManagerV5;
        focusCamera.IsOffset(this, true);
        // Unlike push, no point of interest is added, and UpdateMovementPath does not refocus the
        // camera either.
        focusCamera.SetFixedTopDownMap(this, true, true);

        callToActionWidget = gameRoot.GetHudScreenBranch().CallToActionWidget;
        
        // A flood that OnPooled could not return, because gameModel was null, is returned here
        // before a new one is taken.
        if (mapFlood != null)
        {
            gameModel.activeMap.PoolMapFlood(mapFlood);
        }
        mapFlood = gameModel.activeMap.GetMapFlood();
        int outlineLayer = 0;
        mapFlood.gameObject.layer = outlineLayer;
        
        SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);

        // Update Visuals.

        UpdateMovementFlood();
        callToActionWidget.SetData(Localize.Strings.T("TAP REGION"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Tap);

        HandleVisibility();
    }

    /// <summary>
    /// The flood is returned and cleared only while gameModel exists. Otherwise the reference is
    /// kept for the next SetData to return.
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
    /// Refresh runs only on the transition to visible, and it rebuilds the flood. The flood
    /// object's active state follows Visible on every call.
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
    /// Only selections and confirm clicks are handled here. Everything else goes to the base
    /// handler.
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

    void HandleObjectSelectMessage(ObjectSelectMessage message)
    {
        // Unlike push, taps are still handled after a destination is set; the resend for a held
        // confirm is skipped once the first call has set one.
        if(isAttackerOwner && message.IsRegion)
        {
            TeleportRegionSelected(message.Region);
            if(lastRegionSelected != null && message.ConfirmHeld == true && directedRegion == null)
            {
                TeleportRegionSelected(lastRegionSelected);
            }
        }

        message.Consumed = true;
    }

    /// <summary>
    /// With a committed destination, a confirm broadcasts completion. Otherwise it replays the last
    /// tap, which commits that region if it is in the flood. Non-owners' presses are consumed and
    /// do nothing.
    /// </summary>
    public void HandleConfirmMessage(ButtonMessage message)
    {
        if (isAttackerOwner)
        {
            if(directedRegion != null)
            {
                gameModel.BroadcastUIDone(this.name);
            }
            else if(lastRegionSelected != null)
            {
                TeleportRegionSelected(lastRegionSelected);
            }
        }

        message.Consumed = true;
    }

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
        
        // The tap prompt is shown only when the ability's owner can be controlled here. Otherwise
        // the widget is hidden.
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
    /// Scans every map cell. The target's current region is included only if its cover matches. For
    /// example, on a 3x3 map with two matching cells, the list has two regions and the other seven
    /// get darkened. If nothing matches, every region is darkened and no tap can commit.
    /// </summary>
    void UpdateMovementFlood()
    {
        List<Region> regions = new List<Region>();
        Region[,] mapRegions = gameModel.activeMap.MapRegions;
        int xSize = mapRegions.GetLength(0);
        int ySize = mapRegions.GetLength(1);

        for (int x = 0; x < xSize; ++x)
        {
            for (int y = 0; y < ySize; ++y)
            {
                if (mapRegions[x, y].CurrentRegionCover == regionCover)
                {
                    regions.Add(mapRegions[x, y]);
                }
            }
        }

        // One default GridPathData is created per region, so the lists passed to PathResult match
        // in length.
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
    /// Stores the list for CanSelect, then darkens every map region that is not in it.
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
    /// A failed check shows a red single-region line and the negative prompt. Otherwise a path is
    /// requested with PathComplete as the callback.
    /// </summary>
    void UpdateMovementPath(Region region, bool checkSelection)
    {
        if (checkSelection && !CanSelect(region))
        {
            callToActionWidget.SetData(Localize.Strings.T("GOLEM CANNOT BE TELEPORTED HERE"), CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_None);
            List<Region> regions = new List<Region>();
            regions.Add(region);
            mapFlood.ConstructMovementLinePath(regions, Color.red);
        }
        else
        {
            gameModel.activeMap.FindPath(PathComplete, target, movementType, 0, 0, true, region);
        }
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
    /// A repeat tap on a selectable region commits it, calling DisplaceGolem only when the region
    /// differs from the target's location. Any other tap records the region and previews it, with a
    /// positive or negative sound.
    /// </summary>
    void TeleportRegionSelected(Region region)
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
