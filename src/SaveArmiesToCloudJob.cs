/*
 * Job that uploads an account's saved armies to the SavedArmiesV2 class: all of them, or with the
 * second constructor a single one. An army is saved only when it is the requested single army, has
 * no server id yet, or has a modified time that differs from its last cloud sync; any other army
 * counts as saved without a request. armiesSaved and armiesSetToUpload feed AllArmiesSaved, which
 * a caller reads from the completion callback, because the job itself always ends as successful
 * even when some saves fail.
 */
using System;
using System.Collections;
using UnityEngine;

public class SaveArmiesToCloudJob : BackendJob {

    public delegate void SaveCompleteCallback(SaveArmiesToCloudJob job);

    Account workingAccount = null;
    SaveArmiesToCloudJob.SaveCompleteCallback saveCompleteCallback;
    GolemArcana.ArmyReference individualArmy = null;
    int armiesSaved = 0, armiesSetToUpload = 0;

    public SaveArmiesToCloudJob(Account account, SaveArmiesToCloudJob.SaveCompleteCallback completeCallback) {
        this.workingAccount = account;
        this.saveCompleteCallback = completeCallback;
        this.individualArmy = null;
    }

    public SaveArmiesToCloudJob(Account account, GolemArcana.ArmyReference individualArmy, SaveArmiesToCloudJob.SaveCompleteCallback completeCallback) {
        this.workingAccount = account;
        this.saveCompleteCallback = completeCallback;
        this.individualArmy = individualArmy;
    }

    public GolemArcana.ArmyReference IndividualArmy { get { return individualArmy; } }

    /// <summary>
    /// For a single army the target is 1, so this is true only if that army was found in the
    /// account's list and saved.
    /// </summary>
    public bool AllArmiesSaved { get { return armiesSaved == armiesSetToUpload; } }

    protected override void StopJob(bool didFail, string resultMessage) {
        base.StopJob(didFail, resultMessage);
        if(this.saveCompleteCallback != null) {
            this.saveCompleteCallback(this);
        }
    }

    protected override IEnumerator JobRoutine(MonoBehaviour methodCaller) {

        this.progressMessage = Localize.Strings.T("Saving Armies");

        var savedArmies = workingAccount.GetSavedArmies();
        armiesSetToUpload = savedArmies.Count;

        if(individualArmy != null) {
            armiesSetToUpload = 1;
        }

        for(int i = 0; i < savedArmies.Count; ++i) {

            GolemArcana.ArmyReference savedArmy = savedArmies[i];

            if(individualArmy != null && individualArmy != savedArmy) {
                continue;
            }

            bool savingIndividualArmy = individualArmy != null;
            bool objectHasNoID = false;

            Parse.ParseObject armyToSave = new Parse.ParseObject("SavedArmiesV2");
            // Setting ObjectId makes the save update the existing row; without it, a new row is
            // created and the server gives it an id.
            if (!string.IsNullOrEmpty(savedArmy.ServerID)) {
                armyToSave.ObjectId = savedArmy.ServerID;
            } else {
                objectHasNoID = true;
            }

            // A difference in either direction counts; equal times mean the army is unchanged
            // since its last sync.
            bool hasNotBeenSyncedSinceSave = DateTime.Compare (savedArmy.LastModifiedAt, savedArmy.LastCloudSyncAt) != 0;

            //Serialize armies and sync them to the cloud            
            //If user invoked this save, so it gets sent for sure, otherwise, only upload changed things
            bool shouldUpdate = savingIndividualArmy || objectHasNoID || hasNotBeenSyncedSinceSave;

            if (shouldUpdate) {
                armyToSave["Owner"] = workingAccount.ID;
                armyToSave["ArmyMakeup"] = JSONSerializer_Structs.SerializeToString_ArmyMakeup(savedArmy.Makeup);
                armyToSave["ModifiedDateString"] = GolemArcana.ArmyReference.DateTimeToString(savedArmy.LastModifiedAt);

                armyToSave.ACL = BackendUtilities.GetAdminAndUserACL(workingAccount.ID);

                var cts = new System.Threading.CancellationTokenSource();
                var token = cts.Token;

                var saveTask = armyToSave.SaveAsync(token);
                float startTime = Time.timeSinceLevelLoad;
                while(WaitForTask(saveTask, startTime, cts)) {
                    yield return null;
                }

                if (!saveTask.IsFaulted && !saveTask.IsCanceled) {
                    // A new row's id is written back, so the next run updates that row instead of
                    // creating another.
                    savedArmy.ServerID = armyToSave.ObjectId;
                    savedArmy.OnSyncedWithCloud();
                    armiesSaved++;
                } else {
                    log.Warn("Unable To Save Army: " + savedArmy.ArmyName);
                }
            } else {
                armiesSaved++;

                //Currently not an error or anything, it's fine
                log.Debug("Skipping Save Army to Cloud (no modifications detected): " + savedArmy.ToString());
            }

            // Integer division: with 3 of 5 counted this shows 0, and it shows 1 once all are
            // counted.
            progressMessage = Localize.Strings.T("Progress: {0}", (armiesSaved / armiesSetToUpload).ToString());
        }

        StopJob(false, Localize.Strings.T("Armies Saved"));
    }
}
