/*
 * Tracks a multiplayer handshake round: Initialize resets state and registers each non-guest
 * player in ServerManager.playerData as not done, AllPlayersDone checks that every registered
 * entry is true, and Resolve ends the round with an optional result.
 */
namespace GolemArcana
{
    using System.Collections.Generic;
    using UnityEngine;

    public class Handshake
    {
        public bool isWaiting;
        public bool hasSentDone;
        public bool hasSentFinish;
        public bool resolved;
        public bool? success;
        public Dictionary<string, bool> donePlayers = new Dictionary<string, bool>();

        public Handshake()
        {
            this.Initialized = false;
        }

        public bool AllPlayersDone
        {
            get
            {
                // Starts true, so an empty dictionary, for example when only guests are connected,
                // counts as all done.
                bool allDone = true;
                foreach (KeyValuePair<string, bool> pair in this.donePlayers)
                {
                    if (!pair.Value)
                    {
                        allDone = false;
                        break;
                    }
                }
                Debug.LogWarning("Handshake.AllPlayersDone = " + allDone);
                return allDone;
            }
        }

        public bool Initialized { get; private set; }

        public void Clear()
        {
            this.donePlayers.Clear();
            this.isWaiting = false;
            this.hasSentDone = false;
            this.hasSentFinish = false;
            this.resolved = false;
            this.success = null;
        }

        public void Initialize()
        {
            // Clearing first drops IDs from an earlier round; without it, Add would throw on a
            // repeated key.
            this.Clear();
            this.Initialized = true;
            this.isWaiting = true;
            foreach (KeyValuePair<string, PlayerData> pair in ServerManager.playerData)
            {
                if (!ServerManager.IsGuestPlayerID(pair.Key))
                {
                    this.donePlayers.Add(pair.Key, false);
                }
            }
        }

        public void Resolve(bool? result)
        {
            // donePlayers is kept here; only Clear or the next Initialize empties it.
            this.Initialized = false;
            this.isWaiting = false;
            this.resolved = true;
            this.success = result;
        }
    }
}
