/*
 * Reads a golem's class, codex, faction and code from its content JSON on top of the shared
 * metadata, and builds its name key.
 */
using System.Collections;

namespace GolemArcana
{
    public class GolemMetaData : MetaData
    {
        public GolemClass Class { get; private set; }
        public Codex Codex { get; private set; }
        public Faction Faction { get; private set; }
        public int OIDCode { get; private set; }

        public GolemMetaData(Hashtable json) : base(json)
        {
            Class = ReadEnum(json, "golemClass", default(GolemClass));
            Codex = ReadEnum(json, "codex", default(Codex));
            Faction = ReadEnum(json, "faction", default(Faction));
            OIDCode = ReadInt(json, "oidCode", -1);
        }

        public string LocalizedName(string culture)
        {
            // The key is built from the figure number: "12" gives "golem_12_name".
            return LocalizedText(string.Format("golem_{0}_name", FigureNumber), culture);
        }
    }
}
