/*
 * Loads a shared catalogue of action definitions from a JSON data file and builds game actions
 * from it by name. Init asks ContentManager for the file asynchronously, and the callback decodes
 * the bytes as UTF-8, parses them with fastJSON and keeps four lists of entry tables. Every lookup
 * first requires Ready, which needs both the finished load and an environment given to
 * SetActiveEnvironment, in either order. Each Create method scans one list for the first entry
 * whose "name" equals the requested name and has the environment, or an Outcome, build the object
 * from it. The Get methods return the matching entry table itself.
 */
using System.IO;
using System.Collections;
using UnityEngine;
using ActionEngine;
using ZENVORIA.Logging;
using fastJSON;
using ZENVORIA;

namespace GolemArcana
{
    public class JSONLibrary : SceneSingletonBehavior<JSONLibrary>
    {
        private static ILog log = ZENVORIA.Logging.Logger.GetLogger("JSONLibrary");

        private ActionEnvironment environment;
        /// <summary>
        /// Each list holds the Hashtable entries found under the matching top-level key of the
        /// file; the 'as' cast leaves it null if that key is missing or is not an array.
        /// </summary>
        private ArrayList conditionals;
        private ArrayList outcomes;
        private ArrayList statMods;
        private ArrayList statusEffects;

        private bool loaded;
        public bool Loaded { get { return loaded; } }
        /// <summary>
        /// Lookups need both conditions, so a finished load alone still throws until
        /// SetActiveEnvironment supplies a non-null environment.
        /// </summary>
        public bool Ready { get { return loaded && environment != null; } }

        #region Singleton Live Cycle
        public override void Awake()
        {
            base.Awake();
            // Both the component and its GameObject are marked, so the loaded lists and the
            // environment survive scene changes.
            DontDestroyOnLoad(this);
            DontDestroyOnLoad(gameObject);
        }
        #endregion

        public void Init()
        {
            log.Debug("Init JSONLibrary");
		
            string libPath = LazySingletonBehavior<ContentManager>.Instance.GetJSONDataFileByName("core_library");
            // The load is requested here, but loaded stays false until this callback runs, so
            // callers must check Loaded or Ready before creating anything.
            LazySingletonBehavior<ContentManager>.Instance.LoadContentAsync(libPath, delegate(string url, byte[] bytes)
            {
                if (bytes == null)
                {
                    string error = "Can't open JSONlibrary at path " + libPath;
                    log.Error(error);
                    throw new FileNotFoundException(error);
                }

                string json = System.Text.Encoding.UTF8.GetString(bytes);
			
                if (json == null)
                {
                    string error = "Could not decode JSONLibrary byte data " + bytes.Length;
                    log.Error(error);
                    throw new System.Exception(error);
                }
			
                Hashtable library = JSON.Parse(json) as Hashtable;
                if (library == null)
                {
                    throw new System.FormatException("Couldn't decode JSONLibrary");
                }

                conditionals = library["Conditionals"] as ArrayList;
                outcomes = library["Outcomes"] as ArrayList;
                statMods = library["StatMods"] as ArrayList;
                statusEffects = library["StatusEffects"] as ArrayList;

                // Set only after all four lists are assigned, so Ready never reports a half-filled
                // library.
                loaded = true;
			
            }, null, true);
        }
	
        public void SetActiveEnvironment(ActionEnvironment environment)
        {
            this.environment = environment;
        }

        public Action CreateAction(string name)
        {
            if (!Ready)
            {
                throw new System.InvalidOperationException("JSON Library cannot be used until file load is complete");
            }

            Action result;

            // Categories are tried in a fixed order, so a name present in several lists resolves
            // to the first: conditionals, then outcomes, stat mods and status effects. A null from
            // one category, including a stat mod or status effect that fails its type cast, falls
            // through to the next, and null is returned if none matches.
            result = CreateConditional(name);
            if (result != null) return result;

            result = CreateOutcome(name);
            if (result != null) return result;

            result = CreateStatMod(name);
            if (result != null) return result;

            result = CreateStatusEffect(name);
            if (result != null) return result;

            return null;
        }

        public Action CreateConditional(string name)
        {
            if (!Ready)
            {
                throw new System.InvalidOperationException("JSON Library cannot be used until file load is complete");
            }

            foreach (Hashtable data in conditionals)
            {
                // Entries without a "name" key are skipped, the comparison is exact and
                // case-sensitive, and only the first match is used.
                if (data.ContainsKey("name") && (data["name"] as string) == name)
                {
                    return environment.CreateActionFromJson(data);
                }
            }
            return null;
        }

        public Outcome CreateOutcome(string name)
        {
            if (!Ready)
            {
                throw new System.InvalidOperationException("JSON Library cannot be used until file load is complete");
            }

            foreach (Hashtable data in outcomes)
            {
                if (data.ContainsKey("name") && (data["name"] as string) == name)
                {
                    // Outcomes are built here rather than by the environment: the requested name
                    // goes to the constructor, and the entry's fields are then read with the
                    // active environment.
                    Outcome outcome = new Outcome(name);
                    outcome.FromJSON(environment, data);
                    return outcome;
                }
            }
            return null;
        }
	
        public Hashtable GetOutcomeJSON(string name)
        {
            if (!Ready)
            {
                throw new System.InvalidOperationException("JSON Library cannot be used until file load is complete");
            }

            foreach (Hashtable data in outcomes)
            {
                if (data.ContainsKey("name") && (data["name"] as string) == name)
                {
                    // Returns the stored table itself, so any change the caller makes alters what
                    // later lookups of this name build.
                    return data;
                }
            }
            return null;
        }
	
        public Modification CreateStatMod(string name)
        {
            if (!Ready)
            {
                throw new System.InvalidOperationException("JSON Library cannot be used until file load is complete");
            }

            foreach (Hashtable data in statMods)
            {
                if (data.ContainsKey("name") && (data["name"] as string) == name)
                {
                    // Yields null when the environment builds something other than a Modification.
                    return environment.CreateActionFromJson(data) as Modification;
                }
            }
            return null;
        }

        public StatusEffect CreateStatusEffect(string name)
        {
            if (!Ready)
            {
                throw new System.InvalidOperationException("JSON Library cannot be used until file load is complete");
            }

            foreach (Hashtable data in statusEffects)
            {
                if (data.ContainsKey("name") && (data["name"] as string) == name)
                {
                    return environment.CreateActionFromJson(data) as StatusEffect;
                }
            }
            return null;
        }
	
        public Hashtable GetStatusEffectJSON(string name)
        {
            if (!Ready)
            {
                throw new System.InvalidOperationException("JSON Library cannot be used until file load is complete");
            }

            foreach (Hashtable data in statusEffects)
            {
                if (data.ContainsKey("name") && (data["name"] as string) == name)
                {
                    // The same table held in statusEffects, not a copy.
                    return data;
                }
            }
            return null;
        }   
    }
}
