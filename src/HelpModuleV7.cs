/*
 * Loads a help library from JSON in the background and builds a scrolling list of buttons from its
 * "help" entries. It also keeps two maps: popup descriptions keyed by button name, and parsed
 * outcomes keyed by trigger name. A click on a list button finds the popup entry that owns that
 * widget and opens a fullscreen popup on the HUD branch. Static action-exposed methods go through
 * the single instance stored in Awake, so they can open popups by name and look up the outcome for
 * a response of the current popup. Entries whose name holds a "(digit)" marker get no button but
 * are still registered by name.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Localize;
using fastJSON;
using GolemArcana;
using ActionEngine;

//This Module handles the "Help" module in the main menu

[ActionExposed()]
public class HelpModuleV7 : UIModule 
{
	//statics
    private static string prefabName = "UIPrefabs/HelpModuleV7"; 
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so the static entry points only reach the most
    /// recently awakened module and log an error when none exists.
    /// </summary>
    private static HelpModuleV7 instance;
	
	///unity assignables
	[SerializeField]
	private GameObject listItemPrefab;
	[SerializeField]
	private UIScrollView scrollView;
	[SerializeField]
	private UIGrid scrollGrid;
	[SerializeField]
	private Transform scrollRoot;
	[SerializeField]
	private UIPanel[] panels;
	
	//properties
	public bool Initialzied { get { return initialized; } }
	/// <summary>
	/// Becomes true when OpenHelpDialogByName opens a popup and false again when CloseActiveHelp
	/// drops the reference.
	/// </summary>
	public bool HelpPopupActive { get { return (activeHelp != null); } }

	/// <summary>
	/// True only while a popup is open and at least one of its two responses names an action, which
	/// _GetTriggerForResponse needs before any lookup.
	/// </summary>
	bool HelpPopupHasTriggers
	{
		get
		{
			return (HelpPopupActive && 
			      	((string.IsNullOrEmpty(activePopupInfo.response1ActionName) == false) || 
				  	(string.IsNullOrEmpty(activePopupInfo.response2ActionName) == false)));
		}
	}
	
	//private vars
	private bool initialized;
	/// <summary>
	/// Keyed by buttonName; Dictionary.Add throws on a second entry with the same name, which stops
	/// the load callback before initialized is set.
	/// </summary>
	private Dictionary<string, HelpPopupInfo> popupInfos = new Dictionary<string, HelpPopupInfo>();
	/// <summary>
	/// Keyed by each trigger's "name" field; a repeated name throws in the same way.
	/// </summary>
	private Dictionary<string, Outcome> popupTriggers = new Dictionary<string, Outcome>();
	private ComponentPool<MainMenuListItemWidgetV7> listItems;
	private ActionEnvironment environment;
	private HUDBranch hudBranch;
	private EncounterPopupFullscreen activeHelp;
	private HelpPopupInfo activePopupInfo;
	
	//structs
	struct HelpPopupInfo
	{
		public string buttonName;
		public string imageName;
		public string titleText;
		public string messageText;
		public string response1Text;
		public string response1ActionName;
		public string response2Text;
		public string response2ActionName;
		public MainMenuListItemWidgetV7 associatedWidget;
		
		public HelpPopupInfo(	string buttonName,
								string imageName,
								string titleText,
								string messageText,
								string response1Text,
								string response1ActionName,
								string response2Text,
								string response2ActionName,
								MainMenuListItemWidgetV7 widget)
		{
			this.buttonName = buttonName;
			this.imageName = imageName;
			this.titleText = titleText;
			this.messageText = messageText;
			this.response1Text = response1Text;
			this.response1ActionName = response1ActionName;
			this.response2Text = response2Text;
			this.response2ActionName = response2ActionName;
			this.associatedWidget = widget;
		}
		
		/// <summary>
		/// A default struct, like the one CloseActiveHelp stores, has a null buttonName and so is
		/// invalid.
		/// </summary>
		public bool IsValid()
		{
			return string.IsNullOrEmpty(buttonName) == false; 
		}
	}
	
	///statics
	public static HelpModuleV7 CreateMe()
	{
		return UIModule.GetModuleByType<HelpModuleV7>(prefabName);
	}
	
	void Awake()
	{
		instance = this;
		
		// The pool is created only once, and list widgets for every help entry come from it.
		if(listItems == null)
		{
			listItems = new ComponentPool<MainMenuListItemWidgetV7>(listItemPrefab);
		}
		
		scrollGrid.repositionNow = true;
		// Every grid reposition snaps the scroll view back to its start, so new buttons added
		// after loading do not leave it scrolled off.
		scrollGrid.onReposition = () => {scrollView.ResetPosition();};
		scrollView.ResetPosition();
		
		// The environment must be set before LoadJSON, because the load callback passes it to
		// Outcome.FromJSON when it parses triggers.
		environment = ActionEnvironment.Instance;
		LoadJSON();
	}
	
	void OnDestroy()
	{
		//just in case this doesn't automatically get called upon
		instance = null;
		
		if(listItems != null)
		{
			listItems.Clear();
			popupTriggers.Clear();
		}
	}
	
	void LoadJSON()
	{
		string fullPath = ContentManager.Instance.GetJSONDataFileByName("core_help");
		ContentManager.Instance.LoadContentAsync(fullPath,
		                                         delegate(string url, byte[] bytes)
		                                         {
			// These checks throw inside the async callback, so a missing or unreadable library
			// leaves initialized false and no buttons built.
			if(bytes == null)
				throw new FileNotFoundException("Can't open Help library at path " + fullPath);
			
			string jsonString = System.Text.Encoding.UTF8.GetString(bytes);
			if (jsonString == null)
				throw new Exception("Could not decode Help library byte data "+bytes.Length);
			
			Hashtable hashStuff = JSON.Parse (jsonString) as Hashtable;
			if (hashStuff == null) throw new FormatException("Couldn't decode Help Library");
			
			// The parsed root is expected to be an object holding a "help" array of popup entries
			// and a "triggers" array of outcomes.
			ArrayList helpList = (ArrayList)hashStuff["help"];

			for(int i=0; i<helpList.Count; i++)
			{
				Hashtable helpInfo = (Hashtable)helpList[i];
				
				//setup button
				string buttonName = (string)helpInfo["buttonName"];

				MainMenuListItemWidgetV7 widget = null;

				// Separator entries such as "Welcome (0)" take no widget from the pool and keep a
				// null widget.
				if(IsConnectingItem(buttonName) == false)
				{
					widget = listItems.GetOrCreateComponent();
				}

				// Every entry is registered in popupInfos, including separators, so
				// OpenHelpDialogByName can still reach them by name.
				SetupButton(widget, buttonName, PopupInfoFromJSON(helpInfo, widget));
			}

			helpList = (ArrayList)hashStuff["triggers"];
			for (int i=0; i<helpList.Count; i++)
			{
				Hashtable helpInfo = (Hashtable)helpList[i];
				Outcome outcome = new Outcome();
				outcome.FromJSON(environment, helpInfo);
				popupTriggers.Add((string)helpInfo["name"], outcome);
			}
			
			// Set only after both arrays are fully processed.
			initialized = true;
		},
		                                         null, true);
	}
	
	HelpPopupInfo PopupInfoFromJSON(Hashtable json, MainMenuListItemWidgetV7 widget)
	{
		//these might not exist, so test for them
		string response1 = (json.ContainsKey("response1") ? (string)json["response1"] : null);
		string response1Action = (json.ContainsKey("response1Action") ? (string)json["response1Action"] : null);
		string response2 = (json.ContainsKey("response2") ? (string)json["response2"] : null);
		string response2Action = (json.ContainsKey("response2Action") ? (string)json["response2Action"] : null);
	
		// buttonName, imageName, title and body are read by direct cast with no key check.
		return new HelpPopupInfo((string)json["buttonName"], (string)json["imageName"], (string)json["title"], (string)json["body"],
		                         response1, response1Action, response2, response2Action, widget);
	}
	
	public override void HandleMessage(UIMessage coreMessage)
	{
		UIRenderUpdateMessage uiMsg = coreMessage as UIRenderUpdateMessage;
		if (uiMsg != null && panels != null)
		{
			for(int i=0; i<panels.Length; i++)
			{
				// Panels sit 100 above the absolute module depth; for example, a module depth of
				// -3 gives panel depth 103.
				panels[i].depth = 100 + Mathf.Abs(uiMsg.GetModuleDepth());
			}
		
			visuallyBlocked = uiMsg.IsVisuallyBlocked(isFullscreen);
			HandleVisibility();
		}
		
		if ( coreMessage is MemoryWarningMessage )
        {
            // A memory warning frees only the pooled, inactive list widgets; visible buttons stay.
            listItems.ClearPooled();
        }
	}
	
	private void SetupButton(MainMenuListItemWidgetV7 widget, string text, HelpPopupInfo popupInfo)
	{
		// This check must match the one in LoadJSON, because separators arrive here with a null
		// widget.
		if(IsConnectingItem(text) == false)
		{
			widget.gameObject.transform.parent = scrollRoot;
			widget.gameObject.transform.localPosition = Vector3.zero;
			widget.gameObject.transform.localScale = Vector3.one;
			
			widget.SetData(ContentStrings.T(text));
			
			// Clearing before adding keeps a reused pooled widget from calling HelpItemClicked
			// more than once per click.
			widget.Button.onClick.Clear();
			widget.Button.onClick.Add(new EventDelegate(HelpItemClicked));
	
			scrollGrid.repositionNow = true;
		}
		
		// Adding after the widget setup means a duplicate name throws only after its button is
		// already in the list.
		popupInfos.Add(text, popupInfo);
	}
	
	bool IsConnectingItem(string name)
	{
		//done to allow for nicer seperating lines within the list
		//control this by specifying the item holder as singular, well delinated text
		//for example: (0) in "Welcome (0)"
		int start = name.IndexOf('(');
		
		if(start == -1)
		{
			return false;
		}
		
		int end = name.IndexOf(')');
		
		if(end == -1)
		{
			return false;
		}
		
		int result;
		
		// Only one character is tested, and the ')' may be anywhere in the name.
		return Int32.TryParse(name.Substring(start + 1, 1), out result);
	}
	
	//////
	// event handlers
	//////
	
	public void HelpItemClicked()
	{
		// UIButton.current is the button whose onClick is running, set by NGUI only during the
		// click.
		var btn = UIButton.current;

		if(btn == null)
		{
			return;
		}
		
		var widget = btn.gameObject.GetComponent<MainMenuListItemWidgetV7>();
		
		if(widget == null)
		{
			return;
		}
		
		OpenHelpDialog(widget);	
	}
	//////
	
	//////
	// help info functions
	//////
	void CloseActiveHelp()
	{
		if(activeHelp == null)
		{
			return;
		}
		
		activeHelp = null;
		// Resetting to a default struct clears the response action names, so trigger lookups
		// return null after closing.
		activePopupInfo = new HelpPopupInfo();
	}

	void OpenHelpDialog(MainMenuListItemWidgetV7 widget)
	{
		//find the active help by the widget
		foreach(var kvp in popupInfos)
		{
			// Matching uses the widget reference. Separator entries hold a null widget, so a real
			// button never matches them.
			if(kvp.Value.associatedWidget == widget)
			{
				OpenHelpDialogByName(kvp.Key);
			}
		}
	}
	
	public void OpenHelpDialogByName(string name)
	{
		//find the active help by the name
		if(popupInfos.ContainsKey(name) == false)
		{
			log.Warn ("Could not find help dialog with name " + name);
			return;
		}

		HelpPopupInfo popupInfo = popupInfos[name];
		
		if(popupInfo.IsValid() == false)
		{
			return;
		}
		
		// Any previous popup reference is dropped before the new one is created and recorded.
		CloseActiveHelp();
		
		activeHelp = EncounterPopupFullscreen.CreateMe();
		activeHelp.SetData(popupInfo.imageName, popupInfo.titleText, popupInfo.messageText,
			popupInfo.response1Text, string.Empty, popupInfo.response2Text, string.Empty, null, null, null, null, true, true);
		
		activePopupInfo = popupInfo;

		if(hudBranch == null)
		{
			// The HUD branch is looked up once and cached; the root is cast to GameRoot.
			hudBranch = (UIManager.Instance.Root as GameRoot).GetHudScreenBranch();
		}

		hudBranch.AddChild(activeHelp);
	}
	
	private Outcome _GetTriggerForResponse(int responseNumber)
	{
		if(HelpPopupHasTriggers)
		{
			// Only response numbers 1 and 2 are handled; any other number, an empty action name,
			// or an action name with no parsed trigger all return null.
			if(responseNumber == 1 && string.IsNullOrEmpty(activePopupInfo.response1ActionName) == false)
			{
				if(popupTriggers.ContainsKey(activePopupInfo.response1ActionName))
				{
					return popupTriggers[activePopupInfo.response1ActionName];
				}
			}
			else if(responseNumber == 2 && string.IsNullOrEmpty(activePopupInfo.response2ActionName) == false)
			{
				if(popupTriggers.ContainsKey(activePopupInfo.response2ActionName))
				{
					return popupTriggers[activePopupInfo.response2ActionName];
				}
			}
		}
		
		return null;
	}
	//////
	
	//////
	// action based functions
	//////
	[ActionCapture(Note="Shows a full-screen help popup by name.", Category = "Verb")]
	public static void OpenHelpDialog(string name)
	{
		// This action entry point depends on a live instance and only logs an error when there is
		// none.
		if(instance == null)
		{
			log.Error ("No Instance of HelpModuleV7 Found");
			return;
		}
		
		instance.OpenHelpDialogByName(name);
	}
	
	[ActionCapture(Note="Open the given URL", Category = "Verb")]
	public static void OpenURL(string url)
	{
		Application.OpenURL(url);
	}
	//////
	
	//////
	// external state queries
	//////
	public static Outcome GetTriggerForResponse(int responseNumber)
	{
		if(instance == null)
		{
			log.Error ("No Instance of HelpModuleV7 Found");
			return null;
		}
		
		return instance._GetTriggerForResponse(responseNumber);
	}
	//////
}
