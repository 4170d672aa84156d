/*
 * Sets an AP, HP or mana cost-bonus stat on each ability in a list for a duration, using ModStat
 * to create each Modification. FromJSON replaces the base parsing entirely. It reads the abilities
 * getter, cost type, value and duration, fixes the operation to Set and maps the cost type to one
 * stat name. Continue accepts a single ability or an array, fetches duration and then value, and
 * CreateNext makes one modification per ability.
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
		 Note = "Sets the cost bonus by type on all provided abilities",
		 Category = "Verb"
		)]
	[ActionExposed]
	public class ModifyCostMods : ModStat
	{
		private Ability[] abilities;
		private int index;
		private CostType costType;

		public ModifyCostMods()
		{
		}

		public void ModifyCostModsParamData(Ability[] abilities, int value, int duration, CostType type)
		{
		}
		public override void FromJSON (ActionEnvironment environment, Hashtable json)
		{
			// The base FromJSON is not called, so agesOnTurn, valueIsDynamic and effectType keep
			// their field defaults.
			json = (Hashtable) json["params"];
			getTarget = environment.CreateActionFromJson((Hashtable) json["abilities"]);
			String costTypeName = (string)json["type"];
			costType = (CostType) Enum.Parse(typeof(CostType), costTypeName);

			object valueJson = json["value"];
			if (valueJson.GetType() == typeof(double))
			{
				value = (int)(double)valueJson;
			}
			else
			{
				getValue = environment.CreateActionFromJson((Hashtable)valueJson);
			}
			
			object durationJson = json["duration"];
			if (durationJson.GetType() == typeof(double))
			{
				duration = (int)(double)durationJson;
			}
			else
			{
				getDuration = environment.CreateActionFromJson((Hashtable)durationJson);
			}
			
			operation = Operation.Operation_Set;
			// Each cost type maps to a single stat name, so statNames holds one entry.
			switch (costType)
			{
				case CostType.CostType_AP: statName = "APCostBonus"; break;
				case CostType.CostType_HP: statName = "HPCostBonus"; break;
				case CostType.CostType_Mana: statName = "ManaCostBonus"; break;
			}
			statNames = statName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			name = "ModifyCostMods " + costType.ToString() + " " + getTarget.Name;
		}

		public override void Start (ActionInvocation ai)
		{
			abilities = null;
			nextAction = null;
			index = 0;
			base.Start(ai);
		}
		
		public override void Continue (ActionInvocation ai, object result)
		{
			nextAction = null;
			if ( abilities == null )
			{
				// A single ability is wrapped in an array so CreateNext handles both cases the
				// same way.
				if (result is Ability)
					abilities = new Ability[] { (Ability)result };
				else
					abilities = (Ability[]) result;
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
				// The unboxing cast expects the value getter to return an int.
				value = (int)result;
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
			if ( index >= abilities.Length )
			{
				return null;
			}
			target = abilities[index];
			Modification modification = ProcessNextStat(ai, abilities[index]);
			// With one stat per ability, the second call for an ability returns null, so index
			// advances and the next ability's modification is made. For example, abilities [x, y]
			// give x, then y, then null.
			if (modification == null)
			{
				index++;
				statNameIndex = 0;
				if (index < abilities.Length)
				{
					target = abilities[index];
					modification = ProcessNextStat(ai, abilities[index]);
				}
			}
			return modification;
		}
	}
}
