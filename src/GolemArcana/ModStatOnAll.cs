/*
 * Applies every stat in statNames to every participant in an array, using ModStat for parsing and
 * for creating each Modification. A getter read from the targets key replaces the single-target
 * getter. Continue fetches duration and then value before CreateNext steps through the
 * participants.
 */
using System;
using System.Collections;
using UnityEngine;
using ActionEngine;
using Action = ActionEngine.Action;

namespace GolemArcana
{
	[System.Serializable]
	[ActionCapture(
		 Note = "Modify a set of stats via a custom status effect.",
		 Category = "Verb"
		)]
	[ActionExposed]
	public class ModStatOnAll : ModStat
	{
		/// <summary>
		/// Holds the targets getter's result; index marks the participant now being modified.
		/// </summary>
		private ICombatParticipant[] targets;
		private int index;
		
		public ModStatOnAll()
		{
		}

		public void ModStatOnAllParamData(ICombatParticipant[] targets, Operation operation, int amount, String statName, int duration, StatusEffectType type)
		{
		}

		public override void FromJSON (ActionEnvironment environment, Hashtable json)
		{
			base.FromJSON(environment, json);
			json = (Hashtable) json["params"];
			// Replaces any getter the base class built from a target key.
			getTarget = environment.CreateActionFromJson((Hashtable) json["targets"]);
			name = "ModStatOnAll: " + statName + " " + operation.ToString();
		}

		public override void Start (ActionInvocation ai)
		{
			targets = null;
			nextAction = null;
			index = 0;
			base.Start(ai);
		}

		public override void Continue (ActionInvocation ai, object result)
		{
			nextAction = null;
			if ( targets == null )
			{
				targets = result as ICombatParticipant[];
				if (getDuration != null)
				{
					nextAction = getDuration;
				}
				else if (getValue != null)
				{
					nextAction = getValue;
				}
			}
			else if ( !duration.HasValue )
			{
				duration = (int)result;
				if (getValue != null)
				{
					nextAction = getValue;
				}
			}
			else if ( !value.HasValue )
			{
				// As in the base class, a null value result is replaced with 0 here.
				value = result == null ? 0 : (int)result;
			}

			if ( nextAction != null )
			{
				ai.Invoke(nextAction);
			}
			else
			{
				Modification modification = CreateNext(ai);
				if (modification != null)
				{
					ShowFloaties(modification);
					ai.Invoke(modification);
				}
				else
				{
					ai.Return(true);
				}
			}
		}

		private Modification CreateNext(ActionInvocation ai)
		{
			if ( index >= targets.Length )
			{
				return null;
			}
			target = targets[index];
			Modification modification = ProcessNextStat(ai, targets[index]);
			// statNameIndex is reset so every participant gets every stat. With stats [a, b] and
			// two targets the order is t0 a, t0 b, t1 a, t1 b, and then null ends the action.
			// Targets whose Create returns null are passed over.
			while (modification == null && index < targets.Length)
			{
				index++;
				statNameIndex = 0;
				if (index < targets.Length)
				{
					target = targets[index];
					modification = ProcessNextStat(ai, targets[index]);
				}
			}
			return modification;
		}
	}
}
