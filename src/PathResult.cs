using System.Collections.Generic;
using GolemArcana;

/// <summary>
/// The answer to a path request: either a walked path (start first, goal last) or a flood (every
/// region the golem may end in), with the search data of each region at the same index.
/// </summary>
public class PathResult
{
	public List<Region> regionList;
	public List<GridPathData> pathingData;
	public bool isFlood;

	public PathResult(List<Region> regionList, List<GridPathData> pathingData, bool isFlood)
	{
		this.regionList = regionList;
		this.pathingData = pathingData;
		this.isFlood = isFlood;
	}
}
