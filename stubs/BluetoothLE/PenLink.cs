// Stands in for the Bluetooth LE link to the stylus pens (a device, which can't be had here).
// The link comes up, and no pen is in range: a scan discovers nothing, a connection to a pen is
// answered as failed, and no pen ever sends a code or a button. The events are what a pen in
// range would raise.
using System;
using System.Collections.Generic;

namespace BluetoothLE
{
	public class PenLink
	{
		/// <summary>
		/// The pens in range, by name; none here.
		/// </summary>
		private readonly Dictionary<string, string> pinsByPen = new Dictionary<string, string>();

		public bool IsOpen { get; private set; }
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
			IsOpen = true;
			return IsOpen;
		}

		/// <summary>
		/// Starts listening for pens; each pen in range is reported once through PenDiscovered.
		/// </summary>
		public void StartScan()
		{
			if (!IsOpen)
			{
				return;
			}

			Scanning = true;
			foreach (string pen in pinsByPen.Keys)
			{
				if (PenDiscovered != null)
				{
					PenDiscovered(pen);
				}
			}
		}

		public void StopScan()
		{
			Scanning = false;
		}

		/// <summary>
		/// Connects to a pen in range, reporting PenConnected with its PIN, or ConnectFailed.
		/// </summary>
		public void Connect(string pen)
		{
			string pin;
			if (IsOpen && pen != null && pinsByPen.TryGetValue(pen, out pin))
			{
				if (PenConnected != null)
				{
					PenConnected(pen, pin);
				}
			}
			else if (ConnectFailed != null)
			{
				ConnectFailed(pen);
			}
		}

		/// <summary>
		/// Drops a connection that has not come up yet; a connected pen is disconnected.
		/// </summary>
		public void CancelConnect(string pen)
		{
			if (pen != null && pinsByPen.ContainsKey(pen) && PenDisconnected != null)
			{
				PenDisconnected(pen);
			}
		}

		/// <summary>
		/// Renames a pen in range; false when there is no such pen.
		/// </summary>
		public bool Rename(string pen, string newName)
		{
			string pin;
			if (pen == null || newName == null || !pinsByPen.TryGetValue(pen, out pin))
			{
				return false;
			}

			pinsByPen.Remove(pen);
			pinsByPen[newName] = pin;
			if (PenRenamed != null)
			{
				PenRenamed(pen, newName);
			}
			return true;
		}

		/// <summary>
		/// Sets a pen's PIN; false when there is no such pen.
		/// </summary>
		public bool SetPin(string pen, string pin)
		{
			if (pen == null || pin == null || !pinsByPen.ContainsKey(pen))
			{
				return false;
			}

			pinsByPen[pen] = pin;
			if (PinChanged != null)
			{
				PinChanged(pen, pin);
			}
			return true;
		}
	}
}
