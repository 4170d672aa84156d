using System;
using System.Collections.Generic;
using BluetoothLE;
using UnityEngine;
using ZENVORIA.Logging;

/// <summary>
/// The connected pens: finds them over the Bluetooth LE link, connects, renames and re-pins them,
/// and passes on what they read and which buttons they press. The fake pen's codes and buttons
/// come in through ForceOIDCode and DoOnButtonClicked and go out the same way.
/// </summary>
public class OIDManager : SceneSingletonBehavior<OIDManager>
{
	/// <summary>
	/// The stylus name an army gets when it plays without one.
	/// </summary>
	public const string UNAVAILABLE_STYLUS_NAME = "NO STYLUS";

	private static ILog log = ZENVORIA.Logging.Logger.GetLogger("OIDManager");

	public event OIDCodeRead OnOIDCodeRead;
	public event ButtonEvent OnButtonDown;
	public event ButtonEvent OnButtonUp;
	public event ButtonEvent OnButtonClicked;

	public event Action<string> OnDeviceDiscovered;
	public event Action<string> OnDeviceConnected;
	public event Action<string> OnDevicePaired;
	public event Action<string> OnDeviceLost;
	public event Action<string> OnDeviceDisconnected;
	public event Action<string> OnDeviceAutoReconnecting;

	/// <summary>
	/// (old name, new name) and (device, new PIN), once the pen confirms the change.
	/// </summary>
	public event Action<string, string> OnNameChanged;
	public event Action<string, string> OnPinChanged;

	private PenLink link;
	private List<ConnectedDevice> devices = new List<ConnectedDevice>();
	private Dictionary<string, int> heldButtons = new Dictionary<string, int>();

	/// <summary>
	/// The device a connection was asked for and has not come up yet, or null.
	/// </summary>
	private string pendingConnection;

	public bool Initialized { get; private set; }
	public bool BluetoothOK { get; private set; }

	public bool Scanning { get { return link != null && link.Scanning; } }
	public bool Connecting { get { return pendingConnection != null; } }
	public bool Reconnecting { get { return devices.Exists(d => d.connectionState == ConnectedDevice.ConnectionState.Reconnecting); } }
	public bool CanScan { get { return BluetoothOK && !Scanning && !Connecting && !Reconnecting; } }

	/// <summary>
	/// Paired pens only; a pen that is reconnecting does not count.
	/// </summary>
	public int ConnectedDeviceCount
	{
		get { return devices.FindAll(d => d.connectionState == ConnectedDevice.ConnectionState.Paired).Count; }
	}

	public override void Awake()
	{
		base.Awake();
		// A scene loaded again brings a second manager, which removes itself; the first keeps the
		// link and its pens.
		if (_instance != this)
		{
			return;
		}
		DontDestroyOnLoad(gameObject);

		link = new PenLink();
		link.PenDiscovered += HandlePenDiscovered;
		link.PenConnected += HandlePenConnected;
		link.ConnectFailed += HandleConnectFailed;
		link.PenDisconnected += HandlePenDisconnected;
		link.PenLost += HandlePenLost;
		link.CodeRead += HandleCodeRead;
		link.ButtonDown += HandleButtonDown;
		link.ButtonUp += HandleButtonUp;
		link.PenRenamed += HandlePenRenamed;
		link.PinChanged += HandlePinChanged;

		BluetoothOK = link.Open();
		Initialized = true;
		log.Info("Bluetooth LE " + (BluetoothOK ? "ready" : "not available"));
	}

	#region fake pen
	/// <summary>
	/// Delivers a code as if the named pen had read it.
	/// </summary>
	public static void ForceOIDCode(string device, int code)
	{
		Instance.HandleCodeRead(device, code);
	}

	/// <summary>
	/// Delivers a button click as if the named pen had pressed and released it.
	/// </summary>
	public static void DoOnButtonClicked(string device, int button)
	{
		OIDManager manager = Instance;
		if (manager.OnButtonClicked != null)
		{
			manager.OnButtonClicked(device, button);
		}
	}
	#endregion

	#region devices
	public void ForEachConnectedDevice(Action<ConnectedDevice> action)
	{
		foreach (ConnectedDevice device in devices.ToArray())
		{
			action(device);
		}
	}

	/// <summary>
	/// The button the pen holds down, or -1.
	/// </summary>
	public int GetButtonHeld(string device)
	{
		int button;
		return device != null && heldButtons.TryGetValue(device, out button) ? button : -1;
	}

	public void ScanForDevices()
	{
		if (!CanScan)
		{
			log.Warn("Can't scan now");
			return;
		}
		link.StartScan();
	}

	public void StopScanning()
	{
		link.StopScan();
	}

	/// <summary>
	/// Connects to a discovered pen; the scan stops first, as a connection is made one at a time.
	/// </summary>
	public void ConnectToDevice(string device)
	{
		if (Scanning)
		{
			link.StopScan();
		}
		pendingConnection = device;
		link.Connect(device);
	}

	/// <summary>
	/// Drops the connection being made and gives up on pens that are reconnecting.
	/// </summary>
	public void CancelPendingConnection()
	{
		if (pendingConnection != null)
		{
			string device = pendingConnection;
			pendingConnection = null;
			link.CancelConnect(device);
		}

		foreach (ConnectedDevice device in devices.ToArray())
		{
			if (device.connectionState == ConnectedDevice.ConnectionState.Reconnecting)
			{
				devices.Remove(device);
				link.CancelConnect(device.name);
				Raise(OnDeviceLost, device.name);
			}
		}
	}

	/// <summary>
	/// A pen takes a new name or PIN only on its next connection, so it is asked to reconnect.
	/// </summary>
	public void ReconnectToDevice(string device)
	{
		ConnectedDevice connected = Find(device);
		if (connected == null)
		{
			log.Warn("Can't reconnect unknown device " + device);
			return;
		}
		connected.connectionState = ConnectedDevice.ConnectionState.Reconnecting;
		Raise(OnDeviceAutoReconnecting, device);
		link.Connect(device);
	}

	public void ChangeName(string device, string newName)
	{
		if (!link.Rename(device, newName))
		{
			log.Warn("Unable to rename " + device);
		}
	}

	public void ChangePIN(string device, string newPin)
	{
		if (!link.SetPin(device, newPin))
		{
			log.Warn("Unable to change the PIN of " + device);
		}
	}

	private ConnectedDevice Find(string device)
	{
		return devices.Find(d => d.name == device);
	}
	#endregion

	#region link events
	private void HandlePenDiscovered(string device)
	{
		Raise(OnDeviceDiscovered, device);
	}

	private void HandlePenConnected(string device, string pin)
	{
		if (pendingConnection == device)
		{
			pendingConnection = null;
		}

		ConnectedDevice connected = Find(device);
		if (connected == null)
		{
			connected = new ConnectedDevice(device);
			devices.Add(connected);
		}
		connected.pin = pin;
		connected.connectionState = ConnectedDevice.ConnectionState.Paired;

		Raise(OnDeviceConnected, device);
		Raise(OnDevicePaired, device);
	}

	private void HandleConnectFailed(string device)
	{
		if (pendingConnection == device)
		{
			pendingConnection = null;
		}

		ConnectedDevice connected = Find(device);
		if (connected != null)
		{
			devices.Remove(connected);
		}
		log.Warn("Unable to connect to " + device);
		Raise(OnDeviceLost, device);
	}

	private void HandlePenDisconnected(string device)
	{
		heldButtons.Remove(device);
		ConnectedDevice connected = Find(device);
		if (connected != null)
		{
			devices.Remove(connected);
		}
		Raise(OnDeviceDisconnected, device);
	}

	/// <summary>
	/// A connected pen that goes out of range is reconnected by itself; a pen only discovered is
	/// gone.
	/// </summary>
	private void HandlePenLost(string device)
	{
		heldButtons.Remove(device);
		ConnectedDevice connected = Find(device);
		if (connected != null)
		{
			connected.connectionState = ConnectedDevice.ConnectionState.Reconnecting;
			Raise(OnDeviceAutoReconnecting, device);
			link.Connect(device);
		}
		else
		{
			Raise(OnDeviceLost, device);
		}
	}

	private void HandleCodeRead(string device, int code)
	{
		log.Debug(device + " read " + code);
		if (OnOIDCodeRead != null)
		{
			OnOIDCodeRead(device, code);
		}
	}

	private void HandleButtonDown(string device, int button)
	{
		heldButtons[device] = button;
		if (OnButtonDown != null)
		{
			OnButtonDown(device, button);
		}
	}

	/// <summary>
	/// A release after a press of the same button is a click.
	/// </summary>
	private void HandleButtonUp(string device, int button)
	{
		bool clicked = GetButtonHeld(device) == button;
		heldButtons.Remove(device);
		if (OnButtonUp != null)
		{
			OnButtonUp(device, button);
		}
		if (clicked && OnButtonClicked != null)
		{
			OnButtonClicked(device, button);
		}
	}

	private void HandlePenRenamed(string oldName, string newName)
	{
		ConnectedDevice connected = Find(oldName);
		if (connected != null)
		{
			connected.name = newName;
		}
		if (OnNameChanged != null)
		{
			OnNameChanged(oldName, newName);
		}
	}

	private void HandlePinChanged(string device, string pin)
	{
		ConnectedDevice connected = Find(device);
		if (connected != null)
		{
			connected.pin = pin;
		}
		if (OnPinChanged != null)
		{
			OnPinChanged(device, pin);
		}
	}

	private static void Raise(Action<string> deviceEvent, string device)
	{
		if (deviceEvent != null)
		{
			deviceEvent(device);
		}
	}
	#endregion
}
