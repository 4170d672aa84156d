/*
 * Shows a fullscreen roster for one army: its banner, its army and player names, and a scrolling
 * grid of golem and ancient-one widgets, dimmed when the unit can't be afforded. The army is the
 * game model's current army unless OverrideCurrentArmy supplied one. In override mode, closing or
 * sleeping pools the module, while in normal mode the close button resets the game branch. Widgets
 * are kept in two lists and reused across refreshes, and surplus ones are hidden. Refresh hides
 * the HUD, OnSleep shows it again and sets needsRefresh, and HandleVisibility uses that flag to
 * decide when to rebuild.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArmyOverviewModuleV7 : UIModule {

  #region inspector vars

  [SerializeField]
  private BannerWidgetAnchorV7 bannerAnchor;

  [SerializeField]
  private UILabel armyLabel;

  [SerializeField]
  private UILabel playerLabel;

  [SerializeField]
  private GameObject closeButtonObject;

  [SerializeField]
  private GameObject closeButtonObject_X;

  [SerializeField]
  private GameObject golemInfoWidgetPrefab;
  
  [SerializeField]
  private GameObject ancientOneArmyOverviewPrefab;

  [SerializeField]
  private UIPanel scrollPanel;
  [SerializeField]
  private UIGrid scrollGrid;
  [SerializeField]
  private UIScrollView scrollView;
  [SerializeField]
  private UIScrollBar scrollBar;

  #endregion

  #region non inspector vars

  private GameRoot gameRoot;
  private GameModel gameModel;

  /// <summary>
  /// When this is non-null it replaces the model's current army. OnPooled clears it, so a reused
  /// instance goes back to showing the current army.
  /// </summary>
  private GolemArcana.Army overrideArmy;
  private List<GolemInfoWidgetV6> golemWidgets = new List<GolemInfoWidgetV6>();
  private List<AncientOneArmyOverviewWidgetV7> ancientWidgets = new List<AncientOneArmyOverviewWidgetV7>();

  /// <summary>
  /// Is true until a refresh has found an army to show; OnSleep sets it again.
  /// </summary>
  private bool needsRefresh = true;

  #endregion

  private static readonly string prefabName = "UIPrefabs/ArmyOverviewModuleV7";

  public static ArmyOverviewModuleV7 CreateMe() {
    ArmyOverviewModuleV7 module = GetModuleByType<ArmyOverviewModuleV7>(prefabName);
    module.Initialize();
    return module;
  }

  public void OverrideCurrentArmy(GolemArcana.Army army) {
    overrideArmy = army;
    Refresh();
  }

  private void Initialize() {
    overrideArmy = null;
    isFullscreen = true;

    UpdateCloseButtonState();
  }

  /// <summary>
  /// Refresh runs when the representation actually toggles and the module is now visible, or
  /// toggles while needsRefresh is set. Trigger handling starts only when the representation turns
  /// on.
  /// </summary>
  protected override void HandleVisibility() {
    bool repChanged = SetRepresentationActive(Visible);
    if (repChanged && Visible || repChanged && needsRefresh) {
      Refresh();
    }
    
    if (repChanged && representationOn) {
      StartCoroutine(HandleVisibilityTriggers());
    }
  }

  /// <summary>
  /// In normal mode, sleeping marks the data stale, shows the HUD again and hides the loading
  /// background once the game has started; an override view is pooled instead.
  /// </summary>
  public override void OnSleep()
  {
    needsRefresh = true;
    if (overrideArmy == null) {
      gameRoot = UIManager.Instance.Root as GameRoot;
      // gameRoot is null checked before it is dereferenced here and in Refresh.
      gameModel = gameRoot != null ? gameRoot.GetGameModel() : null;
      if (gameRoot != null) {
        gameRoot.GetHudScreenBranch().HUDModule.Hidden = false;
      }
      if (gameModel != null && gameModel.GameStarted) {
        BackgroundManager.HideLoadingBackground();
      }
    } else {
      Pool();
    }
  }

  protected override void OnPooled()
  {
    overrideArmy = null;
    base.OnPooled();
  }

  private void Refresh() {
    gameRoot = UIManager.Instance.Root as GameRoot;
    gameModel = gameRoot != null ? gameRoot.GetGameModel() : null;
    if (gameRoot != null) {
      gameRoot.GetHudScreenBranch().HUDModule.Hidden = true;
    }
    
    // The override army wins; otherwise the model's current army is used, or null when there is no
    // model. With no army, the labels and widgets stay as they were and needsRefresh stays true.
    GolemArcana.Army army = overrideArmy == null ? (gameModel != null ? gameModel.GetArmy(gameModel.CurrentArmy) : null) : overrideArmy;
    
    if (army != null) {
      armyLabel.text = army.ArmyName;
      playerLabel.text = army.Username;
      ShowArmy();
      needsRefresh = false;
    }

    if (gameModel != null && gameModel.GameStarted) {
      BackgroundManager.ShowMapBackground();
    }
  }

  /// <summary>
  /// Both close buttons start hidden and are shown only when an active scenario allows screen taps.
  /// </summary>
  private void UpdateCloseButtonState()
  {
    closeButtonObject.SetActive(false);
    closeButtonObject_X.SetActive(false);

    GameRoot gameRoot = UIManager.Instance.Root as GameRoot;
    if (gameRoot != null)
    {
      GameModel gameModel = gameRoot.GetGameModel();
      if (gameModel != null)
      {
        Scenario scenario = gameModel.activeScenario;
        if (scenario != null) {
          closeButtonObject.SetActive(scenario.AllowScreenTaps);
          closeButtonObject_X.SetActive(scenario.AllowScreenTaps);
        }
      }
    }
  }

  public void OnCloseClicked()
  {
    SoundManager.PlaySound(SoundConstants.SFX_STYLUS_BACK_TAP_00);
    if (overrideArmy == null) {
      gameRoot = UIManager.Instance.Root as GameRoot;
      gameRoot.ResetGameBranch(true);
    } else {
      Pool();
    }
  }

  private void ShowArmy()
  {
    scrollView.ResetPosition();

    // These counters are also the index of the next free widget in each list.
    int usedGolemWidgets = 0;
    int usedAncientWidgets = 0;

    GolemArcana.Army army = overrideArmy == null ? gameModel.GetArmy(gameModel.CurrentArmy) : overrideArmy;
    bannerAnchor.Widget.SetData(army.ArmyMakeup, army.PlayerNumber);
    // Two passes over the golems put non-Construct golems first and Constructs after them. For
    // example, an army of Construct, A and B fills golem widgets 0 and 1 with A and B and widget 2
    // with the Construct.
    army.ForEachGolem((GolemArcana.Golem golem) => {
      if (golem is GolemArcana.Construct) {
        return;
      }

      HandleGolem(usedGolemWidgets, golem);
      usedGolemWidgets++;
    });
    army.ForEachGolem((GolemArcana.Golem golem) => {
      if (!(golem is GolemArcana.Construct)) {
        return;
      }

      HandleGolem(usedGolemWidgets, golem);
      usedGolemWidgets++;
    });
    army.ForEachAncientOne((GolemArcana.AncientOne ancientOne) => {
      HandleAncientOne(usedAncientWidgets, ancientOne);
      usedAncientWidgets++;
    });
    
    // Widgets beyond this army's count stay in the lists but are hidden: with 6 golem widgets and
    // 4 golems, indices 4 and 5 are deactivated.
    for (int i = usedGolemWidgets; i < golemWidgets.Count; ++i)
    {
      GolemInfoWidgetV6 golemInfoWidget = golemWidgets[i];
      golemInfoWidget.gameObject.SetActive(false);
    }

    for (int i = usedAncientWidgets; i < ancientWidgets.Count; ++i)
    {
      AncientOneArmyOverviewWidgetV7 w = ancientWidgets[i];
      w.gameObject.SetActive(false);
    }

    // After the grid re-lays out the widgets, the scroll view is reset and the scrollbar is
    // updated to match the new content size.
    scrollGrid.onReposition = delegate {
      scrollView.ResetPosition();
      scrollView.UpdateScrollbars(true);
      scrollBar.ForceUpdate();
    };
    scrollGrid.repositionNow = true;
  }

  /// <summary>
  /// A widget is created only when the index reaches the end of the list; callers pass consecutive
  /// indices from 0, so the list grows one at a time. The widget sends its clicks to this module's
  /// GameObject.
  /// </summary>
  private void HandleGolem(int currentWidgetCount, GolemArcana.Golem golem) {
    if (currentWidgetCount >= golemWidgets.Count) {
      GameObject leftGolemWidgetInstance = NGUITools.AddChild(scrollGrid.gameObject, golemInfoWidgetPrefab);
      GolemInfoWidgetV6 golemWidget = leftGolemWidgetInstance.GetComponent<GolemInfoWidgetV6>();
      golemWidget.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
      golemWidget.OnClickReceiver = this.gameObject;
      golemWidgets.Add(golemWidget);
    }

    GolemInfoWidgetV6 w = golemWidgets[currentWidgetCount];
    w.gameObject.SetActive(true);
    w.SetData(golem, true, true);
    
    // Units the army can't afford are drawn at 40% alpha.
    if (golem.CanAfford()) {
      w.CoreWidget.alpha = 1f;
    } else {
      w.CoreWidget.alpha = 0.4f;
    }
  }

  /// <summary>
  /// Uses the same grow-on-demand reuse as HandleGolem, but for the ancient-one widget list.
  /// </summary>
  private void HandleAncientOne(int currentWidgetCount, GolemArcana.AncientOne one) {
    if (currentWidgetCount >= ancientWidgets.Count) {
      GameObject ancientOneWidgetInstance = NGUITools.AddChild(scrollGrid.gameObject, ancientOneArmyOverviewPrefab);
      AncientOneArmyOverviewWidgetV7 ancientWidget = ancientOneWidgetInstance.GetComponent<AncientOneArmyOverviewWidgetV7>();
      ancientWidget.transform.localScale = new Vector3(0.75f, 0.75f, 1.0f);
      ancientWidgets.Add(ancientWidget);
    }

    AncientOneArmyOverviewWidgetV7 w = ancientWidgets[currentWidgetCount];
    w.gameObject.SetActive(true);
    w.SetData(one);
    
    if (one.CanAfford()) {
      w.CoreWidget.alpha = 1f;
    } else {
      w.CoreWidget.alpha = 0.4f;
    }
  }

  /// <summary>
  /// Render updates set the scroll panel's depth to this module's depth before the base handler
  /// runs.
  /// </summary>
  public override void HandleMessage(UIMessage coreMessage)
  {
    UIRenderUpdateMessage renderMessage = coreMessage as UIRenderUpdateMessage;

    if (renderMessage != null)
    {
      scrollPanel.depth = renderMessage.GetModuleDepth();
      base.HandleMessage(coreMessage);
      return;
    }

    base.HandleMessage(coreMessage);
  }

  /// <summary>
  /// Finds the golem widget whose GameObject is UIButton.current. On a match it pools the overview,
  /// sends an object-select message for that golem with its OID code, and plays the target-selected
  /// sound.
  /// </summary>
  private void GolemInfoWidgetClicked() {
    if (UIButton.current == null) {
      return;
    }

    GameObject buttonObject = UIButton.current.gameObject;
    for (int i = 0; i < golemWidgets.Count; ++i) {
      GolemInfoWidgetV6 widget = golemWidgets[i];
      if (widget.ThisGameObject == buttonObject) {
        Pool();
        gameModel.SendObjectSelectMessage(widget.Golem, new OIDCodeMessage(widget.Golem.OIDCode, null));
        SoundManager.PlaySound(SoundConstants.SFX_ACTION_TARGET_SELECTED_00);
        break;
      }
    }
  }
}
