/*
 * Sends the OnDestroy event to a single status effect and then ends. The effect comes from
 * getSource: either a fixed value wrapped by a constructor or an action read from JSON. Start
 * invokes it and Continue receives it. The done flag marks the next Continue as the destroy
 * action's completion.
 */
using System;
using System.Collections;
using ActionEngine;
using UnityEngine;
using Action = ActionEngine.Action;

namespace GolemArcana
{
	[Serializable]
	[ActionExposed]
	[ActionCapture(
		Note = "Removes the status effect",
		Category = "Verb"
	)]
	public class RemoveStatusEffect : Action
	{
		private Action getSource = null;
		private StatusEffect source = null;
		/// <summary>
		/// Set just before the destroy event is invoked, so the following Continue returns instead
		/// of processing again.
		/// </summary>
		private bool done = false;
		
		#region Constructors
		
		public RemoveStatusEffect ()
		{
		}
		public RemoveStatusEffect (string name)
			: base (name)
		{
		}
		public RemoveStatusEffect (StatusEffect source)
		{
			SetValues(source);
		}
		public RemoveStatusEffect (string name, StatusEffect source)
			: base (name)
		{
			SetValues(source);
		}

		public void RemoveStatusEffectParamData(StatusEffect source) {}

		public override System.Type ResultType
		{
			get { return typeof(void); }
		}

		private void SetValues(StatusEffect source)
		{
			getSource = new ObjectValue (source);
		}
		
		#endregion
		
		#region Methods
		
		public override void FromJSON (ActionEnvironment environment, Hashtable json)
		{
			ConditionalDescriptionFromJSON(environment, json);

			json = (Hashtable)json["params"];
			getSource = environment.CreateActionFromJson ((Hashtable)json["source"]);
		}

		public override void Start(ActionInvocation ai)
		{
			source = null;
			done = false;
			ai.Invoke(getSource);
		}
		
		public override void Continue(ActionInvocation ai, object result)
		{
			if(done)
			{
				ai.Return(true);
				return;
			}

			if (source == null)
			{
				source = result as StatusEffect;
			}
			Process(ai);
		}
		
		private void Process(ActionInvocation ai)
		{
			
			// A result that is not a StatusEffect leaves source null, and the action returns true
			// without destroying anything.
			if (source != null)
			{
				done = true;
				ai.Invoke(source.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnDestroy, null));

				return;
			}

			ai.Return(true);
		}
		
		#endregion
	}
}
