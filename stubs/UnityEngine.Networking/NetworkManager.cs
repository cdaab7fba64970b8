// Stand-in for the Unity engine's networking layer (UNET): the NetworkManager component and its virtual callbacks.
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public static string networkSceneName = string.Empty;

        private ConnectionConfig config;

        public bool dontDestroyOnLoad = true;
        public bool autoCreatePlayer = true;
        public GameObject playerPrefab;
        public NetworkClient client;
        public bool isNetworkActive;

        public string networkAddress { get; set; } = "localhost";
        public int networkPort { get; set; } = 7777;
        public string onlineScene { get; set; } = string.Empty;
        public string offlineScene { get; set; } = string.Empty;

        public ConnectionConfig connectionConfig
        {
            get
            {
                if (config == null)
                    config = new ConnectionConfig();
                return config;
            }
        }

        private void Awake()
        {
            InitializeSingleton();
        }

        private void InitializeSingleton()
        {
            if (singleton == this)
                return;
            if (dontDestroyOnLoad)
            {
                if (singleton != null)
                {
                    Destroy(gameObject);
                    return;
                }
                DontDestroyOnLoad(gameObject);
            }
            singleton = this;
        }

        public bool StartServer()
        {
            InitializeSingleton();
            OnStartServer();
            if (!NetworkServer.Listen(networkPort))
            {
                Debug.LogError("StartServer listen failed.");
                return false;
            }
            NetworkServer.RegisterHandler(MsgType.Connect, msg => OnServerConnect(msg.conn));
            NetworkServer.RegisterHandler(MsgType.Disconnect, msg => OnServerDisconnect(msg.conn));
            NetworkServer.RegisterHandler(MsgType.Ready, msg => OnServerReady(msg.conn));
            NetworkServer.RegisterHandler(MsgType.AddPlayer, OnServerAddPlayerMessage);
            isNetworkActive = true;
            // onlineScene is never loaded here, so the current scene's objects are always spawned
            // at once; UNET's StartServer first switches to onlineScene when it is set and differs
            // from the loaded scene.
            NetworkServer.SpawnObjects();
            return true;
        }

        public NetworkClient StartClient()
        {
            InitializeSingleton();
            isNetworkActive = true;
            client = new NetworkClient();
            RegisterClientMessages(client);
            client.Connect(networkAddress, networkPort);
            OnStartClient(client);
            return client;
        }

        public virtual NetworkClient StartHost()
        {
            OnStartHost();
            if (!StartServer())
                return null;
            client = ClientScene.ConnectLocalServer();
            RegisterClientMessages(client);
            OnStartClient(client);
            return client;
        }

        public void StopHost()
        {
            OnStopHost();
            StopServer();
            StopClient();
        }

        public void StopServer()
        {
            if (!NetworkServer.active)
                return;
            OnStopServer();
            NetworkServer.Shutdown();
            isNetworkActive = false;
        }

        public void StopClient()
        {
            OnStopClient();
            isNetworkActive = false;
            if (client != null)
            {
                client.Disconnect();
                client.Shutdown();
                client = null;
            }
        }

        public bool IsClientConnected()
        {
            return client != null && client.isConnected;
        }

        private void RegisterClientMessages(NetworkClient client)
        {
            client.RegisterHandler(MsgType.Connect, msg => OnClientConnect(msg.conn));
            client.RegisterHandler(MsgType.Disconnect, msg => OnClientDisconnect(msg.conn));
            client.RegisterHandler(MsgType.Error, msg => OnClientError(msg.conn, msg.ReadMessage<ErrorMessage>().errorCode));
            client.RegisterHandler(MsgType.NotReady, msg =>
            {
                ClientScene.SetNotReady();
                OnClientNotReady(msg.conn);
            });
        }

        private void OnServerAddPlayerMessage(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<AddPlayerMessage>();
            if (msg.msgData.Length > 0)
                OnServerAddPlayer(netMsg.conn, msg.playerControllerId, new NetworkReader(msg.msgData));
            else
                OnServerAddPlayer(netMsg.conn, msg.playerControllerId);
        }

        public virtual void ServerChangeScene(string newSceneName)
        {
            // Clients get no scene message here, so nothing calls OnClientSceneChanged from this
            // path; UNET sends the new scene name to the clients and spawns only after its
            // asynchronous load finishes.
            NetworkServer.SetAllClientsNotReady();
            networkSceneName = newSceneName;
            SceneManager.LoadScene(newSceneName);
            NetworkServer.SpawnObjects();
            OnServerSceneChanged(newSceneName);
        }

        #region Server callbacks
        public virtual void OnServerConnect(NetworkConnection conn) { }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            NetworkServer.DestroyPlayersForConnection(conn);
        }

        public virtual void OnServerReady(NetworkConnection conn)
        {
            NetworkServer.SetClientReady(conn);
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader)
        {
            OnServerAddPlayer(conn, playerControllerId);
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            if (playerPrefab == null)
            {
                Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
                return;
            }
            // No start position is used: the player is instantiated where the prefab sits, whereas
            // UNET places it at GetStartPosition() when a NetworkStartPosition exists.
            NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab), playerControllerId);
        }

        public virtual void OnServerError(NetworkConnection conn, int errorCode) { }
        public virtual void OnServerSceneChanged(string sceneName) { }
        #endregion

        #region Client callbacks
        public virtual void OnClientConnect(NetworkConnection conn)
        {
            ClientScene.Ready(conn);
            if (autoCreatePlayer && playerPrefab != null)
                ClientScene.AddPlayer(conn, 0, null);
        }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
            StopClient();
        }

        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }
        public virtual void OnClientNotReady(NetworkConnection conn) { }

        public virtual void OnClientSceneChanged(NetworkConnection conn)
        {
            ClientScene.Ready(conn);
            if (autoCreatePlayer && playerPrefab != null && ClientScene.localPlayers.Count == 0)
                ClientScene.AddPlayer(conn, 0, null);
        }
        #endregion

        #region Start and stop callbacks
        public virtual void OnStartHost() { }
        public virtual void OnStopHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient(NetworkClient client) { }
        public virtual void OnStopClient() { }
        #endregion
    }
}
