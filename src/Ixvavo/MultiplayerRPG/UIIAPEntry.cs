/*
 * Shows one purchasable product by reusing the inherited inventory list to display the items the
 * product grants, fills in its title and money amount, and starts the purchase when clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using Ixvavo.UnityIAP;

namespace Ixvavo.MultiplayerRPG
{
    public class UIIAPEntry : UICharacterInventory
    {
        public Text labelTitle;
        public Text labelPrice;
        public GameIAPProduct product;

        /// <summary>
        /// Last product rendered; assigning a different product reference marks the entry dirty.
        /// </summary>
        private GameIAPProduct _product;

        protected override bool IsEmpty()
        {
            return product == null;
        }

        protected override bool IsDirty()
        {
            return _product != product;
        }

        protected override void UpdateDirty()
        {
            _product = product;
        }

        protected override void UpdateData()
        {
            Clear();
            for (var i = 0; i < product.items.Length; ++i)
            {
                var itemAmount = product.items[i];
                // Entries with no item or a non-positive amount, e.g. amount 0, are left out of
                // the list.
                if (itemAmount.item == null || itemAmount.amount <= 0)
                    continue;
                // Each granted item is shown as a new CharacterItem built from the item's name,
                // carrying the bundle amount.
                var newCharacterItem = new CharacterItem(itemAmount.item.name);
                newCharacterItem.Amount = itemAmount.amount;
                AddItem(newCharacterItem);
            }
            if (labelTitle != null)
                labelTitle.text = product.title;
            if (labelMoney != null)
                labelMoney.text = product.money.ToString("N0");
        }

        /// <summary>
        /// Empty override: the inherited real-time refresh is not run for this fixed product view.
        /// </summary>
        public override void UpdateRealTimeData() { }

        public override void OnClick()
        {
            IAPManager<GameIAPProduct>.Instance.BuyProduct(product);
        }
    }
}
