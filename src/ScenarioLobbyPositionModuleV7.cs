/*
 * Drives a scenario lobby screen where each army slot gets a player, an army and optionally a
 * stylus, plus a panel for inviting remote players by username. CreateMe gets the module and Init
 * builds three widget pools; SetData then resets everything and fills the left list with one
 * position widget per army. Clicking a position runs OnPlayerPositionClicked, which rebuilds the
 * right panel of info and summary widgets and, for an empty slot, chains into
 * OnSelectPositionClicked to open the sign-in module, a QR reader or a direct select message.
 * Outside code reports results back through PlayerPositionSelected, ArmySelected and similar
 * methods and through HandleMessage. Remote invites flow from AddInviteItem through the username
 * validation into three coroutines that share one Hashtable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScenarioLobbyPositionModuleV7 : UIModule 
{
	/// <summary>
	/// Prefabs for the three ComponentPools; Init reads each one only when its pool is first
	/// created.
	/// </summary>
	[SerializeField]
	private GameObject playerPostionItemPrefab;
	
	[SerializeField]
	private GameObject postionInfoItemPrefab;
	
	[SerializeField]
	private GameObject positionSummaryItemPrefab;
	
	[SerializeField]
	private UILabel titleLabel;
	
	[SerializeField]
	private UILabel selectPositionButtonLabel;
	
	[SerializeField]
	private UIButton selectPositionButton;

	[SerializeField]
	private GameObject cancelInvitaitonButton;
	
	[SerializeField]
	private GameObject leftSection;
	
	[SerializeField]
	private Transform playerPositionListRoot;
	
	[SerializeField]
	private UIScrollView playerPositionListScrollView;
	
	[SerializeField]
	private UIGrid playerPositionListGrid;
	
	[SerializeField]
	private GameObject introGroup;
	
	[SerializeField]
	private GameObject rightSection;
	
	[SerializeField]
	private Transform positionInfoListRoot;
	
	[SerializeField]
	private UIScrollView positionInfoListScrollView;

	/// <summary>
	/// Their depth is set to the module depth on every render update message in HandleMessage.
	/// </summary>
	[SerializeField]
	private UIPanel[] scrollPanels;
	
	[SerializeField]
	private GameObject remoteInviteModule;

	/// <summary>
	/// playerPositions holds the left list of position widgets; positionInfos and positionSummaries
	/// hold the stacked right-panel widgets, whose vertical placement CurrentOffsetY works out from
	/// both active lists.
	/// </summary>
	private ComponentPool<PlayerPositionWidgetV7> playerPositions;
	private ComponentPool<SelectScenarioScenarioDataWidgetV7> positionInfos;
	private ComponentPool<PlayerPositionSummaryWidgetV7> positionSummaries;
	
	/// <summary>
	/// Set by SetData and cleared by Reset; ChangeArmy and ChangeStylus call them only when
	/// non-null.
	/// </summary>
	private System.Action changeArmyClickCallback;
	private System.Action changeStylusClickCallback;

	/// <summary>
	/// Index of the position whose details the right panel shows, -1 for none.
	/// SelectedPositionIndex follows it on clicks but is also moved on its own, for example while
	/// reporting a QR scan result or during a relinquish.
	/// </summary>
	private int activePositionIndex;
	
	/// <summary>
	/// Remembers the last clicked index so OnSelectLastPositionClicked can replay it; it stays -1
	/// until a click, which makes that replay do nothing.
	/// </summary>
	private int lastPositionClicked;
	
	/// <summary>
	/// Set whenever a right-panel widget is added and consumed in LateUpdate, so the scroll view
	/// resets once, after all widgets of a rebuild are placed.
	/// </summary>
	private bool refreshInfoPosition;
	/// <summary>
	/// Copied from SetData; when true the stylus summary row is not added for a ready position.
	/// </summary>
	private bool skipStylus;

	// Invite by Email
	private ScenarioLobbyAccountSignInModuleV7 accountModule;
	
	[SerializeField]
	private GameObject listItemPrefab;
	
	[SerializeField]
	private UIInput InputFieldInvite;
	
	[SerializeField]
	private UIPopupList friendsList;
	
	[SerializeField]
	private UIScrollView inviteListScrollView;
	
	[SerializeField]
	private UIGrid inviteListGrid;
	
	[SerializeField]
	private UILabel friendLabel;
	
	[SerializeField]
	private UILabel remoteInviteButtonLabel;
	
	[SerializeField]
	private GameObject remoteInviteButton;
	
	/// <summary>
	/// Rows of the remote invite list in the order added; each row's GameObject is named after its
	/// username.
	/// </summary>
	List<RemoteInviteListItemWidgetV7> listItems = new List<RemoteInviteListItemWidgetV7>();
	/// <summary>
	/// Filled from the installations lookup and passed to the push notification call.
	/// </summary>
	List<string> pushNotificationUsers = new List<string>();
	/// <summary>
	/// Lowercased names of rows not yet invited, rebuilt on each validation and reused by the
	/// lookup, SaveFriends and the invited count.
	/// </summary>
	List<string> invitedNames = new List<string>();
	/// <summary>
	/// Request parameters shared by the username lookup and both follow-up coroutines, which add
	/// their own keys to it.
	/// </summary>
	Hashtable userHash = new Hashtable();
	
	/// <summary>
	/// Local y for the next invite row, advanced by 100 per added row and pulled back by 100 per
	/// removed row.
	/// </summary>
	int offsetY;
	int golemIDsChecked;
	/// <summary>
	/// Running count of names sent in successful email rounds, set back to 0 by Init and Reset.
	/// </summary>
	int totalInvited = 0;
	/// <summary>
	/// Regenerated by Reset and passed both into QR invitations and into the QR reader, so both
	/// ends of a scan use the same code.
	/// </summary>
	string currentSecurityCode = string.Empty;
	
	Scenario activeScenario;
	
	static string prefab = "UIPrefabs/ScenarioLobbyPositionModuleV7";
    /// <summary>
    /// Init has to run before SetData, because SetData takes widgets from the pools Init creates.
    /// </summary>
    public static ScenarioLobbyPositionModuleV7 CreateMe()
    {
		var module = GetModuleByType<ScenarioLobbyPositionModuleV7>(prefab);
		module.Init();
		
		return module;
	}
    
    #region Properties

    private List<PlayerPositionWidgetV7> PlayerPositions
    { 
    	get { return playerPositions.active; }
    }

	private List<SelectScenarioScenarioDataWidgetV7> PositionInfos
	{
		get { return positionInfos.active; }
    }

	public bool LoginAllowed { get; private set; }

   	private int CurrentOffsetY
    {
   		get 
   		{ 
   			// With a single widget the sum loop below runs zero times, giving 0 just like the
   			// empty case.
   			int count = positionInfos.active.Count + positionSummaries.active.Count;
   			if (count == 0){
   				return 0;
   			}
   			
			int[] offsets = new int[count];
			
			// Infos fill the front of the array and summaries follow, matching the order the
			// widgets are added in.
			for(int i = 0; i < positionInfos.active.Count; ++i)
			{
				offsets[i] = positionInfos.active[i].OffsetY;
			}
			
			int summariesOffset = positionInfos.active.Count;
			for(int i = 0; i < positionSummaries.active.Count; ++i){
				offsets[i+summariesOffset] = positionSummaries.active[i].OffsetY;
			}
			
			int totalOffset = 0;
			// The last entry is left out of the sum, so the offset is where the newest widget
			// (already in the active list when this runs) begins. Example: one info widget of 80
			// plus summaries 40 and 60 gives 80 + 40 = 120.
			for(int i = 0; i < count - 1; ++i)
			{
				totalOffset+=offsets[i];
			}
			
			return totalOffset; 
   		}
   	}

    public int SelectedPositionIndex { get; private set; }

    /// <summary>
    /// Null whenever SelectedPositionIndex is -1 or past the end of the list, as it is right after
    /// Reset.
    /// </summary>
    public PlayerPositionWidgetV7 SelectedPosition { 
    	get 
    	{ 
    		if (SelectedPositionIndex >= 0 && SelectedPositionIndex < PlayerPositions.Count) {
    			return PlayerPositions[SelectedPositionIndex]; 
			}

    		return null; 
		}
    }

    /// <summary>
    /// Same guard as SelectedPosition but on activePositionIndex; most click handlers read this
    /// one.
    /// </summary>
    private PlayerPositionWidgetV7 ActivePosition { 
    	get {
    		if (activePositionIndex >= 0 && activePositionIndex < PlayerPositions.Count)
    		{
    			return PlayerPositions[activePositionIndex]; 
			}

    		return null; 
		} 
	}

    /// <summary>
    /// ToArray returns a new array, so callers can't alter the pool's active list through it.
    /// </summary>
    public PlayerPositionWidgetV7[] AllPlayerPositions
    {
    	get
    	{
    		return PlayerPositions.ToArray();
    	}
    }
    
    /// <summary>
    /// Non-empty player names in position order with repeats dropped; positions named A, empty, A
    /// and B give [A, B].
    /// </summary>
    public string[] SelectedNames
    {
    	get 
    	{
			List<string> names = new List<string>();
			for (int i = 0 ; i < PlayerPositions.Count ; i++)
    		{
    			var position = PlayerPositions[i];
    			var name = position.PlayerName;
    			if (!string.IsNullOrEmpty(name) && !names.Contains(name))
    			{
    				names.Add(name);
    			}
    		}
			
			return names.ToArray();
		}
    }

    /// <summary>
    /// Like SelectedNames but also leaves out the Guest id; the result is handed to the sign-in
    /// module in AddAccountModule.
    /// </summary>
    public string[] SelectedAccountIds
	{
		get
		{
			List<string> idList = new List<string>();
			for( int i = 0 ; i < PlayerPositions.Count; i++)
			{
				PlayerPositionWidgetV7 position = PlayerPositions[i];
				string id = position.AccountId;
				if( !string.IsNullOrEmpty( id ) && id != "Guest" && !idList.Contains( id ))
				{
					idList.Add( id );
				}
			}

			return idList.ToArray();
		}
	}
    #endregion

	public void ShowTitle(bool show)
	{
		titleLabel.enabled = show;
	}

    #region Lifecycle
    /// <summary>
    /// The null checks cover a module destroyed before Init created its pools.
    /// </summary>
    private void OnDestroy()
    {
    	if (playerPositions != null)
		{ 
			playerPositions.Clear(); 	 	
		}
		
    	if (positionInfos != null)
		{ 
			positionInfos.Clear(); 	 	
		}
		
    	if (positionSummaries != null)
		{ 
			positionSummaries.Clear(); 	 	
		}
    }
    #endregion

    #region State Readouts
    /// <summary>
    /// True for an empty list or when no position is ready. It is not the negation of
    /// AllPositionsFilled: with some positions ready and some not, both are false.
    /// </summary>
    public bool NoPositionsFilled
    { 
    	get 
    	{ 
        	if ( PlayerPositions.Count == 0 ) 
            { 
                return true; 
            }

			for (int i = 0; i < PlayerPositions.Count; ++i) 
            {
                if(PlayerPositions[i].IsReady)
                {
                    return false;
                }
			}

			return true; 
    	}
    }

	/// <summary>
	/// False for an empty list, so a scenario with no positions never counts as full.
	/// </summary>
	public bool AllPositionsFilled 
	{ 
		get 
		{ 
			if ( PlayerPositions.Count == 0 ) 
			{ 
				return false; 
			}

			for (int i = 0; i < PlayerPositions.Count; ++i) 
			{
				if(!PlayerPositions[i].IsReady)
				{
					return false;
				}
			}

			return true; 
    	}
    }
	
	/// <summary>
	/// Returns the index of the first position using the clip, or -1 when none does, rather than a
	/// bool.
	/// </summary>
	public int IsBannerClipUsed(BannerClip clipNumber)
    {
    	for(int i = 0; i < PlayerPositions.Count; ++i)
    	{
    		if(PlayerPositions[i].bannerClipNumber == clipNumber)
    		{
    			return i;
    		}
    	}
    	
    	return -1;
    }

    #endregion

	#region Helpers


	/// <summary>
	/// Pools are made only when null, so running Init again on the same module keeps the existing
	/// pools and their widgets. The grid callback resets the left scroll view after each grid
	/// reposition, which AddActivePlayerPosition requests.
	/// </summary>
	private void Init()
	{
		if (playerPositions == null) 
		{ 
			playerPositions = new ComponentPool<PlayerPositionWidgetV7>(playerPostionItemPrefab);
		}
		
		if (positionInfos == null) 
		{ 
			positionInfos = new ComponentPool<SelectScenarioScenarioDataWidgetV7>(postionInfoItemPrefab);
		}
		
		if (positionSummaries == null) 
		{ 
			positionSummaries = new ComponentPool<PlayerPositionSummaryWidgetV7>(positionSummaryItemPrefab);
		}
		
		playerPositionListGrid.onReposition = 
		delegate() 
		{
			playerPositionListScrollView.ResetPosition();
		};
		
		// All three indices start at -1, meaning no position; SetRightPanelVisible(false) then
		// shows the intro group instead of the right panel.
		SelectedPositionIndex = activePositionIndex = lastPositionClicked = -1;
		
		SetRightPanelVisible(false);
		
		totalInvited = 0;
	}
    
    private void Reset()
	{
		// Returns every active widget to its pool and clears scenario state so SetData fills the
		// module from scratch, each time with a fresh security code.
		currentSecurityCode = QRCodeStream.GetRandomSecurityCode();
		
		playerPositions.PoolAllActive();
		positionInfos.PoolAllActive();
		positionSummaries.PoolAllActive();

		changeArmyClickCallback = changeStylusClickCallback = null;
		SelectedPositionIndex = activePositionIndex = lastPositionClicked = -1;

		activeScenario = null;

    	SetRightPanelVisible(false);
		
		selectPositionButton.isEnabled = true;

		Hidden = false;

		// Turns login back on after an earlier ForceSelectPlayerPosition.
		LoginAllowed = true;
		
		totalInvited = 0;
				
		remoteInviteButtonLabel.text = Localize.Strings.T("REMOTE INVITE");
		ResetInviteList();
	}

    /// <summary>
    /// Reset runs first, so calling this again with another scenario replaces all widgets. Each
    /// army index gets a position widget wired to OnPlayerPositionClicked, the right panel starts
    /// with one info widget for position 0, and the remote invite button is hidden.
    /// </summary>
    public void SetData(Scenario activeScenario, System.Action changeArmyClickCallback, System.Action changeStylusClickCallback, bool skipStylus = false)
    {
    	Reset();
    	
		this.skipStylus = skipStylus;
		this.changeArmyClickCallback = changeArmyClickCallback;
		this.changeStylusClickCallback = changeStylusClickCallback;
		this.activeScenario = activeScenario;

		for (int i = 0; i < activeScenario.numberOfArmies; ++i) 
		{
			var positionWidget = playerPositions.GetOrCreateComponent();
			positionWidget.SetData(activeScenario, i, OnPlayerPositionClicked, skipStylus);
			AddActivePlayerPosition(positionWidget);
		}
		
		var dataWidget = positionInfos.GetOrCreateComponent();
		dataWidget.SetData(activeScenario, SelectScenarioScenarioDataWidgetV7.State.MAKEUP, 0);
		
		AddActivePositionInfo(dataWidget);
		
		remoteInviteButton.SetActive(false);
    }

	/// <summary>
	/// Creates a fresh sign-in module as a child and hands it the primary account, the active
	/// position, the army count, the scenario name and the account ids already seated. Its back
	/// callback deselects SelectedPositionIndex, which throws when that index is out of range, so
	/// it relies on OnSelectPositionClicked setting the index before calling here.
	/// </summary>
	private void AddAccountModule()
	{
		Account primeAccount = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
		
		accountModule = ScenarioLobbyAccountSignInModuleV7.CreateMe();
		AddChild(accountModule);		
		accountModule.Initialize(primeAccount, "-1", activePositionIndex, true, activeScenario.numberOfArmies, activeScenario.uiRep.name, SelectedAccountIds,

			 // Called when leaving the panel before login completes.
			delegate() {
				PlayerPositionDeselected(SelectedPositionIndex);
				LockNonSelected(false);
				SetRightPanelVisible(false);
			});
	}

	// If the account is already signed in to another position, this method shows an error and does NOT sign the player.
   	public PlayerPositionWidgetV7 PlayerPositionSelected(int position, string name, string accountId, string networkId)
    {
		if(position < 0 || position >= PlayerPositions.Count)
		{
    		throw new System.IndexOutOfRangeException("Selected player position out of bounds " + position);
		}
		
		// The duplicate-account check is skipped for the QR dummy scenario, and Guest ids may
		// repeat across positions. If the account already sits at index 1, the popup names
		// position 2 and null is returned, so callers must handle a null widget.
		if( !(activeScenario is QRJoinGameDummyScenario))
		{
			for( int i = 0 ; i < PlayerPositions.Count; i++)
			{
				PlayerPositionWidgetV7 otherWidget = PlayerPositions[i];
				string widgetAccountId = otherWidget.AccountId;
				
				if(widgetAccountId == "Guest")
				{
					continue;
				}
				
				if(widgetAccountId == accountId)
				{
					// Show popup.
					string titleText = Localize.Strings.T("Account already signed in");
					string bodyText = Localize.Strings.T("{0} is already signed in to position {1}", name, (i+1).ToString());
					UIModule parent = TreeParent;
					parent.AddChild( SimpleColorPopup.CreateMe( null, SimpleColorPopup.RED_ERROR_COLOR, titleText, bodyText));
					
					return null;
				}
			}
		}
		
		PlayerPositionWidgetV7 widget = PlayerPositions[position];
		widget.SetPlayerIdentity( name, accountId, networkId);
		return widget;
	}
	
	/// <summary>
	/// Needs accountModule to exist, since it is switched to its QR wait view here;
	/// OnSelectPositionClicked creates that module. The button is re-enabled with the scan label so
	/// a later press runs OnSelectPositionClicked again.
	/// </summary>
	public PlayerPositionWidgetV7 PlayerPositionQRInvitationSent(QRCodeScenarioInvite invitation, string networkId)
	{
		int position = invitation.PlayerPosition;
		
		if(position < 0 || position >= PlayerPositions.Count)
		{
			throw new System.IndexOutOfRangeException("Selected player position out of bounds");
		}
		
		// Remove account module.
		accountModule.GoToQRScanWaitClicked();
		
		PlayerPositionWidgetV7 widget = PlayerPositions[position];
		widget.SetPlayerQRInivitation( invitation, networkId );
	
		selectPositionButtonLabel.text = Localize.Strings.T("SCAN PLAYER\nCODE");
		selectPositionButton.isEnabled = true;
		
		return widget;
	}

    /// <summary>
    /// This and the setters below check the index and throw IndexOutOfRangeException rather than
    /// ignore a bad position.
    /// </summary>
    public void BeginArmySelected(int position, int totalArmyJSONSize)
    {
		if(position < 0 || position >= PlayerPositions.Count)
		{
			throw new System.IndexOutOfRangeException("Selected player position out of bounds");
		}
		
		PlayerPositionWidgetV7 widget = PlayerPositions[position];
		widget.BeginSetArmyMakeup( totalArmyJSONSize );
    }
    
    public PlayerPositionWidgetV7 ArmySelected(int position, string armyJSON)
    {
		if(position < 0 || position >= PlayerPositions.Count)
		{
    		throw new System.IndexOutOfRangeException("Selected player position out of bounds");
		}
		
		PlayerPositionWidgetV7 widget = PlayerPositions[position];
		widget.SetArmyMakeup( armyJSON );
		return widget;
	}

	public PlayerPositionWidgetV7 StylusSelected(int position, string stylusName)
	{
		if(position < 0 || position >= PlayerPositions.Count)
		{
			throw new System.IndexOutOfRangeException("Selected player position out of bounds");
		}

		PlayerPositionWidgetV7 widget = PlayerPositions[position];
		return widget;
	}

    /// <summary>
    /// The active position is cleared every time; the selected index and the button change only
    /// when the given position is the selected one.
    /// </summary>
    private void EnableSelectPosition(int position)
    {
    	activePositionIndex = -1;
    	
    	if( position == SelectedPositionIndex)
    	{
    		SelectedPositionIndex = -1;

    		if (!selectPositionButton.isEnabled)
    		{
    			selectPositionButton.isEnabled = true;
    		}
    	}
    }

	/// <summary>
	/// Throws on a bad index, while PlayerPositionBack below logs and returns instead; both reset
	/// the widget, and only Back re-enables the select button.
	/// </summary>
	public void PlayerPositionDeselected(int position)
    {
    	if(position < 0 || position >= PlayerPositions.Count)
    	{
    		throw new System.IndexOutOfRangeException("Selected player position out of bounds");
    	}

    	PlayerPositions[position].Reset();
    }

	public void PlayerPositionBack(int position)
	{
		if(position < 0 || position >= PlayerPositions.Count)
		{
			UIModule.log.Error("PlayerPositionBack called with out of range position");
			return;
		}

		PlayerPositions[position].Reset();

		selectPositionButton.isEnabled = true;
	}
	
	public bool RightPanelVisible()
	{
		return rightSection.activeInHierarchy;
	}

	/// <summary>
	/// By default the intro group is the opposite of the right panel; introOverride sets it on its
	/// own, so both can be shown or both hidden.
	/// </summary>
	public void SetRightPanelVisible(bool visible, bool? introOverride = null)
	{
		rightSection.SetActive(visible);
		
		if(introOverride == null)
		{
			introGroup.SetActive(!visible);
		}
		else
		{
			introGroup.SetActive(introOverride.Value);
		}
	}
	
	public bool LeftPanelVisible()
	{
		return leftSection.activeInHierarchy;
	}
	
	public void SetLeftPanelVisible(bool visible)
	{
		leftSection.SetActive(visible);
	}

	public void LockNonSelected(bool locked)
	{
	}
	
	/// <summary>
	/// Out-of-range indices are ignored without logging, unlike GetWidgetProgress. The stored
	/// progress decides which branch OnPlayerPositionClicked takes.
	/// </summary>
	public void SetWidgetProgress(int index, Progress widgetProgress)
	{
		if(index >= 0 && index < PlayerPositions.Count)
		{
			PlayerPositions[index].widgetProgress = widgetProgress;
		}
	}

	/// <summary>
	/// A bad index is logged and reported as NO_PROGRESS.
	/// </summary>
	public Progress GetWidgetProgress(int index)
	{
		if(index < 0 || index >= PlayerPositions.Count)
		{
			UIModule.log.Error("GetWidgetProgress called with out of bounds index");
			return Progress.NO_PROGRESS;
		}

		return PlayerPositions[index].widgetProgress;
	}
	
	/// <summary>
	/// Reparents into the left list with unit scale and zero position and asks the grid to lay out
	/// again; the grid's onReposition from Init then resets the scroll view.
	/// </summary>
	private void AddActivePlayerPosition(PlayerPositionWidgetV7 widget)
	{
		widget.transform.parent = playerPositionListRoot;
		widget.transform.localScale = Vector3.one;
		widget.transform.localPosition = Vector3.zero;
		playerPositionListGrid.repositionNow = true;
	}

	/// <summary>
	/// Places the widget at CurrentOffsetY, the running sum of the widgets stacked before it. The
	/// off/on toggle runs the object's disable and enable handlers again after the reparent, and
	/// the scroll view reset is left to LateUpdate.
	/// </summary>
	private void AddActivePositionInfo(SelectScenarioScenarioDataWidgetV7 widget)
	{
		widget.transform.parent = positionInfoListRoot;
		widget.transform.localScale = Vector3.one;
		widget.transform.localPosition = new Vector3(0,CurrentOffsetY,0);
		widget.gameObject.SetActive(false);
		widget.gameObject.SetActive(true);
		refreshInfoPosition = true;
	}

	/// <summary>
	/// Same placement as the info overload, so summaries share one running offset with the info
	/// widget.
	/// </summary>
	private void AddActivePositionInfo(PlayerPositionSummaryWidgetV7 widget)
	{
		widget.transform.parent = positionInfoListRoot;
		widget.transform.localScale = Vector3.one;
		widget.transform.localPosition = new Vector3(0,CurrentOffsetY,0);
		widget.gameObject.SetActive(false);
		widget.gameObject.SetActive(true);
		refreshInfoPosition = true;
	}
	
	protected override void LateUpdate()
	{
		// While the right scroll view is inactive the flag stays set, so the reset waits until the
		// panel is shown again.
		if(refreshInfoPosition && NGUITools.GetActive(positionInfoListScrollView))
		{
			positionInfoListScrollView.ResetPosition();
			refreshInfoPosition = false;
		}
		
		base.LateUpdate();
	}

    #endregion

    #region Handle Message
    public override void HandleMessage(UIMessage coreMessage)
    {
    	// Render updates copy the module depth onto every scroll panel.
    	if (scrollPanels != null)
    	{
    		var mess = coreMessage as UIRenderUpdateMessage;
    		if (mess != null)
    		{
				for (int ctr = 0; ctr < scrollPanels.Length; ctr++)
				{
    				scrollPanels[ctr].depth = mess.GetModuleDepth();
    			}
    		}
    	}

		// Memory warnings clear the pooled widgets of all three pools.
		if (coreMessage is MemoryWarningMessage)
    	{
    		positionSummaries.ClearPooled();
			positionInfos.ClearPooled();
			playerPositions.ClearPooled();
    	}

		// A DESELECT position message makes the right section visible again.
		var message = coreMessage as PlayerPositionMessage;
    	if (message != null && message.SelectAction == PlayerPositionMessage.State.DESELECT)
    	{
			rightSection.SetActive(true);
    	}
    	
    	var textMessage = coreMessage as GenericTextMessage;
    	if(textMessage != null)
    	{
			// Progress text of the form "in_process N" marks position N as in process, with N read
			// from the second space-separated token; "in_process 2" flags the third position.
			if (textMessage.progress.StartsWith("in_process"))
			{
				string[] segmented = textMessage.progress.Split(' ');
				string indexString = segmented[1];
				
				int index = -1;
				if(int.TryParse(indexString, out index))
				{
					if(index >= 0 && index < PlayerPositions.Count)
					{
						PlayerPositions[index].SetInProcess();
					}
					else
					{
						UIModule.log.Error("ScenarioLobbyPositionModule recieved 'in_process' message with out of bounds index " + index);
					}
				}
				else
				{
					UIModule.log.Error("ScenarioLobbyPositionModule recieved 'in_process' message with un-parseable index " + indexString);
				}
			}
			else if (textMessage.progress == "qr_scan_pressed")
			{
				// Runs the same path as pressing the select button.
				OnSelectPositionClicked();
			}
    		else if (textMessage.progress.Contains("BannerClip"))
    		{
    			// Any text containing BannerClip is stored on the active position and echoed back
    			// as ClipSelected with the index and the rest of the text: BannerClip3 at active
    			// index 1 sends "ClipSelected,1,3". The in_process test comes first, so texts
    			// starting with in_process never reach this branch.
    			if(activePositionIndex < 0 || activePositionIndex >= PlayerPositions.Count)
    			{
    				UIModule.log.Error("ScenariolobbyPositionModule.activePositionIndex = " + activePositionIndex);
    			}
    			
    			PlayerPositions[activePositionIndex].SetBannerClipNumber(textMessage.progress);
    			
    			string bannerChosen = textMessage.progress.Replace("BannerClip", string.Empty);
    			LazySingletonBehavior<UIManager>.Instance.DeployMessage(new GenericTextMessage("ClipSelected,"+activePositionIndex+","+bannerChosen));
    		}
    	}
        
    	base.HandleMessage(coreMessage);
    }
    #endregion

    #region GUI Callbacks
    public void OnCancelInvitationClicked()
    {
		// Only a position still waiting for a QR reply is relinquished; the right section is shown
		// whether or not it was waiting.
		PlayerPositionWidgetV7 activePosition = ActivePosition;
		if(activePosition.WaitingForInvitationResponse)
		{
			OnActivePositionRelinquished();
		}

		rightSection.SetActive(true);
    }

	public void OnSelectPositionClicked()
	{
		// The button is disabled first and only some paths turn it back on: the QR branch here,
		// OnPlayerPositionClicked for a ready position, and PlayerPositionBack or a cancelled
		// sign-out elsewhere.
		selectPositionButton.isEnabled = false;
		
		PlayerPositionWidgetV7 activePosition = ActivePosition;
		
		if (activePosition == null)
		{
			UIModule.log.Warn("OnSelectPositionClicked called with no ActivePosition");
		}
		else if(activePosition.IsReady)
		{
			OnPlayerPositionClicked(activePositionIndex);
		}
		else if (activePosition.WaitingForInvitationResponse)
		{
			// A pending QR invitation opens the reader with this module's security code; the scan
			// result goes to OnInvitationResponseScanComplete.
			string descriptionText = Localize.Strings.T("You will use your device to scan the PLAYER CODE to import Player {0}'s army to your device for this game.", activePositionIndex + 1);
			selectPositionButton.isEnabled = true;
			QRCodeReaderModule reader = QRCodeReaderModule.CreateMe();
			AddChild(reader);
			reader.Initialize(OnInvitationResponseScanComplete, 4, descriptionText, true, currentSecurityCode);
		}
		else
		{
			// Setup account module.
			SelectedPositionIndex = activePositionIndex;
			Account primeAccount = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
			
			// Login goes through the sign-in module when allowed or when no primary account
			// exists; otherwise the primary account is seated at once through a SELECT message.
			// ForceSelectPlayerPosition clears LoginAllowed to take that second path.
			bool logInToSelectedPosition = LoginAllowed || primeAccount == null;
			
			// Make sure widget login is allowed
			if(logInToSelectedPosition)
			{
				// The previous sign-in module is pooled before a new one is made, so an earlier
				// one is not left open.
				if(accountModule != null)
				{
					accountModule.Pool();
				}

				AddAccountModule();

				// The invitation carries the selected position and the current security code, the
				// same code the QR reader is given.
				QRCodeScenarioInvite invitation = new QRCodeScenarioInvite(activeScenario, SelectedPositionIndex, currentSecurityCode);
				accountModule.SetPlayerInvitationData(invitation);
			}
			else
			{
				LazySingletonBehavior<UIManager>.Instance.DeployMessage(new PlayerPositionMessage(primeAccount.ID, UnityEngine.Network.player.guid, primeAccount.Username, activePositionIndex, PlayerPositionMessage.State.SELECT));
			}
		}
	}

    public void OnSelectLastPositionClicked()
    {
    	// Does nothing before the first click, since lastPositionClicked is -1 and
    	// OnPlayerPositionClicked returns on -1.
    	OnPlayerPositionClicked(lastPositionClicked);
    }
    
    /// <summary>
    /// Decodes the scanned join data and reports the outcome in a popup. SelectedPositionIndex is
    /// switched to the packet's position only for the popup texts and restored afterwards, while
    /// the state checks read ActivePosition. A packet for position 2 makes the messages say player
    /// or position 3.
    /// </summary>
    private void OnInvitationResponseScanComplete(bool gotData, string data)
    {
		if(gotData)
		{
			QRCodeScenarioJoin packet = QRCodeScenarioJoin.FromCompactData(data);
			if (packet != null)
			{
				int previouslySelectedIndex = SelectedPositionIndex;
				if(SelectedPositionIndex != packet.PlayerPosition)
				{
					SelectedPositionIndex = packet.PlayerPosition;
				}

				if (ActivePosition.WaitingForInvitationResponse)
				{
					// On success the text from account creation is still appended to the message,
					// so any note it carries shows in the success popup.
					string createAccountError = string.Empty;
					if(LazySingletonBehavior<AccountManager>.Instance.CreateAccountFromQRScenarioJoin(packet, out createAccountError))
					{
						// Success
						string titleText = Localize.Strings.T("PLAYER CODE SCANNED");
						string bodyText = Localize.Strings.T("{0} logged in as player {1}.", packet.PlayerName, (SelectedPositionIndex+1).ToString()) + createAccountError;
						LazySingletonBehavior<UIManager>.Instance.Root.AddChild(SimpleColorPopup.CreateMe( null, SimpleColorPopup.SCAN_SUCCESS_NOTIFCATION_COLOR, titleText, bodyText));
					}
					else
					{
						// Unable to join position, displaying error from join scanning.
						string titleText = Localize.Strings.T("Unable to Join Position");
						string bodyText = Localize.Strings.T("There was an error joining player position {0} because ", (SelectedPositionIndex+1).ToString()) + createAccountError;
						TreeParent.AddChild( SimpleColorPopup.CreateMe( null, SimpleColorPopup.RED_ERROR_COLOR, titleText, bodyText));
					}
				}
				else if (ActivePosition.IsReady)
				{
					// Unable to join, slot filled by dynamic means
					string titleText = Localize.Strings.T("Unable to Join Position");
					string bodyText = Localize.Strings.T("The slot for position {0} has already been taken", (SelectedPositionIndex+1).ToString());
					TreeParent.AddChild( SimpleColorPopup.CreateMe( null, SimpleColorPopup.RED_ERROR_COLOR, titleText, bodyText));
				}
				else
				{
					// Unable to join, slot does not have a pending invitation.
					string titleText = Localize.Strings.T("Unable to Join Position");
					string bodyText = Localize.Strings.T("The slot for position {0} has no pending invitation.", (SelectedPositionIndex+1).ToString());
					TreeParent.AddChild( SimpleColorPopup.CreateMe( null, SimpleColorPopup.RED_ERROR_COLOR, titleText, bodyText));
				}

				SelectedPositionIndex = previouslySelectedIndex;
			}
			else
			{
				string titleText = Localize.Strings.T("Unable to Join Position");
				string bodyText = Localize.Strings.T("The data that was received is corrupt.");
				TreeParent.AddChild( SimpleColorPopup.CreateMe( null, SimpleColorPopup.RED_ERROR_COLOR, titleText, bodyText));
			}
		}
		else
		{
			// Player cancelled
		}
    }
		
	public void RemoveSigninModuleForQRDummy()
	{
		if (accountModule != null)
		{
			accountModule.Pool();
		}
	}

	// This method is generic but currently only used for the qr dummy
    public void ForceSelectPlayerPosition(int index)
    {
    	// LoginAllowed stays false until Reset, so later select presses seat the primary account
    	// directly instead of opening sign-in, unless there is no primary account.
    	LoginAllowed = false;
    	
    	OnPlayerPositionClicked(index);
    }

	/// <summary>
	/// Re-runs the click for the active position to rebuild the right panel; nothing happens when
	/// no position is active.
	/// </summary>
	public void ReselectSelectedPosition()
	{
		if(activePositionIndex != -1)
		{
			int index = activePositionIndex;
			activePositionIndex = -1;

			OnPlayerPositionClicked(index);
		}
	}

	// Remote Invite by Email
	public void OnRemoteInvitePressed()
	{
		// Opens the invite panel and refills the friends popup from saved names each time; the
		// grid's onReposition is replaced with a reset of the invite scroll view.
		remoteInviteModule.SetActive(true);
		InputFieldInvite.defaultText = Localize.Strings.T("username");
		PopulateFriendsPopup();
		
		inviteListGrid.repositionNow = true;
		inviteListGrid.onReposition =
		delegate() 
		{
			inviteListScrollView.ResetPosition();
		};
	}
	
	public void OnRemoteInviteClose()
	{
		remoteInviteModule.SetActive(false);
	}
	
	
	// add the friends list to a pop up
	private void PopulateFriendsPopup()
	{
		// Saved friends are one newline-joined string under RemotePlayFriends, split back into one
		// popup item per line.
		friendsList.items.Clear();
		
		string rawList = PlayerPrefs.GetString("RemotePlayFriends");
		
		string[] friendItems = rawList.Split('\n');
		foreach (string item in friendItems)
		{
			friendsList.items.Add(item);
		}    		
	}
	
	private void SaveFriends()
	{
		string rawList = PlayerPrefs.GetString("RemotePlayFriends");
		string[] friendItems = rawList.Split('\n');
		
		List<string> friendsList = new List<string>(friendItems);
		// Splitting an empty string gives one empty element, so the list is emptied in that case
		// and no blank entry is saved.
		if(rawList.Length == 0)
		{
			friendsList.Clear();
		}
		
		foreach (string newName in invitedNames)
		{
			// isItSaved stays true only when the name is not already in the list, and only then is
			// the name appended; names compare case-sensitively. Stored "ann\nbob" with invited
			// bob and cy saves "ann\nbob\ncy".
			bool isItSaved = true;
			foreach(string currentName in friendsList)
			{
				if(currentName == newName)
				{
					isItSaved = false;
					break;
				}
			}
			
			if(isItSaved == true)
			{
				friendsList.Add(newName);
			}
		}
		
		rawList = string.Join("\n", friendsList.ToArray());
		PlayerPrefs.SetString("RemotePlayFriends", rawList);
		
		// The popup is rebuilt so the new names are offered right away.
		PopulateFriendsPopup();
	}
	
	private void ResetInviteList()
	{
		for (int i = 0; i < listItems.Count; i++)
		{
			GameObject item = listItems[i].gameObject;
			item.SetActive(false);
			item.transform.parent = null;  //this will detach it from the parent so it doesnt appear anymore
			GameObject.Destroy(item);
		}
		
		// With all rows gone, the next row starts again at y 0.
		offsetY = 0;
		listItems.Clear();
		inviteListScrollView.ResetPosition();
	}
	
	private void CheckOffInviteList()
	{
		// Marks every row, including rows from earlier rounds, after a successful send.
		foreach(RemoteInviteListItemWidgetV7 item in listItems)
		{
			item.SetChecked(true);
		}
	}
	
	public void AddInputitem() //this is for the Input
	{
		AddInviteItem(InputFieldInvite.value);
		InputFieldInvite.value = string.Empty;
	}
	
	public void AddFriendsListItem() //this is for the Friends List
	{
		AddInviteItem(friendLabel.text);
	}
	
	private void AddInviteItem(string name)
	{
		
		// At most one row fewer than the army count is allowed: with 4 armies, 3 invite rows fit
		// and a fourth shows a popup. This capacity check runs before the empty-name check.
		if(listItems.Count >= activeScenario.numberOfArmies - 1)
		{
			Popup popup = Popup.CreateMe(Localize.Strings.T("UNABLE TO INVITE"), Localize.Strings.T("There are no more positions available for inviting."), null, null, Popup.PopupSize.Small, true);
			LazySingletonBehavior<UIManager>.Instance.Root.AddChild(popup);
			
			return;
		}
		
		if(string.IsNullOrEmpty(name))
		{
			Popup popup = Popup.CreateMe(Localize.Strings.T("UNABLE TO INVITE"), Localize.Strings.T("Username cannot be empty."), null, null, Popup.PopupSize.Small, true);
			LazySingletonBehavior<UIManager>.Instance.Root.AddChild(popup);
			
			return;
		}
		
		// Rows are placed 100 units apart on y starting at offsetY; the GameObject is named after
		// the username, which RemoveInviteItem matches on.
		GameObject countItem = (GameObject)Instantiate(listItemPrefab);
		countItem.transform.parent = inviteListGrid.transform;
		countItem.transform.localPosition = new Vector3(0, offsetY, 0);
		countItem.transform.localScale = Vector3.one;
		countItem.name = name;
		offsetY += 100;
		
		RemoteInviteListItemWidgetV7 item = countItem.GetComponent<RemoteInviteListItemWidgetV7>();
		listItems.Add(item);
		
		item.SetData(name, this);
			
		inviteListScrollView.ResetPosition();
	}
	
	public void RemoveInviteItem(RemoteInviteListItemWidgetV7 item)
	{
		// A component's name is its GameObject's name, so this finds the row added for the same
		// username.
		for (int i = 0; i < listItems.Count; i++)
		{
			GameObject itemToRemove = listItems[i].gameObject;
			if(itemToRemove.name == item.name)
			{
				itemToRemove.SetActive(false);
				itemToRemove.transform.parent = null;  //this will detach it from the parent so it doesnt appear anymore
				GameObject.Destroy(itemToRemove);
				break;
			}
		}
		
		listItems.Remove(item);
		
		// The grid repositions the remaining rows, and offsetY steps back one row so the next
		// added row keeps the spacing.
		inviteListGrid.repositionNow = true;
		inviteListScrollView.ResetPosition();
		offsetY -= 100;
	}
	
	public void ValidateAllGolemIDs()
	{
		// Only rows not yet invited are sent, lowercased and joined with the record separator; ann
		// and Bob become "ann", a separator, then "bob" in one string.
		invitedNames.Clear();
		
		foreach(RemoteInviteListItemWidgetV7 item in listItems)
		{
			if(item.isInvited == false)
			{
				invitedNames.Add(item.name.ToLower());
			}
		}
		
		char RecordSeparator = (char)30; // 30 is the ASCII code for \Record Separator\
		string invitedNamesList = string.Join(RecordSeparator.ToString(), invitedNames.ToArray());
		
		// Clearing first lets Add succeed, since Hashtable.Add throws when the key already exists.
		userHash.Clear();
		userHash.Add("usernames", invitedNamesList);
		
		StartCoroutine(GetUsersWithNames(userHash));
	}
	
	/// <summary>
	/// badNames starts as a copy of the invited names, and each returned username removes its first
	/// exact match, so whatever remains was not found. Invited ann, bob and cy with ann and cy
	/// returned leaves bob, and a popup lists it while nothing is sent. Only when every name
	/// matched do the email, friend-saving and push steps run.
	/// </summary>
	IEnumerator GetUsersWithNames(Hashtable userHash)
    {
		Account account = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
		WWW query = RestHelpers.WWWCallCloudFunction("GetUsersWithNames", account.SessionToken, userHash);
        yield return query;
        
        if(RestHelpers.WWWHasError(query))
        {
            string response = query.error;
            log.Warn("GetUsersWithNames query did not work: " + response);
        }
        else
        {
        	Hashtable json = (Hashtable)fastJSON.JSON.Parse(query.text);
            ArrayList validUsers = (ArrayList)json["result"];
            List<string> badNames = new List<string>(invitedNames);
            
            
            if(validUsers.Count > 0)
            {
            	foreach(Hashtable user in validUsers)
            	{            		
            		string name = (string)user["username"];
            		foreach(string inviteName in badNames)
            		{
            			if(name == inviteName)
            			{
            				badNames.Remove(name);
            				break;
            			}
            		}
            	}
            }
            
            if(badNames.Count > 0)
            {
            	string missingNames = string.Join(", ", badNames.ToArray());
            	
            	
            	AddChild( Popup.CreateMe(Localize.Strings.T("INVALID NAMES"), Localize.Strings.T("Some of the names are not valid Golem user names: ") + missingNames, null, null, Popup.PopupSize.Small, true));
            }
            else
            {
            	// The server game name goes in as url, which GetInstallationsWithUsers later reads
            	// for the push notification.
            	userHash.Add("url", ServerManager.GetServerGameName());
            	// StartCoroutine runs SendEmailInvitations up to its first yield at once, so the
            	// keys it adds to the shared table are already there when
            	// GetInstallationsWithUsers sends it.
            	StartCoroutine(SendEmailInvitations(userHash));
            	SaveFriends();
            	StartCoroutine(GetInstallationsWithUsers(userHash));
            }
        }
    }
    
    /// <summary>
    /// Looks up device installations for the same users and collects the user value of each result;
    /// the push notification call is made with that list even when it is empty.
    /// </summary>
    IEnumerator GetInstallationsWithUsers(Hashtable userHash)
    {
    	Account account = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
		WWW query = RestHelpers.WWWCallCloudFunction("GetInstallationsWithUsers", account.SessionToken, userHash);
        yield return query;
        
        if(RestHelpers.WWWHasError(query))
        {
            string response = query.error;
            log.Warn("GetInstallationsWithUsers query did not work: " + response);
        }
        else
        {
        	Hashtable json = (Hashtable)fastJSON.JSON.Parse(query.text);
            ArrayList validUsers = (ArrayList)json["result"];
            pushNotificationUsers.Clear();
	
	    	//so we know which ones are getting push notifications
            if(validUsers.Count > 0)
            {
            	foreach(Hashtable user in validUsers)
            	{            		
            		pushNotificationUsers.Add((string)user["user"]);
            	}
            }

            SceneSingletonBehavior<PushNotificationsManager>.Instance.SendGameInvitePushNotification(pushNotificationUsers.ToArray(), 
                                                                         			  (string)userHash["url"], 
														                              account.Username, 
														                              activeScenario.uiRep.name,
														                              activeScenario.numberOfArmies);
        }
    }
    
    /// <summary>
    /// Adds the sender, scenario name and player count to the shared table before calling the email
    /// function.
    /// </summary>
    IEnumerator SendEmailInvitations(Hashtable inviteHash)
    {
		Account account = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
    	inviteHash.Add("accountName", account.Username);
    	inviteHash.Add("scenario", activeScenario.uiRep.name);
    	inviteHash.Add("numberOfPlayers", activeScenario.numberOfArmies.ToString());
    	
    	WWW invitation = RestHelpers.WWWCallCloudFunction("SendGameInviteEmail", account.SessionToken, inviteHash);
        yield return invitation;
        
        if(RestHelpers.WWWHasError(invitation))
        {
            string response = invitation.error;
            log.Warn("The email invitation did not work: " + response);
        }
        else
        {
        	// The count accumulates across rounds until Reset: rounds of 2 and then 1 show "3
        	// INVITED". The invite panels are then hidden and the lobby is told that invites were
        	// sent.
        	totalInvited += invitedNames.Count;
        	remoteInviteButtonLabel.text = totalInvited + " " + Localize.Strings.T("INVITED");
        	CheckOffInviteList();
			remoteInviteModule.SetActive(false);
			rightSection.SetActive(false);
			introGroup.SetActive(false);
			LazySingletonBehavior<UIManager>.Instance.DeployMessage(new GenericTextMessage("show_lobby_invites_sent"));
			
			AddChild(Popup.CreateMe(Localize.Strings.T("INVITATIONS SENT"), Localize.Strings.T("Your friends will be able to join any available position in the game once they receive the invite."), null, null, Popup.PopupSize.Small, true));
		}
	}
	
	

    #endregion


    #region Events
    /// <summary>
    /// Makes the index active, selected and last clicked, highlights only that position, then
    /// branches on its progress. With NO_PROGRESS the right panel is rebuilt with an info widget
    /// and, for a ready position, an army summary plus a stylus summary unless skipStylus is set.
    /// Otherwise the right panel is hidden, the sign-in module pooled, and a CHANGE message carries
    /// the position's identity.
    /// </summary>
    private void OnPlayerPositionClicked(int index)
    {
    	// -1 is the no-position value of lastPositionClicked and activePositionIndex, so it is
    	// ignored.
    	if(index == -1)
    	{
    		return;
    	}
    	
    	selectPositionButton.isEnabled = true;
		activePositionIndex = index;
		lastPositionClicked = index;
		SelectedPositionIndex = index;

		// Reset the selected state.
		for(int i = 0 ; i < PlayerPositions.Count; ++i)
		{
			PlayerPositions[i].SetSelectedState( false );
		}

		if(activePositionIndex != -1)
		{
			PlayerPositions[activePositionIndex].SetSelectedState( true );
		}

		if(PlayerPositions[index].widgetProgress == Progress.NO_PROGRESS)
		{
			LazySingletonBehavior<UIManager>.Instance.DeployMessage(new GenericTextMessage("set_state_position_select"));
			
			// Earlier right-panel widgets go back to their pools first, so CurrentOffsetY starts
			// again from the new info widget.
			positionInfos.PoolAllActive();
			positionSummaries.PoolAllActive();
			
			var dataWidget = positionInfos.GetOrCreateComponent();
			dataWidget.SetData(activeScenario, SelectScenarioScenarioDataWidgetV7.State.MAKEUP, index);
			AddActivePositionInfo(dataWidget);

			PlayerPositionWidgetV7 widget = ActivePosition;
			if(widget.IsReady)
			{
				var summaryWidget = positionSummaries.GetOrCreateComponent();
				// A prebuilt army gets no change callback, so its summary offers no army change.
				if(widget.HasPrebuiltArmy)
				{
					summaryWidget.SetData(widget.ArmyMakeup.uiRep.name, PlayerPositionSummaryWidgetV7.State.ARMY, null);
				}
				else
				{
					summaryWidget.SetData(widget.ArmyMakeup.uiRep.name, PlayerPositionSummaryWidgetV7.State.ARMY, ChangeArmy);
				}
				
				AddActivePositionInfo(summaryWidget);
				
				if(!skipStylus)
				{
					summaryWidget = positionSummaries.GetOrCreateComponent();
					summaryWidget.SetData(OIDManager.UNAVAILABLE_STYLUS_NAME, PlayerPositionSummaryWidgetV7.State.STYLUS, ChangeStylus);
					AddActivePositionInfo(summaryWidget);
				}

				selectPositionButtonLabel.text = Localize.Strings.T("READY");
				
				// Confirming the sign-out relinquishes the position, and cancelling re-enables the
				// select button; the captured widget supplies the name shown.
				dataWidget.SetSignOutCallback(delegate() { 
					Popup.ShowPopup(this, Localize.Strings.T("Sign Out"), 
						Localize.Strings.T("Sign out {0} of this Position?", widget.PlayerName), 
						OnActivePositionRelinquished, 
						delegate {
							selectPositionButton.isEnabled = true;
						}, Popup.PopupSize.Small, true);
				});
				rightSection.SetActive(true);
			}
			else
			{
				// A position waiting on a QR reply re-adds the sign-in module if its object is
				// inactive, moves it to the QR wait view, and returns before the right panel is
				// shown.
				if(widget.WaitingForInvitationResponse)
				{
					selectPositionButtonLabel.text = Localize.Strings.T("SCAN PLAYER\nCODE");
					selectPositionButton.isEnabled = true;
					
					if(!accountModule.gameObject.activeInHierarchy)
					{
						AddAccountModule();
					}
					accountModule.GoToQRScanWaitClicked();
					return;
				}
				else
				{
					selectPositionButtonLabel.text = Localize.Strings.T("SELECT POSITION"); 
				}
			}
			
			SetRightPanelVisible(true);
			
			// Goes straight on to the select action for a position that is not ready yet.
			if(!widget.IsReady)
			{
				OnSelectPositionClicked();
			}
		}
		else
		{
			SetRightPanelVisible(false);
			if (accountModule != null)
			{
				accountModule.Pool();
			}
			LazySingletonBehavior<UIManager>.Instance.DeployMessage(new PlayerPositionMessage(PlayerPositions[index].AccountId, PlayerPositions[index].NetworkPlayerId, PlayerPositions[index].PlayerName, activePositionIndex, PlayerPositionMessage.State.CHANGE));
		}
    }

    private void OnActivePositionRelinquished()
    {
    	PlayerPositionWidgetV7 activePosition = ActivePosition;
    	
    	// IndexOf gives back activePositionIndex for the active widget, keeping
    	// SelectedPositionIndex in step; HandleMessage reacts to this DESELECT message by showing
    	// the right section.
    	SelectedPositionIndex = PlayerPositions.IndexOf(activePosition);
    	LazySingletonBehavior<UIManager>.Instance.DeployMessage(new PlayerPositionMessage(activePosition.AccountId, activePosition.NetworkPlayerId, activePosition.PlayerName, activePositionIndex, PlayerPositionMessage.State.DESELECT));
    }

	private void ChangeStylus()
	{
		// Runs only with an active position and a callback from SetData; the position is made
		// selected and marked in process before the callback runs.
		if(activePositionIndex != -1 && changeStylusClickCallback != null)
		{
			SelectedPositionIndex = activePositionIndex;
			SelectedPosition.SetInProcess();
			changeStylusClickCallback();
		}
	}

    private void ChangeArmy()
    {
    	// Same steps as ChangeStylus with the army callback; army summaries use it only for
    	// positions without a prebuilt army.
    	if(activePositionIndex != -1 && changeArmyClickCallback != null)
    	{
			SelectedPositionIndex = activePositionIndex;
			SelectedPosition.SetInProcess();
    		changeArmyClickCallback();
    	}
	}
	#endregion
}
