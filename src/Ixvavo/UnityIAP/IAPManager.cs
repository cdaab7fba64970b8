using UnityEngine;
using UnityEngine.Purchasing;
using Ixvavo.MultiplayerRPG;

namespace Ixvavo.UnityIAP
{
    /// <summary>
    /// Holds the products and buys them from the store; a paid purchase goes to the IAP server through the game server.
    /// </summary>
    public class IAPManager<T> : MonoBehaviour where T : BaseIAPProduct
    {
        public static IAPManager<T> Instance { get; protected set; }
        public T[] products = new T[0];

        protected virtual void Awake()
        {
            Instance = this;
        }

        public static IAPPlatform GetCurrentPlatform()
        {
#if UNITY_ANDROID
            return IAPPlatform.GooglePlay;
#elif UNITY_IOS
            return IAPPlatform.AppleAppStore;
#elif UNITY_WSA
            return IAPPlatform.WindowsStore;
#elif UNITY_TIZEN
            return IAPPlatform.TizenStore;
#elif UNITY_STANDALONE_OSX
            return IAPPlatform.MacAppStore;
#else
            return IAPPlatform.Unknow;
#endif
        }

        public T GetProduct(string id)
        {
            foreach (var product in products)
            {
                if (product != null && product.id == id)
                    return product;
            }
            return null;
        }

        public void BuyProduct(T product)
        {
            string receipt;
            string transactionId;
            if (!BillingStore.Purchase(product.GetStoreIdByPlatform(GetCurrentPlatform()), out receipt, out transactionId))
            {
                Debug.LogWarning("Purchase of " + product.id + " failed: not paid");
                return;
            }
            GameNetworkManager.Singleton.ExternalManager.PurchaseIAPProduct(PlayerCharacterHandler.Me.CharacterId, product, receipt, transactionId);
        }
    }
}
