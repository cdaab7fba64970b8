/*
 * Records which scene each connected game server runs and the address and port where it can be
 * reached, keyed by that server's NetworkConnection.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class GameServerConnection
    {
        public string sceneName;
        public string networkAddress;
        public int networkPort;
    }

    public class GameServerConnectionCollection : Dictionary<NetworkConnection, GameServerConnection>
    {
        /// <summary>
        /// Both lookups scan every value in turn, so their cost grows with the number of servers.
        /// If two servers report the same scene, TryGetByScene returns the first one the
        /// enumeration meets.
        /// </summary>
        public bool ContainsScene(string sceneName)
        {
            foreach (GameServerConnection connection in this.Values)
            {
                if (connection.sceneName.Equals(sceneName))
                    return true;
            }
            return false;
        }

        public bool TryGetByScene(string sceneName, out GameServerConnection result)
        {
            result = null;
            foreach (GameServerConnection connection in this.Values)
            {
                if (connection.sceneName.Equals(sceneName))
                {
                    result = connection;
                    return true;
                }
            }
            return false;
        }
    }
}
