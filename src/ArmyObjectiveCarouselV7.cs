/*
 * Builds a fullscreen end-of-game carousel: a status page for one chosen army, followed by
 * breakdown pages that show the ranked armies two at a time, leaving out the world army and the
 * local participant's army. Confirm or cancel buttons page forward, swipes page either way, and
 * paging forward onto the status bookmark calls OnDone. On a victory screen with an active event,
 * OnDone either passes the result QR data straight to the event manager, when the primary account
 * hosts that event, or shows a QR code and popups and exits the game once they close. SetData
 * records the game id, rounds played and participant ids that the QR data is built from.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ArmyObjectiveCarouselV7 : UIModule {

#region inspector vars

  [SerializeField]
  private UISprite[] pagePips;
  [SerializeField]
  private UISprite[] pageSelectionPips;

  [SerializeField]
  private UILabel callToActionLabel;

  [SerializeField]
  private UISprite callToActionSprite;

  [SerializeField]
  private UILabel callToActionSpriteLabel;

  [SerializeField]
  private UISprite callToActionBackground;

#endregion

#region non inspector vars

  private UIInfoCarousel infoCarousel;

  private GameRoot gameRoot;

  /// <summary>
  /// This is the army featured on the status page; its faction also picks the win or lose sound and
  /// the camera is pointed at it.
  /// </summary>
  private GolemArcana.Army army;
  private bool isVictoryScreen;
  /// <summary>
  /// Holds the account ids of every army put on a breakdown page, in page order, and is passed to
  /// GenerateEndGameQRData.
  /// </summary>
  private List<string> participantIds = new List<string>();
  private string gameId;
  private int roundsPlayed;

  /// <summary>
  /// Breakdown pages use "breakdown" plus the loop index at which the page was flushed; each flush
  /// happens at a different index, so each page gets its own bookmark.
  /// </summary>
  private string ArmyStatusBookmark = "ArmyStatus";
  private string BreakdownBookmark(int i) { 
    return "breakdown" + i;
  }

#endregion

  private static string prefabName = "UIPrefabs/ArmyObjectiveCarouselV7";

  /// <summary>
  /// Init marks the module fullscreen and caches the root cast to GameRoot, which is null if the
  /// root is of another type.
  /// </summary>
  public static ArmyObjectiveCarouselV7 CreateMe() {
    ArmyObjectiveCarouselV7 module = GetModuleByType<ArmyObjectiveCarouselV7>(prefabName);
    module.Init();
    return module;
  }

  private void Init() {
    isFullscreen = true;

    gameRoot = UIManager.Instance.Root as GameRoot;
  }

  /// <summary>
  /// Reset runs first, so a fresh carousel replaces any pages from an earlier call.
  /// </summary>
  public void SetData(EndGameResult endGameResult, bool isVictoryScreen, string gameId, int roundsPlayed) {
    Reset();

    // Chooses the featured army by priority: the absolute victor, then the victor, then the first
    // draw, losing and conceding army. For example, with no victor and two draw armies, the first
    // draw army is shown.
    GolemArcana.Army army = null;
    if (endGameResult.AbsoluteVictoryArmy != null) {
      army = endGameResult.AbsoluteVictoryArmy;
    } else if (endGameResult.VictoryArmy != null) {
      army = endGameResult.VictoryArmy;
    } else if (endGameResult.DrawArmies.Count > 0) {
      army = endGameResult.DrawArmies[0];
    } else if (endGameResult.LoseArmies.Count > 0) {
      army = endGameResult.LoseArmies[0];
    } else if (endGameResult.ConcedeArmies.Count > 0) {
      army = endGameResult.ConcedeArmies[0];
    }

    this.army = army;
    this.isVictoryScreen = isVictoryScreen;
    this.roundsPlayed = roundsPlayed;
    // A null gameId is stored as an empty string, so the QR data always gets a string.
    if (gameId == null) {
      this.gameId = string.Empty;
    } else {
      this.gameId = gameId;
    }
    participantIds.Clear();

    GameModel model = GameModelAccessors.Model;

    ArmyObjectiveStatusModuleV7 statusModule = ArmyObjectiveStatusModuleV7.CreateMe();
    // The round is shown counting from one: a CurrentRound of 2 gives "Round 3".
    string scenarioString = Localize.Strings.T("Round {0}: {1}", model.CurrentRound + 1, model.activeScenario.ScenarioName);
    infoCarousel.AddUIModule(statusModule, ArmyStatusBookmark);
    statusModule.SetData(army, isVictoryScreen ? Localize.Strings.T("VICTORY!") : scenarioString, this.isVictoryScreen);
    AddPip();

    List<GolemArcana.Army> armies = model.Armies;
    List<GolemArcana.Army> pendingArmies = new List<GolemArcana.Army>();
    // Sorts the list in place by victory points, highest first. Armies with 9, 5 and 7 points
    // become 9, 7, 5, so the pages fill from the leader down.
    armies.Sort((GolemArcana.Army x, GolemArcana.Army y) => {
        return y.VictoryPoints.CompareTo(x.VictoryPoints);
    });
    for (int i = 0; i < armies.Count; i++) {
      GolemArcana.Army currentArmy = armies[i];
      // The world army and the local participant's army never get a breakdown panel.
      bool skipped = currentArmy == model.WorldArmy || currentArmy == model.participant.Army;
      // A skipped army reaches the flush check only when it is the last one and armies are
      // pending; in every other case the loop moves on.
      if (skipped && (i < armies.Count - 1 || pendingArmies.Count == 0)) {
        continue;
      }

      if (!skipped) {
        pendingArmies.Add(currentArmy);
      }
      // A page is flushed at two armies or at the last index. Example: four armies with one
      // skipped leaves three, giving a page of two and a page of one. If the skipped army is last,
      // a lone pending army is still flushed at the last index.
      if (pendingArmies.Count == 2 || i == armies.Count - 1) {
        GolemArcana.Army left = null;
        if (pendingArmies.Count > 0) {
          left = pendingArmies[0];
        }

        GolemArcana.Army right = null;
        if (pendingArmies.Count > 1) {
          right = pendingArmies[1];
        }

        // left is never null here since a flush only happens with at least one pending army.
        participantIds.Add(left.AccountID);
        if (right != null) {
          participantIds.Add(right.AccountID);
        }

        // Each page is a breakdown module that is added to the carousel under its bookmark before
        // its data is set.
        ArmyObjectiveBreakdownModuleV7 module = ArmyObjectiveBreakdownModuleV7.CreateMe();
        infoCarousel.AddUIModule(module, BreakdownBookmark(i));
        module.SetData(left, right);

        pendingArmies.Clear();

        AddPip();
      }
    }

    // On a victory screen the featured army picks the sound: the win sting plays if it belongs to
    // this device's player or has a guest id, and the lose sting plays otherwise.
    if (this.isVictoryScreen) {
      if (army.playerId == Network.player.guid || ServerManager.IsGuestPlayerID(army.playerId)) {
        PlayWinSound();
      } else {
        PlayLoseSound();
      }
    }

    GameRoot groot = GetGameRootHelper.GetGameRoot(UIManager.Instance.Root);
    // The camera is pointed at the featured army and the carousel opens on the status page.
    groot.SetCameraToArmy(this, army);
    infoCarousel.JumpToBookmark(ArmyStatusBookmark);
  }

  /// <summary>
  /// Pools every child, such as old pages, popups and QR modules, and creates a new carousel, so
  /// afterwards the carousel is the only child. WaitForNoChildrenThenExit relies on that child
  /// count.
  /// </summary>
  public void Reset() {
    PoolChildren();
    infoCarousel = UIInfoCarousel.CreateMe(false);
    AddChild(infoCarousel);
  }

  /// <summary>
  /// Confirm and cancel both advance one page, and the message is consumed so HandleMessage goes no
  /// further with it.
  /// </summary>
  protected virtual void HandleButtonMessage(UIMessage message) {
    ButtonMessage bmessage = message as ButtonMessage;
    if (bmessage == null) {
      return;
    }

    if (bmessage.ConfirmClicked || bmessage.CancelClicked) {
      infoCarousel.Forward();
      PageForwardPips();
      message.Consumed = true;
      return;
    }
  }

  /// <summary>
  /// A swipe with a negative x delta pages forward and a positive one pages back. A zero delta
  /// moves nothing, but the swipe is still consumed.
  /// </summary>
  protected virtual void HandleSwipeMessage(UIMessage message) {
    UIGestureMessage gMessage = message as UIGestureMessage;
    if (gMessage == null) {
      return;
    }

    if (gMessage.IsSwipe) {
      if (gMessage.Delta.x < 0) {
        infoCarousel.Forward();
        PageForwardPips();
      } else if (gMessage.Delta.x > 0) {
        infoCarousel.Backward();
        PageBackwardPips();
      }
      gMessage.Consumed = true;
    }
  }

  public override void HandleMessage(UIMessage coreMessage)
  {
    HandleButtonMessage(coreMessage);

    if (!coreMessage.Consumed)
    {
      // Any message not handled above is marked consumed before it goes to the base handler,
      // except render-update messages, which are left unconsumed.
      coreMessage.Consumed = !(coreMessage is UIRenderUpdateMessage);
      base.HandleMessage(coreMessage);
    }
  }

  private void AddPip() {
  }

  /// <summary>
  /// Paging forward onto the status bookmark ends the carousel through OnDone.
  /// </summary>
  private void PageForwardPips() {
    if (infoCarousel.GetCurrentBookmark() == ArmyStatusBookmark) {
      OnDone();
    }
  }

  private void PageBackwardPips() {
  }

  /// <summary>
  /// Plays a win sting for the featured army's faction, or a generic sting for any other faction.
  /// </summary>
  private void PlayWinSound() {
    switch (army.Faction) {
      case GolemArcana.Faction.Faction_Durani_Empire : SoundManager.PlaySound(SoundConstants.SFX_DURANI_SCENARIO_WIN_STING_00); break;

      case GolemArcana.Faction.Faction_Gudanna_Dominion : SoundManager.PlaySound(SoundConstants.SFX_GUDANNA_SCENARIO_WIN_STING_00); break;

      case GolemArcana.Faction.Faction_Mercenary_Kings : SoundManager.PlaySound(SoundConstants.SFX_MERCENARY_SCENARIO_WIN_STING_00); break;

      default : SoundManager.PlaySound(SoundConstants.SFX_SCENARIO_WIN_STING_00); break;
    }
  }

  private void PlayLoseSound() {
    switch (army.Faction) {
      case GolemArcana.Faction.Faction_Durani_Empire : SoundManager.PlaySound(SoundConstants.SFX_DURANI_PLAYER_OUT_STING_00); break;

      case GolemArcana.Faction.Faction_Gudanna_Dominion : SoundManager.PlaySound(SoundConstants.SFX_GUDANNA_PLAYER_OUT_STING_00); break;

      case GolemArcana.Faction.Faction_Mercenary_Kings : SoundManager.PlaySound(SoundConstants.SFX_MERCENARY_PLAYER_OUT_STING_00); break;

      default : SoundManager.PlaySound(SoundConstants.SFX_PLAYER_OUT_STRING_00); break;
    }
  }

  /// <summary>
  /// Does nothing outside a victory screen, and exits at once when no event is active. When an
  /// event is active, a matching hosted event on the primary account means this device handles the
  /// QR data itself. Otherwise the player gets a QR code for the host to scan.
  /// </summary>
  public void OnDone() {
    if (isVictoryScreen) {
      GolemEventManager evtMgr = GolemEventManager.Instance;
      string activeEventID = GolemEventManager.ActiveEventID;
      if (!string.IsNullOrEmpty(activeEventID)) {
        Account account = AccountManager.PrimaryAccount;
        if (account != null) {
          List<GolemEvent> hostedEvents = account.MyHostedEvents;
          // popupCount caches the list length, and the first hosted event that matches the active
          // id is used.
          for (int i = 0, popupCount = hostedEvents.Count; i < popupCount; ++i) {
            if (hostedEvents[i].ID == activeEventID) {
              evtMgr.HandleEndGameQRData(GolemEventManager.GenerateEndGameQRData(roundsPlayed, gameId, participantIds));
              ExitFunction();
              return;
            }
          }
        }

        // This path is also taken when there is no primary account: the result must be shown as a
        // QR code for the host.
        AddEndGameQRChild();

        string title = Localize.Strings.T("Report Results");
        string message = Localize.Strings.T("After hitting OKAY, you will be presented with a code containing the results for the previous game. Please have your host scan it.");
        AddChild(Popup.CreateMe(title, message, null, null, Popup.PopupSize.Small, true));

        // Leaving the game waits until the popup and the QR module have both been closed.
        StartCoroutine(WaitForNoChildrenThenExit());
      } else {
        ExitFunction();
      }
    }
  }

  /// <summary>
  /// Builds the QR payload from roundsPlayed, gameId and participantIds and shows it in a
  /// QRCodeGeneratorModule child. The same method shows it again when the player cancels the
  /// verification popup.
  /// </summary>
  private void AddEndGameQRChild() {
    string encodeString = GolemEventManager.GenerateEndGameQRData(roundsPlayed, gameId, participantIds);
    QRCodeGeneratorModule ecm = QRCodeGeneratorModule.CreateMe();
    AddChild(ecm);
    string s2 = Localize.Strings.T("GAME RESULT");
    string s3 = Localize.Strings.T("Have the Event host scan the following GAME RESULT CODE using their EVENT MANAGER > SCAN GAME RESULT option");
    string s4 = Localize.Strings.T("Event host scans");
    ecm.Initialize(1, encodeString, s2, s3, s4, true, false);
  }

  /// <summary>
  /// Waits until only the carousel is left as a child, meaning one child, or none when infoCarousel
  /// is null. The first time, it shows a verification popup whose OK sets readyToExit and whose
  /// cancel shows the QR code again. After a cancel, the loop waits for those children to close too
  /// and then exits without a second warning.
  /// </summary>
  private IEnumerator WaitForNoChildrenThenExit() {
    bool readyToExit = false;
    bool warnedOnce = false;
    while (readyToExit == false) {
      while (ChildCount > (infoCarousel != null ? 1 : 0)) {
        yield return null;
      }

      if (warnedOnce == false) {
        string title = Localize.Strings.T("Report Results Verification");
        string message = Localize.Strings.T("Exiting the game. If you did not report results to the host please hit cancel and do so now. Otherwise, hit OKAY.");
        AddChild(Popup.CreateMe(title, message, () => readyToExit = true, () => AddEndGameQRChild(), Popup.PopupSize.Small, true));
        warnedOnce = true;
      } else {
        readyToExit = true;
      }
    }

    ExitFunction();
  }

  /// <summary>
  /// Pools this module before it asks GameRoot to exit the game.
  /// </summary>
  private void ExitFunction() {
    Pool();
    GameRoot.ExitGame(); 
  }


  protected override void OnPooled()
  {
    base.OnPooled();
  }
}
