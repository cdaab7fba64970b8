/*
 * Context menu for another player: Setup records the target and shows its name, and each action
 * button hides the menu and, if the local player is alive, sends a trade or duel request.
 */
using Ixvavo.MultiplayerRPG;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    public class UIPlayerContextMenu : UIBase
    {
        public Text labelTargetCharacterName;
        public Button tradeButton;
        public Button duelButton;
        public Button cancelButton;

        protected PlayerCharacterHandler targetPlayer;

        private void Start()
        {
            if (tradeButton != null)
                tradeButton.onClick.SetListener(OnClickTrade);

            // Unity's object truth test also treats a destroyed button as missing.
            if (duelButton)
                duelButton.onClick.SetListener(OnClickDuel);

            if (cancelButton != null)
                cancelButton.onClick.SetListener(Hide);
        }

        public void Setup(PlayerCharacterHandler targetPlayer)
        {
            this.targetPlayer = targetPlayer;
            // The target is stored even when null; only the name label is skipped.
            if (targetPlayer == null)
                return;

            if (labelTargetCharacterName != null)
                labelTargetCharacterName.text = targetPlayer.Status.CharacterName;
        }

        public void OnClickTrade()
        {
            Hide();
            if (!PlayerCharacterHandler.Me.IsDead())
                PlayerCharacterHandler.Me.TradeHandler.SendTradeRequest();
        }

        public void OnClickDuel()
        {
            Hide();
            if (!PlayerCharacterHandler.Me.IsDead())
                PlayerCharacterHandler.Me.DuelHandler.SendDuelRequest();
        }
    }
}
