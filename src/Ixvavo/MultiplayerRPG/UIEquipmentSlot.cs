/*
 * Represents one equipment position in the character equipment UI. It holds an optional item icon
 * for that position, forwards pointer and click events to that icon, and lets the player equip the
 * item currently selected in the in-game UI by clicking the slot while it is empty. SetEquipItem
 * builds the icon from the equipment panel's prototype, replacing any previous icon.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public class UIEquipmentSlot : MonoBehaviour
    {
        public ItemData.EquipablePosition equipPosition;
        public Transform container;
        public UIItem equipItem;
        public UICharacterEquipment characterEquipment;

        /// <summary>
        /// This will be called when the pointer enters this slot
        /// </summary>
        public void OnPointerEnter()
        {
            if (equipItem != null)
            {
                equipItem.OnPointerEnter();
            }
        }

        /// <summary>
        /// This will be called when the pointer exits this slot
        /// </summary>
        public void OnPointerExit()
        {
            if (equipItem != null)
            {
                equipItem.OnPointerExit();
            }
        }

        /// <summary>
        /// This will be called when user click at this slot
        /// </summary>
        public virtual void OnClick()
        {
            // An occupied slot hands the click to its item icon and does nothing else.
            if (equipItem != null)
            {
                equipItem.OnClick();
                return;
            }
            var uiInGame = UIInGameController.Singleton;
            var selectedItem = uiInGame.SelectedItem;
            var equipment = PlayerCharacterHandler.Me.Equipment;
            var inventory = PlayerCharacterHandler.Me.Inventory;
            if (selectedItem != null)
            {
                var newItem = selectedItem.characterItem;
                // The selected item is looked up in the local inventory by item id. It is equipped
                // only if found (index 0 or more) and allowed in this position, and only then is
                // the selected icon removed.
                var inventoryIndex = inventory.GetItemIndexById(newItem.ItemId);
                if (inventoryIndex >= 0 && equipment.CanEquip(newItem, equipPosition))
                {
                    equipment.Equip(inventoryIndex, equipPosition);
                    uiInGame.DestroySelectedIcon();
                }
            }
        }

        public bool SetEquipItem(CharacterItem item, bool isCheckRequirement = true)
        {
            // When isCheckRequirement is false the item is placed even if CanEquip would refuse
            // it; on refusal the existing icon is kept and false is returned.
            if (isCheckRequirement && !characterEquipment.characterEquipment.CanEquip(item, equipPosition))
            {
                return false;
            }
            DestroyEquipIcon();
            equipItem = Instantiate(characterEquipment.uiItemPrototype);
            equipItem.characterItem = item;
            equipItem.transform.SetParent(container);
            // The copy is reset to the container's origin, unit scale and zero rotation, so it
            // sits in the slot whatever the prototype's transform was.
            equipItem.transform.localPosition = Vector3.zero;
            equipItem.transform.localScale = Vector3.one;
            equipItem.transform.localEulerAngles = Vector3.zero;
            equipItem.gameObject.SetActive(true);
            UnityExtension.DisableUIBlockRaycasts(equipItem.gameObject);
            return true;
        }

        public void DestroyEquipIcon()
        {
            if (equipItem != null)
                Destroy(equipItem.gameObject);
        }
    }
}
