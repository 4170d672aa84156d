/*
 * Sorts content JSON into four lists by tag, one metadata object per file, and answers queries by
 * development state with new filtered lists. Add fills the lists that the four filters read;
 * ValidateArmyMakeup passes all bits to get every figure.
 */
using System.Collections;
using System.Collections.Generic;

namespace GolemArcana
{
    /// <summary>
    /// The metadata of every golem, knight, relic and ancient one in the content, each read from
    /// the content files under its tag.
    /// </summary>
    public class GolemArcanaMetaData
    {
        public const string GOLEM_TAG = "Golems";
        public const string KNIGHT_TAG = "Knights";
        public const string RELIC_TAG = "Relics";
        public const string ANCIENT_ONE_TAG = "AncientOnes";
        /// <summary>
        /// In the same order as the tag constants, and lists every tag that Add accepts.
        /// </summary>
        public static readonly string[] CONTENT_TAGS = { GOLEM_TAG, KNIGHT_TAG, RELIC_TAG, ANCIENT_ONE_TAG };

        private List<GolemMetaData> golems = new List<GolemMetaData>();
        private List<KnightMetaData> knights = new List<KnightMetaData>();
        private List<RelicMetaData> relics = new List<RelicMetaData>();
        private List<AncientOneMetaData> ancientOnes = new List<AncientOneMetaData>();

        /// <summary>
        /// Adds the figure described by a content file found under the tag.
        /// </summary>
        public void Add(string tag, Hashtable json)
        {
            // A tag that matches no case is dropped without notice.
            switch (tag)
            {
            case GOLEM_TAG: golems.Add(new GolemMetaData(json)); break;
            case KNIGHT_TAG: knights.Add(new KnightMetaData(json)); break;
            case RELIC_TAG: relics.Add(new RelicMetaData(json)); break;
            case ANCIENT_ONE_TAG: ancientOnes.Add(new AncientOneMetaData(json)); break;
            }
        }

        public List<GolemMetaData> GolemsByDevelopmentState(DevelopmentState mask)
        {
            // A figure passes when any of its state bits is in the mask, so a zero mask returns
            // none. Each call returns a new list.
            return golems.FindAll(x => (x.DevelopmentState & mask) != 0);
        }

        public List<KnightMetaData> KnightsByDevelopmentState(DevelopmentState mask)
        {
            return knights.FindAll(x => (x.DevelopmentState & mask) != 0);
        }

        public List<RelicMetaData> RelicsByDevelopmentState(DevelopmentState mask)
        {
            return relics.FindAll(x => (x.DevelopmentState & mask) != 0);
        }

        public List<AncientOneMetaData> AncientOnesByDevelopmentState(DevelopmentState mask)
        {
            return ancientOnes.FindAll(x => (x.DevelopmentState & mask) != 0);
        }
    }
}
