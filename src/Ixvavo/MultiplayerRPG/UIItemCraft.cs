/*
 * Displays one crafting recipe: when it changes, UpdateData blanks the view and shows the product
 * and its amount in uiCraftItem, the craft duration, and one cloned UIItem per material. Change
 * tracking matches UIItem, using a cached copy of characterItemCraft. OnClick selects or deselects
 * the recipe through UIInGameController.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    public class UIItemCraft : UIUpdatingData
    {
        public CharacterItemCraft characterItemCraft;
        public UIItem uiCraftItem;
        public Text labelCraftDuration;

        [Header("Material Item Prototype")]
        public UIItem uiMaterialItemsPrototype;
        public Transform uiMaterialItemContainer;

        private List<UIItem> materialItems;
        /// <summary>
        /// Created on first access so callers never see a null list.
        /// </summary>
        public List<UIItem> MaterialItems
        {
            get
            {
                if (materialItems == null)
                    materialItems = new List<UIItem>();
                return materialItems;
            }
        }

        private CharacterItemCraft _characterItemCraft;

        /// <summary>
        /// Read from characterItemCraft.Data on each access.
        /// </summary>
        public ItemCraftData itemCraftData { get { return characterItemCraft.Data; } }

        protected override bool IsEmpty()
        {
            return characterItemCraft.IsEmpty();
        }

        protected override bool IsDirty()
        {
            return !_characterItemCraft.Equals(characterItemCraft);
        }

        protected override void UpdateDirty()
        {
            _characterItemCraft = characterItemCraft;
        }

        protected override void UpdateData()
        {
            // Clearing first destroys the previous recipe's material views so they are not
            // duplicated; a null recipe, a missing product or an amount of zero or less leaves the
            // view blank.
            Clear();
            if (itemCraftData == null || itemCraftData.craftItem == null || itemCraftData.amount <= 0)
                return;            
            if (uiCraftItem != null)
            {
                // A temporary CharacterItem built from the product's name lets the shared UIItem
                // render it; a recipe amount of 5 shows the product with Amount 5.
                var tempItem = new CharacterItem(itemCraftData.craftItem.name);
                tempItem.Amount = itemCraftData.amount;
                uiCraftItem.characterItem = tempItem;
            }
            if (labelCraftDuration != null)
                labelCraftDuration.text = itemCraftData.craftDuration.ToString("N0") + " Seconds";
            for (var i = 0; i < itemCraftData.materialItems.Length; ++i)
            {
                var itemAmount = itemCraftData.materialItems[i];
                // Material entries without an item are skipped.
                if (itemAmount.item != null)
                {
                    var tempItem = new CharacterItem(itemAmount.item.name);
                    tempItem.Amount = itemAmount.amount;
                    AddMaterialItem(tempItem);
                }
            }
        }

        public void AddMaterialItem(CharacterItem characterItem)
        {
            if (!characterItem.IsEmpty())
            {
                // The clone is parented under the container and its local scale is reset to one,
                // because SetParent keeps world scale by default; SetActive(true) shows it
                // whatever the prototype's own active state. Empty items add no view.
                var newUiMaterialItem = Instantiate(uiMaterialItemsPrototype);
                newUiMaterialItem.characterItem = characterItem;
                newUiMaterialItem.transform.SetParent(uiMaterialItemContainer);
                newUiMaterialItem.transform.localScale = Vector3.one;
                newUiMaterialItem.gameObject.SetActive(true);
                MaterialItems.Add(newUiMaterialItem);
            }
        }

        protected override void Clear()
        {
            if (uiCraftItem != null)
                uiCraftItem.characterItem = default(CharacterItem);
            if (labelCraftDuration != null)
                labelCraftDuration.text = string.Empty;
            ClearItems();
        }

        public void ClearItems()
        {
            for (var i = 0; i < MaterialItems.Count; ++i)
            {
                // Unity's Destroy takes effect at the end of the frame; the list is emptied right
                // away so new views are tracked on their own.
                Destroy(MaterialItems[i].gameObject);
            }
            MaterialItems.Clear();
        }

        public void OnPointerEnter()
        {
        }

        public void OnPointerExit()
        {
        }

        /// <summary>
        /// Clicking the selected recipe deselects it; clicking a different one destroys the old
        /// selection icon before selecting this one; with nothing selected, this recipe becomes the
        /// selection.
        /// </summary>
        public virtual void OnClick()
        {
            var uiSelectedItemCraft = UIInGameController.Singleton.SelectedItemCraft;
            if (uiSelectedItemCraft != null)
            {
                // Deselect if same item craft is selected
                if (uiSelectedItemCraft.characterItemCraft.Equals(characterItemCraft))
                    UIInGameController.Singleton.DestroySelectedIcon();
                else
                {
                    UIInGameController.Singleton.DestroySelectedIcon();
                    UIInGameController.Singleton.SelectItemCraft(characterItemCraft);
                }
            }
            else
            {
                UIInGameController.Singleton.SelectItemCraft(characterItemCraft);
            }
        }
    }
}
