using GolemArcana;

/// <summary>
/// Names for region terrain as the map's path and flood code compares them. NA is an empty cell.
/// </summary>
public static class GeoType
{
	public const TerrainType NA = TerrainType.TerrainType_Invalid;
}
