/*
 * Shows one chat row: UpdateData writes chatMessage.GetMessage() into labelMessage, and
 * UpdateLogic destroys the row once chatMessage becomes null. _chatMessage holds the message last
 * applied by UpdateDirty, so assigning a different message marks the row dirty. IsEmpty stays true
 * until the first message is applied.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Calnerex.ChatSystem
{
    public class UIChatMessage : UIUpdatingData
    {
        public UIChatController chatController;
        public ChatMessage chatMessage;
        public Text labelMessage;
        private ChatMessage _chatMessage;

        protected override void UpdateLogic()
        {
            base.UpdateLogic();
            if (chatMessage == null)
            {
                Destroy(gameObject);
                return;
            }
        }

        protected override bool IsEmpty()
        {
            return _chatMessage == null;
        }

        protected override bool IsDirty()
        {
            return _chatMessage != chatMessage;
        }

        protected override void UpdateDirty()
        {
            _chatMessage = chatMessage;
        }

        protected override void UpdateData()
        {
            if (labelMessage != null)
                labelMessage.text = chatMessage.GetMessage();
        }

        protected override void Clear()
        {
            if (labelMessage != null)
                labelMessage.text = string.Empty;
        }

        public void OnSenderClick()
        {
            if (chatController != null && chatController.messageInputField != null)
                chatController.messageInputField.text = chatMessage.channelData.GetChannelKeyMessage(chatMessage);
        }
    }
}
