using System;
using System.Reflection;
using Calnerex.ChatSystem;
using Ixvavo.MultiplayerRPG;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Does what the Unity editor's scenes would: builds the start scene (managers, lobby and in-game UI) and registers
    /// the map scene and the demo data.
    /// </summary>
    public static class ExampleScene
    {
        public const string StartScene = "Start";
        public const string MapScene = "Map";
        public const int LoginPort = 7770;
        public const int ChatPort = 7771;
        public const int IAPPort = 7772;
        public const int GamePort = 7773;
        public const string ServerSecret = "example-secret";

        public static HostType hostType = HostType.Multiplayer;
        /// <summary>Null for the default LiteDB handler; a MySQLDatabaseHandler pointed at this machine otherwise.</summary>
        public static Func<GameObject, BaseDatabaseHandler> databaseHandlerFactory;
        public static Transform Prefabs { get; private set; }

        public static GlobalNetworkManager Build()
        {
            Prefabs = New("_prefabs").transform;
            Prefabs.gameObject.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(Prefabs.gameObject);
            ExampleUI.BuildPrefabs(Prefabs);
            ExampleData.Register(Prefabs);
            SceneManager.RegisterScene(StartScene, BuildStartScene);
            SceneManager.RegisterScene(MapScene, ExampleMap.Build);
            SceneManager.LoadScene(StartScene);
            return GlobalNetworkManager.Singleton;
        }

        public static MySQLDatabaseHandler MySQLHandler(GameObject owner)
        {
            var handler = owner.AddComponent<MySQLDatabaseHandler>();
            handler.host = "localhost";
            handler.port = 3306;
            handler.username = "rpg";
            handler.password = "rpg";
            handler.databaseName = "multiplayerrpg";
            return handler;
        }

        static void BuildStartScene()
        {
            var global = Inactive<GlobalNetworkManager>("GlobalNetworkManager");
            global.hostType = hostType;
            global.serverSecret = ServerSecret;
            global.config = ExampleData.Config;
            global.hostLoginServer = global.hostChatServer = global.hostIAPServer = global.hostGameServer = true;
            if (databaseHandlerFactory != null)
                global.databaseHandler = databaseHandlerFactory(global.gameObject);

            var login = Inactive<LoginNetworkManager>("LoginNetworkManager");
            login.networkAddress = "localhost";
            login.networkPort = LoginPort;
            login.autoCreateAccount = true;
            var chat = Inactive<ChatNetworkManager>("ChatNetworkManager");
            chat.networkAddress = "localhost";
            chat.networkPort = ChatPort;
            chat.chatManager = chat.gameObject.AddComponent<ChatManager>();
            var iap = Inactive<IAPNetworkManager>("IAPNetworkManager");
            iap.networkAddress = "localhost";
            iap.networkPort = IAPPort;
            iap.iapManager = iap.gameObject.AddComponent<GameIAPManager>();
            ExampleData.SetupIAP(iap.iapManager);
            var game = Inactive<GameNetworkManager>("GameNetworkManager");
            game.networkAddress = "localhost";
            game.networkPort = GamePort;
            game.MapScene = MapScene;

            var lobbySpawn = New("LobbyCharacterSpawnPoint").AddComponent<LobbyCharacterSpawnPoint>();
            ExampleUI.BuildLobby();
            ExampleUI.BuildInGame();
            foreach (var manager in new MonoBehaviour[] { global, login, chat, iap, game })
                manager.gameObject.SetActive(true);
            // The player prefab: the config's own, with the mix controller (keys move; a click on the ground, a monster, an
            // item or an NPC acts). Made once a world: the start scene loaded again keeps it.
            if (global.config.playerCharacterHandlerPrototype == null)
            {
                global.config.playerCharacterHandlerPrototype = GameNetworkManagerConfig.CreatePlayerCharacterHandlerPrototype("_characterHandlerPrototype_");
                global.config.playerCharacterHandlerPrototype.gameObject.AddComponent<PlayerMixInputController>().controllerMode = PlayerMixInputController.ControllerMode.BOTH;
            }
        }

        public static GameObject New(string name, Transform parent = null)
        {
            var gameObject = new GameObject(name);
            if (parent != null)
                gameObject.transform.SetParent(parent, false);
            return gameObject;
        }

        /// <summary>Adds the component on a new inactive object, so its fields are set before Awake, as a scene's are.</summary>
        public static T Inactive<T>(string name, Transform parent = null) where T : Component
        {
            var gameObject = New(name, parent);
            gameObject.SetActive(false);
            var component = gameObject.AddComponent<T>();
            ExampleUI.Fill(component);
            return component;
        }
    }
}
