/*
 * Static message handlers for the login server and its clients. Each server handler for login,
 * character create, delete or select first rejects any host type other than MMO (join requires
 * Multiplayer). It then runs a chain of asynchronous database callbacks, one protected step method
 * per stage, ending in either a reply message or ClientSendError. Client handlers parse the
 * server's replies and raise LoginNetworkManager.Events; the game-server reply also points the
 * chat and IAP managers at their servers before joining the game. Connect requests from game, chat
 * and IAP servers are checked against a regenerated token and always answered with a success flag.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class LoginNetworkManagerMessage
    {
        /// <summary>
        /// Answers synchronously: the player counts as logged in when their id is among the
        /// LoginPlayers values. A null callback makes the call a no-op.
        /// </summary>
        protected static void CheckLoggedIn(NetworkConnection conn, string playerId, System.Action<bool> onComplete)
        {
            LoginNetworkManager manager = LoginNetworkManager.Singleton;
            if (onComplete != null)
                onComplete.Invoke(manager.LoginPlayers.ContainsValue(playerId));
        }

        /// <summary>
        /// Logs the decoded error and stops the host only when the server marked the error as
        /// disconnecting; the error event is raised in both cases.
        /// </summary>
        public static void OnClientError(NetworkMessage netMsg)
        {
            MsgErrorFromServer msg = netMsg.ReadMessage<MsgErrorFromServer>();
            Debug.LogError("Client error: " + MsgErrorFromServer.GetErrorCodeToString(msg.errorCode));
            // causesDisconnect mirrors the boolean the server passed to ClientSendError.
            if (msg.causesDisconnect)
                LoginNetworkManager.Singleton.StopHost();
            LoginNetworkManager.Events.RaiseOnClientError(msg);
        }

        /// <summary>
        /// A reply that fails to parse is only logged, so listeners receive no event for it.
        /// </summary>
        public static void OnClientPlayerReceived(NetworkMessage netMsg)
        {
            MsgPlayerReceiveFromServer msg = netMsg.ReadMessage<MsgPlayerReceiveFromServer>();
            PlayerDatabase database = null;
            // Deserialize json to player database
            if (PlayerDatabase.TryParseFromJson(msg.jsonPlayerData, out database))
            {
                LoginNetworkManager.Events.RaiseOnClientPlayerReceived(database);
            }
            else
            {
                Debug.LogError("OnClientPlayerData() can't parse json");
            }
        }

        /// <summary>
        /// The character JSON comes from OnServerCharacterCreate_CreatePlayerCharacter; a failed
        /// parse is only logged.
        /// </summary>
        public static void OnClientCharacterCreated(NetworkMessage netMsg)
        {
            MsgCharacterCreateFromServer msg = netMsg.ReadMessage<MsgCharacterCreateFromServer>();
            CharacterDatabase database = null;
            // Deserialize json to character database
            if (CharacterDatabase.TryParseFromJson(msg.jsonCharacter, out database))
            {
                LoginNetworkManager.Events.RaiseOnClientCharacterCreated(database);
            }
            else
            {
                Debug.LogError("OnClientCharacterCreated() can't parse json");
            }
        }

        /// <summary>
        /// The id is passed through unchanged; the server sends it only after a successful delete.
        /// </summary>
        public static void OnClientCharacterDeleted(NetworkMessage netMsg)
        {
            MsgCharacterDeleteFromServer msg = netMsg.ReadMessage<MsgCharacterDeleteFromServer>();
            string characterId = msg.characterId;
            LoginNetworkManager.Events.RaiseOnClientCharacterDeleted(characterId);
        }

        /// <summary>
        /// Stores the chat and IAP endpoints, raises the game-server event, and then either adds
        /// the local server to its map scene or connects this client to the game server.
        /// </summary>
        public static void OnClientGameServerReceive(NetworkMessage netMsg)
        {
            MsgGameServerReceiveFromServer msg = netMsg.ReadMessage<MsgGameServerReceiveFromServer>();
            string sceneName = msg.sceneName;
            string chatAddress = msg.chatNetworkAddress;
            int chatPort = msg.chatNetworkPort;
            string iapAddress = msg.iapNetworkAddress;
            int iapPort = msg.iapNetworkPort;
            string gameAddress = msg.gameNetworkAddress;
            int gamePort = msg.gameNetworkPort;
            // Each empty address falls back to the login manager's networkAddress, and its port is
            // kept as sent; for example, an empty chat address with port 7000 becomes the login
            // address on port 7000.
            if (string.IsNullOrEmpty(chatAddress))
                chatAddress = LoginNetworkManager.Singleton.networkAddress;
            if (string.IsNullOrEmpty(iapAddress))
                iapAddress = LoginNetworkManager.Singleton.networkAddress;
            if (string.IsNullOrEmpty(gameAddress))
                gameAddress = LoginNetworkManager.Singleton.networkAddress;
            // Only the address and port are stored here; nothing in this method connects the chat
            // or IAP client.
            ChatNetworkManager.Singleton.networkAddress = chatAddress;
            ChatNetworkManager.Singleton.networkPort = chatPort;
            IAPNetworkManager.Singleton.networkAddress = iapAddress;
            IAPNetworkManager.Singleton.networkPort = iapPort;
            LoginNetworkManager.Events.RaiseOnGameServerReceived(sceneName, gameAddress, gamePort);
            // When a server is active in this same process, that server joins its own MapScene
            // instead of connecting out, and the received game address and port are not used.
            if (NetworkServer.active)
            {
                GameNetworkManager.Singleton.ServerAddingToScene(GameNetworkManager.Singleton.MapScene);
            }
            else
            {
                GameNetworkManager.Singleton.ConnectToHost(sceneName, gameAddress, gamePort);
            }
        }

        /// <summary>
        /// Requires MMO hosting, otherwise it sends a disconnecting error. The login then runs in
        /// this order: validate the credentials (which may create the account), load the player by
        /// username, refuse if already logged in, save a fresh login token, and finally register
        /// the connection and send the player data.
        /// </summary>
        public static void OnServerLogin(NetworkMessage netMsg)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            HostType hostType = GlobalNetworkManager.Singleton.hostType;
            BaseDatabaseHandler databaseHandler = GlobalNetworkManager.DatabaseHandler;
            // Status validation
            if (hostType != HostType.MMO)
            {
                // Error log
                networkManager.ClientSendError(netMsg.conn, MsgErrorFromServer.ErrorInvalidHostType, true);
                return;
            }
            // The message is read once here and the parsed object is handed to LoginValidation, so
            // the reader is not read twice.
            MsgLoginFromClient msg = netMsg.ReadMessage<MsgLoginFromClient>();
            string username = msg.username;
            // Validation may finish in a database callback; the username captured above is used
            // inside it.
            ServerLoginLogic.LoginValidation(netMsg, msg, delegate (bool isValid)
            {
                if (isValid)
                {
                    // Get player database
                    OnServerLogin_GetPlayerByUsername(netMsg, username);
                }
                else
                {
                    networkManager.ClientSendError(netMsg.conn, MsgErrorFromServer.ErrorDatabase, true);
                }
            });
        }

        /// <summary>
        /// Looks up the player record for the validated username; when no record exists, the login
        /// ends with a disconnecting ErrorDatabase.
        /// </summary>
        protected static void OnServerLogin_GetPlayerByUsername(NetworkMessage netMsg, string username)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            BaseDatabaseHandler databaseHandler = GlobalNetworkManager.DatabaseHandler;
            // Get player database
            databaseHandler.GetPlayerByUsername(username, delegate (PlayerDatabase player)
            {
                // If has an account, generate generateToken and save it to database, then send the generateToken to player
                if (player != null)
                {
                    // Validation for login, check if client already logged in
                    OnServerLogin_CheckLoggedIn(netMsg, player);
                }
                else
                {
                    networkManager.ClientSendError(netMsg.conn, MsgErrorFromServer.ErrorDatabase, true);
                }
            });
        }

        /// <summary>
        /// Refuses the login with a disconnecting ErrorAccountLoggedIn when the player id is
        /// already in LoginPlayers. Otherwise it generates a token, sets it on this player object
        /// and saves the player before anything is sent.
        /// </summary>
        protected static void OnServerLogin_CheckLoggedIn(NetworkMessage netMsg, PlayerDatabase player)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            BaseDatabaseHandler databaseHandler = GlobalNetworkManager.Singleton.databaseHandler;
            NetworkConnection conn = netMsg.conn;
            CheckLoggedIn(conn, player.Id, delegate (bool isLoggedIn)
            {
                if (!isLoggedIn)
                {
                    string loginToken = databaseHandler.GenerateLoginToken();
                    // The token is set on the same object that is later saved and serialized for
                    // the client.
                    player.loginToken = loginToken;
                    databaseHandler.SavePlayerDatabase(player, delegate (BaseDatabaseHandler.DatabaseResult success)
                    {
                        OnServerLogin_SavePlayerDatabase(success, conn, player);
                    });
                }
                else
                {
                    networkManager.ClientSendError(conn, MsgErrorFromServer.ErrorAccountLoggedIn, true);
                }
            });
        }

        /// <summary>
        /// On a successful save, the player's required data is brought up to date first, and only
        /// then is the connection recorded in LoginPlayers and the player JSON sent. A failed save
        /// sends a non-disconnecting ErrorDatabase and records no login.
        /// </summary>
        protected static void OnServerLogin_SavePlayerDatabase(BaseDatabaseHandler.DatabaseResult success, NetworkConnection conn, PlayerDatabase player)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            if (success == BaseDatabaseHandler.DatabaseResult.SUCCESS)
            {
                player.UpdateRequireDatabases(delegate ()
                {
                    // From this point, CheckLoggedIn reports this player as logged in.
                    networkManager.LoginPlayers.Add(conn, player.Id);
                    MsgPlayerReceiveFromServer m = new MsgPlayerReceiveFromServer();
                    m.jsonPlayerData = PlayerDatabase.ToJson(player);
                    conn.Send(MsgPlayerReceiveFromServer.MsgId, m);
                });
            }
            else
            {
                // Unable to save player database
                networkManager.ClientSendError(conn, MsgErrorFromServer.ErrorDatabase, false);
            }
        }

        /// <summary>
        /// Checks run in this order: host type, whether the data name exists and is
        /// player-creatable, the login token, then name uniqueness. A new character is created with
        /// full HP and mana and returned as JSON.
        /// </summary>
        public static void OnServerCharacterCreate(NetworkMessage netMsg)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            HostType hostType = GlobalNetworkManager.Singleton.hostType;
            BaseDatabaseHandler databaseHandler = GlobalNetworkManager.DatabaseHandler;
            // Status validation
            if (hostType != HostType.MMO)
            {
                // Error log
                networkManager.ClientSendError(netMsg.conn, MsgErrorFromServer.ErrorInvalidHostType, true);
                return;
            }
            MsgCharacterCreateFromClient msg = netMsg.ReadMessage<MsgCharacterCreateFromClient>();
            string playerId = msg.playerId;
            string loginToken = msg.loginToken;
            string dataName = msg.dataName;
            string name = msg.name;

            // Validate data name
            if (!GameNetworkManagerConfig.CharacterDataMap.ContainsKey(dataName) ||
                !GameNetworkManagerConfig.CharacterDataMap[dataName].canPlayerCreate)
            {
                // Error log
                networkManager.ClientSendError(netMsg.conn, MsgErrorFromServer.ErrorDatabase, false);
                return;
            }

            OnServerCharacterCreate_CheckLoginToken(netMsg.conn, playerId, loginToken, dataName, name);
        }

        protected static void OnServerCharacterCreate_CheckLoginToken(NetworkConnection conn, string playerId, string loginToken, string dataName, string name)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            BaseDatabaseHandler databaseHandler = GlobalNetworkManager.DatabaseHandler;
            // A failed token check is answered with ErrorDatabase rather than a token-specific
            // code, and the connection is kept.
            GlobalNetworkManager.CheckLoginToken(conn, playerId, loginToken, delegate (bool isSuccess)
            {
                if (isSuccess)
                {
                    databaseHandler.IsCharacterNameExists(name, delegate (bool isExists)
                    {
                        OnServerCharacterCreate_CheckCharacterName(conn, isExists, playerId, dataName, name);
                    });
                }
                else
                {
                    // Error log
                    networkManager.ClientSendError(conn, MsgErrorFromServer.ErrorDatabase, false);
                }
            });
        }

        protected static void OnServerCharacterCreate_CheckCharacterName(NetworkConnection conn, bool isNameExists, string playerId, string dataName, string name)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            BaseDatabaseHandler databaseHandler = GlobalNetworkManager.DatabaseHandler;
            // Create a character
            if (!isNameExists)
            {
                CharacterDatabase character = new CharacterDatabase();
                character.DataName = dataName;
                character.CharacterName = name;
                // HP and mana are read from StatusCalculation after DataName is assigned, and set
                // to its maxima.
                character.CurrentHp = character.StatusCalculation.MaxHp;
                character.CurrentMana = character.StatusCalculation.MaxMana;
                databaseHandler.CreatePlayerCharacter(playerId, character, delegate (BaseDatabaseHandler.DatabaseResult success)
                {
                    OnServerCharacterCreate_CreatePlayerCharacter(success, conn, character);
                });
            }
            else
            {
                // A duplicate name gets its own error code without the disconnect flag.
                networkManager.ClientSendError(conn, MsgErrorFromServer.ErrorCharacterNameAlreadyExists, false);
            }
        }

        protected static void OnServerCharacterCreate_CreatePlayerCharacter(BaseDatabaseHandler.DatabaseResult success, NetworkConnection conn, CharacterDatabase character)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            // The reply carries the created character as JSON, which the client parses in
            // OnClientCharacterCreated.
            if (success == BaseDatabaseHandler.DatabaseResult.SUCCESS)
            {
                MsgCharacterCreateFromServer m = new MsgCharacterCreateFromServer();
                m.jsonCharacter = CharacterDatabase.ToJson(character);
                conn.Send(MsgCharacterCreateFromServer.MsgId, m);
            }
            else
            {
                // Error log
                networkManager.ClientSendError(conn, MsgErrorFromServer.ErrorDatabase, false);
            }
        }

        /// <summary>
        /// Delete checks run in this order: host type, token, loading the character, confirming it
        /// belongs to playerId, and the delete itself. The character id is then echoed back.
        /// </summary>
        public static void OnServerCharacterDelete(NetworkMessage netMsg)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            HostType hostType = GlobalNetworkManager.Singleton.hostType;
            BaseDatabaseHandler databaseHandler = GlobalNetworkManager.DatabaseHandler;
            // Status validation
            if (hostType != HostType.MMO)
            {
                // Error log
                networkManager.ClientSendError(netMsg.conn, MsgErrorFromServer.ErrorInvalidHostType, true);
                return;
            }
            MsgCharacterDeleteFromClient msg = netMsg.ReadMessage<MsgCharacterDeleteFromClient>();
            string playerId = msg.playerId;
            string loginToken = msg.loginToken;
            string characterId = msg.characterId;
            OnServerCharacterDelete_CheckLoginToken(netMsg.conn, playerId, loginToken, characterId);
        }

        protected static void OnServerCharacterDelete_CheckLoginToken(NetworkConnection conn, string playerId, string loginToken, string characterId)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            BaseDatabaseHandler databaseHandler = GlobalNetworkManager.DatabaseHandler;
            GlobalNetworkManager.CheckLoginToken(conn, playerId, loginToken, delegate (bool isSuccess)
            {
                if (isSuccess)
                {
                    databaseHandler.GetCharacter(characterId, delegate (CharacterDatabase character)
                    {
                        // A missing character and a character of another player get the same
                        // ErrorDatabase reply, so only the owner's own characters are deleted.
                        if (character != null && character.PlayerId == playerId)
                        {
                            databaseHandler.DeleteCharacterDatabase(character, delegate (BaseDatabaseHandler.DatabaseResult success)
                            {
                                OnServerCharacterDelete_DeletePlayerCharacter(success, conn, characterId);
                            });
                        }
                        else
                        {
                            // Error log
                            networkManager.ClientSendError(conn, MsgErrorFromServer.ErrorDatabase, false);
                        }
                    });
                }
                else
                {
                    // Error log
                    networkManager.ClientSendError(conn, MsgErrorFromServer.ErrorDatabase, false);
                }
            });
        }

        protected static void OnServerCharacterDelete_DeletePlayerCharacter(BaseDatabaseHandler.DatabaseResult success, NetworkConnection conn, string characterId)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            if (success == BaseDatabaseHandler.DatabaseResult.SUCCESS)
            {
                MsgCharacterDeleteFromServer m = new MsgCharacterDeleteFromServer();
                m.characterId = characterId;
                // The client raises its deleted event with this id.
                conn.Send(MsgCharacterDeleteFromServer.MsgId, m);
            }
            else
            {
                // Error log
                networkManager.ClientSendError(conn, MsgErrorFromServer.ErrorDatabase, false);
            }
        }

        /// <summary>
        /// Select works like delete for the token and ownership checks, then saves the selected
        /// character and sends the game server connection info.
        /// </summary>
        public static void OnServerCharacterSelect(NetworkMessage netMsg)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            HostType hostType = GlobalNetworkManager.Singleton.hostType;
            BaseDatabaseHandler databaseHandler = GlobalNetworkManager.DatabaseHandler;
            // Status validation
            if (hostType != HostType.MMO)
            {
                // Error log
                networkManager.ClientSendError(netMsg.conn, MsgErrorFromServer.ErrorInvalidHostType, true);
                return;
            }
            MsgCharacterSelectFromClient msg = netMsg.ReadMessage<MsgCharacterSelectFromClient>();
            string playerId = msg.playerId;
            string loginToken = msg.loginToken;
            string characterId = msg.characterId;
            OnServerCharacterSelect_CheckLoginToken(netMsg.conn, playerId, loginToken, characterId);
        }

        protected static void OnServerCharacterSelect_CheckLoginToken(NetworkConnection conn, string playerId, string loginToken, string characterId)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            BaseDatabaseHandler databaseHandler = GlobalNetworkManager.DatabaseHandler;
            GlobalNetworkManager.CheckLoginToken(conn, playerId, loginToken, delegate (bool isSuccess)
            {
                if (isSuccess)
                {
                    databaseHandler.GetCharacter(characterId, delegate (CharacterDatabase character)
                    {
                        // The ownership check matches the one in delete: the character's PlayerId
                        // must equal the requesting player id.
                        if (character != null && character.PlayerId == playerId)
                        {
                            databaseHandler.SavePlayerSelectedCharacter(playerId, characterId, delegate (BaseDatabaseHandler.DatabaseResult success)
                            {
                                OnServerCharacterSelect_SavePlayerSelectedCharacter(success, conn, character);
                            });
                        }
                        else
                        {
                            // Error log
                            networkManager.ClientSendError(conn, MsgErrorFromServer.ErrorDatabase, false);
                        }
                    });
                }
                else
                {
                    // Error log
                    networkManager.ClientSendError(conn, MsgErrorFromServer.ErrorDatabase, false);
                }
            });
        }

        /// <summary>
        /// SendGameServerToClient runs only after the selection has been saved; a failed save sends
        /// ErrorDatabase instead.
        /// </summary>
        protected static void OnServerCharacterSelect_SavePlayerSelectedCharacter(BaseDatabaseHandler.DatabaseResult success, NetworkConnection conn, CharacterDatabase character)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            if (success == BaseDatabaseHandler.DatabaseResult.SUCCESS)
            {
                SendGameServerToClient(conn, character);
            }
            else
            {
                networkManager.ClientSendError(conn, MsgErrorFromServer.ErrorDatabase, false);
            }
        }

        /// <summary>
        /// Requires Multiplayer hosting. Unlike select, the character comes from the client's JSON
        /// rather than the database, and the only check is that it parses.
        /// </summary>
        public static void OnServerCharacterJoin(NetworkMessage netMsg)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            HostType hostType = GlobalNetworkManager.Singleton.hostType;
            BaseDatabaseHandler databaseHandler = GlobalNetworkManager.DatabaseHandler;
            // Status validation
            if (hostType != HostType.Multiplayer)
            {
                // Error log
                networkManager.ClientSendError(netMsg.conn, MsgErrorFromServer.ErrorInvalidHostType, true);
                return;
            }
            MsgCharacterJoinFromClient msg = netMsg.ReadMessage<MsgCharacterJoinFromClient>();
            CharacterDatabase character = null;
            // Deserialize json to character database
            if (CharacterDatabase.TryParseFromJson(msg.jsonCharacter, out character))
            {
                // Send game server connection info
                SendGameServerToClient(netMsg.conn, character);
            }
            else
            {
                networkManager.ClientSendError(netMsg.conn, MsgErrorFromServer.ErrorDatabase, false);
            }
        }

        /// <summary>
        /// Picks a game server and sends its scene and address together with the chat and IAP
        /// endpoints. The first registered server is the default, and a server registered for
        /// character.currentMap takes precedence. With none registered but a local server active,
        /// the local game manager's map scene and port are used. If neither holds, the client gets
        /// ErrorSceneNotReady.
        /// </summary>
        protected static void SendGameServerToClient(NetworkConnection conn, CharacterDatabase character)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            GameNetworkManager gameManager = GameNetworkManager.Singleton;
            bool sent = false;
            if (networkManager.GameServers.Count > 0 || NetworkServer.active)
            {
                MsgGameServerReceiveFromServer m = new MsgGameServerReceiveFromServer();
                // The local fallback leaves networkAddress unset, and an empty or null address
                // makes the client fall back to the login server's address.
                GameServerConnection gameServer = networkManager.GameServers.Count > 0 ? networkManager.GameServers.First().Value : new GameServerConnection() { sceneName = gameManager.MapScene, networkPort = gameManager.networkPort };
                GameServerConnection selectedGameServer = null;
                // For example, with servers registered for two scenes and currentMap naming the
                // second, the second is sent instead of the first.
                if (networkManager.GameServers.TryGetByScene(character.currentMap, out selectedGameServer))
                    gameServer = selectedGameServer;
                m.sceneName = gameServer.sceneName;
                // The chat and IAP endpoints come from the login manager's own fields, not from
                // the chosen game server.
                m.chatNetworkAddress = networkManager.chatMachineNetworkAddress;
                m.chatNetworkPort = networkManager.chatNetworkPort;
                m.iapNetworkAddress = networkManager.iapMachineNetworkAddress;
                m.iapNetworkPort = networkManager.iapNetworkPort;
                m.gameNetworkAddress = gameServer.networkAddress;
                m.gameNetworkPort = gameServer.networkPort;
                conn.Send(MsgGameServerReceiveFromServer.MsgId, m);
                sent = true;
            }
            if (!sent)
                networkManager.ClientSendError(conn, MsgErrorFromServer.ErrorSceneNotReady, false);
        }

        /// <summary>
        /// Registers a game server only if the token regenerated from the message matches the one
        /// it carries and no server is registered for that scene yet. The response is sent in every
        /// case, with false on any mismatch or duplicate.
        /// </summary>
        public static void OnGameServerConnectRequest(NetworkMessage netMsg)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            MsgConnectRequestBetweenServers msg = netMsg.ReadMessage<MsgConnectRequestBetweenServers>();
            string generatedToken = MsgConnectRequestBetweenServers.GenerateToken(msg);
            bool isSuccess = false;
            if (generatedToken.Equals(msg.generatedToken))
            {
                GameServerConnection gameServer = new GameServerConnection()
                {
                    sceneName = msg.sceneName,
                    networkAddress = msg.networkAddress,
                    networkPort = msg.networkPort,
                };
                // One game server per scene: a second server for the same scene is refused, and
                // the first stays registered.
                if (!networkManager.GameServers.ContainsScene(gameServer.sceneName))
                {
                    // The entry is keyed by the requesting connection.
                    networkManager.GameServers.Add(netMsg.conn, gameServer);
                    isSuccess = true;
                }
            }
            MsgConnectResponseBetweenServers response = new MsgConnectResponseBetweenServers();
            response.Init(isSuccess);
            netMsg.conn.Send(MsgConnectResponseBetweenServers.LoginToAnyMsgId, response);
        }

        /// <summary>
        /// Uses the same token check, but accepts only the first chat server: once
        /// IsSetChatConnectionConfig is true, later requests get false.
        /// </summary>
        public static void OnChatServerConnectRequest(NetworkMessage netMsg)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            MsgConnectRequestBetweenServers msg = netMsg.ReadMessage<MsgConnectRequestBetweenServers>();
            string generatedToken = MsgConnectRequestBetweenServers.GenerateToken(msg);
            bool isSuccess = false;
            if (generatedToken.Equals(msg.generatedToken) && !networkManager.IsSetChatConnectionConfig)
            {
                LoginNetworkManager.Singleton.SetChatConnectionConfig(netMsg.conn, msg.networkAddress, msg.networkPort);
                isSuccess = true;
            }
            MsgConnectResponseBetweenServers response = new MsgConnectResponseBetweenServers();
            response.Init(isSuccess);
            netMsg.conn.Send(MsgConnectResponseBetweenServers.LoginToAnyMsgId, response);
        }

        /// <summary>
        /// The IAP counterpart of the chat request; likewise only one IAP server is accepted.
        /// </summary>
        public static void OnIAPServerConnectRequest(NetworkMessage netMsg)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            MsgConnectRequestBetweenServers msg = netMsg.ReadMessage<MsgConnectRequestBetweenServers>();
            string generatedToken = MsgConnectRequestBetweenServers.GenerateToken(msg);
            bool isSuccess = false;
            if (generatedToken.Equals(msg.generatedToken) && !networkManager.IsSetIAPConnectionConfig)
            {
                LoginNetworkManager.Singleton.SetIAPConnectionConfig(netMsg.conn, msg.networkAddress, msg.networkPort);
                isSuccess = true;
            }
            MsgConnectResponseBetweenServers response = new MsgConnectResponseBetweenServers();
            response.Init(isSuccess);
            netMsg.conn.Send(MsgConnectResponseBetweenServers.LoginToAnyMsgId, response);
        }
    }
}
