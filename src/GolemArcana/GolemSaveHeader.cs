/*
 * Holds a snapshot of a match for the save list. The constructor reads the scenario's id, name and
 * description from a GameModel, adds one PlayerState per army other than the world army, and
 * stamps the UTC creation time. The type is marked serializable, and scenarioId is an optional
 * field, so a header saved without it still loads with the field left null. Callers read through
 * properties; after construction only the scenario id and a player's network id can change.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using ZENVORIA.Logging;

namespace GolemArcana {

    /// <summary>
    /// One player's details held by value; because it is a struct, changing a copy taken from the
    /// list leaves the list unchanged.
    /// </summary>
    [Serializable]
    public struct PlayerState {
        public string playerName;
        public string accountId;
        public string networkId;
        public BannerClip bannerClip;

        /// <summary>
        /// The victory points held and the scenario's limit for that army, as they stood when the
        /// header was built.
        /// </summary>
        public int vp;
        public int vpLimit;
        public Faction faction;

        public PlayerState(string playerName, string accountId, string networkId, int vp, int vpLimit, Faction faction, BannerClip bannerClip) {
            this.playerName = playerName;
            this.accountId = accountId;
            this.networkId = networkId;
            this.bannerClip = bannerClip;

            this.vp = vp;
            this.vpLimit = vpLimit;
            this.faction = faction;
        }

    }

    [Serializable]
    public class GolemSaveHeader {
        [NonSerialized]
        private static ILog log = ZENVORIA.Logging.Logger.GetLogger("Save.Header");

        private string fileName;
        private string scenarioName;
        private string scenarioDescription;
        private DateTime creation;

        private List<PlayerState> playerStates;

        public string FileName {
            get {
                return fileName;
            }
        }

        public string ScenarioName {
            get {
                return scenarioName;
            }
        }

        public string ScenarioDescription {
            get {
                return scenarioDescription;
            }
        }

        /// <summary>
        /// Returns a new array on each call, so edits to it do not reach the header.
        /// </summary>
        public PlayerState[] PlayerStates {
            get {
                return playerStates.ToArray();
            }
        }

        public DateTime Creation {
            get {
                return creation;
            }
        }

        [OptionalField]
        private string scenarioId;
        /// <summary>
        /// False for a header that loaded without the field, where scenarioId stays null.
        /// </summary>
        public bool HasScenarioId {
            get {
                return !string.IsNullOrEmpty(scenarioId);
            }
        }
        public string ScenarioId {
            get {
                return scenarioId;
            }
        }
        public void SetScenarioId( string scenarioId ) {
            this.scenarioId = scenarioId;
        }

        public bool AllGuestGame {
            get {
                // A null list gives false; an empty list gives true, because no player breaks the
                // rule.
                if (playerStates != null) {
                    foreach (PlayerState playerState in playerStates)
                        if (playerState.accountId != "Guest")
                            return false;
                    return true;
                }
                return false;
            }
        }

        public GolemSaveHeader(string name, GameModel source) {
            fileName = name;

            scenarioId = source.activeScenario.scenarioID;
            scenarioName = source.activeScenario.uiRep.name;
            scenarioDescription = source.activeScenario.uiRep.description;

            playerStates = new List<PlayerState>();
            foreach (Army army in source.Armies) {
                // The world army is left out, so the states follow the player armies in the
                // model's order.
                if (army == source.WorldArmy) {
                    continue;
                }
                playerStates.Add( new PlayerState( army.Username,
                                                   army.AccountID,
                                                   army.playerId,
                                                   army.VictoryPoints,
                                                   source.activeScenario.GetVictoryPointLimit( army ),
                                                   army.Faction,
                                                   army.BannerClip ) );
            }
            creation = DateTime.UtcNow;
        }

        public void UpdatePlayerStateNetworkId( string accountId, string networkId ) {
            // Each state is a copy, so the change must be written back at its index; only the
            // first matching account changes.
            for (int idx = 0 ; idx < playerStates.Count ; idx++) {
                var state = playerStates[idx];

                if (state.accountId == accountId) {
                    state.networkId = networkId;
                    playerStates[idx] = state;
                    return;
                }
            }
            // For an unknown account the list is left as it was and a warning is logged.
            log.Warn("UpdatePlayerStateNetworkId couldn't find account ID: " + accountId);
        }
    }
}
