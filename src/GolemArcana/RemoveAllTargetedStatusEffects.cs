/*
 * Sends the OnDestroy event to each status effect that the target's model lists as targeting it,
 * one at a time. Start invokes the target action, and its result reaches Continue. Continue
 * fetches the effect list once and calls Process. Each destroy action's completion comes back
 * through Continue to run the next one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ActionEngine;
using UnityEngine;
using Action = ActionEngine.Action;

namespace GolemArcana
{
	[Serializable]
	[ActionExposed]
	[ActionCapture (
		Note = "Removes ALL status effects that directly target this Golem, beneficial or detrimental",
		Category = "Verb"
	)]
	public class RemoveAllTargetedStatusEffects : Action
	{
		private ICombatParticipant target = null;
		private Action getTarget = null;
		private List<StatusEffect> effects = new List<StatusEffect>();
		private int index = 0;

		public RemoveAllTargetedStatusEffects ()
		{
		}

		public void RemoveAllTargetedStatusEffectsParamData(ICombatParticipant target) {}

		public override System.Type ResultType
		{
			get { return typeof(void); }
		}

		public override void FromJSON (ActionEnvironment environment, Hashtable json)
		{
			ConditionalDescriptionFromJSON(environment, json);

			json = (Hashtable)json["params"];
			getTarget = environment.CreateActionFromJson ((Hashtable)json["target"]);
		}

		public override void Start(ActionInvocation ai)
		{
			target = null;
			effects.Clear();
			index = 0;

			ai.Invoke(getTarget);
		}

		public override void Continue(ActionInvocation ai, object result)
		{
			if (target == null)
			{
				target = result as ICombatParticipant;
			}
			// The list is fetched only while it is empty, so later returns keep the snapshot taken
			// on the first call.
			if (effects.Count == 0)
			{
				effects = target.ActiveModel.CopyAllTargetedStatusEffects (target, false);
			}
			Process (ai);
		}

		private void Process(ActionInvocation ai)
		{
			if (index < effects.Count)
			{
				ai.Invoke (
					effects[index++].SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnDestroy, null)
				);
				return;
			}

			// Reached once every effect has been destroyed, or at once when none were found.
			ai.Return(true);
		}
	}
}
