/*
 * Lists a character's inventory items, shows its money, and turns a click made while an icon is
 * selected into a purchase or an unequip. When characterInventory is reassigned, UpdateDirty moves
 * the onItemsUpdated subscription to the new component. Any change to the synced item list calls
 * ForceUpdate, and UpdateData destroys and recreates one entry per non-empty item. The money label
 * is refreshed on each UpdateLogic call while an inventory is set, apart from the item rebuild.
 * OnClick acts only on the local player's own inventory: NPC-sold items go to a buy request, and
 * other items go back from equipment into the inventory.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public partial class UICharacterInventory : UIUpdatingData
    {
        public CharacterInventory characterInventory;
        public Text labelMoney;
        public UIItem uiItemPrototype;
        public Transform uiItemContainer;

        private List<UIItem> items;
        public List<UIItem> Items
        {
            get
            {
                if (items == null)
                    items = new List<UIItem>();
                return items;
            }
        }

        /// <summary>
        /// The component currently subscribed to. It differs from characterInventory only between a
        /// reassignment and the next UpdateDirty.
        /// </summary>
        private CharacterInventory _characterInventory;

        private void OnDestroy()
        {
            if (_characterInventory != null)
            {
                _characterInventory.onItemsUpdated -= OnItemsUpdated;
            }
        }

        protected override void UpdateLogic()
        {
            base.UpdateLogic();
            // Money is polled here rather than waiting for an item list change.
            if (characterInventory != null)
                UpdateRealTimeData();
        }

        protected override bool IsEmpty()
        {
            return characterInventory == null;
        }

        protected override bool IsDirty()
        {
            return _characterInventory != characterInventory;
        }

        protected override void UpdateDirty()
        {
            if (_characterInventory != null)
                _characterInventory.onItemsUpdated -= OnItemsUpdated;
            if (characterInventory != null)
                characterInventory.onItemsUpdated += OnItemsUpdated;
            _characterInventory = characterInventory;
        }

        protected override void UpdateData()
        {
            Clear();
            for (var i = 0; i < characterInventory.Items.Count; ++i)
            {
                var characterItem = characterInventory.Items[i];
                AddItem(characterItem);
            }
        }

        public void AddItem(CharacterItem characterItem)
        {
            if (!characterItem.IsEmpty())
            {
                var newGameObject = Instantiate(uiItemPrototype);
                newGameObject.characterItem = characterItem;
                newGameObject.transform.SetParent(uiItemContainer);
                // SetParent keeps world scale by default, so the local scale is reset to make
                // entries match the container's scale.
                newGameObject.transform.localScale = Vector3.one;
                newGameObject.gameObject.SetActive(true);
                Items.Add(newGameObject);
            }
        }

        protected override void Clear()
        {
            ClearItems();
            // Also blanks the money label, so a cleared panel shows no stale amount until
            // UpdateRealTimeData runs again.
            ClearRealTimeData();
        }

        public virtual void UpdateRealTimeData()
        {
            // N0 adds group separators and drops decimals. For example, 1234567 shows as 1,234,567
            // under an English culture.
            if (labelMoney != null)
                labelMoney.text = characterInventory.Money.ToString("N0");
        }

        public void ClearItems()
        {
            for (var i = 0; i < Items.Count; ++i)
            {
                Destroy(Items[i].gameObject);
            }
            Items.Clear();
        }

        public void ClearRealTimeData()
        {
            if (labelMoney != null)
                labelMoney.text = string.Empty;
        }

        public virtual void OnClick()
        {
            var selectedIcon = UIInGameController.Singleton.SelectedItem;
            if (selectedIcon != null)
            {
                var characterItem = selectedIcon.characterItem;
                // A panel showing another character's inventory ignores the click, apart from
                // clearing the selection.
                if (!characterItem.IsEmpty() && characterInventory == PlayerCharacterHandler.Me.Inventory)
                {
                    // An icon with isHandleByNpc comes from an NPC shop. Its dialog index and sell
                    // item index, not its item id, identify what to buy.
                    if (characterItem.isHandleByNpc)
                    {
                        // Buy item from npc
                        if (characterItem.MaxAmount > 1)
                        {
                            // Ask for amount
                            OnBuyingNpcItem(characterItem);
                        }
                        else
                        {
                            // Only one item, buy now
                            OnEnterBuyingNpcItemAmount(characterItem, 1);
                        }
                    }
                    else
                    {
                        // Move equipped item to inventory
                        OnMoveToInventory(characterItem);
                    }
                }
                // The selection is cleared whether or not a buy or move happened, including for
                // empty items.
                UIInGameController.Singleton.DestroySelectedIcon();
            }
        }

        protected void OnBuyingNpcItem(CharacterItem item)
        {
            // Passes OnEnterBuyingNpcItemAmount as the callback that receives the chosen amount.
            UIInGameController.Singleton.ShowItemAmount(item, OnEnterBuyingNpcItemAmount);
        }

        protected void OnEnterBuyingNpcItemAmount(CharacterItem item, int amount)
        {
            PlayerCharacterHandler.Me.NpcTalkHandler.BuyNpcItem(item.npcSellDialogIndex, item.npcSellItemIndex, amount);
        }

        protected void OnMoveToInventory(CharacterItem item)
        {
            var characterEquipment = PlayerCharacterHandler.Me.Equipment;
            // Needs room in this inventory and an item that is actually equipped. The move is
            // requested by equipped position, not by item.
            if (characterInventory.CanAddItem(item) && item.EquippedPosition != ItemData.EquipablePosition.None)
                characterEquipment.MoveToInventory(item.EquippedPosition);
        }

        protected void OnItemsUpdated(SyncList<CharacterItem>.Operation op, int itemIndex)
        {
            ForceUpdate();
        }
    }
}
