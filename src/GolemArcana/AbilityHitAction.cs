/*
 * Runs an ability's on-hit status effects one at a time as child invocations and, when the hit was
 * a lucky or critical roll, runs the same effects a second time under the matching event. Start
 * rejects an empty list. After that, Start and every Continue call InvokeNext, which asks GetNext
 * for the next effect and returns true once none is left. The effects list passed to the
 * constructor is consumed in place by RemoveAt, so the caller's list is empty afterwards.
 */
using System;
using System.Collections.Generic;
using ActionEngine;

namespace GolemArcana
{
    [System.Serializable]
    public class AbilityHitAction : ActionEngine.Action
    {
        public enum AbilityHitSubAction
        {
            SubAction_None,
            SubAction_Lucky,
            SubAction_Crit
        }

        /// <summary>
        /// Chosen once at construction; it decides whether effects are replayed and under which
        /// event.
        /// </summary>
        AbilityHitSubAction subAction;
        List<StatusEffect> effects;
        List<StatusEffect> subEffects;

        /// <summary>
        /// Lucky is checked first, so a roll that is both lucky and critical counts only as Lucky.
        /// A crit comes from either a super-critical roll or doubles.
        /// </summary>
        public static AbilityHitSubAction DetermineSubAction(TargetingInfo.TargetInfo target, int dieRoll) {
            AbilityHitSubAction subAction = AbilityHitSubAction.SubAction_None;

            if (Rules.CheckRolledLucky(target.ability.Owner, target.target, dieRoll, target.cachedToHit)) {
                subAction = AbilityHitSubAction.SubAction_Lucky;
            }
            else if (Rules.CheckRolledSuperCriticalHit(target.target, dieRoll) || Rules.RolledDoubles(target.ability.Owner, target.target, dieRoll)) {
                subAction = AbilityHitSubAction.SubAction_Crit;
            }
            return subAction;
        }

        public AbilityHitAction(Ability source, List<StatusEffect> effects, AbilityHitSubAction subAction) {
            this.effects = effects;
            this.subAction = subAction;
            this.Name = "Hit Effects " + source.Name;
        }

        public override Type ResultType {
            get {
                return typeof(void);
            }
        }

        public override void Start(ActionInvocation ai) {
            // With nothing to apply the action returns false and never creates subEffects.
            if(effects == null || effects.Count == 0) {
                ai.Return(false);
                return;
            }

            // subEffects stays null for plain hits, which is why GetNext null-checks it before
            // draining it.
            if (subAction != AbilityHitSubAction.SubAction_None) {
                subEffects = new List<StatusEffect>();
            }

            InvokeNext(ai);
        }

        public override void Continue(ActionInvocation ai, object result) {
            InvokeNext(ai);
        }

        void InvokeNext(ActionInvocation ai) {
            StatusEffect next = GetNext();
            if (next == null) {
                ai.Return(true);
                return;
            }

            ai.Invoke(next);
        }

        /// <summary>
        /// Drains effects first, tagging each OnHit and, for a lucky or crit hit, copying it into
        /// subEffects; once effects is empty, subEffects drains under OnCrit or OnLucky. Example:
        /// effects [A, B] with Crit yields A OnHit, B OnHit, A OnCrit, B OnCrit, then null.
        /// </summary>
        StatusEffect GetNext() {
            StatusEffect next = null;

            if (effects.Count > 0) {
                next = effects[0];
                effects.RemoveAt(0);

                if(subAction != AbilityHitSubAction.SubAction_None) {
                    subEffects.Add(next);
                }
                // The same StatusEffect object is reused for the replay, so its current event is
                // overwritten when it comes back out of subEffects.
                next.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnHit);
            }
            else if (subEffects != null && subEffects.Count > 0) {
                next = subEffects[0];
                subEffects.RemoveAt(0);
                next.SetCurrentEvent(subAction == AbilityHitSubAction.SubAction_Crit ? StatusEffectEvent.StatusEffectEvent_OnCrit : StatusEffectEvent.StatusEffectEvent_OnLucky);
            }

            return next;
        }
    }
}
