/*
 * Start-panel buttons: each reads the address and credentials from its input fields and hands them
 * to UILobbyController.Singleton to host, join or run a server.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    public class UILobbyStartScene : MonoBehaviour
    {
        public InputField inputNetworkAddress;
        public InputField inputUsername;
        public InputField inputPassword;

        public virtual void OnHostButtonClick()
        {
            var username = string.Empty;
            var password = string.Empty;
            if (inputUsername != null)
                username = inputUsername.text;
            if (inputPassword != null)
                password = inputPassword.text;
            UILobbyController.Singleton.HostAndPlay(username, password);
        }

        public virtual void OnJoinButtonClick()
        {
            // The address field is read without a null check, unlike the credential fields, so it
            // must be assigned for Join to work.
            var networkAddress = inputNetworkAddress.text;
            var username = string.Empty;
            var password = string.Empty;
            if (inputUsername != null)
                username = inputUsername.text;
            if (inputPassword != null)
                password = inputPassword.text;
            UILobbyController.Singleton.Join(networkAddress, username, password);
        }

        public virtual void OnServerButtonClick()
        {
            UILobbyController.Singleton.Server();
        }
    }
}
