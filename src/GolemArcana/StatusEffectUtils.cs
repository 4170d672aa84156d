/*
 * Static helpers exposed to the action engine: a condition that asks the owner's army whether
 * status effects from a given ability target the owner, and a verb that detaches a status effect
 * and points it at a new participant.
 */
namespace GolemArcana {
    using ActionEngine;

    [ActionExposed]
    public static class StatusEffectUtils {
        private static ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger("StatusEffectUtils");

        [ActionEngine.ActionCapture(Note = "Tests to see if the Combat Participant is being affected by a Status Effect from a particular source", Category = "Condition")]
        public static bool ContainsStatusEffectFrom(ICombatParticipant owner, Ability source) {
            // Returns true when HasStatusEffectsTargetingOwner returns true, matching that
            // call's result.
            return owner.Army.HasStatusEffectsTargetingOwner(owner, source);
        }

        [ActionEngine.ActionCapture(Note = "Changes the Target of the given status effect", Category = "Verb")]
        public static void MoveStatusEffectTo(StatusEffect effect, ICombatParticipant target) {
            log.Warn("Attempting to move StatusEffect " + effect.Name + " to target " + target.Name + " in Army " + target.Army.ArmyName);
            // The effect is re-targeted only when Remove returns true; on false the error is
            // logged and SetTarget is never called.
            if (!effect.Remove()) {
                log.Error(string.Format("StatusEffect {0} was not a part of Participant {1}'s Army {2}. Aborting MoveStatusEffectTo", effect.Name, target.Name, target.Army.ArmyName));
                return;
            }
            effect.SetTarget(target);
        }
    }
}
