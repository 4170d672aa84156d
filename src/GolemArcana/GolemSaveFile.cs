/*
 * Captures a running GameModel as a serializable snapshot and hands parts of it back for loading,
 * checking and step-by-step saving. The constructor copies state from the model, reads several
 * fields by name through reflection on the model's runtime type, and wraps popups and the map in
 * serializer objects. After deserialization, GetLoadableScenario rebuilds the scenario's trigger
 * lookups from its flat trigger list. PrintValidation logs whether the armies' units and status
 * effects are the same instances held in the master tables. InitDebugSaving and
 * GetNextDebugSaveStep split the snapshot into named pieces that a caller pulls one at a time, so
 * InitDebugSaving must run first.
 */
namespace GolemArcana
{
    using ZENVORIA.Logging;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using UnityEngine;

    [Serializable]
    public class GolemSaveFile
    {
        private static ILog log = Logger.GetLogger("Save.File");
        /// <summary>
        /// Left out of serialization, so a deserialized instance has a null header until something
        /// assigns it.
        /// </summary>
        [NonSerialized]
        public GolemSaveHeader header;
        public int randomSeed;
        public GameResultTrackerSerializer gameResultTracker;
        public GameModelParticipant gameModelParticipant;
        public int filterOID;
        public int lastOIDRead;
        public List<int> invalidCodes;
        public Dictionary<string, int> scenarioIntVars;
        public Dictionary<string, string> scenarioStringVars;
        public List<EncounterPopupSerializer> scenarioPopups;
        public List<Region> AllDeploymentZones;
        public List<Region> AllCaptureLocations;
        public List<Region> AllObjectiveMarkers;
        /// <summary>
        /// Private but still serialized; it is exposed only through ActiveScenarioID and
        /// GetLoadableScenario.
        /// </summary>
        private Scenario activeScenario;
        public MapSerializer activeMap;
        public int currentRound;
        public int currentPhase;
        public int currentArmy;
        public int currentArmyOrder;
        public int numberOfPhasesInRound;
        public List<int> armyOrder;
        public List<Army> armies;
        public List<Alliance> alliances;
        /// <summary>
        /// Master tables keyed by id; PrintValidation treats these as the owners that every army's
        /// units must point into, comparing by object identity.
        /// </summary>
        public Dictionary<int, Golem> allGolems;
        public Dictionary<int, Knight> allKnights;
        public Dictionary<int, AncientOne> allAncientOnes;
        public Dictionary<int, Relic> allRelics;
        public int nextUniqueID;
        /// <summary>
        /// Marked optional so data written before these fields existed still deserializes, leaving
        /// them null; the properties below turn that null into an empty value.
        /// </summary>
        [OptionalField]
        private string activeEventId = null;
        [OptionalField]
        private string activeScenarioUnlockCode = null;
        [OptionalField]
        private List<string> autosaveNames = null;
        /// <summary>
        /// Queue of named pieces built by InitDebugSaving and drained by GetNextDebugSaveStep; null
        /// when no steps remain.
        /// </summary>
        private Dictionary<string, object> debugSaveSteps = null;

        public string ActiveEventId
        {
            get
            {
                return (activeEventId == null ? string.Empty : activeEventId);
            }
        }

        public bool HasEventData
        {
            get
            {
                return !string.IsNullOrEmpty(activeEventId);
            }
        }

        public string ActiveScenarioUnlockCode
        {
            get
            {
                return (activeScenarioUnlockCode == null ? string.Empty : activeScenarioUnlockCode);
            }
        }

        /// <summary>
        /// When no names were stored, each call returns a new empty list, so items added to it are
        /// not kept in this object.
        /// </summary>
        public List<string> AutoSaves
        {
            get
            {
                return (autosaveNames == null ? new List<string>() : autosaveNames);
            }
        }

        /// <summary>
        /// Unlike the other accessors, this returns null rather than an empty string when no
        /// scenario is held.
        /// </summary>
        public string ActiveScenarioID
        {
            get
            {
                return (this.activeScenario == null ? null : this.activeScenario.scenarioID);
            }
        }

        public GolemSaveFile()
        {
        }

        public GolemSaveFile(string name, GameModel source)
        {
            // Runtime type of the model, used by the by-name field lookups below that read
            // filterOID, invalidCodes and the four unit tables.
            Type sourceType = source.GetType();
            this.nextUniqueID = ServerManager.GetNextUniqueID();
            this.randomSeed = source.randomSeed;
            // The result tracker is captured only outside the macOS and Windows editors; in the
            // editor gameResultTracker stays null and later appears as a null debug save step.
            if ((Application.platform != RuntimePlatform.OSXEditor) && (Application.platform != RuntimePlatform.WindowsEditor))
            {
                this.gameResultTracker = new GameResultTrackerSerializer(source.Tracker);
            }
            this.gameModelParticipant = source.participant;
            this.filterOID = (int)Utilities.GetFieldComprehensive("filterOID", sourceType).GetValue(source);
            this.lastOIDRead = source.LastOIDRead;
            this.invalidCodes = (List<int>)Utilities.GetFieldComprehensive("invalidCodes", sourceType).GetValue(source);
            this.scenarioIntVars = source.scenarioIntVars;
            this.scenarioStringVars = source.scenarioStringVars;
            // Each popup is wrapped in an EncounterPopupSerializer, producing a new list of the
            // same length and order.
            this.scenarioPopups = source.scenarioPopups.ConvertAll<EncounterPopupSerializer>(delegate (EncounterPopup popup) {
                return new EncounterPopupSerializer(popup);
            });
            this.AllObjectiveMarkers = source.AllObjectiveMarkers;
            this.AllCaptureLocations = source.AllCaptureLocations;
            this.AllDeploymentZones = source.AllDeploymentZones;
            this.activeScenario = source.activeScenario;
            this.activeMap = new MapSerializer(source.activeMap);
            this.currentRound = source.CurrentRound;
            this.currentPhase = source.CurrentPhase;
            this.currentArmy = source.CurrentArmy;
            this.currentArmyOrder = source.CurrentArmyOrder;
            this.numberOfPhasesInRound = source.NumberOfPhasesInRound;
            // Army order is copied into a new list, so later reordering of the model's sequence
            // does not change this snapshot.
            this.armyOrder = new List<int>(source.ArmyOrder);
            this.armies = source.Armies;
            this.alliances = source.Alliances;
            // These casts throw if the named field holds a value of a different type.
            this.allGolems = (Dictionary<int, Golem>)Utilities.GetFieldComprehensive("allGolems", sourceType).GetValue(source);
            this.allKnights = (Dictionary<int, Knight>)Utilities.GetFieldComprehensive("allKnights", sourceType).GetValue(source);
            this.allAncientOnes = (Dictionary<int, AncientOne>)Utilities.GetFieldComprehensive("allAncientOnes", sourceType).GetValue(source);
            this.allRelics = (Dictionary<int, Relic>)Utilities.GetFieldComprehensive("allRelics", sourceType).GetValue(source);
            // Event data comes from GolemEventManager's static state rather than from the model,
            // so it reflects whatever event is active when the save is built.
            this.activeEventId = GolemEventManager.ActiveEventID;
            this.activeScenarioUnlockCode = GolemEventManager.ActiveScenarioUnlockCode;
            this.autosaveNames = source.AutoSaves;
        }

        /// <summary>
        /// Rebuilds the two trigger lookups from allScenarioTriggers and returns the held scenario;
        /// it throws if no scenario is held. New dictionaries are created on every call, so
        /// repeated calls do not double the entries. Example: triggers t1 and t2 on event A and t3
        /// on event B give scenarioTriggers {A: [t1, t2], B: [t3]}. If two triggers share a Name,
        /// the later one wins in namedScenarioTriggers.
        /// </summary>
        public Scenario GetLoadableScenario()
        {
            this.activeScenario.scenarioTriggers = new Dictionary<StatusEffectEvent, List<ScenarioTrigger>>();
            this.activeScenario.namedScenarioTriggers = new Dictionary<string, ScenarioTrigger>();
            foreach (ScenarioTrigger trigger in this.activeScenario.allScenarioTriggers)
            {
                List<ScenarioTrigger> list = null;
                // A missing event gets a fresh list; writing the list back below is what stores a
                // new list, and for an existing list it changes nothing.
                if (!this.activeScenario.scenarioTriggers.TryGetValue(trigger.triggeringEvent, out list))
                {
                    list = new List<ScenarioTrigger>();
                }
                list.Add(trigger);
                this.activeScenario.scenarioTriggers[trigger.triggeringEvent] = list;
                this.activeScenario.namedScenarioTriggers[trigger.Name] = trigger;
            }
            return this.activeScenario;
        }

        /// <summary>
        /// Diagnostic pass that only logs. For each army it checks that every golem, knight,
        /// ancient one and relic the army reaches is the same object as a value in the matching
        /// master table. The check uses reference identity, so an equal-looking copy still fails.
        /// Each check scans the whole table, so cost grows with units times table size. Progress
        /// lines use Warn and misses use Error.
        /// </summary>
        public void PrintValidation()
        {
            foreach (Army army in this.armies)
            {
                // The count logged is the size of the whole table, not the number of golems in
                // this army.
                log.Warn("Attempting to validate " + this.allGolems.Count + " Golems");
                // The error flag is reset before each unit kind and set from inside the delegate,
                // so the "All ... validated" line reflects only that kind for this army.
                bool error = false;
                army.ForEachGolem(delegate (Golem golem) {
                    bool found = false;
                    foreach (Golem golem2 in this.allGolems.Values)
                    {
                        if (ReferenceEquals(golem, golem2))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        GolemSaveFile.log.Error("Could not validate Golem Reference: " + golem.Name);
                        error = true;
                    }
                });
                if (!error)
                {
                    log.Warn("All Golems validated for " + army.ArmyName);
                }
                log.Warn("Attempting to validate " + this.allKnights.Count + " Knights");
                error = false;
                army.ForEachKnight(delegate (Knight knight) {
                    bool found = false;
                    foreach (Knight knight2 in this.allKnights.Values)
                    {
                        if (ReferenceEquals(knight, knight2))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        GolemSaveFile.log.Error("Could not validate Knight Reference: " + knight.Name);
                        error = true;
                    }
                });
                if (!error)
                {
                    log.Warn("All Knights validated for " + army.ArmyName);
                }
                log.Warn("Attempting to validate " + this.allAncientOnes.Count + " AncientOnes");
                error = false;
                army.ForEachAncientOne(delegate (AncientOne ancient) {
                    bool found = false;
                    foreach (AncientOne ancient2 in this.allAncientOnes.Values)
                    {
                        if (ReferenceEquals(ancient, ancient2))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        GolemSaveFile.log.Error("Could not validate AncientOne Reference: " + ancient.Name);
                        error = true;
                    }
                });
                if (!error)
                {
                    log.Warn("All AncientOnes validated for " + army.ArmyName);
                }
                log.Warn("Attempting to validate " + this.allRelics.Count + " Relics");
                error = false;
                army.ForEachRelic(delegate (Relic relic) {
                    bool found = false;
                    foreach (Relic relic2 in this.allRelics.Values)
                    {
                        if (ReferenceEquals(relic, relic2))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        GolemSaveFile.log.Error("Could not validate Relic Reference: " + relic.Name);
                        error = true;
                    }
                });
                if (!error)
                {
                    log.Warn("All Relics validated for " + army.ArmyName);
                }
                // Status effects an army owns must appear among the effects created by some army,
                // which may be the same army; the search stops at the first army holding the same
                // instance.
                log.Warn("Attempting to validate " + army.OwnedStatusEffects.Count + " Owned StatusEffects");
                error = false;
                foreach (StatusEffect effect in army.OwnedStatusEffects)
                {
                    bool found = false;
                    foreach (Army army2 in this.armies)
                    {
                        foreach (StatusEffect effect2 in army2.CreatedStatusEffects)
                        {
                            if (ReferenceEquals(effect, effect2))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found)
                        {
                            break;
                        }
                    }
                    if (!found)
                    {
                        log.Error("Could not validate StatusEffect Reference: " + effect.Name);
                        error = true;
                    }
                }
                if (!error)
                {
                    log.Warn("All StatusEffects validated for " + army.ArmyName);
                }
            }
        }

        /// <summary>
        /// Fills the step queue with 24 named entries taken from the snapshot's fields and returns
        /// that count, which tells a caller how many GetNextDebugSaveStep calls to make. Calling it
        /// again discards any steps not yet taken. Value-type fields are boxed into the dictionary
        /// at this moment, so later changes to them are not seen by the steps.
        /// </summary>
        public int InitDebugSaving()
        {
            this.debugSaveSteps = new Dictionary<string, object>();
            this.debugSaveSteps.Add("Random Seed", this.randomSeed);
            this.debugSaveSteps.Add("Game Result Tracker", this.gameResultTracker);
            this.debugSaveSteps.Add("Game Model Participant", this.gameModelParticipant);
            this.debugSaveSteps.Add("Filer OID", this.filterOID);
            this.debugSaveSteps.Add("Last OID Read", this.lastOIDRead);
            this.debugSaveSteps.Add("Invalid Codes", this.invalidCodes);
            this.debugSaveSteps.Add("Scenario Int Vars", this.scenarioIntVars);
            this.debugSaveSteps.Add("Scenario String Vars", this.scenarioStringVars);
            this.debugSaveSteps.Add("Scenario Popups", this.scenarioPopups);
            this.debugSaveSteps.Add("Active Scenario", this.activeScenario);
            this.debugSaveSteps.Add("Active Map", this.activeMap);
            this.debugSaveSteps.Add("Current Round", this.currentRound);
            this.debugSaveSteps.Add("Current Phase", this.currentPhase);
            this.debugSaveSteps.Add("Current Army", this.currentArmy);
            this.debugSaveSteps.Add("Current Army Order", this.currentArmyOrder);
            this.debugSaveSteps.Add("Number of phases in Round", this.numberOfPhasesInRound);
            this.debugSaveSteps.Add("Army Order", this.armyOrder);
            this.debugSaveSteps.Add("Armies", this.armies);
            this.debugSaveSteps.Add("Alliances", this.alliances);
            this.debugSaveSteps.Add("All Golems", this.allGolems);
            this.debugSaveSteps.Add("All Knights", this.allKnights);
            this.debugSaveSteps.Add("All Ancient Ones", this.allAncientOnes);
            this.debugSaveSteps.Add("All Relics", this.allRelics);
            this.debugSaveSteps.Add("Next Unique Id - Server", this.nextUniqueID);
            return this.debugSaveSteps.Count;
        }

        /// <summary>
        /// Removes and returns the value of whichever entry the dictionary enumerator yields first.
        /// Enumeration stops before Remove, so the modification never hits an enumerator still in
        /// use. Some values can be null, such as the result tracker when saved in the editor. A
        /// null return therefore does not by itself mean the queue was empty; only that case logs
        /// an error.
        /// </summary>
        public object GetNextDebugSaveStep()
        {
            if (this.debugSaveSteps != null && this.debugSaveSteps.Count > 0)
            {
                Dictionary<string, object>.Enumerator enumerator = this.debugSaveSteps.GetEnumerator();
                enumerator.MoveNext();
                string key = enumerator.Current.Key;
                object obj2 = enumerator.Current.Value;
                this.debugSaveSteps.Remove(key);
                // Once the last step is taken the field goes back to null, so further calls fall
                // through to the error path.
                if (this.debugSaveSteps.Count == 0)
                {
                    this.debugSaveSteps = null;
                }
                log.Info("Returning Debug Save Step " + key);
                return obj2;
            }
            log.Error("GolemSaveFile::GetNextDebugSaveStep Called with no steps available");
            return null;
        }
    }
}
