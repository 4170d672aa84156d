/*
 * Captures a Map's layout in a serializable snapshot for saving. The constructor rejects a null
 * map, region grid or tile list. It then copies the map's reference data, region grid, region
 * dictionaries and bounds, and wraps every tile in a TileSerializer in list order. Finally it
 * builds mapRegionTileIDs, a grid parallel to the region grid that records each region's owner as
 * a number.
 */
using System;
using System.Collections.Generic;

namespace GolemArcana
{
    
    [Serializable]
    public class MapSerializer 
    {
        [NonSerialized]
        private static ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger("Save.MapSerializer");

        #region MemberVars
        /// <summary>
        /// Set from the PID of the map's invalid region.
        /// </summary>
        public int invalidTileGUID;

        public MapReference mapReference;
        public Region[,] mapRegions;
        /// <summary>
        /// Same dimensions as mapRegions, filled by the encoding in the constructor.
        /// </summary>
        public int[,] mapRegionTileIDs;
        public Dictionary<int,Region> oidRegions;
        public Dictionary<int,Region> pidRegions;
        public List<TileSerializer> mapTiles;

        public int mapMinX;
        public int mapMinZ;
        public int mapMaxX;
        public int mapMaxZ;
        public int mapWidth;
        public int mapDepth;
        public int mapRegionCount;

        #endregion

        #region Constructors

        public MapSerializer(Map source)
        {
            if (source == null) { throw new System.ArgumentNullException("Cannot save a game that has a NULL map"); }
            if (source.MapRegions == null) { throw new System.ArgumentNullException("Cannot save a game that has a NULL map regions"); }
            if (source.mapTiles == null) { throw new System.ArgumentNullException("Cannot save a game that has a NULL map tiles"); }

            invalidTileGUID = source.invalidRegion.PID;

            mapReference = source.mapRef;
            mapRegions = source.MapRegions;	
            oidRegions = source.OIDRegions;	
            pidRegions = source.PIDRegions;	
			
            mapTiles = source.mapTiles.ConvertAll(delegate(Tile tile)
            {
                return new TileSerializer(tile);
            });
			
            mapMinX = source.mapMinX;
            mapMinZ = source.mapMinZ;
            mapMaxX = source.mapMaxX;
            mapMaxZ = source.mapMaxZ;
            mapWidth = source.mapWidth;
            mapDepth = source.mapDepth;
            mapRegionCount = source.mapRegionCount;
			
            int midX = mapRegions.GetLength(0);
            int midY = mapRegions.GetLength(1);
            mapRegionTileIDs = new int[midX, midY];
            for (int x = 0; x < midX; x++)
            {
                for (int y = 0; y < midY; y++)
                {
                    Region region = mapRegions[x,y];
                    if (region == null)
                    {
                        log.Warn("Map Regions contained NULL");
                        continue;
                    }
					
                    // A region that has a parent tile stores that tile's GUID, and a region
                    // without one stores its PID negated, so PID 7 becomes -7. Null cells are
                    // logged and skipped, keeping the array default of 0.
                    mapRegionTileIDs[x, y] = region.parentTile == null ? region.PID * -1 : region.parentTile.GUID;
                }
            }
        }
        #endregion		
    }
}
