/*
 * Shows the end-of-game standings and handles leaving the match. SetData sorts participants by
 * victory points and fills a pooled list, then moves the camera to the map. Confirm, cancel, info
 * and swipe input step through a per-army breakdown child, which hides this module while shown,
 * and play a faction sting once per army. Confirm calls OnDone: with an active event, results go
 * to the host either directly or through a QR code, and a guarded coroutine waits before exiting.
 * Reset runs both on creation and on pooling, so state never carries into the next use.
 */
using System.Collections.Generic;
using System;
using GolemArcana;
using System.Collections;
using UnityEngine;

public class EndGameResultsModule : UIModule
{
  // Attaching this here helps us navigate when we save from the Unity editor without running
  #pragma warning disable 0649
  [SerializeField] private GameObject resultListWidget;
  [SerializeField] private UIPanel scrollPanel;
  [SerializeField] private UIGrid scrollGrid;
  [SerializeField] private UIScrollView scrollView;
  [SerializeField] private UIScrollBar scrollBar;
  [SerializeField] private UILabel callToActionLabel;
  [SerializeField] private UIPanel[] panels;
  #pragma warning restore 0649

  private string gameId;
  private int roundsPlayed;
  /// <summary>
  /// Cleared once the reporting flow starts, so buttons and swipes stop changing the view.
  /// </summary>
  private bool respondToInput = true;
  private EndGameResult results;
  [NonSerialized]
  private List<Army> sortedParticipants;
  private ComponentPool<EndGameResultsListWidgetV7> armyResultsPool;
  private Transform scrollRoot;
  /// <summary>
  /// -1 means no breakdown child is shown. Otherwise it indexes sortedParticipants and
  /// playedSoundFlags.
  /// </summary>
  private int activeChildIndex = -1;
  /// <summary>
  /// Index of the last participant; it is 0 until SetData runs.
  /// </summary>
  private int maxChildren;
  private bool audioBlocked;
  /// <summary>
  /// One flag per participant, set the first time that army's sting plays.
  /// </summary>
  private bool[] playedSoundFlags;
  private ArmyObjectiveBreakdownArmyModuleV7 activeChild;
  private GameRoot groot;
  private FocusCameraManagerV5 focusCamera;
  private string ctaText;

  private static string prefabName = "UIPrefabs/EndGameResultsModule";

  public static EndGameResultsModule CreateMe()
  {
    // Create 
    EndGameResultsModule module = GetModuleByType<EndGameResultsModule>(prefabName);
    module.Reset();
    return module;
  }

  /// <summary>
  /// Creates the pool, scroll root, call-to-action text and reposition delegate lazily, once per
  /// instance. It then clears per-game data and closes any breakdown child.
  /// </summary>
  private void Reset()
  {
    if (armyResultsPool == null)
    {
      armyResultsPool = new ComponentPool<EndGameResultsListWidgetV7>(resultListWidget);
    }

    if (scrollRoot == null)
    {
      scrollRoot = scrollGrid.gameObject.transform;
    }

    if (string.IsNullOrEmpty(ctaText))
    {
      ctaText = Localize.Strings.T("PRESS CONFIRM TO RETURN TO THE MAIN MENU");
      callToActionLabel.text = ctaText;
    }

    // Register null deligate to reset scroll on repositioning
    // This is to avoid script error in CustomScrollViewCenterOnChild dereferencing
    // a null object reference when the UIGrid does a repositioning (usually in the result overview screen)
    if (scrollGrid.onReposition == null)
    {
      scrollGrid.onReposition = delegate()
      {
        scrollView.ResetPosition();
        scrollView.UpdateScrollbars(true);
        scrollBar.ForceUpdate();
      };
    }

    gameId = null;
    roundsPlayed = 0;
    results = null;
    sortedParticipants = null;
    respondToInput = true;
    // Destroys only idle widgets. Active ones are left to the pool.
    armyResultsPool.ClearPooled();
    maxChildren = 0;
    activeChildIndex = -1;
    audioBlocked = false;
    playedSoundFlags = null;
    PoolActiveChild();
  }

  public void SetData(EndGameResult results, string gameId, int currentRound)
  {
    sortedParticipants = new List<Army>(results.AllParticipants);
    // Sorts null armies to the end and the rest by descending victory points, so index 0 is the
    // leader.
    sortedParticipants.Sort(delegate(Army a, Army b)
    {
      if (a == null && b == null)
      {
        return 0;
      }
      else if (a == null && b != null)
      {
        return 1;
      }
      else if (a != null && b == null)
      {
        return -1;
      }
      else
      {
        return b.VictoryPoints.CompareTo(a.VictoryPoints);
      }
    });

    // sortedParticipants must be assigned before this loop, because AddParticipant names each
    // widget by its sorted index.
    foreach (Army a in sortedParticipants)
    {
      AddParticipant(results.GetStatusString(a), a);
    }

    // Store off result data (just in case)
    this.results = results;
    this.gameId = (gameId == null) ? string.Empty : gameId;
    this.roundsPlayed = currentRound;

    // Used to tally the next player's info
    maxChildren = results.AllParticipants.Count - 1;

    // Setup sound flags
    playedSoundFlags = new bool[results.AllParticipants.Count];

    // Move the camera to the map
    groot = GetGameRootHelper.GetGameRoot(LazySingletonBehavior<UIManager>.Instance.Root);
    focusCamera = groot.FocusCameraManager;
    groot.SetCameraToMap(this);
  }

  private void AddParticipant(string victoryState, Army army)
  {
    // Resets the widget's transform under the grid and names it by rank. The grid is then flagged
    // to lay its children out again.
    EndGameResultsListWidgetV7 widget = armyResultsPool.GetOrCreateComponent();
    Transform widgetTransform = widget.gameObject.transform;

    widgetTransform.parent = scrollRoot;
    widgetTransform.localPosition = Vector3.zero;
    widgetTransform.localRotation = Quaternion.identity;
    widgetTransform.localScale = Vector3.one;

    // Clicking a widget opens that army's breakdown through ForceSetActiveChild.
    widget.SetData(victoryState, army, ForceSetActiveChild);
    widget.gameObject.name = sortedParticipants.IndexOf(army).ToString();
    scrollGrid.repositionNow = true;
  }

  protected override void OnPooled()
  {
    if (focusCamera != null)
    {
      focusCamera.UnregisterModule(this);
    }

    Reset();
    base.OnPooled();
  }

  /// <summary>
  /// Sets every panel depth to the module depth and drops idle widgets on low memory. Input is
  /// handled only while respondToInput is true. Every message except a render update leaves here
  /// marked consumed.
  /// </summary>
  public override void HandleMessage(UIMessage coreMessage)
  {
    if (panels != null)
    {
      UIRenderUpdateMessage updateMessage = coreMessage as UIRenderUpdateMessage;
      if (updateMessage != null)
      {
        for (int i = 0; i < panels.Length; i++)
        {
          panels[i].depth = updateMessage.GetModuleDepth();
        }
      }
    }

    if (coreMessage is MemoryWarningMessage)
    {
      armyResultsPool.ClearPooled();
    }

    // Check input if we're supposed to
    if (respondToInput == true)
    {
      // Check for any button messages
      ButtonMessage bm = coreMessage as ButtonMessage;
      if (bm != null)
      {
        coreMessage.Consumed = true;

        // Cancel closes the breakdown, Confirm starts the exit flow and Info steps forward. Any
        // other button is still consumed.
        if (bm.CancelClicked)
        {
          // if the currently displayed child is closed
          PoolActiveChild();
        }
        else if (bm.ConfirmClicked)
        {
          OnDone();
        }
        else if (bm.InfoClicked)
        {
          CycleChildrenForward();
        }
        else
        {
          coreMessage.Consumed = true;
        }
      }

      // Check for any swipes
      UIGestureMessage gm = coreMessage as UIGestureMessage;
      if (gm != null && gm.IsSwipe == true)
      {
        // Swiping left steps forward and swiping right steps back.
        if (gm.Delta.x < 0)
        {
          CycleChildrenForward();
        }
        else if (gm.Delta.x > 0)
        {
          CycleChildrenReverse();
        }
      }
    }

    // base call should be last thing 
    // to ensure that the HandleUIMessage is called at the end 
    // where the message has already been recorded for childrens
    if (coreMessage.Consumed == false)
      coreMessage.Consumed = ! (coreMessage is UIRenderUpdateMessage);

    base.HandleMessage(coreMessage);
  }

  List<string> ParticipantIds
  {
    get
    {
      // Maps null armies to empty strings so the list keeps one ID per participant, in unsorted
      // order.
      return (results == null) ? 
        new List<string>() : 
        results.AllParticipants.ConvertAll<string>(delegate(Army a) { return (a == null) ? string.Empty : a.AccountID; });
    }
  }

  /// <summary>
  /// With no active event it exits at once. If the primary account hosts the event, the QR data
  /// goes straight to the event manager. Otherwise a QR child and an info popup are shown, and the
  /// coroutine exits once they close.
  /// </summary>
  public void OnDone()
  {
    // Start end game events
    GolemEventManager em = LazySingletonBehavior<GolemEventManager>.Instance;
    string activeEventId = GolemEventManager.ActiveEventID;

    if (!string.IsNullOrEmpty(activeEventId))
    {
      Account account = AccountManager.PrimaryAccount;
      if (account != null)
      {
        // Are we hosting?
        List<GolemEvent> hostEvents = account.MyHostedEvents;
        for (int i = 0, count = hostEvents.Count; i < count; i++)
        {
          if (hostEvents[i].ID == activeEventId)
          {
            string qrData = GolemEventManager.GenerateEndGameQRData(roundsPlayed, gameId, ParticipantIds);
            em.HandleEndGameQRData(qrData);
            ExitFunction();
            return;
          }
        }
      }

      // Otherwise, generate the host the data, pop up an info msg, and then exit
      AddEndGameQRChild();

      string title = Localize.Strings.T("Report Results");
      string body = Localize.Strings.T("After hitting OKAY, you will be presented with a code containing the results for the previous game. Please have your host scan it.");

      // We don't pass the two functions because we want to tell the host to scan the code no matter what option they pick here
      AddChild(Popup.CreateMe(title, body, null, null, Popup.PopupSize.Small, true));

      // Input is disabled so swipes and buttons cannot open breakdowns during reporting.
      StartCoroutine(WaitForNoChildrenThenExit());
      respondToInput = false;
    }
    else // No active game
    {
      ExitFunction();
    }
  }

  private void AddEndGameQRChild()
  {
    string qrData = GolemEventManager.GenerateEndGameQRData(roundsPlayed, gameId, ParticipantIds);

    QRCodeGeneratorModule qrModule = QRCodeGeneratorModule.CreateMe();
    AddChild(qrModule);
    string header = Localize.Strings.T("GAME RESULT");
    string footer = Localize.Strings.T("Have the Event host scan the following GAME RESULT CODE using their EVENT MANAGER > SCAN GAME RESULT option");
    string cta = Localize.Strings.T("Event host scans");

    qrModule.Initialize(1, qrData, header, footer, cta, true, false, null);
  }

  /// <summary>
  /// First it waits until every child is closed, then it asks for confirmation. Cancel reopens the
  /// QR code and the loop waits again. After that second wait it exits without asking again.
  /// </summary>
  private IEnumerator WaitForNoChildrenThenExit()
  {
    bool readyToExit = false;
    bool warnedOnce = false;

    while (!readyToExit)
    {
      // Wait for children to clear out
      while (ChildCount > 0)
      {
        yield return null;
      }

      // Only warn them once
      if (warnedOnce == false)
      {
        string header = Localize.Strings.T("Report Results Verification");
        string body = Localize.Strings.T("Exiting the game. If you did not report results to the host please hit cancel and do so now. Otherwise, hit OKAY.");

        AddChild(Popup.CreateMe(header, body,
          delegate()
          {
            // On accept
            readyToExit = true;
          },
          delegate()
          {
            // on cancel
            AddEndGameQRChild();
          }, Popup.PopupSize.Small, true));

        warnedOnce = true;
      }
      else
      {
        readyToExit = true;
      }
    }

    ExitFunction();
  }

  private void ExitFunction()
  {
    Pool();
    GameRoot.ExitGame();
  }

  /// <summary>
  /// From -1 this opens index 0. Stepping past maxChildren closes the breakdown instead of
  /// wrapping.
  /// </summary>
  private void CycleChildrenForward()
  {
    // is it last?
    if (activeChildIndex == maxChildren)
    {
      PoolActiveChild();
    }
    else
    {
      SetActiveChild(sortedParticipants[++activeChildIndex]);
    }
  }

  private void CycleChildrenReverse()
  {
    // is it first?
    if (activeChildIndex == 0)
    {
      PoolActiveChild();
    }
    else
    {
      // Only reached from -1: stepping back from the list opens the last participant.
      if (--activeChildIndex < 0)
      {
        activeChildIndex = maxChildren;
      }

      SetActiveChild(sortedParticipants[activeChildIndex]);
    }
  }

  private void SetActiveChild(Army army)
  {
    // Ignores armies that are not in the sorted list. Otherwise any current child is pooled before
    // the new one is created.
    if (army == null || sortedParticipants == null || !sortedParticipants.Contains(army))
    {
      return;
    }

    if (activeChild != null)
    {
      activeChild.Pool();
    }

    activeChild = ArmyObjectiveBreakdownArmyModuleV7.CreateMe();
    activeChild.SetData(army, ctaText);
    // This module is hidden while a breakdown is shown. PoolActiveChild and Unhide show it again.
    Hidden = true;
    AddChild(activeChild);

    // Play the sound for the given army
    if (playedSoundFlags != null && !playedSoundFlags[activeChildIndex] && !audioBlocked)
    {
      // While audio is blocked the flag stays unset, so the sting can still play on a later visit.
      PlaySoundFor(army);
      playedSoundFlags[activeChildIndex] = true;
    }
  }

  /// <summary>
  /// Syncs the index with the chosen army first, since SetActiveChild uses it for the sound flags.
  /// </summary>
  private void ForceSetActiveChild(Army army)
  {
    // Force the active change to the incoming army
    activeChildIndex = sortedParticipants.IndexOf(army);
    if (activeChildIndex != -1)
    {
      SetActiveChild(army);
    }
  }

  /// <summary>
  /// Also restores the index to -1 and unhides the list, even when no child is open.
  /// </summary>
  private void PoolActiveChild()
  {
    if (activeChild != null)
    {
      activeChild.Pool();
      activeChild = null;

      // reset index
      activeChildIndex = -1;
    }

    Hidden = false;
  }

  public void Unhide()
  {
    Hidden = false;
  }

  private void PlaySoundFor(Army army)
  {
    if (audioBlocked)
    {
      return;
    }

    // Now play the victory sound that belong to the army...
    float blockTime;
    // Winners, normal or absolute, get their faction's win sting, and everyone else gets a faction
    // player-out sting. Factions outside the three listed use the generic sound.
    bool isVictor = (army == results.VictoryArmy || army == results.AbsoluteVictoryArmy);
    if (isVictor)
    {
      switch (army.Faction)
      {
        case Faction.Faction_Durani_Empire:
          blockTime = SoundManager.PlaySound(SoundConstants.SFX_DURANI_SCENARIO_WIN_STING_00);
          break;
        case Faction.Faction_Gudanna_Dominion:
          blockTime = SoundManager.PlaySound(SoundConstants.SFX_GUDANNA_SCENARIO_WIN_STING_00);
          break;
        case Faction.Faction_Mercenary_Kings:
          blockTime = SoundManager.PlaySound(SoundConstants.SFX_MERCENARY_SCENARIO_WIN_STING_00);
          break;
        default:
          blockTime = SoundManager.PlaySound(SoundConstants.SFX_SCENARIO_WIN_STING_00);
          break;
      }
    }
    else
    {
      switch (army.Faction)
      {
        case Faction.Faction_Durani_Empire:
          blockTime = SoundManager.PlaySound(SoundConstants.SFX_DURANI_PLAYER_OUT_STING_00);
          break;
        case Faction.Faction_Gudanna_Dominion:
          blockTime = SoundManager.PlaySound(SoundConstants.SFX_GUDANNA_PLAYER_OUT_STING_00);
          break;
        case Faction.Faction_Mercenary_Kings:
          blockTime = SoundManager.PlaySound(SoundConstants.SFX_MERCENARY_PLAYER_OUT_STING_00);
          break;
        default:
          blockTime = SoundManager.PlaySound(SoundConstants.SFX_PLAYER_OUT_STRING_00);
          break;
      }
    }

    // play that sound
    if (blockTime != 0)
    {
      // A returned length of 0 leaves audio unblocked.
      StartCoroutine(BlockAudioForTime(blockTime));
    }
  }

  private IEnumerator BlockAudioForTime(float blockTime)
  {
    if (audioBlocked)
    {
      yield break;
    }

    audioBlocked = true;
    // Audio stays blocked for the sound's length plus 0.2 s; a 1.5 s sting blocks for 1.7 s. A
    // second call made while blocked returns at once and does not extend the block.
    yield return new WaitForSeconds(blockTime + 0.2f);
    audioBlocked = false;
    yield break;
  }
}
