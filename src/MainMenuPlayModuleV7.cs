/*
 * Runs the Play menu of the main menu. Initialize reads every save header; with none, it goes
 * straight to scenario selection and pools itself. With saves, it shows the module and queues one
 * ContentManager buffered process per header. Each process builds a list entry and adds it to the
 * grid. Pending processes are tracked so that pooling or destroying the module can stop them
 * before they touch the pool. Delete and load-failure callbacks from the entries show popups, and
 * a login failure can open the sign-in screen while this module hides until an account signs in or
 * out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Localize;
using GolemArcana;

public class MainMenuPlayModuleV7 : UIModule
{	
	//unity assignables
	[SerializeField]
	UIPanel scrollPanel;
	[SerializeField]
	UIGrid scrollGrid;
	[SerializeField]
	UIScrollView	scrollView;
    [SerializeField]
    UIScrollBar scrollBar;
    [SerializeField]
	GameObject		loadGameListItemV7;

	//private vars
	private ComponentPool<LoadGameEntryListItemV7> listEntries;
	private GolemSaveHeader[] saveGameHeaders;
    /// <summary>
    /// Each queued process removes itself from this list when it runs, so the list holds only
    /// processes that have not run yet.
    /// </summary>
    List<ContentManager.BufferedProcess> loadingProcs = new List<ContentManager.BufferedProcess>();
	
	//statics
	public static MainMenuPlayModuleV7 CreateMe()
	{
		var ret = GetModuleByType<MainMenuPlayModuleV7>("UIPrefabs/MainMenuPlayModuleV7");
		// CreateMe calls Init so the pool and grid callback exist before Initialize is called.
		ret.Init();
		return ret;
	}

	void Init ()
	{
		if(listEntries == null)
		{
			listEntries = new ComponentPool<LoadGameEntryListItemV7>(loadGameListItemV7);
		}

		// After each reposition, the scroll view is reset and its scrollbars are forced to update
		// so the bar matches the new content length.
		scrollGrid.onReposition = () => {scrollView.ResetPosition(); scrollView.UpdateScrollbars(true); scrollBar.ForceUpdate();};
	}

    protected override void OnPooled()
    {
        // Pending processes are stopped first; otherwise they could create entries in a pool that
        // has just been emptied.
        HaltLoading();
        
        if (listEntries != null)
        {
            // Active entries go back to the pool and then the pooled ones are freed.
            listEntries.PoolAllActive();
            listEntries.ClearPooled();
        }
    }

	void OnDestroy()
	{
		HaltLoading();

		if(listEntries != null)
		{
			listEntries.Clear();
		}
	}

	public void Initialize()
	{
		saveGameHeaders = SaveManager.LoadAllHeaders();
		
		// A null or empty header array goes to new-game selection instead.
		if(saveGameHeaders != null && saveGameHeaders.Length > 0)
		{
			StartCoroutine(ShowSavedGames());
		}
		else
		{
			OnNewGame();
		}
	}

	IEnumerator ShowSavedGames()
	{
		// The module is made visible before the list is built, and the yield waits one frame
		// before any processes are queued.
		Visible = true;
		Hidden = false;
		HandleVisibility();

		yield return null;

		Transform scrollGridTransform = scrollGrid.transform;
		
		for(int i=0; i<saveGameHeaders.Length; i++)
		{
			// Null headers are skipped and get no list entry.
			if(saveGameHeaders[i] == null)
			{
				continue;
			}
			
			loadingProcs.Add(ContentManager.Instance.AddBufferedProcess((ContentManager.BufferedProcess.ProcessDelegate) delegate()
			{
				// The running process is taken from ContentManager; its args[0] is the header
				// passed when it was queued.
				ContentManager.BufferedProcess proc = ContentManager.Instance.CurrentBufferedProcess;
                loadingProcs.Remove(proc);
				GolemSaveHeader saveHeader = (GolemSaveHeader)proc.args[0];
				
				//setup button
				LoadGameEntryListItemV7 widget = listEntries.GetOrCreateComponent();
				widget.SetData(saveHeader, OnDeleteGame, OnLoadFailed);
				
				//parent and relocate
				GameObject go = widget.gameObject;
				go.gameObject.transform.parent = scrollGridTransform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
	
				scrollGrid.repositionNow = true;

				// Reports the process as done to ContentManager once its entry is placed.
				ContentManager.Instance.FinishBufferedProcess();
			}, saveGameHeaders[i]));
		}
	}

    void HaltLoading()
    {
        foreach (ContentManager.BufferedProcess p in loadingProcs)
        {
            ContentManager.Instance.StopBufferedProccess(p);
        }
        // Stopped processes are forgotten so a later halt does not stop them again.
        loadingProcs.Clear();
    }
	
	void OnDeleteGame(LoadGameEntryListItemV7 widget)
	{
		// The file name is captured now, so the confirm delegate deletes the file this widget
		// showed when the popup opened.
		string filename = widget.SaveHeader.FileName;
		
		Popup.ShowPopup(
			this,
			Strings.T("Are you sure?"),
			Strings.T("Delete Save {0}", filename),
			delegate()
			{
				SaveManager.DeleteSave(filename);
				// The entry is told about the deletion and the grid is repositioned to close the
				// gap.
				widget.FileDeleted();
				scrollGrid.repositionNow = true;
			},
			delegate()
			{
				
			}, Popup.PopupSize.Small, true);
		
		
	}
	
	void OnNewGame()
	{
		BackgroundManager.ShowMapBackground();
		SelectScenarioModuleV7 selectionScreen = SelectScenarioModuleV7.CreateMe();
		// The scenario screen is added behind this module, which then pools itself; OnPooled stops
		// any pending entry loading.
		AddChildBehindMe(selectionScreen);
		
		Account acc = AccountManager.Instance.GetPrimaryAccount();
		selectionScreen.SetData(acc);
		Pool();
	}
	
	void OnLoadFailed(string header, string error, bool isLoginFailure)
	{
		if(isLoginFailure == true)
		{
			Popup.ShowPopup(this, header, error, delegate()
                {
				    AccountSignInModuleV7 login = AccountSignInModuleV7.CreateMe();
				    TreeParent.AddChild(login);
				    login.Initialize(AccountManager.PrimaryAccount, Network.player.guid, -1, true, null, null);
				    // The module hides while the sign-in screen is open; an
				    // AccountStateChangedMessage for sign-in or sign-out shows it again.
				    Hidden = true;
				    HandleVisibility();
			    },
			    delegate()
                {
				
			    },
			Popup.PopupSize.Small, true);
		}
		else
		{
			Popup.ShowPopup(this, header, error, null, null, Popup.PopupSize.Small, true);
		}
	}

	public void NewGameClicked()
	{
		OnNewGame();
	}

	public override void HandleMessage(UIMessage coreMessage)
	{
		var uiMsg = coreMessage as UIRenderUpdateMessage;
		
		if(uiMsg != null)
		{
			// Render updates set the panel depth, pass to the base and return, skipping the login
			// branch.
			scrollPanel.depth = uiMsg.GetModuleDepth();
			base.HandleMessage(coreMessage);
			return;
		}

		var loginMessage = coreMessage as AccountStateChangedMessage;

		if(loginMessage != null)
		{
			if((loginMessage.AccountState == AccountStateChangedMessage.State.SIGN_IN) ||
			   (loginMessage.AccountState == AccountStateChangedMessage.State.SIGN_OUT))
			{
				// Both sign-in and sign-out make every visible entry recheck whether it can load
				// its scenario.
				foreach(LoadGameEntryListItemV7 item in listEntries.active)
				{
					item.UpdateCanLoadCurrentScenario(loginMessage.Account);
				}

				if(Hidden)
				{
					Hidden = false;
					HandleVisibility();
				}
			}
		}

		base.HandleMessage(coreMessage);
	}
}
