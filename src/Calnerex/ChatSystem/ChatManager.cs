/*
 * Relays chat between logged-in users on the server and records received lines on the client. On
 * the server, AddChatUser maps a connection to a display name. Only mapped connections can post,
 * and each post is stamped with the stored name and sent to every mapped connection, the poster
 * included. On the client, lines go out through client, the login reply sets UserName, and each
 * relayed MsgChat becomes a ChatMessage that is stored and passed to onReceiveMessage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Calnerex.ChatSystem
{
    /// <summary>
    /// Server: keeps the logged-in chat users by connection and relays each of their messages to all of them.
    /// Client: keeps the received messages and raises onReceiveMessage.
    /// </summary>
    public class ChatManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last ChatManager to wake is the one held here.
        /// </summary>
        public static ChatManager Singleton { get; protected set; }
        public static Action<ChatManager, ChatMessage> onReceiveMessage;
        public ChatChannelData defaultChannel = new ChatChannelData();
        public NetworkClient client;

        public string UserName { get; protected set; }

        /// <summary>
        /// Created on first read through Users, so Users never returns null.
        /// </summary>
        protected Dictionary<NetworkConnection, string> users;
        public Dictionary<NetworkConnection, string> Users
        {
            get
            {
                if (users == null)
                    users = new Dictionary<NetworkConnection, string>();
                return users;
            }
        }

        protected List<ChatMessage> messages;
        public List<ChatMessage> Messages
        {
            get
            {
                if (messages == null)
                    messages = new List<ChatMessage>();
                return messages;
            }
        }

        protected virtual void Awake()
        {
            Singleton = this;
        }

        #region Server
        /// <summary>
        /// Adding a connection that is already mapped replaces its name. The login reply goes only
        /// to that connection.
        /// </summary>
        public void AddChatUser(NetworkConnection conn, string userId, string name)
        {
            Users[conn] = name;
            var msg = new MsgChatLoginSuccessFromServer();
            msg.userId = userId;
            msg.name = name;
            conn.Send(MsgChatLoginSuccessFromServer.MsgId, msg);
        }

        public void RemoveChatUser(NetworkConnection conn)
        {
            Users.Remove(conn);
        }

        public void OnServerChatReceive(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<MsgChat>();
            string name;
            // Only logged-in users chat; the sender is the name they logged in with.
            if (!Users.TryGetValue(netMsg.conn, out name))
                return;
            // The sender the client sent, if any, is replaced with the name stored at login.
            msg.sender = name;
            // The poster is included, so a sender only sees its own line when the server echoes it
            // back; ClientChatSend does not add to Messages.
            foreach (var conn in Users.Keys)
                conn.Send(MessageTypes.ServerChat, msg);
        }
        #endregion

        #region Client
        public void ClientChatSend(string channelId, string message)
        {
            // Nothing is sent without a client or for an empty line. An empty channel id falls
            // back to the default channel.
            if (client == null || string.IsNullOrEmpty(message))
                return;
            var msg = new MsgChat();
            msg.channelId = string.IsNullOrEmpty(channelId) ? defaultChannel.channelId : channelId;
            msg.message = message;
            client.connection.Send(MessageTypes.ClientChat, msg);
        }

        public void OnClientLoginSuccess(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<MsgChatLoginSuccessFromServer>();
            UserName = msg.name;
        }

        public void OnClientChatReceive(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<MsgChat>();
            var chatMessage = new ChatMessage();
            // A line on the default channel shares the defaultChannel instance. Any other id gets
            // a new ChatChannelData with the default key.
            chatMessage.channelData = msg.channelId == defaultChannel.channelId ? defaultChannel : new ChatChannelData() { channelId = msg.channelId };
            chatMessage.sender = msg.sender;
            chatMessage.message = msg.message;
            chatMessage.receiveTime = Time.unscaledTime;
            Messages.Add(chatMessage);
            if (onReceiveMessage != null)
                onReceiveMessage(this, chatMessage);
        }
        #endregion
    }
}
