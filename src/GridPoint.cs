using System;
using UnityEngine;

/// <summary>
/// A cell on the map grid: x across, y along the z axis of the world.
/// </summary>
[Serializable]
public struct GridPoint
{
	public int x;
	public int y;

	public static readonly GridPoint invalid = new GridPoint(int.MinValue, int.MinValue);
	public static readonly GridPoint zero = new GridPoint(0, 0);

	public GridPoint(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	/// <summary>The cell of a flat position given in cells: x from x, y from z, rounded.</summary>
	public GridPoint(Vector3 position)
	{
		this.x = Mathf.RoundToInt(position.x);
		this.y = Mathf.RoundToInt(position.z);
	}

	public static GridPoint operator +(GridPoint a, GridPoint b)
	{
		return new GridPoint(a.x + b.x, a.y + b.y);
	}

	public static GridPoint operator -(GridPoint a, GridPoint b)
	{
		return new GridPoint(a.x - b.x, a.y - b.y);
	}

	public static bool operator ==(GridPoint a, GridPoint b)
	{
		return a.x == b.x && a.y == b.y;
	}

	public static bool operator !=(GridPoint a, GridPoint b)
	{
		return !(a == b);
	}

	/// <summary>The cell as a flat vector: x stays x, y becomes z.</summary>
	public static explicit operator Vector3(GridPoint point)
	{
		return new Vector3(point.x, 0f, point.y);
	}

	public override bool Equals(object obj)
	{
		return obj is GridPoint && this == (GridPoint)obj;
	}

	public override int GetHashCode()
	{
		return (x * 397) ^ y;
	}

	public override string ToString()
	{
		return string.Format("({0}, {1})", x, y);
	}
}
