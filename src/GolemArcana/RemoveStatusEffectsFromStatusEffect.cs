/*
 * Sends OnDestroy to every status effect in the owner's army whose StatusEffectSource is a given
 * status effect. Start invokes the owner action, and Continue then invokes the source action. On
 * the next call, Continue gathers matching effects from the army's owned and created lists.
 * Process destroys them in turn, each completion returning through Continue.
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
		Note = "Removes all status effects that were placed by the source ability",
		Category = "Verb"
	)]
	public class RemoveStatusEffectsFromStatusEffect : Action
	{
		private ICombatParticipant owner = null;
		private Action getOwner = null;
		private StatusEffect source = null;
		private Action getSource = null;
		private List<StatusEffect> effects = new List<StatusEffect>();
		private int index = 0;
		
		#region Constructors
		
		public RemoveStatusEffectsFromStatusEffect ()
		{
		}
		public RemoveStatusEffectsFromStatusEffect (string name)
			: base (name)
		{
		}
		public RemoveStatusEffectsFromStatusEffect (ICombatParticipant owner, StatusEffect source)
		{
			SetValues(owner, source);
		}
		public RemoveStatusEffectsFromStatusEffect (string name, ICombatParticipant owner, StatusEffect source)
			: base (name)
		{
			SetValues(owner, source);
		}

		public void RemoveStatusEffectsFromStatusEffectParamData(ICombatParticipant owner, StatusEffect source) {}

		public override System.Type ResultType
		{
			get { return typeof(void); }
		}
		
		private void SetValues(ICombatParticipant owner, StatusEffect source)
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
				// A missing owner or source logs a warning and ends the action with true,
				// destroying nothing.
				if (owner == null)
				{
					log.Warn("RemoveStatusEffectsFromStatusEffect could not find an owner");
					ai.Return(true);
					return;
				}
				ai.Invoke(getSource);
				return;
			}
			if (source == null)
			{
				if (result == null)
				{
					log.Warn("RemoveStatusEffectsFromStatusEffect could not find a StatusEffect source");
					ai.Return(true);
					return;
				}

				source = result as StatusEffect;
			}
			
			// Built only while empty; if nothing matches, Process returns at once.
			if(effects.Count == 0)
			{
				for(int i = 0; i < owner.Army.OwnedStatusEffects.Count; ++i)
				{
					StatusEffect se = owner.Army.OwnedStatusEffects[i];
					// The source effect itself is excluded from the owned list, so it is not
					// destroyed here.
					if(se != source && se.StatusEffectSource == source)
					{
						effects.Add(se);
					}
				}
				
				for(int i = 0; i < owner.Army.CreatedStatusEffects.Count; ++i)
				{
					StatusEffect se = owner.Army.CreatedStatusEffects[i];
					if(se.StatusEffectSource == source)
					{
						// An effect that the army both owns and created is added only once.
						if(!effects.Contains(se))
							effects.Add(se);
					}
				}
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
