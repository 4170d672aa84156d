using System;
using System.Collections;
using System.Collections.Generic;
using ActionEngine;

namespace GolemArcana
{
    /// <summary>
    /// Runs a golem's OnHurt status effects and scenario triggers. Unlike the damage and heal
    /// actions, it does not update lastDamageThreshold.
    /// </summary>
    [System.Serializable]
    public class GolemHurtAction : ActionEngine.Action
    {
        Golem victim;

        List<StatusEffect> hurtEffects;
        Stack<ScenarioTrigger> hurtTriggers;

		public GolemHurtAction(Golem victim)
        {
            this.victim = victim;
            hurtEffects = victim.Army.CopyStatusEffectsWithEventsFor(victim.PID, StatusEffectEvent.StatusEffectEvent_OnHurt);
            hurtTriggers = victim.ActiveModel.activeScenario.GetTriggersForEvent(StatusEffectEvent.StatusEffectEvent_OnHurt, false);
        }

        public Golem Victim
        {
            get { return victim; }
        }

        private bool HasEffects
        {
            get { return hurtEffects.Count + hurtTriggers.Count > 0; }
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
            if (!HasEffects)
            {
                ai.Return(true);
                return;
            }
            // Only one effect or one trigger is invoked in a single pass; effects run before triggers.
            if (hurtEffects.Count > 0)
            {
                StatusEffect statusEffect = hurtEffects[0];
                hurtEffects.RemoveAt(0);
                ai.Invoke(statusEffect.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnHurt, null));
                return;
            }
            if (hurtTriggers.Count > 0)
            {
                var trigger = hurtTriggers.Pop();
                ai.Invoke(trigger);
            }
        }
    }
}
