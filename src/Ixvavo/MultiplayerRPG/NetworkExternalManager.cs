/*
 * Opens and manages a second NetworkClient from a server to the login server, owned by a
 * NetworkManagerSimple subclass. It reads connection config, max connections, address and port
 * from LoginNetworkManager.Singleton. Connect sets the login server's max delay on the connection,
 * and errors are forwarded to the owner's OnServerError. A handshake reply is only logged when it
 * is a validly signed rejection. StartLoginClient reuses its client until StopLoginClient discards
 * it. Subclasses override RegisterLoginClientMessages to add handlers.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using System;

namespace Ixvavo.MultiplayerRPG
{
    public class NetworkExternalManager<T> where T : NetworkManagerSimple
    {
        protected T networkManager;
        protected NetworkClient loginNetworkClient;

        public NetworkExternalManager(T networkManager)
        {
            this.networkManager = networkManager;
        }

        public bool isLoginNetworkActive { get; protected set; }

        /// <summary>
        /// Handlers are registered before Configure and Connect, so the connect callback is in
        /// place when the connection opens.
        /// </summary>
        public NetworkClient StartLoginClient()
        {
            if (loginNetworkClient != null)
                return loginNetworkClient;
            LoginNetworkManager loginNetworkManager = LoginNetworkManager.Singleton;
            loginNetworkClient = new NetworkClient();
            RegisterLoginClientMessages(loginNetworkClient);
            loginNetworkClient.Configure(loginNetworkManager.connectionConfig, loginNetworkManager.maxConnections);
            loginNetworkClient.Connect(loginNetworkManager.networkAddress, loginNetworkManager.networkPort);
            // The flag turns true when Connect is called, not when the connection succeeds.
            isLoginNetworkActive = true;
            return loginNetworkClient;
        }

        /// <summary>
        /// The flag is cleared even when no client exists.
        /// </summary>
        public void StopLoginClient()
        {
            isLoginNetworkActive = false;
            if (loginNetworkClient == null)
                return;
            loginNetworkClient.Disconnect();
            loginNetworkClient.Shutdown();
            // Clearing the field lets the next StartLoginClient build a fresh client.
            loginNetworkClient = null;
        }

        public virtual void RegisterLoginClientMessages(NetworkClient client)
        {
            client.RegisterHandler(MsgType.Connect, OnLoginClientConnectCallback);
            client.RegisterHandler(MsgType.Disconnect, OnLoginClientDisconnectCallback);
            client.RegisterHandler(MsgType.Error, OnLoginClientErrorCallback);
            client.RegisterHandler(MsgConnectResponseBetweenServers.LoginToAnyMsgId, OnLoginServerConnectResponse);
        }

        protected virtual void OnLoginClientConnectCallback(NetworkMessage netMsg)
        {
            netMsg.conn.SetMaxDelay(LoginNetworkManager.Singleton.maxDelay);
        }

        protected virtual void OnLoginClientDisconnectCallback(NetworkMessage netMsg)
        {

        }

        protected virtual void OnLoginClientErrorCallback(NetworkMessage netMsg)
        {
            ErrorMessage msg = new ErrorMessage();
            netMsg.ReadMessage(msg);
            networkManager.OnServerError(netMsg.conn, msg.errorCode);
        }

        /// <summary>
        /// Logs only when the token verifies and isSuccess is false. A bad token or a successful
        /// reply produces no output.
        /// </summary>
        public void OnLoginServerConnectResponse(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<MsgConnectResponseBetweenServers>();
            var generatedToken = MsgConnectResponseBetweenServers.GenerateToken(msg);
            var isSuccess = msg.isSuccess;
            if (generatedToken.Equals(msg.generatedToken) && !isSuccess)
            {
                Debug.LogError("This scene server is already connected, can't connect again.");
            }
        }
    }
}
