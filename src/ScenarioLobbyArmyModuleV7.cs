/*
 * Drives the lobby step where a player picks one of an account's saved armies for a scenario,
 * checks it, buys any unowned units, and picks a banner clip. SetData or HandleSelectedArmy fills
 * the left list with the armies that pass the scenario's makeup rule. Pressing a row runs
 * SelectArmy, which fills the right list from cached or asynchronously loaded content JSON and
 * counts finished items until the count matches the number the makeup names. Only then does the
 * select button appear, and OnSelectArmyClicked either hands the makeup to the caller's callback
 * or opens the purchase flow. A version counter shared by SelectArmy and DeselectArmy keeps late
 * loads from an earlier selection out of the current list, and the purchaseInProcess flag keeps a
 * second purchase popup chain from opening while one is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using GolemArcana;

using ActionEngine;

using fastJSON;
using Localize;

// Army Builder is now "Select Army"
public class ScenarioLobbyArmyModuleV7 : UIModule
{
    /// <summary>
    /// Resource path that CreateMe passes to UIModule.GetModuleByType to obtain the module
    /// instance.
    /// </summary>
    private static string prefab = "UIPrefabs/ScenarioLobbyArmyModuleV7";
    /// <summary>
    /// Runs Init straight after fetching the instance so both widget pools exist before SetData or
    /// any other caller reaches Clear, which dereferences them.
    /// </summary>
    public static ScenarioLobbyArmyModuleV7 CreateMe()
    {
        ScenarioLobbyArmyModuleV7 me = UIModule.GetModuleByType<ScenarioLobbyArmyModuleV7>(prefab);
        me.Init();
        return me;
    }

    /// <summary>
    /// Prefab that armyListItemsPool clones for each army row in the left list.
    /// </summary>
    [SerializeField] private GameObject armyListItemPrefab;
    /// <summary>
    /// Prefab that armyContentsItemsPool clones for each golem, ancient one or placeholder row in
    /// the right list.
    /// </summary>
    [SerializeField] private GameObject armyContentsItemPrefab;

    // Army Chooser Section
    [SerializeField] private GameObject leftSection;
    [SerializeField] private UILabel titleLabel;
    [SerializeField] private Transform armyListRoot;
    [SerializeField] private UIScrollView armyListScrollView;
    [SerializeField] private UIGrid armyListGrid;

    // Chosen Army Section
    [SerializeField] private GameObject rightSection;
    [SerializeField] private UILabel armyFactionLabel;
    [SerializeField] private UILabel armyNameLabel;
    [SerializeField] private BannerWidgetAnchorV7 bannerWidget;
    [SerializeField] private Transform armyContentsListRoot;
    [SerializeField] private UIScrollView armyContentsListScrollView;
    [SerializeField] private UIGrid armyContentsGrid;
    [SerializeField] private UIButton selectArmyButton;
	[SerializeField] private UILabel selectArmyButtonLabel;
    [SerializeField] private GameObject selectButtonHighlight;
    /// <summary>
    /// Panels whose depth HandleMessage sets to the module depth on every render update message, so
    /// the scrolled lists draw at the module's layer.
    /// </summary>
    [SerializeField] private UIPanel[] scrollPanels;
    /// <summary>
    /// Activated when a purchase request is sent in ConfirmClicked and deactivated in
    /// PurchaseComplete.
    /// </summary>
    [SerializeField] private GameObject pleaseWait;

    // Global Data
    private Action<ArmyMakeup> armySelectedCallback;

    /// <summary>
    /// Saved armies of workingAccount, refilled by each LoadArmies; it also holds armies that
    /// failed validation and therefore got no row.
    /// </summary>
    private List<ArmyReference> armyReferences = new List<ArmyReference>();

    /// <summary>
    /// Metadata that GolemUtils.ValidateArmyMakeup needs; SetData loads it only when it is null, so
    /// later SetData calls reuse it until OnDestroy drops it.
    /// </summary>
    private GolemArcanaMetaData metaData;
    [NonSerialized] private ActionEnvironment environment;
    /// <summary>
    /// Figures built from loaded JSON for the selected army, read by CalculateArmyPointValue,
    /// CheckValidArmy and OnSave and emptied by DeselectArmy; figures with no data file never enter
    /// these lists, so they can be shorter than the makeup.
    /// </summary>
    [NonSerialized] private List<Golem> CurrentGolems = new List<Golem>();
    [NonSerialized] private List<AncientOne> CurrentAncients = new List<AncientOne>();

    /// <summary>
    /// Parsed JSON caches keyed by the url the loader reports, so the create paths can build
    /// figures without another load; OnPooled empties all four.
    /// </summary>
    private Dictionary<string, Hashtable> LoadedGolems = new Dictionary<string, Hashtable>();
    private Dictionary<string, Hashtable> LoadedKnights = new Dictionary<string, Hashtable>();
    private Dictionary<string, Hashtable> LoadedRelics = new Dictionary<string, Hashtable>();
    private Dictionary<string, Hashtable> LoadedAncients = new Dictionary<string, Hashtable>();

    /// <summary>
    /// Account whose armies, inventory and wallets this module reads; set by SetData and replaced
    /// by HandleSelectedArmy when a different account arrives.
    /// </summary>
    private Account workingAccount;
    /// <summary>
    /// Row currently shown in the right section, or null when nothing is selected.
    /// </summary>
    private ArmyBuilderListItemWidgetV7 selectedArmy;
    /// <summary>
    /// Incremented by every DeselectArmy; SelectArmy copies it so each load callback can tell
    /// whether the selection it was started for is still the current one.
    /// </summary>
    private int selectionVersion = 0;
    /// <summary>
    /// Row the player has already confirmed; reselecting it shows "SELECTED" and skips re-applying
    /// the banner clip.
    /// </summary>
    private ArmyBuilderListItemWidgetV7 confirmedArmy;

    [NonSerialized] private ArmyMakeupRule makeupRule;

    private ComponentPool<ArmyBuilderListItemWidgetV7> armyListItemsPool;
    private ComponentPool<ArmySelectionArmyItemWidgetV7> armyContentsItemsPool;

    /// <summary>
    /// itemCount is how many golems, knights, relics and ancient ones the selected makeup names;
    /// currentItemNum counts the items that finished loading, failed or were found missing, and the
    /// select button appears when the two become equal.
    /// </summary>
    private int itemCount;
    private int currentItemNum;

    /// <summary>
    /// Set when a named figure has no data file; CheckValidArmy then rejects the army, and the
    /// resave prompt warns that saving drops such figures.
    /// </summary>
    private bool isMissing;

    /// <summary>
    /// Returns a fresh empty ArmyMakeup when nothing is selected, so callers can read fields
    /// without a null check.
    /// </summary>
    private ArmyMakeup SelectedMakeup
    {
        get
        {
            if (selectedArmy == null) return new ArmyMakeup();
            return (selectedArmy.data as ArmyReference).Makeup;
        }
    }

    /// <summary>
    /// Maps each item id unlocked by an available content or ancient-one SKU to whether
    /// workingAccount owns it; ids absent from this map are never counted as unpurchased. Contents
    /// rows receive this same dictionary instance.
    /// </summary>
    public Dictionary<string, bool> playerInventoryInfo = new Dictionary<string, bool>();
    private List<SKU> iapSKUInfo = new List<SKU>();
    /// <summary>
    /// Maps the same item ids to the SKU that unlocks them, for price lookup and purchase.
    /// </summary>
    private Dictionary<string, SKU> contentSKUInfo = new Dictionary<string, SKU>();
    /// <summary>
    /// SKUs to buy for the selected army, refilled by GetCostOfAllUnpurchasedItems and sent by
    /// ConfirmClicked.
    /// </summary>
    private List<SKU> allUnpurchasedSKUs = new List<SKU>();
    public List<SKU> allSKUs = new List<SKU>();
    /// <summary>
    /// Emissary-point total computed alongside the talon total by GetCostOfAllUnpurchasedItems and
    /// charged by ConfirmEPBuy.
    /// </summary>
    private int totalEPCost;

    /// <summary>
    /// Set when the purchase popup opens and cleared when the chain ends by cancel, failure,
    /// completion, lost connection, declining to buy more or closing the bank; while it is set,
    /// ShowUnpurchasedPopup returns at once.
    /// </summary>
    private bool purchaseInProcess = false;
    private int totalPurchaseCost;

    /// <summary>
    /// Empties both pools when the module is destroyed and drops the metadata reference.
    /// </summary>
    private void OnDestroy()
    {
        if (armyListItemsPool != null)
        {
            armyListItemsPool.Clear();
        }
        if (armyContentsItemsPool != null)
        {
            armyContentsItemsPool.Clear();
        }

        metaData = null;
    }

    /// <summary>
    /// Each pool is created only once, so a module instance that is reused keeps its pooled widgets
    /// across SetData calls.
    /// </summary>
    private void Init()
    {
        if (armyListItemsPool == null)
        {
            armyListItemsPool = new ComponentPool<ArmyBuilderListItemWidgetV7>(armyListItemPrefab);
        }

        if (armyContentsItemsPool == null)
        {
            armyContentsItemsPool = new ComponentPool<ArmySelectionArmyItemWidgetV7>(armyContentsItemPrefab);
        }
    }

	/// <summary>
	/// Prepares the module for a lobby: hides it while working, returns all rows to the pools,
	/// stores the inputs and starts SKU loading. loadCompleteCallback runs after LoadArmies, right
	/// away when metadata is cached or inside the ContentManager.LoadMetaData callback otherwise.
	/// </summary>
	public void SetData(Account account, ArmyMakeupRule rule, Action<ArmyMakeup> armySelectedCallback, BannerClip positionBannerClipNumber, ScenarioLobbyPositionModuleV7 positionModule, System.Action loadCompleteCallback)
    {
        Hidden = true;
        HandleVisibility();

		Clear();

        workingAccount = account;
        makeupRule = rule;
		this.armySelectedCallback = armySelectedCallback;
        this.positionModule = positionModule;
        currentBannerClipNumber = positionBannerClipNumber;

        environment = SceneSingletonBehavior<ActionEnvironment>.Instance;

        // Get available skus
        IAP.Instance.GolemSKUDataReloaded -= ReloadSKUData;
        // Removing the handler before adding it leaves at most one subscription however many times
        // SetData runs, since removing a handler that is not subscribed does nothing.
        IAP.Instance.GolemSKUDataReloaded += ReloadSKUData;
        // The coroutine runs alongside army loading; rows get their purchase state once IAP
        // reports ready.
        StartCoroutine(LoadSKUData());

        titleLabel.text = Strings.T("SELECT ARMY");
        selectArmyButtonLabel.text = Strings.T("USE THIS ARMY");
        selectButtonHighlight.SetActive(false);
        confirmedArmy = null;

        if (metaData == null)
        {
            ContentManager.LoadMetaData((GolemArcanaMetaData metaData) =>
            {
                this.metaData = metaData;
                LoadArmies();
                loadCompleteCallback();
            });
        }
        else
        {
            LoadArmies();
            loadCompleteCallback();
        }
    }

    /// <summary>
    /// Rebuilds the left list from the account's saved armies, skipping any that fail the
    /// scenario's makeup rule, then drops any selection and shows the module.
    /// </summary>
    private void LoadArmies()
    {
        armyReferences.Clear();
		Clear();

        if (workingAccount != null)
        {
            armyReferences.AddRange(workingAccount.GetSavedArmyReferences());
        }

        for (int i = 0; i < armyReferences.Count; ++i)
        {
            ArmyReference aRef = armyReferences[i];

            // Armies that fail the rule get no row, so they cannot be selected from this list.
            bool doesValidate = GolemUtils.ValidateArmyMakeup(aRef.Makeup, makeupRule, metaData);

            if (!doesValidate)
            {
                continue;
            }

            ArmyBuilderListItemWidgetV7 com = armyListItemsPool.GetOrCreateComponent();
            com.transform.parent = armyListRoot.transform;
            com.transform.localPosition = Vector3.zero;
            com.transform.localScale = Vector3.one;
            WriteDataForListWidget(com, aRef);

            //Access the button script in the widget
            com.Button.onClick.Clear();
            com.Button.onClick.Add(new EventDelegate(this, "OnArmyPress"));

            com.SetOff();

            // Toggling the object off and on fires OnDisable and OnEnable on its components, so a
            // reused row refreshes with its new data.
            com.gameObject.SetActive(false);
            com.gameObject.SetActive(true);

            // True when ArmyContainsUnpurchasedItems finds an unowned knight or ancient one; only
            // those rows get SetArmyValues here, and RefreshArmyListValues later sets values for
            // every row once IAP is ready.
            bool amrValid = ArmyContainsUnpurchasedItems(armyReferences[i]);
            if (amrValid)
            {
                com.SetArmyValues(amrValid, armyReferences[i].Makeup.buildPointValue, 3000);
            }
        }

        // The grid lays out on its next update; the onReposition handler then resets the scroll
        // view, so the list starts at the top with its final row positions.
        armyListGrid.repositionNow = true;

        armyListGrid.onReposition = () =>
        {
            armyListScrollView.ResetPosition();
        };

        armyListScrollView.ResetPosition();

        // Contents rows arrive asynchronously, so each later reposition of that grid also resets
        // its scroll view.
        armyContentsGrid.onReposition = () =>
        {
            armyContentsListScrollView.ResetPosition();
        };

        // The previous selection belonged to the old rows, so it is dropped here, which also
        // invalidates its pending loads.
        DeselectArmy();
		Hidden = false;
		HandleVisibility();

        // if no armies are shown and there is a workingAccount
        if (workingAccount != null)
        {
            // Tests the count of saved references, not of shown rows, so an account whose armies
            // all fail validation gets an empty list without this popup.
            if (armyReferences.Count == 0)
            {
                Popup.ShowPopup(this, Strings.T("Error"), Strings.T("The Selected Account has no armies."));
            }
        }
	}

    /// <summary>
    /// Polls once per frame until IAP is ready, then builds the inventory maps and refreshes the
    /// purchase state of every row.
    /// </summary>
    private IEnumerator LoadSKUData()
    {
        // Wait for our SKU/Prices to get populated
        while (!IAP.Instance.Ready)
        {
            yield return null;
        }

        GetSKUAndInventoryData();
        RefreshArmyListValues();
    }

    /// <summary>
    /// Handler for IAP SKU reloads: rebuilds inventory and row state, then passes the selected row
    /// to SelectArmy; because that row is already selected, SelectArmy only turns its highlight on
    /// and does not rebuild the contents.
    /// </summary>
    private void ReloadSKUData()
    {
        GetSKUAndInventoryData();
        RefreshArmyListValues();
        SelectArmy(selectedArmy);
    }

    /// <summary>
    /// Expects each child of the grid to carry a list widget whose data is an ArmyReference, as
    /// LoadArmies sets up.
    /// </summary>
    public void RefreshArmyListValues()
    {
        foreach (Transform child in armyListGrid.transform)
        {
            var widget = child.gameObject.GetComponent<ArmyBuilderListItemWidgetV7>();
            ArmyReference aRef = (ArmyReference)widget.data;
            bool amrValid = ArmyContainsUnpurchasedItems(aRef);
            widget.SetArmyValues(amrValid, aRef.Makeup.buildPointValue, 10000);
        }
    }

    /// <summary>
    /// Sums talon prices for the selected army's unowned knights and ancient ones, records their
    /// SKUs, and sets totalEPCost as a side effect. Example: an unowned knight whose SKU costs 100
    /// talons and 20 EP plus an unowned ancient at 250 and 50 return 350 and leave totalEPCost at
    /// 70. Golems and relics are not priced, and selectedArmy must be non-null.
    /// </summary>
    private int GetCostOfAllUnpurchasedItems()
    {
        allUnpurchasedSKUs.Clear();
        int totalCost = 0;
        totalEPCost = 0;

        ArmyReference aRef = (ArmyReference)selectedArmy.data;
        ArmyMakeup am = aRef.Makeup;

        // Imported armies need no purchase, so the cost stays 0 and the SKU list stays empty.
        if (aRef.Owner != null && aRef.Owner.IsImport)
        {
            return totalCost;
        }

        foreach (GolemSelection gSel in am.selectedGolems)
        {
            foreach (string kId in gSel.assignedKnights)
            {
                // Ids no SKU unlocks are skipped; GetSKUAndInventoryData adds every id to
                // contentSKUInfo in the same step it adds it here, so the lookups below find a
                // SKU.
                if (playerInventoryInfo.ContainsKey(kId))
                {
                    if (playerInventoryInfo[kId] == false)
                    {
                        log.Debug("getting cost from contentSKUInfo");
                        allUnpurchasedSKUs.Add(contentSKUInfo[kId]);
                        totalCost += contentSKUInfo[kId].VCPrice;
                        totalEPCost += contentSKUInfo[kId].EPPrice;
                    }
                }
            }
        }
        foreach (string aId in am.selectedAncientOnes)
        {
            if (playerInventoryInfo.ContainsKey(aId))
            {
                if (playerInventoryInfo[aId] == false)
                {
                    allUnpurchasedSKUs.Add(contentSKUInfo[aId]);
                    totalCost += contentSKUInfo[aId].VCPrice;
                    totalEPCost += contentSKUInfo[aId].EPPrice;
                }
            }
        }

        return totalCost;
    }

    /// <summary>
    /// Walk all items in the army contents list, and update the items' "Validation Status" card icon.
    /// </summary>
    public void RefreshSelectedArmyPurchaseStatus()
    {
        foreach (Transform child in armyContentsGrid.transform)
        {
            var widget = child.gameObject.GetComponent<ArmySelectionArmyItemWidgetV7>();

            widget.UpdateValidStatus();
        }
    }

    /// <summary>
    /// Selects the row whose army name equals armyName and marks it confirmed first, so its button
    /// reads "SELECTED". If several rows share the name, each is selected in turn and the last one
    /// stays selected; with no match nothing changes.
    /// </summary>
    public void AttemptToSelectArmy(string armyName)
    {
        foreach (Transform child in armyListGrid.transform)
        {
            ArmyBuilderListItemWidgetV7 widget = child.gameObject.GetComponent<ArmyBuilderListItemWidgetV7>();
            ArmyReference aRef = (ArmyReference)widget.data;
            ArmyMakeup amu = aRef.Makeup;

            if (amu.uiRep.name == armyName)
            {
                confirmedArmy = widget;
                SelectArmy(widget);
            }
        }
    }

	/// <summary>
	/// Returns every active list row and contents row to its pool; Init must have run, since both
	/// pools are dereferenced.
	/// </summary>
	private void Clear()
	{
		armyListItemsPool.PoolAllActive();
		armyContentsItemsPool.PoolAllActive();
    }

    public void HideArmyModuleSections()
    {
        leftSection.SetActive(false);
        rightSection.SetActive(false);
    }

    /// <summary>
    /// Syncs the module with the lobby's progress. A different account reloads the list.
    /// ACCOUNT_SELECTED shows the army list with nothing selected, and any other progress shows the
    /// named army's contents as confirmed and applies the given banner clip.
    /// </summary>
    public void HandleSelectedArmy(Progress widgetProgress, string selectedArmyName, Account selectedAccount, BannerClip bannerClipNumber)
    {
        if (selectedAccount != workingAccount)
        {
            workingAccount = selectedAccount;
            confirmedArmy = null;
			Clear();
			LoadArmies();
        }

        if (widgetProgress == Progress.ACCOUNT_SELECTED)
        {
            currentBannerClipNumber = bannerClipNumber;
            leftSection.SetActive(true);

            LoadArmies();
            armyListGrid.Reposition();
            rightSection.SetActive(false);
            DeselectArmy();
        }
        else
        {
            leftSection.SetActive(false);
            rightSection.SetActive(true);

            // Reset so a confirmation from before does not carry over when no row matches
            // selectedArmyName; AttemptToSelectArmy sets it again on a match.
            confirmedArmy = null;
            AttemptToSelectArmy(selectedArmyName);
            SetBannerClip(bannerClipNumber);
        }
    }

    /// <summary>
    /// Shows one army's contents in the right section. Reselecting the current row only
    /// re-highlights it. Otherwise the old selection is dropped, labels and banner are set, and
    /// each ancient one and golem is built from cache, queued for loading, or shown as a missing
    /// placeholder, with each counted toward itemCount.
    /// </summary>
    private void SelectArmy(ArmyBuilderListItemWidgetV7 widgetSource)
    {
        if (widgetSource == selectedArmy)
        {
            selectedArmy.SetOn();
            return;
        }
        ArmyReference aRef = widgetSource.data as ArmyReference;
        // Read now because the load callbacks below run later and pass it to every contents row.
        bool wasQRImported = aRef != null && aRef.Owner != null && aRef.Owner.IsImport;

        DeselectArmy();
        // DeselectArmy has just incremented the version, and the callbacks compare against this
        // copy. Example: selecting A captures 5 and selecting B raises it to 6, so A's golem JSON
        // arriving afterwards is still cached and counted but builds no row.
        int selection = selectionVersion;

        selectedArmy = widgetSource;
        selectedArmy.SetOn();

        ArmyMakeup armyMakeup = SelectedMakeup;

        armyNameLabel.text = armyMakeup.uiRep.name;

        if(selectedArmy == confirmedArmy)
        {
            selectArmyButtonLabel.text = Strings.T("SELECTED");
            selectButtonHighlight.SetActive(true);
        }
        else
        {
            selectArmyButtonLabel.text = Strings.T("USE THIS ARMY");
            selectButtonHighlight.SetActive(false);

            // Only an unconfirmed army re-applies the clip the player currently holds.
            SetBannerClip(currentBannerClipNumber);
        }


        bannerWidget.Widget.SetData(armyMakeup, -1);

        switch (armyMakeup.declaredFaction)
        {
            case Faction.Faction_Durani_Empire:
                armyFactionLabel.text = Strings.T("DURANI EMPIRE");
                break;
            case Faction.Faction_Gudanna_Dominion:
                armyFactionLabel.text = Strings.T("GUDANNA DOMINION");
                break;
            case Faction.Faction_Mercenary_Kings:
                armyFactionLabel.text = Strings.T("MERCENARY KINGS");
                break;
            default:
                armyFactionLabel.text = string.Empty;
                break;
        }

        rightSection.SetActive(true);
        leftSection.SetActive(false);

        // itemCount counts every figure that will be tallied. Example: two golems with 1 and 2
        // knights, one relic and one ancient give 2 + 3 + 1 + 1 = 7.
        int numKnights = 0;
        int numRelics = 0;
        for (int i = 0; i < armyMakeup.selectedGolems.Length; i++)
        {
            GolemSelection gSel = armyMakeup.selectedGolems[i];
            if (gSel.assignedKnights != null)
            {
                numKnights += gSel.assignedKnights.Length;
            }

            if (!string.IsNullOrEmpty(gSel.assignedRelic))
            {
                numRelics++;
            }
        }

        itemCount = armyMakeup.selectedGolems.Length + numKnights + numRelics + armyMakeup.selectedAncientOnes.Length;
        currentItemNum = 0;
        isMissing = false;
        // Kept hidden until IncrementCurrentItemNumber sees currentItemNum reach itemCount.
        selectArmyButton.gameObject.SetActive(false);

        for (int i = 0; i < armyMakeup.selectedAncientOnes.Length; i++)
        {
            // An empty result means the figure has no data file, so a placeholder row is shown and
            // the item is still counted.
            string id = ContentManager.Instance.GetJSONDataFileByName(armyMakeup.selectedAncientOnes[i]);
            if (string.IsNullOrEmpty(id))
            {
                isMissing = true;
                CreateMissingAncientItem();
                IncrementCurrentItemNumber();
                continue;
            }
            if (LoadedAncients.ContainsKey(id) == false)
            {
                // Loads go through ContentManager's buffered queue: the id travels in the args
                // array and is read back from CurrentBufferedProcess when the queue runs the
                // process, and every exit path calls FinishBufferedProcess so the queue moves on.
                ContentManager.Instance.AddBufferedProcess(() =>
                {
                    ContentManager.BufferedProcess process = ContentManager.Instance.CurrentBufferedProcess;
                    string path = (string)process.args[0];

                    ContentManager.Instance.LoadContentAsync(path, (string url, byte[] bytes) =>
                    {
                        // A failed load still counts toward the tally.
                        if (bytes == null)
                        {
                            IncrementCurrentItemNumber();
                            ContentManager.Instance.FinishBufferedProcess();
                            return;
                        }
                        Hashtable json = (Hashtable)JSON.Parse(System.Text.Encoding.UTF8.GetString(bytes));

                        // Results from a superseded selection build no row but are still cached
                        // and counted.
                        if (selection == selectionVersion)
                        {
                            CreateAncientItem(json, wasQRImported);
                        }
                        // Cached under the url the loader reports; the ContainsKey test stands
                        // before Add because Dictionary.Add throws on a key that is already
                        // present.
                        if (LoadedAncients.ContainsKey(url) == false)
                        {
                            LoadedAncients.Add(url, json);
                        }

                        IncrementCurrentItemNumber();
                        ContentManager.Instance.FinishBufferedProcess();
                    }, null, true);

                }, new object[] { id });
            }
            else
            {
                CreateAncientItem(LoadedAncients[id], wasQRImported);
                IncrementCurrentItemNumber();
            }
        }

        for (int i = 0; i < armyMakeup.selectedGolems.Length; i++)
        {
            GolemSelection gSel = armyMakeup.selectedGolems[i];
            string id = ContentManager.Instance.GetJSONDataFileByName(gSel.golemId);
            // A missing golem also counts its knights and relic, one each, because none of them
            // will load: 1 + knights + (relic ? 1 : 0).
            if (string.IsNullOrEmpty(id))
            {
                isMissing = true;
                CreateMissingGolemItem();
                IncrementCurrentItemNumber();

                if (gSel.assignedKnights != null)
                {
                    for (int j = 0; j < gSel.assignedKnights.Length; j++)
                    {
                        IncrementCurrentItemNumber();
                    }
                }

                if (!string.IsNullOrEmpty(gSel.assignedRelic))
                {
                    IncrementCurrentItemNumber();
                }

                continue;
            }
            // The GolemSelection goes into the args with the id so the callback can attach the
            // right knights and relic.
            if (LoadedGolems.ContainsKey(id) == false)
            {
                ContentManager.Instance.AddBufferedProcess(() =>
                {
                    ContentManager.BufferedProcess process = ContentManager.Instance.CurrentBufferedProcess;
                    string path = (string)process.args[0];
                    GolemSelection _golemSel = (GolemSelection)process.args[1];

                    ContentManager.Instance.LoadContentAsync(path, (string url, byte[] bytes) =>
                    {
                        if (bytes == null)
                        {
                            IncrementCurrentItemNumber();
                            ContentManager.Instance.FinishBufferedProcess();
                            return;
                        }
                        Hashtable json = (Hashtable)JSON.Parse(System.Text.Encoding.UTF8.GetString(bytes));

                        if (selection == selectionVersion)
                        {
                            // CreateGolemItem can queue knight and relic loads of its own, and
                            // each of those counts itself when it finishes.
                            CreateGolemItem(json, _golemSel, wasQRImported);
                        }
                        if (LoadedGolems.ContainsKey(url) == false)
                        {
                            LoadedGolems.Add(url, json);
                        }

                        IncrementCurrentItemNumber();
                        ContentManager.Instance.FinishBufferedProcess();
                    }, null, true);

                }, new object[] { id, gSel });
            }
            else
            {
                CreateGolemItem(LoadedGolems[id], gSel, wasQRImported);
                IncrementCurrentItemNumber();
            }
        }

        // Resets the scroll view now; the contents grid's onReposition resets it again once loaded
        // rows lay out.
        armyContentsListScrollView.ResetPosition();
    }

    /// <summary>
    /// Drops the right-hand contents and invalidates pending loads by incrementing the version,
    /// even when nothing was selected.
    /// </summary>
    private void DeselectArmy()
    {
        ++selectionVersion;
        if (selectedArmy != null)
        {
            selectedArmy.SetOff();
            selectedArmy = null;
        }

        rightSection.SetActive(false);

        armyContentsItemsPool.PoolAllActive();

        CurrentGolems.Clear();
        CurrentAncients.Clear();
    }

    /// <summary>
    /// Returns to the left list and rebuilds it; LoadArmies also deselects the current army.
    /// </summary>
    public void OnBackToArmyListPressed()
    {
        rightSection.SetActive(false);
        leftSection.SetActive(true);

		Clear();
		LoadArmies();
    }

    /// <summary>
    /// Tells the lobby this player stepped back to position choice, using the primary account's id
    /// and name and the position module's selected index; positionModule must already be set by
    /// SetData.
    /// </summary>
    public void OnBackToPositionPressed()
    {
        Account primaryAccount = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();

        LazySingletonBehavior<UIManager>.Instance.DeployMessage(new PlayerPositionMessage(primaryAccount.ID, Network.player.guid, primaryAccount.Username, positionModule.SelectedPositionIndex, PlayerPositionMessage.State.BACK));
    }

    /// <summary>
    /// Sums TotalBuildPoints over the loaded figures: each golem, its knights, its carried relic,
    /// then each ancient one. Example: golem 40 with knights 10 and 12, relic 5, ancient 30 gives
    /// 97. Figures with no data file add nothing.
    /// </summary>
    private int CalculateArmyPointValue()
    {
        int bp = 0;

        for (int i = 0; i < CurrentGolems.Count; i++)
        {
            Golem golem = CurrentGolems[i];

            bp += golem.TotalBuildPoints;

            for (int j = 0; j < golem.KnightCount; j++)
            {
                bp += golem.GetKnight(j).TotalBuildPoints;
            }

            if (golem.CarriedRelic != null)
            {
                bp += golem.CarriedRelic.TotalBuildPoints;
            }
        }
        //now its ancient ones time
        for (int i = 0; i < CurrentAncients.Count; i++)
        {
            AncientOne ancientOne = CurrentAncients[i];

            bp += ancientOne.TotalBuildPoints;
        }
        return bp;
    }

    private void HandleArmyPointValue()
    {
        int bp = CalculateArmyPointValue();

        if (bp < makeupRule.minBuildPoints || bp > makeupRule.maxBuildPoints)
        {
            armyNameLabel.color = Constants.RED_COLOR;
        }
        else
        {
            armyNameLabel.color = Color.white;
        }
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
    }

    /// <summary>
    /// Keeps every scroll panel at the module's depth on render update messages, and on a memory
    /// warning runs ClearPooled on both pools before passing the message to the base class.
    /// </summary>
    public override void HandleMessage(UIMessage coreMessage)
    {
        if (scrollPanels != null)
        {
            UIRenderUpdateMessage classedMessage = coreMessage as UIRenderUpdateMessage;
            if (classedMessage != null)
            {
                for (int i = 0; i < scrollPanels.Length; i++)
                {
                    scrollPanels[i].depth = classedMessage.GetModuleDepth();
                }
            }
        }
        if (coreMessage is MemoryWarningMessage)
        {
            armyContentsItemsPool.ClearPooled();
            armyListItemsPool.ClearPooled();
        }
        base.HandleMessage(coreMessage);
    }

    /// <summary>
    /// Runs when the module returns to its pool: unsubscribes from SKU reloads, returns contents
    /// rows, and drops army references and JSON caches so the next use loads them again.
    /// </summary>
    protected override void OnPooled()
    {
        IAP.Instance.GolemSKUDataReloaded -= ReloadSKUData;
        armyContentsItemsPool.PoolAllActive();

        armyReferences.Clear();
        LoadedGolems.Clear();
        LoadedKnights.Clear();
        LoadedRelics.Clear();
        LoadedAncients.Clear();

        base.OnPooled();
    }

    private void RefreshWidgetRecursive(GameObject current, bool enable)
    {
        current.SetActive(enable);

        Transform golemT = current.transform;

        for (int i = 0; i < golemT.childCount; ++i)
        {
            RefreshWidgetRecursive(golemT.GetChild(i).gameObject, enable);
        }
    }

    #region Army List Item Callbacks

    /// <summary>
    /// Builds a golem from JSON, adds it to CurrentGolems with a contents row, then attaches its
    /// knights and relic. Knights and relics that need loading are added to the golem after the row
    /// already holds it. Only a missing data file flags the row; a failed or filtered load leaves
    /// no flag.
    /// </summary>
    private void CreateGolemItem(Hashtable json, GolemSelection golemSel, bool wasQRImported)
    {
        Golem golem = new Golem();
        golem.FromJSON(json, environment);
        CurrentGolems.Add(golem);

        ArmySelectionArmyItemWidgetV7 com = armyContentsItemsPool.GetOrCreateComponent();
        // The row shares the module's inventory dictionary, which GetSKUAndInventoryData clears
        // and refills in place.
        com.playerInventory = playerInventoryInfo;
        com.transform.parent = armyContentsListRoot.transform;
        com.transform.localPosition = Vector3.zero;
        com.transform.localScale = Vector3.one;

        com.SetData(null, golem, wasQRImported);

        com.gameObject.SetActive(false);
        com.gameObject.SetActive(true);

        armyContentsGrid.repositionNow = true;

        if (golemSel.assignedKnights != null)
        {
            for (int i = 0; i < golemSel.assignedKnights.Length; i++)
            {

                bool result = CreateKnight(golemSel.assignedKnights[i], golem);

                if (result == false)
                {
                    com.SetIsKnightMissing(true);
                }
            }
        }

        if (!string.IsNullOrEmpty(golemSel.assignedRelic))
        {
            bool result = CreateRelic(golemSel.assignedRelic, golem);

            if (result == false)
            {
                com.SetIsRelicMissing(true);
            }
        }
    }

    private void CreateGolemItem(Golem golem, bool wasQRImported)
    {
        CurrentGolems.Add(golem);

        ArmySelectionArmyItemWidgetV7 com = armyContentsItemsPool.GetOrCreateComponent();
        com.playerInventory = playerInventoryInfo;
        com.transform.parent = armyContentsListRoot.transform;
        com.transform.localPosition = Vector3.zero;
        com.transform.localScale = Vector3.one;

        com.SetData(null, golem, wasQRImported);

        com.gameObject.SetActive(false);
        com.gameObject.SetActive(true);

        armyContentsGrid.repositionNow = true;
    }

    /// <summary>
    /// Shows a placeholder only; nothing is added to CurrentGolems, so CheckValidArmy and OnSave do
    /// not see this golem.
    /// </summary>
    private void CreateMissingGolemItem()
    {
        ArmySelectionArmyItemWidgetV7 com = armyContentsItemsPool.GetOrCreateComponent();
        com.transform.parent = armyContentsListRoot.transform;
        com.transform.localPosition = Vector3.zero;
        com.transform.localScale = Vector3.one;

        com.SetMissingGolemData(null);

        com.gameObject.SetActive(false);
        com.gameObject.SetActive(true);

        armyContentsGrid.repositionNow = true;
    }

    /// <summary>
    /// Attaches one knight to golem. It returns false only when the knight has no data file, after
    /// counting it and setting isMissing. Otherwise it returns true and builds from cache at once
    /// or queues a load, counting the knight in either branch.
    /// </summary>
    private bool CreateKnight(string id, Golem golem = null)
    {
        string dataId = ContentManager.Instance.GetJSONDataFileByName(id);
        if (string.IsNullOrEmpty(dataId))
        {
            isMissing = true;
            IncrementCurrentItemNumber();
            return false;
        }
        Knight knight = null;
        if (LoadedKnights.ContainsKey(dataId) == false)
        {
            ContentManager.Instance.AddBufferedProcess(() =>
            {
                ContentManager.BufferedProcess process = ContentManager.Instance.CurrentBufferedProcess;
                string path = (string)process.args[0];
                Golem _golem = (Golem)process.args[1];

                ContentManager.Instance.LoadContentAsync(path, (string url, byte[] bytes) =>
                {
                    if (bytes == null)
                    {
                        IncrementCurrentItemNumber();
                        ContentManager.Instance.FinishBufferedProcess();
                        return;
                    }
                    Hashtable json = (Hashtable)JSON.Parse(System.Text.Encoding.UTF8.GetString(bytes));

                    // Content that names a developmentState is kept only if that state's bit is
                    // set in DebugModule.activeDevelopmentStates. Example: state 4 against mask 3
                    // gives 4 & 3 = 0, so the knight is skipped but still counted. Enum.Parse
                    // throws for a name that DevelopmentState lacks.
                    if (json.ContainsKey("developmentState"))
                    {
                        DevelopmentState state = (DevelopmentState)Enum.Parse(typeof(DevelopmentState), (string)json["developmentState"]);
                        if ((DebugModule.activeDevelopmentStates & (int)state) == 0)
                        {
                            IncrementCurrentItemNumber();
                            ContentManager.Instance.FinishBufferedProcess();
                            return;
                        }
                    }

                    knight = new Knight(null);
                    knight.FromJSON(json, environment);

                    if (LoadedKnights.ContainsKey(url) == false)
                    {
                        LoadedKnights.Add(url, json);
                    }

                    if (_golem != null)
                    {
                        _golem.AddKnight(knight);
                    }

                    IncrementCurrentItemNumber();
                    ContentManager.Instance.FinishBufferedProcess();
                }, null, true);

            }, new object[] { dataId, golem });
        }
        else
        {
            knight = new Knight(null);
            knight.FromJSON(LoadedKnights[dataId], environment);

            if (golem != null)
            {
                golem.AddKnight(knight);
            }

            IncrementCurrentItemNumber();
        }

        return true;
    }

    /// <summary>
    /// Attaches one relic to golem by the same steps as CreateKnight: false only for a missing data
    /// file, otherwise a cached build or a queued load, with the relic counted in each branch.
    /// </summary>
    private bool CreateRelic(string id, Golem golem = null)
    {
        string dataId = ContentManager.Instance.GetJSONDataFileByName(id);

        Relic relic = null;

        if (string.IsNullOrEmpty(dataId))
        {
            isMissing = true;
            IncrementCurrentItemNumber();
            return false;
        }

        if (LoadedRelics.ContainsKey(dataId) == false)
        {
            ContentManager.Instance.AddBufferedProcess(() =>
            {
                ContentManager.BufferedProcess process = ContentManager.Instance.CurrentBufferedProcess;
                string path = (string)process.args[0];
                Golem _golem = (Golem)process.args[1];

                ContentManager.Instance.LoadContentAsync(path, (string url, byte[] bytes) =>
                {
                    if (bytes == null)
                    {
                        IncrementCurrentItemNumber();
                        ContentManager.Instance.FinishBufferedProcess();
                        return;
                    }
                    Hashtable json = (Hashtable)JSON.Parse(System.Text.Encoding.UTF8.GetString(bytes));

                    if (json.ContainsKey("developmentState"))
                    {
                        DevelopmentState state = (DevelopmentState)Enum.Parse(typeof(DevelopmentState), (string)json["developmentState"]);
                        if ((DebugModule.activeDevelopmentStates & (int)state) == 0)
                        {
                            IncrementCurrentItemNumber();
                            ContentManager.Instance.FinishBufferedProcess();
                            return;
                        }
                    }

                    relic = new Relic(null);
                    relic.FromJSON(json, environment);

                    if (LoadedRelics.ContainsKey(url) == false)
                    {
                        LoadedRelics.Add(url, json);
                    }

                    if (_golem != null)
                    {
                        _golem.AddRelic(relic);
                    }

                    IncrementCurrentItemNumber();
                    ContentManager.Instance.FinishBufferedProcess();
                }, null, true);

            }, new object[] { dataId, golem });
        }
        else
        {
            relic = new Relic(null);
            relic.FromJSON(LoadedRelics[dataId], environment);

            if (golem != null)
            {
                golem.AddRelic(relic);
            }

            IncrementCurrentItemNumber();

        }

        return true;

    }

    /// <summary>
    /// Builds an ancient one from JSON, adds it to CurrentAncients, and gives it a contents row
    /// that shares the inventory dictionary.
    /// </summary>
    private void CreateAncientItem(Hashtable json, bool wasQRImported)
    {
        AncientOne ancient = new AncientOne();
        ancient.FromJSON(json, environment);
        CurrentAncients.Add(ancient);

        ArmySelectionArmyItemWidgetV7 com = armyContentsItemsPool.GetOrCreateComponent();
        com.playerInventory = playerInventoryInfo;
        com.transform.parent = armyContentsListRoot.transform;
        com.transform.localPosition = Vector3.zero;
        com.transform.localScale = Vector3.one;

        com.SetData(null, ancient, wasQRImported);

        com.gameObject.SetActive(false);
        com.gameObject.SetActive(true);

        armyContentsGrid.repositionNow = true;
    }

    private void CreateAncientItem(AncientOne ancient, bool wasQRImported)
    {
        CurrentAncients.Add(ancient);

        ArmySelectionArmyItemWidgetV7 com = armyContentsItemsPool.GetOrCreateComponent();
        com.playerInventory = playerInventoryInfo;
        com.transform.parent = armyContentsListRoot.transform;
        com.transform.localPosition = Vector3.zero;
        com.transform.localScale = Vector3.one;

        com.SetData(null, ancient, wasQRImported);

        com.gameObject.SetActive(false);
        com.gameObject.SetActive(true);

        armyContentsGrid.repositionNow = true;
    }

    private void CreateMissingAncientItem()
    {
        ArmySelectionArmyItemWidgetV7 com = armyContentsItemsPool.GetOrCreateComponent();
        com.transform.parent = armyContentsListRoot.transform;
        com.transform.localPosition = Vector3.zero;
        com.transform.localScale = Vector3.one;

        com.SetMissingAncientData(null);

        com.gameObject.SetActive(false);
        com.gameObject.SetActive(true);

        armyContentsGrid.repositionNow = true;
    }

    /// <summary>
    /// Acts only with a selected row, a callback, and every item tallied. A valid army is confirmed
    /// offline only when the row's ArmyIsValid holds. Online it is confirmed when ArmyIsValid holds
    /// or nothing is left to buy, and otherwise the purchase popup opens. An invalid army gets a
    /// popup with the first reason CheckValidArmy found.
    /// </summary>
    public void OnSelectArmyClicked()
    {
        if (selectedArmy != null && armySelectedCallback != null && currentItemNum == itemCount)
        {
            string errorReason = CheckValidArmy();

            if (string.IsNullOrEmpty(errorReason))
            {
                if (!IAP.Instance.InternetAvailable)
                {
                    if (selectedArmy.ArmyIsValid)
                    {
                        selectArmyButtonLabel.text = Strings.T("SELECTED");
                        selectButtonHighlight.SetActive(true);

                        armySelectedCallback((selectedArmy.data as ArmyReference).Makeup);
                        confirmedArmy = selectedArmy;
                    }
                    else
                    {
                        Popup popup = Popup.CreateMe(Strings.T("Army Selection"), Strings.T("Army contains unpurchased items"), null, null, Popup.PopupSize.Small);
                        popup.SetIsFullscreen(false);

                        AddChild(popup);
                    }
                }
                else
                {
                    // Also fills allUnpurchasedSKUs and totalEPCost, which the purchase popup and
                    // ConfirmClicked use next.
                    int totalCost = GetCostOfAllUnpurchasedItems();

                    if (selectedArmy.ArmyIsValid || totalCost == 0)
                    {
                        selectArmyButtonLabel.text = Strings.T("SELECTED");
                        selectButtonHighlight.SetActive(true);

                        armySelectedCallback((selectedArmy.data as ArmyReference).Makeup);
                        confirmedArmy = selectedArmy;
                    }
                    else
                    {
                        ShowUnpurchasedPopup(totalCost);
                    }
                }
            }
            else
            {
                Popup popup = Popup.CreateMe(Strings.T("Army Selection"), Strings.T("Army is invalid.") + "\n" + errorReason, null, null, Popup.PopupSize.Small);
                popup.SetIsFullscreen(false);

                AddChild(popup);
            }
        }
    }

	private bool ArmyContainsUnclaimedGolems(ArmyReference aRef)
	{
		ArmyMakeup armyMakeup = aRef.Makeup;

		for(int i = 0; i < armyMakeup.selectedGolems.Length; ++i)
		{
			if (!workingAccount.HasClaimedGolem(armyMakeup.selectedGolems[i].golemId))
			{
				return true;
			}
		}

		return false;
	}
	#endregion

	#region Army Button Callbacks

	/// <summary>
	/// Click handler for list rows: UIButton.current names the pressed button, and a press without
	/// a button or without a list widget on it is ignored.
	/// </summary>
	public void OnArmyPress()
    {
        UIButton button = UIButton.current;

        if (button == null)
        {
            return;
        }

        ArmyBuilderListItemWidgetV7 widget = button.gameObject.GetComponent<ArmyBuilderListItemWidgetV7>();

        if (widget == null)
        {
            return;
        }

        SelectArmy(widget);
    }
    #endregion

    #region Army Contents List Item Callbacks

    /// <summary>
    /// Called once per finished item. When the last one arrives and the stored point value is not
    /// -926 but differs from the loaded sum, it offers to resave; with missing figures a second
    /// confirmation comes first. Example: stored 95 against loaded 97 opens the prompt. The select
    /// button is shown either way.
    /// </summary>
    private void IncrementCurrentItemNumber()
    {
        currentItemNum++;

        if (currentItemNum == itemCount)
        {
            ArmyMakeup armyMakeup = SelectedMakeup;

            if (armyMakeup.buildPointValue != -926 && armyMakeup.buildPointValue != CalculateArmyPointValue())
            {
                Popup popup = Popup.CreateMe(Strings.T("Army Selection"), Strings.T("The army point value for this army has changed. Recalculate now by saving?"),
                    () =>
                    {
                        if (isMissing)
                        {
                            Popup missingPopup = Popup.CreateMe(Strings.T("Army Selection"), Strings.T("Warning! Missing Golems, Knights, Relics, or Ancient Ones will be removed by saving! Confirm save?"),
                            () =>
                            {
                                OnSave();
                            },
                            () =>
                            {
                                //Do nothing!
                            });
                            missingPopup.SetIsFullscreen(false);
                            AddChild(missingPopup);
                        }
                        else
                        {
                            OnSave();
                        }
                    },
                    () =>
                    {
                        //Do nothing
                    });
                popup.SetIsFullscreen(false);
                AddChild(popup);
            }

            selectArmyButton.gameObject.SetActive(true);
        }
    }

    #endregion

    /// <summary>
    /// Rewrites the selected army's makeup from the loaded figures, recomputes its point value,
    /// saves it through the account and refreshes its row. Armies the account may not alter are
    /// left as they are, with no popup.
    /// </summary>
    private void OnSave()
    {
        if (selectedArmy == null)
        {
            return;
        }

        ArmyReference aRef = (ArmyReference)selectedArmy.data;

        if (workingAccount != null && !workingAccount.CanAlterArmy(aRef))
        {
            return;
        }

        ArmyMakeup armyMakeup = aRef.Makeup;
        // Arrays are sized from the loaded lists, so figures that had no data file are dropped
        // from the saved makeup.
        armyMakeup.selectedGolems = new GolemSelection[CurrentGolems.Count];
        armyMakeup.selectedAncientOnes = new string[CurrentAncients.Count];

        int knightCount = 0;
        int relicCount = 0;
        for (int i = 0; i < CurrentGolems.Count; i++)
        {
            for (int j = 0; j < CurrentGolems[i].KnightCount; j++)
            {
                knightCount++;
            }

            if (CurrentGolems[i].CarriedRelic != null)
            {
                ++relicCount;
            }
        }

        // One version entry per figure, in order golem, its knights, its relic, then ancient ones.
        // Example: golem A with one knight, golem B with two knights and a relic, and one ancient
        // give 7 entries: A, K, B, K, K, R, ancient.
        armyMakeup.selectedVersionNumbers = new ArmyVersionNumbers[CurrentGolems.Count + knightCount + relicCount + CurrentAncients.Count];
        int versionIndex = 0;

        for (int i = 0; i < CurrentGolems.Count; i++)
        {
            Golem golem = CurrentGolems[i];

            armyMakeup.selectedVersionNumbers[versionIndex++] = new ArmyVersionNumbers
            {
                dataId = golem.FigureNumber,
                versionNumber = ContentManager.Instance.GetJSONDataVersionNumberByName(golem.FigureNumber),
                hash = ContentManager.Instance.GetJSONDataHashByName(golem.FigureNumber)
            };

            string[] assignedKnights = new string[golem.KnightCount];

            for (int j = 0; j < golem.KnightCount; j++)
            {

                assignedKnights[j] = golem.GetKnight(j).FigureNumber;

                armyMakeup.selectedVersionNumbers[versionIndex++] = new ArmyVersionNumbers
                {
                    dataId = assignedKnights[j],
                    versionNumber = ContentManager.Instance.GetJSONDataVersionNumberByName(assignedKnights[j]),
                    hash = ContentManager.Instance.GetJSONDataHashByName(assignedKnights[j])
                };
            }

            string assignedRelic = string.Empty;

            if (golem.CarriedRelic != null)
            {
                assignedRelic = golem.CarriedRelic.FigureNumber;

                armyMakeup.selectedVersionNumbers[versionIndex++] = new ArmyVersionNumbers
                {
                    dataId = assignedRelic,
                    versionNumber = ContentManager.Instance.GetJSONDataVersionNumberByName(assignedRelic),
                    hash = ContentManager.Instance.GetJSONDataHashByName(assignedRelic)
                };
            }

            // armyOrderIdx follows load order, and assignedRelic stays an empty string when the
            // golem carries none.
            armyMakeup.selectedGolems[i] = new GolemSelection { golemId = golem.FigureNumber, armyOrderIdx = i, assignedKnights = assignedKnights, assignedRelic = assignedRelic };
        }

        for (int i = 0; i < CurrentAncients.Count; i++)
        {
            AncientOne ancient = CurrentAncients[i];

            armyMakeup.selectedAncientOnes[i] = ancient.FigureNumber;
            armyMakeup.selectedVersionNumbers[versionIndex++] = new ArmyVersionNumbers
            {
                dataId = ancient.FigureNumber,
                versionNumber = ContentManager.Instance.GetJSONDataVersionNumberByName(ancient.FigureNumber),
                hash = ContentManager.Instance.GetJSONDataHashByName(ancient.FigureNumber)
            };
        }

        armyMakeup.buildPointValue = CalculateArmyPointValue();

        aRef.Makeup = armyMakeup;

        if (workingAccount != null)
        {
            workingAccount.SaveArmy(aRef);
        }
        WriteDataForListWidget(selectedArmy, aRef);

        Popup boxyPopup = Popup.CreateMe(Strings.T("Army Selection"), Strings.T("Army saved!"), null, null, Popup.PopupSize.Small);
        boxyPopup.SetIsFullscreen(false);
        AddChild(boxyPopup);

        // selectedArmy is still the selected row, so SelectArmy only re-highlights it and the
        // contents are not rebuilt.
        selectedArmy.SetNumber(armyMakeup.buildPointValue.ToString());
        SelectArmy(selectedArmy);
	}

    /// <summary>
    /// Writes the row's name and point value; alertStr is empty, so the name appears as saved, and
    /// a stored value of -926 is shown as "?".
    /// </summary>
    private void WriteDataForListWidget(ArmyBuilderListItemWidgetV7 com, ArmyReference armyReference)
    {
        string alertStr = string.Empty;

        string pLeft = armyReference.Makeup.buildPointValue == -926 ? "?" : armyReference.Makeup.buildPointValue.ToString();
        com.SetData(alertStr + armyReference.Makeup.uiRep.name, pLeft, armyReference, true);
    }

    /// <summary>
    /// Returns the first failing reason in this order, or an empty string when the army passes: no
    /// golems, missing figures, a golem with no knight, stale point value, point value outside the
    /// rule. The range is inclusive: with min 100 and max 150, 150 passes and 151 fails. A stored
    /// -926 skips both point checks.
    /// </summary>
    private string CheckValidArmy()
    {
        if (CurrentGolems.Count <= 0)
        {
            return Strings.T("Army has no Golems.");
        }
        if (isMissing)
        {
            return Strings.T("Army has missing Golems, Knights, Relics, or Ancient Ones.");
        }

        for (int i = 0; i < CurrentGolems.Count; i++)
        {
            if (CurrentGolems[i].KnightCount == 0)
            {
                return Strings.T("A Golem has no Knight in the Army. Golems must have a Knight.");
            }
        }

        if (SelectedMakeup.buildPointValue != -926)
        {
            if (SelectedMakeup.buildPointValue != CalculateArmyPointValue())
            {
                return Strings.T("Army Point Value needs to be recalculated.");
            }
        }

        if (SelectedMakeup.buildPointValue != -926)
        {
            if (SelectedMakeup.buildPointValue < makeupRule.minBuildPoints || SelectedMakeup.buildPointValue > makeupRule.maxBuildPoints)
            {
                return Strings.T("Army Point Value is out of range for the scenario.");
            }
        }
        return string.Empty;
    }

    #region Purchase Methods

    /// <summary>
    /// Rebuilds the inventory and SKU maps from IAP's cached SKUs; workingAccount must be set. Each
    /// item id may appear under only one SKU, since Dictionary.Add throws on a repeated key.
    /// </summary>
    private void GetSKUAndInventoryData()
    {
        // Get available skus from our cached IAP info
        List<SKU> availableSKUs = IAP.Instance.GetAvailableSKUs();

        if (playerInventoryInfo == null)
        {
            playerInventoryInfo = new Dictionary<string, bool>();
        }
        else
        {
            playerInventoryInfo.Clear();
        }

        if (contentSKUInfo == null)
        {
            contentSKUInfo = new Dictionary<string, SKU>();
        }
        else
        {
            contentSKUInfo.Clear();
        }

        if (iapSKUInfo == null)
        {
            iapSKUInfo = new List<SKU>();
        }
        else
        {
            iapSKUInfo.Clear();
        }

        // Create our inventory on the fly
        foreach (SKU item in availableSKUs)
        {
            // Get all items from this product, check if the player owns it
            if (item.Type == SKU.GolemSKUType.PlayerContent || item.Type == SKU.GolemSKUType.AncientOne)
            {
                List<string> allItems = item.GetItemUnlocks();

                foreach (string itemID in allItems)
                {
                    bool playerOwnsThis = workingAccount.OwnsItem(itemID);

                    playerInventoryInfo.Add(itemID, playerOwnsThis);
                    contentSKUInfo.Add(itemID, item);
                    Debug.Log("GetSKUAndInventoryData - adding to inventory: " + itemID);
                }
            }

            // Get all IAP items
            if (item.Type == SKU.GolemSKUType.AppStorePurchase)
            {
                iapSKUInfo.Add(item);
            }
        }
    }

    /// <summary>
    /// Returns true at the first knight or ancient one listed in the inventory as unowned; imported
    /// armies return false. Every golem's assignedKnights must be non-null, because foreach over
    /// null throws.
    /// </summary>
    private bool ArmyContainsUnpurchasedItems(ArmyReference aRef)
    {
        if (aRef.Owner != null && aRef.Owner.IsImport)
        {
            return false;
        }

        ArmyMakeup aMakeup = aRef.Makeup;

        foreach (GolemSelection gSel in aMakeup.selectedGolems)
        {
            foreach (string kId in gSel.assignedKnights)
            {
                if (playerInventoryInfo.ContainsKey(kId))
                {
                    if (playerInventoryInfo[kId] == false) return true;
                }
            }
        }
        foreach (string aId in aMakeup.selectedAncientOnes)
        {
            if (playerInventoryInfo.ContainsKey(aId))
            {
                if (playerInventoryInfo[aId] == false) return true;
            }

        }

        return false;
    }

    /// <summary>
    /// Opens the purchase confirmation for the selected army unless one is already open, storing
    /// the talon cost for ConfirmBuy; emissary accounts are also offered the EP price and see their
    /// EP balance.
    /// </summary>
    private void ShowUnpurchasedPopup(int totalCost)
    {
        if (purchaseInProcess)
        {
            return;
        }

        purchaseInProcess = true;

        totalPurchaseCost = totalCost;

        PurchaseScenarioConfirmPopup popup = PurchaseScenarioConfirmPopup.CreateMe(() =>
        {
            ConfirmBuy();
        },
        () =>
        {
            CancelBuy();
        },
        () =>
        {
            ConfirmEPBuy();
        });

        string message = Strings.T("This army has units you don't yet own. You must purchase the Knights and/or Ancient Ones to field it. Spend {0}T to complete your army?", totalCost);

        if (workingAccount.IsEmissaryAccount)
        {
            message = Strings.T("This army has units you don't yet own. You must purchase the Knights and/or Ancient Ones to field it. Spend {0}EP or {1}T to complete your army?", totalEPCost, totalCost);
            popup.SetEmissaryMode();
        }

        string walletEPBalance = string.Empty;
        if (workingAccount.IsEmissaryAccount)
        {
            walletEPBalance = workingAccount.EPWalletBalance.ToString();
        }
        
        // Get player's Vault Cache balance and Emissary Charms if Emissary account
        popup.SetMessageText(message, workingAccount.VCWalletBalance.ToString(), workingAccount.Username, walletEPBalance);

        LazySingletonBehavior<UIManager>.Instance.Root.AddChild(popup);
    }

    // Called from Purchase popup
    private void ConfirmBuy()
    {
        // Charges the talon total stored when the popup opened.
        OnBuyItem(totalPurchaseCost);
    }

    /// <summary>
    /// Charges the EP total that the latest GetCostOfAllUnpurchasedItems computed.
    /// </summary>
    private void ConfirmEPBuy()
    {
        OnBuyItemWithEP(totalEPCost);
    }

    private void CancelBuy()
    {
        Debug.Log("purchase cancelled");
        purchaseInProcess = false;
    }

    // Called from Purchase button
    private void OnBuyItem(int totalCost)
    {
        if (!IAP.Instance.InternetAvailable)
        {
            LazySingletonBehavior<UIManager>.Instance.Root.AddChild(Popup.CreateMe(Strings.T("No connectivity"), Strings.T("You need an internet connection to make purchases.", 12), null, null, Popup.PopupSize.Small));
            purchaseInProcess = false;
            return;
        }

        // Show buy more screen if not enough
        int currentBalance = workingAccount.VCWalletBalance;
        // Buys at once when the talon balance covers the cost; otherwise offers more talons.
        // Example: balance 300 against cost 350 opens the insufficient-funds popup, and the flag
        // stays set until that chain ends.
        if (currentBalance >= totalCost)
        {
            ConfirmClicked(false);
        }
        else
        {
            InsufficientFundsPopup popup = InsufficientFundsPopup.CreateMe(() =>
            {
                BuyMoreYes();
            },
            () =>
            {
                BuyMoreNotNow();
            });
            popup.SetBalanceInfo(currentBalance.ToString());

            LazySingletonBehavior<UIManager>.Instance.Root.AddChild(popup);
        }

    }

    /// <summary>
    /// Same checks as OnBuyItem against the emissary-point wallet, passing true to ConfirmClicked
    /// so the purchase is charged in EP.
    /// </summary>
    private void OnBuyItemWithEP(int totalCost)
    {
        if (!IAP.Instance.InternetAvailable)
        {
            LazySingletonBehavior<UIManager>.Instance.Root.AddChild(Popup.CreateMe(Strings.T("No connectivity"), Strings.T("You need an internet connection to make purchases."), 12, null, null, Popup.PopupSize.Small));
            purchaseInProcess = false;
            return;
        }

        int emissaryAcctWalletBalance = workingAccount.EPWalletBalance;
        if (emissaryAcctWalletBalance >= totalCost)
        {
            ConfirmClicked(true);
        }
        else
        {
            InsufficientFundsPopup popup = InsufficientFundsPopup.CreateMe(() =>
            {
                BuyMoreYes();
            },
            () =>
            {
                BuyMoreNotNow();
            });
            popup.SetBalanceInfo(emissaryAcctWalletBalance.ToString());

            LazySingletonBehavior<UIManager>.Instance.Root.AddChild(popup);
        }
    }

    // Do purchase transaction
    private void ConfirmClicked(bool useEP)
    {
        pleaseWait.SetActive(true);
        purchaseInProcess = true;

        // A single SKU goes through the single-item overload and several through the list
        // overload; either way PurchaseComplete receives the result.
        if (allUnpurchasedSKUs.Count == 1)
        {
            IAP.Instance.PurchaseSKU(workingAccount, allUnpurchasedSKUs[0], useEP, PurchaseComplete);
        }
        else if (allUnpurchasedSKUs.Count > 1)
        {
            IAP.Instance.PurchaseSKU(workingAccount, allUnpurchasedSKUs, useEP, PurchaseComplete);
        }

    }

    /// <summary>
    /// Hides the wait indicator; on success it refreshes the contents rows' status icons and passes
    /// the makeup to the callback, and on failure it shows a popup. The purchase flag is cleared in
    /// both cases.
    /// </summary>
    private void PurchaseComplete(bool success, string msg)
    {
        pleaseWait.SetActive(false);

        if (success)
        {
            RefreshSelectedArmyPurchaseStatus();
            armySelectedCallback((selectedArmy.data as ArmyReference).Makeup);
        }
        else
        {
            PurchaseFailure();
        }

        purchaseInProcess = false;
    }

    private void PurchaseFailure()
    {
        Popup popup = Popup.CreateMe(Strings.T("Purchase failed"), Strings.T("Sorry, there was a problem trying to purchase this item. Please try again."), null, null, Popup.PopupSize.Small);
        popup.SetIsFullscreen(false);
        AddChild(popup);
        purchaseInProcess = false;
    }

    private void PurchaseSuccess()
    {
        purchaseInProcess = false;
    }

    private void BuyMoreNotNow()
    {
        //purchase not successful, nothing more happens
        purchaseInProcess = false;
    }

    private void BuyMoreYes()
    {
        ShowBankPopup();
    }

    /// <summary>
    /// Opens the talon bank with the store SKUs unless there is no connection or store purchases
    /// are unavailable, in which case a popup explains and the purchase flag is cleared.
    /// </summary>
    public void ShowBankPopup()
    {
        if (!IAP.Instance.InternetAvailable)
        {
            LazySingletonBehavior<UIManager>.Instance.Root.AddChild(Popup.CreateMe(Strings.T("No connectivity"), Strings.T("You need an internet connection to make purchases."), null, null, Popup.PopupSize.Small));
            purchaseInProcess = false;
            return;
        }
        else if (!IAP.Instance.CanPurchaseFromAppStore)
        {
            LazySingletonBehavior<UIManager>.Instance.Root.AddChild(Popup.CreateMe(Strings.T("Can't make purchases."), Strings.T("Unable to make purchases at this time. Please try again later."), null, null, Popup.PopupSize.Small));
            purchaseInProcess = false;
            return;
        }

        TalonBankPopup popup = TalonBankPopup.CreateMe(() =>
        {
            CloseBank();
        },
        () =>
        {
            BuyIAP1();
        },
        () =>
        {
            BuyIAP2();
        },
        () =>
        {
            BuyIAP3();
        });

        popup.SetPurchaseInfo(iapSKUInfo);
        LazySingletonBehavior<UIManager>.Instance.Root.AddChild(popup);
    }

    private void CloseBank()
    {
        purchaseInProcess = false;
    }

    private void BuyIAP1()
    {
        purchaseInProcess = false;
    }

    private void BuyIAP2()
    {
        purchaseInProcess = false;
    }

    private void BuyIAP3()
    {
        purchaseInProcess = false;
    }

    #endregion


    /// <summary>
    /// Toggles the clip chooser between shown and hidden.
    /// </summary>
    public void ShowBannerClipPopup()
    {
        bannerClipPopup.SetActive(!bannerClipPopup.activeSelf);
    }

    public void HideBannerClipPopup()
    {
        bannerClipPopup.SetActive(false);
    }

    /// <summary>
    /// Asks positionModule who holds the clip: -1 means it is free and is applied at once; any
    /// other value is that player's index, shown one-based in the confirmation, so index 2 reads as
    /// PLAYER 3.
    /// </summary>
    public void TrySetBannerClip(BannerClip number)
    {
        bannerClipPopup.SetActive(false);

        bannerClipInUse = positionModule.IsBannerClipUsed(number);

        // if taken, confirm you want to use this one
        if (bannerClipInUse != -1)
        {
            bannerClipNumberToClaim = number;
            BannerClipSelectPopupV7 popup = BannerClipSelectPopupV7.CreateMe(() => ConfirmClaimClipNumber(), () => CancelClaimClipNumber());
            popup.SetPopupInfo(true, number, Strings.T("PLAYER IS ALREADY USING THIS CLIP"), Strings.T("PLAYER {0} is using this banner clip. Would you like to use it instead? PLAYER {0} will have to reassign banner clip.", (bannerClipInUse + 1).ToString()));
            AddChild(popup);
        }
        else
        {
            SetBannerClip(number);
        }
    }

    /// <summary>
    /// Hold the requested clip and its current holder between TrySetBannerClip and the confirm
    /// callback.
    /// </summary>
    private BannerClip bannerClipNumberToClaim;
    private int bannerClipInUse;
    /// <summary>
    /// Takes the clip and broadcasts "ClipClaimed,clip,position,holder" so the other player can
    /// reassign. Example: clip 4 taken at position 0 from holder 2 sends "ClipClaimed,4,0,2".
    /// </summary>
    private void ConfirmClaimClipNumber()
    {
        SetBannerClip(bannerClipNumberToClaim);

        // Send a message to the player using that banner clip to reassign
        int playerClipNumber = (int)bannerClipNumberToClaim;
        LazySingletonBehavior<UIManager>.Instance.DeployMessage(new GenericTextMessage("ClipClaimed," + playerClipNumber + "," + (positionModule.SelectedPositionIndex).ToString() + "," + (bannerClipInUse).ToString()));
    }

    private void CancelClaimClipNumber()
    {
        // back out of intention to pick a banner clip number
    }

    /// <summary>
    /// Shows the clip icon and broadcasts the choice: clip 0 uses a blank sprite, any other number
    /// n uses sprite "BannerClip" + n, and the message is "BannerClip" + n in both cases, so clip 3
    /// sends "BannerClip3".
    /// </summary>
    public void SetBannerClip(BannerClip number)
    {
        bannerClipPopup.SetActive(false);

        int playerClipNumber = (int)number;

        // Change the banner clip number icon
        if ((int)number == 0)
        {
            bannerClipIcon.spriteName = "Box_Sprite100NoStroke"; // Blank
        }
        else
        {
            bannerClipIcon.spriteName = "BannerClip" + playerClipNumber;
        }

        LazySingletonBehavior<UIManager>.Instance.DeployMessage(new GenericTextMessage("BannerClip" + playerClipNumber));
    }

    [SerializeField] private GameObject bannerClipPopup;
    [SerializeField] private UISprite bannerClipIcon;

    /// <summary>
    /// Clip the player currently holds; SelectArmy re-applies it for armies that are not yet
    /// confirmed.
    /// </summary>
    private BannerClip currentBannerClipNumber;
    private ScenarioLobbyPositionModuleV7 positionModule;
}
