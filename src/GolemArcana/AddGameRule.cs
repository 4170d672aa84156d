/*
 * Builds stat modifications aimed at the game-model participant rather than at a figure, so each
 * mod applies across the whole game. FromJSON reads the duration from the outer params table and
 * everything else from a nested "json" table. Start and Continue form a small state machine: they
 * evaluate the duration action, then the value action, and then apply each stat in turn through
 * ProcessNextStat, showing floaties for each, until no stat remains.
 */
using System.Collections;
using UnityEngine;
using ActionEngine;
using System;

namespace GolemArcana
{
    [System.Serializable]
    [ActionCapture(Note = "Create a new top level stat mod that acts as a game rule", Category = "Verb")]
    [ActionExposed]
    public class AddGameRule : CreateStatMod
    {
            
        public AddGameRule() {
            
        }
                
        public void AddGameRuleParamData(Hashtable json, int duration) {           
        }

        public override Type ResultType {
            get {
                return typeof(void);
            }
        }        

        /// <summary>
        /// Expects "params" to hold a nested "json" table. No target is read here because Start
        /// always sets it.
        /// </summary>
        public override void FromJSON(ActionEnvironment environment, Hashtable json) {
            json = ((Hashtable)json["params"]);            

            GetDuration(environment, json);            
            
            json = ((Hashtable)json["json"]);

            // we need to %replace in any ActionNode's description field
            ConditionalDescriptionFromJSON(environment, json);
            GetStatNames(json);
            GetOperation(json);
            GetDescription(json);
            GetValueIsDynamic(json);
            GetAmount(environment, json);
            GetStatModInfo(environment, json);
        }


        #region implemented abstract members of Action
        /// <summary>
        /// Start resets the stat index, so a rerun begins again at the first stat name.
        /// </summary>
        public override void Start(ActionInvocation ai) {
            statNameIndex = 0;
            
            // Only values that come from an action are cleared to null. A null value or duration
            // is how Continue tells which pending result it is receiving.
            if (getValue != null) {
                value = null;
            }
            if (getDuration != null) {
                duration = null;
            }

            // The game-model participant is always the target, whatever the JSON says.
            target = GameModelAccessors.Model.participant;
            if(getDuration != null) {
                ai.Invoke(getDuration);
            }
            else if(getValue != null) {
                ai.Invoke(getValue);
            }
            else {
                Modification mod = ProcessNextStat(ai, target);
                if (mod != null) {
                    ShowFloaties(mod);
                    ai.Invoke(mod);
                    return;
                }
                ai.Return(true);
            }
        }

        /// <summary>
        /// When duration is still null, the result is taken as the duration and getValue is queued
        /// if there is one. Otherwise, while value is null, the result fills value. After that,
        /// each call applies the next stat.
        /// </summary>
        public override void Continue(ActionInvocation ai, object result) {
            nextAction = null;
            if(duration == null) {
                // The cast expects the duration action to return an int.
                duration = (int)result;
                if(getValue != null) {
                    nextAction = getValue;
                }
            }
            else if(value == null) {
                // A missing value is logged and treated as 0 instead of aborting the rule.
                if(result != null) {
                    value = (int)result;
                }
                else {
                    log.Warn("GameRule " + Name + " had no value for the statmod value, setting to 0");
                    value = 0;
                }
            }
            
            if(nextAction != null) {
                ai.Invoke(nextAction);
            }
            else {                
                Modification mod = ProcessNextStat(ai, target);
                if (mod != null) {
                    ShowFloaties(mod);
                    ai.Invoke(mod);
                    return;
                }
                
                // Reached once ProcessNextStat has no more stats to apply.
                ai.Return(true);
            }
        }
        #endregion
    }
}
