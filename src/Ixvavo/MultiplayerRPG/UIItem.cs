/*
 * Displays one CharacterItem in Unity UI by overriding the UIUpdatingData hooks: it reports
 * emptiness, detects a change by comparing the item with a cached copy, fills labels from the item
 * and its ItemData, and blanks them. Amount-based labels and the icon caption are recomputed
 * through UpdateRealTimeData each time UpdateLogic runs for a non-empty item, while the other
 * labels are written in UpdateData. The Get*Description methods build rich-text tooltip sections
 * that GetFullDescription joins. OnClick drives a select-then-act flow through
 * UIInGameController's selected item, swapping, merging or equipping items between the local
 * player's inventory and equipment.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    public class UIItem : UIUpdatingData
    {
        /// <summary>
        /// Item currently shown; other scripts assign it (UIItemCraft sets it on its product and
        /// material views), and every label is derived from it and its Data.
        /// </summary>
        public CharacterItem characterItem;
        [Header("Common UI Elements")]
        public RawImage iconImage;
        public Text labelTitle;
        public Text labelDescription;
        public Text labelFullDescription;
        public Text labelType;
        public Text labelAmount;
        public Text labelAmountByDataName;
        public Text labelSellPrice;
        [Header("Equipment UI Elements")]
        public Text labelEquipPosition;
        public Text labelAddStr;
        public Text labelAddAgi;
        public Text labelAddInt;
        public Text labelDamage;
        public Text labelArmor;
        public Text labelAddHp;
        public Text labelAddMana;
        public Text labelRequireLevel;
        public Text labelRequireStr;
        public Text labelRequireAgi;
        public Text labelRequireInt;
        [Header("Consumable UI Elements")]
        public Text labelBuffs;
        [Header("Icon UI Elements")]
        public IconDataState iconDataState = IconDataState.NONE;
        public Text labelIconData;
        public enum IconDataState
        {
            NONE,
            AMOUNT,
            AMOUNT_BY_DATANAME,
            SELL_PRICE,
            STATS_STR,
            STATS_AGI,
            STATS_INT,
            STATS_DAMAGE,
            STATS_ARMOR,
            STATS_HP,
            STATS_MANA,
        }
        /// <summary>
        /// Copy taken by UpdateDirty; IsDirty reports a change whenever characterItem no longer
        /// equals it.
        /// </summary>
        private CharacterItem _characterItem;
            
        /// <summary>
        /// Read from characterItem.Data on every access, so it follows any reassignment of
        /// characterItem.
        /// </summary>
        public ItemData itemData { get { return characterItem.Data; } } 

        protected override void UpdateLogic()
        {
            base.UpdateLogic();
            // These labels are refreshed on every pass because they track stack sizes and the
            // player's inventory, which IsDirty does not compare.
            if (!characterItem.IsEmpty())
            {
                UpdateRealTimeData();
            }
        }

        protected override bool IsEmpty()
        {
            return characterItem.IsEmpty();
        }

        protected override bool IsDirty()
        {
            return !_characterItem.Equals(characterItem);
        }

        protected override void UpdateDirty()
        {
            // After this, IsDirty returns false until characterItem is given a value not equal to
            // this copy.
            _characterItem = characterItem;
        }

        /// <summary>
        /// Each label is optional and skipped when unassigned. Buff and equipment labels are
        /// written only for the matching item type.
        /// </summary>
        protected override void UpdateData()
        {
            if (iconImage != null)
                iconImage.texture = itemData.iconTexture;
            if (labelTitle != null)
                labelTitle.text = itemData.title;
            if (labelDescription != null)
                labelDescription.text = itemData.description;
            if (labelFullDescription != null)
                labelFullDescription.text = GetFullDescription();
            if (labelType != null)
                labelType.text = GetItemType();
            if (labelSellPrice != null)
                labelSellPrice.text = characterItem.isHandleByNpc ? characterItem.npcSellPrice.ToString("N0") : itemData.sellPrice.ToString("N0");
            if (itemData.type == ItemData.ItemType.Consumable && labelBuffs != null)
            {
                // Buff descriptions are joined by newlines with no leading newline, so two buffs
                // give A, newline, B; a null or empty buff array shows N/A.
                if (itemData.potionBuffs != null && itemData.potionBuffs.Length > 0)
                {
                    var text = string.Empty;
                    for (var i = 0; i < itemData.potionBuffs.Length; ++i)
                    {
                        if (i > 0)
                            text += "\n";
                        var buff = itemData.potionBuffs[i];
                        text += buff.getDescription();
                    }
                    labelBuffs.text = text;
                }
                else
                    labelBuffs.text = "N/A";
            }
            // Update status
            if (itemData.type == ItemData.ItemType.Equipment)
            {
                // AddStatus is read once and reused for every stat label below.
                var stats = characterItem.AddStatus;
                if (labelEquipPosition != null)
                    labelEquipPosition.text = GetEquipPosition();
                if (labelAddStr != null)
                    labelAddStr.text = stats.statusStr.ToString("N0");
                if (labelAddAgi != null)
                    labelAddAgi.text = stats.statusAgi.ToString("N0");
                if (labelAddInt != null)
                    labelAddInt.text = stats.statusInt.ToString("N0");
                if (labelDamage != null)
                {
                    // The range starts as the generic status damage and is replaced by the
                    // physical or magical range according to equipDamageType; any other type keeps
                    // the generic range. A Physical item with physicalMinDamage 12 and
                    // physicalMaxDamage 18 reads 12~18.
                    var minDamage = stats.statusMinDamage;
                    var maxDamage = stats.statusMaxDamage;
                    switch (itemData.equipDamageType)
                    {
                        case ItemData.EquipDamageType.Physical:
                            minDamage = stats.physicalMinDamage;
                            maxDamage = stats.physicalMaxDamage;
                            break;
                        case ItemData.EquipDamageType.Magical:
                            minDamage = stats.magicalMinDamage;
                            maxDamage = stats.magicalMaxDamage;
                            break;
                    }
                    labelDamage.text = minDamage.ToString("N0") + "~" + maxDamage.ToString("N0");
                }
                if (labelArmor != null)
                    labelArmor.text = stats.statusArmor.ToString("N0");
                if (labelAddHp != null)
                    labelAddHp.text = stats.statusHp.ToString("N0");
                if (labelAddMana != null)
                    labelAddMana.text = stats.statusMana.ToString("N0");
                if (labelRequireLevel != null)
                    labelRequireLevel.text = characterItem.RequireLevel.ToString("N0");
                if (labelRequireStr != null)
                    labelRequireStr.text = characterItem.RequireStr.ToString("N0");
                if (labelRequireAgi != null)
                    labelRequireAgi.text = characterItem.RequireAgi.ToString("N0");
                if (labelRequireInt != null)
                    labelRequireInt.text = characterItem.RequireInt.ToString("N0");
            }
        }
            
        /// <summary>
        /// Writes the value chosen by iconDataState with the same formatting as the matching
        /// full-size label; NONE and any unlisted state leave the text unchanged. Runs from
        /// UpdateRealTimeData, so it is refreshed on every UpdateLogic pass for a non-empty item.
        /// </summary>
        protected void UpdateIconData()
        {
            if (labelIconData != null)
            {
                var stats = characterItem.AddStatus;
                switch (iconDataState)
                {
                    case IconDataState.AMOUNT:
                        // Single-stack items (MaxAmount 1) show nothing; otherwise amount over
                        // capacity, so 3 in a stack of 20 reads 3/20.
                        labelIconData.text = characterItem.MaxAmount == 1 ? string.Empty : characterItem.Amount.ToString("N0") + "/" + characterItem.MaxAmount.ToString("N0");
                        break;
                    case IconDataState.AMOUNT_BY_DATANAME:
                        // For non-equipment, shows what the local player's inventory reports for
                        // this item's data name through CountItemByDataName; equipment shows
                        // nothing.
                        labelIconData.text = itemData.type == ItemData.ItemType.Equipment ? string.Empty : PlayerCharacterHandler.Me.Inventory.CountItemByDataName(itemData.name).ToString("N0");
                        break;
                    case IconDataState.SELL_PRICE:
                        labelIconData.text = characterItem.isHandleByNpc ? characterItem.npcSellPrice.ToString("N0") : itemData.sellPrice.ToString("N0");
                        break;
                    case IconDataState.STATS_STR:
                        labelIconData.text = stats.statusStr.ToString("N0");
                        break;
                    case IconDataState.STATS_AGI:
                        labelIconData.text = stats.statusAgi.ToString("N0");
                        break;
                    case IconDataState.STATS_INT:
                        labelIconData.text = stats.statusInt.ToString("N0");
                        break;
                    case IconDataState.STATS_DAMAGE:
                        // Same damage-range selection as in UpdateData.
                        var minDamage = stats.statusMinDamage;
                        var maxDamage = stats.statusMaxDamage;
                        switch (itemData.equipDamageType)
                        {
                            case ItemData.EquipDamageType.Physical:
                                minDamage = stats.physicalMinDamage;
                                maxDamage = stats.physicalMaxDamage;
                                break;
                            case ItemData.EquipDamageType.Magical:
                                minDamage = stats.magicalMinDamage;
                                maxDamage = stats.magicalMaxDamage;
                                break;
                        }
                        labelIconData.text = minDamage.ToString("N0") + "~" + maxDamage.ToString("N0");
                        break;
                    case IconDataState.STATS_ARMOR:
                        labelIconData.text = stats.statusArmor.ToString("N0");
                        break;
                    case IconDataState.STATS_HP:
                        labelIconData.text = stats.statusHp.ToString("N0");
                        break;
                    case IconDataState.STATS_MANA:
                        labelIconData.text = stats.statusMana.ToString("N0");
                        break;
                }
            }
        }
        /// <summary>
        /// Refreshes the values that follow stack size and inventory contents, then the icon
        /// caption; virtual so subclasses can add per-pass updates. PlayerCharacterHandler.Me must
        /// exist when labelAmountByDataName is assigned and the item is not equipment.
        /// </summary>
        public virtual void UpdateRealTimeData()
        {
            if (labelAmount != null)
                labelAmount.text = characterItem.MaxAmount == 1 ? string.Empty : characterItem.Amount.ToString("N0") + "/" + characterItem.MaxAmount.ToString("N0");
            if (labelAmountByDataName != null)
                labelAmountByDataName.text = itemData.type == ItemData.ItemType.Equipment ? string.Empty : PlayerCharacterHandler.Me.Inventory.CountItemByDataName(itemData.name).ToString("N0");
            UpdateIconData();
        }

        public string GetGeneralDescription()
        {
            // The title is bolded and included only when itemData.name is non-empty; the check
            // reads name while the text shown is title.
            var tempDescription = !string.IsNullOrEmpty(itemData.name) ? "<b>" + itemData.title + "</b>" : string.Empty;

            if (!string.IsNullOrEmpty(itemData.description))
                tempDescription = StringHelpers.AppendWithSeparator(tempDescription, itemData.description, "\n");

            tempDescription = StringHelpers.AppendWithSeparator(tempDescription, "Type: " + GetItemType(), "\n");
            // Unlike the amount labels, the tooltip always shows Amount/Max, so a single-stack
            // item reads 1/1.
            tempDescription = StringHelpers.AppendWithSeparator(tempDescription, "Amount: " + characterItem.Amount.ToString("N0") + "/" + characterItem.MaxAmount.ToString("N0"), "\n");

            // Same NPC price choice as labelSellPrice.
            var itemSellPrice =  characterItem.isHandleByNpc ? characterItem.npcSellPrice.ToString("N0") : itemData.sellPrice.ToString("N0");
            tempDescription = StringHelpers.AppendWithSeparator(tempDescription, "Price: " + itemSellPrice, "\n");

            if (itemData.type == ItemData.ItemType.Equipment)
                tempDescription = StringHelpers.AppendWithSeparator(tempDescription, "Position: " + GetEquipPosition(), "\n");
            
            return tempDescription;
        }

        public string GetPotionDescription()
        {
            var tempDescription = string.Empty;

            // Non-consumables and consumables without buffs yield an empty string, which makes
            // GetFullDescription leave out the Buffs section.
            if (itemData.type == ItemData.ItemType.Consumable && itemData.potionBuffs != null && itemData.potionBuffs.Length > 0)
            {
                for (var i = 0; i < itemData.potionBuffs.Length; ++i)
                {
                    var buff = itemData.potionBuffs[i];
                    // Each buff line begins with a newline, so a non-empty result starts with one;
                    // GetFullDescription relies on this by giving the Buffs header no trailing
                    // newline.
                    tempDescription += "\n" + buff.getDescription();
                }
            }
            return tempDescription;
        }

        public string GetEquipmentStatusDescription()
        {
            var stats = characterItem.AddStatus;
            var tempDescription = string.Empty;

            if (itemData.type == ItemData.ItemType.Equipment)
            {
                // Same damage-range selection as UpdateData; the Damage line is kept when either
                // end is non-zero, so 0~5 still appears.
                var damageMinValue = stats.statusMinDamage;
                var damageMaxValue = stats.statusMaxDamage;
                switch (itemData.equipDamageType)
                {
                    case ItemData.EquipDamageType.Physical:
                        damageMinValue = stats.physicalMinDamage;
                        damageMaxValue = stats.physicalMaxDamage;
                        break;
                    case ItemData.EquipDamageType.Magical:
                        damageMinValue = stats.magicalMinDamage;
                        damageMaxValue = stats.magicalMaxDamage;
                        break;
                }

                if (damageMinValue != 0 || damageMaxValue != 0)
                    tempDescription = StringHelpers.AppendWithSeparator(tempDescription, "Damage: " + damageMinValue.ToString("N0") + "~" + damageMaxValue.ToString("N0"), "\n");
                // Each remaining stat line is added only when non-zero, so negative values still
                // appear.
                if (stats.statusArmor != 0)
                    tempDescription = StringHelpers.AppendWithSeparator(tempDescription, "Armor: " + stats.statusArmor.ToString("N0"), "\n");
                if (stats.statusStr != 0)
                    tempDescription = StringHelpers.AppendWithSeparator(tempDescription, "+STR: " + stats.statusStr.ToString("N0"), "\n");
                if (stats.statusAgi != 0)
                    tempDescription = StringHelpers.AppendWithSeparator(tempDescription, "+AGI: " + stats.statusAgi.ToString("N0"), "\n");
                if (stats.statusInt != 0)
                    tempDescription = StringHelpers.AppendWithSeparator(tempDescription, "+INT: " + stats.statusInt.ToString("N0"), "\n");
                if (stats.statusHp != 0)
                    tempDescription = StringHelpers.AppendWithSeparator(tempDescription, "+Hp: " + stats.statusHp.ToString("N0"), "\n");
                if (stats.statusMana != 0)
                    tempDescription = StringHelpers.AppendWithSeparator(tempDescription, "+Mana: " + stats.statusMana.ToString("N0"), "\n");
            }

            return tempDescription;
        }

        public string GetEquipmentRequirementDescription()
        {
            var tempDescription = string.Empty;

            if (itemData.type == ItemData.ItemType.Equipment)
            {
                // Requirements are listed only when greater than zero, in the order Level, STR,
                // AGI, INT.
                if (characterItem.RequireLevel > 0)
                    tempDescription = StringHelpers.AppendWithSeparator(tempDescription, "Level: " + characterItem.RequireLevel.ToString("N0"), "\n");
                if (characterItem.RequireStr > 0)
                    tempDescription = StringHelpers.AppendWithSeparator(tempDescription, "STR: " + characterItem.RequireStr.ToString("N0"), "\n");
                if (characterItem.RequireAgi > 0)
                    tempDescription = StringHelpers.AppendWithSeparator(tempDescription, "AGI: " + characterItem.RequireAgi.ToString("N0"), "\n");
                if (characterItem.RequireInt > 0)
                    tempDescription = StringHelpers.AppendWithSeparator(tempDescription, "INT: " + characterItem.RequireInt.ToString("N0"), "\n");
            }

            return tempDescription;
        }

        /// <summary>
        /// Starts from the general block and adds the Buffs, Status and Requires sections in that
        /// order, each only when its text is non-empty, passing a bold header as the separator.
        /// </summary>
        public string GetFullDescription()
        {
            var generalDescription = GetGeneralDescription();
            var potionDescription = GetPotionDescription();
            var equipmentStatusDescription = GetEquipmentStatusDescription();
            var requirementDescription = GetEquipmentRequirementDescription();

            if (!string.IsNullOrEmpty(potionDescription))
                generalDescription = StringHelpers.AppendWithSeparator(generalDescription, potionDescription, "\n" + "<b>Buffs:</b>");

            if (!string.IsNullOrEmpty(equipmentStatusDescription))
                generalDescription = StringHelpers.AppendWithSeparator(generalDescription, equipmentStatusDescription, "\n" + "<b>Status:</b>\n");

            if (!string.IsNullOrEmpty(requirementDescription))
                generalDescription = StringHelpers.AppendWithSeparator(generalDescription, requirementDescription, "\n" + "<b>Requires:</b>\n");

            return generalDescription;
        }

        /// <summary>
        /// Display text for the item type: General reads Junk, Consumable reads Potion, and any
        /// other value falls through to Unknow.
        /// </summary>
        public string GetItemType()
        {
            switch (itemData.type)
            {
                case ItemData.ItemType.General: return "Junk";
                case ItemData.ItemType.Consumable: return "Potion";
                case ItemData.ItemType.Equipment: return "Equipment";
            }
            return "Unknow";
        }

        /// <summary>
        /// Display text for the equip slot, with Unknow for any value not listed.
        /// </summary>
        public string GetEquipPosition()
        {
            switch (itemData.equipPosition)
            {
                case ItemData.EquipPosition.Head: return "Head";
                case ItemData.EquipPosition.Body: return "Body";
                case ItemData.EquipPosition.Foot: return "Foot";
                case ItemData.EquipPosition.OneHandWeapon: return "One-Hand Weapon";
                case ItemData.EquipPosition.TwoHandWeapon: return "Two-Hand Weapon";
                case ItemData.EquipPosition.Shield: return "Shield";
                case ItemData.EquipPosition.Etc: return "Etc";
            }
            return "Unknow";
        }

        /// <summary>
        /// Blanks every label, including the icon caption, and removes the icon texture; it does
        /// not read itemData, so it also works for an empty item.
        /// </summary>
        protected override void Clear()
        {
            if (iconImage != null)
                iconImage.texture = null;
            if (labelTitle != null)
                labelTitle.text = string.Empty;
            if (labelDescription != null)
                labelDescription.text = string.Empty;
            if (labelFullDescription != null)
                labelFullDescription.text = string.Empty;
            if (labelType != null)
                labelType.text = string.Empty;
            if (labelAmount != null)
                labelAmount.text = string.Empty;
            if (labelAmountByDataName != null)
                labelAmountByDataName.text = string.Empty;
            if (labelSellPrice != null)
                labelSellPrice.text = string.Empty;
            if (labelEquipPosition != null)
                labelEquipPosition.text = string.Empty;
            if (labelAddStr != null)
                labelAddStr.text = string.Empty;
            if (labelAddAgi != null)
                labelAddAgi.text = string.Empty;
            if (labelAddInt != null)
                labelAddInt.text = string.Empty;
            if (labelDamage != null)
                labelDamage.text = string.Empty;
            if (labelArmor != null)
                labelArmor.text = string.Empty;
            if (labelAddHp != null)
                labelAddHp.text = string.Empty;
            if (labelAddMana != null)
                labelAddMana.text = string.Empty;
            if (labelRequireLevel != null)
                labelRequireLevel.text = string.Empty;
            if (labelRequireStr != null)
                labelRequireStr.text = string.Empty;
            if (labelRequireAgi != null)
                labelRequireAgi.text = string.Empty;
            if (labelRequireInt != null)
                labelRequireInt.text = string.Empty;
            if (labelBuffs != null)
                labelBuffs.text = string.Empty;
            if (labelIconData != null)
                labelIconData.text = string.Empty;
        }

        public void OnPointerEnter()
        {
        }

        public void OnPointerExit()
        {
        }

        /// <summary>
        /// First click selects this item in UIInGameController; a later click on another item acts
        /// on the pair, and a click on the same item deselects. The branches below are tried in
        /// order and the first match wins; when a Can* check fails, the selection stays for another
        /// try.
        /// </summary>
        public virtual void OnClick()
        {
            var uiSelectedItem = UIInGameController.Singleton.SelectedItem;
            var equipment = PlayerCharacterHandler.Me.Equipment;
            var inventory = PlayerCharacterHandler.Me.Inventory;

            if (uiSelectedItem != null)
            {
                var selectedItem = uiSelectedItem.characterItem;
                // Deselect if same item/equipment slot is selected
                if (uiSelectedItem.characterItem.Equals(characterItem))
                {
                    UIInGameController.Singleton.DestroySelectedIcon();
                    return;
                }

                // A negative index means the item was not found in the inventory, which sends the
                // click to the equipment branches.
                var itemIndex = inventory.GetItemIndexById(characterItem.ItemId);
                var selectedItemIndex = inventory.GetItemIndexById(selectedItem.ItemId);
                // Move item in inventory
                if (itemIndex >= 0 && selectedItemIndex >= 0)
                {
                    // Both are inventory entries; the clicked slot is passed first and the
                    // selected slot second.
                    inventory.SwapOrMergeItem(itemIndex, selectedItemIndex);
                    UIInGameController.Singleton.DestroySelectedIcon();
                }
                // Swap equip item
                else if (characterItem.EquippedPosition != ItemData.EquipablePosition.None && selectedItem.EquippedPosition != ItemData.EquipablePosition.None)
                {
                    // Both are equipped; their slots are swapped only if CanSwapEquip allows it.
                    if (equipment.CanSwapEquip(characterItem, selectedItem))
                    {
                        equipment.SwapEquip(characterItem.EquippedPosition, selectedItem.EquippedPosition);
                        UIInGameController.Singleton.DestroySelectedIcon();
                    }
                }
                // Equip item
                else if (characterItem.EquippedPosition == ItemData.EquipablePosition.None && selectedItem.EquippedPosition != ItemData.EquipablePosition.None)
                {
                    // This item is unequipped and the selection is equipped: this item, by its
                    // inventory index, is equipped into the selected item's slot.
                    if (equipment.CanEquip(characterItem, selectedItem.EquippedPosition))
                    {
                        equipment.Equip(itemIndex, selectedItem.EquippedPosition);
                        UIInGameController.Singleton.DestroySelectedIcon();
                    }
                }
                // Unequip item
                else if (characterItem.EquippedPosition != ItemData.EquipablePosition.None && selectedItem.EquippedPosition == ItemData.EquipablePosition.None)
                {
                    // This item is equipped and the selection is not: the selected item, by its
                    // inventory index, is equipped into this item's slot.
                    if (equipment.CanEquip(selectedItem, characterItem.EquippedPosition))
                    {
                        equipment.Equip(selectedItemIndex, characterItem.EquippedPosition);
                        UIInGameController.Singleton.DestroySelectedIcon();
                    }
                }
            }
            else
            {
                // Nothing is selected yet, so this item becomes the selection for the next click.
                UIInGameController.Singleton.SelectItem(characterItem);
            }
        }
    }
}
