// Stand-in for the game engine: the legacy networking (Network, NetworkView, RPCs, the master
// server) on one machine with no peers. Initializing a server makes this machine the server; an
// RPC runs the [RPC] method here for every mode that reaches this machine; connecting to another
// host fails through OnFailedToConnect; there is no master server to reach.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;

namespace UnityEngine
{
	public enum RPCMode
	{
		Server = 0,
		Others = 1,
		OthersBuffered = 5,
		All = 2,
		AllBuffered = 6
	}

	public enum NetworkPeerType
	{
		Disconnected = 0,
		Server = 1,
		Client = 2,
		Connecting = 3
	}

	public enum NetworkConnectionError
	{
		InternalDirectConnectFailed = -5,
		EmptyConnectTarget = -4,
		IncorrectParameters = -3,
		CreateSocketOrThreadFailure = -2,
		AlreadyConnectedToAnotherServer = -1,
		NoError = 0,
		ConnectionFailed = 15,
		AlreadyConnectedToServer = 16,
		TooManyConnectedPlayers = 18,
		RSAPublicKeyMismatch = 21,
		ConnectionBanned = 22,
		InvalidPassword = 23,
		NATTargetNotConnected = 69,
		NATTargetConnectionLost = 71,
		NATPunchthroughFailed = 73
	}

	public enum NetworkDisconnection
	{
		LostConnection = 20,
		Disconnected = 19
	}

	public enum MasterServerEvent
	{
		RegistrationFailedGameName = 0,
		RegistrationFailedGameType = 1,
		RegistrationFailedNoServer = 2,
		RegistrationSucceeded = 3,
		HostListReceived = 4
	}

	public struct NetworkPlayer
	{
		internal string id;
		internal int portNumber;
		internal int index;

		public string guid { get { return id ?? ""; } }
		public int port { get { return portNumber; } }

		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.guid == b.guid; }
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.guid != b.guid; }
		public override bool Equals(object other) { return other is NetworkPlayer && this == (NetworkPlayer)other; }
		public override int GetHashCode() { return guid.GetHashCode(); }
		public override string ToString() { return index.ToString(); }
	}

	public struct NetworkViewID
	{
		internal int id;

		public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.id == b.id; }
		public static bool operator !=(NetworkViewID a, NetworkViewID b) { return a.id != b.id; }
		public override bool Equals(object other) { return other is NetworkViewID && this == (NetworkViewID)other; }
		public override int GetHashCode() { return id; }
		public override string ToString() { return "ViewID " + id; }
	}

	public struct NetworkMessageInfo
	{
	}

	public sealed class HostData
	{
		public bool useNat;
		public string gameType = "";
		public string gameName = "";
		public int connectedPlayers;
		public int playerLimit;
		public int port;
		public string comment = "";
		public string guid = "";
	}

	public static class Network
	{
		static readonly NetworkPlayer self = new NetworkPlayer { id = Guid.NewGuid().ToString("N").Substring(0, 20), index = 0 };
		static NetworkPeerType peer = NetworkPeerType.Disconnected;
		static int serverPort;
		static int lastViewID;

		public static NetworkPlayer player
		{
			get
			{
				NetworkPlayer p = self;
				p.portNumber = serverPort;
				return p;
			}
		}

		public static bool isServer { get { return peer == NetworkPeerType.Server; } }
		public static bool isClient { get { return peer == NetworkPeerType.Client; } }
		public static NetworkPeerType peerType { get { return peer; } }

		// no peers are ever connected
		public static NetworkPlayer[] connections { get { return new NetworkPlayer[0]; } }

		// Makes this machine the server; OnServerInitialized follows on the next frame.
		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			if (peer != NetworkPeerType.Disconnected)
				return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			// The connections and useNat arguments are ignored and no socket is opened, unlike
			// Unity, which listens on listenPort for clients; the port is only reported back
			// through Network.player.port.
			peer = NetworkPeerType.Server;
			serverPort = listenPort;
			EngineLoop.Post(() => Messages.Broadcast("OnServerInitialized", null, false));
			return NetworkConnectionError.NoError;
		}

		static NetworkConnectionError FailConnect()
		{
			if (peer != NetworkPeerType.Disconnected)
				return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			peer = NetworkPeerType.Connecting;
			EngineLoop.Post(() =>
			{
				peer = NetworkPeerType.Disconnected;
				Messages.Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed, true);
			});
			return NetworkConnectionError.NoError;
		}

		// There is no other host to reach: the attempt fails through OnFailedToConnect.
		public static NetworkConnectionError Connect(HostData hostData) { return FailConnect(); }

		public static void Disconnect()
		{
			if (peer == NetworkPeerType.Disconnected)
				return;
			peer = NetworkPeerType.Disconnected;
			serverPort = 0;
			EngineLoop.Post(() => Messages.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected, true));
		}

		// No RPC is buffered for other peers, so there is nothing to remove.
		public static void RemoveRPCs(NetworkPlayer playerToRemove) { }

		public static NetworkViewID AllocateViewID()
		{
			return new NetworkViewID { id = ++lastViewID };
		}

		// Whether this machine has an address outside the private ranges.
		public static bool HavePublicAddress()
		{
			try
			{
				foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
				{
					if (nic.OperationalStatus != OperationalStatus.Up)
						continue;
					foreach (UnicastIPAddressInformation a in nic.GetIPProperties().UnicastAddresses)
					{
						if (a.Address.AddressFamily != AddressFamily.InterNetwork || IPAddress.IsLoopback(a.Address))
							continue;
						byte[] b = a.Address.GetAddressBytes();
						bool priv = b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] < 32) || (b[0] == 192 && b[1] == 168) || (b[0] == 169 && b[1] == 254) || (b[0] == 100 && b[1] >= 64 && b[1] < 128);
						if (!priv)
							return true;
					}
				}
			}
			catch (NetworkInformationException)
			{
			}
			return false;
		}
	}

	public class NetworkView : Behaviour
	{
		static int lastID;

		public NetworkViewID viewID { get; set; } = new NetworkViewID { id = ++lastID };

		static bool Reaches(RPCMode mode)
		{
			switch (mode)
			{
				case RPCMode.All:
				// AllBuffered runs here at once just like All, but nothing is kept for peers that
				// connect later, unlike Unity, which buffers the call for them.
				case RPCMode.AllBuffered:
					return true;
				case RPCMode.Server:
					return Network.isServer;
				default:
					return false;
			}
		}

		public void RPC(string name, RPCMode mode, params object[] args)
		{
			if (Reaches(mode))
				Call(name, args);
		}

		// Runs the [RPC] method of that name on every script of this object.
		void Call(string name, object[] args)
		{
			args = args ?? new object[0];
			bool found = false;
			foreach (Component c in gameObject.ComponentList())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed)
					continue;
				foreach (MethodInfo m in Messages.Find(mb.GetType(), name))
				{
					if (!m.IsDefined(typeof(RPC), true))
						continue;
					ParameterInfo[] ps = m.GetParameters();
					object[] callArgs = args;
					if (ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(NetworkMessageInfo))
					{
						callArgs = new object[ps.Length];
						Array.Copy(args, callArgs, args.Length);
						// This NetworkMessageInfo is empty, with no sender, timestamp or network
						// view, unlike Unity's, which carries them.
						callArgs[args.Length] = new NetworkMessageInfo();
					}
					else if (ps.Length != args.Length)
						continue;
					found = true;
					Messages.Invoke(mb, m, callArgs);
					break;
				}
			}
			if (!found)
				Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to'" + gameObject.name + "'");
		}
	}

	// The master server that lists games: there is none to reach on this machine.
	public static class MasterServer
	{
		static void Unreachable()
		{
			EngineLoop.Post(() => Messages.Broadcast("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed, true));
		}

		public static void RegisterHost(string gameTypeName, string gameName, string comment)
		{
			// The game type, name and comment are ignored and no host is ever registered, unlike
			// Unity, which sends them to the master server.
			Unreachable();
		}

		public static void UnregisterHost()
		{
		}

		public static void RequestHostList(string gameTypeName)
		{
			Unreachable();
		}

		public static void ClearHostList()
		{
		}

		// no host is listed
		public static HostData[] PollHostList()
		{
			return new HostData[0];
		}
	}
}
