/*
 * Resolves a golem's death by first running every reaction gathered at construction, then marking
 * the victim killed and possibly awarding victory points. The constructor snapshots the attacker's
 * killing-blow effects, the victim's death effects and scenario triggers for the killing-blow
 * event. It also gathers mana-gained triggers when the victim has a positive ManaDeathValue. Start
 * guards against null participants and an already flagged death, and InvokeNext invokes one
 * reaction per call, each returning through Continue until every queue is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ActionEngine;

namespace GolemArcana
{
    [System.Serializable]
    public class GolemDeathAction : ActionEngine.Action
    {
        ICombatParticipant attacker;
        Golem victim;

        List<StatusEffect> killingBlowEffects;
        List<StatusEffect> deathEffects;
        /// <summary>
        /// Both stacks start empty so HasEffects can read Count; manaGainTriggers stays empty
        /// whenever ManaDeathValue is zero or less.
        /// </summary>
        Stack<ScenarioTrigger> deathTriggers = new Stack<ScenarioTrigger>();
        Stack<ScenarioTrigger> manaGainTriggers = new Stack<ScenarioTrigger>();

		public GolemDeathAction(ICombatParticipant attacker, Golem victim)
        {
            this.attacker = attacker;
            this.victim = victim;
            // Killing-blow effects come from the attacker's army for the attacker's PID, while
            // death effects come from the victim's army for the victim's PID.
            killingBlowEffects = attacker.Army.CopyStatusEffectsWithEventsFor(attacker.PID, StatusEffectEvent.StatusEffectEvent_OnKillingBlow);
            deathEffects = victim.Army.CopyStatusEffectsWithEventsFor(victim.PID, StatusEffectEvent.StatusEffectEvent_OnDeath);
            // deathTriggers holds triggers for the killing-blow event, not the death event.
            deathTriggers = victim.ActiveModel.activeScenario.GetTriggersForEvent(StatusEffectEvent.StatusEffectEvent_OnKillingBlow, false);
            if (victim.ManaDeathValue > 0)
            {
                manaGainTriggers = victim.ActiveModel.activeScenario.GetTriggersForEvent(StatusEffectEvent.StatusEffectEvent_OnManaGained, false);
            }
            // The counts are taken at construction, giving a name such as "GolemDeathAction for X
            // with 2 killingBlowEffects and 1 deathEffects".
            name = string.Format("GolemDeathAction for {0} with {1} killingBlowEffects and {2} deathEffects", victim.Name, killingBlowEffects.Count, deathEffects.Count);
        }

        public Golem Victim
        {
            get { return victim; }
        }

        private bool HasEffects
        {
            get { return killingBlowEffects.Count > 0 || deathEffects.Count > 0 || deathTriggers.Count > 0 || manaGainTriggers.Count > 0; }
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
            // Both guards end with true and skip the reactions, so this action does not call
            // Killed for a golem already flagged dead.
            if (victim == null || attacker == null)
            {
                log.Warn(string.Format("GolemDeathAction encountered NULL{0}{1}", (victim == null ? ", victim" : string.Empty), (attacker == null ? ", attacker" : string.Empty)));
                invocation.Return(true);
            }
            else if (victim.DeathFlagged)
            {
                log.Warn(string.Format("Aborting GolemDeathAction for DEAD Golem {0}", victim.Name));
                invocation.Return(true);
            }
			else
            {
                InvokeNext(invocation);
            }
        }

        /// <summary>
        /// Invoked when a sub action completes.
        /// </summary>
        /// <param name="invocation">the ActionInvocation.</param>
        /// <param name="result">the result of the completed action</param>
        override public void Continue(ActionEngine.ActionInvocation invocation, object result) 
        {
            // The sub-action's result is ignored; only the remaining queues decide what happens
            // next.
            InvokeNext(invocation);
        }

        private void InvokeNext(ActionEngine.ActionInvocation ai)
        {
            // Killed runs only after every queued reaction has finished. Points go only to an
            // attacker army that is neither the world army nor the participant's army and whose
            // team counts the victim army as an enemy.
            if (!HasEffects)
            {
                victim.Killed();
                GameModel model = GameModelAccessors.Model;
                Army attackerArmy = attacker.Army;
                Army victimArmy = victim.Army;
                if (attackerArmy != null)
                {
                    var landscape = model.WorldArmy;
                    var player = model.participant.Army;
                    if (attackerArmy != landscape && attackerArmy != player && attackerArmy.Team.IsEnemy(victimArmy.GUID))
                    {
                        // Destroying an enemy golem is worth victory points
                        int points = attackerArmy.GainVictoryPointsForKill(victim);
                        // An attacker that is not a Golem still gains the points but shows no
                        // floatie.
                        if (points > 0 && attacker is Golem)
                        {
                            (attacker as Golem).GameRep.ShowFloatie(Localize.Strings.T("{0} VP", points), Constants.WHITE_COLOR);
                        }
                    }
                }

                ai.Return(true);
                return;
            }
            // Like the damage action, this else-if chain sends one reaction per pass, in this
            // order: killing blow, death, death triggers, mana triggers.
            if (killingBlowEffects.Count > 0)
            {
                // Lists are consumed from index 0 and keep their order, while stacks are popped,
                // so triggers run last-pushed first.
                StatusEffect effect = killingBlowEffects[0];
                killingBlowEffects.RemoveAt(0);
                ai.Invoke(effect.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnKillingBlow, null));
            }
            else if (deathEffects.Count > 0)
            {
                StatusEffect effect = deathEffects[0];
                deathEffects.RemoveAt(0);
                ai.Invoke(effect.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnDeath, null));
            }
            else if (deathTriggers.Count > 0)
            {
                var trigger = deathTriggers.Pop();
                ai.Invoke(trigger);
            }
            else if (manaGainTriggers.Count > 0)
            {
                var trigger = manaGainTriggers.Pop();
                ai.Invoke(trigger);
            }
        }
    }
}
