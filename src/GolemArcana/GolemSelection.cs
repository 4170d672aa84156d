/*
 * Serializable record of one chosen golem with its army order index, assigned knights and relic.
 */
using UnityEngine;

namespace GolemArcana {
	[System.Serializable]
	public struct GolemSelection {
		public string golemId;
		public int armyOrderIdx;
		public string[] assignedKnights;
		public string assignedRelic;
	}
}
