/*
 * Keeps one persistent UI root that reacts to network events: it shows server errors in a message
 * dialog, switches between the lobby and in-game UI when the game state changes, and drives a
 * black fade around scene changes. The first instance claims Singleton, survives scene loads and
 * subscribes its handlers in Awake, while later copies destroy themselves before subscribing. At
 * the start of a scene change it fades to black, hides both UIs and returns a coroutine that ends
 * when the fade is done plus two seconds. Returning to the login scene restores the UI for the
 * current state and fades back out; otherwise the fade-out happens when the local player character
 * is set.
 */
using System.Collections;
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public class UIGameSceneController : MonoBehaviour
    {
        public UIBlackFade blackFade;
        public UIMessageDialog messageDialog;

        public static UIGameSceneController Singleton { get; protected set; }

        /// <summary>
        /// Only the instance that becomes Singleton reaches the subscriptions, so a duplicate never
        /// attaches handlers.
        /// </summary>
        protected virtual void Awake()
        {
            if (Singleton != null)
            {
                Destroy(gameObject);
                return;
            }
            Singleton = this;
            DontDestroyOnLoad(gameObject);
            GameNetworkManager.Events.onClientError += OnClientError;
            LoginNetworkManager.Events.onClientError += OnClientError;
            LoginNetworkManager.Events.onGameServerReceived += OnGameServerReceived;
            GlobalNetworkManager.Events.onGameStateChanged += OnGameStateChanged;
            GameNetworkManager.Events.onChangeSceneStart += OnChangeSceneStart;
            GameNetworkManager.Events.onChangeSceneEnd += OnChangeSceneEnd;
            PlayerCharacterHandler.onSetMe += OnSetMe;
        }

        /// <summary>
        /// Does nothing when no dialog is assigned. The dialog is set to a single OK button before
        /// the message is chosen from the error code. The length message reads the current minimum
        /// and maximum from LoginNetworkManager, so it follows whatever limits that manager holds.
        /// </summary>
        protected virtual void OnClientError(MsgErrorFromServer message)
        {
            if (messageDialog != null)
            {
                messageDialog.IsShowButtonYes = true;
                messageDialog.IsShowButtonNo = false;
                messageDialog.IsShowButtonCancel = false;
                messageDialog.Title = "Error";
                messageDialog.ButtonYesText = "OK";
                // Codes without a case here leave the previous message text in the dialog.
                switch (message.errorCode)
                {
                    case MsgErrorFromServer.ErrorInvalidMessage:
                        messageDialog.Message = "Invalid message from client";
                        break;
                    case MsgErrorFromServer.ErrorInvalidData:
                        messageDialog.Message = "Invalid data from client";
                        break;
                    case MsgErrorFromServer.ErrorInvalidHostType:
                        messageDialog.Message = "Invalid server type";
                        break;
                    case MsgErrorFromServer.ErrorInvalidLoginUserNameLength:
                        messageDialog.Message = "Invalid username length\nUsername must be " + LoginNetworkManager.Singleton.accountMinLength + "-" + LoginNetworkManager.Singleton.accountMaxLength + " characters";
                        break;
                    case MsgErrorFromServer.ErrorInvalidLoginUserName:
                        messageDialog.Message = "Invalid username";
                        break;
                    case MsgErrorFromServer.ErrorInvalidLoginAccount:
                        messageDialog.Message = "Invalid username or password";
                        break;
                    case MsgErrorFromServer.ErrorAccountLoggedIn:
                        messageDialog.Message = "The account is already logged in";
                        break;
                    case MsgErrorFromServer.ErrorSceneNotReady:
                        messageDialog.Message = "Scene server is not ready";
                        break;
                    case MsgErrorFromServer.ErrorCharacterNameAlreadyExists:
                        messageDialog.Message = "Character name already exists";
                        break;
                    case MsgErrorFromServer.ErrorDatabase:
                        messageDialog.Message = "Database error";
                        break;
                }
                messageDialog.Show();
            }
        }

        /// <summary>
        /// Both controllers are hidden first, so afterwards only the one matching the state is
        /// active, or neither for any other state; ResetScene is called on the one shown.
        /// </summary>
        protected virtual void OnGameStateChanged(GameState state)
        {
            UILobbyController.Singleton.gameObject.SetActive(false);
            UIInGameController.Singleton.gameObject.SetActive(false);
            switch (state)
            {
                case GameState.Lobby:
                    UILobbyController.Singleton.gameObject.SetActive(true);
                    UILobbyController.Singleton.ResetScene();
                    break;
                case GameState.Play:
                    UIInGameController.Singleton.gameObject.SetActive(true);
                    UIInGameController.Singleton.ResetScene();
                    break;
            }
        }

        /// <summary>
        /// Marks the lobby as entering play and starts fading to black; the matching fade-out comes
        /// from OnSetMe.
        /// </summary>
        protected virtual void OnGameServerReceived(string sceneName, string networkAddress, int networkPort)
        {
            UILobbyController.Singleton.sceneState = UILobbyController.SceneState.Play;
            blackFade.FadeIn();
        }

        /// <summary>
        /// Returns the started coroutine so a caller can yield on it until WaitForFadeIn finishes.
        /// </summary>
        protected virtual Coroutine OnChangeSceneStart(string sceneName)
        {
            blackFade.FadeIn();
            return StartCoroutine(WaitForFadeIn());
        }

        /// <summary>
        /// Only a change to the login scene fades out here. Other scenes return null and leave the
        /// fade-out to OnSetMe.
        /// </summary>
        protected virtual Coroutine OnChangeSceneEnd(string sceneName)
        {
            if (sceneName.Equals(GlobalNetworkManager.LoginScene))
            {
                blackFade.FadeOut();
                return StartCoroutine(WaitForFadeOut());
            }
            return null;
        }

        protected virtual void OnSetMe(PlayerCharacterHandler me)
        {
            blackFade.FadeOut();
        }

        /// <summary>
        /// Hides both UIs, polls once per frame until the fade-in reports done, then waits two more
        /// seconds.
        /// </summary>
        private IEnumerator WaitForFadeIn()
        {
            UILobbyController.Singleton.gameObject.SetActive(false);
            UIInGameController.Singleton.gameObject.SetActive(false);
            while (blackFade.CurrentFadeState != UIBlackFade.FadeState.FadeInDone)
            {
                yield return 0;
            }
            yield return new WaitForSeconds(2f);
        }

        /// <summary>
        /// Restores the UI for the current global state before waiting, so the right controller is
        /// already active while the screen fades out.
        /// </summary>
        private IEnumerator WaitForFadeOut()
        {
            OnGameStateChanged(GlobalNetworkManager.State);
            while (blackFade.CurrentFadeState != UIBlackFade.FadeState.FadeOutDone)
            {
                yield return 0;
            }
        }
    }
}
