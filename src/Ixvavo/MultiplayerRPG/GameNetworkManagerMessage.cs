/*
 * Static handlers for network messages between the game client and server. On the client, they log
 * server errors and stop the host when an error requires a disconnect, store the offset between
 * server and local time, and log into the chat server and start the IAP client once the server
 * reports the character added. On the server, they add a player character for a connection. In MMO
 * hosting the character is loaded from the database after login token and ownership checks pass;
 * in Multiplayer hosting the client sends the character itself as JSON. Any other host type is
 * answered with an invalid host type error.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;

namespace Ixvavo.MultiplayerRPG
{
    public class GameNetworkManagerMessage
    {
        #region Client Message Handler
        public static void OnClientError(NetworkMessage netMsg)
        {
            MsgErrorFromServer msg = netMsg.ReadMessage<MsgErrorFromServer>();
            Debug.LogError("Client error: " + MsgErrorFromServer.GetErrorCodeToString(msg.errorCode));
            // Errors without the disconnect flag are only logged and passed on to onClientError
            // listeners; the host keeps running.
            if (msg.causesDisconnect)
                GameNetworkManager.Singleton.StopHost();
            GameNetworkManager.Events.RaiseOnClientError(msg);
        }

        public static void OnClientServerTimeReceived(NetworkMessage netMsg)
        {
            MsgServerTimeFromServer msg = netMsg.ReadMessage<MsgServerTimeFromServer>();
            float serverTime = msg.time;
            // Example: if the server reports 120 while Time.unscaledTime is 100, the offset is 20,
            // and local unscaled time plus that offset gives the server's clock.
            GameNetworkManager.ServerTimeOffset = serverTime - Time.unscaledTime;
        }

        public static void OnClientCharacterAddedToGame(NetworkMessage netMsg)
        {
            MsgCharacterAddedToGameFromServer msg = netMsg.ReadMessage<MsgCharacterAddedToGameFromServer>();
            string playerId = msg.playerId;
            string loginToken = msg.loginToken;
            string characterId = msg.characterId;
            string characterName = msg.characterName;
            ChatNetworkManager.Singleton.LoginToChatServer(playerId, loginToken, characterId, characterName);
            IAPNetworkManager.Singleton.StartClient();
        }
        #endregion

        #region Server Select Character Message Handler
        /// <summary>
        /// Only MMO hosting accepts character selection, and the message is read only in that
        /// branch. Other host types get ErrorInvalidHostType with true as the last argument, while
        /// the data errors further down pass false.
        /// </summary>
        public static void OnServerCharacterSelect(NetworkConnection conn, short playerControllerId, NetworkReader netMsg)
        {
            GameNetworkManager networkManager = GameNetworkManager.Singleton;
            HostType hostType = GlobalNetworkManager.Singleton.hostType;
            BaseDatabaseHandler databaseHandler = GlobalNetworkManager.DatabaseHandler;
            switch (hostType)
            {
                case HostType.MMO:
                    {
                        MsgCharacterSelectFromClient msg = netMsg.ReadMessage<MsgCharacterSelectFromClient>();
                        string playerId = msg.playerId;
                        string loginToken = msg.loginToken;
                        string characterId = msg.characterId;
                        OnServerCharacterSelect_CheckLoginToken(conn, playerControllerId, playerId, loginToken, characterId);
                        break;
                    }
                default:
                    {
                        networkManager.ClientSendError(conn, MsgErrorFromServer.ErrorInvalidHostType, true);
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs a chain of asynchronous callbacks in order. First the login token must be valid for
        /// the player, then the loaded character must exist and belong to that player, and then its
        /// required databases are updated. A failed token or ownership check sends ErrorInvalidData
        /// with false. Nothing is spawned until UpdateRequireDatabases calls back.
        /// </summary>
        protected static void OnServerCharacterSelect_CheckLoginToken(NetworkConnection conn, short playerControllerId, string playerId, string loginToken, string characterId)
        {
            GameNetworkManager networkManager = GameNetworkManager.Singleton;
            BaseDatabaseHandler databaseHandler = GlobalNetworkManager.DatabaseHandler;
            GlobalNetworkManager.CheckLoginToken(conn, playerId, loginToken, (isSuccess) =>
            {
                if (isSuccess)
                {
                    databaseHandler.GetCharacter(characterId, (character) =>
                    {
                        if (character != null && character.PlayerId == playerId)
                        {
                            character.UpdateRequireDatabases(() =>
                            {
                                // Spawn player handler to register
                                GameObject characterObject = Object.Instantiate(GlobalNetworkManager.Config.playerCharacterHandlerPrototype.gameObject);
                                PlayerCharacterHandler characterHandler = characterObject.GetComponent<PlayerCharacterHandler>();
                                // Character data is copied onto the handler before
                                // AddPlayerForConnection spawns the object, so that state is in
                                // place when the object is spawned.
                                character.SetupToCharacterHandler(characterHandler);
                                NetworkServer.AddPlayerForConnection(conn, characterObject, playerControllerId);
                                networkManager.RegisterCharacterHandler(characterHandler, playerId, loginToken);
                                // Teleport to random position if destination is different from current map
                                if (character.currentMap != networkManager.MapScene)
                                {
                                    // A character whose stored map differs from this server's
                                    // scene is moved to a random player spawn point on this map.
                                    characterHandler.Teleport(PlayerSpawnPoint.GetRandomPlayerSpawnPoint());
                                }
                            });
                        }
                        else
                            networkManager.ClientSendError(conn, MsgErrorFromServer.ErrorInvalidData, false);
                    });
                }
                else
                    networkManager.ClientSendError(conn, MsgErrorFromServer.ErrorInvalidData, false);
            });
        }
        #endregion

        #region Server Join (No Select) Message Handler
        /// <summary>
        /// Multiplayer hosting has no token or database step. The client's JSON is parsed into a
        /// character, and the handler is registered with an empty player id and login token. JSON
        /// that fails to parse gets ErrorInvalidData, and no player is added.
        /// </summary>
        public static void OnServerCharacterJoin(NetworkConnection conn, short playerControllerId, NetworkReader netMsg)
        {
            GameNetworkManager networkManager = GameNetworkManager.Singleton;
            HostType hostType = GlobalNetworkManager.Singleton.hostType;
            switch (hostType)
            {
                case HostType.Multiplayer:
                    {
                        MsgCharacterJoinFromClient msg = netMsg.ReadMessage<MsgCharacterJoinFromClient>();
                        CharacterDatabase character = null;
                        if (CharacterDatabase.TryParseFromJson(msg.jsonCharacter, out character))
                        {
                            // Spawn player handler to register
                            GameObject characterObject = Object.Instantiate(GlobalNetworkManager.Config.playerCharacterHandlerPrototype.gameObject);
                            PlayerCharacterHandler characterHandler = characterObject.GetComponent<PlayerCharacterHandler>();
                            character.SetupToCharacterHandler(characterHandler);
                            NetworkServer.AddPlayerForConnection(conn, characterObject, playerControllerId);
                            networkManager.RegisterCharacterHandler(characterHandler, string.Empty, string.Empty);
                            // Teleport to random position if destination is different from current map
                            if (character.currentMap != networkManager.MapScene)
                            {
                                characterHandler.Teleport(PlayerSpawnPoint.GetRandomPlayerSpawnPoint());
                            }
                        }
                        else
                            networkManager.ClientSendError(conn, MsgErrorFromServer.ErrorInvalidData, false);
                        break;
                    }
                default:
                    {
                        networkManager.ClientSendError(conn, MsgErrorFromServer.ErrorInvalidHostType, true);
                        break;
                    }
            }
        }
        #endregion
    }
}
