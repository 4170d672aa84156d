/*
 * Reads a stat modification definition from JSON and builds Modification objects from it. Target
 * and duration come from the outer params table; stat names, operation, amount, aging,
 * description, an optional type and optional condition children come from a nested "json" table.
 * The base ModStat does the creation, and the Create override then adds this class's extra data.
 * The type override, the child conditions and the conditional description are applied to every
 * modification created.
 */
using System;
using System.Collections;
using UnityEngine;
using ActionEngine;

namespace GolemArcana
{
    [Serializable]
    [ActionCapture(Note = "Create a StatMod from the StatMod list in GolemCreator.", Category = "Verb")]
    [ActionExposed]
    public class CreateStatMod : ModStat
    {
        /// <summary>
        /// Null when the JSON has no "type". A Generic type is treated the same as null in Create.
        /// </summary>
        private StatusEffectType? type;

        public CreateStatMod() {
        }


        public void CreateStatModParamData(ICombatParticipant target, Hashtable json, int duration) {
            
        }

        public override void FromJSON(ActionEnvironment environment, Hashtable json) {
            json = ((Hashtable)json["params"]);
            GetTarget(environment, json);
            GetDuration(environment, json);            

            json = ((Hashtable)json["json"]);

            // we need to %replace in any ActionNode's description field
            ConditionalDescriptionFromJSON(environment, json);
            GetStatModInfo(environment, json);
            
            GetStatNames(json);
            GetOperation(json);
            GetAmount(environment, json);
            GetValueIsDynamic(json);
            GetAgesOnTurn(json);
            GetDescription(json);
            GetType(json);
        }

        protected void GetType(Hashtable json) {
            if (json.ContainsKey("type")) {
                // Enum.Parse throws on a name that does not match a StatusEffectType member.
                type = (StatusEffectType)Enum.Parse(typeof(StatusEffectType), (string)json["type"]);
            }
            else {                
                type = null;
            }
        }

        /// <summary>
        /// A missing name falls back to a placeholder. Condition entries become children of this
        /// action and are later attached to each modification it creates.
        /// </summary>
        protected void GetStatModInfo(ActionEnvironment environment, Hashtable json) {
            //Create our status effect name
            if (json.ContainsKey("name")) {
                name = (string)json["name"];
            }
            else {
                name = "UNNAMED StatMod";
            }

            if(json.ContainsKey("conditions")) {
                AddChildren(environment.CreateActionsFromJson((ArrayList)json["conditions"]));
            }
        }

        protected override Modification Create(ActionInvocation ai, ICombatParticipant target, Operation operation, float amount, string statName, int duration, StatusEffectAges agesOnTurn, string description) {

            Modification mod = base.Create(ai, target, operation, amount, statName, duration, agesOnTurn, description);

            // The type is overridden only for a non-Generic value, so mods keep their default type
            // otherwise.
            if(type.HasValue && type.Value != StatusEffectType.StatusEffectType_Generic) {
                mod.OverrideStatusEffectType(type.Value);
            }

            if(children != null) {
                mod.AddChildren(children);

            }
            if(conditionalDescription != null) {
                mod.SetConditionalDescription(conditionalDescription);
            }

            return mod;
        }
    }
}
