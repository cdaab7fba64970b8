/*
 * Keeps a character's equipped items in a network-synced list and chooses the weapon and attack
 * action for each attack. The public methods send server commands, which skip dead characters and
 * then call the matching Do method. An equip works out which items must come off
 * (GetUnEquipItems), checks requirements and inventory room (CanEquip), moves the replaced items
 * to the inventory and appends the new item with its slot set. Lookups by slot or ItemId return -1
 * when nothing matches, and getters turn any bad index into CharacterItem.Empty. On clients, every
 * list change raises onEquipmentUpdated at the end of the frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class CharacterEquipment : CharacterComponent
    {
        public delegate void CharacterEquipmentEvent(CharacterEquipment characterEquipment);
        /// <summary>
        /// Time window in server-time seconds: if the next attack comes later than this after the
        /// last one, the combo step restarts at 0.
        /// </summary>
        public const float AttackComboDuration = 1f;

        /// <summary>
        /// The synced storage that Equipments exposes. Every add, remove and indexed write in this
        /// class goes through this list, and the client callback registered in PreStartClient fires
        /// on its changes.
        /// </summary>
        public SyncListCharacterItem equipments = new SyncListCharacterItem();
        /// <summary>
        /// Raised on clients from SyncEquipmentsChangedRoutine with the list operation and item
        /// index. It stays null until something subscribes.
        /// </summary>
        public SyncList<CharacterItem>.SyncListChanged onEquipmentUpdated;

        public IList<CharacterItem> Equipments
        {
            get { return equipments; }
        }

        /// <summary>
        /// The first non-empty item whose EquippedPosition is Hand1, or CharacterItem.Empty. The
        /// property searches the list again on every read.
        /// </summary>
        public CharacterItem MainWeapon
        {
            get { return FindEquippedItem(ItemData.EquipablePosition.Hand1); }
        }

        public CharacterItem SecondaryWeapon
        {
            get { return FindEquippedItem(ItemData.EquipablePosition.Hand2); }
        }

        /// <summary>
        /// Position in the current combo. It is read and advanced only by GetAttackingWeapon and
        /// persists between calls.
        /// </summary>
        protected int currentAttackStep;
        /// <summary>
        /// Server time of the most recent GetAttackingWeapon call. It is compared with
        /// AttackComboDuration to decide whether the combo continues.
        /// </summary>
        protected float lastAttackTime;

        /// <summary>
        /// Returns true when a hand holds a one- or two-handed weapon, even if the action id then
        /// comes from the character's own list. Example, ByOrder, main weapon with 3 primary
        /// actions, calls under a second apart: steps 0, 1, 2 give ids[0], ids[1], ids[2], and the
        /// fourth call sees step 3 &gt;= 3, resets and gives ids[0] again. A pause of 1 second or
        /// more also resets the step to 0.
        /// </summary>
        public bool GetAttackingWeapon(out CharacterItem weapon, out int attackActionId)
        {
            weapon = CharacterItem.Empty;
            attackActionId = 0;

            var attackActionIdsCount = 0;
            var haveAttacking = false;
            var haveAttackAction = false;

            // Items such as a shield in a hand do not count; only the two weapon equip positions
            // make a hand an attacking hand.
            var haveMainWeapon = !MainWeapon.IsEmpty() &&
                (MainWeapon.Data.equipPosition == ItemData.EquipPosition.OneHandWeapon || MainWeapon.Data.equipPosition == ItemData.EquipPosition.TwoHandWeapon);

            var haveSecondaryWeapon = !SecondaryWeapon.IsEmpty()
                && (SecondaryWeapon.Data.equipPosition == ItemData.EquipPosition.OneHandWeapon || SecondaryWeapon.Data.equipPosition == ItemData.EquipPosition.TwoHandWeapon);

            var haveDualWeapon = haveMainWeapon && haveSecondaryWeapon;

            // This check runs before any branch, so every path starts from step 0 after a pause.
            if ((GameNetworkManager.ServerTime - lastAttackTime) >= AttackComboDuration)
                currentAttackStep = 0;

            // With two weapons, currentAttackStep only alternates between 0 and 1: in ByOrder
            // mode step 0 picks the main hand and the next call picks the off hand.
            if (haveDualWeapon)
            {
                bool isMainAttacking = false;
                // Random.Range with int bounds excludes the upper bound, so Random mode yields 0
                // or 1 with even odds. With any other sequence value the off hand attacks.
                if (Handler.Data.attackActionSequence == CharacterData.AttackActionSequence.ByOrder)
                    isMainAttacking = currentAttackStep == 0;
                else if (Handler.Data.attackActionSequence == CharacterData.AttackActionSequence.Random)
                    isMainAttacking = Random.Range(0, 2) == 1;

                if (isMainAttacking)
                {
                    weapon = MainWeapon;
                    attackActionIdsCount = weapon.Data.primaryAttackActionIds.Length;
                    haveAttacking = true;
                    // A weapon with no primary actions still counts as attacking; attackActionId
                    // is then filled by the character fallback below.
                    if (attackActionIdsCount > 0)
                    {
                        attackActionId = weapon.Data.GetRandomedPrimaryAttackActionId();
                        haveAttackAction = true;
                    }
                    currentAttackStep = 1;
                }
                else
                {
                    weapon = SecondaryWeapon;
                    attackActionIdsCount = weapon.Data.secondaryAttackActionIds.Length;
                    haveAttacking = true;
                    if (attackActionIdsCount > 0)
                    {
                        attackActionId = weapon.Data.GetRandomedSecondaryAttackActionId();
                        haveAttackAction = true;
                    }
                    currentAttackStep = 0;
                }
            }
            else if (haveMainWeapon)
            {
                weapon = MainWeapon;
                attackActionIdsCount = weapon.Data.primaryAttackActionIds.Length;
                haveAttacking = true;
                if (attackActionIdsCount > 0)
                {
                    // The step can exceed this weapon's action count, for example after a longer
                    // combo or after the weapon was swapped, so it wraps to 0 before indexing.
                    if (currentAttackStep >= attackActionIdsCount)
                        currentAttackStep = 0;

                    if (Handler.Data.attackActionSequence == CharacterData.AttackActionSequence.ByOrder)
                        attackActionId = weapon.Data.primaryAttackActionIds[currentAttackStep];
                    else if (Handler.Data.attackActionSequence == CharacterData.AttackActionSequence.Random)
                        attackActionId = weapon.Data.GetRandomedPrimaryAttackActionId();

                    currentAttackStep++;
                    haveAttackAction = true;
                }
            }
            else if (haveSecondaryWeapon)
            {
                weapon = SecondaryWeapon;
                attackActionIdsCount = weapon.Data.secondaryAttackActionIds.Length;
                haveAttacking = true;
                if (attackActionIdsCount > 0)
                {
                    if (currentAttackStep >= attackActionIdsCount)
                        currentAttackStep = 0;

                    if (Handler.Data.attackActionSequence == CharacterData.AttackActionSequence.ByOrder)
                        attackActionId = weapon.Data.secondaryAttackActionIds[currentAttackStep];
                    else if (Handler.Data.attackActionSequence == CharacterData.AttackActionSequence.Random)
                        attackActionId = weapon.Data.GetRandomedSecondaryAttackActionId();

                    currentAttackStep++;
                    haveAttackAction = true;
                }
            }
            // Reached with no weapon at all, or when the chosen weapon has no actions of its own.
            // The step wraps against the character's list in the same way as for weapons.
            if (!haveAttackAction)
            {
                attackActionIdsCount = Handler.Data.attackActionIds.Length;
                // If the character's attackActionIds is empty, the count is 0 and the ByOrder
                // branch indexes an empty array, so character data is expected to hold at least
                // one action.
                if (currentAttackStep >= attackActionIdsCount)
                    currentAttackStep = 0;

                if (Handler.Data.attackActionSequence == CharacterData.AttackActionSequence.ByOrder)
                    attackActionId = Handler.Data.attackActionIds[currentAttackStep];
                else if (Handler.Data.attackActionSequence == CharacterData.AttackActionSequence.Random)
                    attackActionId = Handler.Data.GetRandomedAttackActionId();

                currentAttackStep++;
            }
            // Set on every call, including calls that return false, so each call extends the combo
            // window.
            lastAttackTime = GameNetworkManager.ServerTime;
            return haveAttacking;
        }

        /// <summary>
        /// Returns the first index whose ItemId equals itemId, or -1. The -1 flows into
        /// GetEquipment and RemoveEquipment, which treat it as out of range.
        /// </summary>
        public int GetEquipmentIndexById(string itemId)
        {
            for (int i = 0; i < Equipments.Count; ++i)
            {
                if (Equipments[i].ItemId.Equals(itemId))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Any index outside 0..Count-1, including -1 from a failed lookup, yields
        /// CharacterItem.Empty instead of throwing.
        /// </summary>
        public CharacterItem GetEquipment(int index)
        {
            if (index >= 0 && index < Equipments.Count)
                return Equipments[index];
            return CharacterItem.Empty;
        }

        public CharacterItem GetEquipment(string itemId)
        {
            return GetEquipment(GetEquipmentIndexById(itemId));
        }

        /// <summary>
        /// The returned item has EquippedPosition set to None, so callers that put it into the
        /// inventory or drop it get an unequipped item. An invalid index removes nothing and
        /// returns Empty.
        /// </summary>
        public CharacterItem RemoveEquipment(int index)
        {
            if (index >= 0 && index < Equipments.Count)
            {
                CharacterItem result = Equipments[index];
                result.EquippedPosition = ItemData.EquipablePosition.None;
                Equipments.RemoveAt(index);
                return result;
            }
            return CharacterItem.Empty;
        }

        public CharacterItem RemoveEquipment(string itemId)
        {
            return RemoveEquipment(GetEquipmentIndexById(itemId));
        }

        /// <summary>
        /// Out-of-range indexes and empty items are skipped silently. A repeated index adds the
        /// same item again.
        /// </summary>
        public List<CharacterItem> GetItemsListByIndexes(List<int> indexes)
        {
            List<CharacterItem> result = new List<CharacterItem>();
            for (int i = 0; i < indexes.Count; ++i)
            {
                int index = indexes[i];
                var item = GetEquipment(index);
                if (!item.IsEmpty())
                    result.Add(item);
            }
            return result;
        }

        public int FindEquippedItemIndex(ItemData.EquipablePosition position)
        {
            for (int i = 0; i < Equipments.Count; ++i)
            {
                var equipment = Equipments[i];
                if (!equipment.IsEmpty() && equipment.EquippedPosition == position)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns Empty both when no item holds the slot (index -1) and when the found entry is
        /// empty.
        /// </summary>
        public CharacterItem FindEquippedItem(ItemData.EquipablePosition position)
        {
            var index = FindEquippedItemIndex(position);
            var characterItem = GetEquipment(index);
            if (!characterItem.IsEmpty())
                return characterItem;
            return CharacterItem.Empty;
        }

        /// <summary>
        /// Lists the currently equipped items that must leave before equipment can go into
        /// position. Example: a two-handed weapon while Hand1 holds a sword and Hand2 a shield
        /// returns both. A shield into Hand2 while Hand1 holds a two-handed weapon returns that
        /// weapon plus anything already in Hand2. For any other slot it returns at most the item
        /// already in that slot. An empty equipment gives an empty list.
        /// </summary>
        public List<CharacterItem> GetUnEquipItems(CharacterItem equipment, ItemData.EquipablePosition position)
        {
            var result = new List<CharacterItem>();
            if (!equipment.IsEmpty())
            {
                ItemData itemData = equipment.Data;
                if (itemData.equipPosition == ItemData.EquipPosition.TwoHandWeapon)
                {
                    // two hand weapon uses two hand slots, so we have to unequip both items to equip it
                    var equippedHand1 = FindEquippedItem(ItemData.EquipablePosition.Hand1);
                    var equippedHand2 = FindEquippedItem(ItemData.EquipablePosition.Hand2);
                    if (!equippedHand1.IsEmpty())
                        result.Add(equippedHand1);
                    if (!equippedHand2.IsEmpty())
                        result.Add(equippedHand2);
                }
                else
                {
                    // One hand weapon and shields share use same slot, unequip both weapon / shield, to equip other one
                    if (position == ItemData.EquipablePosition.Hand2 &&
                        ((itemData.equipPosition == ItemData.EquipPosition.OneHandWeapon && itemData.isDualEquipableWeapon) ||
                        itemData.equipPosition == ItemData.EquipPosition.Shield))
                    {
                        var equippedHand1 = FindEquippedItem(ItemData.EquipablePosition.Hand1);
                        var equippedHand2 = FindEquippedItem(ItemData.EquipablePosition.Hand2);
                        // If we is equipping dual one hand weapon then unequip two hand weapon
                        if (!equippedHand1.IsEmpty() && equippedHand1.Data.equipPosition == ItemData.EquipPosition.TwoHandWeapon)
                            result.Add(equippedHand1);
                        // If we is equipping shield then weapon
                        if (!equippedHand2.IsEmpty() && equippedHand2.Data.equipPosition == ItemData.EquipPosition.TwoHandWeapon)
                            result.Add(equippedHand2);
                    }
                    
                    // Unequip weapon / shield which is equipping in current slot
                    var unEquippingItem = FindEquippedItem(position);
                    if (!unEquippingItem.IsEmpty())
                        result.Add(unEquippingItem);
                }
            }
            return result;
        }

        public bool CanEquip(CharacterItem equipment, ItemData.EquipablePosition position)
        {
            if (!equipment.IsEmpty())
            {
                var unEquipItems = GetUnEquipItems(equipment, position);
                return CanEquip(equipment, position, unEquipItems);
            }
            return false;
        }

        /// <summary>
        /// Example of the room check: capacity 20 with 19 items and 2 items to replace gives 21
        /// &gt; 20, so the equip is refused. A null unEquipItems counts as zero items.
        /// </summary>
        public bool CanEquip(CharacterItem equipment, ItemData.EquipablePosition position, List<CharacterItem> unEquipItems)
        {
            if (!equipment.IsEmpty())
            {
                ItemData itemData = equipment.Data;
                var unequipCount = 0;
                if (unEquipItems != null)
                    unequipCount = unEquipItems.Count;
                // More than the two hand items to replace is refused, so a two-handed weapon is
                // equipped over whatever both hands hold.
                if (unequipCount > 2)
                    return false;
                var enoughInventorySlots = Handler.Inventory.Items.Count + unequipCount <= Handler.Inventory.Capacity;
                return enoughInventorySlots && equipment.IsPassRequirements(Handler.Status, unEquipItems) && ItemData.IsEquipable(itemData, position);
            }
            return false;
        }

        /// <summary>
        /// Both calls pass null as the items to unequip, so a swap has no inventory cost. Each item
        /// is checked against the other's current slot.
        /// </summary>
        public bool CanSwapEquip(CharacterItem fromEquipment, CharacterItem toEquipment)
        {
            return CanEquip(fromEquipment, toEquipment.EquippedPosition, null) &&
                CanEquip(toEquipment, fromEquipment.EquippedPosition, null);
        }

        /// <summary>
        /// The inventory slot is removed only after DoEquip succeeded, and DoEquip has already
        /// added the replaced items to the inventory. At that point inventoryIndex is expected to
        /// still address the item that was equipped.
        /// </summary>
        public bool DoEquip(int inventoryIndex, ItemData.EquipablePosition position)
        {
            // Prepare item
            var inventoryItem = Handler.Inventory.GetItem(inventoryIndex);
            if (DoEquip(inventoryItem, position))
            {
                Handler.Inventory.RemoveItem(inventoryIndex);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The same unEquipItems list is used for the check and for the removals, so what is
        /// checked is exactly what is removed.
        /// </summary>
        public bool DoEquip(CharacterItem equipment, ItemData.EquipablePosition position)
        {
            if (!equipment.IsEmpty())
            {
                var unEquipItems = GetUnEquipItems(equipment, position);
                if (CanEquip(equipment, position, unEquipItems))
                {
                    // Unequip replacing equipments first
                    for (int i = 0; i < unEquipItems.Count; ++i)
                    {
                        // Each replaced item is found again by its EquippedPosition. This works
                        // because each slot is taken by at most one item found first by
                        // FindEquippedItemIndex.
                        var unEquipItem = unEquipItems[i];
                        // Unequip it!
                        DoMoveToInventory(unEquipItem.EquippedPosition);
                    }

                    // Equip new equipment
                    equipment.GenerateIdIfEmpty();
                    // Owner ids are stamped only when PlayerHandler is set. Otherwise the item
                    // keeps whatever ids it already had.
                    if (PlayerHandler != null)
                    {
                        equipment.PlayerId = PlayerHandler.PlayerId;
                        equipment.CharacterId = PlayerHandler.CharacterId;
                    }
                    // The slot is set before the item is added, so the appended entry already
                    // carries its position when the list syncs.
                    equipment.EquippedPosition = position;
                    Equipments.Add(equipment);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the item from the equipment list and returns it without placing it anywhere. An
        /// empty slot returns Empty and changes nothing.
        /// </summary>
        public CharacterItem DoUnEquip(ItemData.EquipablePosition position)
        {
            var index = FindEquippedItemIndex(position);
            return RemoveEquipment(index);
        }

        /// <summary>
        /// The whole stack, equipment.Amount, is spawned at the given world position. An empty slot
        /// spawns nothing.
        /// </summary>
        public void DoDropItem(ItemData.EquipablePosition equipPosition, Vector3 position)
        {
            // Drop item to ground
            var index = FindEquippedItemIndex(equipPosition);
            var equipment = RemoveEquipment(index);
            if (!equipment.IsEmpty())
                Handler.SpawnDropItem(equipment, equipment.Amount, position);
        }

        /// <summary>
        /// AddItem is called here without a capacity check. The equip path checks room in CanEquip
        /// before it calls this method.
        /// </summary>
        public void DoMoveToInventory(ItemData.EquipablePosition equipPosition)
        {
            // Unequip item
            var index = FindEquippedItemIndex(equipPosition);
            // Remove equipment
            var equipment = RemoveEquipment(index);
            // Move to inventory
            if (!equipment.IsEmpty())
                Handler.Inventory.AddItem(equipment);
        }

        /// <summary>
        /// Nothing happens unless both slots are occupied and CanSwapEquip passes. Writing both
        /// entries back by index is what stores the exchanged positions in the list.
        /// </summary>
        public void DoSwapEquip(ItemData.EquipablePosition fromPosition, ItemData.EquipablePosition toPosition)
        {
            var fromIndex = FindEquippedItemIndex(fromPosition);
            var toIndex = FindEquippedItemIndex(toPosition);
            if (fromIndex >= 0 && fromIndex < Equipments.Count &&
                toIndex >= 0 && toIndex < Equipments.Count)
            {
                var fromEquipment = Equipments[fromIndex];
                var toEquipment = Equipments[toIndex];
                // Can swap equip? If can then swap
                if (CanSwapEquip(fromEquipment, toEquipment))
                {
                    fromEquipment.EquippedPosition = toPosition;
                    toEquipment.EquippedPosition = fromPosition;
                    Equipments[fromIndex] = fromEquipment;
                    Equipments[toIndex] = toEquipment;
                }
            }
        }

        /// <summary>
        /// Each public action only forwards to its [Command] method. Under UNet that method runs on
        /// the server, where the Do method changes the synced list.
        /// </summary>
        public void Equip(int inventoryIndex, ItemData.EquipablePosition equipPosition)
        {
            CmdEquipFromInventory(inventoryIndex, equipPosition);
        }

        public void Equip(CharacterItem equipment, ItemData.EquipablePosition equipPosition)
        {
            CmdEquip(equipment, equipPosition);
        }

        public void DropItem(ItemData.EquipablePosition equipPosition, Vector3 position)
        {
            CmdDropItem(equipPosition, position);
        }

        public void MoveToInventory(ItemData.EquipablePosition equipPosition)
        {
            CmdMoveToInventory(equipPosition);
        }

        public void SwapEquip(ItemData.EquipablePosition fromPosition, ItemData.EquipablePosition toPosition)
        {
            CmdSwapEquip(fromPosition, toPosition);
        }

        [Command]
        private void CmdEquipFromInventory(int inventoryIndex, ItemData.EquipablePosition equipPosition)
        {
            if (Handler.IsDead())
                return;
            DoEquip(inventoryIndex, equipPosition);
        }

        /// <summary>
        /// Only equipment.ItemId is used from the sent item. The item actually equipped is the copy
        /// found in the character's own inventory, and an id with no match does nothing.
        /// </summary>
        [Command]
        private void CmdEquip(CharacterItem equipment, ItemData.EquipablePosition equipPosition)
        {
            if (Handler.IsDead())
                return;
            // Equip the matching item from the character's own inventory
            var inventoryIndex = GetInventoryIndexById(equipment.ItemId);
            if (inventoryIndex < 0)
                return;
            DoEquip(inventoryIndex, equipPosition);
        }

        /// <summary>
        /// Returns -1 for a null or empty id, so no inventory item is ever matched by an empty id.
        /// Otherwise it returns the first inventory index with an equal ItemId.
        /// </summary>
        private int GetInventoryIndexById(string itemId)
        {
            if (string.IsNullOrEmpty(itemId))
                return -1;
            var items = Handler.Inventory.Items;
            for (int i = 0; i < items.Count; ++i)
            {
                if (itemId.Equals(items[i].ItemId))
                    return i;
            }
            return -1;
        }

        [Command]
        private void CmdDropItem(ItemData.EquipablePosition equipPosition, Vector3 position)
        {
            if (Handler.IsDead())
                return;
            DoDropItem(equipPosition, position);
        }

        [Command]
        private void CmdMoveToInventory(ItemData.EquipablePosition equipPosition)
        {
            if (Handler.IsDead())
                return;
            DoMoveToInventory(equipPosition);
        }

        [Command]
        private void CmdSwapEquip(ItemData.EquipablePosition fromPosition, ItemData.EquipablePosition toPosition)
        {
            if (Handler.IsDead())
                return;
            DoSwapEquip(fromPosition, toPosition);
        }

        /// <summary>
        /// The callback is attached in PreStartClient, so only client instances react to list
        /// changes here.
        /// </summary>
        public override void PreStartClient()
        {
            base.PreStartClient();
            equipments.Callback += SyncEquipmentsChanged;
        }

        /// <summary>
        /// Runs for each list operation. A coroutine is started instead of invoking the event
        /// directly.
        /// </summary>
        private void SyncEquipmentsChanged(SyncList<CharacterItem>.Operation op, int itemIndex)
        {
            StartCoroutine(SyncEquipmentsChangedRoutine(op, itemIndex));
        }

        private IEnumerator SyncEquipmentsChangedRoutine(SyncList<CharacterItem>.Operation op, int itemIndex)
        {
            // Delays 1 frame, because we cannot do anything while syncing
            yield return new WaitForEndOfFrame();
            // Call on equipment updated to update UIes, effects
            if (onEquipmentUpdated != null)
                onEquipmentUpdated.Invoke(op, itemIndex);
        }
    }
}
