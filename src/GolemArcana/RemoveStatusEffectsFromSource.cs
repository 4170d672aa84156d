/*
 * Sends OnDestroy to every status effect that a given ability placed and that involves a given
 * owner. It also detaches that ability's prefix and suffix actions from the owner. Start invokes
 * the owner action, and Continue then invokes the source action. The following call builds the
 * list once. Process destroys the effects one at a time, each completion returning through
 * Continue.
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
	[ActionCapture (
		Note = "Removes all status effects that were placed by the source ability",
		Category = "Verb"
	)]
	[ActionExposed]
	public class RemoveStatusEffectsFromSource : Action
	{
		private ICombatParticipant owner = null;
		private Action getOwner = null;
		private Ability source = null;
		private Action getSource = null;
		private List<StatusEffect> effects = new List<StatusEffect>();
		private int index = 0;
		
		#region Constructors
		
		public RemoveStatusEffectsFromSource ()
		{
		}
		public RemoveStatusEffectsFromSource (string name)
			: base (name)
		{
		}
		public RemoveStatusEffectsFromSource (ICombatParticipant owner, Ability source)
		{
			SetValues(owner, source);
		}
		public RemoveStatusEffectsFromSource (string name, ICombatParticipant owner, Ability source)
			: base (name)
		{
			SetValues(owner, source);
		}

		public void RemoveStatusEffectsFromSourceParamData(ICombatParticipant owner, Ability source) {}

		public override System.Type ResultType
		{
			get { return typeof(void); }
		}
		
		private void SetValues(ICombatParticipant owner, Ability source)
		{
			getOwner = new ObjectValue (owner);
			getSource = new ObjectValue (source);
		}
		
		#endregion
		
		#region Methods
		
		public override void FromJSON (ActionEnvironment environment, Hashtable json)
		{
			ConditionalDescriptionFromJSON(environment, json);

			json = (Hashtable)json["params"];
			getOwner = environment.CreateActionFromJson((Hashtable)json["owner"]);
			getSource = environment.CreateActionFromJson((Hashtable)json["source"]);
		}

		public override void Start(ActionInvocation ai)
		{
			owner = null;
			source = null;
			effects.Clear();
			index = 0;
			ai.Invoke(getOwner);
		}
		
		public override void Continue(ActionInvocation ai, object result)
		{
			if (owner == null)
			{
				owner = result as ICombatParticipant;
				// Without an owner, the source is never fetched and the action returns true.
				if (owner == null)
				{
					ai.Return(true);
					return;
				}
				ai.Invoke(getSource);
				return;
			}
			if (source == null)
			{
				// A null or non-Ability result leaves source null, and the lookups below run with
				// null.
				source = result as Ability;
			}
			
			if(effects.Count == 0)
			{
                effects = owner.Army.CopyCreatedStatusEffectsForSource(source);
                // Of the effects created for this source, only those whose creator is the owner
                // stay; walking backwards keeps indices valid during RemoveAt.
                for (int i = effects.Count - 1; i >= 0; --i)
                {
                    if (effects[i].Creator != owner)
                        effects.RemoveAt(i);
                }

                // createdCount marks where the appended list starts, so the second filter, which
                // keeps effects targeting the owner, leaves the created ones alone. Example: 2
                // created effects kept, plus 3 appended of which one targets the owner, gives 3.
                int createdCount = effects.Count;
                effects.AddRange(owner.Army.CopyStatusEffectsForSource(source));
                for (int i = effects.Count - 1; i >= createdCount; --i)
                {
                    if (effects[i].Target != owner)
                        effects.RemoveAt(i);
                }

                AbstractActor aa = owner as AbstractActor;
                // Only actors carry prefix and suffix actions; other participants skip this.
                if (aa != null)
                    aa.RemovePrefixSuffixActionsSource(source);
			}
			
			Process(ai);
		}
		
		private void Process(ActionInvocation ai)
		{
			
			if (index < effects.Count)
			{
				ai.Invoke(effects[index++].SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnDestroy, null));
				return;
			}
			
			ai.Return(true);
		}
		
		#endregion
	}
}
