// Stands in for the Bluetooth LE link to the stylus pens (a device, which can't be had here).
// The link comes up, and no pen is in range: a scan discovers nothing, a connection to a pen is
// answered as failed, and no pen ever sends a code or a button. The events are what a pen in
// range would raise.
using System;

namespace BluetoothLE
{
	public class PenLink
	{
		public bool Scanning { get; private set; }

		public event Action<string> PenDiscovered;
		public event Action<string, string> PenConnected;
		public event Action<string> ConnectFailed;
		public event Action<string> PenDisconnected;
		public event Action<string> PenLost;
		public event Action<string, int> CodeRead;
		public event Action<string, int> ButtonDown;
		public event Action<string, int> ButtonUp;
		public event Action<string, string> PenRenamed;
		public event Action<string, string> PinChanged;

		/// <summary>
		/// Brings the link up; true when the radio is there to use.
		/// </summary>
		public bool Open()
		{
			return true;
		}

		/// <summary>
		/// Starts listening for pens; no pen is in range, so none is discovered.
		/// </summary>
		public void StartScan()
		{
			Scanning = true;
		}

		public void StopScan()
		{
			Scanning = false;
		}

		/// <summary>
		/// No pen is in range, so every connection is answered through ConnectFailed.
		/// </summary>
		public void Connect(string pen)
		{
			if (ConnectFailed != null)
			{
				ConnectFailed(pen);
			}
		}

		/// <summary>
		/// Drops a connection that has not come up yet; none ever does, so there is nothing to drop.
		/// </summary>
		public void CancelConnect(string pen)
		{
		}

		/// <summary>
		/// Renames a pen in range; false, as there is no such pen.
		/// </summary>
		public bool Rename(string pen, string newName)
		{
			return false;
		}

		/// <summary>
		/// Sets a pen's PIN; false, as there is no such pen.
		/// </summary>
		public bool SetPin(string pen, string pin)
		{
			return false;
		}
	}
}
