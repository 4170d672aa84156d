/*
 * Exposes members of GolemArcana.Golem through the ActionEngine.PsuedoReflector interface, so
 * callers can read a golem's properties, and write a few of them, with object-typed Get and Set
 * calls. Each nested reflector handles exactly one member. Get casts the instance with as to
 * GolemArcana.Golem and returns that member boxed to object. Set either casts the instance to
 * GolemArcana.Construct and assigns the unboxed value, or does nothing. Every Call returns null,
 * every index argument is ignored, and no reflector has fields, so they share no state and need no
 * call order beyond receiving a matching instance.
 */
using UnityEngine;
using System;

// AUTO GENERATED
public partial class FastReflection : ActionEngine.FastReflectionBase
{
    /// <summary>
    /// Reflector for GameRep, one of the writable entries. Get reads through GolemArcana.Golem but
    /// Set writes through GolemArcana.Construct, so Set succeeds only for instances that are a
    /// Construct. For any other object the as-cast yields null and the assignment throws
    /// NullReferenceException.
    /// </summary>
    class GolemArcanaGolemGameRepGolemArcanaGolemRepresentation : ActionEngine.PsuedoReflector
    {
        /// <summary>
        /// Parameterless and without fields, so one instance can serve any number of golems and
        /// needs no setup before Get or Set.
        /// </summary>
        public GolemArcanaGolemGameRepGolemArcanaGolemRepresentation() {}

        /// <summary>
        /// Ignores both instance and inputs and returns null. A caller that sends a property entry
        /// through Call gets null rather than the property value.
        /// </summary>
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        /// <summary>
        /// The index argument is unused. If the instance is null or not a Golem, the as-cast gives
        /// null and reading GameRep throws NullReferenceException instead of returning null.
        /// </summary>
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).GameRep;
        }
        /// <summary>
        /// The value is cast directly to GolemArcana.GolemRepresentation. A null value is accepted
        /// and stored. An object of an unrelated type throws InvalidCastException before the setter
        /// runs, so nothing is assigned.
        /// </summary>
        public override void Set(object instance, int index, object value)
        {
            (instance as GolemArcana.Construct).GameRep = (GolemArcana.GolemRepresentation)value;
        }
    }
    /// <summary>
    /// Writable Int32 entry. Get returns a boxed int, so a caller must unbox it as int. For
    /// example, with a flag of 3, (long)Get(g, 0) throws InvalidCastException, while
    /// (long)(int)Get(g, 0) gives 3.
    /// </summary>
    class GolemArcanaGolemFlagNumberSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemFlagNumberSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).FlagNumber;
        }
        /// <summary>
        /// (Int32)value is an unboxing cast, so value must be exactly a boxed int. A boxed 3 stores
        /// 3. A boxed 3L, a boxed 3.0f or the string "3" throws InvalidCastException, and null
        /// throws NullReferenceException.
        /// </summary>
        public override void Set(object instance, int index, object value)
        {
            (instance as GolemArcana.Construct).FlagNumber = (Int32)value;
        }
    }
    /// <summary>
    /// Writable Boolean entry with the same shape as FlagNumber: Get yields a boxed bool and Set
    /// needs a boxed bool.
    /// </summary>
    class GolemArcanaGolemIsDummySystemBoolean : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemIsDummySystemBoolean() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).IsDummy;
        }
        /// <summary>
        /// Unboxing with (Boolean) accepts only a boxed bool. A boxed 1 or the string "true" throws
        /// InvalidCastException rather than being converted.
        /// </summary>
        public override void Set(object instance, int index, object value)
        {
            (instance as GolemArcana.Construct).IsDummy = (Boolean)value;
        }
    }
    /// <summary>
    /// First of the read-only entries. ParentScope is read through Golem, and its static type is
    /// GolemArcana.IStatModSource, so callers cast the result to that interface.
    /// </summary>
    class GolemArcanaGolemParentScopeGolemArcanaIStatModSource : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemParentScopeGolemArcanaIStatModSource() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).ParentScope;
        }
        /// <summary>
        /// Writes are dropped without an exception. A caller that sets ParentScope and then reads
        /// it back still sees the old value, and nothing signals that the write was ignored.
        /// </summary>
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// String entry. Get returns the property's string reference unchanged, so a null name comes
    /// back as null, not as an empty string.
    /// </summary>
    class GolemArcanaGolemStatModSourceNameSystemString : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemStatModSourceNameSystemString() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).StatModSourceName;
        }
        /// <summary>
        /// Silently ignores the value, like every other read-only entry here.
        /// </summary>
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Returns StatModSourceNameLocalize exactly as Golem reports it. This reflector performs no
    /// lookup or transformation of its own.
    /// </summary>
    class GolemArcanaGolemStatModSourceNameLocalizeSystemString : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemStatModSourceNameLocalizeSystemString() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).StatModSourceNameLocalize;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only string entry. A Set call leaves StatModSourceDescription untouched.
    /// </summary>
    class GolemArcanaGolemStatModSourceDescriptionSystemString : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemStatModSourceDescriptionSystemString() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).StatModSourceDescription;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Returns the StatModSourceDescriptionLocalize property as is. It is a separate member from
    /// StatModSourceDescription, not derived from it here.
    /// </summary>
    class GolemArcanaGolemStatModSourceDescriptionLocalizeSystemString : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemStatModSourceDescriptionLocalizeSystemString() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).StatModSourceDescriptionLocalize;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Get hands back the object that Mods returns, typed as object. Callers cast it to
    /// List&lt;GolemArcana.Modification&gt; before using it. Set ignores its value, so the list
    /// reference cannot be replaced through this entry.
    /// </summary>
    class GolemArcanaGolemModsSystemCollectionsGenericListTGolemArcanaModificationT : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemModsSystemCollectionsGenericListTGolemArcanaModificationT() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).Mods;
        }
        /// <summary>
        /// Ignoring the value means Mods can change only through the list object or the golem
        /// itself, never through this reflector.
        /// </summary>
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Returns Parent as object. Its static type is GolemArcana.ICombatParticipant, so callers cast
    /// the result to that interface before use.
    /// </summary>
    class GolemArcanaGolemParentGolemArcanaICombatParticipant : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemParentGolemArcanaICombatParticipant() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).Parent;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Enum entry that Get returns boxed. Unlike the CurrentFacing and MyDeploymentState entries,
    /// its Set is a no-op, so DevelopmentState cannot be changed here.
    /// </summary>
    class GolemArcanaGolemDevelopmentStateGolemArcanaDevelopmentState : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemDevelopmentStateGolemArcanaDevelopmentState() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).DevelopmentState;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32. A caller unboxes the result with (int) before any widening conversion, as
    /// in the FlagNumber example.
    /// </summary>
    class GolemArcanaGolemManaDeathValueSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemManaDeathValueSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).ManaDeathValue;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32 for BaseArmor. Set is a no-op, so armor changes must happen on the golem
    /// itself.
    /// </summary>
    class GolemArcanaGolemBaseArmorSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemBaseArmorSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).BaseArmor;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32. CurrentArmor is read from its own property, and this reflector combines
    /// nothing with BaseArmor.
    /// </summary>
    class GolemArcanaGolemCurrentArmorSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemCurrentArmorSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).CurrentArmor;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32 for CurrentDodge, boxed by Get.
    /// </summary>
    class GolemArcanaGolemCurrentDodgeSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemCurrentDodgeSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).CurrentDodge;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32. Setting CurrentHealth to 0 through this reflector leaves the golem's value
    /// unchanged, and no exception reports the ignored write.
    /// </summary>
    class GolemArcanaGolemCurrentHealthSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemCurrentHealthSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).CurrentHealth;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32 for BaseHealth. It is read independently of CurrentHealth.
    /// </summary>
    class GolemArcanaGolemBaseHealthSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemBaseHealthSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).BaseHealth;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Single entry, so Get boxes a float. (double)Get(g, 0) throws InvalidCastException, while
    /// (double)(float)Get(g, 0) converts, so a stored 0.5f yields 0.5.
    /// </summary>
    class GolemArcanaGolemCurrentHealthPercentageSystemSingle : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemCurrentHealthPercentageSystemSingle() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).CurrentHealthPercentage;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32. ThreeQuartersHealth comes straight from its own Golem property, and this
    /// reflector computes nothing from BaseHealth.
    /// </summary>
    class GolemArcanaGolemThreeQuartersHealthSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemThreeQuartersHealthSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).ThreeQuartersHealth;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32 for HalfHealth, read directly like ThreeQuartersHealth.
    /// </summary>
    class GolemArcanaGolemHalfHealthSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemHalfHealthSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).HalfHealth;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32 for QuarterHealth, read directly like the other health fractions.
    /// </summary>
    class GolemArcanaGolemQuarterHealthSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemQuarterHealthSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).QuarterHealth;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Returns CurrentCargoCapacity as object. Callers cast the result to
    /// GolemArcana.CargoCapacity.
    /// </summary>
    class GolemArcanaGolemCurrentCargoCapacityGolemArcanaCargoCapacity : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemCurrentCargoCapacityGolemArcanaCargoCapacity() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).CurrentCargoCapacity;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32 for CurrentKnightCapacity.
    /// </summary>
    class GolemArcanaGolemCurrentKnightCapacitySystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemCurrentKnightCapacitySystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).CurrentKnightCapacity;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32 for TotalBuildPoints.
    /// </summary>
    class GolemArcanaGolemTotalBuildPointsSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemTotalBuildPointsSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).TotalBuildPoints;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only bool. This is Golem's UsedThisRound and is a different member from
    /// walkUsedThisRound further down.
    /// </summary>
    class GolemArcanaGolemUsedThisRoundSystemBoolean : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemUsedThisRoundSystemBoolean() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).UsedThisRound;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32 count taken from FriendlyGolemCountInRegion. The reflector does not count
    /// the array returned by AllFriendliesInRegion.
    /// </summary>
    class GolemArcanaGolemFriendlyGolemCountInRegionSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemFriendlyGolemCountInRegionSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).FriendlyGolemCountInRegion;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32 taken from EnemyGolemCountInRegion, independent of AllEnemiesInRegion.
    /// </summary>
    class GolemArcanaGolemEnemyGolemCountInRegionSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemEnemyGolemCountInRegionSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).EnemyGolemCountInRegion;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Returns the GolemArcana.Golem[] from AllEnemiesInRegion typed as object. Callers cast it to
    /// Golem[] before indexing, and Set cannot replace the array.
    /// </summary>
    class GolemArcanaGolemAllEnemiesInRegionGolemArcanaGolemArray : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemAllEnemiesInRegionGolemArcanaGolemArray() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).AllEnemiesInRegion;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Array entry shaped like AllEnemiesInRegion. The result is cast to GolemArcana.Golem[] by the
    /// caller.
    /// </summary>
    class GolemArcanaGolemAllFriendliesInRegionGolemArcanaGolemArray : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemAllFriendliesInRegionGolemArcanaGolemArray() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).AllFriendliesInRegion;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Array entry for AllOthersInRegion, read directly from its own property.
    /// </summary>
    class GolemArcanaGolemAllOthersInRegionGolemArcanaGolemArray : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemAllOthersInRegionGolemArcanaGolemArray() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).AllOthersInRegion;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Single entry. Unbox it with (float) first, as with CurrentHealthPercentage.
    /// </summary>
    class GolemArcanaGolemBreakawayPenaltyModifierSystemSingle : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemBreakawayPenaltyModifierSystemSingle() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).BreakawayPenaltyModifier;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Single entry for CoverModifier. It is a separate member from the Int32 CoverBonus below.
    /// </summary>
    class GolemArcanaGolemCoverModifierSystemSingle : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemCoverModifierSystemSingle() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).CoverModifier;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32 for CoverBonus.
    /// </summary>
    class GolemArcanaGolemCoverBonusSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemCoverBonusSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).CoverBonus;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32 for CurrentTerrainCover.
    /// </summary>
    class GolemArcanaGolemCurrentTerrainCoverSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemCurrentTerrainCoverSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).CurrentTerrainCover;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Writable reference entry. Set casts value to Region, so null is stored and any other type
    /// throws InvalidCastException. Get then returns the stored Region as object.
    /// </summary>
    class GolemArcanaGolemStartingLocationRegion : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemStartingLocationRegion() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).StartingLocation;
        }
        /// <summary>
        /// Like GameRep's setter, this assigns through GolemArcana.Construct rather than Golem.
        /// </summary>
        public override void Set(object instance, int index, object value)
        {
            (instance as GolemArcana.Construct).StartingLocation = (Region)value;
        }
    }
    /// <summary>
    /// Read-only, unlike StartingLocation. A Set aimed at CurrentLocation is ignored, so the golem
    /// cannot be moved through this entry.
    /// </summary>
    class GolemArcanaGolemCurrentLocationRegion : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemCurrentLocationRegion() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).CurrentLocation;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Region for LastLocation. Set is a no-op.
    /// </summary>
    class GolemArcanaGolemLastLocationRegion : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemLastLocationRegion() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).LastLocation;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only enum for PreferedFacing, with the member name as Golem spells it. Only
    /// CurrentFacing has a working setter among the facing entries.
    /// </summary>
    class GolemArcanaGolemPreferedFacingGolemArcanaGameFacing : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemPreferedFacingGolemArcanaGameFacing() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).PreferedFacing;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Writable enum entry. Get returns the boxed GolemArcana.GameFacing value, and Set takes a
    /// boxed int rather than the enum.
    /// </summary>
    class GolemArcanaGolemCurrentFacingGolemArcanaGameFacing : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemCurrentFacingGolemArcanaGameFacing() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).CurrentFacing;
        }
        /// <summary>
        /// The double cast first unboxes an int and then converts it to GolemArcana.GameFacing, so
        /// value must be a boxed Int32. A boxed 2 stores (GameFacing)2. The enum conversion does no
        /// range check, so an int matching no named member is stored as is.
        /// </summary>
        public override void Set(object instance, int index, object value)
        {
            (instance as GolemArcana.Construct).CurrentFacing = (GolemArcana.GameFacing)(Int32)value;
        }
    }
    /// <summary>
    /// Writable Int32 entry. Reading goes through Golem and writing goes through Construct.
    /// </summary>
    class GolemArcanaGolemPriorityInRegionSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemPriorityInRegionSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).PriorityInRegion;
        }
        /// <summary>
        /// Same unboxing rule as FlagNumber: a boxed 1 stores 1, while a boxed 1L or null throws.
        /// </summary>
        public override void Set(object instance, int index, object value)
        {
            (instance as GolemArcana.Construct).PriorityInRegion = (Int32)value;
        }
    }
    /// <summary>
    /// Read-only bool for Alive. Writes are ignored, so this entry cannot mark a golem dead or
    /// alive.
    /// </summary>
    class GolemArcanaGolemAliveSystemBoolean : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemAliveSystemBoolean() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).Alive;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only bool for LocationValid.
    /// </summary>
    class GolemArcanaGolemLocationValidSystemBoolean : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemLocationValidSystemBoolean() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).LocationValid;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Writable enum entry following the CurrentFacing pattern.
    /// </summary>
    class GolemArcanaGolemMyDeploymentStateGolemArcanaDeploymentState : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemMyDeploymentStateGolemArcanaDeploymentState() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).MyDeploymentState;
        }
        /// <summary>
        /// Requires a boxed Int32, which is converted to GolemArcana.DeploymentState without
        /// validation. A boxed 0 stores (DeploymentState)0, and a boxed long throws
        /// InvalidCastException.
        /// </summary>
        public override void Set(object instance, int index, object value)
        {
            (instance as GolemArcana.Construct).MyDeploymentState = (GolemArcana.DeploymentState)(Int32)value;
        }
    }
    /// <summary>
    /// Read-only Int32 for KnightCount, read directly rather than counted from the knight entries
    /// below.
    /// </summary>
    class GolemArcanaGolemKnightCountSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemKnightCountSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).KnightCount;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Returns CarriedRelic as object. Callers cast it to GolemArcana.Relic.
    /// </summary>
    class GolemArcanaGolemCarriedRelicGolemArcanaRelic : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemCarriedRelicGolemArcanaRelic() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).CarriedRelic;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only bool. IsCarryingRelic is read from its own property, not computed here by testing
    /// CarriedRelic.
    /// </summary>
    class GolemArcanaGolemIsCarryingRelicSystemBoolean : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemIsCarryingRelicSystemBoolean() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).IsCarryingRelic;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Returns Army as object, cast by callers to GolemArcana.Army. Set is a no-op.
    /// </summary>
    class GolemArcanaGolemArmyGolemArcanaArmy : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemArmyGolemArcanaArmy() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).Army;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only GolemArcana.ParticipantType value, returned boxed.
    /// </summary>
    class GolemArcanaGolemParticipantTypeGolemArcanaParticipantType : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemParticipantTypeGolemArcanaParticipantType() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).ParticipantType;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Returns FirstKnight as object. Callers cast it to GolemArcana.Knight.
    /// </summary>
    class GolemArcanaGolemFirstKnightGolemArcanaKnight : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemFirstKnightGolemArcanaKnight() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).FirstKnight;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Returns SecondKnight, read directly and independently of KnightCount.
    /// </summary>
    class GolemArcanaGolemSecondKnightGolemArcanaKnight : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemSecondKnightGolemArcanaKnight() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).SecondKnight;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Returns ThirdKnight as object. Callers cast it to GolemArcana.Knight.
    /// </summary>
    class GolemArcanaGolemThirdKnightGolemArcanaKnight : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemThirdKnightGolemArcanaKnight() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).ThirdKnight;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only GolemArcana.GolemClass value for CurrentDisplacementOffenseClass.
    /// </summary>
    class GolemArcanaGolemCurrentDisplacementOffenseClassGolemArcanaGolemClass : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemCurrentDisplacementOffenseClassGolemArcanaGolemClass() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).CurrentDisplacementOffenseClass;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only GolemArcana.GolemClass value for CurrentDisplacementDefenseClass.
    /// </summary>
    class GolemArcanaGolemCurrentDisplacementDefenseClassGolemArcanaGolemClass : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemCurrentDisplacementDefenseClassGolemArcanaGolemClass() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).CurrentDisplacementDefenseClass;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32 for CurrentContestedRangedAttackModifier.
    /// </summary>
    class GolemArcanaGolemCurrentContestedRangedAttackModifierSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemCurrentContestedRangedAttackModifierSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).CurrentContestedRangedAttackModifier;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32 for CurrentContestedRangedDefenseModifier.
    /// </summary>
    class GolemArcanaGolemCurrentContestedRangedDefenseModifierSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemCurrentContestedRangedDefenseModifierSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).CurrentContestedRangedDefenseModifier;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Single entry, so the result is unboxed with (float). A stored 1.5f becomes 1.5 only after
    /// (double)(float)Get(g, 0).
    /// </summary>
    class GolemArcanaGolemCurrentCritMultiplierSystemSingle : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemCurrentCritMultiplierSystemSingle() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).CurrentCritMultiplier;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Returns ChargeAbility as object. Callers cast it to GolemArcana.ChargeAbility.
    /// </summary>
    class GolemArcanaGolemChargeAbilityGolemArcanaChargeAbility : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemChargeAbilityGolemArcanaChargeAbility() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).ChargeAbility;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Get names the lowercase member colossusObliterateAbility directly. Renaming or removing that
    /// member on Golem makes this file fail to compile rather than fail at run time.
    /// </summary>
    class GolemArcanaGolemcolossusObliterateAbilityGolemArcanaColossusObliterateAbility : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemcolossusObliterateAbilityGolemArcanaColossusObliterateAbility() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).colossusObliterateAbility;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// A second ColossusObliterateAbility member, colossusObliterateAbilityForDisplacement, read
    /// independently of colossusObliterateAbility.
    /// </summary>
    class GolemArcanaGolemcolossusObliterateAbilityForDisplacementGolemArcanaColossusObliterateAbility : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemcolossusObliterateAbilityForDisplacementGolemArcanaColossusObliterateAbility() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).colossusObliterateAbilityForDisplacement;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Writable reference entry. The value is cast to GolemArcana.Ability, so null is stored and an
    /// unrelated type throws InvalidCastException.
    /// </summary>
    class GolemArcanaGolemBurnoutAbilityPassiveGolemArcanaAbility : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemBurnoutAbilityPassiveGolemArcanaAbility() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).BurnoutAbilityPassive;
        }
        /// <summary>
        /// Writes through GolemArcana.Construct, so a non-Construct instance makes the as-cast
        /// yield null and the assignment throw NullReferenceException.
        /// </summary>
        public override void Set(object instance, int index, object value)
        {
            (instance as GolemArcana.Construct).BurnoutAbilityPassive = (GolemArcana.Ability)value;
        }
    }
    /// <summary>
    /// Read-only bool for IsRenewing.
    /// </summary>
    class GolemArcanaGolemIsRenewingSystemBoolean : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemIsRenewingSystemBoolean() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).IsRenewing;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Returns ActiveKnight as object, read from its own property rather than chosen here among the
    /// first, second and third knight entries.
    /// </summary>
    class GolemArcanaGolemActiveKnightGolemArcanaKnight : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemActiveKnightGolemArcanaKnight() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).ActiveKnight;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Returns the GolemArcana.GolemMovement object in walk. Set cannot replace it.
    /// </summary>
    class GolemArcanaGolemwalkGolemArcanaGolemMovement : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemwalkGolemArcanaGolemMovement() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).walk;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Returns the GolemArcana.Statistic&lt;int&gt; object itself, not an int. Callers cast to
    /// Statistic&lt;int&gt; first, whereas walkCurrentSpeed yields a plain boxed int.
    /// </summary>
    class GolemArcanaGolemwalkSpeedGolemArcanaStatisticTSystemInt32T : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemwalkSpeedGolemArcanaStatisticTSystemInt32T() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).walkSpeed;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32 for walkCurrentSpeed. It is read directly rather than taken from walkSpeed.
    /// </summary>
    class GolemArcanaGolemwalkCurrentSpeedSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemwalkCurrentSpeedSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).walkCurrentSpeed;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32 for walkCurrentCooldown.
    /// </summary>
    class GolemArcanaGolemwalkCurrentCooldownSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemwalkCurrentCooldownSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).walkCurrentCooldown;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only Int32 for walkCooldownBase, a separate member from walkCurrentCooldown.
    /// </summary>
    class GolemArcanaGolemwalkCooldownBaseSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemwalkCooldownBaseSystemInt32() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).walkCooldownBase;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Read-only bool. This is walkUsedThisRound, distinct from Golem's UsedThisRound.
    /// </summary>
    class GolemArcanaGolemwalkUsedThisRoundSystemBoolean : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemwalkUsedThisRoundSystemBoolean() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).walkUsedThisRound;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Returns a GolemArcana.Statistic&lt;int&gt; object, as walkSpeed does, so the result is cast
    /// to that type rather than unboxed as int.
    /// </summary>
    class GolemArcanaGolemWalkAPCostBonusGolemArcanaStatisticTSystemInt32T : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemWalkAPCostBonusGolemArcanaStatisticTSystemInt32T() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).WalkAPCostBonus;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    /// <summary>
    /// Returns the GolemMovement in walkAlt, a separate member from walk.
    /// </summary>
    class GolemArcanaGolemwalkAltGolemArcanaGolemMovement : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemwalkAltGolemArcanaGolemMovement() {}

        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as GolemArcana.Golem).walkAlt;
        }
        public override void Set(object instance, int index, object value) { /* Cant Set*/ }
    }
    partial class GolemArcanaGolemwalkAltSpeedGolemArcanaStatisticTSystemInt32T : ActionEngine.PsuedoReflector
    {
        /// <summary>
        /// Parameterless and without fields, like every other reflector in this class.
        /// </summary>
        public GolemArcanaGolemwalkAltSpeedGolemArcanaStatisticTSystemInt32T() {}

        /// <summary>
        /// Ignores its arguments and returns null, matching every other Call here.
        /// </summary>
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
    }
}
