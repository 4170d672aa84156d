using UnityEngine;
using System;

using ActionEngine;

public partial class FastReflection : FastReflectionBase
{
	// Members to allow for reflection-less access
	// to game classes, members, and statics.
	
	private partial class GolemArcanaRelicGolemGolemArcanaGolem : PsuedoReflector
	{
		/// <summary>
		/// Call is not meaningful for a property accessor, so it always returns null and ignores
		/// both arguments.
		/// </summary>
		public override object Call(object instance, object[] inputs)
		{
			// Not a Method, do nothing
			return null;
		}
		
		/// <summary>
		/// Returns the relic's Golem. The instance must be a GolemArcana.Relic or a subtype; the
		/// "as" cast yields null for anything else, so Get then throws NullReferenceException
		/// rather than InvalidCastException. The index argument is never read.
		/// </summary>
		public override object Get(object instance, int index)
		{
			return (instance as GolemArcana.Relic).Golem;
		}
		
		/// <summary>
		/// This is one of only two writable relic members exposed here; the other is Army. The
		/// value must be a GolemArcana.Golem, or the explicit cast throws InvalidCastException
		/// before any assignment happens. A wrong instance type fails the same way as in Get.
		/// </summary>
		public override void Set(object instance, int index, object value)
		{
			(instance as GolemArcana.Relic).Golem = ((GolemArcana.Golem)value);
		}
	}
	
	
	/// <summary>
	/// Each class name is the declaring type, then the member name, then the fully qualified
	/// parameter types, then the return or property type, all with dots removed. So this one reads
	/// Relic, TotalBuildPoints, Int32.
	/// </summary>
	private class GolemArcanaRelicTotalBuildPointsSystemInt32 : PsuedoReflector
	{
		public GolemArcanaRelicTotalBuildPointsSystemInt32() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Not a Method, do nothing
			return null;
		}
		
		/// <summary>
		/// The int is boxed on return, so callers receive an object holding a System.Int32.
		/// </summary>
		public override object Get(object instance, int index)
		{
			return (instance as GolemArcana.Relic).TotalBuildPoints;
		}
		
		/// <summary>
		/// The property is read-only through this accessor; assigned values are discarded silently
		/// and no error is raised.
		/// </summary>
		public override void Set(object instance, int index, object value)
		{
			// Unsupported, do nothing.
		}
	}
	
	
	private class GolemArcanaRelicSizeGolemArcanaCargoCapacity : PsuedoReflector
	{
		public GolemArcanaRelicSizeGolemArcanaCargoCapacity() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Not a Method, do nothing
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			return (instance as GolemArcana.Relic).Size;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Unsupported, do nothing.
		}
	}
	
	
	private class GolemArcanaRelicSpawnedConstructSystemString : PsuedoReflector
	{
		public GolemArcanaRelicSpawnedConstructSystemString() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Not a Method, do nothing
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			return (instance as GolemArcana.Relic).SpawnedConstruct;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Unsupported, do nothing.
		}
	}
	
	
	private class GolemArcanaRelicArmyGolemArcanaArmy : PsuedoReflector
	{
		public GolemArcanaRelicArmyGolemArcanaArmy() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Not a Method, do nothing
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			return (instance as GolemArcana.Relic).Army;
		}
		
		/// <summary>
		/// Like the Golem setter, this writes through to the relic. The value must be a
		/// GolemArcana.Army, or the cast throws InvalidCastException.
		/// </summary>
		public override void Set(object instance, int index, object value)
		{
			(instance as GolemArcana.Relic).Army = ((GolemArcana.Army)value);
		}
	}
	
	
	private class GolemArcanaRelicParentScopeGolemArcanaIStatModSource : PsuedoReflector
	{
		public GolemArcanaRelicParentScopeGolemArcanaIStatModSource() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Not a Method, do nothing
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			return (instance as GolemArcana.Relic).ParentScope;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Unsupported, do nothing.
		}
	}
	
	
	private class GolemArcanaRelicStatModSourceNameSystemString : PsuedoReflector
	{
		public GolemArcanaRelicStatModSourceNameSystemString() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Not a Method, do nothing
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			return (instance as GolemArcana.Relic).StatModSourceName;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Unsupported, do nothing.
		}
	}
	
	
	private class GolemArcanaRelicStatModSourceNameLocalizeSystemString : PsuedoReflector
	{
		public GolemArcanaRelicStatModSourceNameLocalizeSystemString() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Not a Method, do nothing
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			return (instance as GolemArcana.Relic).StatModSourceNameLocalize;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Unsupported, do nothing.
		}
	}
	
	
	private class GolemArcanaRelicStatModSourceDescriptionSystemString : PsuedoReflector
	{
		public GolemArcanaRelicStatModSourceDescriptionSystemString() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Not a Method, do nothing
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			return (instance as GolemArcana.Relic).StatModSourceDescription;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Unsupported, do nothing.
		}
	}
	
	
	private class GolemArcanaRelicStatModSourceDescriptionLocalizeSystemString : PsuedoReflector
	{
		public GolemArcanaRelicStatModSourceDescriptionLocalizeSystemString() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Not a Method, do nothing
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			return (instance as GolemArcana.Relic).StatModSourceDescriptionLocalize;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Unsupported, do nothing.
		}
	}
	
	
	/// <summary>
	/// The name encodes List&lt;GolemArcana.Modification&gt;: "T" stands in for the angle brackets.
	/// </summary>
	private class GolemArcanaRelicModsSystemCollectionsGenericListTGolemArcanaModificationT : PsuedoReflector
	{
		public GolemArcanaRelicModsSystemCollectionsGenericListTGolemArcanaModificationT() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Not a Method, do nothing
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// This returns the relic's own list reference, not a copy. A script that adds to or
			// removes from it changes the relic's modifications even though Set is unsupported.
			return (instance as GolemArcana.Relic).Mods;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Unsupported, do nothing.
		}
	}
	
	
	private class GolemArcanaRelicParticipantTypeGolemArcanaParticipantType : PsuedoReflector
	{
		public GolemArcanaRelicParticipantTypeGolemArcanaParticipantType() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Not a Method, do nothing
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			return (instance as GolemArcana.Relic).ParticipantType;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Unsupported, do nothing.
		}
	}
	
	
	private class GolemArcanaRelicCurrentLocationRegion : PsuedoReflector
	{
		public GolemArcanaRelicCurrentLocationRegion() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Not a Method, do nothing
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			return (instance as GolemArcana.Relic).CurrentLocation;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Unsupported, do nothing.
		}
	}
	
	
	private class GolemArcanaRelicLastLocationRegion : PsuedoReflector
	{
		public GolemArcanaRelicLastLocationRegion() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Not a Method, do nothing
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			return (instance as GolemArcana.Relic).LastLocation;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Unsupported, do nothing.
		}
	}
	
	
	/// <summary>
	/// This accessor targets AbstractActor, not Relic. Any instance that is not an AbstractActor
	/// makes Get throw NullReferenceException.
	/// </summary>
	private class AbstractActorUsedThisRoundSystemBoolean : PsuedoReflector
	{
		public AbstractActorUsedThisRoundSystemBoolean() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Not a Method, do nothing
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			return (instance as AbstractActor).UsedThisRound;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Unsupported, do nothing.
		}
	}
	
	
	/// <summary>
	/// Static helpers from here on ignore the instance argument entirely, so callers may pass null
	/// for it. Get and Set do nothing for these.
	/// </summary>
	private class GameModelAccessorsActionEnvironmentActionEngineActionEnvironment : PsuedoReflector
	{
		public GameModelAccessorsActionEnvironmentActionEngineActionEnvironment() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// This is the first accessor in the file that reads no inputs; the inputs array may be
			// null or empty.
			return GameModelAccessors.ActionEnvironment();
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsPrimaryDieRollSystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsPrimaryDieRollSystemInt32() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			return GameModelAccessors.PrimaryDieRoll();
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsAttackGolemSystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsAttackGolemSystemInt32() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// The input must not be empty, or indexing throws IndexOutOfRangeException.
			// Convert.ToInt32 accepts strings, floats and booleans. Fractional values round half
			// to even, so 2.5 becomes 2 and 3.5 becomes 4. Null becomes 0, and a value beyond the
			// Int32 range throws OverflowException.
			GameModelAccessors.AttackGolem(Convert.ToInt32(inputs[0]));
			// The helper returns void, so null here means "done", not failure.
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsGatherManaSystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsGatherManaSystemInt32() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			GameModelAccessors.GatherMana(Convert.ToInt32(inputs[0]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsSetNextDieRollSystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsSetNextDieRollSystemInt32() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Same conversion rules as AttackGolem: a script passing 4.5 sets 4, and passing 5.5
			// sets 6.
			GameModelAccessors.SetNextDieRoll(Convert.ToInt32(inputs[0]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsAddManaGolemArcanaICombatParticipantSystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsAddManaGolemArcanaICombatParticipantSystemInt32() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Argument order is participant first, then amount. The first input must already be an
			// ICombatParticipant, since a plain cast is used, not Convert. A wrong type throws
			// InvalidCastException; a null passes through unchanged.
			GameModelAccessors.AddMana(((GolemArcana.ICombatParticipant)inputs[0]), Convert.ToInt32(inputs[1]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsDisableManaWellRegion : PsuedoReflector
	{
		public GameModelAccessorsDisableManaWellRegion() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// The region is cast directly rather than converted, so the input must already be a
			// Region instance. The same holds for every Region argument below.
			GameModelAccessors.DisableManaWell(((Region)inputs[0]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsResetManaWellRegion : PsuedoReflector
	{
		public GameModelAccessorsResetManaWellRegion() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			GameModelAccessors.ResetManaWell(((Region)inputs[0]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsSetManaWellSizeRegionSystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsSetManaWellSizeRegionSystemInt32() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			GameModelAccessors.SetManaWellSize(((Region)inputs[0]), Convert.ToInt32(inputs[1]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsUpgradeManaWellRegion : PsuedoReflector
	{
		public GameModelAccessorsUpgradeManaWellRegion() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			GameModelAccessors.UpgradeManaWell(((Region)inputs[0]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsDegradeManaWellRegion : PsuedoReflector
	{
		public GameModelAccessorsDegradeManaWellRegion() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			GameModelAccessors.DegradeManaWell(((Region)inputs[0]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsCreateManaWellRegionSystemInt32SystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsCreateManaWellRegionSystemInt32SystemInt32() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// This takes three inputs in order: the region, then two integers. Each integer uses
			// Convert.ToInt32 rounding.
			GameModelAccessors.CreateManaWell(((Region)inputs[0]), Convert.ToInt32(inputs[1]), Convert.ToInt32(inputs[2]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsSetRegionAsCapturePointRegionSystemBooleanSystemInt32SystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsSetRegionAsCapturePointRegionSystemBooleanSystemInt32SystemInt32() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// This takes four inputs in order: region, flag, int, int. Convert.ToBoolean turns a
			// nonzero number into true, and accepts only "True" or "False" as strings
			// (case-insensitive). Any other string throws FormatException.
			GameModelAccessors.SetRegionAsCapturePoint(((Region)inputs[0]), Convert.ToBoolean(inputs[1]), Convert.ToInt32(inputs[2]), Convert.ToInt32(inputs[3]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsSetRegionAsDeploymentZoneRegionSystemBooleanSystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsSetRegionAsDeploymentZoneRegionSystemBooleanSystemInt32() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// This takes three inputs: region, flag and one integer.
			GameModelAccessors.SetRegionAsDeploymentZone(((Region)inputs[0]), Convert.ToBoolean(inputs[1]), Convert.ToInt32(inputs[2]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsAddObjectiveMarkerRegionSystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsAddObjectiveMarkerRegionSystemInt32() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			GameModelAccessors.AddObjectiveMarker(((Region)inputs[0]), Convert.ToInt32(inputs[1]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsRemoveObjectiveMarkerRegion : PsuedoReflector
	{
		public GameModelAccessorsRemoveObjectiveMarkerRegion() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			GameModelAccessors.RemoveObjectiveMarker(((Region)inputs[0]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsRemoveAllObjectiveMarkersForArmySystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsRemoveAllObjectiveMarkersForArmySystemInt32() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			GameModelAccessors.RemoveAllObjectiveMarkersForArmy(Convert.ToInt32(inputs[0]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsModifyAncientOneManaCostsGolemArcanaICombatParticipantSystemInt32SystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsModifyAncientOneManaCostsGolemArcanaICombatParticipantSystemInt32SystemInt32() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// The participant comes first and the two integers follow in script order.
			GameModelAccessors.ModifyAncientOneManaCosts(((GolemArcana.ICombatParticipant)inputs[0]), Convert.ToInt32(inputs[1]), Convert.ToInt32(inputs[2]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsActiveTriggerGolemArcanaScenarioTrigger : PsuedoReflector
	{
		public GameModelAccessorsActiveTriggerGolemArcanaScenarioTrigger() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			return GameModelAccessors.ActiveTrigger();
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsRetainTrigger : PsuedoReflector
	{
		public GameModelAccessorsRetainTrigger() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			GameModelAccessors.RetainTrigger();
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsFireManualTriggerSystemString : PsuedoReflector
	{
		public GameModelAccessorsFireManualTriggerSystemString() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Convert.ToString uses the value's ToString. A number such as 3 arrives as "3", so
			// numeric trigger names still match their text form.
			GameModelAccessors.FireManualTrigger(Convert.ToString(inputs[0]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsSetScenarioIntVarSystemStringSystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsSetScenarioIntVarSystemStringSystemInt32() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// The variable name comes first and the value second. Reversing them in a script does
			// not fail here: the name would become the number's text, and Convert.ToInt32 would
			// try to parse the text as an integer.
			GameModelAccessors.SetScenarioIntVar(Convert.ToString(inputs[0]), Convert.ToInt32(inputs[1]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsGetScenarioIntVarSystemStringSystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsGetScenarioIntVarSystemStringSystemInt32() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// The name ends in Int32 because that is the return type. Only one input, the variable
			// name, is read.
			return GameModelAccessors.GetScenarioIntVar(Convert.ToString(inputs[0]));
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsModifyScenarioIntVarSystemStringSystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsModifyScenarioIntVarSystemStringSystemInt32() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// The parameters match SetScenarioIntVar: name first, then an integer amount.
			GameModelAccessors.ModifyScenarioIntVar(Convert.ToString(inputs[0]), Convert.ToInt32(inputs[1]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsSetScenarioStringVarSystemStringSystemString : PsuedoReflector
	{
		public GameModelAccessorsSetScenarioStringVarSystemStringSystemString() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			GameModelAccessors.SetScenarioStringVar(Convert.ToString(inputs[0]), Convert.ToString(inputs[1]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsGetScenarioStringVarSystemStringSystemString : PsuedoReflector
	{
		public GameModelAccessorsGetScenarioStringVarSystemStringSystemString() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			return GameModelAccessors.GetScenarioStringVar(Convert.ToString(inputs[0]));
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsCompareScenarioIntVarSystemStringSystemInt32ActionEngineCoreMathEvaluationTypeSystemBoolean : PsuedoReflector
	{
		public GameModelAccessorsCompareScenarioIntVarSystemStringSystemInt32ActionEngineCoreMathEvaluationTypeSystemBoolean() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// The third input is unboxed with (int) rather than converted. It must be a boxed
			// System.Int32 holding an EvaluationType value. A boxed long, double or string throws
			// InvalidCastException, unlike the Convert-based arguments. Any integer is accepted by
			// the enum cast, even one with no named member.
			return GameModelAccessors.CompareScenarioIntVar(Convert.ToString(inputs[0]), Convert.ToInt32(inputs[1]), ((ActionEngine.CoreMath.EvaluationType)(int)inputs[2]));
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsCompareScenarioStringVarSystemStringSystemStringActionEngineCoreMathEvaluationTypeSystemBooleanSystemBoolean : PsuedoReflector
	{
		public GameModelAccessorsCompareScenarioStringVarSystemStringSystemStringActionEngineCoreMathEvaluationTypeSystemBooleanSystemBoolean() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// This takes four inputs. The third follows the same strict boxed-int rule for
			// EvaluationType, and the fourth is a Convert.ToBoolean flag. The final Boolean in the
			// class name is the return type.
			return GameModelAccessors.CompareScenarioStringVar(Convert.ToString(inputs[0]), Convert.ToString(inputs[1]), ((ActionEngine.CoreMath.EvaluationType)(int)inputs[2]), Convert.ToBoolean(inputs[3]));
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsGenerateRandomIntSystemInt32SystemInt32SystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsGenerateRandomIntSystemInt32SystemInt32SystemInt32() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Only two inputs, the bounds, are passed. The third Int32 in the class name is the
			// return type.
			return GameModelAccessors.GenerateRandomInt(Convert.ToInt32(inputs[0]), Convert.ToInt32(inputs[1]));
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsGenerateRandomFloatSystemSingleSystemSingleSystemSingle : PsuedoReflector
	{
		public GameModelAccessorsGenerateRandomFloatSystemSingleSystemSingleSystemSingle() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Bounds are converted with Convert.ToSingle, so doubles lose precision: 0.1 becomes
			// the nearest float. The third Single in the name is the return type.
			return GameModelAccessors.GenerateRandomFloat(Convert.ToSingle(inputs[0]), Convert.ToSingle(inputs[1]));
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsGetGolemFromPIDSystemInt32GolemArcanaGolem : PsuedoReflector
	{
		public GameModelAccessorsGetGolemFromPIDSystemInt32GolemArcanaGolem() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// The integer ID is converted as usual. The returned Golem is passed back as-is,
			// including null if the helper returns null.
			return GameModelAccessors.GetGolemFromPID(Convert.ToInt32(inputs[0]));
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsGetArmyByIndexSystemInt32GolemArcanaArmy : PsuedoReflector
	{
		public GameModelAccessorsGetArmyByIndexSystemInt32GolemArcanaArmy() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// The index uses Convert.ToInt32 rounding, so 0.5 selects 0 and 1.5 selects 2.
			return GameModelAccessors.GetArmyByIndex(Convert.ToInt32(inputs[0]));
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsStoreRegionCoordinatesRegionSystemStringSystemString : PsuedoReflector
	{
		public GameModelAccessorsStoreRegionCoordinatesRegionSystemStringSystemString() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// The region is first, then two strings. Judging by RegionAtVariableCoordinates, these
			// read as names to store the coordinates under rather than coordinate values.
			GameModelAccessors.StoreRegionCoordinates(((Region)inputs[0]), Convert.ToString(inputs[1]), Convert.ToString(inputs[2]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsTeleportGolemGolemArcanaGolemRegionSystemBooleanSystemBoolean : PsuedoReflector
	{
		public GameModelAccessorsTeleportGolemGolemArcanaGolemRegionSystemBooleanSystemBoolean() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Three inputs are read: golem, region and one flag. The class name lists two Booleans
			// because the last one is the return type. The result is boxed as bool.
			return GameModelAccessors.TeleportGolem(((GolemArcana.Golem)inputs[0]), ((Region)inputs[1]), Convert.ToBoolean(inputs[2]));
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsDespawnGolemGolemArcanaGolemSystemBoolean : PsuedoReflector
	{
		public GameModelAccessorsDespawnGolemGolemArcanaGolemSystemBoolean() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Only the golem is read. The Boolean in the name is the return type.
			return GameModelAccessors.DespawnGolem(((GolemArcana.Golem)inputs[0]));
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsNullRegionRegion : PsuedoReflector
	{
		public GameModelAccessorsNullRegionRegion() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// This needs no inputs, and its result is returned boxed as a Region.
			return GameModelAccessors.NullRegion();
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsRegionAtCoordinatesSystemInt32SystemInt32Region : PsuedoReflector
	{
		public GameModelAccessorsRegionAtCoordinatesSystemInt32SystemInt32Region() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// The two integer coordinates follow the same rounding rules as other Int32 arguments.
			return GameModelAccessors.RegionAtCoordinates(Convert.ToInt32(inputs[0]), Convert.ToInt32(inputs[1]));
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsRegionAtVariableCoordinatesSystemStringSystemStringRegion : PsuedoReflector
	{
		public GameModelAccessorsRegionAtVariableCoordinatesSystemStringSystemStringRegion() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// This takes two string inputs in the same order as StoreRegionCoordinates' second and
			// third arguments, so stored and looked-up names line up.
			return GameModelAccessors.RegionAtVariableCoordinates(Convert.ToString(inputs[0]), Convert.ToString(inputs[1]));
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsCheckRegionCoordinatesRegionSystemInt32SystemInt32SystemBoolean : PsuedoReflector
	{
		public GameModelAccessorsCheckRegionCoordinatesRegionSystemInt32SystemInt32SystemBoolean() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// The region comes first, then two integer coordinates. The trailing Boolean in the
			// name is the result.
			return GameModelAccessors.CheckRegionCoordinates(((Region)inputs[0]), Convert.ToInt32(inputs[1]), Convert.ToInt32(inputs[2]));
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsCheckLastScanSystemInt32SystemBoolean : PsuedoReflector
	{
		public GameModelAccessorsCheckLastScanSystemInt32SystemBoolean() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			return GameModelAccessors.CheckLastScan(Convert.ToInt32(inputs[0]));
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsCheckIfArmyControlsRegionGolemArcanaArmyRegionActionEngineCoreMathEvaluationTypeSystemBoolean : PsuedoReflector
	{
		public GameModelAccessorsCheckIfArmyControlsRegionGolemArcanaArmyRegionActionEngineCoreMathEvaluationTypeSystemBoolean() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// The army and region are cast directly. The third input has the same boxed
			// System.Int32 requirement for EvaluationType as CompareScenarioIntVar.
			return GameModelAccessors.CheckIfArmyControlsRegion(((GolemArcana.Army)inputs[0]), ((Region)inputs[1]), ((ActionEngine.CoreMath.EvaluationType)(int)inputs[2]));
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsCheckRegionIsDeploymentZoneRegionSystemBooleanSystemBoolean : PsuedoReflector
	{
		public GameModelAccessorsCheckRegionIsDeploymentZoneRegionSystemBooleanSystemBoolean() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// The flag is converted with Convert.ToBoolean, so a numeric 0 or 1 from a script
			// works. The final Boolean in the name is the result.
			return GameModelAccessors.CheckRegionIsDeploymentZone(((Region)inputs[0]), Convert.ToBoolean(inputs[1]));
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsCheckRegionIsCaptureZoneRegionSystemBooleanSystemBoolean : PsuedoReflector
	{
		public GameModelAccessorsCheckRegionIsCaptureZoneRegionSystemBooleanSystemBoolean() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// This has the same argument shape and conversion as CheckRegionIsDeploymentZone.
			return GameModelAccessors.CheckRegionIsCaptureZone(((Region)inputs[0]), Convert.ToBoolean(inputs[1]));
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsCheckRegionIsManaWellRegionSystemBooleanSystemBoolean : PsuedoReflector
	{
		public GameModelAccessorsCheckRegionIsManaWellRegionSystemBooleanSystemBoolean() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// This has the same argument shape and conversion as CheckRegionIsDeploymentZone.
			return GameModelAccessors.CheckRegionIsManaWell(((Region)inputs[0]), Convert.ToBoolean(inputs[1]));
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsTestLogSystemString : PsuedoReflector
	{
		public GameModelAccessorsTestLogSystemString() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// Non-string inputs are logged as their ToString text.
			GameModelAccessors.TestLog(Convert.ToString(inputs[0]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	
	
	private class GameModelAccessorsSetOIDFilterSystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsSetOIDFilterSystemInt32() : base() {}
	
		public override object Call(object instance, object[] inputs)
		{
			// A single integer input, converted as for the other Int32 arguments.
			GameModelAccessors.SetOIDFilter(Convert.ToInt32(inputs[0]));
			return null;
		}
		
		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}
		
		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
	

	private class GameModelAccessorsShowTextPopupSystemString : PsuedoReflector
	{
		public GameModelAccessorsShowTextPopupSystemString() : base() {}

		public override object Call(object instance, object[] inputs)
		{
			GameModelAccessors.ShowTextPopup(Convert.ToString(inputs[0]));
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}

		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}


	private class GameModelAccessorsShowImagePopupSystemStringSystemStringSystemStringSystemString : PsuedoReflector
	{
		public GameModelAccessorsShowImagePopupSystemStringSystemStringSystemStringSystemString() : base() {}

		public override object Call(object instance, object[] inputs)
		{
			// All four inputs are converted to strings in order. Exactly four must be supplied, or
			// indexing throws IndexOutOfRangeException.
			GameModelAccessors.ShowImagePopup(Convert.ToString(inputs[0]), Convert.ToString(inputs[1]), Convert.ToString(inputs[2]), Convert.ToString(inputs[3]));
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Not a Property queryable from here, do nothing.
			return null;
		}

		public override void Set(object instance, int index, object value)
		{
			// Not a Property queryable from here, do nothing.
		}
	}
}
