/*
 * Loads the current user's wallet record and copies its counters into properties. The job runs
 * only if the current Parse user's name matches the requested username, ignoring case. It takes
 * the wallet pointer stored on the user under "myWallet", or queries the Wallet class by owner if
 * that pointer is missing, then fetches the record when its data is not loaded or a refresh was
 * asked for. An optional callback receives the job each time it stops.
 */
using System.Collections;
using System.Linq;
using System.Threading;

using UnityEngine;

using Localize;
using Parse;


public class GetWalletJob : BackendJob
{
	private static readonly string REQUIRES_LOGIN = "Cannot sync Wallet if account is not logged in";

	private string username;
	private bool isRefreshTask;

	private System.Action<GetWalletJob> completeCallback;

	public GetWalletJob(string username, System.Action<GetWalletJob> completeCallback = null, bool isRefreshTask = false)
	{
		this.username = username;
		this.completeCallback = completeCallback;
		this.isRefreshTask = isRefreshTask;

		// These defaults remain for any field the wallet lacks, and for a user with no wallet at
		// all.
		VC0 = 0;
		EP = 0;
		EPE0 = 0;
		EPE1 = 0;
		ActiveEPE = string.Empty;
	}

	public int VC0 { get; private set; }
	public int EP { get; private set; }
	public int EPE0 { get; private set; }
	public int EPE1 { get; private set; }
	public string ActiveEPE { get; private set; }

	protected override void StopJob(bool didFail, string resultMessage)
	{
		base.StopJob(didFail, resultMessage);

		if (completeCallback != null)
		{
			completeCallback(this);
		}
	}

	protected override IEnumerator JobRoutine(MonoBehaviour methodCaller)
	{
		ParseUser currentUser = ParseUser.CurrentUser;

		// Case is ignored because callers pass lowercased usernames.
		if (currentUser == null || string.IsNullOrEmpty(username) || !currentUser.Username.Equals(username, System.StringComparison.OrdinalIgnoreCase))
		{
			StopJob(true, REQUIRES_LOGIN);
			yield break;
		}

		var startTime = Time.timeSinceLevelLoad;
		var tokenSource = new CancellationTokenSource();
		var token = tokenSource.Token;

		ParseObject wallet = null;
		if (!currentUser.TryGetValue("myWallet", out wallet))
		{
			log.Info("Querying for missing wallet");
			var queryTask = ParseObject.GetQuery("Wallet").WhereEqualTo("owner", currentUser).FindAsync(token);
			// Yields a frame while WaitForTask reports the task still pending, passing the start
			// time and token source.
			while (WaitForTask(queryTask, startTime, tokenSource))
			{
				yield return null;
			}

			// If the job was stopped while waiting, nothing else is done.
			if (IsFinished)
			{
				yield break;
			}

			// A failed query is only logged: wallet stays null and the job ends with the "never
			// used" success.
			if (queryTask.IsFaulted)
			{
				log.Warn("Could not query for user's missing wallet");
			}
			else
			{
				int resultCount = queryTask.Result.Count();
				if (resultCount > 0)
				{
					// With several matches, the first one returned is used.
					if (resultCount > 1)
					{
						log.Warn("User has multiple wallets!");
					}
					var getResult = queryTask.Result.GetEnumerator();
					getResult.MoveNext();
					wallet = getResult.Current;
				}
			}
		}
	
		if (wallet != null)
		{
			// isRefreshTask forces a fetch even when cached data exists; login and sign-up pass
			// true.
			if (!wallet.IsDataAvailable || isRefreshTask)
			{
				startTime = Time.timeSinceLevelLoad;
				var fetchTask = wallet.FetchAsync(token);
				while (WaitForTask(fetchTask, startTime, tokenSource))
				{
					yield return null;
				}

				if (TaskFailed(fetchTask, Localize.Strings.T("Error fetching wallet")))
				{
					yield break;
				}
			}

			int value;
			if (wallet.TryGetValue("vc0", out value))
			{
				VC0 = value;
			}

			if (wallet.TryGetValue("ep", out value))
			{
				EP = value;
			}

			if (wallet.TryGetValue("epe0", out value))
			{
				EPE0 = value;
			}

			if (wallet.TryGetValue("epe1", out value))
			{
				EPE1 = value;
			}

			string sval;
			if (wallet.TryGetValue("activeEPE", out sval))
			{
				ActiveEPE = sval;
			}
			
			StopJob(false, Localize.Strings.T("Wallet Synchronized"));
		}
		else
		{
			// Having no wallet is reported as success, so AccountLogInJob does not fail for new
			// users.
			StopJob(false, Localize.Strings.T("User has never used wallet"));
		}
	}
}
