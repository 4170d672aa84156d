/*
 * Creates the same status effect on every other golem in the initial target's region, skipping the
 * attacker and golems that fail the affiliation check. The inherited Start resets state and
 * invokes the target getter. Continue then receives, one per call, the initial target, the
 * attacker and, when the duration comes from a sub-action, the duration. With these in hand it
 * validates them, builds the target list and sets running, so each later Continue is the return of
 * one status effect and leads to ProcessNextTarget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ActionEngine;

namespace GolemArcana
{
    /// <summary>
    /// Action to create a Status Effect on all other Golems within a region
    /// </summary>
    [Serializable]
    [ActionEngine.ActionExposed]
    [ActionEngine.ActionCapture(Note = "This applies a status effect (Event driven Outcomes with time limits) to All Others in a given region. Note name all Status Effects with the \"SE\" designation", Category = "Verb")]
    public class CreateStatusEffectOnOthersInRegion : CreateStatusEffect
    {
        private ActionEngine.Action getAttacker;
        private ICombatParticipant attacker;
        private AbilityTargetAffiliationType affiliationType;
        /// <summary>
        /// Built fresh on each Start, consumed from the front and set to null once emptied.
        /// </summary>
        private List<ICombatParticipant> targets;
        /// <summary>
        /// These flags record which result has arrived because a getter may return null; that null
        /// still counts as fetched and is reported by the validation below.
        /// </summary>
        private bool targetFetched;
        private bool attackerFetched;

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateStatusEffectOnOthersInRegion"/> class.
        /// </summary>
        public CreateStatusEffectOnOthersInRegion()
        {
        }

        /// <summary>
        /// Dummy function to generate action param docs
        /// </summary>
        public void CreateStatusEffectOnOthersInRegionParamData(ICombatParticipant initialTarget, ICombatParticipant activeAttacker, AbilityTargetAffiliationType affiliationType, Hashtable json, int duration)
        {
        }

        /// <summary>
        /// Intiialize this instance of the action from JSON
        /// </summary>
        /// <param name="environment">the ActionEnvironment.</param>
        /// <param name="json">the JSON to parse to fill in parameters of this action.</param>
        override public void FromJSON(ActionEngine.ActionEnvironment environment, Hashtable json)
        {
            // The duration is either a JSON number, truncated to an int at parse time, or a
            // sub-action that runs later.
            json = (Hashtable)json["params"];
            getTarget = environment.CreateActionFromJson((Hashtable)json["initialTarget"]);
            getTarget.Name = "CreateStatusEffectOnOthersInRegion.GetInitialTarget";
            getAttacker = environment.CreateActionFromJson((Hashtable)json["activeAttacker"]);
            getAttacker.Name = "CreateStatusEffectOnOthersInRegion.GetActiveAttacker";
            affiliationType = (AbilityTargetAffiliationType)Enum.Parse(typeof(AbilityTargetAffiliationType), (string)json["affiliationType"]);
            effectJSON = (Hashtable)json["json"];
            GetDuration(environment, json);
            name = "CreateStatusEffectOnOthersInRegion: " + (string)json["name"];            
        }

        /// <summary>
        /// Start this instance of the action.
        /// </summary>
        /// <param name="ai">the ActionInvocation.</param>
        override public void Start(ActionEngine.ActionInvocation ai)
        {
            attacker = null;
            targetFetched = false;
            attackerFetched = false;
            targets = new List<ICombatParticipant>();
            // The base Start clears running and target, nulls the duration only when a duration
            // sub-action exists, and invokes the initial-target getter.
            base.Start(ai);
        }

        /// <summary>
        /// Invoked when a sub action completes.
        /// </summary>
        /// <param name="ai">the ActionInvocation.</param>
        /// <param name="result">the result of the completed action</param>
        override public void Continue(ActionEngine.ActionInvocation ai, object result)
        {
            if (!targetFetched)
            {
                targetFetched = true;
                target = result as ICombatParticipant;
                ai.Invoke(getAttacker);
                return;
            }
            else if (!attackerFetched)
            {
                attackerFetched = true;
                attacker = result as ICombatParticipant;
                // Null here means the duration comes from a sub-action; a numeric JSON duration,
                // such as 3.0 parsed as 3, survives Start and skips straight to validation.
                if (duration == null)
                {
                    ai.Invoke(getDuration);
                    return;
                }
            }
            else if (duration == null)
            {
                // The duration sub-action must return a boxed int.
                duration = (int)result;
            }

            if (!running)
            {
                // Every problem is appended to the message, so a missing target and attacker log
                // "CreateStatusEffect called with NULL target NULL attacker" before returning
                // false.
                string errors = string.Empty;
                if (target == null)
                {
                    errors += " NULL target";
                }
                if (attacker == null)
                {
                    errors += " NULL attacker";
                }
                if (effectJSON == null)
                {
                    errors += " NULL JSON";
                }
                if (duration == null)
                {
                    errors += " invalid duration";
                }
                if (!string.IsNullOrEmpty(errors))
                {
                    log.Error(string.Format("CreateStatusEffect called with{0}", errors));
                    ai.Return(false);
                    return;
                }
                Region location = target.CurrentLocation;
                // An empty result is allowed: the first ProcessNextTarget call then returns true
                // without creating any effect.
                for (int i = 0; i < location.occupyingGolems.Length; ++i)
                {
                    Golem golem = location.occupyingGolems[i];
                    if (golem == null || target == golem || attacker == golem || !GolemUtils.CheckAffiliation(affiliationType, attacker, golem))
                    {
                        continue;
                    }
                    targets.Add(golem);
                }
                running = true;
                ProcessNextTarget(ai);
            }
            else
            {
                ProcessNextTarget(ai);
            }
        }

        /// <summary>
        /// Takes the next golem off the front of the list and invokes a new StatusEffect for it.
        /// When that effect returns, Continue calls back here, so three targets give three effects
        /// and the fourth call returns true.
        /// </summary>
        private void ProcessNextTarget(ActionInvocation ai)
        {
            if (targets.Count == 0)
            {
                targets = null;
                ai.Return(true);
                return;
            }
            ICombatParticipant currentTarget = targets[0];
            targets.RemoveAt(0);

            // The lookup is repeated for each golem, so the TriggeringAbility fallback is logged
            // once per golem that uses it.
            Ability sourceAbility = ActionInvocationHelperMethods.GetParentAbility(ai);
            if (sourceAbility == null)
            {
                sourceAbility = GameModelAccessors.TriggeringAbility;
                log.Debug(string.Format("Could not determine source ability, using TriggeringAbility {0}", sourceAbility.Name));
            }
            // Each golem gets a separate StatusEffect with the shared duration and JSON, set to
            // its OnCreate event before it is invoked.
            StatusEffect statusEffect = new StatusEffect(sourceAbility);
            statusEffect.InitalizeWithJSON(currentTarget, (int)duration, effectJSON);
            statusEffect.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnCreate, null);
            statusEffect.Floatie = Floatie;
            ai.Invoke(statusEffect);
        }
    }
}
