/*
 * Stands in for the game itself as a combat participant and stat-mod source, so rule-level stat
 * mods and status flags can be attached to something with no abilities, location or parent. It
 * owns a StatTracker and a private Army and exposes that army's status effects as Mods. Its names
 * come from the game model. That field is not serialized, and SetGameModel lets it be supplied
 * again.
 */
using UnityEngine;
using System.Collections.Generic;

using ActionEngine;
using Localize;

namespace GolemArcana {
    [System.Serializable]
    public class GameModelParticipant : IStatModSource, ICombatParticipant {
        /// <summary>
        /// A bit mask of StatusFlags values, starting with no flags set.
        /// </summary>
        protected Statistic<int> statusFlags = new Statistic<int>(0);

        [System.NonSerialized]
        GameModel gameModel;
        StatTracker statTracker;

        Army rulesArmy = null;

        public GameModelParticipant(GameModel gameModel) {
            this.gameModel = gameModel;
            // The army is created with the same -2 that PID returns, and Mods reads its effects by
            // that PID.
            rulesArmy = new Army(-2, "GameModel", -1, null, GameFacing.GameFacing_None);
            statTracker = new StatTracker(this);
        }

        public int PID {
            get {
                return -2;
            }
        }

        public string Name {
            get {
                return gameModel.name;
            }
        }

        public GameModel ActiveModel {
            get {
                return gameModel;
            }
        }

        public void SetGameModel(GameModel gameModel) {
            this.gameModel = gameModel;
        }

        #region implemented abstract members of ICombatParticipant

        /// <summary>
        /// These members report an empty participant: counts are 0, and the ability lookups return
        /// null, not empty arrays.
        /// </summary>
        public int AbilityCount {
            get {
                return 0;
            }
        }

        public Ability GetAbility(int index) {
            return null;
        }

        public Ability GetAbilityByPID(int guid) {
            return null;
        }

        public Ability[] GetAllAbilities() {
            return null;
        }

        public Ability[] GetAllAbilitiesInCooldown() {
            return null;
        }

        public int AbilitiesInCooldownCount {
            get {
                return 0;
            }
        }

        public Region CurrentLocation {
            get {
                return null;
            }
        }

        public Region LastLocation {
            get {
                return null;
            }
        }

        public bool UsedThisRound {
            get {
                return false;
            }
        }

        public void PerformUpkeep() {
        }        

        #endregion


        #region implemented abstract members of IStatModSource

        public IStatModSource ParentScope {
            get {
                return null;
            }
        }

        public string StatModSourceName {
            get {
                return gameModel.name;
            }
        }

        public string StatModSourceNameLocalize {
            get {
                return StatModSourceName;
            }
        }

        public string StatModSourceDescription {
            get {
                return StatModSourceName;
            }
        }

        public string StatModSourceDescriptionLocalize {
            get {
                return StatModSourceDescription;
            }
        }

        public ParticipantType ParticipantType {
            get {
                return ParticipantType.ParticipantType_Rules;
            }
        }

        public ICombatParticipant Parent {
            get {
                return null;
            }
        }

        #endregion    

        #region ICombatParticipant Implementation        

        public StatTracker StatTracker {
            get {
                return statTracker;
            }
        }

        /// <summary>
        /// Tests a single bit; e.g. with Current 5 and a flag of 4 the result is true.
        /// </summary>
        public bool HasStatusFlag(StatusFlags flag) {
            return ((this.statusFlags.Current & (int)flag) != 0);
        }

        /// <summary>
        /// Returns the new mask without storing it. E.g. with Current 5, flag 4 and isOn false, the
        /// result is 1 and statusFlags is unchanged.
        /// </summary>
        public int GetUpdatedStatusFlag(StatusFlags flag, bool isOn) {
            int statusFlag = statusFlags.Current;

            if (isOn) {
                statusFlag = statusFlags.Current | (int)flag;
            }
            else {
                statusFlag = statusFlags.Current & ~((int)flag);
            }
            return statusFlag;
        }

        public Statistic<int> GetStatisticStatusFlags() {
            return statusFlags;
        }

        public Army Army {
            get {
                return rulesArmy;
            }
        }

        /// <summary>
        /// Builds a new list on every read, dropping any status effect that is not a Modification.
        /// </summary>
        public List<Modification> Mods {
            get {
                List<StatusEffect> results = rulesArmy.CopyStatusEffectsFor(PID);
                List<Modification> modRes = results.ConvertAll((x) => x as Modification);
                modRes.RemoveAll((x) => x == null);
                return modRes;
            }
        }

        #endregion
    }
}
