using System;

/// <summary>
/// Distances on the square map grid.
/// </summary>
public static class IsoMath
{
	/// <summary>
	/// Steps a king would take between two cells, diagonals counting as one.
	/// </summary>
	public static int ChessStepDistance(GridPoint a, GridPoint b)
	{
		return Math.Max(Math.Abs(a.x - b.x), Math.Abs(a.y - b.y));
	}
}
