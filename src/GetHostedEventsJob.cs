/*
 * Fetches the GolemEvent records owned by the current Parse user, newest start time first, and
 * wraps each one in a GolemEvent. JobRoutine runs as a coroutine under BackendJob and polls the
 * query task once per frame. It then finishes through StopJob, which also fires the optional
 * callback, after which GolemEvents can be read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Parse;
using UnityEngine;

public class GetHostedEventsJob : BackendJob
{
	public delegate void OnFinish ();

	private OnFinish callback;
	private List<GolemEvent> golemEvents = new List<GolemEvent>();

	public GetHostedEventsJob(OnFinish callback = null)
	{
		this.callback = callback;
	}

	public List<GolemEvent> GolemEvents {
		get {
			return golemEvents;
		}
	}

	protected override void StopJob (bool didFail, string resultMessage)
	{
		// The base stop logic runs before the callback. The callback takes no arguments and fires
		// the same way on success and on failure.
		base.StopJob (didFail, resultMessage);
		
		if(callback != null)
		{
			callback();
		}
	}
	
	protected override IEnumerator JobRoutine(MonoBehaviour owner)
	{
		float startTime = Time.timeSinceLevelLoad;
		
		CancellationTokenSource tokenSource = new CancellationTokenSource();
		CancellationToken token = tokenSource.Token;
		
		Task<IEnumerable<ParseObject>> task = ParseObject.GetQuery("GolemEvent").OrderByDescending("startTime").WhereEqualTo("owner", ParseUser.CurrentUser).FindAsync(token);
		
		while(WaitForTask(task,startTime, tokenSource))
		{
			yield return null;
		}
		
		string error = null;

		if(!TaskSuccess(task, out error))
		{
			StopJob(true,"Unable To Grab Events: " + error);
			yield break;
		}

		// Results keep the query's descending startTime order. The list is never cleared here, so
		// new entries are added after any already present.
		IEnumerator<ParseObject> enumerator = task.Result.GetEnumerator();
		while(enumerator.MoveNext())
		{
			ParseObject parseObject = enumerator.Current;
			golemEvents.Add(new GolemEvent(parseObject));
		}
		
		StopJob(false, "Grabbed Events");
	}
}
