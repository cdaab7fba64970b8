/*
 * Derives a character's stats in layers from its character data and level, its added attribute
 * points, its equipment and its buffs. TotalStatusNoEquipment is the first layer; TotalStatus adds
 * the equipment and TotalStatusWithBuffs adds the buffs. Most derived values, such as HP, mana,
 * armor, damage and action durations, read TotalStatusWithBuffs. Nothing is cached, so each read
 * rebuilds the whole chain and at once reflects any change to the public fields. Food and water
 * limits and drain come from the global config, so they are the same for every character.
 * characterData must be set before reading any stat besides the food and water ones.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class CharacterStatusCalculation
    {
        public CharacterData characterData;
        public int level;
        public int addStr;
        public int addAgi;
        public int addInt;
        public System.Collections.Generic.IList<CharacterItem> equipments;
        public System.Collections.Generic.IList<CharacterBuff> buffs;

        /// <summary>
        /// Base status comes from characterData at the given level with no equipment damage type,
        /// plus the added points; e.g. a base Str of 12 with addStr 3 gives Str 15.
        /// </summary>
        public StatusCalculation TotalStatusNoEquipment
        {
            get
            {
                StatusCalculation tempCalculationStatus = StatusCalculation.CreateCalculatedStatus(characterData.status, level, ItemData.EquipDamageType.None);
                tempCalculationStatus.statusStr += addStr;
                tempCalculationStatus.statusAgi += addAgi;
                tempCalculationStatus.statusInt += addInt;
                return tempCalculationStatus;
            }
        }

        /// <summary>
        /// Each equipment's AddStatus is added with StatusCalculation's + operator; a null or empty
        /// list leaves the no-equipment status unchanged.
        /// </summary>
        public StatusCalculation TotalStatus
        {
            get
            {
                StatusCalculation tempCalculationStatus = TotalStatusNoEquipment;
                if (equipments != null && equipments.Count > 0)
                {
                    for (int i = 0; i < equipments.Count; ++i)
                        tempCalculationStatus += equipments[i].AddStatus;
                }
                return tempCalculationStatus;
            }
        }

        /// <summary>
        /// Buff bonuses are summed into a fresh StatusCalculation and then added once. Buffs change
        /// only Str, Agi, Int, damage and armor here. AddDamage raises both min and max damage, so
        /// a buff of 5 moves a 10–20 range to 15–25.
        /// </summary>
        public StatusCalculation TotalStatusWithBuffs
        {
            get
            {
                var calculatingStatus = TotalStatus;
                var buffStatus = new StatusCalculation();
                if (buffs != null && buffs.Count > 0)
                {
                    for (var i = 0; i < buffs.Count; ++i)
                    {
                        var buff = buffs[i];
                        buffStatus.statusStr += buff.AddStr;
                        buffStatus.statusAgi += buff.AddAgi;
                        buffStatus.statusInt += buff.AddInt;
                        buffStatus.statusMinDamage += buff.AddDamage;
                        buffStatus.statusMaxDamage += buff.AddDamage;
                        buffStatus.statusArmor += buff.AddArmor;
                    }
                }
                return calculatingStatus + buffStatus;
            }
        }

        /// <summary>
        /// The result never drops below 1; e.g. a flat HP of -10 with a Str bonus of 5 gives -5,
        /// which becomes 1.
        /// </summary>
        public int MaxHp
        {
            get
            {
                var calculatingStatus = TotalStatusWithBuffs;
                int maxHp = calculatingStatus.statusHp + Status.CalculateStrAddHp(calculatingStatus.statusStr);
                if (maxHp < 1)
                    maxHp = 1;
                return maxHp;
            }
        }

        /// <summary>
        /// Regeneration depends only on Str after equipment and buffs.
        /// </summary>
        public float RegenHp
        {
            get
            {
                var calculatingStatus = TotalStatusWithBuffs;
                return Status.CalculateStrRegenHp(calculatingStatus.statusStr);
            }
        }

        /// <summary>
        /// Like MaxHp, the result is at least 1; it combines flat mana with the Int-derived bonus.
        /// </summary>
        public int MaxMana
        {
            get
            {
                var calculatingStatus = TotalStatusWithBuffs;
                int maxMp = calculatingStatus.statusMana + Status.CalculateIntAddMana(calculatingStatus.statusInt);
                if (maxMp < 1)
                    maxMp = 1;
                return maxMp;
            }
        }

        public float RegenMana
        {
            get
            {
                var calculatingStatus = TotalStatusWithBuffs;
                return Status.CalculateIntRegenMana(calculatingStatus.statusInt);
            }
        }

        /// <summary>
        /// Food and water values ignore every field of this object.
        /// </summary>
        public float MaxFood
        {
            get
            {
                return GlobalNetworkManager.Config.maxFood;
            }
        }

        public float DrainFood
        {
            get
            {
                return GlobalNetworkManager.Config.drainFood;
            }
        }

        public float MaxWater
        {
            get
            {
                return GlobalNetworkManager.Config.maxWater;
            }
        }

        public float DrainWater
        {
            get
            {
                return GlobalNetworkManager.Config.drainWater;
            }
        }

        /// <summary>
        /// Flat armor, including buff armor, plus an Agi-derived amount.
        /// </summary>
        public float Armor
        {
            get
            {
                var calculatingStatus = TotalStatusWithBuffs;
                return calculatingStatus.statusArmor + Status.CalculateAgiAddArmor(calculatingStatus.statusAgi);
            }
        }

        /// <summary>
        /// The base duration comes from the character's base status and level only; Agi from
        /// equipment and buffs then scales it.
        /// </summary>
        public float AttackExecuteDuration
        {
            get
            {
                var calculatingStatus = TotalStatusWithBuffs;
                float attackDuration = Status.CalculateAttackExecuteDuration(characterData.status, level);
                return CalculateActionDuration(attackDuration, calculatingStatus);
            }
        }

        public float TotalAttackDuration
        {
            get
            {
                var calculatingStatus = TotalStatusWithBuffs;
                float attackDuration = Status.CalculateTotalAttackDuration(characterData.status, level);
                return CalculateActionDuration(attackDuration, calculatingStatus);
            }
        }

        /// <summary>
        /// Flat min damage, which includes buff AddDamage, plus a bonus computed from the character
        /// type, the three attributes and the physical and magical min damage.
        /// </summary>
        public int MinDamage
        {
            get
            {
                var calculatingStatus = TotalStatusWithBuffs;
                return calculatingStatus.statusMinDamage + Status.CalculateStatusAddDamage(
                    characterData.characterType,
                    calculatingStatus.statusStr,
                    calculatingStatus.statusAgi,
                    calculatingStatus.statusInt,
                    calculatingStatus.physicalMinDamage,
                    calculatingStatus.magicalMinDamage);
            }
        }

        /// <summary>
        /// Mirrors MinDamage with the max damage fields, so a buff's AddDamage raises both ends by
        /// the same amount.
        /// </summary>
        public int MaxDamage
        {
            get
            {
                var calculatingStatus = TotalStatusWithBuffs;
                return calculatingStatus.statusMaxDamage + Status.CalculateStatusAddDamage(
                    characterData.characterType,
                    calculatingStatus.statusStr,
                    calculatingStatus.statusAgi,
                    calculatingStatus.statusInt,
                    calculatingStatus.physicalMaxDamage,
                    calculatingStatus.magicalMaxDamage);
            }
        }

        /// <summary>
        /// Divides by (100 + Agi) / 100. For a 1.0 s action, Agi 0 leaves it at 1.0, Agi 25 gives
        /// 0.8 and Agi 100 halves it. An Agi of -100 makes the divisor 0, which yields infinity for
        /// a positive duration. Callers pass a status they already built so the chain isn't
        /// rebuilt; with null it is rebuilt here.
        /// </summary>
        public float CalculateActionDuration(float duration, StatusCalculation calculationStatus = null)
        {
            if (calculationStatus == null)
                calculationStatus = TotalStatusWithBuffs;
            return duration / ((100 + calculationStatus.statusAgi) * 0.01f);
        }
    }
}
