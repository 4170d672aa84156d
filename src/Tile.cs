/*
 * Places a rectangular block of grid regions on the map. It moves and rotates the block's
 * transform, and it converts between world grid coordinates and the tile's local region grid.
 * `SetTileInstance` must run before any conversion, because it sets `tileRef`, the centre offset,
 * the position and the orientation. The lookups read all of these.
 */
using UnityEngine;
using System.Collections.Generic;

// Represents a single playfield grid of regions.
public class Tile : MonoBehaviour {
	/// <summary>
	/// Each value is the rotation in degrees, and `setOrientation` uses it directly as the Y angle.
	/// </summary>
	public enum TileOrientation
	{
		TileOrientation_North = 0,
		TileOrientation_East = 90,
		TileOrientation_South = 180,
		TileOrientation_West = 270
	}


	
	public int GUID
	{
		get {
			return guid;
		}
		set {
			guid = value;
		}
	}

	/// <summary>
	/// One grid cell spans 100 world units.
	/// </summary>
	public const int TILE_SCALE = 100;
	/// <summary>
	/// Equals π/180, the factor that converts degrees to radians.
	/// </summary>
	public const float DEGTORAD = 0.017453292f;
	
	public Transform thisTransform;
	public Transform imageTransform;
	public MeshRenderer tileBaseMesh;
	private int guid;
	
	public TileOrientation tileOrientation;
	public float orientationAngle;
	public float orientationRad;

	[System.NonSerialized]
	public GolemArcana.TileInstance tileInstance;
	[System.NonSerialized]
	public GolemArcana.TileReference tileRef;
	[System.NonSerialized]
	public GridPoint tileLocation;
	/// <summary>
	/// For width 3, (int)(1.5 - 0.5) = 1 gives -1. For width 4, (int)1.5 = 1 also gives -1. For
	/// width 1 it gives 0.
	/// </summary>
	[System.NonSerialized]
	public GridPoint centerOffset;	// The grid offset from the tileLocation, this would be where the center of the Tile was
	public Vector3 transformOffset;		// The transform offset, which allows for odd numbered grids to be placed centered on points

	public int regionCount;
	[System.NonSerialized]
	public List<Region> regions = new List<Region>();
	
	
	
    /// <summary>
    /// The regions list is the source's own list, assigned by reference rather than copied. The
    /// tile is set up before it is added to the map.
    /// </summary>
    public void Load (GolemArcana.TileSerializer source, Material mat, Map activeMap)
	{
		guid = source.guid;
		SetTileInstance (source.tileInstance, mat);

		regions = source.regions;

		activeMap.AddTileToMap (this, false);
	}

	public void SetTileInstance(GolemArcana.TileInstance newInst, Material mat)
	{
		tileInstance = newInst;
		tileRef = tileInstance.tileRef;

		regionCount = tileRef.width * tileRef.depth;
		// Negated half-width rounded toward zero, used to centre the local grid on `tileLocation`.
		centerOffset = new GridPoint (-(int)(tileRef.width * 0.5f - 0.5f), -(int)(tileRef.depth * 0.5f - 0.5f));
		// Shifts the image by half its size, so width 3 gives -150 on x.
		transformOffset = new Vector3 (tileRef.width * TILE_SCALE * (-0.5f), 0f, tileRef.depth * TILE_SCALE * (-0.5f));

		tileBaseMesh.sharedMaterial = mat;
		imageTransform.localPosition = transformOffset;
		imageTransform.localScale = new Vector3(tileRef.width * TILE_SCALE,1f,tileRef.depth * TILE_SCALE);

		moveTile (tileInstance.tilePos);
		setOrientation ((TileOrientation)tileInstance.tileOrientation);
	}

	public void moveTile(GridPoint newPos)
	{
		tileLocation = newPos;
		// Grid y maps to world z, with each step being `TILE_SCALE` units.
		thisTransform.position = new Vector3 (tileLocation.x * TILE_SCALE, 0, tileLocation.y * TILE_SCALE);

		UpdateRegionPositions ();
	}

	public void setOrientation(TileOrientation newOrientation)
	{
		tileOrientation = newOrientation;
		// The enum value is already in degrees, so East gives 90 and 1.5707964 radians.
		orientationAngle = (int)tileOrientation;
		orientationRad = orientationAngle * DEGTORAD;
		thisTransform.rotation = Quaternion.Euler (0f, orientationAngle, 0f);

		UpdateRegionPositions ();
	}

	public void UpdateRegionPositions()
	{
	}
	
	//===LOCAL CONVERSION===
	public Region getRegion(int nx, int ny)
	{
		GridPoint lp = convertWorldPointToTile (nx, ny);		
		return getRegionFromLocalPoint (lp.x, lp.y);
	}
	
	public Region getRegionFromLocalPoint(int nx, int ny)
	{
		if (nx < 0 || nx >= tileRef.width || ny < 0 || ny >= tileRef.depth || nx == -int.MaxValue || ny == int.MaxValue)
		{
			return null;
		}
		
		// Row-major indexing: with width 3, local (2,1) gives index 5.
		return regions[ny * tileRef.width + nx];
	}
	
	/// <summary>
	/// Translates, rotates, then removes the centre offset. For a 3x3 tile at (5,5) facing North,
	/// world (4,6) becomes (-1,1) and then (0,2). Points outside the tile return
	/// `GridPoint.invalid`.
	/// </summary>
	public GridPoint convertWorldPointToTile(int nx, int ny)
	{
		GridPoint tmpPoint = new GridPoint (nx, ny);
		tmpPoint -= tileLocation;
		tmpPoint = rotateGridPoint (tmpPoint, orientationRad);
		tmpPoint -= centerOffset;

		if (tmpPoint.x < 0 || tmpPoint.x >= tileRef.width || tmpPoint.y < 0 || tmpPoint.y >= tileRef.depth)
		{
			return GridPoint.invalid;
		}
		
		return tmpPoint;
	}
	
	/// <summary>
	/// Reverses `convertWorldPointToTile` by undoing each step in the opposite order with the
	/// opposite angle. It does no bounds check.
	/// </summary>
	public GridPoint convertTilePointToWorld(int nx, int ny)
	{
		GridPoint tmpPoint = new GridPoint (nx, ny);
		tmpPoint += centerOffset;
		tmpPoint = rotateGridPoint (tmpPoint, -orientationRad);
		tmpPoint += tileLocation;
		
		return tmpPoint;
	}
	
	/// <summary>
	/// Rotates by the standard 2D formula and rounds to the nearest integer, so float error at
	/// right angles still lands on exact cells. For example, (1,0) at 90° gives (0,1).
	/// </summary>
	public GridPoint rotateGridPoint(GridPoint a, float angle)
	{
		Vector3 tempVector = new Vector3 (a.x, 0f, a.y);
		tempVector = tempVector.normalized;
		
		float cos = Mathf.Cos (angle);
		float sin = Mathf.Sin (angle);
		
		tempVector.x = (a.x * cos) - (a.y * sin);
		tempVector.z = (a.y * cos) + (a.x * sin);
		
		GridPoint newPoint = new GridPoint (Mathf.RoundToInt (tempVector.x), Mathf.RoundToInt (tempVector.z));
		
		return newPoint;
	}
}
