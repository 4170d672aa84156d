/*
 * Fetches every object in the Parse "Advertisements" class and expands each enabled one into one
 * Advertisement per listed slot. The collected list is passed to the callback whenever the job
 * stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Threading;
using Parse;
using Localize;
using System.Security.Cryptography;

public class GetAdvertisementsJob : BackendJob
{

    public delegate void GotAdvertisementsCallback(List<AdvertisementWidgetV7.Advertisement> advertisements);
    private GotAdvertisementsCallback callback;
    private List<AdvertisementWidgetV7.Advertisement> advertisements = new List<AdvertisementWidgetV7.Advertisement>();

    public GetAdvertisementsJob(GotAdvertisementsCallback callback)
    {
        this.callback = callback;
    }

    /// <summary>
    /// Runs on every stop, including failure or timeout, so the callback may receive an empty or
    /// partial list.
    /// </summary>
    protected override void StopJob(bool didFail, string resultMessage)
    {
        base.StopJob(didFail, resultMessage);
        if(callback != null)
        {
            callback(advertisements);
        }
    }

    protected override IEnumerator JobRoutine(MonoBehaviour owner)
    {
        var startTime = Time.timeSinceLevelLoad;
        CancellationTokenSource tokenSource = new CancellationTokenSource();
        CancellationToken token = tokenSource.Token;

        var newsFeedQuery = ParseObject.GetQuery("Advertisements");
        var task = newsFeedQuery.FindAsync(token);
        // Yields one frame at a time until the query completes; a cancel or timeout cancels the
        // token, and the task then fails the check below.
        while (WaitForTask(task, startTime, tokenSource))
        {
            yield return null;
        }
        string error = null;
        if (!TaskSuccess(task, out error))
        {
            StopJob(true, Strings.T("Unable To Grab Advertisements"));
            yield break;
        }

        foreach (var parseObject in task.Result)
        {
            try
            {
                // A missing field or a value of the wrong type throws; the catch below skips that
                // object, but ads already added from it remain.
                bool enabled = (bool)parseObject["enabled"];
                if (!enabled) continue;

                string imageName = (string)parseObject["imageName"];
                string url = (string)parseObject["url"];
                string adSlotsString = (string)parseObject["AdSlots"];

                // For example, "1, 3" splits into "1", "" and "3"; the empty piece is skipped,
                // which gives ads for slots 1 and 3. A non-numeric slot makes int.Parse throw.
                var adSlots = adSlotsString.Split(' ', '\t', ',');
                foreach(var slot in adSlots)
                {
                    if (string.IsNullOrEmpty(slot)) continue;
                    advertisements.Add(new AdvertisementWidgetV7.Advertisement(url, imageName, int.Parse(slot)));
                }
            }
            catch
            {
                log.Error("Unable to grab data from parse object");
            }
        }

        StopJob(false, "got ads");
        yield break;
    }

}
