/*
 * Shows a character's equipped items in fixed slots keyed by equip position rather than in a
 * generated list. InitSlots maps each configured UIEquipmentSlot to its position only once; Awake
 * calls it, and so does the Slots getter. When characterEquipment is reassigned, UpdateDirty moves
 * the onEquipmentUpdated subscription to the new component, and a change to the synced list calls
 * ForceUpdate. UpdateData clears every slot icon and refills the slots from the equipment list,
 * recording which list index sits at which position. OnClick equips the selected icon's item from
 * the local player's inventory.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public partial class UICharacterEquipment : UIUpdatingData
    {
        public CharacterEquipment characterEquipment;
        public UIItem uiItemPrototype;
        public UIEquipmentSlot[] equipSlots;

        /// <summary>
        /// The position-to-slot map, built lazily by InitSlots. Each position maps to at most one
        /// slot.
        /// </summary>
        private Dictionary<ItemData.EquipablePosition, UIEquipmentSlot> slots;
        public Dictionary<ItemData.EquipablePosition, UIEquipmentSlot> Slots
        {
            get
            {
                InitSlots();
                return slots;
            }
        }

        /// <summary>
        /// Maps an index in characterEquipment.Equipments to the equipped position of the item at
        /// that index. It is cleared and rebuilt on every UpdateData.
        /// </summary>
        private Dictionary<int, ItemData.EquipablePosition> slotIndexes;
        public Dictionary<int, ItemData.EquipablePosition> SlotIndexes
        {
            get
            {
                if (slotIndexes == null)
                    slotIndexes = new Dictionary<int, ItemData.EquipablePosition>();
                return slotIndexes;
            }
        }

        private CharacterEquipment _characterEquipment;

        protected override void Awake()
        {
            base.Awake();
            InitSlots();
        }

        private void OnDestroy()
        {
            if (_characterEquipment != null)
            {
                _characterEquipment.onEquipmentUpdated -= OnEquipmentsUpdated;
            }
        }

        protected void InitSlots()
        {
            if (slots == null)
            {
                slots = new Dictionary<ItemData.EquipablePosition, UIEquipmentSlot>();
                // Null entries are skipped. When two slots share a position, only the first is
                // mapped and given this panel as its owner, and the second is left untouched.
                for (var i = 0; i < equipSlots.Length; ++i)
                {
                    var tempSlot = equipSlots[i];
                    if (tempSlot == null)
                        continue;

                    if (!slots.ContainsKey(tempSlot.equipPosition))
                    {
                        tempSlot.characterEquipment = this;
                        slots.Add(tempSlot.equipPosition, tempSlot);
                    }
                }
            }
        }

        protected override bool IsEmpty()
        {
            return characterEquipment == null;
        }

        protected override bool IsDirty()
        {
            return _characterEquipment != characterEquipment;
        }

        protected override void UpdateDirty()
        {
            if (_characterEquipment != null)
                _characterEquipment.onEquipmentUpdated -= OnEquipmentsUpdated;
            if (characterEquipment != null)
                characterEquipment.onEquipmentUpdated += OnEquipmentsUpdated;
            _characterEquipment = characterEquipment;
        }

        protected override void UpdateData()
        {
            // Clear First
            Clear();
            for (var i = 0; i < characterEquipment.Equipments.Count; ++i)
            {
                var characterItem = characterEquipment.Equipments[i];
                SetEquipment(characterItem);
                // The position is recorded even for empty items, so every list index gets an entry
                // in the map.
                SetEquipmentSlotToIndex(characterItem, i);
            }
        }

        public void SetEquipment(CharacterItem characterItem)
        {
            // Items that are empty, or whose position has no mapped slot, are not shown.
            if (!characterItem.IsEmpty() && Slots.ContainsKey(characterItem.EquippedPosition))
                Slots[characterItem.EquippedPosition].SetEquipItem(characterItem, false);
        }

        public void SetEquipmentSlotToIndex(CharacterItem item, int index)
        {
            // Overwrites an existing index instead of throwing on a duplicate key.
            if (SlotIndexes.ContainsKey(index))
                SlotIndexes[index] = item.EquippedPosition;
            else
                SlotIndexes.Add(index, item.EquippedPosition);
        }

        protected override void Clear()
        {
            // Clear equipment
            ClearEquipments();
            // Clear slot indexes
            SlotIndexes.Clear();
        }

        public void ClearEquipments()
        {
            // Walks the raw array rather than Slots, so slots skipped as duplicates get their
            // icons destroyed too.
            for (var i = 0; i < equipSlots.Length; ++i)
            {
                var slot = equipSlots[i];
                if (slot != null)
                    slot.DestroyEquipIcon();
            }
        }

        public virtual void OnClick()
        {
            var selectedIcon = UIInGameController.Singleton.SelectedItem;
            // This local shadows the characterEquipment field, so equipping targets the local
            // player whatever character this panel shows.
            var characterEquipment = PlayerCharacterHandler.Me.Equipment;
            var characterInventory = PlayerCharacterHandler.Me.Inventory;
            if (selectedIcon != null)
            {
                var characterItem = selectedIcon.characterItem;
                if (!characterItem.IsEmpty())
                {
                    var itemData = selectedIcon.itemData;
                    var position = ItemData.FindEquipablePosition(itemData);
                    // The lookup is by item id. A negative index means the item is not in the
                    // inventory, and nothing happens.
                    var index = characterInventory.GetItemIndexById(characterItem.ItemId);
                    if (index >= 0)
                    {
                        if (characterEquipment.CanEquip(characterItem, position))
                        {
                            // Equip in this slot
                            characterEquipment.Equip(index, position);
                            // The selection is dropped only after CanEquip passes. Otherwise the
                            // icon stays selected.
                            UIInGameController.Singleton.DestroySelectedIcon();
                        }
                    }
                }
            }
        }

        protected void OnEquipmentsUpdated(UnityEngine.Networking.SyncList<CharacterItem>.Operation op, int itemIndex)
        {
            ForceUpdate();
        }
    }
}
