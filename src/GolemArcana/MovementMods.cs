/*
 * Holds movement cost statistics for a unit: one bonus and one modifier for each terrain type,
 * cover level and obstruction amount, plus an "all" bonus and modifier for each of the three
 * categories. Bonuses start at 0 and modifiers at 1.0. The accessors index the arrays directly by
 * the enum's integer value or by the given amount and return the stored Statistic object. Since
 * the arrays can hold null, Statistic is a reference type, so changes made through a returned
 * statistic stay on this instance.
 */
using UnityEngine;

namespace GolemArcana
{
    [System.Serializable]
    public class MovementMods
    {
        // TERRAIN:
        // from 'Unknown' (0) to our max (12):
		
        // COST BONUS
        public Statistic<int> allTerrainCostBonus = new Statistic<int>(0);
        /// <summary>
        /// Twelve entries for indices 0 to 11; index 0 is null, so the terrain accessors return
        /// null for the first terrain value.
        /// </summary>
        protected Statistic<int>[] terrainCostBonuses = new Statistic<int>[]
		{ null, new Statistic<int>(0), new Statistic<int>(0), new Statistic<int>(0),
            new Statistic<int>(0), new Statistic<int>(0), new Statistic<int>(0), new Statistic<int>(0),
            new Statistic<int>(0), new Statistic<int>(0), new Statistic<int>(0), new Statistic<int>(0)
		};

        // COST MOD
        public Statistic<float> allTerrainCostMod = new Statistic<float>(1.0f);
        protected Statistic<float>[] terrainCostMods = new Statistic<float>[]
		{ null, new Statistic<float>(1.0f), new Statistic<float>(1.0f), new Statistic<float>(1.0f),
            new Statistic<float>(1.0f), new Statistic<float>(1.0f), new Statistic<float>(1.0f), new Statistic<float>(1.0f),
            new Statistic<float>(1.0f), new Statistic<float>(1.0f), new Statistic<float>(1.0f), new Statistic<float>(1.0f)
		};

        // COVER:
        // from 'No Cover' (0) to our max (Heavy - 3):
		
        // COST BONUS
        public Statistic<int> allCoverCostBonus = new Statistic<int>(0);
        /// <summary>
        /// Four entries, indices 0 to 3, one for each cover level.
        /// </summary>
        protected Statistic<int>[] coverCostBonuses = new Statistic<int>[]
		{
            new Statistic<int>(0), new Statistic<int>(0),
            new Statistic<int>(0), new Statistic<int>(0)
		};

        // COST MOD
        public Statistic<float> allCoverCostMod = new Statistic<float>(1.0f);
        protected Statistic<float>[] coverCostMods = new Statistic<float>[]
		{
            new Statistic<float>(1.0f), new Statistic<float>(1.0f),
            new Statistic<float>(1.0f), new Statistic<float>(1.0f)
		};
		

        // OBSTRUCTION:
        // from (0 - 4):
		
        // COST BONUS
        public Statistic<int> allObstructionCostBonus = new Statistic<int>(0);
        /// <summary>
        /// Five entries, one for each obstruction amount from 0 to 4.
        /// </summary>
        protected Statistic<int>[] obstructionCostBonuses = new Statistic<int>[]
		{
            new Statistic<int>(0), new Statistic<int>(0), new Statistic<int>(0), new Statistic<int>(0),
            new Statistic<int>(0)
		};

        // COST MOD
        public Statistic<float> allObstructionCostMod = new Statistic<float>(1.0f);
        protected Statistic<float>[] obstructionCostMods = new Statistic<float>[]
		{
            new Statistic<float>(1.0f), new Statistic<float>(1.0f), new Statistic<float>(1.0f), new Statistic<float>(1.0f),
            new Statistic<float>(1.0f)
		};


        #region Get Accessor Functions
        public Statistic<int> TerrainCostBonus(TerrainType type)
        {
            // There is no bounds check: a TerrainType whose integer value is negative or 12 and
            // above throws IndexOutOfRangeException, and 0 returns null.
            Statistic<int> ret = terrainCostBonuses[(int)type];
            return ret;
        }

        public Statistic<float> TerrainCostMod(TerrainType type)
        {
            Statistic<float> ret = terrainCostMods[(int)type];
            return ret;
        }
		
        public Statistic<int> CoverCostBonus(RegionCover type)
        {
            // A RegionCover whose integer value is outside 0 to 3 throws IndexOutOfRangeException.
            Statistic<int> ret = coverCostBonuses[(int)type];
            return ret;
        }

        public Statistic<float> CoverCostMod(RegionCover type)
        {
            Statistic<float> ret = coverCostMods[(int)type];
            return ret;
        }
		
        public Statistic<int> ObstructionCostBonus(int amount)
        {
            // amount must be 0 to 4; any other value, negative included, throws
            // IndexOutOfRangeException.
            Statistic<int> ret = obstructionCostBonuses[amount];
            return ret;
        }

        public Statistic<float> ObstructionCostMod(int amount)
        {
            Statistic<float> ret = obstructionCostMods[amount];
            return ret;
        }
		
        #endregion
    }
}
