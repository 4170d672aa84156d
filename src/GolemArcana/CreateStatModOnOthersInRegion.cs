/*
 * Applies the stat modifications described by a nested JSON block to every other golem in the
 * initial target's region, except the attacker and any golem that fails the affiliation check.
 * Continue works as a state machine that takes one sub-action result per call: first the initial
 * target, then the attacker, then any computed duration and value. Once those values are in, it
 * builds the target list and sets running. After that, each Continue is the return of one invoked
 * modification, and ProcessNextTarget walks the golems in order with one modification per stat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ActionEngine;

namespace GolemArcana
{
    /// <summary>
    /// Action to create a StatMod from the StatMod list in GolemCreator on all Other Golems in a given Location.
    /// </summary>
    [Serializable]
    [ActionEngine.ActionExposed]
    [ActionEngine.ActionCapture(Note = "Create a StatMod from the StatMod list in GolemCreator on all Other Golems in a given Location.", Category = "Verb")]
    public class CreateStatModOnOthersInRegion : CreateStatMod
    {
        /// <summary>
        /// Stays false until the target list is built; from then on every Continue call goes
        /// straight to ProcessNextTarget.
        /// </summary>
        bool running;
        
        ActionEngine.Action getAttacker;
        ICombatParticipant attacker;
        AbilityTargetAffiliationType affiliationType;
        List<ICombatParticipant> targets;
        /// <summary>
        /// Golem whose stats are still being modified; null tells ProcessNextTarget to take a new
        /// golem from the front of targets.
        /// </summary>
        ICombatParticipant currentTarget;
        /// <summary>
        /// These flags, not null checks, mark which result has arrived, because a getter may return
        /// null; that null must still count as fetched and be caught before the region scan.
        /// </summary>
        bool targetFetched;
        bool attackerFetched;
        

        public CreateStatModOnOthersInRegion()
        {
        }

        /// <summary>
        /// Has no body; its parameters mirror the keys FromJSON reads under "params":
        /// initialTarget, activeAttacker, affiliationType, json and duration.
        /// </summary>
        public void CreateStatModOnOthersInRegionParamData(ICombatParticipant initialTarget, ICombatParticipant activeAttacker, AbilityTargetAffiliationType affiliationType, Hashtable json, int duration)
        {
        }

        public override void FromJSON(ActionEngine.ActionEnvironment environment, Hashtable json)
        {
            // The outer fields come from the "params" object, and json is then narrowed again to
            // its nested "json" object, which holds the stat-mod details read by the inherited
            // parsers.
            json = (Hashtable)json["params"];
            getTarget = environment.CreateActionFromJson((Hashtable)json["initialTarget"]);
            GetDuration(environment, json);
            getAttacker = environment.CreateActionFromJson((Hashtable)json["activeAttacker"]);
            getAttacker.Name = "CreateStatusEffectOnOthersInRegion.GetActiveAttacker";
            affiliationType = (AbilityTargetAffiliationType)Enum.Parse(typeof(AbilityTargetAffiliationType), (string)json["affiliationType"]);
            json = (Hashtable)json["json"];
            GetDescription(json);
            ConditionalDescriptionFromJSON(environment, json);
            GetStatModInfo(environment, json);
            GetType(json);
            GetStatNames(json);
            GetOperation(json);
            GetAmount(environment, json);
            GetValueIsDynamic(json);
            GetAgesOnTurn(json);
        }

        /// <summary>
        /// Start this instance of the action.
        /// </summary>
        /// <param name="ai">the ActionInvocation.</param>
        public override void Start(ActionEngine.ActionInvocation ai)
        {
            // Clears all per-run state so the same instance can be started again with a fresh
            // target list.
            running = false;
            currentTarget = null;
            attacker = null;
            targetFetched = false;
            attackerFetched = false;
            targets = new List<ICombatParticipant>();
            
            base.Start(ai);
        }

        /// <summary>
        /// Invoked when a sub action completes.
        /// </summary>
        /// <param name="ai">the ActionInvocation.</param>
        /// <param name="result">the result of the completed action</param>
        override public void Continue(ActionEngine.ActionInvocation ai, object result) 
        {
            nextAction = null;
            // Each branch fills one value in order: target, attacker, duration, then value.
            if (!targetFetched)
            {
                targetFetched = true;
                target = result as ICombatParticipant;
                nextAction = getAttacker;
            }
            else if (!attackerFetched)
            {
                attackerFetched = true;
                attacker = result as ICombatParticipant;
                if (getDuration != null)
                {
                    nextAction = getDuration;
                }
                else if (getValue != null)
                {
                    nextAction = getValue;
                }
            }
            else if (duration == null)
            {
                duration = (int)result;
                if (getValue != null)
                {
                    nextAction = getValue;
                }
            }
            else if (value == null)
            {
                // The value sub-action must return a boxed int, which is widened to float (3
                // becomes 3.0f); a null result counts as 0.
                if (result != null)
                {
                    value = (float)(int)result;
                }
                else
                {
                    value = 0.0f;
                }
            }

            if (nextAction != null)
            {
                ai.Invoke(nextAction);
            }
            else if (!running)
            {
                // A missing participant ends the action with false before any golem is touched.
                if (target == null || attacker == null)
                {
                    log.Error("CreateStatModOnOthersInRegion called with a NULL target or attacker");
                    ai.Return(false);
                    return;
                }
                Region location = target.CurrentLocation;
                // If every golem is skipped, the first ProcessNextTarget call finds an empty list
                // and returns true.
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
        /// For each golem, ResetStatNameIndex restarts the stat walk, and ProcessNextStat yields
        /// one Modification per call until it returns null, which moves on to the next golem. For
        /// example, two targets with two stat names invoke four modifications. After the fourth
        /// returns, the null from ProcessNextStat leads to the empty-list check and Return(true).
        /// </summary>
        private void ProcessNextTarget(ActionInvocation ai)
        {
            if (currentTarget == null)
            {
                if (targets.Count == 0)
                {
                    targets = null;
                    ai.Return(true);
                    return;
                }
                ResetStatNameIndex();
                currentTarget = targets[0];
                targets.RemoveAt(0);
            }
            // Each invoked modification comes back through Continue, which re-enters here with
            // currentTarget unchanged.
            Modification newMod = ProcessNextStat(ai, currentTarget);
            if (newMod != null)
            {
                ShowFloaties(newMod);
                ai.Invoke(newMod);
            }
            else
            {
                currentTarget = null;
                ProcessNextTarget(ai);
            }
        }
    }
}
