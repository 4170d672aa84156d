using System;
using ActionEngine;
using UnityEngine;

namespace GolemArcana {
// These are a set of helper classes
// Name() - returns the name of the enum with all additional namespace "filters" that are unnecessary for Golem and Scripters to consume.
// IsXType - returns whether the enum value is of the named kind, ex IsWalk
internal static class EnumHelperMethods {
    // StatusEffectEvent
    public static string Name(this StatusEffectEvent eValue) {
        return eValue.ToString().Replace("StatusEffectEvent_", string.Empty);
    }
    // PushBehavior
    public static string Name(this PushBehavior eValue) {
        return eValue.ToString().Replace("PushBehavior_", string.Empty);
    }
    // StatusEffectType
    public static string Name(this StatusEffectType eValue) {
        return eValue.ToString().Replace("StatusEffectType_", string.Empty);
    }
    // Operation
    public static string Name(this Operation eValue) {
        return eValue.ToString().Replace("Operation_", string.Empty);
    }
    // EvaluationType
    public static string Name(this CoreMath.EvaluationType eValue) {
        return eValue.ToString().Replace("EvaluationType_", string.Empty);
    }
    // AbilityType
    public static string Name(this AbilityType eValue) {
        // No trailing underscore here, so only the "AbilityType" text itself is removed and any
        // underscore after it is kept.
        return eValue.ToString().Replace("AbilityType", string.Empty);
    }
    // ParticipantType
    public static string Name(this ParticipantType eValue) {
        return eValue.ToString().Replace("ParticipantType_", string.Empty);
    }

    public static bool IsWalk(this MovementType eValue) {
        // Both walk variants count as walking.
        return eValue == MovementType.MovementType_Walk || eValue == MovementType.MovementType_WalkAlt;
    }

    public static bool IsFly(this MovementType eValue) {
        return eValue == MovementType.MovementType_Fly;
    }

    public static bool IsSwim(this MovementType eValue) {
        return eValue == MovementType.MovementType_Swim;
    }
}
}
