using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ZENVORIA.Logging;

namespace GolemArcana
{
    /// <summary>
    /// Saved games: one file per save under SAVE_PATH, holding the header shown in the load list
    /// and the game itself (see SaveRoutine). Saves made in the background run as a SaveJob.
    /// </summary>
    public static class SaveManager
    {
        public const string SAVE_EXT = ".sav";
        private const string AUTO_SAVE_PREF = "AutoSaveEnabled";
        private const string AUTOSAVE_PREFIX = "Autosave ";

        public static readonly string SAVE_PATH = Path.Combine(Application.persistentDataPath, "Saves");

        private static ILog log = ZENVORIA.Logging.Logger.GetLogger("Save.Manager");
        private static SaveJob saveJob;

        /// <summary>
        /// Whether a game is saved at the end of every turn; kept in the player preferences.
        /// </summary>
        public static bool AutoSaveEnabled
        {
            get { return PlayerPrefs.GetInt(AUTO_SAVE_PREF, 1) == 1; }
            set
            {
                PlayerPrefs.SetInt(AUTO_SAVE_PREF, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// True while a background save is writing; asking also notices when it has finished.
        /// </summary>
        public static bool SaveInProgress
        {
            get
            {
                if (saveJob != null && saveJob.Update())
                {
                    saveJob = null;
                }
                return saveJob != null;
            }
        }

        private static string PathTo(string name)
        {
            return Path.Combine(SAVE_PATH, name + SAVE_EXT);
        }

        /// <summary>
        /// Saves the game under the name. An autosave is skipped while another save is still
        /// writing; a background save writes on a thread of its own.
        /// </summary>
        public static bool SaveGame(string name, GameModel model, bool isAutosave, bool inBackground)
        {
            if (SaveInProgress)
            {
                if (isAutosave)
                {
                    log.Info("Skipping autosave " + name + ", a save is in progress");
                    return false;
                }
                log.Warn("Saving " + name + " while a save is in progress");
            }
            if (!Directory.Exists(SAVE_PATH))
            {
                Directory.CreateDirectory(SAVE_PATH);
            }

            GolemSaveHeader header = new GolemSaveHeader(name, model);
            GolemSaveFile save = new GolemSaveFile(name, model);
            if (inBackground)
            {
                saveJob = new SaveJob(PathTo(name), header, save);
                saveJob.Start();
                return true;
            }
            if (!SaveRoutine.Save(PathTo(name), header, save))
            {
                // A save that failed part way would be listed but never load.
                DeleteSave(name);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves the game as its autosave, one per game, replaced every turn; returns the save's
        /// name, or an empty string when nothing was saved.
        /// </summary>
        public static string AutosaveGame(GameModel model)
        {
            string name = AUTOSAVE_PREFIX + model.activeScenario.scenarioID + " " + model.randomSeed;
            return SaveGame(name, model, true, true) ? name : string.Empty;
        }

        /// <summary>
        /// Writes an already loaded save again, e.g. after its header was completed.
        /// </summary>
        public static bool ResaveGame(GolemSaveHeader header, GolemSaveFile save)
        {
            return SaveRoutine.Save(PathTo(header.FileName), header, save);
        }

        public static GolemSaveFile LoadGame(string name)
        {
            return SaveRoutine.LoadGame(name);
        }

        /// <summary>
        /// The headers of every save, newest first; a save whose header cannot be read is left out.
        /// </summary>
        public static GolemSaveHeader[] LoadAllHeaders()
        {
            List<GolemSaveHeader> headers = new List<GolemSaveHeader>();
            if (!Directory.Exists(SAVE_PATH))
            {
                return headers.ToArray();
            }
            foreach (string file in Directory.GetFiles(SAVE_PATH, "*" + SAVE_EXT))
            {
                string error;
                GolemSaveHeader header = SaveRoutine.LoadHeader(Path.GetFileNameWithoutExtension(file), out error);
                if (header == null)
                {
                    log.Warn("Could not read save " + file + ": " + error);
                    continue;
                }
                headers.Add(header);
            }
            headers.Sort((a, b) => b.Creation.CompareTo(a.Creation));
            return headers.ToArray();
        }

        public static void DeleteSave(string name)
        {
            string path = PathTo(name);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
