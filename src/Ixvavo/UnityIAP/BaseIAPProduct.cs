/*
 * Gives the id a product has in one store: GetStoreIdByPlatform picks that store's own id field
 * and falls back to the shared id.
 */
namespace Ixvavo.UnityIAP
{
    /// <summary>
    /// A product on sale; a platform whose store id is left empty sells it under id.
    /// </summary>
    [System.Serializable]
    public class BaseIAPProduct
    {
        public string id;
        public string title;
        public string googlePlayStoreId;
        public string appleAppStoreId;
        public string windowsStoreId;
        public string tizenStoreId;
        public string macAppStoreId;

        public string GetStoreIdByPlatform(IAPPlatform platform)
        {
            var storeId = string.Empty;
            switch (platform)
            {
                case IAPPlatform.GooglePlay: storeId = googlePlayStoreId; break;
                case IAPPlatform.AppleAppStore: storeId = appleAppStoreId; break;
                case IAPPlatform.WindowsStore: storeId = windowsStoreId; break;
                case IAPPlatform.TizenStore: storeId = tizenStoreId; break;
                case IAPPlatform.MacAppStore: storeId = macAppStoreId; break;
            }
            // Null or empty store ids, and platforms with no case such as Unknow, all fall back to
            // id; for example, GooglePlay with no googlePlayStoreId returns id.
            return string.IsNullOrEmpty(storeId) ? id : storeId;
        }
    }
}
