/*
 * Applies the effects tied to a missed ability as child invocations, one at a time: first every
 * miss effect tagged OnMiss, then every missed effect tagged OnMissed. Start returns false when
 * both lists are null or empty. Otherwise Start and each Continue call InvokeNext, which returns
 * true once GetNext has nothing left. Both lists are consumed in place.
 */
using System;
using System.Collections.Generic;
using ActionEngine;

namespace GolemArcana
{
    using UnityEngine;

    [System.Serializable]
    public class AbilityMissAction : ActionEngine.Action
    {
        List<StatusEffect> missEffects;
        List<StatusEffect> missedEffects;

        public AbilityMissAction(Ability source, List<StatusEffect> missEffects, List<StatusEffect> missedEffects) {
            this.missEffects = missEffects;
            this.missedEffects = missedEffects;
            this.Name = "Miss Effects " + source.Name;
        }

        public override Type ResultType {
            get {
                return typeof(void);
            }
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
        /// Either list may be null. Example: missEffects [A] and missedEffects [B] yield A OnMiss,
        /// then B OnMissed, then null.
        /// </summary>
        StatusEffect GetNext() {
            StatusEffect next = null;

            if (missEffects != null && missEffects.Count > 0) {
                next = missEffects[0];
                missEffects.RemoveAt(0);
                next.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnMiss);
            }
            else if (missedEffects != null && missedEffects.Count > 0) {
                next = missedEffects[0];
                missedEffects.RemoveAt(0);
                next.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnMissed);
            }

            return next;
        }

        /// <summary>
        /// True when at least one of the two lists holds an entry, checked the same null-safe way
        /// GetNext checks them.
        /// </summary>
        bool HasEffects {
            get {
                return (missEffects != null && missEffects.Count > 0 || missedEffects != null && missedEffects.Count > 0);
            }
        }

        public override void Start(ActionInvocation ai) {
            if (!HasEffects) {
                ai.Return(false);
            }
            else {
                InvokeNext(ai);
            }
        }

        public override void Continue(ActionInvocation ai, object result) {
            InvokeNext(ai);
        }
    }
}
