/*
 * Shows the primary account's golem events as a full-screen, scrollable table, grouped into titled
 * sections. SetData first squares hosted events with the event manager: it resumes events that
 * were started but are not tracked, and force-ends stale ones. It then calls UpdateList, which
 * returns every row widget to its pool, sorts events into the classification lists and builds a
 * header, section spacers and rows again. Each refreshable row gets UpdateList as its callback,
 * and the click handlers choose a branch by which list holds an event, so they depend on the most
 * recent rebuild. QR scan callbacks handle joining an event and recording game results.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Golem events module
/// </summary>
public class GolemEventsModule : UIModule
{
	//---------------------------------------------------------------
	// Constants
	//---------------------------------------------------------------
	private const string prefabName = "UIPrefabs/GolemEventsModule";

	//---------------------------------------------------------------
	// Serialized
	//---------------------------------------------------------------
	[SerializeField]
	private UILabel currentTimeLabel;

	/// <summary>
	/// Every panel's depth is overwritten with the module depth whenever a render update message
	/// arrives in HandleMessage.
	/// </summary>
	[SerializeField]
	private UIPanel[] panels;

	[SerializeField]
	private UITable table;

	[SerializeField]
	private UIScrollView scrollView;

	[SerializeField]
	private UIScrollBar scrollbar;

	[SerializeField]
	private GameObject groupSpacingWidget;

	[SerializeField]
	private GameObject activeHostEventWidget;

	[SerializeField]
	private GameObject participatingEventWidget;

	[SerializeField]
	private GameObject idleEventWidget;

	[SerializeField]
	private GameObject eventHeaderWidget;

	[SerializeField]
	private GameObject hostEventHeaderWidget;

	//---------------------------------------------------------------
	// Private
	//---------------------------------------------------------------
	private ComponentPool<EventGroupSpacerWidget> groupSpacingWidgetPool;
	/// <summary>
	/// There is one pool per row prefab, and each is created in Awake from its serialized template.
	/// ClearListWidgets returns every active instance before each rebuild, and OnDestroy clears the
	/// pools.
	/// </summary>
	private ComponentPool<IdleHostEventWidget> idleEventWidgetPool;
	private ComponentPool<ParticipatingEventWidget> participatingEventWidgetPool;
	private ComponentPool<ActiveHostEventWidget> activeHostEventWidgetPool;
	private ComponentPool<EventsHeaderWidget> eventsHeaderWidgetPool;

	/// <summary>
	/// Uses the same widget type as eventsHeaderWidgetPool but is built from a separate prefab.
	/// UpdateList picks this one for emissary or dev accounts.
	/// </summary>
	private ComponentPool<EventsHeaderWidget> hostEventsHeaderWidgetPool;

	/// <summary>
	/// Stored by SetData and passed to the active-host and participating rows when they are built.
	/// </summary>
	private bool inGame;

	/// <summary>
	/// Starting at MinValue makes the elapsed time huge, so the first Update fills the clock label
	/// at once.
	/// </summary>
	private DateTime lastTimeUpdate = DateTime.MinValue;

	/// <summary>
	/// Records each widget placed in the table. It is emptied in ClearListWidgets, while the
	/// widgets themselves go back through their pools.
	/// </summary>
	private List<UIModuleWidget> activeListWidgets = new List<UIModuleWidget>();

	private Vector2 scrollBarPosition = Vector2.zero;

	/// <summary>
	/// The classification lists are cleared and refilled on every UpdateList. EventClicked tests
	/// membership in them, so a stale list sends a click down the wrong branch.
	/// </summary>
	private List<GolemEvent> participatingIn = new List<GolemEvent>();
	private List<GolemEvent> pastParticipatedEvents = new List<GolemEvent>();

	private List<GolemEvent> startedHostingEvents = new List<GolemEvent>();
	private List<GolemEvent> hostedEventsReadyToBeStarted = new List<GolemEvent>();
	private List<GolemEvent> upcomingHostedEvents = new List<GolemEvent>();
	private List<GolemEvent> futureHostedEvents = new List<GolemEvent>();
	private List<GolemEvent> pastHostedEvents = new List<GolemEvent>();

	/// <summary>
	/// Kept so that the join-event result popups can pool the reader through
	/// ClearCurrentReaderModule.
	/// </summary>
	private QRCodeReaderModule currentReaderModule;

	//---------------------------------------------------------------
	// MonoBehaviour methods
	//---------------------------------------------------------------
	private void Awake()
    {
		isFullscreen = true;

		// The null checks leave an existing pool alone, so calling this again would not replace a
		// pool that already holds instances.
		if (activeHostEventWidgetPool == null)
		{
			activeHostEventWidgetPool = new ComponentPool<ActiveHostEventWidget>(activeHostEventWidget);
		}

		if (idleEventWidgetPool == null)
		{
			idleEventWidgetPool = new ComponentPool<IdleHostEventWidget>(idleEventWidget);
		}

		if (participatingEventWidgetPool == null)
		{
			participatingEventWidgetPool = new ComponentPool<ParticipatingEventWidget>(participatingEventWidget);
		}

		if (groupSpacingWidgetPool == null)
		{
			groupSpacingWidgetPool = new ComponentPool<EventGroupSpacerWidget>(groupSpacingWidget);
		}

		if (eventsHeaderWidgetPool == null)
		{
			eventsHeaderWidgetPool = new ComponentPool<EventsHeaderWidget>(eventHeaderWidget);
		}

		if (hostEventsHeaderWidgetPool == null)
		{
			hostEventsHeaderWidgetPool = new ComponentPool<EventsHeaderWidget>(hostEventHeaderWidget);
		}

		
		// After the table lays out its children, the scroll view snaps back to its start, so a
		// rebuilt list is not shown scrolled past its end.
		table.onReposition = delegate() {scrollView.ResetPosition();};
		table.repositionNow = true;
    }

	private void UpdateTimeString()
	{
		DateTime now = DateTime.Now;

		// Limits label writes to about one a minute. For example, after an update at 10:00:00, the
		// frames up to 10:01:00 skip it and the first frame after 10:01:00 rewrites it. The label
		// shows local time, while event logic uses UTC.
		if ((now - lastTimeUpdate).TotalMinutes > 1.0)
		{
			lastTimeUpdate = now;
			currentTimeLabel.text = now.ToShortTimeString() + " " + now.ToShortDateString();
		}
	}

	private void Update()
	{
		UpdateTimeString();
	}

	//---------------------------------------------------------------
	// Public methods
	//---------------------------------------------------------------
	public void SetData(bool inGame)
	{
		this.inGame = inGame;

		// Event start and end times are compared against UTC here and in UpdateList.
		DateTime now = DateTime.UtcNow;
		Account account = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
		GolemEventManager eventManager = LazySingletonBehavior<GolemEventManager>.Instance;

		if (account != null)
		{
			for (int i = 0; i < account.MyHostedEvents.Count; i++)
			{
				GolemEvent gEvent = account.MyHostedEvents[i];

				bool eventTracked = eventManager.IsEventBeingTracked(gEvent);
				// 24 * 60 * 60 * 1000 = 86,400,000 ms, which is true once the event ended more
				// than 24 hours ago.
				bool eventLongExpired = ((now - gEvent.EndTime).TotalMilliseconds > 24 * 60 * 60 * 1000.0);
				
				// This is a resume after a restart. The event was started and not ended, the
				// manager has no record of it, and it ended less than 24 hours ago or has not
				// ended yet.
				if (!eventTracked && gEvent.StartedEvent && !gEvent.EndedEvent && !eventLongExpired)
				{
					//opening the module after a restart, check if we should resume
					eventManager.HostEvent(gEvent);
				}
				else if (gEvent.StartedEvent && !gEvent.EndedEvent)
				{
					//check if this event has ended, or is it more than 24 hours past the end
					if (eventLongExpired || (eventTracked && eventManager.IsEventExpired(gEvent)))
					{
						//force end
						eventManager.ForceEndEvent(gEvent);
					}
				}
			}
		}

		// The list is built only after the resume and force-end calls, so the sections reflect the
		// manager's updated tracking state.
		UpdateList();
	}

	private void AddWidgetToTable(UIModuleWidget widget)
	{
		GameObject go = widget.gameObject;
		Transform widgetTransform = go.transform;

		// The object stays inactive while it is reparented, reset and given its parent module. It
		// is switched on again only once fully set up.
		go.SetActive(false);
		widgetTransform.parent = table.transform;
		// A pooled instance may still carry its old position and scale, so both are reset before
		// the table repositions it.
		widgetTransform.localPosition = Vector3.zero;
		widgetTransform.localScale = Vector3.one;
		Utilities.SetLayerInChildren(widgetTransform, LayerHelper.UI);
		
		widget.ParentUIModule = this;
		go.SetActive(true);
		
		activeListWidgets.Add(widget);
	}

	private void UpdateList()
	{
		// All rows go back to their pools and every list is emptied first, so repeated calls from
		// row callbacks never duplicate entries.
		ClearListWidgets();
		participatingIn.Clear();
		startedHostingEvents.Clear();
		hostedEventsReadyToBeStarted.Clear();
		upcomingHostedEvents.Clear();
		futureHostedEvents.Clear();
		pastHostedEvents.Clear();

		DateTime now = DateTime.UtcNow;
		// This is the boundary between upcoming and future events, 24 hours after now.
		DateTime now24Hours = DateTime.UtcNow + new TimeSpan(24, 0, 0); //24 hours from now

		GolemEventManager eventManager = LazySingletonBehavior<GolemEventManager>.Instance;
		Account account = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
		string myID = "";
		// Both values keep their defaults when there is no account. The empty myID then matches no
		// HostID in the participation filter.
		bool hostingOptions = false;

		if (account != null)
		{
			myID = account.ID;
			hostingOptions = account.IsEmissaryAccount || account.IsDevAccount;

			//first hosted events
			EventsHeaderWidget headerWidget = null;
			// Emissary and dev accounts get the hosting header prefab, and all other accounts get
			// the plain one.
			if (hostingOptions)
			{
				headerWidget = hostEventsHeaderWidgetPool.GetOrCreateComponent();
			}
			else
			{
				headerWidget = eventsHeaderWidgetPool.GetOrCreateComponent();
			}
			
            headerWidget.SetData(account);
            AddWidgetToTable(headerWidget);
            
			for (int i = 0; i < account.MyHostedEvents.Count; i++)
			{
				GolemEvent gEvent = account.MyHostedEvents[i];
				bool eventTracked = eventManager.IsEventBeingTracked(gEvent);
				bool isNotExpired = !eventManager.IsEventExpired(gEvent);

                // The first matching branch wins. Take now as 12:00 UTC and an event that is not
                // expired and not tracked. A start at 13:00 tomorrow is past now24Hours, so it is
                // future. A start at 18:00 today is upcoming. A start at 11:00 with an end at
                // 14:00 is ready to be started. An expired event, or one past its end time, falls
                // to past. A tracked event that is not expired always counts as started, whatever
                // its times.
                if (isNotExpired && eventTracked)
                {
                    startedHostingEvents.Add(gEvent);
                }
                else if (isNotExpired && DateTime.Compare(now24Hours, gEvent.StartTime) < 0)
                {
                    //it's over 24 hours away
                    futureHostedEvents.Add(gEvent);
                }
                else if (isNotExpired && DateTime.Compare(now, gEvent.StartTime) < 0)
                {
                    //hasn't started yet but will be in less than 24 hours
                    upcomingHostedEvents.Add(gEvent);
                }
                else if (isNotExpired && DateTime.Compare(now, gEvent.EndTime) < 0)
                {
                    hostedEventsReadyToBeStarted.Add(gEvent);
                }
                else
                {
                    pastHostedEvents.Add(gEvent);
                }
            }
			
			// add them to their sections
			if (startedHostingEvents.Count > 0)
			{
				// Each section adds a titled spacer only when its list is non-empty. The sections
				// run in this order: currently hosting, participating, ready, upcoming, future,
				// past.
				EventGroupSpacerWidget spacerWidget = groupSpacingWidgetPool.GetOrCreateComponent();
				spacerWidget.SetData(Localize.Strings.T("Currently Hosting"));
				AddWidgetToTable(spacerWidget);
				
				for (int i = 0; i < startedHostingEvents.Count; i++)
				{
					ActiveHostEventWidget widget = activeHostEventWidgetPool.GetOrCreateComponent();
					// Passing UpdateList lets the row rebuild the whole list after an action on
					// its event.
					widget.SetData(startedHostingEvents[i], new ActiveHostEventWidget.RefreshListDelegate(UpdateList), this.inGame);
					AddWidgetToTable(widget);
				}
			}
			
			// get my tracked events
			List<TrackedGolemEvent> trackedEvents = eventManager.GetAllTrackedEvents();
			for (int i = 0; i < trackedEvents.Count; i++)
            {
                TrackedGolemEvent trackedEvent = trackedEvents[i];
                // Only participations that are not expired appear, and events this account hosts
                // itself are left out by HostID.
                if (trackedEvent.IsParticipating && !trackedEvent.Expired &&
                	trackedEvent.TrackedEvent.HostID != myID)
                {
                    participatingIn.Add(trackedEvent.TrackedEvent);
                }
			}

			if (participatingIn.Count > 0)
			{
				EventGroupSpacerWidget spacerWidget = groupSpacingWidgetPool.GetOrCreateComponent();
				spacerWidget.SetData(Localize.Strings.T("Particpating in Events"));
				AddWidgetToTable(spacerWidget);
				
				for (int i = 0; i < participatingIn.Count; i++)
				{
					ParticipatingEventWidget widget = participatingEventWidgetPool.GetOrCreateComponent();
					widget.SetData(participatingIn[i], new ParticipatingEventWidget.RefreshListDelegate(UpdateList), inGame);
					AddWidgetToTable(widget);
				}
			}

			if (hostedEventsReadyToBeStarted.Count > 0)
			{
				EventGroupSpacerWidget spacerWidget = groupSpacingWidgetPool.GetOrCreateComponent();
				spacerWidget.SetData(Localize.Strings.T("Events Ready to be Hosted"));
				AddWidgetToTable(spacerWidget);
				
				for (int i = 0; i < hostedEventsReadyToBeStarted.Count; i++)
				{
					IdleHostEventWidget widget = idleEventWidgetPool.GetOrCreateComponent();
					// Ready rows get the ReadyToBeStarted state and a refresh callback.
					widget.SetData(hostedEventsReadyToBeStarted[i], IdleHostEventWidget.IdleState.IdleState_ReadyToBeStarted, new IdleHostEventWidget.RefreshListDelegate(UpdateList));
					AddWidgetToTable(widget);
				}
			}

			if (upcomingHostedEvents.Count > 0)
			{
				EventGroupSpacerWidget spacerWidget = groupSpacingWidgetPool.GetOrCreateComponent();
				spacerWidget.SetData(Localize.Strings.T("Upcoming Hosted Events (Next 12 Hours)"));
				AddWidgetToTable(spacerWidget);
				
				for (int i = 0; i < upcomingHostedEvents.Count; i++)
				{
					IdleHostEventWidget widget = idleEventWidgetPool.GetOrCreateComponent();
					widget.SetData(upcomingHostedEvents[i], IdleHostEventWidget.IdleState.IdleState_ReadyToBeStarted, new IdleHostEventWidget.RefreshListDelegate(UpdateList));
					AddWidgetToTable(widget);
				}
			}
			
			if (futureHostedEvents.Count > 0)
			{
				EventGroupSpacerWidget spacerWidget = groupSpacingWidgetPool.GetOrCreateComponent();
				spacerWidget.SetData(Localize.Strings.T("Future Hosted Events"));
				AddWidgetToTable(spacerWidget);
				
				for (int i = 0; i < futureHostedEvents.Count; i++)
				{
					IdleHostEventWidget widget = idleEventWidgetPool.GetOrCreateComponent();
					// Future and past rows get no refresh callback.
					widget.SetData(futureHostedEvents[i], IdleHostEventWidget.IdleState.IdleState_Upcoming, null);
					AddWidgetToTable(widget);
				}
			}
			
			if (pastHostedEvents.Count > 0)
			{
				EventGroupSpacerWidget spacerWidget = groupSpacingWidgetPool.GetOrCreateComponent();
				spacerWidget.SetData(Localize.Strings.T("Past Hosted Events"));
				AddWidgetToTable(spacerWidget);
				
				for (int i = 0; i < pastHostedEvents.Count; i++)
				{
					IdleHostEventWidget widget = idleEventWidgetPool.GetOrCreateComponent();
					// Past rows are shown in the Ended state.
					widget.SetData(pastHostedEvents[i], IdleHostEventWidget.IdleState.IdleState_Ended, null);
					AddWidgetToTable(widget);
				}
			}
		}
		else
		{
			// get my tracked events
			List<TrackedGolemEvent> trackedEvents = eventManager.GetAllTrackedEvents();
			// Without an account, only participations appear, with no filter by host.
			for (int i = 0; i < trackedEvents.Count; i++)
            {
                TrackedGolemEvent trackedEvent = trackedEvents[i];
                if (trackedEvent.IsParticipating && !trackedEvent.Expired)
                {
                    participatingIn.Add(trackedEvent.TrackedEvent);
                }
			}
			
			if (participatingIn.Count > 0)
			{
				EventGroupSpacerWidget spacerWidget = groupSpacingWidgetPool.GetOrCreateComponent();
				spacerWidget.SetData(Localize.Strings.T("Particpating in Events"));
				AddWidgetToTable(spacerWidget);
				
				for (int i = 0; i < participatingIn.Count; i++)
				{
					ParticipatingEventWidget widget = participatingEventWidgetPool.GetOrCreateComponent();
					widget.SetData(participatingIn[i], new ParticipatingEventWidget.RefreshListDelegate(UpdateList), inGame);
					AddWidgetToTable(widget);
				}
			}
		}

		// Setting repositionNow triggers the onReposition handler set in Awake, and the scroll
		// view's start position is reset after the new layout.
		table.repositionNow = true;
		scrollView.UpdateScrollbars(true);
	}
	
	public static GolemEventsModule CreateMe()
	{
		// Gets the module for the prefab path through UIModule.GetModuleByType.
		return UIModule.GetModuleByType<GolemEventsModule>(prefabName);
	}

	void OnGUI()
	{
	}

	//---------------------------------------------------------------
	// Events
	//---------------------------------------------------------------
	private void EventClicked(GolemEvent gEvent)
	{
		// The branches test the lists filled by the last UpdateList, so an event that sits in no
		// list reaches the final error popup.
		if (participatingIn.Contains(gEvent))
		{
			// Nothing happens when no main menu module is found, and the event is then not set as
			// active.
			MainMenuModuleV7 mainMenu = (MainMenuModuleV7)LazySingletonBehavior<UIManager>.Instance.GetFirstChild<MainMenuModuleV7>();

			if (mainMenu != null)
			{
				LazySingletonBehavior<GolemEventManager>.Instance.SetEventAsActive(gEvent.ID, gEvent.ScenarioUnlockCode);
				mainMenu.ExternalOnHostPress();
			}
		}
		else if (upcomingHostedEvents.Contains(gEvent) || hostedEventsReadyToBeStarted.Contains(gEvent))
		{
			// This guards against hosting twice. An event that was listed as upcoming or ready but
			// is now tracked only gets an informational popup.
			if (LazySingletonBehavior<GolemEventManager>.Instance.IsEventBeingTracked(gEvent))
			{
				AddChild(Popup.CreateMe(Localize.Strings.T("Event Already Started"), Localize.Strings.T("This Event has already started"), null, null, Popup.PopupSize.Small));
			}
			else
			{
				LazySingletonBehavior<GolemEventManager>.Instance.HostEvent(gEvent);
			}
		}
		else if (startedHostingEvents.Contains(gEvent))
		{
			// A started hosted event opens a QR reader, and EndGameQRCodeScanDone receives the
			// scanned game result.
			QRCodeReaderModule reader = QRCodeReaderModule.CreateMe();
			AddChild(reader);

			string titleText = Localize.Strings.T("You will use your device to scan the GAME RESULT CODE to record participation and outcomes.");

			reader.Initialize(EndGameQRCodeScanDone, 1, titleText);
		}
		else
		{
			AddChild(Popup.CreateMe(Localize.Strings.T("Can't Start That Event"), Localize.Strings.T("This Event can't be started at this time"), null, null, Popup.PopupSize.Small));
		}
	}

	private void EndGameQRCodeScanDone(bool validMessage, string message)
	{
		// Scans reported as invalid are ignored with no feedback.
		if (validMessage)
		{
			GolemEventManager.EventEndGameResult insertResult = LazySingletonBehavior<GolemEventManager>.Instance.HandleEndGameQRData(message);

			if (!insertResult.Valid)
			{
				// The popup body is the message from the manager's result, shown as given.
				AddChild(Popup.CreateMe(Localize.Strings.T("Error Proccessing Data"), insertResult.Message, null, null, Popup.PopupSize.Small));
			}
			else
			{
				string titleText = Localize.Strings.T("SCANNED GAME RESULT");
				string subText = Localize.Strings.T("Scanned GAME RESULT for event {0}");
				subText = string.Format(subText, insertResult.MatchingEvent.Name);

				SimpleColorPopup scannedPopup = SimpleColorPopup.CreateMe(
				() => 
				{
					// confirm clicked
				},
				SimpleColorPopup.SCAN_SUCCESS_NOTIFCATION_COLOR,
				titleText,
				subText);
				
				// The success popup goes to this module's tree parent, not to this module.
				this.TreeParent.AddChild(scannedPopup);
			}
		}
	}

	private void ShareEventOnFacebook(GolemEvent gEvent)
	{
		// The event's CalendarLocation is shared as the page link.
		string fbLink = gEvent.CalendarLocation;
		GoToFacebookLink(fbLink);
	}
	
	private void ShareEventOnTwitterParticipating(GolemEvent gEvent)
	{
		// Each share text is localized with the event's fields as format arguments, then handed to
		// GoToTwitterLink.
		string shareText = Localize.Strings.T("I'm playing #GolemArcana in the \"{0}\" event at {1}. Come join me! - {2}", gEvent.Name, gEvent.Location, gEvent.CalendarLocation);
		GoToTwitterLink(shareText);
	}
	
	private void ShareEventOnTwitterHostingUpcoming(GolemEvent gEvent)
	{
		string shareText = Localize.Strings.T("My #GolemArcana event \"{0}\" at {1} is coming up! - {2}", gEvent.Name, gEvent.Location, gEvent.CalendarLocation);
		GoToTwitterLink(shareText);
	}
	
	private void ShareEventOnTwitterHostingNow(GolemEvent gEvent)
	{
		string shareText = Localize.Strings.T("\"{0}\" Come Play #GolemArcana at {1}! We're going till {2} - {3}", gEvent.Name, gEvent.Location, gEvent.EndTime.ToString(), gEvent.CalendarLocation);
		GoToTwitterLink(shareText);
	}
	
	private void ShareEventOnTwitterHostingFuture(GolemEvent gEvent)
	{
		string shareText = Localize.Strings.T("\"{0}\" I will be playing #GolemArcana at {1} on {2} - {3}", gEvent.Name, gEvent.Location, gEvent.StartTime.ToString(), gEvent.CalendarLocation);
		GoToTwitterLink(shareText);
	}

	private void GoToFacebookLink(string content)
	{
		// The content is URL-escaped so it can be a single query parameter of the Facebook share
		// address.
		string link = "https://www.facebook.com/sharer/sharer.php?u=" + WWW.EscapeURL(content);
		Application.OpenURL(link);
	}

	private void GoToTwitterLink(string content)
	{		
		// The status text is escaped the same way before it is opened in the platform browser or
		// handler.
		string link = "https://twitter.com/home?status=" + WWW.EscapeURL(content);
		Application.OpenURL(link);
	}

	private void StartLocalGameClicked(GolemEvent gEvent)
	{
	}
	
	private void ViewEventResultsClicked(GolemEvent gEvent)
	{
		// Shows the event's stored totals for unique players, completed games and emissary points
		// in a small popup.
		AddChild(Popup.CreateMe(
		Localize.Strings.T("{0} stats", gEvent.Name),
		Localize.Strings.T("Unique Players: {0}\nTotal Games Completed: {1}\nTotal Emissary Points Earned: {2}", gEvent.UniquePlayers, gEvent.GamesCompleted, gEvent.EmissaryPointsEarned),
		null, null, Popup.PopupSize.Small));
	}
	
	private void RegisterParticipantsClicked(GolemEvent gEvent)
	{
		// Copies the event's QR text to the system clipboard by selecting it all in a temporary
		// TextEditor and copying it.
		TextEditor te = new TextEditor();
        te.content = new GUIContent(gEvent.ToQRText());
        te.SelectAll();
        te.Copy();

		QRCodeGeneratorModule mod = QRCodeGeneratorModule.CreateMe();
		AddChild(mod);

		string titleText = Localize.Strings.T("EVENT CODE");
		string subText = Localize.Strings.T("Have the participant scan the following EVENT QR CODE using EVENTS from the Main Menu, then the JOIN EVENT option.");
		string label = Localize.Strings.T("Player Joining Event scans");

		// The generator displays the same QR text that was just copied.
		mod.Initialize(2, gEvent.ToQRText(), titleText, subText, label, true, false, null);
	}
	
	private void EndEventClicked(GolemEvent gEvent)
	{
		// The event is force-ended only on confirm. The list is not rebuilt here.
		AddChild(Popup.CreateMe(
		Localize.Strings.T("End Event"),
		Localize.Strings.T("Once you end the event you will no longer be able to add participants"),
		() => 
		{
			LazySingletonBehavior<GolemEventManager>.Instance.ForceEndEvent(gEvent);
		},
		() =>
		{
			//do nothing on cancel
		},
		Popup.PopupSize.Small));
	}

	public void ParticipateInEventClicked()
	{
		// The reader is stored so that every result popup can pool it through
		// ClearCurrentReaderModule when closed.
		currentReaderModule = QRCodeReaderModule.CreateMe();
		AddChild(currentReaderModule);

		string titleText = Localize.Strings.T("You will use your device to scan the EVENT CODE to join the hosted Event.");

		currentReaderModule.Initialize(ParticipateInEventScanningDone, 2, titleText);
	}

	/// <summary>
	/// The checks run in order: unreadable data, then an expired event, then an existing
	/// participation, then whether the scanner is the host.
	/// </summary>
	private void ParticipateInEventScanningDone(bool validMessage, string message)
	{
		if (validMessage)
		{
			SimpleColorPopup popup = null;
			
			GolemEvent createdEvent = GolemEvent.FromQRText(message);

			if (createdEvent == null)
			{
				popup = SimpleColorPopup.CreateMe(
				ClearCurrentReaderModule,
				SimpleColorPopup.RED_ERROR_COLOR,
				Localize.Strings.T("Error Processing Event Data"),
				Localize.Strings.T("Please try again"));
			}
			else if (LazySingletonBehavior<GolemEventManager>.Instance.IsEventExpired(createdEvent))
			{
				popup = SimpleColorPopup.CreateMe(
				ClearCurrentReaderModule,
				SimpleColorPopup.RED_ERROR_COLOR,
				Localize.Strings.T("This Event Has Ended."),
				Localize.Strings.T("Thank you for participating!"));
			}
			else if (LazySingletonBehavior<GolemEventManager>.Instance.IsParticipatingInEvent(createdEvent))
			{
				popup = SimpleColorPopup.CreateMe(
				ClearCurrentReaderModule,
				SimpleColorPopup.RED_ERROR_COLOR,
				Localize.Strings.T("Already Participating"),
				Localize.Strings.T("This event already exists in the list of participating events"));
			}
			else
			{
				Account account = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
				
				//Can't participate in your own event
				if (account == null || (account != null && account.ID != createdEvent.HostID))
				{
					string titleText = Localize.Strings.T("EVENT CODE SCANNED");
					string subText = string.Format(Localize.Strings.T("Now able to participate in event \"{0}\""), createdEvent.Name);

					popup = SimpleColorPopup.CreateMe(
					() => 
					{
						// The join, the list rebuild and the reader cleanup happen only when the
						// success popup is confirmed.
						LazySingletonBehavior<GolemEventManager>.Instance.ParticipateInEvent(createdEvent);
						UpdateList();
						ClearCurrentReaderModule();
					},
					SimpleColorPopup.SCAN_SUCCESS_NOTIFCATION_COLOR,
					titleText,
					subText);
				}
				else
				{
					popup = SimpleColorPopup.CreateMe(
					ClearCurrentReaderModule,
					SimpleColorPopup.RED_ERROR_COLOR,
					Localize.Strings.T("Can't Participate"),
					Localize.Strings.T("To start a game in an event you're hosting click the start local game button on your event."));
				}
			}
			
			// Exactly one of the popups above is assigned on a valid scan, so one popup is always
			// added.
			AddChild(popup);
		}
	}

	private void ClearCurrentReaderModule()
	{
		// Does nothing if no join scan has been opened since the last pooling.
		if (currentReaderModule != null)
		{
			currentReaderModule.Pool();
		}
	}

	public void BrowseForEventsClicked()
	{
		Application.OpenURL("http://www.tabletop-events.example/events/");
	}

	//---------------------------------------------------------------
	// UIModule methods
	//---------------------------------------------------------------
	public override void HandleMessage(UIMessage coreMessage)
	{
		// Only render update messages carry a depth. The panels follow it so the whole module
		// draws at its assigned depth.
		UIRenderUpdateMessage rum = coreMessage as UIRenderUpdateMessage;
		if (rum != null && panels != null)
		{
			for (int i = 0; i < panels.Length; i++)
			{
				panels[i].depth = rum.GetModuleDepth();
			}
		}
		
		// A memory warning calls ClearPooled on every pool, while OnDestroy calls Clear.
		if (coreMessage is MemoryWarningMessage)
		{
			if (activeHostEventWidgetPool != null)
			{
				activeHostEventWidgetPool.ClearPooled();
			}

			if (idleEventWidgetPool != null)
			{
				idleEventWidgetPool.ClearPooled();
			}
			
			if (participatingEventWidgetPool != null)
			{
				participatingEventWidgetPool.ClearPooled();
			}
			
			if (groupSpacingWidgetPool != null)
			{
				groupSpacingWidgetPool.ClearPooled();
			}
			
			if (eventsHeaderWidgetPool != null)
			{
				eventsHeaderWidgetPool.ClearPooled();
			}

			if (hostEventsHeaderWidgetPool != null)
			{
				hostEventsHeaderWidgetPool.ClearPooled();
			}
		}

		// The base handler still sees every message after the local handling.
		base.HandleMessage(coreMessage);
	}

	protected override void OnPooled()
	{
		// The reader reference is dropped and the rows are returned before the base pooling logic
		// runs.
		currentReaderModule = null;
		ClearListWidgets();
		base.OnPooled();
	}

	private void OnDestroy()
	{
		// Each pool is checked for null because this can run on an instance whose Awake never
		// created the pools.
		if (activeHostEventWidgetPool != null)
		{
			activeHostEventWidgetPool.Clear();
		}

		if (idleEventWidgetPool != null)
		{
			idleEventWidgetPool.Clear();
		}
		
		if (participatingEventWidgetPool != null)
		{
			participatingEventWidgetPool.Clear();
		}
		
		if (groupSpacingWidgetPool != null)
		{
			groupSpacingWidgetPool.Clear();
		}
		
		if (eventsHeaderWidgetPool != null)
		{
			eventsHeaderWidgetPool.Clear();
		}

		if (hostEventsHeaderWidgetPool != null)
		{
			hostEventsHeaderWidgetPool.Clear();
		}
	}

	private void ClearListWidgets()
	{
		// The null checks let this run before Awake has created the pools.
		if (activeHostEventWidgetPool != null)
		{
			activeHostEventWidgetPool.PoolAllActive();
		}

		if (idleEventWidgetPool != null)
		{
			idleEventWidgetPool.PoolAllActive();
		}
		
		if (participatingEventWidgetPool != null)
		{
			participatingEventWidgetPool.PoolAllActive();
		}
		
		if (groupSpacingWidgetPool != null)
		{
			groupSpacingWidgetPool.PoolAllActive();
		}
		
		if (eventsHeaderWidgetPool != null)
		{
			eventsHeaderWidgetPool.PoolAllActive();
		}

		if (hostEventsHeaderWidgetPool != null)
		{
			hostEventsHeaderWidgetPool.PoolAllActive();
		}
		
		activeListWidgets.Clear();
		// The table is asked to lay out again, so an emptied list does not keep its old row
		// positions.
		table.repositionNow = true;
	}

	public void CloseButtonClicked()
	{
		// Closing pools the module, and OnPooled then returns the rows and drops the reader
		// reference.
		Pool();
	}
}
