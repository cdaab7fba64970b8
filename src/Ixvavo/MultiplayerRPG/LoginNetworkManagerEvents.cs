/*
 * Holds client-side callbacks for login-server results (player data, created or deleted
 * characters, and the game server to join), extending the generic event set. Each Raise method
 * calls its delegate only when a handler is attached, so raising with no subscribers does nothing.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public class LoginNetworkManagerEvents : GenericNetworkManagerEvents
    {
        public delegate void PlayerDatabaseEvent(PlayerDatabase playerDatabase);
        public delegate void CharacterDatabaseEvent(CharacterDatabase characterDatabase);
        public delegate void CharacterIdEvent(string characterId);
        public delegate void GameServerConnectionEvent(string sceneName, string networkAddress, int networkPort);

        /// <summary>
        /// These delegates are hidden from the Inspector and assigned in code; subscribe with += so
        /// other handlers are kept.
        /// </summary>
        [HideInInspector]
        public PlayerDatabaseEvent onClientPlayerReceived;
        [HideInInspector]
        public CharacterDatabaseEvent onClientCharacterCreated;
        [HideInInspector]
        public CharacterIdEvent onClientCharacterDeleted;
        [HideInInspector]
        public GameServerConnectionEvent onGameServerReceived;

        public void RaiseOnClientPlayerReceived(PlayerDatabase playerDatabase)
        {
            if (onClientPlayerReceived != null)
                onClientPlayerReceived(playerDatabase);
        }

        public void RaiseOnClientCharacterCreated(CharacterDatabase characterDatabase)
        {
            if (onClientCharacterCreated != null)
                onClientCharacterCreated(characterDatabase);
        }

        public void RaiseOnClientCharacterDeleted(string characterId)
        {
            if (onClientCharacterDeleted != null)
                onClientCharacterDeleted(characterId);
        }

        /// <summary>
        /// Receives the scene, address and port after the message handler has replaced an empty
        /// game address with the login server's address.
        /// </summary>
        public void RaiseOnGameServerReceived(string sceneName, string networkAddress, int networkPort)
        {
            if (onGameServerReceived != null)
                onGameServerReceived(sceneName, networkAddress, networkPort);
        }
    }
}
