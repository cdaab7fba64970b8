/*
 * Defines an item asset and the static rules for where it can be equipped. The item type gates
 * both checks: only Equipment maps to a slot, and only Consumable counts as usable.
 * FindEquipablePosition gives one default slot per equip position, while IsEquipable answers for a
 * chosen slot and lets a flagged one-hand weapon also go into the second hand. Attack action ids
 * are picked at random from primary and secondary lists, and weapon damage falls back to the
 * shared default.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public class ItemData : ScriptableObject
    {
        public enum ItemType
        {
            General,
            Consumable,
            Equipment,
        }

        public enum EquipPosition
        {
            None,
            Head,
            Body,
            Foot,
            OneHandWeapon,
            TwoHandWeapon,
            Shield,
            Etc,
        }

        /// <summary>
        /// These are the actual slots on a character, unlike EquipPosition, which is the kind of
        /// item. One item kind can fit several slots, such as Etc into any of Etc1 to Etc5.
        /// </summary>
        public enum EquipablePosition
        {
            None,
            Head,
            Body,
            Foot,
            Hand1,
            Hand2,
            Etc1,
            Etc2,
            Etc3,
            Etc4,
            Etc5,
        }

        public enum EquipDamageType
        {
            None,
            Physical,
            Magical,
        }

        [Header("General")]
        public ItemType type;

        public string title;

        public string description;

        public int maxAmount;

        public int sellPrice;

        public Texture iconTexture;

        public GameObject dropModel;

        [Header("Consumable")]
        public SkillBuff[] potionBuffs;

        public GameObject usePotionEffect;

        [Header("Equipment")]
        public Status status;

        public ItemSkill[] skills;

        public StatusRequirement statusRequire;

        public EquipPosition equipPosition;

        public EquipDamageType equipDamageType;

        /// <summary>
        /// Only IsEquipable reads this flag, and only for OneHandWeapon items in the Hand2 slot.
        /// </summary>
        public bool isDualEquipableWeapon = false;

        public GameObject equipModel;

        public string primaryEquipSlotName;

        public string secondaryEquipSlotName;

        public int[] primaryAttackActionIds;

        public int[] secondaryAttackActionIds;

        public CharacterWeaponDamage weaponDamage;

        public CharacterWeaponDamage WeaponDamage
        {
            get
            {
                // Same lazy fallback as in CharacterData: on the first read, the default from
                // GlobalNetworkManager.Config is stored in the field.
                if (weaponDamage == null)
                    weaponDamage = GlobalNetworkManager.Config.defaultWeaponDamage;
                return weaponDamage;
            }
        }

        /// <summary>
        /// Returns the first-choice slot: both weapon kinds go to Hand1, Shield goes to Hand2 and
        /// Etc goes to Etc1. A null item, a non-equipment item or EquipPosition.None gives None.
        /// </summary>
        public static EquipablePosition FindEquipablePosition(ItemData itemData)
        {
            if (itemData != null && itemData.type == ItemType.Equipment)
            {
                switch (itemData.equipPosition)
                {
                    case EquipPosition.Head:
                        return EquipablePosition.Head;
                    case EquipPosition.Body:
                        return EquipablePosition.Body;
                    case EquipPosition.Foot:
                        return EquipablePosition.Foot;
                    case EquipPosition.OneHandWeapon:
                        return EquipablePosition.Hand1;
                    // Two-hand weapons report Hand1 only; this mapping returns a single slot and
                    // marks nothing about Hand2.
                    case EquipPosition.TwoHandWeapon:
                        return EquipablePosition.Hand1;
                    case EquipPosition.Shield:
                        return EquipablePosition.Hand2;
                    // Always Etc1, since this method sees no slot occupancy; IsEquipable accepts
                    // Etc items for any of Etc1 to Etc5.
                    case EquipPosition.Etc:
                        return EquipablePosition.Etc1;
                }
            }
            return EquipablePosition.None;
        }

        public static bool IsUsable(ItemData itemData)
        {
            return itemData != null && itemData.type == ItemType.Consumable;
        }

        /// <summary>
        /// Checks one requested slot against the item's equipPosition. For example, a OneHandWeapon
        /// with isDualEquipableWeapon set passes for both Hand1 and Hand2, a TwoHandWeapon passes
        /// for Hand1 only, and a Shield passes for Hand2 only.
        /// </summary>
        public static bool IsEquipable(ItemData itemData, EquipablePosition equippingPosition)
        {
            if (itemData != null && itemData.type == ItemType.Equipment)
            {
                // Slots with no case, such as None, fall through to false.
                switch (equippingPosition)
                {
                    case EquipablePosition.Head:
                        if (itemData.equipPosition == EquipPosition.Head)
                            return true;
                        break;
                    case EquipablePosition.Body:
                        if (itemData.equipPosition == EquipPosition.Body)
                            return true;
                        break;
                    case EquipablePosition.Foot:
                        if (itemData.equipPosition == EquipPosition.Foot)
                            return true;
                        break;
                    case EquipablePosition.Hand1:
                        if (itemData.equipPosition == EquipPosition.OneHandWeapon ||
                            itemData.equipPosition == EquipPosition.TwoHandWeapon)
                            return true;
                        break;
                    case EquipablePosition.Hand2:
                        if (itemData.equipPosition == EquipPosition.Shield ||
                            (itemData.equipPosition == EquipPosition.OneHandWeapon && itemData.isDualEquipableWeapon))
                            return true;
                        break;
                    case EquipablePosition.Etc1:
                    case EquipablePosition.Etc2:
                    case EquipablePosition.Etc3:
                    case EquipablePosition.Etc4:
                    case EquipablePosition.Etc5:
                        if (itemData.equipPosition == EquipPosition.Etc)
                            return true;
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// The index is drawn from 0 to Length - 1, since the int Random.Range excludes its upper
        /// bound. An empty list returns 0.
        /// </summary>
        public int GetRandomedPrimaryAttackActionId()
        {
            if (primaryAttackActionIds.Length > 0)
                return primaryAttackActionIds[Random.Range(0, primaryAttackActionIds.Length)];
            return 0;
        }

        /// <summary>
        /// Same pick as the primary version, but over secondaryAttackActionIds.
        /// </summary>
        public int GetRandomedSecondaryAttackActionId()
        {
            if (secondaryAttackActionIds.Length > 0)
                return secondaryAttackActionIds[Random.Range(0, secondaryAttackActionIds.Length)];
            return 0;
        }
    }
}
