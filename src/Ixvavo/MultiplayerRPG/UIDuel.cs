/*
 * Duel panel for the local player. Setup hides the result messages, clears the timer and shows the
 * opponent's name. LateUpdate then shows the time since the duel was accepted, until Finish sets
 * isFinish. Finish waits a frame, shows the win, lose or draw object for the result code, and
 * hides the panel two seconds later. A later duel needs Setup again, because only Setup resets
 * isFinish.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Ixvavo.MultiplayerRPG
{
    public class UIDuel : UIBase
    {
        public Text labelTargetCharacterName;
        public Text labelDuelCountDown;
        public GameObject winMessage;
        public GameObject loseMessage;
        public GameObject drawMessage;
        private bool isFinish;

        public PlayerCharacterHandler TargetPlayer
        {
            // Read through PlayerCharacterHandler.Me on every access, not cached.
            get { return PlayerCharacterHandler.Me.DuelHandler.TargetPlayer; }
        }

        public PlayerCharacterHandler CurrentPlayer
        {
            get { return PlayerCharacterHandler.Me; }
        }

        private void LateUpdate()
        {
            if (TargetPlayer == null || isFinish)
                return;

            if (labelDuelCountDown != null)
                labelDuelCountDown.text = StringUtils.FloatToTimeFormat(GameNetworkManager.ServerTime - CurrentPlayer.DuelHandler.lastMatchAcceptTime, "#0:00.000");
        }

        public void Setup()
        {
            if (winMessage != null)
                winMessage.SetActive(false);
            if (loseMessage != null)
                loseMessage.SetActive(false);
            if (drawMessage != null)
                drawMessage.SetActive(false);
            if (labelDuelCountDown != null)
                labelDuelCountDown.text = string.Empty;

            // With no target, the panel stays cleared and isFinish keeps its previous value.
            if (TargetPlayer == null)
                return;

            if (labelTargetCharacterName != null)
                labelTargetCharacterName.text = TargetPlayer.Status.CharacterName;

            isFinish = false;
        }

        public void Finish(short result)
        {
            isFinish = true;
            StartCoroutine(_Finish(result));
        }

        private IEnumerator _Finish(short result)
        {
            // Wait a frame to make sure that data already loaded
            yield return null;
            GameObject targetMessage = null;
            // Any code other than the win or lose constant shows the draw message.
            switch (result)
            {
                case PlayerDuelHandler.DuelResultWin:
                    targetMessage = winMessage;
                    break;
                case PlayerDuelHandler.DuelResultLose:
                    targetMessage = loseMessage;
                    break;
                default:
                    targetMessage = drawMessage;
                    break;
            }
            if (targetMessage != null)
                targetMessage.SetActive(true);

            yield return new WaitForSeconds(2f);
            Hide();
        }
    }
}
