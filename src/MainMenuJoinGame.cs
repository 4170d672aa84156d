/*
 * Draws an immediate-mode server browser for the master-server host list. CreateMe clears and
 * requests the list, and OnGUI polls it each frame, optionally sorts it and filters it by name,
 * and draws one button per host. Clicking a non-full host stores it on ServerManager, sets
 * isConnecting and calls Network.Connect; while isConnecting is set, OnGUI draws only a connecting
 * label. Unity's network callbacks then either load the Game scene after a version check or show
 * an error popup and clear isConnecting.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MainMenuJoinGame : UIModule 
{
    /// <summary>
    /// Clears any cached host list and asks the master server for hosts under the given game type;
    /// results arrive later and OnGUI reads them through PollHostList.
    /// </summary>
    public static MainMenuJoinGame CreateMe() 
    {
        MainMenuJoinGame retModule = UIModule.GetModuleByType<MainMenuJoinGame>(null);

        MasterServer.ClearHostList();

        MasterServer.RequestHostList("GA-Public");

        return retModule;
    }

    Vector2 gameScrollPos = Vector2.zero;
    bool sortNonFullTop = false;
    string searchName = string.Empty;

    /// <summary>
    /// Set when a connection attempt starts and cleared by the connect callbacks below.
    /// </summary>
    bool isConnecting = false;

    Rect mRect;
    private void Awake()
    {
        isFullscreen = true;
        // Centres a 400 by 445 window horizontally in the scaled GUI space; the top edge sits 250
        // above the middle, which puts the window 27.5 units above exact vertical centring.
        mRect = new Rect(
            OnGUIScaleHack.ScreenWidthHack * 0.5f - 200,
            OnGUIScaleHack.ScreenHeightHack * 0.5f - 250,
            400,
            445);
    }

    protected override void OnPooled()
    {
        base.OnPooled();
    }
    
    void OnGUI()
    {
        if(!Visible)
        {
            return;
        }
        
        OnGUIScaleHack.ScaleGUIMatrix();

        HostData[] hostList = MasterServer.PollHostList();

        List<HostData> fullHostList = new List<HostData>(hostList);
        if(sortNonFullTop)
        {
            // bool.CompareTo orders false before true, so hosts that are not full come first.
            fullHostList.Sort(
                delegate(HostData first, HostData second) 
                { 
                    var firstIsFull = first.connectedPlayers >= (first.playerLimit - 1); 
                    var secondIsFull = second.connectedPlayers >= (second.playerLimit -1); 
                    return firstIsFull.CompareTo(secondIsFull); 
                });
        }

        GUI.Box(UnityTools.PadRect(mRect, 8), string.Empty);

        GUI.Box(UnityTools.PadRect(mRect,8), string.Empty);

        GUILayout.BeginArea(mRect);

        if(isConnecting)
        {
            GUILayout.Label("Connecting...");
            GUILayout.EndArea();
            return;
        }

        GUILayout.Label(("Visible Servers: " + fullHostList.Count));

        gameScrollPos = GUILayout.BeginScrollView(gameScrollPos);

        if(fullHostList.Count > 0)
        {
            for(int i = 0; i < fullHostList.Count; i++)
            {
                HostData currentHost = fullHostList[i];

                // Case-insensitive substring match on the game name; an empty search shows every
                // host.
                if(!String.IsNullOrEmpty(searchName) 
                    && !currentHost.gameName.ToLowerInvariant().Contains(searchName.ToLowerInvariant()))
                {
                    continue;
                }

                // A host counts as full when connected players reach playerLimit - 1; for example,
                // a limit of 5 with 4 connected is full and is labelled 4 / 4.
                bool hostisFull = currentHost.connectedPlayers >= (currentHost.playerLimit-1);

                if(hostisFull)
                {
                    GUI.contentColor = Color.red;
                }
                else
                {
                    GUI.contentColor = Color.white;
                }

                string buttonLbl = currentHost.gameName 
                    + ": " + currentHost.connectedPlayers 
                    + " / " + (currentHost.playerLimit - 1);

                // Solo rooms
                if(currentHost.playerLimit == 1)
                {
                    // With playerLimit 1 the full threshold is 0, so such a host always counts as
                    // full, is drawn red, and clicking it opens the full-server popup.
                    buttonLbl = currentHost.gameName 
                    + ": " + currentHost.playerLimit 
                    + " / " + currentHost.playerLimit;
                }

                if(GUILayout.Button(buttonLbl))
                {
                    // Can't connect cause full
                    if(hostisFull)
                    {
                        this.AddChild(Popup.CreateMe(
                            Localize.Strings.T("Error"), 
                            Localize.Strings.T("Unable to connect to server {0}:\n Server is Full", currentHost.gameName),
                            null, 
                            null,
                            Popup.PopupSize.Small, 
                            true));

                        continue;
                    }

                    // The host is stored before connecting so that OnConnectedToServer can log its
                    // name and comment.
                    ServerManager.serverHostData = currentHost;

                    isConnecting = true;

                    Network.Connect(currentHost);

                }
            }
        }
        else
        {
            GUILayout.Label("No visible servers...");
        }

        GUILayout.EndScrollView();

        GUILayout.Space(10.0f);

        GUI.enabled = true;
        // Resets the content colour so the buttons below are not tinted by the last host's red.
        GUI.contentColor = Color.white;

        if(GUILayout.Button("Refresh"))
        {
            MasterServer.ClearHostList();

            MasterServer.RequestHostList("GA-Public");
        }

        string sortNonFullLabel = string.Empty;
        if(!sortNonFullTop)
        {

            sortNonFullLabel = "Sort Non-Full Servers To Top";
        }
        else
        {
             sortNonFullLabel = "Unsort";
        }

        if(GUILayout.Button(sortNonFullLabel))
        {
            sortNonFullTop = !sortNonFullTop;
        }

        GUILayout.BeginHorizontal();

        GUILayout.Label("Search by Name:");

        string name = "searchByName";

        // Naming the text field lets the code below force focus onto it on every OnGUI call and
        // check that it holds focus.
        GUI.SetNextControlName(name);

        searchName = GUILayout.TextField(searchName);

        // This helps fix the position of the cursor to the end.
        GUI.FocusControl(name);
        if (name.Equals(GUI.GetNameOfFocusedControl()))
        {
            TextEditor cursor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
            cursor.MoveTextEnd();
        }

        GUILayout.EndHorizontal();

        GUILayout.Space(20.0f);

        if(GUILayout.Button("Back"))
        {
            this.Pool();
        }

        GUILayout.EndArea();
    }
    
    /// <summary>
    /// Unity calls this after Network.Connect succeeds. Only a passing version test loads the Game
    /// scene, clears isConnecting and pools the tree parent.
    /// </summary>
    void OnConnectedToServer() {
        UIModule.log.Debug("MainMenuJoinGame: \"" + ServerManager.serverHostData.gameName + "\", \"" + ServerManager.serverHostData.comment + "\"");
        if (SceneSingletonBehavior<ServerManager>.Instance.ServerClientVersionTest(false))
        {
            Loader.LoadScene("Game", 1);
            isConnecting = false;
            TreeParent.Pool();
        }
    }

    /// <summary>
    /// Unity calls this when the connection attempt fails; it shows the error in a popup and clears
    /// isConnecting so that the list is drawn again.
    /// </summary>
    void OnFailedToConnect(NetworkConnectionError error) {
        UIModule.log.Warn("MainMenuJoinGame OnFailedToConnect:" + error.ToString());

        this.AddChild(Popup.CreateMe(
                    Localize.Strings.T("Error"),
                    Localize.Strings.T("Unable to connect to the chosen game. Please try again, or select a different game.\nError:") + error.ToString(),
                    null, 
                    null,
                    Popup.PopupSize.Small, 
                    true));

        isConnecting = false;
    }
}
