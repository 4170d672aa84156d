using System.Collections;

namespace GolemArcana
{
    public class KnightMetaData : MetaData
    {
        public Codex Codex { get; private set; }
        public Faction Faction { get; private set; }
        /// <summary>
        /// The store item selling this knight; "-1" when none does.
        /// </summary>
        public string SKU { get; private set; }
        private string[] supportedGolems;

        public KnightMetaData(Hashtable json) : base(json)
        {
            Codex = ReadEnum(json, "bloodline", default(Codex));
            Faction = ReadEnum(json, "faction", default(Faction));
            SKU = json["sku"] as string ?? "-1";
            ArrayList golems = json["golemTypes"] as ArrayList;
            if (golems != null && golems.Count > 0)
            {
                supportedGolems = System.Array.ConvertAll(golems.ToArray(), x => (string)x);
            }
        }

        /// <summary>
        /// The golem figures this knight may ride, or null when any golem will do.
        /// </summary>
        public string[] SupportedGolemFiguresNumbers()
        {
            return supportedGolems;
        }
    }
}
