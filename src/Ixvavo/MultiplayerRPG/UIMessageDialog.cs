/*
 * A dialog whose title, message and yes-button text are read from and written to optional Text
 * labels. An unassigned label reads as an empty string and ignores writes. The three buttons are
 * shown or hidden by activating their own GameObjects, and Awake makes Hide the click listener of
 * each assigned button, so every button closes the dialog.
 */
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    /// <summary>
    /// A message box; any of its buttons closes it.
    /// </summary>
    public class UIMessageDialog : UIBase
    {
        public Text labelTitle;
        public Text labelMessage;
        public Button buttonYes;
        public Button buttonNo;
        public Button buttonCancel;
        public Text labelButtonYes;

        public string Title
        {
            get { return labelTitle != null ? labelTitle.text : string.Empty; }
            set { if (labelTitle != null) labelTitle.text = value; }
        }

        public string Message
        {
            get { return labelMessage != null ? labelMessage.text : string.Empty; }
            set { if (labelMessage != null) labelMessage.text = value; }
        }

        public string ButtonYesText
        {
            get { return labelButtonYes != null ? labelButtonYes.text : string.Empty; }
            set { if (labelButtonYes != null) labelButtonYes.text = value; }
        }

        public bool IsShowButtonYes
        {
            get { return IsShowButton(buttonYes); }
            set { ShowButton(buttonYes, value); }
        }

        public bool IsShowButtonNo
        {
            get { return IsShowButton(buttonNo); }
            set { ShowButton(buttonNo, value); }
        }

        public bool IsShowButtonCancel
        {
            get { return IsShowButton(buttonCancel); }
            set { ShowButton(buttonCancel, value); }
        }

        private void Awake()
        {
            // SetListener first removes any listeners added in code before this point; listeners
            // added in code afterwards run alongside Hide.
            foreach (var button in new[] { buttonYes, buttonNo, buttonCancel })
            {
                if (button != null)
                    button.onClick.SetListener(Hide);
            }
        }

        private bool IsShowButton(Button button)
        {
            // activeSelf ignores parents, so a button still counts as shown here while the dialog
            // itself is hidden.
            return button != null && button.gameObject.activeSelf;
        }

        private void ShowButton(Button button, bool isShow)
        {
            if (button != null)
                button.gameObject.SetActive(isShow);
        }
    }
}
