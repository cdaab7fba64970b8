/*
 * Runs a game server's two outbound connections, one to a login server and one to an
 * in-app-purchase server, each as its own NetworkClient built from that server's manager singleton
 * settings. GameNetworkManager starts both in OnStartServer and stops both in OnStopServer. After
 * its map scene loads it calls the two map-ready senders, and the connect callbacks also send
 * map-ready when the scene is already ready, so the report goes out whichever of the two events
 * comes second. Each purchase records a generated key for its character in IAPSecretKeys, and the
 * purchase response grants money and items only when that key comes back paired with the same
 * character.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using System.Collections.Generic;
using System;
using Ixvavo.UnityIAP;

namespace Ixvavo.MultiplayerRPG
{
    public class GameNetworkExternalManager
    {
        protected GameNetworkManager networkManager;
        /// <summary>
        /// Pending purchase keys mapped to the character id that started each purchase;
        /// PurchaseIAPProduct adds entries and OnIAPServerBuyProductResponse removes them one key
        /// at a time.
        /// </summary>
        protected Dictionary<string, string> iapSecretKeys;
        /// <summary>
        /// Null until StartLoginClient runs and set back to null by StopLoginClient; the map-ready
        /// senders read the client's connection without a null check, so the matching client has to
        /// be started first.
        /// </summary>
        protected NetworkClient loginNetworkClient;
        protected NetworkClient iapNetworkClient;
        public GameNetworkExternalManager(GameNetworkManager networkManager)
        {
            this.networkManager = networkManager;
        }

        /// <summary>
        /// Set when a connection attempt is started, not when it succeeds, and cleared by the
        /// matching Stop call.
        /// </summary>
        public bool isLoginNetworkActive { get; protected set; }
        public bool isIAPNetworkActive { get; protected set; }

        public Dictionary<string, string> IAPSecretKeys
        {
            // Created on first access, so callers never receive null.
            get
            {
                if (iapSecretKeys == null)
                    iapSecretKeys = new Dictionary<string, string>();
                return iapSecretKeys;
            }
        }

        /// <summary>
        /// Returns the client already held, if there is one, so repeated calls open at most one
        /// login connection.
        /// </summary>
        public NetworkClient StartLoginClient()
        {
            if (loginNetworkClient != null)
                return loginNetworkClient;
            var loginNetworkManager = LoginNetworkManager.Singleton;
            loginNetworkClient = new NetworkClient();
            // Handlers are registered before Connect so that the connect, error and response
            // messages from this connection are caught.
            RegisterLoginClientMessages(loginNetworkClient);
            loginNetworkClient.Configure(loginNetworkManager.connectionConfig, loginNetworkManager.maxConnections);
            loginNetworkClient.Connect(loginNetworkManager.networkAddress, loginNetworkManager.networkPort);
            isLoginNetworkActive = true;
            return loginNetworkClient;
        }

        public void StopLoginClient()
        {
            // The flag is cleared even when no client exists, so calling this without a started
            // client only resets the flag.
            isLoginNetworkActive = false;
            if (loginNetworkClient == null)
                return;
            loginNetworkClient.Disconnect();
            loginNetworkClient.Shutdown();
            loginNetworkClient = null;
        }

        /// <summary>
        /// Same pattern as StartLoginClient, but it uses the IAPNetworkManager settings and the IAP
        /// handler set.
        /// </summary>
        public NetworkClient StartIAPClient()
        {
            if (iapNetworkClient != null)
                return iapNetworkClient;
            var iapNetworkManager = IAPNetworkManager.Singleton;
            iapNetworkClient = new NetworkClient();
            RegisterIAPClientMessages(iapNetworkClient);
            iapNetworkClient.Configure(iapNetworkManager.connectionConfig, iapNetworkManager.maxConnections);
            iapNetworkClient.Connect(iapNetworkManager.networkAddress, iapNetworkManager.networkPort);
            isIAPNetworkActive = true;
            return iapNetworkClient;
        }

        public void StopIAPClient()
        {
            isIAPNetworkActive = false;
            if (iapNetworkClient == null)
                return;
            iapNetworkClient.Disconnect();
            iapNetworkClient.Shutdown();
            iapNetworkClient = null;
        }

        /// <summary>
        /// Send server info changes to Login server
        /// </summary>
        public void LoginClientSendMapReady()
        {
            var message = new MsgConnectRequestBetweenServers();
            // Reports the map scene together with this machine's address and the game port.
            message.Init(networkManager.MapScene, networkManager.machineNetworkAddress, networkManager.networkPort);
            loginNetworkClient.connection.Send(MsgConnectRequestBetweenServers.GameToLoginMsgId, message);
        }

        /// <summary>
        /// Send server info changes to IAP server
        /// </summary>
        public void IAPClientSendMapReady()
        {
            var message = new MsgConnectRequestBetweenServers();
            message.Init(networkManager.MapScene, networkManager.machineNetworkAddress, networkManager.networkPort);
            iapNetworkClient.connection.Send(MsgConnectRequestBetweenServers.GameToIAPMsgId, message);
        }

        public virtual void RegisterLoginClientMessages(NetworkClient client)
        {
            client.RegisterHandler(MsgType.Connect, OnLoginClientConnectCallback);
            client.RegisterHandler(MsgType.Disconnect, OnLoginClientDisconnectCallback);
            client.RegisterHandler(MsgType.Error, OnLoginClientErrorCallback);
            // Responses to the map-ready request arrive under LoginToAnyMsgId and are handled by
            // OnLoginServerConnectResponse.
            client.RegisterHandler(MsgConnectResponseBetweenServers.LoginToAnyMsgId, OnLoginServerConnectResponse);
        }

        public virtual void RegisterIAPClientMessages(NetworkClient client)
        {
            client.RegisterHandler(MsgType.Connect, OnIAPClientConnectCallback);
            client.RegisterHandler(MsgType.Disconnect, OnIAPClientDisconnectCallback);
            client.RegisterHandler(MsgType.Error, OnIAPClientErrorCallback);
            client.RegisterHandler(MsgConnectResponseBetweenServers.IAPToAnyMsgId, OnIAPServerConnectResponse);
            // The purchase result from the IAP server arrives on this numeric id and is handled by
            // OnIAPServerBuyProductResponse.
            client.RegisterHandler(67, OnIAPServerBuyProductResponse);
        }

        protected virtual void OnLoginClientConnectCallback(NetworkMessage netMsg)
        {
            netMsg.conn.SetMaxDelay(LoginNetworkManager.Singleton.maxDelay);
            // If the map scene has already finished loading, this connection is the later of the
            // two events, so the map-ready report is sent here; otherwise FinishSceneLoading sends
            // it when loading completes.
            if (networkManager.isMapSceneReady)
                LoginClientSendMapReady();
        }

        protected virtual void OnLoginClientDisconnectCallback(NetworkMessage netMsg)
        {
        }

        protected virtual void OnLoginClientErrorCallback(NetworkMessage netMsg)
        {
            var info = new ErrorMessage();
            netMsg.ReadMessage(info);
            // Errors on this connection are passed on with their code to the game manager's
            // OnServerError.
            networkManager.OnServerError(netMsg.conn, info.errorCode);
        }

        protected virtual void OnIAPClientConnectCallback(NetworkMessage netMsg)
        {
            netMsg.conn.SetMaxDelay(IAPNetworkManager.Singleton.maxDelay);
            if (networkManager.isMapSceneReady)
                IAPClientSendMapReady();
        }

        protected virtual void OnIAPClientDisconnectCallback(NetworkMessage netMsg)
        {
        }

        protected virtual void OnIAPClientErrorCallback(NetworkMessage netMsg)
        {
            var info = new ErrorMessage();
            netMsg.ReadMessage(info);
            networkManager.OnServerError(netMsg.conn, info.errorCode);
        }

        public void PurchaseIAPProduct(string characterId, BaseIAPProduct product, string receipt, string transactionId)
        {
            // Without a connected IAP client the purchase is dropped with a warning, and no key is
            // stored.
            if (iapNetworkClient == null || !iapNetworkClient.isConnected)
            {
                Debug.LogWarning("Have to be connected with iap server before buy product");
                return;
            }
            // A fresh GUID for each purchase ties the later response to this character; it is
            // stored before the send so it is in place when the response is handled.
            var secretKey = Guid.NewGuid().ToString();
            IAPSecretKeys.Add(secretKey, characterId);
            var platform = IAPManager<GameIAPProduct>.GetCurrentPlatform();
            var message = new MsgBuyProductFromClient();
            message.userId = characterId;
            message.productId = product.id;
            message.platform = platform;
            // The store id is taken from the product for the platform the current build runs on.
            message.storeId = product.GetStoreIdByPlatform(platform);
            message.receipt = receipt;
            message.transactionId = transactionId;
            message.gameSecretKey = secretKey;
            iapNetworkClient.connection.Send(248, message);
        }

        public void OnLoginServerConnectResponse(NetworkMessage netMsg)
        {
            var message = netMsg.ReadMessage<MsgConnectResponseBetweenServers>();
            // The token is recomputed from the received fields and compared with the one carried
            // in the message. Only a matching token with isSuccess false is logged; a success or a
            // mismatched token leads to no action.
            var token = MsgConnectResponseBetweenServers.GenerateToken(message);
            var isSuccess = message.isSuccess;
            if (token.Equals(message.generatedToken) && !isSuccess)
            {
                Debug.LogError("This scene server is already connected, can't connect again.");
            }
        }

        public void OnIAPServerConnectResponse(NetworkMessage netMsg)
        {
            var message = netMsg.ReadMessage<MsgConnectResponseBetweenServers>();
            var token = MsgConnectResponseBetweenServers.GenerateToken(message);
            var isSuccess = message.isSuccess;
            if (token.Equals(message.generatedToken) && !isSuccess)
            {
                Debug.LogError("This scene server is already connected, can't connect again.");
            }
        }

        public void OnIAPServerBuyProductResponse(NetworkMessage netMsg)
        {
            var message = netMsg.ReadMessage<MsgBuyProductResponseFromIAPToGame>();
            var characterId = message.characterId;
            var secretKey = message.secretKey;
            var money = message.money;
            var items = message.items;
            var iapSecretKeys = networkManager.ExternalManager.IAPSecretKeys;
            // Rewards are granted only when the response reports no failure and the returned key
            // is pending for the same character id; a failed response leaves its key in the
            // dictionary.
            if (message.fail == 0 && iapSecretKeys.ContainsKey(secretKey) && iapSecretKeys[secretKey].Equals(characterId))
            {
                PlayerCharacterHandler characterHandler;
                // Money and items go only to a character currently registered on this server. The
                // key is removed either way, so a repeat of the same response grants nothing.
                if (networkManager.RegisteredCharacterHandlers.TryGetValue(characterId, out characterHandler))
                {
                    characterHandler.Inventory.Money += money;
                    foreach (var item in items)
                    {
                        characterHandler.Inventory.AddItemByDataName(item.dataName, item.amount);
                    }
                }
                iapSecretKeys.Remove(secretKey);
            }
        }
    }
}
