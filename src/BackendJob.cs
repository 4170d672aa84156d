/*
 * Base class for server jobs run as Unity coroutines. StartJob records an optional parent and
 * starts the subclass's JobRoutine on the owner. The routine ends by calling StopJob, which sets
 * the finished, failed and message state that callers poll. Subclasses loop on WaitForTask each
 * frame while a Task runs; it cancels the token and stops the job on a cancel by the user or the
 * parent, or on a timeout. TaskFailed and TaskSuccess then classify the completed task. Cancel is
 * refused while a subclass has marked a critical write section.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using ZENVORIA.Logging;
using Localize;

public abstract class BackendJob
{
    protected static readonly ILog log = ZENVORIA.Logging.Logger.GetLogger("BackendJob");

    private bool finished;
    private bool failed;
    private bool cancelled;
    /// <summary>
    /// CriticalWriteSection(true) turns this off, so Cancel only logs a warning.
    /// </summary>
    private bool canCancel = true;
    private BackendJob parent;

    /// <summary>
    /// Timeout is off by default; the three-second period applies only once the timeout StartJob
    /// overload enables it.
    /// </summary>
    protected bool canTimeOut;
    protected float timeOutPeriod = 3f;

    private string message = string.Empty;
    protected string progressMessage = string.Empty;

    protected abstract IEnumerator JobRoutine(MonoBehaviour owner);

    #region Helper Accessors

    /// <summary>
    /// Looks only at the direct parent's own Cancelled flag.
    /// </summary>
    protected bool ParentCancelled
    {
        get
        {
            return parent == null ? false : parent.Cancelled;
        }
    }

    protected void CriticalWriteSection(bool enabled)
    {
        canCancel = !enabled;
    }

    /// <summary>
    /// Overrides add callbacks after calling this. Each call overwrites the earlier result, so the
    /// last call wins.
    /// </summary>
    protected virtual void StopJob(bool didFail, string resultMessage)
    {
        finished = true;
        failed = didFail;
        message = resultMessage;
        if(failed)
        {
            log.Info("BackendJob Failed: " + resultMessage);
        }
    }

    #endregion

    #region Backend Job Accessors

    public bool CanCancel
    {
        get
        {
            return canCancel;
        }
    }

    public bool Cancelled
    {
        get
        {
            return cancelled;
        }
    }

    public bool IsFinished
    {
        get
        {
            return finished;
        }
    }

    public bool Failed
    {
        get
        {
            return failed;
        }
    }

    public string Message
    {
        get
        {
            return message;
        }
    }

    public string ProgressMessage
    {
        get
        {
            return progressMessage;
        }
    }

    /// <summary>
    /// Only sets a flag; the running task is cancelled on the next WaitForTask call.
    /// </summary>
    public void Cancel()
    {
        if(canCancel)
        {
            cancelled = true;
        }
        else
        {
            log.Warn("Couldn't Cancel, 'canCancel' set to false");
        }
    }

    /// <summary>
    /// Returns true while the caller should keep yielding, even after a stop, until the task itself
    /// completes. Once the token is cancelled, it skips the checks, so StopJob runs once. Example:
    /// startTime 5.0 with a 3-second period times out once Time.timeSinceLevelLoad passes 8.0.
    /// </summary>
    protected virtual bool WaitForTask(Task task, float startTime, CancellationTokenSource tokenSource)
    {
        if(!task.IsCompleted)
        {
            if(tokenSource.Token.IsCancellationRequested)
            {
                return true; ;
            }
            bool localCancel = this.Cancelled || this.ParentCancelled;
            bool localTimeout = (canTimeOut && (Time.timeSinceLevelLoad - startTime) > timeOutPeriod);
            if(localCancel || localTimeout)
            {
                tokenSource.Cancel();
                StopJob(true, localCancel ? Strings.T("User Cancelled") : Strings.T("Server Communication Timed Out."));
            }
            return true;
        }

        return false;
    }

    protected virtual bool WaitForTask<T>(Task<T> task, float startTime, CancellationTokenSource tokenSource)
    {
        if (!task.IsCompleted)
        {
            // Unlike the non-generic version, this skips the checks only when the job has also
            // failed; StopJob here always passes true, so the result is the same.
            if (tokenSource.Token.IsCancellationRequested && this.Failed)
            {
                return true; 
            }
            bool localCancel = this.Cancelled || this.ParentCancelled;
            bool localTimeout = (canTimeOut && (Time.timeSinceLevelLoad - startTime) > timeOutPeriod);
            if (localCancel || localTimeout)
            {
                tokenSource.Cancel();
                StopJob(true, localCancel ? Strings.T("User Cancelled") : Strings.T("Server Communication Timed Out."));
            }
            return true;
        }

        return false;
    }

    protected bool TaskFailed(Task task, string faultedMessage)
    {
        // Also true when the job is already finished, for example by a timeout in WaitForTask. In
        // that case the earlier message is kept, because StopJob only runs when the job isn't
        // finished.
        if (IsFinished || task.IsFaulted || task.IsCanceled)
        {
            if(task.Exception != null)
            {
                log.Warn("Caught Task Exception in " + this.GetType().Name +":\n" + task.Exception);
            }
            if (!IsFinished)
            {
                StopJob(true, faultedMessage);
            }
            return true;
        }

        return false;
    }

    protected bool TaskFailed<T>(Task<T> task, string faultedMessage)
    {
        if (IsFinished || task.IsFaulted || task.IsCanceled)
        {
            if (task.Exception != null)
            {
                log.Warn("Caught Task Exception:\n" + task.Exception);
            }
            if (!IsFinished)
            {
                StopJob(true, faultedMessage);
            }
            return true;
        }

        return false;
    }

    protected static bool TaskSuccess(Task t, out string error)
    {
        return TaskUtil.TaskSuccess(t, out error);
    }

    /// <summary>
    /// Timeout state is left as it is, off unless set earlier.
    /// </summary>
    public Coroutine StartJob(MonoBehaviour owner, 
                              BackendJob parentJob = null)
    {
        this.parent = parentJob;
        return owner.StartCoroutine(JobRoutine(owner));
    }

    /// <summary>
    /// The period is measured from the startTime each JobRoutine records when it begins.
    /// </summary>
    public Coroutine StartJob(MonoBehaviour owner,
                              float timeoutInSeconds, 
                              BackendJob parentJob = null)
    {
        this.parent = parentJob;
        canTimeOut = true;
        timeOutPeriod = timeoutInSeconds;
        return owner.StartCoroutine(JobRoutine(owner));
    }

    #endregion
}
