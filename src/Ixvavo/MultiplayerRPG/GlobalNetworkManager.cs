/*
 * Coordinates the game's separate login, chat, in-app purchase and game network managers from one
 * persistent object. The first instance becomes the static Singleton and survives scene loads.
 * Start sets up the database and config, then gives each sub-manager matching channel settings,
 * and starts a dedicated server on headless builds. The Start… methods bring up whichever servers
 * the host flags allow, and StopHost shuts down every one that is active. Static accessors for the
 * database, config, game state and events route through the Singleton.
 */
using System.Collections;
using System.Collections.Generic;
using LiteDB;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Ixvavo.MultiplayerRPG
{
    public class GlobalNetworkManager : MonoBehaviour
    {
        /// <summary>
        /// Channel indices follow the order in which channels are added in Start: reliable first,
        /// unreliable second.
        /// </summary>
        public const int ChannelReliable = 0;
        public const int ChannelUnreliable = 1;

        /// <summary>
        /// Process-wide values kept in static fields, so they outlive scene changes.
        /// </summary>
        public static string LoginUsername;
        public static string LoginPassword;
        public static string AddToScenePlayerCharacterId;
        public static string AddToSceneCharacterJson;

        [Header("General Setting")]
        public HostType hostType = HostType.Multiplayer;
        public string serverSecret;
        public bool hostLoginServer = false;
        public bool hostChatServer = false;
        public bool hostIAPServer = false;
        public bool hostGameServer = false;
        public GameNetworkManagerConfig config;
        [Header("Database")]
        public BaseDatabaseHandler databaseHandler;

        [HideInInspector]
        protected string mapScene = string.Empty;
        public string MapScene
        {
            get { return mapScene; }
            set { mapScene = value; }
        }

        private static GenericNetworkManagerEvents _events;
        /// <summary>
        /// Created lazily on first access, so handlers can subscribe before any manager exists.
        /// </summary>
        public static GenericNetworkManagerEvents Events
        {
            get
            {
                if (_events == null)
                    _events = new GenericNetworkManagerEvents();
                return _events;
            }
        }
        /// <summary>
        /// Raises the change event only when the value actually differs, so setting Lobby twice
        /// notifies once.
        /// </summary>
        public static GameState State
        {
            set
            {
                if (state == value)
                    return;
                state = value;
                Events.RaiseOnGameStateChanged(state);
            }
            get { return state; }
        }
        protected static GameState state;
        /// <summary>
        /// Reads through Singleton, so it throws if used before any instance has run Awake.
        /// </summary>
        public static BaseDatabaseHandler DatabaseHandler
        {
            get { return Singleton.databaseHandler; }
        }
        public static GameNetworkManagerConfig Config { get { return Singleton.config; } }

        protected Transform prototypeContainer;
        /// <summary>
        /// Created lazily as an inactive child of this manager. Anything parented under it stays
        /// inactive in the hierarchy.
        /// </summary>
        public Transform PrototypeContainer
        {
            get
            {
                if (prototypeContainer == null)
                {
                    prototypeContainer = new GameObject("_prototypeContainer").transform;
                    prototypeContainer.SetParent(transform);
                    prototypeContainer.gameObject.SetActive(false);
                }
                return prototypeContainer;
            }
        }

        public static GlobalNetworkManager Singleton
        {
            get; protected set;
        }

        public static string LoginScene
        {
            get; protected set;
        }

        protected virtual void Awake()
        {
            // A second copy, for example from reloading the login scene, destroys itself and
            // returns before it can overwrite the Singleton.
            if (Singleton != null)
            {
                Destroy(gameObject);
                return;
            }
            DontDestroyOnLoad(gameObject);
            Singleton = this;

            // The scene active at startup is recorded as the login scene.
            LoginScene = SceneManager.GetActiveScene().name;

            // A Multiplayer host runs every server itself, overriding the inspector flags.
            if (hostType == HostType.Multiplayer)
            {
                hostLoginServer = true;
                hostChatServer = true;
                hostIAPServer = true;
                hostGameServer = true;
            }
        }

        protected virtual void Start()
        {
            State = GameState.Lobby;

            // Setup database
            SetupDatabase();

            // Setup config
            SetupConfig();

            // Make it have same configs
            var loginNetworkManager = LoginNetworkManager.Singleton;
            // The channel list is cleared first, so each manager's channels line up with the index
            // constants. Login, chat and IAP get only channel 0; the game manager also gets
            // channel 1.
            loginNetworkManager.connectionConfig.Channels.Clear();
            loginNetworkManager.connectionConfig.Channels.Add(new ChannelQOS(QosType.ReliableFragmented));
            
            var chatNetworkManager = ChatNetworkManager.Singleton;
            chatNetworkManager.connectionConfig.Channels.Clear();
            chatNetworkManager.connectionConfig.Channels.Add(new ChannelQOS(QosType.ReliableFragmented));

            var iapNetworkManager = IAPNetworkManager.Singleton;
            iapNetworkManager.connectionConfig.Channels.Clear();
            iapNetworkManager.connectionConfig.Channels.Add(new ChannelQOS(QosType.ReliableFragmented));

            var gameNetworkManager = GameNetworkManager.Singleton;
            gameNetworkManager.connectionConfig.Channels.Clear();
            gameNetworkManager.connectionConfig.Channels.Add(new ChannelQOS(QosType.ReliableFragmented));
            gameNetworkManager.connectionConfig.Channels.Add(new ChannelQOS(QosType.UnreliableFragmented));

            // Clears login data on the client side before any server may be started.
            LoginNetworkManager.Singleton.ClearClientLoginData();
            if (UnityUtils.IsHeadless())
                StartCoroutine(StartDedicateServerRoutine());
        }

        private IEnumerator StartDedicateServerRoutine()
        {
            // Defers the start to the end of the current frame instead of running it inside Start.
            yield return new WaitForEndOfFrame();
            StartDedicateServer();
        }

        public void StartMultiplayerHost()
        {
            // The login server is started only when hosting is enabled, the manager exists and it
            // is not already running. The other servers follow in StartServers.
            if (hostLoginServer && LoginNetworkManager.Singleton != null && !LoginNetworkManager.Singleton.isNetworkActive)
                LoginNetworkManager.Singleton.StartMultiplayerHost();
            StartServers(false);
        }

        public void StartMMOHost(string username, string password)
        {
            if (hostLoginServer && LoginNetworkManager.Singleton != null && !LoginNetworkManager.Singleton.isNetworkActive)
                LoginNetworkManager.Singleton.StartMMOHost(username, password);
            StartServers(false);
        }

        public void StartDedicateServer()
        {
            if (hostLoginServer && LoginNetworkManager.Singleton != null && !LoginNetworkManager.Singleton.isNetworkActive)
                LoginNetworkManager.Singleton.StartDedicateServer();
            StartServers(true);
        }

        /// <summary>
        /// Each server starts only if its host flag is set, its manager exists and it is inactive,
        /// so repeated calls never restart a running server. The machine address is cleared before
        /// each start, and the game server receives the dedicated flag.
        /// </summary>
        public void StartServers(bool isDedicateServer)
        {
            if (hostChatServer && ChatNetworkManager.Singleton != null && !ChatNetworkManager.Singleton.isNetworkActive)
            {
                ChatNetworkManager.Singleton.machineNetworkAddress = string.Empty;
                ChatNetworkManager.Singleton.StartServer();
            }

            if (hostIAPServer && IAPNetworkManager.Singleton != null && !IAPNetworkManager.Singleton.isNetworkActive)
            {
                IAPNetworkManager.Singleton.machineNetworkAddress = string.Empty;
                IAPNetworkManager.Singleton.StartServer();
            }

            if (hostGameServer && GameNetworkManager.Singleton != null && !GameNetworkManager.Singleton.isNetworkActive)
            {
                GameNetworkManager.Singleton.machineNetworkAddress = string.Empty;
                GameNetworkManager.Singleton.StartHost(isDedicateServer);
            }
        }

        /// <summary>
        /// Ignores the host flags and stops every manager that is currently active.
        /// </summary>
        public void StopHost()
        {
            if (LoginNetworkManager.Singleton != null && LoginNetworkManager.Singleton.isNetworkActive)
                LoginNetworkManager.Singleton.StopHost();
            if (ChatNetworkManager.Singleton != null && ChatNetworkManager.Singleton.isNetworkActive)
                ChatNetworkManager.Singleton.StopHost();
            if (IAPNetworkManager.Singleton != null && IAPNetworkManager.Singleton.isNetworkActive)
                IAPNetworkManager.Singleton.StopHost();
            if (GameNetworkManager.Singleton != null && GameNetworkManager.Singleton.isNetworkActive)
                GameNetworkManager.Singleton.StopHost();
        }

        public virtual void SetupDatabase()
        {
            // If no handler is assigned, a LiteDB handler is created as a child of this manager.
            if (databaseHandler == null)
            {
                databaseHandler = new GameObject("_databaseHandler").AddComponent<LiteDBDatabaseHandler>();
                databaseHandler.transform.SetParent(transform);
            }
        }

        public virtual void SetupConfig()
        {
            // Requires config to be assigned; otherwise this throws.
            config.SetupPrototypes();
            config.SetupWeaponDamageMap();
            config.SetupCharacterDataMap();
            config.SetupItemDataMap();
            config.SetupItemCraftDataMap();
            config.SetupSkillDataMap();
            config.SetupQuestDataMap();
        }

        /// <summary>
        /// Works asynchronously: onComplete receives true only when a player record exists and both
        /// its id and token equal the supplied values. A missing player or any mismatch yields
        /// false, and a null callback is skipped.
        /// </summary>
        public static void CheckLoginToken(NetworkConnection conn, string playerId, string loginToken, System.Action<bool> onComplete)
        {
            var handler = DatabaseHandler;
            handler.GetPlayer(playerId, (player) =>
            {
                if (player != null)
                {
                    if (player.Id.Equals(playerId) && player.loginToken.Equals(loginToken))
                    {
                        if (onComplete != null)
                            onComplete.Invoke(true);
                    }
                    else
                    {
                        if (onComplete != null)
                            onComplete.Invoke(false);
                    }
                }
                else
                {
                    if (onComplete != null)
                        onComplete.Invoke(false);
                }
            });
        }
    }
}
