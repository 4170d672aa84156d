/*
 * Copies a Tile's id, orientation, instance, reference, grid location and region list into a
 * serializable snapshot; regions is the same list reference, not a copy.
 */
using System;
using System.Collections.Generic;

namespace GolemArcana {
[Serializable]
public class TileSerializer {
    public int guid;
    public Tile.TileOrientation tileOrientation;
    public TileInstance tileInstance;
    public TileReference tileRef;
    public GridPoint tileLocation;
    public List<Region> regions;

    public TileSerializer(Tile source) {
        guid = source.GUID;
        tileOrientation = source.tileOrientation;
        tileInstance = source.tileInstance;
        tileRef = source.tileRef;
        tileLocation = source.tileLocation;
        regions = source.regions;
    }
}
}
