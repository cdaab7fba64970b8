/*
 * Persistent singleton that runs the lobby. It switches between the main menu, character list and
 * character create panels through sceneState, and starts hosting, joining or a dedicated server
 * through GlobalNetworkManager and LoginNetworkManager. Hosting and joining register one-shot
 * handlers: the connect event (Multiplayer) or the player-received event (MMO) moves to
 * CharacterList, from where StartGame sends the selected character. Each handler unsubscribes
 * itself when it fires. Subscriptions do -= before +=, so repeated clicks never stack duplicate
 * handlers.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public class UILobbyController : MonoBehaviour
    {
        public enum ClientState { Host, Join, Server }
        public enum SceneState { None, MainMenu, CharacterList, CharacterCreate, Play }
        public UILobbyStartScene lobbyStartScene;
        public UICharacterListScene characterListScene;
        public UICharacterCreateScene characterCreateScene;
        /// <summary>
        /// Holds the last address passed to Join.
        /// </summary>
        public string networkAddress;
        protected SceneState _sceneState;

        public static UILobbyController Singleton { get; protected set; }
        /// <summary>
        /// Records which start path ran last; nothing in this class reads it.
        /// </summary>
        public ClientState startState { get; protected set; }
        public virtual SceneState sceneState
        {
            get { return _sceneState; }
            set
            {
                // Assigning even the current value reruns everything, so for example setting
                // MainMenu twice calls Logout twice. None and Play leave all three panels hidden.
                _sceneState = value;
                lobbyStartScene.gameObject.SetActive(false);
                characterListScene.gameObject.SetActive(false);
                characterCreateScene.gameObject.SetActive(false);
                // Both scenes' actors are cleaned on every switch before the chosen scene loads
                // its own characters.
                characterListScene.CleanActors();
                characterCreateScene.CleanActors();
                switch (_sceneState)
                {
                    case SceneState.MainMenu:
                        Logout();
                        lobbyStartScene.gameObject.SetActive(true);
                        break;
                    case SceneState.CharacterList:
                        characterListScene.LoadCharacters();
                        characterListScene.gameObject.SetActive(true);
                        break;
                    case SceneState.CharacterCreate:
                        characterCreateScene.LoadCharacters();
                        characterCreateScene.gameObject.SetActive(true);
                        break;
                }
            }
        }

        protected virtual void Awake()
        {
            // A second instance destroys itself, so the first stays and survives scene loads.
            if (Singleton != null)
            {
                Destroy(gameObject);
                return;
            }
            Singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        protected virtual void Start()
        {
            // Entering MainMenu calls Logout, so startup also calls StopHost.
            sceneState = SceneState.MainMenu;
        }

        public virtual void ResetScene()
        {
            sceneState = SceneState.MainMenu;
        }

        public virtual void OnBackClick()
        {
            // From the main menu or any other state, Back does nothing.
            switch (sceneState)
            {
                case SceneState.CharacterList:
                    sceneState = SceneState.MainMenu;
                    break;
                case SceneState.CharacterCreate:
                    sceneState = SceneState.CharacterList;
                    break;
            }
        }

        public virtual void Logout()
        {
            GlobalNetworkManager.Singleton.StopHost();
        }

        public virtual void HostAndPlay(string username = "", string password = "")
        {
            startState = ClientState.Host;
            switch (GlobalNetworkManager.Singleton.hostType)
            {
                case HostType.Multiplayer:
                    // Subscribe start game event
                    LoginNetworkManager.Events.onClientConnect -= OnClientConnect;
                    LoginNetworkManager.Events.onClientConnect += OnClientConnect;
                    LoginNetworkManager.Events.onClientError -= OnClientError;
                    LoginNetworkManager.Events.onClientError += OnClientError;
                    // The multiplayer host takes no username or password.
                    GlobalNetworkManager.Singleton.StartMultiplayerHost();
                    break;
                case HostType.MMO:
                    // Subscribe start game event
                    LoginNetworkManager.Events.onClientPlayerReceived -= OnClientPlayerReceivedCallback;
                    LoginNetworkManager.Events.onClientPlayerReceived += OnClientPlayerReceivedCallback;
                    LoginNetworkManager.Events.onClientError -= OnClientError;
                    LoginNetworkManager.Events.onClientError += OnClientError;
                    GlobalNetworkManager.Singleton.StartMMOHost(username, password);
                    break;
            }
        }

        public virtual void Join(string networkAddress, string username = "", string password = "")
        {
            this.networkAddress = networkAddress;
            startState = ClientState.Join;
            switch (GlobalNetworkManager.Singleton.hostType)
            {
                case HostType.Multiplayer:
                    // Subscribe start game event
                    LoginNetworkManager.Events.onClientConnect -= OnClientConnect;
                    LoginNetworkManager.Events.onClientConnect += OnClientConnect;
                    LoginNetworkManager.Singleton.networkAddress = networkAddress;
                    LoginNetworkManager.Singleton.StartClient();
                    break;
                case HostType.MMO:
                    // Subscribe start game event
                    LoginNetworkManager.Events.onClientPlayerReceived -= OnClientPlayerReceivedCallback;
                    LoginNetworkManager.Events.onClientPlayerReceived += OnClientPlayerReceivedCallback;
                    LoginNetworkManager.Singleton.networkAddress = networkAddress;
                    LoginNetworkManager.Singleton.StartClient();
                    // The MMO login request is issued right after StartClient, with null as the
                    // third argument.
                    LoginNetworkManager.Singleton.LoginMMOPlayer(username, password, null);
                    break;
            }
        }

        protected virtual void OnClientConnect()
        {
            LoginNetworkManager.Events.onClientConnect -= OnClientConnect;
            sceneState = SceneState.CharacterList;
        }

        protected virtual void OnClientPlayerReceivedCallback(PlayerDatabase player)
        {
            // Don't use OnClientPlayerReceived anymore
            LoginNetworkManager.Events.onClientPlayerReceived -= OnClientPlayerReceivedCallback;
            // StartMultiPlayerGame and StartMMOGame later read the selected character from this
            // stored player.
            PlayerDatabase.me = player;
            sceneState = SceneState.CharacterList;
        }

        public virtual void Server()
        {
            startState = ClientState.Server;
            GlobalNetworkManager.Singleton.StartDedicateServer();
        }

        public virtual void StartGame()
        {
            // Host types other than Multiplayer and MMO start nothing.
            switch (GlobalNetworkManager.Singleton.hostType)
            {
                case HostType.Multiplayer:
                    StartMultiPlayerGame();
                    break;
                case HostType.MMO:
                    StartMMOGame();
                    break;
            }
        }

        protected virtual void StartMultiPlayerGame()
        {
            // Without a selected character, nothing is sent and no error handler is registered.
            if (PlayerDatabase.me.SelectedCharacter != null)
            {
                LoginNetworkManager.Events.onClientError -= OnClientError;
                LoginNetworkManager.Events.onClientError += OnClientError;
                // Multiplayer sends the whole character as JSON, while MMO sends only
                // selectedCharacterId.
                LoginNetworkManager.Singleton.SelectMultiPlayerCharacter(CharacterDatabase.ToJson(PlayerDatabase.me.SelectedCharacter));
            }
        }

        protected virtual void StartMMOGame()
        {
            if (PlayerDatabase.me.SelectedCharacter != null)
            {
                LoginNetworkManager.Events.onClientError -= OnClientError;
                LoginNetworkManager.Events.onClientError += OnClientError;
                LoginNetworkManager.Singleton.SelectMMOPlayerCharacter(PlayerDatabase.me.selectedCharacterId);
            }
        }

        protected virtual void OnClientError(MsgErrorFromServer message)
        {
            // Only unsubscribes, so the next start attempt registers a fresh handler.
            LoginNetworkManager.Events.onClientError -= OnClientError;
        }
    }
}
