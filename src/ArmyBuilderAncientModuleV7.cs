/*
 * Lets the player pick an Ancient One for the army being built and shows that ancient's stats, its
 * army point total and, for figures not yet owned, a talon purchase button. SetData starts the
 * work: it takes the parent army module, indexes the SKUs by the figures they unlock, and requests
 * metadata. MetaDataLoadedCallback then filters and sorts the ancients and builds the pooled list
 * rows. Pressing a row clears the old selection, loads that ancient's JSON through a buffered
 * content process, and fills the data section with one widget per block of text. LateUpdate
 * recomputes the army point total every frame, and the purchase callbacks clear a shared reentry
 * flag.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using GolemArcana;
using ActionEngine;
using Localize;

public class ArmyBuilderAncientModuleV7 : UIModule
{
	// Left section
	[SerializeField] private GameObject listItemPrefab;
	[SerializeField] private GameObject ancientDataPrefab;
	[SerializeField] private UIPanel thisPanel;
	
	[SerializeField] private GameObject leftSection;
	[SerializeField] private UILabel l_titleLabel;
	[SerializeField] private UIModuleRadioButton[] l_radioButtons;
	[SerializeField] private UILabel l_headerLabel;
	[SerializeField] private UIPanel l_dragPanel;
	[SerializeField] private UIScrollView l_scrollView;
	[SerializeField] private UIGrid l_listGrid;
	[SerializeField] private UIScrollBar l_scrollBar;
	[SerializeField] private UIPanel l_borderPanel;

	[SerializeField] private UILabel l_backButtonLabel;
	
	// Right Section
	[SerializeField] private GameObject rightSection;
	[SerializeField] private UILabel r_armyTitleLabel;
	[SerializeField] private UISprite r_armyFactionIcon;
	[SerializeField] private UILabel r_totalAncientLabel;
	[SerializeField] private UILabel r_totalAncientValueLabel;
	[SerializeField] private UILabel r_armyPointValueLabel;
	[SerializeField] private UILabel r_armyAPLabel;
	[SerializeField] private UISprite warningIcon;
	[SerializeField] private UILabel r_deleteButtonLabel;
	[SerializeField] private UILabel r_saveButtonLabel;
	[SerializeField] private UILabel r_deleteButtonArmyLabel;
	[SerializeField] private UILabel r_saveButtonArmyLabel;
	[SerializeField] private GameObject r_saveButton;
	
	// bottom section
	[SerializeField] private GameObject dataSection;
	[SerializeField] private UIPanel d_dragpanel;
	[SerializeField] private UIScrollView d_scrollView;
	[SerializeField] private GameObject d_listRoot;
	[SerializeField] private UIScrollBar d_scrollBar;
	[SerializeField] private UIPanel d_borderPanel;
	
	[SerializeField] private GameObject lockIcon;
	[SerializeField] private GameObject buyButton;
	[SerializeField] private UIButton buyButtonButton;
	[SerializeField] private UILabel buyButtonTextLabel;
	[SerializeField] private UILabel buyButtonPriceLabel;
	[SerializeField] private UILabel talonBalanceLabel;
	[SerializeField] private UIPanel buyButtonPanel;
	
	[SerializeField] private GameObject getTalonsButton;

	
	static private readonly string prefabName = "UIPrefabs/ArmyBuilderAncientModuleV7";
	
	/// <summary>
	/// Rows currently on the grid, in creation order; Clear pools them but does not empty this
	/// list.
	/// </summary>
	private List<ArmyBuilderListItemWidgetV7> listItems = new List<ArmyBuilderListItemWidgetV7>();
	/// <summary>
	/// Widgets stacked in the bottom data section; ClearAllData destroys them before each rebuild.
	/// </summary>
	private List<ArmyBuilderAncientDataWidgetV7> ancientData = new List<ArmyBuilderAncientDataWidgetV7>();
	private ArmyBuilderArmyModuleV7 parentModule;
	[NonSerialized]
	private AncientOne ancient;
	[NonSerialized]
	private AncientOne editAncient;
	private ArmyBuilderListItemWidgetV7 selectedAncient;
	[NonSerialized]
	private ActionEnvironment environment;
	
	private ComponentPool<ArmyBuilderListItemWidgetV7> armyListItemsPool;
	/// <summary>
	/// Content loads still queued, so OnPooled can stop them.
	/// </summary>
	private List<ContentManager.BufferedProcess> bufferedProcesses = new List<ContentManager.BufferedProcess>();
	
	/// <summary>
	/// Every listed ancient keyed by figure number; SortAncientsByAPV looks entries up here, so it
	/// must be filled first.
	/// </summary>
	private Dictionary<string, AncientOneMetaData> ancientInfo = new Dictionary<string, AncientOneMetaData>();
	private List<AncientOneMetaData> ancientList = new List<AncientOneMetaData>();
	private List<AncientOneMetaData> ancientOwnedList = new List<AncientOneMetaData>();
	/// <summary>
	/// Maps each unlocked figure number to the AncientOne SKU that sells it.
	/// </summary>
	private Dictionary<string, SKU> ancientSKUInfo = new Dictionary<string, SKU>();
	private List<SKU> iapSKUInfo = new List<SKU>();
	List<SKU> allSKUs = new List<SKU>();
	public static new ArmyBuilderAncientModuleV7 CreateMe ()
	{
		ArmyBuilderAncientModuleV7 module = UIModule.GetModuleByType<ArmyBuilderAncientModuleV7>(prefabName);
		
		module.Init();
		
		return module;
	}
	
	private void OnDestroy()
	{
		if (armyListItemsPool != null)
		{
			armyListItemsPool.Clear();
		}
	}
	
	private void Init ()
	{
		if (armyListItemsPool == null)
		{
			armyListItemsPool = new ComponentPool<ArmyBuilderListItemWidgetV7>(listItemPrefab);
		}
	}
	
	/// <summary>
	/// Rebuilds the selectable list from fresh metadata, keeping only ancients that are neither
	/// loaded in the army (matched by JSON path) nor temporarily added (matched by figure number),
	/// with the ancient being edited always kept. Survivors are split into owned and unowned lists,
	/// each sorted by points before display.
	/// </summary>
	private void MetaDataLoadedCallback(GolemArcanaMetaData data)
	{
		// Pools the old rows first, so a reload after a purchase rebuilds the list rather than
		// appending to it.
		Clear();
		ancientInfo.Clear();
		ancientList.Clear();
		ancientOwnedList.Clear();
		
		List<AncientOneMetaData> unsortedList = data.AncientOnesByDevelopmentState((DevelopmentState)AccountManager.Instance.GetPrimaryAccount().CurrentDevState);
		
		// This is for skipping over the ancients that are in the armies. This does not account for deletions and changing of items
		foreach (AncientOneMetaData metaData in unsortedList)
		{
			bool isCurrentAncient = false;
			if (ancient != null && ancient.FigureNumber == metaData.FigureNumber)
			{
				// It's in the army because we're editting it.
				isCurrentAncient = true;
			}
			
			string path = ContentManager.Instance.GetJSONDataFileByName(metaData.FigureNumber);
			if ((!parentModule.LoadedAncients.ContainsKey(path) && !parentModule.tempAddedArmyItems.ContainsKey(metaData.FigureNumber))
				|| isCurrentAncient)
			{
				ancientInfo.Add(metaData.FigureNumber, metaData);
				bool isOwned = AccountManager.Instance.GetPrimaryAccount().OwnsItem(metaData.FigureNumber);
				if (isOwned)
				{
					ancientOwnedList.Add(metaData);
				}
				else
				{
					ancientList.Add(metaData);
				}
			}
		}
		
		// sort those lists by APV
		if (ancientList.Count > 0)
		{
			ancientList = SortAncientsByAPV(ancientList);
		}
		if (ancientOwnedList.Count > 0)
		{
			ancientOwnedList = SortAncientsByAPV(ancientOwnedList);
		}
		
		DisplayAncients();
	}
	
	/// <summary>
	/// Builds "points.figure" keys with points padded to four digits, so the string sort matches
	/// the number sort. For example, 250 points on A012 gives "0250.A012" and 1200 on A007 gives
	/// "1200.A007". After Reverse, higher points come first and ties fall in descending figure
	/// order. Keys are mapped back to metadata through ancientInfo.
	/// </summary>
	private List<AncientOneMetaData> SortAncientsByAPV(List<AncientOneMetaData> unsortedAncients)
	{
		List<string> sortedAPVs = new List<string>();
		foreach (AncientOneMetaData metaData in unsortedAncients)
		{
			string apv = metaData.TotalBuildPoints.ToString("0000");
			apv = apv + "." + metaData.FigureNumber;
			sortedAPVs.Add(apv);
		}
		sortedAPVs.Sort();
		sortedAPVs.Reverse();
		
		List<AncientOneMetaData> sortedList = new List<AncientOneMetaData>();
		foreach (string name in sortedAPVs)
		{
			string[] names = name.Split('.');
			string key = names[1];
			if (ancientInfo.ContainsKey(key))
			{
				sortedList.Add(ancientInfo[key]);
			}
			else
			{
				Debug.Log("No key found in knightInfo for: " + key);
			}
		}
		return sortedList;
	}
	
	/// <summary>
	/// Owned ancients are created before unowned ones; CreateAncientItem restores selectionID if it
	/// meets the current ancient.
	/// </summary>
	private void DisplayAncients()
	{
		selectionID = string.Empty;
		
		foreach (AncientOneMetaData metaData in ancientOwnedList)
		{
			CreateAncientItem(metaData, true);
		}
		foreach (AncientOneMetaData metaData in ancientList)
		{
			CreateAncientItem(metaData, false);
		}
		
		l_listGrid.repositionNow = true;
	}
	
	/// <summary>
	/// Queues a content load for one JSON file. The callback runs only when the bytes parse to a
	/// table and its developmentState, if present, has its bit set in
	/// DebugModule.activeDevelopmentStates. Every path inside the load callback calls
	/// FinishBufferedProcess once, so the queue moves on. Enum.Parse throws on an unknown state
	/// name.
	/// </summary>
	private void LoadFileAsync(string filename, Action<Hashtable> callback)
	{
		ContentManager.BufferedProcess loadProcess = null;
		loadProcess = ContentManager.Instance.AddBufferedProcess(() => {
			var thisProcess = ContentManager.Instance.CurrentBufferedProcess;
			string name = (string)thisProcess.args[0];
			ContentManager.BufferedProcess process = (ContentManager.BufferedProcess)thisProcess.args[1];
			
			ContentManager.Instance.LoadContentAsync(name, (golemURL, golemBytes) => {
				Hashtable json = (Hashtable)fastJSON.JSON.Parse(Encoding.UTF8.GetString(golemBytes));
				if (json == null)
				{
					ContentManager.Instance.FinishBufferedProcess();
					return;
				}
				
				if (json.ContainsKey("developmentState"))
				{
					DevelopmentState developmentState = (DevelopmentState)Enum.Parse(typeof(DevelopmentState), (string)json["developmentState"]);
					// Bitmask test: a state whose flag is not set in the active mask is dropped
					// without calling back.
					if ((DebugModule.activeDevelopmentStates & (int)developmentState) == 0)
					{
						ContentManager.Instance.FinishBufferedProcess();
						return;
					}
				}
				
				callback(json);
				ContentManager.Instance.FinishBufferedProcess();
			}, null, true);
			
			bufferedProcesses.Remove(process);
		}, new object[]{ filename, loadProcess });
		
		bufferedProcesses.Add(loadProcess);
	}
	
	/// <summary>
	/// Target of LoadFileAsync from SelectAncient; it replaces ancient with the parsed figure and
	/// redraws the data section.
	/// </summary>
	private void LoadAncientData(Hashtable json)
	{	
		ancient = new AncientOne();
		ancient.FromJSON(json, environment);
		
		
		ShowAncientData();
	}
	
	/// <summary>
	/// Must run before the module is used. It stores the parent and edited ancient, sets the static
	/// labels, resets the list and data section, and indexes SKUs before requesting metadata, since
	/// CanShowAncient needs ancientSKUInfo when rows are made. parentModule is set first because
	/// ProcessSKUData reads its SKU list.
	/// </summary>
	public void SetData (ArmyBuilderArmyModuleV7 parentModule, AncientOne ancient = null)
	{
		this.parentModule = parentModule;
		this.ancient = ancient;
		editAncient = ancient;
		environment = SceneSingletonBehavior<ActionEnvironment>.Instance;
		HandleArmyTitle();
		
		selectionID = string.Empty;
		
		l_titleLabel.text = Strings.T("ANCIENT ONE");
		l_radioButtons[0].label.text = Strings.T("ANCIENT ONE");
		l_headerLabel.text = Strings.T("ALL");
		
		l_backButtonLabel.text = Strings.T("HOME");
		
		r_totalAncientLabel.text = Strings.T("ANCIENT ONE");
		r_deleteButtonLabel.text = Strings.T("REMOVE");
		r_saveButtonLabel.text = Strings.T("ADD");
		// A non-null ancient means an existing army member is being edited, so the button reads
		// SAVE instead of ADD.
		if (ancient != null)
		{
			r_saveButtonLabel.text = Strings.T("SAVE");
		}
		r_deleteButtonArmyLabel.text = Strings.T("FROM ARMY");
		r_saveButtonArmyLabel.text = Strings.T("TO ARMY");
		r_armyPointValueLabel.text = Strings.T("ARMY POINT VALUE");
		
		talonBalanceLabel.text = AccountManager.Instance.GetPrimaryAccount().VCWalletBalance.ToString();
		
		// After each grid layout, the list scrolls to the selected row, or to the top if nothing
		// is selected.
		l_listGrid.onReposition = () => {
			l_scrollView.UpdatePosition();
			
			if (selectionID != string.Empty)
			{
				ScrollListToSelecteItem(selectionID);
			}
			else
			{
				l_scrollBar.value = 0;
			}
		};
		
		listItems.Clear();
		l_listGrid.Reposition();
		l_scrollView.ResetPosition();

		
		selectedAncient = null;
		
		ClearAllData();
		dataSection.SetActive(false);
				
		// The handler is removed before it is added, so repeated SetData calls attach
		// ReloadSKUData only once.
		IAP.Instance.GolemSKUDataReloaded -= ReloadSKUData;
		IAP.Instance.GolemSKUDataReloaded += ReloadSKUData;
		ProcessSKUData();
		
		ContentManager.LoadMetaData(MetaDataLoadedCallback);
		
		// With no SKUs known, the purchase buttons are hidden.
		if (allSKUs.Count == 0)
		{
			getTalonsButton.SetActive(false);
			buyButton.SetActive(false);
		}
		else
		{
			getTalonsButton.SetActive(true);
		}
	}

	private IEnumerator ListResetPositionRoutine()
	{
		while (listItems.Count == 0)
		{
			yield return null;
		}
		l_scrollView.ResetPosition();
	}

	/// <summary>
	/// Skips scrolling when the grid has 8 or fewer rows. Otherwise it counts children up to the
	/// row whose figure matches and sets the bar to index/(count-1). For example, the sixth of 20
	/// rows gives 5/19 ≈ 0.26.
	/// </summary>
	private void ScrollListToSelecteItem(string figureNumber)
	{
		if (l_listGrid.transform.childCount <= 8)
		{
			return;
		}
		
		int loc = 0;
		foreach (Transform child in l_listGrid.gameObject.transform)
		{
			ArmyBuilderListItemWidgetV7 com = child.gameObject.GetComponent<ArmyBuilderListItemWidgetV7>();
			if (com.data != null)
			{
				MetaData data = (MetaData)com.data;
				if (data.FigureNumber == figureNumber)
				{
					break;
				}
			}
			loc++;
		}
		
		float value = (float)loc / (float)(l_listGrid.gameObject.transform.childCount - 1);
		l_scrollBar.value = value;
		log.Warn("*** scrollbar set to " + value);
	}
	
	private string selectionID;
	/// <summary>
	/// Takes a pooled row, parents it to the grid, fills it from metadata, wires its press to
	/// OnAncientPress, and selects it if it matches the current ancient. It also badges SKU-backed
	/// rows as new, owned or recruitable. Ancients filtered out by CanShowAncient get no row.
	/// </summary>
	private void CreateAncientItem(AncientOneMetaData amd, bool isOwned)
	{
		if (!CanShowAncient(amd))
		{
			return;
		}
		
		
		ArmyBuilderListItemWidgetV7 com = armyListItemsPool.GetOrCreateComponent();
		com.transform.parent = l_listGrid.transform;
		com.transform.localPosition = Vector3.zero;
		com.transform.localScale = Vector3.one;
		
		listItems.Add(com);
		
        com.Refresh();
		
		GameObject item = com.gameObject;
		
		string name = String.Empty;
		string id = String.Empty;
		double apv = 0;
		
		id = amd.FigureNumber;
		name = amd.UIRep.name;
		apv = amd.TotalBuildPoints;
		
		
		string ownedChar = "1-";
		if (isOwned)
		{
			ownedChar = "0-";
		}
		
		// Set the name so it can be sorted by APV and figure number
		string val = id.Replace("A", String.Empty);
		int vali = 9999 - int.Parse(val);
		val = "A" + vali.ToString("0000");
		item.name = ownedChar + (9999 - apv).ToString("0000") + val;
		
		com.SetData(Localize.ContentStrings.T(string.Format("ancient_{0}_desc", id), name, id), apv.ToString(), amd, false);
		com.Button.onClick.Add(new EventDelegate(this, "OnAncientPress"));
		com.SetOff();
		
		// When the row is the ancient being edited, it is preselected, and selectionID is set so
		// onReposition scrolls to it.
		if (ancient != null)
		{
			if (ancient.FigureNumber == id)
			{
				selectedAncient = com;
				com.SetOn();
				selectionID = amd.FigureNumber;
				ShowAncientData ();
			}
		}
		
		if (ancientSKUInfo.ContainsKey(amd.FigureNumber))
		{
			if (isOwned)
			{
				com.SetOwnedStatus(isOwned);
			}
		}
        if (ancientSKUInfo.ContainsKey(amd.FigureNumber))
        {
            SKU thisSKU = ancientSKUInfo[amd.FigureNumber];
            // A badge is picked only for SKU-backed figures: new and unowned shows New, owned
            // shows owned status, and any other case shows Recruit.
            if (thisSKU.GetIsNew() == SKU.SKUStatus.New && !isOwned)
            {
                com.SetNew();
            }
			else if (isOwned)
			{
				com.SetOwnedStatus(isOwned);
			}
            else
            {
                com.SetRecruit();
            }
        }
		
		l_listGrid.repositionNow = true;
		l_scrollView.RestrictWithinBounds(false);
	}
	
	/// <summary>
	/// Recomputes the ancient and army point labels every frame, so changes in the parent's army
	/// show without explicit refresh calls.
	/// </summary>
	protected override void LateUpdate()
	{
		int ancientVal = 0;
		ancientVal += HandleAncientValue();
		HandleArmyPointValue(ancientVal);
		
		base.LateUpdate();
	}

	private void HandleArmyTitle()
	{
		r_armyTitleLabel.text = parentModule.CurrentArmyTitle;
	}
	
	/// <summary>
	/// Shows the loaded ancient's name and points at full alpha. With no ancient it shows a dimmed
	/// placeholder and returns 0.
	/// </summary>
	private int HandleAncientValue ()
	{
		int value = 0;
		if (ancient != null)
		{
			r_totalAncientLabel.text = string.Format("{0} {1}", ancient.NameLocalize, ancient.DescriptionLocalize);
			r_totalAncientLabel.alpha = 1;
			value += ancient.TotalBuildPoints;
		}
		else
		{
			r_totalAncientLabel.alpha = 0.5f;
			r_totalAncientLabel.text = Strings.T("ANCIENT ONE");
		}
		
		r_totalAncientValueLabel.text = value.ToString();
		
		return value;
	}
	
	/// <summary>
	/// Sums golems, their knights and carried relics, plus every army ancient except editAncient,
	/// and then adds the selected ancient's points. editAncient is skipped because the selection
	/// replaces it. For example, 2000 from golems, 500 from other ancients and 600 selected gives
	/// 3100, which is over 3000, so the total turns red and the warning icon shows.
	/// </summary>
	private void HandleArmyPointValue (int currentAncient)
	{
		if (parentModule == null)
		{
			return;
		}
		
		int value = 0;
		for(int g = 0; g < parentModule.CurrentGolems.Count; ++g)
		{
			Golem golem = parentModule.CurrentGolems[g];
			value += golem.TotalBuildPoints;
			for (int k = 0; k < golem.KnightCount; ++k)
			{
				value += golem.GetKnight(k).TotalBuildPoints;
			}
			
			if (golem.CarriedRelic != null)
			{
				value += golem.CarriedRelic.TotalBuildPoints;
			}
		}
		
		for (int a = 0; a < parentModule.CurrentAncients.Count; ++a)
		{
			AncientOne currAncient = parentModule.CurrentAncients[a];
			if (editAncient == currAncient)
			{
				continue;
			}
			
			value += currAncient.TotalBuildPoints;
		}
		
		value += currentAncient;
		
		r_armyAPLabel.text = value.ToString();
		
		if (value > 3000)
		{
			r_armyAPLabel.color = Constants.RED_COLOR;
			warningIcon.enabled = true;
		}
		else
		{
			r_armyAPLabel.color = Constants.WHITE_COLOR;
			warningIcon.enabled = false;
		}
	}
	
	/// <summary>
	/// Runs Refresh only when visibility actually changes to shown, and starts the visibility
	/// triggers when the representation turns on.
	/// </summary>
	protected override void HandleVisibility ()
	{
		bool changed = SetRepresentationActive(Visible);
		
		if (changed && Visible)
		{
			Refresh();
		}
		
		if (changed && representationOn)
		{
			StartCoroutine(HandleVisibilityTriggers());
		}
	}
	
	private void Refresh ()
	{

	}
	
	/// <summary>
	/// Click handlers are cleared before the rows are pooled; CreateAncientItem adds a new handler
	/// on reuse, so without this one press would call OnAncientPress more than once.
	/// </summary>
	private void Clear ()
	{
		foreach (ArmyBuilderListItemWidgetV7 com in listItems)
		{
			com.Button.onClick.Clear();
		}
		
		if (armyListItemsPool != null)
		{
			armyListItemsPool.PoolAllActive();
		}
	}
	
	/// <summary>
	/// On a render update, all five panels take the module's depth, so the lists and buy button
	/// stay layered with the module.
	/// </summary>
	public override void HandleMessage (UIMessage coreMessage)
	{
		UIRenderUpdateMessage message = coreMessage as UIRenderUpdateMessage;
		if (message != null)
		{
			buyButtonPanel.depth = message.GetModuleDepth();
			d_dragpanel.depth = message.GetModuleDepth();
			l_borderPanel.depth = message.GetModuleDepth();
			l_dragPanel.depth = message.GetModuleDepth();
			thisPanel.depth = message.GetModuleDepth();
		}
		
		base.HandleMessage(coreMessage);
	}
	
	/// <summary>
	/// Detaches from SKU reloads and stops pending JSON loads, so a pooled module does not rebuild
	/// its list or show data.
	/// </summary>
	protected override void OnPooled()
	{
		buyButton.SetActive(false);
		StopAllCoroutines();
		IAP.Instance.GolemSKUDataReloaded -= ReloadSKUData;
		for (int i=0; i<bufferedProcesses.Count; i++)
		{
			ContentManager.Instance.StopBufferedProccess(bufferedProcesses[i]);
		}
		bufferedProcesses.Clear();
		
		base.OnPooled();
	}
	
	public void OnBack()
	{
		parentModule.OnAncientBack();
	}
	
	public void OnBackToArmyList()
	{
		parentModule.OnAncientBackToArmyList();
	}
	
	public void OnHome()
	{
		parentModule.OnBack();
	}
	
	/// <summary>
	/// When editing, the original ancient is removed from the army; otherwise there is nothing to
	/// remove, so this just goes back.
	/// </summary>
	public void OnDelete()
	{
		if (editAncient != null)
		{
			parentModule.OnDeleteAncient(editAncient);
		}
		else
		{
			OnBack();
		}
	}
	
	/// <summary>
	/// Does nothing until an ancient is selected and loaded; it passes both the new choice and the
	/// one it replaces (null when adding).
	/// </summary>
	public void OnSave()
	{
		if (ancient != null)
		{
			parentModule.OnSaveAncient(ancient, editAncient);
		}
	}
	
	/// <summary>
	/// Hides figures with no SKU entry unless their metadata SKU is "-1". It also hides any figure
	/// already used by another ancient in the army; the edited ancient is skipped, so its own row
	/// stays.
	/// </summary>
	private bool CanShowAncient (AncientOneMetaData amd)
	{	
		string fig = amd.FigureNumber;
        if (!ancientSKUInfo.ContainsKey(amd.FigureNumber) && amd.SKU != "-1")
        {
            return false;
        }
        for (int a = 0; a < parentModule.CurrentAncients.Count; ++a)
		{
			AncientOne currAncient = parentModule.CurrentAncients[a];
			if (editAncient == currAncient)
			{
				continue;
			}
			
			
			
			if (fig == currAncient.FigureNumber)
			{
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// UIButton.current identifies the row that fired, since all rows share this one handler.
	/// </summary>
	public void OnAncientPress()
	{
		UIButton button = UIButton.current;
		if (button == null)
		{
			return;
		}
		
		ArmyBuilderListItemWidgetV7 com = button.gameObject.GetComponent<ArmyBuilderListItemWidgetV7>();
		if (com == null)
		{
			return;
		}
		
		SelectAncient(com);
	}
	
	/// <summary>
	/// The old selection is cleared and reported first; the new figure is then reported to the
	/// parent at once, while its data loads asynchronously. Until LoadAncientData runs, ancient
	/// stays null and the labels show the placeholder.
	/// </summary>
	private void SelectAncient (ArmyBuilderListItemWidgetV7 com)
	{
		DeselectAncient();
		
		selectedAncient = com;
		selectedAncient.SetOn();
		
		AncientOneMetaData amd = (AncientOneMetaData)com.data;
		
		string path = ContentManager.Instance.GetJSONDataFileByName(amd.FigureNumber);
		
		LoadFileAsync(path, LoadAncientData);
		
		parentModule.OnUpdateAncient(null, ((MetaData)selectedAncient.data).FigureNumber);
	}
	
	/// <summary>
	/// Tells the parent the old figure is no longer chosen, and nulls ancient even when no row was
	/// selected.
	/// </summary>
	private void DeselectAncient ()
	{
		if (selectedAncient != null)
		{
			parentModule.OnUpdateAncient(((MetaData)selectedAncient.data).FigureNumber, null);
			
			selectedAncient.SetOff();
			selectedAncient = null;
		}
		ancient = null;
	}
	
	/// <summary>
	/// Each widget is unparented and deactivated before Destroy, because Object.Destroy takes
	/// effect only at the end of the frame; without this, the old widgets would still sit under the
	/// list root this frame.
	/// </summary>
	private void ClearAllData ()
	{
		for (int a = 0; a < ancientData.Count; ++a)
		{
			ancientData[a].gameObject.transform.parent = null;
			ancientData[a].gameObject.SetActive(false);
			UnityEngine.Object.Destroy(ancientData[a].gameObject);
		}
		
		ancientData.Clear();
	}
	
	/// <summary>
	/// Stacks one widget for the ancient's summary, one for each valid ability and one for the
	/// fiction text. Each widget is placed at the running total of the previous widgets' OffsetY.
	/// It then shows the buy button if the figure is sold by SKU and not owned.
	/// </summary>
	private void ShowAncientData ()
	{
		if (ancient == null)
		{
			dataSection.SetActive(false);
			return;
		}
		
		dataSection.SetActive(true);
		
		ClearAllData();
		
		int currOffsetY = 0;
		GameObject go = null;
		
		d_scrollView.ResetPosition();
		
		go = UnityEngine.Object.Instantiate(ancientDataPrefab) as GameObject;
		go.transform.parent = d_listRoot.transform;
		go.transform.localPosition = new Vector3(0, currOffsetY, 0);
		go.transform.localScale = Vector3.one;
		ArmyBuilderAncientDataWidgetV7 com = go.GetComponent<ArmyBuilderAncientDataWidgetV7>();
		ancientData.Add(com);
		com.SetData(d_scrollView, ancient);
		currOffsetY += com.OffsetY;
		
		// Abilities with IsValid false get no widget and add no offset.
		for (int a = 0; a < ancient.AbilityCount; ++a)
		{
			Ability ability = ancient.GetAbility(a);
			if (ability.IsValid == false)
			{
				continue;
			}
			
			go = UnityEngine.Object.Instantiate(ancientDataPrefab) as GameObject;
			go.transform.parent = d_listRoot.transform;
			go.transform.localPosition = new Vector3(0, currOffsetY, 0);
			go.transform.localScale = Vector3.one;
			ArmyBuilderAncientDataWidgetV7 wigit = go.GetComponent<ArmyBuilderAncientDataWidgetV7>();
			ancientData.Add(wigit);
			wigit.SetData(d_scrollView, ancient, ability);
			currOffsetY += wigit.OffsetY;
		}
		
		
		
		go = UnityEngine.Object.Instantiate(ancientDataPrefab) as GameObject;
		go.transform.parent = d_listRoot.transform;
		go.transform.localPosition = new Vector3(0, currOffsetY, 0);
		go.transform.localScale = Vector3.one;
		ArmyBuilderAncientDataWidgetV7 fictionWigit = go.GetComponent<ArmyBuilderAncientDataWidgetV7>();
		ancientData.Add(fictionWigit);
		string fic = Localize.ContentStrings.T(string.Format("ancient_{0}_fic", ancient.FigureNumber), ancient.Description, ancient.FigureNumber);
		fictionWigit.SetData(d_scrollView, ancient, fic);
		currOffsetY += fictionWigit.OffsetY;

		d_scrollView.ResetPosition();

		if (ancientSKUInfo.ContainsKey(ancient.FigureNumber) && !AccountManager.Instance.GetPrimaryAccount().OwnsItem(ancient.FigureNumber) )
		{
			selectedItemType = "ancient one";
			lockIcon.SetActive(false);
			buyButton.SetActive(true);
			buyButtonButton.isEnabled = true;
			// A negative VCPrice marks an unbuyable item: the label shows its absolute value, the
			// button is disabled and the lock shows. For example, -500 displays "500 TALONS" with
			// the button greyed out.
			int price = ancientSKUInfo[ancient.FigureNumber].VCPrice;
			if (price < 0)
			{
				price *= -1;
				buyButtonButton.isEnabled = false;
				lockIcon.SetActive(true);
			}
			selectedItemPrice = price;
			selectedSKU = ancientSKUInfo[ancient.FigureNumber];
			buyButtonPriceLabel.text = Strings.T("{0} TALONS", selectedItemPrice);
			
			if (!AccountManager.Instance.GetPrimaryAccount().OwnsItem(ancient.FigureNumber))
			{
				ancient.purchaseValue = selectedItemPrice;
			}
		}
		else
		{
			buyButton.SetActive(false);
		}
	}
	
	#region IAP and Monetization
	/// <summary>
	/// Handles the IAP reload event. It rebuilds the SKU index from IAP's own list instead of the
	/// parent's, then redraws the rows so badges and filtering follow the new SKUs.
	/// </summary>
	private void ReloadSKUData()
	{
		List<SKU> allSKUs = IAP.Instance.GetAllSKUs();
		ancientSKUInfo.Clear();
		iapSKUInfo.Clear();
		// Like ProcessSKUData, this reload keys ancients from AncientOne SKUs. Both use
		// Dictionary.Add, so a figure unlocked by two SKUs throws.
		foreach (SKU foo in allSKUs)
		{
			if (foo.Type == SKU.GolemSKUType.AncientOne)
			{
				List<string> items = foo.GetItemUnlocks();
				foreach (string item in items)
				{
					ancientSKUInfo.Add(item, foo);
				}
			}
			else if (foo.Type == SKU.GolemSKUType.AppStorePurchase)
			{
				iapSKUInfo.Add(foo);
			}
		}
		
		// The existing list items are pooled first, so the list is rebuilt rather than appended.
		Clear();
		DisplayAncients();
	}
	
	/// <summary>
	/// Rebuilds ancientSKUInfo and the list of talon store packs from the parent module's SKU list.
	/// </summary>
	private void ProcessSKUData()
	{
		allSKUs = parentModule.allSKUs;
		ancientSKUInfo.Clear();
		iapSKUInfo.Clear();
		foreach (SKU foo in allSKUs)
		{
			if (foo.Type == SKU.GolemSKUType.AncientOne)
			{
				List<string> items = foo.GetItemUnlocks();
				foreach (string item in items)
				{
					ancientSKUInfo.Add(item, foo);
				}
			}
			else if (foo.Type == SKU.GolemSKUType.AppStorePurchase)
			{
				iapSKUInfo.Add(foo);
			}
		}
	}
	
	/// <summary>
	/// Purchase state filled in by ShowAncientData for the buy flow.
	/// </summary>
	int selectedItemPrice = 0;
	string selectedItemType = string.Empty;
	SKU selectedSKU;
	
	/// <summary>
	/// Set while any purchase or bank popup is open; each popup outcome clears it, so OnBuyItem
	/// ignores presses until then.
	/// </summary>
	bool purchaseInProcess = false;
	
	/// <summary>
	/// Checks the connection, then compares the price to the talon balance. Emissary accounts skip
	/// that check and get a confirm popup offering points or talons. For example, a price of 500
	/// with a balance of 300 opens the insufficient funds popup instead.
	/// </summary>
	public void OnBuyItem()
	{
		if (!purchaseInProcess) /* reentry guard */
		{
			purchaseInProcess = true;
			
			if (IAP.Instance.InternetAvailable == false)
			{
				Popup noConnectivity = Popup.CreateMe(Strings.T("No connectivity"), Strings.T("You need an internet connection to make purchases."), null, null, Popup.PopupSize.Small, true);
				UIManager.Instance.Root.AddChild(noConnectivity);
				purchaseInProcess = false;
				return;
			}
			
			int accountBalance = AccountManager.Instance.GetPrimaryAccount().VCWalletBalance;
			
			bool canWeBuyThis = selectedItemPrice <= accountBalance;
			
			if (canWeBuyThis || AccountManager.Instance.GetPrimaryAccount().IsEmissaryAccount)
			{
				PurchaseConfirmPopup purchasePopup = PurchaseConfirmPopup.CreateMe(PurchaseSuccess, PurchaseFailure, PurchaseCancel);
				List<SKU> tempList = new List<SKU>();
				tempList.Add(selectedSKU);
				purchasePopup.SetPurchaseInfo(selectedItemType, selectedItemPrice.ToString(), tempList,
				                              selectedSKU.VCPrice, selectedSKU.EPPrice);
				
				if (AccountManager.Instance.GetPrimaryAccount().IsEmissaryAccount)
				{
					purchasePopup.SetEmissaryMode();
					purchasePopup.SetMessageText(Strings.T("Spend {0}EP or {1}T on the ancient one {2}?", selectedSKU.EPPrice, selectedItemPrice.ToString(), Strings.T(selectedSKU.UIRep.name.Trim())));
				}
				
				UIManager.Instance.Root.AddChild(purchasePopup);
			}
			else
			{
				InsufficientFundsPopup fundsPopup = InsufficientFundsPopup.CreateMe(BuyMoreYes, BuyMoreNotNow);
				fundsPopup.SetBalanceInfo(accountBalance.ToString());
				UIManager.Instance.Root.AddChild(fundsPopup);
			}
		}
	}
	
	private void PurchaseFailure()
	{
		// Tell player that purchase failed
		Popup purchaseFailure = Popup.CreateMe(Strings.T("Purchase failed"), Strings.T("Sorry, there was a problem trying to purchase this item. Please try again."), null, null, Popup.PopupSize.Small, true);
		purchaseFailure.SetIsFullscreen(false);
		AddChild(purchaseFailure);
		purchaseInProcess = false;
	}
	
	/// <summary>
	/// Hides the buy button, refreshes the SKUs and balance, and reloads metadata, so the bought
	/// figure moves into the owned part of the list.
	/// </summary>
	private void PurchaseSuccess()
	{
		buyButton.SetActive(false);
		ProcessSKUData();
		
		talonBalanceLabel.text = AccountManager.Instance.GetPrimaryAccount().VCWalletBalance.ToString();
		
		parentModule.UpdateDisplayAfterPurchase();
		
		ContentManager.LoadMetaData(MetaDataLoadedCallback);
		
		purchaseInProcess = false;
	}
	
	private void PurchaseCancel()
	{
		purchaseInProcess = false;
	}
	
	private void BuyMoreNotNow()
	{
		purchaseInProcess = false;
	}
	
	private void BuyMoreYes()
	{
		ShowBankPopup();
	}
	
	/// <summary>
	/// Blocks the bank when offline or when store purchases are unavailable, clearing the flag so a
	/// later buy can proceed; otherwise it lists the talon packs.
	/// </summary>
	public void ShowBankPopup()
	{
		// No internet?
		if (!IAP.Instance.InternetAvailable)
		{
			Popup noConnectivity = Popup.CreateMe(Strings.T("No connectivity"), Strings.T("You need an internet connection to make purchases."), null, null, Popup.PopupSize.Small, true);
			UIManager.Instance.Root.AddChild(noConnectivity);
			purchaseInProcess = false;
			return;
		}
		if (!IAP.Instance.CanPurchaseFromAppStore)
		{
			Popup noConnectivity = Popup.CreateMe(Strings.T("Can't make purchases."), Strings.T("Unable to make purchases at this time. Please try again later."), null, null, Popup.PopupSize.Small, true);
			UIManager.Instance.Root.AddChild(noConnectivity);
			purchaseInProcess = false;
			return;
		}
		
		TalonBankPopup bankPopup = TalonBankPopup.CreateMe(CloseBank, BuyIAP1, BuyIAP2, BuyIAP3);
		bankPopup.SetPurchaseInfo(iapSKUInfo);
		
		UIManager.Instance.Root.AddChild(bankPopup);
	}
	
	private void CloseBank()
	{
		purchaseInProcess = false;
	}
	
	/// <summary>
	/// Called after a store pack is bought; it refreshes the talon balance here and in the parent,
	/// and BuyIAP2 and BuyIAP3 do the same.
	/// </summary>
	private void BuyIAP1()
	{
		talonBalanceLabel.text = AccountManager.Instance.GetPrimaryAccount().VCWalletBalance.ToString();
		parentModule.UpdateTalonDisplay();
		purchaseInProcess = false;
	}
	
	private void BuyIAP2()
	{
		talonBalanceLabel.text = AccountManager.Instance.GetPrimaryAccount().VCWalletBalance.ToString();
		parentModule.UpdateTalonDisplay();
		purchaseInProcess = false;
	}
	private void BuyIAP3()
	{
		talonBalanceLabel.text = AccountManager.Instance.GetPrimaryAccount().VCWalletBalance.ToString();
		parentModule.UpdateTalonDisplay();
		purchaseInProcess = false;
	}
	
	#endregion /* IAP */
}
