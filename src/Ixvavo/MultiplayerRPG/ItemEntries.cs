/*
 * Serializable value records that pair an item, by data name or by ItemData reference, with an
 * amount and optionally a drop rate, or pair a skill with a level.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    [System.Serializable]
    public struct ItemDropByDataName
    {
        public string dataName;
        public int amount;
        /// <summary>
        /// Range only limits the Inspector slider to 0 through 1; values set from code are not
        /// clamped.
        /// </summary>
        [Range(0f, 1f)]
        public float dropRate;
    }

    [System.Serializable]
    public struct ItemAmountByDataName
    {
        public string dataName;
        public int amount;
    }

    [System.Serializable]
    public struct ItemSkill
    {
        public SkillData skill;
        public int level;
    }

    [System.Serializable]
    public struct ItemDrop
    {
        public ItemData item;
        public int amount;
        [Range(0f, 1f)]
        public float dropRate;
    }

    [System.Serializable]
    public struct ItemAmount
    {
        public ItemData item;
        public int amount;
    }
}
