/*
 * An actor with a faction, codex, build points and an army, which takes part in combat through
 * ICombatParticipant. FromJSON fills it from a hashtable: it builds Ability objects from an
 * "abilities" array and sets the other keys on fields through reflection. Blessing, Curse and
 * Miracle each fetch the first ability of their type. CanAfford reports whether any valid ability
 * can be afforded under Rules. As a stat-mod source it has no parent scope, takes its names from
 * uiRep and returns a modification list that this class never fills.
 */
using System.Collections;
using System.Collections.Generic;
using ActionEngine;
using UnityEngine;
using ZENVORIA.Logging;
using ZENVORIA.Scripting;

namespace GolemArcana
{
    [System.Serializable]
    public class AncientOne : AbstractActor, IStatModSource, ICombatParticipant
    {
        protected DevelopmentState developmentState;
        public Faction faction;
        public Codex arcanum;
        private int totalBuildPoints;

        public int purchaseValue;
        private Army army;

        private List<Modification> emptyMods = new List<Modification>();

        public AncientOne() : base()
        {
            // Each instance gets its own StatTracker, bound to this actor at construction.
            this.statTracker = new StatTracker(this);
        }

        public ICombatParticipant Parent
        {
            // Always null, so an ancient one reports no parent participant.
            get { return null; }
        }

        public DevelopmentState DevelopmentState
        {
            get { return developmentState; }
        }

        public Region CurrentLocation
        {
            // Both region properties always return null.
            get { return null; }
        }

        public Region LastLocation
        {
            get { return null; }
        }

        public int TotalBuildPoints
        {
            get { return totalBuildPoints; }
        }

        #region ICombatParticipant_copied

        public IStatModSource ParentScope
        {
            get { return null; }
        }

        public string StatModSourceName
        {
            // The name and description are read from uiRep, so uiRep must be assigned first, for
            // instance by FromJSON.
            get { return uiRep.name; }
        }

        public string StatModSourceNameLocalize
        {
            // The localized variants return the same unlocalized strings.
            get { return StatModSourceName; }
        }

        public string StatModSourceDescription
        {
            get { return uiRep.description; }
        }

        public string StatModSourceDescriptionLocalize
        {
            get { return StatModSourceDescription; }
        }

        public List<Modification> Mods
        {
            // Returns the same list instance on every call.
            get { return this.emptyMods; }
        }

        #endregion ICombatParticipant_copied

        public AncientOneRepresentation GameRep
        {
            // Returns null when gameRep holds any other GameRepresentation type, because "as" is a
            // checked cast.
            get { return gameRep as AncientOneRepresentation; }
            set { this.gameRep = value; }
        }

        public Army Army
        {
            get { return this.army; }
            set { this.army = value; }
        }

        public ParticipantType ParticipantType
        {
            get { return ParticipantType.ParticipantType_AncientOne; }
        }

        public Ability Blessing
        {
            get { return this.GetAbility(AbilityType.AbilityType_Blessing); }
        }

        public Ability Curse
        {
            get { return this.GetAbility(AbilityType.AbilityType_Curse); }
        }

        public Ability Miracle
        {
            get { return this.GetAbility(AbilityType.AbilityType_Miracle); }
        }

        /// <summary>
        /// Linear scan that returns the first ability of the given type, or null if there is none.
        /// If two Blessings are present, only the earlier one is found.
        /// </summary>
        public Ability GetAbility(AbilityType type)
        {
            for(int i = 0; i < this.abilities.Count; i++)
            {
                Ability ability = this.abilities[i];
                if(ability.type == type){
                    return ability;
                }
            }
            return null;
        }

        private bool CanAffordAbility(Ability ability)
        {
            // Mask of the three resource failures. Any other status bits that Rules returns do not
            // block affordability here.
            Rules.AbilityUseStatus status = Rules.AbilityUseStatus.NOT_ENOUGH_AP | Rules.AbilityUseStatus.NOT_ENOUGH_MANA | Rules.AbilityUseStatus.NOT_ENOUGH_USES_LEFT;

            Rules.AbilityUseStatus result = Rules.GetAbilityUseStatus(ability);
            // Affordable only when no mask bit is set. For example, a result of NOT_ENOUGH_MANA
            // alone gives a nonzero AND, so this returns false.
            return (status & result) == 0;
        }

        public bool CanAfford()
        {
            for(int i = 0; i < this.AbilityCount; i++)
            {
                // Uses the int overload, not the type lookup above.
                Ability ability = GetAbility(i);
                // Slots of the Invalid type are skipped. The loop returns true at the first
                // affordable ability, and false when none is affordable or there are no abilities.
                if(ability.type == AbilityType.AbilityType_Invalid){
                    continue;
                }
                else if(this.CanAffordAbility(ability))
                {
                    return true;
                }
            }
            return false;
        }

        public void FromJSON(Hashtable json, ActionEnvironment env)
        {
            ILog logger = ZENVORIA.Logging.Logger.GetLogger("JSONInterpreter.AncientOne");
            if (json == null)
            {
                // Null input only logs an error and leaves the object unchanged.
                logger.Error("Cannot interpret NULL JSON");
                return;
            }

            IDictionaryEnumerator enu = json.GetEnumerator();
            string keyFound;
            object value;
            System.Reflection.FieldInfo field;
            System.Type structType = typeof(AncientOne);

            while (enu.MoveNext())
            {
                // Keys are cast to string, so a key of any other type throws InvalidCastException.
                keyFound = (string)enu.Key;
                value = enu.Value;

                // will this ancient one have an array of abilities?
                if (keyFound == "abilities")
                {
                    // The value must be an ArrayList of Hashtables. Each one becomes a new Ability
                    // owned by this actor and is appended, so a second FromJSON call adds the
                    // abilities again.
                    ArrayList arrayOfHashtables = (ArrayList)value;
                    Ability ability;
                    foreach (Hashtable hash in arrayOfHashtables)
                    {
                        ability = new Ability(this);
                        ability.FromJSON(env, hash);
                        this.AddAbility(ability);
                    }
                }
                else
                {
                    // Every other key is matched to a field of AncientOne. Unmatched keys are
                    // logged as warnings and skipped.
                    field = Utilities.GetFieldComprehensive(keyFound, structType);

                    if (field == null)
                    {
                        logger.Warn("Could not find field " + keyFound);
                        continue;
                    }

                    System.Type fieldType = field.FieldType;
                    System.Type valueType = value.GetType();

                    if (fieldType == typeof(UIRep))
                    {
                        // A field of type UIRep is always written to this.uiRep, whichever key
                        // matched it.
                        this.uiRep = JSONInterpreter_Structs.InterpretUIRep((Hashtable)value);
                    }
                    else if (fieldType.IsEnum)
                    {
                        // interpret enums from string values of the JSON
                        if (valueType != typeof(string))
                        {
                            logger.Warn(fieldType.Name + " Enum: expected string value, recieved " + valueType.Name);
                            continue;
                        }

                        // This Enum.Parse overload is case-sensitive and throws on a name that is
                        // not in the enum.
                        field.SetValue(this, System.Enum.Parse(fieldType, (string)value));
                    }
                    else
                    {
                        // Any other field type is handed off with both types and the logger, for
                        // conversion and reporting.
                        JSONInterpreter_Simple.TrySetValueType(field, this, value, fieldType, valueType, logger);
                    }
                }
            }
        }

        #region ICombatParticipant_Implementation

        Ability ICombatParticipant.GetAbility(int index)
        {
            // These explicit members forward to the class members of the same name, so calls
            // through the interface and through the class give the same results.
            return this.GetAbility(index);
        }

        Ability[] ICombatParticipant.GetAllAbilitiesInCooldown()
        {
            return this.GetAllAbilitiesInCooldown();
        }

        bool ICombatParticipant.HasStatusFlag(StatusFlags flag)
        {
            return this.HasStatusFlag(flag);
        }

        int ICombatParticipant.GetUpdatedStatusFlag(StatusFlags flag, bool isOn)
        {
            return this.GetUpdatedStatusFlag(flag, isOn);
        }

        #region InterfaceProperties

        int ICombatParticipant.PID
        {
            get { return this.PID; }
        }

        GameModel ICombatParticipant.ActiveModel
        {
            get { return this.ActiveModel; }
        }

        StatTracker ICombatParticipant.StatTracker
        {
            get { return this.StatTracker; }
        }

        int ICombatParticipant.AbilityCount
        {
            get { return this.AbilityCount; }
        }

        int ICombatParticipant.AbilitiesInCooldownCount
        {
            get { return this.AbilitiesInCooldownCount; }
        }

        #endregion InterfaceProperties

        #endregion ICombatParticipant_Implementation
    }
}
