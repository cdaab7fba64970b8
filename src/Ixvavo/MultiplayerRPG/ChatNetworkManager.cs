/*
 * Runs chat networking on both sides and routes chat messages to the shared ChatManager. As a
 * server it registers chat and token-login handlers, and on start it connects out to the login
 * server through the external manager. As a client, LoginToChatServer caches the credentials; if
 * no client exists yet, it starts one and OnClientConnect replays the login. On the server, a
 * login request adds the connection as a chat user at once under Multiplayer hosting, or only
 * after token and character-ownership checks under MMO hosting. A disconnect removes the user
 * again.
 */
using Calnerex.ChatSystem;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class ChatNetworkManager : NetworkManagerSimple
    {
        public static ChatNetworkManager Singleton { get; protected set; }
        public string machineNetworkAddress;
        public ChatManager chatManager;

        /// <summary>
        /// Set when LoginToChatServer has to start a client first; OnClientConnect sends the cached
        /// login once and then clears it.
        /// </summary>
        protected bool loginOnConnect;
        /// <summary>
        /// These four fields cache the last login arguments so that a login deferred until connect
        /// can still be sent.
        /// </summary>
        protected string playerId;
        protected string loginToken;
        protected string characterId;
        protected string characterName;
        protected ChatNetworkExternalManager externalManager;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ChatNetworkExternalManager ExternalManager
        {
            get
            {
                if (externalManager == null)
                    externalManager = new ChatNetworkExternalManager(this);
                return externalManager;
            }
        }

        /// <summary>
        /// Keeps only the first instance: a later duplicate destroys its own GameObject, and the
        /// survivor persists across scene loads.
        /// </summary>
        protected virtual void Awake()
        {
            if (Singleton != null)
            {
                Destroy(gameObject);
                return;
            }
            DontDestroyOnLoad(gameObject);
            Singleton = this;
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            // Runs after the base server start, so the login client only begins once this server
            // is up.
            ExternalManager.StartLoginClient();
        }

        protected override void RegisterServerMessages()
        {
            base.RegisterServerMessages();
            // Binding these handlers dereferences chatManager, so it must be assigned before the
            // server registers its messages.
            server.RegisterHandler(MessageTypes.ClientChat, chatManager.OnServerChatReceive);
            server.RegisterHandler(MsgChatLoginRequestWithTokenFromClient.MsgId, OnServerLoginRequest);
        }

        protected override void RegisterClientMessages(NetworkClient client)
        {
            base.RegisterClientMessages(client);
            // The client-side handlers also go to chatManager, which receives both chat broadcasts
            // and the login-success reply.
            client.RegisterHandler(MessageTypes.ServerChat, chatManager.OnClientChatReceive);
            client.RegisterHandler(MsgChatLoginSuccessFromServer.MsgId, chatManager.OnClientLoginSuccess);
        }

        public override void OnServerDisconnect(NetworkConnection conn)
        {
            base.OnServerDisconnect(conn);
            // Remove user from chat system
            RemoveChatUser(conn);
        }

        public override void OnClientConnect(NetworkConnection conn)
        {
            base.OnClientConnect(conn);
            // Reacts only to this manager's own client connection: the client is handed to
            // chatManager for sending, and a pending login runs at most once.
            if (client != null && client.connection == conn)
            {
                chatManager.client = client;
                if (loginOnConnect)
                {
                    LoginToChatServer(playerId, loginToken, characterId, characterName);
                    loginOnConnect = false;
                }
            }
        }

        public void AddChatUser(NetworkConnection conn, string userId, string name)
        {
            chatManager.AddChatUser(conn, userId, name);
        }

        public void RemoveChatUser(NetworkConnection conn)
        {
            chatManager.RemoveChatUser(conn);
        }

        public void LoginToChatServer(string playerId, string loginToken, string characterId, string characterName)
        {
            this.playerId = playerId;
            this.loginToken = loginToken;
            this.characterId = characterId;
            this.characterName = characterName;
            // When a client already exists, the request is sent straight away and loginOnConnect
            // stays unchanged.
            if (client == null)
            {
                // If not connected, set login on connect to true
                loginOnConnect = true;
                // Connect to server
                StartClient();
            }
            else
            {
                // It is connected, send login request to server
                MsgChatLoginRequestWithTokenFromClient m = new MsgChatLoginRequestWithTokenFromClient();
                m.playerId = playerId;
                m.loginToken = loginToken;
                // characterId travels as userId and characterName as name, which is how
                // OnServerLoginRequest reads them back.
                m.userId = characterId;
                m.name = characterName;
                client.connection.Send(MsgChatLoginRequestWithTokenFromClient.MsgId, m);
            }
        }

        /// <summary>
        /// Under Multiplayer hosting the id and name are accepted as sent. Under MMO hosting the
        /// token is checked and the character loaded, and the stored name is used only if the
        /// character belongs to that player. A failed MMO check adds nothing and sends no reply,
        /// and other host types do nothing.
        /// </summary>
        protected void OnServerLoginRequest(NetworkMessage netMsg)
        {
            MsgChatLoginRequestWithTokenFromClient msg = netMsg.ReadMessage<MsgChatLoginRequestWithTokenFromClient>();
            string playerId = msg.playerId;
            string loginToken = msg.loginToken;
            string characterId = msg.userId;
            string characterName = msg.name;
            // Validating
            if (GlobalNetworkManager.Singleton.hostType == HostType.Multiplayer)
            {
                AddChatUser(netMsg.conn, characterId, characterName);
            }
            else if (GlobalNetworkManager.Singleton.hostType == HostType.MMO)
            {
                GlobalNetworkManager.CheckLoginToken(netMsg.conn, playerId, loginToken, delegate (bool isSuccess)
                {
                    if (isSuccess)
                    {
                        BaseDatabaseHandler databaseHandler = GlobalNetworkManager.DatabaseHandler;
                        databaseHandler.GetCharacter(characterId, delegate (CharacterDatabase character)
                        {
                            // A missing character, or one owned by a different player id, is
                            // ignored without a reply.
                            if (character != null && character.PlayerId == playerId)
                                AddChatUser(netMsg.conn, characterId, character.CharacterName);
                        });
                    }
                });
            }
        }
    }
}
