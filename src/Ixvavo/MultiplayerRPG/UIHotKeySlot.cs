/*
 * One hotkey slot bound to a key. It holds a CharacterHotKey naming a usable item, a piece of
 * equipment or a skill, shows an icon for it in container, and activates it on a key press or
 * click. Clicking while the in-game controller has an item or skill selected assigns that
 * selection instead. SetupHotKeySlot copies the binding into hotkeySlot, can send it to the
 * player's HotKeys, and rebuilds the icon from inventory or skills. Update clears the slot once
 * the shown item runs out.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    public class UIHotKeySlot : MonoBehaviour
    {
        public KeyCode key;
        public Transform container;
        public CharacterHotKey hotkeySlot;
        public UIHotKeysController hotkeysController;
        /// <summary>
        /// Icon instances created by SetActivateItem and SetActivateSkill and destroyed by
        /// DestroyActivateIcon.
        /// </summary>
        public UIItem activateItem { get; protected set; }
        public UISkill activateSkill { get; protected set; }
        /// <summary>
        /// Written into hotkeySlot.KeyId on every setup, so the stored binding always carries this
        /// slot's id.
        /// </summary>
        public string keyId;

        private void Update()
        {
            // For example, when the last potion shown here is used, the count drops to 0 and the
            // slot is reset to an empty hotkey and synced. The return skips the key check for that
            // frame.
            if (activateItem != null && PlayerCharacterHandler.Me.Inventory.CountItemByDataName(activateItem.itemData.name) <= 0)
            {
                SetupHotKeySlot(new CharacterHotKey(), true);
                return;
            }

            if (Input.GetKeyDown(key))
                Active();
        }

        public void Active()
        {
            if (!hotkeySlot.IsEmpty())
                hotkeySlot.Active();
        }

        public void OnPointerEnter()
        {
            if (activateItem != null)
                activateItem.OnPointerEnter();
            if (activateSkill != null)
                activateSkill.OnPointerEnter();
        }

        public void OnPointerExit()
        {
            if (activateItem != null)
                activateItem.OnPointerExit();
            if (activateSkill != null)
                activateSkill.OnPointerExit();
        }

        public virtual void OnClick()
        {
            // If both an item and a skill are selected, the item wins.
            if (UIInGameController.Singleton.SelectedItem != null || UIInGameController.Singleton.SelectedSkill != null)
            {
                if (UIInGameController.Singleton.SelectedItem != null)
                {
                    SetupHotKeySlotByItem(UIInGameController.Singleton.SelectedItem.characterItem);
                }
                else if (UIInGameController.Singleton.SelectedSkill != null)
                {
                    SetupHotKeySlotBySkill(UIInGameController.Singleton.SelectedSkill.characterSkill);
                }
            }
            else if (hotkeySlot.CanActive())
            {
                Active();
            }
        }

        public void SetupHotKeySlotByItem(CharacterItem item)
        {
            var hotkey = new CharacterHotKey();
            // An item that is neither usable nor equipment leaves the slot unchanged, though the
            // selected icon is still removed.
            if (ItemData.IsUsable(item.Data))
            {
                hotkey.SetActivateUsableItem(item);
                SetupHotKeySlot(hotkey, true);
            }
            else if (item.Data.type == ItemData.ItemType.Equipment)
            {
                hotkey.SetActivateEquipment(item);
                SetupHotKeySlot(hotkey, true);
            }
            UIInGameController.Singleton.DestroySelectedIcon();
        }

        public void SetupHotKeySlotBySkill(CharacterSkill skill)
        {
            var hotkey = new CharacterHotKey();
            hotkey.SetActivateSkill(skill);
            SetupHotKeySlot(hotkey, true);
            UIInGameController.Singleton.DestroySelectedIcon();
        }

        public void SetupHotKeySlot(CharacterHotKey hotkey, bool syncWithServer = true)
        {
            hotkeySlot.KeyId = keyId;
            // The old icon is removed first. Fields are then copied into the existing hotkeySlot
            // instance rather than replacing it, and that same instance is what SetHotKey
            // receives.
            DestroyActivateIcon();
            hotkeySlot.activatePotionItemDataName = hotkey.activatePotionItemDataName;
            hotkeySlot.activateEquipmentItemId = hotkey.activateEquipmentItemId;
            hotkeySlot.activateSkillDataName = hotkey.activateSkillDataName;
            // Every call in this file passes true, so each change is synced.
            if (syncWithServer)
                PlayerCharacterHandler.Me.HotKeys.SetHotKey(hotkeySlot);
            if (!hotkeySlot.IsEmpty())
            {
                // Only one icon is built, checked in the order potion, equipment, skill. Potions
                // are looked up by data name and equipment by item id.
                if (!string.IsNullOrEmpty(hotkeySlot.ActivatePotionItemDataName))
                    SetActivateItem(PlayerCharacterHandler.Me.Inventory.GetItemByDataName(hotkeySlot.ActivatePotionItemDataName));
                else if (!string.IsNullOrEmpty(hotkeySlot.ActivateEquipmentItemId))
                    SetActivateItem(PlayerCharacterHandler.Me.Inventory.GetItem(hotkeySlot.ActivateEquipmentItemId));
                else if (!string.IsNullOrEmpty(hotkeySlot.ActivateSkillDataName))
                    SetActivateSkill(PlayerCharacterHandler.Me.Skills.GetSkillByDataName(hotkeySlot.ActivateSkillDataName));
            }
        }

        public void SetActivateItem(CharacterItem item)
        {
            // A slot whose lookup gives an empty item or skill gets no icon.
            if (item.IsEmpty())
                return;
            activateItem = Instantiate(hotkeysController.uiItemPrototype);
            activateItem.characterItem = item;
            SetupActivateObject(activateItem.GetComponent<RectTransform>());
        }

        public void SetActivateSkill(CharacterSkill skill)
        {
            if (skill.IsEmpty())
                return;
            activateSkill = Instantiate(hotkeysController.uiSkillPrototype);
            activateSkill.characterSkill = skill;
            SetupActivateObject(activateSkill.GetComponent<RectTransform>());
        }

        public void SetupActivateObject(RectTransform iconTransform)
        {
            // SetParent here keeps world position, so position, scale and rotation are reset to
            // local defaults right after.
            iconTransform.SetParent(container);
            iconTransform.localPosition = Vector3.zero;
            iconTransform.transform.localScale = Vector3.one;
            iconTransform.transform.localEulerAngles = Vector3.zero;
            iconTransform.gameObject.SetActive(true);
            iconTransform.gameObject.DisableUIBlockRaycasts();
        }

        public void DestroyActivateIcon()
        {
            // Destroy takes effect at the end of the frame.
            if (activateItem != null)
                Destroy(activateItem.gameObject);
            if (activateSkill != null)
                Destroy(activateSkill.gameObject);
        }
    }
}
