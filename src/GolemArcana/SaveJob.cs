/*
 * Passes a save header and save file to SaveRoutine.Save for a given path from ThreadedJob's
 * ThreadFunction override, logs any exception it throws, and logs a completion message in
 * OnFinished.
 */
using System;

using UnityEngine;

namespace GolemArcana
{
    public class SaveJob : ThreadedJob
    {
        string path;
        GolemSaveHeader header;
        GolemSaveFile save;

        public SaveJob(string path, GolemSaveHeader header, GolemSaveFile save)
        {
            this.path = path;
            this.header = header;
            this.save = save;
        }

        protected override void ThreadFunction()
        {
            try
            {
                SaveRoutine.Save(path, header, save);
            }
            catch (Exception e)
            {

                Debug.LogError("Save Job Exception " + e.Message + "\n" + e.StackTrace);
            }

        }

        protected override void OnFinished()
        {
            Debug.Log("Save Job Complete");
        }

    }
}
