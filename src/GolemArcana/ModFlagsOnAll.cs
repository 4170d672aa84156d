/*
 * Applies the same status-flag modification to every participant in an array, reusing ModFlags for
 * parsing and creation. FromJSON replaces the single-target getter with one read from the targets
 * key. Continue fills in duration, flag and flag state in the same order as the base class before
 * CreateNext walks the array.
 */
using System;
using System.Collections;
using UnityEngine;
using ActionEngine;
using Action = ActionEngine.Action;

namespace GolemArcana
{
	[System.Serializable]
	[ActionExposed]
	[ActionCapture(
		 Note = "Modify the StatusFlags on a set of targets.",
		 Category = "Verb"
	)]
	public class ModFlagsOnAll : ModFlags
	{
		/// <summary>
		/// Filled from the targets getter's result; index marks the participant now being modified,
		/// and Start resets it along with targets.
		/// </summary>
		private ICombatParticipant[] targets;
		private int index;
		
		public ModFlagsOnAll()
		{
		}

		public void ModFlagsOnAllParamData(ICombatParticipant[] targets, String flagName, int isOn, int duration, StatusEffectType type)
		{
		}

		public override void FromJSON (ActionEnvironment environment, Hashtable json)
		{
			base.FromJSON(environment, json);
			json = (Hashtable) json["params"];
			// Replaces any getter that base.FromJSON built from a target key.
			getTarget = environment.CreateActionFromJson((Hashtable) json["targets"]);
			name = "ModFlagsOnAll: " + statName + " " + operation.ToString();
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
				// The first result is the whole array; the getters that follow are chained exactly
				// as in the base class.
				targets = result as ICombatParticipant[];
				if (getDuration != null)
				{
					nextAction = getDuration;
				}
				else if (getFlag != null)
				{
					nextAction = getFlag;
				}
				else if (getFlagState != null)
				{
					nextAction = getFlagState;
				}
			}
			else if ( !duration.HasValue )
			{
				duration = (int)result;

				if (getFlag != null)
				{
					nextAction = getFlag;
				}
				else if (getFlagState != null)
				{
					nextAction = getFlagState;
				}
			}
			else if ( !flag.HasValue )
			{
				flag = (int)result;
				if (getFlagState != null)
				{
					nextAction = getFlagState;
				}
			}
			else if ( !flagState.HasValue )
			{
				flagState = (int)result;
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
			// Clearing processed lets ProcessNextStat create again for the next participant, and a
			// participant whose Create returns null is skipped. Example with three targets:
			// successive calls yield targets 0, 1 and 2, then null ends the action.
			while (modification == null && index < targets.Length)
			{
				index++;
				processed = false;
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
