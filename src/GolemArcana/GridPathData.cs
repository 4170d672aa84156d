using System;

namespace GolemArcana
{
    /// <summary>
    /// What a path search learned about one region: the movement points spent to reach it, the
    /// steps taken, and the region it was reached from.
    /// </summary>
    [Serializable]
    public class GridPathData
    {
        public int cost;
        public int steps;
        [NonSerialized]
        public Region previous;
    }
}
