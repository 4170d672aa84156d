/*
 * Builds a timed status-flag modification on one combat participant from JSON and runs it as a
 * step in the action engine. FromJSON stores each parameter either as a literal value (flag,
 * flagState, duration) or as a child action to run later. At run time Start invokes the target
 * getter. Each Continue call then stores the previous child's result and invokes the next missing
 * getter, in the order target, duration, flag, flag state. Once all values are known, Create
 * builds a Modification, ShowFloaties displays it and the invocation runs it. The processed field
 * stops a later pass from creating a second one.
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
		 Note = "Modifies an ICombatParticipant's StatusFlags.",
		 Category = "Verb"
	)]
	public class ModFlags : Action
	{
		protected ICombatParticipant target;
		protected Action getTarget;
		/// <summary>
		/// Nullable so Continue can tell which values are still awaited from child actions; null
		/// means the getter has not returned yet in this run.
		/// </summary>
		protected int? flag;
		protected int? flagState;
		protected int? duration;
		protected String flagName;
		protected Action getFlag;
		protected Action getFlagState;
		protected Action getDuration;
		protected Action nextAction;
		protected Ability source;
		/// <summary>
		/// FromJSON here never reads an operation, so it stays Set unless a subclass assigns it.
		/// </summary>
		protected Operation operation = Operation.Operation_Set;
		protected String statName = "statusFlags";
		protected StatusEffectType type = StatusEffectType.StatusEffectType_Generic;
		/// <summary>
		/// Set once ProcessNextStat has created for the current target, so each target gets a
		/// single modification.
		/// </summary>
		protected bool processed;
		
		public ModFlags()
		{
		}

		public void ModFlagsParamData(ICombatParticipant target, String flagName, int isOn, int duration, StatusEffectType type)
		{
		}

		public override System.Type ResultType
		{
			get { return typeof(void); }
		}

		public int Duration
		{
			// -2 reports a duration that is not known yet, such as before a duration getter has
			// returned.
			get { return duration.HasValue ? duration.Value : -2; }
			set { duration = value; }
		}

		public override void FromJSON (ActionEnvironment environment, Hashtable json)
		{
			ConditionalDescriptionFromJSON(environment, json);
			// The conditional description is read from the outer table, and every parameter after
			// this point comes from the nested params table.
			json = (Hashtable) json["params"];
			GetTarget(environment, json);
			GetFlagName(environment, json);
			GetFlagState(environment, json);
			GetDuration(environment, json);
			GetType(json);
			name = "ModFlags: " + flagName + " " + operation.ToString();
		}

		protected void GetTarget(ActionEnvironment environment, Hashtable json)
		{
			Hashtable targetJson = (Hashtable) json["target"];
			// A missing target entry leaves getTarget null; a subclass can then fill it from its
			// own key.
			if (targetJson != null)
			{
				getTarget = environment.CreateActionFromJson(targetJson);
				getTarget.Name = "ModFlags.GetTarget";
			}
		}

		protected void GetFlagName(ActionEnvironment environment, Hashtable json)
		{
			object flagJson = json["flagName"];
			// A string names an enum member; any other value is treated as a table that describes
			// a child action.
			Type flagType = flagJson.GetType();
			if (flagType == typeof(String))
			{
				String flagString = (String)flagJson;
				// The enum type is found from the member name itself, and the parsed member is
				// then stored as its integer value.
				Type enumType = GolemEnum.GetEnumTypeByNamingConvention(flagString);
				object o = Enum.Parse(enumType, flagString);
				log.Debug(o == null ? "NULL Parse" : o.ToString());
				flag = Convert.ToInt32(o);
			}
			else
			{
				getFlag = environment.CreateActionFromJson((Hashtable) flagJson);
				getFlag.Name = "ModFlags.GetFlag";
			}
		}

		protected void GetFlagState(ActionEnvironment environment, Hashtable json)
		{
			object stateJson = json["isOn"];
			Type stateType = stateJson.GetType();
			// JSON numbers arrive as double, so a literal 1.0 becomes flagState 1.
			if (stateType == typeof(double))
			{
				flagState = (int)(double)stateJson;
			}
			else if (stateType == typeof(String))
			{
				String stateString = (String)stateJson;
				Type enumType = GolemEnum.GetEnumTypeByNamingConvention(stateString);
				object o = Enum.Parse(enumType, stateString);
				log.Debug(o == null ? "NULL Parse" : o.ToString());
				flagState = Convert.ToInt32(o);
			}
			else
			{
				getFlagState = environment.CreateActionFromJson((Hashtable) stateJson);
				getFlagState.Name = "ModFlags.GetFlagState";
			}
		}
		
		protected void GetDuration(ActionEnvironment environment, Hashtable json)
		{
			object durationJson = json["duration"];
			// A numeric duration is stored directly, truncated to an int; anything else is built
			// into a child action.
			if (durationJson.GetType() == typeof(double))
			{
				duration = (int)(double)durationJson;
			}
			else
			{
				getDuration = environment.CreateActionFromJson((Hashtable) durationJson);
				getDuration.Name = "ModFlags.GetDuration";
			}
		}

		protected void GetType(Hashtable json)
		{
			if ( json.ContainsKey("type") )
			{
				// A type is only set when the key exists; otherwise it stays Generic.
				type = (StatusEffectType) Enum.Parse(typeof(StatusEffectType), (string)json["type"]);
			}
		}

		public override void Start (ActionInvocation ai)
		{
			// Only values that come from getters are cleared here. Literal values read by FromJSON
			// stay set across runs, so Continue never asks for them.
			nextAction = null;
			target = null;
			processed = false;
			if (getFlag != null)
			{
				flag = null;
			}
			if (getFlagState != null)
			{
				flagState = null;
			}
			if (getDuration != null)
			{
				duration = null;
			}
			// The target getter's result comes back through Continue, and the rest of the chain
			// starts from there.
			ai.Invoke(getTarget);
		}

		public override void Continue (ActionInvocation ai, object result)
		{
			nextAction = null;
			// Each branch fills the first value still missing, in the fixed order target,
			// duration, flag, flag state, and then picks the next getter whose value is not a
			// literal.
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
				// The unboxing cast expects the child action to return an int.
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
			
			// When nothing is left to fetch, a modification is made. After it runs, Continue is
			// entered again with every value set and falls through to here; ProcessNextStat then
			// returns null, so the action returns true.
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
		
		protected Modification ProcessNextStat (ActionInvocation ai, ICombatParticipant target)
		{
			// Example: the first call creates the modification and sets processed, and the second
			// call returns null.
			if (!processed)
			{
				processed = true;
				return Create(ai, target, flag.Value, flagState.Value, statName, duration.Value, ShortDescription);
			}
			return null;
		}

		protected void ShowFloaties (Modification modification)
		{
			if (modification == null)
			{
				return;
			}

			// Floaties are shown only outside a dry run, while no handshake is pending and when
			// Floatie text is set. source is assigned in Create, so this must run after Create.
			GameModel gameModel = GameModelAccessors.Model;
			bool isWaitingForHandshake = false;
			if (gameModel != null)
			{
				isWaitingForHandshake = gameModel.WaitingForHandshake();
			}

			if(!source.IsDryRun && !isWaitingForHandshake && !string.IsNullOrEmpty(Floatie))
			{
				if(target is Golem)
				{
					(target as Golem).ShowStatisticFloaties(modification, null);
				}
				else if(target is Region)
				{
					Region targetRegion = target as Region;
					// A region shows the floatie on each golem occupying it and skips empty slots.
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
					// For an ability target, the floatie goes on its owner if that owner is a
					// golem.
					Ability targetAbility = target as Ability;
					if (targetAbility.Owner is Golem)
					{
						(targetAbility.Owner as Golem).ShowStatisticFloaties(modification, null);
					}
				}
			}
		}

		protected virtual Modification Create(ActionInvocation ai, ICombatParticipant target, int flagName, int flagState, String statName, int duration, String description)
		{
			// The source is the ability that owns this invocation; if there is none, it falls back
			// to the ability that triggered the current event.
			source = ActionInvocationHelperMethods.GetParentAbility(ai);
			if (source == null)
			{
				source = GameModelAccessors.TriggeringAbility;
				log.Debug("Could not determine source ability, using TriggeringAbility " + source.Name);
			}

			log.Warn(
			   string.Format("Attempting flag mod {0} {1} {2}. For Rounds {3}. On Target {4}. From Source {5}",
			   statName, flagName, flagState, duration.ToString(), target.Name, ( source == null ? "NONE" : source.Name))
			);

			StatTracker targetStatTracker = target.StatTracker;
			
			// A participant with no StatTracker cannot take modifications. Returning null makes
			// Continue finish with true.
			if (targetStatTracker == null)
			{
				log.Error(target.ToString() + " is not modifiable");
				return null;
			}
	
			String stackingCategory = StatModCategory.STACKING_CATEGORY_NONE;
			// Blessings, curses, miracles and natural effects use the NONE category. Any other
			// source gets a category built from the stat name plus affiliation and owner-type
			// suffixes, for example statusFlags plus the friendly suffix plus the knight suffix
			// when a knight targets an ally.
			if ( source.type != AbilityType.AbilityType_Blessing &&
				 source.type != AbilityType.AbilityType_Curse &&
				 source.type != AbilityType.AbilityType_Miracle &&
				 source.type != AbilityType.AbilityType_NaturalEffect )
			{
				stackingCategory = statName;
	
				// A GameModel target always counts as friendly.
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
						  source.Owner.ParticipantType == ParticipantType.ParticipantType_Construct )
				{
					stackingCategory += StatModCategory.STACKING_CATEGORY_RELIC_CONSTRUCT_SUFFIX;
				}
			}
			
			string operationString = operation.ToString();
			// Example: for Operation_Set, IndexOf gives 9, so the substring from 10 is Set; a name
			// with no underscore is kept whole, because IndexOf returns -1.
			operationString = operationString.Substring(operationString.IndexOf("_") + 1);
			string nameText = string.Format("{0}: ({1} {2} {3} {4} for {5} rounds)", source.Name, statName, operationString, flagName.ToString(), flagState.ToString(), duration.ToString());
	
			// The new flag word is the target's current flags with this flag switched on when
			// flagState is 1, and off for any other value. The modification then sets the stat to
			// that word.
			int flagValue = target.GetUpdatedStatusFlag((StatusFlags)flagName, flagState == 1 );
			Modification modification = new Modification(source, source, statName, flagValue, operation, stackingCategory, 0);
			modification.Initialize(nameText, target, duration, GameModelAccessors.CurrentActiveArmy, StatusEffectAges.StatusEffectAges_Automatic, type, description);
			modification.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnCreate, null);
			// Records the Unity frame in which the effect was created.
			modification.creationTick = Time.frameCount;
			GameModelAccessors.AutoCreateBlessingCurseEffect();
			GameModelAccessors.FlagNewStatusEffectCreated(modification);

			return modification;
		}
	}
}
