using System.Collections.Generic;

namespace GolemArcana {
internal static class ICombatParticipantHelperMethods {
    /// <summary>
    /// returns the closest region, rules, construct, or golem that the ICombatParticipant can reference, or null
    /// </summary>
    public static ICombatParticipant TargetableParticipant(this ICombatParticipant participant) {
        // Knights and relics give way to their parent; an ability owned by a knight skips two
        // levels up. Unlisted types yield null.
        switch (participant.ParticipantType) {
        case ParticipantType.ParticipantType_Golem:
        case ParticipantType.ParticipantType_Region:
        case ParticipantType.ParticipantType_Rules:
        case ParticipantType.ParticipantType_Construct:
            return participant;

        case ParticipantType.ParticipantType_Relic:
        case ParticipantType.ParticipantType_Knight:
            return participant.Parent;

        case ParticipantType.ParticipantType_Ability:
            if (participant.Parent is Knight) {
                return participant.Parent.Parent;
            } else {
                return participant.Parent;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns all Modifications by way of status effects from the ICombatParticipant's Army, whether castable or not.
    /// </summary>
    /// <param name="participant">ICombatParticipant with Army and PID set</param>
    /// <returns>List of Modifications created from StatusEffects</returns>
    public static List<Modification> GetModsFromStatusEffects(this ICombatParticipant participant) {
        List<Modification> mods = new List<Modification>();
        // Without an army there are no effects, so an empty list is returned rather than null.
        if (participant.Army == null) return mods;

        List<StatusEffect> effects = participant.Army.CopyStatusEffectsFor(participant.PID);
        for (int i = 0; i < effects.Count; i++) {
            // Status effects that are not Modifications are dropped silently.
            Modification mod = effects[i] as Modification;
            if (mod != null) {
                mods.Add(mod);
            }
        }
        return mods;
    }
}
}
