/*
 * Holds a character's money and item stacks, synced from the server to clients, and works out
 * where new items fit. Queries find slots by id or by data name. The server-side changes add,
 * remove, decrease, merge and use items, and keep each stack within its item's max amount and the
 * slot count within Capacity. Client requests go through Commands, and client-side list changes
 * reach onItemsUpdated at the end of the frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class CharacterInventory : CharacterComponent
    {
        [SyncVar]
        public int money;
        public SyncListCharacterItem items = new SyncListCharacterItem();
        public SyncList<CharacterItem>.SyncListChanged onItemsUpdated;

        public IList<CharacterItem> Items
        {
            get { return items; }
        }

        public int Money
        {
            get { return money; }
            set { money = value; }
        }

        public int Capacity
        {
            // Always the configured minimum capacity; nothing here raises it.
            get { return GlobalNetworkManager.Config.minInventoryCapacity; }
        }

        #region Queries
        public int GetItemIndexById(string itemId)
        {
            for (var i = 0; i < Items.Count; ++i)
            {
                // An empty or null id never matches, not even an item whose own id is empty.
                if (!string.IsNullOrEmpty(itemId) && itemId.Equals(Items[i].ItemId))
                    return i;
            }
            return -1;
        }

        public CharacterItem GetItem(int index)
        {
            if (index >= 0 && index < Items.Count)
                return Items[index];
            // Out-of-range indexes, including -1 from a failed lookup, return CharacterItem.Empty
            // instead of throwing.
            return CharacterItem.Empty;
        }

        public CharacterItem GetItem(string itemId)
        {
            return GetItem(GetItemIndexById(itemId));
        }

        /// <summary>
        /// Returns the first stack in list order, whatever its level.
        /// </summary>
        public CharacterItem GetItemByDataName(string dataName)
        {
            for (var i = 0; i < Items.Count; ++i)
            {
                if (Items[i].DataName == dataName)
                    return Items[i];
            }
            return CharacterItem.Empty;
        }

        public int CountItemByDataName(string dataName)
        {
            var count = 0;
            for (var i = 0; i < Items.Count; ++i)
            {
                if (Items[i].DataName == dataName)
                    count += Items[i].Amount;
            }
            return count;
        }

        /// <summary>
        /// Room is what the stacks of the same item and level still hold plus the free slots.
        /// </summary>
        public bool CanAddItem(CharacterItem item)
        {
            if (item.IsEmpty())
                return false;
            // A max amount below 1 is treated as 1, so each unit then needs its own slot.
            var maxAmount = Mathf.Max(1, item.MaxAmount);
            var amount = item.Amount;
            for (var i = 0; i < Items.Count; ++i)
            {
                // For example, with max 20 and stacks of 15 and 18 of the same item and level,
                // adding 10 leaves 10 - 5 - 2 = 3 still to place.
                if (IsStackable(Items[i], item))
                    amount -= maxAmount - Items[i].Amount;
            }
            // Ceiling division: 3 left at max 20 gives (3 + 19) / 20 = 1 slot, and 40 left gives 2
            // slots.
            var slots = amount > 0 ? (amount + maxAmount - 1) / maxAmount : 0;
            return Items.Count + slots <= Capacity;
        }

        protected bool IsStackable(CharacterItem stack, CharacterItem item)
        {
            // A stack matches when it has the same data name and level and is not yet full.
            return stack.DataName == item.DataName && stack.Level == item.Level && stack.Amount < Mathf.Max(1, item.MaxAmount);
        }
        #endregion

        #region Changes (server)
        /// <summary>
        /// Fills the stacks of the same item first, then new slots; refused as a whole when there is
        /// no room. An item keeps its id only when it already belongs to this character.
        /// </summary>
        public bool AddItem(CharacterItem item)
        {
            // A zero or negative amount is refused, although CanAddItem alone would pass it as
            // needing no slots.
            if (item.Amount <= 0 || !CanAddItem(item))
                return false;
            var amount = item.Amount;
            for (var i = 0; i < Items.Count && amount > 0; ++i)
            {
                var stack = Items[i];
                if (!IsStackable(stack, item))
                    continue;
                // The returned value becomes the amount still to place, which carries on to the
                // next stack.
                amount = stack.IncreaseAmount(amount);
                // Written back by index so that the synced list records the change.
                Items[i] = stack;
            }
            // An item from another character, or one whose id this inventory already holds, loses
            // its id so that a new one is generated.
            if (PlayerHandler != null && (item.CharacterId != PlayerHandler.CharacterId || GetItemIndexById(item.ItemId) >= 0))
                item.ItemId = string.Empty;
            while (amount > 0)
            {
                var newItem = item;
                // Splits the rest into full stacks; for example, 45 at max 20 gives stacks of 20,
                // 20 and 5.
                newItem.Amount = Mathf.Min(amount, Mathf.Max(1, item.MaxAmount));
                amount -= newItem.Amount;
                newItem.GenerateIdIfEmpty();
                if (PlayerHandler != null)
                {
                    newItem.PlayerId = PlayerHandler.PlayerId;
                    newItem.CharacterId = PlayerHandler.CharacterId;
                }
                // A newly added stack is never equipped, whatever position the incoming item had.
                newItem.EquippedPosition = ItemData.EquipablePosition.None;
                Items.Add(newItem);
                // Only the first new stack can keep the item's id; later stacks get generated ids.
                item.ItemId = string.Empty;
            }
            return true;
        }

        public bool AddItemByDataName(string dataName, int amount)
        {
            var item = new CharacterItem(dataName);
            item.Amount = amount;
            return AddItem(item);
        }

        public CharacterItem RemoveItem(int index)
        {
            var item = GetItem(index);
            if (!item.IsEmpty())
                Items.RemoveAt(index);
            return item;
        }

        /// <summary>
        /// Takes an amount from one slot, emptying the slot when nothing is left; refused when the
        /// slot holds less.
        /// </summary>
        public bool DecreaseItem(string itemId, int amount)
        {
            var index = GetItemIndexById(itemId);
            var item = GetItem(index);
            // An unknown id gives index -1 and an empty item, so the method returns false without
            // touching the list.
            if (item.IsEmpty() || amount <= 0 || item.Amount < amount)
                return false;
            item.Amount -= amount;
            if (item.Amount > 0)
                Items[index] = item;
            else
                Items.RemoveAt(index);
            return true;
        }

        public void DoSwapOrMergeItem(int toIndex, int fromIndex)
        {
            var toItem = GetItem(toIndex);
            var fromItem = GetItem(fromIndex);
            if (toIndex == fromIndex || toItem.IsEmpty() || fromItem.IsEmpty())
                return;
            if (IsStackable(toItem, fromItem))
            {
                // In a merge, fromItem keeps whatever the target stack could not take.
                fromItem.Amount = toItem.IncreaseAmount(fromItem.Amount);
                Items[toIndex] = toItem;
                if (fromItem.Amount > 0)
                    Items[fromIndex] = fromItem;
                else
                    Items.RemoveAt(fromIndex);
                return;
            }
            // Items that cannot stack swap places.
            Items[toIndex] = fromItem;
            Items[fromIndex] = toItem;
        }

        public void DoUseItem(int index)
        {
            var item = GetItem(index);
            // One unit is consumed before the buffs apply. For an item that is not usable, or when
            // the decrease fails, nothing is applied.
            if (!ItemData.IsUsable(item.Data) || !DecreaseItem(item.ItemId, 1))
                return;
            Handler.ApplyBuffs(CharacterBuff.APPLIER_TYPE_ITEM, item.DataName, item.Data.potionBuffs);
            if (item.Data.usePotionEffect != null)
                Handler.RpcAddGenericEffect(item.Data.usePotionEffect.name, item.DataName);
        }
        #endregion

        #region Requests (client)
        public void SwapOrMergeItem(int toIndex, int fromIndex)
        {
            // There are no client-side checks; the server's DoSwapOrMergeItem ignores equal or
            // out-of-range indexes.
            CmdSwapOrMergeItem(toIndex, fromIndex);
        }

        public void UseItem(int index)
        {
            CmdUseItem(index);
        }

        [Command]
        private void CmdSwapOrMergeItem(int toIndex, int fromIndex)
        {
            DoSwapOrMergeItem(toIndex, fromIndex);
        }

        [Command]
        private void CmdUseItem(int index)
        {
            // A dead character cannot use items; the swap command has no such check.
            if (Handler.IsDead())
                return;
            DoUseItem(index);
        }
        #endregion

        public override void PreStartClient()
        {
            base.PreStartClient();
            items.Callback += SyncItemsChanged;
        }

        private void SyncItemsChanged(SyncList<CharacterItem>.Operation op, int itemIndex)
        {
            StartCoroutine(SyncItemsChangedRoutine(op, itemIndex));
        }

        private IEnumerator SyncItemsChangedRoutine(SyncList<CharacterItem>.Operation op, int itemIndex)
        {
            yield return new WaitForEndOfFrame();
            if (onItemsUpdated != null)
                onItemsUpdated.Invoke(op, itemIndex);
        }
    }
}
