/*
 * Builds timed Modifications that change one or more named stats on a participant, from JSON
 * literals or child-action getters for the target, amount and duration. Start invokes the target
 * getter, and each Continue stores the previous result and invokes the next missing getter in the
 * order target, duration, value. Once all values are known, each Continue creates the modification
 * for the next name in statNames, shows its floaties and invokes it. When the names run out, the
 * action returns true. Create classifies the effect as buff or debuff, builds its stacking
 * category and registers it with the game model.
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
		 Note = "Modify a stat via a custom status effect.",
		 Category = "Verb"
		)]
	[ActionExposed]
	public class ModStat : Action
	{
		protected ICombatParticipant target;
		protected Action getTarget;
		protected Operation operation;
		/// <summary>
		/// Nullable so Continue can tell whether the amount is still awaited from getValue.
		/// </summary>
		protected float? value;
		protected int? duration;
		protected String statName;
		/// <summary>
		/// Built by splitting the comma-separated statName; statNameIndex points at the next entry
		/// ProcessNextStat will use.
		/// </summary>
		protected String[] statNames;
		protected int statNameIndex;
		protected StatusEffectType effectType = StatusEffectType.StatusEffectType_Generic;
		protected Action getValue;
		protected Action getDuration;
		protected Action nextAction;
		protected Ability source;
		/// <summary>
		/// Keeps its default when the JSON has no agesOnTurn key.
		/// </summary>
		protected StatusEffectAges agesOnTurn;
		/// <summary>
		/// When true, Create gives the modification the value getter.
		/// </summary>
		protected bool valueIsDynamic;

		public ModStat()
		{
		}

		public void ModStatParamData(ICombatParticipant target, Operation operation, float amount, String statName, int duration, StatusEffectType type)
		{
		}
		
		public override System.Type ResultType
		{
			get { return typeof(void); }
		}

		public int Duration
		{
			// -2 reports a duration that is not known yet.
			get { return duration.HasValue ? duration.Value : -2; }
			set { duration = value; }
		}

		public override void FromJSON (ActionEnvironment environment, Hashtable json)
		{
			// The short description comes from the outer table; the conditional description and
			// every other parameter come from params. statName must be read before the name is
			// built below.
			GetDescription(json);
			json = (Hashtable) json["params"];
			ConditionalDescriptionFromJSON(environment, json);
			GetTarget(environment, json);
			GetOperation(json);
			GetStatNames(json);
			GetAmount(environment, json);
			GetDuration(environment, json);
			GetValueIsDynamic(json);
			GetAgesOnTurn(json);
			GetType(json);
			name = "ModStat: " + statName + " " + operation.ToString();
		}

		protected void GetStatNames(Hashtable json)
		{
			statName = (string)json["statName"];
			// Example: "attack,,defense" gives two names, attack and defense.
			statNames = statName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		}

		protected void GetOperation(Hashtable json)
		{
			string operationString = (string)json["operation"];
			operation = (Operation) Enum.Parse(typeof(Operation), operationString);
		}

		protected void GetTarget(ActionEnvironment environment, Hashtable json)
		{
			Hashtable targetJson = (Hashtable) json["target"];
			if (targetJson != null)
			{
				getTarget = environment.CreateActionFromJson(targetJson);
				getTarget.Name = "ModStat.GetTarget";
			}
		}

		protected void GetAmount(ActionEnvironment environment, Hashtable json)
		{
			object amountJson = json["amount"];
			Type amountType = amountJson.GetType();
			// A numeric amount is stored as float. A string names an enum member and is stored as
			// its integer value. Anything else describes a child action.
			if (amountType == typeof(double))
			{
				value = (float)(double)amountJson;
			}
			else if (amountType == typeof(String))
			{
				String amountString = (String)amountJson;
				Type enumType = GolemEnum.GetEnumTypeByNamingConvention(amountString);
				object o = Enum.Parse(enumType, amountString);
				log.Debug(o == null ? "NULL Parse" : o.ToString());
				value = Convert.ToInt32(o);
			}
			else
			{
				getValue = environment.CreateActionFromJson((Hashtable) amountJson);
				getValue.Name = "ModStat.GetValue";
			}
		}

		protected void GetDuration(ActionEnvironment environment, Hashtable json)
		{
			object durationJson = json["duration"];
			if (durationJson.GetType() == typeof(double))
			{
				duration = (int)(double)durationJson;
			}
			else
			{
				getDuration = environment.CreateActionFromJson((Hashtable) durationJson);
				getDuration.Name = "ModStat.GetDuration";
			}
		}

		protected void GetValueIsDynamic(Hashtable json)
		{
			valueIsDynamic = false;
			if ( json.ContainsKey("isDynamic") )
			{
				// The cast expects a JSON boolean.
				valueIsDynamic = (bool)json["isDynamic"];
			}
		}
		
		protected void GetAgesOnTurn(Hashtable json)
		{
			if ( json.ContainsKey("agesOnTurn") )
			{
				agesOnTurn = (StatusEffectAges) Enum.Parse(typeof(StatusEffectAges), (string)json["agesOnTurn"]);
			}
		}
		
		protected void GetDescription(Hashtable json)
		{
			string description = null;
			if ( json.ContainsKey("shortDescription") )
			{
				description = (string)json["shortDescription"];
			}
			
			// An empty or missing shortDescription leaves the current description in place.
			if ( !String.IsNullOrEmpty(description) )
			{
				ShortDescription = description;
			}
		}

		protected void GetType(Hashtable json)
		{
			if ( json.ContainsKey("type") )
			{
				effectType = (StatusEffectType) Enum.Parse(typeof(StatusEffectType), (string)json["type"]);
			}
		}

		public override void Start (ActionInvocation ai)
		{
			// source is cleared so it reflects this run; values that come from getters are
			// cleared, while literal values stay.
			nextAction = null;
			target = null;
			source = null;
			statNameIndex = 0;
			if ( getValue != null)
			{
				value = null;
			}
			if ( getDuration != null)
			{
				duration = null;
			}
			ai.Invoke(getTarget);
		}

		protected void ResetStatNameIndex()
		{
			statNameIndex = 0;
		}

		public override void Continue (ActionInvocation ai, object result)
		{
			nextAction = null;
			// Each branch fills the first missing value in the order target, duration, value.
			if ( target == null )
			{
				target = result as ICombatParticipant;
				if ( target == null )
				{
					log.Error(Name + " got a NULL target");
					ai.Return(false);
					return;
				}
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
				// A null value result counts as 0; any other result is unboxed as an int.
				if(result != null)
				{
					value = (int)result;
				}
				else
				{
					value = 0f;
				}
			}
			
			// After each modification runs, Continue is called again with every value set, so it
			// drops straight to the next stat name.
			if ( nextAction != null )
			{
				ai.Invoke(nextAction);
			}
			else
			{
				Modification modification = ProcessNextStat(ai, target);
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

		protected Modification ProcessNextStat(ActionInvocation ai, ICombatParticipant target)
		{
			// Example with statNames [a, b]: successive calls return modifications for a and b,
			// then null.
			if (statNameIndex < statNames.Length)
			{
				String statName = statNames[statNameIndex++];
				if ( String.IsNullOrEmpty(statName) )
				{
					return null;
				}
				return Create( ai, target, operation, value.Value, statName, duration.Value, agesOnTurn, ShortDescription);
			}
			return null;
		}

		protected virtual Modification Create(ActionInvocation ai, ICombatParticipant target, Operation operation, float amount, String statName, int duration, StatusEffectAges agesOnTurn, String description)
		{
			source = ActionInvocationHelperMethods.GetParentAbility(ai);
			if (source == null)
			{
				source = GameModelAccessors.TriggeringAbility;
				log.Debug("Could not determine source ability, using TriggeringAbility " + source.Name);
			}

			log.Warn(
			   string.Format("Attempting stat mod {0} {1} {2}. For Rounds {3}. On Target {4}. From Source {5}", statName, operation.ToString(), amount, duration.ToString(), target.Name, (source == null ? "NONE" : source.Name))
			);
			
			StatTracker targetStatTracker = target.StatTracker;
			
			if (targetStatTracker == null)
			{
				log.Error(target.ToString() + " is not modifiable");
				return null;
			}

			// A Generic type is replaced by Buff or Debuff. Because effectType is a field, later
			// calls on this instance keep the type chosen first.
			if( effectType == StatusEffectType.StatusEffectType_Generic)
			{
				effectType = StatusEffectType.StatusEffectType_Buff;
				// Additive changes are debuffs only when negative, for example an amount of -3.
				if (operation == Operation.Operation_Add || operation == Operation.Operation_Invalid)
				{
					if (amount < 0)
						effectType = StatusEffectType.StatusEffectType_Debuff;
				}
				else
				{
					// For other operations, a positive amount, or setting to 0, starts as Debuff;
					// enum and bool stats then override that choice.
					if (amount > 0 || (amount == 0 && operation == Operation.Operation_Set) )
						effectType = StatusEffectType.StatusEffectType_Debuff;
					Type modType = targetStatTracker.GetStatisticType(statName);
					if (modType != null)
					{
						if (modType.IsEnum)
						{
							// Terrain enum stats are always Buff. Other enums compare the new
							// amount with the current value: an amount of 1 against a current 2
							// gives -1, and so Debuff.
							if (modType == typeof(TerrainType))
							{
								effectType = StatusEffectType.StatusEffectType_Buff;
							}
							else
							{
								object currentValue = targetStatTracker.GetStatisticCurrentValue(statName);
								try
								{
									float currentFloat = Convert.ToSingle(currentValue);
									int result = amount.CompareTo(currentFloat);
									effectType = result < 0 ? StatusEffectType.StatusEffectType_Debuff : StatusEffectType.StatusEffectType_Buff;
								}
								catch
								{
									log.Warn(String.Format("Could not convert value {0} to float, defaulting Modification Type to Buff", currentValue == null ? "NULL" : currentValue.ToString()));
									effectType = StatusEffectType.StatusEffectType_Buff;
								}
							}
						}
						else if (modType == typeof(bool))
						{
							// For bool stats, an amount of 0 (false) is a Debuff and any other
							// amount is a Buff.
							effectType = amount == 0 ? StatusEffectType.StatusEffectType_Debuff : StatusEffectType.StatusEffectType_Buff;
						}
					}
				}
			}

			// Same stacking rules as status flags, except that here a construct owner is detected
			// by its type rather than by ParticipantType.
			String stackingCategory = StatModCategory.STACKING_CATEGORY_NONE;
			if ( source.type != AbilityType.AbilityType_Blessing &&
				 source.type != AbilityType.AbilityType_Curse &&
				 source.type != AbilityType.AbilityType_Miracle &&
				 source.type != AbilityType.AbilityType_NaturalEffect )
			{
				stackingCategory = statName;

				if ( target is GameModel || GolemUtils.CheckAffiliation(AbilityTargetAffiliationType.AbilityTargetAffiliationType_Friendly, source.Owner, target ))
				{
					stackingCategory += StatModCategory.STACKING_CATEGORY_FRIENDLY_SUFFIX;
				}
				else if ( GolemUtils.CheckAffiliation(AbilityTargetAffiliationType.AbilityTargetAffiliationType_Enemy, source.Owner, target ))
				{
					stackingCategory += StatModCategory.STACKING_CATEGORY_ENEMY_SUFFIX;
				}

				//stop knights from stacking with each other
				if ( source.Owner.ParticipantType == ParticipantType.ParticipantType_Knight )
				{
					stackingCategory += StatModCategory.STACKING_CATEGORY_KNIGHT_SUFFIX;
				}
				else if ( source.Owner.ParticipantType == ParticipantType.ParticipantType_Relic ||
						  source.Owner is Construct )
				{
					stackingCategory += StatModCategory.STACKING_CATEGORY_RELIC_CONSTRUCT_SUFFIX;
				}
			}
			
			string operationString = operation.ToString();
			// Strips the enum prefix up to the first underscore, for example Operation_Add becomes
			// Add.
			operationString = operationString.Substring(operationString.IndexOf("_") + 1);
			string nameText = string.Format("{0}: ({1} {2} {3} for {4} rounds)", source.Name, statName, operationString, amount.ToString(), duration.ToString());

			Modification modification = new Modification(source, source, statName, amount, operation, stackingCategory, 0);
			
			modification.Initialize(nameText, target, duration, GameModelAccessors.CurrentActiveArmy, agesOnTurn, effectType, description);
			if(conditionalDescription != null)
			{
				modification.SetConditionalDescription(conditionalDescription);
			}
			modification.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnCreate, null);

			// A dynamic modification receives getValue; if there is no getter, only an error is
			// logged.
			if (valueIsDynamic)
			{
				if (getValue != null)
				{
					modification.SetGetValue(getValue);
				}
				else
				{
					log.Error("Modification " + nameText + " was marked as dynamic, but there was no dymaic value getter");
				}
			}

			modification.creationTick = Time.frameCount;
			GameModelAccessors.AutoCreateBlessingCurseEffect();
			GameModelAccessors.FlagNewStatusEffectCreated(modification);
			modification.Floatie = Floatie;

			return modification;
		}

		protected void ShowFloaties (Modification modification)
		{
			if (modification == null)
			{
				return;
			}

			GameModel gameModel = GameModelAccessors.Model;
			bool isWaitingForHandshake = false;
			if (gameModel != null)
			{
				isWaitingForHandshake = gameModel.WaitingForHandshake();
			}

			// Shows floaties only outside a dry run, while no handshake is pending and when
			// Floatie text is set. It relies on source, which Create assigns.
			if(!source.IsDryRun && !isWaitingForHandshake && !string.IsNullOrEmpty(Floatie))
			{
				if(target is Golem)
				{
					(target as Golem).ShowStatisticFloaties(modification, null);
				}
				else if(target is Region)
				{
					Region targetRegion = target as Region;
					// Each golem occupying a region gets the floatie, and empty slots are skipped.
					for (int i = 0; i < targetRegion.occupyingGolems.Length; i++)
					{
						Golem golem = targetRegion.occupyingGolems[i];
						if( golem != null )
						{
							golem.ShowStatisticFloaties(modification, null);
						}
					}
				}
				else if(target is Ability)
				{
					Ability targetAbility = target as Ability;
					if (targetAbility.Owner is Golem)
					{
						(targetAbility.Owner as Golem).ShowStatisticFloaties(modification, null);
					}
				}
			}
		}
	}
}
