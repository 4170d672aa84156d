/*
 * Keeps the game board as a grid of regions built from placed tiles, and answers position,
 * neighbour, line-of-attack, pathing and spawn queries against it. Tiles added through
 * AddTileToMap widen the min/max world extents, and those extents give both the grid size and the
 * offset between world coordinates and array indexes. The region array and the OID and PID
 * dictionaries are filled together by SetRegionIndexes, or taken whole from a MapSerializer by
 * Load. After Load, ReconnectRegionsToTiles rebuilds each region's scene object under its tile.
 * Spawn lookups read deployment zones from the game model set through SetGameModel, which also
 * creates the pathing helper used by FindPath.
 */
using System.Collections.Generic;
using UnityEngine;
using GolemArcana;

public class Map : MonoBehaviour
{
    private static ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger("Map");

    public const float REGION_SIZE = 1f;                       // Size for regions (squares)
    public const float DEFAULT_REGION_GROUND_UNITS = 100f;     // How much space is occupied by a regular region (square)
    public Transform thisTransform;
    [SerializeField]
    private GameObject mapFloodPrefab;
    public GameObject defaultRegionPrefab;
    [System.NonSerialized]
    public RegionReference defaultRegionReference;
    [System.NonSerialized]
    public MapReference mapRef;
    [System.NonSerialized]
    private Region[,] mapRegions = new Region[1, 1]; // Anchored at 0,0 to facilitate modulo arithmetic
    [System.NonSerialized]
    private  Dictionary<int, Region> oidRegions = new Dictionary<int, Region>(); // Used for hashing regions by OID
    [System.NonSerialized]
    private  Dictionary<int, Region> pidRegions = new Dictionary<int, Region>(); // Used for hashing regions by PID
    [System.NonSerialized]
    public List<Tile> mapTiles = new List<Tile>();

    /// <summary>
    /// Returns the live array, not a copy, so changes made through it show up in every later
    /// lookup.
    /// </summary>
    public Region[,] MapRegions
    {
        get { return mapRegions; }
    }

    public Dictionary<int, Region> OIDRegions
    {
        get { return oidRegions; }
    }

    public Dictionary<int, Region> PIDRegions
    {
        get { return pidRegions; }
    }

    public float GlobalRotation { get; set; }

    [System.NonSerialized]
    public GameModel mModel;
    [System.NonSerialized]
    public Pathing pathing;
    [System.NonSerialized]
    public Region invalidRegion;

    // X,Z extents of map in initial coordinates
    public int mapWidth;    // Initial X-dimension
    public int mapDepth;    // Initial Z-dimension
    /// <summary>
    /// The min fields start at int.MaxValue and the max fields at int.MinValue, so the first tile
    /// point checked in AddTileToMap replaces all four.
    /// </summary>
    public int mapMinX = int.MaxValue;
    public int mapMinZ = int.MaxValue;
    public int mapMaxX = int.MinValue;
    public int mapMaxZ = int.MinValue;

    /// <summary>
    /// Grows by each tile's regionCount in AddTileToMap; tile removal does not lower it.
    /// </summary>
    public int mapRegionCount;
    public bool isInitialized = false;

    /// <summary>
    /// Created on the first GetMapFlood call, so it stays null until a flood is requested.
    /// </summary>
    private ComponentPool<MapFlood> mapFloodPool;

    /// <summary>
    /// Caches the transform and parses the default region JSON resource; if the resource is
    /// missing, defaultRegionReference stays unset and only an error is logged.
    /// </summary>
    void Awake()
    {
        thisTransform = this.transform;

        TextAsset defaultRegionJSON = (TextAsset)Resources.Load("Prefabs/Tiles/DefaultRegionRef", typeof(TextAsset));
        if (defaultRegionJSON == null)
        {
            log.Error("Could not load DefaultRegionRef JSON");
        }
        else
        {
            this.defaultRegionReference = JSONInterpreter_Structs.InterpretRegionReference((System.Collections.Hashtable)fastJSON.JSON.Parse(defaultRegionJSON.text));
        }
    }

    void Start()
    {
        // Pathing is only built here if a model was set before Start; otherwise FindPath has to
        // wait for SetGameModel.
        if (mModel != null)
        {
            this.pathing = new Pathing(this.mModel);
        }
    }

    /// <summary>
    /// Clears and drops the pool so a later GetMapFlood would build a fresh one.
    /// </summary>
    void OnDestroy()
    {
        if (mapFloodPool != null)
        {
            mapFloodPool.Clear();
            mapFloodPool = null;
        }
    }

    /// <summary>
    /// Returns the map to its empty state: a 1x1 array, no tiles, empty lookup tables, and the
    /// extent sentinels restored, so the next AddTileToMap starts the extents over.
    /// </summary>
    public void Reset()
    {
        mapRef = new MapReference();
        isInitialized = false;
        // pidRegions is cleared here too, so PID lookups cannot return regions from the
        // previous map.
        pidRegions.Clear();
        mapRegions = new Region[1,1];
        mapTiles.Clear();
        oidRegions.Clear();
        mapMinX = int.MaxValue;
        mapMinZ = int.MaxValue;
        mapMaxX = int.MinValue;
        mapMaxZ = int.MinValue;
        mapWidth = 0;
        mapDepth = 0;
        mapRegionCount = 0;
    }

    /// <summary>
    /// Assigns the serializer's array and dictionaries by reference, so later writes through
    /// SetRegionIndexes go into those same objects. Tiles are not copied here;
    /// ReconnectRegionsToTiles needs mapTiles already filled.
    /// </summary>
    public void Load(MapSerializer source)
    {
        this.mapRef = source.mapReference;
        this.mapRegions = source.mapRegions;
        this.oidRegions = source.oidRegions;
        this.pidRegions = source.pidRegions;

        this.mapMinX = source.mapMinX;
        this.mapMinZ = source.mapMinZ;
        this.mapMaxX = source.mapMaxX;
        this.mapMaxZ = source.mapMaxZ;
        this.mapWidth = source.mapWidth;
        this.mapDepth = source.mapDepth;
        this.mapRegionCount = source.mapRegionCount;
    }

    /// <summary>
    /// Walks the loaded array alongside source.mapRegionTileIDs, which must have at least the same
    /// dimensions. For each region with a tile ID of zero or more, it sets the model on the region
    /// and its relics, creates a RegionPrefab instance, links it both ways, and parents it under
    /// the tile before positioning it.
    /// </summary>
    public void ReconnectRegionsToTiles(MapSerializer source, GameModel model)
    {
        int regionWidth = this.mapRegions.GetLength(0);
        int regionDepth = this.mapRegions.GetLength(1);
        
        for (int w = 0; w < regionWidth; w++)
        {
            for (int h = 0; h < regionDepth; h++)
            {
                Region region = this.mapRegions[w, h];
                int tileUID = source.mapRegionTileIDs[w, h];
                
                // If the tile UID is less than zero, then it is just an empty region (no Tile refrenece)
                if (tileUID < 0)
                    continue;

                // GetTile searches mapTiles, so tiles must be added before this runs or every
                // lookup fails and only an error is logged.
                Tile tile = this.GetTile(tileUID);

                if (tile == null) // No dice, this really should not happen
                {
                    log.Error("Region " + region.Name + " can't find tile " + (int)tileUID);
                }
                else
                {
                    // The active and inactive relics get the same model as their region.
                    region.ActiveModel = model;
                    if (region.inactiveRelics != null)
                    {
                        foreach (Relic relic in region.inactiveRelics)
                        {
                            relic.ActiveModel = model;
                        }
                    }
                    if (region.ActiveRelic != null ) region.ActiveRelic.ActiveModel = model;
                    GameObject targetRegion = (GameObject)
                        Object.Instantiate(Resources.Load("Prefabs/Tiles/RegionPrefab"),
                                            Vector3.zero,
                                            Quaternion.identity);
                    RegionRepresentation regRepresentation = targetRegion.GetComponent<RegionRepresentation>();
                    region.GameRep = regRepresentation;
                    regRepresentation.parentActor = region;
                    region.parentTile = tile;

                    // Parenting comes before the local scale, rotation and position are set, so
                    // those values are taken relative to the tile.
                    regRepresentation.thisTransform.parent = tile.thisTransform;

                    // Generate non-serialized regions data here!
                    region.GenerateNonSerializedData();

                    // Place the regions representation to match its position on the map.
                    regRepresentation.thisTransform.localScale        = Region.REGION_SCALE;
                    regRepresentation.thisTransform.localRotation     = Quaternion.identity;
                    region.GameRep.thisTransform.localPosition        = region.CachedLocalPosition;
                    // Positions the region and then its golems, after its non-serialized data has
                    // been generated.
                    region.setPosition(region.worldGridPos, region.mapIndex);
                    region.RepositionGolems();
                    region.GameRep.InitializeMana();

                    // Capture and objective settings are applied again from the region's own
                    // stored data, so the new scene object shows them.
                    if ( region.IsCapturePoint )
                    {
                        region.SetAsCaptureZone( region.CaptureData );
                    }
                    if ( region.IsObjectiveMarker )
                    {
                        region.SetObjectiveMarker( region.IsObjectiveMarker, region.ObjectiveMarkerData );
                    }

                    // Because of the else, a region with both a blessing and a curse only gets the
                    // blessing effect.
                    if ( region.GetBlessing() != null )
                    {
                        region.GameRep.BlessingEffect = (GameObject)Object.Instantiate(Resources.Load("VFX/grid_fx_blessing", typeof(GameObject)));
                    }

                    else if ( region.GetCurse() != null )
                    {
                        region.GameRep.BlessingCurseEffect = (GameObject)Object.Instantiate(Resources.Load("VFX/grid_fx_blessingCurse", typeof(GameObject)));
                    }
                }

            }
        }
    }

    /// <summary>
    /// Replaces any pathing made in Start with one bound to the new model.
    /// </summary>
    public void SetGameModel(GameModel mModel)
    {
        this.mModel = mModel;
        this.pathing = new Pathing(this.mModel);
    }

    /// <summary>
    /// Averages worldPos over the regions that are not null and not GeoType.NA; for example,
    /// regions at x 0 and x 2 give a center x of 1.
    /// </summary>
    public Vector3 GetCenter()
    {
        int wrapWidth = this.mapRegions.GetLength(0); // Width dimension
        int wrapDepth = this.mapRegions.GetLength(1); // Depth dimension

        Vector3 pos = Vector3.zero;
        int count = 0;
        for (int w = 0; w < wrapWidth; w++)
        {
            for (int h = 0; h < wrapDepth; h++)
            {
                Region targetRegion = this.mapRegions[w, h];

                if (targetRegion == null || targetRegion.CurrentTerrainType == GeoType.NA)
                    continue;

                pos += targetRegion.worldPos;
                count++;
            }
        }

        return pos / ((float)count);
    }

    /// <summary>
    /// Every flood handed out, new or reused, is initialized against this map before it is
    /// returned.
    /// </summary>
    public MapFlood GetMapFlood()
    {
        if (this.mapFloodPool == null)
        {
            this.mapFloodPool = new ComponentPool<MapFlood>(this.mapFloodPrefab);
        }
        MapFlood mapFlood = this.mapFloodPool.GetOrCreateComponent();
        mapFlood.Initialize(this);
        return mapFlood;
    }

    /// <summary>
    /// A null flood is ignored; the pool exists only after GetMapFlood has run once.
    /// </summary>
    public void PoolMapFlood(MapFlood mapFlood)
    {
        if (mapFlood != null)
        {
            this.mapFloodPool.PoolComponent(mapFlood);
        }
    }

    /// <summary>
    /// Empties the pooled floods but keeps the pool itself, unlike OnDestroy.
    /// </summary>
    public void ClearFloodPool()
    {
        if (this.mapFloodPool != null)
        {
            this.mapFloodPool.ClearPooled();
        }
    }

    /// <summary>
    /// Always returns true, so the rejection branch in AddTileToMap never runs.
    /// </summary>
    public bool validateTilePosition(Tile t)
    {
        return true;
    }

    /// <summary>
    /// Adds the tile and, when recalculate is true, widens the extents with every world point the
    /// tile covers and adds its regionCount. For example, a tile covering x 3..4 and z 5..7 on an
    /// empty map gives mapWidth 4-3+1 = 2 and mapDepth 7-5+1 = 3.
    /// </summary>
    public bool AddTileToMap(Tile t, bool recalculate = true)
    {
        if (!validateTilePosition(t)) {log.Error("Tile: " + t.tileRef.setName + ":" + t.tileRef.id + " is not in a valid position!");return false;}

        mapTiles.Add(t);
        if (recalculate)
        {
            // Recalculate extents
            for (int h = 0; h < t.tileRef.depth; h++)
            {
                for (int w = 0; w < t.tileRef.width; w++)
                {
                    GridPoint tp = t.convertTilePointToWorld(w,h);
                    if (tp.x < mapMinX) mapMinX = tp.x;
                    if (tp.x > mapMaxX) mapMaxX = tp.x;
                    if (tp.y < mapMinZ) mapMinZ = tp.y;
                    if (tp.y > mapMaxZ) mapMaxZ = tp.y;
                }
            }
            // The +1 counts both ends, so a single point gives a width of 1.
            this.mapWidth = mapMaxX - mapMinX + 1;
            this.mapDepth = mapMaxZ - mapMinZ + 1;
            // Update region count
            this.mapRegionCount += t.regionCount;
        }

        return true;
    }

    /// <summary>
    /// Only removes the tile from the list; the extents, the region count and the region array are
    /// left unchanged.
    /// </summary>
    public bool RemoveTileFromMap(Tile t)
    {
        if (!mapTiles.Contains(t)) {log.Error("Trying to remove tile that is not in list!");return false;}

        mapTiles.Remove(t);
        return true;
    }

    /// <summary>
    /// Linear search by GUID; it returns the first match, or null if there is none.
    /// </summary>
    public Tile GetTile(int uid)
    {
        for (int i = 0; i < this.mapTiles.Count; i++)
        {
            if (this.mapTiles[i].GUID == uid)
            {
                return this.mapTiles[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Subtracts the map minimums; for example, with mapMinX -2, world x 3 becomes index 5. The
    /// check lets an index equal to mapWidth or mapDepth through, and GetRegionFromIndex then
    /// returns null for it.
    /// </summary>
    public GridPoint convertWorldPointToRegionIndex(int nx, int ny)
    {
        GridPoint point = new GridPoint(nx - this.mapMinX, ny - this.mapMinZ);

        if (point.x < 0 || point.x > this.mapWidth || point.y < 0 || point.y > this.mapDepth)
        {
            return GridPoint.invalid;
        }

        return point;
    }

    /// <summary>
    /// The inverse of convertWorldPointToRegionIndex, without any bounds check.
    /// </summary>
    public GridPoint convertRegionIndexToWorldPoint(int nx, int ny)
    {
        return new GridPoint(nx + this.mapMinX, ny + this.mapMinZ);
    }

    /// <summary>
    /// Advances the shared RegionFlood timer once per frame.
    /// </summary>
    void Update()
    {
        RegionFlood.incrementTimer();
    }

    /// <summary>
    /// Visits every non-null region, including NA ones, and dispels the given army's effects there.
    /// </summary>
    public void ClearMapEffectsForArmy(Army army)
    {
        int wrapWidth = this.mapRegions.GetLength(0); // Width dimension
        int wrapDepth = this.mapRegions.GetLength(1); // Depth dimension

        for ( int w = 0; w < wrapWidth; w++)
        {
            for ( int h = 0; h < wrapDepth; h++ )
            {
                Region targetRegion = this.mapRegions[w,h];
                if ( targetRegion == null ) continue;

                targetRegion.DispelAllEffectsFor( army );
            }
        }
    }

    /// <summary>
    /// With convertToLocal false, x and z are used as array indexes directly. With true, they are
    /// shifted by the map minimums first; an out-of-range point becomes GridPoint.invalid, and the
    /// bounds check in GetRegionFromIndex then handles it.
    /// </summary>
    public Region GetRegion(int x, int z, bool convertToLocal)
    {
        GridPoint mapGridPoint = new GridPoint(x, z);
        if (convertToLocal)
        {
            mapGridPoint = this.convertWorldPointToRegionIndex(x, z);
        }
        return this.GetRegionFromIndex(mapGridPoint.x, mapGridPoint.y);
    }

    /// <summary>
    /// Get a Region from our mapRegions (2D array of Regions) by its X and Y indexes (THESE ARE *WRAP* INDEXES, NOT WORLD INDEXES!)
    /// </summary>
    /// <param name="ix"></param>
    /// <param name="iz"></param>
    /// <returns></returns>
    public Region GetRegionFromIndex(int ix, int iz)
    {
        // The bounds come from mapWidth and mapDepth, not from the array's real size, so the two
        // have to agree.
        if ( ix < 0 || ix >= mapWidth || iz < 0 || iz >= mapDepth) return null;
        
        return this.mapRegions[ix, iz];
    }

    /// <summary>
    /// Gets the Region with the given PID .PID is a unique integer identifier generated per-Region in Map Builder.
    /// </summary>
    /// <param name="pid"></param>
    /// <returns></returns>
    public Region GetRegionByPID(int pid)
    {
        Region r = null;
        // A missing PID leaves r null, so the caller gets null instead of an exception.
        this.pidRegions.TryGetValue( pid, out r );
        return r;
    }

    /// <summary>
    /// Same lookup as GetRegionByPID, but keyed by the region's OID code.
    /// </summary>
    public Region GetRegionByOID(int oidCode) 
    {
        Region r = null;
        this.oidRegions.TryGetValue(oidCode, out r);
        return r;
    }

    /// <summary>
    /// Set a Region at the given *WRAP* mapIndex x,y location. ** DO NOT USE WORLD INDEX AS PARAMS INDEXES HERE!! **
    /// </summary>
    /// <param name="x"></param>
    /// <param name="z"></param>
    /// <param name="region"></param>
    public void SetRegionIndexes(int x, int z, Region region)
    {
        // Checked against mapWidth and mapDepth, so the extents must cover the index before the
        // region can be stored.
        if (x < 0 || z < 0 || x >= mapWidth || z >= mapDepth)
        {
            log.Error("Tring to SetRegion with invalid mapIndex: " + x + ", " + z);
            return;
        }

        this.mapRegions[x, z] = region;
        // Both tables are keyed by the region's codes; a later region with the same code replaces
        // the earlier entry. The region must not be null, because its codes are read here.
        this.oidRegions[region.OIDCode] = region;
        this.pidRegions[region.PID] = region;
    }

    /// <summary>
    /// mapWidth and mapDepth are not changed here, so SetRegionIndexes still checks bounds against
    /// the old extents.
    /// </summary>
    public void RefreshMapRegionArray(int width, int depth)
    {
        // Reset map to empty state
        this.mapRegions = new Region[width, depth];
        // Both the OID and PID tables are emptied along with the array.
        this.oidRegions.Clear();
        this.pidRegions.Clear();
    }

    /// <summary>
    /// An iterator that reads the current array each time it is enumerated, skipping null and NA
    /// regions.
    /// </summary>
    public IEnumerable<Region> AllRegions
    {
        get {
            int wrapWidth = this.mapRegions.GetLength(0); // Width dimension
            int wrapDepth = this.mapRegions.GetLength(1); // Depth dimension

            for ( int w = 0; w < wrapWidth; w++)
            {
                for ( int h = 0; h < wrapDepth; h++ )
                {
                    Region r = this.mapRegions[w,h];
                    if ( r == null ) continue;
                    if (r.CurrentTerrainType == GeoType.NA)     continue; // Skip "empty" Regions

                    yield return r;
                }
            }
        }
    }

    /// <summary>
    /// Manhattan distance on worldGridPos; for example, (1,2) to (4,0) gives 3 + 2 = 5.
    /// </summary>
    private int GetHCost(Region start, Region end)
    {
        return Mathf.Abs(start.worldGridPos.x - end.worldGridPos.x) + Mathf.Abs(start.worldGridPos.y - end.worldGridPos.y);
    }

    /// <summary>
    /// A null center gives an empty list; otherwise diagonal neighbours are included.
    /// </summary>
    public List<Region> GetNeighborRegions( Region center, int distance )
    {
        if ( center == null ) return new List<Region>();

        return this.GetNeighborRegions( center.worldGridPos.x, center.worldGridPos.y, distance, false );
    }

    /// <summary>
    /// Scans the (2·distance+1)² square around world point (x, z) and skips the center and any cell
    /// outside the grid. With distance 1 this gives up to 8 regions, or 4 when orthogonalOnly is
    /// set.
    /// </summary>
    public List<Region> GetNeighborRegions(int x, int z, int distance = 1, bool orthogonalOnly = false)
    {
        // The capacity of 8 fits the usual distance-1 case; a larger distance just lets the list
        // grow.
        List<Region> regionsList = new List<Region>(8);
        Region centerRegion = this.GetRegion(x, z, true);

        for ( int hOffset = - distance; hOffset <= distance; hOffset++)
        {
            for (int wOffset = -distance; wOffset <= distance; wOffset++)
            {
                Region neighbor = this.GetRegion(x + wOffset, z + hOffset, true);

                if (neighbor == null)
                {
                    continue;
                }
                if (hOffset == 0 && wOffset == 0)
                {
                    continue;
                }

                // The center is looked up with the same conversion as its neighbours; the
                // chess-step distance is only checked when orthogonalOnly is set.
                int distFromCenter = IsoMath.ChessStepDistance(centerRegion.worldGridPos, neighbor.worldGridPos);
                // When orthogonal-only, cells off both the center row and column are dropped.
                if (orthogonalOnly && (distFromCenter > distance || (hOffset != 0 && wOffset != 0)))
                    continue;

                regionsList.Add(neighbor);
            }
        }
        return regionsList;
    }

    /// <summary>
    /// Casts a flat ray from the attacker's scene object to the target's against the Tile layer.
    /// The result starts with the attacker, ends with the target, and in between holds each region
    /// whose collider was hit.
    /// </summary>
    public List<Region> GetAttackPath(Region attackerRegion, Region targetRegion)
    {
        if (attackerRegion == null || targetRegion == null)
        {
            log.Warn("Trying to get attackPath with null regions!");
            return new List<Region>();
        }

        Vector3 origin = attackerRegion.GameRep.worldPos;
        Vector3 end = targetRegion.GameRep.worldPos;
        // Both ends are dropped to y 0, so the ray runs flat along the board.
        end.y = 0;
        origin.y = 0;
        Vector3 normal = (end - origin);
        float distance = normal.magnitude;

        // Bit shift the index of the layer to get a bit mask
        int layerMask = 1 << LayerMask.NameToLayer("Tile");   

        // Bake regionReps to regions
        Dictionary<GameObject,Region> repRegionMap = new Dictionary<GameObject, Region>();
        // Every non-null region needs a GameRep here, because its gameObject becomes the key that
        // maps a hit back to its region.
        int wrapWidth = this.mapRegions.GetLength(0); // Width dimension
        int wrapDepth = this.mapRegions.GetLength(1); // Depth dimension
        for ( int w = 0; w < wrapWidth; w++)
        {
            for ( int h = 0; h < wrapDepth; h++ )
            {
                Region r = this.mapRegions[w,h];
                if ( r == null ) continue;
                repRegionMap.Add( r.GameRep.gameObject, r );
            }
        }

        // The hits keep the order RaycastAll returns them in; they are not sorted here.
        RaycastHit[] hits = Physics.RaycastAll(origin, normal, distance, layerMask);
        Debug.DrawLine(origin, end, Color.red, 10);
        List<Region> path = new List<Region>(hits.Length);
        path.Add(attackerRegion);
        for ( var i = 0; i < hits.Length; i++)
        {
            // Hits on the attacker or target are dropped, so each one appears only at its own end
            // of the path.
            Region hitRegion = repRegionMap[hits[i].collider.gameObject];
            if (hitRegion != attackerRegion && hitRegion != targetRegion)
            {
                path.Add(hitRegion);
            }
        }
        path.Add(targetRegion);
        return path;
    }

    /// <summary>
    /// Passes the request to the pathing helper, which exists only after Start ran with a model or
    /// SetGameModel was called.
    /// </summary>
    public PathingRequest FindPath( Pathing.PathCompleteDelegate callback, Golem golem, MovementType movementType, int moveActions, int manualDistance, bool canDiagonal, Region goalRegion = null, bool ignoreCanFit = false )
    {
        PathingRequest request = this.pathing.FindPath(callback, golem, movementType, moveActions, manualDistance, canDiagonal, goalRegion, ignoreCanFit);
        return request;
    }

    /// <summary>
    /// Collects the distinct, non-null deployment zones that belong to the army's player number,
    /// whether or not they are occupied.
    /// </summary>
    public List<Region> GetAllSpawnLocationsForArmy(Army army)
    {
        List<Region> openList = new List<Region>();

        for (int i = 0; i < mModel.AllDeploymentZones.Count; i++)
        {
            Region deploymentZone = mModel.AllDeploymentZones[i];
            if (deploymentZone == null)
                continue;

            if (!deploymentZone.IsDeploymentZoneForArmy(army.PlayerNumber))
                continue;

            if ( !openList.Contains(deploymentZone) )
            {
                openList.Add(deploymentZone);
            }
        }

        return openList;
    }

    /// <summary>
    /// Like GetAllSpawnLocationsForArmy, but keeps only the zones where CanSpawnHere accepts the
    /// golem.
    /// </summary>
    public List<Region> GetAllValidSpawnLocationsForGolem(Golem golem)
    {
        List<Region> validList = new List<Region>();

        for (int i = 0; i < mModel.AllDeploymentZones.Count; i++)
        {
            Region deploymentZone = mModel.AllDeploymentZones[i];
            if (deploymentZone == null)
                continue;

            if (!deploymentZone.IsDeploymentZoneForArmy(golem.Army.PlayerNumber))
                continue;

            if (deploymentZone.CanSpawnHere(golem) && !validList.Contains(deploymentZone))
            {
                validList.Add(deploymentZone);
            }
        }

        return validList;
    }

    /// <summary>
    /// Picks the army's zone at the golem's position in its army, or moves forward from there with
    /// wraparound to the first zone that accepts it. Returns invalidRegion if the army has no zones
    /// or none accept the golem.
    /// </summary>
    public Region GetSpawnLocationForGolem(Golem golem)
    {
        List<Region> openList = new List<Region>();

        for (int i = 0; i < mModel.AllDeploymentZones.Count; i++)
        {
            Region deploymentZone = mModel.AllDeploymentZones[i];
            if (deploymentZone == null)
                continue;

            if (!deploymentZone.IsDeploymentZoneForArmy(golem.Army.PlayerNumber))
                continue;

            if (!openList.Contains(deploymentZone))
            {
                openList.Add(deploymentZone);
            }
        }

        if (openList.Count == 0)
        {
            log.Warn("Tried to get a spawn location for " + golem.ToString() + ", but there were no free spaces.");
            return invalidRegion;
        }

        Region chosenRegion = invalidRegion;

        // A cute way of figuring out where this should go.
        int golemIdx = 0;
        int idx = 0;
        // Counts golems in the army's own order; golemIdx ends up as this golem's 0-based
        // position, or stays 0 if the golem is not found.
        golem.Army.ForEachGolem( (Golem g) =>
                                    {
                                        if ( g == golem ) golemIdx = idx;
                                        idx++;
                                    }
                                );

        // Try to spawn at same index as they are in army list, or try to wrap to 0th
        // if their unique ID has got too high from deaths or whatever
        idx = golemIdx;
        // A position past the zone list wraps around; for example, position 4 with 3 zones starts
        // at zone 1.
        if (golemIdx >= openList.Count)
        {
            idx = golemIdx % openList.Count;
        }

        int count = 0;
        bool found = false;
        // The loop allows openList.Count + 1 tries; with 3 zones starting at index 1, it tries 1,
        // 2, 0, 1 and then warns and gives up.
        while (!found)
        {
            if (count > openList.Count)
            {
                log.Warn("Tried to get a spawn location for " + golem.ToString() + ", but there were no free spaces.");
                found = true;
                break;
            }

            chosenRegion = openList[idx];
            if (chosenRegion != null && chosenRegion.CanSpawnHere(golem))
            {
                found = true;
                return chosenRegion;
            }

            count++;
            idx++;
            if (idx >= openList.Count)
            {
                idx = 0;
            }
        }

        return invalidRegion;
    }
}
