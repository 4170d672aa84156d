/*
 * Lets a script engine read and write members of Golem, AbstractActor, Construct and Region
 * objects through direct member access, using one small nested accessor class per member, each
 * derived from ActionEngine.PsuedoReflector. A caller picks the accessor for a member, then calls
 * Get with the owning object to read it, or Set with the object and a value to write it. The index
 * argument plays no part in any of them. Each Call shown here returns null, because every accessor
 * wraps a member rather than a method. None of the accessors holds fields, so they share no state
 * and need no call order. Most are read-only with an empty Set, while the writable ones cast the
 * instance and the value straight to the member's types.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
using GolemArcana;

public partial class FastReflection : ActionEngine.FastReflectionBase
{
    partial class GolemArcanaGolemwalkAltSpeedGolemArcanaStatisticTSystemInt32T : ActionEngine.PsuedoReflector
    {
        /// <summary>
        /// The index argument is ignored here and in every accessor below, because each one reads a
        /// single named member.
        /// </summary>
        public override object Get(object instance, int index)
        {
            // The 'as' cast gives null for anything that is not a Golem, so a wrong instance fails
            // with a NullReferenceException here rather than an InvalidCastException.
            return (instance as global::GolemArcana.Golem).walkAltSpeed;
        }
        /// <summary>
        /// Writes are dropped with no error, so a script that assigns this property sees its old
        /// value on the next read.
        /// </summary>
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for a Golem's walkAltCurrentSpeed. It can only be read, because Set does nothing.
    /// </summary>
    class GolemArcanaGolemwalkAltCurrentSpeedSystemInt32 : ActionEngine.PsuedoReflector
    {
        /// <summary>
        /// The constructor only chains to the base constructor and sets nothing, so one instance
        /// can serve every Golem the engine hands it.
        /// </summary>
        public GolemArcanaGolemwalkAltCurrentSpeedSystemInt32()
            : base()
        {
        }
        /// <summary>
        /// This accessor wraps a member and not a method, so Call always returns null and never
        /// looks at its inputs.
        /// </summary>
        public override object Call(object instance, object[] inputs)
        {
            // Nothing is dereferenced here, so even a null instance gets null back with no
            // exception. Get, by contrast, throws for a null instance.
            return null;
        }
        public override object Get(object instance, int index)
        {
            // The int is boxed on return, so the caller gets a copy. Changing that copy does not
            // change the Golem.
            return (instance as global::GolemArcana.Golem).walkAltCurrentSpeed;
        }
        /// <summary>
        /// Writes are ignored, so scripts cannot change this value through this accessor.
        /// </summary>
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Read-only accessor for walkAltCurrentCooldown. It has the same shape as the current-speed
    /// accessor above: Get reads the member straight off the Golem, Call returns null, and Set
    /// throws the value away.
    /// </summary>
    class GolemArcanaGolemwalkAltCurrentCooldownSystemInt32 : ActionEngine.PsuedoReflector
    {
        /// <summary>
        /// As in every accessor here, the constructor adds nothing to the base call, and the object
        /// carries no per-Golem data between calls.
        /// </summary>
        public GolemArcanaGolemwalkAltCurrentCooldownSystemInt32()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            // The cast to Golem happens on every read. An instance of any other type, or null,
            // reaches the member access as null and throws a NullReferenceException.
            return (instance as global::GolemArcana.Golem).walkAltCurrentCooldown;
        }
        /// <summary>
        /// With an empty body, Set cannot fail. A null instance, a non-Golem instance and a value
        /// of the wrong type are all accepted and ignored, and the script gets no sign that the
        /// write was lost.
        /// </summary>
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for walkAltCooldownBase. It is read separately from walkAltCurrentCooldown, so
    /// reading both takes two Get calls, and each call looks at the Golem at its own moment.
    /// </summary>
    class GolemArcanaGolemwalkAltCooldownBaseSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemwalkAltCooldownBaseSystemInt32()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            // Call returns null whatever it is given, so a script that calls this member as if it
            // were a method gets null rather than an error.
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::GolemArcana.Golem).walkAltCooldownBase;
        }
        /// <summary>
        /// Writes to walkAltCooldownBase are discarded here as well, so this accessor can never
        /// change the base value.
        /// </summary>
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for walkAltUsedThisRound on a Golem. Like the other walk-alt members, it can only
    /// be read through this table.
    /// </summary>
    class GolemArcanaGolemwalkAltUsedThisRoundSystemBoolean : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemwalkAltUsedThisRoundSystemBoolean()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            // Nothing is cached. Each Get reads the member at the moment of the call, so two reads
            // made at different points in a round can return different results.
            return (instance as global::GolemArcana.Golem).walkAltUsedThisRound;
        }
        /// <summary>
        /// Set is empty, so this accessor cannot change the marker in either direction.
        /// </summary>
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// The member is WalkAltAPCostBonus, with a capital W, unlike walkAltSpeed and the other
    /// walk-alt members. C# names are case-sensitive, so the Get below must keep that exact
    /// spelling.
    /// </summary>
    class GolemArcanaGolemWalkAltAPCostBonusGolemArcanaStatisticTSystemInt32T : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemWalkAltAPCostBonusGolemArcanaStatisticTSystemInt32T()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            // Like the other Call overrides, this one returns null at once and never touches the
            // instance.
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::GolemArcana.Golem).WalkAltAPCostBonus;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for the fly movement member of a Golem. It can only be read.
    /// </summary>
    class GolemArcanaGolemflyGolemArcanaGolemMovement : ActionEngine.PsuedoReflector
    {
        /// <summary>
        /// Empty constructor. The fly accessor keeps nothing between calls.
        /// </summary>
        public GolemArcanaGolemflyGolemArcanaGolemMovement()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            // Returns null, since fly is a member and there is nothing to invoke.
            return null;
        }
        public override object Get(object instance, int index)
        {
            // This returns the member as the Golem holds it, with no copy of its own.
            return (instance as global::GolemArcana.Golem).fly;
        }
        /// <summary>
        /// Set is empty, so the fly member itself cannot be replaced through this accessor,
        /// whatever value is passed.
        /// </summary>
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// The accessors from flySpeed through FlyAPCostBonus repeat the six walk-alt accessors above
    /// for flying. Each one reads the Golem member with the matching name, Call returns null, and
    /// Set does nothing.
    /// </summary>
    class GolemArcanaGolemflySpeedGolemArcanaStatisticTSystemInt32T : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemflySpeedGolemArcanaStatisticTSystemInt32T()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::GolemArcana.Golem).flySpeed;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for flyCurrentSpeed, read beside flySpeed. The two are separate members, and each
    /// one needs its own Get.
    /// </summary>
    class GolemArcanaGolemflyCurrentSpeedSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemflyCurrentSpeedSystemInt32()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::GolemArcana.Golem).flyCurrentSpeed;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for flyCurrentCooldown. It can be read but not written.
    /// </summary>
    class GolemArcanaGolemflyCurrentCooldownSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemflyCurrentCooldownSystemInt32()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::GolemArcana.Golem).flyCurrentCooldown;
        }
        /// <summary>
        /// Empty Set: a value written here never reaches flyCurrentCooldown, and no error tells the
        /// caller so.
        /// </summary>
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for flyCooldownBase, the fly counterpart of walkAltCooldownBase. It can only be
    /// read.
    /// </summary>
    class GolemArcanaGolemflyCooldownBaseSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemflyCooldownBaseSystemInt32()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::GolemArcana.Golem).flyCooldownBase;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for flyUsedThisRound. It can only be read.
    /// </summary>
    class GolemArcanaGolemflyUsedThisRoundSystemBoolean : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemflyUsedThisRoundSystemBoolean()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            // The current value is read on each call, so the result reflects the Golem at that
            // moment only.
            return (instance as global::GolemArcana.Golem).flyUsedThisRound;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// FlyAPCostBonus starts with a capital letter, like WalkAltAPCostBonus and SwimAPCostBonus,
    /// and the spelling below must match the Golem member exactly.
    /// </summary>
    class GolemArcanaGolemFlyAPCostBonusGolemArcanaStatisticTSystemInt32T : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemFlyAPCostBonusGolemArcanaStatisticTSystemInt32T()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::GolemArcana.Golem).FlyAPCostBonus;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for the swim movement member of a Golem. It can only be read.
    /// </summary>
    class GolemArcanaGolemswimGolemArcanaGolemMovement : ActionEngine.PsuedoReflector
    {
        /// <summary>
        /// Empty constructor. Like the fly accessor, this one keeps no state.
        /// </summary>
        public GolemArcanaGolemswimGolemArcanaGolemMovement()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::GolemArcana.Golem).swim;
        }
        /// <summary>
        /// Set ignores the value, so swim cannot be replaced through this table.
        /// </summary>
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// The accessors from swimSpeed through SwimAPCostBonus are the third run of the same six
    /// accessors, this time for swimming. Every one reads a Golem member, and none of them writes.
    /// </summary>
    class GolemArcanaGolemswimSpeedGolemArcanaStatisticTSystemInt32T : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemswimSpeedGolemArcanaStatisticTSystemInt32T()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::GolemArcana.Golem).swimSpeed;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for swimCurrentSpeed. It can only be read.
    /// </summary>
    class GolemArcanaGolemswimCurrentSpeedSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemswimCurrentSpeedSystemInt32()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::GolemArcana.Golem).swimCurrentSpeed;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for swimCurrentCooldown. It can only be read.
    /// </summary>
    class GolemArcanaGolemswimCurrentCooldownSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemswimCurrentCooldownSystemInt32()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::GolemArcana.Golem).swimCurrentCooldown;
        }
        /// <summary>
        /// Nothing is stored, so the swim cooldown is the same after any Set as it was before.
        /// </summary>
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for swimCooldownBase, the swim counterpart of the walk-alt and fly base cooldowns.
    /// </summary>
    class GolemArcanaGolemswimCooldownBaseSystemInt32 : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemswimCooldownBaseSystemInt32()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::GolemArcana.Golem).swimCooldownBase;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for swimUsedThisRound. It can only be read.
    /// </summary>
    class GolemArcanaGolemswimUsedThisRoundSystemBoolean : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemswimUsedThisRoundSystemBoolean()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::GolemArcana.Golem).swimUsedThisRound;
        }
        /// <summary>
        /// Empty Set, as for the walk-alt and fly markers.
        /// </summary>
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for SwimAPCostBonus, which is capitalised like the other two AP cost bonus members.
    /// </summary>
    class GolemArcanaGolemSwimAPCostBonusGolemArcanaStatisticTSystemInt32T : ActionEngine.PsuedoReflector
    {
        public GolemArcanaGolemSwimAPCostBonusGolemArcanaStatisticTSystemInt32T()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::GolemArcana.Golem).SwimAPCostBonus;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for MovementCount on a Golem. It can only be read.
    /// </summary>
    class GolemArcanaGolemMovementCountSystemInt32 : ActionEngine.PsuedoReflector
    {
        /// <summary>
        /// Empty constructor. MovementCount needs no setup.
        /// </summary>
        public GolemArcanaGolemMovementCountSystemInt32()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            // MovementCount is read as a single member. Nothing here relates it to the walk-alt,
            // fly and swim accessors above.
            return (instance as global::GolemArcana.Golem).MovementCount;
        }
        /// <summary>
        /// Set drops the value, so the count cannot be changed through this accessor.
        /// </summary>
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// The reads and writes here accept different types. Get takes any AbstractActor, but Set takes
    /// only a Construct.
    /// </summary>
    class AbstractActorPIDSystemInt32 : ActionEngine.PsuedoReflector
    {
        /// <summary>
        /// The constructor sets nothing. PID is the first accessor in this table whose Set really
        /// assigns a value.
        /// </summary>
        public AbstractActorPIDSystemInt32()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            // Returns null like every other Call here. The PID value is reached only through Get
            // and Set.
            return null;
        }
        public override object Get(object instance, int index)
        {
            // A non-AbstractActor instance becomes null through 'as', and reading PID then throws
            // a NullReferenceException.
            return (instance as global::AbstractActor).PID;
        }
        /// <summary>
        /// The value must be a boxed Int32. A boxed long or short fails the unboxing with an
        /// InvalidCastException, and a null value throws a NullReferenceException. The instance
        /// must be a Construct, or the 'as' cast yields null and the assignment throws.
        /// </summary>
        public override void Set(object instance, int index, object value)
        {
            (instance as global::GolemArcana.Construct).PID = (System.Int32)value;
        }
    }
    /// <summary>
    /// Accessor for OIDCode. Unlike PID above, it has no writer, so of the two members only PID can
    /// be changed here.
    /// </summary>
    class AbstractActorOIDCodeSystemInt32 : ActionEngine.PsuedoReflector
    {
        public AbstractActorOIDCodeSystemInt32()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            // This works on any AbstractActor, because the cast here is to AbstractActor and not
            // to a subclass.
            return (instance as global::AbstractActor).OIDCode;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for the actor's GameRep. Its Set is empty, unlike the Region GameRep accessor
    /// further down, which does assign.
    /// </summary>
    class AbstractActorGameRepGameRepresentation : ActionEngine.PsuedoReflector
    {
        public AbstractActorGameRepGameRepresentation()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).GameRep;
        }
        /// <summary>
        /// Empty: the actor's GameRep cannot be swapped through this accessor.
        /// </summary>
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for ActiveModel. Get works on any AbstractActor, and Set works only on a Construct.
    /// </summary>
    class AbstractActorActiveModelGameModel : ActionEngine.PsuedoReflector
    {
        /// <summary>
        /// Empty constructor. The ActiveModel accessor holds nothing of its own.
        /// </summary>
        public AbstractActorActiveModelGameModel()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            // Reading works on any AbstractActor, but the Set below needs a Construct. An actor
            // that is not a Construct can therefore be read here but not written.
            return (instance as global::AbstractActor).ActiveModel;
        }
        /// <summary>
        /// A cast of null to GameModel succeeds, so passing null clears ActiveModel. A value of any
        /// other type throws an InvalidCastException.
        /// </summary>
        public override void Set(object instance, int index, object value)
        {
            (instance as global::GolemArcana.Construct).ActiveModel = (global::GameModel)value;
        }
    }
    /// <summary>
    /// Accessor for StatTracker. Get returns what the actor holds, and Set leaves it untouched.
    /// </summary>
    class AbstractActorStatTrackerGolemArcanaStatTracker : ActionEngine.PsuedoReflector
    {
        public AbstractActorStatTrackerGolemArcanaStatTracker()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).StatTracker;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for FigureNumber. The result is a string, and strings are immutable, so a script
    /// that holds it cannot change the actor through it.
    /// </summary>
    class AbstractActorFigureNumberSystemString : ActionEngine.PsuedoReflector
    {
        public AbstractActorFigureNumberSystemString()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).FigureNumber;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for the actor's Name. It can only be read. Name and NameLocalize are separate
    /// members, and each has its own accessor.
    /// </summary>
    class AbstractActorNameSystemString : ActionEngine.PsuedoReflector
    {
        public AbstractActorNameSystemString()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).Name;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for NameLocalize, kept apart from Name above. This accessor only passes on what the
    /// member holds and does no lookup of its own.
    /// </summary>
    class AbstractActorNameLocalizeSystemString : ActionEngine.PsuedoReflector
    {
        public AbstractActorNameLocalizeSystemString()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).NameLocalize;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for Description, paired with DescriptionLocalize below. Both can only be read.
    /// </summary>
    class AbstractActorDescriptionSystemString : ActionEngine.PsuedoReflector
    {
        public AbstractActorDescriptionSystemString()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).Description;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for DescriptionLocalize. Like NameLocalize, it hands back the member as it stands.
    /// </summary>
    class AbstractActorDescriptionLocalizeSystemString : ActionEngine.PsuedoReflector
    {
        public AbstractActorDescriptionLocalizeSystemString()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).DescriptionLocalize;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for IconName. The string comes back as it is and cannot be written.
    /// </summary>
    class AbstractActorIconNameSystemString : ActionEngine.PsuedoReflector
    {
        public AbstractActorIconNameSystemString()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).IconName;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for Prefab. It can only be read.
    /// </summary>
    class AbstractActorPrefabSystemString : ActionEngine.PsuedoReflector
    {
        public AbstractActorPrefabSystemString()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).Prefab;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for Bundle, read beside Prefab. It cannot be written either.
    /// </summary>
    class AbstractActorBundleSystemString : ActionEngine.PsuedoReflector
    {
        public AbstractActorBundleSystemString()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).Bundle;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for the Abilities list of an AbstractActor. The setter is a no-op, but the returned
    /// list is the actor's own reference, so adding or removing items through it changes the actor.
    /// </summary>
    class AbstractActorAbilitiesSystemCollectionsGenericListTGolemArcanaAbilityT : ActionEngine.PsuedoReflector
    {
        public AbstractActorAbilitiesSystemCollectionsGenericListTGolemArcanaAbilityT()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).Abilities;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for AbilityCount, which is a separate member from the Abilities list. Nothing here
    /// checks that this count matches the list's own Count.
    /// </summary>
    class AbstractActorAbilityCountSystemInt32 : ActionEngine.PsuedoReflector
    {
        public AbstractActorAbilityCountSystemInt32()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).AbilityCount;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for the prefix action array. Set is a no-op, but the array that comes back is the
    /// actor's own reference, so writing to its elements changes the actor.
    /// </summary>
    class AbstractActorCurrentPrefixActionsAbstractActorPrefixSuffixActionArray : ActionEngine.PsuedoReflector
    {
        public AbstractActorCurrentPrefixActionsAbstractActorPrefixSuffixActionArray()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).CurrentPrefixActions;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Mirrors the prefix accessor above. The suffix array comes back as the actor's own reference,
    /// so writes to its elements reach the actor, while Set does nothing.
    /// </summary>
    class AbstractActorCurrentSuffixActionsAbstractActorPrefixSuffixActionArray : ActionEngine.PsuedoReflector
    {
        public AbstractActorCurrentSuffixActionsAbstractActorPrefixSuffixActionArray()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).CurrentSuffixActions;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for ActiveAbility. It can only be read, so the active ability cannot be chosen
    /// through this table.
    /// </summary>
    class AbstractActorActiveAbilityGolemArcanaAbility : ActionEngine.PsuedoReflector
    {
        public AbstractActorActiveAbilityGolemArcanaAbility()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).ActiveAbility;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for AbilitiesInCooldownCount. It is read as a member of its own, and nothing here
    /// counts abilities.
    /// </summary>
    class AbstractActorAbilitiesInCooldownCountSystemInt32 : ActionEngine.PsuedoReflector
    {
        public AbstractActorAbilitiesInCooldownCountSystemInt32()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).AbilitiesInCooldownCount;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// AbilityOne through AbilityFour each get their own read-only accessor, so a script reaches
    /// each slot by name rather than by index.
    /// </summary>
    class AbstractActorAbilityOneGolemArcanaAbility : ActionEngine.PsuedoReflector
    {
        /// <summary>
        /// Empty constructor for the first of the slot accessors.
        /// </summary>
        public AbstractActorAbilityOneGolemArcanaAbility()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).AbilityOne;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Second of the four slot accessors. It reads AbilityTwo.
    /// </summary>
    class AbstractActorAbilityTwoGolemArcanaAbility : ActionEngine.PsuedoReflector
    {
        public AbstractActorAbilityTwoGolemArcanaAbility()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).AbilityTwo;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Third slot accessor. It reads AbilityThree.
    /// </summary>
    class AbstractActorAbilityThreeGolemArcanaAbility : ActionEngine.PsuedoReflector
    {
        public AbstractActorAbilityThreeGolemArcanaAbility()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).AbilityThree;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Fourth slot accessor. It reads AbilityFour and is the last of the four.
    /// </summary>
    class AbstractActorAbilityFourGolemArcanaAbility : ActionEngine.PsuedoReflector
    {
        public AbstractActorAbilityFourGolemArcanaAbility()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::AbstractActor).AbilityFour;
        }
        /// <summary>
        /// Empty Set, as for the other three slots.
        /// </summary>
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for a Region's parentTile. Both reads and writes are supported.
    /// </summary>
    class RegionparentTileTile : ActionEngine.PsuedoReflector
    {
        /// <summary>
        /// Empty constructor. The Region accessors keep no state either.
        /// </summary>
        public RegionparentTileTile()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            // The cast here is to Region, so each Region accessor throws a NullReferenceException
            // in Get when it is handed an object of another type or null.
            return (instance as global::Region).parentTile;
        }
        /// <summary>
        /// The value is cast straight to Tile. Null is stored as it is, and a value of another type
        /// throws an InvalidCastException.
        /// </summary>
        public override void Set(object instance, int index, object value)
        {
            (instance as global::Region).parentTile = (global::Tile)value;
        }
    }
    /// <summary>
    /// Accessor for localLocation. This position, worldGridPos and mapIndex each have their own
    /// accessor, and each can be written on its own, so changing one does nothing to the others
    /// here.
    /// </summary>
    class RegionlocalLocationGridPoint : ActionEngine.PsuedoReflector
    {
        public RegionlocalLocationGridPoint()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).localLocation;
        }
        /// <summary>
        /// Whether a null value is allowed depends on whether GridPoint is a class or a struct. Any
        /// value that is not a GridPoint throws an InvalidCastException.
        /// </summary>
        public override void Set(object instance, int index, object value)
        {
            (instance as global::Region).localLocation = (global::GridPoint)value;
        }
    }
    /// <summary>
    /// Accessor for worldGridPos. It is read and written the same way as localLocation above.
    /// </summary>
    class RegionworldGridPosGridPoint : ActionEngine.PsuedoReflector
    {
        public RegionworldGridPosGridPoint()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).worldGridPos;
        }
        public override void Set(object instance, int index, object value)
        {
            (instance as global::Region).worldGridPos = (global::GridPoint)value;
        }
    }
    /// <summary>
    /// Accessor for mapIndex, which is also a GridPoint and can also be written.
    /// </summary>
    class RegionmapIndexGridPoint : ActionEngine.PsuedoReflector
    {
        public RegionmapIndexGridPoint()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).mapIndex;
        }
        public override void Set(object instance, int index, object value)
        {
            (instance as global::Region).mapIndex = (global::GridPoint)value;
        }
    }
    /// <summary>
    /// Accessor for occupyingGolems. Set replaces the whole array reference rather than copying its
    /// elements.
    /// </summary>
    class RegionoccupyingGolemsGolemArcanaGolemArray : ActionEngine.PsuedoReflector
    {
        public RegionoccupyingGolemsGolemArcanaGolemArray()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            // Get returns the array reference itself. Replacing an element through it changes
            // which Golem the Region holds in that slot, even though Set is never called.
            return (instance as global::Region).occupyingGolems;
        }
        /// <summary>
        /// The value must be a Golem[], or null, which clears the array. Any other collection type
        /// throws an InvalidCastException.
        /// </summary>
        public override void Set(object instance, int index, object value)
        {
            (instance as global::Region).occupyingGolems = (global::GolemArcana.Golem[])value;
        }
    }
    /// <summary>
    /// Accessor for inactiveRelics. Set swaps in the given list instance, so the Region and the
    /// caller then share that list.
    /// </summary>
    class RegioninactiveRelicsSystemCollectionsGenericListTGolemArcanaRelicT : ActionEngine.PsuedoReflector
    {
        public RegioninactiveRelicsSystemCollectionsGenericListTGolemArcanaRelicT()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            // Get returns the Region's current list, so adding or removing items through it
            // changes the Region's relics directly.
            return (instance as global::Region).inactiveRelics;
        }
        /// <summary>
        /// A null value is stored as it is and leaves inactiveRelics null. A value of any type
        /// other than List&lt;Relic&gt; throws an InvalidCastException.
        /// </summary>
        public override void Set(object instance, int index, object value)
        {
            (instance as global::Region).inactiveRelics = (global::System.Collections.Generic.List<global::GolemArcana.Relic>)value;
        }
    }
    /// <summary>
    /// Accessor for gridPathingData. It can be read and written.
    /// </summary>
    class RegiongridPathingDataGolemArcanaGridPathData : ActionEngine.PsuedoReflector
    {
        public RegiongridPathingDataGolemArcanaGridPathData()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).gridPathingData;
        }
        /// <summary>
        /// The value is cast to GridPathData, so any value that is not a GridPathData throws an
        /// InvalidCastException before gridPathingData changes.
        /// </summary>
        public override void Set(object instance, int index, object value)
        {
            (instance as global::Region).gridPathingData = (global::GolemArcana.GridPathData)value;
        }
    }
    /// <summary>
    /// Accessor for Parent, typed as ICombatParticipant. It can only be read.
    /// </summary>
    class RegionParentGolemArcanaICombatParticipant : ActionEngine.PsuedoReflector
    {
        public RegionParentGolemArcanaICombatParticipant()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            // Parent is read through the ICombatParticipant interface type. The script gets
            // whatever object implements it, with no cast to a concrete class here.
            return (instance as global::Region).Parent;
        }
        /// <summary>
        /// Empty Set: Parent cannot be reassigned through this accessor.
        /// </summary>
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// CurrentRegionCover and regionCover each have their own read-only accessor. Scripts cannot
    /// change either one through this table.
    /// </summary>
    class RegionCurrentRegionCoverGolemArcanaRegionCover : ActionEngine.PsuedoReflector
    {
        public RegionCurrentRegionCoverGolemArcanaRegionCover()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).CurrentRegionCover;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for regionCover, the lower-case member beside CurrentRegionCover. It can only be
    /// read.
    /// </summary>
    class RegionregionCoverGolemArcanaStatisticTGolemArcanaRegionCoverT : ActionEngine.PsuedoReflector
    {
        public RegionregionCoverGolemArcanaStatisticTGolemArcanaRegionCoverT()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).regionCover;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for CurrentTerrainType, kept apart from the terrainType member below. Both can only
    /// be read.
    /// </summary>
    class RegionCurrentTerrainTypeGolemArcanaTerrainType : ActionEngine.PsuedoReflector
    {
        public RegionCurrentTerrainTypeGolemArcanaTerrainType()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).CurrentTerrainType;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for terrainType. It can only be read, like CurrentTerrainType above.
    /// </summary>
    class RegionterrainTypeGolemArcanaStatisticTGolemArcanaTerrainTypeT : ActionEngine.PsuedoReflector
    {
        public RegionterrainTypeGolemArcanaStatisticTGolemArcanaTerrainTypeT()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).terrainType;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for CurrentRegionState, paired with regionState below. Both can only be read.
    /// </summary>
    class RegionCurrentRegionStateGolemArcanaRegionState : ActionEngine.PsuedoReflector
    {
        public RegionCurrentRegionStateGolemArcanaRegionState()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).CurrentRegionState;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for regionState. It can only be read.
    /// </summary>
    class RegionregionStateGolemArcanaStatisticTGolemArcanaRegionStateT : ActionEngine.PsuedoReflector
    {
        public RegionregionStateGolemArcanaStatisticTGolemArcanaRegionStateT()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).regionState;
        }
        /// <summary>
        /// Set is empty, so regionState keeps its value when a script writes to it.
        /// </summary>
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for CurrentObstructionSize, paired with terrainObstructionSize. Both can only be
    /// read.
    /// </summary>
    class RegionCurrentObstructionSizeSystemInt32 : ActionEngine.PsuedoReflector
    {
        public RegionCurrentObstructionSizeSystemInt32()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).CurrentObstructionSize;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for terrainObstructionSize. It can only be read, like CurrentObstructionSize.
    /// </summary>
    class RegionterrainObstructionSizeGolemArcanaStatisticTSystemInt32T : ActionEngine.PsuedoReflector
    {
        public RegionterrainObstructionSizeGolemArcanaStatisticTSystemInt32T()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).terrainObstructionSize;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for regionEffects. Set is a no-op, but the returned list is the Region's own, so
    /// changing it changes the Region.
    /// </summary>
    class RegionregionEffectsSystemCollectionsGenericListTGolemArcanaRegionEffectT : ActionEngine.PsuedoReflector
    {
        public RegionregionEffectsSystemCollectionsGenericListTGolemArcanaRegionEffectT()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).regionEffects;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for CurrentElevation, paired with elevation below. Both can only be read.
    /// </summary>
    class RegionCurrentElevationSystemInt32 : ActionEngine.PsuedoReflector
    {
        public RegionCurrentElevationSystemInt32()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).CurrentElevation;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for elevation, the member beside CurrentElevation. It can only be read.
    /// </summary>
    class RegionelevationGolemArcanaStatisticTSystemInt32T : ActionEngine.PsuedoReflector
    {
        public RegionelevationGolemArcanaStatisticTSystemInt32T()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).elevation;
        }
        /// <summary>
        /// Writes to elevation are dropped, so only the read is supported.
        /// </summary>
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for regionKeywords. The list comes back by reference, and Set does nothing.
    /// </summary>
    class RegionregionKeywordsSystemCollectionsGenericListTGolemArcanaRegionKeywordT : ActionEngine.PsuedoReflector
    {
        public RegionregionKeywordsSystemCollectionsGenericListTGolemArcanaRegionKeywordT()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).regionKeywords;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for the Region's ManaWell. Set is empty, so the ManaWell can be read here but not
    /// replaced or cleared.
    /// </summary>
    class RegionManaWellManaWell : ActionEngine.PsuedoReflector
    {
        public RegionManaWellManaWell()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            // A Region whose ManaWell member is null gives null here. Nothing checks the result
            // before it is returned.
            return (instance as global::Region).ManaWell;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for CachedLocalPosition. Vector3 is a struct, so Get returns a boxed copy, and
    /// changing that copy leaves the Region as it was.
    /// </summary>
    class RegionCachedLocalPositionUnityEngineVector3 : ActionEngine.PsuedoReflector
    {
        public RegionCachedLocalPositionUnityEngineVector3()
            : base()
        {
        }
        /// <summary>
        /// Call returns null here too. The position is reached only through Get and Set.
        /// </summary>
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).CachedLocalPosition;
        }
        /// <summary>
        /// Unboxing a null value into a Vector3 throws a NullReferenceException. A boxed value of
        /// any other type throws an InvalidCastException.
        /// </summary>
        public override void Set(object instance, int index, object value)
        {
            (instance as global::Region).CachedLocalPosition = (global::UnityEngine.Vector3)value;
        }
    }
    /// <summary>
    /// Accessor for the Region's GameRep. It can be read and written.
    /// </summary>
    class RegionGameRepGolemArcanaRegionRepresentation : ActionEngine.PsuedoReflector
    {
        public RegionGameRepGolemArcanaRegionRepresentation()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).GameRep;
        }
        /// <summary>
        /// The value must be a RegionRepresentation, or null, which clears GameRep.
        /// </summary>
        public override void Set(object instance, int index, object value)
        {
            (instance as global::Region).GameRep = (global::GolemArcana.RegionRepresentation)value;
        }
    }
    /// <summary>
    /// Accessor for the Region's Name. It can only be read.
    /// </summary>
    class RegionNameSystemString : ActionEngine.PsuedoReflector
    {
        public RegionNameSystemString()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            // Strings are immutable, so the returned name cannot be altered in a way that renames
            // the Region.
            return (instance as global::Region).Name;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for HasCustomName. It can only be read.
    /// </summary>
    class RegionHasCustomNameSystemBoolean : ActionEngine.PsuedoReflector
    {
        public RegionHasCustomNameSystemBoolean()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            // The current value is read each time, so a script sees a change only on its next Get.
            return (instance as global::Region).HasCustomName;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for ParentScope, typed as IStatModSource. It can only be read.
    /// </summary>
    class RegionParentScopeGolemArcanaIStatModSource : ActionEngine.PsuedoReflector
    {
        public RegionParentScopeGolemArcanaIStatModSource()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            // ParentScope is typed as IStatModSource, so the result is whatever object implements
            // it, passed on with no cast.
            return (instance as global::Region).ParentScope;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// The StatModSource name and description strings, and their localized forms, each have their
    /// own read-only accessor.
    /// </summary>
    class RegionStatModSourceNameSystemString : ActionEngine.PsuedoReflector
    {
        public RegionStatModSourceNameSystemString()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).StatModSourceName;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for StatModSourceNameLocalize. It can only be read.
    /// </summary>
    class RegionStatModSourceNameLocalizeSystemString : ActionEngine.PsuedoReflector
    {
        public RegionStatModSourceNameLocalizeSystemString()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).StatModSourceNameLocalize;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for StatModSourceDescription. It can only be read.
    /// </summary>
    class RegionStatModSourceDescriptionSystemString : ActionEngine.PsuedoReflector
    {
        public RegionStatModSourceDescriptionSystemString()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).StatModSourceDescription;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for StatModSourceDescriptionLocalize, the last of the four StatModSource string
    /// accessors.
    /// </summary>
    class RegionStatModSourceDescriptionLocalizeSystemString : ActionEngine.PsuedoReflector
    {
        public RegionStatModSourceDescriptionLocalizeSystemString()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).StatModSourceDescriptionLocalize;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for Mods. The list comes back by reference, and Set does nothing.
    /// </summary>
    class RegionModsSystemCollectionsGenericListTGolemArcanaModificationT : ActionEngine.PsuedoReflector
    {
        public RegionModsSystemCollectionsGenericListTGolemArcanaModificationT()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).Mods;
        }
        public override void Set(object instance, int index, object value) { }
    }
    /// <summary>
    /// Accessor for worldPos. Vector3 is a struct, so the boxed value is a copy. Unlike
    /// CachedLocalPosition, it cannot be written.
    /// </summary>
    class RegionworldPosUnityEngineVector3 : ActionEngine.PsuedoReflector
    {
        public RegionworldPosUnityEngineVector3()
            : base()
        {
        }
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            return (instance as global::Region).worldPos;
        }
        public override void Set(object instance, int index, object value) { }
    }
    partial class RegionCurrentLocationRegion : ActionEngine.PsuedoReflector
    {
        /// <summary>
        /// Accessor for CurrentLocation on a Region.
        /// </summary>
        public RegionCurrentLocationRegion()
            : base()
        {
        }
        /// <summary>
        /// This accessor wraps a member and not a method, so Call always returns null.
        /// </summary>
        public override object Call(object instance, object[] inputs)
        {
            return null;
        }
        public override object Get(object instance, int index)
        {
            // If the Region's CurrentLocation is null, null is returned. The result is not checked
            // before it is passed on.
            return (instance as global::Region).CurrentLocation;
        }
        /// <summary>
        /// Set is empty, so CurrentLocation cannot be written through this accessor, and a value
        /// passed here is dropped without an error.
        /// </summary>
        public override void Set(object instance, int index, object value) { }
    }
}
