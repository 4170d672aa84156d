/*
 * Reads a relic's cargo size and code from its content JSON, on top of the shared figure data, and
 * looks up its localized name.
 */
using System.Collections;

namespace GolemArcana
{
    public class RelicMetaData : MetaData
    {
        public CargoCapacity Size { get; private set; }
        public int OIDCode { get; private set; }

        public RelicMetaData(Hashtable json) : base(json)
        {
            Size = ReadEnum(json, "size", default(CargoCapacity));
            // Stays -1 when "oidCode" is missing or not a JSON number.
            OIDCode = ReadInt(json, "oidCode", -1);
        }

        public string LocalizedName(string culture)
        {
            return LocalizedText(string.Format("relic_{0}_name", FigureNumber), culture);
        }
    }
}
