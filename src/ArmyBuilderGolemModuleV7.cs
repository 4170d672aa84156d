using GolemArcana;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A UIModule obtained through CreateMe and configured through SetData. Several fields (golem,
/// listState, the selected row widgets) are shared by list building, the asynchronous load
/// callbacks and the per-frame totals, so a change on one of these paths usually needs checking
/// against the others.
/// </summary>
public class ArmyBuilderGolemModuleV7 : UIModule
{

    /// <summary>
    /// A struct containing metadata regarding a UI list item.
    /// </summary>
    public struct ListItemData
    {
        /// <summary>
        /// Which list the row was built for; CreateGolemItem, CreateKnightItem and CreateRelicItem
        /// set GOLEM, KNIGHT and RELIC respectively.
        /// </summary>
        public ListState state;
        /// <summary>
        /// Read back when the row is pressed, to find the figure number whose JSON file gets
        /// loaded; header rows carry null data instead of a ListItemData.
        /// </summary>
        public MetaData data;

        /// <summary>
        /// Constructor for a ListItemData struct.
        /// </summary>
        /// <param name="state">List state associated with the data.</param>
        /// <param name="data">MetaData associated with the list item.</param>
        public ListItemData(ListState state, MetaData data)
        {
            this.state = state;
            this.data = data;
        }
    }

    /// <summary>
    /// The list currently shown on the left. The Create*Item methods add nothing unless the state
    /// matches their kind, and the radio-button handlers return early when their state is already
    /// set.
    /// </summary>
    public enum ListState
    {
        NONE = 0,
        GOLEM,
        KNIGHT,
        RELIC
    }

    #region Prefabs

    /// <summary>
    /// Pooled through armyListItemsPool for every list row, header and separator.
    /// </summary>
    [SerializeField]
    private GameObject listItemPrefab = null;

    /// <summary>
    /// Instantiated once per detail row by ShowGolemData; knightDataPrefab and relicDataPrefab play
    /// the same part for ShowKnightData and ShowRelicData.
    /// </summary>
    [SerializeField]
    private GameObject golemDataPrefab = null;

    [SerializeField]
    private GameObject knightDataPrefab = null;

    [SerializeField]
    private GameObject relicDataPrefab = null;

    #endregion

    #region Left Section - Army List

    /// <summary>
    /// Resource path handed to GetModuleByType in CreateMe.
    /// </summary>
    private static readonly string prefabName = "UIPrefabs/ArmyBuilderGolemModuleV7";

    /// <summary>
    /// One of the five panels whose depth HandleMessage sets to the module depth on each render
    /// update.
    /// </summary>
    [SerializeField]
    private UIPanel thisPanel;

    [SerializeField]
    private GameObject leftSection;

    [SerializeField]
    private UIPanel l_dragPanel;

    [SerializeField]
    private UIScrollView l_scrollView;

    [SerializeField]
    private UIPanel l_scrollPanel;

    [SerializeField]
    private UIGrid l_listGrid;

    [SerializeField]
    private UIScrollBar l_scrollBar;

    [SerializeField]
    private UIPanel l_borderPanel;

    [SerializeField]
    private UILabel l_backButtonLabel;

    #endregion

    #region Right Section - Army Selection

    [SerializeField]
    private GameObject rightSection;

    [SerializeField]
    private UILabel r_armyTitleLabel;

    [SerializeField]
    private UISprite r_armyFactionIcon;

    [SerializeField]
    private UILabel r_totalGolemLabel;

    [SerializeField]
    private UILabel r_totalGolemValueLabel;

    [SerializeField]
    private UILabel r_totalKnightLabel;

    [SerializeField]
    private UILabel r_totalKnightValueLabel;

    [SerializeField]
    private UILabel r_totalRelicLabel;

    [SerializeField]
    private UILabel r_totalRelicValueLabel;

    [SerializeField]
    private UILabel r_totalTotalLabel;

    [SerializeField]
    private UILabel r_totalTotalValueLabel;

    [SerializeField]
    private UILabel r_armyPointValueLabel;

    [SerializeField]
    private UILabel r_armyAPLabel;

    /// <summary>
    /// Enabled by HandleArmyPointValue while the army total exceeds 3000.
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

    /// <summary>
    /// Shown while no knight is chosen; OnKnightPress hides it on selection and shows it again when
    /// the golem's last knight is removed.
    /// </summary>
    [SerializeField]
    private UnityEngine.GameObject r_unselectedKnightIcon = null;

    [SerializeField]
    private UnityEngine.GameObject r_unselectedRelicIcon = null;

    #endregion

    #region Data Section

    [SerializeField]
    private GameObject dataSection;

    [SerializeField]
    private UIPanel d_dragpanel;

    [SerializeField]
    private UIScrollView d_scrollView;

    [SerializeField]
    private GameObject d_listRoot;

    [SerializeField]
    private UIScrollBar d_scrollBar;

    [SerializeField]
    private UIPanel d_borderPanel;

    /// <summary>
    /// Created on demand in HandleG_Class and shown only while a golem is loaded.
    /// </summary>
    [SerializeField]
    private GolemSilhouetteWidgetAnchorV7 g_silhouetteAnchor;

    [SerializeField]
    private UILabel g_classLabel;

    /// <summary>
    /// Created in SetData if needed; HandleKnightValue fills it with the most recently added
    /// knight.
    /// </summary>
    [SerializeField]
    private KnightPortraitWidgetAnchorV7 g_knightPortraitAnchor;

    [SerializeField]
    private GenericPortraitWidgetAnchorV7 g_RelicPortraitAnchor;

    [SerializeField]
    private UISprite g_relic;

    /// <summary>
    /// These placeholder sprites are switched opposite to the portraits by HandleG_Class,
    /// HandleKnightValue and HandleRelicValue.
    /// </summary>
    [SerializeField]
    private UISprite g_UnselectedGolem = null;

    [SerializeField]
    private UISprite g_UnselectedGolem_X = null;

    [SerializeField]
    private UISprite g_UnselectedKnight = null;

    [SerializeField]
    private UISprite g_UnselectedKnight_X = null;

    [SerializeField]
    private UISprite g_UnselectedRelic = null;

    [SerializeField]
    private UISprite g_UnselectedRelic_X = null;

    #endregion

    /// <summary>
    /// Mark which part of the unit is being edited; the load callbacks and radio-button handlers
    /// enable one of the three and disable the others.
    /// </summary>
    [SerializeField]
    private UISprite r_golemSelectedHL;

    [SerializeField]
    private UISprite r_knightSelectedHL;

    [SerializeField]
    private UISprite r_relicSelectedHL;

    /// <summary>
    /// activeTab drives CanShowGolem and DisplayGolems: tabs 1 to 3 filter by codex, tab 4 lists
    /// owned golems only, and values other than 1, 2 and 3 use the faction rules in CanShowGolem's
    /// last branch.
    /// </summary>
    [SerializeField]
    private TabManagerModuleV7 golemTabManager = null;

    /// <summary>
    /// Its parent tab button is shown with a faction icon for the two factions
    /// HandleFactionTabButton handles and hidden otherwise.
    /// </summary>
    [SerializeField]
    private UISprite factionTabButton = null;

    [SerializeField]
    private GameObject lockIcon;

    /// <summary>
    /// Shown by ShowKnightData only for an unowned knight that has a SKU; hidden again whenever the
    /// list or the golem details change.
    /// </summary>
    [SerializeField]
    private GameObject buyButton;

    [SerializeField]
    private UIButton buyButtonButton;

    [SerializeField]
    private UILabel buyButtonTextLabel;

    [SerializeField]
    private UILabel buyButtonPriceLabel;

    [SerializeField]
    private UILabel talonBalanceLabel;

    [SerializeField]
    private UILabel r_addGolemLabel;

    [SerializeField]
    private UIPanel buyButtonPanel;

    [SerializeField]
    private GameObject getTalonsButton;

    /// <summary>
    /// Active only while the loaded golem is a Valkali with masks loaded; its active state decides
    /// whether HandleGolemValue uses mask points and whether OnSave and MakeSpecificValkali apply
    /// the mask rules.
    /// </summary>
    [SerializeField]
    private MaskDisplayModule valkaliMaskDisplay = null;

    [SerializeField]
    private UILabel knightLabel = null;

    [SerializeField]
    private UILabel knightTotalLabel = null;

    /// <summary>
    /// Shown together with the mask display and hidden in LateUpdate once the detail list has been
    /// scrolled.
    /// </summary>
    [SerializeField]
    private GameObject maskPrompt = null;

    /// <summary>
    /// Figure number to metadata, rebuilt on each metadata load; the sort helpers resolve their
    /// keys against these maps and GetGolemTypesForKnight reads both knightInfo and golemInfo.
    /// </summary>
    private Dictionary<string, KnightMetaData> knightInfo = new Dictionary<string, KnightMetaData>();
    private Dictionary<string, GolemMetaData> golemInfo = new Dictionary<string, GolemMetaData>();
    private Dictionary<string, RelicMetaData> relicInfo = new Dictionary<string, RelicMetaData>();

    /// <summary>
    /// Unowned golems split by class, each kept in descending point order; the Owned lists below
    /// hold golems the account has claimed.
    /// </summary>
    List<GolemMetaData> colossusList = new List<GolemMetaData>();
    List<GolemMetaData> titanList = new List<GolemMetaData>();
    List<GolemMetaData> warspriteList = new List<GolemMetaData>();
    List<GolemMetaData> ogreList = new List<GolemMetaData>();

    List<GolemMetaData> colossusOwnedList = new List<GolemMetaData>();
    List<GolemMetaData> titanOwnedList = new List<GolemMetaData>();
    List<GolemMetaData> warspriteOwnedList = new List<GolemMetaData>();
    List<GolemMetaData> ogreOwnedList = new List<GolemMetaData>();

    /// <summary>
    /// Knights offered for the current golem, split by OwnsItem into unowned and owned lists; the
    /// relic lists follow the same split.
    /// </summary>
    List<KnightMetaData> knightList = new List<KnightMetaData>();
    List<KnightMetaData> knightOwnedList = new List<KnightMetaData>();

    List<RelicMetaData> relicList = new List<RelicMetaData>();
    List<RelicMetaData> relicOwnedList = new List<RelicMetaData>();

    private GolemArcanaMetaData metaData;

    /// <summary>
    /// Army total, rebuilt from zero on each LateUpdate by HandleArmyPointValue.
    /// </summary>
    private int totalBuildPoints = 0;

    /// <summary>
    /// Purchase context written by ShowKnightData and read by OnBuyItem; only the knight path sets
    /// it.
    /// </summary>
    private string selectedItemType;
    private int selectedItemPrice = 0;
    private SKU selectedSKU = null;

    /// <summary>
    /// Figure number to the SKU whose item unlocks include that figure; rebuilt by ProcessSKUData
    /// and ReloadSKUData.
    /// </summary>
    private Dictionary<string, SKU> knightSKUInfo = new Dictionary<string, SKU>();
    private List<SKU> iapSKUInfo = new List<SKU>();
    private List<SKU> allSKUs = new List<SKU>();

    /// <summary>
    /// True while list rows are hidden at alpha 0; LateUpdate uses it to fade them back in.
    /// </summary>
    private bool listIsRefreshing = false;

    /// <summary>
    /// Figure number the grid's onReposition handler scrolls to; each Display* method clears it and
    /// the Create*Item methods set it on the row matching the current unit.
    /// </summary>
    private string selectionID = "";

    /// <summary>
    /// Set by OnBuyItem and cleared at every end of the purchase flow, so further presses while a
    /// popup is open do nothing.
    /// </summary>
    private bool purchaseInProcess;
    private PurchaseConfirmPopup purchasePopup;

    private ArmyBuilderArmyModuleV7 parentModule;

    /// <summary>
    /// The unit being assembled, null until a golem's JSON has loaded. editGolem keeps the army
    /// golem passed to SetData, or null when a new unit is added, and is compared by reference to
    /// leave the edited golem out of army-wide checks.
    /// </summary>
    private Golem golem = null;
    private Golem editGolem = null;

    /// <summary>
    /// Rows taken from the pool for the current list; Clear removes their click handlers before
    /// pooling them.
    /// </summary>
    private List<ArmyBuilderListItemWidgetV7> listItems = new List<ArmyBuilderListItemWidgetV7>();
    private ActionEngine.ActionEnvironment environment = null;

    private ListState listState = ListState.NONE;

    /// <summary>
    /// The highlighted golem row. nextSelectedGolem holds the pressed row until its JSON arrives,
    /// when LoadGolemData promotes it.
    /// </summary>
    private ArmyBuilderListItemWidgetV7 selectedGolem = null;
    private ArmyBuilderListItemWidgetV7 nextSelectedGolem = null;
    /// <summary>
    /// Kept in the same order as golem.knights, because DeselectKnight removes the golem's knight
    /// at the index of the widget in this list.
    /// </summary>
    private List<ArmyBuilderListItemWidgetV7> selectedKnights = new List<ArmyBuilderListItemWidgetV7>();
    private ArmyBuilderListItemWidgetV7 selectedRelic = null;

    /// <summary>
    /// Detail widgets instantiated by the Show*Data methods and destroyed by ClearAllData.
    /// </summary>
    private List<ArmyBuilderGolemDataWidgetV7> golemData = new List<ArmyBuilderGolemDataWidgetV7>();
    private List<ArmyBuilderKnightDataWidgetV7> knightData = new List<ArmyBuilderKnightDataWidgetV7>();
    private List<ArmyBuilderRelicDataWidgetV7> relicData = new List<ArmyBuilderRelicDataWidgetV7>();

    /// <summary>
    /// Buffered loads queued by LoadFileAsync; each is removed once it issues its content request,
    /// and those still listed are stopped in OnPooled.
    /// </summary>
    private List<ContentManager.BufferedProcess> bufferedProcesses = new List<ContentManager.BufferedProcess>();
    private ComponentPool<ArmyBuilderListItemWidgetV7> armyListItemsPool;

    #region Valkali Specific
    /// <summary>
    /// Maps the metadata name of each specific Valkali variant, a name containing "Valkali (", to
    /// its figure number; MakeSpecificValkali looks up the name produced by the mask display here.
    /// </summary>
    private Dictionary<string, string> valkaliLookupTable = new Dictionary<string, string>();
    /// <summary>
    /// Entries of the "masks" array from the valkali_library file, each a Hashtable read for
    /// oidCode, figureNumber, totalBuildPoints, abilities and uiRep; null until that file has
    /// loaded.
    /// </summary>
    private ArrayList masks = null;
    /// <summary>
    /// Figure number of the metadata entry named exactly "Valkali"; given to a Valkali golem after
    /// metadata loads and to the generic Valkali row.
    /// </summary>
    private string genericValkaliFigureNumber = null;
    /// <summary>
    /// Comma-separated 1-based mask positions, taken from a golem name in SetData or from the mask
    /// display in UpdateMaskInfo; ShowGolemData marks the matching mask rows as checked.
    /// </summary>
    private string valkaliCheckValues = string.Empty;
    /// <summary>
    /// Points of the generic Valkali, read by LoadBaseValkaliData and added to the mask total while
    /// the mask display is active.
    /// </summary>
    private int valkaliBaseGolemValue = 0;

    /// <summary>
    /// Fraction of the detail list's height lying above the first ability row, set by ShowGolemData
    /// for OnMaskDisplayTapped.
    /// </summary>
    private float abilityOffSetY = 0f;

    /// <summary>
    /// Abilities built from the mask entries; they replace the golem's own abilities in the Valkali
    /// detail list.
    /// </summary>
    [NonSerialized]
    private List<Ability> valkaliAbilities = new List<Ability>();
    #endregion Valkali Specific

    /// <summary>
    /// Factory to generate a pre-initialized component of this UIModule.
    /// </summary>
    /// <returns>The reference to this Component of the instantiated GameObject.</returns>
    public static ArmyBuilderGolemModuleV7 CreateMe()
    {
        // Init runs right after retrieval so the row pool exists before SetData builds any rows.
        var module = GetModuleByType<ArmyBuilderGolemModuleV7>(prefabName);
        module.Init();
        return module;
    }

    void OnDestroy()
    {
        // The row pool is cleared when the module is destroyed.
        if (armyListItemsPool != null)
        {
            armyListItemsPool.Clear();
        }
    }

    void Init()
    {
        // The pool is made only once and kept, so a module fetched again through CreateMe reuses
        // its pooled rows.
        if (armyListItemsPool == null)
        {
            armyListItemsPool = new ComponentPool<ArmyBuilderListItemWidgetV7>(listItemPrefab);
        }
    }

    #region Interface
    /// <summary>
    /// Externally attempts to select an item in the UI.
    /// </summary>
    /// <param name="itemFigureNumber">FigureNumber of the item to select.</param>
    public void AttemptToSelectItem(string itemFigureNumber)
    {
        // Nothing can match a null or empty figure number.
        if (string.IsNullOrEmpty(itemFigureNumber))
        {
            return;
        }

        // The first character picks the kind: "G" needs the golem list on screen and "R" the relic
        // list. Any other prefix passes this check, but a matching row is only scrolled to, never
        // selected.
        string prefix = itemFigureNumber.Substring(0, 1);
        if ((prefix == "G" && listState != ListState.GOLEM)
                || (prefix == "R" && listState != ListState.RELIC))
        {
            return;
        }

        // Walks the grid's children, header rows with null data included, comparing each row's
        // figure number.
        foreach (Transform child in l_listGrid.gameObject.transform)
        {
            ArmyBuilderListItemWidgetV7 widget = child.gameObject.GetComponent<ArmyBuilderListItemWidgetV7>();

            if (widget.data != null && widget.data is ListItemData)
            {
                ListItemData temp = (ListItemData)widget.data;
                MetaData data = temp.data;

                if (data.FigureNumber == itemFigureNumber)
                {
                    // Scrolls first; the selection itself finishes later, when the JSON load for
                    // the row completes.
                    ScrollListToSelecteItem(data.FigureNumber);
                    if (prefix == "G")
                    {
                        SelectGolem(widget);
                    }
                    else if (prefix == "R")
                    {
                        SelectRelic(widget);
                    }
                    break;
                }
            }
        }
    }

    public void AttemptToSelectValkaliMask (int oidCode)
    {
        // Only a golem with OIDCode 70 and a loaded mask library reacts.
        if (golem != null && masks != null && golem.OIDCode == 70)
        {
            foreach (Hashtable mask in masks)
            {
                // JSON numbers arrive as doubles, hence the double cast before int; a mask matches
                // on its oidCode.
                int j = (int)(double)mask["oidCode"];
                if (j == oidCode)
                {
                    string figureNumber = (string)mask["figureNumber"];
                    int buildPoints = (int)(double)mask["totalBuildPoints"];
                    // Toggles the mask: an equipped one is unequipped and vice versa. The display,
                    // the check string and the matching detail row are all updated with the same
                    // flag.
                    bool isEquipped = !valkaliMaskDisplay.IsMaskEquipped(figureNumber);
                    UpdateMaskInfo(figureNumber, isEquipped, buildPoints);
                    for (int i = 0; i < golemData.Count; i++)
                    {
                        ArmyBuilderGolemDataWidgetV7 widget = golemData[i];
                        if (widget.FigureNumber == figureNumber)
                        {
                            widget.SetMaskEquipped(isEquipped);
                            return;
                        }
                    }

                    // Reached when no golem detail row carries this mask's figure number, for
                    // instance while the detail list shows a knight or a relic.
                    log.Warn("Could not find matching ArmyBuilderGolemDataWidget for Valkali ability number " + figureNumber);
                }
            }
        }
    }
    #endregion Interface


    /// <summary>
    /// Last step of the load chain started in SetData. Knights and relics are processed before
    /// golems, each rebuilding its list only if that list is on screen; the golem lists are then
    /// rebuilt and the golem list shown.
    /// </summary>
    private void MetaDataLoadedCallback(GolemArcanaMetaData data)
    {
        KnightMetaDataLoadedCallback(data);
        RelicMetaDataLoadedCallback(data);
        GolemMetaDataLoadedCallback(data);

        //Handle Valkali.
        if (golem != null && golem.Name.Contains("Valkali"))
        {
            // A saved specific Valkali is switched to the generic figure number; CreateGolemItem
            // gives the generic row that same number, so the row can match and be highlighted.
            golem.SetFigureNumber(genericValkaliFigureNumber);
        }

        // Returns early only when the golem list is already shown; SetData resets listState to
        // NONE so the first call after loading builds it.
        OnRadioButtonPressGolem();
        l_listGrid.Reposition();
    }

    private void GolemMetaDataLoadedCallback(GolemArcanaMetaData data)
    {
        // Every collection is cleared first so a repeated load replaces rather than doubles its
        // entries; golemInfo.Add still throws if one load holds two golems with the same figure
        // number.
        golemInfo.Clear();
        colossusList.Clear();
        titanList.Clear();
        ogreList.Clear();
        warspriteList.Clear();

        colossusOwnedList.Clear();
        titanOwnedList.Clear();
        ogreOwnedList.Clear();
        warspriteOwnedList.Clear();
        valkaliLookupTable.Clear();

        // Only golems for the account's current development state are considered.
        List<GolemMetaData> tempGolems = data.GolemsByDevelopmentState(
            (DevelopmentState)LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().CurrentDevState);
        foreach (GolemMetaData gmd in tempGolems)
        {
            golemInfo.Add(gmd.FigureNumber, gmd);

            // Specific Valkali variants are only recorded for MakeSpecificValkali and never
            // listed; only the generic entry gets a row.
            if (gmd.UIRep.name.Contains("Valkali ("))
            {
                valkaliLookupTable.Add(gmd.UIRep.name, gmd.FigureNumber);
            }
            else
            {
                // The generic entry also starts a load of its own JSON, to get the base points
                // that mask points are added to.
                if (gmd.UIRep.name == "Valkali")
                {
                    genericValkaliFigureNumber = gmd.FigureNumber;

                    string filename = LazySingletonBehavior<ContentManager>.Instance.GetJSONDataFileByName(genericValkaliFigureNumber);
                    LoadFileAsync(filename, LoadBaseValkaliData);
                }

                // Golem ownership is whether the account has claimed the figure; a golem whose
                // class is not one of the four handled here is not listed.
                bool owned = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().HasClaimedGolem(gmd.FigureNumber);
                if (gmd.Class == GolemClass.GolemClass_Colossus)
                {
                    if (owned)
                    {
                        colossusOwnedList.Add(gmd);
                    }
                    else
                    {
                        colossusList.Add(gmd);
                    }
                }
                else if (gmd.Class == GolemClass.GolemClass_Titan)
                {
                    if (owned)
                    {
                        titanOwnedList.Add(gmd);
                    }
                    else
                    {
                        titanList.Add(gmd);
                    }
                }
                else if (gmd.Class == GolemClass.GolemClass_Ogre)
                {
                    if (owned)
                    {
                        ogreOwnedList.Add(gmd);
                    }
                    else
                    {
                        ogreList.Add(gmd);
                    }
                }
                else if (gmd.Class == GolemClass.GolemClass_Warsprite)
                {
                    if (owned)
                    {
                        warspriteOwnedList.Add(gmd);
                    }
                    else
                    {
                        warspriteList.Add(gmd);
                    }
                }
            }
        }

        // Each non-empty list is replaced by a new list in descending point order.
        if (colossusList.Count > 0)
        {
            colossusList = SortGolemsByGolemClass(colossusList);
        }
        if (titanList.Count > 0)
        {
            titanList = SortGolemsByGolemClass(titanList);
        }
        if (ogreList.Count > 0)
        {
            ogreList = SortGolemsByGolemClass(ogreList);
        }
        if (warspriteList.Count > 0)
        {
            warspriteList = SortGolemsByGolemClass(warspriteList);
        }
        if (colossusOwnedList.Count > 0)
        {
            colossusOwnedList = SortGolemsByGolemClass(colossusOwnedList);
        }
        if (titanOwnedList.Count > 0)
        {
            titanOwnedList = SortGolemsByGolemClass(titanOwnedList);
        }
        if (ogreOwnedList.Count > 0)
        {
            ogreOwnedList = SortGolemsByGolemClass(ogreOwnedList);
        }
        if (warspriteOwnedList.Count > 0)
        {
            warspriteOwnedList = SortGolemsByGolemClass(warspriteOwnedList);
        }
    }


    private void KnightMetaDataLoadedCallback(GolemArcanaMetaData data)
    {
        // If the knight list is on screen its rows are pooled first; DisplayKnights rebuilds it at
        // the end.
        if (listState == ListState.KNIGHT)
        {
            Clear();
        }

        knightInfo.Clear();
        knightList.Clear();
        knightOwnedList.Clear();

        List<KnightMetaData> tempKnights = data.KnightsByDevelopmentState(
            (DevelopmentState)LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().CurrentDevState);

        foreach (KnightMetaData kmd in tempKnights)
        {
            bool skip = false;

            // A knight already on the current golem is kept even though the army records it as
            // used, so its row can be shown highlighted and removed.
            if (golem != null)
            {
                foreach (Knight knightInGolem in golem.knights)
                {
                    if (knightInGolem.FigureNumber == kmd.FigureNumber)
                    {
                        skip = true;
                        break;
                    }
                }
            }

            string filename = LazySingletonBehavior<ContentManager>.Instance.GetJSONDataFileByName(kmd.FigureNumber);

            // Otherwise a knight is offered only if the parent army has neither loaded its file
            // (LoadedKnights is keyed by file name) nor recorded it in tempAddedArmyItems (keyed
            // by figure number).
            if ((!parentModule.LoadedKnights.ContainsKey(filename) &&
                !parentModule.tempAddedArmyItems.ContainsKey(kmd.FigureNumber)) || skip)
            {
                knightInfo.Add(kmd.FigureNumber, kmd);
                // Knights use OwnsItem for ownership, unlike golems and relics, which use their
                // claim checks.
                bool owned = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().OwnsItem(kmd.FigureNumber);
                if (owned)
                {
                    knightOwnedList.Add(kmd);
                }
                else
                {
                    knightList.Add(kmd);
                }
            }
        }

        if (knightList.Count > 0)
        {
            knightList = SortKnightsByAPV(knightList);
        }
        if (knightOwnedList.Count > 0)
        {
            knightOwnedList = SortKnightsByAPV(knightOwnedList);
        }

        if (listState == ListState.KNIGHT)
        {
            DisplayKnights();
        }
    }


    private void RelicMetaDataLoadedCallback(GolemArcanaMetaData data)
    {
        if (listState == ListState.RELIC)
        {
            Clear();
        }

        relicInfo.Clear();
        relicOwnedList.Clear();
        relicList.Clear();

        List<RelicMetaData> tempRelics = data.RelicsByDevelopmentState(
            (DevelopmentState)LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().CurrentDevState);

        foreach (RelicMetaData rmd in tempRelics)
        {
            bool skip = false;

            // The golem's carried relic is kept for the same reason as its knights in
            // KnightMetaDataLoadedCallback.
            if (golem != null &&
                golem.CarriedRelic != null &&
                golem.CarriedRelic.FigureNumber == rmd.FigureNumber)
            {
                skip = true;
            }

            string filename = LazySingletonBehavior<ContentManager>.Instance.GetJSONDataFileByName(rmd.FigureNumber);

            // Same army checks as for knights, against LoadedRelics by file name and
            // tempAddedArmyItems by figure number.
            if ((!parentModule.LoadedRelics.ContainsKey(filename) &&
                !parentModule.tempAddedArmyItems.ContainsKey(rmd.FigureNumber)) || skip)
            {
                relicInfo.Add(rmd.FigureNumber, rmd);
                bool owned = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().HasClaimedRelic(rmd.FigureNumber);
                if (owned)
                {
                    relicOwnedList.Add(rmd);
                }
                else
                {
                    relicList.Add(rmd);
                }
            }
        }

        if (relicList.Count > 0)
        {
            relicList = SortRelicsByAPV(relicList);
        }
        if (relicOwnedList.Count > 0)
        {
            relicOwnedList = SortRelicsByAPV(relicOwnedList);
        }

        if (listState == ListState.RELIC)
        {
            DisplayRelics();
        }
    }

    /// <summary>
    /// Builds one string per golem, the points padded to four digits, a dot, then the figure
    /// number, sorts the strings and reverses them, giving descending points and, on ties,
    /// descending figure number. Example: 150 points for G0012 gives "0150.G0012", which ends up
    /// after "0200.G0003". The padding keeps this order only while points stay below 10000. A
    /// figure number missing from golemInfo is logged and dropped.
    /// </summary>
    private List<GolemMetaData> SortGolemsByGolemClass(List<GolemMetaData> unsortedGolems)
    {
        List<string> keyHolder = new List<string>();
        foreach (GolemMetaData gmd in unsortedGolems)
        {
            string key = gmd.TotalBuildPoints.ToString("0000");
            key = key + "." + gmd.FigureNumber;
            keyHolder.Add(key);
        }

        keyHolder.Sort();
        keyHolder.Reverse();

        List<GolemMetaData> sortedGolems = new List<GolemMetaData>();
        foreach (string key in keyHolder)
        {
            // The figure number is the part after the dot, matching how the key was built.
            string[] keyPieces = key.Split('.');
            string figureNumber = keyPieces[1];
            if (golemInfo.ContainsKey(figureNumber))
            {
                sortedGolems.Add(golemInfo[figureNumber]);
            }
            else
            {
                Debug.Log("No key found in golemInfo for: " + figureNumber);
            }
        }

        return sortedGolems;
    }

    /// <summary>
    /// Same key scheme as SortGolemsByGolemClass, resolved against knightInfo.
    /// </summary>
    private List<KnightMetaData> SortKnightsByAPV(List<KnightMetaData> unsortedKnights)
    {
        List<string> keyHolder = new List<string>();
        foreach (KnightMetaData kmd in unsortedKnights)
        {
            string key = kmd.TotalBuildPoints.ToString("0000");
            key = key + "." + kmd.FigureNumber;
            keyHolder.Add(key);
        }

        keyHolder.Sort();
        keyHolder.Reverse();

        List<KnightMetaData> sortedKnights = new List<KnightMetaData>();
        foreach (string key in keyHolder)
        {
            string[] keyPieces = key.Split('.');
            string figureNumber = keyPieces[1];
            if (knightInfo.ContainsKey(figureNumber))
            {
                sortedKnights.Add(knightInfo[figureNumber]);
            }
            else
            {
                Debug.Log("No key found in knightInfo for: " + figureNumber);
            }
        }

        return sortedKnights;
    }

    /// <summary>
    /// Same key scheme as SortGolemsByGolemClass, resolved against relicInfo.
    /// </summary>
    private List<RelicMetaData> SortRelicsByAPV(List<RelicMetaData> unsortedRelics)
    {
        List<string> keyHolder = new List<string>();
        foreach (RelicMetaData rmd in unsortedRelics)
        {
            string key = rmd.TotalBuildPoints.ToString("0000");
            key = key + "." + rmd.FigureNumber;
            keyHolder.Add(key);
        }

        keyHolder.Sort();
        keyHolder.Reverse();

        List<RelicMetaData> sortedRelics = new List<RelicMetaData>();
        foreach (string key in keyHolder)
        {
            string[] keyPieces = key.Split('.');
            string figureNumber = keyPieces[1];
            if (relicInfo.ContainsKey(figureNumber))
            {
                sortedRelics.Add(relicInfo[figureNumber]);
            }
            else
            {
                Debug.Log("No key found in relicInfo for: " + figureNumber);
            }
        }

        return sortedRelics;
    }

    /// <summary>
    /// Hides the current rows, then creates rows class by class in the order Colossus, Titan, Ogre,
    /// Warsprite; the row names given in CreateGolemItem and CreateGolemHeaderItem carry class and
    /// ownership prefixes for ordering.
    /// </summary>
    private void DisplayGolems()
    {
        // Cleared so the grid does not scroll to an item from the previous list; CreateGolemItem
        // sets it again for the current golem.
        selectionID = string.Empty;

        // Rows stay transparent until LateUpdate sees the grid settle and fades them back in.
        SetListVisibility(0f);
        // Tab 4 lists only owned golems, each class under its own header.
        if (golemTabManager.activeTab == 4)
        {
            if (colossusOwnedList.Count > 0)
            {
                DisplayGolemClass("COLOSSUS", colossusOwnedList, true, true);
            }
            if (titanOwnedList.Count > 0)
            {
                DisplayGolemClass("TITAN", titanOwnedList, true, true);
            }
            if (ogreOwnedList.Count > 0)
            {
                DisplayGolemClass("OGRE", ogreOwnedList, true, true);
            }
            if (warspriteOwnedList.Count > 0)
            {
                DisplayGolemClass("WARSPRITE", warspriteOwnedList, true, true);
            }
        }
        else
        {
            // On the other tabs owned golems come first. needsHeader holds whether the owned group
            // was drawn, header included, so the unowned group of the same class gets a header
            // only when no owned group was shown.
            bool needsHeader = false;
            if (colossusOwnedList.Count > 0)
            {
                needsHeader = DisplayGolemClass("COLOSSUS", colossusOwnedList, true, true);
            }
            if (colossusList.Count > 0)
            {
                DisplayGolemClass("COLOSSUS", colossusList, false, !needsHeader);
            }

            needsHeader = false;
            if (titanOwnedList.Count > 0)
            {
                needsHeader = DisplayGolemClass("TITAN", titanOwnedList, true, true);
            }
            if (titanList.Count > 0)
            {
                DisplayGolemClass("TITAN", titanList, false, !needsHeader);
            }

            needsHeader = false;
            if (ogreOwnedList.Count > 0)
            {
                needsHeader = DisplayGolemClass("OGRE", ogreOwnedList, true, true);
            }
            if (ogreList.Count > 0)
            {
                DisplayGolemClass("OGRE", ogreList, false, !needsHeader);
            }

            needsHeader = false;
            if (warspriteOwnedList.Count > 0)
            {
                needsHeader = DisplayGolemClass("WARSPRITE", warspriteOwnedList, true, true);
            }
            if (warspriteList.Count > 0)
            {
                DisplayGolemClass("WARSPRITE", warspriteList, false, !needsHeader);
            }
        }


        // Asks the grid to reposition on its next update; onReposition then scrolls to
        // selectionID.
        l_listGrid.repositionNow = true;
    }

    /// <summary>
    /// Returns false without creating anything when no golem in the list passes CanShowGolem, so no
    /// empty header is drawn. Otherwise it draws the header if asked and hands every golem to
    /// CreateGolemItem, which applies the filter again per row.
    /// </summary>
    private bool DisplayGolemClass(string golemClass, List<GolemMetaData> golemList, bool isOwned, bool withHeader)
    {
        bool atleastOneItem = false;
        foreach (GolemMetaData gmd in golemList)
        {
            if (CanShowGolem(gmd))
            {
                atleastOneItem = true;
                break;
            }
        }

        if (!atleastOneItem)
        {
            return atleastOneItem;
        }

        if (withHeader)
        {
            CreateGolemHeaderItem(golemClass, isOwned);
        }
        foreach (GolemMetaData gmd in golemList)
        {
            CreateGolemItem(gmd, isOwned);
        }
        return atleastOneItem;
    }

    /// <summary>
    /// Owned knights are created before unowned ones; selectedKnights is rebuilt by
    /// CreateKnightItem from the golem's current knights.
    /// </summary>
    private void DisplayKnights()
    {
        selectionID = string.Empty;

        selectedKnights.Clear();

        foreach (KnightMetaData kmd in knightOwnedList)
        {
            CreateKnightItem(kmd, true);
        }
        foreach (KnightMetaData kmd in knightList)
        {
            CreateKnightItem(kmd, false);
        }

        l_listGrid.repositionNow = true;
    }

    /// <summary>
    /// Owned relics first; CreateRelicItem restores selectedRelic when a row matches the carried
    /// relic.
    /// </summary>
    private void DisplayRelics()
    {
        selectionID = string.Empty;

        foreach (RelicMetaData rmd in relicOwnedList)
        {
            CreateRelicItem(rmd, true);
        }
        foreach (RelicMetaData rmd in relicList)
        {
            CreateRelicItem(rmd, false);
        }

        l_listGrid.repositionNow = true;
    }

    /// <summary>
    /// Appends class number before the name so UI list items can be sorted by golem class. This will be trimmed out later.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="gmd"></param>
    /// <param name="isOwned"></param>
    /// <returns></returns>
    private string PrefixNameWithClassNumber(string name, GolemMetaData gmd, bool isOwned)
    {
        string sortTag = string.Empty;

        // Example: a Colossus row named "09849G9987" becomes "1-09849G9987", after its "1-" header
        // and before any Titan name starting "2-"; a class outside the four keeps the name
        // unchanged.
        if (gmd.Class == GolemClass.GolemClass_Colossus)
        {
            return sortTag + "1-" + name;
        }
        else if (gmd.Class == GolemClass.GolemClass_Titan)
        {
            return sortTag + "2-" + name;
        }
        else if (gmd.Class == GolemClass.GolemClass_Ogre)
        {
            return sortTag + "3-" + name;
        }
        else if (gmd.Class == GolemClass.GolemClass_Warsprite)
        {
            return sortTag + "4-" + name;
        }
        return name;
    }

    /// <summary>
    /// Queues a ContentManager buffered process that loads the named file and passes the parsed
    /// JSON to callback. When the process runs it reads its own arguments back from
    /// CurrentBufferedProcess, so the file name must be args[0] and the process handle args[1].
    /// </summary>
    private void LoadFileAsync(string filename, Action<Hashtable> callback)
    {
        ContentManager.BufferedProcess _bp = null;
        _bp = LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(
            delegate ()
            {
                ContentManager.BufferedProcess tempBP = LazySingletonBehavior<ContentManager>.Instance.CurrentBufferedProcess;
                string url = (string)tempBP.args[0];
                var bp = (ContentManager.BufferedProcess)tempBP.args[1];
                LazySingletonBehavior<ContentManager>.Instance.LoadContentAsync(url,
                    delegate (string golemURL, byte[] golemBytes)
                    {
                        // The bytes are decoded as UTF-8 and parsed with fastJSON into a
                        // Hashtable; numbers later read from it are cast from double.
                        Hashtable data = (Hashtable)fastJSON.JSON.Parse(System.Text.Encoding.UTF8.GetString(golemBytes));

                        // Unparseable data ends the process without calling back, leaving the
                        // caller's state unchanged.
                        if (data == null)
                        {
                            LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                            return;
                        }

                        // Content whose developmentState flag is missing from
                        // DebugModule.activeDevelopmentStates is dropped the same way; a file
                        // without a developmentState key always reaches the callback.
                        if (data.ContainsKey("developmentState"))
                        {
                            DevelopmentState dataDevState = (DevelopmentState)Enum.Parse(
                                                                typeof(DevelopmentState),
                                                                (string)data["developmentState"]);
                            if ((DebugModule.activeDevelopmentStates & (int)dataDevState) == 0)
                            {
                                LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                                return;
                            }
                        }

                        callback(data);
                        // FinishBufferedProcess is called on each of the three outcomes.
                        LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                    });
                // The handle leaves bufferedProcesses once the content request is issued, not when
                // its callback runs.
                bufferedProcesses.Remove(bp);
            }, new object[] { filename, _bp });
        // Tracked so OnPooled can stop processes that are still listed.
        bufferedProcesses.Add(_bp);
    }

    /// <summary>
    /// Callback for SelectGolem. DeselectGolem clears golem, knights and relic before the pending
    /// row becomes selected; since golem is already null during that clean-up, the old knights are
    /// only unhighlighted and reported to the parent, not removed from a golem.
    /// </summary>
    private void LoadGolemData(Hashtable json)
    {
        DeselectGolem();
        selectedGolem = nextSelectedGolem;
        selectedGolem.SetOn();

        r_golemSelectedHL.enabled = true;
        r_knightSelectedHL.enabled = false;
        r_relicSelectedHL.enabled = false;

        // A fresh Golem is built from the JSON every time, so knights and relic have to be chosen
        // again after switching golems.
        golem = new Golem();
        golem.FromJSON(json, environment, null);

        ShowGolemData();
    }

    /// <summary>
    /// Callback for SelectKnight: the knight is appended to the golem and, being last, is the one
    /// whose details are shown.
    /// </summary>
    private void LoadKnightData(Hashtable json)
    {
        Knight knight = new Knight();
        knight.FromJSON(json, environment);

        golem.AddKnight(knight);

        ShowKnightData(golem.KnightCount - 1);

        r_knightSelectedHL.enabled = true;
        r_golemSelectedHL.enabled = false;
        r_relicSelectedHL.enabled = false;
    }

    /// <summary>
    /// Callback for SelectRelic. A relic that spawns a construct loads the construct's file before
    /// anything is shown, and LoadConstructData shows both; otherwise the relic is shown at once.
    /// </summary>
    private void LoadRelicData(Hashtable json)
    {
        Relic relic = new Relic();
        relic.FromJSON(json, environment);

        golem.AddRelic(relic);

        if (!string.IsNullOrEmpty(relic.SpawnedConstruct))
        {
            string filename = LazySingletonBehavior<ContentManager>.Instance.GetJSONDataFileByName(relic.SpawnedConstruct);
            LoadFileAsync(filename, LoadConstructData);
        }
        else
        {
            ShowRelicData();

            r_relicSelectedHL.enabled = true;
            r_golemSelectedHL.enabled = false;
            r_knightSelectedHL.enabled = false;
        }
    }

    private void LoadConstructData(Hashtable json)
    {
        // The construct is tied to the carried relic that LoadRelicData has just set.
        Construct construct = new Construct(golem.CarriedRelic);
        construct.FromJSON(json, environment, null);

        ShowRelicData(construct);

        r_relicSelectedHL.enabled = true;
        r_golemSelectedHL.enabled = false;
        r_knightSelectedHL.enabled = false;
    }

    /// <summary>
    /// Callback for the valkali_library file: keeps its mask list, then starts the metadata load,
    /// so metadata is processed only once masks are known.
    /// </summary>
    private void LoadAbilitiesData(Hashtable json)
    {
        masks = (ArrayList)json["masks"];

        ContentManager.LoadMetaData(MetaDataLoadedCallback);
    }

    private void LoadBaseValkaliData(Hashtable json)
    {
        // Cast through double because JSON numbers arrive as doubles.
        valkaliBaseGolemValue = (int)(double)json["totalBuildPoints"];
    }


    /// <summary>
    /// Set the data for the given UI Module using given parameter values.
    /// </summary>
    /// <param name="parentModule">
    /// </param>
    /// <param name="golem">
    /// </param>
    public void SetData(ArmyBuilderArmyModuleV7 parentModule, Golem golem = null)
    {
        // Rows from a previous use are pooled before the parent and golem change.
        Clear();

        this.parentModule = parentModule;
        this.golem = golem;
        // Both fields start as the same reference; choosing another golem replaces golem while
        // editGolem keeps pointing to the army's original.
        this.editGolem = golem;

        // NONE keeps OnRadioButtonPressGolem's early return from skipping the first golem list
        // after metadata loads.
        listState = ListState.NONE;

        HandleArmyTitle();

        r_unselectedKnightIcon.SetActive(true);
        r_unselectedRelicIcon.SetActive(true);

        HandleFactionTabButton();

        // Set our action environment
        environment = SceneSingletonBehavior<ActionEngine.ActionEnvironment>.Instance;
        // Masks from an earlier unit are reset; ShowGolemData shows the display again for a
        // Valkali.
        valkaliMaskDisplay.ResetMasks();
        valkaliMaskDisplay.gameObject.SetActive(false);

        //Set labels
        l_backButtonLabel.text = Localize.Strings.T("HOME");

        r_totalGolemLabel.text = Localize.Strings.T("GOLEM");
        r_totalKnightLabel.text = Localize.Strings.T("KNIGHT");
        r_totalRelicLabel.text = Localize.Strings.T("RELIC");
        r_totalTotalLabel.text = Localize.Strings.T("UNIT TOTAL");

        r_deleteButtonLabel.text = Localize.Strings.T("REMOVE");
        r_saveButtonLabel.text = Localize.Strings.T("ADD");
        // Editing an existing golem saves over it; otherwise the button adds a new unit.
        if (this.golem != null)
        {
            r_saveButtonLabel.text = Localize.Strings.T("SAVE");
        }

        r_deleteButtonArmyLabel.text = Localize.Strings.T("FROM ARMY");
        r_saveButtonArmyLabel.text = Localize.Strings.T("TO ARMY");

        r_armyPointValueLabel.text = Localize.Strings.T("ARMY TOTAL");

        talonBalanceLabel.text = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().VCWalletBalance.ToString();

        //Set scroll list positioning
        golemTabManager.Init();
        // Each reposition updates the scroll view and, when a row for the current unit exists,
        // scrolls to it.
        l_listGrid.onReposition = delegate ()
        {
            l_scrollView.UpdatePosition();
            if (selectionID != string.Empty)
            {
                ScrollListToSelecteItem(selectionID);
            }
        };

        //Set elements to starting state
        listItems.Clear();
        l_listGrid.Reposition();
        l_scrollView.ResetPosition();
        selectedGolem = null;
        selectedKnights.Clear();
        selectedRelic = null;
        // Detail widgets of a previous unit are destroyed and the detail section stays hidden
        // until a Show*Data call.
        ClearAllData();
        dataSection.SetActive(false);
        if (!g_knightPortraitAnchor.ObjectCreated)
        {
            g_knightPortraitAnchor.CreateObject();
        }
        g_knightPortraitAnchor.Widget.ThisGameObject.SetActive(false);
        g_UnselectedKnight.enabled = true;
        g_UnselectedKnight_X.enabled = true;

        if (!g_RelicPortraitAnchor.ObjectCreated)
        {
            g_RelicPortraitAnchor.CreateObject();
        }
        g_RelicPortraitAnchor.Widget.ThisGameObject.SetActive(false);

        // The handler is removed before it is added, so repeated SetData calls attach
        // ReloadSKUData only once.
        SceneSingletonBehavior<IAP>.Instance.GolemSKUDataReloaded -= ReloadSKUData;
        SceneSingletonBehavior<IAP>.Instance.GolemSKUDataReloaded += ReloadSKUData;
        // Has to run before the allSKUs check at the end, because it copies allSKUs from the
        // parent.
        ProcessSKUData();

        //attempt to reload Valkali masks
        valkaliCheckValues = string.Empty;
        // The text between "Valkali (" and ")" is kept as the check string: for "Valkali (2,4)" it
        // becomes "2,4", which ShowGolemData reads back as mask positions 2 and 4.
        if (golem != null && golem.Name.Contains("Valkali ("))
        {
            valkaliCheckValues = golem.Name.Replace("Valkali (", string.Empty);
            valkaliCheckValues = valkaliCheckValues.Replace(")", string.Empty);
        }

        //Get Golem/Knight data from server:
        string filename = LazySingletonBehavior<ContentManager>.Instance.GetJSONDataFileByName("valkali_library");
        // When the mask library's file name is known it loads first and LoadAbilitiesData then
        // starts the metadata load; without it metadata loads directly.
        if (filename != string.Empty)
        {
            LoadFileAsync(filename, LoadAbilitiesData);
        }
        else
        {
            ContentManager.LoadMetaData(MetaDataLoadedCallback);
        }

        // With no SKUs at all, neither the get-talons button nor the buy button is offered.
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

    /// <summary>
    /// Shows the faction tab with the matching icon for Durani and Gudanna armies, clearing its
    /// dontUnlock flag; for any other faction the tab is hidden and the flag set.
    /// </summary>
    private void HandleFactionTabButton()
    {
        if (parentModule.faction == Faction.Faction_Durani_Empire)
        {
            factionTabButton.gameObject.transform.parent.gameObject.SetActive(true);
            factionTabButton.spriteName = "icon_Durani";
            factionTabButton.gameObject.transform.parent.gameObject.GetComponent<TabButtonModuleV7>().dontUnlock = false;
        }
        else if (parentModule.faction == Faction.Faction_Gudanna_Dominion)
        {
            factionTabButton.gameObject.transform.parent.gameObject.SetActive(true);
            factionTabButton.spriteName = "icon_Gudanna";
            factionTabButton.gameObject.transform.parent.gameObject.GetComponent<TabButtonModuleV7>().dontUnlock = false;
        }
        else
        {
            factionTabButton.gameObject.transform.parent.gameObject.GetComponent<TabButtonModuleV7>().dontUnlock = true;
            factionTabButton.gameObject.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Waits frame by frame until rows exist, then either resets the scroll or scrolls to the
    /// current golem's row.
    /// </summary>
    private IEnumerator ListResetPositionRoutine()
    {
        while (listItems.Count == 0)
        {
            yield return null;
        }

        if (golem == null)
        {
            l_scrollView.ResetPosition();
        }
        else
        {
            ScrollListToSelecteItem(golem.FigureNumber);
        }
    }

    /// <summary>
    /// Helper method of position selected golem/knight on the left index based on the figure number.
    /// </summary>
    /// <param name="figureNumber">Figure number of the golem/knight.</param>
    private void ScrollListToSelecteItem(string figureNumber)
    {
        // With eight or fewer rows no scrolling is done.
        if (l_listGrid.transform.childCount <= 8)
        {
            return;
        }

        // index counts every child before the match, header rows included.
        int index = 0;
        foreach (Transform child in l_listGrid.gameObject.transform)
        {
            ArmyBuilderListItemWidgetV7 widget = child.gameObject.GetComponent<ArmyBuilderListItemWidgetV7>();
            if (widget.data != null)
            {
                ListItemData temp = (ListItemData)widget.data;
                MetaData data = temp.data;
                if (data.FigureNumber == figureNumber)
                {
                    break;
                }
            }

            index++;
        }

        // The row position becomes a scrollbar value from 0 to 1. Example: 21 rows with the match
        // at index 5 gives 5 / 20 = 0.25.
        float offset = (float)index / (float)(l_listGrid.gameObject.transform.childCount - 1);
        l_scrollBar.value = offset;
    }

    /// <summary>
    /// Sets every row's alpha and records whether the list is hidden; alpha 0 marks a refresh that
    /// LateUpdate later ends.
    /// </summary>
    private void SetListVisibility(float alpha)
    {
        foreach (Transform child in l_listGrid.gameObject.transform)
        {
            child.gameObject.GetComponent<UIWidget>().alpha = alpha;
        }

        if (alpha == 0f)
        {
            listIsRefreshing = true;
        }
        else
        {
            listIsRefreshing = false;
        }
    }

    /// <summary>
    /// Create the ArmyBuilderListItemWidget list. Show and hide listitem based on owned or not.
    /// </summary>
    /// <param name="isOwned">If true, the listed item belongs to the user.</param>
    private void CreateGolemHeaderItem(string headername, bool isOwned)
    {
        // Rows come from the pool and are reset to the grid's origin and unit scale before use.
        ArmyBuilderListItemWidgetV7 widget = armyListItemsPool.GetOrCreateComponent();
        widget.transform.parent = l_listGrid.transform;
        widget.transform.localPosition = Vector3.zero;
        widget.transform.localScale = Vector3.one;

        listItems.Add(widget);
        widget.Refresh();

        GameObject template = widget.gameObject;
        // The header is named by its class prefix alone, so as a string it precedes every item
        // name of that class, all of which start with the same prefix.
        string sortTag = "1-";
        if (headername == "TITAN")
        {
            sortTag = "2-";
        }
        else if (headername == "OGRE")
        {
            sortTag = "3-";
        }
        else if (headername == "WARSPRITE")
        {
            sortTag = "4-";
        }
        template.name = sortTag;
        // Headers carry null data and no click handler and stay off.
        widget.SetData(headername, string.Empty, string.Empty, null);
        widget.Button.onClick.Clear();
        widget.SetOff();

        l_listGrid.repositionNow = true;
    }

    /// <summary>
    /// Builds a separator row named "05-" showing the text passed in; like a header it has no click
    /// handler.
    /// </summary>
    private void CreateSeparatorItem(string separatorText)
    {
        ArmyBuilderListItemWidgetV7 widget = armyListItemsPool.GetOrCreateComponent();
        widget.transform.parent = l_listGrid.transform;
        widget.transform.localPosition = Vector3.zero;
        widget.transform.localScale = Vector3.one;

        listItems.Add(widget);
        widget.Refresh();

        GameObject template = widget.gameObject;
        string sortTag = "05-";
        if (separatorText == "Unowned")
        {
            sortTag = "05-";
        }
        template.name = sortTag;
        widget.SetData(separatorText, true);
        widget.Button.onClick.Clear();
        widget.SetOff();

        l_listGrid.repositionNow = true;
    }

    private void CreateGolemItem(GolemMetaData gmd, bool isOwned)
    {
        // Rows are created only for the list on screen and for golems passing the current tab's
        // filter.
        if (listState != ListState.GOLEM)
        {
            return;
        }

        if (!CanShowGolem(gmd))
        {
            return;
        }

        ArmyBuilderListItemWidgetV7 widget = armyListItemsPool.GetOrCreateComponent();
        widget.transform.parent = l_listGrid.transform;
        widget.transform.localPosition = Vector3.zero;
        widget.transform.localScale = Vector3.one;

        listItems.Add(widget);
        widget.Refresh();

        GameObject template = widget.gameObject;
        string nameText = string.Empty;
        string figureNumber = string.Empty;
        double pointValue = 0f;

        // The generic Valkali metadata receives the generic figure number here, changing the
        // shared metadata object itself.
        if (gmd.UIRep.name == "Valkali")
        {
            gmd.FigureNumber = genericValkaliFigureNumber;
        }

        figureNumber = gmd.FigureNumber;
        nameText = gmd.UIRep.name;
        pointValue = gmd.TotalBuildPoints;

        // Row name: the figure digits reversed against 9999, after a points part reversed against
        // 19999, or against 9999 for owned golems outside tab 4. Example: owned G0012 worth 150
        // gives "09849G9987", unowned "19849G9987", so owned rows precede unowned ones and higher
        // points come first. int.Parse needs only digits once every "G" is removed.
        string temp = figureNumber.Replace("G", string.Empty);
        int reverseInt = 9999 - int.Parse(temp);
        temp = "G" + reverseInt.ToString("0000");

        int totalNum = 19999;
        if (isOwned && golemTabManager.activeTab < 4)
        {
            totalNum = 9999;
        }
        // The five-digit pad gives every points part the same width, so names compare digit by
        // digit.
        template.name = (totalNum - pointValue).ToString("00000") + temp;

        template.name = PrefixNameWithClassNumber(template.name, gmd, isOwned);

        // Localized name, falling back to the metadata name.
        string golemNameLocalized = Localize.ContentStrings.T(
            string.Format("golem_{0}_name", figureNumber), nameText, figureNumber);
        widget.SetData(golemNameLocalized, pointValue.ToString(),
            new ListItemData(ListState.GOLEM, gmd), false);
        widget.SetOwnedStatus(isOwned);

        widget.Button.onClick.Clear();
        widget.Button.onClick.Add(new EventDelegate(this, "OnGolemPress"));

        widget.SetPlusMinusActive(true);
        widget.SetAPVLabelActive(true);

        widget.SetOff();

        // Restores the highlight and the scroll target for the golem currently being built.
        if (golem != null)
        {
            if (golem.FigureNumber == figureNumber)
            {
                selectedGolem = widget;
                selectionID = gmd.FigureNumber;
                widget.SetOn();
            }
        }
    }

    private void CreateKnightItem(KnightMetaData kmd, bool isOwned)
    {
        if (listState != ListState.KNIGHT)
        {
            return;
        }

        if (!CanShowKnight(kmd))
        {
            return;
        }

        ArmyBuilderListItemWidgetV7 widget = armyListItemsPool.GetOrCreateComponent();
        widget.transform.parent = l_listGrid.transform;
        widget.transform.localPosition = Vector3.zero;
        widget.transform.localScale = Vector3.one;

        listItems.Add(widget);
        widget.Refresh();

        GameObject template = widget.gameObject;
        string nameText = string.Empty;
        string figureNumber = string.Empty;
        double pointValue = 0f;

        figureNumber = kmd.FigureNumber;
        nameText = kmd.UIRep.name;
        pointValue = kmd.TotalBuildPoints;

        // Owned knights get "0-" and unowned "1-", so owned rows come first. Example: owned K0107
        // worth 25 is named "0-9974K9892".
        string temp = "1-";
        if (isOwned)
        {
            temp = "0-";
        }

        string knightA = figureNumber.Replace("K", string.Empty);
        int reverseInt = 9999 - int.Parse(knightA);
        knightA = "K" + reverseInt.ToString("0000");
        template.name = temp + (9999 - pointValue).ToString("0000") + knightA;

        string knightNameLocalized = Localize.ContentStrings.T(
            string.Format("knight_{0}_name", figureNumber), nameText, figureNumber);
        widget.SetData(knightNameLocalized,
            pointValue.ToString(), new ListItemData(ListState.KNIGHT, kmd), false);

        widget.Button.onClick.Clear();
        widget.Button.onClick.Add(new EventDelegate(this, "OnKnightPress"));

        widget.SetPlusMinusActive(true);
        widget.SetAPVLabelActive(true);

        widget.SetOff();

        // Only knights with a SKU get a status mark: new when flagged new and unowned, owned when
        // owned, otherwise recruit.
        if (knightSKUInfo.ContainsKey(kmd.FigureNumber))
        {
            SKU sku = knightSKUInfo[kmd.FigureNumber];

            if (sku.GetIsNew() == SKUData.IS_NEW && !isOwned)
            {
                widget.SetNew();
            }
            else if (isOwned)
            {
                widget.SetOwnedStatus(isOwned);
            }
            else
            {
                widget.SetRecruit();
            }
        }

        // A knight already on the golem is highlighted and added back to selectedKnights, which
        // DisplayKnights cleared.
        if (golem != null)
        {
            if (golem.KnightCount > 0)
            {
                for (int i = 0; i < golem.KnightCount; i++)
                {
                    if (golem.GetKnight(i).FigureNumber == figureNumber)
                    {
                        selectedKnights.Add(widget);
                        selectionID = kmd.FigureNumber;
                        widget.SetOn();
                        break;
                    }
                }
            }
        }
    }

    private void CreateRelicItem(RelicMetaData rmd, bool isOwned)
    {
        // Figure numbers starting with "M" never get a relic row.
        if (rmd.FigureNumber.StartsWith("M"))
        {
            return;
        }

        if (listState != ListState.RELIC)
        {
            return;
        }

        if (!CanShowRelic(rmd))
        {
            return;
        }

        ArmyBuilderListItemWidgetV7 widget = armyListItemsPool.GetOrCreateComponent();
        widget.transform.parent = l_listGrid.transform;
        widget.transform.localPosition = Vector3.zero;
        widget.transform.localScale = Vector3.one;

        listItems.Add(widget);
        widget.Refresh();

        GameObject template = widget.gameObject;
        string nameText = string.Empty;
        string figureNumber = string.Empty;
        double pointValue = 0f;

        figureNumber = rmd.FigureNumber;
        nameText = rmd.UIRep.name;
        pointValue = rmd.TotalBuildPoints;

        // Same naming scheme as knights, with an "R" figure prefix.
        string temp = "1-";
        if (isOwned)
        {
            temp = "0-";
        }

        string relicA = figureNumber.Replace("R", string.Empty);
        int reverseInt = 9999 - int.Parse(relicA);
        relicA = "R" + reverseInt.ToString("0000");

        template.name = temp + (9999 - pointValue).ToString("0000") + relicA;

        string relicNameLocalized = Localize.ContentStrings.T(
            string.Format("relic_{0}_name", figureNumber), nameText, figureNumber);
        widget.SetData(relicNameLocalized,
            pointValue.ToString(), new ListItemData(ListState.RELIC, rmd), false);
        widget.SetOwnedStatus(isOwned);

        widget.Button.onClick.Clear();
        widget.Button.onClick.Add(new EventDelegate(this, "OnRelicPress"));

        widget.SetPlusMinusActive(true);

        widget.SetOff();

        // Restores the highlight and scroll target for the relic the golem carries.
        if (golem != null && golem.CarriedRelic != null)
        {
            if (golem.CarriedRelic.FigureNumber == figureNumber)
            {
                selectedRelic = widget;

                selectionID = rmd.FigureNumber;
                widget.SetOn();
            }
        }
    }

    /// <summary>
    /// Recomputes every total each frame from the shared golem, so labels follow any change without
    /// explicit refresh calls; the unit total is the golem, knight and relic sums.
    /// </summary>
    protected override void LateUpdate()
    {
        int total = 0;

        total += HandleGolemValue();
        HandleG_Class();
        total += HandleKnightValue();
        total += HandleRelicValue();
        HandleTotalValue(total);

        HandleArmyPointValue(total);

        // Once rows are hidden for a refresh and the grid is no longer enabled, the fade-in is
        // started.
        if (!l_listGrid.enabled && listIsRefreshing)
        {
            StartCoroutine("ShowLeftScrollView");
        }

        //Hide mask prompt.
        if (dataSection.activeInHierarchy && maskPrompt.activeInHierarchy && d_scrollBar.value > 0f)
        {
            // The mask prompt goes away once the detail list has been scrolled from its start.
            maskPrompt.SetActive(false);
        }

        base.LateUpdate();
    }

    /// <summary>
    /// After 0.1 seconds the rows become fully visible and listIsRefreshing is cleared.
    /// </summary>
    private IEnumerator ShowLeftScrollView()
    {
        yield return new WaitForSeconds(0.1f);
        SetListVisibility(1f);
    }

    private void HandleArmyTitle()
    {
        r_armyTitleLabel.text = parentModule.CurrentArmyTitle;
    }

    private int HandleGolemValue()
    {
        int value = 0;
        if (golem != null)
        {
            r_totalGolemLabel.alpha = 1f;
            // For a Valkali the golem's own points are replaced by the base value plus the points
            // of the equipped masks.
            if (valkaliMaskDisplay.gameObject.activeInHierarchy)
            {
                value += valkaliBaseGolemValue;
                value += valkaliMaskDisplay.maskAPVTotal;
            }
            else
            {
                value += golem.TotalBuildPoints;
            }
        }
        else
        {
            r_totalGolemLabel.alpha = 0.5f;
        }

        r_totalGolemValueLabel.text = value.ToString();
        return value;
    }

    /// <summary>
    /// Shows the silhouette and the localized class of the loaded golem, or the placeholders when
    /// there is none.
    /// </summary>
    private void HandleG_Class()
    {
        if (!g_silhouetteAnchor.ObjectCreated)
        {
            g_silhouetteAnchor.CreateObject();
        }

        if (golem == null)
        {
            g_classLabel.text = string.Empty;
            g_silhouetteAnchor.Widget.ThisGameObject.SetActive(false);
            g_UnselectedGolem.enabled = true;
            g_UnselectedGolem_X.enabled = true;
        }
        else
        {
            g_silhouetteAnchor.Widget.ThisGameObject.SetActive(true);
            g_UnselectedGolem.enabled = false;
            g_UnselectedGolem_X.enabled = false;

            g_silhouetteAnchor.Widget.SetData(golem);
            switch (golem.golemClass)
            {
                case GolemClass.GolemClass_Warsprite:
                    g_classLabel.text = Localize.Strings.T("WARSPRITE");
                    break;
                case GolemClass.GolemClass_Ogre:
                    g_classLabel.text = Localize.Strings.T("OGRE");
                    break;
                case GolemClass.GolemClass_Titan:
                    g_classLabel.text = Localize.Strings.T("TITAN");
                    break;
                case GolemClass.GolemClass_Colossus:
                    g_classLabel.text = Localize.Strings.T("COLOSSUS");
                    break;
                default:
                    g_classLabel.text = string.Empty;
                    break;
            }
        }
    }

    private int HandleKnightValue()
    {
        int value = 0;

        // The portrait shows the last knight added, while the value sums every knight.
        if (golem != null && golem.KnightCount > 0)
        {
            if (!g_knightPortraitAnchor.Widget.ThisGameObject.activeSelf)
            {
                g_knightPortraitAnchor.Widget.ThisGameObject.SetActive(true);
                g_UnselectedKnight.enabled = false;
                g_UnselectedKnight_X.enabled = false;
            }

            g_knightPortraitAnchor.Widget.SetData(golem.GetKnight(golem.KnightCount - 1));

            r_totalKnightLabel.alpha = 1f;
            for (int i = 0; i < golem.KnightCount; i++)
            {
                value += golem.GetKnight(i).TotalBuildPoints;
            }
        }
        else
        {
            g_knightPortraitAnchor.Widget.ThisGameObject.SetActive(false);
            g_UnselectedKnight.enabled = true;
            g_UnselectedKnight_X.enabled = true;

            r_totalKnightLabel.alpha = 0.5f;
        }
        r_totalKnightValueLabel.text = value.ToString();
        return value;
    }

    private int HandleRelicValue()
    {
        int value = 0;
        // The portrait and the value come from the golem's carried relic; without one the
        // placeholders return and the value stays 0.
        if (golem != null && golem.CarriedRelic != null)
        {
            if (!g_RelicPortraitAnchor.Widget.ThisGameObject.activeSelf)
            {
                g_RelicPortraitAnchor.Widget.ThisGameObject.SetActive(true);
                g_UnselectedRelic.enabled = false;
                g_UnselectedRelic_X.enabled = false;
            }

            r_totalRelicLabel.alpha = 1f;
            g_relic.enabled = true;
            g_RelicPortraitAnchor.Widget.SetData(golem.CarriedRelic.uiRep);
            value += golem.CarriedRelic.TotalBuildPoints;
        }
        else
        {
            g_RelicPortraitAnchor.Widget.ThisGameObject.SetActive(false);
            g_relic.enabled = false;
            g_UnselectedRelic.enabled = true;
            g_UnselectedRelic_X.enabled = true;

            r_totalRelicLabel.alpha = 0.5f;
        }
        r_totalRelicValueLabel.text = value.ToString();
        return value;
    }

    /// <summary>
    /// Dims the unit-total label while the unit is worth nothing.
    /// </summary>
    private void HandleTotalValue(int total)
    {
        if (total > 0)
        {
            r_totalTotalLabel.alpha = 1f;
            
        }
        else
        {
            r_totalTotalLabel.alpha = 0.5f;
        }
        r_totalTotalValueLabel.text = total.ToString();
    }

    /// <summary>
    /// Sums the army without the golem under edit, then adds the current unit's total. Example:
    /// other golems with their knights and relics at 2400, ancients at 300 and the current unit at
    /// 400 give 3100, shown in red with the warning icon.
    /// </summary>
    private void HandleArmyPointValue(int currentGolem)
    {
        //if parent module null, bail.
        if (parentModule == null)
        {
            return;
        }

        //sum up all the points in all the golems and the current golem
        totalBuildPoints = 0;

        for (int i = 0; i < parentModule.CurrentGolems.Count; i++)
        {
            Golem targetGolem = parentModule.CurrentGolems[i];

            // Skipped by reference because the version being edited is already counted through
            // currentGolem.
            if (targetGolem == editGolem)
            {
                continue;
            }

            totalBuildPoints += targetGolem.TotalBuildPoints;

            for (int j = 0; j < targetGolem.KnightCount; j++)
            {
                totalBuildPoints += targetGolem.GetKnight(j).TotalBuildPoints;
            }

            if (targetGolem.CarriedRelic != null)
            {
                totalBuildPoints += targetGolem.CarriedRelic.TotalBuildPoints;
            }
        }

        for (int i = 0; i < parentModule.CurrentAncients.Count; i++)
        {
            AncientOne targetAncient = parentModule.CurrentAncients[i];
            totalBuildPoints += targetAncient.TotalBuildPoints;
        }

        totalBuildPoints += currentGolem;
        r_armyAPLabel.text = totalBuildPoints.ToString();
        if (totalBuildPoints > 3000)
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

    protected override void HandleVisibility()
    {
        // On becoming visible Refresh runs, and visibility triggers start when the representation
        // is on.
        bool result = SetRepresentationActive(Visible);
        if (result && Visible)
        {
            this.Refresh();
        }
        if (result && representationOn)
        {
            StartCoroutine(HandleVisibilityTriggers());
        }
    }

    private void Refresh()
    {
    }

    public override void HandleMessage(UIMessage coreMessage)
    {
        UIRenderUpdateMessage renderMessage = coreMessage as UIRenderUpdateMessage;
        if (renderMessage != null)
        {
            // All five panels take the module depth.
            buyButtonPanel.depth = renderMessage.GetModuleDepth();
            d_dragpanel.depth = renderMessage.GetModuleDepth();
            l_borderPanel.depth = renderMessage.GetModuleDepth();
            l_dragPanel.depth = renderMessage.GetModuleDepth();
            thisPanel.depth = renderMessage.GetModuleDepth();
        }

        // On a memory warning pooled rows are released; active rows stay.
        if (coreMessage is MemoryWarningMessage && armyListItemsPool != null)
        {
            armyListItemsPool.ClearPooled();
        }
        base.HandleMessage(coreMessage);
    }

    /// <summary>
    /// Clear the contens of list items.
    /// </summary>
    private void Clear()
    {
        // Click handlers are removed before rows go back to the pool, so no pooled row keeps a
        // handler pointing at this module.
        foreach (ArmyBuilderListItemWidgetV7 widget in listItems)
        {
            widget.Button.onClick.Clear();
        }

        if (armyListItemsPool != null)
        {
            armyListItemsPool.PoolAllActive();
        }
    }

    /// <summary>
    /// Tear-down when the module is pooled: coroutines stop, the SKU event handler is detached,
    /// listed loads are stopped and rows return to the pool.
    /// </summary>
    protected override void OnPooled()
    {
        //Clear Data
        buyButton.SetActive(false);
        StopAllCoroutines();
        SceneSingletonBehavior<IAP>.Instance.GolemSKUDataReloaded -= ReloadSKUData;

        for (int i = 0; i < bufferedProcesses.Count; i++)
        {
            LazySingletonBehavior<ContentManager>.Instance.StopBufferedProccess(bufferedProcesses[i]);
        }
        bufferedProcesses.Clear();

        Clear();

        base.OnPooled();
    }

    #region Button actions
    public void OnBack()
    {
        parentModule.OnGolemBack();
    }

    public void OnBackToArmyList()
    {
        parentModule.OnGolemBackToArmyList();
    }

    public void OnHome()
    {
        parentModule.OnBack();
    }

    /// <summary>
    /// With a golem under edit the parent drops it from the army; while adding a new unit this only
    /// goes back.
    /// </summary>
    public void OnDelete()
    {
        //tell army to drop current selected golem
        if (editGolem != null)
        {
            parentModule.OnDeleteGolem(editGolem);
        }
        else
        {
            OnBack();
        }
    }

    /// <summary>
    /// Checks in order that a golem is loaded, that its knight count equals its current capacity,
    /// that a Valkali has four masks, then whether the golem is claimed. Example: capacity 3 with 1
    /// knight reports that 2 more are needed.
    /// </summary>
    public void OnSave()
    {
        if (golem == null)
        {
            Popup popup = Popup.CreateMe(Localize.Strings.T("Army Creator"), Localize.Strings.T("No golem"),null,null,Popup.PopupSize.Small);
            popup.SetIsFullscreen(false);
			AddChild(popup);
            return;
        }

        if (golem.KnightCount != golem.CurrentKnightCapacity)
        {
            Popup popup = Popup.CreateMe(Localize.Strings.T("Army Creator"),
                Localize.Strings.T("Golem needs {0} more Knight", golem.CurrentKnightCapacity - golem.KnightCount),
                null,null,Popup.PopupSize.Small);
            popup.SetIsFullscreen(false);
			AddChild(popup);
            return;
        }

        //Valkali must have 4 masks equipped.
        if (valkaliMaskDisplay.gameObject.activeInHierarchy && valkaliMaskDisplay.equippedMaskTotal < 4)
        {
            Popup popup = Popup.CreateMe(Localize.Strings.T("Army Creator"),
                Localize.Strings.T("You need to equip 4 masks before adding the Valkali to your army."), 
                null, null ,Popup.PopupSize.Small);
            popup.SetIsFullscreen(false);
			AddChild(popup);
            return;
        }

        //Check over name of the golem.
        if (!LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().HasClaimedGolem(golem.FigureNumber))
        {
            // An unclaimed golem prompts: yes claims it and saves, no saves without claiming; both
            // paths build the specific Valkali before saving.
            string localizedName = golem.NameLocalize;

            Popup popup = Popup.CreateMe(Localize.Strings.T("CLAIM THIS GOLEM?"),
                Localize.Strings.T("The selected golem {0} is currently listed as unowned. Add it to your collection?", localizedName),
                12,
                delegate ()
                {
                    LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().ClaimGolem(golem.FigureNumber);
                    MakeSpecificValkali();
                    parentModule.OnSaveGolem(golem, editGolem);
                }, delegate ()
                {
                    MakeSpecificValkali();
                    parentModule.OnSaveGolem(golem, editGolem);
                },Popup.PopupSize.Small);
            popup.SetIsFullscreen(false);
			AddChild(popup);
            popup.SetOkCancelText(Localize.Strings.T("YES"), Localize.Strings.T("NO"));
        }
        else
        {
            MakeSpecificValkali();
            parentModule.OnSaveGolem(golem, editGolem);
        }
    }

    /// <summary>
    /// Turns a generic Valkali into the variant named by the mask display's dump, which must be a
    /// key in valkaliLookupTable or the lookup throws. golem and editGolem both get the new figure
    /// number, name and points, so the army entry matches what is saved.
    /// </summary>
    private void MakeSpecificValkali()
    {
        if (valkaliMaskDisplay.gameObject.activeInHierarchy)
        {
            string nameString = valkaliMaskDisplay.MaskDump();
            // look up in table to get figure number.
            string figureString = valkaliLookupTable[nameString];

            golem.SetFigureNumber(figureString);
            golem.uiRep.name = nameString;
            golem.totalBuildPoints = valkaliBaseGolemValue + valkaliMaskDisplay.maskAPVTotal;
            if (editGolem != null)
            {
                editGolem.SetFigureNumber(figureString);
                editGolem.uiRep.name = nameString;
                editGolem.totalBuildPoints = valkaliBaseGolemValue + valkaliMaskDisplay.maskAPVTotal;
            }
        }
    }

    /// <summary>
    /// Pooling the current rows is all that happens before another list is built.
    /// </summary>
    public void OnListStateExit()
    {
        Clear();
    }

    /// <summary>
    /// Rebuilds the golem list even when it is already shown, unlike OnRadioButtonPressGolem, and
    /// refreshes the details.
    /// </summary>
    public void FilterGolemSet()
    {
        OnListStateExit();
        listState = ListState.GOLEM;
        DisplayGolems();
        l_scrollView.ResetPosition();
        ShowGolemData();
    }

    /// <summary>
    /// Switches the left list to golems, ignoring a repeat press; tabs locked by
    /// HandleTabPostGolemSelection are unlocked here.
    /// </summary>
    public void OnRadioButtonPressGolem()
    {
        if (listState == ListState.GOLEM)
        {
            return;
        }

        SetListVisibility(0f);

        OnListStateExit();

        buyButton.SetActive(false);

        r_golemSelectedHL.enabled = true;
        r_knightSelectedHL.enabled = false;
        r_relicSelectedHL.enabled = false;

        r_addGolemLabel.text = Localize.Strings.T("ADD GOLEM");

        golemTabManager.UnlockTabs();

        listState = ListState.GOLEM;

        DisplayGolems();

        l_scrollView.ResetPosition();

        ShowGolemData();
    }

    /// <summary>
    /// Decides whether a golem row is offered. Golems outside the active development states never
    /// are. Tab 1 offers the codex of the army's own faction, Durani or Gudanna; tab 2 the Urugal
    /// and tab 3 the Zikia codex, each limited to golems of the army's faction or of no faction;
    /// any other tab uses the last branch.
    /// </summary>
    private bool CanShowGolem(GolemMetaData gmd)
    {
        if ((DebugModule.activeDevelopmentStates & (int)gmd.DevelopmentState) == 0)
        {
            return false;
        }

        Faction tempFaction = gmd.Faction;

        // On tab 1 a golem without faction needs the codex of the army's faction, while a faction
        // golem must share the army's faction and carry that faction's codex.
        if (golemTabManager.activeTab == 1)
        {
            if (tempFaction == Faction.Faction_None)
            {
                if (parentModule.faction == Faction.Faction_Durani_Empire && gmd.Codex == Codex.Codex_Durani)
                {
                    return true;
                }
                else if (parentModule.faction == Faction.Faction_Gudanna_Dominion && gmd.Codex == Codex.Codex_Gudanna)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (tempFaction == parentModule.faction)
                {
                    if (tempFaction == Faction.Faction_Durani_Empire && gmd.Codex == Codex.Codex_Durani)
                    {
                        return true;
                    }
                    else if (tempFaction == Faction.Faction_Gudanna_Dominion && gmd.Codex == Codex.Codex_Gudanna)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        else if (golemTabManager.activeTab == 2)
        {
            if (gmd.Codex == Codex.Codex_Urugal && (gmd.Faction == parentModule.faction || gmd.Faction == Faction.Faction_None))
            {
                return true;
            }
            return false;
        }
        else if (golemTabManager.activeTab == 3)
        {
            if (gmd.Codex == Codex.Codex_Zikia && (gmd.Faction == parentModule.faction || gmd.Faction == Faction.Faction_None))
            {
                return true;
            }
            return false;
        }
        else
        {
            // Other tabs: an army without faction sees every golem; a golem of the army's faction
            // is shown; a golem without faction is hidden only when its codex belongs to an
            // opposing faction, with Mercenary Kings barring both Durani and Gudanna codices.
            // Golems of another faction are hidden.
            if (parentModule.faction == Faction.Faction_None)
            {
                return true;
            }
            
            if (tempFaction != Faction.Faction_None && tempFaction == parentModule.faction)
            {
                return true;
            }

            if (tempFaction == Faction.Faction_None)
            {
                if (parentModule.faction == Faction.Faction_Durani_Empire)
                {
                    if (gmd.Codex == Codex.Codex_Gudanna)
                    {
                        return false;
                    }
                    return true;
                }
                else if (parentModule.faction == Faction.Faction_Gudanna_Dominion)
                {
                    if (gmd.Codex == Codex.Codex_Durani)
                    {
                        return false;
                    }
                    return true;
                }
                else if (parentModule.faction == Faction.Faction_Mercenary_Kings)
                {
                    if (gmd.Codex == Codex.Codex_Durani ||
                        gmd.Codex == Codex.Codex_Gudanna)
                    {
                        return false;
                    }
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// True only when the JSON has a "codex" string equal to destCodex.
    /// </summary>
    private bool CodexMatches(Hashtable json, string destCodex)
    {

        if (json.ContainsKey("codex"))
        {
            string codex = (string)json["codex"];
            if (codex == destCodex)
            {
                return true;
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// The knight list needs a loaded golem; tabs are locked to the golem's codex and the first
    /// knight's details are shown, or the section hidden when there is none.
    /// </summary>
    public void OnRadioButtonPressKnight()
    {
        if (golem == null)
        {
            return;
        }

        if (listState == ListState.KNIGHT)
        {
            return;
        }

        SetListVisibility(0f);

        OnListStateExit();

        buyButton.SetActive(false);

        r_golemSelectedHL.enabled = false;
        r_knightSelectedHL.enabled = true;
        r_relicSelectedHL.enabled = false;

        r_addGolemLabel.text = Localize.Strings.T("ADD KNIGHT");

        HandleTabPostGolemSelection(golem.codex);

        listState = ListState.KNIGHT;

        DisplayKnights();

        l_scrollView.ResetPosition();

        ShowKnightData(0);
    }

    /// <summary>
    /// A knight is offered only with a golem loaded, a SKU entry or a SKU field of "-1", no other
    /// army golem carrying it, support for this golem when the knight lists supported figures, and
    /// a codex equal to the golem's or generic together with a compatible faction.
    /// </summary>
    private bool CanShowKnight(KnightMetaData kmd)
    {
        if ((DebugModule.activeDevelopmentStates & (int)kmd.DevelopmentState) == 0)
        {
            return false;
        }

        if (golem != null)
        {
            if (!knightSKUInfo.ContainsKey(kmd.FigureNumber))
            {
                if (kmd.SKU != "-1")
                {
                    return false;
                }
            }
            string figure = kmd.FigureNumber;
            //Is knight already in army?
            foreach (Golem tempGolem in parentModule.CurrentGolems)
            {
                if (tempGolem == editGolem)
                {
                    continue;
                }
                foreach (Knight tempKnight in tempGolem.knights)
                {
                    if (figure == tempKnight.FigureNumber)
                    {
                        return false;
                    }
                }
            }

            // A null supported list puts no restriction on the golem.
            bool supported = false;
            string[] golemFigures = kmd.SupportedGolemFiguresNumbers();
            if (golemFigures != null)
            {
                for (int i = 0; i < golemFigures.Length; i++)
                {
                    if (golemFigures[i] == golem.FigureNumber)
                    {
                        supported = true;
                        break;
                    }
                }

                if (!supported)
                {
                    return false;
                }
            }

            if (kmd.Codex == golem.codex || kmd.Codex == Codex.Codex_Generic)
            {
                if (parentModule.faction == Faction.Faction_None)
                {
                    return true;
                }
                else
                {
                    if (kmd.Faction == Faction.Faction_None || kmd.Faction == parentModule.faction)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The relic list needs a loaded golem; tabs are locked to its codex and the carried relic's
    /// details are shown, or the section hidden.
    /// </summary>
    public void OnRadioButtonPressRelic()
    {
        if (golem == null)
        {
            return;
        }

        if (listState == ListState.RELIC)
        {
            return;
        }

        SetListVisibility(0f);

        OnListStateExit();

        buyButton.SetActive(false);

        r_golemSelectedHL.enabled = false;
        r_knightSelectedHL.enabled = false;
        r_relicSelectedHL.enabled = true;

        r_addGolemLabel.text = Localize.Strings.T("ADD RELIC");

        HandleTabPostGolemSelection(golem.codex);

        listState = ListState.RELIC;

        DisplayRelics();

        l_scrollView.ResetPosition();

        ShowRelicData();
    }

    /// <summary>
    /// A relic is offered when its development state is active, no other army golem carries it, and
    /// the golem's current cargo capacity takes its size: Small takes None-sized relics, Medium
    /// adds Medium, Large adds Large and Huge adds Huge. Any other capacity takes nothing.
    /// </summary>
    private bool CanShowRelic(RelicMetaData rmd)
    {
        if ((DebugModule.activeDevelopmentStates & (int)rmd.DevelopmentState) == 0)
        {
            return false;
        }

        if (golem != null)
        {
            //Is relic already equipped?
            for (int i = 0; i < parentModule.CurrentGolems.Count; i++)
            {
                Golem tempGolem = parentModule.CurrentGolems[i];
                if (tempGolem == editGolem)
                {
                    continue;
                }
                if (tempGolem.CarriedRelic != null)
                {
                    if (rmd.FigureNumber == tempGolem.CarriedRelic.FigureNumber)
                    {
                        return false;
                    }
                }
            }

            CargoCapacity cargoSize = rmd.Size;
            switch (golem.CurrentCargoCapacity)
            {
                case CargoCapacity.CargoCapacity_Small:
                    {
                        if (cargoSize == CargoCapacity.CargoCapacity_None)
                        {
                            return true;
                        }
                        break;
                    }
                case CargoCapacity.CargoCapacity_Medium:
                    {
                        if (cargoSize == CargoCapacity.CargoCapacity_None ||
                            cargoSize == CargoCapacity.CargoCapacity_Medium)
                        {
                            return true;
                        }
                        break;
                    }
                case CargoCapacity.CargoCapacity_Large:
                    {
                        if (cargoSize == CargoCapacity.CargoCapacity_None ||
                            cargoSize == CargoCapacity.CargoCapacity_Medium ||
                            cargoSize == CargoCapacity.CargoCapacity_Large)
                        {
                            return true;
                        }
                        break;
                    }
                case CargoCapacity.CargoCapacity_Huge:
                    {
                        if (cargoSize == CargoCapacity.CargoCapacity_None ||
                            cargoSize == CargoCapacity.CargoCapacity_Medium ||
                            cargoSize == CargoCapacity.CargoCapacity_Large ||
                            cargoSize == CargoCapacity.CargoCapacity_Huge)
                        {
                            return true;
                        }
                        break;
                    }
            }
        }
        return false;
    }

    //-----------------------------------------------------------------------------------------------------------------------------------
    //Toggling

    public void OnGolemPress()
    {
        // UIButton.current is the button whose click is being handled; both it and its row widget
        // are required.
        UIButton button = UIButton.current;
        if (button == (UIButton)null)
        {
            return;
        }

        ArmyBuilderListItemWidgetV7 widget = button.gameObject.GetComponent<ArmyBuilderListItemWidgetV7>();
        if (widget == (ArmyBuilderListItemWidgetV7)null)
        {
            return;
        }

        // The knight and relic placeholders come back because a new golem starts without either.
        SelectGolem(widget);

        r_unselectedKnightIcon.SetActive(true);
        r_unselectedRelicIcon.SetActive(true);
    }

    public void OnKnightPress()
    {
        UIButton button = UIButton.current;
        if (button == (UIButton)null)
        {
            return;
        }


        ArmyBuilderListItemWidgetV7 widget = button.gameObject.GetComponent<ArmyBuilderListItemWidgetV7>();
        if (widget == (ArmyBuilderListItemWidgetV7)null)
        {
            return;
        }

        if (golem == null)
        {
            return;
        }

        // Pressing a highlighted knight removes it and shows the last remaining knight, or hides
        // the details when none is left.
        if (widget.IsOn)
        {
            DeselectKnight(widget);
            if (golem.KnightCount > 0)
            {
                ShowKnightData(golem.KnightCount - 1);
            }
            else
            {
                r_unselectedKnightIcon.SetActive(true);
                dataSection.SetActive(false);
                buyButton.SetActive(false);
            }
        }
        else
        {
            // A new knight is taken if capacity is 1, where it replaces the current one, or if
            // there is room. Example: capacity 3 with 3 selected ignores the press.
            if (golem.CurrentKnightCapacity == 1 || selectedKnights.Count < golem.CurrentKnightCapacity)
            {
                r_unselectedKnightIcon.SetActive(false);
                SelectKnight(widget);
            }
        }
    }

    public void OnRelicPress()
    {
        UIButton button = UIButton.current;
        if (button == (UIButton)null)
        {
            return;
        }

        ArmyBuilderListItemWidgetV7 widget = button.gameObject.GetComponent<ArmyBuilderListItemWidgetV7>();
        if (widget == (ArmyBuilderListItemWidgetV7)null)
        {
            return;
        }

        if (golem == null)
        {
            return;
        }

        // Pressing the highlighted relic removes it and hides the details; any other relic row
        // replaces it.
        if (widget.IsOn)
        {
            DeselectRelic();
            dataSection.SetActive(false);
            r_unselectedRelicIcon.SetActive(true);
        }
        else
        {
            r_unselectedRelicIcon.SetActive(false);
            SelectRelic(widget);
        }
    }



    /// <summary>
    /// Pressing the selected golem deselects it. Otherwise the row is only remembered; the switch
    /// happens in LoadGolemData when the JSON arrives, so another press before then replaces the
    /// pending row.
    /// </summary>
    private void SelectGolem(ArmyBuilderListItemWidgetV7 com)
    {
        if (com == selectedGolem)
        {
            DeselectGolem();
            return;
        }

        nextSelectedGolem = com;

        ListItemData data = (ListItemData)com.data;

        string filename = LazySingletonBehavior<ContentManager>.Instance.GetJSONDataFileByName(data.data.FigureNumber);
        LoadFileAsync(filename, LoadGolemData);
    }

    /// <summary>
    /// Maps the golem's codex to the tab CanShowGolem uses for it: Urugal 2, Zikia 3, anything else
    /// 1.
    /// </summary>
    private void HandleTabPostGolemSelection(Codex codex)
    {
        int selectedTabValue = 1;
        if (codex == Codex.Codex_Urugal)
        {
            selectedTabValue = 2;
        }
        else if (codex == Codex.Codex_Zikia)
        {
            selectedTabValue = 3;
        }

        golemTabManager.LockTabsAtIndex(selectedTabValue);
    }

    /// <summary>
    /// Clears the selected golem and every part of it; the details hide only when a row was
    /// selected.
    /// </summary>
    private void DeselectGolem()
    {
        if (selectedGolem != (ArmyBuilderListItemWidgetV7)null)
        {
            dataSection.SetActive(false);
            r_golemSelectedHL.enabled = false;
            selectedGolem.SetOff();
            selectedGolem = null;
            valkaliMaskDisplay.gameObject.SetActive(false);
        }

        golem = null;

        // Knights are removed from last to first, so removing entries from selectedKnights skips
        // none.
        for (int i = selectedKnights.Count - 1; i >= 0; i--)
        {
            DeselectKnight(selectedKnights[i]);
        }

        DeselectRelic();
    }

    /// <summary>
    /// With capacity 1 the current knight is dropped first. The row is highlighted and the parent
    /// told of the addition at once, while the Knight joins the golem only when LoadKnightData
    /// runs.
    /// </summary>
    private void SelectKnight(ArmyBuilderListItemWidgetV7 com)
    {
        if (golem.CurrentKnightCapacity == 1)
        {
            DeselectKnight(null);
        }

        selectedKnights.Add(com);
        com.SetOn();

        ListItemData data = (ListItemData)com.data;
        string filename = LazySingletonBehavior<ContentManager>.Instance.GetJSONDataFileByName(data.data.FigureNumber);
        LoadFileAsync(filename, LoadKnightData);

        parentModule.OnUpdateKnight(null, data.data.FigureNumber);
    }

    /// <summary>
    /// With no widget the first selected knight is removed, otherwise the given one. Its index in
    /// selectedKnights is used to remove the golem's knight, relying on both lists sharing order,
    /// and the parent is told of the removal by figure number.
    /// </summary>
    private void DeselectKnight(ArmyBuilderListItemWidgetV7 com = null)
    {
        MetaData tempData = null;

        if (com == null)
        {
            if (selectedKnights.Count > 0)
            {
                tempData = ((ListItemData)(selectedKnights[0].data)).data;
                selectedKnights[0].SetOff();
                selectedKnights.RemoveAt(0);

                if (golem != null && golem.KnightCount > 0)
                {
                    golem.RemoveKnight(0);
                }
            }
        }
        else
        {
            for (int i = 0; i < selectedKnights.Count; i++)
            {
                if (selectedKnights[i] == com)
                {
                    tempData = ((ListItemData)(selectedKnights[i].data)).data;
                    selectedKnights[i].SetOff();
                    selectedKnights.RemoveAt(i);
                    if (golem != null && i < golem.KnightCount)
                    {
                        golem.RemoveKnight(i);
                    }
                    break;
                }
            }
        }

        r_knightSelectedHL.enabled = false;

        if (tempData != null)
        {
            parentModule.OnUpdateKnight(tempData.FigureNumber, null);
        }
    }

    /// <summary>
    /// One relic at a time: the previous one is dropped and reported before the new row is
    /// highlighted, its JSON requested and the parent told of the addition.
    /// </summary>
    private void SelectRelic(ArmyBuilderListItemWidgetV7 com)
    {
        DeselectRelic();

        selectedRelic = com;
        selectedRelic.SetOn();

        ListItemData data = (ListItemData)com.data;
        string filename = LazySingletonBehavior<ContentManager>.Instance.GetJSONDataFileByName(data.data.FigureNumber);
        LoadFileAsync(filename, LoadRelicData);

        parentModule.OnUpdateRelic(null, data.data.FigureNumber);
    }

    /// <summary>
    /// Reports the removed relic to the parent and clears the golem's relic even when no row was
    /// selected.
    /// </summary>
    private void DeselectRelic()
    {
        if (selectedRelic != (ArmyBuilderListItemWidgetV7)null)
        {
            parentModule.OnUpdateRelic(((ListItemData)(selectedRelic.data)).data.FigureNumber, null);
            selectedRelic.SetOff();
            selectedRelic = null;
        }

        if (golem != null)
        {
            golem.RemoveRelic();
        }

        r_relicSelectedHL.enabled = false;
    }



    //-----------------------------------------------------------------------------------------------------------------------------------
    //Data


    private void ClearAllData()
    {
        // Destroy is deferred until after the current update loop, so each widget is first
        // detached and deactivated to take it out of d_listRoot at once, before new rows are added
        // there.
        for (int i = 0; i < golemData.Count; i++)
        {
            golemData[i].gameObject.transform.parent = null;
            golemData[i].gameObject.SetActive(false);
            Destroy(golemData[i].gameObject);
        }
        golemData.Clear();

        for (int i = 0; i < knightData.Count; i++)
        {
            knightData[i].gameObject.transform.parent = null;
            knightData[i].gameObject.SetActive(false);
            Destroy(knightData[i].gameObject);
        }
        knightData.Clear();

        for (int i = 0; i < relicData.Count; i++)
        {
            relicData[i].gameObject.transform.parent = null;
            relicData[i].gameObject.SetActive(false);
            Destroy(relicData[i].gameObject);
        }
        relicData.Clear();
    }

    /// <summary>
    /// Rebuilds the golem details top to bottom: stats, the passive ability if valid, each movement
    /// that is not None, abilities, then fiction. Each widget is placed at the running offset and
    /// moves it on by its OffsetY.
    /// </summary>
    private void ShowGolemData()
    {
        if (golem == null)
        {
            dataSection.SetActive(false);
            return;
        }

        // Golems carry no buy button.
        buyButton.SetActive(false);

        dataSection.SetActive(true);

        ClearAllData();

        int offset = 0;
        GameObject con = null;

        d_scrollView.ResetPosition();

        con = Instantiate(golemDataPrefab) as GameObject;
        con.transform.parent = d_listRoot.transform;
        con.transform.localPosition = new Vector3(0f, offset, 0f);
        con.transform.localScale = Vector3.one;
        var statsWidget = con.GetComponent<ArmyBuilderGolemDataWidgetV7>();
        golemData.Add(statsWidget);
        statsWidget.SetData(d_scrollView, golem);
        offset += statsWidget.OffsetY;

        if (golem.passiveAbility != null && golem.passiveAbility.IsValid)
        {
            con = Instantiate(golemDataPrefab) as GameObject;
            con.transform.parent = d_listRoot.transform;
            con.transform.localPosition = new Vector3(0f, offset, 0f);
            con.transform.localScale = Vector3.one;
            var passiveWidget = con.GetComponent<ArmyBuilderGolemDataWidgetV7>();
            golemData.Add(passiveWidget);
            passiveWidget.SetData(d_scrollView, golem, golem.passiveAbility, true);
            offset += passiveWidget.OffsetY;
        }

        for (int i = 0; i < golem.MovementCount; i++)
        {
            GolemMovement data = golem.GetGolemMovement(i);
            if (data.MoveType == MovementType.MovementType_None)
            {
                continue;
            }

            con = Instantiate(golemDataPrefab) as GameObject;
            con.transform.parent = d_listRoot.transform;
            con.transform.localPosition = new Vector3(0f, offset, 0f);
            con.transform.localScale = Vector3.one;
            var movementWidget = con.GetComponent<ArmyBuilderGolemDataWidgetV7>();
            golemData.Add(movementWidget);
            movementWidget.SetData(d_scrollView, golem, data);
            offset += movementWidget.OffsetY;
        }
        //if Valkali
        if (golem != null && masks != null)
        {
            // The mask display appears for the generic Valkali or any specific one once masks are
            // loaded; it is reset only while adding a new unit, so an edited Valkali keeps its
            // masks.
            if (golem.Name == "Valkali" || golem.Name.Contains("Valkali ("))
            {
                valkaliMaskDisplay.gameObject.SetActive(true);
                if (editGolem == null)
                {
                    valkaliMaskDisplay.ResetMasks();
                }
                maskPrompt.SetActive(true);
            }
            else
            {
                valkaliMaskDisplay.gameObject.SetActive(false);
                maskPrompt.SetActive(false);
            }
        }
        else
        {
            valkaliMaskDisplay.gameObject.SetActive(false);
            maskPrompt.SetActive(false);
        }

        // Determine if mask points are translate and update Valkali and Valkali ability points.
        int abilityOffset = offset;
        // Marks where abilities start, for abilityOffSetY.
        List<Ability> abilities = golem.Abilities;
        List<string> abilityFigureStrings = new List<string>();
        List<int> abilityBuildPoints = new List<int>();
        List<UIRep> abilityUIReps = new List<UIRep>();
        Dictionary<int, string> checkValues = new Dictionary<int, string>();

        // For a Valkali, one ability per mask entry replaces the golem's abilities: the first
        // ability of the entry, named and described through relic localization keys, with its
        // figure number, points and UI representation kept in lists parallel to the abilities.
        if (golem != null && golem.Name.Contains("Valkali") && masks != null)
        {
            valkaliAbilities.Clear();
            if (masks == null)
            {
                log.Error("masks should not be null at this point!");
            }

            foreach (Hashtable item in masks)
            {
                ArrayList abilList = (ArrayList)item["abilities"];
                Hashtable abilHash = (Hashtable)abilList[0];
                string fig = (string)item["figureNumber"];
                Ability abil = new Ability(golem);
                abil.FromJSON(environment, abilHash);

                abil.SetCustomNameLocalization(string.Format("relic_{0}_name", fig));
                abil.SetCustomDescriptionLocalization(string.Format("relic_{0}_ab1_desc", fig));

                valkaliAbilities.Add(abil);
                abilityFigureStrings.Add(fig);
                abilityBuildPoints.Add((int)(double)item["totalBuildPoints"]);

                Hashtable uiHash = (Hashtable)item["uiRep"];
                abilityUIReps.Add(JSONInterpreter_Structs.InterpretUIRep(uiHash));
            }

            abilities = valkaliAbilities;

            // Each check entry becomes a dictionary key, so a repeated position would make Add
            // throw.
            if (valkaliCheckValues != string.Empty)
            {
                string[] checks = valkaliCheckValues.Split(',');
                foreach (string check in checks)
                {
                    int value = int.Parse(check);
                    checkValues.Add(value, check);
                }
            }
        }

        // Invalid abilities are skipped, but the loop index still counts them, keeping i aligned
        // with the parallel mask lists.
        int len = abilities.Count;
        for (int i = 0; i < len; i++)
        {
            Ability data = abilities[i];

            if (!data.IsValid)
            {
                continue;
            }

            con = Instantiate(golemDataPrefab) as GameObject;
            con.transform.parent = d_listRoot.transform;
            con.transform.localPosition = new Vector3(0f, offset, 0f);
            con.transform.localScale = Vector3.one;
            var abilityWidget = con.GetComponent<ArmyBuilderGolemDataWidgetV7>();
            golemData.Add(abilityWidget);
            abilityWidget.SetData(d_scrollView, golem, data);
            if (golem != null && masks != null && golem.Name.Contains("Valkali"))
            {
                bool isChecked = false;
                // Positions in the check string are 1-based: position 2 marks the mask at index 1.
                if (checkValues.ContainsKey(i + 1))
                {
                    isChecked = true;
                }
                abilityWidget.SetFigureNumberAndPoints(abilityFigureStrings[i], abilityBuildPoints[i], isChecked, abilityUIReps[i]);
            }
            offset += abilityWidget.OffsetY;
        }

        con = Instantiate(golemDataPrefab) as GameObject;
        con.transform.parent = d_listRoot.transform;
        con.transform.localPosition = new Vector3(0f, offset, 0f);
        con.transform.localScale = Vector3.one;
        var fictionWidget = con.GetComponent<ArmyBuilderGolemDataWidgetV7>();
        golemData.Add(fictionWidget);
        string golemFiction = Localize.ContentStrings.T(
            string.Format("golem_{0}_fic", golem.FigureNumber), golem.Description, golem.FigureNumber);
        fictionWidget.SetData(d_scrollView, golem, golemFiction);
        offset += fictionWidget.OffsetY;

        // Only a Colossus shows a knight count, out of 3.
        if (golem.golemClass == GolemClass.GolemClass_Colossus)
        {
            knightTotalLabel.enabled = true;
            knightTotalLabel.text = golem.KnightCount.ToString() + "/3";
            knightLabel.text = Localize.Strings.T("KNIGHTS");
        }
        else
        {
            knightTotalLabel.enabled = false;
            knightLabel.text = Localize.Strings.T("KNIGHT");
        }

        // Example: abilities starting at 400 of a total 1600 give 0.25.
        abilityOffSetY = (float)abilityOffset / (float)offset;

        d_scrollView.ResetPosition();
    }

    public void OnMaskDisplayTapped()
    {
        // Moves the detail scroll to the first ability row.
        d_scrollBar.value = abilityOffSetY;
    }

    /// <summary>
    /// Shows the knight at index; an index past the golem's knights hides the section.
    /// </summary>
    private void ShowKnightData(int index = 0)
    {
        if (golem == null || index >= golem.KnightCount)
        {
            dataSection.SetActive(false);
            return;
        }

        Knight knight = golem.GetKnight(index);

        // GetGolemTypesForKnight needs the knight in knightInfo and throws otherwise.
        knight.golemTypes  = GetGolemTypesForKnight(knight.FigureNumber);

        dataSection.SetActive(true);

        ClearAllData();

        int offset = 0;
        GameObject con = null;

        d_scrollView.ResetPosition();

        con = Instantiate(knightDataPrefab) as GameObject;
        con.transform.parent = d_listRoot.transform;
        con.transform.localPosition = new Vector3(0f, offset, 0f);
        con.transform.localScale = Vector3.one;
        var statsWidget = con.GetComponent<ArmyBuilderKnightDataWidgetV7>();
        knightData.Add(statsWidget);
        statsWidget.SetData(d_scrollView, knight);
        offset += statsWidget.OffsetY;

        if (knight.passiveAbility != null && knight.passiveAbility.IsValid)
        {
            con = Instantiate(knightDataPrefab) as GameObject;
            con.transform.parent = d_listRoot.transform;
            con.transform.localPosition = new Vector3(0f, offset, 0f);
            con.transform.localScale = Vector3.one;
            var passiveWidget = con.GetComponent<ArmyBuilderKnightDataWidgetV7>();
            knightData.Add(passiveWidget);
            passiveWidget.SetData(d_scrollView, knight, knight.passiveAbility, true);
            offset += passiveWidget.OffsetY;
        }

        for (int i = 0; i < knight.AbilityCount; i++)
        {
            Ability data = knight.GetAbility(i);
            if (!data.IsValid)
            {
                continue;
            }

            con = Instantiate(knightDataPrefab) as GameObject;
            con.transform.parent = d_listRoot.transform;
            con.transform.localPosition = new Vector3(0f, offset, 0f);
            con.transform.localScale = Vector3.one;
            var abilityWidget = con.GetComponent<ArmyBuilderKnightDataWidgetV7>();
            knightData.Add(abilityWidget);
            abilityWidget.SetData(d_scrollView, knight, data);
            offset += abilityWidget.OffsetY;
        }

        con = Instantiate(knightDataPrefab) as GameObject;
        con.transform.parent = d_listRoot.transform;
        con.transform.localPosition = new Vector3(0f, offset, 0f);
        con.transform.localScale = Vector3.one;
        var fictionWidget = con.GetComponent<ArmyBuilderKnightDataWidgetV7>();
        knightData.Add(fictionWidget);
        string knightFiction = Localize.ContentStrings.T(
            string.Format("knight_{0}_fic", knight.FigureNumber), knight.Description, knight.FigureNumber);
        fictionWidget.SetData(d_scrollView, knight, knightFiction);
        offset += fictionWidget.OffsetY;

        d_scrollView.ResetPosition();

        // The buy button appears for an unowned knight with a SKU. A negative VC price is shown as
        // its absolute value with the button disabled and the lock shown: -500 appears as 500
        // TALONS, locked.
        if (knightSKUInfo.ContainsKey(knight.FigureNumber) && !LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().OwnsItem(knight.FigureNumber))
        {
            lockIcon.SetActive(false);
            buyButton.SetActive(true);
            buyButtonButton.isEnabled = true;

            // Sets the purchase context that OnBuyItem reads.
            selectedItemType = "knight";

            int tempPrice = knightSKUInfo[knight.FigureNumber].VCPrice;
            if (tempPrice < 0)
            {
                tempPrice *= -1;
                buyButtonButton.isEnabled = false;
                lockIcon.SetActive(true);
            }
            selectedItemPrice = tempPrice;
            selectedSKU = knightSKUInfo[knight.FigureNumber];
            buyButtonPriceLabel.text = Localize.Strings.T("{0} TALONS", selectedItemPrice);

            if (!LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().OwnsItem(knight.FigureNumber))
            {
                knight.purchaseValue = selectedItemPrice;
            }
        }
        else
        {
            buyButton.SetActive(false);
        }
        knightTotalLabel.text = golem.KnightCount.ToString() + "/3";
    }

    /// <summary>
    /// Lists localized class names of the golems a knight supports. A null list means every class.
    /// Otherwise each supported figure found in golemInfo adds its class once, with the enum prefix
    /// removed: GolemClass_Titan gives "Titan" before localization.
    /// </summary>
    private List<string> GetGolemTypesForKnight(string knightFigureNumber)
    {
        KnightMetaData knight = knightInfo[knightFigureNumber];
        string[] golems = knight.SupportedGolemFiguresNumbers();
        List<string> golemTypes = new List<string>();

        if (golems == null)
        {
            golemTypes.Add(Localize.Strings.T("Warsprite"));
            golemTypes.Add(Localize.Strings.T("Ogre"));
            golemTypes.Add(Localize.Strings.T("Titan"));
            golemTypes.Add(Localize.Strings.T("Colossus"));
            return golemTypes;
        }

        Dictionary<string, string> temp = new Dictionary<string, string>();

        foreach (string key in golems)
        {
            if (golemInfo.ContainsKey(key))
            {
                GolemMetaData golem = golemInfo[key];
                string golemClass = golem.Class.ToString();
                golemClass = golemClass.Replace("GolemClass_", string.Empty);
                if (!temp.ContainsKey(golemClass))
                {
                    temp.Add(golemClass, string.Empty);
                }
            }
        }

        foreach (var kvp in temp)
        {
            golemTypes.Add(Localize.Strings.T(kvp.Key));
        }

        return golemTypes;
    }

    /// <summary>
    /// Relic details: relic abilities with portraits, then the construct's passive and abilities
    /// when a construct is given, then the relic description. A relic with a construct but none
    /// passed starts the construct load and returns; LoadConstructData calls back here with it.
    /// </summary>
    private void ShowRelicData(Construct construct = null)
    {
        if (golem == null || golem.CarriedRelic == null)
        {
            dataSection.SetActive(false);
            return;
        }
        buyButton.SetActive(false);

        Relic relic = golem.CarriedRelic;

        dataSection.SetActive(true);

        ClearAllData();

        //check if we didn't get the construct data
        if (!string.IsNullOrEmpty(relic.SpawnedConstruct) && construct == null)
        {
            string filename = LazySingletonBehavior<ContentManager>.Instance.GetJSONDataFileByName(relic.SpawnedConstruct);
            LoadFileAsync(filename, LoadConstructData);
            return;
        }

        int offset = 0;
        GameObject con = null;

        d_scrollView.ResetPosition();

        for (int i = 0; i < relic.AbilityCount; i++)
        {
            Ability data = relic.GetAbility(i);
            if (!data.IsValid)
            {
                continue;
            }

            con = Instantiate(relicDataPrefab) as GameObject;
            con.transform.parent = d_listRoot.transform;
            con.transform.localPosition = new Vector3(0f, offset, 0f);
            con.transform.localScale = Vector3.one;
            var abilityWidget = con.GetComponent<ArmyBuilderRelicDataWidgetV7>();
            relicData.Add(abilityWidget);
            abilityWidget.SetData(d_scrollView, relic, data);
            abilityWidget.SetPortrait(relic.uiRep);
            offset += abilityWidget.OffsetY;
        }

        if (construct != null)
        {
            if (construct.passiveAbility != null && construct.passiveAbility.IsValid)
            {
                con = Instantiate(relicDataPrefab) as GameObject;
                con.transform.parent = d_listRoot.transform;
                con.transform.localPosition = new Vector3(0f, offset, 0f);
                con.transform.localScale = Vector3.one;
                var passiveWidget = con.GetComponent<ArmyBuilderRelicDataWidgetV7>();
                relicData.Add(passiveWidget);
                passiveWidget.SetData(d_scrollView, relic, construct, construct.passiveAbility, true);
                offset += passiveWidget.OffsetY;
            }

            for (int i = 0; i < construct.AbilityCount; i++)
            {
                Ability data = construct.GetAbility(i);
                if (!data.IsValid)
                {
                    continue;
                }

                con = Instantiate(relicDataPrefab) as GameObject;
                con.transform.parent = d_listRoot.transform;
                con.transform.localPosition = new Vector3(0f, offset, 0f);
                con.transform.localScale = Vector3.one;
                var constructAbilityWidget = con.GetComponent<ArmyBuilderRelicDataWidgetV7>();
                relicData.Add(constructAbilityWidget);
                constructAbilityWidget.SetData(d_scrollView, relic, construct, data);
                offset += constructAbilityWidget.OffsetY;
            }
        }

        con = Instantiate(relicDataPrefab) as GameObject;
        con.transform.parent = d_listRoot.transform;
        con.transform.localPosition = new Vector3(0f, offset, 0f);
        con.transform.localScale = Vector3.one;
        var fictionWidget = con.GetComponent<ArmyBuilderRelicDataWidgetV7>();
        relicData.Add(fictionWidget);
        string relicFiction = Localize.ContentStrings.T(
            string.Format("relic_{0}_desc", relic.FigureNumber), relic.Description, relic.FigureNumber);
        fictionWidget.SetData(d_scrollView, relic, construct, relicFiction);
        offset += fictionWidget.OffsetY;

        d_scrollView.ResetPosition();
    }

    /// <summary>
    /// Updates the display and keeps its check string, so a later ShowGolemData marks the same
    /// masks.
    /// </summary>
    public void UpdateMaskInfo(string maskItem, bool itemChecked, int pointValue)
    {
        valkaliMaskDisplay.UpdateMasks(maskItem, itemChecked, pointValue);
        valkaliCheckValues = valkaliMaskDisplay.CheckValueDump();
    }

    public int GetEquippedMaskCount()
    {
        return valkaliMaskDisplay.equippedMaskTotal;
    }
    #endregion Button actions

    #region Purchase Logic
    /// <summary>
    /// Handler for the IAP GolemSKUDataReloaded event: rebuilds the SKU maps from the IAP's own
    /// list; a figure unlocked by two SKUs would make Add throw.
    /// </summary>
    private void ReloadSKUData()
    {
        List<SKU> tempAllSKUs = SceneSingletonBehavior<IAP>.Instance.GetAllSKUs();

        knightSKUInfo.Clear();
        iapSKUInfo.Clear();

        //go ahead and sort the SKUs into knight and energy
        foreach (SKU skuData in tempAllSKUs)
        {
            if (skuData.Type == SKU.GolemSKUType.GolemModel)
            {
                List<string> tempKnightVCs = skuData.GetItemUnlocks();
                foreach (string figureNum in tempKnightVCs)
                {
                    knightSKUInfo.Add(figureNum, skuData);
                }
            }
            else if (skuData.Type == SKU.GolemSKUType.AppStorePurchase)
            {
                iapSKUInfo.Add(skuData);
            }
        }

        if (listState == ListState.KNIGHT)
        {
            OnRadioButtonPressKnight();
        }
    }

    /// <summary>
    /// Same split as ReloadSKUData, from the parent's list, which also becomes allSKUs: GolemModel
    /// SKUs map each unlocked figure to the SKU, and AppStorePurchase SKUs feed the bank popup.
    /// </summary>
    private void ProcessSKUData()
    {
        allSKUs = parentModule.allSKUs;

        knightSKUInfo.Clear();
        iapSKUInfo.Clear();

        //go ahead and sort the SKUs into knight and energy
        foreach (SKU skuData in allSKUs)
        {
            if (skuData.Type == SKU.GolemSKUType.GolemModel)
            {
                List<string> tempKnightVCs = skuData.GetItemUnlocks();
                foreach (string figureNum in tempKnightVCs)
                {
                    knightSKUInfo.Add(figureNum, skuData);
                }
            }
            else if (skuData.Type == SKU.GolemSKUType.AppStorePurchase)
            {
                iapSKUInfo.Add(skuData);
            }
        }
    }

    /// <summary>
    /// Purchase entry point; the flag blocks re-entry until a callback clears it. Without internet
    /// a popup shows and the flag resets. Enough talons, or an emissary account, opens the confirm
    /// popup for selectedSKU; otherwise the insufficient-funds popup offers the bank.
    /// </summary>
    public void OnBuyItem()
    {
        if (purchaseInProcess)
        {
            return;
        }

        purchaseInProcess = true;

        IAP iap = SceneSingletonBehavior<IAP>.Instance;
        if (!iap.InternetAvailable)
        {
            LazySingletonBehavior<UIManager>.Instance.Root.AddChild(
                Popup.CreateMe(Localize.Strings.T("No connectivity"),
                Localize.Strings.T("You need an internet connection to make purchases."),null,null,Popup.PopupSize.Small));
            purchaseInProcess = false;
            return;
        }

        AccountManager am = LazySingletonBehavior<AccountManager>.Instance;

        int curTalonsCount = am.GetPrimaryAccount().VCWalletBalance;

        bool hasEnoughTalons = true;
        if (curTalonsCount < selectedItemPrice)
        {
            hasEnoughTalons = false;
        }

        // Emissary accounts always get the confirm popup, with a message offering EP or talons.
        if (hasEnoughTalons || am.GetPrimaryAccount().IsEmissaryAccount)
        {
            purchasePopup = PurchaseConfirmPopup.CreateMe(PurchaseSuccess, PurchaseFailure, PurchaseCancel);

            List<SKU> tempList = new List<SKU>();
            tempList.Add(selectedSKU);

            purchasePopup.SetPurchaseInfo(selectedItemType, selectedItemPrice.ToString(), tempList, selectedSKU.VCPrice, selectedSKU.EPPrice);

            if (am.GetPrimaryAccount().IsEmissaryAccount)
            {
                purchasePopup.SetEmissaryMode();
                purchasePopup.SetMessageText(
                    Localize.Strings.T("Spend {0}EP or {1}T on the knight {2}?",
                    selectedSKU.EPPrice,
                    selectedItemPrice.ToString(),
                    Localize.Strings.T(selectedSKU.UIRep.name.Trim())));
            }
            LazySingletonBehavior<UIManager>.Instance.Root.AddChild(purchasePopup);
        }
        else
        {
            InsufficientFundsPopup iFundsPopup = InsufficientFundsPopup.CreateMe(BuyMoreYes, BuyMoreNotNow);
            iFundsPopup.SetBalanceInfo(curTalonsCount.ToString());
            LazySingletonBehavior<UIManager>.Instance.Root.AddChild(iFundsPopup);
        }
    }

    /// <summary>
    /// Shows the failure popup and ends the purchase flow.
    /// </summary>
    private void PurchaseFailure()
    {
        Popup popup = Popup.CreateMe(Localize.Strings.T("Purchase failed"),
            Localize.Strings.T("Sorry, there was a problem trying to purchase this item. Please try again."), 
            null, null, Popup.PopupSize.Small);
        popup.SetIsFullscreen(false);
		AddChild(popup);

        purchaseInProcess = false;
    }

    /// <summary>
    /// After a purchase the SKU maps, balance and parent are refreshed and knight metadata
    /// reloaded, so the bought knight moves to the owned list.
    /// </summary>
    private void PurchaseSuccess()
    {
        buyButton.SetActive(false);

        ProcessSKUData();

        talonBalanceLabel.text = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().VCWalletBalance.ToString();

        parentModule.UpdateDisplayAfterPurchase();

        ContentManager.LoadMetaData(KnightMetaDataLoadedCallback);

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
    /// The flag stays set here; ShowBankPopup's refusals or the bank's callbacks clear it.
    /// </summary>
    private void BuyMoreYes()
    {
        ShowBankPopup();
    }

    /// <summary>
    /// Opens the bank popup with the store SKUs when online and store purchases are possible; each
    /// refusal shows a popup and clears the purchase flag.
    /// </summary>
    public void ShowBankPopup()
    {
        IAP iap = SceneSingletonBehavior<IAP>.Instance;
        if (!iap.InternetAvailable)
        {
            LazySingletonBehavior<UIManager>.Instance.Root.AddChild(
                Popup.CreateMe(Localize.Strings.T("No connectivity"), 
                Localize.Strings.T("You need an internet connection to make purchases."),null,null,Popup.PopupSize.Small));
            purchaseInProcess = false;
            return;
        }

        if (!iap.CanPurchaseFromAppStore)
        {
            LazySingletonBehavior<UIManager>.Instance.Root.AddChild(
                Popup.CreateMe(Localize.Strings.T("Can't make purchases."), 
                Localize.Strings.T("Unable to make purchases at this time. Please try again later."),null,null,Popup.PopupSize.Small));
            purchaseInProcess = false;
            return;
        }

        TalonBankPopup talonBankPopup = TalonBankPopup.CreateMe(CloseBank, BuyIAP1, BuyIAP2, BuyIAP3);
        talonBankPopup.SetPurchaseInfo(iapSKUInfo);
        LazySingletonBehavior<UIManager>.Instance.Root.AddChild(talonBankPopup);
    }

    /// <summary>
    /// Closing the bank ends the purchase flow.
    /// </summary>
    private void CloseBank()
    {
        purchaseInProcess = false;
    }

    /// <summary>
    /// Each bank purchase callback refreshes the shown balance and the parent's talon display, then
    /// ends the purchase flow; the three callbacks are identical.
    /// </summary>
    private void BuyIAP1()
    {
        talonBalanceLabel.text = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().VCWalletBalance.ToString();
        parentModule.UpdateTalonDisplay();
        purchaseInProcess = false;
    }

    private void BuyIAP2()
    {
        talonBalanceLabel.text = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().VCWalletBalance.ToString();
        parentModule.UpdateTalonDisplay();
        purchaseInProcess = false;
    }

    private void BuyIAP3()
    {
        talonBalanceLabel.text = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().VCWalletBalance.ToString();
        parentModule.UpdateTalonDisplay();
        purchaseInProcess = false;
    }
    #endregion Purchase Logic
}
