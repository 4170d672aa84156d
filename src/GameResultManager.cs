using System;
using System.Collections;
using System.IO;
using UnityEngine;
using ZENVORIA.Json;
using ZENVORIA.Logging;

/// <summary>
/// Keeps the result logs of matches, one JSON file per match named after its game id under
/// CurrentResultPath, and uploads each finished log, deleting it once it is stored.
/// </summary>
public class GameResultManager : LazySingletonBehavior<GameResultManager>
{
    private static ILog log = ZENVORIA.Logging.Logger.GetLogger("GameResultManager");

    public static string CurrentResultPath
    {
        get { return Path.Combine(Application.persistentDataPath, "Results"); }
    }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// A writer that adds to the match's log file, creating it when there is none yet.
    /// </summary>
    public JsonWriter CreateWriterForTracking(Guid gameId)
    {
        if (!Directory.Exists(CurrentResultPath))
        {
            Directory.CreateDirectory(CurrentResultPath);
        }
        StreamWriter output = new StreamWriter(Path.Combine(CurrentResultPath, gameId + ".json"), true);
        return new JsonWriter(output, false, true);
    }

    public static Hashtable DecodeResultFile(string filename)
    {
        return fastJSON.JSON.Parse(File.ReadAllText(filename)) as Hashtable;
    }

    /// <summary>
    /// Uploads a finished match log; the file is removed once stored, or when it cannot be read.
    /// </summary>
    public void UploadResult(Guid gameId)
    {
        StartCoroutine(UploadRoutine(Path.Combine(CurrentResultPath, gameId + ".json")));
    }

    private IEnumerator UploadRoutine(string filename)
    {
        GameResultUploadJob job = new GameResultUploadJob(filename);
        yield return job.StartJob(this);
        if (!job.IsFinished || (job.Failed && !job.UnrecoverableFailure))
        {
            log.Warn("Result " + filename + " not uploaded: " + job.Message);
            yield break;
        }
        if (job.Failed)
        {
            log.Error("Result " + filename + " cannot be uploaded: " + job.Message);
        }
        File.Delete(filename);
    }
}
