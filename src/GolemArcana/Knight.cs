/*
 * Models a knight that rides a golem and acts both as a combat participant and as a source of stat
 * modifications. Location, parent and modification scope all come from the golem passed to the
 * constructor, which also supplies army and active model; CurrentLocation and LastLocation need
 * that golem. The ICombatParticipant members forward to the inherited actor members, and
 * modifications are rebuilt from status effects on each read. FromJSON fills abilities, the
 * passive ability and other fields by name through reflection, then creates a fresh stat tracker.
 */
using System;
using System.Collections.Generic;
using ActionEngine;
using Localize;

namespace GolemArcana
{
	[Serializable]
	public class Knight : AbstractActor, IStatModSource, ICombatParticipant
	{
		public int purchaseValue;
		private static int nextKnightPortrait = 1;
		private static readonly int maxKnightPortraits = 6;
		/// <summary>
		/// Hands out portrait numbers 1 to 6 in turn, using a static counter shared by every
		/// Knight. After 6 is returned the counter sits at 7, which the next call resets so that it
		/// returns 1 again.
		/// </summary>
		private static int GetNextKnightPortrait()
		{
			if (nextKnightPortrait > maxKnightPortraits)
			{
				nextKnightPortrait = 1;
			}
			return nextKnightPortrait++;
		}

		private int portraitNumberTEMP = -1;
		/// <summary>
		/// Assigned on first read and kept afterwards, so a knight's number depends on the order in
		/// which knights first ask for one.
		/// </summary>
		public int PortraitNumberTEMP
		{
			get
			{
				if(portraitNumberTEMP == -1)
				{
					portraitNumberTEMP = GetNextKnightPortrait();
				}
				return portraitNumberTEMP;
			}
		}

		protected DevelopmentState developmentState;

		//Reference to Golem this knight is attached to
		private Golem golem;
		public ICombatParticipant Parent { get { return golem; } }

		private int totalBuildPoints;

		/// <summary>
		/// With a golem, army and active model are copied from it at construction; a later change
		/// to the golem's army is not followed.
		/// </summary>
		public Knight(Golem golem = null)
		{
			if (golem != null)
			{
				this.golem = golem;
				army = golem.Army;
				activeModel = golem.ActiveModel;
			}
		}

		#region General Data

		public Faction faction;

		private string pantheon;

		public Codex bloodline;

		public string orders;

		public List<string> golemTypes;

		public string[] restrictedGolems = new string[0];

		#region PROPERTIES

		public DevelopmentState DevelopmentState { get { return developmentState; } }

		public Golem Golem { get { return golem; } }

		public int TotalBuildPoints
		{
			get { return totalBuildPoints; }
		}

		private Army army;
		public Army Army
		{
			get { return army; }
			set { army = value; }
		}

		public IStatModSource ParentScope
		{
			get { return golem; }
		}

		public string StatModSourceName { get { return uiRep.name; } }
		public string StatModSourceNameLocalize { get { return StatModSourceName; } }

		public String StatModSourceDescription { get { return uiRep.description; } }
		public String StatModSourceDescriptionLocalize { get { return StatModSourceDescription; } }

		/// <summary>
		/// Rebuilt from status effects on every read rather than stored.
		/// </summary>
		public List<Modification> Mods { get { return ICombatParticipantHelperMethods.GetModsFromStatusEffects(this); } }

		
		
		public ParticipantType ParticipantType
		{
			get { return ParticipantType.ParticipantType_Knight; }
		}

		public Region CurrentLocation
		{
			get { return golem.CurrentLocation; }
		}

		public Region LastLocation
		{
			get { return golem.LastLocation; }
		}
		#endregion

		#endregion

		
#region ICOmbatantparticipant
		/// <summary>
		/// Explicit ICombatParticipant members that forward to the inherited members of the same
		/// name.
		/// </summary>
		Ability ICombatParticipant.GetAbility(int index)
		{
			return GetAbility(index);
		}

		Ability[] ICombatParticipant.GetAllAbilitiesInCooldown()
		{
			return GetAllAbilitiesInCooldown();
		}

		bool ICombatParticipant.HasStatusFlag(StatusFlags flag)
		{
			return HasStatusFlag(flag);
		}

		int ICombatParticipant.GetUpdatedStatusFlag(StatusFlags flag, bool isOn)
		{
			return GetUpdatedStatusFlag(flag, isOn);
		}

		int ICombatParticipant.PID
		{
			get { return this.PID; }
		}

		GameModel ICombatParticipant.ActiveModel
		{
			get { return this.ActiveModel; }
		}

		StatTracker ICombatParticipant.StatTracker { get { return StatTracker; } }

		int ICombatParticipant.AbilityCount
		{
			get { return AbilityCount; }
		}
		int ICombatParticipant.AbilitiesInCooldownCount
		{
			get { return AbilitiesInCooldownCount; }
		}
		
#endregion

		private List<Modification> abilityDisabledStatMods = new List<Modification>();
		/// <summary>
		/// True while at least one disabling modification is tracked; it becomes false again only
		/// through ClearDisablingModifications.
		/// </summary>
		public bool IsDisabled
		{
			get
			{
				return (abilityDisabledStatMods.Count != 0);
			}
		}

		/// <summary>
		/// A modification already in the list, by List equality, is not added twice.
		/// </summary>
		public void TrackDisablingModification(Modification disabling)
		{
			if(abilityDisabledStatMods.Contains(disabling) == false)
			{
				abilityDisabledStatMods.Add(disabling);
			}
		}
		
		/// <summary>
		/// Returns a new array, so callers can loop over it while the list is cleared or extended.
		/// </summary>
		public Modification[] GetDisablingModifications()
		{
			return abilityDisabledStatMods.ToArray();
		}

		public void ClearDisablingModifications()
		{
			abilityDisabledStatMods.Clear();
		}

		/// <summary>
		/// Reads each key of a parsed JSON table. The keys abilities and passiveAbility build
		/// Ability objects bound to this knight, and every other key is matched by name to a field
		/// of this type; unknown keys are logged and skipped. Because a Hashtable has no defined
		/// order, abilities may be built before or after the plain fields. The stat tracker is
		/// replaced after all keys have been read.
		/// </summary>
		public void FromJSON(System.Collections.Hashtable json, ActionEngine.ActionEnvironment env)
		{
			ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger("JSONInterpreter.Knight");
			if (json == null)
			{
				log.Error("Cannot interpret NULL JSON");
				return;
			}

			System.Type cachedType = GetType();

			System.Collections.IDictionaryEnumerator enumerator = json.GetEnumerator();
			while (enumerator.MoveNext())
			{
				string key = (string)enumerator.Key;
				object value = enumerator.Value;

				if(key == "abilities")
				{
					System.Collections.ArrayList abilityHashtable = (System.Collections.ArrayList)value;

					foreach (System.Collections.Hashtable abilityHash in abilityHashtable)
					{
						string abilityName = string.Empty;
						if (abilityHash.ContainsKey("uiRep"))
						{
							abilityName = (string)((System.Collections.Hashtable)abilityHash["uiRep"])["name"];
						}
						// Matching ignores case, so an ability named None or NONE is skipped. An
						// entry without uiRep gets an empty name and is still added.
						abilityName = abilityName.ToLower();
						if (abilityName == "none")
						{
							log.Warn("Not adding the abilty for Knight called NONE");
							continue;
						}

						Ability ability = new Ability(this);
						ability.FromJSON(env, abilityHash);
						this.AddAbility(ability);
					}
				}
				else if(key == "passiveAbility")
				{
					Ability passive = new Ability(this);
					passive.FromJSON(env, value as System.Collections.Hashtable);
					this.AddPassiveAbility(passive);
				}
				else
				{
					System.Reflection.FieldInfo fieldInfo = Utilities.GetFieldComprehensive(key, cachedType);
					if (fieldInfo == null)
					{
						log.Warn("Could not find field " + key);
						continue;
					}

					System.Type fieldType = fieldInfo.FieldType;
					System.Type valueType = value.GetType();

					// Any field of type UIRep writes into uiRep itself rather than through
					// fieldInfo.
					if (fieldType == typeof(UIRep))
					{
						uiRep = JSONInterpreter_Structs.InterpretUIRep((System.Collections.Hashtable)value);
					}
					else if (fieldType == typeof(Statistic<int>))
					{
						// JSON numbers arrive as doubles and are truncated to int, so 4.7 becomes
						// 4. The result is wrapped with 0 and int.MaxValue as the statistic's
						// other two arguments.
						Statistic<int> thisStat = new Statistic<int>((int)((double)value), 0, int.MaxValue);
						fieldInfo.SetValue(this, thisStat);
					}
					else if (fieldType == typeof(string[]))
					{
						// Each element is cast to string, so the array must hold only strings.
						System.Collections.ArrayList valueAsArray = (System.Collections.ArrayList)enumerator.Value;
						int count = valueAsArray.Count;
						string[] buildUp = new string[count];
						for (int i = 0; i < count; ++i)
						{
							buildUp[i] = (string)valueAsArray[i];
						}
						fieldInfo.SetValue(this, buildUp);
					}
					//assume all value types are simple types (enums, strings, numeric types)
					else if (fieldType.IsEnum)
					{
						// Enum fields take only string values, parsed by name with Enum.Parse; a
						// value of any other type is logged and the field is left as it was.
						if (valueType != typeof(System.String))
						{
							log.Warn(fieldType.Name + " Enum: expected string value, recieved " + valueType.Name);
						}
						else
						{
							fieldInfo.SetValue(this, Enum.Parse(fieldType, (System.String)value));
						}
					}
					else
					{
						JSONInterpreter_Simple.TrySetValueType(fieldInfo, this, value, fieldType, valueType, log);
					}
				}
			}

			//Set up our stat tracker
			this.statTracker = new StatTracker(this);
		}
	}
}
