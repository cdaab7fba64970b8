/*
 * One selectable option of an NPC talk dialog: it shows the option's message and, when clicked,
 * reports the dialog and menu positions to the local player's NPC talk handler.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    public class UINpcDialogMenu : UIBase
    {
        public Text labelMessage;

        protected NpcDialogMenu menu;
        protected int dialogIndex;
        protected int menuIndex;

        public void Setup(int dialogIndex, int menuIndex, NpcDialogMenu menu)
        {
            this.dialogIndex = dialogIndex;
            this.menuIndex = menuIndex;
            this.menu = menu;
            if (labelMessage != null)
                labelMessage.text = menu.message;
        }

        public void OnMenuClick()
        {
            // Only the two indices are sent; the menu object is used just for the label.
            PlayerCharacterHandler.Me.NpcTalkHandler.SelectNpcDialogMenu(dialogIndex, menuIndex);
        }
    }
}
