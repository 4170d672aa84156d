/*
 * Lets a player lay out a map by dragging tiles and zone markers on an overhead grid and checks
 * the layout for conflicts. Initialize must run first: it builds the camera, the shared highlight
 * object and the four popups that the other methods use without null checks. SetData then rebuilds
 * the tiles, the map bounds and the zones from a Scenario. Gesture messages arrive through
 * HandleMessage and are routed to camera control, HandleDrag or HandleTap. Those handlers share
 * draggingTile, draggingZone, selectedRegion, initialDragPoint and touchOffset, and every move or
 * rotation recomputes region grid positions, map bounds and overlap colours. OnPooled tears
 * everything down again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GolemArcana;

/// <summary>
/// MapBuilderMapModuleV7 summary:
/// Contains the input and acccess point for the map. Allows for creation of maps by dragging 
/// and dropping tiles onto a map layout. Also allows for changing the status and placement of 
/// Capture Zones, Deployment Locations and Mana Wells.
/// </summary>
public class MapBuilderMapModuleV7 : UIModule
{
    /// <summary>
    /// Resource path of the prefab that CreateMe asks UIModule.GetModuleByType to load for this
    /// module.
    /// </summary>
    static readonly string prefabName = "UIPrefabs/MapBuilderMapModuleV7";

    public GameObject mapHighlightPrefab;
    public GameObject mapTilePrefab;
    public GameObject mapRegionPrefab;
    public GameObject mapZonePrefab;
    
    /// <summary>
    /// The four popups are created once in SetupButtons and returned to their pool in OnPooled.
    /// HideZoneControls and HandlePress dereference them directly, so they must exist before any
    /// input arrives.
    /// </summary>
    private MapBuilderManaWellPopupModuleV7 manaWellPopup;
    private MapBuilderDeploymentPopupModuleV7 deploymentPopup;
    private MapBuilderCapturePopupModuleV7 capturePopup;
    private MapBuilderRegionInfoPopupModuleV7 regionInfoPopup;

    //Represents the region that currently has a popup or overlay for properties or info
    private GameObject mapHighlight;

    /// <summary>
    /// The tile currently picked for moving, rotating or deleting. When set, the shared highlight
    /// sits on it at triple scale.
    /// </summary>
    private Tile draggingTile;
    /// <summary>
    /// The region last hit on a tile. ShowRegionInfo reads it in info mode, and picking a zone
    /// resets it to null.
    /// </summary>
    private Region selectedRegion;

    /// <summary>
    /// Raises the shared highlight 3 units above the local origin of whatever tile, region or zone
    /// it is parented to.
    /// </summary>
    private Vector3 highlightOffset = new Vector3(0f, 3f, 0f);
    /// <summary>
    /// Grid offset from the touched cell to the picked item's origin. DragTile adds it to the
    /// touched cell so a tile keeps its position relative to the finger, while CreateTile resets it
    /// to zero.
    /// </summary>
    private GridPoint touchOffset = GridPoint.zero;
    /// <summary>
    /// Grid location of the tile or zone when it was picked. HandleRelease compares it with the
    /// zone's current location to tell a tap-and-release from a real move.
    /// </summary>
    private GridPoint initialDragPoint = GridPoint.invalid;

    //Min and Max world positions for the board
    int mapMinX = int.MinValue;
    /// <summary>
    /// GetMapOffset overwrites these placeholders from the placed tiles, and the two conversion
    /// methods read them to turn world cells into map-relative indices and back.
    /// </summary>
    int mapMinZ = int.MinValue;
    int mapMaxX = int.MaxValue;
    int mapMaxZ = int.MaxValue;

    //Width and Depth of the map in number of world coordinates
    private int mapWidth = 1;
    /// <summary>
    /// Recomputed by GetMapOffset as max minus min plus one, so a map spanning world x from -2 to 3
    /// is 6 wide. Both stay 0 while there are no tiles.
    /// </summary>
    private int mapDepth = 1;

    //These lists always exist on the UI and cannot be dumped
    [NonSerialized]
    public List<Tile> createdTiles = new List<Tile>();    
    /// <summary>
    /// Every zone marker placed on the map. SetData, DeleteZone and OnPooled destroy the objects,
    /// and ValidateZonePlacement, ValidateZoneOverlap and ValidateDeploymentZones scan this list.
    /// </summary>
    public List<MapBuilderZone> createdZones = new List<MapBuilderZone>();

    /// <summary>
    /// The zone currently picked. ShowZoneControls uses its type to choose which popup to fill.
    /// </summary>
    private MapBuilderZone draggingZone;

    /// <summary>
    /// While true, drag, pinch and rotation gestures are ignored, zone markers are hidden and taps
    /// open region info instead of zone popups.
    /// </summary>
    private bool infoMode;

    private FocusCameraV5 focusCamera;
    private FocusCameraManagerV5 focusCameraModule;

    /// <summary>
    /// True while either a tile or a zone is picked.
    /// </summary>
    public bool isDragging
    {
        get { return draggingTile != null || draggingZone != null; }
    }

    public FocusCameraV5 FocusCamera
    {
        get { return this.focusCamera; }
    }

    public FocusCameraManagerV5 FocusCameraManager
    {
        get { return focusCameraModule; }
    }

    [SerializeField]
    private GameObject CenterViewButton;

    [SerializeField]
    private GameObject TileControls;

    [SerializeField]
    private TweenPosition tweenDelete;

    [SerializeField]
    private TweenPosition tweenCW;

    [SerializeField]
    private TweenPosition tweenCCW;

    [SerializeField]
    private TweenPosition tweenInfo;

    [SerializeField]
    private UISprite infoBGSprite;

    [SerializeField]
    private UISprite infoIconSprite;

    /// <summary>
    /// Set by CreateZone. When true, HandleRelease opens the zone's popup even if the zone was
    /// moved. SelectZone clears it once a popup is shown.
    /// </summary>
    private bool showPopupOnDrop;
    private bool isInitialized = false;

    /// <summary>
    /// Create an instance of this module.  This is called by the UIModule Manager class and should not be manually called.
    /// </summary>
    public static MapBuilderMapModuleV7 CreateMe()
    {
        // The module comes from the UIModule lookup rather than being constructed, so every setup
        // step lives in Initialize.
        MapBuilderMapModuleV7 module = UIModule.GetModuleByType<MapBuilderMapModuleV7>(MapBuilderMapModuleV7.prefabName);

        return module;
    }

    /// <summary>
    /// Builds the camera, the highlight and the popups, then marks the module ready; SetData and
    /// gesture handling depend on this having run.
    /// </summary>
    public void Initialize()
    {
		// Update and HandleGestureMessage return early while this is false, so no input or timer
		// runs against a half-built camera or highlight.
		isInitialized = false;        
		
        //Create Camera
        focusCameraModule = new FocusCameraManagerV5();
        
        // The highlight is created once and reused across re-initialisation. It is moved between
        // tiles, regions and zones by reparenting rather than being recreated.
        if(mapHighlight == null)
        {
            mapHighlight = UnityEngine.Object.Instantiate(mapHighlightPrefab) as GameObject;
            mapHighlight.SetActive(false);
        }

        //Create Camera and Skybox           
        InitCamera();

        // SetCameraToMap needs the manager and the camera that InitCamera has just linked, so
        // these two calls must stay in this order.
        SetCameraToMap();

        SetupButtons();

        isInitialized = true;
    }

    /// <summary>
    /// Replaces any previous camera object with a new one parented to this module. It carries the
    /// skybox, the FocusCameraV5 driver and the GridDraw overlay.
    /// </summary>
    public void InitCamera() {                          

            // Destroying the old camera first keeps only one FocusCameraV5 under the module when
            // Initialize runs again.
            if (focusCamera != null)
                UnityEngine.Object.Destroy(focusCamera.gameObject);

            Camera newCamera = new GameObject(typeof(FocusCameraV5).Name).AddComponent<Camera>();
            newCamera.transform.parent = this.gameObject.transform;

            Skybox newSky = newCamera.gameObject.AddComponent<Skybox>();
            // Screens 1024 pixels wide or narrower load the low-resolution skybox material; wider
            // screens load the full one.
            newSky.material = Resources.Load<Material>(Screen.width <= 1024 ? "GolemSkyboxLowRes" : "GolemSkybox");

            focusCamera = newCamera.gameObject.AddComponent<FocusCameraV5>();

            focusCameraModule.SetFocusCamera(focusCamera);

            // GridDraw is added here, and its static GetNearestGridPosition is later used to snap
            // touches to the tile grid.
            GridDraw draw = newCamera.gameObject.AddComponent<GridDraw>();

            // These are static limits set on the type, so they apply to every FocusCameraV5 until
            // OnPooled restores the defaults. The zoom levels of 1000 and 3500 used elsewhere fall
            // inside this range.
            FocusCameraV5.MIN_ZOOM = 1000.0f;
            FocusCameraV5.MAX_ZOOM = 4500.0f;
        }

        /// <summary>
        /// Points the camera straight down at the world origin at zoom 3500, after dropping any
        /// focus points this module registered earlier.
        /// </summary>
        public void SetCameraToMap()
        {
            focusCameraModule.ClearPointsOfInterest(this);
            focusCameraModule.IsOverhead(this, true);
            focusCameraModule.AddPointOfInterest(this, new Vector3(0, 0, 0));
            focusCamera.SetZoomLevel(3500.0f);
        }

        /// <summary>
        /// Wires the delete tween's finish callback and creates any missing popups as children of
        /// this module, then hides all four.
        /// </summary>
        private void SetupButtons()
        {
            //Setup Buttons            
            tweenDelete.onFinished.Clear();                
            // The callback list is cleared before the handler is added, so repeated Initialize
            // calls never register TweenFinished twice.
            tweenDelete.onFinished.Add(new EventDelegate(TweenFinished));

            // Each popup is created only when missing. OnPooled sets them back to null, so the
            // next Initialize after pooling builds fresh ones.
            if(capturePopup == null)
            {
                capturePopup = MapBuilderCapturePopupModuleV7.CreateMe();
                AddChild(capturePopup);                
            }
            if(deploymentPopup == null)
            {
                deploymentPopup = MapBuilderDeploymentPopupModuleV7.CreateMe();
                AddChild(deploymentPopup);                
            }
            if(manaWellPopup == null)
            {
                manaWellPopup = MapBuilderManaWellPopupModuleV7.CreateMe();
                AddChild(manaWellPopup);                
            }
            if (regionInfoPopup == null)
            {
                regionInfoPopup = MapBuilderRegionInfoPopupModuleV7.CreateMe();
                AddChild(regionInfoPopup);                
            }

            // Passing null hides all four popups without calling any popup's OnClose.
            HideZoneControls(null);
        }

        /// <summary>
        /// Rebuilds the whole board from a scenario: destroys the existing tiles, recreates the
        /// required tiles, recomputes the bounds, then rebuilds the zones on top.
        /// </summary>
        public void SetData(Scenario scenario)
        {
            //Clear all created elements; this will reset input data           
            while(createdTiles.Count > 0)
            {                                              
                // The loop always takes index 0 and removes it before destroying it, so the list
                // shrinks to empty without skipping entries.
                Tile used = createdTiles[0];                                
                createdTiles.Remove(used);
                UnityEngine.Object.Destroy(used.gameObject);                
            }
                      
            // Tiles come first because zone positions are converted using the bounds that
            // GetMapOffset derives from them.
            for(int i = 0; i < scenario.requiredMapTiles.Length; i++)
            {                                
                TileInstance used = scenario.requiredMapTiles[i];
                string tileName = used.tileName;
                // Tiles are looked up by name in the tiles tab. Names with no widget are skipped
                // silently, so the rebuilt map can hold fewer tiles than the scenario lists.
                MapBuilderTileWidgetV7 tileWidget = MapBuilderModuleV7.MapBuilder.OptionsTray.tilesTab.GetTileWidget(tileName);
				if (tileWidget == null)
					continue;
                // CreateTile makes each new tile the dragging tile. The previous tile is released
                // then, and the last one is released by SetDraggingTile(null) at the end of this
                // method.
                Tile newTile = CreateTile(tileWidget.tileID, tileWidget.tileRef, tileWidget.tileMat);
                newTile.moveTile(used.tilePos);
                newTile.setOrientation((Tile.TileOrientation)used.tileOrientation);
				UpdateRegionPositions(newTile);
                // Marks the tray widget as used, which DeleteTile undoes through DeselectTile.
                tileWidget.SetSelectedState(true);
            }                       

            // Bounds must be current before the zone loops call convertRegionIndexToWorldPoint;
            // otherwise zone positions would be offset from stale or placeholder values.
            GetMapOffset();

            while (createdZones.Count > 0)
            {
                MapBuilderZone used = createdZones[0];
                createdZones.Remove(used);
                Destroy(used.gameObject);
            }

            //need this check since deployment data and capture data have different defaults
            DeploymentLocation fakeLocation = new DeploymentLocation();            
            // Each zone receives all three data records. The records that do not match its type
            // are filled with these defaults, and the capture default spans int.MinValue to
            // int.MaxValue.
            CaptureZone fakeCaptureZone = new CaptureZone(0, string.Empty, int.MinValue, int.MaxValue);
            ManaDistributionRule fakeManaRule = new ManaDistributionRule();

            //convert each deployment zone into its own local data
            for(int i = 0; i < scenario.deploymentLocations.Length; i++)
            {
                // Each CreateZone call also makes the new zone the dragging zone, which releases
                // the previous one.
                DeploymentLocation used = scenario.deploymentLocations[i];                
                MapBuilderZone zone = CreateZone(ZoneType.ZoneType_Deployment);                

                zone.SetData(ZoneType.ZoneType_Deployment, used, fakeCaptureZone, fakeManaRule);
                
                GridPoint worldPoint = used.position;
                // Scenario positions are map-relative indices. Adding mapMinX and mapMinZ turns
                // them into world cells: with mapMinX -3, index 0 becomes world x -3.
                worldPoint = convertRegionIndexToWorldPoint(worldPoint.x, worldPoint.y);
                zone.SetPosition(worldPoint);
            }

			// Capture locations go through the same create, fill and convert sequence, with the
			// capture record carrying the real data.
			for(int i = 0; i < scenario.captureLocations.Length; i++)
			{                
				CaptureZone used = scenario.captureLocations[i];
				MapBuilderZone zone = CreateZone(ZoneType.ZoneType_Deployment);

				zone.SetData(ZoneType.ZoneType_Control, fakeLocation, used, fakeManaRule);

				GridPoint worldPoint = used.position;
				worldPoint = convertRegionIndexToWorldPoint(worldPoint.x, worldPoint.y);
				zone.SetPosition(worldPoint);
			}

			// Mana distribution rules are restored the same way, with the mana rule carrying the
			// real data.
			for (int i = 0; i < scenario.manaDistributionRules.Length; i++)
			{
				ManaDistributionRule used = scenario.manaDistributionRules[i];
				MapBuilderZone zone = CreateZone(ZoneType.ZoneType_Deployment);

				zone.SetData(ZoneType.ZoneType_ManaWell, fakeLocation, fakeCaptureZone , used);

				GridPoint worldPoint = used.position;
				worldPoint = convertRegionIndexToWorldPoint(worldPoint.x, worldPoint.y);
				zone.SetPosition(worldPoint);
			}

            // Releasing the tile and zone that the loops left picked triggers one full
            // ValidateMapLayout and hides the popups.
            SetDraggingTile(null);
            SetDraggingZone(null);
            CenterCameraToMap();                       
        }      

        void Update()
        {
            if (!isInitialized)
                return;

            // Advances the shared RegionFlood timer each frame once the module is initialised.
            RegionFlood.incrementTimer();
        }

        /// <summary>
        /// Gestures are handled first. Any message still unconsumed afterwards is passed to the
        /// base handler for child elements.
        /// </summary>
        public override void HandleMessage(UIMessage coreMessage)
        {
            // A message already consumed by an earlier handler skips gesture handling and is not
            // forwarded.
            if (coreMessage.Consumed == false)
            {
                HandleGestureMessage(coreMessage);
            }

            // if the core lib has done the best it can to handle the system message, then pass it on down to the child UI elements
            if (coreMessage.Consumed == false)
            {
                // Before forwarding, every message except a render update is marked consumed, so
                // only render updates reach the base handler still unconsumed.
                coreMessage.Consumed = !(coreMessage is UIRenderUpdateMessage);

                base.HandleMessage(coreMessage);
            }
        }

        // Handle the gesture messages from the UI system
        protected virtual void HandleGestureMessage(UIMessage message)
        {           
            // Non-gesture messages and anything arriving before Initialize completes are ignored.
            UIGestureMessage gestureMessage = message as UIGestureMessage;
            if (isInitialized == false || gestureMessage == null)
                return;

            switch (gestureMessage.GestureType)
		    {
            // Holding both mouse buttons turns a drag into camera control; any other drag moves
            // the picked tile or zone.
            case UIGestures.GestureType.DRAG:
            case UIGestures.GestureType.SWIPE:
                    if (!infoMode)
                    {
                        if (UIGestures.GetLMBHeld() && UIGestures.GetRMBHeld())
                        {
                            focusCameraModule.HandleGestureMessage(gestureMessage);
                            message.Consumed = true; // make sure to consume this message!!!
                        }
                        else
                        {
                            HandleDrag(gestureMessage);
                        }
                    }
                    break;
            // A tap first closes the current zone's popup while draggingZone is still set, so its
            // OnClose runs. It then releases everything and lets HandleTap pick afresh.
            case UIGestures.GestureType.TAP:
                    HideZoneControls(draggingZone);
                    SetDraggingTile(null);
                    SetDraggingZone(null);
                    HandleTap(gestureMessage);
                    break;
            // Pinch and rotation always go to the camera outside info mode, and the message is
            // consumed so children do not also react.
            case UIGestures.GestureType.PINCH:
		    case UIGestures.GestureType.ROTATION:
                    if (!infoMode)
                    {
                        focusCameraModule.HandleGestureMessage(gestureMessage);
                        message.Consumed = true; // make sure to consume this message!!!
                    }
                    break;
			}			
        }

        /// <summary>
        /// If a zone popup is open when a finger goes down, the zone is released, which also hides
        /// the popups; the region info popup is not checked here.
        /// </summary>
        public void HandlePress()
        {
            //check to see if any popups are showing
            if (!deploymentPopup.Hidden || !capturePopup.Hidden || !manaWellPopup.Hidden)
            {                                
                //a pressing finger will close all popups; this will prevent them from 
                //re-opening if the user is dragging a zone
                SetDraggingZone(null);
            }
        }

        /// <summary>
        /// Ends a drag. Tiles are always released, which revalidates the layout. A zone either
        /// opens its popup or is released.
        /// </summary>
        public void HandleRelease()
        {
            if (infoMode)
                return;

            SetDraggingTile(null);

            // A zone that was not moved counts as a tap and opens its popup. So does a freshly
            // created zone flagged to show its popup on drop, even after a move. A zone that was
            // moved somewhere else is released.
            if (draggingZone != null)
            {
                if (showPopupOnDrop || draggingZone.zoneLocation == initialDragPoint)
                {
                    SelectZone(draggingZone);
                }
                else
                    SetDraggingZone(null);
            }            
            else
            {                
                SetDraggingZone(null);
            }            
        }

        //determine whether the user selected a tile, a zone, or mapspace
        private void GetInteractingItem(UIGestureMessage gestureMessage)
        {
            // Picking happens only when nothing is held, so for the rest of a drag gesture the
            // item picked on its first message stays in use.
            if (draggingTile != null || draggingZone != null)
                return;

            // The screen point is projected at a depth equal to the camera's height, which places
            // it on the ground plane under the overhead camera.
            Vector3 sp = gestureMessage.StartingPosition;
            sp.z = focusCamera.thisTransform.position.y;
            sp = focusCamera.thisCamera.ScreenToWorldPoint(sp);

            // The world point is snapped to the nearest grid position and divided by TILE_SCALE to
            // get integer grid cells.
            Vector3 gp = GridDraw.GetNearestGridPosition(sp, Tile.TILE_SCALE);

            int x = (int)(gp.x / Tile.TILE_SCALE);
            int y = (int)(gp.z / Tile.TILE_SCALE);
            GridPoint touchedGrid = new GridPoint(x, y);

            //offset from user's touch to tile origin
            //need this to do tile dragging
            int layerMask = LayerHelper.TouchInput;
            // The ray starts at the gesture's starting position and only hits colliders on the
            // TouchInput layer, which LayerHelper supplies as a layer index and is shifted into a
            // bitmask.
            Ray ray = focusCamera.thisCamera.ScreenPointToRay(gestureMessage.StartingPosition);
            int layer_mask = 1 << layerMask;
            RaycastHit hit;

            // On a hit, touchOffset becomes initialDragPoint minus the touched cell.
            // SetDraggingTile or SetDraggingZone has just set initialDragPoint, so a tile at (4,4)
            // touched at cell (5,3) gives an offset of (-1,1).
            if (Physics.Raycast(ray, out hit, focusCamera.thisCamera.farClipPlane, layer_mask))
            {
                if (hit.collider != null)
                {
                    GameObject go = hit.collider.gameObject;

                    MapBuilderZone newZone = go.GetComponent<MapBuilderZone>();
                    RegionRepresentation newRegion = go.GetComponent<RegionRepresentation>();

                    // A zone component on the hit object wins over a region component, and only
                    // one of tile or zone stays picked.
                    if (newZone != null)
                    {
                        //only select one at a time                        
                        SetDraggingTile(null);
                        selectedRegion = null;
                        SetDraggingZone(newZone);
                    }
                    else if (newRegion != null)
                    {
                        SetDraggingZone(null);
                        //get the local tile
                        Region rg = (Region)newRegion.parentActor;
                        selectedRegion = rg;
                        Tile pt = rg.parentTile;
                        // Touching any region picks its whole parent tile for dragging and also
                        // records the region for info mode.
                        SetDraggingTile(pt);
                    }

                    //allow the user to drag a zone without having to center it on their
                    //finger
                    touchOffset = (initialDragPoint - touchedGrid);
                }
            }
            else if (!infoMode)
            {
                // Outside info mode, touching empty space releases whatever was picked. In info
                // mode a miss keeps the current selection.
                SetDraggingTile(null);
                SetDraggingZone(null);
            }            
        }

        //HANDLE DRAGGING EVENT
        private void HandleDrag(UIGestureMessage gestureMessage)
        {
            // Picks the item on the first drag message only, then moves whichever of tile or zone
            // is held to the current finger position.
            GetInteractingItem(gestureMessage);

            if (draggingTile != null)
            {                                
                DragTile(gestureMessage.CurrentPosition);
            }
            else if (draggingZone != null)
            {                
                DragZone(gestureMessage.CurrentPosition);
            }            
        }

        //HANDLE TAP EVENT
        private void HandleTap(UIGestureMessage gestureMessage)
        {
            // Picks whatever is under the tap. The TAP case has already released the previous tile
            // and zone, so a fresh pick is always possible.
            GetInteractingItem(gestureMessage);            

            //in info mode, always allow the user to select a new region
            if (infoMode)
            {
                // ShowRegionInfo returns early when no region was hit, but the tile controls are
                // shown either way.
                ShowRegionInfo();
                ShowTileControls();
            }
            else if (draggingZone != null)
            {
                // Tapping a zone outside info mode opens the popup that matches its type.
                SelectZone(draggingZone);
            }            
        }

        /// <summary>
        /// Swaps the picked tile. Releasing the old one drops the camera focus points and
        /// revalidates the whole layout. Picking a new one attaches the highlight and shows the
        /// tile controls.
        /// </summary>
        public void SetDraggingTile(Tile tile)
        {
            // draggingTile is cleared before ValidateMapLayout runs, and the release step only
            // happens when a tile was actually held.
            if (draggingTile != null)
            {
                focusCameraModule.ClearPointsOfInterest(this);
                draggingTile = null;
                ValidateMapLayout();
            }

            // Passing null only releases. A tile argument also records its location in
            // initialDragPoint.
            draggingTile = tile;            

            if (draggingTile != null)
            {                                
                // The highlight is reparented to the tile and scaled 3x so it covers the whole
                // tile rather than a single region.
                mapHighlight.transform.parent = draggingTile.thisTransform;
                mapHighlight.SetActive(true);
                mapHighlight.transform.localPosition = highlightOffset;
                mapHighlight.transform.localScale = new Vector3(3f, 3f, 3f);

                initialDragPoint = draggingTile.tileLocation;
                ShowTileControls();
            }
        }

        /// <summary>
        /// Builds a tile object with its regions at grid (0,0) and orientation 0, picks it for
        /// dragging and adds it to createdTiles. Callers move and rotate it afterwards.
        /// </summary>
        public Tile CreateTile(string tileName, TileReference tileRef, Material tileMat)
        {            
            TileInstance used;
            used = new TileInstance();
            used.tileRef = tileRef;
            used.tileName = tileName;
            used.tileOrientation = 0;
            used.tilePos = new GridPoint(0, 0);

            // Both the tile and every region are instantiated from prefabs, and each region's
            // object is parented to the tile.
            GameObject tileObject = UnityEngine.Object.Instantiate(mapTilePrefab) as GameObject;
            Tile tile = tileObject.GetComponent<Tile>();
            tile.SetTileInstance(used, tileMat);
			

			//evaluate regions to instantiate
			int xOffset = -1;
            // Regions are laid out in rows three wide, with local x and z offsets starting at -1.
            int zOffset = -1;

            // Region index 0 lands at (-1,-1), index 2 at (1,-1), index 3 wraps to (-1,0) and
            // index 4 sits at the tile centre (0,0).
            for (int i = 0; i < tileRef.regions.Length; i++)
            {
                RegionReference rr = tileRef.regions[i];
                Region region = new Region();                              
                // The region object and the Region data are cross-linked through GameRep and
                // parentActor. GetInteractingItem relies on parentActor to find the tile from a
                // raycast hit.
                UnityEngine.Object newRegion = UnityEngine.Object.Instantiate(mapRegionPrefab, Vector3.zero, Quaternion.identity);
				GameObject go = (GameObject)newRegion;
                RegionRepresentation rr2 = go.GetComponent<RegionRepresentation>();
                region.GameRep = rr2;
                rr2.parentActor = region;
                region.parentTile = tile;
                rr2.thisTransform.parent = tile.thisTransform;
                // copied from RegionControllerBase's asRegionObject class
                rr2.thisTransform.localScale = Region.REGION_SCALE;
                rr2.thisTransform.localRotation = Quaternion.identity;

                // Initialisation from the region reference runs before the local position is set,
                // and the position is set here rather than in InitializeInstance.
                region.InitializeInstance(rr, null, -1, null);
                
                // Local offsets are multiplied by TILE_SCALE and raised 5 units above the tile.
                rr2.thisTransform.localPosition = new Vector3(xOffset * Tile.TILE_SCALE, 5, zOffset * Tile.TILE_SCALE);

                Vector3 temp = region.GameRep.thisTransform.position;
                // The world grid cell comes from the region's world position divided by
                // TILE_SCALE, so it already reflects the tile's own transform.
                GridPoint worldGridPos = new GridPoint(temp / Tile.TILE_SCALE);
                GridPoint tileGridPos = new GridPoint(xOffset, zOffset);
                region.setPosition(worldGridPos, tileGridPos);

                // Advances across the row; after x passes 1 it wraps back to -1 and starts the
                // next row.
                xOffset++;

                if (xOffset > 1)
                {
                    xOffset = -1;
                    zOffset++;
                }

				tile.regions.Add(region);                
            }            

            // A new tile starts with no finger offset, so the first DragTile places its origin
            // exactly on the touched cell.
            touchOffset = GridPoint.zero;            

            // Picking the new tile here releases any previously picked tile and triggers a full
            // layout validation for it.
            SetDraggingTile(tile);                                      

            createdTiles.Add(tile);
            
            return tile;
        }

        /// <summary>
        /// Recomputes each region's world cell and tile-local cell from its transform. This must
        /// follow any move or orientation change before overlaps or bounds are checked.
        /// </summary>
        private void UpdateRegionPositions(Tile t)
        {
            for(int i = 0; i < t.regionCount; i++)
            {
                Region r = t.regions[i];
                Vector3 temp = r.GameRep.thisTransform.position;                
                Vector3 temp2 = r.GameRep.thisTransform.localPosition;
                // World and local cells are both the transform position divided by TILE_SCALE,
                // taken from world and local space respectively.
                GridPoint worldGridPos = new GridPoint(temp/Tile.TILE_SCALE);
                GridPoint tileGridPos = new GridPoint(temp2/Tile.TILE_SCALE);
                r.setPosition(worldGridPos, tileGridPos);
            }
        }       

        /// <summary>
        /// Resets every region's colour, then marks in red each region whose world cell was already
        /// claimed by an earlier region. Those cells are returned.
        /// </summary>
        public List<GridPoint> ValidateMapLayout()
        {            
            List<GridPoint> overlappingCoords = new List<GridPoint>();

            // With no tiles, the result is a single invalid point rather than an empty list, so
            // callers cannot treat an empty map as valid.
            if(createdTiles.Count < 1)
            {
                overlappingCoords.Add(GridPoint.invalid);
                return overlappingCoords;
            }
            
            // Maps each x to the list of y values already seen, giving a lookup for occupied
            // cells.
            Dictionary<int, List<int>> rows = new Dictionary<int, List<int>>();

            //get tiles; track the region representation per map tile
            //if one already exists, false
            for(int i = 0; i < createdTiles.Count; i++)
            {
                Tile used = createdTiles[i];
                
                for(int j = 0; j < used.regionCount; j++)
                {
                    Region r = used.regions[j];
                    RegionFlood flood = r.GameRep.regionFlood;
                    // Every region is cleared before checking, so red left over from an earlier
                    // check disappears once its overlap is gone.
                    flood.SetColor(Color.clear, Color.clear);

                    GridPoint p = r.worldGridPos;
                    
                    List<int> cols = new List<int>();

                    // Only later duplicates turn red. If two regions share (2,5), the first is
                    // recorded and the second is flagged and listed once.
                    if (rows.TryGetValue(p.x, out cols))
                    {                        
                        if (cols.Contains(p.y))
                        {
                            flood.SetColor(Region.REGIONCOLOR_RED_LOW, Region.REGIONCOLOR_RED_HIGH);
                            overlappingCoords.Add(p);
                        }
                        else
                        {                            
                            cols.Add(p.y);
                            rows[p.x] = cols;
                        }
                    }
                    else
                    {                        
                        // The first region in a column starts a new y list for that x.
                        cols = new List<int>();
                        cols.Add(p.y);
                        rows[p.x] = cols;
                    }
                }
            }

            // An empty list means no two regions share a cell.
            return overlappingCoords;
        }

        /// <summary>
        /// Checks only the given tile's regions against every other tile. It colours just the given
        /// tile's overlapping regions red and returns their cells, and is used while dragging.
        /// </summary>
        public List<GridPoint> ValidateTilePosition(Tile baseTile)
        {
            List<GridPoint> overlappingCoords = new List<GridPoint>();

            // A null tile is logged and reported as a single invalid point.
            if (baseTile == null)
            {
                log.Error("Tried to validate tile position, but tile was null!");
                overlappingCoords.Add(GridPoint.invalid);
                return overlappingCoords;
            }

            for(int i = 0; i < baseTile.regionCount; i++)
            {
                Region rg = baseTile.regions[i];
                RegionFlood flood = rg.GameRep.regionFlood;
                // Only the base tile's regions are reset and recoloured; the other tiles keep
                // their current colours.
                flood.SetColor(Color.clear, Color.clear);
                GridPoint baseLocation = rg.worldGridPos;

                for(int j = 0; j < createdTiles.Count; j++)
                {
                    Tile curTile = createdTiles[j];

                    // The tile is skipped when compared with itself, so its own regions never
                    // count as overlaps.
                    if (curTile == baseTile)
                        continue;

                    for(int k = 0; k < curTile.regionCount; k++)
                    {
                        GridPoint point = curTile.regions[k].worldGridPos;

                        // Cells are compared by coordinates. A cell is listed once for each other
                        // tile region found at the same place.
                        if(baseLocation.x == point.x && baseLocation.y == point.y)
                        {                            
                            overlappingCoords.Add(baseLocation);
                            flood.SetColor(Region.REGIONCOLOR_RED_LOW, Region.REGIONCOLOR_RED_HIGH);
                        }
                    }
                }
            }

            return overlappingCoords;
        }

        /// <summary>
        /// Returns false as soon as any zone sits on a cell not covered by some tile region, and
        /// true when every zone is covered or there are no zones.
        /// </summary>
        public bool ValidateZonePlacement()
        {
            for(int i = 0; i < createdZones.Count; i++)
            {                
                MapBuilderZone mbz = createdZones[i];
                GridPoint point = mbz.zoneLocation;
                // The flag starts true and is cleared once a region is found at the zone's cell.
                // The outer break then stops scanning further tiles.
                bool invalidFound = true;

                for(int j = 0; j < createdTiles.Count; j++)
                {
                    // The flag is checked before scanning the next tile, so the search stops at
                    // the first matching region.
                    if (invalidFound == false)
                        break;

                    Tile t = createdTiles[j];

                    for(int k = 0; k < t.regionCount; k++)
                    {
                        GridPoint point2 = t.regions[k].worldGridPos;

                        if(point.x == point2.x && point.y == point2.y)
                        {
                            invalidFound = false;
                            break;
                        }
                    }
                }

                // A single uncovered zone fails the whole placement.
                if (invalidFound)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Combines the army bitfields of all deployment zones and requires every army index below
        /// the scenario's numberOfArmies to be present.
        /// </summary>
        public bool ValidateDeploymentZones()
        {             
            int numArmies = MapBuilderModuleV7.MapBuilder.ActiveScenario.numberOfArmies;                        
            int deploymentLocs = 0;

            for(int i = 0; i < createdZones.Count; i++)
            {
                MapBuilderZone zone = createdZones[i];

                if (zone.zoneType != ZoneType.ZoneType_Deployment)
                    continue;

                // Bitwise OR merges the fields, so one zone can cover several armies and zones
                // covering the same army do not conflict.
                deploymentLocs |= zone.deploymentData.applicableArmyIdx;
            }

            // Each army index from 0 up to numArmies-1 is checked with
            // GolemUtils.CheckBitfieldContainsArmy. With zero armies the loop does nothing and the
            // result is true.
            for (int i = 0; i < numArmies; i++)
            {
                if (!GolemUtils.CheckBitfieldContainsArmy(deploymentLocs, i))
                    return false;
            }

            return true;
        }
        
        /// <summary>
        /// Returns false when any other zone already occupies pos; the zone being moved is excluded
        /// so it can stay on its own cell.
        /// </summary>
        private bool ValidateZoneOverlap(MapBuilderZone zone, GridPoint pos)
        {
            for(int i = 0; i < createdZones.Count; i++)
            {
                MapBuilderZone zone2 = createdZones[i];

                if (zone2 == zone)
                    continue;

                // Grid points are compared with the == operator rather than field by field.
                if(zone2.zoneLocation == pos)
                {                                        
                    return false;
                }
            }

            return true;
        }        

        /// <summary>
        /// Releases any picked tile and zone, hides the popups, and leaves info mode, which
        /// refocuses the camera on the map centre.
        /// </summary>
        public void CenterCameraToMap()             
        {  
            SetDraggingTile(null);
            SetDraggingZone(null);            
    
            HideZoneControls(draggingZone);

            // Leaving info mode also re-activates every zone marker.
            SetInfoMode(false);
        }

        /// <summary>
        /// Averages the world positions of all tile objects. Tiles at x 0 and x 100 give a centre
        /// at x 50, and an empty map gives Vector3.zero.
        /// </summary>
        public Vector3 GetMapCenter()
        {
            Vector3 retVal = Vector3.zero;
            // Returning early with no tiles avoids dividing by zero.
            if (createdTiles.Count < 1)
                return retVal;

            //average the locations of all the tiles to get the map center
            for (int i = 0; i < createdTiles.Count; i++)
            {
                retVal += createdTiles[i].thisTransform.position;
            }

            // The sum is divided by the tile count to get the average position.
            retVal /= createdTiles.Count;            

            return retVal;
        }

        /// <summary>
        /// Scans every cell of every tile in world grid coordinates to find the map's minimum and
        /// maximum x and z, then derives width and depth from them.
        /// </summary>
        public void GetMapOffset()
        {          
            // Starting min at int.MaxValue and max at int.MinValue lets the first cell set all
            // four bounds. With no tiles they stay that way and width and depth stay 0.
            mapMinX = int.MaxValue;
            mapMinZ = int.MaxValue;
            mapMaxX = int.MinValue;
            mapMaxZ = int.MinValue;

            // Width and depth are zeroed so an empty map reports no size.
            mapWidth = 0;
            mapDepth = 0;
            
            //go through all the tiles and convert their positions to world coordinates
            for(int i = 0; i < createdTiles.Count; i++)
            {
                Tile tile = createdTiles[i];

                for(int j = 0; j < tile.tileRef.depth; j++)
                {
                    for(int k = 0; k < tile.tileRef.width; k++)
                    {
                        // Each cell of the tile's reference footprint is converted through the
                        // tile, so its position and orientation are reflected in the bounds.
                        GridPoint worldPoint = tile.convertTilePointToWorld(k, j);

                        if (worldPoint.x < mapMinX)
                            mapMinX = worldPoint.x;
                        if (worldPoint.x > mapMaxX)
                            mapMaxX = worldPoint.x;

                        if (worldPoint.y < mapMinZ)
                            mapMinZ = worldPoint.y;
                        if (worldPoint.y > mapMaxZ)
                            mapMaxZ = worldPoint.y;
                    }
                }

                // Recomputed after every tile, so after the loop these hold the final span. With
                // mapMinX -2 and mapMaxX 3 the width is 6.
                mapWidth = mapMaxX - mapMinX + 1;
                mapDepth = mapMaxZ - mapMinZ + 1;                
            }            
        }

        //For the purposes of deployment / capture / mana well placement, we convert world coordinates into
        //local coordinates.  We do this so that the map layout can be saved relative to the map origin and
        //scaled appropriately
        public GridPoint convertWorldPointToRegionIndex(int nx, int ny)
        {
            // Subtracts the map's minimum corner, so the lowest occupied world cell becomes index
            // (0,0). The result is valid only while the bounds are current.
            GridPoint retVal = new GridPoint(nx - mapMinX, ny - mapMinZ);
            
            // Negative indices, and indices beyond the map's width or depth, return
            // GridPoint.invalid.
            if (retVal.x < 0 || retVal.x > mapWidth || retVal.y < 0 || retVal.y > mapDepth)
            {
                return GridPoint.invalid;
            }
            
            return retVal;
        }

        //Converts back to world coordinates
        public GridPoint convertRegionIndexToWorldPoint(int nx, int ny)
        {
            // Inverse of convertWorldPointToRegionIndex. There is no range check, so any index
            // maps to a world cell.
            return new GridPoint(nx + mapMinX, ny + mapMinZ);
        }        

        /// <summary>
        /// Flips info mode through SetInfoMode, which handles the camera, the button colours and
        /// zone visibility.
        /// </summary>
        public void ToggleInfoMode()
        {
            SetInfoMode(!infoMode);
        }

        /// <summary>
        /// Entering info mode highlights the info button, zooms onto the picked tile and hides
        /// every zone marker. Leaving it restores the colours, recentres the camera on the map,
        /// releases the tile and shows the zones again.
        /// </summary>
        public void SetInfoMode(bool mode)
        {
            infoMode = mode;

            if (infoMode)
            {                                
                //Set Info Mode Colors                                
                infoBGSprite.color = MapBuilderModuleV7.MAPBUILDER_HIGHLIGHT_FRAME_COLOR;
                infoIconSprite.color = MapBuilderModuleV7.MAPBUILDER_HIGHLIGHT_FRAME_COLOR;                

                // ZoomOnTile reads draggingTile's position, so info mode expects a tile to be
                // picked when it is switched on.
                ZoomOnTile();

                // Zone markers are deactivated so they neither show nor take raycasts while
                // regions are being inspected.
                for(int i = 0; i < createdZones.Count; i++)
                {
                    MapBuilderZone mbz = createdZones[i];
                    mbz.gameObject.SetActive(false);
                }
            }
            else
            {                                
                //switch colors off                
                infoBGSprite.color = Color.white;
                infoIconSprite.color = Color.white;

                // Focus points are cleared first so the map centre becomes the only point of
                // interest.
                focusCameraModule.ClearPointsOfInterest(this);

                Vector3 newFocus = GetMapCenter();
                focusCameraModule.AddPointOfInterest(this, newFocus);
                focusCamera.SetZoomLevel(3500.0f);
                focusCameraModule.focusCamera.SetRotation(0.0f);

                // Releasing the tile also runs a full layout validation.
                SetDraggingTile(null);

                for(int i = 0; i < createdZones.Count; i++)
                {
                    MapBuilderZone mbz = createdZones[i];
                    mbz.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Advances the picked tile one step clockwise, then updates its region cells, the map
        /// bounds and the overlap colours. It does nothing when no tile is picked.
        /// </summary>
        public void RotateTileClockwise()
        {
            if (draggingTile == null)
                return;

            Tile.TileOrientation curOrientation = draggingTile.tileOrientation;

            // North goes to East, East to South, South to West and West back to North.
            switch (curOrientation)
            {
                case Tile.TileOrientation.TileOrientation_North:
                    curOrientation = Tile.TileOrientation.TileOrientation_East;
                    break;
                case Tile.TileOrientation.TileOrientation_East:
                    curOrientation = Tile.TileOrientation.TileOrientation_South;
                    break;
                case Tile.TileOrientation.TileOrientation_South:
                    curOrientation = Tile.TileOrientation.TileOrientation_West;
                    break;
                case Tile.TileOrientation.TileOrientation_West:
                    curOrientation = Tile.TileOrientation.TileOrientation_North;
                    break;
            }
            
            // Orientation changes move the regions, so their cells are refreshed before the bounds
            // and overlaps are recomputed.
            draggingTile.setOrientation(curOrientation);
            UpdateRegionPositions(draggingTile);

            // Rotation can change a non-square tile's footprint, so the bounds are refreshed
            // before validating.
            GetMapOffset();

            ValidateMapLayout();
        }

        /// <summary>
        /// Mirror of RotateTileClockwise: North goes to West, West to South, South to East and East
        /// back to North.
        /// </summary>
        public void RotateTileCounterClockwise()
        {
            if (draggingTile == null)
                return;

            Tile.TileOrientation curOrientation = draggingTile.tileOrientation;

            switch (curOrientation)
            {
                case Tile.TileOrientation.TileOrientation_North:
                    curOrientation = Tile.TileOrientation.TileOrientation_West;
                    break;
                case Tile.TileOrientation.TileOrientation_East:
                    curOrientation = Tile.TileOrientation.TileOrientation_North;
                    break;
                case Tile.TileOrientation.TileOrientation_South:
                    curOrientation = Tile.TileOrientation.TileOrientation_East;
                    break;
                case Tile.TileOrientation.TileOrientation_West:
                    curOrientation = Tile.TileOrientation.TileOrientation_South;
                    break;
            }

            draggingTile.setOrientation(curOrientation);
            UpdateRegionPositions(draggingTile);

            GetMapOffset();

            ValidateMapLayout();
        }

        /// <summary>
        /// Removes the picked tile from the map and frees its tray widget, then recomputes the
        /// bounds and revalidates. It does nothing when no tile is picked.
        /// </summary>
        public void DeleteTile()
        {
            if (draggingTile == null)
                return;

            Tile deletedTile = draggingTile;

            // Popups and the highlight are hidden first. The highlight is detached from its parent
            // here, so destroying the tile does not take the shared highlight with it.
            SelectZone(null);

            createdTiles.Remove(deletedTile);
            // Deselecting in the tray undoes the SetSelectedState(true) made when the tile was
            // placed.
            MapBuilderModuleV7.MapBuilder.OptionsTray.tilesTab.DeselectTile(deletedTile.tileInstance);
            Destroy(deletedTile.gameObject);

            // The bounds and the overlap colours now reflect the map without the deleted tile.
            GetMapOffset();

            ValidateMapLayout();
        }

        /// <summary>
        /// Slides the four options tray tabs offscreen and points the camera at the picked tile at
        /// zoom 1000 with rotation reset.
        /// </summary>
        public void ZoomOnTile()
        {
            // All four tray tabs are hidden so the zoomed view is unobstructed.
            MapBuilderModuleV7.MapBuilder.OptionsTray.tilesTab.SetOnscreen(false);
            MapBuilderModuleV7.MapBuilder.OptionsTray.zonesTab.SetOnscreen(false);
            MapBuilderModuleV7.MapBuilder.OptionsTray.scenarioDataTab.SetOnscreen(false);
            MapBuilderModuleV7.MapBuilder.OptionsTray.menuTab.SetOnscreen(false);

            focusCameraModule.ClearPointsOfInterest(this);
            // draggingTile is dereferenced without a check, so a tile must be picked before this
            // is called.
            focusCameraModule.AddPointOfInterest(this, draggingTile.thisTransform.position);
            focusCamera.SetZoomLevel(1000.0f);
            focusCameraModule.focusCamera.SetRotation(0.0f);
        }

        /// <summary>
        /// Activates the tile controls container and plays each button's slide-in tween forward.
        /// </summary>
        private void ShowTileControls()
        {
            TileControls.SetActive(true);
            tweenCW.PlayForward();
            tweenCCW.PlayForward();
            tweenDelete.PlayForward();
            tweenInfo.PlayForward();
        }

        /// <summary>
        /// Centres the camera on the selected region at zoom 1000, fills the region info popup and
        /// moves the highlight onto that region at unit scale.
        /// </summary>
        public void ShowRegionInfo()
        {
            if (selectedRegion == null)
                return;

            focusCameraModule.ClearPointsOfInterest(this);
            Vector3 newFocus = selectedRegion.GameRep.thisTransform.position;
            focusCameraModule.AddPointOfInterest(this, newFocus);
            focusCamera.SetZoomLevel(1000.0f);
            focusCameraModule.focusCamera.SetRotation(0.0f);

            // The popup is filled here. CloseRegionInfo hides it again, as do HideZoneControls and
            // SelectZone(null).
            regionInfoPopup.SetData(selectedRegion);

            // The highlight is reparented to the single region and kept at unit scale, unlike the
            // 3x scale used for a whole tile.
            mapHighlight.transform.parent = selectedRegion.GameRep.thisTransform;
            mapHighlight.SetActive(true);
            mapHighlight.transform.localPosition = highlightOffset;
            mapHighlight.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Hides the region popup and, if a tile is still picked, moves the highlight back onto
        /// that tile at 3x scale.
        /// </summary>
        public void CloseRegionInfo()
        {
            regionInfoPopup.Hidden = true;

            // Without a picked tile the highlight stays on the region it was last placed on.
            if (draggingTile != null)
            {
                mapHighlight.transform.parent = draggingTile.thisTransform;
                mapHighlight.SetActive(true);
                mapHighlight.transform.localPosition = highlightOffset;
                mapHighlight.transform.localScale = new Vector3(3f, 3f, 3f);
            }
        }

        /// <summary>
        /// Plays the tile control tweens backwards. When the delete tween reaches its start
        /// position, TweenFinished deactivates the whole container.
        /// </summary>
        public void ReturnToMapView()
        {
            tweenCW.PlayReverse();
            tweenCCW.PlayReverse();
            tweenDelete.PlayReverse();
            tweenInfo.PlayReverse();
        }

        /// <summary>
        /// Moves the picked tile so its origin follows the finger plus touchOffset, then refreshes
        /// region cells and map bounds and marks this tile's overlaps red.
        /// </summary>
        public void DragTile(Vector3 currentScreenPos)
        {
            Camera cam = focusCamera.thisCamera;
            // The camera height is used as the projection depth, so the screen point lands on the
            // ground plane.
            currentScreenPos.z = (focusCamera.thisTransform.position.y);
            Vector3 sp = cam.ScreenToWorldPoint(currentScreenPos);

            // The world point is snapped to the grid and divided by TILE_SCALE to get the cell
            // under the finger.
            Vector3 gp = GridDraw.GetNearestGridPosition(sp, Tile.TILE_SCALE);

            int x = (int)(gp.x / Tile.TILE_SCALE);
            int y = (int)(gp.z / Tile.TILE_SCALE);
            GridPoint touchedGrid = new GridPoint(x, y);

            // Adding touchOffset keeps the tile under the finger where it was grabbed: grabbed one
            // cell right of its origin, the origin stays one cell left of the finger.
            draggingTile.moveTile(touchedGrid + touchOffset);            
			UpdateRegionPositions(draggingTile);            
			GetMapOffset();
            // Only this tile's overlaps are checked while dragging. The full ValidateMapLayout
            // runs when the tile is released.
            ValidateTilePosition(draggingTile);            
        }

        /// <summary>
        /// Moves the picked zone to the grid cell under the finger; touchOffset is not applied
        /// here.
        /// </summary>
        public void DragZone(Vector3 currentScreenPos)
        {
            Camera cam = focusCamera.thisCamera;

            currentScreenPos.z = (focusCamera.thisTransform.position.y);

            Vector3 sp = cam.ScreenToWorldPoint(currentScreenPos);
            Vector3 gp = GridDraw.GetNearestGridPosition(sp, Tile.TILE_SCALE);

            int x = (int)(gp.x / Tile.TILE_SCALE);
            int y = (int)(gp.z / Tile.TILE_SCALE);
            GridPoint touchedGrid = new GridPoint(x, y);
                       
            // A zone never moves onto a cell held by another zone. It stays on its last valid cell
            // until the finger reaches a free one.
            if (ValidateZoneOverlap(draggingZone, touchedGrid))
            {
                draggingZone.SetPosition(touchedGrid);
            }

        }
        
        /// <summary>
        /// Creates a zone marker of the given type with default data, picks it for dragging and
        /// registers it in createdZones. The caller sets its position.
        /// </summary>
        public MapBuilderZone CreateZone(ZoneType zoneType, bool showPopupOnDrop = false)
        {
            // Stored on the module rather than the zone, so only the most recently created zone's
            // flag is in effect at a time.
            this.showPopupOnDrop = showPopupOnDrop;

            GameObject obj = UnityEngine.Object.Instantiate(mapZonePrefab) as GameObject;
            MapBuilderZone zone = obj.GetComponent<MapBuilderZone>();

            //need this check since deployment data and capture data have different defaults
            DeploymentLocation initDepLoc = new DeploymentLocation();
            // Every zone gets all three data records, and the ones that don't match its type keep
            // these defaults.
            CaptureZone initCaptureData = new CaptureZone(0, string.Empty, int.MinValue, int.MaxValue);
            ManaDistributionRule initManaData = new ManaDistributionRule();

            // New mana wells start with 6 mana on both sides and are active, visible at start and
            // degrading.
            initManaData.largeSideMana = 6;
            initManaData.smallSideMana = 6;
            initManaData.isActive = true;
            initManaData.visibleAtStart = true;
            initManaData.wellDegrades = true;

            // The zone's own SetData receives the type and all three records; ZoneType decides
            // which record applies.
            zone.SetData(zoneType, initDepLoc, initCaptureData, initManaData);                

            // Picking the new zone releases any previous one and records its starting location in
            // initialDragPoint.
            SetDraggingZone(zone);

            createdZones.Add(zone);

            return zone;            
        }

        /// <summary>
        /// Creates a zone of the same type and copies its deployment, capture and mana records. The
        /// position is not copied, so the caller must place the duplicate.
        /// </summary>
        public MapBuilderZone DuplicateZone(MapBuilderZone zone)
        {            
            // The duplicate is created with showPopupOnDrop false, so releasing it after a move
            // does not open its popup.
            MapBuilderZone newZone = CreateZone(zone.zoneType);
            newZone.SetDeploymentData(zone.deploymentData);
            newZone.SetCaptureData(zone.captureData);
            newZone.SetManaRule(zone.manaRule);
            return newZone;
        }

        /// <summary>
        /// Hides the popups and highlight, then removes and destroys the given zone and revalidates
        /// the tile layout.
        /// </summary>
        public void DeleteZone(MapBuilderZone zone)
        {
            MapBuilderZone deletedZone = zone;

            // SelectZone(null) detaches the highlight before the zone is destroyed, so the shared
            // highlight survives.
            SelectZone(null);

            createdZones.Remove(deletedZone);            
            Destroy(deletedZone.gameObject);

            // This validation only recolours tile overlaps; zone placement is checked separately
            // by ValidateZonePlacement.
            ValidateMapLayout();
        }

        /// <summary>
        /// Swaps the picked zone. Releasing the old one drops camera focus and revalidates the
        /// layout. Popups and the highlight are always reset, and a new zone gets the highlight and
        /// records its start cell.
        /// </summary>
        public void SetDraggingZone(MapBuilderZone zone)
        {            
            // The old zone is cleared only after ValidateMapLayout runs, and both steps happen
            // only when a zone was held.
            if (draggingZone != null)
            {
                focusCameraModule.ClearPointsOfInterest(this);                
                ValidateMapLayout();
                draggingZone = null;
            }
                            
            // draggingZone is already null here, so SelectZone hides every popup without calling
            // the old zone's OnClose.
            SelectZone(null);

            draggingZone = zone;


            if(draggingZone != null)
            {                                
                mapHighlight.transform.parent = draggingZone.thisTransform;
                mapHighlight.SetActive(true);
                mapHighlight.transform.localPosition = highlightOffset;
                mapHighlight.transform.localScale = Vector3.one;


                // The starting cell is kept so HandleRelease can tell an unmoved tap from a drag.
                initialDragPoint = draggingZone.zoneLocation;
            }            
        }

        /// <summary>
        /// With a zone, moves the highlight onto it and shows the popup for draggingZone's type.
        /// With null, detaches and hides the highlight, slides the tile controls away and hides
        /// every popup.
        /// </summary>
        public void SelectZone(MapBuilderZone zone)
        {            
            // Captured before any change so the null branch can call OnClose on the zone that was
            // held when this was called.
            MapBuilderZone oldZone = draggingZone;

            if (zone != null)
            {
                // Once a popup is shown for a zone, later drops no longer force it open.
                showPopupOnDrop = false;                

                mapHighlight.transform.parent = zone.thisTransform;
                mapHighlight.SetActive(true);
                mapHighlight.transform.localPosition = highlightOffset;
                mapHighlight.transform.localScale = Vector3.one;

                // The popup is chosen from draggingZone, not from the argument, so callers pass
                // the zone that is currently picked.
                ShowZoneControls();
            }
            else
            {                                
                // Detaching the highlight keeps it alive when the tile or zone it was parented to
                // is destroyed next.
                mapHighlight.transform.parent = null;
                mapHighlight.SetActive(false);
                ReturnToMapView();
                // HideZoneControls with the previous zone also hides the region info popup.
                HideZoneControls(oldZone);
            }
        }

        /// <summary>
        /// Fills the popup that matches the picked zone's type: control zones use the capture
        /// popup, deployment zones the deployment popup and mana wells the mana well popup.
        /// </summary>
        private void ShowZoneControls()
        {
            if (draggingZone == null)
                return;

            switch (draggingZone.zoneType)
            {
                case ZoneType.ZoneType_Control:
                    capturePopup.SetData(draggingZone);
                    break;
                case ZoneType.ZoneType_Deployment:
                    deploymentPopup.SetData(draggingZone);
                    break;
                case ZoneType.ZoneType_ManaWell:
                    manaWellPopup.SetData(draggingZone);
                    break;
            }           
        }

        /// <summary>
        /// Closes the popup of the currently picked zone through its OnClose, then hides all
        /// popups.
        /// </summary>
        public void CloseAllZonePopups()
        {
            HideZoneControls(draggingZone);
        }

        /// <summary>
        /// Calls OnClose only on the popup matching the given zone's type, then hides all four
        /// popups. Passing null just hides them.
        /// </summary>
        private void HideZoneControls(MapBuilderZone lastZone)
        {            
            if (lastZone != null)
            {
                switch (lastZone.zoneType)
                {
                    case ZoneType.ZoneType_Control:
                        capturePopup.OnClose();
                        break;
                    case ZoneType.ZoneType_Deployment:
                        deploymentPopup.OnClose();
                        break;
                    case ZoneType.ZoneType_ManaWell:
                        manaWellPopup.OnClose();
                        break;
                }
            }

            // All four popups are hidden whether or not a zone was given, including the region
            // info popup.
            deploymentPopup.Hidden = true;
            capturePopup.Hidden = true;
            manaWellPopup.Hidden = true;
            regionInfoPopup.Hidden = true;            
        }

        /// <summary>
        /// Runs whenever the delete tween finishes in either direction, but only hides the tile
        /// controls once it is back at its start position, which happens after ReturnToMapView.
        /// </summary>
        private void TweenFinished()
        {             
            // Comparing the local position with the tween's from value tells a finished reverse
            // from a finished forward play.
            if (tweenDelete.transform.localPosition == tweenDelete.from)
            {
                TileControls.SetActive(false);
            }
        }
        
        /// <summary>
        /// Shows or hides the centre view button. Hiding it also releases any picked tile and zone,
        /// which validates the layout and hides the popups.
        /// </summary>
        public void SetTileControlsVisible(bool isVisible)
        {
            CenterViewButton.SetActive(isVisible);
            if (!isVisible)
            {
                SetDraggingTile(null);
                SetDraggingZone(null);
            }            
        }

        // called when this alert is pooled
        protected override void OnPooled()
        {
            // Restores the static zoom limits that InitCamera narrowed, so other FocusCameraV5
            // users get the defaults back.
            FocusCameraV5.MIN_ZOOM = FocusCameraV5.DEFAULT_MIN_ZOOM;
            FocusCameraV5.MAX_ZOOM = FocusCameraV5.DEFAULT_MAX_ZOOM;
            //put the button colors back              
            infoBGSprite.color = Color.white;
            infoIconSprite.color = Color.white;

            // Each popup is returned to its pool and its reference nulled, so SetupButtons creates
            // fresh ones on the next Initialize.
            if (deploymentPopup != null)
            {
                deploymentPopup.Pool();
                deploymentPopup = null;
            }
            if (capturePopup != null)
            {
                capturePopup.Pool();                
                capturePopup = null;
            }
            if (manaWellPopup != null)
            {
                manaWellPopup.Pool();
                manaWellPopup = null;
            }
            if(regionInfoPopup != null)
            {
                regionInfoPopup.Pool();
                regionInfoPopup = null;
            }
            
            // The highlight is kept for reuse but detached and hidden before the tiles and zones
            // it may be parented to are destroyed.
            if (mapHighlight != null)
            {
                mapHighlight.transform.parent = null;
                mapHighlight.SetActive(false);
            }
            // Tile and zone objects are destroyed first and the lists cleared afterwards, so the
            // module comes back from the pool with an empty map.
            for (int i = 0; i < createdTiles.Count; i++)
                Destroy(createdTiles[i].gameObject);
            for (int i = 0; i < createdZones.Count; i++)
                Destroy(createdZones[i].gameObject);
            createdTiles.Clear();
            createdZones.Clear();

            // The base pooling step runs last, after this module's own state has been reset.
            base.OnPooled();
        }       
}
