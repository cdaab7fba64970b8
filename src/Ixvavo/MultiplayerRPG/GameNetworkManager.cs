/*
 * Extends Unity's NetworkManager so that it drives scene changes, character registration, saving
 * and a shared clock itself rather than through the built-in online and offline scenes. A scene
 * change starts a coroutine that stores a static AsyncOperation, and LateUpdate polls it each
 * frame until FinishSceneLoading spawns server objects, reports map-ready to the external servers
 * and readies the client. Connecting as a client, or connecting on a dedicated server, sets
 * isAddingToScene before MapScene loads, and OnClientSceneChanged then requests the character add
 * with the MMO or Multiplayer message. Joined characters are kept in RegisteredCharacterHandlers,
 * which both the periodic saves and the shutdown saves walk.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Ixvavo.MultiplayerRPG
{
    public class GameNetworkManager : NetworkManager
    {
        /// <summary>
        /// The address reported to the login and IAP servers, alongside networkPort, in the
        /// map-ready message.
        /// </summary>
        public string machineNetworkAddress;

        protected GameNetworkExternalManager externalManager;
        /// <summary>
        /// Characters on this server keyed by character id; RegisterCharacterHandler adds them,
        /// UnregisterCharacterHandler removes them, and OnStopServer clears the dictionary after
        /// saving.
        /// </summary>
        protected Dictionary<string, PlayerCharacterHandler> registeredCharacterHandlers;

        [SerializeField, HideInInspector]
        protected string mapScene = string.Empty;
        /// <summary>
        /// isAddingToScene marks a pending character add, which OnClientSceneChanged consumes once
        /// the map scene is active; it then sets isSceneReadyToAdd, which gates both
        /// Add...PlayerCharacter methods.
        /// </summary>
        protected bool isAddingToScene;
        protected bool isSceneReadyToAdd;

        /// <summary>
        /// Both intervals are in seconds of unscaled time: saving runs at most once per
        /// autoSaveInterval, and the server broadcasts its clock once every
        /// serverTimeUpdateInterval.
        /// </summary>
        public float autoSaveInterval = 0.5f;
        public float serverTimeUpdateInterval = 30f;
        protected float serverTimeUpdateTimeElapsed;
        protected float autoSaveTimeElapsed;
        /// <summary>
        /// Is this server was started as dedicated server
        /// </summary>
        public bool isDedicateServer { get; protected set; }
        /// <summary>
        /// Map scene was loaded or not
        /// </summary>
        public bool isMapSceneReady { get; protected set; }

        protected string currentSceneName;

        /// <summary>
        /// Static, so only one scene load is tracked at a time; a load started before the previous
        /// one completes replaces the stored handle.
        /// </summary>
        private static AsyncOperation sceneLoadingAsync;
        private static float serverTimeOffset;
        private static GameNetworkManagerEvents events;
        public static GameNetworkManagerEvents Events
        {
            get
            {
                if (events == null)
                    events = new GameNetworkManagerEvents();
                return events;
            }
        }

        /// <summary>
        /// Get server time for all computer, which time is different
        /// </summary>
        public static float ServerTime
        {
            get
            {
                // The server's own unscaled time is the reference, and a client adds the offset
                // stored through ServerTimeOffset; for example, an unscaled time of 100 with an
                // offset of 25 gives 125.
                if (NetworkServer.active)
                    return Time.unscaledTime;
                else
                    return Time.unscaledTime + ServerTimeOffset;
            }
        }

        /// <summary>
        /// Setting this server time offset
        /// </summary>
        public static float ServerTimeOffset
        {
            get { return serverTimeOffset; }
            set { serverTimeOffset = value; }
        }

        public static new GameNetworkManager Singleton
        {
            // Null when the active NetworkManager singleton is not a GameNetworkManager.
            get { return (singleton as GameNetworkManager); }
        }

        public GameNetworkExternalManager ExternalManager
        {
            get
            {
                if (externalManager == null)
                    externalManager = new GameNetworkExternalManager(this);
                return externalManager;
            }
        }

        public Dictionary<string, PlayerCharacterHandler> RegisteredCharacterHandlers
        {
            get
            {
                if (registeredCharacterHandlers == null)
                    registeredCharacterHandlers = new Dictionary<string, PlayerCharacterHandler>();
                return registeredCharacterHandlers;
            }
        }

        public string MapScene
        {
            get { return mapScene; }
            set { mapScene = value; }
        }

        public string CurrentSceneName
        {
            get
            {
                // Falls back to the login scene while no name is set, so a first request to change
                // to the login scene counts as no change and is ignored.
                if (string.IsNullOrEmpty(currentSceneName))
                    currentSceneName = GlobalNetworkManager.LoginScene;
                return currentSceneName;
            }
            set { currentSceneName = value; }
        }

        /// <summary>
        /// autoSaveTimeElapsed starts at the current time, so the first save waits one full
        /// interval.
        /// </summary>
        protected virtual void Start()
        {
            // null the offline/online scenes because we want to do change scene by our controlling
            offlineScene = string.Empty;
            onlineScene = string.Empty;
            // Init variables
            autoSaveTimeElapsed = Time.unscaledTime;
        }

        protected virtual void LateUpdate()
        {
            // Runs on both server and client; each Save method does nothing unless the host type
            // matches.
            if (ServerTime - autoSaveTimeElapsed >= autoSaveInterval)
            {
                SaveOfflineCharacter();
                SaveServerCharacters();
                autoSaveTimeElapsed = ServerTime;
            }

            // Only the server broadcasts its clock. With the 30 second default and the last
            // broadcast at 60, the next one goes out on the first frame at or after 90; on the
            // server ServerTime equals unscaled time, so storing it keeps the comparison
            // consistent.
            if (NetworkServer.active && Time.unscaledTime - serverTimeUpdateInterval >= serverTimeUpdateTimeElapsed)
            {
                var message = new MsgServerTimeFromServer();
                message.time = ServerTime;
                NetworkServer.SendToAll(MsgServerTimeFromServer.MsgId, message);
                serverTimeUpdateTimeElapsed = ServerTime;
            }

            // Polled every frame; it returns at once when no scene load is pending.
            UpdateSceneLoading();
        }

        public void ConnectToHost(string sceneName, string networkAddress, int networkPort)
        {
            // A process that is running a server refuses to become a client of another game
            // server.
            if (NetworkServer.active)
            {
                Debug.LogWarning("[ConnectToHost] Game server can not connect to another game server as client.");
                return;
            }

            // mapScene is stored now because OnClientConnect later loads MapScene for the
            // character add.
            mapScene = sceneName;
            this.networkAddress = networkAddress;
            this.networkPort = networkPort;
            // Any earlier client is disconnected and shut down first, so StartClient builds a new
            // one for the new address and port.
            if (client != null)
            {
                client.Disconnect();
                client.Shutdown();
                client = null;
            }
            StartClient();
        }

        /// <summary>
        /// The base StartHost runs only after the required databases load. For an MMO host they
        /// come from the database handler; otherwise the callback is called at once with SUCCESS.
        /// </summary>
        public void StartHost(bool isDedicateServer)
        {
            this.isDedicateServer = isDedicateServer;
            LoadServerRequireDatabases(OnHostGameServerDatabasesLoaded);
        }

        protected void OnHostGameServerDatabasesLoaded(BaseDatabaseHandler.DatabaseResult result)
        {
            // On any failure the host is not started and only an error is logged.
            if (result != BaseDatabaseHandler.DatabaseResult.SUCCESS)
            {
                Debug.LogError("[OnHostGameServerDatabasesLoaded] Error occurs while loading databases");
                return;
            }

            StartHost();
        }

        /// <summary>
        /// causesDisconnect is sent to the client together with the code; this method does not
        /// close the connection itself.
        /// </summary>
        public void ClientSendError(NetworkConnection conn, short errorCode, bool causesDisconnect)
        {
            var error = new MsgErrorFromServer();
            error.errorCode = errorCode;
            error.causesDisconnect = causesDisconnect;
            conn.Send(MsgErrorFromServer.MsgId, error);
        }

        protected void FinishSceneLoading()
        {
            // The end event fires on both sides before the server and client steps run.
            Events.onChangeSceneEnd.Invoke(CurrentSceneName);

            if (NetworkServer.active)
            {
                // On the server, scene objects are spawned first, then the base scene-changed
                // handling runs, then map-ready goes to the login and IAP servers. isMapSceneReady
                // is set last, so the external connect callbacks send map-ready only for
                // connections made after this point.
                NetworkServer.SpawnObjects();
                OnServerSceneChanged(CurrentSceneName);
                ExternalManager.LoginClientSendMapReady();
                ExternalManager.IAPClientSendMapReady();
                isMapSceneReady = true;
            }

            // The client re-registers its game message handlers after each load, then readies
            // itself and requests its character through OnClientSceneChanged.
            if (IsClientConnected() && client != null)
            {
                RegisterGameClientMessages(client);
                OnClientSceneChanged(client.connection);
            }
        }

        protected void UpdateSceneLoading()
        {
            if (sceneLoadingAsync == null)
                return;

            Events.RaiseOnChangeSceneProgress(CurrentSceneName, sceneLoadingAsync.progress);

            if (!sceneLoadingAsync.isDone)
                return;

            // The handle is cleared after finishing, so the finish steps run once per load.
            FinishSceneLoading();
            sceneLoadingAsync.allowSceneActivation = true;
            sceneLoadingAsync = null;
        }

        public void ClientChangeScene(string newSceneName)
        {
            if (string.IsNullOrEmpty(newSceneName))
            {
                Debug.LogError("[ClientChangeScene] empty scene name");
                return;
            }

            // A request for the scene already recorded is ignored. The name is recorded before the
            // coroutine starts, so a second call for the same scene during the load is ignored as
            // well.
            if (CurrentSceneName == newSceneName)
                return;

            CurrentSceneName = newSceneName;

            StartCoroutine(ClientChangeSceneRoutine(newSceneName));
        }
        /// <summary>
        /// The coroutine waits on whatever RaiseOnChangeSceneStart returns before it starts the
        /// load.
        /// </summary>
        private IEnumerator ClientChangeSceneRoutine(string newSceneName)
        {
            // A dedicated server skips the scene-start event and loads straight away.
            if (!isDedicateServer)
                yield return Events.RaiseOnChangeSceneStart(newSceneName);

            Debug.Log("[ClientChangeScene] newSceneName:" + newSceneName);
            sceneLoadingAsync = SceneManager.LoadSceneAsync(newSceneName);
        }

        /// <summary>
        /// Uses the same guards as ClientChangeScene and shares CurrentSceneName with it, so in a
        /// process that is both server and client a change made by one side turns the same request
        /// from the other side into a no-op.
        /// </summary>
        public override void ServerChangeScene(string newSceneName)
        {
            if (string.IsNullOrEmpty(newSceneName))
            {
                Debug.LogError("[ServerChangeScene] empty scene name");
                return;
            }

            if (CurrentSceneName == newSceneName)
                return;

            CurrentSceneName = newSceneName;

            StartCoroutine(ServerChangeSceneRoutine(newSceneName));
        }

        private IEnumerator ServerChangeSceneRoutine(string newSceneName)
        {
            if (!isDedicateServer)
                yield return Events.RaiseOnChangeSceneStart(newSceneName);

            Debug.Log("[ServerChangeSceneRoutine] newSceneName: " + newSceneName);
            // All clients are marked not ready before the load, so they receive no object updates
            // until they become ready again.
            NetworkServer.SetAllClientsNotReady();
            sceneLoadingAsync = SceneManager.LoadSceneAsync(newSceneName);
            // Clear network scene name
            networkSceneName = string.Empty;
        }

        public override void OnClientSceneChanged(NetworkConnection conn)
        {
            var sceneName = SceneManager.GetActiveScene().name;
            // Only the map scene with a pending add goes further; other scene changes, such as a
            // change to the login scene, do nothing here.
            if (sceneName == MapScene && isAddingToScene)
            {
                GlobalNetworkManager.State = GameState.Play;
                isAddingToScene = false;
                // isSceneReadyToAdd has to be set before the Add...PlayerCharacter calls below,
                // because both of them check it.
                isSceneReadyToAdd = true;
                ClientScene.Ready(conn);
                // A character is added when no local player controller has a live game object;
                // with zero controllers the loop finds none, so both checks agree.
                var doAdd = false;
                if (ClientScene.localPlayers.Count == 0)
                    doAdd = true;
                var isEmptyPlayer = true;
                foreach (var localPlayer in ClientScene.localPlayers)
                {
                    if (localPlayer.gameObject != null)
                    {
                        isEmptyPlayer = false;
                        break;
                    }
                }
                if (isEmptyPlayer)
                    doAdd = true;
                // A dedicated server only readies and never adds a character of its own. The host
                // type decides between the JSON join message and the MMO character selection by
                // id.
                if (!isDedicateServer && doAdd)
                {
                    switch (GlobalNetworkManager.Singleton.hostType)
                    {
                        case HostType.Multiplayer:
                            AddMultiPlayerCharacter(GlobalNetworkManager.AddToSceneCharacterJson);
                            break;
                        case HostType.MMO:
                            AddMMOPlayerCharacter(GlobalNetworkManager.AddToScenePlayerCharacterId);
                            break;
                    }
                }
                EffectManager.Singleton.Init();
            }
        }

        /// <summary>
        /// Change to map scene and prepare to add a character in its
        /// </summary>
        /// <param name="sceneName"></param>
        public void ClientAddingToScene(string sceneName)
        {
            isAddingToScene = true;
            ClientChangeScene(sceneName);
        }

        /// <summary>
        /// Change to map scene and prepare to add a character in its
        /// </summary>
        /// <param name="sceneName"></param>
        public void ServerAddingToScene(string sceneName)
        {
            isAddingToScene = true;
            ServerChangeScene(sceneName);
        }

        public override void OnStartClient(NetworkClient client)
        {
            base.OnStartClient(client);
            Events.RaiseOnStartClient();
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            Events.RaiseOnStartServer();
            // Starting the server opens the login and IAP connections; their connect callbacks
            // send map-ready if the map has already loaded.
            ExternalManager.StartLoginClient();
            ExternalManager.StartIAPClient();
        }

        public override void OnStopClient()
        {
            base.OnStopClient();
            Events.RaiseOnStopClient();
            // Change scene to login scene (empty scene)
            ClientChangeScene(GlobalNetworkManager.LoginScene);
            SaveOfflineCharacter();
            GlobalNetworkManager.State = GameState.Lobby;
        }

        public override void OnStopServer()
        {
            base.OnStopServer();
            Events.RaiseOnStopServer();
            // Change scene to login scene (empty scene)
            ServerChangeScene(GlobalNetworkManager.LoginScene);
            SaveOfflineCharacter();
            SaveServerCharacters();
            // Characters are saved before the registry is cleared, because both save methods walk
            // it.
            RegisteredCharacterHandlers.Clear();
            isMapSceneReady = false;
            isDedicateServer = false;
            ExternalManager.StopLoginClient();
            ExternalManager.StopIAPClient();
        }

        public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMsg)
        {
            // No extra message means the client sent no character data, so the client gets
            // ErrorInvalidMessage without a disconnect.
            if (extraMsg != null)
            {
                // The host type decides whether the extra message is read as a character join or
                // as a character selection.
                switch (GlobalNetworkManager.Singleton.hostType)
                {
                    case HostType.Multiplayer:
                        GameNetworkManagerMessage.OnServerCharacterJoin(conn, playerControllerId, extraMsg);
                        break;
                    case HostType.MMO:
                        GameNetworkManagerMessage.OnServerCharacterSelect(conn, playerControllerId, extraMsg);
                        break;
                }
                
            }
            else
            {
                // Failed to add character to server
                ClientSendError(conn, MsgErrorFromServer.ErrorInvalidMessage, false);
            }
        }

        public override void OnClientConnect(NetworkConnection conn)
        {
            // Handlers are registered on every connect, and FinishSceneLoading registers them
            // again after each load.
            RegisterGameClientMessages(client);
            Events.RaiseOnClientConnect();
            // On a dedicated server, the client connect triggers the server-side load of MapScene
            // and sets the state to Dedicate.
            if (isDedicateServer)
            {
                GlobalNetworkManager.State = GameState.Dedicate;
                ServerAddingToScene(MapScene);
                return;
            }
            // Only this manager's own client connection starts the client scene load, and never
            // while this process is running a server.
            if (client != null && client.connection == conn)
            {
                if (NetworkServer.active)
                {
                    Debug.LogWarning("[OnClientConnect] Game server can not connect to another game server as client.");
                    return;
                }
                ClientAddingToScene(MapScene);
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

        public override void OnServerDisconnect(NetworkConnection conn)
        {
            // Only the character of the first player controller is handled. In MMO mode it is
            // written to the database before ServerDisconnect runs and before it is removed from
            // the registry.
            if (conn.playerControllers.Count > 0 && conn.playerControllers[0].gameObject != null)
            {
                var characterHandler = conn.playerControllers[0].gameObject.GetComponent<PlayerCharacterHandler>();
                if (characterHandler != null)
                {
                    if (GlobalNetworkManager.Singleton.hostType == HostType.MMO)
                        UpdateCharacterHandlerDataToDatabase(characterHandler);
                    characterHandler.ServerDisconnect();
                    UnregisterCharacterHandler(characterHandler);
                }
            }
            base.OnServerDisconnect(conn);
            Events.RaiseOnServerDisconnect();
        }

        public virtual void RegisterGameClientMessages(NetworkClient client)
        {
            client.RegisterHandler(MsgErrorFromServer.MsgId, GameNetworkManagerMessage.OnClientError);
            client.RegisterHandler(MsgServerTimeFromServer.MsgId, GameNetworkManagerMessage.OnClientServerTimeReceived);
            client.RegisterHandler(MsgCharacterAddedToGameFromServer.MsgId, GameNetworkManagerMessage.OnClientCharacterAddedToGame);
        }

        public void AddMMOPlayerCharacter(string characterId)
        {
            // Ignored unless the host type is MMO and OnClientSceneChanged has reached the map
            // scene. The request carries the logged-in player's id and token along with the chosen
            // character id, and is sent as player controller 0.
            if (GlobalNetworkManager.Singleton.hostType == HostType.MMO && isSceneReadyToAdd)
            {
                var message = new MsgCharacterSelectFromClient();
                message.playerId = PlayerDatabase.me.playerId;
                message.loginToken = PlayerDatabase.me.loginToken;
                message.characterId = characterId;
                ClientScene.AddPlayer(client.connection, 0, message);
            }
        }

        public void AddMultiPlayerCharacter(string jsonData)
        {
            // Uses the same gate for Multiplayer and sends the whole character as JSON.
            if (GlobalNetworkManager.Singleton.hostType == HostType.Multiplayer && isSceneReadyToAdd)
            {
                var message = new MsgCharacterJoinFromClient();
                message.jsonCharacter = jsonData;
                ClientScene.AddPlayer(client.connection, 0, message);
            }
        }

        public void LoadServerRequireDatabases(Action<BaseDatabaseHandler.DatabaseResult> result)
        {
            if (GlobalNetworkManager.Singleton.hostType == HostType.MMO)
                GlobalNetworkManager.DatabaseHandler.LoadGameServerRequireDatabases(result);
            else
            if (result != null)
                result(BaseDatabaseHandler.DatabaseResult.SUCCESS);
        }

        public void SaveOfflineCharacter()
        {
            // Only the character selected in the local player database is saved, and only when
            // that database already holds an entry for its id; other registered characters are
            // skipped.
            if (GlobalNetworkManager.Singleton.hostType == HostType.Multiplayer)
            {
                var playerDatabase = PlayerDatabase.me;
                foreach (var characterHandler in RegisteredCharacterHandlers.Values)
                {
                    if (characterHandler.CharacterId == playerDatabase.selectedCharacterId)
                    {
                        CharacterDatabase characterDatabase = null;
                        if (playerDatabase.Characters.TryGetValue(characterHandler.CharacterId, out characterDatabase))
                        {
                            characterDatabase.UpdateFromCharacterHandler(characterHandler);
                            GlobalNetworkManager.DatabaseHandler.SaveCharacterDatabase(characterDatabase);
                        }
                    }
                }
            }
        }

        public void SaveServerCharacters()
        {
            // In MMO mode every registered character is rebuilt into a new database record and
            // saved on each autosave tick.
            if (GlobalNetworkManager.Singleton.hostType == HostType.MMO)
            {
                foreach (var characterHandler in RegisteredCharacterHandlers.Values)
                {
                    UpdateCharacterHandlerDataToDatabase(characterHandler);
                }
            }
        }

        protected void UpdateCharacterHandlerDataToDatabase(PlayerCharacterHandler characterHandler)
        {
            if (characterHandler == null)
                return;
            var characterDatabase = CharacterDatabase.CreateFromCharacterHandler(characterHandler);
            GlobalNetworkManager.DatabaseHandler.SaveCharacterDatabase(characterDatabase);
        }

        /// <summary>
        /// playerId and loginToken default to empty and are only sent back to the client in the
        /// added message.
        /// </summary>
        public void RegisterCharacterHandler(PlayerCharacterHandler characterHandler, string playerId = "", string loginToken = "")
        {
            if (characterHandler == null)
                return;
            // A duplicate character id is ignored, so the client receives
            // MsgCharacterAddedToGameFromServer only on first registration.
            if (!RegisteredCharacterHandlers.ContainsKey(characterHandler.CharacterId))
            {
                RegisteredCharacterHandlers.Add(characterHandler.CharacterId, characterHandler);
                var message = new MsgCharacterAddedToGameFromServer();
                message.playerId = playerId;
                message.loginToken = loginToken;
                message.characterId = characterHandler.CharacterId;
                message.characterName = characterHandler.Status.CharacterName;
                // The confirmation goes only to the connection that owns this character.
                characterHandler.connectionToClient.Send(MsgCharacterAddedToGameFromServer.MsgId, message);
            }
        }

        public void UnregisterCharacterHandler(PlayerCharacterHandler characterHandler)
        {
            if (characterHandler == null)
                return;
            // Ids that are not registered are ignored.
            if (RegisteredCharacterHandlers.ContainsKey(characterHandler.CharacterId))
                RegisteredCharacterHandlers.Remove(characterHandler.CharacterId);
        }
    }
}
