/*
 * Shows the quest an NPC dialog offers and forwards the player's accept or decline choice together
 * with the dialog index.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    public class UINpcQuestDialogLayout : UINpcDialogLayoutBase
    {
        public UIQuest uiQuestInformation;

        protected override void SetupLogic(int dialogIndex, NpcDialog dialog)
        {
            if (uiQuestInformation != null && dialog.quest != null)
                uiQuestInformation.characterQuest = new CharacterQuest(dialog.quest.name);
        }

        protected override void ClearLogic()
        {
            if (uiQuestInformation != null)
            {
                // Resetting to CharacterQuest.Empty unlinks the quest shown by the last Setup.
                uiQuestInformation.characterQuest = CharacterQuest.Empty;
            }
        }

        public void OnAcceptQuestClick()
        {
            PlayerCharacterHandler.Me.NpcTalkHandler.AcceptNpcQuest(dialogIndex);
        }

        public void OnDeclineQuestClick()
        {
            PlayerCharacterHandler.Me.NpcTalkHandler.DeclineNpcQuest(dialogIndex);
        }
    }
}
