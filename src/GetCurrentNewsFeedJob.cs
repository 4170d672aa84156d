/*
 * Fetches one object from the Parse "NewsFeed" class by the configured ID, then passes its
 * feedData string to the callback and keeps it in ReceivedMessage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;
using Parse;
using Localize;

public class GetCurrentNewsFeedJob : BackendJob {

    public delegate void MessageReceivedCallback(string message);

    private const string TABLE_NAME = "NewsFeed";
    private const string FILED_NAME = "feedData";

    private MessageReceivedCallback messageReceivedCallback;
    /// <summary>
    /// The object ID comes from the build configuration.
    /// </summary>
    private string OBJECT_ID = BuildConfiguration.MESSAGE_OF_THE_DAY_OBJECT_ID;

    private string receivedMessage = string.Empty;

    public GetCurrentNewsFeedJob(MessageReceivedCallback messageReceivedCallback)
    {
        this.messageReceivedCallback = messageReceivedCallback;
    }

    public string ReceivedMessage
    {
        get
        {
            return receivedMessage;
        }
    }

    protected override IEnumerator JobRoutine(MonoBehaviour owner)
    {
        var startTime = Time.timeSinceLevelLoad;
        CancellationTokenSource tokenSource = new CancellationTokenSource();
        CancellationToken token = tokenSource.Token;

        var newsFeedQuery = ParseObject.GetQuery(TABLE_NAME);
        var task = newsFeedQuery.GetAsync(OBJECT_ID, token);
        while (WaitForTask(task, startTime, tokenSource))
        {
            yield return null;
        }
        string error = null;
        if (!TaskSuccess(task, out error))
        {
            StopJob(true, Strings.T("Unable To Grab Feed"));
            yield break;
        }

        // Reached only after a successful fetch; on failure the callback is not called, and
        // ReceivedMessage stays empty.
        receivedMessage = task.Result.Get<string>(FILED_NAME);
        if (messageReceivedCallback != null)
        {
            messageReceivedCallback(receivedMessage);
        }

        StopJob(false, Strings.T("Grabed News Feed"));
    }

}
