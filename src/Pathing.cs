using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GolemArcana;

/// <summary>
/// Path searches over the map's regions for golem movement. A search spends movement points:
/// each region entered costs what Rules.GetMoveThroughCost says, and a golem may not pass terrain
/// it cannot cross, regions held by the enemy or regions with no room (unless its movement allows
/// it). The answer is handed to the request's callback on the next frame.
/// </summary>
public class Pathing
{
	public delegate void PathCompleteDelegate(PathResult result);

	private static readonly GridPoint[] ORTHOGONAL = new GridPoint[] {
		new GridPoint(1, 0), new GridPoint(0, 1), new GridPoint(-1, 0), new GridPoint(0, -1),
	};
	private static readonly GridPoint[] DIAGONAL = new GridPoint[] {
		new GridPoint(1, 1), new GridPoint(-1, 1), new GridPoint(-1, -1), new GridPoint(1, -1),
	};

	private GameModel model;

	public Pathing(GameModel model)
	{
		this.model = model;
	}

	/// <summary>
	/// Searches from the golem's region. With a goal region the result is the cheapest path to it
	/// (empty when out of reach); without one it is the flood of every region the golem may end
	/// in. The budget is manualDistance when given, else the movement's speed times moveActions;
	/// with neither the search is unbounded.
	/// </summary>
	public PathingRequest FindPath(PathCompleteDelegate callback, Golem golem, MovementType movementType, int moveActions, int manualDistance, bool canDiagonal, Region goalRegion = null, bool ignoreCanFit = false)
	{
		PathingRequest request = new PathingRequest();
		request.callback = callback;
		request.golem = golem;
		request.movementType = movementType;
		request.moveActions = moveActions;
		request.manualDistance = manualDistance;
		request.canDiagonal = canDiagonal;
		request.goalRegion = goalRegion;
		request.ignoreCanFit = ignoreCanFit;
		request.Result = Search(request);
		model.StartCoroutine(Deliver(request));
		return request;
	}

	private IEnumerator Deliver(PathingRequest request)
	{
		yield return null;
		if (request.callback != null)
		{
			request.callback(request.Result);
		}
	}

	private PathResult Search(PathingRequest request)
	{
		List<Region> regions = new List<Region>();
		List<GridPathData> data = new List<GridPathData>();
		bool isFlood = request.goalRegion == null;
		Golem golem = request.golem;
		Map map = model.activeMap;
		Region start = golem == null ? null : (golem.CurrentLocation ?? golem.LastLocation);
		if (start == null || map == null)
		{
			return new PathResult(regions, data, isFlood);
		}

		GolemMovement movement = golem.GetGolemMovement(request.movementType);
		int budget = int.MaxValue;
		if (request.manualDistance > 0)
		{
			budget = request.manualDistance;
		}
		else if (request.moveActions > 0 && movement != null)
		{
			budget = movement.speed.Current * request.moveActions;
		}

		Dictionary<Region, GridPathData> reached = new Dictionary<Region, GridPathData>();
		GridPathData startData = new GridPathData();
		reached[start] = startData;
		List<Region> open = new List<Region>();
		open.Add(start);

		while (open.Count > 0)
		{
			Region current = open[0];
			for (int i = 1; i < open.Count; i++)
			{
				if (reached[open[i]].cost < reached[current].cost)
				{
					current = open[i];
				}
			}
			open.Remove(current);
			if (current == request.goalRegion)
			{
				break;
			}
			if (current != start && !CanLeave(golem, current, request))
			{
				continue;
			}
			GridPathData currentData = reached[current];
			Expand(map, golem, movement, current, currentData, ORTHOGONAL, budget, request, reached, open);
			if (request.canDiagonal)
			{
				Expand(map, golem, movement, current, currentData, DIAGONAL, budget, request, reached, open);
			}
		}

		if (isFlood)
		{
			foreach (KeyValuePair<Region, GridPathData> pair in reached)
			{
				if (pair.Key != start && CanEnd(golem, pair.Key, request))
				{
					regions.Add(pair.Key);
					data.Add(pair.Value);
					pair.Key.gridPathingData = pair.Value;
				}
			}
		}
		else
		{
			GridPathData goalData;
			if (reached.TryGetValue(request.goalRegion, out goalData))
			{
				for (Region region = request.goalRegion; region != null; region = reached[region].previous)
				{
					regions.Insert(0, region);
					data.Insert(0, reached[region]);
					region.gridPathingData = reached[region];
				}
			}
		}
		return new PathResult(regions, data, isFlood);
	}

	private void Expand(Map map, Golem golem, GolemMovement movement, Region current, GridPathData currentData, GridPoint[] directions, int budget, PathingRequest request, Dictionary<Region, GridPathData> reached, List<Region> open)
	{
		for (int d = 0; d < directions.Length; d++)
		{
			Region next = map.GetRegionFromIndex(current.mapIndex.x + directions[d].x, current.mapIndex.y + directions[d].y);
			if (next == null || !CanEnter(golem, next, request))
			{
				continue;
			}
			int cost = currentData.cost + Rules.GetMoveThroughCost(next, movement, golem.golemClass);
			if (cost > budget)
			{
				continue;
			}
			GridPathData known;
			if (reached.TryGetValue(next, out known) && known.cost <= cost)
			{
				continue;
			}
			GridPathData nextData = new GridPathData();
			nextData.cost = cost;
			nextData.steps = currentData.steps + 1;
			nextData.previous = current;
			reached[next] = nextData;
			if (!open.Contains(next))
			{
				open.Add(next);
			}
		}
	}

	private bool HasEnemies(Golem golem, Region region)
	{
		return GolemUtils.CheckEnemyGolemCountInRegion(golem, region) > 0;
	}

	/// <summary>
	/// A region the golem may step into: crossable terrain, and room to stand unless fit is
	/// ignored or the movement passes over full regions. The goal is always enterable when fit is
	/// ignored (a charge into the target's region).
	/// </summary>
	private bool CanEnter(Golem golem, Region region, PathingRequest request)
	{
		if (region == request.goalRegion && request.ignoreCanFit)
		{
			return true;
		}
		if (!Rules.CanMoveThroughTerrain(region.CurrentTerrainType, request.movementType, golem.golemClass))
		{
			return false;
		}
		if (!request.ignoreCanFit && !region.CanFit(golem) && !Rules.CanMoveThroughFullRegion(request.movementType))
		{
			return false;
		}
		return true;
	}

	/// <summary>A region held by the enemy stops the golem unless its movement passes over it.</summary>
	private bool CanLeave(Golem golem, Region region, PathingRequest request)
	{
		return !HasEnemies(golem, region) || Rules.CanMoveThroughEnemyRegion(golem, request.movementType);
	}

	private bool CanEnd(Golem golem, Region region, PathingRequest request)
	{
		if (request.ignoreCanFit)
		{
			return Rules.CanEndMoveInTerrain(region.CurrentTerrainType, request.movementType, golem.golemClass);
		}
		return region.CanEndHere(golem, request.movementType);
	}
}
