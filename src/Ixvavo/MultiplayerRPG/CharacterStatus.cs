/*
 * Holds a character's synced level, experience, added stats, points, vitals and buffs, all changed
 * by the server. CollectExp turns gained experience into levels and points using the config's
 * expList. StatusCalculation hands out one reused calculator, refreshed with the current level,
 * stats, equipment and buffs on each read. Update, Revive and CurrentHpRate take their maxima and
 * rates from it. Stat points are spent only by the CmdAddStatus command, which the three AddStatus
 * methods send.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class CharacterStatus : CharacterComponent
    {
        [SyncVar]
        public string characterName;
        /// <summary>
        /// Starts at 1 because expList is indexed with level - 1, so level 1 uses expList[0].
        /// </summary>
        [SyncVar]
        public int level = 1;
        [SyncVar]
        public int exp;
        [SyncVar]
        public int addStr;
        [SyncVar]
        public int addAgi;
        [SyncVar]
        public int addInt;
        [SyncVar]
        public int statusPoint;
        [SyncVar]
        public int skillPoint;
        [SyncVar]
        public float currentHp;
        [SyncVar]
        public float currentMana;
        [SyncVar]
        public float currentFood;
        [SyncVar]
        public float currentWater;
        public SyncListCharacterBuff buffs = new SyncListCharacterBuff();

        protected CharacterStatusCalculation statusCalculation;

        #region Properties
        public string CharacterName
        {
            get { return characterName; }
            set { characterName = value; }
        }

        public int Level
        {
            get { return level; }
            set { level = value; }
        }

        public int Exp
        {
            get { return exp; }
            set { exp = value; }
        }

        /// <summary>
        /// Adding to this levels the character up for each expList threshold passed.
        /// </summary>
        public int CollectExp
        {
            get { return exp; }
            set
            {
                // The setter assigns rather than adds, so callers write CollectExp += gained.
                // Setting a lower value never lowers the level.
                var config = GlobalNetworkManager.Config;
                exp = value;
                // IsLevelMax is checked before indexing, which keeps level - 1 inside expList.
                // With expList {100, 200}, level 1 and a new exp of 350, the loop gives level 2
                // and exp 250, then level 3 and exp 50. At level 3, which is beyond the 2 entries,
                // it stops. Each level gained adds both per-level point amounts.
                while (!IsLevelMax && exp >= config.expList[level - 1])
                {
                    exp -= config.expList[level - 1];
                    ++level;
                    statusPoint += config.statusPointPerLevel;
                    skillPoint += config.skillPointPerLevel;
                }
            }
        }

        public int AddStr
        {
            get { return addStr; }
            set { addStr = value; }
        }

        public int AddAgi
        {
            get { return addAgi; }
            set { addAgi = value; }
        }

        public int AddInt
        {
            get { return addInt; }
            set { addInt = value; }
        }

        public int StatusPoint
        {
            get { return statusPoint; }
            set { statusPoint = value; }
        }

        public int SkillPoint
        {
            get { return skillPoint; }
            set { skillPoint = value; }
        }

        public float CurrentHp
        {
            get { return currentHp; }
            set { currentHp = value; }
        }

        public float CurrentMana
        {
            get { return currentMana; }
            set { currentMana = value; }
        }

        public float CurrentFood
        {
            get { return currentFood; }
            set { currentFood = value; }
        }

        public float CurrentWater
        {
            get { return currentWater; }
            set { currentWater = value; }
        }

        public int StatusCurrentHp
        {
            // Rounds up, so 0.2 HP reads as 1. A character that is not dead (HP above 0) never
            // shows 0.
            get { return Mathf.CeilToInt(currentHp); }
            set { currentHp = value; }
        }

        public int StatusCurrentMana
        {
            get { return Mathf.CeilToInt(currentMana); }
            set { currentMana = value; }
        }

        public int StatusCurrentFood
        {
            get { return Mathf.CeilToInt(currentFood); }
            set { currentFood = value; }
        }

        public int StatusCurrentWater
        {
            get { return Mathf.CeilToInt(currentWater); }
            set { currentWater = value; }
        }

        public float CurrentHpRate
        {
            // This is float division. With MaxHp at 0, the result is infinity or NaN rather than
            // an exception.
            get { return currentHp / StatusCalculation.MaxHp; }
        }

        public bool IsLevelMax
        {
            // The level is max once it exceeds the number of thresholds. With 2 entries, level 3
            // is max.
            get { return level > GlobalNetworkManager.Config.expList.Length; }
        }

        public IList<CharacterBuff> Buffs
        {
            get { return buffs; }
        }

        /// <summary>
        /// One calculator is reused and refreshed on every read, so a reference kept from an
        /// earlier read sees the values of the latest read.
        /// </summary>
        public CharacterStatusCalculation StatusCalculation
        {
            get
            {
                if (statusCalculation == null)
                    statusCalculation = new CharacterStatusCalculation();
                statusCalculation.characterData = Handler.Data;
                statusCalculation.level = level;
                statusCalculation.addStr = addStr;
                statusCalculation.addAgi = addAgi;
                statusCalculation.addInt = addInt;
                statusCalculation.equipments = Handler.Equipment.Equipments;
                statusCalculation.buffs = Buffs;
                return statusCalculation;
            }
        }
        #endregion

        /// <summary>
        /// Server only: buffs end after their duration, and while alive HP and mana regenerate and,
        /// with survival on, food and water drain, per second.
        /// </summary>
        protected virtual void Update()
        {
            // Regeneration and buff expiry run only on the server; clients receive the results
            // through the SyncVars and the buff list.
            if (!isServer || Handler.Data == null)
                return;
            // Iterates backwards so that RemoveAt does not skip the buff after a removed one.
            for (var i = buffs.Count - 1; i >= 0; --i)
            {
                if (buffs[i].IsOver())
                    buffs.RemoveAt(i);
            }
            // Buffs still expire on a dead character, but vitals stop changing.
            if (IsDead())
                return;
            var calculation = StatusCalculation;
            var regenHp = calculation.RegenHp;
            var regenMana = calculation.RegenMana;
            // Drains are negated into the same totals so that buff regeneration can offset them. A
            // food drain of 0.5/s and a buff food regen of 0.2/s give -0.3/s.
            var regenFood = -calculation.DrainFood;
            var regenWater = -calculation.DrainWater;
            for (var i = 0; i < buffs.Count; ++i)
            {
                regenHp += buffs[i].RegenHp;
                regenMana += buffs[i].RegenMana;
                regenFood += buffs[i].RegenFood;
                regenWater += buffs[i].RegenWater;
            }
            var deltaTime = Time.deltaTime;
            // Rates are per second and scaled by frame time. 2 HP/s over a 0.02 s frame adds 0.04.
            // The clamp keeps each value between 0 and its maximum.
            currentHp = Mathf.Clamp(currentHp + regenHp * deltaTime, 0f, calculation.MaxHp);
            currentMana = Mathf.Clamp(currentMana + regenMana * deltaTime, 0f, calculation.MaxMana);
            // With survival off, food and water keep their current values.
            if (GlobalNetworkManager.Config.enableSurvival)
            {
                currentFood = Mathf.Clamp(currentFood + regenFood * deltaTime, 0f, calculation.MaxFood);
                currentWater = Mathf.Clamp(currentWater + regenWater * deltaTime, 0f, calculation.MaxWater);
            }
        }

        public bool IsDead()
        {
            // Exactly 0 HP counts as dead.
            return currentHp <= 0;
        }

        /// <summary>
        /// Refills all four values to their maxima, food and water included, even with survival
        /// off.
        /// </summary>
        public void Revive()
        {
            var calculation = StatusCalculation;
            currentHp = calculation.MaxHp;
            currentMana = calculation.MaxMana;
            currentFood = calculation.MaxFood;
            currentWater = calculation.MaxWater;
        }

        /// <summary>
        /// A buff from the same source and index replaces the running one, restarting it.
        /// </summary>
        public void AddBuff(CharacterBuff buff)
        {
            for (var i = 0; i < buffs.Count; ++i)
            {
                var runningBuff = buffs[i];
                // A buff with the same source and data but a different buff index is added as a
                // separate entry.
                if (runningBuff.applierType == buff.applierType && runningBuff.dataName == buff.dataName && runningBuff.buffIndex == buff.buffIndex)
                {
                    buffs[i] = buff;
                    return;
                }
            }
            buffs.Add(buff);
        }

        #region Status points
        public void AddStatusStr(int amount)
        {
            // Sends a command, and the server checks the points. The same holds for the AGI and
            // INT variants.
            CmdAddStatus(CharacterData.CharacterType.STR, amount);
        }

        public void AddStatusAgi(int amount)
        {
            CmdAddStatus(CharacterData.CharacterType.AGI, amount);
        }

        public void AddStatusInt(int amount)
        {
            CmdAddStatus(CharacterData.CharacterType.INT, amount);
        }

        [Command]
        protected void CmdAddStatus(CharacterData.CharacterType type, int amount)
        {
            // Rejects zero or negative amounts and amounts above the points available, so the
            // points can never go negative here.
            if (amount <= 0 || statusPoint < amount)
                return;
            statusPoint -= amount;
            switch (type)
            {
                case CharacterData.CharacterType.STR:
                    addStr += amount;
                    break;
                case CharacterData.CharacterType.AGI:
                    addAgi += amount;
                    break;
                case CharacterData.CharacterType.INT:
                    addInt += amount;
                    break;
            }
        }
        #endregion
    }
}
