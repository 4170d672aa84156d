/*
 * Runs the game's networking session on the legacy Unity networking API, from hosting or joining a
 * match through to tearing it down and returning to the main menu. CreateServer clears old state
 * and starts a server. Unity then calls OnServerInitialized, which lists the host and broadcasts
 * the host's guid. Each peer announces its account over the buffered RPC_SetPlayerData, which
 * fills the shared static playerData table and fires PlayerDidConnect listeners. Connection and
 * disconnection callbacks funnel into ShutdownServer and ReturnToMainMenu. Static counters hand
 * out unique object IDs on the server and tilde-joined local player IDs.
 */
using UnityEngine;
using ZENVORIA.Logging;
using System.Collections.Generic;

using ZENVORIA.Scripting;

public class ServerManager : SceneSingletonBehavior<ServerManager>
{
    public static readonly string gameServerIP = "203.0.113.10";
    public static readonly int gameServerPort = 25000;

    private static ILog log = Logger.GetLogger("Networking");
    public static bool useNat = false;

    public static readonly string QR_JOIN_SERVERNAME = "QR_JOIN_GAME_SERVER";
    public static readonly string QR_JOIN_SCENARIONAME = "QR_JOIN_GAME";
    public static readonly string QR_PLAYERPREFS_KEY = "QR_INVITE_COMPACT";

    public delegate void PlayerConnected(string networkId);
    /// <summary>
    /// Raised from RPC_SetPlayerData on every peer each time a player's data arrives, with that
    /// player's network guid.
    /// </summary>
    private event PlayerConnected PlayerDidConnect;

    /// <summary>
    /// The next GetNextUniqueID call returns exactly this value, because that method
    /// post-increments.
    /// </summary>
    public void ForceUpdateNextUID(int value)
    {
        nextUniqueID = value;
    }

    /// <summary>
    /// Server-side counter starting at 1; it is shared statically across instances and is not reset
    /// by ShutdownServer.
    /// </summary>
    private static int nextUniqueID = 1;
    /// <summary>
    /// Local player IDs count downward from this value, so any ID at or below it is treated as
    /// local or guest by the checks below.
    /// </summary>
    private const int startingLocalPlayerId = -999;
    private static int nextLocalPlayerId = startingLocalPlayerId;
    public const string INVALID_PLAYERID = "-1";
    public const string LOCAL_USERNAME = "LocalGame";
    /// <summary>
    /// Stores the comment as "version~serverComment~*publicGame", which GetServerVersion and
    /// GetServerScenarioName split on '~'.
    /// </summary>
    public static HostData serverHostData;
    public static string hostPlayer;

    private static bool isHotseatGame = false;
    /// <summary>
    /// Set just before this peer disconnects on purpose, so that OnDisconnectedFromServer ignores
    /// the disconnect event that follows.
    /// </summary>
    private static bool serverStopped = false;

    [System.NonSerialized]
    public static GolemArcana.GolemSaveFile loadFromSave;
    public static Dictionary<string, PlayerData> playerData = new Dictionary<string, PlayerData>();

    /// <summary>
    /// Static copy of the component's NetworkView, set in Awake, through which the instance methods
    /// send every RPC.
    /// </summary>
    private static NetworkView thisNetworkView;

    public override void Awake()
    {
        base.Awake();
        // Keeps the manager and its network callbacks alive through the scene loads done by
        // LaunchGame and ReturnToMainMenu.
        DontDestroyOnLoad(gameObject);
        thisNetworkView = networkView;
    }

    public static void LaunchGame()
    {
        UIManager.Instance.BurnTree();
        Loader.LoadScene("Game", 1);
    }
    
    public static void CreateServer(string serverName, string serverComment, int playerCount, int publicGame)
    {
        // Shutdown aready started server
        ShutdownServer();

        // Without a public address, clients must reach this host through NAT punchthrough.
        useNat = !Network.HavePublicAddress();
        if (useNat == false)
            log.Warn ("NAT is disabled. This may make it more difficult for clients to connect to your server.");

        // Determine if the game is remote play or local play (one PC)
        isHotseatGame = !UIManager.ShowRemotePlayFeatures;

        // Setup server information
        serverHostData = new HostData ();
        serverHostData.gameName = serverName;
        serverHostData.useNat = useNat;
        // For example, version "1.2", comment "Arena" and publicGame 1 give "1.2~Arena~*1". A
        // tilde inside serverComment would shift the split indexes.
        serverHostData.comment = AppVersionInfo.BundleVersion + "~" + serverComment + "~*" + publicGame;
        serverHostData.gameType = "GA-Public";
        serverHostData.playerLimit = playerCount;
        serverHostData.guid = Network.player.guid;
        serverHostData.port = Network.player.port;


        log.Info ("Creating server: " + serverName + ", comment : " + serverComment + ", playerlimit: " + playerCount + ", useNAT: " + useNat);
        // On success, Unity later calls OnServerInitialized, which does the master server
        // registration and host broadcast.
        NetworkConnectionError errorCode = Network.InitializeServer (playerCount, gameServerPort, useNat);

        if (errorCode != NetworkConnectionError.NoError)
        {
            log.Error ("Error creating server : " + errorCode);
        }
    }

    public static void ShutdownServer()
    {
        ResetData();

        if (Network.isServer)
        {
            // Clears the buffered RPCs of the host and of every connection, so that no stale
            // SetHost or player data is replayed later.
            Network.RemoveRPCs (Network.player);
            for (int i = 0; i < Network.connections.Length; i++)
            {
                NetworkPlayer player = Network.connections [i];
                Network.RemoveRPCs (player);
            }

            MasterServer.UnregisterHost();
            serverHostData = null;
            log.Info ("Server stopped");
            // The disconnect message this sends back is not a lost connection.
            serverStopped = true;
            Network.Disconnect();
        }
    }

    public static int GetNextUniqueID ()
    {
        if (!Network.isServer)
        {
            throw new System.InvalidOperationException ("Cannot call ServerManager.GetNextUniqueID if you are not the server");
        }
        // Post-increment: the first call returns 1, the next returns 2, and so on.
        return nextUniqueID++;
    }

    public static string GetNextLocalPlayerID()
    {
        var returnValue = nextLocalPlayerId.ToString();
        nextLocalPlayerId--;
        // On the first call after a reset this yields "<guid>~-999", then "<guid>~-1000", and so
        // on.
        return Network.player.guid + "~" + returnValue;
    }

    public static void ResetLocalPlayerIDs()
    {
        nextLocalPlayerId = startingLocalPlayerId;
    }

    public static bool IsLocalPlayerID(string playerId)
    {
        if (!string.IsNullOrEmpty(playerId) && playerId.Contains ("~"))
        {
            // RemoveEmptyEntries means an input such as "~-999" gives one piece and is rejected by
            // the length check.
            string[] splitPlayerId = playerId.Split (new char[] { '~' }, System.StringSplitOptions.RemoveEmptyEntries);
            if(splitPlayerId.Length != 2)
            {
                log.Debug("IsLocalPlayerID: Could not parse player ID " + playerId);
                return false;
            }

            string guid = splitPlayerId[0];
            playerId = splitPlayerId[1];
            int id;
            if (int.TryParse (playerId, out id))
            {
                // True only for a counter value at or below -999 issued under this machine's own
                // guid. For example, "g~-1000" is local only when Network.player.guid is "g".
                return id <= startingLocalPlayerId && guid == Network.player.guid;
            }
            else
                log.Debug("IsLocalPlayerID: Could not parse local player ID " + playerId);
        }
        return false;
    }

    public static bool IsGuestPlayerID(string playerId)
    {
        if (!string.IsNullOrEmpty(playerId) && playerId.Contains ("~"))
        {
            string[] splitPlayerId = playerId.Split (new char[] { '~' }, System.StringSplitOptions.RemoveEmptyEntries);
            if(splitPlayerId.Length != 2)
            {
                log.Debug("IsGuestPlayerID: Could not parse player ID " + playerId);
                return false;
            }
            playerId = splitPlayerId[1];
            int id;
            if (int.TryParse (playerId, out id))
            {
                // Same parse as IsLocalPlayerID, but it ignores the guid, so local IDs minted on
                // any machine count. INVALID_PLAYERID "-1" has no tilde and returns false.
                return id <= startingLocalPlayerId;
            }
            else
                log.Debug("IsGuestPlayerID: Could not parse local player ID " + playerId);
        }
        return false;
    }

    private static void ResetData()
    {
        log.Debug ("ServerManager ResetData");

        playerData.Clear();
    }

    public static string GetServerVersion()
    {
        // Relies on serverHostData having been set, and reads the version piece of the comment
        // built in CreateServer.
        return serverHostData.comment.Split ('~')[0];
    }

    public static string GetServerScenarioName()
    {
        // Index 1 is the serverComment text that CreateServer passed in.
        return serverHostData.comment.Split ('~')[1];
    }

    public static string GetServerGameName()
    {
        return serverHostData.gameName;
    }

    public static bool IsConnected()
    {
        return Network.peerType != NetworkPeerType.Disconnected;
    }

    public static void WriteQRInviteData(string compactData)
    {
        PlayerPrefs.SetString(QR_PLAYERPREFS_KEY, compactData);
    }

    public static string ReadQRInviteData()
    {
        return PlayerPrefs.GetString(QR_PLAYERPREFS_KEY, string.Empty);
    }

    private void OnConnectedToServer ()
    {
        log.Info ("ServerManager OnConnectedToServer");

        if (UIManager.ShowRemotePlayFeatures)
        {
            // Verify that the client can play on this server
            if (!ServerClientVersionTest(true))
                return;
        }

        RecordPlayerData();
    }

    private void RecordPlayerData()
    {
        Account primaryAccount = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();

        string primaryPlayerName = primaryAccount == null ? Localize.Strings.T("Anonymous") : primaryAccount.Username;
        string primaryPlayerId = primaryAccount == null ? "Guest" : primaryAccount.ID;

        // AllBuffered runs the RPC on every peer, including this one, and replays it to peers that
        // join later.
        thisNetworkView.RPC("RPC_SetPlayerData", RPCMode.AllBuffered, Network.player.guid, primaryPlayerName, primaryPlayerId);

    }

    private void OnFailedToConnect(NetworkConnectionError error)
    {
        log.Warn ("ServerManager OnFailedToConnect:" + error.ToString ());

        // Outside hotseat, this drops any local server state and leaves with a popup explaining
        // the failure.
        if(!isHotseatGame)
        {
            ShutdownServer();
            ReturnToMainMenu("Could not connect to match making server.");
        }
        else
        {
            // In a hotseat game, each player is playing on the same computer.
            // Thus the server failed to find the game because it's running on the local player.
            // Just log the failure and continue setting up the game
            log.Warn ("Network connection failed in hotseat mode. Continuing anyway");
        }
    }

    private void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        log.Info ("ServerManager OnDisconnectedFromServer");
        if (serverStopped)
        {
            // Consumes the flag so that only the disconnect caused by ShutdownServer is ignored.
            serverStopped = false;
            return;
        }
        // Resetting hotseat first means any later connection failure is treated as a remote-play
        // failure until CreateServer sets the mode again.
        isHotseatGame = false;
        ShutdownServer();
        if (UIManager.ShowRemotePlayFeatures) {
            ReturnToMainMenu("Server Disconnected.");
        } else {
            // A null reason makes ReturnToMainMenu load the menu at once, without a popup.
            ReturnToMainMenu(null);
        }
    }

    private void ReturnToMainMenu(string reason)
    {
        UIModule rootUEO = UIManager.Instance.Root;
        // With no UI root to host a popup, or no reason to show, it goes straight to the main
        // menu.
        if(rootUEO == null || string.IsNullOrEmpty(reason))
        {
            UIManager.Instance.BurnTree();
            Loader.LoadScene ("MainMenu");
            return;
        }

        if (rootUEO is GameRoot)
        {
            ((GameRoot)rootUEO).GetHudScreenBranch ().AddChild (Popup.CreateMe ("Network Error", reason + "\nReturning to Main Menu", delegate {
                SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
                // If the peer is still connected when the popup is dismissed, GameRoot.ExitGame
                // handles leaving; otherwise the UI is torn down and the menu scene is loaded.
                if(ServerManager.IsConnected())
                {
                    GameRoot.ExitGame();
                }
                else
                {
                    UIManager.Instance.BurnTree();
                    Loader.LoadScene ("MainMenu");
                }
            }));
        }
        else
        {
            // Outside the game screen, the popup is inserted at child index 1 of the root.
            rootUEO.AddChildAtIndex (Popup.CreateMe (Localize.Strings.T("Network Error"), reason + Localize.Strings.T("\nReturning to Main Menu"), delegate {
                SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
                if(ServerManager.IsConnected())
                {
                    GameRoot.ExitGame();
                }
                else
                {
                    UIManager.Instance.BurnTree();
                    Loader.LoadScene ("MainMenu");
                }
            }), 1);
        }
    }

    void OnPlayerConnected(NetworkPlayer player)
    {
        // There are too many race conditions with setting up the network order such that playerData doesn't really make sense until on the game screen.

        log.Info ("ServerManager OnPlayerConnected:" + player.guid);
    }

    void OnPlayerDisconnected(NetworkPlayer player)
    {
        if(UIManager.ShowRemotePlayFeatures)
        {
            PlayerData disconnectedData;
            // Falls back to the localized "Anonymous" when no RPC_SetPlayerData has arrived for
            // that guid.
            string playerName = playerData.TryGetValue(player.guid, out disconnectedData) ? disconnectedData.name : Localize.Strings.T("Anonymous");
            log.Info ("ServerManager OnPlayerDisconnected:" + player.guid + " " + playerName);

            // Stops the departed player's buffered RPCs from being replayed to peers that join
            // later.
            Network.RemoveRPCs (player);

            // Add message to DeployMessage
            UIManager.Instance.DeployMessage(new NetworkPlayerLostMessage(player.guid, playerName));
        }
    }

    private void OnNetworkInstantiate(NetworkMessageInfo info)
    {
        log.Info ("ServerManager OnNetworkInstantiate");
    }

    private void OnServerInitialized ()
    {
        log.Info ("ServerManager OnServerInitialized");

        // Hotseat games stay off the master server list, because every player is on this machine.
        if (!isHotseatGame)
            MasterServer.RegisterHost(serverHostData.gameType, serverHostData.gameName, serverHostData.comment);

        hostPlayer = Network.player.guid;
        // Buffered so that clients joining later also learn who the host is.
        thisNetworkView.RPC("SetHost", RPCMode.AllBuffered, Network.player.guid);
    }

    public static void RemoveGameHostData()
    {
        if (Network.isServer)
        {
            MasterServer.UnregisterHost ();
        }
    }

    ///NETWORK HOST LISTING
    void OnMasterServerEvent (MasterServerEvent msEvent)
    {
        log.Info (string.Format ("MasterServerEvent recieved " + msEvent.ToString ()));
    }

    void OnFailedToConnectToMasterServer (NetworkConnectionError info)
    {
        log.Warn ("ServerManager OnFailedToConnectToMasterServer: " + info);
    }

    public void SetPrimaryPlayerData()
    {
        //send the rpc specific player data.
        Account primaryAccount = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();

        string primaryPlayerName = primaryAccount == null ? Localize.Strings.T("Anonymous") : primaryAccount.Username;
        string primaryPlayerId = primaryAccount == null ? "Guest" : primaryAccount.ID;

        // Sends the same announcement as RecordPlayerData, so that every peer, including later
        // joiners, stores this machine's name and account ID.
        thisNetworkView.RPC("RPC_SetPlayerData", RPCMode.AllBuffered, Network.player.guid, primaryPlayerName, primaryPlayerId);
    }

    public bool ServerClientVersionTest(bool doReturn = false)
    {
        // Connect only to a server with the same build version
        string serverVersion = GetServerVersion();
        // The comparison is an exact string match of the version piece of the host comment against
        // this build's BundleVersion.
        if(serverVersion != AppVersionInfo.BundleVersion)
        {
            if(doReturn)
            {
                ReturnToMainMenu(string.Format("Application version mismatch: Server({0}) - Client({1})", serverVersion, AppVersionInfo.BundleVersion));
            }
            return false;
        }

        return true;
    }

    [RPC]
    private  void SetHost(string newHost)
    {
        log.Info ("SetHost: " + newHost + ", me: " + Network.player.guid);
        hostPlayer = newHost;
	}

    [RPC]
    private void RPC_SetPlayerData(string networkPlayerId, string playerName, string accountId)
    {
        log.Info (string.Format ("SetPlayerData for {0} from account {1} with networkId {2}", playerName, accountId, networkPlayerId));
        // Indexing by guid means a repeated announcement overwrites the earlier entry instead of
        // adding a duplicate.
        playerData[networkPlayerId] = new PlayerData (playerName, networkPlayerId, accountId);

        // The null check avoids invoking the event when no listener has subscribed.
        if(PlayerDidConnect != null)
        {
            PlayerDidConnect(networkPlayerId);
        }
    }

    public void AddPlayerConnectedListener(PlayerConnected listener)
    {
        PlayerDidConnect += listener;
    }

    public void RemovePlayerConnectedListener(PlayerConnected listener)
    {
        PlayerDidConnect -= listener;
    }
}
