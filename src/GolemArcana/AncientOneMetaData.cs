using System.Collections;

namespace GolemArcana
{
    public class AncientOneMetaData : MetaData
    {
        /// <summary>
        /// The store item selling this ancient one; "-1" when none does.
        /// </summary>
        public string SKU { get; private set; }

        public AncientOneMetaData(Hashtable json) : base(json)
        {
            SKU = json["sku"] as string ?? "-1";
        }
    }
}
