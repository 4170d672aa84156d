/*
 * Job that deletes one SavedArmiesV2 row by object id and reports back through an optional
 * callback.
 */
using System.Collections;
using UnityEngine;

public class DeleteArmyFromCloudJob : BackendJob {

    public delegate void DeleteDoneCallback(DeleteArmyFromCloudJob job);

    DeleteArmyFromCloudJob.DeleteDoneCallback doneCallback;
    string id;

    public DeleteArmyFromCloudJob(string armyID, DeleteArmyFromCloudJob.DeleteDoneCallback doneCallback = null) {
        this.doneCallback = doneCallback;
        this.id = armyID;
    }

    public string ArmyID { get { return id; } }

    /// <summary>
    /// The callback runs after the base StopJob has run, so it sees the result that call recorded.
    /// </summary>
    protected override void StopJob(bool didFail, string resultMessage) {
        base.StopJob(didFail, resultMessage);
        if(doneCallback != null) {
            doneCallback(this);
        }
    }

    protected override IEnumerator JobRoutine(MonoBehaviour methodCaller) {
        
        this.progressMessage = Localize.Strings.T("Deleting Army");

        // The object carries only its id and is not fetched before the delete.
        Parse.ParseObject armyToDestroy = new Parse.ParseObject("SavedArmiesV2");
        armyToDestroy.ObjectId = id;
        var cts = new System.Threading.CancellationTokenSource();
        var token = cts.Token;

        var t = armyToDestroy.DeleteAsync(token);
        // The start time is taken once before the loop begins, so every check measures from
        // that point.
        float startTime = Time.timeSinceLevelLoad;
        while(WaitForTask(t, startTime, cts)) {
            yield return null;
        }
        
        // If the job is already finished after the wait, no success is reported from here.
        if (!IsFinished) {
            StopJob(false, Localize.Strings.T("Deleted Army"));
        }
    }
}
