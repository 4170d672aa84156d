/*
 * Defines serializable data records for a regiment's profile, for per-army objectives with their
 * progress, and for version and hash entries keyed by data id, plus the status enum that
 * objectives carry. Being public-field structs, they hold data only and have no behaviour.
 */
using UnityEngine;
using System;

namespace GolemArcana {
	[Serializable]
    public struct RegimentMakeup
    {
        public UIRep uiRep;
		public string flag;
		public Faction declaredFaction;
		public string declaredLeader;
		public int factionLeaderboardRank;
        public string[] badges;
		public string[] achievements;
		public int victories;
		public string biography;
		public string[] selectedArmies;
	}

    /// <summary>
    /// Unstarted is 0, so a default ArmyObjective starts unstarted. Failed is 3.
    /// </summary>
    public enum ObjectiveStatus
    {
        ObjectiveStatus_Unstarted,
        ObjectiveStatus_Started,
        ObjectiveStatus_Completed,
        ObjectiveStatus_Failed
    }

    [Serializable] 
    public struct ArmyObjective
    {
        public int applicableArmy;
        public UIRep uiRep;
        public ObjectiveStatus status;
        public int intValue;
        public string stringValue;
    }

    [Serializable]
    public struct ArmyVersionNumbers
    {
        public string dataId;
        public string versionNumber;
        public string hash;
    }
}
