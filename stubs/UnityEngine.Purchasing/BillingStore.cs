// Stand-in for the app store's billing service: it answers unpaid unless a test's own call sets it to pay.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("MultiplayerRPG.Tests")]

namespace UnityEngine.Purchasing
{
    public static class BillingStore
    {
        private static bool paying;
        // Receipt issued -> the store id and transaction id it was issued for.
        private static readonly Dictionary<string, KeyValuePair<string, string>> receipts = new Dictionary<string, KeyValuePair<string, string>>();

        static BillingStore()
        {
            EngineLoop.onReset += () =>
            {
                paying = false;
                receipts.Clear();
            };
        }

        // Internal, so only the tests (not the program) can make the store pay.
        internal static void SetPaying(bool isPaying)
        {
            paying = isPaying;
        }

        /// <summary>
        /// Buys the store's product: false (unpaid) unless paying; when paid, issues a receipt and a transaction id.
        /// </summary>
        public static bool Purchase(string storeId, out string receipt, out string transactionId)
        {
            receipt = null;
            transactionId = null;
            if (!paying || string.IsNullOrEmpty(storeId))
                return false;
            transactionId = Guid.NewGuid().ToString("N");
            receipt = Guid.NewGuid().ToString("N");
            receipts.Add(receipt, new KeyValuePair<string, string>(storeId, transactionId));
            return true;
        }

        /// <summary>
        /// True when this store issued the receipt for that store id and transaction id.
        /// </summary>
        public static bool ValidateReceipt(string storeId, string receipt, string transactionId)
        {
            KeyValuePair<string, string> issued;
            return receipt != null && receipts.TryGetValue(receipt, out issued) && issued.Key == storeId && issued.Value == transactionId;
        }
    }
}
