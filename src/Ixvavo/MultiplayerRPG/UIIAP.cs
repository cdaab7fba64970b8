/*
 * Lists in-app purchase products as cloned entry widgets each time the panel is shown. Show
 * subscribes to the IAP network manager's product callback and requests the product list. The
 * first reply unsubscribes the handler and replaces all existing entries with one per received
 * product. Hide removes the subscription if no reply arrived.
 */
using System.Collections.Generic;
using UnityEngine;
using Ixvavo.UnityIAP;

namespace Ixvavo.MultiplayerRPG
{
    public class UIIAP : UIBase
    {
        public UIIAPEntry entryPrototype;
        public Transform entryContainer;

        /// <summary>
        /// Entries created by AddEntry; ClearEntries destroys their objects and empties the list.
        /// </summary>
        private List<UIIAPEntry> entries;
        public List<UIIAPEntry> Entries
        {
            get
            {
                if (entries == null)
                    entries = new List<UIIAPEntry>();
                return entries;
            }
        }

        private void AddEntry(GameIAPProduct product)
        {
            var newEntry = Instantiate(entryPrototype);
            newEntry.product = product;
            // SetParent keeps world scale by default, so localScale is reset afterwards to show
            // the entry at its own size.
            newEntry.transform.SetParent(entryContainer);
            newEntry.transform.localScale = Vector3.one;
            newEntry.gameObject.SetActive(true);
            Entries.Add(newEntry);
        }

        private void ClearEntries()
        {
            for (var i = 0; i < Entries.Count; ++i)
            {
                Destroy(Entries[i].gameObject);
            }
            Entries.Clear();
        }

        public override void Show()
        {
            base.Show();
            var iapMan = IAPNetworkManager.Singleton;
            // Subscribing before the request means a reply raised during RequestProducts still
            // reaches the handler.
            iapMan.onClientReceiveProducts += OnReceiveProducts;
            iapMan.RequestProducts();
        }

        public override void Hide()
        {
            base.Hide();
            var iapMan = IAPNetworkManager.Singleton;
            iapMan.onClientReceiveProducts -= OnReceiveProducts;
        }

        void OnReceiveProducts(List<BaseIAPProduct> products)
        {
            var iapMan = IAPNetworkManager.Singleton;
            // Handles one reply per Show; later broadcasts are not received until the panel is
            // shown again.
            iapMan.onClientReceiveProducts -= OnReceiveProducts;
            ClearEntries();
            for (var i = 0; i < products.Count; ++i)
            {
                var gameProduct = products[i] as GameIAPProduct;
                AddEntry(gameProduct);
            }
        }
    }
}
