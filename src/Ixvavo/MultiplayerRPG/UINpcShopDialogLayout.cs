/*
 * Lists an NPC's wares and lets the player sell to that NPC by dropping an inventory item on the
 * shop. Setup clones one item widget per sale entry, tagging each item as NPC-handled with its
 * dialog index, entry index and price. A click then checks the dragged item and either opens an
 * amount prompt or sells one unit directly.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    public class UINpcShopDialogLayout : UINpcDialogLayoutBase
    {
        public UIItem uiSellItemPrototype;
        public Transform sellItemContainer;

        protected override void SetupLogic(int dialogIndex, NpcDialog dialog)
        {
            if (sellItemContainer != null && uiSellItemPrototype != null)
            {
                for (var i = 0; i < dialog.sellItems.Length; ++i)
                {
                    var sellItem = dialog.sellItems[i];
                    // Skipped entries still advance i, so each shown item keeps its own position
                    // in dialog.sellItems as its index.
                    var item = new CharacterItem(sellItem.item.name);
                    if (item.IsEmpty())
                        continue;
                    // These fields mark the widget as shop stock and record which dialog entry and
                    // price it stands for.
                    item.isHandleByNpc = true;
                    item.npcSellDialogIndex = dialogIndex;
                    item.npcSellItemIndex = i;
                    item.npcSellPrice = sellItem.price;

                    var newItem = Instantiate(uiSellItemPrototype);
                    newItem.characterItem = item;
                    newItem.transform.SetParent(sellItemContainer);
                    newItem.transform.localScale = Vector3.one;
                    newItem.gameObject.SetActive(true);
                }
            }
        }

        protected override void ClearLogic()
        {
            if (sellItemContainer != null)
            {
                foreach (Transform child in sellItemContainer)
                {
                    Destroy(child.gameObject);
                }
            }
        }

        public virtual void OnClick()
        {
            var selectedItem = UIInGameController.Singleton.SelectedItem;
            if (selectedItem != null)
            {
                var item = selectedItem.characterItem;
                // Items flagged isHandleByNpc are the shop's own stock, so dropping one back here
                // sells nothing.
                if (!item.IsEmpty() && !item.isHandleByNpc)
                {
                    // Stackable items (MaxAmount above 1) open the amount prompt; single items are
                    // sold with amount 1 straight away.
                    if (item.MaxAmount > 1)
                        OnSellingItemToNpc(item);
                    else
                        OnEnterSellingItemToNpcAmount(item, 1);
                }
                // The dragged icon is removed whether or not a sale was started.
                UIInGameController.Singleton.DestroySelectedIcon();
            }
        }

        protected void OnSellingItemToNpc(CharacterItem item)
        {
            // Passes OnEnterSellingItemToNpcAmount as the callback for the amount the player
            // picks.
            UIInGameController.Singleton.ShowItemAmount(item, OnEnterSellingItemToNpcAmount);
        }

        protected void OnEnterSellingItemToNpcAmount(CharacterItem item, int amount)
        {
            PlayerCharacterHandler.Me.NpcTalkHandler.SellItemToNpc(item.ItemId, amount);
        }
    }
}
