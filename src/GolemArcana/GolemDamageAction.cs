using System;
using System.Collections;
using System.Collections.Generic;
using ActionEngine;

namespace GolemArcana
{
    /// <summary>
    /// Runs a golem's OnDamage reactions: the "any" damage event plus either the self-damage or
    /// other-damage event.
    /// </summary>
    [System.Serializable]
    public class GolemDamageAction : ActionEngine.Action
    {
        Golem victim;

        List<StatusEffect> genericDamageEffects;
        List<StatusEffect> specificDamageEffects;
        Stack<ScenarioTrigger> genericTriggers;
        Stack<ScenarioTrigger> specificTriggers;

        bool damageFromSelf;

		public GolemDamageAction(Golem victim, bool fromSelf)
        {
            this.victim = victim;
            this.damageFromSelf = fromSelf;
            // The lists are snapshotted at construction, so effects added or removed during the
            // reactions do not change what runs here.
            genericDamageEffects = victim.Army.CopyStatusEffectsWithEventsFor(victim.PID, StatusEffectEvent.StatusEffectEvent_OnDamageFromAny);
            genericTriggers = victim.ActiveModel.activeScenario.GetTriggersForEvent(StatusEffectEvent.StatusEffectEvent_OnDamageFromAny, false);
            if (fromSelf)
            {
                specificDamageEffects = victim.Army.CopyStatusEffectsWithEventsFor(victim.PID, StatusEffectEvent.StatusEffectEvent_OnDamageFromSelf);
                specificTriggers = victim.ActiveModel.activeScenario.GetTriggersForEvent(StatusEffectEvent.StatusEffectEvent_OnDamageFromSelf, false);
                
            }
            else
            {
                specificDamageEffects = victim.Army.CopyStatusEffectsWithEventsFor(victim.PID, StatusEffectEvent.StatusEffectEvent_OnDamageFromOther);
                specificTriggers = victim.ActiveModel.activeScenario.GetTriggersForEvent(StatusEffectEvent.StatusEffectEvent_OnDamageFromOther, false);
            }
        }

        public Golem Victim
        {
            get { return victim; }
        }

        private bool HasEffects
        {
            get { return genericDamageEffects.Count + specificDamageEffects.Count + genericTriggers.Count + specificTriggers.Count > 0; }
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
            // Runs only after every queue is empty. lastDamageThreshold is then recorded after all
            // reactions have had a chance to change the golem.
            if (!HasEffects)
            {
                victim.lastDamageThreshold = victim.GetCurrentDamageThreshold();
                ai.Return(true);
                return;
            }
            // These checks are exclusive. One pass invokes a single sub-action from one queue,
            // and its return runs InvokeNext again.
            if (genericDamageEffects.Count > 0)
            {
                StatusEffect statusEffect = genericDamageEffects[0];
                genericDamageEffects.RemoveAt(0);

                // Set the current event.  This will add the status effect to the queue, and eventually return
                // to this action
                ai.Invoke(statusEffect.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnDamageFromAny, null));
            }
            else if (specificDamageEffects.Count > 0)
            {
                StatusEffect statusEffect = specificDamageEffects[0];
                specificDamageEffects.RemoveAt(0);
                // The event passed must match the queue that was chosen in the constructor.
                ai.Invoke(statusEffect.SetCurrentEvent(damageFromSelf ? StatusEffectEvent.StatusEffectEvent_OnDamageFromSelf : StatusEffectEvent.StatusEffectEvent_OnDamageFromOther, null));
            }
            else if (genericTriggers.Count > 0)
            {
                var trigger = genericTriggers.Pop();
                ai.Invoke(trigger);
            }
            else if (specificTriggers.Count > 0)
            {
                var trigger = specificTriggers.Pop();
                ai.Invoke(trigger);
            }
        }

    }
}
