/*
 * Shows one event the player is hosting inside a shared event widget and handles that row's three
 * actions: showing the event's QR code, starting a local game for it, and ending it after a
 * confirmation. SetData must run first, because every click handler reads the stored event, the
 * in-game flag and the refresh callback. SetData also builds a share line from the event's
 * calendar location under a 140-character cap, and passes it to the inner widget with the share
 * buttons on.
 */
using UnityEngine;
using GolemArcana;

public class ActiveHostEventWidget : UIModuleWidget
{
	public delegate void RefreshListDelegate();
	
	
	[SerializeField] BaseEventWidgetAnchor baseEventWidgetAnchor;
	
	GolemEvent golemEvent;
  /// <summary>
  /// Runs after the event is force-ended so the owning list can rebuild. It may be null.
  /// </summary>
  ActiveHostEventWidget.RefreshListDelegate refreshListCallback;
	bool inGame;

	
	
	public void SetData(GolemEvent golemEvent, ActiveHostEventWidget.RefreshListDelegate refreshListCallback, bool inGame)
	{
		this.inGame = inGame;
		this.golemEvent = golemEvent;
		this.refreshListCallback = refreshListCallback;
		
		// The three prefixes are URL-escaped, so their escaped lengths are what count toward the
		// cap.
		string shareText = WWW.EscapeURL(Localize.Strings.T("I'm hosting a Golem Arcana Event!"));
		string shareTextAddition = WWW.EscapeURL(Localize.Strings.T("I'm hosting: "));
		string shareTextAddition2 = WWW.EscapeURL(Localize.Strings.T("I'm hosting a Golem Arcana Event: "));
		string calendarLocation = golemEvent.CalendarLocation;
		string twitterLocation = golemEvent.CalendarLocation;
		
		// A location longer than 140 is replaced by the generic line. Otherwise the long prefix is
		// tried first, then the short one, and if neither fits the bare location is kept. Example:
		// with a 110-character location, a 40-character long prefix and a 25-character short
		// prefix, 150 is too long and 135 fits, so the short prefix is used.
		if (twitterLocation.Length > 140)
		{
			twitterLocation = shareText;
		}
		else if (twitterLocation.Length + shareTextAddition2.Length <= 140)
		{
			twitterLocation = shareTextAddition2 + twitterLocation;
		}
		else if (twitterLocation.Length + shareTextAddition.Length <= 140)
		{
			twitterLocation = shareTextAddition + twitterLocation;
		}
		
		BaseEventWidget widget = baseEventWidgetAnchor.Widget;
		// The raw location goes to the calendar slot and the capped text goes to the share slot.
		widget.SetData(golemEvent, calendarLocation, twitterLocation, null);
		widget.SetClearEventButtonActive(false);
		widget.SetShareButtonsActive(true);			
	}
	
	public void RegisterPlayersClicked()
	{
		QRCodeGeneratorModule qrCodeGeneratorModule = QRCodeGeneratorModule.CreateMe();
		// The QR module is attached to this widget's parent module and then filled with the
		// event's QR text.
		ParentUIModule.AddChild(qrCodeGeneratorModule);
		
		string headerText = Localize.Strings.T("EVENT CODE");
		string descriptionText = Localize.Strings.T("Have the participant scan the following EVENT QR CODE using EVENTS from the Main Menu, then the JOIN EVENT option.");
		string qrHintText = Localize.Strings.T("Player Joining Event scans");
		
		qrCodeGeneratorModule.Initialize(QRCodeGeneratorModule.Type.Event, golemEvent.ToQRText(), headerText, descriptionText, qrHintText, true, false, null);		
	}
	
	public void StartLocalGameClicked()
	{		
		// Starting a game is refused with a small popup while a game is already running.
		if (inGame)
		{
			ParentUIModule.AddChild(Popup.CreateMe(Localize.Strings.T("Can't Start Game"), Localize.Strings.T("Unable to start a game while playing"), null, null, Popup.PopupSize.Small, true));
			return;
		}
		
		MainMenuModuleV7 mainMenuModule = (MainMenuModuleV7)
			LazySingletonBehavior<UIManager>.Instance.GetFirstChild<MainMenuModuleV7>();
		
		// If no main menu module is among the UI manager's children, the click does nothing.
		// Otherwise the event is marked active with its unlock code before the host action runs.
		if (mainMenuModule != null)
		{
			GolemEventManager.Instance.SetEventAsActive(golemEvent.ID, golemEvent.ScenarioUnlockCode);
			mainMenuModule.ExternalOnHostPress();
		}
	}
	
	public void EndEventClicked()
	{
		string promptTitle = Localize.Strings.T("Stop Hosting Event");
		string promptMessage = Localize.Strings.T("Would you like to stop hosting the event? Once the event is ended, you will not be able to register participants.");
		
		// The confirm delegate ends the event and then refreshes the list. The cancel delegate
		// does nothing.
		ParentUIModule.AddChild(Popup.CreateMe(promptTitle, promptMessage, delegate {
			GolemEventManager.Instance.ForceEndEvent(golemEvent);
			if (refreshListCallback != null)
			{
				refreshListCallback();
			}
		},
		delegate {
		
		},
		Popup.PopupSize.Small, true));
	}
}
