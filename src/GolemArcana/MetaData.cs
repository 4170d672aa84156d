using System;
using System.Collections;

namespace GolemArcana
{
    /// <summary>
    /// What the army builder needs to list a figure without loading it: its figure number, name and
    /// icon, the development states it is released for and its build points. Read from the same
    /// content file the figure itself is loaded from.
    /// </summary>
    public abstract class MetaData
    {
        public string FigureNumber { get; set; }
        public UIRep UIRep { get; private set; }
        public DevelopmentState DevelopmentState { get; private set; }
        public int TotalBuildPoints { get; private set; }

        protected MetaData(Hashtable json)
        {
            FigureNumber = json["figureNumber"] as string ?? string.Empty;
            UIRep = json["uiRep"] is Hashtable ? JSONInterpreter_Structs.InterpretUIRep((Hashtable)json["uiRep"]) : new UIRep(FigureNumber, string.Empty, string.Empty, string.Empty, null);
            DevelopmentState = ReadEnum(json, "developmentState", DevelopmentState.DevelopmentState_Broken);
            TotalBuildPoints = ReadInt(json, "totalBuildPoints", 0);
        }

        protected static T ReadEnum<T>(Hashtable json, string key, T fallback) where T : struct
        {
            T value;
            string text = json[key] as string;
            if (text != null && Enum.TryParse<T>(text, out value))
            {
                return value;
            }
            return fallback;
        }

        protected static int ReadInt(Hashtable json, string key, int fallback)
        {
            return json[key] is double ? (int)(double)json[key] : fallback;
        }

        /// <summary>
        /// The content string for the key in the given culture, or the UI name when there is none.
        /// </summary>
        protected string LocalizedText(string key, string culture)
        {
            return global::Localize.ContentStrings.TIn(culture, key, UIRep.name);
        }
    }
}
