/*
 * Makes the user with a given object ID and session token the current Parse user, stores it in
 * NewActiveUser, and runs an optional callback whenever the job stops. If that user is already
 * current it is reused with no server call; otherwise ParseUser.BecomeAsync is polled once per
 * frame.
 */
using System.Collections;
using System.Threading;

using UnityEngine;

using Localize;
using Parse;

public class BecomeActiveParseUser : BackendJob
{
	public delegate void OnFinish();

	// input
	private string objectID;
	private string sessionToken;

	// output
	private ParseUser newActiveUser;
	private OnFinish callback;

	public BecomeActiveParseUser(string objectID, string sessionToken, OnFinish callback)
	{
		this.callback = callback;

		// A missing token stops the job from the constructor; the callback is stored first so it
		// also fires for this early stop.
		if (string.IsNullOrEmpty(sessionToken))
		{
			StopJob(true, Localize.Strings.T("Can't Make User Become Acitve, Session Token is NOT valid"));
		}

		this.objectID = objectID;
		this.sessionToken = sessionToken;
	}

	public BecomeActiveParseUser(Account account, OnFinish callback)
	{
		this.callback = callback;

		// A null account returns before any field is set; JobRoutine then sees IsFinished and
		// exits.
		if (account == null)
		{
			StopJob(true, Localize.Strings.T("Can't Make User Bcome Active, Account is NULL"));
			return;
		}

		if (string.IsNullOrEmpty(account.SessionToken))
		{
			StopJob(true, Localize.Strings.T("Can't Make User Become Acitve, Session Token is NOT valid"));
		}

		this.objectID = account.ID;
		this.sessionToken = account.SessionToken;
	}

	public ParseUser NewActiveUser { get { return newActiveUser; } }

	protected override IEnumerator JobRoutine(MonoBehaviour owner)
	{
		if (IsFinished)
		{
			yield break;
		}

		ParseUser currentUser = ParseUser.CurrentUser;

		// Matching is by ObjectId only, so the token is not used when that user is already
		// current.
		if (currentUser == null || currentUser.ObjectId != objectID)
		{
			float startTime = Time.timeSinceLevelLoad;

			var tokenSource = new CancellationTokenSource();
			var token = tokenSource.Token;
			var task = ParseUser.BecomeAsync(sessionToken, token);
			while (WaitForTask(task, startTime, tokenSource))
			{
				yield return null;
			}

			string err = string.Empty;
			if (TaskSuccess(task, out err))
			{
				newActiveUser = task.Result;
				StopJob(false, Localize.Strings.T("Parse Current User Switched to: {0}:{1}", newActiveUser.ObjectId, newActiveUser.Username));
			}
			else
			{
				// err is the message TaskSuccess reported for the failed task.
				StopJob(true, Localize.Strings.T("Unable To Switch Parse Current User with SessionToken") + " (" + err + ")");
			}
		}
		else
		{
			newActiveUser = currentUser;
			StopJob(false, Localize.Strings.T("Account Already Active"));
		}

		yield break;
	}

	protected override void StopJob(bool didFail, string resultMessage)
	{
		base.StopJob(didFail, resultMessage);

		// Runs after the base stop, so the callback sees the job finished with NewActiveUser
		// already set.
		if (callback != null)
		{
			callback();
		}
	}
}
