/*
 * Message ids and handlers for selling products over the network. The server answers a product
 * request with the ids of its IAPManager<T> products, and checks a purchase's receipt with
 * BillingStore before raising onBuyProductSuccess or onBuyProductFail. The client maps the
 * returned ids onto its own products and passes them to onClientProductsResponse. Each handler
 * reads IAPManager<T>.Instance, so an IAPManager of the same T must have run Awake on that side
 * first. An outcome whose callback field is null is silently dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.Purchasing;

namespace Ixvavo.UnityIAP
{
    public static class IAPNetworkManagerMessage
    {
        public enum ServerBuyProductFail
        {
            None,
            ProductNotFound,
            InvalidReceipt,
        }

        public const short RequestProductsId = 246;
        public const short ResponseProductsId = 247;
        public const short BuyProductId = 248;

        public static Action<NetworkConnection, MsgBuyProductFromClient, BaseIAPProduct> onBuyProductSuccess;
        public static Action<NetworkConnection, MsgBuyProductFromClient, ServerBuyProductFail> onBuyProductFail;
        public static Action<List<BaseIAPProduct>> onClientProductsResponse;

        #region Server Message Handler
        public static void OnServerProductsRequest<T>(NetworkMessage netMsg) where T : BaseIAPProduct
        {
            // The request carries no data; reading it only consumes the message.
            netMsg.ReadMessage<MsgRequestProductsFromClient>();
            var products = IAPManager<T>.Instance.products;
            var msg = new MsgResponseProductsFromServer();
            msg.productIds = new string[products.Length];
            for (var i = 0; i < products.Length; ++i)
                msg.productIds[i] = products[i].id;
            netMsg.conn.Send(ResponseProductsId, msg);
        }

        /// <summary>
        /// Succeeds only for a known product whose receipt the store issued for its store id on the buyer's platform.
        /// </summary>
        public static void OnServerBuyProduct<T>(NetworkMessage netMsg) where T : BaseIAPProduct
        {
            var msg = netMsg.ReadMessage<MsgBuyProductFromClient>();
            var product = IAPManager<T>.Instance.GetProduct(msg.productId);
            if (product == null)
            {
                if (onBuyProductFail != null)
                    onBuyProductFail(netMsg.conn, msg, ServerBuyProductFail.ProductNotFound);
                return;
            }
            // The store id is rebuilt from the product and the sender's platform, not taken from
            // msg.storeId; for example, AppleAppStore with no appleAppStoreId validates against
            // the plain id.
            if (!BillingStore.ValidateReceipt(product.GetStoreIdByPlatform(msg.platform), msg.receipt, msg.transactionId))
            {
                if (onBuyProductFail != null)
                    onBuyProductFail(netMsg.conn, msg, ServerBuyProductFail.InvalidReceipt);
                return;
            }
            if (onBuyProductSuccess != null)
                onBuyProductSuccess(netMsg.conn, msg, product);
        }
        #endregion

        #region Client Message Handler
        public static void OnClientProductsResponse<T>(NetworkMessage netMsg) where T : BaseIAPProduct
        {
            var msg = netMsg.ReadMessage<MsgResponseProductsFromServer>();
            var products = new List<BaseIAPProduct>();
            // Ids missing from the client's own list are dropped, so the result keeps the server's
            // order but may be shorter, or even empty.
            foreach (var productId in msg.productIds)
            {
                var product = IAPManager<T>.Instance.GetProduct(productId);
                if (product != null)
                    products.Add(product);
            }
            if (onClientProductsResponse != null)
                onClientProductsResponse(products);
        }
        #endregion
    }
}
