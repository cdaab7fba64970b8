/*
 * Turns a base-plus-growth stat sheet into level-scaled values and derives secondary values from
 * attributes. Status keeps the per-level formulas as static methods.
 * StatusCalculation.CreateCalculatedStatus runs them all into one object, moving the damage range
 * into a physical or magical bucket when a damage type is given. StatusCalculation objects combine
 * field by field with + and -, each of which returns a new object.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    [System.Serializable]
    public struct Status
    {
        public int baseStr;
        public int baseAgi;
        public int baseInt;
        public float baseMoveSpd;
        public float baseArmor;
        public float baseAttackExecuteDuration;
        public float baseTotalAttackDuration;
        public int baseMinDamage;
        public int baseMaxDamage;
        public int baseHp;
        public int baseMana;
        public float growthStr;
        public float growthAgi;
        public float growthInt;
        public float growthMoveSpd;
        public float growthArmor;
        public float growthAttackExecuteDuration;
        public float growthTotalAttackDuration;
        public float growthMinDamage;
        public float growthMaxDamage;
        public float growthHp;
        public float growthMana;

        #region Calculation
        /// <summary>
        /// Each attribute is base plus growth times level, rounded up; baseStr 10, growthStr 1.5
        /// and level 3 give 14.5, which becomes 15.
        /// </summary>
        public static int CalculateStr(Status status, int level)
        {
            return Mathf.CeilToInt(status.baseStr + (status.growthStr * level));
        }

        public static int CalculateAgi(Status status, int level)
        {
            return Mathf.CeilToInt(status.baseAgi + (status.growthAgi * level));
        }

        public static int CalculateInt(Status status, int level)
        {
            return Mathf.CeilToInt(status.baseInt + (status.growthInt * level));
        }

        /// <summary>
        /// The float results here and below are not rounded, so baseMoveSpd 5, growthMoveSpd 0.2
        /// and level 10 give 7.
        /// </summary>
        public static float CalculateMoveSpd(Status status, int level)
        {
            return status.baseMoveSpd + (status.growthMoveSpd * level);
        }

        public static float CalculateArmor(Status status, int level)
        {
            return status.baseArmor + (status.growthArmor * level);
        }

        /// <summary>
        /// Attack timings grow the same way; a negative growth shortens them as the level rises.
        /// </summary>
        public static float CalculateAttackExecuteDuration(Status status, int level)
        {
            return status.baseAttackExecuteDuration + (status.growthAttackExecuteDuration * level);
        }

        public static float CalculateTotalAttackDuration(Status status, int level)
        {
            return status.baseTotalAttackDuration + (status.growthTotalAttackDuration * level);
        }

        /// <summary>
        /// Damage, Hp and Mana round up like the attributes. A negative growth rounds toward zero,
        /// so a base of 10 with a growth of -0.5 at level 1 gives 9.5, which becomes 10.
        /// </summary>
        public static int CalculateMinDamage(Status status, int level)
        {
            return Mathf.CeilToInt(status.baseMinDamage + (status.growthMinDamage * level));
        }

        public static int CalculateMaxDamage(Status status, int level)
        {
            return Mathf.CeilToInt(status.baseMaxDamage + (status.growthMaxDamage * level));
        }

        public static int CalculateHp(Status status, int level)
        {
            return Mathf.CeilToInt(status.baseHp + (status.growthHp * level));
        }

        public static int CalculateMana(Status status, int level)
        {
            return Mathf.CeilToInt(status.baseMana + (status.growthMana * level));
        }

        /// <summary>
        /// Per-point multipliers on an attribute total: 10 Str gives 190 extra Hp here and 0.3 Hp
        /// regeneration below.
        /// </summary>
        public static int CalculateStrAddHp(int totalStr)
        {
            return totalStr * 19;
        }

        public static float CalculateStrRegenHp(int totalStr)
        {
            return totalStr * 0.03f;
        }

        /// <summary>
        /// 10 Int gives 130 extra Mana here and 0.4 Mana regeneration below.
        /// </summary>
        public static int CalculateIntAddMana(int totalInt)
        {
            return totalInt * 13;
        }

        public static float CalculateIntRegenMana(int totalInt)
        {
            return totalInt * 0.04f;
        }

        /// <summary>
        /// 10 Agi gives 1.4 extra armor.
        /// </summary>
        public static float CalculateAgiAddArmor(int totalAgi)
        {
            return totalAgi * 0.14f;
        }

        /// <summary>
        /// Uses the attribute that matches the character type plus that type's damage bonus: STR
        /// and AGI add physicalDamage, and INT adds magicalDamage. For an STR character with 20 Str
        /// and 5 physical damage, the result is 25. Any other enum value gives 0.
        /// </summary>
        public static int CalculateStatusAddDamage(CharacterData.CharacterType characterType, int totalStr, int totalAgi, int totalInt, int physicalDamage, int magicalDamage)
        {
            switch (characterType)
            {
                case CharacterData.CharacterType.STR:
                    return totalStr + physicalDamage;
                case CharacterData.CharacterType.AGI:
                    return totalAgi + physicalDamage;
                case CharacterData.CharacterType.INT:
                    return totalInt + magicalDamage;
            }
            return 0;
        }
        #endregion
    }

    [System.Serializable]
    public class StatusCalculation
    {
        /// <summary>
        /// Every field is included in both the + and - operators, so a new field must be added to
        /// each of them.
        /// </summary>
        public int statusStr;
        public int statusAgi;
        public int statusInt;
        public float statusMoveSpd;
        public float statusArmor;
        public int statusMinDamage;
        public int statusMaxDamage;
        public int statusHp;
        public int statusMana;
        /// <summary>
        /// [Indirect from equipment]
        /// This status of character will indirect increased when character equiped weapon with DamageType is Physical
        /// </summary>
        public int physicalMinDamage;
        public int physicalMaxDamage;
        /// <summary>
        /// [Indirect from equipment]
        /// This status of character will indirect increased when character equiped weapon with DamageType is Magical
        /// </summary>
        public int magicalMinDamage;
        public int magicalMaxDamage;

        /// <summary>
        /// Example: baseMinDamage 5, growthMinDamage 0.5 and level 3 give statusMinDamage 7; with
        /// Physical, that 7 moves to physicalMinDamage and statusMinDamage becomes 0.
        /// </summary>
        public static StatusCalculation CreateCalculatedStatus(Status status, int level, ItemData.EquipDamageType damageType = ItemData.EquipDamageType.None)
        {
            // Level 0 yields the base values, since growth times 0 adds nothing.
            var result = new StatusCalculation();
            result.statusStr = Status.CalculateStr(status, level);
            result.statusAgi = Status.CalculateAgi(status, level);
            result.statusInt = Status.CalculateInt(status, level);
            result.statusMoveSpd = Status.CalculateMoveSpd(status, level);
            result.statusArmor = Status.CalculateArmor(status, level);
            result.statusMinDamage = Status.CalculateMinDamage(status, level);
            result.statusMaxDamage = Status.CalculateMaxDamage(status, level);
            result.statusHp = Status.CalculateHp(status, level);
            result.statusMana = Status.CalculateMana(status, level);

            // With None, the default, the damage range stays in statusMinDamage and
            // statusMaxDamage, and the physical and magical fields stay 0.
            switch (damageType)
            {
                case ItemData.EquipDamageType.Physical:
                    result.physicalMinDamage = result.statusMinDamage;
                    result.physicalMaxDamage = result.statusMaxDamage;
                    result.statusMinDamage = 0;
                    result.statusMaxDamage = 0;
                    break;
                case ItemData.EquipDamageType.Magical:
                    result.magicalMinDamage = result.statusMinDamage;
                    result.magicalMaxDamage = result.statusMaxDamage;
                    result.statusMinDamage = 0;
                    result.statusMaxDamage = 0;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Builds a new object from field-wise sums and leaves both operands unchanged. A null
        /// operand throws NullReferenceException when its fields are read.
        /// </summary>
        public static StatusCalculation operator +(StatusCalculation a, StatusCalculation b)
        {
            return new StatusCalculation
            {
                statusStr = a.statusStr + b.statusStr,
                statusAgi = a.statusAgi + b.statusAgi,
                statusInt = a.statusInt + b.statusInt,
                statusMoveSpd = a.statusMoveSpd + b.statusMoveSpd,
                statusArmor = a.statusArmor + b.statusArmor,
                statusMinDamage = a.statusMinDamage + b.statusMinDamage,
                statusMaxDamage = a.statusMaxDamage + b.statusMaxDamage,
                statusHp = a.statusHp + b.statusHp,
                statusMana = a.statusMana + b.statusMana,
                physicalMinDamage = a.physicalMinDamage + b.physicalMinDamage,
                physicalMaxDamage = a.physicalMaxDamage + b.physicalMaxDamage,
                magicalMinDamage = a.magicalMinDamage + b.magicalMinDamage,
                magicalMaxDamage = a.magicalMaxDamage + b.magicalMaxDamage,
            };
        }

        /// <summary>
        /// Field-wise difference. For int fields, (a + b) - b gives back a's values exactly, while
        /// float fields can differ by rounding.
        /// </summary>
        public static StatusCalculation operator -(StatusCalculation a, StatusCalculation b)
        {
            return new StatusCalculation
            {
                statusStr = a.statusStr - b.statusStr,
                statusAgi = a.statusAgi - b.statusAgi,
                statusInt = a.statusInt - b.statusInt,
                statusMoveSpd = a.statusMoveSpd - b.statusMoveSpd,
                statusArmor = a.statusArmor - b.statusArmor,
                statusMinDamage = a.statusMinDamage - b.statusMinDamage,
                statusMaxDamage = a.statusMaxDamage - b.statusMaxDamage,
                statusHp = a.statusHp - b.statusHp,
                statusMana = a.statusMana - b.statusMana,
                physicalMinDamage = a.physicalMinDamage - b.physicalMinDamage,
                physicalMaxDamage = a.physicalMaxDamage - b.physicalMaxDamage,
                magicalMinDamage = a.magicalMinDamage - b.magicalMinDamage,
                magicalMaxDamage = a.magicalMaxDamage - b.magicalMaxDamage,
            };
        }
    }
}
