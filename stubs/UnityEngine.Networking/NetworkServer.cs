// Stand-in for the Unity engine's networking layer (UNET): the server and client scenes of the one shared world.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    public sealed class NetworkServer
    {
        private static NetworkServerSimple server = new NetworkServerSimple();
        private static NetworkConnection localConnection;
        private static readonly Dictionary<NetworkInstanceId, NetworkIdentity> spawned = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        private static uint nextNetworkId = 1;

        public static bool active { get; private set; }
        public static bool localClientActive { get { return localConnection != null && localConnection.isConnected; } }
        public static ReadOnlyCollection<NetworkConnection> connections { get { return server.connections; } }
        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects { get { return spawned; } }

        public static bool Listen(int serverPort)
        {
            active = server.Listen(serverPort);
            return active;
        }

        public static void Shutdown()
        {
            server.Stop();
            server = new NetworkServerSimple();
            localConnection = null;
            active = false;
            foreach (var identity in spawned.Values.ToArray())
                if (identity != null)
                    identity.ResetState();
            spawned.Clear();
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            server.RegisterHandler(msgType, handler);
        }

        public static bool SendToAll(short msgType, MessageBase msg)
        {
            bool result = true;
            foreach (var conn in connections)
                result &= conn.Send(msgType, msg);
            return result;
        }

        public static void SetClientReady(NetworkConnection conn)
        {
            // For a remote connection only the flag is set; UNET's SetClientReady also sends that
            // connection spawn messages for the objects it can see.
            conn.isReady = true;
            // The host's client sees the server's objects: those it has not started yet start now.
            if (conn == localConnection)
                foreach (var identity in spawned.Values.ToArray())
                    if (identity != null && !identity.isClient)
                        identity.StartClient();
        }

        public static void SetClientNotReady(NetworkConnection conn)
        {
            if (!conn.isReady)
                return;
            conn.isReady = false;
            conn.Send(MsgType.NotReady, new EmptyMessage());
        }

        public static void SetAllClientsNotReady()
        {
            foreach (var conn in connections)
                SetClientNotReady(conn);
        }

        public static void Spawn(GameObject obj)
        {
            if (!active)
            {
                Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            var identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj);
                return;
            }
            if (identity.netId.IsEmpty())
                identity.StartServer(new NetworkInstanceId(nextNetworkId++), localClientActive);
        }

        // Spawns the scene's objects: live active ones with a NetworkIdentity, not spawned yet and not prefabs.
        public static bool SpawnObjects()
        {
            if (!active)
                return true;
            foreach (var identity in Object.FindObjectsOfType<NetworkIdentity>())
                if (identity.netId.IsEmpty() && !ClientScene.prefabs.ContainsValue(identity.gameObject))
                    Spawn(identity.gameObject);
            return true;
        }

        public static void Destroy(GameObject obj)
        {
            if (obj == null)
                return;
            var identity = obj.GetComponent<NetworkIdentity>();
            if (identity != null)
                identity.NetworkDestroy();
            Object.Destroy(obj);
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            var identity = player.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player);
                return false;
            }
            var players = conn.playerControllers;
            if (playerControllerId < players.Count && players[playerControllerId].IsValid && players[playerControllerId].gameObject != null)
            {
                Debug.LogError("AddPlayer: player object already exists for playerControllerId of " + playerControllerId);
                return false;
            }
            conn.SetPlayerController(new PlayerController(player, playerControllerId));
            identity.connectionToClient = conn;
            identity.playerControllerId = playerControllerId;
            SetClientReady(conn);
            Spawn(player);
            if (conn == localConnection && conn.peer != null)
            {
                var localPlayer = new PlayerController(player, playerControllerId);
                conn.peer.SetPlayerController(localPlayer);
                ClientScene.SetLocalPlayer(localPlayer);
                identity.connectionToServer = conn.peer;
                identity.SetLocalPlayer();
            }
            return true;
        }

        public static void DestroyPlayersForConnection(NetworkConnection conn)
        {
            foreach (var player in conn.playerControllers)
                if (player.IsValid && player.gameObject != null)
                    Destroy(player.gameObject);
            conn.playerControllers.Clear();
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            NetworkIdentity identity;
            if (spawned.TryGetValue(netId, out identity) && identity != null)
                return identity.gameObject;
            return null;
        }

        internal static void AddLocalClient(NetworkConnection clientConnection)
        {
            localConnection = server.Accept(clientConnection, true);
        }

        internal static void Reset()
        {
            server = new NetworkServerSimple();
            localConnection = null;
            active = false;
            spawned.Clear();
            nextNetworkId = 1;
        }
    }

    public class ClientScene
    {
        private static readonly List<PlayerController> localPlayerList = new List<PlayerController>();
        private static readonly Dictionary<NetworkHash128, GameObject> prefabMap = new Dictionary<NetworkHash128, GameObject>();

        public static List<PlayerController> localPlayers { get { return localPlayerList; } }
        public static Dictionary<NetworkHash128, GameObject> prefabs { get { return prefabMap; } }
        public static bool ready { get; private set; }
        public static NetworkConnection readyConnection { get; private set; }

        public static bool Ready(NetworkConnection conn)
        {
            if (ready)
            {
                Debug.LogError("A connection has already been set as ready. There can only be one.");
                return false;
            }
            if (conn == null)
            {
                Debug.LogError("Ready() called with invalid connection object: conn=null");
                return false;
            }
            conn.Send(MsgType.Ready, new EmptyMessage());
            ready = true;
            readyConnection = conn;
            conn.isReady = true;
            return true;
        }

        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId, MessageBase extraMessage)
        {
            // There is no range check on playerControllerId here; UNET's AddPlayer logs an error
            // and returns false for a negative id or for one above its per-client player limit.
            while (playerControllerId >= localPlayerList.Count)
                localPlayerList.Add(new PlayerController());
            if (readyConn != null)
            {
                ready = true;
                readyConnection = readyConn;
            }
            if (!ready || readyConnection == null)
            {
                Debug.LogError("Must call AddPlayer() with a connection the first time to become ready.");
                return false;
            }
            var players = readyConnection.playerControllers;
            if (playerControllerId < players.Count && players[playerControllerId].IsValid && players[playerControllerId].gameObject != null)
            {
                Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " already in use.");
                return false;
            }
            var msg = new AddPlayerMessage();
            msg.playerControllerId = playerControllerId;
            if (extraMessage != null)
            {
                var writer = new NetworkWriter();
                extraMessage.Serialize(writer);
                msg.msgData = writer.ToArray();
            }
            return readyConnection.Send(MsgType.AddPlayer, msg);
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            // Looks in the server's table, since there is one shared world; UNET's ClientScene
            // keeps its own table of the objects spawned on that client.
            return NetworkServer.FindLocalObject(netId);
        }

        public static void RegisterPrefab(GameObject prefab, NetworkHash128 newAssetId)
        {
            var identity = prefab.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("Could not register '" + prefab.name + "' since it contains no NetworkIdentity component");
                return;
            }
            identity.assetId = newAssetId;
            prefabMap[newAssetId] = prefab;
        }

        public static NetworkClient ConnectLocalServer()
        {
            var client = new NetworkClient();
            client.ConnectLocal();
            return client;
        }

        internal static void SetLocalPlayer(PlayerController player)
        {
            while (player.playerControllerId >= localPlayerList.Count)
                localPlayerList.Add(new PlayerController());
            localPlayerList[player.playerControllerId] = player;
        }

        internal static void SetNotReady()
        {
            ready = false;
        }

        internal static void HandleClientDisconnect(NetworkConnection conn)
        {
            if (readyConnection != conn)
                return;
            ready = false;
            readyConnection = null;
            localPlayerList.Clear();
        }

        internal static void Reset()
        {
            localPlayerList.Clear();
            prefabMap.Clear();
            ready = false;
            readyConnection = null;
        }
    }

    [Serializable]
    public struct NetworkHash128
    {
        [SerializeField] private ulong high;
        [SerializeField] private ulong low;

        // UNET's rule: up to 32 hex digits, left-padded with zeros; any other character counts as 0.
        public static NetworkHash128 Parse(string text)
        {
            var hash = new NetworkHash128();
            text = text.PadLeft(32, '0');
            for (int i = 0; i < 32; ++i)
            {
                byte digit;
                byte.TryParse(text.Substring(i, 1), NumberStyles.HexNumber, null, out digit);
                if (i < 16)
                    hash.high = hash.high << 4 | digit;
                else
                    hash.low = hash.low << 4 | digit;
            }
            return hash;
        }

        public override string ToString()
        {
            return high.ToString("x16") + low.ToString("x16");
        }
    }

    [Serializable]
    public struct NetworkInstanceId
    {
        [SerializeField] private uint value;

        public NetworkInstanceId(uint value)
        {
            this.value = value;
        }

        public bool IsEmpty() { return value == 0; }
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) { return a.value == b.value; }
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) { return a.value != b.value; }
        public override bool Equals(object obj) { return obj is NetworkInstanceId && ((NetworkInstanceId)obj).value == value; }
        public override int GetHashCode() { return (int)value; }
        public override string ToString() { return value.ToString(); }
    }
}
