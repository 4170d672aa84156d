using UnityEngine;
using ZENVORIA.Logging;

/// <summary>
/// One stylus in the stylus manager's list. A discovered stylus connects when tapped; a connected
/// one is picked for an army when tapped (in the lobby) and can be edited; a reconnecting one waits.
/// The widget follows its own stylus's connection through the OIDManager.
/// </summary>
public class StylusWidgetV7 : UIModuleWidget
{
	private enum State { None, Discovered, Connecting, Connected, Reconnecting }

	[SerializeField] private UILabel nameLabel;
	[SerializeField] private UILabel statusLabel;
	[SerializeField] private GameObject connectedIcon;
	[SerializeField] private GameObject editButton;

	private static ILog log = Logger.GetLogger("StylusWidget");

	private State state = State.None;
	private string deviceName;
	private ConnectedDevice device;
	private OIDManager oidManager;
	private bool canClick = true;

	public string DeviceName { get { return deviceName; } }
	public bool IsConnected { get { return state == State.Connected; } }

	/// <summary>
	/// Taps are ignored while false, e.g. while the list is still moving.
	/// </summary>
	public bool CanClick
	{
		get { return canClick; }
		set { canClick = value; }
	}

	private StylusManagerV7 Manager { get { return ParentUIModule as StylusManagerV7; } }

	/// <summary>
	/// A stylus found by a scan, not connected yet.
	/// </summary>
	public void SetDiscovered(string device)
	{
		deviceName = device;
		this.device = null;
		SetState(State.Discovered);
		Listen();
	}

	/// <summary>
	/// A stylus that was already connected when the list was opened.
	/// </summary>
	public void SetPreConnected(ConnectedDevice device)
	{
		deviceName = device.name;
		this.device = device;
		SetState(State.Connected);
		Listen();
	}

	/// <summary>
	/// A connected stylus that dropped out and is being reconnected.
	/// </summary>
	public void SetReConnecting(ConnectedDevice device)
	{
		deviceName = device.name;
		this.device = device;
		SetState(State.Reconnecting);
		Listen();
	}

	/// <summary>
	/// Blanks the widget before it goes back to the pool.
	/// </summary>
	public void Reset()
	{
		Unlisten();
		deviceName = null;
		device = null;
		canClick = true;
		SetState(State.None);
	}

	private void SetState(State newState)
	{
		state = newState;
		nameLabel.text = deviceName ?? string.Empty;
		connectedIcon.SetActive(state == State.Connected);
		editButton.SetActive(state == State.Connected);
		switch (state)
		{
			case State.Discovered:
				statusLabel.text = Localize.Strings.T("TAP TO CONNECT");
				break;
			case State.Connecting:
				statusLabel.text = Localize.Strings.T("CONNECTING");
				break;
			case State.Connected:
				statusLabel.text = Localize.Strings.T("CONNECTED");
				break;
			case State.Reconnecting:
				statusLabel.text = Localize.Strings.T("RECONNECTING");
				break;
			default:
				statusLabel.text = string.Empty;
				break;
		}
	}

	private void Listen()
	{
		if (oidManager != null)
		{
			return;
		}
		oidManager = SceneSingletonBehavior<OIDManager>.Instance;
		if (oidManager == null)
		{
			log.Warn("Listen::OIDManager is not found");
			return;
		}
		oidManager.OnDeviceConnected += HandleOnDeviceConnected;
	}

	private void Unlisten()
	{
		if (oidManager == null)
		{
			return;
		}
		oidManager.OnDeviceConnected -= HandleOnDeviceConnected;
		oidManager = null;
	}

	/// <summary>
	/// Our stylus finished connecting (or reconnecting): the manager hears that pairing is over.
	/// </summary>
	private void HandleOnDeviceConnected(string connectedDevice)
	{
		if (connectedDevice != deviceName)
		{
			return;
		}
		bool wasPairing = state == State.Connecting;
		oidManager.ForEachConnectedDevice(d =>
		{
			if (d.name == deviceName)
			{
				device = d;
			}
		});
		SetState(State.Connected);

		StylusManagerV7 manager = Manager;
		if (manager != null)
		{
			if (wasPairing)
			{
				manager.OnStylusPairing(false);
			}
			manager.OnStylusConnected();
		}
	}

	/// <summary>
	/// A tap connects a discovered stylus, and picks a connected one (for the army being set up in
	/// the lobby).
	/// </summary>
	void OnClick()
	{
		if (!canClick || oidManager == null)
		{
			return;
		}
		StylusManagerV7 manager = Manager;
		switch (state)
		{
			case State.Discovered:
				SetState(State.Connecting);
				if (manager != null)
				{
					manager.OnStylusPairing(true);
				}
				oidManager.ConnectToDevice(deviceName);
				break;
			case State.Connected:
				if (manager != null)
				{
					manager.SelectForArmy(deviceName);
				}
				break;
			default:
				SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
				break;
		}
	}

	/// <summary>
	/// The edit button opens the name and PIN editor for a connected stylus.
	/// </summary>
	public void OnEditClicked()
	{
		if (state != State.Connected || device == null || ParentUIModule == null)
		{
			return;
		}
		ParentUIModule.AddChild(StylusEditModuleV7.CreateMe(device));
	}
}
