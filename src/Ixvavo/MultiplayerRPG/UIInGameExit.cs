/*
 * Controls the in-game exit menu. Start wires the exit, continue and respawn buttons, and Update
 * shows the respawn button only while the local player is dead. The handlers hide the menu before
 * stopping the host or respawning.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    public class UIInGameExit : UIBase
    {
        public Button exitButton;
        public Button continueButton;
        public Button respawnButton;

        private void Start()
        {
            if (exitButton != null)
            {
                exitButton.onClick.SetListener(OnClickExit);
            }
            if (continueButton != null)
            {
                continueButton.onClick.SetListener(Hide);
            }
            if (respawnButton)
            {
                respawnButton.onClick.SetListener(OnClickRespawn);
            }
        }

        private void Update()
        {
            if (respawnButton == null || PlayerCharacterHandler.Me == null)
                return;

            // Show respawn button only when dead
            respawnButton.gameObject.SetActive(PlayerCharacterHandler.Me.IsDead());
        }

        public void OnClickExit()
        {
            Hide();
            GlobalNetworkManager.Singleton.StopHost();
        }

        public void OnClickRespawn()
        {
            Hide();
            // Death is checked again at click time, so a click while the character is alive only
            // closes the menu.
            if (PlayerCharacterHandler.Me.IsDead())
            {
                PlayerCharacterHandler.Me.Respawn();
            }
        }
    }
}
