using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ZENVORIA.Logging;

namespace Localize
{
    /// <summary>
    /// Translations of the game's content (figure names, abilities, descriptions) that ship with the
    /// content rather than with the game: the content file "content_strings", a JSON object with one
    /// table of key to text per culture, e.g. {"en": {"golem_G1_name": "Stone Titan"}}. A key with
    /// no translation gives the text the content itself carries.
    /// </summary>
    public static class ContentStrings
    {
        public const string CONTENT_STRINGS_FILE = "content_strings";

        private static ILog log = ZENVORIA.Logging.Logger.GetLogger("Localize.ContentStrings");
        private static Hashtable tables;

        /// <summary>
        /// The cultures the content has translations for.
        /// </summary>
        public static Strings.Culture[] SupportedCultures
        {
            get
            {
                List<Strings.Culture> cultures = new List<Strings.Culture>();
                Hashtable all = Tables;
                if (all != null)
                {
                    foreach (Strings.Culture culture in Enum.GetValues(typeof(Strings.Culture)))
                    {
                        if (all.ContainsKey(Strings.CultureToString(culture)))
                        {
                            cultures.Add(culture);
                        }
                    }
                }
                return cultures.ToArray();
            }
        }

        public static string T(string key)
        {
            return T(key, key, string.Empty);
        }

        /// <summary>
        /// The current culture's text for the key of the figure's content, or the fallback.
        /// </summary>
        public static string T(string key, string fallback, string figureNumber)
        {
            string text = Lookup(Strings.CultureToString(Strings.culture), key);
            if (text == null)
            {
                log.Debug("No content string " + key + " for " + figureNumber);
                return fallback;
            }
            return text;
        }

        /// <summary>
        /// The text for the key in the named culture, or the fallback.
        /// </summary>
        public static string TIn(string culture, string key, string fallback)
        {
            return Lookup(culture, key) ?? fallback;
        }

        private static string Lookup(string culture, string key)
        {
            Hashtable all = Tables;
            Hashtable table = all == null || culture == null ? null : all[culture] as Hashtable;
            return table == null || key == null ? null : table[key] as string;
        }

        /// <summary>
        /// Read from the content once the content manager knows where it is.
        /// </summary>
        private static Hashtable Tables
        {
            get
            {
                if (tables == null && ContentManager.Instance.Ready)
                {
                    string url = ContentManager.Instance.GetJSONDataFileByName(CONTENT_STRINGS_FILE);
                    try
                    {
                        tables = fastJSON.JSON.Parse(File.ReadAllText(new Uri(url).LocalPath)) as Hashtable ?? new Hashtable();
                    }
                    catch (Exception e)
                    {
                        log.Error("Could not read content strings at " + url + ": " + e.Message);
                        tables = new Hashtable();
                    }
                }
                return tables;
            }
        }
    }
}
