/*
 * Job that lists the SavedArmiesV2 rows owned by one id and turns each row into an ArmyReference
 * in CloudArmies. With the second constructor, only the row whose object id equals
 * individualArmyID is kept, and that filter runs on the client after all owned rows are fetched. A
 * row that fails to parse is logged and skipped without stopping the others. Once the query
 * succeeds, the job always ends as successful, even with an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GetSavedArmiesJob : BackendJob {

    public delegate void JobCompleteCallback(GetSavedArmiesJob job);

    GetSavedArmiesJob.JobCompleteCallback completeCallback;

    List<GolemArcana.ArmyReference> cloudArmies = new List<GolemArcana.ArmyReference>();
    string ownerID, individualArmyID;
    
    public GetSavedArmiesJob(string ownerID, JobCompleteCallback jobCompleteCallback = null) {
        this.completeCallback = jobCompleteCallback;
        this.ownerID = ownerID;
        this.individualArmyID = null;
    }

    public GetSavedArmiesJob(string ownerID, string individualArmyID, JobCompleteCallback jobCompleteCallback = null) {
        this.ownerID = ownerID;
        this.completeCallback = jobCompleteCallback;
        this.individualArmyID = individualArmyID;
    }

    public List<GolemArcana.ArmyReference> CloudArmies { get { return cloudArmies; } }

    public string IndividualArmyID { get { return individualArmyID; } }

    protected override void StopJob(bool didFail, string resultMessage) {
        base.StopJob(didFail, resultMessage);
        if(completeCallback != null) {
            completeCallback(this);
        }
    }

    protected override IEnumerator JobRoutine(MonoBehaviour methodCaller) {

        var invariantCultureInfo = System.Globalization.CultureInfo.InvariantCulture;

        this.progressMessage = Localize.Strings.T("Getting saved armies for account");

        float startTime = Time.timeSinceLevelLoad;
        var tokenSource = new System.Threading.CancellationTokenSource();
        var token = tokenSource.Token;

        var query = Parse.ParseObject.GetQuery("SavedArmiesV2").WhereEqualTo("Owner", ownerID);
        var queryTask = query.FindAsync(token);
        while(WaitForTask(queryTask, startTime, tokenSource)) {
            yield return null;
        }        
        if(TaskFailed(queryTask, Localize.Strings.T("Couldn't Get Armies At This Time"))) {
            yield break;
        }

        bool foundArmy = false;
        // foundArmy becomes true for any returned row, including rows later skipped by the filter
        // or by a parse error.
        foreach (var savedArmyJSON in queryTask.Result) {

            foundArmy = true;

            try {

                var armyMakeupJson = savedArmyJSON.Get<string>("ArmyMakeup");
                var armyMakeup = JSONInterpreter_Structs.InterpretArmyMakeup((Hashtable)fastJSON.JSON.Parse(armyMakeupJson));

                var modifiedAt = DateTime.MinValue;
                try {
                    // The string must match this format exactly in the invariant culture; anything
                    // else leaves modifiedAt at DateTime.MinValue.
                    modifiedAt = DateTime.ParseExact(savedArmyJSON.Get<string>("ModifiedDateString"), "MM/dd/yyyy HH:mm:ss", invariantCultureInfo);
                } catch {
                    log.Warn("Unable to parse ModifiedDateString from cloud army! Using min value to keep local if possible.");
                }

                var serverID = savedArmyJSON.ObjectId;

                // Parsing happens before this check, so a malformed row that is not the requested
                // one still logs a warning.
                if (individualArmyID != null && serverID != individualArmyID) {
                    continue;
                }

                GolemArcana.ArmyReference savedArmy = new GolemArcana.ArmyReference(armyMakeup, serverID, modifiedAt, DateTime.MinValue, null);
                cloudArmies.Add(savedArmy);
                
            } catch(System.Exception e) {
                log.Warn("Unable To Get Saved Army: " + e);
            }
        }

        if (foundArmy) {
            this.progressMessage = Localize.Strings.T("Found saved armies");
        } else {
            this.progressMessage = Localize.Strings.T("User has no saved armies");
        }

        // Parse failures above do not change this result.
        StopJob(false, Localize.Strings.T("Grabbed Saved Armies"));
    }
}
