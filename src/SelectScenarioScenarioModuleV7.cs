/*
 * Builds a scenario-picking screen. It loads scenarios from content data files tagged "Scenarios"
 * and from .scn files in the primary account's UserScenarios folder, and makes one list widget for
 * each. CanShowScenario then decides which widgets are shown, using the active tab, the army-point
 * and player-count dropdowns, the selected tilesets and the event unlock codes. All loading is
 * queued as buffered processes with the content manager: each process checks moduleActive and
 * removes itself from loadingProcs, so HaltLoading can cancel whatever is still pending. SetData
 * must run first to populate the list, and OnFilterValueChange reapplies and saves the filters.
 * Selecting an item fills the right-hand detail panel, and the begin button packs the scenario
 * into a star-separated descriptor for ServerManager.CreateServer.
 */
using GolemArcana;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

public class SelectScenarioScenarioModuleV7 : UIModule
{
    /// <summary>
    /// Resource path handed to GetModuleByType in CreateMe.
    /// </summary>
    private static readonly string prefabName = "UIPrefabs/SelectScenarioScenarioModuleV7";

    [SerializeField]
    GameObject listItemPrefab;
    [SerializeField]
    GameObject scenarioDataPrefab;

    [SerializeField]
    UIPanel thisPanel;

    [SerializeField]
    GameObject leftSection;

    [SerializeField]
    UILabel l_titleLabel;
    [SerializeField]
    UISprite l_tabSelectionIcon;
    [SerializeField]
    UIModuleRadioButton[] l_apRadioButtons;
    [SerializeField]
    UILabel l_headerLabel;
    [SerializeField]
    UIPanel l_dragPanel;
    [SerializeField]
    UIScrollView l_scrollView;
    [SerializeField]
    UIGrid l_listGrid;
    [SerializeField]
    UIScrollBar l_scrollBar;
    [SerializeField]
    UILabel apValueDropdownLabel;
    [SerializeField]
    UILabel numPlayersDropdownLabel;
    [SerializeField]
    UIPanel l_borderPanel;
    [SerializeField]
    UILabel l_backButtonLabel;

    [SerializeField]
    GameObject rightSection;

    [SerializeField]
    UISprite r_leftButton;
    [SerializeField]
    UISprite r_rightButton;
    [SerializeField]
    UILabel r_beginButtonHeaderLabel;
    [SerializeField]
    UILabel r_beginButtonLabel;
    [SerializeField]
    UILabel r_scenarioTitleLabel;

    [SerializeField]
    GameObject dataSection;

    [SerializeField]
    UIPanel d_dragpanel;
    [SerializeField]
    UIScrollView d_scrollView;
    [SerializeField]
    GameObject d_listRoot;
    [SerializeField]
    UIScrollBar d_scrollBar;

    [SerializeField]
    UIPanel d_borderPanel;

    [SerializeField]
    SelectScenarioTilesetCheckManager tilesetManager;
    [SerializeField]
    TabManagerModuleV7 scenarioTabManager;

    [SerializeField]
    UIPopupList apvPopup;
    [SerializeField]
    UIPopupList numPlayersPopup;

    [SerializeField]
    UILabel noScenariosAvailableText;
    [SerializeField]
    UILabel noCustomScenariosAvailableText;

    [SerializeField]
    UISprite storyTabIcon;

    // Public game checkbox
    [SerializeField]
    UISprite publicCheckBox;
    [SerializeField]
    GameObject publicCheckBoxButton;
    [SerializeField]
    UILabel publicCheckBoxButtonLabel;

    /// <summary>
    /// Receives OnBack; set on every SetData call.
    /// </summary>
    SelectScenarioModuleV7 parentModule = null;
    Account workingAccount = null;

    /// <summary>
    /// Content-file scenarios, appended as each load completes, so their order follows completion
    /// rather than the file list.
    /// </summary>
    [NonSerialized]
    List<Scenario> scenarios = new List<Scenario>();
    /// <summary>
    /// User .scn scenarios; these get widgets only once, in PlaceUserScenarios, after the last
    /// file's process has run.
    /// </summary>
    [NonSerialized]
    List<Scenario> custom_scenarios = new List<Scenario>();

    /// <summary>
    /// Widgets for both content and user scenarios; OnFilterValueChange and the unlock fallback
    /// walk this one list.
    /// </summary>
    List<SelectScenarioListItemWidgetV7> listItems = new List<SelectScenarioListItemWidgetV7>();
    List<SelectScenarioListItemWidgetV7> custom_listItems = new List<SelectScenarioListItemWidgetV7>();
    /// <summary>
    /// Used as a set keyed by Scenario object. CanShowScenario rejects anything not in it, and
    /// Hashtable.Add throws on a key that is already present.
    /// </summary>
    Hashtable unlockedScenarios = new Hashtable();

    /// <summary>
    /// Inclusive army-point bounds chosen by OnFilterValueChange from the dropdown text; both start
    /// at 0, so before the first filter pass only scenarios whose point total is 0 pass.
    /// </summary>
    int minArmyPointValue = 0;
    int maxArmyPointValue = 0;
    /// <summary>
    /// Exact army count a scenario must have, parsed from the players dropdown label.
    /// </summary>
    int numberOfPlayers = 0;

    /// <summary>
    /// Detail widgets for the selected scenario; ClearAllData destroys them before each new
    /// selection is shown.
    /// </summary>
    List<SelectScenarioScenarioDataWidgetV7> scenarioData = new List<SelectScenarioScenarioDataWidgetV7>();

    SelectScenarioListItemWidgetV7 selectedScenario = null;
    /// <summary>
    /// Set by SetData and cleared by HaltLoading; every load callback checks it before touching the
    /// UI.
    /// </summary>
    bool moduleActive = false;
    /// <summary>
    /// Processes still queued or running. Each one removes itself when it ends, so HaltLoading only
    /// stops those still pending.
    /// </summary>
    List<ContentManager.BufferedProcess> loadingProcs = new List<ContentManager.BufferedProcess>();

    /// <summary>
    /// Names of story scenarios tagged NEW that have already triggered the tab flash; stored in
    /// player prefs as a newline-joined string.
    /// </summary>
    List<string> newStoryScenarios = new List<string>();
    /// <summary>
    /// Colour-change counter shared by every running DoStoryTabFlash chain.
    /// </summary>
    int flashCount = 0;

    public static SelectScenarioScenarioModuleV7 CreateMe()
    {
        // The returned module has its public-game checkbox set to match the remote-play setting
        // before the caller sees it.
        SelectScenarioScenarioModuleV7 module = GetModuleByType<SelectScenarioScenarioModuleV7>(prefabName) as SelectScenarioScenarioModuleV7;

        module.SetPublicGameCheckboxVisibilty();

        return module;
    }

    /// <summary>
    /// Shows the public-game checkbox and its label only when remote play features are enabled;
    /// ShowScenarioData later overrides this per selected scenario.
    /// </summary>
    void SetPublicGameCheckboxVisibilty()
    {
        if (UIManager.ShowRemotePlayFeatures)
        {
            publicCheckBoxButton.SetActive(true);
            publicCheckBoxButtonLabel.enabled = true;
        }
        else
        {
            publicCheckBoxButton.SetActive(false);
            publicCheckBoxButtonLabel.enabled = false;
        }
    }
    
    public void SetData(SelectScenarioModuleV7 parentModule, Account workingAccount)
    {
        // Stops any processes left from an earlier population before moduleActive is set true
        // again, so stale callbacks cannot add widgets to the new list.
        HaltLoading();
        moduleActive = true;

        // Load the flags for if we have seen any story scenarios
        newStoryScenarios.Clear();
        string newStoryScenariosPref = PlayerPrefs.GetString("NewStoryScenarios");
        if (!string.IsNullOrEmpty(newStoryScenariosPref))
        {
            // The saved string uses '\n' as separator, matching the join in SaveScenariosSeen.
            string[] scenariosSeen = newStoryScenariosPref.Split('\n');
            foreach (string scenario in scenariosSeen)
            {
                newStoryScenarios.Add(scenario);
            }
        }

        // Resetting the counter lets a new population run a full six-step flash again.
        flashCount = 0;

        this.parentModule = parentModule;
        this.workingAccount = workingAccount;

        l_titleLabel.text = Localize.Strings.T("SCENARIO");
        l_headerLabel.text = Localize.Strings.T("ALL");

        l_backButtonLabel.text = Localize.Strings.T("BACK");

        noScenariosAvailableText.enabled = false;
        noCustomScenariosAvailableText.enabled = false;

        // clear out the previous loaded scenarios
        for (int i = 0; i < listItems.Count; i++)
        {
            // Destroy only takes effect at the end of the frame, so the widget is deactivated and
            // unparented now to drop it from the grid before the next reposition.
            GameObject child = listItems[i].gameObject;
            child.SetActive(false);
            child.transform.parent = null;
            UnityEngine.Object.Destroy(child);
        }

        listItems.Clear();
        scenarios.Clear();
        custom_scenarios.Clear();
        // Clearing the set means widgets for the newly loaded Scenario objects start hidden until
        // they are unlocked again below.
        unlockedScenarios.Clear();

        // Tabs and checkboxes are reset to defaults first, then LoadFilterPrefs overwrites them
        // with any saved values.
        scenarioTabManager.Init();
        tilesetManager.InitCheckBoxes();
        LoadFilterPrefs();

        // Both calls only queue or start loading; the lists fill as the buffered processes run,
        // possibly after SetData returns.
        GetZENVORIAScenarios();
        GetUserScenarios();

        l_listGrid.repositionNow = true;
        // Every later grid reposition, for example as loaded items arrive, also resets the scroll
        // view to its start.
        l_listGrid.onReposition = delegate () { l_scrollView.ResetPosition(); };
        l_scrollView.ResetPosition();

        // If no load has finished yet, this pass counts zero visible items and shows the "no
        // scenarios" text; each widget that later passes CanShowScenario hides that text again.
        OnFilterValueChange();
        // Also hides the right-hand section, since a new population starts with nothing selected.
        DeselectScenario();
    }

    /// <summary>
    /// Fields are read by position in the order SaveFilterPrefs writes them: AP value, player
    /// count, tilesets, tab index. The saved string must therefore hold at least four
    /// comma-separated fields, and the fourth must parse as an integer.
    /// </summary>
    void LoadFilterPrefs()
    {
        // Load Player Prefs And Apply Them
        string pref = PlayerPrefs.GetString("scenarioFilterPreferences");
        if (!string.IsNullOrEmpty(pref))
        {
            string[] prefs = pref.Split(',');
            apvPopup.value = prefs[0];
            numPlayersPopup.value = prefs[1];
            tilesetManager.AlignTileSets(prefs[2]);
            scenarioTabManager.ResetToTabIndex(int.Parse(prefs[3]));
        }
    }


    /// <summary>
    /// Writes the four filter fields as one comma-joined string, such as
    /// "1000,2,&lt;tilesets&gt;,3". OnFilterValueChange calls this after every filter pass, so the
    /// last filters used are restored on the next SetData.
    /// </summary>
    public void SaveFilterPrefs()
    {
        // Save Player Prefs
        string pref = "scenarioFilterPreferences";
        pref = apvPopup.value + ",";
        pref = pref + numPlayersPopup.value + ",";
        pref = pref + tilesetManager.GetTilesSets() + ",";
        pref += scenarioTabManager.activeTab.ToString();
        PlayerPrefs.SetString("scenarioFilterPreferences", pref);
    }

    void GetZENVORIAScenarios()
    {
        // Every data file carrying the "Scenarios" tag gets its own buffered load process.
        string[] filenames = LazySingletonBehavior<ContentManager>.Instance.GetAllJSONDataFilesWithTag("Scenarios").ToArray();

        // Load the event unlock info first - we are going to need this to do the checks to see if the scenario will show.
        string eventUnlockCodeFromGolemEventManager = GolemEventManager.ActiveScenarioUnlockCode;
        // RemoveEmptyEntries makes an empty code string yield no codes, and turns "A,,B" into
        // ["A","B"].
        string[] eventUnlockCodes = eventUnlockCodeFromGolemEventManager.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

        // All of the closures below capture these two flags, so they gather results across every
        // file loaded in this pass.
        bool usedScenarioUnlockCode = false;
        bool unlockedScenario = false;

        // loop over the datafiles and hand off to the content manager to load them or retrieve from the cache.
        for (int i = 0; i < filenames.Length; ++i)
        {
            // The file name is also passed to AddBufferedProcess as the process argument, and the
            // process reads it back from args[0].
            string scenarioDataFile = filenames[i];

            loadingProcs.Add(LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(delegate
            {
                // The process uses this handle to remove itself from loadingProcs on every exit
                // path.
                ContentManager.BufferedProcess thisProc = LazySingletonBehavior<ContentManager>.Instance.CurrentBufferedProcess;

                // moduleActive is checked here before the load starts, and again in the load
                // callback below.
                if (!moduleActive)
                {
                    //if we've switched to another module then this scene will have already been destroyed and we have nowhere to put it
                    loadingProcs.Remove(thisProc);
                    LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                    return;
                }

                string filename = (string)thisProc.args[0];

                // Loading is asynchronous, so moduleActive is checked again when the callback
                // runs. The success path and the error path each remove the process and call
                // FinishBufferedProcess.
                LazySingletonBehavior<ContentManager>.Instance.LoadContentAsync(filename, delegate (string fileURL, byte[] scenarioBytes)
                {
                    if (!moduleActive)
                    {
                        //if we've switched to another module then this scene will have already been destroyed and we have nowhere to put it
                        loadingProcs.Remove(thisProc);
                        LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                        return;
                    }

                    try
                    {
                        Scenario scenario = new Scenario();
                        scenario.LoadJSONFromFile(fileURL, scenarioBytes);
                        scenarios.Add(scenario);

                        // Create the UI Widget object
                        GameObject go = GameObject.Instantiate(listItemPrefab) as GameObject;
                        go.transform.parent = l_listGrid.transform;
                        go.transform.localPosition = Vector3.zero;
                        go.transform.localScale = Vector3.one;
                        go.name = scenario.ScenarioName;

                        SelectScenarioListItemWidgetV7 widg = go.GetComponent<SelectScenarioListItemWidgetV7>();
                        listItems.Add(widg);

                        // Setup the widget
                        string features = Localize.Strings.T(scenario.features);
                        // The player-count text comes from a localized format string filled with
                        // numberOfArmies.
                        string armyValue = Localize.Strings.T("Players {0}", scenario.numberOfArmies);

                        widg.SetData(features, armyValue, Localize.Strings.T(scenario.ScenarioName), scenario);
                        // The handler is bound by method name, so renaming OnScenarioPress would
                        // silently break item clicks.
                        widg.Button.onClick.Add(new EventDelegate(this, "OnScenarioPress"));
                        // Widgets start unselected; only SelectScenario turns one on.
                        widg.SetOff();

                        // Check for new story scenario
                        if (scenario.scenarioType == ScenarioType.ScenarioType_Story)
                        {
                            bool isNew = false;

                            // A story scenario counts as new when any comma-separated tag equals
                            // exactly "NEW".
                            string[] tags = scenario.tags.Split(',');
                            foreach (string tag in tags)
                            {
                                if (tag == "NEW")
                                {
                                    isNew = true;
                                    break;
                                }
                            }

                            if (isNew)
                            {
                                bool scenarioFound = false;

                                // If the scenario is new and it doesnt exist in the seen list, add it and light up the storyline tab icon
                                foreach (string scenarioName in newStoryScenarios)
                                {
                                    if (scenarioName == scenario.ScenarioName)
                                    {
                                        scenarioFound = true;
                                        break;
                                    }
                                }

                                // The tab flashes only the first time a NEW scenario's name
                                // appears. Adding the name stops later populations from flashing
                                // for it again.
                                if (!scenarioFound)
                                {
                                    StartCoroutine("DoStoryTabFlash", 0f);

                                    newStoryScenarios.Add(scenario.ScenarioName);
                                }
                            }
                            else
                            {
                                // If the scenario is not marked as new, remove it from the list (to save room)
                                for (int seenIndex = newStoryScenarios.Count - 1; seenIndex >= 0; seenIndex--)
                                {
                                    if (newStoryScenarios[seenIndex] == scenario.ScenarioName)
                                    {
                                        newStoryScenarios.RemoveAt(seenIndex);
                                        break;
                                    }
                                }
                            }
                        }

                        l_listGrid.repositionNow = true;

                        // some scenarios might not have event unlock codes, nullcheck here otherwise .length will fail with NullReferenceException
                        string[] scenarioUnlockCodes = scenario.eventUnlockCodes != null ? scenario.eventUnlockCodes : new string[] {};
                        // Use the unlock codes to figure out if this scenario will unlock
                        bool skip = eventUnlockCodes.Length == 0 && scenarioUnlockCodes.Length == 0;

                        // Set once any scenario is checked while event codes exist. Without event
                        // codes it stays false, so the fallback below never runs.
                        usedScenarioUnlockCode |= !skip && eventUnlockCodes.Length != 0;

                        if (skip)
                        {
                            // Scenarios where neither side lists any codes are unlocked at once.
                            unlockedScenarios.Add(scenario, scenario);
                        }
                        else
                        {
                            for (int codeIndex = 0; codeIndex < eventUnlockCodes.Length; codeIndex++)
                            {
                                for (int j = 0; j < scenarioUnlockCodes.Length; j++)
                                {
                                    if (scenarioUnlockCodes[j] == eventUnlockCodes[codeIndex])
                                    {
                                        // The indexer is used instead of Add so that a second
                                        // matching code cannot throw on a key that is already
                                        // present.
                                        unlockedScenarios[scenario] = scenario;
                                        unlockedScenario = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // Visibility is decided as each file arrives, using the filters and tab
                        // current at that moment.
                        if (CanShowScenario(scenario))
                        {
                            go.SetActive(true);

                            // Hide the no scenarios available text every time we add a scenario
                            noScenariosAvailableText.enabled = false;
                            noCustomScenariosAvailableText.enabled = false;
                        }
                        else
                        {
                            go.SetActive(false);
                        }

                        // Fallback: when the file matching the last listed name finishes, event
                        // codes were in use and no scenario matched, every item in listItems at
                        // that moment is unlocked. This keeps an unmatched event from leaving the
                        // list empty.
                        if (filename == filenames[filenames.Length - 1] && usedScenarioUnlockCode && !unlockedScenario)
                        {
                            for (int itemIndex = 0; itemIndex < listItems.Count; itemIndex++)
                            {
                                Scenario targetScenario = listItems[itemIndex].data as Scenario;
                                // listItems also holds user-scenario widgets that are already
                                // unlocked; the Contains test keeps Add from throwing on them.
                                if (!unlockedScenarios.Contains(targetScenario))
                                {
                                    //scenario doesnt have any unlock codes so it should be unlocked
                                    unlockedScenarios.Add(targetScenario, targetScenario);
                                }

                                if (targetScenario != null && CanShowScenario(targetScenario))
                                {
                                    listItems[itemIndex].gameObject.SetActive(true);
                                    
                                    // Hide the no scenarios available text every time we add a scenario
                                    noScenariosAvailableText.enabled = false;
                                    noCustomScenariosAvailableText.enabled = false;
                                }
                            }

                            // reposition

                            l_listGrid.repositionNow = true;
                        }
                    }
                    catch (Exception e)
                    {
                        // A file that fails to parse is logged and skipped; the finally block
                        // still releases the process.
                        log.Error("Could not load scenario " + fileURL + " with error " + e.Message + "\n" + e.StackTrace);
                    }
                    finally
                    {
                        loadingProcs.Remove(thisProc);
                        LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                    }
                }, (url, error) => {
                    // Error callback from LoadContentAsync; it releases the process just as the
                    // success path does.
                    log.Warn("Could not load scenario at url " + url + " with error " + error);

                    loadingProcs.Remove(thisProc);
                    LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                }, true);
            }, scenarioDataFile));
        }
    }

    /// <summary>
    /// Each call waits for the delay, sets one colour, then starts the next step 0.75 seconds
    /// later. The steps go yellow, white, yellow, white, yellow, white, stopping once flashCount
    /// reaches 6. Because all chains share flashCount, several NEW scenarios starting chains
    /// together still make six colour changes in total.
    /// </summary>
    IEnumerator DoStoryTabFlash(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (flashCount >= 6)
        {
            // exit
            yield break;
        }

        if (flashCount % 2 == 0)
        {
            // highlight
            storyTabIcon.color = Constants.YELLOW_COLOR;
        }
        else
        {
            // unhighlight
            storyTabIcon.color = Constants.WHITE_COLOR;
        }

        flashCount++;

        StartCoroutine("DoStoryTabFlash", 0.75f);
    }

    /// <summary>
    /// Reads .scn files only from the primary account's folder, at
    /// AccountSaveLocation/&lt;lowercased username&gt;/UserScenarios; without a primary account
    /// nothing is loaded.
    /// </summary>
    void GetUserScenarios()
    {
        // This can only see Primary user scenarios because people on the same machine will be able to abuse the scenarios for all sorts of bad.
        Account primary = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
        if (primary == null)
        {
            return;
        }

        // Enumerate and show ONLY SCENARIOS - use (*.scn)
        string primaryAccountName = primary.Username.ToLower();

        string directory = Utilities.CombineAsPath(AccountManager.AccountSaveLocation, primaryAccountName);

        string userScenariosPath = "UserScenarios";

        if (!Directory.Exists(directory))
        {
            // The account folder is created only when its parent is exactly AccountSaveLocation;
            // any other combined path is logged and nothing is loaded.
            if (Path.GetDirectoryName(directory) != AccountManager.AccountSaveLocation)
            {
                log.Warn("User Tried Loading An Invalid Directory! " + directory);
                
                return;
            }
            else
            {
                Directory.CreateDirectory(directory);
            }
        }

        directory = Utilities.CombineAsPath(directory, userScenariosPath);

        // The UserScenarios subfolder is created on first use, so an empty folder simply gives
        // zero files.
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // Only .scn files at the top level of the folder are listed; with zero files no process is
        // queued and PlaceUserScenarios never runs.
        string[] files = Directory.GetFiles(directory, "*.scn");

        for (int i = 0; i < files.Length; ++i)
        {
            string filename = files[i];

            // The index and total are passed with the file name so each process can tell whether
            // it is the last one.
            loadingProcs.Add(LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(delegate
            {
                ContentManager.BufferedProcess thisProc = LazySingletonBehavior<ContentManager>.Instance.CurrentBufferedProcess;

                if (!moduleActive)
                {
                    //if we've switched to another module then this scene will have already been destroyed and we have nowhere to put it
                    loadingProcs.Remove(thisProc);
                    LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                    return;
                }

                string currentFile = (string)thisProc.args[0];
                int currenti = (int)thisProc.args[1];
                int totalNum = (int)thisProc.args[2];

                try
                {
                    byte[] userbyte = File.ReadAllBytes(currentFile);
                    Scenario scenario = new Scenario();
                    scenario.LoadJSONFromFile(currentFile, userbyte);
                    custom_scenarios.Add(scenario);
                }
                catch (Exception e)
                {
                    // A bad file is logged and left out of custom_scenarios; the other files still
                    // load.
                    log.Error("Could not load USER scenario " + currentFile + " with error " + e.Message);
                }

                // This is the final User Scenario in the list to load
                if (currenti == totalNum - 1)
                {
                    PlaceUserScenarios();
                }

                loadingProcs.Remove(thisProc);
                LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
            }, filename, i, files.Length));
        }
    }

    /// <summary>
    /// User scenarios are unlocked unconditionally, with no unlock-code check. Whether each one is
    /// shown still depends on CanShowScenario, which passes them only on the My Scenarios tab.
    /// </summary>
    void PlaceUserScenarios()
    {
        // User scenarios... add all...
        for (int i = 0; i < custom_scenarios.Count; i++)
        {
            Scenario scenario = custom_scenarios[i];

            // Create the UI Widget object
            GameObject go = GameObject.Instantiate(listItemPrefab) as GameObject;
            go.transform.parent = l_listGrid.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.name = scenario.ScenarioName;

            SelectScenarioListItemWidgetV7 widg = go.GetComponent<SelectScenarioListItemWidgetV7>();
            listItems.Add(widg);
            unlockedScenarios.Add(scenario, scenario);

            string features = string.Empty;
            // A user scenario may have no features text; it is then shown as an empty string
            // rather than sent to the localizer.
            if (scenario.features != null)
            {
                features = Localize.Strings.T(scenario.features);
            }
            string armyValue = Localize.Strings.T("Players {0}", scenario.numberOfArmies);

            widg.SetData(features, armyValue, Localize.Strings.T(scenario.ScenarioName), scenario);
            widg.Button.onClick.Add(new EventDelegate(this, "OnScenarioPress"));
            widg.SetOff();

            if (CanShowScenario(scenario))
            {
                go.SetActive(true);

                // Hide the no scenarios available text every time we add a scenario
                noScenariosAvailableText.enabled = false;
                noCustomScenariosAvailableText.enabled = false;
            }
            else
            {
                go.SetActive(false);
            }

            l_listGrid.repositionNow = true;
        }
    }

    protected override void HandleVisibility()
    {
        // SetRepresentationActive reports whether visibility actually changed; repeated calls with
        // the same state do nothing further.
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

    void Refresh()
    {

    }

    public override void HandleMessage(UIMessage coreMessage)
    {
        if (coreMessage is UIRenderUpdateMessage)
        {
            UIRenderUpdateMessage message = coreMessage as UIRenderUpdateMessage;

            // The border and drag panels take the module depth, and the scroll view panel sits two
            // below it.
            l_borderPanel.depth = message.GetModuleDepth();
            l_dragPanel.depth = message.GetModuleDepth();
            l_scrollView.GetComponent<UIPanel>().depth = message.GetModuleDepth() - 2;

            thisPanel.depth = message.GetModuleDepth();
        }

        base.HandleMessage(coreMessage);
    }

    protected override void OnPooled()
    {
        // The seen-story list is saved and loading is stopped before the module returns to the
        // pool.
        SaveScenariosSeen();

        HaltLoading();

        base.OnPooled();
    }

    void SaveScenariosSeen()
    {
        // Joined with '\n' so that the Split in SetData reads it back.
        string newStoryString = string.Join("\n", newStoryScenarios.ToArray());
        PlayerPrefs.SetString("NewStoryScenarios", string.Join("\n", newStoryScenarios.ToArray()));
    }

    void HaltLoading()
    {
        // moduleActive is cleared first, so a process that is already running sees it false and
        // exits. Each pending process is then removed from the front of the list and stopped.
        moduleActive = false;
        while (loadingProcs.Count > 0)
        {
            ContentManager.BufferedProcess thisProc = loadingProcs[0];
            loadingProcs.RemoveAt(0);
            LazySingletonBehavior<ContentManager>.Instance.StopBufferedProccess(thisProc);
        }
    }

    #region Event Handlers
    public void OnBack()
    {
        parentModule.OnBack();
    }

    public void OnFilterValueChange()
    {
        // Each dropdown value maps to a band: "500" gives 0–500, "1000" gives 501–1000, "2000"
        // gives 1001–2000 and "3000" gives 2001–3000. Any other text leaves the previous bounds
        // unchanged, for example the "750" that ShowScenarioData can write on the story tab.
        if (apValueDropdownLabel.text.Equals("500"))
        {
            minArmyPointValue = 0;
            maxArmyPointValue = 500;
        }
        else if (apValueDropdownLabel.text.Equals("1000"))
        {
            minArmyPointValue = 501;
            maxArmyPointValue = 1000;
        }
        else if (apValueDropdownLabel.text.Equals("2000"))
        {
            minArmyPointValue = 1001;
            maxArmyPointValue = 2000;
        }
        else if (apValueDropdownLabel.text.Equals("3000"))
        {
            minArmyPointValue = 2001;
            maxArmyPointValue = 3000;
        }

        // The label text must be an integer, or int.Parse throws.
        numberOfPlayers = int.Parse(numPlayersDropdownLabel.text);

        // Updates the title, icon and filter-control state for the current tab before visibility
        // is rechecked.
        HandleTabChange();

        // re-arrange the scenario buttons
        // re-check to see if the selected scenario is still valid
        // if not, deselect it.
        int count = 0;
        for (int i = 0; i < listItems.Count; i++)
        {
            SelectScenarioListItemWidgetV7 item = listItems[i];
            Scenario scenario = (Scenario)item.data;
            if (CanShowScenario(scenario))
            {
                item.gameObject.SetActive(true);
                count++;
            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }

        // check that the selected scenario is still eligible to be chosen
        l_listGrid.Reposition();
        l_scrollView.ResetPosition();

        // If the current selection no longer passes the filters, it is deselected and the detail
        // panel is hidden.
        if (selectedScenario != null)
        {
            Scenario scenario = (Scenario)selectedScenario.data;
            if (!CanShowScenario(scenario))
            {
                DeselectScenario();
            }
        }

        if (count > 0)
        {
            // We have some scenarios to show
            noScenariosAvailableText.enabled = false;
            noCustomScenariosAvailableText.enabled = false;
        }
        else
        {
            // We have no scenarios to show
            noScenariosAvailableText.enabled = true;

            // The custom-scenario hint appears only when the empty list is the My Scenarios tab.
            if (scenarioTabManager.activeTab == (int)Scenario.ListType.LIST_MY)
            {
                noCustomScenariosAvailableText.enabled = true;
            }
            else
            {
                noCustomScenariosAvailableText.enabled = false;
            }
        }

        l_scrollView.ResetPosition();

        // Runs after every filter pass, including the one in SetData, which writes back the prefs
        // just loaded.
        SaveFilterPrefs();
    }

    void HandleTabChange()
    {
        // Enable/disable tileset buttons
        EnableFilterControls();

        // Controls are re-enabled first, so only the story tab ends up with them disabled. An
        // unknown tab index keeps the previous title and icon.
        if (scenarioTabManager.activeTab == (int)Scenario.ListType.LIST_TUTORIAL)
        {
            l_titleLabel.text = Localize.Strings.T("TUTORIALS AND PRESET ARMIES");
            l_tabSelectionIcon.spriteName = "scenarios_Prebuild_Icon";
        }
        else if (scenarioTabManager.activeTab == (int)Scenario.ListType.LIST_STORY)
        {
            // Disable tileset buttons
            DisableFilterControls();
            l_titleLabel.text = Localize.Strings.T("STORYLINE EVENTS");
            l_tabSelectionIcon.spriteName = "scenarios_Story_Icon";

        }
        else if (scenarioTabManager.activeTab == (int)Scenario.ListType.LIST_MULTIPLAYER)
        {
            l_titleLabel.text = Localize.Strings.T("BATTLES");
            l_tabSelectionIcon.spriteName = "scenarios_Battle_Icon";
        }
        else if (scenarioTabManager.activeTab == (int)Scenario.ListType.LIST_OBJECTIVE)
        {
            l_titleLabel.text = Localize.Strings.T("OBJECTIVES");
            l_tabSelectionIcon.spriteName = "scenarios_ControlIcon";
        }
        else if (scenarioTabManager.activeTab == (int)Scenario.ListType.LIST_MY)
        {
            l_titleLabel.text = Localize.Strings.T("MY SCENARIOS");
            l_tabSelectionIcon.spriteName = "icon_star";
        }
    }

    void EnableFilterControls()
    {
        // Checkboxes are addressed by the string keys "1", "2" and "3".
        tilesetManager.SetCheckboxEnabledState("1", true);
        tilesetManager.SetCheckboxEnabledState("2", true);
        tilesetManager.SetCheckboxEnabledState("3", true);

        apvPopup.gameObject.collider.enabled = true;
        numPlayersPopup.gameObject.collider.enabled = true;
        // Both dropdown labels take the AP label's colour with full opacity.
        Color newColor = apValueDropdownLabel.color;
        newColor.a = 1.0f;
        apValueDropdownLabel.color = newColor;
        numPlayersDropdownLabel.color = newColor;
    }

    void DisableFilterControls()
    {
        tilesetManager.SetCheckboxEnabledState("1", false);
        tilesetManager.SetCheckboxEnabledState("2", false);
        tilesetManager.SetCheckboxEnabledState("3", false);

        // The popup colliders are turned off so the dropdowns cannot be opened, and both labels
        // are drawn at half opacity.
        apvPopup.gameObject.collider.enabled = false;
        numPlayersPopup.gameObject.collider.enabled = false;
        Color newColor = apValueDropdownLabel.color;
        newColor.a = 0.5f;
        apValueDropdownLabel.color = newColor;
        numPlayersDropdownLabel.color = newColor;
    }

    /// <summary>
    /// Checks run in order: unlocked; on the story tab only non-user story scenarios pass, with no
    /// filters applied; every required tile's set must be selected; the point total must be in
    /// range; the army count must match; and the type must fit the tab. Null, locked and
    /// unknown-tab cases return false.
    /// </summary>
    bool CanShowScenario(Scenario scenario)
    {
        if (scenario != null && unlockedScenarios.Contains(scenario))
        {
            // make an exception for story mode
            if (scenarioTabManager.activeTab == (int)Scenario.ListType.LIST_STORY)
            {
                if (scenario.scenarioType == ScenarioType.ScenarioType_Story && !scenario.isUserScenario)
                {
                    return true;
                }

                return false;
            }

            for (int i = 0; i < scenario.requiredMapTiles.Length; i++)
            {
                TileInstance ti = scenario.requiredMapTiles[i];
                // A required tile whose set name is null always hides the scenario outside the
                // story tab.
                if (ti.tileRef.setName == null || !tilesetManager.TilesetIsSelected(ti.tileRef.setName))
                {
                    return false;
                }
            }

            // check point total
            int pointTotal = 0;
            // The point total is the largest per-army maxBuildPoints, not their sum. For example,
            // armies of 400 and 800 give 800, which passes only the 501–1000 band. With zero
            // armies the total stays 0.
            for (int i = 0; i < scenario.numberOfArmies; i++)
            {
                ArmyMakeupRule am = scenario.GetArmyMakeupRule(i);
                if (am.maxBuildPoints > pointTotal)
                {
                    pointTotal = am.maxBuildPoints;
                }
            }

            if (pointTotal < minArmyPointValue || pointTotal > maxArmyPointValue)
            {
                return false;
            }

            // check player total
            if (scenario.numberOfArmies != numberOfPlayers)
            {
                return false;
            }

            // Tutorial and Pre-Builds
            if (scenarioTabManager.activeTab == (int)Scenario.ListType.LIST_TUTORIAL)
            {
                if ((scenario.scenarioType == ScenarioType.ScenarioType_Tutorial || scenario.scenarioType == ScenarioType.ScenarioType_PreBuilt) && !scenario.isUserScenario)
                {
                    return true;
                }

                return false;
            }
            // Multiplayer
            else if (scenarioTabManager.activeTab == (int)Scenario.ListType.LIST_MULTIPLAYER)
            {
                if ((scenario.scenarioType == ScenarioType.ScenarioType_Generic || scenario.scenarioType == ScenarioType.ScenarioType_League) && !scenario.isUserScenario)
                {
                    return true;
                }

                return false;
            }
            // Objective
            else if (scenarioTabManager.activeTab == (int)Scenario.ListType.LIST_OBJECTIVE)
            {
                if (scenario.scenarioType == ScenarioType.ScenarioType_Objective && !scenario.isUserScenario)
                {
                    return true;
                }

                return false;
            }
            // My Scenarios
            else if (scenarioTabManager.activeTab == (int)Scenario.ListType.LIST_MY)
            {
                if (scenario.isUserScenario)
                {
                    return true;
                }

                return false;
            }
        }

        return false;
    }

    public void OnScenarioPress()
    {
        // NGUI sets UIButton.current during a click; outside a click it can be null.
        UIButton button = UIButton.current;
        if (button == null)
        {
            return;
        }

        // The list widget must sit on the same GameObject as the clicked button, or the press is
        // ignored.
        SelectScenarioListItemWidgetV7 item = button.gameObject.GetComponent<SelectScenarioListItemWidgetV7>();
        if (item == null)
        {
            return;
        }

        SelectScenario(item);
    }

    void SelectScenario(SelectScenarioListItemWidgetV7 com)
    {
        // Deselecting first keeps only one item on at a time.
        DeselectScenario();
        selectedScenario = com;
        selectedScenario.SetOn();
        rightSection.SetActive(true);
        ShowScenarioData((Scenario)com.data);
    }

    void DeselectScenario()
    {
        if (selectedScenario != null)
        {
            selectedScenario.SetOff();
            selectedScenario = null;
        }
        rightSection.SetActive(false);
    }

    /// <summary>
    /// Unparents and deactivates each widget before Destroy, so it leaves the layout right away.
    /// </summary>
    void ClearAllData()
    {
        for (int i = 0; i < scenarioData.Count; i++)
        {
            scenarioData[i].gameObject.transform.parent = null;
            scenarioData[i].gameObject.SetActive(false);
            GameObject.Destroy(scenarioData[i].gameObject);
        }

        scenarioData.Clear();
    }

    /// <summary>
    /// Builds the detail panel as a vertical stack: one description widget, one MAKEUP widget per
    /// army index, then one requirements widget. Each widget is placed at the running sum of the
    /// OffsetY values before it, so two armies give four widgets.
    /// </summary>
    void ShowScenarioData(Scenario scenario)
    {
        if (scenario == null)
        {
            return;
        }

        ClearAllData();

        int height = 0;

        GameObject go = null;
        SelectScenarioScenarioDataWidgetV7 com = null;

        d_scrollView.ResetPosition();

        r_scenarioTitleLabel.text = Localize.Strings.T(scenario.uiRep.name);

        //description
        go = GameObject.Instantiate(scenarioDataPrefab) as GameObject;
        go.transform.parent = d_listRoot.transform;
        go.transform.localPosition = new Vector3(0.0f, height, 0.0f);
        go.transform.localScale = Vector3.one;
        com = go.GetComponent<SelectScenarioScenarioDataWidgetV7>();
        scenarioData.Add(com);
        com.SetData(scenario, SelectScenarioScenarioDataWidgetV7.State.DESCRIPTION);
        height += com.OffsetY;

        // User scenarios never offer the public-game option; for the others it follows the
        // remote-play setting.
        if (scenario.isUserScenario)
        {
            //hide public checkbox
            publicCheckBoxButton.SetActive(false);
            publicCheckBoxButtonLabel.enabled = false;
        }
        else if (UIManager.ShowRemotePlayFeatures)
        {
            //show public checkbox
            publicCheckBoxButton.SetActive(true);
            publicCheckBoxButtonLabel.enabled = true;
        }
        else
        {
            //hide public checkbox
            publicCheckBoxButton.SetActive(false);
            publicCheckBoxButtonLabel.enabled = false;
        }

        //players
        for (int i = 0; i < scenario.numberOfArmies; i++)
        {
            go = GameObject.Instantiate(scenarioDataPrefab) as GameObject;
            go.transform.parent = d_listRoot.transform;
            go.transform.localPosition = new Vector3(0.0f, height, 0.0f);
            go.transform.localScale = Vector3.one;
            com = go.GetComponent<SelectScenarioScenarioDataWidgetV7>();
            scenarioData.Add(com);
            com.SetData(scenario, SelectScenarioScenarioDataWidgetV7.State.MAKEUP, i);
            height += com.OffsetY;
        }

        //requirements
        go = GameObject.Instantiate(scenarioDataPrefab) as GameObject;
        go.transform.parent = d_listRoot.transform;
        go.transform.localPosition = new Vector3(0.0f, height, 0.0f);
        go.transform.localScale = Vector3.one;
        com = go.GetComponent<SelectScenarioScenarioDataWidgetV7>();
        scenarioData.Add(com);
        com.SetData(scenario, SelectScenarioScenarioDataWidgetV7.State.REQUIREMENTS);
        height += com.OffsetY;

        d_scrollView.ResetPosition();

        // On the story tab the filters are disabled, so the dropdown labels and tileset checkboxes
        // are overwritten to show the chosen scenario's largest army points, army count and
        // required sets.
        if (scenarioTabManager.activeTab == (int)Scenario.ListType.LIST_STORY)
        {
            int maxBuildPoints = 0;
            for (int i = 0; i < scenario.numberOfArmies; i++)
            {
                ArmyMakeupRule am = scenario.GetArmyMakeupRule(i);
                if (am.maxBuildPoints > maxBuildPoints)
                    maxBuildPoints = am.maxBuildPoints;
            }

            apValueDropdownLabel.text = maxBuildPoints.ToString();
            numPlayersDropdownLabel.text = scenario.numberOfArmies.ToString();

            tilesetManager.ClearTileSetsForAutoSelect();

            for (int i = 0; i < scenario.requiredMapTiles.Length; i++)
            {
                TileInstance ti = scenario.requiredMapTiles[i];
                if (ti.tileRef.setName != null)
                {
                    tilesetManager.AutoSelectCheckBox(ti.tileRef.setName);
                }
            }
        }
    }

    #region Public Game Handler
    public void OnPublicCheckboxPress()
    {
        // The sprite's enabled flag serves as the checkbox state that OnBeginScenarioPress passes
        // to LaunchScenario.
        publicCheckBox.enabled = !publicCheckBox.enabled;
    }
    #endregion

    public void OnBeginScenarioPress()
    {
        if (selectedScenario != null)
        {
            Scenario scenario = selectedScenario.data as Scenario;
            // A scenario with no prebuilt armies needs a signed-in primary account; without one, a
            // popup is shown and nothing launches.
            if (scenario.prebuiltArmies.Count < 1 && LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount() == null)
            {
                // Safety check. If the scenario doest have prebuilts, and there is no account, prebuilt armies will be empty and the game will not launch.
                AddChild(Popup.CreateMe(
                    Localize.Strings.T("Not Signed In"),
                    Localize.Strings.T("This Scenario does not have prebuilt armies and requires at least one signed-in player account."),
                    null, null, Popup.PopupSize.Small, true));

                return;
            }

            // Pending loads are stopped before launching so that no list callbacks run during the
            // transition.
            HaltLoading();
            LaunchScenario(scenario, publicCheckBox.enabled);
        }
    }

    void LaunchScenario(Scenario scenario, bool publicGame)
    {
        SaveScenariosSeen();
        SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
        Account account = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();

        // Without a primary account the server name is "LocalGame:<scenarioID>".
        string accountHandle = "LocalGame";
        if (account != null)
        {
            accountHandle = account.Username;
        }

        string gameName = accountHandle + ":" + scenario.scenarioID;
        BackgroundManager.ShowLoadingBackground();

        int maxBuildPoints = 0;
        for (int i = 0; i < scenario.numberOfArmies; i++)
        {
            ArmyMakeupRule am = scenario.GetArmyMakeupRule(i);
            if (am.maxBuildPoints > maxBuildPoints)
                maxBuildPoints = am.maxBuildPoints;
        }

        // The descriptor is star-separated: max points, emissary flag, tileset indexes, type code,
        // UI name, then ID. For example, 1000 points, a non-emissary account, a base tile then a
        // "Booster 2" tile, and an objective scenario give "1000*0*1, 3*5*<name>*<id>".
        string comment = maxBuildPoints.ToString() + "*";
        if (account != null && account.IsEmissaryAccount)
        {
            comment = comment + "1*";
        }
        else
        {
            comment = comment + "0*";
        }

        List<string> tilesetsString = new List<string>();
        foreach (TileInstance ti in scenario.requiredMapTiles)
        {
            if (ti.tileRef.setName != null)
            {
                // Any set other than the two named boosters maps to "1". Each index is added once,
                // in order of first appearance among the required tiles.
                string tileIndex = "1";
                if (ti.tileRef.setName == "Booster 1")
                {
                    tileIndex = "2";
                }
                else if (ti.tileRef.setName == "Booster 2")
                {
                    tileIndex = "3";
                }

                bool addTileSetIndex = true;
                foreach (string addedTileSet in tilesetsString)
                {
                    if (tileIndex == addedTileSet)
                    {
                        addTileSetIndex = false;
                        break;
                    }
                }

                if (addTileSetIndex)
                {
                    tilesetsString.Add(tileIndex);
                }
            }
        }

        comment = comment + string.Join(", ", tilesetsString.ToArray()) + "*";             // Add Tiles Sets in order to load them w/out breaking

        string scenarioType = "0";

        // isUserScenario is checked first, so a user scenario of any type gets "6". Generic and
        // any unlisted type keep "0".
        if (scenario.isUserScenario)
        {
            scenarioType = "6";
        }
        else if (scenario.scenarioType == ScenarioType.ScenarioType_Tutorial)
        {
            scenarioType = "1";
        }
        else if (scenario.scenarioType == ScenarioType.ScenarioType_League)
        {
            scenarioType = "2";
        }
        else if (scenario.scenarioType == ScenarioType.ScenarioType_PreBuilt)
        {
            scenarioType = "3";
        }
        else if (scenario.scenarioType == ScenarioType.ScenarioType_Story)
        {
            scenarioType = "4";
        }
        else if (scenario.scenarioType == ScenarioType.ScenarioType_Objective)
        {
            scenarioType = "5";
        }

        comment = comment + scenarioType + "*";
        comment = comment + scenario.uiRep.name + "*";
        comment += scenario.scenarioID; // SCENARIO ID --> DONT NEED TO ADD ANYTHING TO THE END OF THIS (IT HAS ALSO GET SPLIT BY SCENARIO ID)

        int allowPublic = 0;

        if (publicGame)
        {
            allowPublic = 1;
        }

        // The scenario ID is placed in front of the descriptor with "~", and allowPublic is 1 only
        // when the checkbox was on.
        ServerManager.CreateServer(gameName, scenario.scenarioID + "~" + comment, scenario.numberOfArmies, allowPublic);
    }

    void OnServerInitialized()
    {
        // Calls ServerManager.LaunchGame directly, with no state from this module.
        ServerManager.LaunchGame();
    }

    #endregion
}
