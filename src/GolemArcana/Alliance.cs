/*
 * Keeps an alliance's guid with two lists of army guids, allies and enemies. Adding an army to one
 * list first takes it out of the other. Only ally changes touch the army's own alliance link,
 * through SetAlliance. An army found in neither list counts as neutral.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Parse;

namespace GolemArcana {
    [System.Serializable]
    public class Alliance {
        private int guid;
        private List<int> allies = new List<int>();
        private List<int> enemies = new List<int>();




        public Alliance(int guid) {
            this.guid = guid;
        }

        public int GUID {
            get {
                return this.guid;
            }
        }

        /// <summary>
        /// Returns the live list, so changes made through it skip the cross-list checks and the
        /// army's alliance link.
        /// </summary>
        public List<int> Allies {
            get { return allies; }
        }

        public List<int> Enemies {
            get { return enemies; }
        }

        public bool IsAlly(int armyGUID) {
            if (allies.Contains(armyGUID)) {
                return true;
            }
            return false;
        }

        public bool IsEnemy(int armyGUID) {
            if (enemies.Contains(armyGUID)) {
                return true;
            }

            return false;
        }

        public bool IsNeutral(int armyGUID) {
            if (!allies.Contains(armyGUID) && !enemies.Contains(armyGUID)) {
                return true;
            }
            return false;
        }

        public void AddToAllies(Army army) {
            if (IsEnemy(army.GUID)) {
                RemoveFromEnemies(army);
            }
            allies.Add(army.GUID);
            // Links the army back to this alliance, so the ally list and the army's link stay in
            // step.
            army.SetAlliance(this);
        }

        public void RemoveFromAllies(Army army) {
            allies.Remove(army.GUID);
            // Sets the link to null even when the guid was not in the list.
            army.SetAlliance(null);
        }

        public void AddToEnemies(Army army) {
            if (IsAlly(army.GUID)) {
                // Going through RemoveFromAllies also clears the army's alliance link, so a former
                // ally turned enemy points at no alliance.
                RemoveFromAllies(army);
            }
            enemies.Add(army.GUID);
        }

        public void RemoveFromEnemies(Army army) {
            enemies.Remove(army.GUID);
        }

        /// <summary>
        /// Clears the army's alliance link too when it was an ally, since that goes through RemoveFromAllies.
        /// </summary>
        public void BecomeNeutral(Army army) {
            if (IsAlly(army.GUID)) {
                RemoveFromAllies(army);
            }
            RemoveFromEnemies(army);
        }
    }
}
