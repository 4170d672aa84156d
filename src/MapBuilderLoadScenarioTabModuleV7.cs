/*
 * Lists loadable scenarios in two tabs: built-in content tagged "Scenarios" and the primary
 * account's .scn files. Each list is filled by chains of ContentManager buffered processes, and
 * each loaded scenario becomes a list item whose press asks for confirmation before the map
 * builder loads it. The panel slides on and off screen with a position tween. Each time the tween
 * finishes, it records its screen rectangle, and gestures that start inside that rectangle are
 * consumed. SetData rebuilds both lists. The DoneUpdating coroutine and the two counts stop a
 * second rebuild from starting while one is running.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using GolemArcana;

public class MapBuilderLoadScenarioTabModuleV7 : UIModule
{
	private static readonly string prefabName = "UIPrefabs/MapBuilderLoadScenarioTabModuleV7";
	
	[SerializeField] private GameObject listItemPrefab;
	[SerializeField] private UIWidget rootWidget;
	
	[SerializeField] private GameObject ZENVORIATab;
	[SerializeField] private GameObject ZENVORIAHighlight;
	[SerializeField] private UIScrollView HBSscrollView;
	[SerializeField] private UIGrid HBSscrollGrid;
	
	[SerializeField] private GameObject UserTab;
	[SerializeField] private GameObject UserHighlight;
	[SerializeField] private UIScrollView UserScrollView;
	[SerializeField] private UIGrid UserScrollGrid;
	
	[SerializeField] protected GameObject ContentsObj;
	[SerializeField] protected UISprite backgroundBox;
	
	[NonSerialized] List <Scenario> scenarios = new List <Scenario>();
	private List<SelectScenarioListItemWidgetV7> ZENVORIAItems = new List<SelectScenarioListItemWidgetV7>();
	private List<SelectScenarioListItemWidgetV7> UserItems = new List<SelectScenarioListItemWidgetV7>();
	/// <summary>
	/// Set to -1 while the count is unknown. The file-listing process sets it, and DoneUpdating
	/// waits for both counts to be non-negative.
	/// </summary>
	private int ZENVORIAScenarioCount = -1;
	private int UserScenarioCount = -1;
	
    private bool initialized = false;
    public bool Initialzied { get { return initialized; } }
	
	[SerializeField] private TweenPosition positioning;
	public bool IsOnScreen { get { return isOnScreen; } }
	bool isOnScreen = false;
	
	public static MapBuilderLoadScenarioTabModuleV7 CreateMe()
	{
		var loadScenarioTabModule = UIModule.GetModuleByType <MapBuilderLoadScenarioTabModuleV7>(prefabName);
		return loadScenarioTabModule;
	}
	
	private void Awake() {
		// Clearing first keeps TweenFinished as the only finish callback, so it is not added
		// twice.
		positioning.onFinished.Clear();
		positioning.onFinished.Add(new EventDelegate(TweenFinished));
		SetContentsState(false);
		OnZENVORIATabClicked();
		backgroundBox.enabled = false;
	}
	
	public void SetData() {
		if (isUpdating) {
			return;
		}
		
		isUpdating = true;
		StartCoroutine(DoneUpdating());
		// Destroys the old items before new processes start adding to the same lists.
		ClearScenarioItems();

		GetZENVORIAScenarios();
		GetUserScenarios();
		
		HBSscrollGrid.repositionNow = true;
		// The grids reposition once items arrive, so the scroll views are reset again after each
		// reposition, as well as right away.
		HBSscrollGrid.onReposition = delegate()
		{
			HBSscrollView.ResetPosition();
		};
		HBSscrollView.ResetPosition();

		UserScrollGrid.repositionNow = true;
		UserScrollGrid.onReposition = delegate()
		{
			UserScrollView.ResetPosition();
		};
		UserScrollView.ResetPosition();
	}
	
	void GetZENVORIAScenarios () {
		ContentManager.Instance.AddBufferedProcess(delegate()
		{
			var files = ContentManager.Instance.GetAllJSONDataFilesWithTag ("Scenarios").ToArray();
			ZENVORIAScenarioCount = files.Length;
			
			for (int i = 0 ; i < files.Length ; i ++) {
				var fileURL = files[i];
				// Queues one process per file with its URL as args[0]. The process reads the URL
				// back from CurrentBufferedProcess, not from the loop.
				ContentManager.Instance.AddBufferedProcess(delegate {
					ContentManager.BufferedProcess process = ContentManager.Instance.CurrentBufferedProcess;
					var needToLoadFileURL = (string)process.args[0];
					ContentManager.Instance.LoadContentAsync(needToLoadFileURL, delegate(string loadedFileURL, byte[] scenarioBytes) {
						var scenario = new Scenario ();
						scenario.LoadJSONFromFile(loadedFileURL, scenarioBytes, null);
						// Only Commander and Tournament scenarios are listed. ZENVORIAScenarioCount
						// still counts every file, so items can end up fewer than the count.
						if (scenario.scenarioType == ScenarioType.ScenarioType_Commander || scenario.scenarioType == ScenarioType.ScenarioType_Tournament) {
							scenarios.Add (scenario);
							var listObject = Instantiate (listItemPrefab) as GameObject;
							listObject.transform.parent = HBSscrollGrid.transform;
							listObject.transform.localPosition = Vector3.zero;
							listObject.transform.localScale = Vector3.one;
							listObject.name = scenario.ScenarioName;
							
							SelectScenarioListItemWidgetV7 item = listObject.GetComponent<SelectScenarioListItemWidgetV7>();
							ZENVORIAItems.Add(item);
							var subTitle = Localize.Strings.T (scenario.features);
							var title = Localize.Strings.T ("{0} Players", scenario.numberOfArmies);
							
							item.SetData(subTitle, title, Localize.Strings.T (scenario.ScenarioName), scenario);
							// Binds the press by method name, so renaming OnScenarioPress breaks
							// every item.
							item.Button.onClick.Add(new EventDelegate(this, "OnScenarioPress"));
							item.SetOff();
							HBSscrollGrid.repositionNow = true;
						}
						
						// Finish the process (this tells the buffered process loop that we've finished reading the file).
						ContentManager.Instance.FinishBufferedProcess();
					}, null, true);
				}, new object[] { fileURL });
			}
			
			// Ends the listing process after all the per-file processes are queued.
			ContentManager.Instance.FinishBufferedProcess();
		}, null);
	}
	
	void GetUserScenarios() {
		
		// Figure out where the scenarios for this account might be.
		Account account = AccountManager.Instance.GetPrimaryAccount ();
		if (account == null) {
			// With no account, the count is set to 0 so DoneUpdating does not wait on the user
			// list.
			UserScenarioCount = 0;
			return;
		}
		
		var username = account.Username.ToLower ();

		string accountFolder = Utilities.CombineAsPath (AccountManager.AccountSaveLocation, username);
		var dirName = "UserScenarios";
		
		// ensure base account folder exists
		if (!Directory.Exists (accountFolder)) {
			// Creates the account folder only when its direct parent is AccountSaveLocation. Any
			// other path is logged and counted as having no user scenarios.
			if (Path.GetDirectoryName (accountFolder) != AccountManager.AccountSaveLocation) {
				UIModule.log.Warn ("User Tried Loading An Invalid Directory! " + accountFolder);
				UserScenarioCount = 0;
				return;
			} else {
				Directory.CreateDirectory (accountFolder);	
			}
		}
		
		// ensure corresponding scenario folder exists
		accountFolder = Utilities.CombineAsPath (accountFolder, dirName);
		if (!Directory.Exists (accountFolder)) {
			Directory.CreateDirectory (accountFolder);
		}
		
		// find all scenarios in current account
		ContentManager.Instance.AddBufferedProcess(delegate()
		{
			var files = Directory.GetFiles(accountFolder, "*.scn" );
			UserScenarioCount = files.Length;
			
			for (int i = 0 ; i < files.Length ; i ++) {
				var fileURL = files[i];
				ContentManager.Instance.AddBufferedProcess(delegate {
					ContentManager.BufferedProcess process = ContentManager.Instance.CurrentBufferedProcess;
					var needToLoadFileURL = (string)process.args[0];
					// Reads the file synchronously. User scenarios are not filtered by type, and
					// their names and features are shown untranslated, unlike the built-in ones.
					var fileBytes = File.ReadAllBytes(needToLoadFileURL);
					var scenario = new Scenario ();
					scenario.LoadJSONFromFile(needToLoadFileURL, fileBytes, null);
					
					// Scenario added to the list has been loaded.
					scenarios.Add (scenario);
					var listObject = Instantiate (listItemPrefab) as GameObject;
					listObject.transform.parent = UserScrollGrid.transform;
					listObject.transform.localPosition = Vector3.zero;
					listObject.transform.localScale = Vector3.one;
					listObject.name = scenario.ScenarioName;
					
					SelectScenarioListItemWidgetV7 item = listObject.GetComponent<SelectScenarioListItemWidgetV7>();
					UserItems.Add(item);
					var subTitle = scenario.features;
					var title = Localize.Strings.T ("{0} Players", scenario.numberOfArmies);
					
					item.SetData(subTitle, title, scenario.ScenarioName, scenario);
					item.Button.onClick.Add(new EventDelegate(this, "OnScenarioPress"));
					item.SetOff();
					UserScrollGrid.repositionNow = true;
					
					// Finish the process (this tells the buffered process loop that we've finished reading the file).
					ContentManager.Instance.FinishBufferedProcess();
				}, new object[] {fileURL});
				
			}
			
			ContentManager.Instance.FinishBufferedProcess();
		}, null);
	}
	
	/// <summary>
	/// Blocks SetData while a rebuild is in progress. Only DoneUpdating clears it.
	/// </summary>
	bool isUpdating = false;
	IEnumerator DoneUpdating ()
	{
		while(ZENVORIAScenarioCount < 0 || UserScenarioCount < 0)
		{
			yield return null;
		}
		
		// The loop ends as soon as either list reaches its count. For example, with counts 5 and
		// 0, UserItems.Count < 0 is false at once, so it stops immediately.
		while(ZENVORIAItems.Count < ZENVORIAScenarioCount  && UserItems.Count < UserScenarioCount)
		{
			yield return null;
		}
		
		isUpdating = false;
		// Resets the counts to unknown so the next SetData waits for fresh values.
		ZENVORIAScenarioCount = -1;
		UserScenarioCount = -1;
	}
	
	public void ToggleExpanded()
	{
		SetOnscreen (!isOnScreen);
	}
	
	public void SetOnscreen(bool value)
	{
		if (value == isOnScreen) {
			// Already positioned.
			return;
		}
		
		// The sound is chosen from the state before the change, so the "back" swipe plays when the
		// panel leaves the screen.
		SoundManager.PlaySound(isOnScreen ? SoundConstants.SFX_STYLUS_SWIPE_BACK_01 : SoundConstants.SFX_STYLUS_SWIPE_00);
		
		// Shows the contents before either direction plays, so they are visible during the slide.
		// TweenFinished hides them again after a close.
		SetContentsState(true);
		positioning.enabled = true;
		
		if (isOnScreen) {
			// Play in reverse to move popup back off screen (since we are just inverting the OnScreen variable)
			positioning.PlayReverse();
		} else {
			positioning.PlayForward();
			// Opening this tab closes the four other option tabs.
			MapBuilderModuleV7.MapBuilder.OptionsTray.tilesTab.SetOnscreen(false);
			MapBuilderModuleV7.MapBuilder.OptionsTray.zonesTab.SetOnscreen(false);
			MapBuilderModuleV7.MapBuilder.OptionsTray.scenarioDataTab.SetOnscreen(false);
			MapBuilderModuleV7.MapBuilder.OptionsTray.menuTab.SetOnscreen(false);
		}
		
		isOnScreen = value;
	}
	
	private void TweenFinished() {
		// NGUI corner 0 is bottom-left and corner 2 is top-right. Their screen positions become
		// the bounds for the gesture test. Until the first tween ends, both are zero, so no touch
		// counts as inside.
		Vector3[] corners = rootWidget.worldCorners;
		Vector3 point1 = corners[0];
		Vector3 point2 = corners[2];
		
		bottomLeft = UICamera.currentCamera.WorldToScreenPoint(point1);
		topRight = UICamera.currentCamera.WorldToScreenPoint(point2);
		
		if (!isOnScreen) {
			SetContentsState(false);
		}
	}
	
	public override void HandleMessage(UIMessage coreMessage)
	{
		if(!coreMessage.Consumed)
		{
			// Gesture handling runs first, and the base handler only sees messages that the
			// gesture handler left unconsumed.
			HandleGestureMessage(coreMessage);
		}
		
		if(!coreMessage.Consumed)
		{
			base.HandleMessage (coreMessage);
		}
	}
	
	public Vector3 touchDelta;
	public Vector3 initialTouchPos;
	public Vector3 currentTouchPos;
	public Vector3 bottomLeft;
	public Vector3 topRight;
	public bool touchIsWithinBounds = false;
	public bool touchOriginatedHere = false;
	
	protected virtual void HandleGestureMessage(UIMessage message)
	{
		UIGestureMessage gestureMessage = message as UIGestureMessage;

		if(gestureMessage == null)
		{
			return;
		} 
		
		touchDelta = gestureMessage.Delta;
		initialTouchPos = gestureMessage.StartingPosition;
		currentTouchPos = gestureMessage.CurrentPosition;

		// The comparisons are strict, so a touch exactly on an edge counts as outside.
		touchOriginatedHere =	initialTouchPos.x > bottomLeft.x &&
				            	initialTouchPos.x < topRight.x &&
				            	initialTouchPos.y > bottomLeft.y &&
				            	initialTouchPos.y < topRight.y;
				            	
        touchIsWithinBounds =	currentTouchPos.x > bottomLeft.x &&
				            	currentTouchPos.x < topRight.x &&
				            	currentTouchPos.y > bottomLeft.y &&
				            	currentTouchPos.y < topRight.y;
				            	
		// The touch fields are updated even when the message is not consumed. The message is
		// consumed only for a single touch on an on-screen panel, while the map is not dragging.
		if(!IsOnScreen || Input.touchCount > 1 || MapBuilderModuleV7.MapBuilder.MapModule.isDragging)
		{
			return;
		}
		
		if(!touchOriginatedHere)
		{
			return;
		}
		
		message.Consumed = true;
	}
	
	protected void SetContentsState (bool showContents)
	{
		ContentsObj.SetActive(showContents);
		backgroundBox.enabled = showContents;
	}
	
	public void OnScenarioPress() {
		var button = UIButton.current;
		if (button == null) {
			return;
		}
		
		// The item widget must be on the same GameObject as the pressed button, or the press is
		// ignored.
		var scenarioItem = button.gameObject.GetComponent <SelectScenarioListItemWidgetV7>();
		
		if (scenarioItem == null) {
			return;
		}
		
		var scenario = (Scenario)scenarioItem.data;
		var popup = Popup.CreateMe (Localize.Strings.T ("Load Scenario"), Localize.Strings.T ("Are you sure you want to load the scenario \"{0}\"? Unsaved changes will be lost.", scenario.ScenarioName), delegate () {
			LoadScenario(scenario);
		}, delegate {
			//do nothing
		}, Popup.PopupSize.Small, true);
		// Shows a small, non-fullscreen confirmation. Cancelling does nothing.
		popup.SetIsFullscreen(false);
		UIManager.Instance.Root.AddChild(popup);
	}
	
	private void LoadScenario (Scenario scenario) {
		MapBuilderModuleV7.MapBuilder.LoadScenario(scenario);
	}
	
	public void OnZENVORIATabClicked()
	{
		// Only one list and one highlight are visible at a time.
		ZENVORIATab.SetActive(true);
		UserTab.SetActive(false);
		ZENVORIAHighlight.SetActive(true);
		UserHighlight.SetActive(false);
	}
	
	public void OnUserTabClicked()
	{
		ZENVORIATab.SetActive(false);
		UserTab.SetActive (true);
		ZENVORIAHighlight.SetActive(false);
		UserHighlight.SetActive(true);
	}
	
	private void ClearScenarioItems() {
		scenarios.Clear();
		
		for (int idx = 0; idx < ZENVORIAItems.Count; idx++) {
			GameObject obj = ZENVORIAItems[idx].gameObject;
			obj.SetActive(false);
			// Destroy takes effect later, so each item is detached at once to keep the grid from
			// laying it out again.
			obj.transform.parent = null;
			Destroy(obj);
		}
		ZENVORIAItems.Clear();
		
		for (int idx = 0; idx < UserItems.Count; idx++) {
			GameObject obj = UserItems[idx].gameObject;
			obj.SetActive(false);
			obj.transform.parent = null;
			Destroy(obj);
		}
		UserItems.Clear();
	}
	
	protected override void OnPooled() {
		// Item objects are destroyed whenever the module returns to its pool.
		ClearScenarioItems();
		
		base.OnPooled();	
	}
}
