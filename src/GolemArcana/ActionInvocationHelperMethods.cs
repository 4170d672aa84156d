using System;
using System.Linq;
using UnityEngine;
using ActionEngine;

namespace GolemArcana {
internal static class ActionInvocationHelperMethods {
    /// <summary>
    /// Used to determine the closest parent ability that triggered the action.
    /// Takes into account prefix/suffix behavior.
    /// </summary>
    /// <param name="ai">The action ai to get the ability from</param>
    /// <returns>The ability for this action instance, or null</returns>
    public static Ability GetParentAbility(this ActionInvocation ai) {
        Ability source = null;
        StatusEffect sourceStatusEffect = null;
        // Each call returns the stack position of the most recent action of that kind, or -1 if
        // none.
        int aSource = ai.GetMosRecentAction<Ability>(out source);
        int seSource = ai.GetMosRecentAction<StatusEffect>(out sourceStatusEffect);

        if (aSource == -1 && seSource == -1) {
            return null;
        } else if (seSource > aSource) {
            source = sourceStatusEffect.Source; //follow StatusEffect's inferred behavior as if if it was the lowest in the stack
        }

        // If only one of the two searches found something, source still holds a non-null value
        // here.
        AbstractActor casterActor = source.Owner as AbstractActor;
        if (casterActor != null) {
            //add a check to jump behavior with a cast to get the actor and check out possible active actions
            if (source.ChildCount > 0 && source.CurrentChild < source.ChildCount) {
                ActionEngine.Action ability = source.GetChild(source.CurrentChild);
                if (ability != null) {
                    AbstractActor.PrefixSuffixAction[] prefixActions = casterActor.CurrentPrefixActions;

                    // The loop keeps scanning, so when several entries match the same action, the
                    // last match wins; suffix matches then override prefix ones.
                    for (int i = 0; i < prefixActions.Length; i++) {
                        if (prefixActions[i].action == ability) {
                            source = prefixActions[i].source;
                        }
                    }
                    AbstractActor.PrefixSuffixAction[] suffixActions = casterActor.CurrentSuffixActions;
                    for (int i = 0; i < suffixActions.Length; i++) {
                        if (suffixActions[i].action == ability) {
                            source = suffixActions[i].source;
                        }
                    }
                }
            }
        }

        return source;
    }
}
}
