/*
 * Runs one NetworkServerSimple and one NetworkClient, with start and stop calls and one
 * ConnectionConfig that both sides share. The config is built on first use. Starting either side
 * registers its message handlers before it configures and then listens or connects. Those handlers
 * turn connect, disconnect and error messages into calls to the empty virtual hooks at the end,
 * which subclasses override. StartHost starts a client only once the server listens, and StopHost
 * tears down whichever side exists.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

namespace Ixvavo.MultiplayerRPG
{
    /// <summary>
    /// A network manager on its own NetworkServerSimple and NetworkClient, so several of them
    /// (login, chat, purchases) run beside the game's NetworkManager.
    /// </summary>
    public class NetworkManagerSimple : MonoBehaviour
    {
        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public int maxConnections = 4;
        public float maxDelay = 0.01f;
        public NetworkServerSimple server;
        public NetworkClient client;

        protected ConnectionConfig config;
        public ConnectionConfig connectionConfig
        {
            get
            {
                // Built on first access, so settings changed through this property before starting
                // reach both server.Configure and client.Configure.
                if (config == null)
                    config = new ConnectionConfig();
                return config;
            }
        }

        public bool isNetworkActive { get; protected set; }

        public bool StartServer()
        {
            server = new NetworkServerSimple();
            // Handlers are registered before Configure and Listen, so they are in place before any
            // connection can arrive.
            RegisterServerMessages();
            server.Configure(connectionConfig, maxConnections);
            if (!server.Listen(networkPort))
            {
                Debug.LogError("Cannot listen on port " + networkPort);
                // A failed listen drops the server, skips OnStartServer and leaves isNetworkActive
                // unchanged.
                server = null;
                return false;
            }
            isNetworkActive = true;
            OnStartServer();
            return true;
        }

        public void StartClient()
        {
            client = new NetworkClient();
            RegisterClientMessages(client);
            client.Configure(connectionConfig, maxConnections);
            client.Connect(networkAddress, networkPort);
            // Set as soon as Connect is called, before the Connect message reaches
            // OnClientConnectCallback.
            isNetworkActive = true;
            OnStartClient(client);
        }

        public void StartHost()
        {
            // If listening fails, no client is started.
            if (StartServer())
                StartClient();
        }

        public void StopHost()
        {
            // Each side is checked for null, so this also stops a server-only or client-only
            // start. OnStopServer runs after the server stops, and OnStopClient runs before the
            // client disconnects.
            if (server != null)
            {
                server.Stop();
                server = null;
                OnStopServer();
            }
            if (client != null)
            {
                OnStopClient();
                client.Disconnect();
                client.Shutdown();
                client = null;
            }
            isNetworkActive = false;
        }

        #region Register Messages
        /// <summary>
        /// Overrides that want the connect, disconnect and error hooks must still register these
        /// handlers, for example by calling base.
        /// </summary>
        protected virtual void RegisterServerMessages()
        {
            server.RegisterHandler(MsgType.Connect, OnServerConnectCallback);
            server.RegisterHandler(MsgType.Disconnect, OnServerDisconnectCallback);
            server.RegisterHandler(MsgType.Error, OnServerErrorCallback);
        }

        protected virtual void RegisterClientMessages(NetworkClient client)
        {
            client.RegisterHandler(MsgType.Connect, OnClientConnectCallback);
            client.RegisterHandler(MsgType.Disconnect, OnClientDisconnectCallback);
        }

        protected void OnServerConnectCallback(NetworkMessage netMsg)
        {
            // Every new connection, on both sides, gets the configured maxDelay before the hook
            // runs.
            netMsg.conn.SetMaxDelay(maxDelay);
            OnServerConnect(netMsg.conn);
        }

        protected void OnServerDisconnectCallback(NetworkMessage netMsg)
        {
            OnServerDisconnect(netMsg.conn);
        }

        protected void OnServerErrorCallback(NetworkMessage netMsg)
        {
            // Reads the ErrorMessage payload so the hook receives its error code.
            OnServerError(netMsg.conn, netMsg.ReadMessage<ErrorMessage>().errorCode);
        }

        protected void OnClientConnectCallback(NetworkMessage netMsg)
        {
            netMsg.conn.SetMaxDelay(maxDelay);
            OnClientConnect(netMsg.conn);
        }

        protected void OnClientDisconnectCallback(NetworkMessage netMsg)
        {
            OnClientDisconnect(netMsg.conn);
        }
        #endregion

        #region Callbacks
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient(NetworkClient client) { }
        public virtual void OnStopClient() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) { }
        public virtual void OnServerError(NetworkConnection conn, int errorCode) { }
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) { }
        #endregion
    }
}
