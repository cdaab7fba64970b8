/*
 * Lists chat messages from ChatManager as copies of a prototype row inside a scroll container, and
 * sends text typed into the input field to the current channel. New messages arrive through the
 * static onReceiveMessage event, which is subscribed in Awake and removed in OnDestroy. Every
 * message goes through AddChatMessage, which drops any received at or before lastClearTime. When
 * channelId differs from _channelId, UpdateDirty fills an empty channelId from the manager's
 * default channel, and UpdateData rebuilds the list from ChatManager.Singleton.Messages.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Calnerex.ChatSystem
{
    public class UIChatController : UIUpdatingData
    {
        public InputField messageInputField;
        /// <summary>
        /// Releasing any of these keys toggles input focus in UpdateLogic, and holding one down
        /// when editing ends sends the message.
        /// </summary>
        public KeyCode[] enterKeys;
        public UIChatMessage uiChatMessagePrototype;
        public Transform uiChatMessageContainer;
        public ScrollRect containerScrollRect;
        public string channelId;
        /// <summary>
        /// The channel id last applied by UpdateDirty; IsDirty compares it with channelId, so
        /// assigning a new channelId triggers a rebuild.
        /// </summary>
        private string _channelId;
        /// <summary>
        /// Time.unscaledTime of the last ClearMessages call; AddChatMessage compares each message's
        /// receiveTime against it.
        /// </summary>
        private float lastClearTime;
        private List<UIChatMessage> messages;
        public List<UIChatMessage> Messages
        {
            get
            {
                // Created on first access, so callers never see null, even before Awake.
                if (messages == null)
                    messages = new List<UIChatMessage>();
                return messages;
            }
        }
        public string InputMessage
        {
            get
            {
                if (messageInputField == null)
                    return string.Empty;
                return messageInputField.text;
            }
            set
            {
                if (messageInputField != null)
                    messageInputField.text = value;
            }
        }

        protected override void Awake()
        {
            ChatManager.onReceiveMessage += OnReceiveMessage;
            if (messageInputField != null)
            {
                // onEndEdit also fires when the field loses focus without Enter, so the key check
                // keeps a plain click elsewhere from sending.
                messageInputField.onEndEdit.SetListener((value) =>
                {
                    if (UnityUtils.IsAnyKeyDown(enterKeys))
                        SendChatMessage();
                });
            }
        }

        private void OnDestroy()
        {
            ChatManager.onReceiveMessage -= OnReceiveMessage;
        }

        protected override void UpdateLogic()
        {
            base.UpdateLogic();
            // Enter on an unfocused field focuses it, and Enter on a focused empty field unfocuses
            // it. A focused field that holds text is left alone here, because onEndEdit handles
            // the send.
            if (UnityUtils.IsAnyKeyUp(enterKeys))
            {
                if (!IsMessageInputSelect())
                    SelectMessageInput();
                else if (string.IsNullOrEmpty(InputMessage))
                    DeSelectMessageInput();
            }
        }

        protected override bool IsEmpty()
        {
            // Returns false in every case, whatever the message list holds.
            return false;
        }

        protected override bool IsDirty()
        {
            // At start _channelId is null, so even a channelId of "" counts as different and
            // forces the first rebuild.
            return _channelId != channelId;
        }

        protected override void UpdateDirty()
        {
            // For example, with channelId "" and a default channel present, channelId takes the
            // default's id, and _channelId then equals it, so IsDirty turns false until channelId
            // changes again.
            if (string.IsNullOrEmpty(channelId) && ChatManager.Singleton.defaultChannel != null)
                channelId = ChatManager.Singleton.defaultChannel.channelId;
            _channelId = channelId;
        }

        protected void OnReceiveMessage(ChatManager chatManager, ChatMessage chatMessage)
        {
            AddChatMessage(chatMessage);
        }

        protected override void UpdateData()
        {
            // Clear stamps lastClearTime to now; the earlier stamp is put back, so the replay below
            // shows the history received since the player last cleared the messages.
            var clearTime = lastClearTime;
            Clear();
            lastClearTime = clearTime;
            // Replays the manager's whole message list, and AddChatMessage's time check filters
            // out messages received before the last clear.
            for (var i = 0; i < ChatManager.Singleton.Messages.Count; ++i)
            {
                var chatMessage = ChatManager.Singleton.Messages[i];
                AddChatMessage(chatMessage);
            }
        }

        public void SelectMessageInput()
        {
            if (messageInputField != null)
            {
                messageInputField.Select();
                messageInputField.ActivateInputField();
            }
        }

        public void DeSelectMessageInput()
        {
            if (messageInputField != null)
            {
                EventSystem.current.SetSelectedGameObject(null);
                messageInputField.DeactivateInputField();
            }
        }

        public bool IsMessageInputSelect()
        {
            if (messageInputField == null)
                return false;
            return messageInputField.gameObject == EventSystem.current.currentSelectedGameObject;
        }

        public void ChatScrollDown()
        {
            // Pushes the scroll rect with a velocity of (1000, 1000) instead of setting a
            // position, so movement comes from the scroll rect's own motion.
            containerScrollRect.velocity = Vector2.one * 1000f;
        }

        public void AddChatMessage(ChatMessage chatMessage)
        {
            // Without the receiveTime check, a rebuild would bring back every message received
            // before the last clear.
            if (chatMessage == null || chatMessage.receiveTime <= lastClearTime)
                return;
            var newMessage = Instantiate(uiChatMessagePrototype);
            newMessage.chatController = this;
            newMessage.chatMessage = chatMessage;
            // Passing false keeps the prototype's local layout instead of its world position under
            // the container.
            newMessage.transform.SetParent(uiChatMessageContainer, false);
            newMessage.transform.localScale = Vector3.one;
            // Copies take the prototype's active state, so each one is switched on here.
            newMessage.gameObject.SetActive(true);

            Messages.Add(newMessage);
            ChatScrollDown();
        }

        protected override void Clear()
        {
            ClearMessages();
        }

        public void ClearMessages()
        {
            // Taken before the rows are destroyed, so a later replay skips every message received
            // up to this moment.
            lastClearTime = Time.unscaledTime;
            for (var i = 0; i < Messages.Count; ++i)
            {
                Destroy(Messages[i].gameObject);
            }
            Messages.Clear();
            ChatScrollDown();
        }

        public void SendChatMessage()
        {
            if (messageInputField != null)
            {
                ChatManager.Singleton.ClientChatSend(channelId, InputMessage);
                InputMessage = string.Empty;
                // MoveTextEnd(false) puts the caret at the end of the now empty text without
                // selecting anything.
                messageInputField.MoveTextEnd(false);
            }
        }
    }
}
