using System;
using System.Collections;
using System.Collections.Generic;
using ActionEngine;

namespace GolemArcana
{
    /// <summary>
    /// Runs a golem's OnHealed status effects and scenario triggers, using lists snapshotted at
    /// construction.
    /// </summary>
    [System.Serializable]
    public class GolemHealedAction : ActionEngine.Action
    {
        Golem victim;

        List<StatusEffect> healedEffects;
        Stack<ScenarioTrigger> healedTriggers;

		public GolemHealedAction(Golem victim)
        {
            this.victim = victim;
            healedEffects = victim.Army.CopyStatusEffectsWithEventsFor(victim.PID, StatusEffectEvent.StatusEffectEvent_OnHealed);
            healedTriggers = victim.ActiveModel.activeScenario.GetTriggersForEvent(StatusEffectEvent.StatusEffectEvent_OnHealed, false);
        }

        public Golem Victim
        {
            get { return victim; }
        }

        private bool HasEffects
        {
            get { return healedEffects.Count + healedTriggers.Count > 0; }
        }

        /// <summary>
        /// Gets the type of the result of invoking this action.
        /// </summary>
        /// <value>the type of the result.</value>
        public override Type ResultType
        {
            get { return typeof(void); }       
        }

        /// <summary>
        /// Start this instance of the action.
        /// </summary>
        /// <param name="invocation">the ActionInvocation.</param>
        public override void Start(ActionEngine.ActionInvocation invocation)
        {
            InvokeNext(invocation);
        }

        /// <summary>
        /// Invoked when a sub action completes.
        /// </summary>
        /// <param name="invocation">the ActionInvocation.</param>
        /// <param name="result">the result of the completed action</param>
        override public void Continue(ActionEngine.ActionInvocation invocation, object result) 
        {
            InvokeNext(invocation);
        }

        private void InvokeNext(ActionEngine.ActionInvocation ai)
        {
            // The damage threshold is recorded again only after all healed reactions have run.
            if (!HasEffects)
            {
                victim.lastDamageThreshold = victim.GetCurrentDamageThreshold();
                ai.Return(true);
                return;
            }
            // Only one effect or trigger is invoked per pass; the next one runs on the
            // following Continue.
            if (healedEffects.Count > 0)
            {
                StatusEffect statusEffect = healedEffects[0];
                healedEffects.RemoveAt(0);
                ai.Invoke(statusEffect.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnHealed, null));
            }
            else if (healedTriggers.Count > 0)
            {
                var trigger = healedTriggers.Pop();
                ai.Invoke(trigger);
            }
        }
    }
}
