/*
 * Job that reads two Version records from Parse by fixed object id and stores each record's
 * currentVersion string, first in VersionNumber and then in DevVersionNumber. The lookups run one
 * after the other on the same coroutine. If the first lookup fails, the job ends as failed. If the
 * second fails, the failure is only logged, and the job still finishes successfully with
 * DevVersionNumber left at INVALID_VERSION_NUMBER.
 */
using System.Collections;
using UnityEngine;

public class CheckVersionNumber : BackendJob {
    public static readonly string INVALID_VERSION_NUMBER = string.Empty;
    
    public CheckVersionNumber() {
        VersionNumber = CheckVersionNumber.INVALID_VERSION_NUMBER;
        DevVersionNumber = CheckVersionNumber.INVALID_VERSION_NUMBER;
    }

    public string VersionNumber {
        get;
        set;
    }

    public string DevVersionNumber {
        get;
        set;
    }

    protected override IEnumerator JobRoutine(MonoBehaviour methodCaller) {

        progressMessage = Localize.Strings.T("Grabbing Version Number");

        var tokenSource = new System.Threading.CancellationTokenSource();
        var token = tokenSource.Token;
        var task = Parse.ParseObject.GetQuery("Version").GetAsync("0ogAjLseyA", token);
        // The start-time argument is read again on every loop pass, so each WaitForTask call gets
        // the current time.
        while(WaitForTask(task, Time.timeSinceLevelLoad, tokenSource)) {
            yield return null;
        }

        // If the job finished during the wait, the task result is not read.
        if (IsFinished) {
            yield break;
        }
        
        if (!task.IsFaulted) {
            var po = task.Result;
            // A missing record is only logged; VersionNumber keeps its initial value and the
            // second lookup still runs.
            if (po != null) {
                this.VersionNumber = po.Get<string>("currentVersion");
                log.Debug("Got Version Number");
            } else {
                log.Warn("Couldn't Find Version Number Field");
            }
        } else {            
            if(task.Exception != null) {
                log.Warn("Caught Task Exception:\n" + task.Exception);
            }        
            StopJob(true, Localize.Strings.T("Couldn't get the version number from the server"));
            yield break;
        }
        
        tokenSource = new System.Threading.CancellationTokenSource();
        token = tokenSource.Token;
        task = Parse.ParseObject.GetQuery("Version").GetAsync("h1DwVA20Gb", token);
        while(WaitForTask(task, Time.timeSinceLevelLoad, tokenSource)) {
            yield return null;
        }

        if(IsFinished) {
            yield break;
        }

        if(!task.IsFaulted) {
            var po = task.Result;
            if(po != null) {
                this.DevVersionNumber = po.Get<string>("currentVersion");
                log.Debug("Got Version Number");
            } else {
                log.Warn("Couldn't Find Version Number Field");
            }
        } else if(task.Exception != null) {
            log.Warn("Failed To Grab Dev Version Number");
            log.Warn("Caught Task Exception:\n" + task.Exception);
        }

        // Reached whether or not the dev lookup succeeded.
        StopJob(false, Localize.Strings.T("Check Version Number Finished"));
    }
}
