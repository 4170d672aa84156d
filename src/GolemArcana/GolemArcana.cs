/*
 * Gathers the shared contracts and enumerations of the game model: stat-modifier and
 * combat-participant interfaces, integer scene constants, enums for abilities, deployment, regions
 * and factions, and serializable reference structs for maps, regions and mana distribution.
 * ICombatParticipant extends IStatModSource, so every participant is also a source of
 * modifications. Most enums number from zero implicitly, several reserve -1 for a none, invalid,
 * undefined or chosen entry, and some declare alias names that share an earlier member's value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GolemArcana
{
    /// <summary>
    /// Each source exposes its own Mods list and a ParentScope of the same interface, so a chain of
    /// sources can be walked upward. It also carries name and description strings with their
    /// localized forms.
    /// </summary>
    public interface IStatModSource {
		IStatModSource ParentScope { get; }
		string StatModSourceName { get; }
		string StatModSourceNameLocalize{ get; }
		string StatModSourceDescription { get; }
		string StatModSourceDescriptionLocalize{ get; }
		List<Modification> Mods { get; }
	}

	public interface IOIDCodeSource {
        int OIDCode { get; }
    }

	/// <summary>
	/// Because it extends IStatModSource, each participant supplies modifications alongside its
	/// abilities, location and status flags. Abilities are reached either by index, next to
	/// AbilityCount, or by PID.
	/// </summary>
	public interface ICombatParticipant : IStatModSource {
		ICombatParticipant Parent { get; }
		Army Army { get; }
		int PID { get; }
		string Name { get; }
		GameModel ActiveModel { get; }
		ParticipantType ParticipantType { get; }
		StatTracker StatTracker { get; }
		int AbilityCount { get; }
		Ability GetAbility( int index );
		Ability[] GetAllAbilities();
		Ability[] GetAllAbilitiesInCooldown();
		int AbilitiesInCooldownCount { get; }
		Ability GetAbilityByPID( int guid );
		Region CurrentLocation { get; }
		Region LastLocation { get; }
		bool UsedThisRound { get; }
		void PerformUpkeep();
		bool HasStatusFlag( StatusFlags flag );
		int GetUpdatedStatusFlag( StatusFlags flag, bool isOn );
	}

	/// <summary>
	/// These are plain int constants rather than an enum, so they work directly as switch labels or
	/// integer arguments without casts.
	/// </summary>
	public static class GolemLevelPrefixes {
		public const int MAIN_MENU = 0;
		public const int GAME = 1;
		public const int MAP_BUILDER = 2;
	}

	/// <summary>
	/// Values are powers of two, so states combine: InternalTest | AlphaTest is 3. Broken is 0, the
	/// empty set, so Enum.HasFlag(Broken) is true for every value; test for it with equality
	/// instead.
	/// </summary>
	[Flags]
	public enum DevelopmentState {
		DevelopmentState_Broken		  = 0,
		DevelopmentState_InternalTest	 = 1 << 0,
		DevelopmentState_AlphaTest	    = 1 << 1,
		DevelopmentState_BetaTest		 = 1 << 2,
		DevelopmentState_Released		 = 1 << 3
	}

	/// <summary>
	/// Small to Huge are 0 to 3, so sizes compare numerically. None is -1 even though it is listed
	/// last, so it ranks below every real size.
	/// </summary>
	public enum CargoCapacity {
		CargoCapacity_Small,
		CargoCapacity_Medium,
		CargoCapacity_Large,
		CargoCapacity_Huge,
		CargoCapacity_None = -1,
	}

    public enum GameFacing {
		GameFacing_None,
		GameFacing_North,
		GameFacing_East,
		GameFacing_South,
		GameFacing_West,
	}

	/// <summary>
	/// Pairs a map's tile layout with its deployment spawn locations, both held as serializable
	/// arrays.
	/// </summary>
	[Serializable]
    public struct MapReference
    {
        public TileInstance[] mapLayout;
        public DeploymentLocation[] spawnLocations;
    }

	/// <summary>
	/// Implicit values start at 0, so default(Operation) is Multiply, not Invalid. Invalid, at -1,
	/// has to be assigned explicitly.
	/// </summary>
	public enum Operation {
		Operation_Multiply,
		Operation_Divide,
		Operation_Add,
		Operation_Subtract,
		Operation_Set,
		Operation_Skip,
		Operation_Invalid = -1,
	}

	/// <summary>
	/// SelfOnly shares the value 0 with Self, so the two cannot be told apart at runtime, and
	/// Enum.ToString may report either name. The same holds for every alias below.
	/// </summary>
	public enum AbilityTargetAffiliationType {
		AbilityTargetAffiliationType_Self,
		AbilityTargetAffiliationType_Friendly,
		AbilityTargetAffiliationType_Enemy,
		AbilityTargetAffiliationType_AllOthers,
		AbilityTargetAffiliationType_All,
		AbilityTargetAffiliationType_SelfOnly = AbilityTargetAffiliationType_Self
	}

	public enum PushBehavior {
		PushBehavior_Random,
		PushBehavior_Directional,
		PushBehavior_Chosen,
		PushBehavior_Home,
		PushBehavior_Pull,
		PushBehavior_Drag,
		PushBehavior_AttackerToTarget,
		PushBehavior_Undefined = -1,
	}

	public enum MovementType {
		MovementType_None,
		MovementType_Walk,
		MovementType_WalkAlt,
		MovementType_Fly,
		MovementType_Swim,
		MovementType_Undefined = MovementType_None,
		None = MovementType_None
	}

	/// <summary>
	/// These are bit flags up to 1 &lt;&lt; 10 (1024), so one value can hold several keywords. For
	/// example, Fire | Poison = 1 + 128 = 129, and None (0) means no bits are set.
	/// </summary>
	[Flags]
	public enum GenericKeyword {
		GenericKeyword_None			  	= 0,
		GenericKeyword_Fire				= 1 << 0,
		GenericKeyword_Earth			 	= 1 << 1,
		GenericKeyword_Water			 	= 1 << 2,
		GenericKeyword_Air				= 1 << 3,
		GenericKeyword_Plant			 	= 1 << 4,
		GenericKeyword_Bone			   	= 1 << 5,
		GenericKeyword_Gem			    	= 1 << 6,
		GenericKeyword_Poison			 	= 1 << 7,
		GenericKeyword_Acid			  	= 1 << 8,
		GenericKeyword_Invisible		 		= 1 << 9,
		GenericKeyword_Protection			= 1 << 10
	}

	/// <summary>
	/// Codex_COUNT is 6, the number of members before it (None through Zikia), so it can size an
	/// array indexed by codex. Invalid, at -1, lies outside that range.
	/// </summary>
	public enum Codex {
		Codex_None,
		Codex_Generic,
		Codex_Durani,
		Codex_Gudanna,
		Codex_Urugal,
		Codex_Zikia,
		Codex_COUNT,
		Codex_Invalid = -1
	}

	public enum CostType {
		CostType_AP,
		CostType_HP,
		CostType_Mana
	}

	/// <summary>
	/// None equals Melee (0), so a keyword left at its default cannot be told apart from Melee.
	/// </summary>
	public enum AbilityKeyword {
		AbilityKeyword_Melee,
		AbilityKeyword_Ranged,
		AbilityKeyword_Indirect,
		AbilityKeyword_Magic,
		AbilityKeyword_Natural,
		// the keyword a golem charges with: an ability that reaches only its own region
		AbilityKeyword_None = AbilityKeyword_Melee
	}

	public enum AbilityType {
		AbilityType_None,
		AbilityType_GolemAttack,
		AbilityType_GolemPassive,
		AbilityType_NaturalEffect,
		AbilityType_KnightPower,
		AbilityType_Miracle,
		AbilityType_Blessing,
		AbilityType_Curse,
		AbilityType_Ability,
		AbilityType_Null = AbilityType_None,
		AbilityType_Invalid = AbilityType_None
	}

	/// <summary>
	/// Moderate, Heavy and Severe take 0, 1 and 2 in rising order, so thresholds compare
	/// numerically. None is -1, below all of them.
	/// </summary>
	public enum DamageThreshold {
		DamageThreshold_None	= -1,
		DamageThreshold_Moderate,
		DamageThreshold_Heavy,
		DamageThreshold_Severe
	}

	public enum GolemClass {
		GolemClass_None,
		GolemClass_Warsprite,
		GolemClass_Ogre,
		GolemClass_Titan,
		GolemClass_Colossus
	}

	public enum ParticipantType {
		ParticipantType_Invalid,
		ParticipantType_Golem,
        ParticipantType_Region,
        ParticipantType_Knight,
        ParticipantType_AncientOne,
        ParticipantType_Ability,
        ParticipantType_Relic,
        ParticipantType_Rules,
		ParticipantType_Construct
	}

	public enum RequirementType {
		RequirementType_None,
		RequirementType_Required,
		RequirementType_Forbidden
	}

    public enum ManaWellType
    {
        ManaWellType_ManaWellA,
        ManaWellType_ManaWellB,
        ManaWellType_ManaWellC,
        ManaWellType_ManaWellD, 
        ManaWellType_ManaWellE,
        ManaWellType_ManaWellF,
    }

    /// <summary>
    /// Holds one well's setup: its grid position, the mana for the large and small sides, its
    /// starting ManaWell.ManaWellState, and flags for degrading and for being visible at start.
    /// </summary>
    [Serializable]
    public struct ManaDistributionRule
    {
		public string name;
		public bool isActive;
		public GridPoint position;
        public int largeSideMana;
        public int smallSideMana;
        public ManaWell.ManaWellState manaState;
        public bool wellDegrades;
        public bool visibleAtStart;
    }
	/// <summary>
	/// None is 0, the default. The AOE members are separate values rather than bit flags.
	/// </summary>
	public enum AbilityAffectedType
    {
		AbilityAffectedType_None,
		AbilityAffectedType_Golem,
		AbilityAffectedType_GolemAOE,
		AbilityAffectedType_Region,
		AbilityAffectedType_RegionAndGolemAOE,
		AbilityAffectedType_Knight,
		AbilityAffectedType_KnightAOE,
		AbilityAffectedType_Relic,
		AbilityAffectedType_RelicAOE,
		AbilityAffectedType_Blessing,
		AbilityAffectedType_Curse,
        AbilityAffectedType_ManaWellAOE,
    }

	/// <summary>
	/// Members take the values 0 to 12 in declaration order, with Complete the highest.
	/// </summary>
	public enum AbilityEvaluationStep {
        EvaluateTarget,
        OnHealedTarget,
        OnHitTarget,
        OnDamagedTarget,
        OnHurtTarget,
        OnKilledTarget,
        FinishStatusEffectCreation,
        AdvanceTarget,
        TriggerEvaluation,
        IncrementUsage,
        AbilityCompleteStatusEffects,
		ResolveCooldownModification,
		Complete
	}

	/// <summary>
	/// Chosen is -1 and APV is 0, so an unset field means APV. ArmyNumber is an alias of
	/// PlayerOrder (1).
	/// </summary>
	public enum DeploymentOrder {
		DeploymentOrder_Chosen	= -1,
		DeploymentOrder_APV,
		DeploymentOrder_PlayerOrder,
		DeploymentOrder_Random,
		DeploymentOrder_ArmyNumber = DeploymentOrder_PlayerOrder
	}

	/// <summary>
	/// Undeployed is 0 and has three aliases, so a default DeploymentState reads as undeployed
	/// under any of those names.
	/// </summary>
	public enum DeploymentState {
		DeploymentState_Undeployed,
		DeploymentState_Deployed,
		DeploymentState_Evacuated,
		DeploymentState_Dead,
		DeploymentState_Withdrawn,
		// a golem still off the board is deployed by its first move (GameModel.UseAbility)
		DeploymentState_WillBeDeployed = DeploymentState_Undeployed,
		DeploymentState_Hand = DeploymentState_Undeployed,
		DeploymentState_NotDeployed = DeploymentState_Undeployed
	}

	public enum DeploymentType {
		DeploymentType_Automatic,
		DeploymentType_AllOn,
		DeploymentType_AllOff
	}

	public enum BannerPart {
		BannerPart_Frame,
		BannerPart_Mask,
		BannerPart_Pattern,
		BannerPart_Color,
		BannerPart_Sigil,
		BannerPart_Preset,
		BannerPart_ALL
	}

	public enum Faction {
		Faction_None,
		Faction_Durani_Empire,
		Faction_Gudanna_Dominion,
		Faction_Mercenary_Kings,
		Faction_Crown_of_Uruk,
		Faction_Blood_of_Uruk,
		Faction_Upper_Hamazi,
		Faction_Lower_Hamazi,
		Faction_Samula_Tribe,
		Faction_Clan_Sunu
	}

	/// <summary>
	/// This is a plain enum, not flags; a region lists several keywords through the RegionKeyword[]
	/// array in RegionReference.
	/// </summary>
	public enum RegionKeyword {
		RegionKeyword_None,
		RegionKeyword_Cover_Ground,
		RegionKeyword_Cover_Medium,
		RegionKeyword_Flammable,
		RegionKeyword_Structure,
		RegionKeyword_Freezable,
		RegionKeyword_Urugal,
		RegionKeyword_Zekia,
		RegionKeyword_Durani,
		RegionKeyword_Gudanna,
		RegionKeyword_Earthworks,
		RegionKeyword_Treeline
	}

	public enum RegionCover {
		RegionCover_None,
		RegionCover_Ground,
		RegionCover_Medium,
		RegionCover_Heavy,
		RegionCover_Undefined = RegionCover_None
	}

	/// <summary>
	/// Describes one region: its OID code, cover, terrain, starting RegionState, obstruction,
	/// effects, elevation, keywords and art name.
	/// </summary>
	[Serializable]
	public struct RegionReference {
		public int oidCode;
		public RegionCover regionCover;
		public TerrainType terrainType;
		public RegionState defaultState;
		public int terrainObstruction;
		public RegionEffect[] regionEffects;
		public int elevation;
		public RegionKeyword[] keywords;
		public string regionArt;
	}

	public enum RegionState {
		RegionState_Normal,
		RegionState_OnFire,
		RegionState_Frozen
	}

    public enum ScenarioType
    {
        ScenarioType_Battle,
        ScenarioType_Tournament,
        ScenarioType_League,
        ScenarioType_Campaign,
        ScenarioType_Objective,
        ScenarioType_Tutorial,
		ScenarioType_Story,
		ScenarioType_PreBuilt,
		ScenarioType_Commander,
		ScenarioType_Generic
	}
    public enum SelectionState
    {
        SelectionState_Default,
        SelectionState_Selectable,
        SelectionState_Unselectable,
        SelectionState_Selected,
        SelectionState_Targeted
    }

}
