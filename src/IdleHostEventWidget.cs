/*
 * Shows an event in a host's list in one of three idle states. SetData stores the event, the state
 * and a refresh delegate, sets the button text and colours for that state, and colours the labels
 * of the embedded base event widget. IdleButtonClicked reads the stored state, so SetData must run
 * first. A click opens a stats popup for an ended event, starts hosting a ready one and then asks
 * the list to refresh, or opens a contact popup for an upcoming one.
 */
using UnityEngine;

public class IdleHostEventWidget : UIModuleWidget {
  /// <summary>
  /// The state decides the button label, the button colours, the label colour and what a click
  /// does.
  /// </summary>
  public enum IdleState {
    IdleState_Ended,
    IdleState_ReadyToBeStarted,
    IdleState_Upcoming
  }
  
  public delegate void RefreshListDelegate();
  
  #pragma warning disable 0649
  [SerializeField] private BaseEventWidgetAnchor baseEventWidgetAnchor;
  [SerializeField] private UILabel idleButtonLabel;
  [SerializeField] private UISprite idleFrameButton;
  [SerializeField] private UISprite idleBackgroundButton;
  #pragma warning restore 0649
  
  private GolemEvent golemEvent;
  
  private IdleState idleState;
  
  /// <summary>
  /// Invoked after a hosting attempt so the owning list can rebuild.
  /// </summary>
  private RefreshListDelegate refreshListCallback;
  
  /// <summary>
  /// Frame and background colours come in pairs, one pair per state. The blue text colour matches
  /// the blue frame colour.
  /// </summary>
  private Color greenFrameColor = new Color(155f / 255f, 200f / 255f, 37f / 255f); //green-ish
  private Color greenBackgroundColor = new Color(93f / 255f, 128f / 255f, 37f / 255f); //green-ish
  
  private Color yellowFrameColor = new Color(186f / 255f, 149f / 255f, 5f / 255f); //yellow-ish
  private Color yellowBackgroundColor = new Color(128f / 255f, 103f / 255f, 2f / 255f); //yellow-ish
  
  private Color blueFrameColor = new Color(59f / 255f, 93f / 255f, 146f / 255f);
  private Color blueBackgroundColor = new Color(15f / 255f, 23f / 255f, 37f / 255f);
  
  private Color blueTextColor = new Color(59f / 255f, 93f / 255f, 146f / 255f);
  private Color grayTextColor = new Color(144f / 255f, 144f / 255f, 144f / 255f);
  
  public void SetData(GolemEvent golemEvent, IdleState idleState, RefreshListDelegate refreshListCallback) {
    this.golemEvent = golemEvent;
    this.idleState = idleState;
    this.refreshListCallback = refreshListCallback;
    
    BaseEventWidget baseEventWidget = baseEventWidgetAnchor.Widget;
    
    // Date and time stay empty because nothing fills them before they are handed to the base
    // widget.
    string date = string.Empty;
    string time = string.Empty;
    
    Color textColor = Color.white;
    
    if(idleState == IdleState.IdleState_Ended) {
      idleButtonLabel.text = Localize.Strings.T("VIEW END RESULTS"); 
      
      SetIdleButtonColor(yellowFrameColor, yellowBackgroundColor);
      
      textColor = grayTextColor;
    }
    else if(idleState == IdleState.IdleState_ReadyToBeStarted) {
      idleButtonLabel.text = Localize.Strings.T("HOST EVENT");
      
      SetIdleButtonColor(greenFrameColor, greenBackgroundColor);
      
      textColor = Color.white;
    }
    else if(idleState == IdleState.IdleState_Upcoming) {
      idleButtonLabel.text = Localize.Strings.T("CONTACT ZENVORIA");
      
      SetIdleButtonColor(blueFrameColor, blueBackgroundColor);
      
      textColor = blueTextColor;
    }
    else {
      log.Error("invalid state");
    }
    
    // The base widget's clear and share buttons are hidden for every state.
    baseEventWidget.SetData(golemEvent, date, time, null);
    baseEventWidget.SetClearEventButtonActive(false);
    baseEventWidget.SetShareButtonsActive(false);
    baseEventWidget.SetLabelsColor(textColor);
  }
  
  public void SetIdleButtonColor(Color frame, Color background) {
    idleFrameButton.color = frame;
    idleBackgroundButton.color = background;
  }
  
  public void IdleButtonClicked() {
    // Any unrecognised state makes the click do nothing.
    if(idleState == IdleState.IdleState_Ended) {
      string title = Localize.Strings.T("Stats for \"{0}\"", golemEvent.Name);
      
      // The stats text fills in unique players, completed games and points earned from the stored
      // event.
      string description = Localize.Strings.T("Unique Players: {0}\nGames Completed: {1}\nTotal Points Earned: {2}", golemEvent.UniquePlayers, golemEvent.GamesCompleted, golemEvent.EmissaryPointsEarned);
      
      ParentUIModule.AddChild(Popup.CreateMe(title, description, null, null, Popup.PopupSize.Small, true));
    }
    else if(idleState == IdleState.IdleState_ReadyToBeStarted) {
      StartHostingEvent();
      // The refresh runs even when the event was already tracked and only a popup was shown.
      CallRefreshList();
    }
    else if(idleState == IdleState.IdleState_Upcoming) {
      string title = Localize.Strings.T("Contact ZENVORIA");
      
      string description = Localize.Strings.T("Have questions about your upcoming event? Please contact events@studio.example!");
      
      ParentUIModule.AddChild(Popup.CreateMe(title, description, null, null, Popup.PopupSize.Small, true));
    }
  }
  
  private void StartHostingEvent() {
    // An event that is already tracked gets an "already started" popup instead of being hosted a
    // second time.
    if(LazySingletonBehavior<GolemEventManager>.Instance.IsEventBeingTracked(golemEvent)) {
      ParentUIModule.AddChild(Popup.CreateMe(Localize.Strings.T("Event Already Started"),  Localize.Strings.T("This Event has already started"), null, null, Popup.PopupSize.Small, true));
    }
    else {
      LazySingletonBehavior<GolemEventManager>.Instance.HostEvent(golemEvent);
    }
  }
  
  private void CallRefreshList() {
    // Without a delegate, the refresh is skipped.
    if(refreshListCallback != null) {
      refreshListCallback();
    }
  }
}
