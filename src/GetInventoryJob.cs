/*
 * Job that loads the logged-in user's inventory record from Parse and exposes its golems, knights,
 * ancients and relics strings. It first requires the current Parse user to match the requested
 * username. It then takes the inventory pointer stored on the user and, if there is none, queries
 * the Inventory class by user name. The record is fetched when its data is not loaded or when the
 * job is a refresh. Its own user field must match before the four strings are copied, and the
 * optional callback runs from StopJob.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Parse;

public class GetInventoryJob : BackendJob {

    /// <summary>
    /// These messages are passed to StopJob without localization.
    /// </summary>
    static readonly string REQUIRES_LOGIN = "Cannot sync Inventory if account is not logged in";
    static readonly string SUCCESS = "Inventory Retrieved";
    static readonly string FAILURE = "Could not sync inventory at this time";
    static readonly string MISSING_DATA = "Inventory is invalid";

    string username;
    bool isRefreshTask;
    System.Action<GetInventoryJob> completeCallback;

    public string Golems { get; private set; }
    public string Knights { get; private set; }
    public string Ancients { get; private set; }
    public string Relics { get; private set; }

    public GetInventoryJob(string username, System.Action<GetInventoryJob> completeCallback = null, bool isRefreshTask = false) {
        this.username = username;
        this.completeCallback = completeCallback;
        this.isRefreshTask = isRefreshTask;

        Golems = string.Empty;
        Knights = string.Empty;
        Ancients = string.Empty;
        Relics = string.Empty;
    }

    protected override void StopJob(bool didFail, string resultMessage) {
        base.StopJob(didFail, resultMessage);
        if(completeCallback != null) {
            completeCallback(this);
        }
    }

    protected override IEnumerator JobRoutine(MonoBehaviour methodCaller) {
        
        //User isn't logged in or we're trying to sync the wrong inventory
        var currentUser = Parse.ParseUser.CurrentUser;
        // This login check ignores case, but the inventory's stored user field is compared exactly
        // further down.
        bool accountValid = currentUser != null && !string.IsNullOrEmpty(username) && currentUser.Username.Equals(username, System.StringComparison.OrdinalIgnoreCase);
        if(!accountValid) {
            this.StopJob(true, GetInventoryJob.REQUIRES_LOGIN);
            yield break;
        }        

        float startTime = Time.timeSinceLevelLoad;
        var tokenSource = new System.Threading.CancellationTokenSource();
        var token = tokenSource.Token;
        this.progressMessage = Localize.Strings.T("Syncing Player Inventory");

        Parse.ParseObject inventory;
        // When the user has no inventory pointer, inventory is left null and the query below may
        // fill it.
        if(!currentUser.TryGetValue("inventory", out inventory)) {
            //Resort to fetching server client has the wrong info
            log.Info("Querying for missing inventory");
            var invQuery = Parse.ParseObject.GetQuery("Inventory").WhereEqualTo("user", username);
            var inventoryTask = invQuery.FindAsync(token);
            while(WaitForTask(inventoryTask, startTime, tokenSource)) {
                yield return null;
            }

            if(IsFinished) {
                yield break;
            }

            // A failed query is only logged; inventory stays null and the job ends with FAILURE.
            if(inventoryTask.IsFaulted) {
                log.Warn("Could not query for user's missing inventory");
            } else {
                int resultCount = inventoryTask.Result.Count();
                if(resultCount > 0) {
                    if(resultCount > 1) {
                        log.Warn("User has multiple inventories!");
                    }
                    // When there are several matches, the first one returned is used.
                    var firstResult = (inventoryTask.Result as System.Collections.IEnumerable).GetEnumerator();
                    firstResult.MoveNext();
                    inventory = firstResult.Current as Parse.ParseObject;
                }
            }
        }

        if(inventory != null) {
            if(!inventory.IsDataAvailable || isRefreshTask) {
                // The clock restarts so the fetch gets its own wait measured from now, while it
                // shares the token source with the query.
                startTime = Time.timeSinceLevelLoad;
                var fetchTask = inventory.FetchAsync(token);
                while(WaitForTask(fetchTask, startTime, tokenSource)) {
                    yield return null;
                }
                if(TaskFailed(fetchTask, Localize.Strings.T("Error fetching inventory"))) {
                    yield break;
                }
            }

            string matchUser = null;
            if(!inventory.TryGetValue("user", out matchUser)) {
                matchUser = null;
            }
            // Exact, case-sensitive comparison, so a stored 'bob' does not match a requested
            // 'Bob'; SaveInventoryJob passes a lowercased name.
            if(matchUser != username) {
                log.Error(string.Format("Couldn't resolve inventory username {0} vs Account username {1}", matchUser, username));
                StopJob(true, Localize.Strings.T("Couldn't sync inventory at this time. Username mismatch."));
                yield break;
            }

            string golems, relics, knights, ancients;
            // All four fields are required; if any is missing, the public properties keep their
            // empty starting values.
            if(!inventory.TryGetValue("golems", out golems) || !inventory.TryGetValue("relics", out relics) || !inventory.TryGetValue("knights", out knights) || !inventory.TryGetValue("ancients", out ancients)) {
                StopJob(true, GetInventoryJob.MISSING_DATA);
                yield break;
            }

            Golems = golems;
            Knights = knights;
            Ancients = ancients;
            Relics = relics;
            StopJob(false, SUCCESS);
        } else {
            StopJob(true, FAILURE);
        }
    }
}
