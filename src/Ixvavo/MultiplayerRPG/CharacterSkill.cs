/*
 * Represents a skill a character has learned: its data name, current level and the server time it
 * was last cast. Almost every stat comes from the SkillData found by dataName, picking a level
 * entry by one shared rule. The Require* members look one entry ahead to describe the next level.
 * CanCast compares elapsed server time with the level's cool-down, and UpdateCastTime restarts
 * that clock. Only name, level and cast time are sent over the network.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public struct CharacterSkill
    {
        public static readonly CharacterSkill Empty = new CharacterSkill();

        public string dataName;
        public int level;
        public float castedTime;

        public CharacterSkill(string dataName)
        {
            this.dataName = dataName;
            this.level = 0;
            // float.MinValue makes the elapsed time since the last cast huge, so a freshly created
            // skill passes CanCast at once.
            this.castedTime = float.MinValue;
        }

        /// <summary>
        /// Level lookup shared by the per-level getters below: a level below 1 yields zero, level N
        /// reads levels[N-1], and a level past the table reuses the last entry; with 3 entries,
        /// level 2 reads levels[1] and level 5 reads levels[2].
        /// </summary>
        public int MinDamage
        {
            get
            {
                if (level < 1)
                    return 0;
                var levels = this.Data.levels;
                if (level > levels.Length)
                    return levels[levels.Length - 1].minDamage;
                else
                    return levels[level - 1].minDamage;
            }
        }

        public int MaxDamage
        {
            get
            {
                if (level < 1)
                    return 0;
                var levels = this.Data.levels;
                if (level > levels.Length)
                    return levels[levels.Length - 1].maxDamage;
                else
                    return levels[level - 1].maxDamage;
            }
        }

        public float MinDamageByCharacterRate
        {
            get
            {
                if (level < 1)
                    return 0f;
                var levels = this.Data.levels;
                if (level > levels.Length)
                    return levels[levels.Length - 1].minDamageByCharacterRate;
                else
                    return levels[level - 1].minDamageByCharacterRate;
            }
        }

        public float MaxDamageByCharacterRate
        {
            get
            {
                if (level < 1)
                    return 0f;
                var levels = this.Data.levels;
                if (level > levels.Length)
                    return levels[levels.Length - 1].maxDamageByCharacterRate;
                else
                    return levels[level - 1].maxDamageByCharacterRate;
            }
        }

        public bool IsDamageIgnoreCharacterDefend
        {
            get
            {
                if (level < 1)
                    return false;
                var levels = this.Data.levels;
                if (level > levels.Length)
                    return levels[levels.Length - 1].isDamageIgnoreCharacterDefend;
                else
                    return levels[level - 1].isDamageIgnoreCharacterDefend;
            }
        }

        public int UsageMana
        {
            get
            {
                if (level < 1)
                    return 0;
                var levels = this.Data.levels;
                if (level > levels.Length)
                    return levels[levels.Length - 1].usageMana;
                else
                    return levels[level - 1].usageMana;
            }
        }

        public float CastDuration
        {
            get
            {
                if (level < 1)
                    return 0f;
                var levels = this.Data.levels;
                if (level > levels.Length)
                    return levels[levels.Length - 1].castDuration;
                else
                    return levels[level - 1].castDuration;
            }
        }

        /// <summary>
        /// Action timings come from the skill data as a whole and do not vary with level.
        /// </summary>
        public float ActionExecuteDuration
        {
            get { return this.Data.actionExecuteDuration; }
        }

        public float TotalActionDuration
        {
            get { return this.Data.totalActionDuration; }
        }

        public float CoolDown
        {
            get
            {
                if (level < 1)
                    return 0f;
                var levels = this.Data.levels;
                if (level > levels.Length)
                    return levels[levels.Length - 1].coolDown;
                else
                    return levels[level - 1].coolDown;
            }
        }

        /// <summary>
        /// Fraction of the cool-down elapsed since the last cast, capped at 1, e.g. cool-down 4
        /// with 1 second elapsed gives 0.25; a zero cool-down returns 1 whenever the elapsed time
        /// is not negative.
        /// </summary>
        public float CoolDownRate
        {
            get
            {
                var timeCountSinceLastCasted = GameNetworkManager.ServerTime - castedTime;
                var coolDown = this.CoolDown;
                if (timeCountSinceLastCasted >= coolDown)
                    return 1f;
                return timeCountSinceLastCasted / coolDown;
            }
        }

        /// <summary>
        /// Returns the level entry's own array, not a copy, and null for a level below 1.
        /// </summary>
        public SkillBuff[] Buffs
        {
            get
            {
                if (level < 1)
                    return null;
                var levels = this.Data.levels;
                SkillBuff[] result = null;
                if (level > levels.Length)
                    result = levels[levels.Length - 1].buffs;
                else
                    result = levels[level - 1].buffs;
                return result;
            }
        }

        /// <summary>
        /// The requirement getters index levels[level], the entry for the next level, so a skill at
        /// level 0 reads what learning level 1 needs; out of range they return int.MaxValue, which
        /// no stat comparison can meet.
        /// </summary>
        public int RequireLevel
        {
            get
            {
                var levels = this.Data.levels;
                if (level < 0 || level >= levels.Length)
                    return int.MaxValue;
                return levels[level].requireStatus.level;
            }
        }

        public int RequireStr
        {
            get
            {
                var levels = this.Data.levels;
                if (level < 0 || level >= levels.Length)
                    return int.MaxValue;
                return levels[level].requireStatus.statusStr;
            }
        }

        public int RequireAgi
        {
            get
            {
                var levels = this.Data.levels;
                if (level < 0 || level >= levels.Length)
                    return int.MaxValue;
                return levels[level].requireStatus.statusAgi;
            }
        }

        public int RequireInt
        {
            get
            {
                var levels = this.Data.levels;
                if (level < 0 || level >= levels.Length)
                    return int.MaxValue;
                return levels[level].requireStatus.statusInt;
            }
        }

        public int RequireSkillPoint
        {
            get
            {
                var levels = this.Data.levels;
                if (level < 0 || level >= levels.Length)
                    return int.MaxValue;
                return levels[level].requireSkillPoint;
            }
        }

        /// <summary>
        /// Out of range this returns null, unlike the int requirement getters.
        /// </summary>
        public SkillRequirement[] RequireSkills
        {
            get
            {
                var levels = this.Data.levels;
                if (level < 0 || level >= levels.Length)
                    return null;
                return levels[level].requireSkills;
            }
        }

        /// <summary>
        /// Looked up again on every access; all per-level getters go through it.
        /// </summary>
        public SkillData Data
        {
            get { return GameNetworkManagerConfig.GetSkillData(dataName); }
        }

        public void UpdateCastTime()
        {
            castedTime = GameNetworkManager.ServerTime;
        }

        /// <summary>
        /// Same elapsed-time rule under which CoolDownRate reaches 1.
        /// </summary>
        public bool CanCast()
        {
            return GameNetworkManager.ServerTime - castedTime >= CoolDown;
        }

        /// <summary>
        /// Checks whether the next level can be learned: the skill must be below MaxLevel, and
        /// stats, character level and skill points must meet the next entry. Each required skill
        /// must both exist in SkillDataMap and be learned by the character at the required level or
        /// higher.
        /// </summary>
        public bool IsPassRequirements(CharacterStatus characterStatus, CharacterSkills characterSkills)
        {
            // Uses totals without equipment, so equipped items do not count toward stat
            // requirements.
            var statusCalculation = characterStatus.StatusCalculation.TotalStatusNoEquipment;
            if (level >= Data.MaxLevel ||
                statusCalculation.statusStr < RequireStr ||
                statusCalculation.statusAgi < RequireAgi ||
                statusCalculation.statusInt < RequireInt ||
                characterStatus.Level < RequireLevel ||
                characterStatus.SkillPoint < RequireSkillPoint)
                return false;
            for (var i = 0; i < RequireSkills.Length; ++i)
            {
                var requireSkill = RequireSkills[i];
                var requiredDataName = requireSkill.skill.name;
                // A negative index means the character has not learned the required skill, which
                // fails the check just as an unknown skill name does.
                var characterSkillIndex = characterSkills.GetSkillIndexByDataName(requiredDataName);
                if (GameNetworkManagerConfig.SkillDataMap.ContainsKey(requiredDataName) && characterSkillIndex >= 0)
                {
                    if (characterSkills.Skills[characterSkillIndex].level < requireSkill.level)
                        return false;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Flat damage for the level plus the character's minimum damage scaled by the rate and
        /// rounded up, e.g. 10 + ceil(25 * 0.5) = 10 + 13 = 23.
        /// </summary>
        public int GetMinDamage(CharacterHandler characterHandler)
        {
            var statusCalculation = characterHandler.Status.StatusCalculation;
            var baseDamage = statusCalculation.MinDamage;
            return MinDamage + Mathf.CeilToInt(baseDamage * MinDamageByCharacterRate);
        }

        /// <summary>
        /// Same formula as GetMinDamage, using the maximum values.
        /// </summary>
        public int GetMaxDamage(CharacterHandler characterHandler)
        {
            var statusCalculation = characterHandler.Status.StatusCalculation;
            var baseDamage = statusCalculation.MaxDamage;
            return MaxDamage + Mathf.CeilToInt(baseDamage * MaxDamageByCharacterRate);
        }

        /// <summary>
        /// Empty when the name is blank or has no entry in SkillDataMap.
        /// </summary>
        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(dataName) || !GameNetworkManagerConfig.SkillDataMap.ContainsKey(dataName);
        }
    }

    public class SyncListCharacterSkill : SyncListStruct<CharacterSkill>
    {
        public override void SerializeItem(NetworkWriter writer, CharacterSkill item)
        {
            // Only identity, level and cast time travel; every other value is derived on the
            // receiver from its own skill data.
            writer.Write(item.dataName);
            writer.WritePackedUInt32((uint)item.level);
            writer.Write(item.castedTime);
        }

        public override CharacterSkill DeserializeItem(NetworkReader reader)
        {
            var item = new CharacterSkill();
            item.dataName = reader.ReadString();
            item.level = (int)reader.ReadPackedUInt32();
            item.castedTime = reader.ReadSingle();
            return item;
        }
    }
}
