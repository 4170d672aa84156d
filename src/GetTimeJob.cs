/*
 * Reads the server's clock by fetching a fixed object from the Parse "Time" class and taking its
 * UpdatedAt timestamp as the current UTC time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using System.Threading;
using Parse;
using Localize;

public class GetTimeJob : BackendJob {

    /// <summary>
    /// Holds the local UTC time from construction until the job succeeds.
    /// </summary>
    private DateTime time = DateTime.UtcNow;

    public DateTime CurrentTime
    {
        get
        {
            return time;
        }
    }

    protected override IEnumerator JobRoutine(MonoBehaviour owner)
    {
        var startTime = Time.timeSinceLevelLoad;
        CancellationTokenSource tokenSource = new CancellationTokenSource();
        CancellationToken token = tokenSource.Token;

        var newsFeedQuery = ParseObject.GetQuery("Time");
        var task = newsFeedQuery.GetAsync("yfI9oopSrR", token);
        while (WaitForTask(task, startTime, tokenSource))
        {
            yield return null;
        }
        // A cancel or timeout in WaitForTask has already stopped the job with its own message.
        if (IsFinished)
        {
            yield break;
        }

        if (!task.IsFaulted)
        {
            // UpdatedAt is nullable; without it, the job fails instead of reporting the default
            // time.
            if (task.Result.UpdatedAt != null)
            {
                time = (DateTime)task.Result.UpdatedAt;
                StopJob(false, "Got time!");
            }
            else
            {
                StopJob(true, "Couldn't get the updatedAt field from the time object");
            }
        }
        else
        {
            if (task.Exception != null)
            {
                log.Warn("Caught Task Exception:\n" + task.Exception.ToString());
            }
            StopJob(true, "Couldn't get the time from the server");
        }
    }

}
