/*
 * Prompt for an incoming duel request. Setup stores the requesting player and shows their name,
 * and the accept and decline buttons hide the prompt, then pass that stored player to the local
 * player's DuelHandler.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    public class UIDuelRequest : UIBase
    {
        public Text labelCharacterName;
        public Button acceptButton;
        public Button declineButton;

        protected PlayerCharacterHandler targetPlayer;

        private void Start()
        {
            if (acceptButton != null)
                acceptButton.onClick.SetListener(OnClickAccept);
            if (declineButton)
                declineButton.onClick.SetListener(OnClickDecline);
        }

        public void Setup(PlayerCharacterHandler targetPlayer)
        {
            this.targetPlayer = targetPlayer;
            // A null target is still stored, but the name label keeps its old text.
            if (targetPlayer == null)
                return;

            if (labelCharacterName != null)
                labelCharacterName.text = targetPlayer.Status.CharacterName;
        }

        public void OnClickAccept()
        {
            Hide();
            // The prompt closes even when the local character is dead, but no answer is sent in
            // that case.
            if (PlayerCharacterHandler.Me.IsDead())
                return;
            
            PlayerCharacterHandler.Me.DuelHandler.AcceptDuel(targetPlayer);
        }

        public void OnClickDecline()
        {
            Hide();
            if (PlayerCharacterHandler.Me.IsDead())
                return;

            PlayerCharacterHandler.Me.DuelHandler.DeclineDuel(targetPlayer);
        }
    }
}
