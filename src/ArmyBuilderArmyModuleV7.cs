/*
 * Drives the army builder's army screen: a left list of saved armies filtered by faction tab, and
 * a right panel that rebuilds the selected army by loading each figure's JSON through
 * ContentManager buffered processes. SetData starts the LoadSKUData coroutine, which waits for IAP
 * before filling the ownership and price tables behind the buy-all button. SelectArmy refills
 * CurrentGolems, CurrentAncients and armyItems, and counts finished loads in currentItemNum
 * against itemCount. Golem, Ancient One and banner child modules hide this module and report back
 * through its On... callbacks. SaveArmy writes the edited lists back into the ArmyReference
 * makeup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using GolemArcana;

/// <summary>
/// Army builder army module.
/// </summary>
public class ArmyBuilderArmyModuleV7 : UIModule
{
    /// <summary>
    /// Resource path that CreateMe passes to GetModuleByType to find or build this module from its
    /// prefab.
    /// </summary>
    private static readonly string prefabName = "UIPrefabs/ArmyBuilderArmyModuleV7";

    /// <summary>
    /// Returns the module instance for the prefab above. SetData has to run before any handler
    /// here, because it assigns parentModule, workingAccount and the action environment that figure
    /// loading passes to FromJSON.
    /// </summary>
    public static ArmyBuilderArmyModuleV7 CreateMe()
    {
        return GetModuleByType<ArmyBuilderArmyModuleV7>(prefabName);
    }

    //List Area Components
    [SerializeField]
    private GameObject listItemPrefab;
    /// <summary>
    /// Prefab instantiated for every row in the right-hand grid. This covers real golem and Ancient
    /// One rows, and also the placeholder rows made for figures whose data cannot be found. The
    /// left list uses listItemPrefab instead, one per army.
    /// </summary>
    [SerializeField]
    private GameObject armyBuilderArmyItemPrefab;

    [SerializeField]
    private UIPanel thisPanel;

    //Left section
    [SerializeField]
    private GameObject leftSection;

    [SerializeField]
    private UIModuleRadioButton[] l_apRadioButtons;

    [SerializeField]
    private UILabel l_headerLabel;
    [SerializeField]
    private UIPanel l_dragPanel;
    [SerializeField]
    private UIScrollView l_scrollView;
    [SerializeField]
    private UIGrid l_listGrid;
    [SerializeField]
    private UIScrollBar l_scrollBar;
    [SerializeField]
    private UIPanel l_borderPanel;

    [SerializeField]
    private UILabel l_backButtonLabel;
    [SerializeField]
    private UILabel l_newArmyButtonLabel;

    //Right section
    [SerializeField]
    private GameObject rightSection;

    [SerializeField]
    private UIInput r_armyTitleInput;
    [SerializeField]
    private UILabel r_armyFactionLabel;
    [SerializeField]
    private UISprite r_armyFactionIcon;
    [SerializeField]
    private UILabel r_addGolemButtonLabel;
    [SerializeField]
    private UISprite r_addGolemIcon;
    [SerializeField]
    private UILabel r_addAncientOneButtonLabel;
    [SerializeField]
    private UISprite r_addAncientOneIcon;

    [SerializeField]
    private UIPanel r_dragPanel;
    [SerializeField]
    private UIScrollView r_scrollView;
    [SerializeField]
    private UIGrid r_listGrid;
    [SerializeField]
    private UIScrollBar r_scrollBar;
    [SerializeField]
    private UIPanel r_borderPanel;
    [SerializeField]
    private UILabel r_armyPointValueLabel;
    [SerializeField]
    private UILabel r_armyAPLabel;
    /// <summary>
    /// Enabled by HandleArmyPointValue only while the army's build point total is above 3000,
    /// alongside the red total label.
    /// </summary>
    [SerializeField]
    private UISprite warningIcon;

    [SerializeField]
    private UILabel r_deleteButtonLabel;
    [SerializeField]
    private UILabel r_saveButtonLabel;
    [SerializeField]
    private UILabel r_deleteButtonArmyLabel;
    [SerializeField]
    private UILabel r_saveButtonArmyLabel;

    [SerializeField]
    private GameObject armyTitleButton;
    [SerializeField]
    private UILabel armyTitleButtonLabel;
    [SerializeField]
    private UILabel armyInfoAreaTitleLabel;

    [SerializeField]
    private UISprite breadCrumbArrow;

    /// <summary>
    /// Shows the banner on the right panel. SelectArmy feeds it the whole makeup, while
    /// OnBannerCreatorSaved feeds it entries 2 and 3 of the edited banner array directly.
    /// </summary>
    [SerializeField]
    private BannerBasicWidgetAnchorV7 bannerWidgetAnchor;
    //EXTERNAL MODULES
    //Parent
    private ArmyBuilderModuleV7 parentModule;
    //Child
    private ArmyBuilderGolemModuleV7 golemModule;
    private ArmyBuilderAncientModuleV7 ancientModule;
    /// <summary>
    /// Tab index that the last DoFilter run used. FilterArmies compares it with
    /// armyTabManager.activeTab to tell a tab change from a plain refresh, and restores it when the
    /// user cancels leaving a modified army. Tab 0 shows all armies; tabs 1, 2 and 3 keep only
    /// Durani, Gudanna and Mercenary armies.
    /// </summary>
    private int previousArmyFilterTab;
    private BannerCreatorModuleV7 bannerCreatorModule;

    /// <summary>
    /// Account whose armies are listed and saved. It can be null: DoFilter then lists nothing, save
    /// and delete skip the account calls, and ValidateArmyName refuses to save.
    /// </summary>
    private Account workingAccount;
    /// <summary>
    /// Row of the left list whose army is loaded on the right, or null when none is. Its data field
    /// holds the GolemArcana.ArmyReference that most methods cast and read, so code reached through
    /// the right panel expects it to be set.
    /// </summary>
    [System.NonSerialized]
    public ArmyBuilderListItemWidgetV7 selectedArmy;
    /// <summary>
    /// Banner entries being edited. SelectArmy points this and originalBannerData at the same
    /// array. OnBannerCreatorSaved can only see a difference because it replaces selectedBannerData
    /// with the creator's new array rather than changing entries in place.
    /// </summary>
    private int[] selectedBannerData;
    private int[] originalBannerData;

    /// <summary>
    /// Every army reference known to the module, whatever the active tab. DoFilter clears it and
    /// refills it from the account's saved armies, and new and duplicated armies are appended.
    /// ArmyExists and GetNameForCollision search this list, so name checks cover armies hidden by
    /// the current tab.
    /// </summary>
    private List<GolemArcana.ArmyReference> armyReferences = new List<GolemArcana.ArmyReference>();
    /// <summary>
    /// Row widgets in the left grid, one per reference that passed the current tab filter. Removing
    /// a row means destroying its GameObject and taking it out of this list together, as DoFilter,
    /// DeleteArmyItemFromList and OnPooled do.
    /// </summary>
    private List<ArmyBuilderListItemWidgetV7> armiesListItems = new List<ArmyBuilderListItemWidgetV7>();
    /// <summary>
    /// Army name as last loaded by SelectArmy or written by SaveArmy. HandleModifiedStatus marks
    /// the army modified whenever the title input differs from it. DoFilter reselects the row
    /// carrying this name after a rebuild, and ValidateArmyName lets this name through without a
    /// uniqueness check.
    /// </summary>
    private string originalArmyName = string.Empty;
    /// <summary>
    /// Module-level modified flag, kept in step with the selected row's own flag by SetIsModified.
    /// FilterArmies and the SAVE/DUPLICATE label read this one, while the abandon popups and OnSave
    /// read the row's flag.
    /// </summary>
    private bool isModified;
	/// <summary>
	/// Right-hand row most recently opened by OnEditArmyItem. OnSaveGolem clears its
	/// knightStatusChecked flag when an edit is saved.
	/// </summary>
	private ArmyBuilderArmyItemWidgetV7 editedArmyItem;
    private bool isUpdated;

    //Assistance variables
    private int itemCount;
    /// <summary>
    /// Count of figures reported so far for the army being loaded, compared against itemCount. Each
    /// path in SelectArmy and the Create methods calls IncrementCurrentItemNumber once per counted
    /// figure, whether that figure loaded, was cached or was missing. The run ends when the two
    /// numbers are equal.
    /// </summary>
    private int currentItemNum;
    /// <summary>
    /// Set when any figure's data path or file cannot be found during a selection, and reset only
    /// at the start of SelectArmy. It hides the buy-all button in SelectArmy and adds a removal
    /// warning to the resave prompt in IncrementCurrentItemNumber.
    /// </summary>
    private bool isMissing;
    private bool purchaseInProcess; //This is to track if we are going through the purchase process so that if the user spams the buy button we only start one purchase process.
    private int totalEPCost; //EP cost of items player doesn't own = total EP needed
    /// <summary>
    /// True from an accepted OnArmyPress until IncrementCurrentItemNumber counts the last figure,
    /// or until the user cancels the abandon-changes popup. While it is set, further army presses
    /// are ignored, so two selections do not load into the right grid at once.
    /// </summary>
    private bool armySelectionInProcess;

    //Action Engine
    private ActionEngine.ActionEnvironment environment;

    //Data caching
    //int: OIDCode value, GolemMetaData: contains the mesh and faction infomation for that binding in the oid
    //ie golem binding 900000717 with mesh number 710001690 and the Durani Empire faction
    private Dictionary<int, GolemArcana.GolemMetaData> golemInfo = new Dictionary<int, GolemArcana.GolemMetaData>();
    /// <summary>
    /// Lookup tables keyed by OID root code, rebuilt by MetaDataLoadedCallback for the account's
    /// development state. HandleScan uses them to turn a scanned golem or relic code into figure
    /// metadata; codes not found here are ignored.
    /// </summary>
    private Dictionary<int, GolemArcana.RelicMetaData> relicInfo = new Dictionary<int, GolemArcana.RelicMetaData>();

    //The contents of this dictionary are the IDs of army items owned by the account, and the TRUE/FALSE owned status (including status for demo army)
    public Dictionary<string, bool> playerInventoryInfo = new Dictionary<string, bool>();

    //The contents of this dictionary are the pack SKUs and normal (not AU) golem SKUs available for purchase - no demo items
    private List<GolemArcana.SKU> iapSKUInfo = new List<GolemArcana.SKU>();

    //The contents of this dictionary are the army items that aren't owned by the account be they from a pack or otherwise
    private Dictionary<string, GolemArcana.SKU> contentSKUInfo = new Dictionary<string, GolemArcana.SKU>();

    //The contents of this dictionary are the all unpurchased army item SKUs, even ones that can't be purchased (like demo items)
    private List<GolemArcana.SKU> allUnpurchasedSKUs = new List<GolemArcana.SKU>();

    //Army information
    /// <summary>
    /// Contains al current SKUs available for purchase.
    /// </summary>
    public List<GolemArcana.SKU> allSKUs = new List<GolemArcana.SKU>();
    /// <summary>
    /// These are the components of an Army that aren't listed in a ArmyReference.
    /// </summary>
    public Dictionary<string, string> tempAddedArmyItems = new Dictionary<string, string>();
    /// <summary>
    /// What's considered an "Official" AP value. Determines the IAP used.
    /// </summary>
    public int armyPointValue = 500;

    /// <summary>
    /// Parsed JSON per figure kind, keyed by data file path, so a figure already parsed in this
    /// selection is built synchronously instead of being queued again. SelectArmy clears all five
    /// tables. RemoveArmyItem and the OnUpdate callbacks drop entries for figures taken out of the
    /// army.
    /// </summary>
    public Dictionary<string, Hashtable> LoadedGolems = new Dictionary<string, Hashtable>();
    public Dictionary<string, Hashtable> LoadedKnights = new Dictionary<string, Hashtable>();
    public Dictionary<string, Hashtable> LoadedRelics = new Dictionary<string, Hashtable>();
    public Dictionary<string, Hashtable> LoadedConstructs = new Dictionary<string, Hashtable>();
    public Dictionary<string, Hashtable> LoadedAncients = new Dictionary<string, Hashtable>();
    //Army item tracking//
    /// <summary>
    /// Contains the current set of ArmIitemTrackers that a user is seeing under the Enchanter Class category.
    /// </summary>
    private List<ArmyBuilderArmyItemWidgetV7> armyItems = new List<ArmyBuilderArmyItemWidgetV7>(); //UI representations
    /// <summary>
    /// Golem objects of the army on the right, in display order. CalculateArmyPointValue sums them,
    /// SaveArmy writes them back in this order as armyOrderIdx, and the banner creator receives
    /// this list together with CurrentAncients.
    /// </summary>
    [System.NonSerialized]
    public List<GolemArcana.Golem> CurrentGolems = new List<GolemArcana.Golem>(); //Data representations
    /// <summary>
    /// Ancient One objects of the army on the right. SaveArmy writes their figure numbers into
    /// selectedAncientOnes in this order.
    /// </summary>
    [System.NonSerialized]
    public List<GolemArcana.AncientOne> CurrentAncients = new List<GolemArcana.AncientOne>(); //Ancient ones
    /// <summary>
    /// Handles of ContentManager buffered processes queued for the current selection. Each process
    /// removes its own handle once it runs. Any that are still waiting are stopped before a new
    /// army is pressed, before a child module opens and when the module is pooled, so their
    /// callbacks cannot add rows afterwards.
    /// </summary>
    private List<ContentManager.BufferedProcess> bufferedProcesses = new List<ContentManager.BufferedProcess>();

    //NEW ARMY POPUP REFERENCES//
    #region New Army popu variables
    [SerializeField]
    private GameObject newArmyPopupObject;
    /// <summary>
    /// The new-army popup runs in two steps inside this panel: chooseFactionObject offers the three
    /// factions, then newArmyEnterNameObject takes the name. OnNewArmyPopupSave closes the popup by
    /// deactivating this panel.
    /// </summary>
    [SerializeField]
    private UIPanel newArmyPopupPanel;

    [SerializeField]
    private GameObject chooseFactionObject;
    [SerializeField]
    private UILabel chooseFactionBack;
    [SerializeField]
    private UILabel chooseFactionArmyBuilderLbl;
    [SerializeField]
    private UILabel chooseAFactionLabel;
    [SerializeField]
    private UILabel[] chooseFactionTheLabels;
    [SerializeField]
    private UILabel[] chooseFactionTitleLabels;
    [SerializeField]
    private UILabel[] chooseFactionDescriptionLabels;
    [SerializeField]
    private UILabel[] chooseFactionUsesGolemsLabels;

    [SerializeField]
    private GameObject newArmyEnterNameObject;
    [SerializeField]
    private UILabel enterNamePrompt;
    [SerializeField]
    private UILabel enterNameBackLabel;
    [SerializeField]
    private UILabel enterNameCreateLabel;
    [SerializeField]
    private UISprite enterNameFactionIcon;
    [SerializeField]
    private UILabel enterNameFactionText;
    [SerializeField]
    private UIInput enterNameTitleInput;
    [SerializeField]
    private UILabel enterNameTitleLabel;

    /// <summary>
    /// Faction picked in the first popup step. OnNewArmyShowNameInput shows it, and
    /// OnNewArmyPopupSave writes it into the new makeup as declaredFaction.
    /// </summary>
    private GolemArcana.Faction newArmyFaction;

    #endregion New Army popup variables

    /// <summary>
    /// Source of activeTab for the list filter. SetData calls Init on it before the first
    /// FilterArmies reads that index.
    /// </summary>
    [SerializeField]
    private TabManagerModuleV7 armyTabManager;

    /// <summary>
    /// Declared faction of the army last selected, copied from its makeup in SelectArmy.
    /// </summary>
    public GolemArcana.Faction faction;

    //Unlock logic
    [SerializeField]
    private GameObject lockIcon;
    /// <summary>
    /// Shows the primary account's wallet balance. It is rewritten in SetData, after a purchase and
    /// from the bank callbacks, not on every frame.
    /// </summary>
    [SerializeField]
    private UILabel talonBalanceLabel;
    [SerializeField]
    private GameObject buyAllButton;
    [SerializeField]
    private UIButton buyAllButtonButton;
    [SerializeField]
    private UILabel buyAllButtonTextLabel;
    [SerializeField]
    private UILabel buyAllButtonCostLabel;
    [SerializeField]
    private UIPanel buyAllButtonPanel;
    [SerializeField]
    private GameObject getTalonsButton;

    private PurchaseConfirmPopup purchasePopup;

    /// <summary>
    /// OID reader this module subscribed to in MetaDataLoadedCallback. OnPooled unsubscribes
    /// through it and then clears it.
    /// </summary>
    private OIDManager oidManager;
    /// <summary>
    /// True while a claim popup from HandleScan is open. HandleScan drops every scan until the
    /// popup's YES or NO handler sets it back to false.
    /// </summary>
    private bool claimItemPopup = false;

    #region Properties
    /// <summary>
    /// Allows showing that the Army is no longer in its original saved state.
    /// </summary>
    /// <param name="modified">If set to <c>true</c> modified.</param>
    public void SetIsModified(bool modified)
    {
        // Title edits alone turn this on every frame through HandleModifiedStatus; it goes off
        // only through explicit calls after a save, discard or filter. With no row selected, only
        // the module flag changes.
        isModified = modified;
		if (selectedArmy != null) 
		{
			selectedArmy.SetIsModified(isModified);
		}
    }

    public void SetIsUpdated(bool updated)
    {
        // Mirrors the updated flag onto the selected row the same way SetIsModified does. SaveArmy
        // clears it after writing new version numbers.
        isUpdated = updated;
        if (selectedArmy != null)
        {
            selectedArmy.SetIsUpdated(isUpdated);
        }
    }

    /// <summary>
    /// Gets the current army title.
    /// </summary>
    /// <value>The last time of the current army.</value>
    public string CurrentArmyTitle
    {
        get
        {
            // Reads the input live, so the value includes an unsaved rename.
            return r_armyTitleInput.value;
        }
    }
    #endregion

    #region OID Setup Functions
    //OID Functions - Not specific to the Army Builder Module or Army Builder Army Module, to be use by any module.
    private void HandleScan(string device, int value)
    {
        // Runs for each code the OID reader reports. Equipment codes go to an open golem module.
        // Golem and relic codes are looked up in the metadata tables and selected in an open golem
        // module; if the primary account has not claimed that figure, a YES/NO claim popup
        // appears.
        Debug.Log("OID scan code received: " + value);

        //any popups should disable scanning until finished
        if (claimItemPopup)
            return;

        // OIDCode splits the raw value into a CodeType and a RootCode. The metadata tables are
        // keyed by RootCode, not by the raw value.
        OIDCode newCode = new OIDCode(value);

        Debug.Log(newCode);

        // With no golem module open, an equipment code matches none of the later branches and is
        // only logged as another type.
        if (newCode.CodeType == OIDCodeType.OIDCode_Equipment && golemModule != null)
        {
            Debug.Log("OID code is Equipment");
            golemModule.AttemptToSelectValkaliMask(newCode.RootCode);
        }
        //GOLEM OID
        else if (newCode.CodeType == OIDCodeType.OIDCode_Golem)
        {
            Debug.Log("OID code is golem");
            // golem code was read, can it be grabbed from the dictionary of golem information
            if (golemInfo.ContainsKey(newCode.RootCode))
            {
                GolemArcana.GolemMetaData golem = (GolemArcana.GolemMetaData)golemInfo[newCode.RootCode];

                // Unity's bool conversion on a UnityEngine.Object is false both for null and for
                // destroyed objects, so either case skips the selection.
                if (golemModule)
                {
                    golemModule.AttemptToSelectItem(golem.FigureNumber);
                }

                // The flag goes up before the popup is built, so scans arriving meanwhile are
                // ignored. Both answers lower it, and only YES claims the figure, on the primary
                // account rather than on workingAccount.
                if (!AccountManager.Instance.GetPrimaryAccount().HasClaimedGolem(golem.FigureNumber))
                {
                    //show a [claim your golem] popup
                    //if yes, the golem is claimed by this account.
                    //if no, golems not released. Regular Army Builder golem selection rules apply.

                    claimItemPopup = true;
                    //first we need to get the name of the golem form the meta data
                    string golemName = golem.LocalizedName(Localize.Strings.CultureToString(Localize.Strings.culture));
                    // Title and body are localized, and the figure name, taken in the current
                    // culture, is inserted into the body through the format argument of
                    // Localize.Strings.T.
                    Popup claimGolemConfirmationPopup = Popup.CreateMe(Localize.Strings.T("CLAIM THIS GOLEM?"), Localize.Strings.T("The golem {0} is currently listed as unowned. Add it to your collection?", golemName),
                        12, () =>
                    {
                        AccountManager.Instance.GetPrimaryAccount().ClaimGolem(golem.FigureNumber);
                        claimItemPopup = false;
                    }, delegate
                    {
                        //dont do anything if "no" get clicked
                        claimItemPopup = false;
                    }, Popup.PopupSize.Small, true);
                    claimGolemConfirmationPopup.SetIsFullscreen(false);
                    AddChild(claimGolemConfirmationPopup);
                    claimGolemConfirmationPopup.SetOkCancelText(Localize.Strings.T("YES"), Localize.Strings.T("NO"));
                }
            }
        }
        //RELIC OID
        else if (newCode.CodeType == OIDCodeType.OIDCode_Relic)
        {
            Debug.Log("OID code is relic");

            // Relic handling repeats the golem branch using the relic table and the relic claim
            // calls. A root code not in the table does nothing beyond the log line.
            if (relicInfo.ContainsKey(newCode.RootCode))
            {
                Debug.Log("relicInfo containsKey " + value);
                GolemArcana.RelicMetaData relic = (GolemArcana.RelicMetaData)relicInfo[newCode.RootCode];

                if (golemModule)
                {
                    golemModule.AttemptToSelectItem(relic.FigureNumber);
                }

                if (!AccountManager.Instance.GetPrimaryAccount().HasClaimedRelic(relic.FigureNumber))
                {
                    Debug.Log("Relic is not yet claimed");
                    claimItemPopup = true;
                    //first we need to get the name of the relic from the meta data
                    string relicName = relic.LocalizedName(Localize.Strings.CultureToString(Localize.Strings.culture));
                    Popup claimRelicConfirmationPopup = Popup.CreateMe(Localize.Strings.T("CLAIM THIS RELIC?"), Localize.Strings.T("The relic {0} is currently listed as unowned. Add it to your collection?", relicName),
                        12, () =>
                        {
                            //the relic is claimed by this account
                            AccountManager.Instance.GetPrimaryAccount().ClaimRelic(relic.FigureNumber);
                            claimItemPopup = false;
                            Debug.Log("Relic claimed!");
                        }, delegate
                        {
                            //dont do anything if "no" get clicked
                            claimItemPopup = false;
                            Debug.Log("Relic not claimed :(");
                        }, Popup.PopupSize.Small, true);
                    claimRelicConfirmationPopup.SetIsFullscreen(false);
                    AddChild(claimRelicConfirmationPopup);
                    claimRelicConfirmationPopup.SetOkCancelText(Localize.Strings.T("YES"), Localize.Strings.T("NO"));
                }
            }
        }
        else
        {
            Debug.Log("OID code is other type: ");
            Debug.Log(newCode.CodeType);
        }
    }

    private void ButtonClicked(string _device, int button)
    {
        // Forwards a button press from the OID device to the UI as a ButtonMessage, so whichever
        // module handles that message reacts; this module only relays it.
        ButtonMessage buttonMessage = new ButtonMessage(_device, button, false);
        UIManager.Instance.DeployMessage(buttonMessage);
    }

    private void MetaDataLoadedCallback(GolemArcana.GolemArcanaMetaData data)
    {
        // Rebuilds both tables from scratch each time metadata arrives, using only figures for the
        // account's current development state. When two figures share an OID code, the first in
        // the metadata list wins and later ones are skipped rather than throwing on a duplicate
        // key.
        golemInfo.Clear();
        List<GolemArcana.GolemMetaData> golems = data.GolemsByDevelopmentState((GolemArcana.DevelopmentState)AccountManager.Instance.GetPrimaryAccount().CurrentDevState);
        foreach (GolemArcana.GolemMetaData golem in golems)
        {
            if (!golemInfo.ContainsKey(golem.OIDCode))
            {
                golemInfo.Add(golem.OIDCode, golem);
            }
        }

        relicInfo.Clear();
        List<GolemArcana.RelicMetaData> relics = data.RelicsByDevelopmentState((GolemArcana.DevelopmentState)AccountManager.Instance.GetPrimaryAccount().CurrentDevState);
        foreach (GolemArcana.RelicMetaData relic in relics)
        {
            if (!relicInfo.ContainsKey(relic.OIDCode))
            {
                relicInfo.Add(relic.OIDCode, relic);
            }
        }

        // Scans are only handled from here on, after the tables are filled. OnPooled removes these
        // handlers with new delegate instances, which works because delegate equality compares
        // target and method.
        oidManager = SceneSingletonBehavior<OIDManager>.Instance;
        oidManager.OnOIDCodeRead += new OIDCodeRead(HandleScan);
        oidManager.OnButtonClicked += new ButtonEvent(ButtonClicked);
    }
    #endregion

    #region Module Set Up
    /// <summary>
    /// Sets the data. The list on the left section is generated by instantiating the line item prefab
    /// and attaching it to the list grid.
    /// Data on the player's account comes from Account data.
    /// </summary>
    public void SetData(ArmyBuilderModuleV7 parentModule, Account workingAccount)
    {
        // Sets up the module once it is attached. It stores the parent and account, localizes
        // labels, starts SKU loading, builds the first list and hides the right panel until an
        // army is pressed. The metadata request at the end arms OID scanning.
        this.parentModule = parentModule;
        this.workingAccount = workingAccount;

        environment = SceneSingletonBehavior<ActionEngine.ActionEnvironment>.Instance;

        l_headerLabel.text = Localize.Strings.T("ALL");
        l_backButtonLabel.text = Localize.Strings.T("BACK");
        l_newArmyButtonLabel.text = Localize.Strings.T("NEW ARMY");
        r_addGolemButtonLabel.text = Localize.Strings.T("ADD GOLEM");
        r_addAncientOneButtonLabel.text = Localize.Strings.T("ADD ANCIENT ONE");
        r_armyPointValueLabel.text = Localize.Strings.T("ARMY TOTAL");
        r_deleteButtonLabel.text = Localize.Strings.T("DELETE");
        r_deleteButtonArmyLabel.text = Localize.Strings.T("ARMY");
        r_saveButtonLabel.text = Localize.Strings.T("SAVE");
        r_saveButtonArmyLabel.text = Localize.Strings.T("ARMY");
        enterNameCreateLabel.text = Localize.Strings.T("CREATE");

        // Wallet balance text is set here and after purchases; it is not bound to the account.
        talonBalanceLabel.text = AccountManager.Instance.GetPrimaryAccount().VCWalletBalance.ToString();

        // Init runs before FilterArmies below, because filtering reads activeTab. Setting
        // previousArmyFilterTab to 0 makes the first filter compare against the All tab.
        armyTabManager.Init();
        newArmyPopupPanel.gameObject.SetActive(false);
        previousArmyFilterTab = 0;

        //Initial settings
        armyPointValue = 500;

        //We need to load SKU data before filtering armies because we may have add an army from the server
        StartCoroutine("LoadSKUData");

        // This first pass lists armies before LoadSKUData has filled playerInventoryInfo, so every
        // row is marked as having no unpurchased items. The coroutine filters again once IAP data
        // arrives, and the lock states then reflect real ownership.
        FilterArmies();

        armySelectionInProcess = false;

        // Every repositionNow on either grid ends in a scroll reset through these delegates, so
        // lists that grow or shrink start from the top.
        l_listGrid.onReposition = delegate ()
        {
            l_scrollView.ResetPosition();
        };
        l_scrollView.ResetPosition();

        r_listGrid.onReposition = delegate ()
        {
            r_scrollView.ResetPosition();
        };

        // Hides the right panel and clears any selection until the user presses an army.
        DeselectArmy();

        // Metadata arrives asynchronously; MetaDataLoadedCallback fills the OID tables and only
        // then subscribes to scans.
        ContentManager.LoadMetaData(MetaDataLoadedCallback);
    }

    private IEnumerator LoadSKUData()
    {
        // Polls once per frame until IAP reports ready. The coroutine is started by name in
        // SetData so that OnPooled can stop it by the same name.
        while (!IAP.Instance.Ready)
        {
            yield return null;
        }

        // Later SKU reloads rerun the table build through ReloadSKUData. OnPooled removes this
        // handler.
        IAP.Instance.GolemSKUDataReloaded += ReloadSKUData;

        // Tables are built before filtering so that rows get correct lock states. DeselectArmy
        // then turns off any row that DoFilter reselected by originalArmyName, leaving the right
        // panel hidden.
        GetSKUAndInventoryData();
        FilterArmies();
        DeselectArmy();

        // With no SKUs at all, neither talon button is offered. Otherwise only the get-talons
        // button is shown here; the buy-all button is left to the selection and purchase code.
        if (allSKUs.Count == 0)
        {
            getTalonsButton.SetActive(false);
            buyAllButton.SetActive(false);
        }
        else
        {
            getTalonsButton.SetActive(true);
        }
    }
    #endregion

    #region Filter Functions
    /// <summary>
    /// Rebuilds the list for the active tab while guarding unsaved edits. This applies when the tab
    /// changed, the army is modified and its row would be filtered out. In that case a modified row
    /// asks before abandoning: OK drops a never-saved LOCAL reference and rebuilds, while Cancel
    /// switches the tab back. Any other case deselects a row that would disappear and rebuilds
    /// directly.
    /// </summary>
    private void FilterArmies()
    {
        if (previousArmyFilterTab != armyTabManager.activeTab && isModified && SelectedItemWillDisappear())
        {
            if (selectedArmy != null && selectedArmy.IsModified)
            {
                Popup popup = Popup.CreateMe(Localize.Strings.T("Army is Modified"), Localize.Strings.T("The current Army is modified. Are you sure you want to abandon changes?"), 12,
                    () =>
                    {
                        // A reference in LOCAL state has never been stored on the account, so
                        // abandoning its edits also removes it from armyReferences.
                        GolemArcana.ArmyReference armyRef = (GolemArcana.ArmyReference)selectedArmy.data;
                        bool deletingTempComponents = armyRef.State == GolemArcana.ArmyReference.ReferenceState.LOCAL;
                        if (deletingTempComponents)
                        {
                            armyReferences.Remove(armyRef);
                        }

                        SetIsModified(false);
                        DoFilter();
                    },
                    () =>
                    {
                        // Returning the tab manager to the old index keeps the visible tab in line
                        // with the list, which was never rebuilt.
                        armyTabManager.ResetToTabIndex(previousArmyFilterTab);
                    }, Popup.PopupSize.Small, true);

                popup.SetIsFullscreen(false);
                AddChild(popup);
            }
            else
            {
                SetIsModified(false);
                DoFilter();
            }
        }
        else
        {
            if (selectedArmy != null && SelectedItemWillDisappear())
            {
                DeselectArmy();
            }

            DoFilter();
        }
    }

    /// <summary>
    /// Throws away every left row and builds new ones from the account's saved armies for the
    /// active tab. Rebuilding also replaces the widget that selectedArmy pointed at, which is why
    /// the row named originalArmyName is looked up again during each pass.
    /// </summary>
    private void DoFilter()
    {
        for (int i = 0; i < armiesListItems.Count; i++)
        {
            GameObject go = armiesListItems[i].gameObject;
            go.SetActive(false);
            // Destroy only takes effect at the end of the frame, so the row is deactivated and
            // detached now to keep the grid from laying it out in the meantime.
            go.transform.parent = null;
            UnityEngine.Object.Destroy(go);
        }
        armiesListItems.Clear();

        // armyReferences is rebuilt from the account, so references that exist only in this module
        // are not carried into the new list.
        armyReferences.Clear();
        if (workingAccount != null)
            armyReferences.AddRange(workingAccount.GetSavedArmyReferences());

        //Ensure directory exists for armies
        string playerArmiesPath = Application.persistentDataPath + "/Armies/";
        FileInfo playerArmiesPathFile = new FileInfo(playerArmiesPath);
        if (!playerArmiesPathFile.Directory.Exists)
        {
            playerArmiesPathFile.Directory.Create();
        }

        for (int i = 0; i < armyReferences.Count; i++)
        {
            bool skip = false;
            // Tab filter example: on tab 2, an army declared as Durani Empire sets skip and gets
            // no row. On tab 0, nothing is skipped.
            GolemArcana.Faction currentArmyFaction = armyReferences[i].Makeup.declaredFaction;

            //Durani tab
            if (armyTabManager.activeTab == 1 && currentArmyFaction != GolemArcana.Faction.Faction_Durani_Empire)
            {
                skip = true;
            }

            //Gudanna tab
            if (armyTabManager.activeTab == 2 && currentArmyFaction != GolemArcana.Faction.Faction_Gudanna_Dominion)
            {
                skip = true;
            }

            //Mercenary tab
            if (armyTabManager.activeTab == 3 && currentArmyFaction != GolemArcana.Faction.Faction_Mercenary_Kings)
            {
                skip = true;
            }

            if (!skip)
            {
                GameObject go = UnityEngine.Object.Instantiate(listItemPrefab) as GameObject;
                go.transform.parent = l_listGrid.transform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;

                ArmyBuilderListItemWidgetV7 com = go.GetComponent<ArmyBuilderListItemWidgetV7>();
                armiesListItems.Add(com);

                // This sets com.data to the reference, which the cast just below reads back, so it
                // must come first.
                WriteDataForListWidget(com, armyReferences[i]);

                // NGUI calls OnArmyPress by name, and OnArmyPress finds the row through
                // UIButton.current.
                com.Button.onClick.Add(new EventDelegate(this, "OnArmyPress"));

                GolemArcana.ArmyReference currentARef = (GolemArcana.ArmyReference)com.data;
                go.name = currentARef.ArmyName;

                // Lock state is computed from the current inventory tables, and armyPointValue is
                // passed along with the army's stored build points.
                com.SetArmyValues(ArmyContainsUnpurchasedItems(currentARef), currentARef.Makeup.buildPointValue, armyPointValue);

                // Re-highlights the row of the army that is loaded on the right, without reloading
                // it.
                if (currentARef.ArmyName == originalArmyName)
                {
                    com.SetOn();
                    selectedArmy = com;
                }
                else
                {
                    com.SetOff();
                }
            }
        }

        // Triggers the onReposition delegate set in SetData, which resets the scroll view.
        l_listGrid.repositionNow = true;

        previousArmyFilterTab = armyTabManager.activeTab;
    }

    /// <summary>
    /// Reports whether the selected army's row would be hidden by the active tab. It reads
    /// selectedArmy.data, so it expects a selection whenever activeTab is not 0; tab 0 returns
    /// false without reading it.
    /// </summary>
    private bool SelectedItemWillDisappear()
    {
        //All tab
        if (armyTabManager.activeTab == 0)
        {
            return false;
        }

        GolemArcana.ArmyReference currentARef = (GolemArcana.ArmyReference)selectedArmy.data;
        GolemArcana.Faction currentArmyFaction = currentARef.Makeup.declaredFaction;

        if (armyTabManager.activeTab == 1 && currentArmyFaction != GolemArcana.Faction.Faction_Durani_Empire)
        {
            return true;
        }

        if (armyTabManager.activeTab == 2 && currentArmyFaction != GolemArcana.Faction.Faction_Gudanna_Dominion)
        {
            return true;
        }

        if (armyTabManager.activeTab == 3 && currentArmyFaction != GolemArcana.Faction.Faction_Mercenary_Kings)
        {
            return true;
        }

        return false;
    }
    #endregion

    protected override void LateUpdate()
    {
        // Runs every frame, so the total and the SAVE/DUPLICATE label follow edits made in this
        // module and in child modules as soon as the lists change.
        HandleArmyPointValue();
        HandleModifiedStatus();

        base.LateUpdate();
    }

    /// <summary>
    /// Sums TotalBuildPoints over every golem, each of its knights, its carried relic if any, and
    /// every Ancient One. Example: a golem of 400 with knights of 100 and 150 and a relic of 50,
    /// plus an Ancient One of 600, gives 1300.
    /// </summary>
    private int CalculateArmyPointValue()
    {
        int armyBP = 0;

        for (int i = 0; i < CurrentGolems.Count; i++)
        {
            GolemArcana.Golem loopGolem = CurrentGolems[i];

            armyBP += loopGolem.TotalBuildPoints;

            for (int k = 0; k < loopGolem.KnightCount; k++)
            {
                armyBP += loopGolem.GetKnight(k).TotalBuildPoints;
            }

            if (loopGolem.CarriedRelic != null)
            {
                armyBP += loopGolem.CarriedRelic.TotalBuildPoints;
            }
        }

        for (int j = 0; j < CurrentAncients.Count; j++)
        {
            GolemArcana.AncientOne loopAncient = CurrentAncients[j];

            armyBP += loopAncient.TotalBuildPoints;
        }

        return armyBP;
    }

    private void HandleArmyPointValue()
    {
        int armyBP = CalculateArmyPointValue();

        // Recomputed from CurrentGolems and CurrentAncients every frame, so the figure climbs
        // while queued loads finish. A total of exactly 3000 stays white, while 3001 turns red and
        // shows the warning icon.
        r_armyAPLabel.text = armyBP.ToString();

        //The list is scored out of 3000.  It is possible for armies to contain more than 
        //the maximum AP, so if it goes over that we are going to highlight it as red.
        if (armyBP > 3000)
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

    private void HandleModifiedStatus()
    {
        // A renamed title marks the army modified, but nothing here clears the flag when the old
        // name is typed back. The label then names the action OnSave will take: SAVE for a
        // modified army, DUPLICATE otherwise.
        if (originalArmyName != r_armyTitleInput.value)
        {
            SetIsModified(true);
        }

        if (isModified)
        {
            r_saveButtonLabel.text = Localize.Strings.T("SAVE");
        }
        else
        {
            r_saveButtonLabel.text = Localize.Strings.T("DUPLICATE");
        }
    }

    protected override void HandleVisibility()
    {
        // Refresh and the trigger coroutine both depend on the base call's result. The triggers
        // start only when that result is true and the representation is on.
        bool readyToRefresh = base.SetRepresentationActive(Visible);
        if (readyToRefresh && Visible)
            Refresh();

        if (readyToRefresh && representationOn)
        {
            StartCoroutine(HandleVisibilityTriggers());
        }
    }

    private void Refresh()
    {
    }

    public override void HandleMessage(UIMessage coreMessage)
    {
        // On a render update, every panel owned by this module, including the popup and buy-all
        // panels, takes the module's depth so they draw at its layer. Every message, handled or
        // not, continues to the base class.
        UIRenderUpdateMessage updateMessage = coreMessage as UIRenderUpdateMessage;
        if (updateMessage != null)
        {
            buyAllButtonPanel.depth = updateMessage.GetModuleDepth();
			newArmyPopupPanel.depth = updateMessage.GetModuleDepth();
            l_borderPanel.depth = updateMessage.GetModuleDepth();
            r_borderPanel.depth = updateMessage.GetModuleDepth();
            l_dragPanel.depth = updateMessage.GetModuleDepth();
            r_dragPanel.depth = updateMessage.GetModuleDepth();

            thisPanel.depth = updateMessage.GetModuleDepth();
        }
        base.HandleMessage(coreMessage);
    }

    /// <summary>
    /// Tear-down runs in a set order. First the SKU coroutine stops and events are unsubscribed,
    /// then queued loads stop so no callback touches the pooled module. Next the list rows are
    /// destroyed and the figure caches and model lists cleared. Textures and content bundles are
    /// released, a garbage collection is forced, and finally the base pools the module.
    /// </summary>
    protected override void OnPooled()
    {
        StopCoroutine("LoadSKUData");
        IAP.Instance.GolemSKUDataReloaded -= ReloadSKUData;

        if (oidManager != null)
        {
            oidManager.OnOIDCodeRead -= new OIDCodeRead(HandleScan);
            oidManager.OnButtonClicked -= new ButtonEvent(ButtonClicked);
        }
        oidManager = null;

        for (int i = 0; i < bufferedProcesses.Count; i++)
        {
            LazySingletonBehavior<ContentManager>.Instance.StopBufferedProccess(bufferedProcesses[i]);
        }
        bufferedProcesses.Clear();

        for (int i = 0; i < armiesListItems.Count; i++)
        {
            GameObject go = armiesListItems[i].gameObject;
            go.SetActive(false);
            go.transform.parent = null;
            UnityEngine.Object.Destroy(go);
        }
        armiesListItems.Clear();
        armyReferences.Clear();

        LoadedGolems.Clear();
        LoadedKnights.Clear();
        LoadedRelics.Clear();
        LoadedConstructs.Clear();
        LoadedAncients.Clear();
        CurrentGolems.Clear();
        CurrentAncients.Clear();

        GolemArcana.TextureManager.ClearAllLoadedTextures(false);
        LazySingletonBehavior<ContentManager>.Instance.CleanLoadedBundles();

        System.GC.Collect();
        base.OnPooled();
    }

    /// <summary>
    /// Recomputes each row's lock state from the current inventory tables and the row's stored
    /// build points. Used after the tables change.
    /// </summary>
    public void RefreshArmyListValues()
    {
        for (int i = 0; i < armiesListItems.Count; i++)
        {
            GolemArcana.ArmyReference currentARef = (GolemArcana.ArmyReference)armiesListItems[i].data;
            armiesListItems[i].SetArmyValues(ArmyContainsUnpurchasedItems(currentARef), currentARef.Makeup.buildPointValue, armyPointValue);
        }
    }

    /// <summary>
    /// Refreshes the balance, the tables and every row after a purchase or after a child module
    /// closes, then sets up the buy-all button for the selected army, which must be set. A negative
    /// cost from GetCostOfAllUnpurchasedItems is shown as its size on a disabled button with the
    /// lock icon.
    /// </summary>
    public void UpdateDisplayAfterPurchase()
    {
        talonBalanceLabel.text = AccountManager.Instance.GetPrimaryAccount().VCWalletBalance.ToString();
        GetSKUAndInventoryData();

        RefreshArmyListValues();

        GolemArcana.ArmyReference currentARef = (GolemArcana.ArmyReference)selectedArmy.data;
        if (ArmyContainsUnpurchasedItems(currentARef))
        {
            lockIcon.SetActive(false);
            buyAllButton.SetActive(true);
            buyAllButtonButton.isEnabled = true;
            int cost = GetCostOfAllUnpurchasedItems();
            // Example: unowned items priced 200 and -150 talons come back as -350, so the label
            // reads 350 TALONS and the button is disabled.
            if (cost < 0)
            {
                cost *= -1; // we need to update the logic for pulling costs from the user...
                buyAllButtonButton.isEnabled = false;
                lockIcon.SetActive(true);
            }
            buyAllButtonCostLabel.text = Localize.Strings.T("{0} TALONS", cost.ToString());
            selectedArmy.SetArmyValues(true, currentARef.Makeup.buildPointValue, armyPointValue);
        }
        else
        {
            buyAllButton.SetActive(false);
            selectedArmy.SetArmyValues(false, currentARef.Makeup.buildPointValue, armyPointValue);
        }

        //Army listitems might need to be told to refresh
        foreach (Transform child in r_listGrid.transform)
        {
            // Each child of the right grid is expected to carry the row widget; UpdateValidStatus
            // lets each row recheck itself after ownership changed.
            ArmyBuilderArmyItemWidgetV7 armyItem = child.gameObject.GetComponent<ArmyBuilderArmyItemWidgetV7>();
            armyItem.UpdateValidStatus();
        }
    }

    public void UpdateTalonDisplay()
    {
        talonBalanceLabel.text = AccountManager.Instance.GetPrimaryAccount().VCWalletBalance.ToString();
    }

    #region Event Handling
    private void OnAPRadioButtonPress(int index)
    {
    }

    /// <summary>
    /// Parameterless entry points for the radio buttons' UI events, each forwarding its fixed
    /// index.
    /// </summary>
    public void OnAPRadioButtonPress0()
    {
        OnAPRadioButtonPress(0);
    }

    public void OnAPRadioButtonPress1()
    {
        OnAPRadioButtonPress(1);
    }

    public void OnAPRadioButtonPress2()
    {
        OnAPRadioButtonPress(2);
    }
    public void OnAPRadioButtonPress3()
    {
        OnAPRadioButtonPress(3);
    }

    /// <summary>
    /// Handles a press on a left-list row, found through UIButton.current; presses are ignored
    /// while a previous selection is still loading. Queued loads of the previous army are stopped.
    /// A modified army then asks before being abandoned: OK discards a LOCAL army with its row and
    /// selects the pressed one, while Cancel releases the lock.
    /// </summary>
    public void OnArmyPress()
    {
        UIButton b = UIButton.current;
        if (b == null)
        {
            return;
        }

        ArmyBuilderListItemWidgetV7 com = b.gameObject.GetComponent<ArmyBuilderListItemWidgetV7>();
        if (com == null)
        {
            return;
        }

        // The lock taken here is released by IncrementCurrentItemNumber once the pressed army's
        // last figure is counted, or by the popup's Cancel branch.
        if (armySelectionInProcess)
        {
            return;
        }
        else
        {
            armySelectionInProcess = true;
        }

        for (int i = 0; i < bufferedProcesses.Count; i++)
        {
            LazySingletonBehavior<ContentManager>.Instance.StopBufferedProccess(bufferedProcesses[i]);
        }
        bufferedProcesses.Clear();

        // Catches a rename typed this frame before LateUpdate has flagged it, so the popup below
        // still sees the army as modified.
        if (originalArmyName != r_armyTitleInput.value)
        {
            SetIsModified(true);
        }

        if (selectedArmy != null && selectedArmy.IsModified)
        {
            Popup popup = Popup.CreateMe(Localize.Strings.T("Army is Modified"), Localize.Strings.T("The current Army is modified. Are you sure you want to abandon changes?"), 12, () =>
            {
                GolemArcana.ArmyReference armyRef = (GolemArcana.ArmyReference)selectedArmy.data;
                bool deletingTempComponents = armyRef.State == GolemArcana.ArmyReference.ReferenceState.LOCAL;
                if (deletingTempComponents)
                {
                    armyReferences.Remove(armyRef);

                    // The row is kept in a local because DeselectArmy sets selectedArmy to null
                    // before DeleteArmyItemFromList needs it.
                    ArmyBuilderListItemWidgetV7 deadUnit = selectedArmy;
                    DeselectArmy();
                    DeleteArmyItemFromList(deadUnit);
                }

                SetIsModified(false);
                SelectArmy(com);
            },
            () =>
            {
                armySelectionInProcess = false; //probably clicked cancel
            }, Popup.PopupSize.Small, true);

            popup.SetIsFullscreen(false);
            AddChild(popup);
        }
        else
        {
            SelectArmy(com);
        }
    }

    /// <summary>
    /// Leaves the army list for the parent module. A modified army asks first: OK discards a LOCAL
    /// army and its row before going back, while Cancel keeps everything. An unmodified army is
    /// deselected and the parent's OnBack runs at once.
    /// </summary>
    public void OnBack()
    {
        if (selectedArmy != null && selectedArmy.IsModified)
        {
            Popup popup = Popup.CreateMe(Localize.Strings.T("Army is Modified"), Localize.Strings.T("The current Army is modified. Are you sure you want to abandon changes?"), 12, () =>
            {
                SetIsModified(false);
                GolemArcana.ArmyReference armyRef = (GolemArcana.ArmyReference)selectedArmy.data;
                bool deletingTempComponents = armyRef.State == GolemArcana.ArmyReference.ReferenceState.LOCAL;
                if (deletingTempComponents)
                {
                    armyReferences.Remove(armyRef);

                    ArmyBuilderListItemWidgetV7 t = selectedArmy;
                    DeselectArmy();
                    DeleteArmyItemFromList(t);
                }

                parentModule.OnBack();
            },
            delegate
            {
            }, Popup.PopupSize.Small, true);

            popup.SetIsFullscreen(false);
            AddChild(popup);
            return;
        }

        DeselectArmy();
        parentModule.OnBack();
    }

    /// <summary>
    /// Closes the right panel and returns to the plain list, asking first when the army is
    /// modified. OK discards a LOCAL army with its row; a saved army keeps its row and is only
    /// deselected.
    /// </summary>
    public void OnArmyBack()
    {
        if (selectedArmy != null && selectedArmy.IsModified)
        {
            Popup popup = Popup.CreateMe(Localize.Strings.T("Army is Modified"), Localize.Strings.T("The current Army is modified. Are you sure you want to abandon changes?"), 12, () =>
            {
                GolemArcana.ArmyReference armyRef = (GolemArcana.ArmyReference)selectedArmy.data;
                bool deletingTempComponents = armyRef.State == GolemArcana.ArmyReference.ReferenceState.LOCAL;
                if (deletingTempComponents)
                {
                    armyReferences.Remove(armyRef);

                    ArmyBuilderListItemWidgetV7 deadUnit = selectedArmy;
                    DeselectArmy();
                    DeleteArmyItemFromList(deadUnit);
                }

                SetIsModified(false);

                // For a discarded LOCAL army, DeselectArmy has already hidden the right section,
                // so this branch only deselects a saved army.
                if (rightSection.activeSelf)
                {
                    DeselectArmy();
                }

            },
            delegate
            {

            }, Popup.PopupSize.Small, true);

            popup.SetIsFullscreen(false);
            AddChild(popup);

            return;
        }

        if (rightSection.activeSelf)
        {
            DeselectArmy();
        }
    }

    /// <summary>
    /// Called when the golem module closes without saving. This module becomes visible, the child
    /// is pooled and forgotten, and the purchase display and rows are refreshed for the selected
    /// army.
    /// </summary>
    public void OnGolemBack()
    {
        Hidden = false;
        golemModule.Pool();
        golemModule = null;
        UpdateDisplayAfterPurchase();
    }

    /// <summary>
    /// Same as OnGolemBack, for the Ancient One module.
    /// </summary>
    public void OnAncientBack()
    {
        Hidden = false;
        ancientModule.Pool();
        ancientModule = null;
        UpdateDisplayAfterPurchase();
    }

    /// <summary>
    /// Closes the golem module and goes on to OnArmyBack, so the user lands on the list, with a
    /// confirmation first when the army is modified.
    /// </summary>
    public void OnGolemBackToArmyList()
    {
        Hidden = false;
        golemModule.Pool();
        golemModule = null;
        OnArmyBack();
    }

    /// <summary>
    /// Same as OnGolemBackToArmyList, for the Ancient One module.
    /// </summary>
    public void OnAncientBackToArmyList()
    {
        Hidden = false;
        ancientModule.Pool();
        ancientModule = null;
        OnArmyBack();
    }

    /// <summary>
    /// Starts the new-army popup, first asking to abandon a modified army. OK discards a LOCAL army
    /// and its row, clears the flag and deselects before showing the faction step.
    /// </summary>
    public void OnNewArmy()
    {
        if (selectedArmy != null && selectedArmy.IsModified)
        {
            Popup popup = Popup.CreateMe(Localize.Strings.T("Army is Modified"), Localize.Strings.T("The current Army is modified. Are you sure you want to abandon changes?"), 12, () =>
            {
                GolemArcana.ArmyReference armyRef = (GolemArcana.ArmyReference)selectedArmy.data;
                bool deletingTempComponents = armyRef.State == GolemArcana.ArmyReference.ReferenceState.LOCAL;
                if (deletingTempComponents)
                {
                    armyReferences.Remove(armyRef);

                    ArmyBuilderListItemWidgetV7 deadUnit = selectedArmy;
                    DeselectArmy();
                    DeleteArmyItemFromList(deadUnit);
                }

                // The second DeselectArmy covers a saved army, which the LOCAL branch above did
                // not deselect. With a null selection it only resets the right panel.
                SetIsModified(false);
                DeselectArmy();
                HandleNewArmy();
            },
            delegate
            {

            }, Popup.PopupSize.Small, true);

            popup.SetIsFullscreen(false);
            AddChild(popup);

            return;
        }

        HandleNewArmy();
    }

    /// <summary>
    /// Shows the faction step and fills its labels. Slots 0, 1 and 2 must stay in the same order as
    /// OnNewArmyFactionDurani, OnNewArmyFactionGudanna and OnNewArmyFactionMercs, and each label
    /// array needs at least three entries.
    /// </summary>
    private void HandleNewArmy()
    {
        newArmyPopupObject.SetActive(true);
        newArmyEnterNameObject.SetActive(false);
        chooseFactionObject.SetActive(true);

        //Localize the required strings

        for (int i = 0; i < 3; i++)
        {
            chooseFactionTheLabels[i].text = Localize.ContentStrings.T("THE");
            chooseFactionUsesGolemsLabels[i].text = Localize.Strings.T("USES GOLEMS FROM:");
        }

        chooseFactionTitleLabels[0].text = Localize.ContentStrings.T("DURANI EMPIRE");
        chooseFactionTitleLabels[1].text = Localize.ContentStrings.T("GUDANNA DOMINION");
        chooseFactionTitleLabels[2].text = Localize.ContentStrings.T("MERCENARY KINGS");

        chooseFactionDescriptionLabels[0].text = Localize.ContentStrings.T("The ancient Durani Empire derives its strength from its mighty stone golems.");
        chooseFactionDescriptionLabels[1].text = Localize.ContentStrings.T("Using the rediscovered blood magic of Arcanum Gudanna the Khan conquered vast swathes of Eretsu.");
        chooseFactionDescriptionLabels[2].text = Localize.ContentStrings.T("Throughout the land of Eretsu companies of mercenaries sell their services to the larger powers.");
    }
    #endregion

    private void SelectArmy(ArmyBuilderListItemWidgetV7 army)
    {
		// Loads an army into the right panel. DeselectArmy clears the previous rows and lists
		// first and sets selectedArmy to null, so the new row is assigned after it. SaveArmy and
		// ReloadSKUData can pass the current row back in because the parameter still holds it.
		DeselectArmy();

        selectedArmy = army;
        selectedArmy.SetOn();

        // Caches are cleared for each selection, so JSON cached for another army is never reused
        // here.
        LoadedGolems.Clear();
        LoadedKnights.Clear();
        LoadedRelics.Clear();
        LoadedConstructs.Clear();
        LoadedAncients.Clear();

        GolemArcana.ArmyReference armyRef = (GolemArcana.ArmyReference)army.data;
        // Edits are never made to this makeup directly. They go to CurrentGolems and
        // CurrentAncients and reach the makeup only in SaveArmy.
        GolemArcana.ArmyMakeup armyToDuplicate = armyRef.Makeup;

        r_armyTitleInput.value = armyToDuplicate.uiRep.name;
        originalArmyName = armyToDuplicate.uiRep.name;
        SetFactionLabels(r_armyFactionLabel, r_armyFactionIcon, armyToDuplicate.declaredFaction);

        armyTitleButton.SetActive(true);
        breadCrumbArrow.enabled = true;

        armyTitleButtonLabel.text = armyToDuplicate.uiRep.name;
        armyInfoAreaTitleLabel.text = armyToDuplicate.uiRep.name;

        faction = armyToDuplicate.declaredFaction;

        //If bannerData is null it is set to the default banner data.
        int[] newBannerData = new int[] { -1, -1, -1, -1, -1, -1 };
        // Makeups saved without banner data get six -1 entries, the same default that
        // OnNewArmyPopupSave writes.
        if (armyToDuplicate.bannerData != null)
        {
            newBannerData = armyToDuplicate.bannerData;
        }
        selectedBannerData = newBannerData;
        originalBannerData = selectedBannerData;

        //Set on right side
        bannerWidgetAnchor.Widget.SetData(armyToDuplicate, 0, -1);
        rightSection.SetActive(true);

        // Collects the ids of figures that could not be resolved; a non-empty result raises the
        // error popup at the end.
        System.Text.StringBuilder invalidObjectsSB = new System.Text.StringBuilder();

        //Count attached knights and carried relics
        int assignedKnightLength = 0;
        int carriedRelicLength = 0;
        tempAddedArmyItems.Clear();
        // Counts knights and carried relics so that itemCount matches the number of
        // IncrementCurrentItemNumber calls the loads below will make.
        for (int i = 0; i < armyToDuplicate.selectedGolems.Length; i++)
        {
            GolemArcana.GolemSelection sel = armyToDuplicate.selectedGolems[i];

            //Account for knights
            if (sel.assignedKnights != null)
            {
                assignedKnightLength += sel.assignedKnights.Length;
            }

            //Account for relic
            if (!string.IsNullOrEmpty(sel.assignedRelic))
            {
                carriedRelicLength++;
            }
        }

        //itemCount is the sum of: all ancients, all golems, all carried relics, and all assigned Knights.
        itemCount = armyToDuplicate.selectedGolems.Length + assignedKnightLength + carriedRelicLength + armyToDuplicate.selectedAncientOnes.Length;

        // Example: two golems carrying three knights and one relic in total, plus one Ancient One,
        // give itemCount 7, and the selection finishes when currentItemNum reaches 7. Both the
        // counter and the missing flag start fresh here.
        currentItemNum = 0;
        isMissing = false;

        //ANCIENT ONES
        for (int j = 0; j < armyToDuplicate.selectedAncientOnes.Length; j++)
        {
            // GetJSONDataFileByName maps a figure id to its data file. An empty result means the
            // figure is not in the current data set, so a placeholder row is added, the id is
            // reported and the figure is counted at once.
            string ancientFilePath = ContentManager.Instance.GetJSONDataFileByName(armyToDuplicate.selectedAncientOnes[j]);
            if (string.IsNullOrEmpty(ancientFilePath))
            {
                isMissing = true;
                CreateMissingAncientItem();
                invalidObjectsSB.AppendFormat("{0}, ", armyToDuplicate.selectedAncientOnes[j]);
                IncrementCurrentItemNumber();
            }
            else if (!LoadedAncients.ContainsKey(ancientFilePath))
            {
                //if it isn't in LoadedAncients, caches it and creates the item in the item list on the right
                ContentManager.BufferedProcess proc = null;
                // The load is queued rather than started. Its arguments travel in args and are
                // read back through CurrentBufferedProcess when it runs, and the process's own
                // handle is passed in so it can remove itself from bufferedProcesses. Every
                // callback path, success or failure, counts the figure and then calls
                // FinishBufferedProcess.
                proc = ContentManager.Instance.AddBufferedProcess(delegate
                {
                    ContentManager.BufferedProcess p = ContentManager.Instance.CurrentBufferedProcess;
                    string itempath = (string)p.args[0];
                    ContentManager.BufferedProcess bProc = ((ContentManager.BufferedProcess)p.args[1]);

                    ContentManager.Instance.LoadContentAsync(itempath,
                    (url, bytes) =>
                    {
                        // Null bytes are treated like a missing file: a placeholder row, the
                        // missing flag and one count.
                        if (bytes == null)
                        {
                            isMissing = true;
                            CreateMissingAncientItem();
                            IncrementCurrentItemNumber();
                            ContentManager.Instance.FinishBufferedProcess();
                            return;
                        }

                        //Otherwise put the loaded file into a hash.
                        Hashtable fileData = (Hashtable)fastJSON.JSON.Parse(System.Text.Encoding.UTF8.GetString(bytes));

                        //creates a new item widget in the item list on the right
                        CreateAncientItem(fileData);
                        if (!LoadedAncients.ContainsKey(url))
                        {
                            LoadedAncients.Add(url, fileData);
                        }

                        IncrementCurrentItemNumber();

                        ContentManager.Instance.FinishBufferedProcess();
                    },
                    (url, error) =>
                    {
                        log.Error(String.Format("Could not load {0}. Error {1}", url, error));

                        isMissing = true;
                        CreateMissingAncientItem();
                        IncrementCurrentItemNumber();
                        ContentManager.Instance.FinishBufferedProcess();
                    }, true);

                    bufferedProcesses.Remove(bProc);
                }, new object[] { ancientFilePath, proc });

                bufferedProcesses.Add(proc);
            }
            else
            {
                // Already-parsed data builds the row synchronously and counts it.
                CreateAncientItem(LoadedAncients[ancientFilePath]);
                IncrementCurrentItemNumber();
            }
        }

        for (int i = 0; i < armyToDuplicate.selectedGolems.Length; i++)
        {
            GolemArcana.GolemSelection golemSel = armyToDuplicate.selectedGolems[i];
            string golemFilePath = ContentManager.Instance.GetJSONDataFileByName(golemSel.golemId);

            // For a missing golem, CreateMissingGolemItem counts its knights and relic and this
            // branch counts the golem itself, so the total still reaches itemCount.
            if (string.IsNullOrEmpty(golemFilePath))
            {
                isMissing = true;
                //CreateMissingGolemItem increments currentItemNum for the golem's knights and relic
                CreateMissingGolemItem(golemSel);
                invalidObjectsSB.AppendFormat("{0}, ", golemSel.golemId);
                IncrementCurrentItemNumber();
            }
            else
            {
                //after caching a golem, creates the golem in the item list on the right
                if (!LoadedGolems.ContainsKey(golemFilePath))
                {
                    ContentManager.BufferedProcess proc = null;
                    proc = ContentManager.Instance.AddBufferedProcess(delegate
                    {
                        ContentManager.BufferedProcess p = ContentManager.Instance.CurrentBufferedProcess;
                        string itempath = (string)p.args[0];
                        // The golem's selection rides along in args so that its knights and relic
                        // can be attached when the file arrives.
                        GolemArcana.GolemSelection _golemSel = (GolemArcana.GolemSelection)p.args[1];
                        ContentManager.BufferedProcess bProc = ((ContentManager.BufferedProcess)p.args[2]);

                        ContentManager.Instance.LoadContentAsync(itempath,
                        (url, bytes) =>
                        {
                            if (bytes == null)
                            {
                                isMissing = true;
                                CreateMissingGolemItem(_golemSel);
                                IncrementCurrentItemNumber();
                                ContentManager.Instance.FinishBufferedProcess();
                                return;
                            }

                            //Otherwise put the loaded file into a hash.
                            Hashtable fileData = (Hashtable)fastJSON.JSON.Parse(System.Text.Encoding.UTF8.GetString(bytes));

                            //creates the golem item (widget and golem data) from the Hashtable data that was extracted.
                            string temp = CreateGolemItem(fileData, _golemSel);
                            // temp holds the ids of knights or relics that CreateGolemItem could
                            // not resolve, comma-separated, or an empty string.
                            if (!string.IsNullOrEmpty(temp))
                            {
                                invalidObjectsSB.AppendFormat("{0}, ", temp);
                            }

                            if (!LoadedGolems.ContainsKey(url))
                            {
                                LoadedGolems.Add(url, fileData);
                            }

                            IncrementCurrentItemNumber();

                            ContentManager.Instance.FinishBufferedProcess();
                        },
                            (url, error) =>
                            {
                                log.Error(String.Format("Could not load {0}. Error {1}", url, error));

                                isMissing = true;
                                CreateMissingGolemItem(_golemSel);
                                IncrementCurrentItemNumber();
                                ContentManager.Instance.FinishBufferedProcess();
                            }, true);

                        bufferedProcesses.Remove(bProc);
                    }, new object[] { golemFilePath, golemSel, proc });

                    bufferedProcesses.Add(proc);
                }
                else
                {
                    string temp = CreateGolemItem(LoadedGolems[golemFilePath], golemSel);
                    if (!string.IsNullOrEmpty(temp))
                    {
                        invalidObjectsSB.AppendFormat("{0}, ", temp);
                    }
                    IncrementCurrentItemNumber();
                }

                // Buy-all state is recomputed after each resolved golem, and the last pass wins;
                // the button is hidden when any figure was missing so far.
                // UpdateBuyAllButtonStatus at the end of SelectArmy sets the button once more from
                // the row's ArmyIsValid.
                if (ArmyContainsUnpurchasedItems(armyRef) && !isMissing)
                {
                    lockIcon.SetActive(false);
                    buyAllButton.SetActive(true);

                    buyAllButtonButton.isEnabled = true;
                    int cost = GetCostOfAllUnpurchasedItems();

                    if (cost < 0)
                    {
                        cost *= -1; // we need to update the logic for pulling costs from the user...
                        buyAllButtonButton.isEnabled = false;
                        lockIcon.SetActive(true);
                    }
                    buyAllButtonCostLabel.text = cost.ToString() + " TALONS";
                }
                else
                {
                    buyAllButton.SetActive(false);
                }
            }
        }

        //Reposition item list
        r_scrollView.ResetPosition();

        // Any collected id raises a single error popup, and the list is also written to the error
        // log.
        string missingItems = invalidObjectsSB.ToString();
        if (!string.IsNullOrEmpty(missingItems))
        {
            Popup popup = Popup.CreateMe(Localize.Strings.T("Error Loading Data"), Localize.Strings.T("This Army uses Golems, Knights, or Ancient Ones that are not included in your current data set."), 12, null, null, Popup.PopupSize.Small, true);
            log.Error("Failed to load data: " + missingItems);
            popup.SetIsFullscreen(false);

            AddChild(popup);
        }

        // A row flagged as updated, meaning its stored version numbers no longer match the
        // content, is treated as modified. The save button then offers SAVE, so the new values can
        // be stored.
        if (army.IsUpdated)
        {
            SetIsModified(true);
        }

        if (selectedArmy != null)
        {
            UpdateBuyAllButtonStatus(selectedArmy.ArmyIsValid);
        }
    }

    /// <summary>
    /// Clears the selection and empties the right panel: the row highlight goes off, the title
    /// breadcrumb is hidden, every right row is destroyed and the model lists are emptied. The
    /// Loaded caches and originalArmyName are left as they are. Calling it with nothing selected
    /// only resets the panel.
    /// </summary>
    private void DeselectArmy()
    {
        if (selectedArmy != null)
        {
            selectedArmy.SetOff();
            selectedArmy = null;
        }

        armyTitleButton.SetActive(false);
        breadCrumbArrow.enabled = false;

        rightSection.SetActive(false);
        for (int i = 0; i < armyItems.Count; i++)
        {
            armyItems[i].gameObject.transform.parent = null;
            armyItems[i].gameObject.SetActive(false);
            UnityEngine.Object.Destroy(armyItems[i].gameObject);
        }

        armyItems.Clear();
        CurrentGolems.Clear();
        CurrentAncients.Clear();
    }

    private void SetFactionLabels(UILabel label, UISprite sprite, GolemArcana.Faction faction)
    {
        // Unknown factions, including Faction_None, blank the label and leave the sprite showing
        // whatever it showed before.
        switch (faction)
        {
            case GolemArcana.Faction.Faction_Durani_Empire:
                label.text = Localize.Strings.T("DURANI EMPIRE");
                sprite.spriteName = "icon_factionDurani";
                break;
            case GolemArcana.Faction.Faction_Gudanna_Dominion:
                label.text = Localize.Strings.T("GUDANNA DOMINION");
                sprite.spriteName = "icon_factionGudanna";
                break;
            case GolemArcana.Faction.Faction_Mercenary_Kings:
                label.text = Localize.Strings.T("MERCENARY KINGS");
                sprite.spriteName = "icon_factionMercs";
                break;
            //We now use this pattern to reset the UI for error handling.
            default:
                label.text = "";
                break;
        }
    }

    #region Item Handling
    /// <summary>
    /// Opens the golem module for a new golem. This module hides, queued loads stop so their rows
    /// do not appear behind the child, and a null golem tells the child there is nothing to edit.
    /// </summary>
    public void OnAddGolem()
    {
        Hidden = true;
        for (int i = 0; i < bufferedProcesses.Count; i++)
        {
            LazySingletonBehavior<ContentManager>.Instance.StopBufferedProccess(bufferedProcesses[i]);
        }
        bufferedProcesses.Clear();

        golemModule = ArmyBuilderGolemModuleV7.CreateMe();
        AddChild(golemModule);
        golemModule.SetData(this, null);
    }

    /// <summary>
    /// Same flow as OnAddGolem, for the Ancient One module.
    /// </summary>
    public void OnAddAncientOne()
    {
        Hidden = true;
        for (int i = 0; i < bufferedProcesses.Count; i++)
        {
            LazySingletonBehavior<ContentManager>.Instance.StopBufferedProccess(bufferedProcesses[i]);
        }
        bufferedProcesses.Clear();
        ancientModule = ArmyBuilderAncientModuleV7.CreateMe();
        AddChild(ancientModule);
        ancientModule.SetData(this, null);
    }

    /// <summary>
    /// Opens the matching child module for an existing row. Placeholder rows for missing figures
    /// carry neither a golem nor an Ancient One and are ignored. The row is remembered so that
    /// OnSaveGolem can reset its knight check.
    /// </summary>
    public void OnEditArmyItem(ArmyBuilderArmyItemWidgetV7 item)
    {
        if (item.golem == null && item.ancient == null)
        {
            return;
        }

        Hidden = true;

        for (int i = 0; i < bufferedProcesses.Count; i++)
        {
            LazySingletonBehavior<ContentManager>.Instance.StopBufferedProccess(bufferedProcesses[i]);
        }
        bufferedProcesses.Clear();

        if (item.golem != null)
        {
            golemModule = ArmyBuilderGolemModuleV7.CreateMe();
            AddChild(golemModule);
            golemModule.SetData(this, item.golem);
        }
        else if (item.ancient != null)
        {
            ancientModule = ArmyBuilderAncientModuleV7.CreateMe();
            AddChild(ancientModule);
            ancientModule.SetData(this, item.ancient);
        }

        editedArmyItem = item;
    }

    /// <summary>
    /// Removes a row and its figure from the army. For a golem, its carried relic, its knights and
    /// the golem itself leave tempAddedArmyItems and the caches before the golem leaves
    /// CurrentGolems; an Ancient One is handled the same way. A placeholder row is only destroyed
    /// and does not mark the army modified.
    /// </summary>
    public void RemoveArmyItem(ArmyBuilderArmyItemWidgetV7 removeItem)
    {
        if (removeItem.golem != null)
        {
            string dataFilePath = string.Empty;

            if (removeItem.golem.CarriedRelic != null)
            {
                if (tempAddedArmyItems.ContainsKey(removeItem.golem.CarriedRelic.FigureNumber))
                {
                    tempAddedArmyItems.Remove(removeItem.golem.CarriedRelic.FigureNumber);
                }

                dataFilePath = ContentManager.Instance.GetJSONDataFileByName(removeItem.golem.CarriedRelic.FigureNumber);
                if (LoadedRelics.ContainsKey(dataFilePath))
                {
                    LoadedRelics.Remove(dataFilePath);
                }
            }

            if (removeItem.golem.KnightCount > 0)
            {
                for (int i = 0; i < removeItem.golem.KnightCount; i++)
                {
                    if (tempAddedArmyItems.ContainsKey(removeItem.golem.knights[i].FigureNumber))
                    {
                        tempAddedArmyItems.Remove(removeItem.golem.knights[i].FigureNumber);
                    }

                    dataFilePath = ContentManager.Instance.GetJSONDataFileByName(removeItem.golem.knights[i].FigureNumber);
                    if (LoadedKnights.ContainsKey(dataFilePath))
                    {
                        LoadedKnights.Remove(dataFilePath);
                    }
                }
            }

            if (tempAddedArmyItems.ContainsKey(removeItem.golem.FigureNumber))
            {
                tempAddedArmyItems.Remove(removeItem.golem.FigureNumber);
            }

            dataFilePath = ContentManager.Instance.GetJSONDataFileByName(removeItem.golem.FigureNumber);
            if (LoadedGolems.ContainsKey(dataFilePath))
            {
                LoadedGolems.Remove(dataFilePath);
            }

            CurrentGolems.Remove(removeItem.golem);
            SetIsModified(true);
        }
        else if (removeItem.ancient != null)
        {
            if (tempAddedArmyItems.ContainsKey(removeItem.ancient.FigureNumber))
            {
                tempAddedArmyItems.Remove(removeItem.ancient.FigureNumber);
            }

            string dataFilePath = ContentManager.Instance.GetJSONDataFileByName(removeItem.ancient.FigureNumber);
            if (LoadedAncients.ContainsKey(dataFilePath))
            {
                LoadedAncients.Remove(dataFilePath);
            }

            CurrentAncients.Remove(removeItem.ancient);
            SetIsModified(true);
        }

        for (int i = 0; i < armyItems.Count; i++)
        {
            ArmyBuilderArmyItemWidgetV7 tracker = armyItems[i];
            if (tracker == removeItem)
            {
                armyItems[i].gameObject.transform.parent = null;
                armyItems[i].gameObject.SetActive(false);
                UnityEngine.Object.Destroy(armyItems[i].gameObject);

                armyItems.RemoveAt(i);
                r_listGrid.repositionNow = true;
                break;
            }
        }
    }

    /// <summary>
    /// Called by the golem module when the edited golem is deleted. This module shows again, the
    /// child is pooled and the army is marked modified. The row whose golem is that same object is
    /// destroyed before the golem leaves CurrentGolems.
    /// </summary>
    public void OnDeleteGolem(GolemArcana.Golem golem)
    {
        Hidden = false;
        SetRepresentationActive(Visible);
        golemModule.Pool();
        golemModule = null;
        SetIsModified(true);

        for (int i = 0; i < armyItems.Count; i++)
        {
            ArmyBuilderArmyItemWidgetV7 tracker = armyItems[i];
            if (tracker.golem == golem)
            {
                armyItems[i].gameObject.transform.parent = null;
                armyItems[i].gameObject.SetActive(false);
                UnityEngine.Object.Destroy(armyItems[i].gameObject);

                armyItems.RemoveAt(i);
                r_listGrid.repositionNow = true;
                break;
            }
        }

        CurrentGolems.Remove(golem);
    }

    /// <summary>
    /// Ancient One counterpart of OnDeleteGolem, matching rows by object reference.
    /// </summary>
    public void OnDeleteAncient(GolemArcana.AncientOne ancient)
    {
        Hidden = false;
        SetRepresentationActive(Visible);
        ancientModule.Pool();
        ancientModule = null;
        SetIsModified(true);

        for (int i = 0; i < armyItems.Count; i++)
        {
            ArmyBuilderArmyItemWidgetV7 tracker = armyItems[i];
            if (tracker.ancient == ancient)
            {
                armyItems[i].gameObject.transform.parent = null;
                armyItems[i].gameObject.SetActive(false);
                UnityEngine.Object.Destroy(armyItems[i].gameObject);

                armyItems.RemoveAt(i);
                r_listGrid.repositionNow = true;
                break;
            }
        }

        CurrentAncients.Remove(ancient);
    }

    /// <summary>
    /// Called when the golem module saves. An edit replaces the old golem object: the old one is
    /// removed and the new one appended, so it moves to the end and gets a later armyOrderIdx on
    /// the next save. Example: [A, B, C] with A edited becomes [B, C, A'] while the row stays in
    /// place. A new golem gets a new row, and its figures are recorded in tempAddedArmyItems.
    /// </summary>
    public void OnSaveGolem(GolemArcana.Golem golem, GolemArcana.Golem editGolem)
    {
        Hidden = false;
        SetRepresentationActive(Visible);
        golemModule.Pool();
        golemModule = null;
        SetIsModified(true);

        if (editGolem != null)
        {
            for (int i = 0; i < armyItems.Count; i++)
            {
                ArmyBuilderArmyItemWidgetV7 tracker = armyItems[i];
                if (tracker.golem == editGolem)
                {
                    CurrentGolems.Remove(tracker.golem);
                    CurrentGolems.Add(golem);
                    tracker.SetData(this, golem);

                    if (editedArmyItem != null)
                    {
                        editedArmyItem.knightStatusChecked = false;
                    }
                    break;
                }
            }
        }
        else
        {
            CreateGolemItem(golem);
            // Records figures added this session; a figure id added again keeps a single entry.
            tempAddedArmyItems[golem.FigureNumber] = string.Empty;

            if (golem.knights.Count > 0)
            {
                foreach (GolemArcana.Knight knight in golem.knights)
                {
                    string k = knight.FigureNumber;
                    tempAddedArmyItems[k] = string.Empty;
                }
            }

            if (golem.CarriedRelic != null)
            {
                tempAddedArmyItems[golem.CarriedRelic.FigureNumber] = string.Empty;
            }
        }
    }

    /// <summary>
    /// Ancient One counterpart of OnSaveGolem. Unlike the golem path, it records a new ancient with
    /// Add, which throws ArgumentException when that figure id is already a key in
    /// tempAddedArmyItems.
    /// </summary>
    public void OnSaveAncient(GolemArcana.AncientOne ancient, GolemArcana.AncientOne editAncient)
    {
        Hidden = false;
        SetRepresentationActive(Visible);
        ancientModule.Pool();
        ancientModule = null;
        SetIsModified(true);

        if (editAncient != null)
        {
            for (int i = 0; i < armyItems.Count; i++)
            {
                ArmyBuilderArmyItemWidgetV7 tracker = armyItems[i];
                if (tracker.ancient == editAncient)
                {
                    CurrentAncients.Remove(tracker.ancient);
                    CurrentAncients.Add(ancient);
                    tracker.SetData(this, ancient);
                    break;
                }
            }
        }
        else
        {
            CreateAncientItem(ancient);
            tempAddedArmyItems.Add(ancient.FigureNumber, string.Empty);
        }
    }

    /// <summary>
    /// Called when a knight changes in the golem module. The removed knight's cached JSON is
    /// dropped. The added knight goes through CreateKnight with no golem, which loads or parses it
    /// but attaches it to nothing, and also increments currentItemNum.
    /// </summary>
    public void OnUpdateKnight(string removed, string added)
    {
        if (!string.IsNullOrEmpty(removed))
        {
            string dataFilePath = ContentManager.Instance.GetJSONDataFileByName(removed);
            if (LoadedKnights.ContainsKey(dataFilePath))
            {
                LoadedKnights.Remove(dataFilePath);
            }
        }

        if (!string.IsNullOrEmpty(added))
        {
            CreateKnight(added);
        }
    }

    /// <summary>
    /// Relic counterpart of OnUpdateKnight. CreateRelic also caches the loaded relic's JSON in
    /// LoadedRelics.
    /// </summary>
    public void OnUpdateRelic(string removed, string added)
    {
        if (!string.IsNullOrEmpty(removed))
        {
            string dataFilePath = ContentManager.Instance.GetJSONDataFileByName(removed);
            if (LoadedRelics.ContainsKey(dataFilePath))
            {
                LoadedRelics.Remove(dataFilePath);
            }
        }

        if (!string.IsNullOrEmpty(added))
        {
            CreateRelic(added);
        }
    }

    /// <summary>
    /// Ancient One counterpart. The added id is only preloaded into LoadedAncients through
    /// CacheAncientData, without building a row.
    /// </summary>
    public void OnUpdateAncient(string removed, string added)
    {
        if (!string.IsNullOrEmpty(removed))
        {
            string dataFilePath = ContentManager.Instance.GetJSONDataFileByName(removed);
            if (LoadedAncients.ContainsKey(dataFilePath))
            {
                LoadedAncients.Remove(dataFilePath);
            }
        }

        if (!string.IsNullOrEmpty(added))
        {
            CacheAncientData(added);
        }
    }
    #endregion

    #region Item Creation
    /// <summary>
    /// Builds a golem from parsed JSON, adds it to CurrentGolems and creates its row, then attaches
    /// the selection's knights and relic. Those may arrive later through queued loads, so the row
    /// can appear before its knights. Returns the comma-separated ids that could not be resolved,
    /// and flags the row for a missing knight or relic.
    /// </summary>
    private string CreateGolemItem(Hashtable json, GolemArcana.GolemSelection golemSel)
    {
        GolemArcana.Golem golem = new GolemArcana.Golem();
        golem.FromJSON(json, environment, null);
        System.Text.StringBuilder errorGolems = new System.Text.StringBuilder();

        CurrentGolems.Add(golem);
        GameObject go = Instantiate(armyBuilderArmyItemPrefab) as GameObject;
        go.transform.parent = r_listGrid.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        ArmyBuilderArmyItemWidgetV7 tracker = go.GetComponent<ArmyBuilderArmyItemWidgetV7>();
        armyItems.Add(tracker);
        tracker.SetData(this, golem);
        // The updated flag compares the figure against the version numbers stored in the selected
        // army, so selectedArmy must be set.
        tracker.SetIsGolemUpdated(CheckUpdated(((GolemArcana.ArmyReference)selectedArmy.data).Makeup.selectedVersionNumbers, golem.FigureNumber));

        r_listGrid.repositionNow = true;

        //Attach knights
        if (golemSel.assignedKnights != null)
        {
            for (int i = 0; i < golemSel.assignedKnights.Length; i++)
            {
                string attachedKnight = CreateKnight(golemSel.assignedKnights[i], golem);
                if (!string.IsNullOrEmpty(attachedKnight))
                {
                    tracker.SetIsKnightMissing(true);
                    errorGolems.AppendFormat("{0}, ", attachedKnight);
                }
            }
        }
        //Attach relic
        if (!string.IsNullOrEmpty(golemSel.assignedRelic))
        {
            string attachedRelic = CreateRelic(golemSel.assignedRelic, golem);
            if (!string.IsNullOrEmpty(attachedRelic))
            {
                tracker.SetIsRelicMissing(true);
                errorGolems.AppendFormat("{0}, ", attachedRelic);
            }
        }

        return errorGolems.ToString();
    }

    /// <summary>
    /// Overload for a golem that the golem module already built. Its knights and relic come with
    /// it, so nothing is loaded and nothing is counted.
    /// </summary>
    private void CreateGolemItem(GolemArcana.Golem golem)
    {
        CurrentGolems.Add(golem);
        GameObject go = Instantiate(armyBuilderArmyItemPrefab) as GameObject;
        go.transform.parent = r_listGrid.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        ArmyBuilderArmyItemWidgetV7 tracker = go.GetComponent<ArmyBuilderArmyItemWidgetV7>();
        armyItems.Add(tracker);
        tracker.SetData(this, golem);
        tracker.SetIsGolemUpdated(CheckUpdated(((GolemArcana.ArmyReference)selectedArmy.data).Makeup.selectedVersionNumbers, golem.FigureNumber));

        r_listGrid.repositionNow = true;
    }

    /// <summary>
    /// Placeholder row for a golem whose data is missing. It adds no golem to CurrentGolems, so
    /// saving drops it, and it counts the golem's knights and relic itself. Example: two knights
    /// and a relic add three counts here, and the caller adds the fourth for the golem.
    /// </summary>
    private void CreateMissingGolemItem(GolemArcana.GolemSelection golemSelection)
    {
        GameObject go = Instantiate(armyBuilderArmyItemPrefab) as GameObject;
        go.transform.parent = r_listGrid.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        ArmyBuilderArmyItemWidgetV7 tracker = go.GetComponent<ArmyBuilderArmyItemWidgetV7>();
        armyItems.Add(tracker);
        tracker.SetMissingGolemData(this);

        //Increment current item for knights and relics
        if (golemSelection.assignedKnights != null)
        {
            for (int i = 0; i < golemSelection.assignedKnights.Length; i++)
            {
                IncrementCurrentItemNumber();
            }
        }

        if (!string.IsNullOrEmpty(golemSelection.assignedRelic))
        {
            IncrementCurrentItemNumber();
        }
    }

    /// <summary>
    /// Resolves one knight and attaches it to the golem when one is given. An empty id or an
    /// unknown data path counts the knight, sets isMissing and returns the id. Cached JSON builds
    /// the knight at once; otherwise a load is queued. Returns an empty string when nothing is
    /// missing at call time.
    /// </summary>
    private string CreateKnight(string id, GolemArcana.Golem golem = null)
    {
        if (string.IsNullOrEmpty(id))
        {
            isMissing = true;
            IncrementCurrentItemNumber();
            return id;
        }

        string dataFilePath = ContentManager.Instance.GetJSONDataFileByName(id);
        GolemArcana.Knight knight = null;
        if (string.IsNullOrEmpty(dataFilePath))
        {
            isMissing = true;
            IncrementCurrentItemNumber();
            return id;
        }

        if (!LoadedKnights.ContainsKey(dataFilePath))
        {
            ContentManager.BufferedProcess proc = null;
            proc = ContentManager.Instance.AddBufferedProcess(delegate
            {
                ContentManager.BufferedProcess p = ContentManager.Instance.CurrentBufferedProcess;
                string itempath = (string)p.args[0];
                GolemArcana.Golem _golem = (GolemArcana.Golem)p.args[1];
                ContentManager.BufferedProcess bProc = ((ContentManager.BufferedProcess)p.args[2]);

                ContentManager.Instance.LoadContentAsync(itempath,
                (url, bytes) =>
                {
                    if (bytes == null)
                    {
                        IncrementCurrentItemNumber();
                        ContentManager.Instance.FinishBufferedProcess();
                        return;
                    }
                    Hashtable fileData = (Hashtable)fastJSON.JSON.Parse(System.Text.Encoding.UTF8.GetString(bytes));
                    // Files tagged with a developmentState are only used when that state's bits
                    // overlap DebugModule.activeDevelopmentStates. For example, a mask of 3
                    // rejects a state whose value is 4, since 3 & 4 is 0. A rejected knight is
                    // still counted but never attached.
                    if (fileData.ContainsKey("developmentState"))
                    {
                        DevelopmentState devState = (DevelopmentState)Enum.Parse(typeof(DevelopmentState), (string)fileData["developmentState"]);
                        if ((DebugModule.activeDevelopmentStates & (int)devState) == 0)
                        {
                            IncrementCurrentItemNumber();
                            ContentManager.Instance.FinishBufferedProcess();
                            return;
                        }
                    }
                    knight = new GolemArcana.Knight(null);
                    knight.FromJSON(fileData, environment);

                    if (_golem != null)
                    {
                        _golem.AddKnight(knight);
                    }

                    IncrementCurrentItemNumber();
                    ContentManager.Instance.FinishBufferedProcess();
                },
                (url, error) =>
                {
                    log.Error(String.Format("Could not load {0}. Error {1}", url, error));

                    IncrementCurrentItemNumber();
                    ContentManager.Instance.FinishBufferedProcess();
                }, true);

                bufferedProcesses.Remove(bProc);
            }, new object[] { dataFilePath, golem, proc });

            bufferedProcesses.Add(proc);
        }
        else
        {
            knight = new GolemArcana.Knight(null);
            knight.FromJSON(LoadedKnights[dataFilePath], environment);

            if (golem != null)
            {
                golem.AddKnight(knight);
            }

            IncrementCurrentItemNumber();
        }

        return string.Empty;
    }

    /// <summary>
    /// Relic counterpart of CreateKnight for the golem's carried relic, with the same missing,
    /// development-state and counting rules. A relic loaded from file is also cached in
    /// LoadedRelics.
    /// </summary>
    private string CreateRelic(string id, GolemArcana.Golem golem = null)
    {
        string dataFilePath = ContentManager.Instance.GetJSONDataFileByName(id);
        GolemArcana.Relic relic = null;
        if (string.IsNullOrEmpty(dataFilePath))
        {
            isMissing = true;
            IncrementCurrentItemNumber();
            return id;
        }

        if (!LoadedRelics.ContainsKey(dataFilePath))
        {
            ContentManager.BufferedProcess proc = null;
            proc = ContentManager.Instance.AddBufferedProcess(delegate
            {
                ContentManager.BufferedProcess p = ContentManager.Instance.CurrentBufferedProcess;
                string itempath = (string)p.args[0];
                GolemArcana.Golem _golem = (GolemArcana.Golem)p.args[1];
                ContentManager.BufferedProcess bProc = ((ContentManager.BufferedProcess)p.args[2]);

                ContentManager.Instance.LoadContentAsync(itempath,
                (url, bytes) =>
                {
                    if (bytes == null)
                    {
                        IncrementCurrentItemNumber();
                        ContentManager.Instance.FinishBufferedProcess();
                        return;
                    }
                    Hashtable fileData = (Hashtable)fastJSON.JSON.Parse(System.Text.Encoding.UTF8.GetString(bytes));
                    if (fileData.ContainsKey("developmentState"))
                    {
                        DevelopmentState devState = (DevelopmentState)Enum.Parse(typeof(DevelopmentState), (string)fileData["developmentState"]);
                        if ((DebugModule.activeDevelopmentStates & (int)devState) == 0)
                        {
                            IncrementCurrentItemNumber();
                            ContentManager.Instance.FinishBufferedProcess();
                            return;
                        }
                    }
                    relic = new GolemArcana.Relic(null);
                    relic.FromJSON(fileData, environment);
                    if (!LoadedRelics.ContainsKey(url))
                    {
                        LoadedRelics.Add(url, fileData);
                    }

                    if (_golem != null)
                    {
                        _golem.AddRelic(relic);
                    }

                    IncrementCurrentItemNumber();
                    ContentManager.Instance.FinishBufferedProcess();
                },
                (url, error) =>
                {
                    log.Error(String.Format("Could not load {0}. Error {1}", url, error));

                    IncrementCurrentItemNumber();
                    ContentManager.Instance.FinishBufferedProcess();
                }, true);

                bufferedProcesses.Remove(bProc);
            }, new object[] { dataFilePath, golem, proc });

            bufferedProcesses.Add(proc);
        }
        else
        {
            relic = new GolemArcana.Relic(null);
            relic.FromJSON(LoadedRelics[dataFilePath], environment);

            if (golem != null)
            {
                golem.AddRelic(relic);
            }

            IncrementCurrentItemNumber();
        }

        return string.Empty;
    }

    /// <summary>
    /// Builds an Ancient One from parsed JSON, adds it to CurrentAncients and creates its row. The
    /// row is flagged as updated when its content no longer matches the selected army's stored
    /// versions.
    /// </summary>
    private void CreateAncientItem(Hashtable json)
    {
        //First convert our current hashtable into an Ancient
        GolemArcana.AncientOne ancient = new GolemArcana.AncientOne();
        ancient.FromJSON(json, environment);
        CurrentAncients.Add(ancient);

        //Then instantiate the widget from the prefab, and attach it to the right grid
        GameObject go = Instantiate(armyBuilderArmyItemPrefab) as GameObject;
        go.transform.parent = r_listGrid.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        ArmyBuilderArmyItemWidgetV7 tracker = go.GetComponent<ArmyBuilderArmyItemWidgetV7>();
        armyItems.Add(tracker);
        tracker.SetData(this, ancient);
        tracker.SetIsAncientUpdated(CheckUpdated(((GolemArcana.ArmyReference)selectedArmy.data).Makeup.selectedVersionNumbers, ancient.FigureNumber));

        r_listGrid.repositionNow = true;
    }

    /// <summary>
    /// Overload for an Ancient One that the child module already built.
    /// </summary>
    private void CreateAncientItem(GolemArcana.AncientOne ancient)
    {
        CurrentAncients.Add(ancient);
        GameObject go = Instantiate(armyBuilderArmyItemPrefab) as GameObject;
        go.transform.parent = r_listGrid.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        ArmyBuilderArmyItemWidgetV7 tracker = go.GetComponent<ArmyBuilderArmyItemWidgetV7>();
        armyItems.Add(tracker);
        tracker.SetData(this, ancient);
        tracker.SetIsAncientUpdated(CheckUpdated(((GolemArcana.ArmyReference)selectedArmy.data).Makeup.selectedVersionNumbers, ancient.FigureNumber));

        r_listGrid.repositionNow = true;
    }

    /// <summary>
    /// Placeholder row for a missing Ancient One. Nothing is added to CurrentAncients, so it exists
    /// for display only and is gone after a save. The caller does the counting.
    /// </summary>
    private void CreateMissingAncientItem()
    {
        GameObject go = Instantiate(armyBuilderArmyItemPrefab) as GameObject;
        go.transform.parent = r_listGrid.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        ArmyBuilderArmyItemWidgetV7 tracker = go.GetComponent<ArmyBuilderArmyItemWidgetV7>();
        armyItems.Add(tracker);
        tracker.SetMissingAncientData(this);
    }

    /// <summary>
    /// Preloads an Ancient One's JSON into LoadedAncients without building a row or attaching it. A
    /// missing data path sets isMissing.
    /// </summary>
    private void CacheAncientData(string id)
    {
        string dataFilePath = ContentManager.Instance.GetJSONDataFileByName(id);

        if (string.IsNullOrEmpty(dataFilePath))
        {
            isMissing = true;
        }

        if (!LoadedAncients.ContainsKey(dataFilePath))
        {
            ContentManager.BufferedProcess proc = null;
            proc = ContentManager.Instance.AddBufferedProcess(delegate
            {
                ContentManager.BufferedProcess p = ContentManager.Instance.CurrentBufferedProcess;
                string itempath = (string)p.args[0];
                ContentManager.BufferedProcess bProc = ((ContentManager.BufferedProcess)p.args[1]);

                ContentManager.Instance.LoadContentAsync(itempath,
                (url, bytes) =>
                {
                    if (bytes == null)
                    {
                        IncrementCurrentItemNumber();
                        ContentManager.Instance.FinishBufferedProcess();
                        return;
                    }
                    Hashtable fileData = (Hashtable)fastJSON.JSON.Parse(System.Text.Encoding.UTF8.GetString(bytes));
                    if (fileData.ContainsKey("developmentState"))
                    {
                        DevelopmentState devState = (DevelopmentState)Enum.Parse(typeof(DevelopmentState), (string)fileData["developmentState"]);
                        if ((DebugModule.activeDevelopmentStates & (int)devState) == 0)
                        {
                            ContentManager.Instance.FinishBufferedProcess();
                            return;
                        }
                    }
                    if (!LoadedAncients.ContainsKey(url))
                    {
                        LoadedAncients.Add(url, fileData);
                    }

                    ContentManager.Instance.FinishBufferedProcess();
                },
                (url, error) =>
                {
                    log.Error(String.Format("Could not load {0}. Error {1}", url, error));

                    IncrementCurrentItemNumber();
                    ContentManager.Instance.FinishBufferedProcess();
                }, true);

                bufferedProcesses.Remove(bProc);
            }, new object[] { dataFilePath, proc });

            bufferedProcesses.Add(proc);
        }
    }
    #endregion

    #region Save/Delete Functions

    /// <summary>
    /// Deletes the selected army after confirmation. It does nothing when no army is selected or
    /// when the reference says it cannot be deleted. OK removes the army from the account when
    /// there is one, from armyReferences, from the selection and from the list; each answer plays
    /// its own sound.
    /// </summary>
    public void OnDelete()
    {
        if (selectedArmy == null)
        {
            return;
        }

        GolemArcana.ArmyReference armyRef = (GolemArcana.ArmyReference)selectedArmy.data;

        if (!armyRef.CanDelete)
        {
            return;
        }

        Popup popup = Popup.CreateMe(Localize.Strings.T("Army Creator"), Localize.Strings.T("Are you sure you want to delete this army?\n{0}", armyRef.Makeup.uiRep.name), 12,
        () =>
        {
            SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);

            if (workingAccount != null)
            {
                workingAccount.DeleteArmy(armyRef);
            }

            armyReferences.Remove(armyRef);

            ArmyBuilderListItemWidgetV7 deadUnit = selectedArmy;
            DeselectArmy();
            DeleteArmyItemFromList(deadUnit);
        },
        delegate
        {
            SoundManager.PlaySound(SoundConstants.SFX_STYLUS_BACK_TAP_00);
        }, Popup.PopupSize.Small, true);

        popup.SetIsFullscreen(false);
        AddChild(popup);
    }

    /// <summary>
    /// Destroys the given row if it is in armiesListItems, matched by reference.
    /// RestrictWithinBounds pulls the scroll view back into range after the list got shorter.
    /// </summary>
    private void DeleteArmyItemFromList(ArmyBuilderListItemWidgetV7 item)
    {
        for (int j = 0; j < armiesListItems.Count; j++)
        {
            if (armiesListItems[j] == item)
            {
                item.gameObject.SetActive(false);
                item.gameObject.transform.parent = null;
                GameObject.Destroy(item.gameObject);

                armiesListItems.RemoveAt(j);
                l_listGrid.repositionNow = true;
                l_scrollView.RestrictWithinBounds(false);
                break;
            }
        }
    }

    /// <summary>
    /// Saves a modified army in place and duplicates an unmodified one, matching the SAVE/DUPLICATE
    /// label.
    /// </summary>
    public void OnSave()
    {
        if (selectedArmy == null)
        {
            return;
        }

        if (selectedArmy.IsModified)
        {
            SaveArmy();
        }
        else
        {
            DuplicateArmy();
        }
    }

    /// <summary>
    /// Checks run in order, and the first failure shows a popup and stops: there must be at least
    /// one golem, a valid name, no stored knight id containing NOT_SET, and an account that
    /// currently allows changes to this army. The makeup is then rebuilt from the edited lists,
    /// saved, shown in the list and reloaded.
    /// </summary>
    private void SaveArmy()
    {
        //first we need to check and see if there are any golem selected
        if (CurrentGolems.Count <= 0)
        {
            Popup popup = Popup.CreateMe(Localize.Strings.T("Army Creator Error"), Localize.Strings.T("An army must have AT LEAST one golem!"), 12, null, null, Popup.PopupSize.Small, true);
            popup.SetIsFullscreen(false);
            AddChild(popup);
            return;
        }

        //then check and enforce army name existance/uniqueness
        if (!ValidateArmyName(r_armyTitleInput.value))
        {
            return;
        }

        GolemArcana.ArmyReference currentARef = (GolemArcana.ArmyReference)selectedArmy.data;

        foreach (GolemArcana.GolemSelection sel in currentARef.Makeup.selectedGolems)
        {
            foreach (string name in sel.assignedKnights)
            {
                if (name.Contains("NOT_SET"))
                {
                    Popup popup = Popup.CreateMe(Localize.Strings.T("This army is broken."), Localize.Strings.T("Please delete this army and rebuild it completely"), null, null, Popup.PopupSize.Small, true);
                    popup.SetIsFullscreen(false);
                    AddChild(popup);
                    return;
                }
            }
        }

        if (workingAccount != null)
        {
            if (!workingAccount.CanAlterArmy(currentARef))
            {
                Popup popup = Popup.CreateMe(Localize.Strings.T("Army Is Currently Syncing."), Localize.Strings.T("Please try again in a few seconds."), null, null, Popup.PopupSize.Small, true);
                popup.SetIsFullscreen(false);
                AddChild(popup);
                return;
            }
        }

        //if validity checks are OK, then save
        GolemArcana.ArmyMakeup currentARefMakeup = currentARef.Makeup;
        currentARefMakeup.uiRep.name = r_armyTitleInput.value;
        originalArmyName = r_armyTitleInput.value; //once it is saved, then this name is original

        //The index of the golem in this array matters for action placement
        currentARefMakeup.selectedGolems = new GolemArcana.GolemSelection[CurrentGolems.Count];
        currentARefMakeup.selectedAncientOnes = new string[CurrentAncients.Count];
        currentARefMakeup.bannerData = selectedBannerData;

        //Tally Knights and Relics
        int knightCounter = 0;
        // These counts size the version array exactly. Example: golems with two and zero knights,
        // one relic and one Ancient One give 2 + 2 + 1 + 1 = 6 entries.
        int relicCounter = 0;
        for (int i = 0; i < CurrentGolems.Count; i++)
        {
            for (int j = 0; j < CurrentGolems[i].KnightCount; j++)
            {
                knightCounter++;
            }

            if (CurrentGolems[i].CarriedRelic != null)
            {
                relicCounter++;
            }
        }

        currentARefMakeup.selectedVersionNumbers = new GolemArcana.ArmyVersionNumbers[CurrentGolems.Count + knightCounter + relicCounter + CurrentAncients.Count];
        // psCounter walks the array in a fixed layout: each golem, then its knights, then its
        // relic, and all Ancient Ones last. With the example above the order is golem 1, knight,
        // knight, relic, golem 2, Ancient One.
        int psCounter = 0;

        for (int i = 0; i < CurrentGolems.Count; i++)
        {
            GolemArcana.Golem g = CurrentGolems[i];

            currentARefMakeup.selectedVersionNumbers[psCounter] = new GolemArcana.ArmyVersionNumbers()
            {
                dataId = g.FigureNumber,
                versionNumber = ContentManager.Instance.GetJSONDataVersionNumberByName(g.FigureNumber),
                hash = ContentManager.Instance.GetJSONDataHashByName(g.FigureNumber)
            };
            psCounter++;

            string[] tempKnightIds = new string[g.KnightCount];

            for (int j = 0; j < g.KnightCount; j++)
            {
                GolemArcana.Knight knight = g.GetKnight(j);
                tempKnightIds[j] = knight.FigureNumber;

                currentARefMakeup.selectedVersionNumbers[psCounter] = new GolemArcana.ArmyVersionNumbers()
                {
                    dataId = tempKnightIds[j],
                    versionNumber = ContentManager.Instance.GetJSONDataVersionNumberByName(tempKnightIds[j]),
                    hash = ContentManager.Instance.GetJSONDataHashByName(tempKnightIds[j])
                };
                psCounter++;
            }

            //Have to set string to empty if not available or else exception.
            string tempRelicId = string.Empty;
            if (g.CarriedRelic != null)
            {
                GolemArcana.Relic relic = g.CarriedRelic;
                tempRelicId = relic.FigureNumber;

                currentARefMakeup.selectedVersionNumbers[psCounter] = new GolemArcana.ArmyVersionNumbers()
                {
                    dataId = tempRelicId,
                    versionNumber = ContentManager.Instance.GetJSONDataVersionNumberByName(tempRelicId),
                    hash = ContentManager.Instance.GetJSONDataHashByName(tempRelicId)
                };
                psCounter++;
            }

            // armyOrderIdx is the golem's position in CurrentGolems, the same as its index in
            // selectedGolems.
            currentARefMakeup.selectedGolems[i] = new GolemArcana.GolemSelection()
            {
                golemId = g.FigureNumber,
                armyOrderIdx = i,
                assignedKnights = tempKnightIds,
                assignedRelic = tempRelicId
            };
        }

        for (int i = 0; i < CurrentAncients.Count; i++)
        {
            GolemArcana.AncientOne a = CurrentAncients[i];
            currentARefMakeup.selectedAncientOnes[i] = a.FigureNumber;

            currentARefMakeup.selectedVersionNumbers[psCounter] = new GolemArcana.ArmyVersionNumbers()
            {
                dataId = a.FigureNumber,
                versionNumber = ContentManager.Instance.GetJSONDataVersionNumberByName(a.FigureNumber),
                hash = ContentManager.Instance.GetJSONDataHashByName(a.FigureNumber)
            };
            psCounter++;
        }

        // The stored point value is recomputed from the edited lists, so
        // IncrementCurrentItemNumber finds a match the next time this army loads.
        currentARefMakeup.buildPointValue = CalculateArmyPointValue();
        currentARef.Makeup = currentARefMakeup;

        //Save to the account if available
        if (workingAccount != null)
        {
            log.Warn("Saving Army to Account");
            workingAccount.SaveArmy(currentARef);
        }
        else
        {
            log.Warn("Not saving army to account");

        }
        // After saving, the row text and updated flag are rewritten and both flags are cleared.
        // SelectArmy then reloads the right panel from the saved makeup, which also resets
        // originalArmyName and the right rows. Placeholder rows are gone after this, since they
        // never entered the lists that were saved.
        WriteDataForListWidget(selectedArmy, currentARef);
        Popup copyPopup = Popup.CreateMe(Localize.Strings.T("Army Creator"), Localize.Strings.T("Army saved!"), 12, null, null, Popup.PopupSize.Small, true);
        copyPopup.SetIsFullscreen(false);
        AddChild(copyPopup);
        SetIsModified(false);
        SetIsUpdated(false);
        selectedArmy.SetArmyValues(ArmyContainsUnpurchasedItems(currentARef), currentARefMakeup.buildPointValue, armyPointValue);

        SelectArmy(selectedArmy);
        RefreshArmyListValues();

        return;
    }

    /// <summary>
    /// Copies the selected army under a free name. A new row and reference are created, the
    /// reference is saved to the account when there is one, and the copy is selected. Description
    /// and icon are emptied on the makeup handed to the new reference.
    /// </summary>
    private void DuplicateArmy()
    {
        GolemArcana.ArmyReference armyRef = (GolemArcana.ArmyReference)selectedArmy.data;

        // Example: with Alpha and Alpha (1) already present, the copy of Alpha is named Alpha (2).
        string tempName = GetNameForCollision(armyRef);

        GameObject newListItemObj = Instantiate(listItemPrefab) as GameObject;
        newListItemObj.transform.parent = l_listGrid.transform;
        newListItemObj.transform.localPosition = Vector3.zero;
        newListItemObj.transform.localScale = Vector3.one;

        l_listGrid.repositionNow = true;

        ArmyBuilderListItemWidgetV7 com = newListItemObj.GetComponent<ArmyBuilderListItemWidgetV7>();
        armiesListItems.Add(com);

        //Copy data over
        GolemArcana.ArmyMakeup armyMakeup = armyRef.Makeup;
        armyMakeup.uiRep.name = tempName; //currently we can't copy images onto disk, so this references the previously saved image
        armyMakeup.uiRep.description = string.Empty;
        armyMakeup.uiRep.icon = string.Empty;
        GolemArcana.ArmyReference newRef = new GolemArcana.ArmyReference(armyMakeup, workingAccount);

        com.SetData(armyMakeup.uiRep.name, armyMakeup.buildPointValue.ToString(), newRef, false);
        com.Button.onClick.Add(new EventDelegate(this, "OnArmyPress"));
        com.SetOff();
        armyReferences.Add(newRef);

        if (workingAccount != null)
        {
            log.Warn("Saving duplicated army to account");
            workingAccount.SaveArmy(newRef);
        }
        else
        {
            log.Warn("Not saving duplicated army to account");
        }

        //Select the recently added reference
        SelectArmy(com);
    }

    /// <summary>
    /// Refuses a save when there is no account or the name is empty. Keeping the loaded name passes
    /// without a uniqueness check, since it would always match the army itself. Any other name must
    /// not equal an existing army name on any tab.
    /// </summary>
    private bool ValidateArmyName(string armyName)
    {
        if (workingAccount == null)
        {
            log.Error("workingAccount is null while tring to save an army!");
            Popup popupNull = Popup.CreateMe(Localize.Strings.T("Account Error"), Localize.Strings.T("There was an error accessing your Account while trying to save this Army."), 12, null, null, Popup.PopupSize.Small, true);
            popupNull.SetIsFullscreen(false);
            AddChild(popupNull);
            return false;
        }

        if (string.IsNullOrEmpty(armyName))
        {
            log.Info("Army name is empty!");
            Popup popup_empty = Popup.CreateMe(Localize.Strings.T("Army Name Invalid"), Localize.Strings.T("You must enter a name for this army!"), null, null, Popup.PopupSize.Small, true);
            popup_empty.SetIsFullscreen(false);
            AddChild(popup_empty);
            return false;
        }

        if (armyName == originalArmyName)
        {
            return true;
        }

        if (ArmyExists(armyName))
        {
            log.Info("Army name " + armyName + " already exists for account!");
            Popup popup1250 = Popup.CreateMe(Localize.Strings.T("Army Name Invalid"), Localize.Strings.T("The name for your army must be unique!"), null, null, Popup.PopupSize.Small, true);
            popup1250.SetIsFullscreen(false);
            AddChild(popup1250);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Writes the army name, stored build points and reference into a row. It then flags the row as
    /// updated when any stored version entry no longer matches the content.
    /// </summary>
    private void WriteDataForListWidget(ArmyBuilderListItemWidgetV7 com, GolemArcana.ArmyReference currentAR)
    {
        //Write data for updated version of item
        string tempStringName = string.Empty;

        com.SetData(tempStringName + currentAR.Makeup.uiRep.name,
            currentAR.Makeup.buildPointValue.ToString(),
            currentAR,
            false);

        //Determine if new army needs updated flag
        if(currentAR.Makeup.selectedVersionNumbers != null)
        {
            for (int i = 0; i < currentAR.Makeup.selectedVersionNumbers.Length; i++)
            {
                GolemArcana.ArmyVersionNumbers ver = currentAR.Makeup.selectedVersionNumbers[i];
                string contentMD5 = ContentManager.Instance.GetJSONDataVersionNumberByName(ver.dataId);
                string contentHash = ContentManager.Instance.GetJSONDataHashByName(ver.dataId);
                // An entry counts as changed when the content has no version for that id, or when
                // the stored version is set and both version and hash differ. Example: stored
                // v1/h1 against current v2/h2 flags the row, while v2 with the unchanged hash h1
                // does not.
                if (string.IsNullOrEmpty(contentMD5) || (!string.IsNullOrEmpty(ver.versionNumber) && contentMD5 != ver.versionNumber && contentHash != ver.hash))
                {
                    com.SetIsUpdated(true);
                    break;
                }
            }
        }
    }

    private void WriteArmyFile(string path, string contents)
    {
        FileInfo playerArmiesPathFile = new FileInfo(path);
        if (!playerArmiesPathFile.Directory.Exists)
        {
            playerArmiesPathFile.Directory.Create();
        }

        System.IO.File.WriteAllText(path, contents);
    }
    #endregion

    #region New Army Popup Functions
    /// <summary>
    /// Faction buttons of the first popup step: each records its faction and moves to the name
    /// step.
    /// </summary>
    public void OnNewArmyFactionDurani()
    {
        newArmyFaction = GolemArcana.Faction.Faction_Durani_Empire;
        OnNewArmyShowNameInput();
    }

    public void OnNewArmyFactionGudanna()
    {
        newArmyFaction = GolemArcana.Faction.Faction_Gudanna_Dominion;
        OnNewArmyShowNameInput();
    }

    public void OnNewArmyFactionMercs()
    {
        newArmyFaction = GolemArcana.Faction.Faction_Mercenary_Kings;
        OnNewArmyShowNameInput();
    }

    /// <summary>
    /// Switches the popup to the name step, shows the chosen faction and clears any previously
    /// typed name.
    /// </summary>
    private void OnNewArmyShowNameInput()
    {
        newArmyEnterNameObject.SetActive(true);
        chooseFactionObject.SetActive(false);
        SetFactionLabels(enterNameFactionText, enterNameFactionIcon, newArmyFaction);
        enterNameTitleInput.value = string.Empty;
    }

    /// <summary>
    /// Back from the faction step closes the popup, while back from the name step returns to the
    /// faction step.
    /// </summary>
    public void OnNewArmyChooseFactionPopupBack()
    {
        newArmyPopupPanel.gameObject.SetActive(false);
    }

    public void OnNewArmyNameEntryPopupBack()
    {
        newArmyEnterNameObject.SetActive(false);
        chooseFactionObject.SetActive(true);
    }

    /// <summary>
    /// Creates a new army from the popup. A blank name becomes NEW ARMY, and a name already in
    /// armyReferences keeps the popup open with a warning. Otherwise a row and a makeup are built
    /// with no golems, no Ancient Ones, the chosen faction and the default banner. The army is
    /// selected and marked modified, so the save button reads SAVE and leaving asks first.
    /// </summary>
    public void OnNewArmyPopupSave()
    {
        string testArmyName = enterNameTitleInput.value;
        if (string.IsNullOrEmpty(testArmyName))
        {
            // Example: a second blank entry is also named NEW ARMY and is refused as a duplicate
            // until a name is typed.
            testArmyName = "NEW ARMY";
        }

        if (ArmyExists(testArmyName))
        {
            Popup popup = Popup.CreateMe(Localize.Strings.T("Army Name Already Exists!"), Localize.Strings.T("Please choose a different name for the army."), delegate ()
                {
                }, null, Popup.PopupSize.Small, true);
            popup.SetIsFullscreen(false);
            AddChild(popup);
            return;
        }

        newArmyPopupPanel.gameObject.SetActive(false);
        GameObject newListItemObj = Instantiate(listItemPrefab) as GameObject;
        newListItemObj.transform.parent = l_listGrid.transform;
        newListItemObj.transform.localPosition = Vector3.zero;
        newListItemObj.transform.localScale = Vector3.one;

        l_listGrid.repositionNow = true;

        ArmyBuilderListItemWidgetV7 com = newListItemObj.GetComponent<ArmyBuilderListItemWidgetV7>();
        armiesListItems.Add(com);

        GolemArcana.ArmyMakeup armyMakeup = new GolemArcana.ArmyMakeup();
        armyMakeup.uiRep.name = testArmyName;
        armyMakeup.uiRep.description = string.Empty;
        armyMakeup.uiRep.icon = string.Empty;
        armyMakeup.selectedGolems = new GolemArcana.GolemSelection[0];
        armyMakeup.selectedAncientOnes = new string[0];
        armyMakeup.declaredFaction = newArmyFaction;
        armyMakeup.bannerData = new int[] { -1, -1, -1, -1, -1, -1 };

        GolemArcana.ArmyReference armyRef = new GolemArcana.ArmyReference(armyMakeup, workingAccount);

        com.SetData(armyMakeup.uiRep.name, armyMakeup.buildPointValue.ToString(), armyRef, false);
        com.Button.onClick.Add(new EventDelegate(this, "OnArmyPress"));
        com.SetOff();
        armyReferences.Add(armyRef);

        SelectArmy(com);
        SetIsModified(true);
    }
    #endregion

    #region miscellaneous functions
    /// <summary>
    /// Finds a name not used by any reference: the plain name first, then name (1), name (2) and so
    /// on. After name (101) has been tried, the loop stops and returns that last candidate even
    /// when it is taken.
    /// </summary>
    private string GetNameForCollision(GolemArcana.ArmyReference currentArmy)
    {
        bool nameCollides = true;
        int currentDuplicateIndex = -1;
        string tempName = currentArmy.ArmyName;
        while (nameCollides)
        {

            if (currentDuplicateIndex > 100)
            {
                log.Warn("currentDuplicateIndex > 100");
                //Sanity
                break;
            }

            nameCollides = false;
            currentDuplicateIndex++;
            if (currentDuplicateIndex != 0)
            {
                tempName = currentArmy.ArmyName + " (" + currentDuplicateIndex + ")";
            }

            for (int j = 0; j < armyReferences.Count; j++)
            {
                GolemArcana.ArmyReference tempARef = armyReferences[j];
                if (tempARef.ArmyName == tempName)
                {
                    nameCollides = true;
                    break;
                }
            }
        }

        return tempName;
    }

    /// <summary>
    /// Exact, case-sensitive match over every reference, including armies hidden by the current
    /// tab.
    /// </summary>
    private bool ArmyExists(string armyName)
    {
        for (int i = 0; i < armyReferences.Count; i++)
        {
            if (armyReferences[i].ArmyName == armyName)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Tells whether a figure's content changed since the army stored it. No current version for
    /// the figure gives true. Otherwise the first stored entry for the figure decides, giving true
    /// only when its stored version is set and both version and hash differ. A null array, or a
    /// figure with no stored entry, gives false.
    /// </summary>
    public bool CheckUpdated(GolemArcana.ArmyVersionNumbers[] avn, string figureNumber)
    {
        if (avn != null)
        {
            string newHash = ContentManager.Instance.GetJSONDataVersionNumberByName(figureNumber);
            if (string.IsNullOrEmpty(newHash))
            {
                return true;
            }
            string newHash2 = ContentManager.Instance.GetJSONDataHashByName(figureNumber);
            for (int i = 0; i < avn.Length; i++)
            {
                if (avn[i].dataId == figureNumber)
                {
                    if (!string.IsNullOrEmpty(avn[i].versionNumber) && avn[i].versionNumber != newHash && avn[i].hash != newHash2)
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Counts one finished figure. When the count reaches itemCount the selection is complete: the
    /// press lock is released and the stored build points are compared with the recomputed total.
    /// Example: stored 1200 against a recomputed 1250 offers a resave. OK marks the row modified
    /// and warns first when figures were missing; OnSave then runs SaveArmy, which drops the
    /// placeholders.
    /// </summary>
    private void IncrementCurrentItemNumber()
    {
        currentItemNum++;
        if (currentItemNum == itemCount)
        {
            armySelectionInProcess = false;

            if (selectedArmy == null)
            {
                log.Error("IncrementCurrentItemNumber: selectedArmy is null");
                return;
            }

            GolemArcana.ArmyReference armyRef = (GolemArcana.ArmyReference)selectedArmy.data;

            if (armyRef.Makeup.buildPointValue != CalculateArmyPointValue())
            {
                Popup popup = Popup.CreateMe(Localize.Strings.T("Army Creator"), Localize.Strings.T("The army point value for this army has changed. Recalculate now by saving?"), 12, () =>
                {
                    selectedArmy.SetIsModified(true);
                    if (isMissing)
                    {
                        Popup popup2 = Popup.CreateMe(Localize.Strings.T("Army Creator"), Localize.Strings.T("Warning! Missing Golems, Knights, Relics, or Ancient Ones will be removed by saving! Confirm save?"), 12,
                        () =>
                        {
                            OnSave();
                        },
                        delegate
                        {
                        }, Popup.PopupSize.Small, true);
                        popup2.SetIsFullscreen(false);
                        AddChild(popup2);
                    }
                    else
                    {
                        OnSave();
                    }
                }, delegate
                {

                }, Popup.PopupSize.Small, true);

                popup.SetIsFullscreen(false);
                AddChild(popup);
            }
        }
    }
    #endregion

    #region Item Purchase Functions
    /// <summary>
    /// Runs when IAP reloads SKU data. The tables and rows are refreshed and the selected army is
    /// reloaded; SelectArmy expects that army to be non-null.
    /// </summary>
    private void ReloadSKUData()
    {
        GetSKUAndInventoryData();
        RefreshArmyListValues();
        SelectArmy(selectedArmy);
    }

    /// <summary>
    /// Rebuilds the purchase tables from IAP's available SKUs. Every unlock id of a golem-content
    /// or Ancient One SKU maps to the primary account's ownership and to that SKU, while app store
    /// SKUs feed the bank popup. An unlock id offered by two such SKUs reaches Dictionary.Add twice
    /// and throws ArgumentException.
    /// </summary>
    private void GetSKUAndInventoryData()
    {
        allSKUs = IAP.Instance.GetAvailableSKUs();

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
            contentSKUInfo = new Dictionary<string, GolemArcana.SKU>();
        }
        else
        {
            contentSKUInfo.Clear();
        }

        if (iapSKUInfo == null)
        {
            iapSKUInfo = new List<GolemArcana.SKU>();
        }
        else
        {
            iapSKUInfo.Clear();
        }

        foreach (GolemArcana.SKU sku in allSKUs)
        {
            if (sku.Type == GolemArcana.SKU.GolemSKUType.GolemStuff || sku.Type == GolemArcana.SKU.GolemSKUType.AncientOne)
            {
                List<string> lockedItems = sku.GetItemUnlocks();
                foreach (string item in lockedItems)
                {
                    bool owns = AccountManager.Instance.GetPrimaryAccount().OwnsItem(item);
                    playerInventoryInfo.Add(item, owns);
                    contentSKUInfo.Add(item, sku);
                }
            }

            if (sku.Type == GolemArcana.SKU.GolemSKUType.AppStorePurchase)
            {
                iapSKUInfo.Add(sku);
            }
        }
    }

    /// <summary>
    /// Only knights and Ancient Ones are checked; golems and relics are not. An id missing from
    /// playerInventoryInfo counts as owned, so every army reports false until the tables are built.
    /// </summary>
    private bool ArmyContainsUnpurchasedItems(GolemArcana.ArmyReference aRef)
    {
        GolemArcana.ArmyMakeup armyInfo = aRef.Makeup;
        foreach (GolemArcana.GolemSelection gSel in armyInfo.selectedGolems)
        {
            foreach (string knightFileStr in gSel.assignedKnights)
            {
                if (playerInventoryInfo.ContainsKey(knightFileStr) && playerInventoryInfo[knightFileStr] == false)
                {
                    return true;
                }
            }
        }

        foreach (string aoFileStr in armyInfo.selectedAncientOnes)
        {
            if (playerInventoryInfo.ContainsKey(aoFileStr) && playerInventoryInfo[aoFileStr] == false)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// An invalid army shows the buy-all button with the total price of its unowned items, and a
    /// negative total is shown as its size on a disabled button with the lock. A valid army hides
    /// the button.
    /// </summary>
    public void UpdateBuyAllButtonStatus(bool armyIsValid)
    {
        if (!armyIsValid)
        {
            lockIcon.SetActive(false);
            buyAllButton.SetActive(true);

            buyAllButtonButton.isEnabled = true;
            int cost = GetCostOfAllUnpurchasedItems();

            if (cost < 0)
            {
                cost *= -1; // we need to update the logic for pulling costs from the user...
                buyAllButtonButton.isEnabled = false;
                lockIcon.SetActive(true);
            }
            buyAllButtonCostLabel.text = cost.ToString() + " TALONS";
        }
        else
        {
            buyAllButton.SetActive(false);
        }
    }

    /// <summary>
    /// Starts buying every unowned item of the selected army, and purchaseInProcess blocks repeat
    /// presses. Offline, a popup explains and the lock is released. An affordable total, or any
    /// total for an emissary account, opens the purchase confirmation with talon and EP prices; a
    /// shortfall opens the insufficient-funds popup. The popup callbacks release the lock.
    /// </summary>
    public void OnBuyItem()
    {
        if (purchaseInProcess)
        {
            return;
        }
        purchaseInProcess = true;

        if (!IAP.Instance.InternetAvailable)
        {
            Popup popup = Popup.CreateMe(Localize.Strings.T("No connectivity"), Localize.Strings.T("You need an internet connection to make purchases."), 12, null, null, Popup.PopupSize.Small, true);
            UIManager.Instance.Root.AddChild(popup);
            purchaseInProcess = false;
            return;
        }

        int cost = GetCostOfAllUnpurchasedItems();

        if (cost < 0)
        {
            Popup.ShowPopup(this, Localize.Strings.T("Sorry"), Localize.Strings.T("Some items in your Army are preview only"), null, null, Popup.PopupSize.Small, true);
            return;
        }

        int balance = AccountManager.Instance.GetPrimaryAccount().VCWalletBalance;

        bool affordable = true;

        if (balance < cost)
        {
            affordable = false;
        }

        if (affordable || AccountManager.Instance.GetPrimaryAccount().IsEmissaryAccount)
        {
            PurchaseConfirmPopup popUp = PurchaseConfirmPopup.CreateMe(PurchaseSuccess, PurchaseFailure, PurchaseCancel);
            popUp.SetPurchaseInfo(" set", cost.ToString(), allUnpurchasedSKUs, cost, totalEPCost);
            string message = Localize.Strings.T("This army has units you don't yet own. You must purchase the Knights and/or Ancient Ones to field it. Spend {0}T to complete army?", cost);

            if (AccountManager.Instance.GetPrimaryAccount().IsEmissaryAccount)
            {
                message = Localize.Strings.T("This army has units you don't yet own. You must purchase the Knights and/or Ancient Ones to field it. Spend {0}EP or {1}T to complete your army?", totalEPCost, cost);
                popUp.SetEmissaryMode();
            }

            popUp.SetMessageText(message);
            UIManager.Instance.Root.AddChild(popUp);
        }
        else
        {
            InsufficientFundsPopup fundsPopUp = InsufficientFundsPopup.CreateMe(BuyMoreYes, BuyMoreNotNow);
            fundsPopUp.SetBalanceInfo(balance.ToString());
            UIManager.Instance.Root.AddChild(fundsPopUp);
        }
    }

    /// <summary>
    /// Sums the talon price of each unowned knight and Ancient One into the return value and the EP
    /// price into totalEPCost, and refills allUnpurchasedSKUs with their SKUs. A negative price of
    /// either kind is counted by its size but makes the result negative. Example: talon prices 200
    /// and -150 give -350.
    /// </summary>
    private int GetCostOfAllUnpurchasedItems()
    {
        allUnpurchasedSKUs.Clear();
        bool insufficientVCCount = false;
        int sumCost = 0;
        int itemCost = 0;
        totalEPCost = 0;

        GolemArcana.ArmyReference armyRef = (GolemArcana.ArmyReference)selectedArmy.data;
        GolemArcana.ArmyMakeup armyInfo = armyRef.Makeup;
        foreach (GolemArcana.GolemSelection gSel in armyInfo.selectedGolems)
        {
            foreach (string knightFileStr in gSel.assignedKnights)
            {
                if (playerInventoryInfo.ContainsKey(knightFileStr) && playerInventoryInfo[knightFileStr] == false)
                {
                    log.Debug("getting cost from contentSKUInfo");
                    allUnpurchasedSKUs.Add(contentSKUInfo[knightFileStr]);
                    itemCost = contentSKUInfo[knightFileStr].VCPrice;
                    if (itemCost < 0)
                    {
                        itemCost *= -1;
                        insufficientVCCount = true;
                    }
                    sumCost += itemCost;

                    itemCost = contentSKUInfo[knightFileStr].EPPrice;
                    if (itemCost < 0)
                    {
                        itemCost *= -1;
                        insufficientVCCount = true;
                    }
                    totalEPCost += itemCost;
                }
            }
        }

        foreach (string aoFileStr in armyInfo.selectedAncientOnes)
        {
            if (playerInventoryInfo.ContainsKey(aoFileStr) && playerInventoryInfo[aoFileStr] == false)
            {
                allUnpurchasedSKUs.Add(contentSKUInfo[aoFileStr]);
                itemCost = contentSKUInfo[aoFileStr].VCPrice;
                if (itemCost < 0)
                {
                    itemCost *= -1;
                    insufficientVCCount = true;
                }
                sumCost += itemCost;

                itemCost = contentSKUInfo[aoFileStr].EPPrice;
                if (itemCost < 0)
                {
                    itemCost *= -1;
                    insufficientVCCount = true;
                }
                totalEPCost += itemCost;
            }
        }

        return insufficientVCCount ? (sumCost * -1) : sumCost; // if this value is negative, we need another asset count.
    }

    /// <summary>
    /// Purchase popup callbacks. Failure shows a retry message, and success hides the buy-all
    /// button and refreshes the display. Every outcome releases purchaseInProcess.
    /// </summary>
    private void PurchaseFailure()
    {
        Popup failPopup = Popup.CreateMe(Localize.Strings.T("Purchase failed"), Localize.Strings.T("Sorry, there was a problem trying to purchase this item. Please try again."), null, null, Popup.PopupSize.Small, true);
        failPopup.SetIsFullscreen(false);
        AddChild(failPopup);
        purchaseInProcess = false;
    }

    private void PurchaseSuccess()
    {
        buyAllButton.SetActive(false);
        UpdateDisplayAfterPurchase();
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

    /// <summary>
    /// YES on the insufficient-funds popup opens the talon bank. The purchase lock stays held until
    /// the bank closes or a bank purchase returns.
    /// </summary>
    private void BuyMoreYes()
    {
        ShowBankPopup();
    }

    /// <summary>
    /// Opens the talon bank with the app store SKUs after checking connectivity and store
    /// availability. Each failed check shows a popup and releases the purchase lock.
    /// </summary>
    public void ShowBankPopup()
    {
        if (!IAP.Instance.InternetAvailable)
        {
            Popup popup = Popup.CreateMe(Localize.Strings.T("No connectivity"), Localize.Strings.T("You need an internet connection to make purchases."), null, null, Popup.PopupSize.Small, true);
            UIManager.Instance.Root.AddChild(popup);
            purchaseInProcess = false;
            return;
        }

        if (!IAP.Instance.CanPurchaseFromAppStore)
        {
            Popup popup = Popup.CreateMe(Localize.Strings.T("Can't make purchases."), Localize.Strings.T("Unable to make purchases at this time. Please try again later."), null, null, Popup.PopupSize.Small, true);
            UIManager.Instance.Root.AddChild(popup);
            purchaseInProcess = false;
            return;
        }

        TalonBankPopup bankPopup = TalonBankPopup.CreateMe(CloseBank, BuyIAP1, BuyIAP2, BuyIAP3);
        bankPopup.SetPurchaseInfo(iapSKUInfo);
        AddChild(bankPopup);
    }

    /// <summary>
    /// Bank callbacks: closing and each of the three purchase callbacks release the purchase lock,
    /// and the purchase callbacks also refresh the balance label.
    /// </summary>
    private void CloseBank()
    {
        purchaseInProcess = false;
    }

    private void BuyIAP1()
    {
        talonBalanceLabel.text = AccountManager.Instance.GetPrimaryAccount().VCWalletBalance.ToString();
        purchaseInProcess = false;
    }

    private void BuyIAP2()
    {
        talonBalanceLabel.text = AccountManager.Instance.GetPrimaryAccount().VCWalletBalance.ToString();
        purchaseInProcess = false;
    }

    private void BuyIAP3()
    {
        talonBalanceLabel.text = AccountManager.Instance.GetPrimaryAccount().VCWalletBalance.ToString();
        purchaseInProcess = false;
    }
    #endregion

    /// <summary>
    /// Opens the banner creator for the selected army, which must be set. This module hides and
    /// queued loads stop. The creator receives the title, the current banner entries, the faction,
    /// both callbacks and the current figure lists for its point display.
    /// </summary>
    public void OnBannerCreatorClicked()
    {
        Hidden = true;
        for (int i = 0; i < bufferedProcesses.Count; i++)
        {
            LazySingletonBehavior<ContentManager>.Instance.StopBufferedProccess(bufferedProcesses[i]);
        }
        bufferedProcesses.Clear();
        bannerCreatorModule = BannerCreatorModuleV7.CreateMe();
        AddChild(bannerCreatorModule);
        bannerCreatorModule.SetData(r_armyTitleInput.value, selectedBannerData, selectedArmy.faction, OnBannerCreatorClosed, OnBannerCreatorSaved);
        bannerCreatorModule.HandleArmyPointValue(CurrentGolems, CurrentAncients);
    }

    /// <summary>
    /// Closing without saving shows this module again and pools the creator.
    /// </summary>
    public void OnBannerCreatorClosed()
    {
        Hidden = false;
        bannerCreatorModule.Pool();
        bannerCreatorModule = null;
    }

    /// <summary>
    /// Any entry that differs from the banner loaded with the army marks the army modified; an
    /// unchanged result leaves the flag as it was. Example: six -1 entries against a result with 3
    /// at index 2 differ once and mark the army. The right-panel banner is then redrawn from
    /// entries 2 and 3.
    /// </summary>
    public void OnBannerCreatorSaved(int[] bannerResultData)
    {
        selectedBannerData = bannerResultData;
        OnBannerCreatorClosed();

        for (int i = 0; i < selectedBannerData.Length; i++)
        {
            if (selectedBannerData[i] != originalBannerData[i])
            {
                SetIsModified(true);
            }
        }

        bannerWidgetAnchor.Widget.SetData(selectedBannerData[2], selectedBannerData[3], 0, GolemArcana.Faction.Faction_None, -1);
    }
}
