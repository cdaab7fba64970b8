/*
 * Asks the local player to accept or decline a trade request from another player. Setup stores the
 * requesting player and shows their name. Each button hides the prompt first, then sends the
 * answer through the local player's trade handler.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    public class UITradeRequest : UIBase
    {
        public Text labelCharacterName;
        public Button acceptButton;
        public Button declineButton;

        protected PlayerCharacterHandler targetPlayer;

        private void Start()
        {
            if (acceptButton != null)
                acceptButton.onClick.SetListener(OnClickAccept);
            if (declineButton != null)
                declineButton.onClick.SetListener(OnClickDecline);
        }

        public void Setup(PlayerCharacterHandler targetPlayer)
        {
            this.targetPlayer = targetPlayer;
            // A null requester is stored, but the label is left as it was.
            if (targetPlayer == null)
                return;
            if (labelCharacterName != null)
                labelCharacterName.text = targetPlayer.Status.CharacterName;
        }

        public void OnClickAccept()
        {
            Hide();
            // The prompt closes even when the local player is dead, but no answer is sent in that
            // case.
            if (!PlayerCharacterHandler.Me.IsDead())
                PlayerCharacterHandler.Me.TradeHandler.AcceptTrade(targetPlayer);
        }

        public void OnClickDecline()
        {
            Hide();
            if (!PlayerCharacterHandler.Me.IsDead())
                PlayerCharacterHandler.Me.TradeHandler.DeclineTrade(targetPlayer);
        }
    }
}
