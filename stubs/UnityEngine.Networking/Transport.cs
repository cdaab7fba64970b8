// Stand-in for the Unity engine's networking layer (UNET): in-process transport, connections, simple server and client.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Runtime.CompilerServices;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    // No sockets: servers listen on a port table of this process; everything sent is delivered on the next frame.
    internal static class LocalTransport
    {
        internal static readonly Dictionary<int, NetworkServerSimple> ports = new Dictionary<int, NetworkServerSimple>();
        private static List<Action> queue = new List<Action>();

        [ModuleInitializer]
        internal static void Init()
        {
            EngineLoop.onFrameStart += Deliver;
            EngineLoop.onReset += Reset;
        }

        internal static void Enqueue(Action action)
        {
            queue.Add(action);
        }

        private static void Deliver()
        {
            var batch = queue;
            queue = new List<Action>();
            foreach (var action in batch)
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        private static void Reset()
        {
            ports.Clear();
            queue.Clear();
            NetworkServer.Reset();
            ClientScene.Reset();
            NetworkClient.Reset();
            NetworkManager.singleton = null;
            NetworkManager.networkSceneName = string.Empty;
        }
    }

    public class NetworkConnection
    {
        public int hostId = -1;
        public int connectionId = -1;
        public bool isReady;
        public string address;
        internal NetworkConnection peer;
        internal Dictionary<short, NetworkMessageDelegate> handlers;
        internal Action<NetworkConnection> onLost;
        private readonly List<PlayerController> playerControllerList = new List<PlayerController>();

        public bool isConnected { get { return hostId != -1; } }
        public List<PlayerController> playerControllers { get { return playerControllerList; } }

        public virtual bool Send(short msgType, MessageBase msg)
        {
            var target = peer;
            if (!isConnected || target == null)
                return false;
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            var data = writer.ToArray();
            LocalTransport.Enqueue(() =>
            {
                if (target.isConnected && !target.InvokeHandler(msgType, new NetworkReader(data), 0))
                    Debug.LogError("Unknown message ID " + msgType + " connId:" + target.connectionId);
            });
            return true;
        }

        // Messages go out at once in process; the delay a transport would batch them for does not apply.
        public void SetMaxDelay(float seconds)
        {
        }

        public bool InvokeHandler(short msgType, NetworkReader reader, int channelId)
        {
            NetworkMessageDelegate handler;
            if (handlers == null || !handlers.TryGetValue(msgType, out handler))
                return false;
            var msg = new NetworkMessage();
            msg.msgType = msgType;
            msg.conn = this;
            msg.reader = reader;
            msg.channelId = channelId;
            handler(msg);
            return true;
        }

        public bool InvokeHandlerNoData(short msgType)
        {
            return InvokeHandler(msgType, new NetworkReader(new byte[0]), 0);
        }

        public void Disconnect()
        {
            var target = peer;
            hostId = -1;
            peer = null;
            if (target != null)
                LocalTransport.Enqueue(target.Lost);
        }

        internal void Lost()
        {
            if (!isConnected)
                return;
            hostId = -1;
            peer = null;
            if (onLost != null)
                onLost(this);
        }

        internal void SetPlayerController(PlayerController player)
        {
            while (player.playerControllerId >= playerControllerList.Count)
                playerControllerList.Add(new PlayerController());
            playerControllerList[player.playerControllerId] = player;
        }
    }

    public class PlayerController
    {
        public short playerControllerId = -1;
        public GameObject gameObject;

        public PlayerController()
        {
        }

        internal PlayerController(GameObject go, short playerControllerId)
        {
            gameObject = go;
            this.playerControllerId = playerControllerId;
        }

        public bool IsValid { get { return playerControllerId != -1; } }
    }

    public class NetworkServerSimple
    {
        private readonly List<NetworkConnection> connectionList = new List<NetworkConnection>();
        private readonly Dictionary<short, NetworkMessageDelegate> messageHandlers = new Dictionary<short, NetworkMessageDelegate>();
        private int nextConnectionId = 1;

        public int listenPort { get; private set; }
        public int serverHostId { get; private set; } = -1;

        public ReadOnlyCollection<NetworkConnection> connections
        {
            get
            {
                // Reading this property drops disconnected entries, so the list never holds nulls;
                // UNET's list can keep null slots for closed connections.
                connectionList.RemoveAll(c => !c.isConnected);
                return connectionList.AsReadOnly();
            }
        }

        public bool Configure(ConnectionConfig config, int maxConnections)
        {
            // config and maxConnections are ignored and true is always returned; in UNET they set
            // up the host topology that the next Listen uses.
            return true;
        }

        public bool Listen(int serverListenPort)
        {
            NetworkServerSimple other;
            if (LocalTransport.ports.TryGetValue(serverListenPort, out other) && other != this)
            {
                Debug.LogError("Listen on port " + serverListenPort + " failed: the port is in use.");
                return false;
            }
            LocalTransport.ports[serverListenPort] = this;
            listenPort = serverListenPort;
            serverHostId = 0;
            return true;
        }

        public void Stop()
        {
            NetworkServerSimple other;
            if (serverHostId != -1 && LocalTransport.ports.TryGetValue(listenPort, out other) && other == this)
                LocalTransport.ports.Remove(listenPort);
            serverHostId = -1;
            DisconnectAllConnections();
        }

        public void DisconnectAllConnections()
        {
            foreach (var conn in connectionList.ToArray())
                conn.Disconnect();
            connectionList.Clear();
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            messageHandlers[msgType] = handler;
        }

        public virtual void OnConnected(NetworkConnection conn)
        {
            conn.InvokeHandlerNoData(MsgType.Connect);
        }

        public virtual void OnDisconnected(NetworkConnection conn)
        {
            conn.InvokeHandlerNoData(MsgType.Disconnect);
        }

        // Links a client's connection to a new one of this server; id 0 is the host's local client.
        internal NetworkConnection Accept(NetworkConnection client, bool local)
        {
            var conn = new NetworkConnection();
            conn.hostId = 0;
            conn.connectionId = local ? 0 : nextConnectionId++;
            conn.address = local ? "localClient" : "localhost";
            conn.handlers = messageHandlers;
            conn.onLost = OnDisconnected;
            conn.peer = client;
            client.peer = conn;
            connectionList.Add(conn);
            LocalTransport.Enqueue(() =>
            {
                if (conn.isConnected)
                    OnConnected(conn);
            });
            return conn;
        }
    }

    public class NetworkClient
    {
        private static readonly List<NetworkClient> clients = new List<NetworkClient>();
        private readonly Dictionary<short, NetworkMessageDelegate> messageHandlers = new Dictionary<short, NetworkMessageDelegate>();
        private NetworkConnection clientConnection;
        private bool connected;

        public static bool active { get; private set; }
        public string serverIp { get; private set; } = string.Empty;
        public int serverPort { get; private set; }
        public NetworkConnection connection { get { return clientConnection; } }
        public bool isConnected { get { return connected; } }

        public NetworkClient()
        {
            clients.Add(this);
            active = true;
        }

        public bool Configure(ConnectionConfig config, int maxConnections)
        {
            // As on the server side, the settings are ignored and true is always returned, where
            // UNET applies them to the connection it opens.
            return true;
        }

        public void Connect(string serverIp, int serverPort)
        {
            this.serverIp = serverIp;
            this.serverPort = serverPort;
            var conn = NewConnection(serverIp);
            NetworkServerSimple server;
            if (IsThisMachine(serverIp) && LocalTransport.ports.TryGetValue(serverPort, out server))
            {
                server.Accept(conn, false);
                LocalTransport.Enqueue(() =>
                {
                    if (!conn.isConnected)
                        return;
                    connected = true;
                    conn.InvokeHandlerNoData(MsgType.Connect);
                });
                return;
            }
            // Another machine, or nobody listens there: the attempt ends in an error (UNET's Timeout) and a disconnect.
            LocalTransport.Enqueue(() =>
            {
                if (!conn.isConnected)
                    return;
                var error = new ErrorMessage();
                error.errorCode = 6;
                var writer = new NetworkWriter();
                error.Serialize(writer);
                conn.InvokeHandler(MsgType.Error, new NetworkReader(writer.ToArray()), 0);
                conn.Lost();
            });
        }

        // No sockets: only this machine's addresses reach the servers of this process.
        private static bool IsThisMachine(string address)
        {
            return Array.Exists(new[] { "localhost", "127.0.0.1", Dns.GetHostName() }, name => string.Equals(name, address, StringComparison.OrdinalIgnoreCase));
        }

        internal void ConnectLocal()
        {
            var conn = NewConnection("localServer");
            connected = true;
            NetworkServer.AddLocalClient(conn);
            LocalTransport.Enqueue(() =>
            {
                if (conn.isConnected)
                    conn.InvokeHandlerNoData(MsgType.Connect);
            });
        }

        private NetworkConnection NewConnection(string address)
        {
            clientConnection = new NetworkConnection();
            clientConnection.hostId = 0;
            clientConnection.connectionId = 1;
            clientConnection.address = address;
            clientConnection.handlers = messageHandlers;
            clientConnection.onLost = conn =>
            {
                connected = false;
                ClientScene.HandleClientDisconnect(conn);
                conn.InvokeHandlerNoData(MsgType.Disconnect);
            };
            return clientConnection;
        }

        public void Disconnect()
        {
            connected = false;
            if (clientConnection == null)
                return;
            ClientScene.HandleClientDisconnect(clientConnection);
            clientConnection.Disconnect();
            clientConnection = null;
        }

        public void Shutdown()
        {
            Disconnect();
            clients.Remove(this);
            active = clients.Count > 0;
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            messageHandlers[msgType] = handler;
        }

        internal static void Reset()
        {
            clients.Clear();
            active = false;
        }
    }

    public enum QosType
    {
        Unreliable, UnreliableFragmented, UnreliableSequenced, Reliable, ReliableFragmented, ReliableSequenced,
        StateUpdate, ReliableStateUpdate, AllCostDelivery, UnreliableFragmentedSequenced, ReliableFragmentedSequenced
    }

    public class ChannelQOS
    {
        public ChannelQOS(QosType value)
        {
            QOS = value;
        }

        public QosType QOS { get; private set; }
    }

    public class ConnectionConfig
    {
        /// <summary>
        /// Only the channel list is kept; UNET's ConnectionConfig also has AddChannel and the
        /// packet size, timeout and other connection settings.
        /// </summary>
        private readonly List<ChannelQOS> channels = new List<ChannelQOS>();

        public List<ChannelQOS> Channels { get { return channels; } }
    }

    public class LogFilter
    {
        public enum FilterLevel
        {
            Developer = 0, Debug = 1, Info = 2, Warn = 3, Error = 4, Fatal = 5
        }
    }
}
