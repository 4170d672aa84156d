/*
 * Draws colored overlays on map regions and movement arrows along region paths for target visuals.
 * Initialize binds the map and sizes a grid of per-region floods. GetRegionFlood fills that grid
 * on demand, and the color methods all go through it. ConstructMovementLinePath turns a region
 * path into bars plus an end square and records them in arrowParts. ClearArrowPath returns those
 * parts to their pools or destroys them. Initialize must run before any other call, because it
 * sets activeMap and the grid.
 */
using UnityEngine;
using System.Collections.Generic;

// Exactly what it sounds like. Flood fills :)
// Used for Target Visual
public class MapFlood : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances: black at 0.6 alpha.
    /// </summary>
    public static Color darkenColor = new Color(0.0f, 0.0f, 0.0f, 0.6f);
    
    /// <summary>
    /// Red at 0.6 alpha, static like darkenColor.
    /// </summary>
    public static Color invalidColor = new Color(0.8f, 0.0f, 0.0f, 0.6f);
    
    [SerializeField]
    private GameObject regionFloodPrefab = null;

    [SerializeField]
    private GameObject moveBarPrefab = null;

    [SerializeField]
    private GameObject moveSquarePrefab = null;

    /// <summary>
    /// Cached in Initialize; its layer is copied onto floods colored by SetFloodColor and onto
    /// every arrow renderer.
    /// </summary>
    GameObject thisGO;
    Map activeMap;
    /// <summary>
    /// Indexed by region.mapIndex x then y; a cell stays null until GetRegionFlood first creates
    /// that region's flood.
    /// </summary>
    RegionFlood[,] regionFloods;

    /// <summary>
    /// Every arrow part shown and not yet cleared, across all paths, so ClearArrowPath with no
    /// argument can remove them all.
    /// </summary>
    List<GameObject> arrowParts = new List<GameObject>();


    /// <summary>
    /// Created on first use in ConstructMovementLinePath, so both stay null until a path is drawn
    /// and are null-checked before use.
    /// </summary>
    private ComponentPool<MoveBar> moveBars;
    private ComponentPool<MoveSquare> moveSquares;

    /// <summary>
    /// When true, arrow parts are taken from the pools and handed back to them; when false, they
    /// are instantiated and destroyed.
    /// </summary>
    private bool poolParts = true;

    /// <summary>
    /// Re-initializing with a map of the same width and depth keeps the existing flood objects and
    /// only hides them and the arrow. A different size destroys them and allocates a new grid; for
    /// example, a 10x8 grid reused for a 10x9 map is rebuilt.
    /// </summary>
    public void Initialize(Map map)
    {
        thisGO = this.gameObject;
        activeMap = map;

        // Setup region flood area
        if (regionFloods != null)
        {
            ClearArrowPath();
            ClearAllRegionFloods();

            if (regionFloods.GetLength(0) != activeMap.mapWidth || regionFloods.GetLength(1) != activeMap.mapDepth)
            {
                CleanUp();
                regionFloods = new RegionFlood[activeMap.mapWidth, activeMap.mapDepth];
            }
        }
        else
            regionFloods = new RegionFlood[activeMap.mapWidth, activeMap.mapDepth];
    }

    /// <summary>
    /// Destroys every flood created so far and drops the grid, so the next Initialize must allocate
    /// a new one. Null cells are skipped.
    /// </summary>
    private void CleanUp()
    {
        if (regionFloods != null)
        {
            int mapWidth = regionFloods.GetLength(0);
            int mapDepth = regionFloods.GetLength(1);

            for (int x = 0; x < mapWidth; x++)
            {
                for (int y = 0; y < mapDepth; y++)
                {
                    RegionFlood currentFlood = regionFloods[x, y];
                    if (currentFlood != null)
                        Destroy(currentFlood.gameObject);
                }
            }

            regionFloods = null;
        }
	
	}

    /// <summary>
    /// Destroys the floods and clears both pools; each pool exists only if a path was drawn.
    /// </summary>
    void OnDestroy()
    {
        CleanUp();

        if (moveBars != null)
        {
            moveBars.Clear();
        }

        if (moveSquares != null)
        {
            moveSquares.Clear();
        }
    }

    /// <summary>
    /// Returns null for the map's invalid region. Otherwise it creates the flood for that cell on
    /// first request and returns the cached one afterwards. A new flood sits at the region
    /// representation's x and z at a fixed height of 1.1, takes the local rotation of that
    /// representation's parent, and is parented here.
    /// </summary>
    public RegionFlood GetRegionFlood(Region region)
    {
        if (region == activeMap.invalidRegion)
            return null;

        if (regionFloods[region.mapIndex.x, region.mapIndex.y] == null)
        {
            GolemArcana.RegionRepresentation regionRep = region.GameRep;
            Quaternion parentRotation = regionRep.thisTransform.parent.transform.localRotation;
            Vector3 samplePos = regionRep.thisTransform.position;
            samplePos.y = 1.1f;

            GameObject newFloodObj = (GameObject)GameObject.Instantiate(regionFloodPrefab, samplePos, parentRotation);
            newFloodObj.transform.parent = transform;

            regionFloods[region.mapIndex.x, region.mapIndex.y] = newFloodObj.GetComponent<RegionFlood>();
        }

        return regionFloods[region.mapIndex.x, region.mapIndex.y];
    }

    // Applies the start/end colors to the region flood
    public void SetFloodColor(Region region, Color startColor, Color endColor)
    {
        // Each call copies this object's current layer, so a layer change carries over the next
        // time a color is set. A flood that does not exist yet is created first.
        RegionFlood reg = GetRegionFlood(region);
        if (reg != null)
        {
            reg.gameObject.layer = this.thisGO.layer;
            reg.SetColor(startColor, endColor);
        }
    }

    // Clears the color of the region flood in the specified region. 
    public void ClearFloodColor(Region region)
    {
        // Goes through GetRegionFlood, so clearing a region that never had a flood still creates
        // one; the cleared color is white at zero alpha.
        RegionFlood reg = GetRegionFlood(region);
        if (reg != null)
        {
            Color clearCol = new Color(1,1,1,0);
            reg.SetColor(clearCol, clearCol);
        }
    }

    // Clears the color of the active flood regions
    public void ClearAllRegionFloods()
    {
        // Only resets colors: the flood objects stay in the grid for reuse, unlike CleanUp. The
        // grid must already be allocated by Initialize.
        int mapWidth = regionFloods.GetLength(0);
        int mapDepth = regionFloods.GetLength(1);

        for (int x = 0; x < mapWidth; x++)
        {
            for (int y = 0; y < mapDepth; y++)
            {
                RegionFlood flood = regionFloods[x, y];

                if (flood == null)
                    continue;

                Color clearCol = new Color(1, 1, 1, 0);
                flood.SetColor(clearCol, clearCol);
            }
        }
    }


    /*************************
     *     Move Portion
     ************************/


    /*
     * Creates each individual line used for move direction (arrow path)
     * 
     * Params:
     * List<Region> regionList - List of regions along the path
     * Color lineColor - Arrow path color
     * 
     * Returns the pieces of the arrow path to be cleared when movement is done.
     */
    public List<GameObject> ConstructMovementLinePath(List<Region> regionList, Color lineColor)
    {
        // Returned so the caller can later clear just this path; the same parts are also added to
        // arrowParts.
        List<GameObject> moveLines = new List<GameObject>();

        Region prevRegion = null;
        Region currRegion = null;

        // Each index except the last makes a bar from region i to region i+1, and the last index
        // makes the end square. Example: A,B,C gives a bar A-B, a half-length bar B-C and a square
        // at C. An empty list returns an empty list, and a single region yields only a square.
        for (int i = 0; i < regionList.Count; i++)
        {
            prevRegion = regionList[i];
            currRegion = null;

            if (i + 1 < regionList.Count)
            {
                currRegion = regionList[i + 1];

                // Equal consecutive regions would give a zero direction vector, so no bar is made
                // for them. With A,A,B, only the bar from the second A to B is built, and it
                // counts as the last bar.
                if (currRegion == prevRegion)
                    continue;

                Vector3 instancePos = prevRegion.worldPos;
                instancePos.y += 0.7f;

                // Turns the bar's forward axis toward the next region, so scaling along z
                // stretches it along the step.
                Quaternion toNext = Quaternion.FromToRotation(Vector3.forward, currRegion.worldPos - prevRegion.worldPos);

                // Create line
                GameObject newMoveBar;
                if (poolParts)
                {
                    if (moveBars == null)
                    {
                        moveBars = new ComponentPool<MoveBar>(moveBarPrefab);
                    }
                    // Pooled parts get their position, parent and rotation below rather than at
                    // creation; the same lines also cover instantiated parts.
                    newMoveBar = moveBars.GetOrCreateComponent().gameObject;
                }
                else
                {
                    newMoveBar = (GameObject)Instantiate(moveBarPrefab, instancePos, toNext);
                }


                moveLines.Add(newMoveBar);
                arrowParts.Add(newMoveBar);
                Transform newBarTransform = newMoveBar.transform;
                newBarTransform.parent = transform;
                newBarTransform.position = instancePos;
                newBarTransform.rotation = toNext;

                // The bar leading into the final region, at index Count-2.
                bool isLastBar = (i == (regionList.Count-2));

                // Scale line
                float zScale = (isLastBar) ? 0.5f : 1.0f;
                // With equal worldGridPos the scale stays 1.0, or 0.5 for the last bar. Otherwise,
                // a step where both mapIndex x and y change uses 1.42, or 0.72 for the last bar. A
                // step along one axis uses 1.01, or 0.5 for the last bar.
                if (prevRegion.worldGridPos != currRegion.worldGridPos)
                {
                    // Is a diagonal
                    if (prevRegion.mapIndex.x != currRegion.mapIndex.x &&
                        prevRegion.mapIndex.y != currRegion.mapIndex.y)
                        zScale = (isLastBar) ? 0.72f : 1.42f;
                    else // We're only changing one direction.
                        zScale = (isLastBar) ? 0.5f : 1.01f;
                }

                // Only the first child's z scale changes; its x and y are kept, and the root
                // transform is left as placed above.
                Transform newBarMeshTransform = newMoveBar.transform.GetChild(0);
                Vector3 meshNewScale = newBarMeshTransform.localScale;
                meshNewScale.z = zScale;
                newBarMeshTransform.localScale = meshNewScale;


                // Color bar
                MeshRenderer barRenderer = newMoveBar.GetComponentInChildren<MeshRenderer>();
                if (barRenderer != null)
                {
                    barRenderer.gameObject.layer = this.thisGO.layer;
                    // Reading material gives this renderer its own material instance, so each path
                    // can carry its own color.
                    barRenderer.material.color = lineColor;
                }
            }
            else
            {
                // Last region
                if (regionList.Count > 0 && i == (regionList.Count - 1))
                {
                    currRegion = regionList[i];

                    Vector3 instancePos = currRegion.worldPos;
                    instancePos.y += 0.7f;

                    // Create line
                    GameObject newMarker;
                    if (poolParts)
                    {
                        if (moveSquares == null)
                        {
                            moveSquares = new ComponentPool<MoveSquare>(moveSquarePrefab);
                        }
                        newMarker = moveSquares.GetOrCreateComponent().gameObject;
                    }
                    else
                    {
                        newMarker = (GameObject)Instantiate(moveSquarePrefab, instancePos, Quaternion.identity);
                    }


                    moveLines.Add(newMarker);
                    arrowParts.Add(newMarker);
                    Transform newMarkerTransform = newMarker.transform;
                    newMarkerTransform.parent = transform;
                    newMarkerTransform.position = instancePos;

                    // Color square
                    MeshRenderer[] markerRenderers = newMarker.GetComponentsInChildren<MeshRenderer>();

                    for (int m = 0; m < markerRenderers.Length; m++)
                    {
                        markerRenderers[m].gameObject.layer = this.thisGO.layer;
                        markerRenderers[m].material.color = lineColor;
                    }
                }
            }

        }

        return moveLines;
    }

    /*
     * Removes the created movement path (path given from above method or
     * from previous path if none is given
     * 
     * Params:
     * List<GameObject> path - Specified movement path to clear. If null, then it clears the last
     *                         movement path to be displayed.
     */
    public void ClearArrowPath(List<GameObject> path = null)
    {
        if (path == null)
        {
            if (poolParts)
            {
                if (moveBars != null)
                {
                    // Returns every active pooled part at once rather than walking arrowParts.
                    moveBars.PoolAllActive();
                }
                if (moveSquares != null)
                {
                    moveSquares.PoolAllActive();
                }
                arrowParts.Clear();
            }
            else
            {
                // Removes each part from the front before destroying it, so the list never holds a
                // destroyed part.
                while (arrowParts.Count > 0)
                {
                    GameObject part = arrowParts[0];

                    arrowParts.RemoveAt(0);
                    Destroy(part);
                }
            }
            
        }
        else
        {
            if (poolParts)
            {
                for (int p = 0; p < path.Count; p++)
                {
                    GameObject part = path[p];
                    // The component decides which pool the part goes back to; a part with neither
                    // component is only dropped from arrowParts.
                    MoveBar partBar = part.GetComponent<MoveBar>();
                    if (partBar != null)
                    {
                        moveBars.PoolComponent(partBar);
                    }
                    else
                    {
                        MoveSquare moveSquare = part.GetComponent<MoveSquare>();
                        if (moveSquare != null)
                        {
                            moveSquares.PoolComponent(moveSquare);
                        }
                    }
                    arrowParts.Remove(part);
                }
            }
            else
            {
                for (int p = 0; p < path.Count; p++)
                {
                    arrowParts.Remove(path[p]);
                    Destroy(path[p]);
                }
            }
        }
    }
}
