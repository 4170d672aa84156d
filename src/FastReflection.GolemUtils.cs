/*
 * Exposes static GolemArcana.GolemUtils methods to callers that hold only an object array of
 * arguments, through small PsuedoReflector subclasses nested in FastReflection, each wrapping
 * exactly one target method. Call reads the argument array by position, converts each slot to the
 * declared parameter type, makes a direct compiled call and hands back the boxed result, or null
 * when the target returns nothing. The instance argument is never read in any Call shown, since
 * every target is static. Where Get and Set are overridden, Get yields null and Set discards its
 * value.
 */
using System;
using ActionEngine;

/// <summary>
/// This is an auto-code-generated file. You're probably looking for FastReflectionBase.
/// </summary>
public partial class FastReflection : FastReflectionBase
{
	
	/// <summary>
	/// Wraps DamageAffiliatedGolemsInRegion. Each class name strings together the target's
	/// namespace, class, method name and parameter type names, plus a final return type part when
	/// Call returns the result; no such part appears here, so Call returns null.
	/// </summary>
	private class GolemArcanaGolemUtilsDamageAffiliatedGolemsInRegionRegionSystemInt32GolemArcanaICombatParticipantGolemArcanaAbilityTargetAffiliationType : PsuedoReflector
	{
		public GolemArcanaGolemUtilsDamageAffiliatedGolemsInRegionRegionSystemInt32GolemArcanaICombatParticipantGolemArcanaAbilityTargetAffiliationType()
		{
		}
	
		/// <summary>
		/// Expects four slots in this order: region, amount, participant, affiliation. An array
		/// shorter than that throws IndexOutOfRangeException before the target runs, and a null
		/// array throws NullReferenceException.
		/// </summary>
		public override object Call( object instance, object[] inputs )
		{
			// Convert.ToInt32 accepts any IConvertible, so a boxed double 2.6 becomes 3, a string
			// "5" becomes 5 and null becomes 0. The affiliation slot is instead unboxed as int
			// before the enum cast, so a boxed int works but a boxed long or short throws
			// InvalidCastException.
			GolemArcana.GolemUtils.DamageAffiliatedGolemsInRegion(((Region)inputs[0]),System.Convert.ToInt32(inputs[1]),((GolemArcana.ICombatParticipant)inputs[2]),((GolemArcana.AbilityTargetAffiliationType)(int)inputs[3]));
			// The target returns nothing, so null is handed back, and callers cannot tell this
			// apart from a method that really returned null.
			return null;
		}

		/// <summary>
		/// Exposes no readable members: every index yields null.
		/// </summary>
		public override object Get( object instance, int index )
		{
			return null;
		}
		
		/// <summary>
		/// Writes are discarded for any index, without an error.
		/// </summary>
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps CheckAffiliation. The trailing SystemBoolean in the name marks that Call returns the
	/// method's bool, boxed.
	/// </summary>
	private class GolemArcanaGolemUtilsCheckAffiliationGolemArcanaAbilityTargetAffiliationTypeGolemArcanaICombatParticipantGolemArcanaICombatParticipantSystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsCheckAffiliationGolemArcanaAbilityTargetAffiliationTypeGolemArcanaICombatParticipantGolemArcanaICombatParticipantSystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Here the enum is the first slot, whereas in DamageAffiliatedGolemsInRegion it is the
			// last, so callers must order arguments by each target's own signature. The
			// participant slots use a plain reference cast: null passes through as null, and an
			// object of another type throws InvalidCastException.
			return GolemArcana.GolemUtils.CheckAffiliation(((GolemArcana.AbilityTargetAffiliationType)(int)inputs[0]),((GolemArcana.ICombatParticipant)inputs[1]),((GolemArcana.ICombatParticipant)inputs[2]));
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps CheckWillDisplace. EvaluationType lives in CoreMath, which resolves through the
	/// ActionEngine using directive, and that is why the class name spells it
	/// ActionEngineCoreMathEvaluationType.
	/// </summary>
	private class GolemArcanaGolemUtilsCheckWillDisplaceGolemArcanaGolemActionEngineCoreMathEvaluationTypeSystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsCheckWillDisplaceGolemArcanaGolemActionEngineCoreMathEvaluationTypeSystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// The evaluation type must arrive as a boxed int or as a boxed enum backed by int,
			// because it is unboxed as int before the cast to CoreMath.EvaluationType.
			return GolemArcana.GolemUtils.CheckWillDisplace(((GolemArcana.Golem)inputs[0]),((CoreMath.EvaluationType)(int)inputs[1]));
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps HealGolem, which takes a golem and an amount and whose bool result is returned boxed.
	/// </summary>
	private class GolemArcanaGolemUtilsHealGolemGolemArcanaGolemSystemInt32SystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsHealGolemGolemArcanaGolemSystemInt32SystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// The amount goes through Convert.ToInt32 with no range check here, so a negative
			// value such as -4 reaches HealGolem unchanged.
			return GolemArcana.GolemUtils.HealGolem(((GolemArcana.Golem)inputs[0]),System.Convert.ToInt32(inputs[1]));
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps ModifyHealthOfOtherGolemsInRegion, with four slots: golem, participant, affiliation,
	/// amount.
	/// </summary>
	private class GolemArcanaGolemUtilsModifyHealthOfOtherGolemsInRegionGolemArcanaGolemGolemArcanaICombatParticipantGolemArcanaAbilityTargetAffiliationTypeSystemInt32SystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsModifyHealthOfOtherGolemsInRegionGolemArcanaGolemGolemArcanaICombatParticipantGolemArcanaAbilityTargetAffiliationTypeSystemInt32SystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// The amount sits in the last slot here, but in DamageAffiliatedGolemsInRegion it is
			// the second slot. Swapping the two layouts would cast an int to Golem and throw
			// InvalidCastException.
			return GolemArcana.GolemUtils.ModifyHealthOfOtherGolemsInRegion(((GolemArcana.Golem)inputs[0]),((GolemArcana.ICombatParticipant)inputs[1]),((GolemArcana.AbilityTargetAffiliationType)(int)inputs[2]),System.Convert.ToInt32(inputs[3]));
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps TestContainsParticipant, with two participants followed by an evaluation type; the
	/// bool result is returned boxed.
	/// </summary>
	private class GolemArcanaGolemUtilsTestContainsParticipantGolemArcanaICombatParticipantGolemArcanaICombatParticipantActionEngineCoreMathEvaluationTypeSystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsTestContainsParticipantGolemArcanaICombatParticipantGolemArcanaICombatParticipantActionEngineCoreMathEvaluationTypeSystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Both participant slots are reference casts, so they must hold ICombatParticipant
			// implementations or null.
			return GolemArcana.GolemUtils.TestContainsParticipant(((GolemArcana.ICombatParticipant)inputs[0]),((GolemArcana.ICombatParticipant)inputs[1]),((CoreMath.EvaluationType)(int)inputs[2]));
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps CheckCodex: a codex, an evaluation type and a second codex, all three enum slots
	/// unboxed as int.
	/// </summary>
	private class GolemArcanaGolemUtilsCheckCodexGolemArcanaCodexActionEngineCoreMathEvaluationTypeGolemArcanaCodexSystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsCheckCodexGolemArcanaCodexActionEngineCoreMathEvaluationTypeGolemArcanaCodexSystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// C# enum casts do not check that a value is defined, so a boxed int 1 becomes
			// (Codex)1 and reaches CheckCodex even if Codex names no member with that value.
			return GolemArcana.GolemUtils.CheckCodex(((GolemArcana.Codex)(int)inputs[0]),((CoreMath.EvaluationType)(int)inputs[1]),((GolemArcana.Codex)(int)inputs[2]));
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps CheckFaction, whose slot layout matches CheckCodex with Faction in place of Codex.
	/// </summary>
	private class GolemArcanaGolemUtilsCheckFactionGolemArcanaFactionActionEngineCoreMathEvaluationTypeGolemArcanaFactionSystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsCheckFactionGolemArcanaFactionActionEngineCoreMathEvaluationTypeGolemArcanaFactionSystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// All three slots are unboxed as int first. A Faction value boxed as its own enum type
			// unboxes only if Faction is backed by int; any other boxed integral type throws.
			return GolemArcana.GolemUtils.CheckFaction(((GolemArcana.Faction)(int)inputs[0]),((CoreMath.EvaluationType)(int)inputs[1]),((GolemArcana.Faction)(int)inputs[2]));
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps CodexIsValid: an army followed by a codex, with the bool result returned boxed.
	/// </summary>
	private class GolemArcanaGolemUtilsCodexIsValidGolemArcanaArmyGolemArcanaCodexSystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsCodexIsValidGolemArcanaArmyGolemArcanaCodexSystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// The army slot is a reference cast and the codex slot an int unbox, so the two slots
			// fail in different ways: a wrong army type throws InvalidCastException, and so does a
			// codex passed as a non-int boxed number.
			return GolemArcana.GolemUtils.CodexIsValid(((GolemArcana.Army)inputs[0]),((GolemArcana.Codex)(int)inputs[1]));
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps CheckBlessingCodex. Region is written unqualified, unlike the GolemArcana types, so it
	/// resolves through the file's using directives or the global namespace.
	/// </summary>
	private class GolemArcanaGolemUtilsCheckBlessingCodexRegionActionEngineCoreMathEvaluationTypeGolemArcanaCodexSystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsCheckBlessingCodexRegionActionEngineCoreMathEvaluationTypeGolemArcanaCodexSystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Slot order is region, evaluation type, codex; the region is passed on as cast, and a
			// null region is not rejected here.
			return GolemArcana.GolemUtils.CheckBlessingCodex(((Region)inputs[0]),((CoreMath.EvaluationType)(int)inputs[1]),((GolemArcana.Codex)(int)inputs[2]));
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps CheckCurseCodex, with the same region, evaluation type and codex layout as
	/// CheckBlessingCodex.
	/// </summary>
	private class GolemArcanaGolemUtilsCheckCurseCodexRegionActionEngineCoreMathEvaluationTypeGolemArcanaCodexSystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsCheckCurseCodexRegionActionEngineCoreMathEvaluationTypeGolemArcanaCodexSystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// The only difference from the blessing wrapper is the target method, so choosing the
			// wrong one of the pair still runs without any cast error.
			return GolemArcana.GolemUtils.CheckCurseCodex(((Region)inputs[0]),((CoreMath.EvaluationType)(int)inputs[1]),((GolemArcana.Codex)(int)inputs[2]));
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps CheckHasGolemMovement: a golem and a MovementType, with the bool result returned
	/// boxed.
	/// </summary>
	private class GolemArcanaGolemUtilsCheckHasGolemMovementGolemArcanaGolemGolemArcanaMovementTypeSystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsCheckHasGolemMovementGolemArcanaGolemGolemArcanaMovementTypeSystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// MovementType is unboxed as int, so the same int can be used here and in
			// AddTemporaryMoveType.
			return GolemArcana.GolemUtils.CheckHasGolemMovement(((GolemArcana.Golem)inputs[0]),((GolemArcana.MovementType)(int)inputs[1]));
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps ModifyCooldowns, which takes an ability array and an int and returns nothing.
	/// </summary>
	private class GolemArcanaGolemUtilsModifyCooldownsGolemArcanaAbilityArraySystemInt32 : PsuedoReflector
	{
		public GolemArcanaGolemUtilsModifyCooldownsGolemArcanaAbilityArraySystemInt32()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// The first slot must hold an actual Ability[]; by array covariance, an array of a
			// type derived from Ability also passes. An object[] holding abilities throws
			// InvalidCastException, because its runtime type is object[].
			GolemArcana.GolemUtils.ModifyCooldowns(((GolemArcana.Ability[])inputs[0]),System.Convert.ToInt32(inputs[1]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps ModifyTimesUsedPerRoundOnAll, with the same array and int layout as ModifyCooldowns.
	/// </summary>
	private class GolemArcanaGolemUtilsModifyTimesUsedPerRoundOnAllGolemArcanaAbilityArraySystemInt32 : PsuedoReflector
	{
		public GolemArcanaGolemUtilsModifyTimesUsedPerRoundOnAllGolemArcanaAbilityArraySystemInt32()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// The array is passed on as the same reference, so any changes the target makes to its
			// elements are visible to the caller's array.
			GolemArcana.GolemUtils.ModifyTimesUsedPerRoundOnAll(((GolemArcana.Ability[])inputs[0]),System.Convert.ToInt32(inputs[1]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps CheckStatusFlag: a participant, a StatusFlags value and an int, with the bool result
	/// returned boxed.
	/// </summary>
	private class GolemArcanaGolemUtilsCheckStatusFlagGolemArcanaICombatParticipantGolemArcanaStatusFlagsSystemInt32SystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsCheckStatusFlagGolemArcanaICombatParticipantGolemArcanaStatusFlagsSystemInt32SystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// The flags slot is unboxed as int and cast without a check, so any int, including one
			// built by OR-ing values such as 1 | 4 = 5, reaches CheckStatusFlag as is.
			return GolemArcana.GolemUtils.CheckStatusFlag(((GolemArcana.ICombatParticipant)inputs[0]),((GolemArcana.StatusFlags)(int)inputs[1]),System.Convert.ToInt32(inputs[2]));
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps AddTemporaryMoveType: a golem, a MovementType and an int, returning nothing.
	/// </summary>
	private class GolemArcanaGolemUtilsAddTemporaryMoveTypeGolemArcanaGolemGolemArcanaMovementTypeSystemInt32 : PsuedoReflector
	{
		public GolemArcanaGolemUtilsAddTemporaryMoveTypeGolemArcanaGolemGolemArcanaMovementTypeSystemInt32()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Convert.ToInt32 rounds half to even, so a boxed 2.5 in the last slot becomes 2 and a
			// boxed 3.5 becomes 4.
			GolemArcana.GolemUtils.AddTemporaryMoveType(((GolemArcana.Golem)inputs[0]),((GolemArcana.MovementType)(int)inputs[1]),System.Convert.ToInt32(inputs[2]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps ModifyWalkMovementCooldown with a golem and an int; the two wrappers that follow share
	/// this layout and differ only in the target.
	/// </summary>
	private class GolemArcanaGolemUtilsModifyWalkMovementCooldownGolemArcanaGolemSystemInt32 : PsuedoReflector
	{
		public GolemArcanaGolemUtilsModifyWalkMovementCooldownGolemArcanaGolemSystemInt32()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// The golem is a reference cast, and the int slot accepts strings such as "-1", which
			// Convert.ToInt32 parses to -1.
			GolemArcana.GolemUtils.ModifyWalkMovementCooldown(((GolemArcana.Golem)inputs[0]),System.Convert.ToInt32(inputs[1]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps ModifyWalkAltMovementCooldown, with the same golem and int layout as the walk wrapper.
	/// </summary>
	private class GolemArcanaGolemUtilsModifyWalkAltMovementCooldownGolemArcanaGolemSystemInt32 : PsuedoReflector
	{
		public GolemArcanaGolemUtilsModifyWalkAltMovementCooldownGolemArcanaGolemSystemInt32()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Only the target method distinguishes this from the walk and fly wrappers, so
			// choosing the wrong one still passes every cast.
			GolemArcana.GolemUtils.ModifyWalkAltMovementCooldown(((GolemArcana.Golem)inputs[0]),System.Convert.ToInt32(inputs[1]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps ModifyFlyMovementCooldown, with a golem and an int.
	/// </summary>
	private class GolemArcanaGolemUtilsModifyFlyMovementCooldownGolemArcanaGolemSystemInt32 : PsuedoReflector
	{
		public GolemArcanaGolemUtilsModifyFlyMovementCooldownGolemArcanaGolemSystemInt32()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// A null second slot becomes 0 through Convert.ToInt32 instead of throwing.
			GolemArcana.GolemUtils.ModifyFlyMovementCooldown(((GolemArcana.Golem)inputs[0]),System.Convert.ToInt32(inputs[1]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps the one-argument DispelCurse; the Region suffix separates it from DispelCurseFrom,
	/// which also takes a codex.
	/// </summary>
	private class GolemArcanaGolemUtilsDispelCurseRegion : PsuedoReflector
	{
		public GolemArcanaGolemUtilsDispelCurseRegion()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Only slot 0 is read, so extra entries in the array are ignored.
			GolemArcana.GolemUtils.DispelCurse(((Region)inputs[0]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps DispelCurseFrom: a region and a codex, with the codex unboxed as int.
	/// </summary>
	private class GolemArcanaGolemUtilsDispelCurseFromRegionGolemArcanaCodex : PsuedoReflector
	{
		public GolemArcanaGolemUtilsDispelCurseFromRegionGolemArcanaCodex()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Unlike DispelCurse, this reads two slots, so a one-element array throws
			// IndexOutOfRangeException here.
			GolemArcana.GolemUtils.DispelCurseFrom(((Region)inputs[0]),((GolemArcana.Codex)(int)inputs[1]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps the one-argument DispelBlessing, which pairs with DispelBlessingFrom as the curse
	/// wrappers do.
	/// </summary>
	private class GolemArcanaGolemUtilsDispelBlessingRegion : PsuedoReflector
	{
		public GolemArcanaGolemUtilsDispelBlessingRegion()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Reads only slot 0 and returns null, because DispelBlessing returns nothing.
			GolemArcana.GolemUtils.DispelBlessing(((Region)inputs[0]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps DispelBlessingFrom: a region and a codex.
	/// </summary>
	private class GolemArcanaGolemUtilsDispelBlessingFromRegionGolemArcanaCodex : PsuedoReflector
	{
		public GolemArcanaGolemUtilsDispelBlessingFromRegionGolemArcanaCodex()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// The codex slot must be a boxed int or a boxed enum backed by int; a boxed byte
			// throws InvalidCastException.
			GolemArcana.GolemUtils.DispelBlessingFrom(((Region)inputs[0]),((GolemArcana.Codex)(int)inputs[1]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps CheckDamageThreshold: a golem and a DamageThreshold, with the bool result returned
	/// boxed.
	/// </summary>
	private class GolemArcanaGolemUtilsCheckDamageThresholdGolemArcanaGolemGolemArcanaDamageThresholdSystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsCheckDamageThresholdGolemArcanaGolemGolemArcanaDamageThresholdSystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// DamageThreshold is unboxed as int, just as in CompareDamageThreshold, which adds an
			// evaluation type as a third slot.
			return GolemArcana.GolemUtils.CheckDamageThreshold(((GolemArcana.Golem)inputs[0]),((GolemArcana.DamageThreshold)(int)inputs[1]));
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps CompareDamageThreshold: a golem, a DamageThreshold and an evaluation type.
	/// </summary>
	private class GolemArcanaGolemUtilsCompareDamageThresholdGolemArcanaGolemGolemArcanaDamageThresholdActionEngineCoreMathEvaluationTypeSystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsCompareDamageThresholdGolemArcanaGolemGolemArcanaDamageThresholdActionEngineCoreMathEvaluationTypeSystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Both enum slots are unboxed as int, so a caller building the array from plain ints
			// needs no enum references.
			return GolemArcana.GolemUtils.CompareDamageThreshold(((GolemArcana.Golem)inputs[0]),((GolemArcana.DamageThreshold)(int)inputs[1]),((CoreMath.EvaluationType)(int)inputs[2]));
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps CheckFriendlyGolemCountInRegion; the trailing SystemInt32 marks that Call returns an
	/// int rather than a bool.
	/// </summary>
	private class GolemArcanaGolemUtilsCheckFriendlyGolemCountInRegionGolemArcanaGolemRegionSystemInt32 : PsuedoReflector
	{
		public GolemArcanaGolemUtilsCheckFriendlyGolemCountInRegionGolemArcanaGolemRegionSystemInt32()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// The count comes back boxed, so a count of 3 arrives as a boxed int 3 and must be
			// unboxed as int, not as long.
			return GolemArcana.GolemUtils.CheckFriendlyGolemCountInRegion(((GolemArcana.Golem)inputs[0]),((Region)inputs[1]));
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps CheckEnemyGolemCountInRegion, with the same golem and region layout and int result as
	/// the friendly-count wrapper.
	/// </summary>
	private class GolemArcanaGolemUtilsCheckEnemyGolemCountInRegionGolemArcanaGolemRegionSystemInt32 : PsuedoReflector
	{
		public GolemArcanaGolemUtilsCheckEnemyGolemCountInRegionGolemArcanaGolemRegionSystemInt32()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Slot 0 is the golem and slot 1 the region; in the blessing and curse checks the
			// region comes first instead.
			return GolemArcana.GolemUtils.CheckEnemyGolemCountInRegion(((GolemArcana.Golem)inputs[0]),((Region)inputs[1]));
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps AddRelicToGolem: a golem and a relic, both reference casts, returning nothing.
	/// </summary>
	private class GolemArcanaGolemUtilsAddRelicToGolemGolemArcanaGolemGolemArcanaRelic : PsuedoReflector
	{
		public GolemArcanaGolemUtilsAddRelicToGolemGolemArcanaGolemGolemArcanaRelic()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// A null relic passes the cast and reaches AddRelicToGolem as null.
			GolemArcana.GolemUtils.AddRelicToGolem(((GolemArcana.Golem)inputs[0]),((GolemArcana.Relic)inputs[1]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps DropRelicFromGolem, which takes only a golem.
	/// </summary>
	private class GolemArcanaGolemUtilsDropRelicFromGolemGolemArcanaGolem : PsuedoReflector
	{
		public GolemArcanaGolemUtilsDropRelicFromGolemGolemArcanaGolem()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Only slot 0 is read; the target returns nothing, so Call returns null.
			GolemArcana.GolemUtils.DropRelicFromGolem(((GolemArcana.Golem)inputs[0]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps DestroyRelicOnGolem, which takes only a golem, like DropRelicFromGolem.
	/// </summary>
	private class GolemArcanaGolemUtilsDestroyRelicOnGolemGolemArcanaGolem : PsuedoReflector
	{
		public GolemArcanaGolemUtilsDestroyRelicOnGolemGolemArcanaGolem()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Has the same one-slot layout as DropRelicFromGolem, so only the wrapper chosen
			// decides which of the two runs.
			GolemArcana.GolemUtils.DestroyRelicOnGolem(((GolemArcana.Golem)inputs[0]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps ShowTriggerFloatie: a golem and a string.
	/// </summary>
	private class GolemArcanaGolemUtilsShowTriggerFloatieGolemArcanaGolemSystemString : PsuedoReflector
	{
		public GolemArcanaGolemUtilsShowTriggerFloatieGolemArcanaGolemSystemString()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Convert.ToString formats any value, so a boxed int 42 arrives as "42" instead of
			// throwing, and numbers with fractions use the current culture's format.
			GolemArcana.GolemUtils.ShowTriggerFloatie(((GolemArcana.Golem)inputs[0]),System.Convert.ToString(inputs[1]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps PlaySelectVFXOnGolemForAffectDuration: a golem, two strings, an ability and a bool.
	/// </summary>
	private class GolemArcanaGolemUtilsPlaySelectVFXOnGolemForAffectDurationGolemArcanaGolemSystemStringSystemStringGolemArcanaAbilitySystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsPlaySelectVFXOnGolemForAffectDurationGolemArcanaGolemSystemStringSystemStringGolemArcanaAbilitySystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Convert.ToBoolean maps null to false and any nonzero number to true, and it parses
			// "true" or "false" regardless of case; other strings throw FormatException.
			GolemArcana.GolemUtils.PlaySelectVFXOnGolemForAffectDuration(((GolemArcana.Golem)inputs[0]),System.Convert.ToString(inputs[1]),System.Convert.ToString(inputs[2]),((GolemArcana.Ability)inputs[3]),System.Convert.ToBoolean(inputs[4]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps PlaySelectVFXOnGolemForDuration, which has the same layout as the AffectDuration
	/// wrapper except for an int in place of the ability.
	/// </summary>
	private class GolemArcanaGolemUtilsPlaySelectVFXOnGolemForDurationGolemArcanaGolemSystemStringSystemStringSystemInt32SystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsPlaySelectVFXOnGolemForDurationGolemArcanaGolemSystemStringSystemStringSystemInt32SystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Slot 3 is the int; passing an Ability there, as the sibling wrapper expects, makes
			// Convert.ToInt32 throw InvalidCastException.
			GolemArcana.GolemUtils.PlaySelectVFXOnGolemForDuration(((GolemArcana.Golem)inputs[0]),System.Convert.ToString(inputs[1]),System.Convert.ToString(inputs[2]),System.Convert.ToInt32(inputs[3]),System.Convert.ToBoolean(inputs[4]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps ParticipantHasAnyCooldownOnAnyAbility, which takes one participant and returns a boxed
	/// bool.
	/// </summary>
	private class GolemArcanaGolemUtilsParticipantHasAnyCooldownOnAnyAbilityGolemArcanaICombatParticipantSystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsParticipantHasAnyCooldownOnAnyAbilityGolemArcanaICombatParticipantSystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// A participant that does not implement ICombatParticipant throws InvalidCastException
			// here, before the target runs.
			return GolemArcana.GolemUtils.ParticipantHasAnyCooldownOnAnyAbility(((GolemArcana.ICombatParticipant)inputs[0]));
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps MaskAbilityProcessingStep: an ability and an AbilityEvaluationStep.
	/// </summary>
	private class GolemArcanaGolemUtilsMaskAbilityProcessingStepGolemArcanaAbilityGolemArcanaAbilityEvaluationStep : PsuedoReflector
	{
		public GolemArcanaGolemUtilsMaskAbilityProcessingStepGolemArcanaAbilityGolemArcanaAbilityEvaluationStep()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// The step is unboxed as int and cast without a definedness check, so any int reaches
			// the target.
			GolemArcana.GolemUtils.MaskAbilityProcessingStep(((GolemArcana.Ability)inputs[0]),((GolemArcana.AbilityEvaluationStep)(int)inputs[1]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps ModifyCooldown for a single ability; ModifyCooldowns is the array form.
	/// </summary>
	private class GolemArcanaGolemUtilsModifyCooldownGolemArcanaAbilitySystemInt32 : PsuedoReflector
	{
		public GolemArcanaGolemUtilsModifyCooldownGolemArcanaAbilitySystemInt32()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Takes a single Ability, so passing an Ability[] here throws InvalidCastException.
			GolemArcana.GolemUtils.ModifyCooldown(((GolemArcana.Ability)inputs[0]),System.Convert.ToInt32(inputs[1]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps ModifyTimesUsedPerRound for a single ability; ModifyTimesUsedPerRoundOnAll is the
	/// array form.
	/// </summary>
	private class GolemArcanaGolemUtilsModifyTimesUsedPerRoundGolemArcanaAbilitySystemInt32 : PsuedoReflector
	{
		public GolemArcanaGolemUtilsModifyTimesUsedPerRoundGolemArcanaAbilitySystemInt32()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// The int goes through Convert.ToInt32, so a boxed long such as 2L converts to 2,
			// whereas the enum slots would reject it.
			GolemArcana.GolemUtils.ModifyTimesUsedPerRound(((GolemArcana.Ability)inputs[0]),System.Convert.ToInt32(inputs[1]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps AddPrefixOutcome: an AbstractActor and a Hashtable, both reference casts.
	/// </summary>
	private class GolemArcanaGolemUtilsAddPrefixOutcomeAbstractActorSystemCollectionsHashtable : PsuedoReflector
	{
		public GolemArcanaGolemUtilsAddPrefixOutcomeAbstractActorSystemCollectionsHashtable()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// The Hashtable is passed by reference, so the caller and AddPrefixOutcome share the
			// same table object.
			GolemArcana.GolemUtils.AddPrefixOutcome(((AbstractActor)inputs[0]),((System.Collections.Hashtable)inputs[1]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps AddSuffixOutcome, with the same actor and Hashtable layout as the prefix wrapper.
	/// </summary>
	private class GolemArcanaGolemUtilsAddSuffixOutcomeAbstractActorSystemCollectionsHashtable : PsuedoReflector
	{
		public GolemArcanaGolemUtilsAddSuffixOutcomeAbstractActorSystemCollectionsHashtable()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Only the target differs from AddPrefixOutcome, so choosing the wrong wrapper passes
			// every cast.
			GolemArcana.GolemUtils.AddSuffixOutcome(((AbstractActor)inputs[0]),((System.Collections.Hashtable)inputs[1]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps AddPrefixOutcomeUntilSuccess, with the actor and Hashtable layout.
	/// </summary>
	private class GolemArcanaGolemUtilsAddPrefixOutcomeUntilSuccessAbstractActorSystemCollectionsHashtable : PsuedoReflector
	{
		public GolemArcanaGolemUtilsAddPrefixOutcomeUntilSuccessAbstractActorSystemCollectionsHashtable()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// A Dictionary in slot 1 throws InvalidCastException, because only a
			// System.Collections.Hashtable is accepted.
			GolemArcana.GolemUtils.AddPrefixOutcomeUntilSuccess(((AbstractActor)inputs[0]),((System.Collections.Hashtable)inputs[1]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps AddSuffixOutcomeUntilSuccess, with the same actor and Hashtable layout.
	/// </summary>
	private class GolemArcanaGolemUtilsAddSuffixOutcomeUntilSuccessAbstractActorSystemCollectionsHashtable : PsuedoReflector
	{
		public GolemArcanaGolemUtilsAddSuffixOutcomeUntilSuccessAbstractActorSystemCollectionsHashtable()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Returns null because the target returns nothing.
			GolemArcana.GolemUtils.AddSuffixOutcomeUntilSuccess(((AbstractActor)inputs[0]),((System.Collections.Hashtable)inputs[1]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps ShutdownAbilities: an ability array, a single ability, an int and a bool.
	/// </summary>
	private class GolemArcanaGolemUtilsShutdownAbilitiesGolemArcanaAbilityArrayGolemArcanaAbilitySystemInt32SystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsShutdownAbilitiesGolemArcanaAbilityArrayGolemArcanaAbilitySystemInt32SystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Slot 0 must be an Ability[] and slot 1 a single Ability; swapping them throws
			// InvalidCastException. A null bool slot becomes false.
			GolemArcana.GolemUtils.ShutdownAbilities(((GolemArcana.Ability[])inputs[0]),((GolemArcana.Ability)inputs[1]),System.Convert.ToInt32(inputs[2]),System.Convert.ToBoolean(inputs[3]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps ShutdownAbility, the single-ability form of ShutdownAbilities, with two Ability slots,
	/// an int and a bool.
	/// </summary>
	private class GolemArcanaGolemUtilsShutdownAbilityGolemArcanaAbilityGolemArcanaAbilitySystemInt32SystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsShutdownAbilityGolemArcanaAbilityGolemArcanaAbilitySystemInt32SystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Both of the first two slots are Ability casts, so swapping them raises no error and
			// only changes which ability plays which role.
			GolemArcana.GolemUtils.ShutdownAbility(((GolemArcana.Ability)inputs[0]),((GolemArcana.Ability)inputs[1]),System.Convert.ToInt32(inputs[2]),System.Convert.ToBoolean(inputs[3]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps RestoreAbilities: an ability array and a single ability.
	/// </summary>
	private class GolemArcanaGolemUtilsRestoreAbilitiesGolemArcanaAbilityArrayGolemArcanaAbility : PsuedoReflector
	{
		public GolemArcanaGolemUtilsRestoreAbilitiesGolemArcanaAbilityArrayGolemArcanaAbility()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// This mirrors the first two slots of ShutdownAbilities, without the int and bool.
			GolemArcana.GolemUtils.RestoreAbilities(((GolemArcana.Ability[])inputs[0]),((GolemArcana.Ability)inputs[1]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps RestoreAbility: two Ability slots.
	/// </summary>
	private class GolemArcanaGolemUtilsRestoreAbilityGolemArcanaAbilityGolemArcanaAbility : PsuedoReflector
	{
		public GolemArcanaGolemUtilsRestoreAbilityGolemArcanaAbilityGolemArcanaAbility()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Like ShutdownAbility, it takes two slots of the same type, so their order is not
			// checked here.
			GolemArcana.GolemUtils.RestoreAbility(((GolemArcana.Ability)inputs[0]),((GolemArcana.Ability)inputs[1]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	/// <summary>
	/// Wraps ShutdownPassive: a participant, an ability and a bool.
	/// </summary>
	private class GolemArcanaGolemUtilsShutdownPassiveGolemArcanaICombatParticipantGolemArcanaAbilitySystemBoolean : PsuedoReflector
	{
		public GolemArcanaGolemUtilsShutdownPassiveGolemArcanaICombatParticipantGolemArcanaAbilitySystemBoolean()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// A null in the bool slot becomes false through Convert.ToBoolean.
			GolemArcana.GolemUtils.ShutdownPassive(((GolemArcana.ICombatParticipant)inputs[0]),((GolemArcana.Ability)inputs[1]),System.Convert.ToBoolean(inputs[2]));
			return null;
		}

		public override object Get( object instance, int index )
		{
			return null;
		}
		
		public override void Set( object instance, int index, object value )
		{
		}
	}

	private partial class GolemArcanaGolemUtilsRestorePassiveGolemArcanaICombatParticipant : PsuedoReflector
	{
		/// <summary>
		/// Wraps RestorePassive, which takes only a participant; this class is declared partial.
		/// </summary>
		public GolemArcanaGolemUtilsRestorePassiveGolemArcanaICombatParticipant()
		{
		}
	
		public override object Call( object instance, object[] inputs )
		{
			// Only slot 0 is read, and the participant cast throws InvalidCastException for any
			// object that does not implement ICombatParticipant.
			GolemArcana.GolemUtils.RestorePassive(((GolemArcana.ICombatParticipant)inputs[0]));
			return null;
		}

	}

} 
