/*
 * Runs the in-game overview panel: a tab strip of army banners, a golem list for the selected
 * army, a one-line battle log and a full log of recent entries. SetData must run first; it caches
 * the game root, model and HUD, fills one banner tab per army after index 0 and builds the golem
 * list through ViewArmy. SetOverviewState toggles the army view and HUD call-to-action, but drops
 * the first call after SetData and the call right after the view turns on. UpdateBattleLog builds
 * a sentence and keeps the 20 newest entries, and ShowFullLog turns them into rows. Button
 * handlers do nothing while the static disableInput flag is set or an encounter popup is open.
 */
using GolemArcana;
using System.Collections.Generic;
using UnityEngine;

public class GameSuperviewModuleV7 : UIModule
{
    private static readonly string prefabName = "UIPrefabs/GameSuperviewModuleV7";

    private GameRoot gameRoot;
    private GameModel gameModel;
    private HUDBranch hud;
    /// <summary>
    /// Set to false by SetData; the next SetOverviewState call only flips it to true, so that call
    /// changes nothing on screen.
    /// </summary>
    private bool gameStarted = false;

    [SerializeField] private GameObject overViewButton = null;
    [SerializeField] private UISprite overViewIconHL = null;

    [SerializeField] private GameObject cameraFollowButton = null;

    [SerializeField] private GameObject armyView = null;
    [SerializeField] private TabManagerModuleV7 armyTabManager = null;
    private VictoryConditionsPopupV7 vcPopup;

    [SerializeField] private UILabel playerPositonLabel = null;
    [SerializeField] private UILabel playerNameLabel = null;
    [SerializeField] private UILabel armyNameLabel = null;
    [SerializeField] private BannerWidgetAnchorV7 bannerWidgetAnchor = null;
    /// <summary>
    /// Anchor i-1 shows armies[i], which lines up with tab i-1; the array needs at least
    /// armies.Count - 1 entries.
    /// </summary>
    [SerializeField] private BannerTabWidgetAnchorV7[] playerTabBannerWidgetAnchors = null;
    [SerializeField] private UIScrollView armyScrollView = null;
    [SerializeField] private UIGrid armyGrid = null;
    [SerializeField] private GameObject listItemPrefab = null;
    /// <summary>
    /// Golem rows for the selected army, which ViewArmy destroys and rebuilds on each call.
    /// </summary>
    private List<GolemInfoWidgetV6> listItems = new List<GolemInfoWidgetV6>();
    [SerializeField] private UILabel battleLogLabel = null;
    [SerializeField] private GameObject fullLog = null;

    public OverViewState overviewState = OverViewState.OFF;
    private List<Army> armies;

    /// <summary>
    /// Set when the overview turns ON, so the very next SetOverviewState call is dropped and clears
    /// the flag again.
    /// </summary>
    private bool ignoreResetgameBranch = false;

    [SerializeField] private UIScrollView logScrollView = null;
    [SerializeField] private UIGrid logGrid = null;
    [SerializeField] private GameObject logListItemPrefab = null;
    /// <summary>
    /// Newest entry at index 0, capped at 20 by UpdateBattleLog; ShowFullLog reads it in that
    /// order.
    /// </summary>
    private List<BattleLogInfo> recentLogitems = new List<BattleLogInfo>();
    private List<BattleLogListItemWidgetV7> logListItems = new List<BattleLogListItemWidgetV7>();

    /// <summary>
    /// Static, so every instance shares it; InputDisabled combines it with the popup check to gate
    /// the button handlers.
    /// </summary>
    public static bool disableInput;
    private bool InputDisabled
    {
        get
        {
            return disableInput || PopupActive();
        }
    }

    public static GameSuperviewModuleV7 CreateMe()
    {
        return GetModuleByType<GameSuperviewModuleV7>(prefabName);
    }

    /// <summary>
    /// armies[0] gets no tab, and tab k stands for armies[k + 1]; the list is stored before
    /// ViewArmy because ViewArmy and SetPlayerSummaryData index into it.
    /// </summary>
    public void SetData(List<Army> armies)
    {
        gameRoot = (LazySingletonBehavior<UIManager>.Instance.Root as GameRoot);
        gameModel = gameRoot.GetGameModel();
        hud = gameRoot.GetHudScreenBranch();
        gameStarted = false;
        recentLogitems.Clear();
        battleLogLabel.text = Localize.Strings.T("The game has begun.");

        // One tab per army after index 0; for example, 4 armies give 3 tabs for armies[1] to
        // armies[3].
        armyTabManager.SetUsedTabs(armies.Count - 1);

        for (int i = 1; i < armies.Count; i++)
        {
            // Each anchor creates its widget once, and later SetData calls reuse it.
            if(!playerTabBannerWidgetAnchors[i - 1].ObjectCreated)
            {
                playerTabBannerWidgetAnchors[i - 1].CreateObject();
            }

            playerTabBannerWidgetAnchors[i - 1].Widget.SetData(armies[i].ArmyMakeup, armies[i].PlayerNumber, armies[i].PlayerNumber);
            playerTabBannerWidgetAnchors[i - 1].Widget.EnableSigil();
        }

        armyGrid.repositionNow = true;
        // After each grid reposition the scroll view is reset so it re-fits the new set of rows.
        armyGrid.onReposition = () =>
        {
            armyScrollView.ResetPosition();
        };
        armyScrollView.ResetPosition();
        armyScrollView.onDragFinished = () =>
        {
            Debug.LogWarning("scroll done");
        };

        logGrid.repositionNow = true;
        logGrid.onReposition = () =>
        {
            logScrollView.ResetPosition();
        };
        logScrollView.ResetPosition();

        this.armies = armies;
        ViewArmy();
    }

    #region Button Control

    public void OnOverviewPressed()
    {
        if (InputDisabled)
        {
            return;
        }

        if (overviewState == OverViewState.OFF)
        {
            SetOverviewState(OverViewState.ON);
        }
        else
        {
            SetOverviewState(OverViewState.OFF);
            // Closing also forwards the cancel button from the fake pen, so the rest of the game reacts as
            // if a pen button was pressed.
            OIDManager.DoOnButtonClicked(FakePen.FAKE_PEN_DEVICE_NAME, (int)ButtonTypes.Cancel);
        }
    }

    /// <summary>
    /// The title shows tab index + 1 as the player number, but the army makeup rule is looked up
    /// with the tab index itself; a tab index of -1 means no tab is active, and nothing opens.
    /// </summary>
    public void OnVictoryConditionasPressed()
    {
        if (InputDisabled)
        {
            return;
        }

        int playerTabIndex = armyTabManager.activeTab;
        if (playerTabIndex > -1)
        {
            int playerNum = playerTabIndex + 1;
            string titleText = Localize.Strings.T("PLAYER") + " " + playerNum + " " + Localize.Strings.T("VICTORY CONDITIONS");
            Scenario scenario = gameModel.activeScenario;
            ArmyMakeupRule rule = scenario.GetArmyMakeupRule(playerTabIndex);

            // The popup is kept in vcPopup so that SetOverviewState can destroy it on any later
            // state change.
            vcPopup = VictoryConditionsPopupV7.CreateMe();
            vcPopup.SetData(titleText, rule);

            AddChild(vcPopup);
        }
    }

    /// <summary>
    /// Returns true when UIManager has an EncounterPopup or an EncounterPopupFullscreen child.
    /// </summary>
    private bool PopupActive()
    {
        UIModule popup = LazySingletonBehavior<UIManager>.Instance.GetFirstChild<EncounterPopup>();
        if (popup == null)
        {
            popup = LazySingletonBehavior<UIManager>.Instance.GetFirstChild<EncounterPopupFullscreen>();
            if (popup == null)
            {
                return false;
            }
        }
        return true;
    }

    public void OnFullLogPressed()
    {
        if (InputDisabled)
        {
            return;
        }

        fullLog.SetActive(true);
        // The rows are rebuilt from recentLogitems each time the panel opens, so they show the log
        // as it stands then.
        ShowFullLog();
    }

    public void OnFullLogClosePressed()
    {
        fullLog.SetActive(false);
    }

    /// <summary>
    /// Log rows receive this module through SetData; the full log closes first, then the region is
    /// selected as if by the fake pen and the selection is broadcast.
    /// </summary>
    public void FocusCameraOnRegion(Region r)
    {
        fullLog.SetActive(false);
        gameModel.SendObjectSelectMessage(r, FakePen.FAKE_PEN_DEVICE_NAME, null);
        gameModel.BroadcastRegionSelected(r);
    }

    public void OnFakeRelic()
    {
        // Feeds a fixed OID code in as if the fake pen had read it.
        OIDManager.ForceOIDCode(FakePen.FAKE_PEN_DEVICE_NAME, 90221);
    }
    #endregion Button Control

    public void EnableOverviewButton(bool state)
    {
        overViewButton.SetActive(state);
    }

    /// <summary>
    /// The order of the guards matters. After SetData, the first call only marks the game as
    /// started. A later ON shows the army view and sets the ignore flag, so the call after that is
    /// swallowed whatever its state, and only then can OFF take effect.
    /// </summary>
    public void SetOverviewState(OverViewState state)
    {
        if (ignoreResetgameBranch)
        {
            ignoreResetgameBranch = false;
            return;
        }

        if (gameStarted == false)
        {
            gameStarted = true;
            return;
        }

        overviewState = state;

        if (state == OverViewState.ON)
        {
            overViewIconHL.enabled = true;
            armyView.SetActive(true);
            ignoreResetgameBranch = true;
            // The call-to-action widget is hidden while the army view is shown and restored on
            // OFF.
            hud.CallToActionWidget.gameObject.SetActive(false);
            OIDManager.ForceOIDCode(FakePen.FAKE_PEN_DEVICE_NAME, 89503);
        }
        else if (state == OverViewState.OFF)
        {
            overViewIconHL.enabled = false;
            armyView.SetActive(false);
            hud.CallToActionWidget.gameObject.SetActive(true);
        }

        // Make sure vc popup is gone
        if (vcPopup != null)
        {
            // Reached on every call that passes both guards, whether the state is ON or OFF.
            Destroy(vcPopup.gameObject);
            vcPopup = null;
        }
    }

    /// <summary>
    /// Builds a one-line sentence, for example "P1 Golem Charge to Hill" for a "Charge Movement
    /// Action" with a region, or "P1 Golem used Strike Hill" followed by each target's success,
    /// player and name. The sentence becomes the label text and a new log entry.
    /// </summary>
    public void UpdateBattleLog(string activePlayer, Golem activeGolem, Ability ability, Region region, List<TargetResultInfo> targetInfo, ICombatParticipant participant, Region activeRegion)
    {
        string log = activePlayer;
        if (activeGolem != null)
        {
            log += " " + activeGolem.NameLocalize;
        }

        string abilityName = ability.NameLocalize;
        // Movement is detected by the English substring in the localized name; the suffix is
        // removed so " to" can be added after it.
        bool movement = abilityName.Contains("Movement Action");
        abilityName = abilityName.Replace(" Movement Action", string.Empty);

        bool isRelicAbility = false;
        // For a relic, the text uses the full ability name and the stored region becomes
        // activeRegion.
        if (participant.ParticipantType == ParticipantType.ParticipantType_Relic)
        {
            isRelicAbility = true;
            abilityName = Localize.Strings.T("used") + " " + ability.NameLocalize;
            region = activeRegion;
        }
        else if (movement)
        {
            abilityName += Localize.Strings.T(" to");
        }
        else
        {
            abilityName = Localize.Strings.T("used") + " " + abilityName;
        }

        log += " " + abilityName;

        if (region != null)
        {
            log += " " + region.NameLocalize;
        }

        // This fallback runs after the region text has been built, so it only changes the region
        // stored in the entry.
        if (region == null && participant.ParticipantType == ParticipantType.ParticipantType_Knight && activeRegion != null)
        {
            region = activeRegion;
        }

        // Blessings, curses and miracles name only the first target, and that target's region
        // replaces any region set earlier.
        if (ability.type == GolemArcana.AbilityType.AbilityType_Blessing || ability.type == GolemArcana.AbilityType.AbilityType_Curse || ability.type == GolemArcana.AbilityType.AbilityType_Miracle)
        {
            if (targetInfo.Count > 0)
            {
                TargetResultInfo trInfo = targetInfo[0];
                log += " " + Localize.Strings.T("on") + " " + trInfo.targetName;
                region = trInfo.region;
            }
        }
        else if (targetInfo.Count > 0 && movement == false && isRelicAbility == false)
        {
            foreach (TargetResultInfo trInfo in targetInfo)
            {
                string targetSuccess = trInfo.success + " " + trInfo.targetPlayer + " " + trInfo.targetName;
                log += " " + targetSuccess;
                if (region == null)
                {
                    region = trInfo.region;
                }
            }
        }

        battleLogLabel.text = log;

        if (region == null)
        {
            Debug.LogError("Region is null");
        }

        BattleLogInfo item = new BattleLogInfo();
        item.ActiveGolem = activeGolem;
        item.ActivePlayer = activePlayer;
        item.Region = region;
        item.summary = log;
        // Newest goes first; with 21 entries the oldest, at the end, is removed.
        recentLogitems.Insert(0, item);
        if (recentLogitems.Count > 20)
        {
            recentLogitems.RemoveAt(recentLogitems.Count - 1);
        }
    }

    private void ShowFullLog()
    {
        // Old rows are deactivated and unparented before Destroy, because Unity destroys objects
        // at the end of the frame and the grid would otherwise still count them.
        for (int i = 0; i < logListItems.Count; i++)
        {
            GameObject item = logListItems[i].gameObject;
            item.SetActive(false);
            item.transform.parent = null;
            Destroy(item);
        }
        logListItems.Clear();

        int name = 0;

        foreach (BattleLogInfo info in recentLogitems)
        {
            GameObject go = Instantiate(logListItemPrefab) as GameObject;

            go.transform.parent = logGrid.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.name = "LogItem" + name;
            name++;

            BattleLogListItemWidgetV7 listItem = go.GetComponent<BattleLogListItemWidgetV7>();

            // ActivePlayer is expected to be the localized "P" followed by a number, which becomes
            // the index into armies; for example, "P2" gives armies[2]. int.Parse throws if
            // anything else remains.
            string playerS = info.ActivePlayer.Replace(Localize.Strings.T("P"), string.Empty);
            int player = int.Parse(playerS);

            listItem.SetData(info.summary, info.Region, armies[player].ArmyMakeup, armies[player].PlayerNumber, this);
            logListItems.Add(listItem);
        }

        logGrid.repositionNow = true;
    }

    public override void HandleMessage(UIMessage coreMessage)
    {
        var uiGestureMessage = coreMessage as UIGestureMessage;
        // While the army list is being dragged, drag gestures are marked consumed before base
        // handling.
        if (uiGestureMessage != null && uiGestureMessage.IsDrag && armyScrollView.isDragging())
        {
            coreMessage.Consumed = true;
        }
        base.HandleMessage(coreMessage);
    }

    private void ViewArmy()
    {
        // The active tab index + 1 picks the army, matching the banner mapping in SetData.
        int selectedPlayerNum = armyTabManager.activeTab + 1;

        SetPlayerSummaryData(selectedPlayerNum);

        for (int i = 0; i < listItems.Count; i++)
        {
            GameObject item = listItems[i].gameObject;
            item.SetActive(false);
            item.transform.parent = null;
            Destroy(item);
        }
        listItems.Clear();

        int name = 0;
        // One row is created per golem, parented to the grid and named Golem0, Golem1 and so on,
        // in the order ForEachGolem gives.
        armies[selectedPlayerNum].ForEachGolem(delegate (Golem g)
        {
            GameObject go = Instantiate(listItemPrefab) as GameObject;

            go.transform.parent = armyGrid.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
            go.name = "Golem" + name;
            name++;

            GolemInfoWidgetV6 listItem = go.GetComponent<GolemInfoWidgetV6>();

            listItem.SetData(g, true, true);
            // Clicks are routed to this module's GameObject, where GolemInfoWidgetClicked matches
            // the clicked object to a row.
            listItem.OnClickReceiver = gameObject;

            listItems.Add(listItem);
        });

        armyGrid.repositionNow = true;
    }

    private void SetPlayerSummaryData(int playerNum)
    {
        // The label shows PlayerNumber + 1, for example "PLAYER 1" for PlayerNumber 0; the banner
        // below reads the army at that same index.
        int playerNumberFromIndex = armies[playerNum].PlayerNumber + 1;

        playerPositonLabel.text = Localize.Strings.T("PLAYER") + " " + playerNumberFromIndex;
        playerNameLabel.text = armies[playerNum].Username;
        armyNameLabel.text = armies[playerNum].ArmyName;

        if (!bannerWidgetAnchor.ObjectCreated)
        {
            bannerWidgetAnchor.CreateObject();
        }

        bannerWidgetAnchor.Widget.SetData(armies[playerNumberFromIndex].ArmyMakeup, armies[playerNumberFromIndex].PlayerNumber);
    }

    #region Callbacks

    /// <summary>
    /// UIButton.current identifies the clicked row. The first match closes the overview, selects
    /// that golem through its OID code, plays a sound and stops the search.
    /// </summary>
    private void GolemInfoWidgetClicked()
    {
        if (InputDisabled)
        {
            return;
        }

        if (UIButton.current == null)
        {
            return;
        }

        GameObject target = UIButton.current.gameObject;

        for (int i = 0; i < listItems.Count; i++)
        {
            GolemInfoWidgetV6 item = listItems[i];
            if (item.ThisGameObject == target)
            {
                SetOverviewState(OverViewState.OFF);

                gameModel.SendObjectSelectMessage(item.Golem, new OIDCodeMessage(item.Golem.OIDCode));
                SoundManager.PlaySound(SoundConstants.SFX_ACTION_TARGET_SELECTED_00);

                break;
            }
        }
    }
    #endregion Callbacks

    #region Object Pool

    protected override void OnPooled()
    {
        base.OnPooled();
    }
    #endregion Object Pool
}
