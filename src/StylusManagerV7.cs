/*
 * Lists stylus devices reported by the OID manager as pooled widgets in a scrollable grid, and
 * drives scanning, cancelling and closing from its buttons. CreateMe obtains the module and runs
 * Setup, which must come first: it parents the representation by mode, creates both widget pools,
 * subscribes to OID events and seeds the list from paired or reconnecting devices. Device events
 * add widgets through GetOrCreateListItem then AddWidgetToList, and remove them through
 * PoolStylusWidget; these keep listItems, grid layout and help-text visibility in step. The mode
 * picks the dark-themed pool and prefab for ArmyAssociation and Gameplay and the base ones
 * otherwise. When the module is pooled it unsubscribes, stops any scan or pending connection and
 * returns every widget to its pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using ZENVORIA.Logging;

/// <summary>
/// The StylusManagerV7 Manages connecting and disconnecting (and reconnecting on re-entry) to Styluses
/// It can be used as a button with close button enabled to open the manager, with persistence across the Game as well
/// or as a 'guided' Stylus Management with pre-defined OID associations during the Army Association process or Gameplay
/// </summary>
public class StylusManagerV7 : UIModule
{
	/// <summary>
	/// StylusManagment is the standalone manager parented to the module itself; the other two modes
	/// hang under the right-aligned container and use the dark theme.
	/// </summary>
	public enum Mode { StylusManagment = 0, ArmyAssociation, Gameplay }

	// reference to the UI's right alignment container
	[SerializeField] private Transform rightOffset;

	// The prefab used for a List Item 
	[SerializeField] private GameObject listItemPrefab;
    /// <summary>
    /// Dark-themed list item, used by the army-association pool for ArmyAssociation and Gameplay
    /// modes.
    /// </summary>
    [SerializeField] private GameObject listItemPrefabArmyAssoc;

	// ui references
	[SerializeField] private UILabel title;
	[SerializeField] private UILabel scanButtonLabel;
	[SerializeField] private UILabel helpText;
	[SerializeField] private UIPanel basePanel;
	[SerializeField] private UIPanel dragPanel;
	[SerializeField] private UIPanel scrollPanel;
	[SerializeField] private UIScrollView scrollView;
	[SerializeField] private UIGrid listGrid;

	// Depths
	private int basePanelDepth;
	private int dragPanelDepth;
	private int scrollPanelDepth;

	// The local collection of items
	private List<StylusWidgetV7> listItems = new List<StylusWidgetV7>();

    // references to the ornament visibility
	[SerializeField] private UIButton closeButton;

    /// <summary>
    /// Both pools are built on the first Setup only and reused when the module is set up again;
    /// OnDestroy clears them.
    /// </summary>
    private ComponentPool<StylusWidgetV7> pooledBaseItems;
    private ComponentPool<StylusWidgetV7> pooledArmyAssocItems;
    
    // reference to the OIDManager (masks the stylus creation specifics)
	private OIDManager oidManager;

    // Class Logger
    private static ILog log = Logger.GetLogger("StylusManager");
    public static string prefab = "UIPrefabs/StylusManagerV7";

    private Mode mode;

    /// <summary>
    /// Setup must run before the module is used, because the pools, oidManager and event
    /// subscriptions are all created there.
    /// </summary>
    public static StylusManagerV7 CreateMe(Mode mode, bool showClose)
    {
        StylusManagerV7 module = GetModuleByType<StylusManagerV7>(prefab);
        module.Setup(mode, showClose);
        return module;
    }

    private bool UseDarkTheme { get { return mode == Mode.ArmyAssociation || mode == Mode.Gameplay; } }

	#region Initialization
	/// <summary>
	/// Reading the depths here, before any render update, keeps them as base offsets; reading them
	/// later would pick up depths already shifted by the module depth.
	/// </summary>
	protected void Awake()
	{
		basePanelDepth = basePanel.depth;
		dragPanelDepth = dragPanel.depth;
		scrollPanelDepth = scrollPanel.depth;
	}

    /// <summary>
    /// Any mode other than ArmyAssociation or Gameplay gets the base pool; values outside the three
    /// declared ones are logged before falling back.
    /// </summary>
    private ComponentPool<StylusWidgetV7> pooledItems
    {
        get
        {
            if (UseDarkTheme)
            {
                return pooledArmyAssocItems;
            }

            if (mode != Mode.StylusManagment)
            {
                log.Warn("Unknown Mode encountered; Defaulting to StylusManagment");
            }
            return pooledBaseItems;
        }
    }

    /// <summary>
    /// Same mode rule as pooledItems, applied to the prefab.
    /// </summary>
    private GameObject ListItemPrefab
    {
        get
        {
            if (UseDarkTheme)
            {
                return listItemPrefabArmyAssoc;
            }

            if (mode != Mode.StylusManagment)
            {
                log.Warn("Unknown Mode encountered; Defaulting to StylusManagment");
            }
            return listItemPrefab;
        }
    }
    /// <summary>
    /// Empties both pools when the module object is destroyed.
    /// </summary>
    protected void OnDestroy()
    {
        pooledBaseItems.Clear();
        pooledArmyAssocItems.Clear();
    }

    private void Setup(Mode mode, bool showClose)
	{		
        this.mode = mode;

        // Non-standalone modes place the representation under the right-aligned container; the
        // standalone manager keeps it under this module.
        Transform root = representation.transform;

        if (mode != Mode.StylusManagment)
        {
            root.parent = rightOffset;
        }
        else
        {
            root.parent = gameObject.transform;
        }

        // Reset after reparenting so the representation sits at the new parent's origin at unit
        // scale.
        root.localPosition = Vector3.zero;
        root.localScale = Vector3.one;

        // Instantiate the object pool
        if (pooledBaseItems == null)
        {
            pooledBaseItems = new ComponentPool<StylusWidgetV7>(listItemPrefab);
        }

        if (pooledArmyAssocItems == null)
        {
            pooledArmyAssocItems = new ComponentPool<StylusWidgetV7>(listItemPrefabArmyAssoc);
        }

		title.text = Localize.Strings.T("STYLUS MANAGER");
		scanButtonLabel.text = Localize.Strings.T("DETECT STYLUS");

		// set up delegates
		isFullscreen = false;
		// Grid repositioning finishes in RepositionComplete and scroll drags end in DragComplete,
		// which together control when list items accept clicks.
		listGrid.onReposition = RepositionComplete;
		scrollView.onDragFinished = DragComplete;

		// May be null; Listen and the seeding block below both check for that.
		oidManager = SceneSingletonBehavior<OIDManager>.Instance;
		
		// listen to oid events
		Listen();

        closeButton.gameObject.SetActive(showClose);

		if (oidManager != null)
		{
		log.Debug(string.Format("Initializing, querying {0} connected devices for state", oidManager.ConnectedDeviceCount));

		// query our currently connected devices to get started
        oidManager.ForEachConnectedDevice(device =>
        {
            // Only Paired and Reconnecting devices become widgets when seeding; devices in any
            // other state are skipped until an event reports them.
            if (device.connectionState == ConnectedDevice.ConnectionState.Paired)
            {
                AddConnectedDevice(device);
            }
            else if (device.connectionState == ConnectedDevice.ConnectionState.Reconnecting)
            {
                AddReconnectingDevice(device);
            }
        });
		}

        // The help text shows only when seeding produced no widgets.
        helpText.gameObject.SetActive(listItems.Count == 0);
	}
	#endregion
	/// <summary>
	/// After the grid lays out, the scroll snaps back. Items accept clicks only when vertical
	/// momentum is exactly zero; DragComplete re-enables them once a drag ends. Widgets left
	/// inactive by GetOrCreateListItem are switched on here.
	/// </summary>
	protected void RepositionComplete()
	{
		scrollView.ResetPosition();

        bool canClick = scrollView.currentMomentum.y == 0;
        for (int i = 0 ; i < listItems.Count ; i++)
        {
            StylusWidgetV7 widget = listItems[i];
            widget.CanClick = canClick;
            if (!widget.gameObject.activeSelf)
            {
                widget.gameObject.SetActive(true);
            }
        }
	}

	protected void DragComplete()
	{
		for (int i = 0 ; i < listItems.Count ; i++)
		{
			listItems[i].CanClick = true;
		}
	}
	#region Listeners (OIDManager)
	/// <summary>
	/// Lost and Disconnected events both go to HandleOnDeviceLost, so either one removes the
	/// device's widget.
	/// </summary>
	protected void Listen()
	{
		if (oidManager == null)
		{
			log.Warn("Listen::OIDManager is not found");
			return;
		}
	
		oidManager.OnDeviceDiscovered += HandleOnDeviceDiscovered;
        oidManager.OnDeviceConnected += HandleOnDeviceConnected;
		oidManager.OnDeviceLost += HandleOnDeviceLost;
        oidManager.OnDeviceDisconnected += HandleOnDeviceLost;
        oidManager.OnDeviceAutoReconnecting += HandleOnDeviceAutoReconnecting;
	}

	/// <summary>
	/// Any running scan or pending connection is stopped before unsubscribing, so no operation
	/// started from this module outlives its listeners.
	/// </summary>
	protected void Unlisten()
	{
		if (oidManager == null)
		{
			return;
		}

		if (oidManager.Scanning)
		{
			oidManager.StopScanning();
		}

		if (oidManager.Connecting)
		{
			oidManager.CancelPendingConnection();
		}

		oidManager.OnDeviceDiscovered -= HandleOnDeviceDiscovered;
        oidManager.OnDeviceConnected -= HandleOnDeviceConnected;
		oidManager.OnDeviceLost -= HandleOnDeviceLost;
        oidManager.OnDeviceDisconnected -= HandleOnDeviceLost;
        oidManager.OnDeviceAutoReconnecting -= HandleOnDeviceAutoReconnecting;
	}

	/// <summary>
	/// Device names are the key: a second discovery of "A" while a widget for "A" exists only logs
	/// a warning and adds nothing.
	/// </summary>
	protected void HandleOnDeviceDiscovered(string device)
	{
		// look for an item to already be connected
		StylusWidgetV7 _widget = listItems.Find(x => x.DeviceName == device);

		if (_widget != null)
		{
			log.Warn(device + " has already been discovered");
		}
		else
		{
			StylusWidgetV7 widget = GetOrCreateListItem();
			widget.SetDiscovered(device);

			// place the item
			AddWidgetToList(widget);
		}
	}

	/// <summary>
	/// Only reacts to a name with no widget, by logging a warning.
	/// </summary>
	protected void HandleOnDeviceConnected(string device)
	{
        StylusWidgetV7 _widget = listItems.Find(x => x.DeviceName == device);
        if (_widget == null) {
            log.Warn("Untracked device reported CONNECTION");
			return;
        }
	}

	/// <summary>
	/// A lost or disconnected device's widget is reset and returned to the current mode's pool;
	/// unknown names are only logged.
	/// </summary>
	protected void HandleOnDeviceLost(string device)
	{
		// find the device and remove it
		StylusWidgetV7 widget = listItems.Find(x => x.DeviceName == device);
		if (widget == null)
		{
			log.Warn("Untracked device reported LOST");
			return;
		}

        PoolStylusWidget(widget);
	}

    /// <summary>
    /// A tracked device that is reconnecting switches the scan button to CANCEL, so the next
    /// ScanClicked takes the Connecting/Reconnecting branch and cancels it.
    /// </summary>
    protected void HandleOnDeviceAutoReconnecting(string device)
    {
        // look for an item to already be connected
        StylusWidgetV7 _widget = listItems.Find(x => x.DeviceName == device);

        if (_widget == null)
        {
            log.Warn("Untracked device reported CONNECTION");
            return;
        }

        scanButtonLabel.text = Localize.Strings.T("CANCEL");
    }

    /// <summary>
    /// Used while seeding and by the debug re-add; a widget is created only when no widget already
    /// matches device.name.
    /// </summary>
    protected void AddConnectedDevice(ConnectedDevice device)
    {
        if (device == null)
        {
            log.Warn("A NULL device was added as connected");
            return;
        }

        // look for an item to already be connected
		StylusWidgetV7 _widget = listItems.Find(x => x.DeviceName == device.name);

		if (_widget != null)
		{
			log.Warn(device + " has already been discovered");
		}
		else
		{
			StylusWidgetV7 widget = GetOrCreateListItem();
			widget.SetPreConnected(device);

			// place the item
			AddWidgetToList(widget);
		}
    }

    /// <summary>
    /// After adding the widget, the label is updated through HandleOnDeviceAutoReconnecting. A
    /// duplicate name returns early, so the label is left unchanged in that case.
    /// </summary>
    protected void AddReconnectingDevice(ConnectedDevice device)
    {
        if (device == null)
        {
            log.Warn("A NULL device was added as reconnecting");
            return;
        }

        // look for an item to already be connected
        StylusWidgetV7 _widget = listItems.Find(x => x.DeviceName == device.name);

        if (_widget != null)
        {
            log.Warn(device + " has already been discovered");
            return;
        }
        else
        {
            StylusWidgetV7 widget = GetOrCreateListItem();
            widget.SetReConnecting(device);

            // place the item
            AddWidgetToList(widget);
        }

        // UI Fixup
        HandleOnDeviceAutoReconnecting(device.name);
    }
	#endregion
	#region GridManagement (AddItem, PoolItem)
	/// <summary>
	/// The widget comes from the current mode's pool, starts inactive with its children on the UI
	/// layer, and records this module as its parent module.
	/// </summary>
	protected StylusWidgetV7 GetOrCreateListItem()
	{
		StylusWidgetV7 widget = pooledItems.GetOrCreateComponent();
        widget.gameObject.SetActive(false);
		Utilities.SetLayerInChildren(widget.transform, LayerHelper.UI);

		widget.ParentUIModule = this;

		return widget;	
	}

	/// <summary>
	/// Setting repositionNow makes the grid lay out again, which then calls RepositionComplete to
	/// refresh clickability. Adding any widget hides the help text.
	/// </summary>
	protected void AddWidgetToList(StylusWidgetV7 widget)
	{
		widget.transform.parent = listGrid.transform;
		widget.transform.localPosition = Vector3.zero;
		widget.transform.localScale = Vector3.one;
        widget.gameObject.SetActive(true);

		listItems.Add(widget);
		
		// reposition the grid
		listGrid.repositionNow = true;
        helpText.gameObject.SetActive(false);
	}

	/// <summary>
	/// Reset runs before the widget goes back to the pool chosen by the current mode. It is then
	/// dropped from listItems, the grid is relaid out, and the help text reappears when the list
	/// becomes empty.
	/// </summary>
	public void PoolStylusWidget(StylusWidgetV7 widget)
	{
        widget.Reset();
        pooledItems.PoolComponent(widget);		
		listItems.Remove(widget);
		
		// reposition the grid
		listGrid.repositionNow = true;

        helpText.gameObject.SetActive(listItems.Count == 0);
	}

    /// <summary>
    /// Walks backwards because PoolStylusWidget removes from listItems. For example, with [A
    /// connected, B, C], i=2 pools C, i=1 pools B, and A stays and is made clickable.
    /// </summary>
    private void FlushNonConnected()
    {
        for (int i = listItems.Count - 1; i >= 0 ; i--)
        {
            StylusWidgetV7 widget = listItems[i];
            if (widget.IsConnected)
            {
                widget.CanClick = true;
            }
            else
            {
                PoolStylusWidget(widget);
            }
        }
    }

	// Debugging/Testing only function
	public void DEBUG_Disconnect(StylusWidgetV7 widget)
	{
		// Removes the widget as if the device were lost, then re-adds a freshly constructed device
		// with the same name two seconds later.
		HandleOnDeviceLost(widget.DeviceName);
		StartCoroutine(WaitAndReAdd(widget.DeviceName));
	}

	private IEnumerator WaitAndReAdd(string deviceName)
	{
		yield return new WaitForSeconds(2);
		AddConnectedDevice(new ConnectedDevice(deviceName));
	}
	#endregion
	#region UIModule Functions
	/// <summary>
	/// Each panel depth is the module depth plus its stored offset; for example, module depth 100
	/// with offsets 2 and 3 gives 102 and 103. Every message is then passed on to the base handler.
	/// </summary>
	public override void HandleMessage(UIMessage coreMessage)
	{
		if (coreMessage is UIRenderUpdateMessage)
		{
			UIRenderUpdateMessage updateMessage = (UIRenderUpdateMessage)coreMessage;
			
			basePanel.depth = updateMessage.GetModuleDepth() + basePanelDepth;
			dragPanel.depth = updateMessage.GetModuleDepth() + dragPanelDepth;
			scrollPanel.depth = updateMessage.GetModuleDepth() + scrollPanelDepth;
		}

        if (coreMessage is MemoryWarningMessage)
        {
            pooledArmyAssocItems.ClearPooled();
            pooledBaseItems.ClearPooled();
        }

		base.HandleMessage (coreMessage);
	}

	/// <summary>
	/// Unsubscribing first stops device events from adding widgets while the list is emptied; the
	/// list is walked backwards because pooling removes items.
	/// </summary>
	protected override void OnPooled()
	{
		Unlisten();

        for (int i = listItems.Count - 1; i >= 0 ; i--)
        {
            PoolStylusWidget(listItems[i]);
        }

		base.OnPooled();
	}
	#endregion
	#region Events from Buttons
	/// <summary>
	/// Three-way toggle: if scanning, stop; if connecting or reconnecting, cancel; otherwise start
	/// a scan if allowed. Each branch first flushes unconnected widgets. When none applies, the
	/// label stays as it is, but help-text visibility is still refreshed.
	/// </summary>
	public void ScanClicked()
	{
		if (oidManager == null)
		{
			log.Warn("ScanClicked::OIDManager is not found");
			return;
		}

		if (oidManager.Scanning)
		{
			FlushNonConnected();
			oidManager.StopScanning();
			scanButtonLabel.text = Localize.Strings.T("DETECT STYLUS");
		}
        else if (oidManager.Connecting || oidManager.Reconnecting)
        {
            FlushNonConnected();
            oidManager.CancelPendingConnection();
            scanButtonLabel.text = Localize.Strings.T("DETECT STYLUS");
        }
		else if (oidManager.CanScan)
		{
			FlushNonConnected();
			oidManager.ScanForDevices();
			scanButtonLabel.text = Localize.Strings.T("CANCEL");
		}
        helpText.gameObject.SetActive(listItems.Count == 0);
	}

    public void OnStylusConnected()
    {
        FlushNonConnected();
    }

    /// <summary>
    /// When pairing ends, a scenario-lobby parent is finalized before unconnected widgets are
    /// flushed. The label reads CANCEL while pairing and DETECT STYLUS otherwise.
    /// </summary>
    public void OnStylusPairing(bool pairing)
	{
        if (!pairing)
        {
            if (TreeParent is ScenarioLobbyStylusModuleV7)
            {
                ScenarioLobbyStylusModuleV7 scenarioLobbyStylusModule = (ScenarioLobbyStylusModuleV7)TreeParent;
                scenarioLobbyStylusModule.OnFinalize();
            }
            FlushNonConnected();
        }
        scanButtonLabel.text = pairing ? Localize.Strings.T("CANCEL") : Localize.Strings.T("DETECT STYLUS");
	}

    /// <summary>
    /// Inside a scenario lobby, the whole parent module is pooled rather than this module alone.
    /// </summary>
    public void OnClose()
    {
        FlushNonConnected();
        if (oidManager != null)
        {
            oidManager.CancelPendingConnection();
        }

        if (TreeParent is ScenarioLobbyStylusModuleV7)
        {
            TreeParent.Pool();
        }
        else
        {
            Pool();
        }
    }

    /// <summary>
    /// Selections are forwarded only when the tree parent is a scenario lobby module; otherwise
    /// they are ignored.
    /// </summary>
    public void SelectForArmy(string stylusName)
    {
        ScenarioLobbyStylusModuleV7 module = TreeParent as ScenarioLobbyStylusModuleV7;

        if (module != null)
        {
            module.StylusSelected(stylusName);
        }
    }
	#endregion
}
