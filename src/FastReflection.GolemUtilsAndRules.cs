using System;
using ActionEngine;

public partial class FastReflection 
    : FastReflectionBase 
{
private partial class GolemArcanaGolemUtilsRestorePassiveGolemArcanaICombatParticipant : PsuedoReflector  { public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaGolemUtilsCheckRegionTerrainTypeRegionGolemArcanaTerrainTypeSystemBoolean : PsuedoReflector  {public GolemArcanaGolemUtilsCheckRegionTerrainTypeRegionGolemArcanaTerrainTypeSystemBoolean () { }public override object Call(object instance, object[] inputs)	{ 
 // The argument order in inputs must match the target's parameter order: index 0 is the Region and
 // index 1 the TerrainType. The enum argument is first unboxed as int and then converted, so a
 // boxed int such as 2 works, while a boxed long 2L or a string "2" throws InvalidCastException
 // before the target runs. The int-to-enum conversion does no range check, so a number with no
 // named TerrainType still reaches the target as an unnamed value. No length check is made: an
 // inputs array with fewer than two entries throws IndexOutOfRangeException, and extra entries are
 // ignored.
 return GolemArcana.GolemUtils.CheckRegionTerrainType((Region) inputs[0],
 (GolemArcana.TerrainType) (int) inputs[1])
 ; 
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaGolemUtilsCheckRegionTerrainIsWaterRegionSystemBoolean : PsuedoReflector  {public GolemArcanaGolemUtilsCheckRegionTerrainIsWaterRegionSystemBoolean () { }public override object Call(object instance, object[] inputs)	{ 
 // Only inputs[0] is read. A reference cast lets null through unchanged, so a null entry reaches
 // the target as a null Region, and an object of any other type throws InvalidCastException here
 // instead. The bool result is boxed, so the caller gets an object it must unbox as bool.
 return GolemArcana.GolemUtils.CheckRegionTerrainIsWater((Region) inputs[0])
 ; 
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaGolemUtilsCheckRegionCoverRegionGolemArcanaRegionCoverSystemBoolean : PsuedoReflector  {public GolemArcanaGolemUtilsCheckRegionCoverRegionGolemArcanaRegionCoverSystemBoolean () { }public override object Call(object instance, object[] inputs)	{ 
 // Uses the same two-step enum handling as the terrain check: inputs[1] must hold a boxed int,
 // which is then converted to RegionCover without any check that the number names a defined cover
 // value. Unlike the int parameters passed through Convert.ToInt32 further down, a boxed byte,
 // short or long here fails at the unboxing step with InvalidCastException.
 return GolemArcana.GolemUtils.CheckRegionCover((Region) inputs[0],
 (GolemArcana.RegionCover) (int) inputs[1])
 ; 
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaGolemUtilsCheckRegionCoverAnyRegionSystemBoolean : PsuedoReflector  {public GolemArcanaGolemUtilsCheckRegionCoverAnyRegionSystemBoolean () { }public override object Call(object instance, object[] inputs)	{ 
 // Reads only inputs[0] as a Region. It takes no cover value, unlike the wrapper above, so a
 // caller moving from one to the other must also change the array it builds.
 return GolemArcana.GolemUtils.CheckRegionCoverAny((Region) inputs[0])
 ; 
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaGolemUtilsGetGolemTotalTerrainCoverGolemArcanaGolemRegionSystemInt32 : PsuedoReflector  {public GolemArcanaGolemUtilsGetGolemTotalTerrainCoverGolemArcanaGolemRegionSystemInt32 () { }public override object Call(object instance, object[] inputs)	{ 
 // inputs[0] must be a Golem and inputs[1] a Region; swapping them throws InvalidCastException on
 // the first cast. The int result is boxed as System.Int32, so the caller must unbox it with an
 // int cast; unboxing it as long or as an enum fails.
 return GolemArcana.GolemUtils.GetGolemTotalTerrainCover((GolemArcana.Golem) inputs[0],
 (Region) inputs[1])
 ; 
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaGolemUtilsCheckRegionKeywordRegionGolemArcanaRegionKeywordSystemBoolean : PsuedoReflector  {public GolemArcanaGolemUtilsCheckRegionKeywordRegionGolemArcanaRegionKeywordSystemBoolean () { }public override object Call(object instance, object[] inputs)	{ 
 // inputs[1] is unboxed as int and then turned into a RegionKeyword, the same pattern as the
 // terrain and cover wrappers, so the caller must pass the keyword's underlying number as a boxed
 // int and no range check is made.
 return GolemArcana.GolemUtils.CheckRegionKeyword((Region) inputs[0],
 (GolemArcana.RegionKeyword) (int) inputs[1])
 ; 
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaGolemUtilsCheckRegionDoesNotContainConstructRegionSystemBoolean : PsuedoReflector  {public GolemArcanaGolemUtilsCheckRegionDoesNotContainConstructRegionSystemBoolean () { }public override object Call(object instance, object[] inputs)	{ 
 // Reads only inputs[0], casts it to Region and boxes the bool the target returns.
 return GolemArcana.GolemUtils.CheckRegionDoesNotContainConstruct((Region) inputs[0])
 ; 
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaGolemUtilsModifyArmyAPGolemArcanaArmySystemInt32SystemInt32 : PsuedoReflector  {public GolemArcanaGolemUtilsModifyArmyAPGolemArcanaArmySystemInt32SystemInt32 () { }public override object Call(object instance, object[] inputs)	{ 
// The two int arguments go through Convert.ToInt32 rather than an unboxing cast, so any
// IConvertible works: 7L gives 7, the string "3" gives 3, and a double is rounded half to even, so
// 2.5 gives 2 and 3.5 gives 4. A null entry becomes 0, a value such as 3000000000L throws
// OverflowException, and a string that is not a number throws FormatException. The Army still
// needs a direct cast, so inputs[0] must be an Army or null.
GolemArcana.GolemUtils.ModifyArmyAP((GolemArcana.Army) inputs[0],
 Convert.ToInt32(inputs[1]),
 Convert.ToInt32(inputs[2]))
 ;
 // The target returns nothing, so the wrapper returns null; a caller cannot tell this apart from a
 // method that returned null, and should not rely on the return value at all.
 return null;
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaGolemUtilsModifyArmyManaGolemArcanaArmySystemInt32 : PsuedoReflector  {public GolemArcanaGolemUtilsModifyArmyManaGolemArcanaArmySystemInt32 () { }public override object Call(object instance, object[] inputs)	{ 
// inputs[0] is cast to Army and inputs[1] is converted with Convert.ToInt32, so the amount follows
// the same rules as the AP wrapper above: a null amount becomes 0 and out-of-range numbers throw
// OverflowException.
GolemArcana.GolemUtils.ModifyArmyMana((GolemArcana.Army) inputs[0],
 Convert.ToInt32(inputs[1]))
 ;
 // Returns null because the target has no result.
 return null;
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaGolemUtilsShutdownKnightGolemArcanaKnightGolemArcanaAbilitySystemInt32 : PsuedoReflector  {public GolemArcanaGolemUtilsShutdownKnightGolemArcanaKnightGolemArcanaAbilitySystemInt32 () { }public override object Call(object instance, object[] inputs)	{ 
// inputs[0] must be a Knight and inputs[1] an Ability, both taken by reference cast, so either may
// be null and a wrong type throws InvalidCastException. inputs[2] is converted with
// Convert.ToInt32, so a long, double or numeric string is accepted there, with doubles rounded
// half to even.
GolemArcana.GolemUtils.ShutdownKnight((GolemArcana.Knight) inputs[0],
 (GolemArcana.Ability) inputs[1],
 Convert.ToInt32(inputs[2]))
 ;
 // Returns null because the target has no result.
 return null;
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaGolemUtilsRestoreKnightGolemArcanaKnightGolemArcanaAbility : PsuedoReflector  {public GolemArcanaGolemUtilsRestoreKnightGolemArcanaKnightGolemArcanaAbility () { }public override object Call(object instance, object[] inputs)	{ 
// Takes the same Knight and Ability pair as the shutdown wrapper but no third int argument, so a
// three-entry array built for that wrapper also works here; the extra entry is simply not read.
GolemArcana.GolemUtils.RestoreKnight((GolemArcana.Knight) inputs[0],
 (GolemArcana.Ability) inputs[1])
 ;
 // Returns null because the target has no result.
 return null;
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaGolemUtilsRestoreKnightPassivesGolemArcanaKnightArray : PsuedoReflector  {public GolemArcanaGolemUtilsRestoreKnightPassivesGolemArcanaKnightArray () { }public override object Call(object instance, object[] inputs)	{ 
// The array cast needs the entry itself to be a Knight[] or an array of a type derived from
// Knight, which array covariance allows. An object[] throws InvalidCastException even if every
// element in it is a Knight, so a caller must build a typed array. A null entry passes as a null
// array.
GolemArcana.GolemUtils.RestoreKnightPassives((GolemArcana.Knight[]) inputs[0])
 ;
 // Returns null because the target has no result; the wrappers after this one turn to fields and
 // properties.
 return null;
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaGolemUtilsduraniHomeColorUnityEngineColor : PsuedoReflector  {public GolemArcanaGolemUtilsduraniHomeColorUnityEngineColor () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return GolemArcana.GolemUtils.duraniHomeColor ;  }public override void Set(object instance, int index, object value) { GolemArcana.GolemUtils.duraniHomeColor = (UnityEngine.Color) value;}}private class GolemArcanaGolemUtilsduraniAwayColorUnityEngineColor : PsuedoReflector  {public GolemArcanaGolemUtilsduraniAwayColorUnityEngineColor () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return GolemArcana.GolemUtils.duraniAwayColor ;  }public override void Set(object instance, int index, object value) { GolemArcana.GolemUtils.duraniAwayColor = (UnityEngine.Color) value;}}private class GolemArcanaGolemUtilsgudannaHomeColorUnityEngineColor : PsuedoReflector  {public GolemArcanaGolemUtilsgudannaHomeColorUnityEngineColor () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return GolemArcana.GolemUtils.gudannaHomeColor ;  }public override void Set(object instance, int index, object value) { GolemArcana.GolemUtils.gudannaHomeColor = (UnityEngine.Color) value;}}private class GolemArcanaGolemUtilsgudannaAwayColorUnityEngineColor : PsuedoReflector  {public GolemArcanaGolemUtilsgudannaAwayColorUnityEngineColor () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return GolemArcana.GolemUtils.gudannaAwayColor ;  }public override void Set(object instance, int index, object value) { GolemArcana.GolemUtils.gudannaAwayColor = (UnityEngine.Color) value;}}private class GolemArcanaGolemUtilsmercsHomeColorUnityEngineColor : PsuedoReflector  {public GolemArcanaGolemUtilsmercsHomeColorUnityEngineColor () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return GolemArcana.GolemUtils.mercsHomeColor ;  }public override void Set(object instance, int index, object value) { GolemArcana.GolemUtils.mercsHomeColor = (UnityEngine.Color) value;}}private class GolemArcanaGolemUtilsmercsAwayColorUnityEngineColor : PsuedoReflector  {public GolemArcanaGolemUtilsmercsAwayColorUnityEngineColor () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return GolemArcana.GolemUtils.mercsAwayColor ;  }public override void Set(object instance, int index, object value) { GolemArcana.GolemUtils.mercsAwayColor = (UnityEngine.Color) value;}}private class GolemArcanaGolemUtilsplayerColorsUnityEngineColorArray : PsuedoReflector  {public GolemArcanaGolemUtilsplayerColorsUnityEngineColorArray () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return GolemArcana.GolemUtils.playerColors ;  }public override void Set(object instance, int index, object value) { GolemArcana.GolemUtils.playerColors = (UnityEngine.Color[]) value;}}private class GolemArcanaModFlagsResultTypeSystemType : PsuedoReflector  {public GolemArcanaModFlagsResultTypeSystemType () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return (instance as GolemArcana.ModFlags).ResultType ;  }public override void Set(object instance, int index, object value){}}private class GolemArcanaModFlagsDurationSystemInt32 : PsuedoReflector  {public GolemArcanaModFlagsDurationSystemInt32 () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return (instance as GolemArcana.ModFlags).Duration ;  }public override void Set(object instance, int index, object value) { (instance as GolemArcana.ModFlags).Duration = (int) value;}}private class GolemArcanaPerformUpkeepskipBeginTurnSystemBoolean : PsuedoReflector  {public GolemArcanaPerformUpkeepskipBeginTurnSystemBoolean () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return (instance as GolemArcana.PerformUpkeep).skipBeginTurn ;  }public override void Set(object instance, int index, object value) { (instance as GolemArcana.PerformUpkeep).skipBeginTurn = (bool) value;}}private class GolemArcanaPerformUpkeepResultTypeSystemType : PsuedoReflector  {public GolemArcanaPerformUpkeepResultTypeSystemType () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return (instance as GolemArcana.PerformUpkeep).ResultType ;  }public override void Set(object instance, int index, object value){}}private class GolemArcanaPushResultTypeSystemType : PsuedoReflector  {public GolemArcanaPushResultTypeSystemType () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return (instance as GolemArcana.Push).ResultType ;  }public override void Set(object instance, int index, object value){}}private class GolemArcanaRemoveAllTargetedStatusEffectsResultTypeSystemType : PsuedoReflector  {public GolemArcanaRemoveAllTargetedStatusEffectsResultTypeSystemType () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return (instance as GolemArcana.RemoveAllTargetedStatusEffects).ResultType ;  }public override void Set(object instance, int index, object value){}}private class GolemArcanaRemoveStatusEffectResultTypeSystemType : PsuedoReflector  {public GolemArcanaRemoveStatusEffectResultTypeSystemType () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return (instance as GolemArcana.RemoveStatusEffect).ResultType ;  }public override void Set(object instance, int index, object value){}}private class GolemArcanaRemoveStatusEffectsFromSourceResultTypeSystemType : PsuedoReflector  {public GolemArcanaRemoveStatusEffectsFromSourceResultTypeSystemType () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return (instance as GolemArcana.RemoveStatusEffectsFromSource).ResultType ;  }public override void Set(object instance, int index, object value){}}private class GolemArcanaRemoveStatusEffectsFromStatusEffectResultTypeSystemType : PsuedoReflector  {public GolemArcanaRemoveStatusEffectsFromStatusEffectResultTypeSystemType () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return (instance as GolemArcana.RemoveStatusEffectsFromStatusEffect).ResultType ;  }public override void Set(object instance, int index, object value){}}private class GolemArcanaRemoveStatusEffectsFromStatusEffectSourceResultTypeSystemType : PsuedoReflector  {public GolemArcanaRemoveStatusEffectsFromStatusEffectSourceResultTypeSystemType () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return (instance as GolemArcana.RemoveStatusEffectsFromStatusEffectSource).ResultType ;  }public override void Set(object instance, int index, object value){}}private class GolemArcanaStatusEffectUtilsContainsStatusEffectFromGolemArcanaICombatParticipantGolemArcanaAbilitySystemBoolean : PsuedoReflector  {public GolemArcanaStatusEffectUtilsContainsStatusEffectFromGolemArcanaICombatParticipantGolemArcanaAbilitySystemBoolean () { }public override object Call(object instance, object[] inputs)	{ 
 // inputs[0] is cast to the ICombatParticipant interface, so any object whose class implements it
 // passes, whatever its concrete type. inputs[1] is an Ability by reference cast. The bool result
 // is boxed.
 return GolemArcana.StatusEffectUtils.ContainsStatusEffectFrom((GolemArcana.ICombatParticipant) inputs[0],
 (GolemArcana.Ability) inputs[1])
 ; 
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaStatusEffectUtilsMoveStatusEffectToGolemArcanaStatusEffectGolemArcanaICombatParticipant : PsuedoReflector  {public GolemArcanaStatusEffectUtilsMoveStatusEffectToGolemArcanaStatusEffectGolemArcanaICombatParticipant () { }public override object Call(object instance, object[] inputs)	{ 
// inputs[0] is the StatusEffect being moved and inputs[1] its destination participant; the order
// matters, because each cast checks a different type, and the wrong order throws
// InvalidCastException before anything moves.
GolemArcana.StatusEffectUtils.MoveStatusEffectTo((GolemArcana.StatusEffect) inputs[0],
 (GolemArcana.ICombatParticipant) inputs[1])
 ;
 // Returns null because the target has no result.
 return null;
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaTeleportResultTypeSystemType : PsuedoReflector  {public GolemArcanaTeleportResultTypeSystemType () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return (instance as GolemArcana.Teleport).ResultType ;  }public override void Set(object instance, int index, object value){}}private class GolemArcanaRulesCheckRolledLuckyGolemArcanaICombatParticipantGolemArcanaICombatParticipantSystemInt32SystemInt32SystemBoolean : PsuedoReflector  {public GolemArcanaRulesCheckRolledLuckyGolemArcanaICombatParticipantGolemArcanaICombatParticipantSystemInt32SystemInt32SystemBoolean () { }public override object Call(object instance, object[] inputs)	{ 
 // Two participants come first, then two ints converted with Convert.ToInt32. The casts do not
 // tell the two participants apart, so passing them in swapped order raises no error and only
 // changes which one the target treats as first. A null int entry becomes 0.
 return GolemArcana.Rules.CheckRolledLucky((GolemArcana.ICombatParticipant) inputs[0],
 (GolemArcana.ICombatParticipant) inputs[1],
 Convert.ToInt32(inputs[2]),
 Convert.ToInt32(inputs[3]))
 ; 
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaRulesCheckCriticalHitGolemArcanaICombatParticipantGolemArcanaICombatParticipantSystemInt32SystemInt32SystemBoolean : PsuedoReflector  {public GolemArcanaRulesCheckCriticalHitGolemArcanaICombatParticipantGolemArcanaICombatParticipantSystemInt32SystemInt32SystemBoolean () { }public override object Call(object instance, object[] inputs)	{ 
 // Same argument layout as the lucky-roll wrapper: two ICombatParticipant entries, then two ints
 // through Convert.ToInt32, with the boxed bool returned. A caller can therefore reuse one inputs
 // array for this check and the lucky check.
 return GolemArcana.Rules.CheckCriticalHit((GolemArcana.ICombatParticipant) inputs[0],
 (GolemArcana.ICombatParticipant) inputs[1],
 Convert.ToInt32(inputs[2]),
 Convert.ToInt32(inputs[3]))
 ; 
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaRulesCheckDieRollAndLuckyGolemArcanaICombatParticipantGolemArcanaICombatParticipantSystemInt32SystemInt32SystemBoolean : PsuedoReflector  {public GolemArcanaRulesCheckDieRollAndLuckyGolemArcanaICombatParticipantGolemArcanaICombatParticipantSystemInt32SystemInt32SystemBoolean () { }public override object Call(object instance, object[] inputs)	{ 
 // Same four-argument layout again, with the two trailing numbers converted by Convert.ToInt32; a
 // double such as 4.5 becomes 4 and 5.5 becomes 6, because conversion rounds half to even.
 return GolemArcana.Rules.CheckDieRollAndLucky((GolemArcana.ICombatParticipant) inputs[0],
 (GolemArcana.ICombatParticipant) inputs[1],
 Convert.ToInt32(inputs[2]),
 Convert.ToInt32(inputs[3]))
 ; 
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaRulesRolledDoublesGolemArcanaICombatParticipantGolemArcanaICombatParticipantSystemInt32SystemBoolean : PsuedoReflector  {public GolemArcanaRulesRolledDoublesGolemArcanaICombatParticipantGolemArcanaICombatParticipantSystemInt32SystemBoolean () { }public override object Call(object instance, object[] inputs)	{ 
 // Takes one int fewer than the three wrappers above: two participants and a single number at
 // index 2. Anything placed at index 3 is ignored.
 return GolemArcana.Rules.RolledDoubles((GolemArcana.ICombatParticipant) inputs[0],
 (GolemArcana.ICombatParticipant) inputs[1],
 Convert.ToInt32(inputs[2]))
 ; 
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaRulesCheckDieRollFailedGolemArcanaAbilityGolemArcanaICombatParticipantGolemArcanaICombatParticipantSystemInt32SystemInt32SystemBoolean : PsuedoReflector  {public GolemArcanaRulesCheckDieRollFailedGolemArcanaAbilityGolemArcanaICombatParticipantGolemArcanaICombatParticipantSystemInt32SystemInt32SystemBoolean () { }public override object Call(object instance, object[] inputs)	{ 
 // Here the Ability comes first, at index 0, and the participants move to indices 1 and 2, with
 // the two ints at 3 and 4. An array laid out for the four-argument checks above fails on the
 // first cast here, because a participant is not an Ability.
 return GolemArcana.Rules.CheckDieRollFailed((GolemArcana.Ability) inputs[0],
 (GolemArcana.ICombatParticipant) inputs[1],
 (GolemArcana.ICombatParticipant) inputs[2],
 Convert.ToInt32(inputs[3]),
 Convert.ToInt32(inputs[4]))
 ; 
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaRulesCheckDieRollSuccessGolemArcanaAbilityGolemArcanaICombatParticipantGolemArcanaICombatParticipantSystemInt32SystemInt32SystemBoolean : PsuedoReflector  {public GolemArcanaRulesCheckDieRollSuccessGolemArcanaAbilityGolemArcanaICombatParticipantGolemArcanaICombatParticipantSystemInt32SystemInt32SystemBoolean () { }public override object Call(object instance, object[] inputs)	{ 
 // Uses the same five-argument layout as the failed-roll wrapper: Ability, two participants, then
 // two ints through Convert.ToInt32. The boxed bool result comes back as an object.
 return GolemArcana.Rules.CheckDieRollSuccess((GolemArcana.Ability) inputs[0],
 (GolemArcana.ICombatParticipant) inputs[1],
 (GolemArcana.ICombatParticipant) inputs[2],
 Convert.ToInt32(inputs[3]),
 Convert.ToInt32(inputs[4]))
 ; 
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaRulesCheckTargetInfoAbilitySucceededGolemArcanaTargetingInfoSystemBoolean : PsuedoReflector  {public GolemArcanaRulesCheckTargetInfoAbilitySucceededGolemArcanaTargetingInfoSystemBoolean () { }public override object Call(object instance, object[] inputs)	{ 
 // Reads only inputs[0] as a TargetingInfo by reference cast and returns the boxed bool the target
 // produces.
 return GolemArcana.Rules.CheckTargetInfoAbilitySucceeded((GolemArcana.TargetingInfo) inputs[0])
 ; 
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaRulesCheckTargetInfoAbilityFailedGolemArcanaTargetingInfoSystemBoolean : PsuedoReflector  {public GolemArcanaRulesCheckTargetInfoAbilityFailedGolemArcanaTargetingInfoSystemBoolean () { }public override object Call(object instance, object[] inputs)	{ 
 // Takes the same single TargetingInfo argument as the success check above, so the same inputs
 // array can be passed to both.
 return GolemArcana.Rules.CheckTargetInfoAbilityFailed((GolemArcana.TargetingInfo) inputs[0])
 ; 
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaRulesCheckIfDisplacementAllowedGolemArcanaGolemGolemArcanaGolemSystemInt32SystemInt32SystemBoolean : PsuedoReflector  {public GolemArcanaRulesCheckIfDisplacementAllowedGolemArcanaGolemGolemArcanaGolemSystemInt32SystemInt32SystemBoolean () { }public override object Call(object instance, object[] inputs)	{ 
 // inputs[0] and inputs[1] are both cast to Golem, so swapping them raises no error and only
 // changes which golem the target sees in each role. The two ints at indices 2 and 3 go through
 // Convert.ToInt32. The static Rules fields wrapped next are read and written directly, and their
 // setters unbox with an int cast, so a boxed long would throw InvalidCastException.
 return GolemArcana.Rules.CheckIfDisplacementAllowed((GolemArcana.Golem) inputs[0],
 (GolemArcana.Golem) inputs[1],
 Convert.ToInt32(inputs[2]),
 Convert.ToInt32(inputs[3]))
 ; 
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class GolemArcanaRulesBASE_TO_HITSystemInt32 : PsuedoReflector  {public GolemArcanaRulesBASE_TO_HITSystemInt32 () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return GolemArcana.Rules.BASE_TO_HIT ;  }public override void Set(object instance, int index, object value) { GolemArcana.Rules.BASE_TO_HIT = (int) value;}}private class GolemArcanaRulesBASE_CONTESTED_RANGE_PENALTYSystemInt32 : PsuedoReflector  {public GolemArcanaRulesBASE_CONTESTED_RANGE_PENALTYSystemInt32 () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return GolemArcana.Rules.BASE_CONTESTED_RANGE_PENALTY ;  }public override void Set(object instance, int index, object value) { GolemArcana.Rules.BASE_CONTESTED_RANGE_PENALTY = (int) value;}}private class GolemArcanaRulesTARGET_MAP_WIDE_IDSystemInt32 : PsuedoReflector  {public GolemArcanaRulesTARGET_MAP_WIDE_IDSystemInt32 () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return GolemArcana.Rules.TARGET_MAP_WIDE_ID ;  }public override void Set(object instance, int index, object value) { GolemArcana.Rules.TARGET_MAP_WIDE_ID = (int) value;}}private class GolemArcanaRulesTARGET_DUMMY_IDSystemInt32 : PsuedoReflector  {public GolemArcanaRulesTARGET_DUMMY_IDSystemInt32 () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return GolemArcana.Rules.TARGET_DUMMY_ID ;  }public override void Set(object instance, int index, object value) { GolemArcana.Rules.TARGET_DUMMY_ID = (int) value;}}private class GolemArcanaRulesNEEDS_DIE_ROLLSystemInt32 : PsuedoReflector  {public GolemArcanaRulesNEEDS_DIE_ROLLSystemInt32 () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return GolemArcana.Rules.NEEDS_DIE_ROLL ;  }public override void Set(object instance, int index, object value) { GolemArcana.Rules.NEEDS_DIE_ROLL = (int) value;}}private class GolemArcanaRulesMANUAL_DIE_ROLLSystemInt32 : PsuedoReflector  {public GolemArcanaRulesMANUAL_DIE_ROLLSystemInt32 () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return GolemArcana.Rules.MANUAL_DIE_ROLL ;  }public override void Set(object instance, int index, object value) { GolemArcana.Rules.MANUAL_DIE_ROLL = (int) value;}}private class GolemArcanaRulesSKIP_DIE_ROLLSystemInt32 : PsuedoReflector  {public GolemArcanaRulesSKIP_DIE_ROLLSystemInt32 () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return GolemArcana.Rules.SKIP_DIE_ROLL ;  }public override void Set(object instance, int index, object value) { GolemArcana.Rules.SKIP_DIE_ROLL = (int) value;}}private class GolemArcanaRulesDEFAULT_DIE_ROLL_SUCCESSSystemInt32 : PsuedoReflector  {public GolemArcanaRulesDEFAULT_DIE_ROLL_SUCCESSSystemInt32 () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return GolemArcana.Rules.DEFAULT_DIE_ROLL_SUCCESS ;  }public override void Set(object instance, int index, object value) { GolemArcana.Rules.DEFAULT_DIE_ROLL_SUCCESS = (int) value;}}private class GolemArcanaRulesDEFAULT_DIE_ROLL_FAILURESystemInt32 : PsuedoReflector  {public GolemArcanaRulesDEFAULT_DIE_ROLL_FAILURESystemInt32 () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return GolemArcana.Rules.DEFAULT_DIE_ROLL_FAILURE ;  }public override void Set(object instance, int index, object value) { GolemArcana.Rules.DEFAULT_DIE_ROLL_FAILURE = (int) value;}}private class GolemArcanaRulesSHADOW_COVER_DODGE_INCREASESystemInt32 : PsuedoReflector  {public GolemArcanaRulesSHADOW_COVER_DODGE_INCREASESystemInt32 () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return GolemArcana.Rules.SHADOW_COVER_DODGE_INCREASE ;  }public override void Set(object instance, int index, object value) { GolemArcana.Rules.SHADOW_COVER_DODGE_INCREASE = (int) value;}}private class GolemArcanaRulesGOLEM_DEFENSE_RATINGSSystemInt32Array : PsuedoReflector  {public GolemArcanaRulesGOLEM_DEFENSE_RATINGSSystemInt32Array () { }public override object Call(object instance, object[] inputs){ return null; }public override object Get(object instance, int index) { return GolemArcana.Rules.GOLEM_DEFENSE_RATINGS ;  }public override void Set(object instance, int index, object value) { GolemArcana.Rules.GOLEM_DEFENSE_RATINGS = (int[]) value;}}private class HelpModuleV7OpenHelpDialogSystemString : PsuedoReflector  {public HelpModuleV7OpenHelpDialogSystemString () { }public override object Call(object instance, object[] inputs)	{ 
HelpModuleV7.OpenHelpDialog(Convert.ToString(inputs[0]))
 ;
 // Returns null because the target has no result.
 return null;
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}private class HelpModuleV7OpenURLSystemString : PsuedoReflector  {public HelpModuleV7OpenURLSystemString () { }public override object Call(object instance, object[] inputs)	{ 
// inputs[0] is converted with Convert.ToString in the same way as the help-dialog wrapper, so the
// string the target receives depends on how the entry formats itself.
HelpModuleV7.OpenURL(Convert.ToString(inputs[0]))
 ;
 // Returns null because the target has no result; this is the last wrapper in the file.
 return null;
}public override object Get(object instance, int index) { return null; }public override void Set(object instance, int index, object value) {}}}
