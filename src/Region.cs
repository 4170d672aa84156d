/*
 * Models one battle-map region and is the single place that tracks which golems stand in it and
 * where their models sit. InitializeInstance builds the terrain, cover, state, obstruction and
 * elevation statistics from a RegionReference, sets the owning army and stat tracker, and applies
 * any terrain-driven natural effect. GameRep must already be assigned at that point. MoveGolemHere
 * and RemoveGolemFromHere keep occupyingGolems and currentFootprintSize in step, then call
 * ShuffleGolemsOnRegion to lay the models out across four 24-unit sub-regions. Blessings, curses
 * and other status effects live in the owning army keyed by this region's PID, and the dispel
 * methods keep the matching VFX objects on GameRep consistent with what they remove.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ZENVORIA.Logging;

using UnityEngine;

using ActionEngine;

using GolemArcana;

[Serializable]
[ActionExposedAttribute]
public class Region : AbstractActor, IStatModSource, ICombatParticipant
{
	/// <summary>
	/// Footprint unit counts: a region has four sub-regions, and golem footprints use sizes 1, 2 or
	/// 4 of them.
	/// </summary>
	private const int smallestGolemFootprint = 1;
	public const int subRegionCount = 4;
	/// <summary>
	/// 24 matches the literal x/z distances in subRegionOffsets.
	/// </summary>
	private const float SUB_REGION_OFFSET = 24f;

  	public static readonly Vector3 REGION_SCALE = new Vector3(1f, 1f, 1f);
  	/// <summary>
  	/// Translucent red and green tints, each with a low-alpha and a high-alpha variant.
  	/// </summary>
  	public static Color REGIONCOLOR_RED_LOW = new Color(1f, 0f, 0f, .2f);
  	public static Color REGIONCOLOR_RED_HIGH = new Color(1f, 0f, 0f, .5f);
	public static Color REGIONCOLOR_GREEN_LOW = new Color(0f, 1f, 0f, .1f);
	public static Color REGIONCOLOR_GREEN_HIGH = new Color(0f, 1f, 0f, .5f);

  	[NonSerialized]
	private static ILog log = Logger.GetLogger("Actor.Region");

  	/// <summary>
  	/// Added to the representation's transform position to get worldPos. setPosition replaces it
  	/// with a copy rotated by the region's transform, and GenerateNonSerializedData resets it to
  	/// the unrotated value.
  	/// </summary>
  	[NonSerialized]
	private Vector3 tileOffsetVec = new Vector3(50f, 0f, 50f);

	private RegionReference regionRef;
	/// <summary>
	/// Each Statistic starts from a placeholder default and is rebuilt from the RegionReference in
	/// InitializeInstance.
	/// </summary>
	private Statistic<RegionCover> _regionCover = new Statistic<RegionCover>(RegionCover.RegionCover_None);
	private Statistic<TerrainType> _terrainType = new Statistic<TerrainType>(TerrainType.TerrainType_Invalid);
	private Statistic<RegionState> _regionState = new Statistic<RegionState>(RegionState.RegionState_Normal);
	private Statistic<int> _terrainObstructionSize = new Statistic<int>(0);
	private List<RegionEffect> _regionEffects = new List<RegionEffect>();
	private Statistic<int> _elevation = new Statistic<int>(0);
	private List<RegionKeyword> _regionKeywords = new List<RegionKeyword>();

	private ManaWell manaWell = null;
	[NonSerialized]
	public Tile parentTile;
	/// <summary>
	/// The cached local position is stored as three separate floats and rebuilt into a Vector3 by
	/// CachedLocalPosition.
	/// </summary>
	private float localX;
	private float localY;
	private float localZ;
	public GridPoint localLocation;
	public GridPoint worldGridPos;
	public GridPoint mapIndex;
	/// <summary>
	/// The DeploymentLocation and CaptureZone defaults below are paired with false flags, so Name
	/// and HasCustomName ignore them until a Set method is called.
	/// </summary>
	private DeploymentLocation deploymentData = new DeploymentLocation (int.MinValue, int.MaxValue, -1, string.Empty, string.Empty);
	private bool isDeploymentZone = false;
	private CaptureZone captureData = new CaptureZone (0, string.Empty, int.MinValue, int.MaxValue);
	private bool isCapturePoint = false;
	private DeploymentLocation objectiveMarkerData = new DeploymentLocation (int.MinValue, int.MaxValue, -1, string.Empty, string.Empty);
	private bool isObjectiveMarker = false;

	/// <summary>
	/// Holds five occupant slots regardless of footprint; capacity in sub-regions is enforced
	/// separately by CanFit. Null entries are empty slots, and every query here skips them.
	/// </summary>
	public Golem[] occupyingGolems = new Golem[] { null, null, null, null, null };
	public List<Relic> inactiveRelics = new List<Relic> ();
	/// <summary>
	/// Returned by CurrentReleics.
	/// </summary>
	private int relicsCount = 0;
	private bool hasBeenVisited = false;
	/// <summary>
	/// Counter handed out as PriorityInRegion by MoveGolemHere, so a later entrant always gets a
	/// larger value than any golem still present. It is never decremented on removal and is reset
	/// to zero in GenerateNonSerializedData.
	/// </summary>
	private int numGolemEnters = 0;
	/// <summary>
	/// Sum of footprint sizes of the golems in occupyingGolems. MoveGolemHere adds to it and
	/// RemoveGolemFromHere subtracts from it.
	/// </summary>
	private int currentFootprintSize = 0;
	private Relic activeRelic = null;
	private Construct activeConstruct = null;
	private StatusEffect naturalEffect = null;
	private MovementMods moveMods = new MovementMods();
	private Army army = null;
	public GridPathData gridPathingData;

    public Region()
    {
    }

	public ICombatParticipant Parent
	{
		get
		{
			// A region has no owning participant above it.
			return null;
		}
	}

	public RegionCover CurrentRegionCover
	{
		get
		{
			return _regionCover.Current;
		}
	}

	public Statistic<RegionCover> regionCover
	{
		get
		{
			return _regionCover;
		}
	}

	public TerrainType CurrentTerrainType
	{
		get
		{
			return _terrainType.Current;
		}
	}

	public Statistic<TerrainType> terrainType
	{
		get
		{
			return _terrainType;
		}
	}

	public RegionState CurrentRegionState
	{
		get
		{
			return _regionState.Current;
		}
	}

	public Statistic<RegionState> regionState
	{
		get
		{
			return _regionState;
		}
	}

	public int CurrentObstructionSize
	{
		get
		{
			return _terrainObstructionSize.Current;
		}
	}

	public Statistic<int> terrainObstructionSize
	{
		get
		{
			return _terrainObstructionSize;
		}
	}

	public List<RegionEffect> regionEffects
	{
		get
		{
			return _regionEffects;
		}
	}

	public int CurrentElevation
	{
		get
		{
			return _elevation.Current;
		}
	}

	public Statistic<int> elevation
	{
		get
		{
			return _elevation;
		}
	}

	public List<RegionKeyword> regionKeywords
	{
		get
		{
			return _regionKeywords;
		}
	}

	public ManaWell ManaWell
	{
		get
		{
			return manaWell;
		}
	}

	public Vector3 CachedLocalPosition
	{
		get
		{
			// A new Vector3 is built on each read, so changing the returned value does not change
			// the cached fields.
			return new Vector3(localX, localY, localZ);
		}
		set
		{
			localX = value.x;
			localY = value.y;
			localZ = value.z;
		}
	}

	public RegionRepresentation GameRep
	{
		get
		{
			return gameRep as RegionRepresentation;
		}
		set
		{
			gameRep = value;
		}
	}

	public override string Name
	{
		get
		{
			// Priority order is deployment-zone name, then capture-point name, then mana-well
			// name, then the base actor name. Each entry counts only when its flag or object is
			// set and its name is non-empty. HasCustomName repeats the same checks and must stay
			// in step with this getter.
			if(isDeploymentZone && !String.IsNullOrEmpty(deploymentData.name))
			{
				return deploymentData.name;
			}

			if(isCapturePoint && !String.IsNullOrEmpty(captureData.name))
			{
				return captureData.name;
			}

			if(manaWell != null && !string.IsNullOrEmpty(manaWell.Name))
			{
				return manaWell.Name;
			}

			return base.Name;
		}
	}

	public bool HasCustomName
	{
		get
		{
			if(isDeploymentZone && !String.IsNullOrEmpty(deploymentData.name))
			{
				return true;
			}

			if(isCapturePoint && !String.IsNullOrEmpty(captureData.name))
			{
				return true;
			}

			if(manaWell != null && !string.IsNullOrEmpty(manaWell.Name))
			{
				return true;
			}

			return false;
		}
	}

	public IStatModSource ParentScope
	{
		get
		{
			// Null until a model has been assigned.
			return activeModel == null ? null : activeModel.participant;
		}
	}

	public string StatModSourceName
	{
		get
		{
			// Reads uiRep, which is null until InitializeInstance creates it.
			return uiRep.name;
		}
	}

	public string StatModSourceNameLocalize
	{
		get
		{
			return this.StatModSourceName;
		}
	}

	public string StatModSourceDescription
	{
		get
		{
			return uiRep.description;
		}
	}

	public string StatModSourceDescriptionLocalize
	{
		get
		{
			return this.StatModSourceDescription;
		}
	}

	public List<Modification> Mods
	{
		get
		{
			// Recomputed from the current status effects on every access rather than cached.
			return ICombatParticipantHelperMethods.GetModsFromStatusEffects(this);
		}
	}

	public Vector3 worldPos
	{
		get
		{
			// Assumes gameRep is assigned. For example, a transform at (100, 0, 200) with the
			// default offset gives (150, 0, 250).
			return this.gameRep.thisTransform.position + tileOffsetVec;
		}
	}

	public Region CurrentLocation
	{
		get
		{
			// A region is its own location for the ICombatParticipant contract, so both location
			// properties return this.
			return this;
		}
	}

	public Region LastLocation
	{
		get
		{
			return this;
		}
	}

	public override bool UsedThisRound
	{
		get
		{
			return false;
		}
	}

	public override void PerformUpkeep()
	{

	}

	public bool IsDeploymentZone
	{
		get
		{
			return isDeploymentZone;
		}
	}

	public DeploymentLocation DeploymentData
	{
		get
		{
			return deploymentData;
		}
	}

	public bool IsCapturePoint
	{
		get
		{
			return isCapturePoint;
		}
	}

	public CaptureZone CaptureData
	{
		get
		{
			return captureData;
		}
	}

	public bool IsObjectiveMarker
	{
		get
		{
			return isObjectiveMarker;
		}
	}

	public DeploymentLocation ObjectiveMarkerData
	{
		get
		{
			return objectiveMarkerData;
		}
	}

	public int CurrentMana
	{
		get
		{
			// Reports 0 when there is no mana well rather than failing.
			return ManaWell == null ? 0 : ManaWell.CurrentMana;
		}
	}

	public int CurrentReleics
	{
		get
		{
			return relicsCount;
		}
	}

	public bool HasBeenVisited
	{
		get
		{
			return hasBeenVisited;
		}
		set
		{
			hasBeenVisited = value;
		}
	}

	public Golem[] GetGolems()
	{
		// Works in two passes: the first counts the non-null slots to size the result exactly, and
		// the second copies them in slot order. For example, slots [A, null, B, null, null] return
		// [A, B].
		int golemCount = 0;
		for(int i = 0; i < occupyingGolems.Length; ++i)
		{
			if(occupyingGolems[i] != null)
			{
				++golemCount;
			}
		}

		int offset = 0;
		Golem[] golemsHere = new Golem[golemCount];
		for(int i = 0; i < occupyingGolems.Length; ++i)
		{
			if(occupyingGolems[i] != null)
			{
				golemsHere[offset++] = occupyingGolems[i];
			}
		}

		return golemsHere;
	}

	public int CurrentFootprintSize
	{
		get
		{
			return currentFootprintSize;
		}
	}

	public int OccupiedSubRegions
	{
		get
		{
			// Sub-regions taken by golems plus those blocked by terrain obstruction. CanFit
			// compares this total against 4.
			return currentFootprintSize + CurrentObstructionSize;
		}
	}

	public Relic ActiveRelic
	{
		get
		{
			return activeRelic;
		}
	}

	public Construct ActiveConstruct
	{
		get
		{
			return activeConstruct;
		}
	}

	public void GenerateNonSerializedData()
	{
		// Rebuilds the [NonSerialized] state, which comes back as defaults after deserialization.
		// These values must match the field initializers below, and GameRep must already be set
		// because Initialize is called on it. numGolemEnters is also zeroed here, so
		// PriorityInRegion numbering restarts.
		tileOffsetVec = new Vector3(50f, 0f, 50f);
		GameRep.Initialize(regionRef);
		numGolemEnters = 0;
		// Indexed by the integer value of SubRegionBasis, so index 1 is NW, 2 is SW, 3 is West, 4
		// is SE, 6 is South, 8 is NE, 9 is North and 12 is East. Indices 0, 5, 7, 10 and 11 have
		// no named member and map to the centre.
		subRegionOffsets = new Vector3[] {Vector3.zero,
			new Vector3(-24f, 0f, 24f), new Vector3(-24f, 0f, -24f), new Vector3(-24f, 0f, 0f), new Vector3(24f, 0f, -24f),
			Vector3.zero, 															 new Vector3(0f, 0f, -24f),  
			Vector3.zero, 															 new Vector3(24f, 0f, 24f),  new Vector3(0f, 0f, 24f),
			Vector3.zero,															 Vector3.zero,								 new Vector3(24f, 0f, 0f)
		};

		// Order matters: PlaceGolemSizeOneInSubRegion starts at the index chosen by preferred
		// facing and rotates through these four entries.
		sizeTwoGolemSubRegions = new SubRegionBasis[] {	SubRegionBasis.SubRegionBasis_West, SubRegionBasis.SubRegionBasis_South, SubRegionBasis.SubRegionBasis_East,  SubRegionBasis.SubRegionBasis_North};
		sizeOneGolemSubRegions = new SubRegionBasis[] { SubRegionBasis.SubRegionBasis_NorthWest, SubRegionBasis.SubRegionBasis_SouthWest, SubRegionBasis.SubRegionBasis_SouthEast, SubRegionBasis.SubRegionBasis_NorthEast };
		baseSizeTwoGolems = new List<Golem> (2);
		baseSizeOne = new List<Golem> (4);
		allGolems = new List<Golem> (4);
		processedGolems = new List<Golem> (4);
	}

	#region RegionMods

	//Terrain Type
	public Statistic<int> AllTerrainCostBonus
	{
		// Each movement-cost property in this region forwards to the same-named member of
		// moveMods. The Bonus variants are int statistics and the Mod variants are float
		// statistics.
		get
		{
			return moveMods.allTerrainCostBonus;
		}
	}

	public Statistic<float> AllTerrainCostMod
	{
		get
		{
			return moveMods.allTerrainCostMod;
		}
	}

	// Plains
	public Statistic<int> PlainsCostBonus
	{
		get
		{
			return moveMods.TerrainCostBonus(TerrainType.TerrainType_Plains);
		}
	}

	public Statistic<float> PlainsCostMod
	{
		get
		{
			return moveMods.TerrainCostMod(TerrainType.TerrainType_Plains);
		}
	}

	// Hills
	public Statistic<int> HillsCostBonus
	{
		get
		{
			return moveMods.TerrainCostBonus(TerrainType.TerrainType_Hills);
		}
	}

	public Statistic<float> HillsCostMod
	{
		get
		{
			return moveMods.TerrainCostMod(TerrainType.TerrainType_Hills);
		}
	}

	// Mountains
	public Statistic<int> MountainsCostBonus
	{
		get
		{
			return moveMods.TerrainCostBonus(TerrainType.TerrainType_Mountains);
		}
	}

	public Statistic<float> MountainsCostMod
	{
		get
		{
			return moveMods.TerrainCostMod(TerrainType.TerrainType_Mountains);
		}
	}

	// Chasms
	public Statistic<int> ChasmsCostBonus
	{
		get
		{
			return moveMods.TerrainCostBonus(TerrainType.TerrainType_Chasms);
		}
	}

	public Statistic<float> ChasmsCostMod
	{
		get
		{
			return moveMods.TerrainCostMod(TerrainType.TerrainType_Chasms);
		}
	}

	// Shallows
	public Statistic<int> ShallowsCostBonus
	{
		get
		{
			return moveMods.TerrainCostBonus(TerrainType.TerrainType_Shallows);
		}
	}

	public Statistic<float> ShallowsCostMod
	{
		get
		{
			return moveMods.TerrainCostMod(TerrainType.TerrainType_Shallows);
		}
	}

	// Deeps
	public Statistic<int> DeepsCostBonus
	{
		get
		{
			return moveMods.TerrainCostBonus(TerrainType.TerrainType_Deeps);
		}
	}

	public Statistic<float> DeepsCostMod
	{
		get
		{
			return moveMods.TerrainCostMod(TerrainType.TerrainType_Deeps);
		}
	}

	// Deserts
	public Statistic<int> DesertsCostBonus
	{
		get
		{
			return moveMods.TerrainCostBonus(TerrainType.TerrainType_Deserts);
		}
	}

	public Statistic<float> DesertsCostMod
	{
		get
		{
			return moveMods.TerrainCostMod(TerrainType.TerrainType_Deserts);
		}
	}

	// Wastes
	public Statistic<int> WastesCostBonus
	{
		get
		{
			return moveMods.TerrainCostBonus(TerrainType.TerrainType_Wastes);
		}
	}

	public Statistic<float> WastesCostMod
	{
		get
		{
			return moveMods.TerrainCostMod(TerrainType.TerrainType_Wastes);
		}
	}

	// Void
	public Statistic<int> VoidCostBonus
	{
		get
		{
			return moveMods.TerrainCostBonus(TerrainType.TerrainType_Void);
		}
	}

	public Statistic<float> VoidCostMod
	{
		get
		{
			return moveMods.TerrainCostMod(TerrainType.TerrainType_Void);
		}
	}

	// Pit
	public Statistic<int> PitCostBonus
	{
		get
		{
			return moveMods.TerrainCostBonus(TerrainType.TerrainType_Pit);
		}
	}

	public Statistic<float> PitCostMod
	{
		get
		{
			return moveMods.TerrainCostMod(TerrainType.TerrainType_Pit);
		}
	}

	// Swamps
	public Statistic<int> SwampsCostBonus
	{
		get
		{
			return moveMods.TerrainCostBonus(TerrainType.TerrainType_Swamps);
		}
	}

	public Statistic<float> SwampsCostMod
	{
		get
		{
			return moveMods.TerrainCostMod(TerrainType.TerrainType_Swamps);
		}
	}

	// Cover

	public Statistic<int> AllCoverCostBonus
	{
		get
		{
			return moveMods.allCoverCostBonus;
		}
	}

	public Statistic<float> AllCoverCostMod
	{
		get
		{
			return moveMods.allCoverCostMod;
		}
	}

	public Statistic<int> NoCoverCostBonus
	{
		get
		{
			return moveMods.CoverCostBonus(RegionCover.RegionCover_None);
		}
	}

	public Statistic<float> NoCoverCostMod
	{
		get
		{
			return moveMods.CoverCostMod(RegionCover.RegionCover_None);
		}
	}

	public Statistic<int> GroundCoverCostBonus
	{
		get
		{
			return moveMods.CoverCostBonus(RegionCover.RegionCover_Ground);
		}
	}

	public Statistic<float> GroundCoverCostMod
	{
		get
		{
			return moveMods.CoverCostMod(RegionCover.RegionCover_Ground);
		}
	}

	public Statistic<int> MediumCoverCostBonus
	{
		get
		{
			return moveMods.CoverCostBonus(RegionCover.RegionCover_Medium);
		}
	}

	public Statistic<float> MediumCoverCostMod
	{
		get
		{
			return moveMods.CoverCostMod(RegionCover.RegionCover_Medium);
		}
	}

	public Statistic<int> HeavyCoverCostBonus
	{
		get
		{
			return moveMods.CoverCostBonus(RegionCover.RegionCover_Heavy);
		}
	}

	public Statistic<float> HeavyCoverCostMod
	{
		get
		{
			return moveMods.CoverCostMod(RegionCover.RegionCover_Heavy);
		}
	}

	// Obstructions
	public Statistic<int> AllObstructionCostBonus
	{
		get
		{
			return moveMods.allObstructionCostBonus;
		}
	}

	public Statistic<float> AllObstructionCostMod
	{
		get
		{
			return moveMods.allObstructionCostMod;
		}
	}

	public Statistic<int> NoObstructionsCostBonus
	{
		get
		{
			// Obstruction statistics are keyed by obstruction count; these properties cover counts
			// 0 through 3.
			return moveMods.ObstructionCostBonus(0);
		}
	}

	public Statistic<float> NoObstructionsCostMod
	{
		get
		{
			return moveMods.ObstructionCostMod(0);
		}
	}

	public Statistic<int> OneObstructionsCostBonus
	{
		get
		{
			return moveMods.ObstructionCostBonus(1);
		}
	}

	public Statistic<float> OneObstructionsCostMod
	{
		get
		{
			return moveMods.ObstructionCostMod(1);
		}
	}

	public Statistic<int> TwoObstructionsCostBonus
	{
		get
		{
			return moveMods.ObstructionCostBonus(2);
		}
	}

	public Statistic<float> TwoObstructionsCostMod
	{
		get
		{
			return moveMods.ObstructionCostMod(2);
		}
	}

	public Statistic<int> ThreeObstructionsCostBonus
	{
		get
		{
			return moveMods.ObstructionCostBonus(3);
		}
	}

	public Statistic<float> ThreeObstructionsCostMod
	{
		get
		{
			return moveMods.ObstructionCostMod(3);
		}
	}

	/// <summary>
	/// Parameterised forms of the fixed properties above, for callers that hold the terrain type,
	/// cover type or obstruction count as a value.
	/// </summary>
	public Statistic<int> TerrainCostBonus(TerrainType type)
	{
		return moveMods.TerrainCostBonus(type);
	}

	public Statistic<float> TerrainCostMod(TerrainType type)
	{
		return moveMods.TerrainCostMod(type);
	}

	public Statistic<int> CoverCostBonus(RegionCover type)
	{
		return moveMods.CoverCostBonus(type);
	}

	public Statistic<float> CoverCostMod(RegionCover type)
	{
		return moveMods.CoverCostMod(type);
	}

	public Statistic<int> ObstructionCostBonus(int amount)
	{
		return moveMods.ObstructionCostBonus(amount);
	}

	public Statistic<float> ObstructionCostMod(int amount)
	{
		return moveMods.ObstructionCostMod(amount);
	}
	#endregion

	public bool ContainsOpposingGolems(Army myArmy)
	{
		// Any golem whose Army differs from myArmy counts, including one with a null army. With
		// myArmy null, any golem that has an army counts.
		for(int i = 0; i < occupyingGolems.Length; ++i)
		{
			Golem g = occupyingGolems[i];
			if(g != null && g.Army != myArmy)
			{
				return true;
			}
		}

		return false;
	}

	public Army GetControllingArmy()
	{
		// Constructs are skipped. The result is the single army shared by all other occupants, or
		// null when there are none or when two different armies are present.
		Army army = null;
		for(int i = 0; i < occupyingGolems.Length; ++i)
		{

			Golem g = occupyingGolems[i];
			// The cast happens before the null check; `as` on a null reference yields null, so
			// empty slots pass through safely.
			Construct asC = g as Construct;
			if(g != null && asC == null)
			{
				Army curArmy = g.Army;
				if(army == null)
				{
					army = curArmy;
				}else if(army != curArmy)
				{
					return null;
				}
			}
		}

		return army;
	}

	public Golem GetLargestGolem(Army army = null)
	{
		Golem largest = null;
		for (int i = 0; i < occupyingGolems.Length; ++i)
		{
			Golem g = occupyingGolems[i];
			if (g != null)
			{
				if(army == null || g.Army == army)
				{
					// When army is given, only that army's golems are compared. Ties on golemClass
					// keep the earlier slot because the comparison is strict.
					if (largest == null)
					{
						largest = g;
					}

					if (g.golemClass > largest.golemClass)
					{
						largest = g;
					}
				}
			}
		}

		return largest;
	}

	public string GetRegionCoverString()
	{
		// Starts from the localized "None" for RegionCover_None or any other value not listed. A
		// terrain obstruction appends a suffix, so Medium cover with obstruction 1 reads "Medium
		// (Obstructed)".
		string regionCover = Localize.Strings.T("None");
		switch (CurrentRegionCover)
		{
			case RegionCover.RegionCover_Ground:
				regionCover = Localize.Strings.T("Ground");
				break;
			case RegionCover.RegionCover_Medium:
				regionCover = Localize.Strings.T("Medium");
				break;
			case RegionCover.RegionCover_Heavy:
				regionCover = Localize.Strings.T("Heavy");
				break;
			default: break;
		}

		if (CurrentObstructionSize > 0)
		{
			regionCover += Localize.Strings.T(" (Obstructed)");
		}

		return regionCover;
	}

	public Army Army
	{
		get
		{
			return army;
		}
	}

	public ParticipantType ParticipantType
	{
		get
		{
			return ParticipantType.ParticipantType_Region;
		}
	}

	#region GolemPositioning
	/// <summary>
	/// Flag values: NorthWest 1, SouthWest 2, SouthEast 4, NorthEast 8. Each half is the OR of its
	/// two corners, so North 9, South 6, West 3 and East 12. This lets an occupied mask be tested
	/// with &amp; and filled with |. SubRegion has the same value as North.
	/// </summary>
	private enum SubRegionBasis
	{
		SubRegionBasis_Center = 0,
		SubRegionBasis_North = SubRegionBasis_NorthWest | SubRegionBasis_NorthEast,
		SubRegionBasis_South = SubRegionBasis_SouthWest | SubRegionBasis_SouthEast,
		SubRegionBasis_West = SubRegionBasis_NorthWest | SubRegionBasis_SouthWest,
		SubRegionBasis_East = SubRegionBasis_SouthEast | SubRegionBasis_NorthEast,
		SubRegionBasis_NorthWest = 0x01 << 0,
		SubRegionBasis_SouthWest = 0x01 << 1,
		SubRegionBasis_SouthEast = 0x01 << 2,
		SubRegionBasis_NorthEast = 0x01 << 3,
		SubRegion = SubRegionBasis_NorthWest | SubRegionBasis_NorthEast
	};

	/// <summary>
	/// A 13-entry table indexed by SubRegionBasis value, with negative x to the west and positive z
	/// to the north. It must be kept identical to the copy in GenerateNonSerializedData.
	/// </summary>
	[NonSerialized]
	private Vector3[] subRegionOffsets = new Vector3[] {Vector3.zero,
														new Vector3(-24f, 0f, 24f), new Vector3(-24f, 0f, -24f), new Vector3(-24f, 0f, 0f), new Vector3(24f, 0f, -24f),
														Vector3.zero, 										   new Vector3(0f, 0f, -24f),  
														Vector3.zero, 										   new Vector3(24f, 0f, 24f),  new Vector3(0f, 0f, 24f),
														Vector3.zero,										   Vector3.zero,								 new Vector3(24f, 0f, 0f)
														};
	/// <summary>
	/// Size-two golems take a half of the region, and size-one golems take a corner.
	/// </summary>
	[NonSerialized]
	private SubRegionBasis[] sizeTwoGolemSubRegions = new SubRegionBasis[] {SubRegionBasis.SubRegionBasis_West, SubRegionBasis.SubRegionBasis_South, SubRegionBasis.SubRegionBasis_East,  SubRegionBasis.SubRegionBasis_North};
	[NonSerialized]
	private SubRegionBasis[] sizeOneGolemSubRegions = new SubRegionBasis[] { SubRegionBasis.SubRegionBasis_NorthWest, SubRegionBasis.SubRegionBasis_SouthWest, SubRegionBasis.SubRegionBasis_SouthEast, SubRegionBasis.SubRegionBasis_NorthEast };
	/// <summary>
	/// Scratch lists reused by ShuffleGolemsOnRegion to avoid allocating on each shuffle. They are
	/// cleared at its start.
	/// </summary>
	[NonSerialized]
	private List<Golem> baseSizeTwoGolems = new List<Golem> (2);
	[NonSerialized]
	private List<Golem> baseSizeOne = new List<Golem> (4);
	[NonSerialized]
	private List<Golem> allGolems = new List<Golem> (4);
	[NonSerialized]
	private List<Golem> processedGolems = new List<Golem> (4);
	
	private Vector3 GetOffsetForSubRegion(SubRegionBasis subRegionLocation)
	{
		// Relies on the enum value doubling as an index into subRegionOffsets.
		int idx = (int)subRegionLocation;
		return subRegionOffsets[idx];
	}

	public void RepositionGolems()
	{
		ShuffleGolemsOnRegion();
	}
	
	private void ShuffleGolemsOnRegion()
	{
		// Bit mask of the corners already taken during this shuffle, starting empty. It is passed
		// by ref so each placement sees earlier ones.
		SubRegionBasis subRegion = SubRegionBasis.SubRegionBasis_Center;
		bool hasConstruct = ActiveConstruct != null;
		Golem tileFiller = null;

		baseSizeTwoGolems.Clear();
		baseSizeOne.Clear();
		allGolems.Clear();
		processedGolems.Clear();

		for(int i = 0; i < occupyingGolems.Length; ++i)
		{
			Golem golem = occupyingGolems[i];
			// Golems are grouped by footprint. A size-4 golem fills the tile and ends the scan. A
			// size that is not 1, 2 or 4 is logged but still counted in allGolems, which leaves it
			// unplaced and triggers the count check at the end.
			if(golem == null || golem.footprint.Size <= 0)
			{
				continue;
			}

			if(golem.footprint.Size == 4)
			{
				tileFiller = golem;
				break;
			}else if (golem.footprint.Size == 2)
			{
				baseSizeTwoGolems.Add(golem);
			}else if(golem.footprint.Size == 1)
			{
				baseSizeOne.Add(golem);
			}
			else
			{
				log.Error("unfamiliar golem size!");
			}

			allGolems.Add(golem);
		}

		if(tileFiller != null)
		{
			// A tile-filling golem is centred and faces its preferred direction. No other occupant
			// is repositioned.
			tileFiller.GameRep.CurrentFacing = tileFiller.PreferedFacing;
			tileFiller.GameRep.thisTransform.position = worldPos;
			return;
		}

		// Ascending PriorityInRegion puts the earliest entrant first, so it chooses its half
		// before any later arrival.
		baseSizeTwoGolems.Sort((Golem x, Golem y) => x.PriorityInRegion.CompareTo(y.PriorityInRegion));

		Golem sizeTwoGolem = null;
		Golem lastSizeTwoGolem = null;

		// A lone golem is centred whatever its footprint, unless an active construct is present,
		// in which case it is pushed to a sub-region.
		if(allGolems.Count == 1 && !hasConstruct)
		{
			sizeTwoGolem = allGolems[0];
			sizeTwoGolem.SetCurrentFacingToPrefered();
			sizeTwoGolem.GameRep.thisTransform.position = worldPos;
			return;
		}

		if (baseSizeTwoGolems.Count > 0)
		{
			sizeTwoGolem = baseSizeTwoGolems[0];
			sizeTwoGolem.SetCurrentFacingToPrefered();
			// The first size-two golem takes the half opposite its preferred facing when that half
			// is free.
			PlaceGolemSizeOneInSubRegion(sizeTwoGolem, sizeTwoGolemSubRegions, ref subRegion);
			
			lastSizeTwoGolem = sizeTwoGolem;
			processedGolems.Add(sizeTwoGolem);

			if (baseSizeTwoGolems.Count > 1)
			{
				sizeTwoGolem = baseSizeTwoGolems[1];
				// A second size-two golem faces the same way as an ally, or opposite an enemy.
				// Placement still reads PreferedFacing, and the only half disjoint from the first
				// is its complement, so both halves end up filled. That is why this branch returns
				// without placing size-one golems.
				if(lastSizeTwoGolem.Army == sizeTwoGolem.Army)
				{
					sizeTwoGolem.CurrentFacing = lastSizeTwoGolem.CurrentFacing;
				}
				else if (lastSizeTwoGolem.CurrentFacing == GameFacing.GameFacing_East)
				{
					sizeTwoGolem.CurrentFacing = GameFacing.GameFacing_West;
				}
				else if (lastSizeTwoGolem.CurrentFacing == GameFacing.GameFacing_West)
				{
					sizeTwoGolem.CurrentFacing = GameFacing.GameFacing_East;
				}
				else if (lastSizeTwoGolem.CurrentFacing == GameFacing.GameFacing_North)
				{
					sizeTwoGolem.CurrentFacing = GameFacing.GameFacing_South;
				}
				else
				{
					sizeTwoGolem.CurrentFacing = GameFacing.GameFacing_North;
				}

				PlaceGolemSizeOneInSubRegion(sizeTwoGolem, sizeTwoGolemSubRegions, ref subRegion);
				return;
			}
		}


		if (lastSizeTwoGolem == null)
		{
			// With no size-two golem, size-one golems are ordered by descending
			// FriendlyGolemCountInRegion, with ties broken by descending Army GUID. This keeps
			// each army's golems adjacent when corners are handed out in rotation.
			baseSizeOne.Sort((Golem x, Golem y) =>
			{
				int cmp = y.FriendlyGolemCountInRegion.CompareTo(x.FriendlyGolemCountInRegion);
				if (cmp == 0)
				{
					return y.Army.GUID.CompareTo(x.Army.GUID);
				}

				return cmp;
			});
			for (int i = 0; i < baseSizeOne.Count; ++i)
			{
				sizeTwoGolem = baseSizeOne[i];
				sizeTwoGolem.SetCurrentFacingToPrefered();
				PlaceGolemSizeOneInSubRegion(sizeTwoGolem, sizeOneGolemSubRegions, ref subRegion);
			}

			return;
		}
		
		// With one size-two golem placed, its allies are placed first in entry order, so they take
		// corners before enemies do. The second loop then places the rest, using processedGolems
		// to avoid placing any golem twice.
		baseSizeOne.Sort((Golem x, Golem y) => x.PriorityInRegion.CompareTo(y.PriorityInRegion));
		for (int i = 0; i < baseSizeOne.Count; ++i)
		{
			sizeTwoGolem = baseSizeOne[i];
			if(sizeTwoGolem.Army == lastSizeTwoGolem.Army)
			{
				PlaceGolemSizeOneInSubRegion(sizeTwoGolem, sizeOneGolemSubRegions, ref subRegion);
				sizeTwoGolem.SetCurrentFacingToPrefered();
				lastSizeTwoGolem = sizeTwoGolem;
				processedGolems.Add(sizeTwoGolem);
			}

		}

		for (int i = 0; i < baseSizeOne.Count; ++i)
		{
			sizeTwoGolem = baseSizeOne[i];

			if(!processedGolems.Contains(sizeTwoGolem))
			{
				sizeTwoGolem.SetCurrentFacingToPrefered();
				processedGolems.Add(sizeTwoGolem);

				PlaceGolemSizeOneInSubRegion(sizeTwoGolem, sizeOneGolemSubRegions, ref subRegion);
			}
		}

		// Checks that every grouped golem was placed by one of the paths above.
		if(processedGolems.Count != allGolems.Count)
		{
			log.Error("A golem wasn't proccessed for sorting!");
		}
	}

	private void PlaceGolemSizeOneInSubRegion(Golem golem, SubRegionBasis[] preferedRegions, ref SubRegionBasis occupiedSubRegions)
	{
		int idx = 0;
		// The start index depends on PreferedFacing: East or any other value gives 0, North 1,
		// West 2 and South 3. With the size-one list, East starts at NW, North at SW, West at SE
		// and South at NE.
		if (golem.PreferedFacing == GameFacing.GameFacing_North)
        {
        	idx = 1;
        }
        else if (golem.PreferedFacing == GameFacing.GameFacing_West)
        {
        	idx = 2;
        }
        else if (golem.PreferedFacing == GameFacing.GameFacing_South)
        {
        	idx = 3;
        }

		// Tries up to four candidates in rotation and takes the first whose bits do not overlap
		// the mask. For example, with the mask at West (3), an East-facing size-two golem tries
		// West (overlap), then South (6 & 3 = 2, overlap), then East (12 & 3 = 0), and takes East.
		for(int i = 0; i < 4; ++i)
		{
			SubRegionBasis subregion = preferedRegions[(i + idx) % 4];
			if((subregion & occupiedSubRegions) == 0)
			{
				occupiedSubRegions |= subregion;
				PlaceGolemAtSubRegionLocation(golem, subregion);
				return;
			}
		}

		// When every candidate overlaps, the golem falls back to the region centre.
		log.Error("was not able to place in sub region");
		PlaceGolemAtSubRegionLocation(golem, SubRegionBasis.SubRegionBasis_Center);
	}

	private void PlaceGolemAtSubRegionLocation(Golem golem, SubRegionBasis subRegion)
	{
		golem.GameRep.thisTransform.position = this.worldPos + subRegionOffsets[(int)subRegion];
	}
	#endregion

	public void InitializeInstance(RegionReference inst, Army army, int uid, GameModel model)
	{
		// A placeholder name that stays in place until setPosition renames the region.
		uiRep = new UIRep("Initializing Region " + inst.terrainType, string.Empty, string.Empty, string.Empty);
		regionRef = inst;

		ActiveModel = model;

		this.oidCode = regionRef.oidCode;
		PID = uid;

		// Each statistic is rebuilt from the reference, replacing the defaults from the field
		// initializers.
		_regionCover = new Statistic<RegionCover>(regionRef.regionCover);
		_terrainType = new Statistic<TerrainType>(regionRef.terrainType);
		_regionState = new Statistic<RegionState>(regionRef.defaultState);
		_terrainObstructionSize = new Statistic<int>(regionRef.terrainObstruction);
		if (regionRef.regionEffects != null)
		{
			for (int i = 0; i < regionRef.regionEffects.Length; ++i)
			{
				RegionEffect re = regionRef.regionEffects[i];
				// Each effect is copied into a new RegionEffect. Effects and keywords are appended
				// to the existing lists, so calling this again would add duplicates.
				_regionEffects.Add(new RegionEffect(re.description, re.descriptionIcon, re.modifier, re.modifierIcon));
			}
		}
		
		_elevation = new Statistic<int>(regionRef.elevation);
		if (regionRef.keywords != null)
		{
			for (int i = 0; i < regionRef.keywords.Length; ++i)
			{
				_regionKeywords.Add(regionRef.keywords[i]);
			}
		}

		this.army = army;
		// The stat tracker and army are set before InitializeNaturalEffects, which reads the
		// current terrain type and adds to abilities.
		statTracker = new StatTracker(this);
		
		GameRep.Initialize(regionRef);
		InitializeNaturalEffects (model);
	}

	public void setManaWell(ManaDistributionRule manaRule)
	{
		manaWell = new ManaWell (manaRule, this);
		int currentManaAmt = manaWell.CurrentMana;
		// The label is written from the new well's current mana before InitializeMana updates the
		// rest of the mana display.
		this.GameRep.manaTextObject.text = currentManaAmt.ToString();
		this.GameRep.InitializeMana();
	}

	public int CollectMana(GolemClass golemClass, bool dontDepleteWell)
	{
		if (manaWell == null)
		{
			return 0;
		}

		int manaCollected =  manaWell.CollectMana(golemClass, dontDepleteWell);
		// The mana display is refreshed after every collection; without a well, CollectMana
		// returns 0 and touches nothing.
		this.GameRep.InitializeMana();

		return manaCollected;
	}

	public void DegradeManaWell()
	{
		if(manaWell == null)
		{
			return;
		}

		manaWell.DegradeManaWell(false);
	}

	public void SetAsCaptureZone(CaptureZone captureData)
	{
		this.captureData = captureData;
		// The region counts as a capture point only when the zone's captureData array is non-null
		// and non-empty. The zone data itself is stored either way.
		isCapturePoint = captureData.captureData != null && captureData.captureData.Length > 0;
		GameRep.setAsCapturePoint (isCapturePoint, captureData);
	}
	
	public void SetAsDeploymentZone(bool isDeploymentZone, DeploymentLocation deploymentData)
	{
		this.isDeploymentZone = isDeploymentZone;
		this.deploymentData = deploymentData;
	}

	public void SetObjectiveMarker(bool isObjectiveMarker, DeploymentLocation objectiveMarkerData)
	{
		this.isObjectiveMarker = isObjectiveMarker;
		this.objectiveMarkerData = objectiveMarkerData;
		GameRep.SetAsObjectiveMarker(isObjectiveMarker, objectiveMarkerData.applicableArmyIdx);
	}

	public void InitializeNaturalEffects(GameModel model)
	{
		// With no model there is no JSON library or action environment, so no natural effect is
		// applied.
		if (model == null)
		{
			log.Info("InitializeNaturalEffects in region " + this.Name + " had null GameModel! This is not a problem in Scenario Creator.");
			return;
		
		}
		string title = string.Empty;
		string desc = string.Empty;
		bool hasNaturalEffect = false;
		Hashtable json = null;

		// Only Hills, Pit and Swamps carry a natural effect, and each loads its status-effect JSON
		// by name. All other terrain leaves hasNaturalEffect false.
		switch (CurrentTerrainType)
		{
			case TerrainType.TerrainType_Hills:
				hasNaturalEffect = true;
				title = Localize.Strings.T("Hills Range Bonus");
				desc = Localize.Strings.T("+1 range when in Hills"); 
				json = model.JSONLibrary.GetStatusEffectJSON("SE Hill Effects");
				break;
			case TerrainType.TerrainType_Pit:
				hasNaturalEffect = true;
				title = Localize.Strings.T("Pit Terrain Effects");
				desc = Localize.Strings.T("10 DAM on Enter, COVER +50, Ranged ACC -30");
				json = model.JSONLibrary.GetStatusEffectJSON("SE Pit Effects");
				break;
			case TerrainType.TerrainType_Swamps:
				hasNaturalEffect = true;
				title = Localize.Strings.T("Swamp: 5 Damage DoT");
				desc = Localize.Strings.T("DoT 5 Damage");
				json = model.JSONLibrary.GetStatusEffectJSON("SE Swamp Effects");
				break;
			default: break;
		}

		// Any earlier natural effect is removed by running a RemoveStatusEffect action
		// immediately, even when the new terrain has none. This lets a repeat call replace the
		// effect rather than stack it.
		if (naturalEffect != null)
		{
			RemoveStatusEffect rse = new RemoveStatusEffect(naturalEffect);
			ActionInvocation remSE = new ActionInvocation(model.Environment, rse);
			remSE.RunImmediate();
			naturalEffect = null;
		}

		if (hasNaturalEffect)
		{
			// A missing JSON entry is logged and leaves the region with no natural effect, because
			// the old one has already been removed.
			if (json == null)
			{
				string error = "Cannot initialize a NULL effect " + regionRef.terrainType;
				log.Error(error);
				return;
			}
			
			// The effect is sourced from a zero-cost, zero-range Ability marked Natural and
			// affecting regions. Each successful call appends another such Ability to abilities.
			Ability ab = new Ability(this);
			ab.SetUIRep (title, desc);
			ab.abilityKeyword = new Statistic<AbilityKeyword>(AbilityKeyword.AbilityKeyword_Natural);
			ab.affectedType = new Statistic<AbilityAffectedType>(AbilityAffectedType.AbilityAffectedType_Region);
			ab.targetType = AbilityTargetAffiliationType.AbilityTargetAffiliationType_All;
			ab.type = AbilityType.AbilityType_NaturalEffect;
			ab.cost = new Cost(0, 0, 0);
			ab.range = new Statistic<int>(0);

			abilities.Add(ab);

			naturalEffect = new StatusEffect(ab);
			naturalEffect.InitalizeWithJSON(this, -1, json);

			// The status effect is applied by running it as an action immediately, with its
			// current event set to OnCreate.
			naturalEffect.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnCreate);

			ActionInvocation apply = new ActionInvocation(model.Environment, naturalEffect);
			apply.RunImmediate();
		}
	}
	
	public void AddToArmy(Army army)
	{
		// An army that is already set is kept; the new one is rejected with a logged error.
		if (this.army != null)
		{
			log.Error(this.Name + " already part of an army");
			return;
		}
		
		this.army = army;
		this.army.AddParticipant(this);
	}

	public StatusEffect RemoveRandomDuraniBlessingFromRegion(GameModel model)
	{
		// Assumes army is set, as do every status-effect query below. Effects are copied from the
		// army by PID, and the first blessing whose source owner's army is valid for Codex_Durani
		// is removed. Null is returned when none match.
		List<StatusEffect> effects = army.CopyStatusEffectsFor(this.PID);
		StatusEffect blessingSE = effects.Find(x => x.Source.type == AbilityType.AbilityType_Blessing && x.Source.Owner.Army.CodexIsValid(Codex.Codex_Durani));
		if (blessingSE != null)
		{
			army.RemoveStatusEffect(blessingSE);
		}

		return blessingSE;
	}

	public List<StatusEffect> GetActiveStatusEffects()
	{
		return army.CopyStatusEffectsFor(this.PID);
	}

	public bool HasStatusEffect()
	{
		return army.PIDHasStatusEffects(this.PID);
	}
	
	public StatusEffect GetBlessing()
	{
		List<StatusEffect> effects = army.CopyStatusEffectsFor(this.PID);
		// List.Find returns the first blessing in the army's order, or null.
		return effects.Find(x => x.Source.type == AbilityType.AbilityType_Blessing);
	}

	public StatusEffect GetCurse()
	{
		List<StatusEffect> effects = army.CopyStatusEffectsFor(this.PID);
		return effects.Find(x => x.Source.type == AbilityType.AbilityType_Curse);
	}

	public bool HasBlessing()
	{
		// Both the status effect and its VFX object must be present for this to return true.
		bool hasBlessingSEBehavior = GetBlessing() != null;
		bool hasBlessingGameObject = GameRep.BlessingEffect != null;
		return hasBlessingSEBehavior && hasBlessingGameObject;
	}

	public bool HasCurse()
	{
		bool hasCurseSEBehavior = GetCurse() != null;
		bool hasCurseGameObject = GameRep.CurseEffect != null;
		return hasCurseSEBehavior && hasCurseGameObject;
	}

	public void DispelCurse(Codex codex = Codex.Codex_Invalid)
	{
		// Exits early when no curse VFX and no combined blessing-curse VFX exist, even if curse
		// status effects are present.
		if(GameRep.CurseEffect == null && this.GameRep.BlessingCurseEffect == null)
		{
			return;
		}

		List<StatusEffect> effects = army.CopyStatusEffectsFor(this.PID);
		// Codex_Invalid means no codex filter; otherwise only curses whose source owner's army is
		// valid for that codex are removed.
		List<StatusEffect> curses = new List<StatusEffect>(effects.FindAll(x => x.Source.type == AbilityType.AbilityType_Curse && (codex == Codex.Codex_Invalid || x.Source.Owner.Army.CodexIsValid(codex))));
		
		if (curses.Count > 0)
		{
			if (GameRep.CurseEffect != null)
			{
				UnityEngine.Object.Destroy(GameRep.CurseEffect);
				GameRep.CurseEffect = null;
			}


			// A combined blessing-and-curse VFX is swapped for a standalone blessing VFX, since
			// the blessing remains.
			if (GameRep.BlessingCurseEffect != null)
			{
				UnityEngine.Object.Destroy(GameRep.BlessingCurseEffect);
				GameRep.BlessingCurseEffect = null;
				// The prefab is loaded from Resources and instantiated; a failed load leaves
				// BlessingEffect null after the cast.
				GameRep.BlessingEffect = UnityEngine.Object.Instantiate(Resources.Load("VFX/grid_fx_blessing", typeof(GameObject))) as GameObject;
			}
		}

		for(int i = 0; i < curses.Count; ++i)
		{
			army.RemoveStatusEffect(curses[i]);
		}

		curses.Clear();
	}

	public void DispelBlessing(Codex codex = Codex.Codex_Invalid)
	{
		// Mirrors DispelCurse with the roles reversed: blessings are removed, and a combined VFX
		// is swapped for a standalone curse VFX.
		if (GameRep.BlessingEffect == null && this.GameRep.BlessingCurseEffect == null)
		{
			return;
		}

		List<StatusEffect> effects = army.CopyStatusEffectsFor(this.PID);
		List<StatusEffect> blessings = new List<StatusEffect>(effects.FindAll(x => x.Source.type == AbilityType.AbilityType_Blessing && (codex == Codex.Codex_Invalid || x.Source.Owner.Army.CodexIsValid(codex))));

		if (blessings.Count > 0)
		{
			if (GameRep.BlessingEffect != null)
			{
				UnityEngine.Object.Destroy(GameRep.BlessingEffect);
				GameRep.BlessingEffect = null;
			}


			if (GameRep.BlessingCurseEffect != null)
			{
				UnityEngine.Object.Destroy(GameRep.BlessingCurseEffect);
				GameRep.BlessingCurseEffect = null;
				GameRep.CurseEffect = UnityEngine.Object.Instantiate(Resources.Load("VFX/grid_fx_curse", typeof(GameObject))) as GameObject;
			}
		}

		for (int i = 0; i < blessings.Count; ++i)
		{
			army.RemoveStatusEffect(blessings[i]);
		}

		blessings.Clear();
	}

	public void DispelAllEffectsFor(Army targetArmy)
	{
		if (GameRep.BlessingEffect == null && this.GameRep.CurseEffect == null && this.GameRep.BlessingCurseEffect == null)
		{
			return;
		}
		
		List<StatusEffect> effects = army.CopyStatusEffectsFor(this.PID);
		// Selects every effect on this region created by golems of targetArmy, whatever its type.
		List<StatusEffect> enemyEffects = new List<StatusEffect>(effects.FindAll(x => x.Creator.Army == targetArmy));

		bool hasBlessing = enemyEffects.Find(x => x.Source.type == AbilityType.AbilityType_Blessing) != null;
		bool hasCurse = enemyEffects.Find(x => x.Source.type == AbilityType.AbilityType_Curse) != null;

		if (enemyEffects.Count > 0)
		{
			if (hasBlessing && GameRep.BlessingEffect != null)
			{
				UnityEngine.Object.Destroy(GameRep.BlessingEffect);
				GameRep.BlessingEffect = null;
			}

			if (hasCurse && GameRep.CurseEffect != null)
			{
				UnityEngine.Object.Destroy(GameRep.CurseEffect);
				GameRep.CurseEffect = null;
			}

			// The combined VFX is replaced by whichever kind targetArmy did not contribute. If it
			// contributed both, no VFX is recreated.
			if (GameRep.BlessingCurseEffect != null)
			{
				UnityEngine.Object.Destroy(GameRep.BlessingCurseEffect);
				GameRep.BlessingCurseEffect = null;
				if (!hasBlessing) {
					GameRep.BlessingEffect = UnityEngine.Object.Instantiate(Resources.Load("VFX/grid_fx_blessing", typeof(GameObject))) as GameObject;
				}else if (!hasCurse) {
					GameRep.CurseEffect = UnityEngine.Object.Instantiate(Resources.Load("VFX/grid_fx_curse", typeof(GameObject))) as GameObject;	
				}
			}
		}

		for (int i = 0; i < enemyEffects.Count; ++i)
		{
			army.RemoveStatusEffect(enemyEffects[i]);
		}

		enemyEffects.Clear();
	}

	public bool IsCaptureZoneForArmy(int armyIndex)
	{
		// Delegates the membership test to the capture-zone data.
		return captureData.CaptureZoneContainsArmy(armyIndex);
	}

	public bool IsDeploymentZoneForArmy(int armyIndex)
	{
		// applicableArmyIdx is a bitfield of army indices, checked by GolemUtils.
		return GolemUtils.CheckBitfieldContainsArmy(deploymentData.applicableArmyIdx, armyIndex);
	}

	public bool CanSpawnHere(Golem golem)
	{
		// Spawning needs a deployment zone plus the same terrain, fit and not-already-present
		// checks as a normal walking move.
		return IsDeploymentZone && CanEndHere(golem, MovementType.MovementType_Walk);
	}
	
	public bool CanCharge(Golem golem, Ability attack)
	{
		bool isMelee = attack.abilityKeyword.Current == AbilityKeyword.AbilityKeyword_Melee;
		if (!isMelee)
		{
			return false;
		}

		bool containsGolem = ContainsGolem(golem);
		bool canEndMove = Rules.CanEndMoveInTerrain(CurrentTerrainType, golem.GetGolemMovementType(0), golem.golemClass);
		int movementSpeed = golem.GetMovementSpeed(golem.GetGolemMovementType(0));
		// Grid distance is the larger of the x and y gaps (Chebyshev distance). For example, a
		// golem at (3, 5) and a region at (5, 4) are max(2, 1) = 2 apart.
		int distanceFromGolem = Mathf.Max(
			Mathf.Abs(golem.CurrentLocation.worldGridPos.x - worldGridPos.x),
			Mathf.Abs(golem.CurrentLocation.worldGridPos.y - worldGridPos.y)
		);
		bool inMovementRange = distanceFromGolem <= movementSpeed;
		bool hasOpenRoomSpace = CanFit(golem);

		// A charge is allowed only when the region is full for this golem (CanFit false), it is
		// melee, the golem is not already here, its first movement type can end in this terrain,
		// and the region is within movement speed.
		bool canCharge = !containsGolem && canEndMove && inMovementRange && !hasOpenRoomSpace;

		return canCharge;
	}

	public Golem[] AllFriendlies()
	{
		// Returns null when there is no targeting info or active golem. Otherwise it returns every
		// occupant of the active golem's army, including the active golem itself if it is here.
		TargetingInfo info = ActiveModel.CurrentTargetInfo;
		if(info != null && info.ActiveGolem != null)
		{
			List<Golem> friendlies = new List<Golem>();
			Golem activeGolem = info.ActiveGolem;

			for (int i = 0; i < occupyingGolems.Length; ++i)
			{
				Golem g = occupyingGolems[i];
				if (g == null)
				{
					continue;
				}

				if (activeGolem.Army == g.Army)
				{
					friendlies.Add(g);
				}
			}

			return friendlies.ToArray();
		}

		return null;
	}

	public bool ContainsGolems()
	{
		for (int i = 0; i < occupyingGolems.Length; ++i)
		{
			if(occupyingGolems[i] != null)
			{
				return true;
			}
		}

		return false;
	}
	
	public bool ContainsGolem(Golem golem)
	{
		for(int i = 0; i < occupyingGolems.Length; ++i)
		{
			if(occupyingGolems[i] == null)
			{
				continue;
			}

			if(occupyingGolems[i] == golem)
			{
				return true;
			}
		}

		return false;
	}

	public bool ContainsConstruct()
	{
		for (int i = 0; i < occupyingGolems.Length; ++i)
		{
			if (occupyingGolems[i] == null)
			{
				continue;
			}

			if (occupyingGolems[i] is Construct)
			{
				return true;
			}
		}

		return false;
	}

	public Construct GetConstruct()
	{
		for (int i = 0; i < occupyingGolems.Length; ++i)
		{
			if (occupyingGolems[i] == null)
			{
				continue;
			}

			// Returns the first construct in slot order, or null.
			Construct c = occupyingGolems[i] as Construct;
			if (c != null)
			{
				return c;
			}
		}

		return null;
	}

	public bool CanFit(Golem golem)
	{
		// A golem already in the region always fits, since its footprint is already counted.
		if(ContainsGolem(golem))
		{
			return true;
		}

		// A Colossus ignores terrain obstruction and only counts golem footprints. Anyone else
		// adds the obstruction. For example, footprint 2 plus obstruction 1 admits a size-1 golem
		// (4 ≤ 4) but not a size-2 one (5 > 4).
		if (golem.golemClass == GolemClass.GolemClass_Colossus)
		{
			return (currentFootprintSize + golem.footprint.Size <= 4);
		}

		return (OccupiedSubRegions + golem.footprint.Size <= 4);
	}

	public bool CanEndHere(Golem golem, MovementType moveType = MovementType.MovementType_Walk)
	{
		if(golem == null)
		{
			return false;
		}
		
		bool canEndMove = Rules.CanEndMoveInTerrain(CurrentTerrainType, moveType, golem.golemClass);
		bool canFit = CanFit(golem);
		// CanFit returns true for a golem already here, so this separate check is what rejects it.
		bool notAlreadyHere = !ContainsGolem(golem);
		bool canMove = canEndMove && canFit && notAlreadyHere;

		return canMove;
	}

	public bool MoveGolemHere(Golem golem, MovementType moveType, bool skipEndCheck = false)
	{
		// Dummy golems report success without touching the region's state.
		if (golem != null && golem.IsDummy)
		{
			return true;
		}

		if(!skipEndCheck && !CanEndHere(golem, moveType))
		{
			return false;
		}

		// The golem goes into the first empty slot. It gets the next PriorityInRegion, the
		// footprint total grows, and the models are re-laid out. Returns false when all five slots
		// are occupied.
		for(int i = 0; i < occupyingGolems.Length; ++i)
		{
			if(occupyingGolems[i] == null)
			{
				// The duplicate check runs only once an empty slot is found, and only matters when
				// skipEndCheck bypassed CanEndHere.
				if(ContainsGolem(golem))
				{
					log.Warn(this.Name + " Can't add golem to region, we're already here! " + golem.Name);
					return false;
				}

				occupyingGolems[i] = golem;
				golem.PriorityInRegion = ++numGolemEnters;
				currentFootprintSize += golem.footprint.Size;

				ShuffleGolemsOnRegion();
				hasBeenVisited = true;
				// Capture-point opacity is recomputed from the controlling army after every entry
				// and exit.
				if (isCapturePoint)
				{
					Army army = GetControllingArmy();
					this.GameRep.SetCaptureOpacity(army);
				}

				return true;
			}
		}

		return false;
	}
	
	public bool RemoveGolemFromHere(Golem golem)
	{
		if (golem == null)
		{
			return false;
		}

		if(golem.IsDummy)
		{
			return true;
		}

		for(int i = 0; i < occupyingGolems.Length; ++i)
		{
			if(occupyingGolems[i] == golem)
			{
				occupyingGolems[i] = null;
				// numGolemEnters is left unchanged, so remaining golems keep their entry priority.
				currentFootprintSize -= golem.footprint.Size;
				ShuffleGolemsOnRegion();

				if (isCapturePoint)
				{
					Army army = GetControllingArmy();
					this.GameRep.SetCaptureOpacity(army);
				}

				return true;
			}
		}

		return false;
	}

	public void AddInactiveRelic(Relic relic)
	{
		inactiveRelics.Add(relic);
	}
	
	public Relic RemoveInactiveRelic(int idx)
	{
		// idx must be a valid index into inactiveRelics; List indexing throws otherwise.
		Relic outRelic = inactiveRelics[idx];
		inactiveRelics.RemoveAt(idx);
		return outRelic;
	}
	
	public void SetActiveRelic(Relic relic)
	{
		activeRelic = relic;
	}
	
	public void SetActiveConstruct(Construct construct)
	{
		activeConstruct = construct;
		// A non-null construct is snapped to the region centre. Null simply clears the field.
		if (activeConstruct != null)
		{
			activeConstruct.GameRep.thisTransform.position = worldPos;
		}
	}	
	
	public bool ShowMana
	{
		get
		{
			// True when there is no well. With an empty well, true only once the region has been
			// visited. False while mana remains.
			if (ManaWell == null)
			{
				return true;
			}

			if(CurrentMana == 0)
			{
				return hasBeenVisited;
			}

			return false;
		}
	}
	
	public void setPosition(GridPoint worldPoint, GridPoint mapPoint)
	{	
		this.worldGridPos = worldPoint;
		this.mapIndex = mapPoint;
		// The offset is rotated into the region's orientation, so worldPos stays correct on
		// rotated tiles. The same value is pushed to GameRep.
		this.tileOffsetVec = this.gameRep.thisTransform.TransformDirection(new Vector3(50f, 0f, 50f));
		this.GameRep.tileOffsetVec = this.tileOffsetVec;
		this.gameRep.name = "Region [" + mapIndex.x + ", " + mapIndex.y + "]";

		// The UI name, and therefore ToString, becomes "Region [x, y]" from the map index.
		uiRep.name = this.gameRep.name;
	}
	
	public override string ToString()
	{
		return this.uiRep.name;
	}

	#region interface overrides
	Ability ICombatParticipant.GetAbility(int index)
	{
		// Each explicit interface member forwards to the inherited member of the same name,
		// exposing it through ICombatParticipant.
		return this.GetAbility(index);
	}

	Ability[] ICombatParticipant.GetAllAbilitiesInCooldown()
	{
		return this.GetAllAbilitiesInCooldown();
	}

	bool ICombatParticipant.HasStatusFlag(StatusFlags flag)
	{
		return this.HasStatusFlag(flag);
	}

	int ICombatParticipant.GetUpdatedStatusFlag(StatusFlags flag, bool isOn)
	{
		return GetUpdatedStatusFlag(flag, isOn);
	}

	int ICombatParticipant.PID
	{
		get { return PID; }
	}

	GameModel ICombatParticipant.ActiveModel
	{
		get { return ActiveModel; }
	}
	
	StatTracker ICombatParticipant.StatTracker
	{
		get { return this.StatTracker; }
	}
	
	int ICombatParticipant.AbilityCount
	{
		get { return this.AbilityCount; }
	}
	
	int ICombatParticipant.AbilitiesInCooldownCount
	{
		get { return this.AbilitiesInCooldownCount; }
	}
	#endregion
}
