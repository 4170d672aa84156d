/*
 * Job that merges the server's golem and relic inventory with the account's local claims and sends
 * the result to the UpdateInventoryClaimedItems cloud function. It first checks that the logged-in
 * Parse user is this account, then runs a refreshing GetInventoryJob and waits on it. Server items
 * are united with locally claimed ones and released items are removed. The two rebuilt strings are
 * then posted with the account's session token, and a reply starting with 'ERROR: ' ends the job
 * as failed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SaveInventoryJob : BackendJob {

    /// <summary>
    /// Static initializers run once, so these strings are localized when the class is first used,
    /// not for each job.
    /// </summary>
    static readonly string REQUIRES_LOGIN = Localize.Strings.T("Cannot sync Inventory if account is not logged in");
    static readonly string SUCCESS = Localize.Strings.T("Inventory Saved");

    Account account;
    public string Golems { get; private set; }
    public string Knights { get; private set; }
    public string Ancients { get; private set; }
    public string Relics { get; private set; }
    System.Action<SaveInventoryJob> completeCallback;

    public SaveInventoryJob (Account account, System.Action<SaveInventoryJob> callback = null) {
        this.account = account;
        this.completeCallback = callback;
    }

    protected override void StopJob(bool didFail, string resultMessage) {
        base.StopJob(didFail, resultMessage);
        if(completeCallback != null) {
            completeCallback(this);
        }
    }

    protected override IEnumerator JobRoutine(MonoBehaviour owner) {

        var currentUser = Parse.ParseUser.CurrentUser;
        if(currentUser == null || account == null || currentUser.ObjectId != account.ID) {
            StopJob(true, REQUIRES_LOGIN);
            yield break;
        }

        //First get the server's inventory.
        var getInventory = new GetInventoryJob(account.Username.ToLowerInvariant(), isRefreshTask: true);
        // This job is passed as the parent, and the routine yields what StartJob returns before it
        // reads the results.
        yield return getInventory.StartJob(owner, this);

        string inventoryGolems = string.Empty, inventoryRelics = string.Empty;

        // If the fetch failed, the server strings stay empty, so only local claims are uploaded;
        // Knights and Ancients are only copied and are not sent.
        if (getInventory.Failed) {
            Knights = string.Empty;
            Ancients = string.Empty;
        } else {
            Knights = getInventory.Knights;
            Ancients = getInventory.Ancients;

            inventoryGolems = getInventory.Golems;
            inventoryRelics = getInventory.Relics;
        }

        //We definitely need these to be unique or else the server can't verify them.
        var claimed = new List<string>();
        Account.ProcessInventoryString(inventoryGolems, 3, "G", claimed);
        // Union drops duplicates: server items a, b and local items b, c give a, b, c.
        claimed = new List<string>(claimed.Union(account.GetClaimedGolems()));
        
        //Get the current account's golems, remove any that have been released, and add them to the found
        if (account.ReleasedGolems != null) {
            for (var i = 0; i < account.ReleasedGolems.Count; ++i) {
                // After Union each item appears once, so Remove takes a released item out
                // entirely.
                claimed.Remove(account.ReleasedGolems[i]);
            }
        }

        Golems = Account.CreateInventoryString(claimed, 3, "G");

        claimed = new List<string>();
        Account.ProcessInventoryString(inventoryRelics, 4, "R", claimed);
        claimed = new List<string>(claimed.Union(account.GetClaimedRelics()));

        //Get the current account's relics, remove any that have been released, and add them to the found
        if (account.ReleasedRelics != null) {
            for (var i = 0; i < account.ReleasedRelics.Count; ++i) {
                claimed.Remove(account.ReleasedRelics[i]);
            }
        }

        Relics = Account.CreateInventoryString(claimed, 4, "R");
        var parameters = new Hashtable {
                {"golems", Golems },
                {"relics", Relics }
            };
        var updateInventory = RestHelpers.WWWCallCloudFunction("UpdateInventoryClaimedItems", account.SessionToken, parameters);
        yield return updateInventory;

        bool result = true;
        string response = string.Empty;
        if (RestHelpers.WWWHasError(updateInventory)) {
            result = false;
            response = updateInventory.error;

            log.Warn("Something is very wrong, UpdateInventoryClaimedItems should never throw an error " + response);
        } else {
            response = (string)((Hashtable)fastJSON.JSON.Parse(updateInventory.text))["result"];
            // The cloud function reports failure inside a successful reply, so the text is checked
            // for its prefix.
            result = !response.StartsWith("ERROR: ");
        }

        if (!result) {
            StopJob(true, response);
        } else {
            StopJob(false, SUCCESS);
        }
    }
}
