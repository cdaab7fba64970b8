/*
 * Base for a Unity panel that shows one NPC dialog entry. A controller is passed in through Init,
 * Setup stores the entry and fills the labels before subclass logic runs, Clear blanks them, and
 * Show/Hide toggle the GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    public abstract class UINpcDialogLayoutBase : MonoBehaviour
    {
        /// <summary>
        /// Both labels are optional; a null label is skipped.
        /// </summary>
        public Text labelTitle;
        public Text labelMessage;

        protected int dialogIndex;
        protected NpcDialog dialog;
        protected UINpcDialogController controller;
        
        protected abstract void SetupLogic(int dialogIndex, NpcDialog dialog);
        protected abstract void ClearLogic();

        public void Init(UINpcDialogController controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// The dialog must not be null, since its title and message are read directly.
        /// </summary>
        public void Setup(int dialogIndex, NpcDialog dialog)
        {
            this.dialogIndex = dialogIndex;
            this.dialog = dialog;
            if (labelTitle != null)
                labelTitle.text = dialog.title;
            if (labelMessage != null)
                labelMessage.text = dialog.message;
            // Runs last, so the subclass sees the stored index and dialog and the filled labels.
            SetupLogic(dialogIndex, dialog);
        }

        public void Clear()
        {
            if (labelTitle != null)
                labelTitle.text = string.Empty;
            if (labelMessage != null)
                labelMessage.text = string.Empty;
            // The stored index and dialog are not reset here.
            ClearLogic();
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
