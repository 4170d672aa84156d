/*
 * Shows a selected region's info, cover and statuses, focuses the camera on it and draws a
 * movement flood. A deep-dive button press toggles a RegionDeepDiveInfoModuleV7 panel. SetData
 * must be called before the module is shown, because it fetches the game model, the focus camera
 * and a pooled MapFlood that the other methods use. HandleVisibility rebuilds the flood and camera
 * focus each time the module becomes visible. OnPooled and OnSleep hand back the deep-dive panel
 * and the carousel view; OnPooled also returns the flood and the camera registration.
 */
using System.Collections.Generic;
using GolemArcana;
using Localize;
using UnityEngine;

public class RegionInfoModuleV7 : UIModule
{
    [SerializeField] private UILabel regionSectionLabel;
    [SerializeField] private RegionInfoWidgetAnchorV7 infoAnchor;
    [SerializeField] private UILabel coverSectionLabel;
    [SerializeField] private RegionCoverInfoWidgetAnchorV7 coverAnchor;
    [SerializeField] private UILabel statusSectionLabel;
    [SerializeField] private RegionStatusWidgetAnchorV7[] statusAnchors;
    [SerializeField] private GameObject moreStatusesNotShown;

    [System.NonSerialized] private Region region;
    [System.NonSerialized] private Golem golem;
    [System.NonSerialized] private GolemMovement movement;

    private GolemInfoCarouselV6 infoCarousel;
    private GameRoot gameRoot;
    [System.NonSerialized] private GameModel gameModel;
    private MapFlood mapFlood;
    private CallToActionWidget callToActionWidget;
    private FocusCameraManagerV5 focusCamera;
    private PathResult lastFlood;
    /// <summary>
    /// Non-null only while the deep-dive panel is open; HandleMessage creates and pools it.
    /// </summary>
    private RegionDeepDiveInfoModuleV7 deepDiveModule;

    private static readonly string prefabName = "UIPrefabs/RegionInfoModuleV7";

    //POOLING
    public static RegionInfoModuleV7 CreateMe()
    {
        return GetModuleByType<RegionInfoModuleV7>(prefabName);
    }

    public void SetData(Region region, Golem golem, GolemMovement movement, GolemInfoCarouselV6 infoCarousel)
    {
        this.region = region;
        this.golem = golem;
        this.movement = movement;
        this.infoCarousel = infoCarousel;
        gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
        gameModel = gameRoot.GetGameModel();
        focusCamera = gameRoot.FocusCameraManager;
        // Makes the region this module's only camera point of interest. OnPooled unregisters the
        // module from the camera.
        focusCamera.IsOffset(this, true);
        focusCamera.ClearPointsOfInterest(this);
        focusCamera.AddPointOfInterest(this, region);
        regionSectionLabel.text = Strings.T("REGION");
        coverSectionLabel.text = Strings.T("COVER");
        statusSectionLabel.text = Strings.T("STATUS");
        callToActionWidget = gameRoot.GetHudScreenBranch().CallToActionWidget;

        //calculate valid destinations
        if (mapFlood != null)
        {
            gameModel.activeMap.PoolMapFlood(mapFlood);
        }
        mapFlood = gameModel.activeMap.GetMapFlood();
        int ignoreAllLayerMask = 0;
        mapFlood.gameObject.layer = ignoreAllLayerMask;
        UpdateMovementFlood();

        if (!infoAnchor.ObjectCreated)
        {
            infoAnchor.CreateObject();
        }
        infoAnchor.Widget.SetData(region, golem, movement);


        if (!coverAnchor.ObjectCreated)
        {
            coverAnchor.CreateObject();
        }
        coverAnchor.Widget.SetData(region, golem);

        //clear all status sections
        for (int index = 0; index < statusAnchors.Length; index++)
        {
            RegionStatusWidgetAnchorV7 statusAnchor = statusAnchors[index];
            statusAnchor.gameObject.SetActive(false);
        }

        //setup status effect info
        int statusesShown = 0;
        if (region.HasStatusEffect())
        {
            List<StatusEffect> activeStatuses = region.GetActiveStatusEffects();
            //remove any non-ability sources
            StatusEffect.FilterListByAbilitySource(activeStatuses);

            //fill in as many statuses as the objects allow
            statusesShown = 0;
            // Ability-source statuses fill the slots in list order until the slots run out.
            for (; statusesShown < activeStatuses.Count; statusesShown++)
            {
                if (statusesShown >= statusAnchors.Length)
                {
                    break;
                }

                var anchor = statusAnchors[statusesShown];
                anchor.gameObject.SetActive(true);
                if (!anchor.ObjectCreated)
                {
                    anchor.CreateObject();
                }
                var status = activeStatuses[statusesShown];
                anchor.Widget.SetData(status);
                anchor.Widget.HideBanner();
            }
        }

        // Slots left after the statuses take, in order, a mana well that is active and not off,
        // then a construct, each at most once. showRelic starts false, so the relic entry is never
        // added here. For example, with 4 slots, 3 statuses, an active mana well and a construct:
        // slots 0 to 2 get the statuses, slot 3 gets the mana well, the construct is not shown,
        // and statusesShown ends at 4.
        bool showManaWell = (region.ManaWell != null && region.ManaWell.isActive.Current && region.ManaWell.manaState.Current != ManaWell.ManaWellState.ManaWellState_Off);
		bool showRelic = false;
        bool showConstruct = (region.ActiveConstruct != null);
        for (int index = statusesShown; index < statusAnchors.Length; index++)
        {
            var anchor = statusAnchors[index];

            if (showManaWell)
            {
                statusesShown++;
                showManaWell = false;
                anchor.gameObject.SetActive(true);
                if (!anchor.ObjectCreated)
                {
                    anchor.CreateObject();
                }
                anchor.Widget.SetData(region, RegionStatusWidgetV7.RegionStatusType.RegionStatusType_ManaWell);
                anchor.Widget.HideBanner();
            }
            else if (showRelic)
            {
                statusesShown++;
                showRelic = false;
                anchor.gameObject.SetActive(true);
                if (!anchor.ObjectCreated)
                {
                    anchor.CreateObject();
                }
                anchor.Widget.SetData(region, RegionStatusWidgetV7.RegionStatusType.RegionStatusType_Relic);
                anchor.Widget.HideBanner();
            }
            else if (showConstruct)
            {
                statusesShown++;
                showConstruct = false;
                anchor.gameObject.SetActive(true);
                if (!anchor.ObjectCreated)
                {
                    anchor.CreateObject();
                }
                anchor.Widget.SetData(region, RegionStatusWidgetV7.RegionStatusType.RegionStatusType_Construct);
                anchor.Widget.HideBanner();
            }
        }

        if (infoCarousel != null)
        {
            // The carousel switches to movement view while this module is up; OnPooled and OnSleep
            // switch it back to golem info.
            infoCarousel.ShowGolemMovement(true, movement);
        }

        // The marker turns on whenever statusesShown reaches the slot count, which includes the
        // example above where all 4 of 4 slots are filled.
        moreStatusesNotShown.SetActive(statusesShown >= statusAnchors.Length);
        HandleVisibility();
    }

    protected override void OnPooled()
    {
        // The flood is returned only when the game model is known; otherwise an error is logged
        // and the reference is kept.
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

        if (infoCarousel != null)
        {
            infoCarousel.ShowGolemInfo(true);
        }

        if (deepDiveModule != null)
        {
            deepDiveModule.Pool();
            deepDiveModule = null;
        }

        base.OnPooled();
    }

    public override void OnSleep()
    {
        // Sleeping closes the deep-dive panel and restores the carousel's golem info, but keeps
        // the flood and the camera registration; HandleVisibility hides the flood.
        if (deepDiveModule != null)
        {
            deepDiveModule.Pool();
            deepDiveModule = null;
        }

        if (infoCarousel != null)
        {
            infoCarousel.ShowGolemInfo(true);
        }
    }

    protected override void HandleVisibility()
    {
        //toggle representation just in case not handled in CreateMe
        bool visibilityChanged = SetRepresentationActive(Visible);
        // Refresh runs only on a change to visible, not on every visibility call.
        if (visibilityChanged && Visible)
        {
            Refresh();
        }

        //handle flood visibility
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

        //handle visibility triggers on progressive widgets and describeables
        if (visibilityChanged && representationOn)
        {
            StartCoroutine(HandleVisibilityTriggers());
        }
    }

    public override void HandleMessage(UIMessage coreMessage)
    {
        ButtonMessage buttonMessage = coreMessage as ButtonMessage;
        // A deep-dive press toggles the panel. The first press creates it on the HUD branch rather
        // than as a child, which is why OnPooled and OnSleep pool it explicitly. A second press
        // pools it. The message is consumed in both cases.
        if (buttonMessage != null && buttonMessage.DeepDiveClicked)
        {
            if (deepDiveModule == null)
            {
                deepDiveModule = RegionDeepDiveInfoModuleV7.CreateMe();
                gameRoot.GetHudScreenBranch().AddChild(deepDiveModule);
                deepDiveModule.transform.position = Vector3.zero; //don't know why this is necessary
                deepDiveModule.SetData(region, golem, movement);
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

        base.HandleMessage(coreMessage);
    }

    //LOGIC
    private void Refresh()
    {
        if (mapFlood != null)
        {
            // Arrows and all region floods are cleared before the flood is rebuilt, so repeated
            // visibility changes do not stack paths.
            mapFlood.ClearArrowPath(null);
            mapFlood.ClearAllRegionFloods();
            UpdateMovementFlood();
        }

        //reconfigure point of interest so camera doesn't get stuck
        if (focusCamera != null)
        {
            focusCamera.ClearPointsOfInterest(this);
            focusCamera.AddPointOfInterest(this, region);
        }
    }

    private void UpdateMovementFlood()
    {
        //do not add movement flood if it has been handled by interactive path in the carousel
        if (infoCarousel == null)
        {
            // Draws a white movement path with this region as the only target.
            List<Region> targets = new List<Region>();
            targets.Add(region);
            mapFlood.ConstructMovementLinePath(targets, Color.white);
        }
    }

    public static string TypeString(Region region)
    {
        // Terrain types not listed here give an empty string.
        switch (region.CurrentTerrainType)
        {
            case TerrainType.TerrainType_Plains:
                {
                    return Strings.T("PLAINS");
                }
            case TerrainType.TerrainType_Chasms:
                {
                    return Strings.T("CHASMS");
                }
            case TerrainType.TerrainType_Deeps:
                {
                    return Strings.T("DEEPS");
                }
            case TerrainType.TerrainType_Deserts:
                {
                    return Strings.T("DESERTS");
                }
            case TerrainType.TerrainType_Hills:
                {
                    return Strings.T("HILLS");
                }
            case TerrainType.TerrainType_Mountains:
                {
                    return Strings.T("MOUNTAINS");
                }
            case TerrainType.TerrainType_Shallows:
                {
                    return Strings.T("SHALLOWS");
                }
            case TerrainType.TerrainType_Wastes:
                {
                    return Strings.T("WASTES");
                }
            case TerrainType.TerrainType_Pit:
                {
                    return Strings.T("PIT");
                }
            case TerrainType.TerrainType_Swamps:
                {
                    return Strings.T("SWAMPS");
                }
            case TerrainType.TerrainType_Void:
                {
                    return Strings.T("VOID");
                }
        }

        return string.Empty;
    }

    public static string LocationString(Region region)
    {
        if (region == null)
        {
            return Strings.T("NULL REGION SELECTED");
        }

        if (region.parentTile == null)
        {
            return Strings.T("REGION HAS NO PARENT TILE");
        }

        Tile regionTile = region.parentTile;
        string tileSetId = regionTile.tileRef.setID;
        string tileID = regionTile.tileRef.id;

        // regionId is the region's index in its tile's regions list, or -1 if the region is not in
        // it. The loop does not break, so the last match wins. For example, tile id 5, set id B
        // and index 2 format as Tile 5-B, Region 2 with the template as written.
        int regionId = -1;
        for (int index = 0; index < regionTile.regions.Count; index++)
        {
            if (regionTile.regions[index] == region)
            {
                regionId = index;
            }
        }

        return Strings.T("Tile {0}-{1}, Region {2}", tileID, tileSetId, regionId);
    }

    public static string DescriptionString(Region region)
    {
        return string.Empty;
    }
}
