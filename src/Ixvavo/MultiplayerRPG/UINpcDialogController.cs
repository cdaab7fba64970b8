/*
 * Shows the part of an NPC conversation that matches the dialog's type. Setup first clears and
 * hides all three layouts. It then passes the dialog and its index to the Talk, Shop or Quest
 * layout that matches and shows only that one. A missing layout or any other type leaves all of
 * them hidden.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public class UINpcDialogController : UIBase
    {
        [Header("UI Layout")]
        public UINpcMessageDialogLayout talkDialogLayout;
        public UINpcShopDialogLayout shopDialogLayout;
        public UINpcQuestDialogLayout questDialogLayout;

        /// <summary>
        /// Current dialog and its index, kept from the last Setup call.
        /// </summary>
        protected NpcDialog dialog;
        protected int dialogIndex;

        public void Setup(int dialogIndex, NpcDialog dialog)
        {
            this.dialogIndex = dialogIndex;
            this.dialog = dialog;
            // Clearing first removes the previous dialog's spawned menus or sale items before the
            // new layout fills its container.
            ClearDialog();
            switch (dialog.type)
            {
                case NpcDialog.DialogType.Talk:
                    if (talkDialogLayout != null)
                    {
                        talkDialogLayout.Setup(dialogIndex, dialog);
                        talkDialogLayout.Show();
                    }
                    break;
                case NpcDialog.DialogType.Shop:
                    if (shopDialogLayout != null)
                    {
                        shopDialogLayout.Setup(dialogIndex, dialog);
                        shopDialogLayout.Show();
                    }
                    break;
                case NpcDialog.DialogType.Quest:
                    if (questDialogLayout != null)
                    {
                        questDialogLayout.Setup(dialogIndex, dialog);
                        questDialogLayout.Show();
                    }
                    break;
            }
        }

        public void ClearDialog()
        {
            // Each layout is emptied and hidden independently; unassigned layouts are skipped.
            if (talkDialogLayout != null)
            {
                talkDialogLayout.Clear();
                talkDialogLayout.Hide();
            }
            if (shopDialogLayout != null)
            {
                shopDialogLayout.Clear();
                shopDialogLayout.Hide();
            }
            if (questDialogLayout != null)
            {
                questDialogLayout.Clear();
                questDialogLayout.Hide();
            }
        }

        public void HideAndUnsetTarget()
        {
            Hide();
            // Also clears the local player's current target, not only the panel.
            PlayerCharacterHandler.Me.currentTarget = null;
        }
    }
}
