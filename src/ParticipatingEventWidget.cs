/*
 * Shows one event the player has joined. SetData builds share text that fits in 140 characters and
 * passes the event, that text and a clear handler to an embedded base event widget, turning on its
 * share and clear buttons. The start button marks the event active and starts the main menu's host
 * flow, unless a game is already running. The clear button asks for confirmation, then stops
 * participation and calls the refresh callback given by the list owner.
 */
using UnityEngine;

public class ParticipatingEventWidget : UIModuleWidget
{
    [SerializeField]
    private BaseEventWidgetAnchor baseEventWidgetAnchor;
    [SerializeField]
    private UILabel startEventButtonLabel;

    private GolemEvent golemEvent;
    private RefreshListDelegate refreshListCallback;

    public void SetData(GolemEvent golemEvent, RefreshListDelegate refreshListCallback, bool inGame)
    {
        this.golemEvent = golemEvent;
        this.refreshListCallback = refreshListCallback;
        this.inGame = inGame;

        // The prefixes are URL-escaped before their lengths are compared, so the 140 limit counts
        // escaped characters for the prefixes but raw characters for the location.
        string eventHashTag = WWW.EscapeURL(Localize.Strings.T("I'm participating in a Golem Arcana Event!"));
        string shareTextBase = WWW.EscapeURL(Localize.Strings.T("I'm participating in: "));
        string shareTextLong = WWW.EscapeURL(Localize.Strings.T("I'm participating in a Golem Arcana Event: "));

        string shareLocation = golemEvent.CalendarLocation;

        string shareText = golemEvent.CalendarLocation;
        // If the location is over 140 characters, the hashtag phrase replaces it entirely. For a
        // 100-character location, an escaped long prefix of 50 gives 150, which is too long. A
        // base prefix of 30 gives 130, so the base prefix is used. If neither prefix fits, the
        // location is shared alone.
        if (shareText.Length > 140)
        {
            shareText = eventHashTag;
        }
        else if (shareText.Length + shareTextLong.Length <= 140)
        {
            shareText = shareTextLong + shareText;
        }
        else if (shareText.Length + shareTextBase.Length <= 140)
        {
            shareText = shareTextBase + shareText;
        }

        BaseEventWidget baseWidget = baseEventWidgetAnchor.Widget;
        baseWidget.SetData(golemEvent, shareLocation, shareText, OnClearEventsClicked);
        baseWidget.SetShareButtonsActive(true);
        baseWidget.SetClearEventButtonActive(true);

        string startGameButtonLabel = Localize.Strings.T("START {0} GAME", new object[] { golemEvent.Name });
        startEventButtonLabel.text = startGameButtonLabel;
    }

    private bool inGame = false;

    public void PlayEventClicked()
    {

        // While a game is in progress, a small popup is shown instead of starting a new game.
        if (inGame)
        {
            ParentUIModule.AddChild(Popup.CreateMe(
                Localize.Strings.T("Can't Start Game"),
                Localize.Strings.T("Unable to start a game while playing"), null, null, Popup.PopupSize.Small, true));
            return;
        }

        // If no main menu module is open, nothing happens and the event is not marked active.
        MainMenuModuleV7 mainMenu = (MainMenuModuleV7)LazySingletonBehavior<UIManager>.Instance.GetFirstChild<MainMenuModuleV7>();
        if (mainMenu != null)
        {
            // The event is marked active before the host flow starts, so the hosted game uses this
            // event's scenario unlock code.
            LazySingletonBehavior<GolemEventManager>.Instance.SetEventAsActive(golemEvent.ID, golemEvent.ScenarioUnlockCode);
            mainMenu.ExternalOnHostPress();
        }
    }

    /// <summary>
    /// The event argument is ignored and the stored golemEvent is used. Without a refresh callback,
    /// the clear button does nothing.
    /// </summary>
    private void OnClearEventsClicked(GolemEvent notused)
    {
        if (refreshListCallback != null)
        {
            string popupTitle = Localize.Strings.T("Clear Event");
            string popupText = Localize.Strings.T("Hititng OKAY will remove the event from the participation list and you will no longer be able to play games apart of this event.");

            ParentUIModule.AddChild(Popup.CreateMe(popupTitle, popupText, 
                ()=>{
                    // Runs only when the popup is confirmed. The list is refreshed after
                    // participation stops so the removed event disappears; cancel does nothing.
                    LazySingletonBehavior<GolemEventManager>.Instance.StopParticipatingInEvent(golemEvent);
                    refreshListCallback();
                },
                ()=>{},
                Popup.PopupSize.Small, true));
        }
    }

    public delegate void RefreshListDelegate();
}
