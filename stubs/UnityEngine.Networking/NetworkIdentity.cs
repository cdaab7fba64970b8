// Stand-in for the Unity engine's networking layer (UNET): identities, networked behaviours and their attributes.
using System;

namespace UnityEngine.Networking
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        [SerializeField] private NetworkHash128 m_AssetId;
        [SerializeField] private bool m_LocalPlayerAuthority;
        private NetworkInstanceId m_NetId;
        private bool m_IsServer;

        public NetworkInstanceId netId { get { return m_NetId; } }
        public bool isServer { get { return m_IsServer && NetworkServer.active; } }
        public bool isClient { get; private set; }
        public bool isLocalPlayer { get; private set; }
        public bool hasAuthority { get; private set; }
        public short playerControllerId { get; internal set; } = -1;
        public NetworkConnection connectionToClient { get; internal set; }
        public NetworkConnection connectionToServer { get; internal set; }
        public bool localPlayerAuthority { get { return m_LocalPlayerAuthority; } set { m_LocalPlayerAuthority = value; } }
        public NetworkHash128 assetId { get { return m_AssetId; } internal set { m_AssetId = value; } }

        private void Each(Action<NetworkBehaviour> callback)
        {
            foreach (var behaviour in GetComponents<NetworkBehaviour>())
            {
                try { callback(behaviour); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal void StartServer(NetworkInstanceId id, bool startClient)
        {
            m_IsServer = true;
            m_NetId = id;
            hasAuthority = !m_LocalPlayerAuthority;
            NetworkServer.objects[id] = this;
            Each(b => b.OnStartServer());
            // Host mode: there is no spawn message, so the local client starts the object here too.
            if (startClient)
                StartClient();
            if (hasAuthority)
                Each(b => b.OnStartAuthority());
        }

        internal void StartClient()
        {
            isClient = true;
            Each(b =>
            {
                b.PreStartClient();
                b.OnStartClient();
            });
        }

        internal void SetLocalPlayer()
        {
            bool hadAuthority = hasAuthority;
            hasAuthority = true;
            if (!hadAuthority)
                Each(b => b.OnStartAuthority());
            isLocalPlayer = true;
            Each(b => b.OnStartLocalPlayer());
        }

        internal void NetworkDestroy()
        {
            if (m_NetId.IsEmpty())
                return;
            NetworkIdentity current;
            if (NetworkServer.objects.TryGetValue(m_NetId, out current) && current == this)
                NetworkServer.objects.Remove(m_NetId);
            Each(b => b.OnNetworkDestroy());
            ResetState();
        }

        internal void ResetState()
        {
            m_NetId = new NetworkInstanceId();
            m_IsServer = false;
            isClient = false;
            isLocalPlayer = false;
            hasAuthority = false;
            connectionToClient = null;
            connectionToServer = null;
        }

        private void OnDestroy()
        {
            NetworkDestroy();
        }
    }

    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        private NetworkIdentity identity;

        private NetworkIdentity Identity
        {
            get
            {
                if (identity == null)
                    identity = GetComponent<NetworkIdentity>();
                return identity;
            }
        }

        public bool isServer { get { return Identity.isServer; } }
        public bool isLocalPlayer { get { return Identity.isLocalPlayer; } }
        public NetworkInstanceId netId { get { return Identity.netId; } }
        public NetworkConnection connectionToClient { get { return Identity.connectionToClient; } }

        public virtual void OnStartServer() { }
        public virtual void PreStartClient() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnNetworkDestroy() { }

        // As the weaver does, [NetworkSettings] on the class gives the channel; otherwise the default reliable one.
        public virtual int GetNetworkChannel()
        {
            var settings = (NetworkSettingsAttribute)Attribute.GetCustomAttribute(GetType(), typeof(NetworkSettingsAttribute));
            return settings == null ? 0 : settings.channel;
        }
    }

    public class NetworkTransform : NetworkBehaviour
    {
        public enum TransformSyncMode
        {
            SyncNone = 0, SyncTransform = 1, SyncRigidbody2D = 2, SyncRigidbody3D = 3, SyncCharacterController = 4
        }

        [SerializeField] private TransformSyncMode m_TransformSyncMode;

        public TransformSyncMode transformSyncMode { get { return m_TransformSyncMode; } set { m_TransformSyncMode = value; } }
    }

    // Commands and RPCs run directly on the one shared object; a SyncVar is a plain field.
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { }

    /// <summary>
    /// ClientRpc, like Command above, has no channel field here, unlike UNET's, so a
    /// [ClientRpc(channel = 1)] does not compile against this stub.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientCallbackAttribute : Attribute { }

    /// <summary>
    /// UNET's SyncVar takes a hook method name; this one has no hook field, so [SyncVar(hook =
    /// ...)] does not compile and no hook runs when the value changes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkSettingsAttribute : Attribute
    {
        public int channel = 0;
        public float sendInterval = 0.1f;
    }
}
