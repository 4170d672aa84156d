/*
 * Reports whether a blessing or curse ability is in effect: it scans the status effects its owner
 * created in the world army and returns true when one has this ability as its source. Other
 * ability types, or no active model, give false.
 */
using UnityEngine;
using System.Collections.Generic;


namespace GolemArcana
{
    public static class AbilityHelper
    {
        public static bool UseAlternateCost(this Ability ability)
        {

            if (ability.type == AbilityType.AbilityType_Blessing || ability.type == AbilityType.AbilityType_Curse)
            {
                if (ability.ActiveModel != null)
                {
                    List<StatusEffect> effects = ability.ActiveModel.WorldArmy.CopyStatusEffectsCreatedBy(ability.Owner);

                    for (int i = 0; i < effects.Count; i++)
                    {
                        StatusEffect effect = effects[i];

                        // The object casts force a reference comparison, so only this exact
                        // ability instance matches, even if equality is overloaded.
                        if ((object)effect.Source == (object)ability)
                        {
                            return true;
                        }
                    }
                }

               
            }

            return false;
        }
    }
}
