using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shares the network view ids the server allocates for named objects, so each machine's copy of
/// the object gets the same id: the server sends the id under the object's name, and the other
/// machines assign it to their object of that name once it has arrived.
/// </summary>
public class RPCSynchronizer : LazySingletonBehavior<RPCSynchronizer>
{
    private Dictionary<string, NetworkViewID> viewIds = new Dictionary<string, NetworkViewID>();
    private NetworkView thisNetworkView;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        thisNetworkView = GetComponent<NetworkView>();
        if (thisNetworkView == null)
        {
            thisNetworkView = gameObject.AddComponent<NetworkView>();
        }
    }

    /// <summary>
    /// Records the id for the name; the machine that allocated it passes it on to the others.
    /// </summary>
    [RPC]
    public void SyncNetworkId(string objectName, NetworkViewID viewID, string sendingPlayer)
    {
        viewIds[objectName] = viewID;
        if (sendingPlayer == Network.player.guid)
        {
            thisNetworkView.RPC("SyncNetworkId", RPCMode.OthersBuffered, objectName, viewID, sendingPlayer);
        }
    }

    /// <summary>
    /// Gives the object's network view the id shared under its name, as soon as it is known.
    /// </summary>
    public void AssignNetworkViewID(GameObject target)
    {
        StartCoroutine(AssignWhenKnown(target));
    }

    private IEnumerator AssignWhenKnown(GameObject target)
    {
        NetworkViewID viewID;
        while (target != null && !viewIds.TryGetValue(target.name, out viewID))
        {
            yield return null;
        }
        if (target != null)
        {
            target.GetComponent<NetworkView>().viewID = viewIds[target.name];
        }
    }
}
