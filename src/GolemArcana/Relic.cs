/*
 * Models a relic carried by a golem. It reports stat mods, location and combat identity through
 * that golem, can be used once and then dropped, and is filled in from a JSON resource. Attaching
 * it through the Golem setter resets the used and dropped flags, UseRelic sets the first, and
 * DropRelic acts only after use, setting the second and asking the model to drop the relic.
 * LoadJSONFromFile parses a resource and hands the table to FromJSON, which fills abilities and
 * fields by reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZENVORIA;


namespace GolemArcana
{
	[Serializable]
	[ActionEngine.ActionExposed]
	public class Relic : AbstractActor, IStatModSource, ICombatParticipant
	{
		[NonSerialized]
		private static ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger("Actor.Relic");
		
		protected DevelopmentState developmentState;
		public bool hasBeenUsed;
		private bool hasBeenDropped;
		private bool isOwnershipConfirmed = false;
		
		private Golem golem;
		private int totalBuildPoints;
		
		public Codex arcanum;
		
		private CargoCapacity size;

        private Army army;

		private string spawnedConstruct = string.Empty;

		public Relic(GameModel gameModel = null)
		{ this.ActiveModel = gameModel; }

		public ICombatParticipant Parent
		{
			get { return golem; }
		}

		public DevelopmentState DevelopmentState {
			get { return developmentState; }
		}

		public bool IsOwnershipConfirmed {
			get { return isOwnershipConfirmed; }
		}

		public Golem Golem {
			get { return golem; }
			// Assigning null marks the relic both used and dropped, so neither UseRelic nor
			// DropRelic acts; assigning a golem clears both flags.
			set { golem = value; hasBeenDropped = hasBeenUsed = golem == null; }
		}
		
		public int TotalBuildPoints {
			get { return totalBuildPoints; }
		}
		
		public CargoCapacity Size {
			get { return this.size; }
		}
		
		public string SpawnedConstruct {
			get { return spawnedConstruct; }
		}

		public Army Army
        {
			get { return army; }
            set { army = value; }
        }
		
		#region IStatModSource implementation		
		public IStatModSource ParentScope {
			get { return golem; }
		}
		
		public string StatModSourceName {
			get { return uiRep.name; }  
		}

		public string StatModSourceNameLocalize {
			// Returns the same unlocalized name; the description below works the same way.
			get { return StatModSourceName; }
		}

		public string StatModSourceDescription {
			get { return uiRep.description; }
		}

		public string StatModSourceDescriptionLocalize {
			get { return StatModSourceDescription; }
		}
		
		public List<Modification> Mods{
            get {
                return ICombatParticipantHelperMethods.GetModsFromStatusEffects(this);
            }
		}

        public ParticipantType ParticipantType 
        {
			get { return ParticipantType.ParticipantType_Relic; }
		}
		
		public Region CurrentLocation 
		{
			// Location follows the carrier, so both properties return null for an unattached
			// relic.
			get { return golem != null ? golem.CurrentLocation : null; }
		}
		
		
		public Region LastLocation 
		{
			get { return golem != null ? golem.LastLocation : null; }
		}
		
		#endregion
		
		public void ConfirmOwnership()
		{
			isOwnershipConfirmed = true;
		}
		
		public void UseRelic(Ability ability)
		{
			// Only the first call after attachment does anything; the ability is used just for its
			// name in the log.
			if (hasBeenUsed) {
				return;
			}

			log.Info("Using Relic " + Name + "'s ability " + ability.Name);
			
			hasBeenUsed = true;
		}

		public void DropRelic() {
			// Acts once, and only after use; with no golem it still marks itself dropped without
			// telling the model.
			if (hasBeenUsed && !hasBeenDropped) {
				if (golem != null) {
					log.Info(string.Format("{0} dropping relic {1}", golem.Name, this.Name));
					activeModel.DropRelic(golem.PID, -1, Network.player.guid);
				}
				hasBeenDropped = true;
			}
		}
		
		public void FromJSON(Hashtable json, ActionEngine.ActionEnvironment env)
		{
			ZENVORIA.Logging.ILog filelog = ZENVORIA.Logging.Logger.GetLogger("JSONInterpreter.Relic");
			if (json == null) {
				filelog.Error("Cannot interpret NULL JSON");
				return;
			}
			Type thisType = this.GetType();
			
			IDictionaryEnumerator keyVal = json.GetEnumerator();
			while (keyVal.MoveNext()) {
				string key = (string)keyVal.Key;
				object val = keyVal.Value;
				
				if (key == "abilities") {
					ArrayList abilities = (ArrayList)val;
					
					// An ability entry is skipped when its uiRep name is "none" in any letter
					// case; an entry without uiRep gets an empty name and is kept.
					foreach (Hashtable o in abilities) {
						string name = string.Empty;
						if (o.ContainsKey("uiRep")) {
							name = (string)((Hashtable)o["uiRep"])["name"];
						}
						
						name = name.ToLower();
						if (name == "none") {
							filelog.Warn("Not adding the abilty for Relic called NONE");
							continue;
						}
						Ability ability = new Ability(this);
						ability.FromJSON(env, o);
						AddAbility(ability);
					}
					continue;
				}
				
				// Other keys must name a field of this type; unknown keys are logged and skipped.
				System.Reflection.FieldInfo info = Utilities.GetFieldComprehensive(key, thisType);
				if (info == null) {
					filelog.Warn("Could not find field " + key);
					continue;
				}
				
				Type varType = info.FieldType;
				Type valType = val.GetType();
				
				// A UIRep value is always stored in uiRep, whatever field the key names.
				if (varType == typeof(UIRep)) {
					uiRep = JSONInterpreter_Structs.InterpretUIRep((Hashtable)val);
				}else if (varType == typeof(Statistic<int>)) {
					// JSON numbers arrive as double, so 3.0 becomes a statistic of 3 with a range
					// of 0 to int.MaxValue, and 2.7 is truncated to 2.
					Statistic<int> st = new Statistic<int>((int)(double)val, 0, int.MaxValue);
					info.SetValue(this, st);
					continue;		
				}
				else if (varType.IsEnum)
                {
					if (valType != typeof(string))
                    {
						filelog.Warn(varType.Name + " Enum: expected string value, recieved " + valType.Name);
						continue;
					}
					// Enum.Parse throws on a name the enum lacks.
					info.SetValue(this, Enum.Parse(varType, (string)val));
				}else {
					JSONInterpreter_Simple.TrySetValueType(info, this, val, varType, valType, filelog);
				}
			}
			
			// A developer primary account gets ownership confirmed regardless of the JSON.
			Account acct = AccountManager.Instance.GetPrimaryAccount();
			if (acct != null) {
				if (acct.IsDevAccount) {
					isOwnershipConfirmed = true;
				}
			}
		}
		
		public void LoadJSONFromFile(string file, ActionEngine.ActionEnvironment environment)
		{
			// An empty path or a missing resource does nothing; only a parse that gives null
			// throws.
			if (!string.IsNullOrEmpty(file)) {
			
				TextAsset text = Resources.Load(file) as TextAsset;
				if (text != null) 
				{
					Hashtable thing = (Hashtable)fastJSON.JSON.Parse(text.text);;
					
					if (thing == null) {
						throw new System.FormatException("Error parsing Relic JSON: " + file);
					}
					
					FromJSON(thing, environment);
				}
			}
			
		}

        #region ICombatParticipant

        /// <summary>
        /// These explicit interface members forward to the same-named members of the actor.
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

        int ICombatParticipant.PID {
			get { return PID; }
		}
		
		GameModel ICombatParticipant.ActiveModel {
			get { return ActiveModel; }
		}

		StatTracker ICombatParticipant.StatTracker {
			get { return this.StatTracker; }
		}
		
        int ICombatParticipant.AbilityCount {
			get { return AbilityCount; }
		}
		
        int ICombatParticipant.AbilitiesInCooldownCount {
			get { return AbilitiesInCooldownCount; }
		}
        #endregion
    }
}
