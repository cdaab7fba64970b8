/*
 * Binds a fixed set of UIHotKeySlot objects to a character's hotkey list and refreshes them when
 * that list changes. Each slot gets an id built from hotKeyControllerId plus its array position.
 * Incoming hotkeys are routed to the slot whose id equals their KeyId. The controller subscribes
 * to onHotKeysUpdated on whichever CharacterHotKeys is assigned. Each change notification calls
 * ForceUpdate, which leads to slots being reapplied and each list position being recorded against
 * its key id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public partial class UIHotKeysController : UIUpdatingData
    {
        public CharacterHotKeys characterHotKeys;
        public string hotKeyControllerId;
        public UIItem uiItemPrototype;
        public UISkill uiSkillPrototype;
        public UIHotKeySlot[] hotkeys;

        /// <summary>
        /// Slot lookup by generated key id; stays null until InitSlots first runs, after which it
        /// is never rebuilt.
        /// </summary>
        private Dictionary<string, UIHotKeySlot> slots;
        /// <summary>
        /// Maps a position in the character's hotkey list to that entry's KeyId; emptied and
        /// refilled by each UpdateData.
        /// </summary>
        private Dictionary<int, string> slotIndexes;
        /// <summary>
        /// The CharacterHotKeys currently subscribed to, compared against the public field to
        /// detect reassignment.
        /// </summary>
        private CharacterHotKeys _characterHotKeys;

        public Dictionary<string, UIHotKeySlot> Slots
        {
            get
            {
                // Initialising on demand lets lookups work even if this is read before Awake has
                // run.
                InitSlots();
                return slots;
            }
        }

        public Dictionary<int, string> SlotIndexes
        {
            get
            {
                if (slotIndexes == null)
                    slotIndexes = new Dictionary<int, string>();
                return slotIndexes;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            InitSlots();
        }

        private void OnDestroy()
        {
            // Drops the subscription so the hotkey list stops calling back into this destroyed
            // controller.
            if (_characterHotKeys != null)
                _characterHotKeys.onHotKeysUpdated -= OnHotKeysUpdated;
        }

        protected void InitSlots()
        {
            if (slots == null)
            {
                slots = new Dictionary<string, UIHotKeySlot>();
                for (var i = 0; i < hotkeys.Length; ++i)
                {
                    // Ids concatenate the controller id and the index, e.g. "bar" and 2 give
                    // "bar2", so controllers with different ids do not share slot keys.
                    var id = hotKeyControllerId + i;
                    var hotkeySlot = hotkeys[i];
                    // Null array entries are skipped, so that index has no slot and hotkeys with
                    // its id are ignored by SetHotKey.
                    if (hotkeySlot != null && !slots.ContainsKey(id))
                    {
                        hotkeySlot.keyId = id;
                        hotkeySlot.hotkeysController = this;
                        slots.Add(id, hotkeySlot);
                    }
                }
            }
        }

        protected override bool IsEmpty()
        {
            return _characterHotKeys == null;
        }

        protected override bool IsDirty()
        {
            // Reference comparison: only assigning a different CharacterHotKeys object counts as
            // dirty, not changes inside the same list.
            return _characterHotKeys != characterHotKeys;
        }

        protected override void UpdateDirty()
        {
            // Moves the event subscription from the old list to the new one before recording it,
            // so only the assigned list drives refreshes.
            if (_characterHotKeys != null)
                _characterHotKeys.onHotKeysUpdated -= OnHotKeysUpdated;
            if (characterHotKeys != null)
                characterHotKeys.onHotKeysUpdated += OnHotKeysUpdated;
            _characterHotKeys = characterHotKeys;
        }

        /// <summary>
        /// Rebuilds everything from scratch: slots are unbound with their icons destroyed and the
        /// index map is emptied before the hotkeys are applied again.
        /// </summary>
        protected override void UpdateData()
        {
            Clear();
            // Each list position i is applied to its slot and also recorded in SlotIndexes, even
            // when the entry is empty.
            for (var i = 0; i < characterHotKeys.HotKeys.Count; ++i)
            {
                var hotkey = characterHotKeys.HotKeys[i];
                SetHotKey(hotkey);
                SetHotKeySlotToIndex(hotkey, i);
            }
        }

        protected void SetHotKey(CharacterHotKey hotkey)
        {
            // Empty hotkeys leave their slot in the cleared state that Clear set.
            if (hotkey.IsEmpty())
                return;

            // Key ids with no matching slot in this controller are ignored.
            if (Slots.ContainsKey(hotkey.KeyId))
                Slots[hotkey.KeyId].SetupHotKeySlot(hotkey, false);
        }

        public void SetHotKeySlotToIndex(CharacterHotKey hotkey, int index)
        {
            // Overwrites an existing mapping for the index instead of throwing on a duplicate key.
            if (SlotIndexes.ContainsKey(index))
                SlotIndexes[index] = hotkey.KeyId;
            else
                SlotIndexes.Add(index, hotkey.KeyId);
        }

        protected override void Clear()
        {
            ClearHotKeys();
            SlotIndexes.Clear();
        }

        public void ClearHotKeys()
        {
            for (var i = 0; i < hotkeys.Length; ++i)
            {
                var hotkeySlot = hotkeys[i];
                if (hotkeySlot != null)
                    hotkeySlot.SetupHotKeySlot(CharacterHotKey.Empty, false);
            }
        }

        /// <summary>
        /// The operation and index are not used; any list change calls ForceUpdate regardless of
        /// which entry changed.
        /// </summary>
        protected void OnHotKeysUpdated(SyncList<CharacterHotKey>.Operation op, int itemIndex)
        {
            ForceUpdate();
        }
    }
}
