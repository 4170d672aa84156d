/*
 * Sends OnDestroy to status effects that an ability placed through a particular source status
 * effect and that involve a given owner. It also removes that ability's prefix and suffix actions
 * from the owner. Continue fetches the owner, the ability and the source effect in that order, one
 * invoked action per call, and builds the filtered list once. Process then destroys the effects
 * one by one, each completion returning through Continue.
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
		Note = "Removes all status effects that were placed by the source status effect",
		Category = "Verb"
	)]
	public class RemoveStatusEffectsFromStatusEffectSource : Action
	{
		private ICombatParticipant owner = null;
		private Action getOwner = null;
		private Ability source = null;
		/// <summary>
		/// Needed because the ability may legitimately be null, so a null source cannot show
		/// whether it was already fetched.
		/// </summary>
		private bool sourceResolved = false;
		private Action getSource = null;
		private StatusEffect seSource = null;
		private Action getSESource = null;
		private List<StatusEffect> effects = new List<StatusEffect>();
		private int index = 0;
		
		#region Constructors
		
		public RemoveStatusEffectsFromStatusEffectSource ()
		{
		}
		public RemoveStatusEffectsFromStatusEffectSource (string name)
			: base (name)
		{
		}
		public RemoveStatusEffectsFromStatusEffectSource (ICombatParticipant owner, Ability source, StatusEffect seSource)
		{
			SetValues(owner, source, seSource);
		}
		public RemoveStatusEffectsFromStatusEffectSource (string name, ICombatParticipant owner, Ability source, StatusEffect seSource)
			: base (name)
		{
			SetValues(owner, source, seSource);
		}

		public void RemoveStatusEffectsFromStatusEffectSourceParamData(ICombatParticipant owner, Ability source, StatusEffect seSource) {}

		public override System.Type ResultType
		{
			get { return typeof(void); }
		}
		
		private void SetValues(ICombatParticipant owner, Ability source, StatusEffect seSource)
		{
			getOwner = new ObjectValue (owner);
			getSource = new ObjectValue (source);
			getSESource = new ObjectValue (seSource);

		}
		
		#endregion
		
		#region Methods
		
		public override void FromJSON (ActionEnvironment environment, Hashtable json)
		{
			ConditionalDescriptionFromJSON(environment, json);

			json = (Hashtable)json["params"];
			getOwner = environment.CreateActionFromJson((Hashtable)json["owner"]);
			getSource = environment.CreateActionFromJson((Hashtable)json["source"]);
			getSESource = environment.CreateActionFromJson((Hashtable)json["seSource"]);
		}

		public override void Start(ActionInvocation ai)
		{
			owner = null;
			source = null;
			sourceResolved = false;
			seSource = null;
			effects.Clear();
			index = 0;
			ai.Invoke(getOwner);
		}
		
		public override void Continue(ActionInvocation ai, object result)
		{
			if (owner == null)
			{
				owner = result as ICombatParticipant;
				// Without an owner, the action returns true before fetching the other two values.
				if (owner == null)
				{
					ai.Return(true);
					return;
				}
				ai.Invoke(getSource);
				return;
			}
			if (!sourceResolved)
			{
				sourceResolved = true;
				source = result as Ability;
				ai.Invoke(getSESource);
				return;
			}
			// Reached with the third result; later calls find seSource set and skip this.
			if (seSource == null) {
				seSource = result as StatusEffect;
			}
			
			if(effects.Count == 0)
			{
	            effects = owner.Army.CopyCreatedStatusEffectsForSource(source);
	            // Created effects stay only if both their source effect and their creator match;
	            // backward iteration keeps indices valid during RemoveAt.
	            for (int i = effects.Count - 1; i >= 0; --i)
	            {
	                if (effects[i].StatusEffectSource != seSource ||
	                    effects[i].Creator != owner)
	                    effects.RemoveAt(i);
	            }

	            // createdCount separates the created effects from the appended ones, so the second
	            // filter, which matches the source effect and the target, only looks at the
	            // appended part.
	            int createdCount = effects.Count;
	            effects.AddRange(owner.Army.CopyStatusEffectsForSource(source));
	            for (int i = effects.Count - 1; i >= createdCount; --i)
	            {
		            if (effects[i].StatusEffectSource != seSource ||
		                effects[i].Target != owner)
		                effects.RemoveAt(i);
	            }

	            AbstractActor aa = owner as AbstractActor;
	            // Prefix and suffix actions are removed by ability, not by source effect, so all
	            // of this ability's ones go.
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
			
			// Reached once every collected effect has been destroyed, or at once when none
			// matched.
			ai.Return(true);
		}
		
		#endregion
	}
}
