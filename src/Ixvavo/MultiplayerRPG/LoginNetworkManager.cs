/*
 * Runs the login stage as a singleton that survives scene loads and acts as both server and
 * client. The server routes players' login and character messages and connect requests from game,
 * chat and purchase servers. It tracks logged-in players by connection and the game servers it
 * knows, and forgets them on disconnect or stop. The client sends login, character create, delete,
 * select and join messages, most of them carrying the id and login token from PlayerDatabase.me.
 * Each start method runs LoadServerRequireDatabases first and starts networking only in its
 * success callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class LoginNetworkManager : NetworkManagerSimple
    {
        public bool autoCreateAccount;
        [Header("General Setting")]
        public int accountMinLength = 4;
        public int accountMaxLength = 20;
        /// <summary>
        /// Set when LoginMMOPlayer had no connection to send on; OnClientConnect then sends the
        /// stored credentials, and ClearClientLoginData resets the flag.
        /// </summary>
        protected bool isLoggingIn;
        /// <summary>
        /// One entry per player connection, filled by the message handlers; an entry is removed on
        /// that connection's disconnect and all are cleared when the server stops.
        /// </summary>
        protected Dictionary<NetworkConnection, string> loginPlayers;
        protected GameServerConnectionCollection gameServers;
        /// <summary>
        /// Set through SetChatConnectionConfig and SetIAPConnectionConfig; the IsSet properties
        /// need the connection to be present and still connected.
        /// </summary>
        protected NetworkConnection chatConnection;
        protected NetworkConnection iapConnection;

        public bool IsSetChatConnectionConfig
        {
            get { return chatConnection != null && chatConnection.isConnected; }
        }

        public string chatMachineNetworkAddress { get; protected set; }
        public int chatNetworkPort { get; protected set; }
        public bool IsSetIAPConnectionConfig
        {
            get { return iapConnection != null && iapConnection.isConnected; }
        }

        public string iapMachineNetworkAddress { get; protected set; }
        public int iapNetworkPort { get; protected set; }

        private static LoginNetworkManagerEvents events;
        /// <summary>
        /// Static and created lazily, so listeners can subscribe before any manager instance
        /// exists.
        /// </summary>
        public static LoginNetworkManagerEvents Events
        {
            get
            {
                if (events == null)
                    events = new LoginNetworkManagerEvents();
                return events;
            }
        }

        /// <summary>
        /// Created lazily so it works even before OnStartServer has run; GameServers uses the same
        /// pattern.
        /// </summary>
        public Dictionary<NetworkConnection, string> LoginPlayers
        {
            get
            {
                if (loginPlayers == null)
                    loginPlayers = new Dictionary<NetworkConnection, string>();
                return loginPlayers;
            }
        }

        public GameServerConnectionCollection GameServers
        {
            get
            {
                if (gameServers == null)
                    gameServers = new GameServerConnectionCollection();
                return gameServers;
            }
        }

        public static LoginNetworkManager Singleton { get; protected set; }

        /// <summary>
        /// Keeps the first instance: any later copy destroys its own GameObject and returns before
        /// it can replace Singleton.
        /// </summary>
        protected virtual void Awake()
        {
            if (Singleton != null)
            {
                Destroy(gameObject);
                return;
            }
            DontDestroyOnLoad(gameObject);
            Singleton = this;
        }

        /// <summary>
        /// Sends an error code to one connection; causesDisconnect is only carried in the message
        /// for the client's handler.
        /// </summary>
        public void ClientSendError(NetworkConnection conn, short errorCode, bool causesDisconnect)
        {
            var message = new MsgErrorFromServer();
            message.errorCode = errorCode;
            message.causesDisconnect = causesDisconnect;
            conn.Send(MsgErrorFromServer.MsgId, message);
        }

        #region Override Register Messages
        /// <summary>
        /// Base registration runs first, then the login handlers; the last three handlers accept
        /// connect requests from the other server kinds.
        /// </summary>
        protected override void RegisterServerMessages()
        {
            base.RegisterServerMessages();
            server.RegisterHandler(MsgLoginFromClient.MsgId, LoginNetworkManagerMessage.OnServerLogin);
            server.RegisterHandler(MsgCharacterCreateFromClient.MsgId, LoginNetworkManagerMessage.OnServerCharacterCreate);
            server.RegisterHandler(MsgCharacterDeleteFromClient.MsgId, LoginNetworkManagerMessage.OnServerCharacterDelete);
            server.RegisterHandler(MsgCharacterSelectFromClient.MsgId, LoginNetworkManagerMessage.OnServerCharacterSelect);
            server.RegisterHandler(MsgCharacterJoinFromClient.MsgId, LoginNetworkManagerMessage.OnServerCharacterJoin);

            server.RegisterHandler(MsgConnectRequestBetweenServers.GameToLoginMsgId, LoginNetworkManagerMessage.OnGameServerConnectRequest);
            server.RegisterHandler(MsgConnectRequestBetweenServers.ChatToLoginMsgId, LoginNetworkManagerMessage.OnChatServerConnectRequest);
            server.RegisterHandler(MsgConnectRequestBetweenServers.IAPToLoginMsgId, LoginNetworkManagerMessage.OnIAPServerConnectRequest);
        }

        protected override void RegisterClientMessages(NetworkClient client)
        {
            base.RegisterClientMessages(client);
            client.RegisterHandler(MsgErrorFromServer.MsgId, LoginNetworkManagerMessage.OnClientError);
            client.RegisterHandler(MsgPlayerReceiveFromServer.MsgId, LoginNetworkManagerMessage.OnClientPlayerReceived);
            client.RegisterHandler(MsgCharacterCreateFromServer.MsgId, LoginNetworkManagerMessage.OnClientCharacterCreated);
            client.RegisterHandler(MsgCharacterDeleteFromServer.MsgId, LoginNetworkManagerMessage.OnClientCharacterDeleted);
            client.RegisterHandler(MsgGameServerReceiveFromServer.MsgId, LoginNetworkManagerMessage.OnClientGameServerReceive);
        }
        #endregion

        /// <summary>
        /// Hosts once the database step reports success; that step succeeds at once unless the host
        /// type is MMO.
        /// </summary>
        public void StartMultiplayerHost()
        {
            LoadServerRequireDatabases(OnMultiplayerHostDatabasesLoaded);
        }

        /// <summary>
        /// On failure an error is logged and nothing is started, which is also true of the other
        /// two start callbacks.
        /// </summary>
        protected void OnMultiplayerHostDatabasesLoaded(BaseDatabaseHandler.DatabaseResult result)
        {
            if (result == BaseDatabaseHandler.DatabaseResult.SUCCESS)
            {
                StartHost();
                return;
            }
            // Show error
            Debug.LogError("Error occurs while loading databases");
        }

        /// <summary>
        /// Credentials are stored before loading so the callback, which can run later, can still
        /// log in with them.
        /// </summary>
        public void StartMMOHost(string username, string password)
        {
            GlobalNetworkManager.LoginUsername = username;
            GlobalNetworkManager.LoginPassword = password;
            LoadServerRequireDatabases(OnMMOHostDatabasesLoaded);
        }

        protected void OnMMOHostDatabasesLoaded(BaseDatabaseHandler.DatabaseResult result)
        {
            if (result == BaseDatabaseHandler.DatabaseResult.SUCCESS)
            {
                StartHost();
                // Logs in right after starting the host; if the client connection does not exist
                // yet, LoginMMOPlayer defers through isLoggingIn until OnClientConnect.
                LoginMMOPlayer(GlobalNetworkManager.LoginUsername, GlobalNetworkManager.LoginPassword);
                return;
            }
            // Show error
            Debug.LogError("Error occurs while loading databases");
        }

        /// <summary>
        /// Starts only a server with no local client, so no login follows.
        /// </summary>
        public void StartDedicateServer()
        {
            LoadServerRequireDatabases(OnDedicateServerDatabasesLoaded);
        }

        protected void OnDedicateServerDatabasesLoaded(BaseDatabaseHandler.DatabaseResult result)
        {
            if (result == BaseDatabaseHandler.DatabaseResult.SUCCESS)
            {
                StartServer();
                return;
            }
            // Show error
            Debug.LogError("Error occurs while loading databases");
        }

        /// <summary>
        /// Forgets the pending login and the stored credentials; OnStopClient calls this.
        /// </summary>
        public void ClearClientLoginData()
        {
            isLoggingIn = false;
            GlobalNetworkManager.LoginUsername = string.Empty;
            GlobalNetworkManager.LoginPassword = string.Empty;
        }

        /// <summary>
        /// Does nothing unless the host type is MMO. In that mode the credentials are always saved
        /// globally so a deferred attempt can reuse them. With no connection it only sets
        /// isLoggingIn; otherwise it sends them and clears the flag.
        /// </summary>
        public void LoginMMOPlayer(string username, string password, NetworkConnection connection = null)
        {
            if (GlobalNetworkManager.Singleton.hostType == HostType.MMO)
            {
                GlobalNetworkManager.LoginUsername = username;
                GlobalNetworkManager.LoginPassword = password;
                if (connection == null)
                    connection = client.connection;
                if (connection == null)
                {
                    isLoggingIn = true;
                    return;
                }
                var message = new MsgLoginFromClient();
                message.username = GlobalNetworkManager.LoginUsername;
                message.password = GlobalNetworkManager.LoginPassword;
                connection.Send(MsgLoginFromClient.MsgId, message);
                isLoggingIn = false;
            }
        }

        /// <summary>
        /// Uses the player id and login token currently held in PlayerDatabase.me, so these must be
        /// filled before a character is created.
        /// </summary>
        public void CreateMMOCharacter(string characterDataName, string characterName)
        {
            if (GlobalNetworkManager.Singleton.hostType == HostType.MMO)
            {
                var connection = client.connection;
                var message = new MsgCharacterCreateFromClient();
                message.playerId = PlayerDatabase.me.playerId;
                message.loginToken = PlayerDatabase.me.loginToken;
                message.dataName = characterDataName;
                message.name = characterName;
                connection.Send(MsgCharacterCreateFromClient.MsgId, message);
            }
        }

        /// <summary>
        /// Follows the same pattern as CreateMMOCharacter and names the character to remove by its
        /// id.
        /// </summary>
        public void DeleteMMOCharacter(string characterId)
        {
            if (GlobalNetworkManager.Singleton.hostType == HostType.MMO)
            {
                var connection = client.connection;
                var message = new MsgCharacterDeleteFromClient();
                message.playerId = PlayerDatabase.me.playerId;
                message.loginToken = PlayerDatabase.me.loginToken;
                message.characterId = characterId;
                connection.Send(MsgCharacterDeleteFromClient.MsgId, message);
            }
        }

        /// <summary>
        /// The player is kept locally only in Multiplayer mode; this and SaveOfflinePlayer do
        /// nothing for other host types, and saving passes null as its callback.
        /// </summary>
        public void LoadOfflinePlayer()
        {
            if (GlobalNetworkManager.Singleton.hostType == HostType.Multiplayer)
                PlayerDatabase.me = GlobalNetworkManager.DatabaseHandler.GetOfflinePlayer();
        }

        public void SaveOfflinePlayer()
        {
            if (GlobalNetworkManager.Singleton.hostType == HostType.Multiplayer)
                GlobalNetworkManager.DatabaseHandler.SavePlayerDatabase(PlayerDatabase.me, null);
        }

        /// <summary>
        /// Only the MMO host type loads login-server data, and its result arrives through the
        /// handler's callback. Every other type calls back synchronously with SUCCESS, so the
        /// caller's continuation runs before this returns; a null callback is skipped.
        /// </summary>
        public void LoadServerRequireDatabases(System.Action<BaseDatabaseHandler.DatabaseResult> result)
        {
            if (GlobalNetworkManager.Singleton.hostType == HostType.MMO)
            {
                GlobalNetworkManager.DatabaseHandler.LoadLoginServerRequireDatabases(result);
                return;
            }
            if (result != null)
                result(BaseDatabaseHandler.DatabaseResult.SUCCESS);
        }

        /// <summary>
        /// The chained assignment keeps the chosen id in AddToScenePlayerCharacterId and sends the
        /// same value.
        /// </summary>
        public void SelectMMOPlayerCharacter(string characterId)
        {
            if (GlobalNetworkManager.Singleton.hostType == HostType.MMO)
            {
                var connection = client.connection;
                var message = new MsgCharacterSelectFromClient();
                message.characterId = GlobalNetworkManager.AddToScenePlayerCharacterId = characterId;
                message.playerId = PlayerDatabase.me.playerId;
                message.loginToken = PlayerDatabase.me.loginToken;
                connection.Send(MsgCharacterSelectFromClient.MsgId, message);
            }
        }

        /// <summary>
        /// Multiplayer counterpart of SelectMMOPlayerCharacter: it sends the whole character as
        /// JSON and keeps a copy in AddToSceneCharacterJson.
        /// </summary>
        public void SelectMultiPlayerCharacter(string jsonData)
        {
            if (GlobalNetworkManager.Singleton.hostType == HostType.Multiplayer)
            {
                var connection = client.connection;
                var message = new MsgCharacterJoinFromClient();
                message.jsonCharacter = GlobalNetworkManager.AddToSceneCharacterJson = jsonData;
                connection.Send(MsgCharacterJoinFromClient.MsgId, message);
            }
        }

        /// <summary>
        /// Records the chat server's connection and address; a later call replaces them.
        /// </summary>
        public void SetChatConnectionConfig(NetworkConnection conn, string networkAddress, int port)
        {
            this.chatConnection = conn;
            this.chatMachineNetworkAddress = networkAddress;
            this.chatNetworkPort = port;
        }

        public void SetIAPConnectionConfig(NetworkConnection conn, string networkAddress, int port)
        {
            this.iapConnection = conn;
            this.iapMachineNetworkAddress = networkAddress;
            this.iapNetworkPort = port;
        }

        public override void OnStartClient(NetworkClient client)
        {
            base.OnStartClient(client);
            Events.RaiseOnStartClient();
            // Offline player data is loaded only for the Multiplayer host type.
            LoadOfflinePlayer();
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            Events.RaiseOnStartServer();
        }

        /// <summary>
        /// Stopping the client drops any pending login and sets the global state back to Lobby.
        /// </summary>
        public override void OnStopClient()
        {
            base.OnStopClient();
            Events.RaiseOnStopClient();
            ClearClientLoginData();
            GlobalNetworkManager.State = GameState.Lobby;
        }

        /// <summary>
        /// Clears player and game server tracking; the chat and purchase connections set through
        /// the Set*ConnectionConfig methods are left as they are.
        /// </summary>
        public override void OnStopServer()
        {
            base.OnStopServer();
            Events.RaiseOnStopServer();
            LoginPlayers.Clear();
            GameServers.Clear();
            GlobalNetworkManager.State = GameState.Lobby;
        }

        public override void OnClientConnect(NetworkConnection conn)
        {
            base.OnClientConnect(conn);
            Events.RaiseOnClientConnect();
            // A deferred login is sent only for this manager's own client connection and only
            // while isLoggingIn is set.
            if (client != null && client.connection == conn && isLoggingIn)
            {
                // Require login after connected on client
                LoginMMOPlayer(GlobalNetworkManager.LoginUsername, GlobalNetworkManager.LoginPassword, conn);
            }
        }

        public override void OnServerConnect(NetworkConnection conn)
        {
            base.OnServerConnect(conn);
            Events.RaiseOnServerConnect();
        }

        public override void OnClientDisconnect(NetworkConnection conn)
        {
            base.OnClientDisconnect(conn);
            Events.RaiseOnClientDisconnect();
        }

        /// <summary>
        /// Removes the connection from both collections before the base handling runs and before
        /// OnServerDisconnect listeners are raised, so those listeners see it already gone; a
        /// connection that never logged in has no login entry to remove.
        /// </summary>
        public override void OnServerDisconnect(NetworkConnection conn)
        {
            LoginPlayers.Remove(conn);
            GameServers.Remove(conn);
            base.OnServerDisconnect(conn);
            Events.RaiseOnServerDisconnect();
        }
    }
}
