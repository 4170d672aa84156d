/*
 * Drives a two-sided army picker. The left list shows the account's saved armies, colored against
 * a chosen point cap, and the right side shows the picked army's golems, knights, relics and
 * ancient ones as widgets, with a live point total. SetData rebuilds the left list and resets to
 * the 500 cap with nothing selected. Pressing an army runs SelectArmy, which gets each unit's JSON
 * from the Loaded caches or from queued ContentManager loads whose callbacks build the units.
 * selectionVersion ties late callbacks to their selection, LateUpdate retotals points every frame,
 * and OnSelect sends the makeup and pools the parent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using GolemArcana;

public class ArmySelectionArmyModuleV7 : UIModule
{
	[SerializeField] private GameObject listItemPrefab;
    [SerializeField] private GameObject armySelectionArmyItemPrefab;

    [SerializeField] private UIPanel thisPanel;

    [SerializeField] private GameObject leftSection;
    [SerializeField] private UILabel l_titleLabel;
    [SerializeField] private UIModuleRadioButton[] l_apRadioButtons;
    [SerializeField] private UILabel l_headerLabel;
    [SerializeField] private UIPanel l_dragPanel; 
    [SerializeField] private UIScrollView l_scrollView;
    [SerializeField] private UIGrid l_listGrid;
	[SerializeField] private UIScrollBar l_scrollBar;
    [SerializeField] private UIPanel l_borderPanel;
    [SerializeField] private UILabel l_backButtonLabel;
    
    [SerializeField] private GameObject rightSection;
    [SerializeField] private UILabel r_armyTitleLabel;
    [SerializeField] private UILabel r_armyFactionLabel;
    [SerializeField] private UIPanel r_dragPanel; 
    [SerializeField] private UIScrollView r_scrollView;
    [SerializeField] private UIGrid r_listGrid;
	[SerializeField] private UIScrollBar r_scrollBar;
    [SerializeField] private UIPanel r_borderPanel;
    [SerializeField] private UILabel r_armyPointValueLabel;
    [SerializeField] private UILabel r_armyAPLabel;

    [SerializeField] private UILabel r_selectButtonLabel;

    // Banner
    [SerializeField] private BannerBasicWidgetAnchorV7 bannerWidgetAnchor;

    /// <summary>
    /// Runs parallel to armiesListItems: SetData builds one list item per reference, in the same
    /// order, and each item also keeps its reference in its data field.
    /// </summary>
    private List<ArmyReference> armyReferences = new List<ArmyReference>();
    private List<ArmyBuilderListItemWidgetV7> armiesListItems = new List<ArmyBuilderListItemWidgetV7>();

    private ArmySelectionModuleV7 parentModule;
    private Account workingAccount;
    /// <summary>
    /// Null when nothing is selected, and OnSelect does nothing in that state.
    /// </summary>
    private ArmyBuilderListItemWidgetV7 selectedArmy = null;
    private ArmyMakeup selectedMakeup = new ArmyMakeup();
    private ActionEngine.ActionEnvironment environment;
    /// <summary>
    /// Every DeselectArmy call bumps this value. SelectArmy captures it, so load callbacks that
    /// finish after another selection or a reset skip building widgets for the old army.
    /// </summary>
    private int selectionVersion = 0;

    /// <summary>
    /// The point cap chosen by the radio buttons. List entries and running totals above it are
    /// shown in red.
    /// </summary>
    public int armyPointValue = 0;
    public GolemArcana.Faction faction = GolemArcana.Faction.Faction_None;

    /// <summary>
    /// Passed unchanged into the ArmySelectedMessage that OnSelect sends.
    /// </summary>
    private string playerId = "-1";
    private int armyIndex = -1;

    /// <summary>
    /// Parsed JSON keyed by the content path from GetJSONDataFileByName, which is the same path
    /// handed to the loader. The caches survive across selections, so a later pick of the same unit
    /// skips loading.
    /// </summary>
    public Dictionary<string, Hashtable> LoadedGolems = new Dictionary<string, Hashtable>();
    public Dictionary<string, Hashtable> LoadedKnights = new Dictionary<string, Hashtable>();
    public Dictionary<string, Hashtable> LoadedRelics = new Dictionary<string, Hashtable>();
    public Dictionary<string, Hashtable> LoadedConstructs = new Dictionary<string, Hashtable>();
    public Dictionary<string, Hashtable> LoadedAncients = new Dictionary<string, Hashtable>();

    /// <summary>
    /// Right-side widgets for the current selection; DeselectArmy destroys all of them.
    /// </summary>
    private List<ArmySelectionArmyItemWidgetV7> armyItems = new List<ArmySelectionArmyItemWidgetV7>();

    /// <summary>
    /// Units of the current selection, summed by CalculateArmyPointValue. Unity does not serialize
    /// these lists.
    /// </summary>
    [System.NonSerialized]
    public List<Golem> CurrentGolems = new List<Golem>();
    [System.NonSerialized]
    public List<AncientOne> CurrentAncients = new List<AncientOne>();

    private static readonly string prefabName = "UIPrefabs/ArmySelectionArmyModuleV7";

    public static ArmySelectionArmyModuleV7 CreateMe()
    {
        ArmySelectionArmyModuleV7 module = UIModule.GetModuleByType<ArmySelectionArmyModuleV7>(ArmySelectionArmyModuleV7.prefabName);
        return module;
    }

    public void SetData(ArmySelectionModuleV7 parentModule, Account workingAccount, string playerId, int armyIndex)
    {
        this.parentModule = parentModule;
        this.workingAccount = workingAccount;
        this.playerId = playerId;
        this.armyIndex = armyIndex;
        this.environment = ActionEngine.ActionEnvironment.Instance;

        this.l_titleLabel.text = Localize.Strings.T("ARMIES");
        this.l_headerLabel.text = Localize.Strings.T("ALL");
        this.l_backButtonLabel.text = Localize.Strings.T("BACK");
        this.r_armyPointValueLabel.text = Localize.Strings.T("ARMY POINT VALUE");
        this.r_selectButtonLabel.text = Localize.Strings.T("SELECT");

        // Old items are hidden and unparented before Destroy, because Unity destroys objects only
        // at the end of the frame and the grid would otherwise still see them among its children.
        for (int i = 0; i < this.armiesListItems.Count; ++i)
        {
            GameObject g = this.armiesListItems[i].gameObject;
            g.SetActive(false);
            g.transform.parent = null;
            GameObject.Destroy(g);
        }
        this.armiesListItems.Clear();

        // Grab the list of saved armies and add it to the list
        this.armyReferences.Clear();
        // With no account the left list stays empty.
        if (this.workingAccount != null)
        {
            this.armyReferences.AddRange(this.workingAccount.GetSavedArmyReferences());
        }

        for (int i = 0; i < this.armyReferences.Count; ++i)
        {
            GameObject g = (GameObject)GameObject.Instantiate(this.listItemPrefab);
            g.transform.parent = this.l_listGrid.transform;
            g.transform.localPosition = Vector3.zero;
            g.transform.localScale = Vector3.one;

            ArmyBuilderListItemWidgetV7 li = g.GetComponent<ArmyBuilderListItemWidgetV7>();
            this.armiesListItems.Add(li);

            // A state outside the three cases leaves the marker empty, so the label prefix becomes
            // "[] ".
            string typeMarker = string.Empty;
            switch (this.armyReferences[i].State)
            {
                case ArmyReference.ReferenceState.BUILT_IN:
                    typeMarker = "B";
                    break;

                case ArmyReference.ReferenceState.LOCAL:
                    typeMarker = "L";
                    break;

                case ArmyReference.ReferenceState.CLOUD:
                    typeMarker = "C";
                    break;
            }

            // For a local army named Vanguard this gives "[L] Vanguard", with the army's build
            // point value passed as the second text.
            string label = string.Format("[{0}] ", typeMarker);
            li.SetData(label + this.armyReferences[i].Makeup.uiRep.name, this.armyReferences[i].Makeup.buildPointValue.ToString(), this.armyReferences[i]);
            // Every item sends clicks to OnArmyPress by method name, and that handler finds the
            // clicked item through UIButton.current.
            li.Button.onClick.Add(new EventDelegate(this, "OnArmyPress"));
            li.SetOff();
        }

        // When the standing grid repositions, reset their scroll position
        this.l_listGrid.repositionNow = true;
        this.l_listGrid.onReposition = delegate {
            this.l_scrollView.ResetPosition();
        };
        this.l_scrollView.ResetPosition();

        // The right grid gets the same hook because CreateGolemItem and CreateAncientItem set
        // repositionNow each time they add a widget, which can happen from late load callbacks.
        this.r_listGrid.onReposition = delegate {
            this.r_scrollView.ResetPosition();
        };

        // Resets to the first cap (500) and clears any previous selection, which also hides the
        // right side.
        this.OnAPRadioButtonPress(0);
        this.DeselectArmy();
    }


    protected override void LateUpdate()
    {
        // Recomputed every frame because knights and relics can attach to golems from load
        // callbacks after the golem widgets already exist.
        this.HandleArmyPointValue();

        base.LateUpdate();
    }

    /// <summary>
    /// Example: one golem worth 120 with two knights worth 30 each and a relic worth 20, plus an
    /// ancient one worth 100, totals 120 + 60 + 20 + 100 = 300.
    /// </summary>
    private int CalculateArmyPointValue()
    {
        int points = 0;

        for (int i = 0; i < this.CurrentGolems.Count; ++i)
        {
            Golem g = this.CurrentGolems[i];
            points += g.TotalBuildPoints;

            for (int k = 0; k < g.KnightCount; ++k)
            {
                points += g.GetKnight(k).TotalBuildPoints;
            }

            if (g.CarriedRelic != null)
                points += g.CarriedRelic.TotalBuildPoints;
        }
        
        for (int i = 0; i < this.CurrentAncients.Count; ++i)
        {
            AncientOne a = this.CurrentAncients[i];
            points += a.TotalBuildPoints;
        }

        return points;
    }

    private void HandleArmyPointValue()
    {
        int armyPoints = this.CalculateArmyPointValue();
        // With 300 points under the 500 cap the label reads "300/500" in white. Going over the
        // cap, as in 510/500, turns it red, while a total exactly equal to the cap stays white.
        this.r_armyAPLabel.text = armyPoints.ToString() + "/" + this.armyPointValue.ToString();
        if (armyPoints > this.armyPointValue)
        {
            this.r_armyAPLabel.color = Constants.RED_COLOR;
        }
        else
        {
            this.r_armyAPLabel.color = Constants.WHITE_COLOR;
        }
    }

    protected override void HandleVisibility()
    {
        bool forceState = this.SetRepresentationActive(this.Visible);

        if (forceState && this.Visible)
        {
            this.Refresh();
        }

        if (forceState && this.representationOn)
        {
            StartCoroutine(this.HandleVisibilityTriggers());
        }
    }

    private void Refresh()
    {
        
    }

    public override void HandleMessage(UIMessage coreMessage)
    {
        UIRenderUpdateMessage updateMessage = coreMessage as UIRenderUpdateMessage;
        if (updateMessage != null)
        {
            this.l_borderPanel.depth = updateMessage.GetModuleDepth();
            this.r_borderPanel.depth = updateMessage.GetModuleDepth();
            this.l_dragPanel.depth = updateMessage.GetModuleDepth();
            this.r_dragPanel.depth = updateMessage.GetModuleDepth();
            this.thisPanel.depth = updateMessage.GetModuleDepth();
        }

        base.HandleMessage(coreMessage);
    }

    private void OnAPRadioButtonPress(int index)
    {
        // Step 1 - toggle all but the selected one off
        for (int i = 0; i < this.l_apRadioButtons.Length; ++i)
        {
            if (i != index)
            {
                this.l_apRadioButtons[i].SetOff();
            }
            else
            {
                this.l_apRadioButtons[i].SetOn();
            }
        }

        // Step 2 - set the point value, color the list items, and reflow the list
        switch(index)
        {
            case 0:
                this.armyPointValue = 500;
                break;

            case 1:
                this.armyPointValue = 1000;
                break;

            case 2:
                this.armyPointValue = 2000;
                break;

            case 3:
                this.armyPointValue = 3000;
                break;

            default:
                break;
        }

        // Example: an army with a build value of 1500 is red under the 500 and 1000 caps and white
        // under 2000 and 3000. A value equal to the cap stays white.
        for (int i = 0; i < this.armiesListItems.Count; ++i)
        {
            ArmyReference a = (ArmyReference)this.armiesListItems[i].data;
            if (a.Makeup.buildPointValue > this.armyPointValue)
            {
                this.armiesListItems[i].Button.defaultColor = Constants.RED_COLOR;
                this.armiesListItems[i].Label.color = Constants.RED_COLOR;
            }
            else
            {
                this.armiesListItems[i].Button.defaultColor = Constants.WHITE_COLOR;
                this.armiesListItems[i].Label.color = Constants.WHITE_COLOR;
            }

            // Applies the new default color to the button.
            this.armiesListItems[i].Button.UpdateColor(true, true);
        }

        // Reflows the list and returns it to the top after recoloring.
        this.l_listGrid.Reposition();
        this.l_scrollView.ResetPosition();
    }

    public void OnAPRadioButtonPress0()
    {
        this.OnAPRadioButtonPress(0);
    }

    public void OnAPRadioButtonPress1()
    {
        this.OnAPRadioButtonPress(1);
    }

    public void OnAPRadioButtonPress2()
    {
        this.OnAPRadioButtonPress(2);
    }

    public void OnAPRadioButtonPress3()
    {
        this.OnAPRadioButtonPress(3);
    }

    public void OnArmyPress()
    {
        // UIButton.current is the button whose onClick is being dispatched, which is how this one
        // shared handler tells the list items apart.
        UIButton button = UIButton.current;
        if (button == null)
        {
            return;
        }

        ArmyBuilderListItemWidgetV7 listItem = button.gameObject.GetComponent<ArmyBuilderListItemWidgetV7>();
        if (listItem == null)
        {
            return;
        }

        this.SelectArmy(listItem);
    }

    public void OnBack()
    {
        // Back is handed to the parent, which plays its sound and pools itself.
        this.parentModule.OnBack();
    }

    private void SelectArmy(ArmyBuilderListItemWidgetV7 army)
    {
        // Deselecting first bumps selectionVersion and destroys the previous army's widgets and
        // units, so nothing from the earlier pick stays on the right side.
        this.DeselectArmy();
        this.selectedArmy = army;
        this.selectedArmy.SetOn();

        ArmyReference armyRef = (ArmyReference)army.data;
        this.selectedMakeup = armyRef.Makeup;
        this.r_armyTitleLabel.text = this.selectedMakeup.uiRep.name;

		// Computed once for the whole army and passed to every widget this selection creates,
		// including widgets built later in load callbacks.
		bool wasQRImported = (armyRef.Owner != null && armyRef.Owner.IsImport);
        // Captured by the callbacks below. If another selection or deselection happens before a
        // load completes, the versions differ and no widget is built.
        int selection = this.selectionVersion;

        this.faction = this.selectedMakeup.declaredFaction;
        switch (this.faction)
        {
            case GolemArcana.Faction.Faction_Durani_Empire:
                this.r_armyFactionLabel.text = Localize.Strings.T("DURANI EMPIRE");
                break;

            case GolemArcana.Faction.Faction_Gudanna_Dominion:
                this.r_armyFactionLabel.text = Localize.Strings.T("GUDANNA DOMINION");
                break;

            case GolemArcana.Faction.Faction_Mercenary_Kings:
                this.r_armyFactionLabel.text = Localize.Strings.T("MERCENARY KINGS");
                break;

            // Unknown or unset factions leave the faction label blank.
            default:
                this.r_armyFactionLabel.text = string.Empty;
                break;
        }

        // Makeups without banner data get six -1 entries before the banner widget reads them.
        if (this.selectedMakeup.bannerData == null)
        {
            this.selectedMakeup.bannerData = new int[] { -1, -1, -1, -1, -1, -1 };
        }

        bannerWidgetAnchor.Widget.SetData(this.selectedMakeup, 0, -1);    
        this.rightSection.SetActive(true);

        // Setup Ancient Ones
        for (int i = 0; i < this.selectedMakeup.selectedAncientOnes.Length; ++i)
        {
            string path = LazySingletonBehavior<ContentManager>.Instance.GetJSONDataFileByName(this.selectedMakeup.selectedAncientOnes[i]);
            // A cached path builds its widget at once, inside this loop. An uncached path queues a
            // ContentManager process that gets the path through its args array and builds the
            // widget only when the load callback runs. As a result, cached units can appear before
            // uncached ones listed earlier.
            if (!this.LoadedAncients.ContainsKey(path))
            {
                LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(
                    delegate
                    {
                        var args = LazySingletonBehavior<ContentManager>.Instance.CurrentBufferedProcess;
                        var _path = (string)args.args[0];

                        LazySingletonBehavior<ContentManager>.Instance.LoadContentAsync(_path,
                            delegate(string url, byte[] bytes)
                            {
                                // Some how missing. skip it
                                if (bytes == null)
                                {
                                    // Every exit path of this callback calls
                                    // FinishBufferedProcess, including this one, so the queued
                                    // process is finished even when the file is missing.
                                    LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                                    return;
                                }

                                var data = (Hashtable) fastJSON.JSON.Parse(System.Text.Encoding.UTF8.GetString(bytes));
                                // Parsed data is cached even for a stale selection, so a later
                                // pick of the same unit finds it. Only widget creation depends on
                                // the version check.
                                if (selection == this.selectionVersion)
                                {
                                    this.CreateAncientItem(data, wasQRImported);
                                }

                                // Two entries with the same uncached path both queue a load,
                                // because the cache is checked at queue time. This ContainsKey
                                // test keeps the second completion from throwing on a duplicate
                                // key.
                                if (!LoadedAncients.ContainsKey(url))
                                {
                                    LoadedAncients.Add(url, data);
                                }

                                LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                                return;
                            }, null, true);

                    }, new object[] { path });
            }
            else
            {
                this.CreateAncientItem(this.LoadedAncients[path], wasQRImported);
            }
        }

        // Setup Golems
        for (int i = 0; i < this.selectedMakeup.selectedGolems.Length; ++i)
        {
            GolemSelection ug = this.selectedMakeup.selectedGolems[i];

            string path = LazySingletonBehavior<ContentManager>.Instance.GetJSONDataFileByName(ug.golemId);

            if (!this.LoadedGolems.ContainsKey(path))
            {
                LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(
                    delegate
                    { 
                        var args = LazySingletonBehavior<ContentManager>.Instance.CurrentBufferedProcess;
                        var _path = (string)args.args[0];
                        // The golem selection travels in args[1], so the callback knows which
                        // knights and relic to attach.
                        var _golemSel = (GolemSelection)args.args[1];

                        LazySingletonBehavior<ContentManager>.Instance.LoadContentAsync(_path,
                            delegate(string url, byte[] bytes)
                            {
                                // Some how missing. skip it
                                if (bytes == null)
                                {
                                    LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                                    return;
                                }

                                var data = (Hashtable) fastJSON.JSON.Parse(System.Text.Encoding.UTF8.GetString
                                                                           (bytes));
                                if (selection == this.selectionVersion)
                                {
                                    this.CreateGolemItem(data, _golemSel, wasQRImported);
                                }

                                if (!this.LoadedGolems.ContainsKey(url))
                                {
                                    this.LoadedGolems.Add(url, data);
                                }

                                LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
								return;

                            }, null, true);

                    }, new object[] { path, ug });
            }
            else
            {
                this.CreateGolemItem(this.LoadedGolems[path], ug, wasQRImported);
            }
        }
        // Resets the right list's scroll here. Widgets added later by callbacks reset it again
        // through the right grid's onReposition hook.
        r_scrollView.ResetPosition();
    }

    private void DeselectArmy()
    {
        // Incremented before anything else, so every load still in flight for the old selection
        // counts as stale.
        ++this.selectionVersion;
        if (this.selectedArmy != null)
        {
            this.selectedArmy.SetOff();
            this.selectedArmy = null;
        }

        // A fresh empty makeup replaces the old one, so later reads never see the previous army.
        this.selectedMakeup = new ArmyMakeup();

        // Hide the right side
        this.rightSection.SetActive(false);

        // Wipe out our items. 
        for (int i = 0; i < this.armyItems.Count; ++i)
        {
            // Detached and hidden first for the same end-of-frame reason as the left list items in
            // SetData.
            this.armyItems[i].gameObject.transform.parent = null;
            this.armyItems[i].gameObject.SetActive(false);
            GameObject.Destroy(this.armyItems[i].gameObject);
        }
        this.armyItems.Clear();

        // Emptying these removes the old units from the per-frame point total.
        this.CurrentGolems.Clear();
        this.CurrentAncients.Clear();
    }

    private void CreateGolemItem(Hashtable json, GolemSelection golemSel, bool wasQRImported)
    {
        Golem g = new Golem();
        // The golem joins CurrentGolems before its knights and relic are resolved. Those attach
        // either at once from the cache or later from their own load callbacks.
        g.FromJSON(json, this.environment);

        this.CurrentGolems.Add(g);

        // Update the golem with assigned knights and relic
        if (golemSel.assignedKnights != null)
        {
            for (int i = 0; i < golemSel.assignedKnights.Length; ++i)
            {
                this.CreateKnight(golemSel.assignedKnights[i], g);
            }
        }

        // A null or empty relic id means the golem carries no relic.
        if (golemSel.assignedRelic != null && golemSel.assignedRelic != string.Empty)
        {
            this.CreateRelic(golemSel.assignedRelic, g);
        }

        // Golem item
        GameObject item = (GameObject)GameObject.Instantiate(this.armySelectionArmyItemPrefab);
        item.transform.parent = this.r_listGrid.transform;
        item.transform.localPosition = Vector3.zero;
        item.transform.localScale = Vector3.one;
        ArmySelectionArmyItemWidgetV7 armyItem = item.GetComponent<ArmySelectionArmyItemWidgetV7>();
        this.armyItems.Add(armyItem);
        armyItem.SetData(this, g, wasQRImported);

        // Each new widget marks the right grid for reflow, which then resets the right scroll view
        // through its onReposition hook.
        this.r_listGrid.repositionNow = true;
    }

    /// <summary>
    /// Variant for a golem that is already built: it is added and shown as it is, with no knight or
    /// relic loading.
    /// </summary>
    private void CreateGolemItem(Golem golem, bool wasQRImported)
    {
        this.CurrentGolems.Add(golem);

        // Golem item
        GameObject item = (GameObject)GameObject.Instantiate(this.armySelectionArmyItemPrefab);
        item.transform.parent = this.r_listGrid.transform;
        item.transform.localPosition = Vector3.zero;
        item.transform.localScale = Vector3.one;
        ArmySelectionArmyItemWidgetV7 armyItem = item.GetComponent<ArmySelectionArmyItemWidgetV7>();
        this.armyItems.Add(armyItem);
        armyItem.SetData(this, golem, wasQRImported);

        this.r_listGrid.repositionNow = true;
    }


    private void CreateKnight(string id, Golem golem = null)
    {
        string path = LazySingletonBehavior<ContentManager>.Instance.GetJSONDataFileByName(id);
        Knight kt = null;

        if (!LoadedKnights.ContainsKey(path))
        {
            LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(
                delegate
                {
                    var args = LazySingletonBehavior<ContentManager>.Instance.CurrentBufferedProcess;
                    var _path = (string)args.args[0];
                    var _golem = (Golem)args.args[1];

                    LazySingletonBehavior<ContentManager>.Instance.LoadContentAsync(_path,
                        delegate(string url, byte[] bytes)
                        {
                            // Some how missing. skip it
                            if (bytes == null)
                            {
                                LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                                return;
                            }

                            var data = (Hashtable) fastJSON.JSON.Parse(System.Text.Encoding.UTF8.GetString(bytes));

                            // Content tagged with a developmentState is used only if that state's
                            // bit is set in DebugModule.activeDevelopmentStates. Filtered knights
                            // are not cached, so every cached knight has already passed this
                            // check, and the cached branch below skips it. Enum.Parse throws if
                            // the string names no DevelopmentState member.
                            if (data.ContainsKey("developmentState"))
                            {
                                DevelopmentState dev = (DevelopmentState)(System.Enum.Parse(typeof(DevelopmentState), (string)data["developmentState"]));
                                if ((DebugModule.activeDevelopmentStates & (int)dev) == 0)
                                {
                                    LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                                    return;
                                }
                            }

                            kt = new Knight(null);
                            kt.FromJSON(data, this.environment);

                            if (!LoadedKnights.ContainsKey(url))
                            {
                                LoadedKnights.Add(url, data);
                            }

                            // The knight attaches to the golem passed in args[1] when the load was
                            // queued.
                            if (_golem != null)
                            {
                                _golem.AddKnight(kt);
                            }

                            LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                            return;
                        }, null, true);

                }, new object[] { path, golem });

        }
        else
        {
            // Cached data still yields a new Knight instance on each call, so two golems with the
            // same knight id hold separate objects.
            kt = new Knight(null);
            kt.FromJSON(this.LoadedKnights[path], this.environment);

            if (golem != null)
            {
                golem.AddKnight(kt);
            }    
        }
    }

    /// <summary>
    /// Same flow as CreateKnight, except that the relic is attached through AddRelic instead of
    /// AddKnight.
    /// </summary>
    private void CreateRelic(string id, Golem golem = null)
    {
        string path = LazySingletonBehavior<ContentManager>.Instance.GetJSONDataFileByName(id);
        Relic rly = null;

        if (!this.LoadedRelics.ContainsKey(path))
        {
            LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(
                delegate
                {
                    var args = LazySingletonBehavior<ContentManager>.Instance.CurrentBufferedProcess;
                    var _path = (string)args.args[0];
                    var _golem = (Golem)args.args[1];

                    LazySingletonBehavior<ContentManager>.Instance.LoadContentAsync(_path,
                        delegate(string url, byte[] bytes)
                        {
                            // Some how missing. skip it
                            if (bytes == null)
                            {
                                LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                                return;
                            }

                            var data = (Hashtable) fastJSON.JSON.Parse(System.Text.Encoding.UTF8.GetString(bytes));
    
                            // The same development-state filter as for knights applies here, and
                            // filtered relics are not cached either.
                            if (data.ContainsKey("developmentState"))
                            {
                                DevelopmentState dev = (DevelopmentState)(System.Enum.Parse(typeof(DevelopmentState), (string)data["developmentState"]));
                                if ((DebugModule.activeDevelopmentStates & (int)dev) == 0)
                                {
                                    LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                                    return;
                                }
                            }

                            rly = new Relic(null);
                            rly.FromJSON(data, this.environment);

                            if (!LoadedRelics.ContainsKey(url))
                            {
                                LoadedRelics.Add(url, data);
                            }

                            if (_golem != null)
                            {
                                _golem.AddRelic(rly);
                            }

                            LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                            return;
                        }, null, true);

                }, new object[] { path, golem });

        }
        else
        {
            rly = new Relic(null);
            rly.FromJSON(this.LoadedRelics[path], this.environment);

            if (golem != null)
            {
                golem.AddRelic(rly);
            }
        }
    }

    /// <summary>
    /// Builds an ancient one from parsed JSON, adds it to the point total and creates its
    /// right-side widget. Unlike a golem, it has no attachments to load.
    /// </summary>
    private void CreateAncientItem(Hashtable json, bool wasQRImported)
    {
        AncientOne a = new AncientOne();
        a.FromJSON(json, this.environment);

        this.CurrentAncients.Add(a);

        GameObject item = (GameObject)GameObject.Instantiate(this.armySelectionArmyItemPrefab);
        item.transform.parent = this.r_listGrid.transform;
        item.transform.localPosition = Vector3.zero;
        item.transform.localScale = Vector3.one;
        ArmySelectionArmyItemWidgetV7 armyItem = item.GetComponent<ArmySelectionArmyItemWidgetV7>();
        this.armyItems.Add(armyItem);
        armyItem.SetData(this, a, wasQRImported);

        this.r_listGrid.repositionNow = true;
    }

    /// <summary>
    /// Variant for an ancient one that is already built, shown as it is.
    /// </summary>
    private void CreateAncientItem(AncientOne ancient, bool wasQRImported)
    {
        this.CurrentAncients.Add(ancient);

        GameObject item = (GameObject)GameObject.Instantiate(this.armySelectionArmyItemPrefab);
        item.transform.parent = this.r_listGrid.transform;
        item.transform.localPosition = Vector3.zero;
        item.transform.localScale = Vector3.one;
        ArmySelectionArmyItemWidgetV7 armyItem = item.GetComponent<ArmySelectionArmyItemWidgetV7>();
        this.armyItems.Add(armyItem);
        armyItem.SetData(this, ancient, wasQRImported);

        this.r_listGrid.repositionNow = true;
    }

    public void OnSelect()
    {
        // Nothing happens until an army is picked. The message carries the makeup, including any
        // banner default set in SelectArmy, and is sent whether or not the total exceeds the cap.
        // The parent module is pooled afterwards.
        if (this.selectedArmy != null)
        {
            this.manager.DeployMessage(new ArmySelectedMessage(this.selectedMakeup, this.playerId, this.armyIndex));

            this.parentModule.Pool();
        }
    }

    /// <summary>
    /// Creates the file's parent directory when it is missing, then writes the text, replacing any
    /// existing file at that path.
    /// </summary>
    private void WriteArmyFile(string path, string contents)
    {
        System.IO.FileInfo fi = new System.IO.FileInfo(path);

        if (!fi.Directory.Exists)
        {
            fi.Directory.Create();
        }

        System.IO.File.WriteAllText(path, contents);
    }
}
