/*
 * Shows a list of public network games that refreshes itself and lets the player pick one, view
 * its scenario and join. InitModule requests the "GA-Public" host list and starts UpdateServers.
 * Every two seconds that coroutine polls, drops full and non-public hosts, lists those whose
 * isEmissary field is "1" before those with "0", reuses or creates one row widget per game name,
 * and removes rows whose game is gone. Pressing a row selects it and loads its scenario, whose
 * description, army makeup and requirements are stacked in the right section. OnJoinGamePressed
 * either shows an error Popup or connects. Unity's OnConnectedToServer and OnFailedToConnect
 * messages then load the Game scene or report the failure.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// this is the new join game

public class PublicGameLobbyModuleV7 : UIModule 
{
    private static readonly string prefabName = "UIPrefabs/PublicGameLobbyModuleV7";
	
	private bool sortNonFullTop = false;
	/// <summary>
	/// Set when a connection attempt starts and cleared on success or failure.
	/// </summary>
	private bool isConnecting = false;
    
    [SerializeField] private GameObject listItemPrefab;
	[SerializeField] private GameObject scenarioDataPrefab;
	
	[SerializeField] private UILabel statusLabel;
	[SerializeField] private UILabel lobbySummaryLabel;
    [SerializeField] private UIScrollView publicGameScrollView;
    [SerializeField] private UIGrid publicGameGrid;
        
	[SerializeField] private UILabel scenarioNameLabel;
    [SerializeField] private GameObject rightSection;
	[SerializeField] private GameObject dataListRoot;
	[SerializeField] private UIScrollView scenarioDataScrollView;
	
	/// <summary>
	/// Rows in display order, matched to hosts by comparing gameName with the row's gameID.
	/// </summary>
	private List<PublicGameListItemWidgetV7> listItems = new List<PublicGameListItemWidgetV7>();
	private List<SelectScenarioScenarioDataWidgetV7> scenarioData = new List<SelectScenarioScenarioDataWidgetV7>();

	/// <summary>
	/// The highlighted row; its gameHostData is what OnJoinGamePressed connects to.
	/// </summary>
	private PublicGameListItemWidgetV7 selectedScenario;
	
	private Scenario activeScenario;

    /// <summary>
    /// Next free y position in the list; each row takes 286 units going down.
    /// </summary>
    private int offsetY = 0;	
    
    public static PublicGameLobbyModuleV7 CreateMe()
    {
        PublicGameLobbyModuleV7 mod = GetModuleByType<PublicGameLobbyModuleV7>(prefabName);
        return mod;
    }
    
    void Awake()
    {
        isFullscreen = true;
    }
	
    /// <summary>
    /// The grid's reposition callback resets the scroll view. The cached host list is cleared
    /// before the request so that the first poll, two seconds later, reads only the new results.
    /// </summary>
    public void InitModule()
    {
        publicGameGrid.repositionNow = true;
        publicGameGrid.onReposition = delegate() {
			publicGameScrollView.ResetPosition();
		};
        publicGameScrollView.ResetPosition();
        
		selectedScenario = null;
        listItems.Clear();
        MasterServer.ClearHostList();
        MasterServer.RequestHostList("GA-Public");
        StartCoroutine(UpdateServers(2.0f));
    }
    
    protected override void OnPooled() 
    {
        ResetGameLobbyList();
        base.OnPooled();
    }

    public void OnClosePressed()
    {
        this.Pool();
    }
    

    
    /// <summary>
    /// Repeats the full test used by UpdateServers on the data stored in the row at its last
    /// update; with playerLimit 8, seven connected players already count as full.
    /// </summary>
    public void OnJoinGamePressed()
    {
		if (selectedScenario == null) {
			return;
		}
		
        HostData data = selectedScenario.gameHostData;
        bool isFull = data.connectedPlayers >= data.playerLimit -1;
        if (isFull)
        {
            AddChild(Popup.CreateMe(Localize.Strings.T("Error"), Localize.Strings.T("Unable to connect to server {0}:\n Server is Full", data.gameName), null, null, Popup.PopupSize.Small, true));
        }
        else
        {
            // Stored so the connection callbacks can read the chosen host.
            ServerManager.serverHostData = data;
            isConnecting = true;
            Network.Connect(data); 
        }
       
    }
    

    
    
    /// <summary>
    /// Each host's comment is split on '~' and its third part on '*'; hosts with fewer than 3 or 7
    /// parts are skipped. Field 6 equal to "0" hides the host, and field 1 picks the pass. For
    /// example "a~b~x*1*c*d*e*f*1" lists in the first pass. A field 1 that is neither "0" nor "1"
    /// is never listed.
    /// </summary>
    IEnumerator UpdateServers(float delay)
    {
        yield return new WaitForSeconds (delay);
        
        HostData[] hosts = MasterServer.PollHostList();
        List<HostData> hostList = new List<HostData>();
        foreach (HostData host in hosts) 
        {
            string[] comments = host.comment.Split('~');
            if (comments.Length < 3)
            {
                continue;
            }

			string[] gameFields = comments[2].Split('*');
			if (gameFields.Length < 7)
			{
				continue;
			}

			string isPublic = gameFields[6];
            if (host.connectedPlayers >= host.playerLimit - 1 || isPublic == "0")
            {
                continue;
            }
            // add emissary games first
			string isEmissary = gameFields[1];
            if (isEmissary == "1")
            {
                hostList.Add(host);
            }
        }
        // The second pass repeats the same parsing and filters and adds only hosts whose field 1
        // is "0".
        foreach (HostData host in hosts) 
        {
            string[] comments = host.comment.Split('~');
            if (comments.Length < 3)
            {
                continue;
            }

            string[] gameFields = comments[2].Split('*');
            if (gameFields.Length < 7)
            {
                continue;
            }

            string isPublic = gameFields[6];
            if (host.connectedPlayers >= host.playerLimit - 1 || isPublic == "0")
            {
                continue;
            }
            
            string isEmissary = gameFields[1];
            if (isEmissary == "0")
            {
                // add commander games after
                hostList.Add(host);
            }
        }
        
        // The count covers only hosts that passed the filters.
        lobbySummaryLabel.text = hostList.Count.ToString() + " Public Games";
        
        if (hostList.Count > 0)
        {
            List<PublicGameListItemWidgetV7> tempItems = new List<PublicGameListItemWidgetV7>();
            statusLabel.enabled = false;
            for (int i = 0; i < hostList.Count; i++) 
            {   
                HostData entry = hostList[i];
                
                PublicGameListItemWidgetV7 widget = null;
                
                // Existing rows are found by a linear search on the game name.
                foreach (PublicGameListItemWidgetV7 w in listItems)
                {
                    if (entry.gameName == w.gameID)
                    {
                        widget = w;
                        break;
                    }
                }
                
                // A matched row only gets fresh data. A new row is placed at offsetY and named
                // after the game, which RemoveLobbyItem relies on. Its button calls
                // OnScenarioPress by method name, and it starts unhighlighted.
                if (widget != null)
                {
                    tempItems.Add(widget);
                    widget.UpdateData(entry);
                }
                else
                {
                    GameObject go = Instantiate(listItemPrefab) as GameObject;
                    go.transform.parent = publicGameGrid.transform;
                    go.transform.localPosition = new Vector3(0, offsetY, 0);
                    go.transform.localScale = Vector3.one;
                    go.name = entry.gameName;
                    offsetY -= 286;
                    PublicGameListItemWidgetV7 com = go.GetComponent<PublicGameListItemWidgetV7>();
                    tempItems.Add(com);
                    com.SetData(entry);
                    com.Button.onClick.Add(new EventDelegate(this, "OnScenarioPress"));
                    com.SetOff();
                }
            }

            // Culling must run while listItems still holds the old rows; only then is the list
            // replaced with the rows in hostList order and laid out again.
            CullDeadGameWidgets(hostList);
            listItems.Clear();
            listItems.AddRange(tempItems);
            RepositionGameWidgets();
        }
        else
        {
			// With no games left, every row is destroyed.
			statusLabel.text = Localize.Strings.T("Searching for games...");
			statusLabel.enabled = true;
			ResetGameLobbyList();
        }
        
        // Schedules the next pass; the host list requested just after is what that pass will poll.
        StartCoroutine(UpdateServers(2.0f));
        MasterServer.ClearHostList();
        MasterServer.RequestHostList("GA-Public");

    }
    
    /// <summary>
    /// 	Resets the positions after a game was removed from the grid
    ///     This needs to be done after PollHostList to account for 
    ///     game items that would rearrange in between MasterServer
    ///     Calls
    /// </summary>
    private void RepositionGameWidgets()
    {

        // Row i goes to y = -286 × i, so the third row sits at -572, and offsetY ends just below
        // the last row.
        offsetY = 0;
        for (int i = 0; i < listItems.Count; i++)
        {
            GameObject go = listItems[i].gameObject;
            go.transform.localPosition = new Vector3(0, offsetY, 0);
            offsetY -= 286;
        }
    
        publicGameScrollView.ResetPosition();
    }
    
    private void CullDeadGameWidgets(List<HostData>hostList)
    {
    	// Iterates backwards because RemoveLobbyItem removes entries from listItems during the
    	// loop.
    	for (int i = listItems.Count -1; i >= 0; i--)
    	{
            PublicGameListItemWidgetV7 item = listItems[i];
            bool itemFound = false;
            
            for (int j = 0; j < hostList.Count; j ++)
            {
            	HostData entry = hostList[j];
            	
            	if (entry.gameName == item.gameID)
            	{
            	    itemFound = true;
            		break;
            	}                	
            }
            
            if (itemFound == false)
            {
                // if it wasn't found in the host list, it's gone
                RemoveLobbyItem(item);
            }
        
        }
    }
    

    public void RemoveLobbyItem(PublicGameListItemWidgetV7 item)
    {
        for (int i = 0; i < listItems.Count; i++)
        {
            GameObject go = listItems[i].gameObject;
            // Matches on the GameObject name, which UpdateServers set to the game name.
            if (go.name == item.name)
            {
                // found it, remove it
                go.SetActive(false);
                go.transform.parent = null;
                Destroy(go);
                break;
            }
        }
        
        // clear from list
        listItems.Remove(item);

        // flag for repositioning
        publicGameGrid.repositionNow = true;
        publicGameScrollView.ResetPosition();

        // we just removed an item, so remove that much vertical space
        offsetY -= 286;
    }
    
    /// <summary>
    /// Destroy takes effect at the end of the frame, so each row is also deactivated and unparented
    /// to leave the grid at once.
    /// </summary>
    private void ResetGameLobbyList()
    {
        //Delete all the objects in the grid, and clear it to reset for the next update
        for (int i = 0; i < listItems.Count; i++ )
        {
            GameObject go = listItems[i].gameObject;
            go.SetActive(false);
            go.transform.parent = null;
            Destroy(go);
        }
        offsetY = 0;
        listItems.Clear();
        publicGameScrollView.ResetPosition();
    }


	/// <summary>
	/// UIButton.current is the button being clicked; the row component is looked up on that
	/// button's own GameObject, and the call does nothing if either is missing.
	/// </summary>
	public void OnScenarioPress()
	{				
		UIButton button = UIButton.current;
		
		if (button == null) {
			return;
		}
		
		PublicGameListItemWidgetV7 com = button.gameObject.GetComponent<PublicGameListItemWidgetV7>();
		
		if (com == null) {
			return;
		}
		
		SelectScenario(com);
	}
	
	
	
	/// <summary>
	/// Deselecting first keeps one row highlighted at most; the right section is hidden and shown
	/// again while the row's scenario loads.
	/// </summary>
	private void SelectScenario(PublicGameListItemWidgetV7 com)
	{
		DeselectScenario();
		selectedScenario = com;
		selectedScenario.SetOn();
		
		rightSection.SetActive(true);
		StartCoroutine(LoadScenarioFile(com.scenarioID));
	}
	
    
    /// <summary>
    /// Waits one frame at a time until the scenario reports ready, then fills the details.
    /// </summary>
    IEnumerator LoadScenarioFile(string scenarioName)
    {
        activeScenario = Scenario.LoadScenario(scenarioName, null);
        while (!activeScenario.IsReady)
        {
            yield return null;
        }
        ShowScenarioData(activeScenario);
	}
	
	private void DeselectScenario()
	{
		if (selectedScenario != null) {
			selectedScenario.SetOff();
			selectedScenario = null;
		}
		rightSection.SetActive(false);
	}
	
	
	/// <summary>
	/// Each detail row is unparented and deactivated before Destroy, so it leaves the list at once.
	/// </summary>
	private void ClearAllData()
	{
		for (int i = 0; i < scenarioData.Count; i++) {
			scenarioData[i].gameObject.transform.parent = null;
			scenarioData[i].gameObject.SetActive(false);
			Destroy(scenarioData[i].gameObject);
		}
		scenarioData.Clear();
	}


	/// <summary>
	/// Stacks one description row, one makeup row per army and one requirements row; two armies
	/// give four rows. Each row is placed at a local offsetY, which grows by that row's OffsetY.
	/// </summary>
	private void ShowScenarioData(Scenario scenario)
	{
		if (scenario == null) {
			return;
		}
		
		ClearAllData();
		
		int offsetY = 0;
		
		GameObject go = null;
		SelectScenarioScenarioDataWidgetV7 com = null;
		
		scenarioDataScrollView.ResetPosition();
		
		scenarioNameLabel.text = Localize.Strings.T(scenario.uiRep.name);
		
		//description
		go = (GameObject)Instantiate(scenarioDataPrefab);
		go.transform.parent = dataListRoot.transform;
		go.transform.localPosition = new Vector3(0, offsetY, 0);
		go.transform.localScale = Vector3.one;
		com = go.GetComponent<SelectScenarioScenarioDataWidgetV7>();
		
		scenarioData.Add(com);
		
		com.SetData(scenario, SelectScenarioScenarioDataWidgetV7.State.DESCRIPTION);
		
		offsetY += com.OffsetY;

		// makeup
		for (int i = 0; i < scenario.numberOfArmies; i++) {
			go = (GameObject)Instantiate(scenarioDataPrefab);
			go.transform.parent = dataListRoot.transform;
			go.transform.localPosition = new Vector3(0, offsetY, 0);
			go.transform.localScale = Vector3.one;
			
			com = go.GetComponent<SelectScenarioScenarioDataWidgetV7>();
			
			scenarioData.Add(com);
			
			com.SetData(scenario, SelectScenarioScenarioDataWidgetV7.State.MAKEUP, i);
			
			offsetY += com.OffsetY;
		}
		
		//requirements
		go = (GameObject)Instantiate(scenarioDataPrefab);
		go.transform.parent = dataListRoot.transform;
		go.transform.localPosition = new Vector3(0, offsetY, 0);
		go.transform.localScale = Vector3.one;
		com = go.GetComponent<SelectScenarioScenarioDataWidgetV7>();
		
		scenarioData.Add(com);
		
		com.SetData(scenario, SelectScenarioScenarioDataWidgetV7.State.REQUIREMENTS);
		
		offsetY += com.OffsetY;
		
		scenarioDataScrollView.ResetPosition();
	}

    /// <summary>
    /// The scene loads and TreeParent is pooled only when ServerClientVersionTest passes; otherwise
    /// this callback does nothing more.
    /// </summary>
    void OnConnectedToServer() 
    {
		log.Debug("MainMenuJoinGame: \"" + ServerManager.serverHostData.gameName + "\", \"" + ServerManager.serverHostData.comment + "\"");
		//Parse is unhappy on the first pass through scene load, and takes several passes, so in the unlikely event
		//that this page locks up, that's why :)
		if (ServerManager.Instance.ServerClientVersionTest())
		{
			Loader.LoadScene ("Game", Loader.DisplayType.LOADING_SCREEN);
			isConnecting = false;
            TreeParent.Pool();
		}
	} 
	
	/// <summary>
	/// The error value goes only to the log; the player sees a generic Popup and can try again.
	/// </summary>
	void OnFailedToConnect(NetworkConnectionError error)
	{
		log.Warn("MainMenuJoinGame OnFailedToConnect:" + error.ToString());
		AddChild(Popup.CreateMe(Localize.Strings.T("Error"), Localize.Strings.T("Unable to connect to the chosen game. Please try again, or select a different game.\nError:"), null, null, Popup.PopupSize.Small, true));
		isConnecting = false;
    }
}
