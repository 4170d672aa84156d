using System.Threading;

/// <summary>
/// Work that runs on a thread of its own: Start runs ThreadFunction there; the owner then calls
/// Update each frame, and OnFinished runs on the owner's thread once the work is done.
/// </summary>
public abstract class ThreadedJob
{
    private readonly object sync = new object();
    private bool isDone;
    private Thread thread;

    /// <summary>The work itself, run on the job's thread.</summary>
    protected abstract void ThreadFunction();

    /// <summary>Runs on the owner's thread after the work is done.</summary>
    protected abstract void OnFinished();

    private bool IsDone
    {
        get
        {
            lock (sync)
            {
                return isDone;
            }
        }
    }

    public virtual void Start()
    {
        thread = new Thread(Run);
        thread.IsBackground = true;
        thread.Start();
    }

    /// <summary>
    /// True, once, when the work is done (OnFinished has then been called).
    /// </summary>
    public virtual bool Update()
    {
        if (thread != null && IsDone)
        {
            thread = null;
            OnFinished();
            return true;
        }
        return false;
    }

    private void Run()
    {
        try
        {
            ThreadFunction();
        }
        finally
        {
            lock (sync)
            {
                isDone = true;
            }
        }
    }
}
