/*
 * Acts as the in-app-purchase server and as a client of it. On server start it opens a second
 * client to the login server through ExternalManager. It accepts game servers whose HMAC token
 * matches, answers product-list requests and relays purchase outcomes back to those game servers.
 * Awake binds the static IAPNetworkManagerMessage callbacks to this instance, so buy results come
 * back into OnBuyProductSuccess and OnBuyProductFail. GameServers, keyed by connection, is the
 * shared state that every buy path checks. On the client side, RequestProducts sends a request and
 * the response is passed to onClientReceiveProducts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using Ixvavo.UnityIAP;

namespace Ixvavo.MultiplayerRPG
{
    public class IAPNetworkManager : NetworkManagerSimple
    {
        /// <summary>
        /// Set in Awake by the first instance. Later instances destroy themselves, so this keeps
        /// pointing at the first one.
        /// </summary>
        public static IAPNetworkManager Singleton { get; protected set; }

        public string machineNetworkAddress;
        public GameIAPManager iapManager;
        /// <summary>
        /// Invoked by OnClientProductsResponse with the product list the IAP server returned. It
        /// may stay null, in which case responses are dropped.
        /// </summary>
        public Action<List<BaseIAPProduct>> onClientReceiveProducts;

        protected IAPNetworkExternalManager externalManager;
        /// <summary>
        /// Created on first access with this manager as owner, so OnStartServer and any other
        /// caller share one login client helper.
        /// </summary>
        public IAPNetworkExternalManager ExternalManager
        {
            get
            {
                if (externalManager == null)
                    externalManager = new IAPNetworkExternalManager(this);
                return externalManager;
            }
        }
        protected GameServerConnectionCollection gameServers;
        /// <summary>
        /// Created lazily, so OnStopServer, OnClientDisconnect and the buy handlers can use it
        /// before any game server has registered.
        /// </summary>
        public GameServerConnectionCollection GameServers
        {
            get
            {
                if (gameServers == null)
                    gameServers = new GameServerConnectionCollection();
                return gameServers;
            }
        }

        protected bool requestProductsOnConnect;

        protected virtual void Awake()
        {
            if (Singleton != null)
            {
                // Return before the static callbacks are rebound, so a duplicate never redirects
                // purchase results to an object being destroyed.
                Destroy(this.gameObject);
                return;
            }
            GameObject.DontDestroyOnLoad(this.gameObject);
            Singleton = this;

            // IAP manager events
            IAPNetworkManagerMessage.onBuyProductSuccess = OnBuyProductSuccess;
            // These are plain assignments, not +=, so they replace any handler set earlier and
            // only this instance receives buy results.
            IAPNetworkManagerMessage.onBuyProductFail = OnBuyProductFail;
            IAPNetworkManagerMessage.onClientProductsResponse = OnClientProductsResponse;
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            // Starting the server also connects to the login server. StartLoginClient returns the
            // existing client if one was already started.
            ExternalManager.StartLoginClient();
        }

        protected override void RegisterServerMessages()
        {
            base.RegisterServerMessages();
            // Product requests are answered by the shared generic handler, typed to
            // GameIAPProduct.
            server.RegisterHandler(IAPNetworkManagerMessage.RequestProductsId, IAPNetworkManagerMessage.OnServerProductsRequest<GameIAPProduct>);
            server.RegisterHandler(MsgConnectRequestBetweenServers.GameToIAPMsgId, OnGameServerConnectRequest);
            server.RegisterHandler(IAPNetworkManagerMessage.BuyProductId, OnGameServerBuyProduct);
        }

        protected override void RegisterClientMessages(NetworkClient client)
        {
            base.RegisterClientMessages(client);
            // Responses are decoded as GameIAPProduct and reach OnClientProductsResponse through
            // the static callback bound in Awake.
            client.RegisterHandler(IAPNetworkManagerMessage.ResponseProductsId, IAPNetworkManagerMessage.OnClientProductsResponse<GameIAPProduct>);
            client.RegisterHandler(MsgConnectResponseBetweenServers.IAPToAnyMsgId, OnIAPServerConnectResponse);
        }

        protected void OnClientProductsResponse(List<BaseIAPProduct> products)
        {
            if (onClientReceiveProducts != null)
                onClientReceiveProducts(products);
        }

        /// <summary>
        /// Only sends when a connected client exists; otherwise it logs a warning and returns. The
        /// answer arrives asynchronously on ResponseProductsId.
        /// </summary>
        public void RequestProducts()
        {
            if (client == null || !client.isConnected)
            {
                Debug.LogWarning("Have to be connected with iap server before request products");
                return;
            }
            var sendMessage = new MsgRequestProductsFromClient();
            client.connection.Send(IAPNetworkManagerMessage.RequestProductsId, sendMessage);
        }

        public override void OnStopServer()
        {
            base.OnStopServer();
            // All game server registrations are dropped when the server stops, so each game server
            // must handshake again after a restart.
            GameServers.Clear();
        }

        public override void OnClientDisconnect(NetworkConnection conn)
        {
            base.OnClientDisconnect(conn);
            // Drops the game server entry for that connection, so later buy requests from it are
            // ignored.
            GameServers.Remove(conn);
        }

        /// <summary>
        /// The token is recomputed from the received ticks, scene, address and port with the shared
        /// secret and compared to the one sent. Registration needs a matching token and a scene not
        /// already held. A reply is sent in every case, carrying false on a token mismatch or a
        /// taken scene. Example: a second game server for scene "Map01" gets isSuccess false while
        /// the first stays registered.
        /// </summary>
        protected void OnGameServerConnectRequest(NetworkMessage netMsg)
        {
            MsgConnectRequestBetweenServers msg = netMsg.ReadMessage<MsgConnectRequestBetweenServers>();
            string generatedToken = MsgConnectRequestBetweenServers.GenerateToken(msg);
            bool isSuccess = false;
            if (generatedToken.Equals(msg.generatedToken))
            {
                GameServerConnection gameServer = new GameServerConnection();
                gameServer.sceneName = msg.sceneName;
                gameServer.networkAddress = msg.networkAddress;
                gameServer.networkPort = msg.networkPort;
                // Only one game server is accepted per scene name.
                if (!GameServers.ContainsScene(gameServer.sceneName))
                {
                    GameServers.Add(netMsg.conn, gameServer);
                    isSuccess = true;
                }
            }
            MsgConnectResponseBetweenServers sendMessage = new MsgConnectResponseBetweenServers();
            // Init stamps the current ticks and signs the reply, so the receiver can verify it the
            // same way.
            sendMessage.Init(isSuccess);
            netMsg.conn.Send(MsgConnectResponseBetweenServers.IAPToAnyMsgId, sendMessage);
        }

        protected void OnIAPServerConnectResponse(NetworkMessage netMsg)
        {

        }
        
        /// <summary>
        /// Buy requests are only processed for connections that completed the handshake. Others are
        /// dropped without any reply.
        /// </summary>
        protected void OnGameServerBuyProduct(NetworkMessage netMsg)
        {
            if (GameServers.ContainsKey(netMsg.conn))
            {
                IAPNetworkManagerMessage.OnServerBuyProduct<GameIAPProduct>(netMsg);
            }
        }

        /// <summary>
        /// Sends nothing if the connection is no longer registered or the product is not a
        /// GameIAPProduct. The reply echoes the request's userId as characterId and its
        /// gameSecretKey, so the game server can match it to the waiting player.
        /// </summary>
        protected void OnBuyProductSuccess(NetworkConnection conn, MsgBuyProductFromClient receiveMsg, BaseIAPProduct iapProduct)
        {
            if (GameServers.ContainsKey(conn))
            {
                var iapProductCash = iapProduct as GameIAPProduct;
                if (iapProductCash != null)
                {
                    var msg = new MsgBuyProductResponseFromIAPToGame();
                    msg.fail = IAPNetworkManagerMessage.ServerBuyProductFail.None;
                    msg.characterId = receiveMsg.userId;
                    msg.secretKey = receiveMsg.gameSecretKey;
                    msg.money = iapProductCash.money;
                    // With no items configured, msg.items stays null and only money is granted.
                    if (iapProductCash.items != null)
                    {
                        // Items are sent by asset name, not reference. Example: a product with two
                        // entries yields a two-element array of name and amount pairs.
                        msg.items = new ItemAmountByDataName[iapProductCash.items.Length];
                        for (int i = 0; i < iapProductCash.items.Length; ++i)
                        {
                            var itemAmount = iapProductCash.items[i];
                            msg.items[i] = new ItemAmountByDataName()
                            {
                                dataName = itemAmount.item.name,
                                amount = itemAmount.amount
                            };
                        }
                    }
                    conn.Send(MsgBuyProductResponseFromIAPToGame.MsgId, msg);
                }
            }
        }

        /// <summary>
        /// Only the fail code is filled in; characterId, secretKey, money and items keep their
        /// default values.
        /// </summary>
        protected void OnBuyProductFail(NetworkConnection conn, MsgBuyProductFromClient receiveMsg, IAPNetworkManagerMessage.ServerBuyProductFail fail)
        {
            if (GameServers.ContainsKey(conn))
            {
                var msg = new MsgBuyProductResponseFromIAPToGame();
                msg.fail = fail;
                conn.Send(MsgBuyProductResponseFromIAPToGame.MsgId, msg);
            }
        }
    }
}
