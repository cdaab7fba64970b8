/*
 * Shows a character's status on a panel and keeps it current. UpdateData writes the icon, class
 * name and character name. UpdateRealTimeData rewrites level, experience, attributes, points,
 * armor, damage, HP and mana, and UpdateLogic also calls it on every pass while a status is
 * assigned. The dirty check compares the assigned characterStatus with the cached
 * _characterStatus, and UpdateDirty copies it across. UpdateCharacterStatus splits each value into
 * a total plus equipment and buff bonuses, which the Get* helpers render through the editable
 * format strings; each UI reference is optional and skipped when unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    public class UICharacterStatus : UIUpdatingData
    {
        public CharacterStatus characterStatus;
        public RawImage iconImage;
        public Text labelClassName;
        public Text labelCharacterName;
        public Text labelLevel;
        public Text labelExp;
        public Image gageExp;
        public Text labelStr;
        public Text labelAgi;
        public Text labelInt;
        public Text labelStatusPoint;
        public Text labelSkillPoint;
        public Text labelArmor;
        public Text labelDamage;
        public Text labelHp;
        public Image gageHp;
        public Text labelMana;
        public Image gageMana;

        /// <summary>
        /// The status last recorded by UpdateDirty; IsDirty stays true while it differs from
        /// characterStatus.
        /// </summary>
        protected CharacterStatus _characterStatus;

        /// <summary>
        /// The generic and damage formats get the total as {0} and the combined equipment-plus-buff
        /// bonus as {1}, with equipment-only and buff-only texts also passed as {2} and {3}. The
        /// HP/mana format gets current/max as {0}, then total, bonus, equipment and buff as {1} to
        /// {4}. string.Format ignores any argument whose placeholder a format leaves out.
        /// </summary>
        public string statusGenericAmountFormat = "{0}";
        public string statusGenericFormat = "<color=white>{0}</color><color=green>{1}</color>";
        public string statusGenericAddFormat = "(+{0})";
        public string statusDamageAmountFormat = "<color=white>{0}~{1}</color>";
        public string statusDamageFormat = "<color=white>{0}</color><color=green>{1}</color>";
        public string statusHpManaAmountFormat = "<color=white>{0}/{1}</color>";
        public string statusHpManaFormat = "<color=white>{0}</color>";

        public CharacterData characterData
        {
            // Reads the character's static data through the status's handler, so characterStatus
            // must be assigned before this is used.
            get { return characterStatus.Handler.Data; }
        }

        /// <summary>
        /// Refreshes the frequently changing values after the base logic, but only while a status
        /// is assigned, because UpdateRealTimeData reads from it directly.
        /// </summary>
        protected override void UpdateLogic()
        {
            base.UpdateLogic();
            if (characterStatus != null)
            {
                UpdateRealTimeData();
            }
        }

        protected override bool IsEmpty()
        {
            return characterStatus == null;
        }

        protected override bool IsDirty()
        {
            // Reference comparison: true after a different status object (or null) is assigned,
            // until UpdateDirty records it.
            return _characterStatus != characterStatus;
        }

        protected override void UpdateDirty()
        {
            _characterStatus = characterStatus;
        }

        protected override void UpdateData()
        {
            // Not change so updating once
            if (iconImage != null)
                iconImage.texture = characterData.iconTexture;

            if (labelClassName != null)
                labelClassName.text = characterData.className;

            if (labelCharacterName != null)
                labelCharacterName.text = characterStatus.CharacterName;

            // Realtime update
            UpdateRealTimeData();
        }

        /// <summary>
        /// Blanks everything UpdateData fills, so a panel with no status shows empty labels and
        /// empty gauges.
        /// </summary>
        protected override void Clear()
        {
            if (iconImage != null)
                iconImage.texture = null;

            if (labelClassName != null)
                labelClassName.text = string.Empty;

            if (labelCharacterName != null)
                labelCharacterName.text = string.Empty;

            // Realtime clear
            ClearRealTimeData();
        }

        public virtual void UpdateRealTimeData()
        {
            // Pulls the current values from the assigned status; UpdateCharacterStatus can also be
            // called directly with values from elsewhere.
            UpdateCharacterStatus(characterStatus.Exp, characterStatus.StatusPoint, characterStatus.SkillPoint, characterStatus.StatusCurrentHp, characterStatus.StatusCurrentMana, characterStatus.StatusCalculation);
        }

        public virtual void UpdateCharacterStatus(int exp, int statusPoint, int skillPoint, int currentHp, int currentMana, CharacterStatusCalculation statusCalculation)
        {
            var config = GlobalNetworkManager.Singleton.config;
            var totalStatus = statusCalculation.TotalStatusWithBuffs;
            // Bonuses come from differences between totals. For example, a str of 10 without
            // equipment, 13 with equipment and 15 with buffs gives an equipStatus str of 3 and a
            // buffStatus str of 2, while totalStatus str is 15.
            var equipStatus = statusCalculation.TotalStatus - statusCalculation.TotalStatusNoEquipment;
            var buffStatus = statusCalculation.TotalStatusWithBuffs - statusCalculation.TotalStatus;

            if (labelLevel != null)
            {
                labelLevel.text = "Lv." + statusCalculation.level.ToString("N0");
            }

            if (labelExp != null)
            {
                // expList[level - 1] is the exp target at that level: at level 3 with 1200 exp and
                // expList[2] = 2500 this shows "1,200/2,500". Once the level is past the table
                // length there is no target, so "MAX" is shown.
                if (statusCalculation.level <= config.expList.Length)
                    labelExp.text = exp.ToString("N0") + "/" + config.expList[statusCalculation.level - 1].ToString("N0");
                else
                    labelExp.text = "MAX";
            }

            if (gageExp != null)
            {
                // Same bounds as the label: 1200 of 2500 fills 0.48 of the bar, and past the end
                // of the table the bar stays full.
                if (statusCalculation.level <= config.expList.Length)
                    gageExp.fillAmount = (float)exp / (float)config.expList[statusCalculation.level - 1];
                else
                    gageExp.fillAmount = 1f;
            }

            if (labelStr != null)
            {
                labelStr.text = GetStatus(totalStatus.statusStr, equipStatus.statusStr, buffStatus.statusStr);
            }

            if (labelAgi != null)
            {
                labelAgi.text = GetStatus(totalStatus.statusAgi, equipStatus.statusAgi, buffStatus.statusAgi);
            }

            if (labelInt != null)
            {
                labelInt.text = GetStatus(totalStatus.statusInt, equipStatus.statusInt, buffStatus.statusInt);
            }

            if (labelStatusPoint != null)
            {
                labelStatusPoint.text = statusPoint.ToString("N0");
            }

            if (labelSkillPoint != null)
            {
                labelSkillPoint.text = skillPoint.ToString("N0");
            }

            if (labelArmor != null)
            {
                // Armor takes its total from the calculation's Armor value rather than from a
                // field of totalStatus.
                labelArmor.text = GetStatus(statusCalculation.Armor, equipStatus.statusArmor, buffStatus.statusArmor);
            }

            if (labelDamage != null)
            {
                // Damage is shown as a min~max range, with equipment and buff bonuses paired the
                // same way.
                labelDamage.text = GetStatusDamage(
                    statusCalculation.MinDamage,
                    statusCalculation.MaxDamage,
                    equipStatus.statusMinDamage,
                    equipStatus.statusMaxDamage,
                    buffStatus.statusMinDamage,
                    buffStatus.statusMaxDamage);
            }

            if (labelHp != null)
            {
                labelHp.text = GetStatusHpMana(currentHp, statusCalculation.MaxHp, equipStatus.statusHp, buffStatus.statusHp);
            }

            if (gageHp != null)
            {
                // Fill is current over max, e.g. 80 of 100 HP gives 0.8.
                gageHp.fillAmount = (float)currentHp / statusCalculation.MaxHp;
            }

            if (labelMana != null)
            {
                labelMana.text = GetStatusHpMana(currentMana, statusCalculation.MaxMana, equipStatus.statusMana, buffStatus.statusMana);
            }

            if (gageMana != null)
            {
                gageMana.fillAmount = (float)currentMana / statusCalculation.MaxMana;
            }
        }

        /// <summary>
        /// Resets every realtime label to empty and every gauge to 0; Clear relies on it for the
        /// values UpdateRealTimeData writes.
        /// </summary>
        public void ClearRealTimeData()
        {
            if (labelLevel != null)
                labelLevel.text = string.Empty;

            if (labelExp != null)
                labelExp.text = string.Empty;

            if (gageExp != null)
                gageExp.fillAmount = 0;

            if (labelStr != null)
                labelStr.text = string.Empty;

            if (labelAgi != null)
                labelAgi.text = string.Empty;

            if (labelInt != null)
                labelInt.text = string.Empty;

            if (labelStatusPoint != null)
                labelStatusPoint.text = string.Empty;

            if (labelSkillPoint != null)
                labelSkillPoint.text = string.Empty;

            if (labelArmor != null)
                labelArmor.text = string.Empty;

            if (labelDamage != null)
                labelDamage.text = string.Empty;

            if (labelHp != null)
                labelHp.text = string.Empty;

            if (gageHp != null)
                gageHp.fillAmount = 0;

            if (labelMana != null)
                labelMana.text = string.Empty;

            if (gageMana != null)
                gageMana.fillAmount = 0;
        }

        /// <summary>
        /// Values are rounded to whole numbers with group separators by "N0", and parts that are
        /// zero collapse to empty. Total 15, equipment 3 and buff 2 give a bonus of "(+5)" and,
        /// with the default formats,
        /// "&lt;color=white&gt;15&lt;/color&gt;&lt;color=green&gt;(+5)&lt;/color&gt;". Without
        /// bonuses the green part is empty, and a zero total leaves the white part empty.
        /// </summary>
        protected string GetStatus(float totalStatus, float equipmentStatus, float buffStatus)
        {
            var plus = equipmentStatus + buffStatus;
            var bonusText = plus != 0 ? string.Format(statusGenericAddFormat, plus.ToString("N0")) : string.Empty;
            var totalText = totalStatus != 0 ? string.Format(statusGenericAmountFormat, totalStatus.ToString("N0")) : string.Empty;
            var equipmentText = equipmentStatus != 0 ? string.Format(statusGenericAddFormat, equipmentStatus.ToString("N0")) : string.Empty;
            var buffText = buffStatus != 0 ? string.Format(statusGenericAddFormat, buffStatus.ToString("N0")) : string.Empty;
            return string.Format(statusGenericFormat, totalText, bonusText, equipmentText, buffText);
        }

        /// <summary>
        /// Works like GetStatus on min/max pairs, showing a pair when either end is nonzero. A
        /// total of 8 to 12, equipment 2 to 3 and buff 0 to 1 give a bonus range of 2~4 and a total
        /// range of 8~12.
        /// </summary>
        protected string GetStatusDamage(float totalMin, float totalMax, float equipmentMin, float equipmentMax, float buffMin, float buffMax)
        {
            var minPlus = equipmentMin + buffMin;
            var maxPlus = equipmentMax + buffMax;
            var bonusText = minPlus != 0 || maxPlus != 0 ? string.Format(statusDamageAmountFormat, minPlus.ToString("N0"), maxPlus.ToString("N0")) : string.Empty;
            var totalText = totalMin != 0 || totalMax != 0 ? string.Format(statusDamageAmountFormat, totalMin.ToString("N0"), totalMax.ToString("N0")) : string.Empty;
            var equipmentText = equipmentMin != 0 || equipmentMax != 0 ? string.Format(statusDamageAmountFormat, equipmentMin.ToString("N0"), equipmentMax.ToString("N0")) : string.Empty;
            var buffText = buffMin != 0 || buffMax != 0 ? string.Format(statusDamageAmountFormat, buffMin.ToString("N0"), buffMax.ToString("N0")) : string.Empty;
            return string.Format(statusDamageFormat, totalText, bonusText, equipmentText, buffText);
        }

        /// <summary>
        /// Current and max go into the current/max text unrounded, unlike the other parts, which
        /// use "N0". The default format uses only that text, so 80 HP of 100 shows as 80/100 and
        /// the bonuses are not displayed.
        /// </summary>
        protected string GetStatusHpMana(float current, float totalStatus, float equipmentStatus, float buffStatus)
        {
            var plus = equipmentStatus + buffStatus;
            var currentMaxText = string.Format(statusHpManaAmountFormat, current, totalStatus);
            var bonusText = plus != 0 ? string.Format(statusGenericAddFormat, plus.ToString("N0")) : string.Empty;
            var totalText = totalStatus != 0 ? string.Format(statusGenericAmountFormat, totalStatus.ToString("N0")) : string.Empty;
            var equipmentText = equipmentStatus != 0 ? string.Format(statusGenericAddFormat, equipmentStatus.ToString("N0")) : string.Empty;
            var buffText = buffStatus != 0 ? string.Format(statusGenericAddFormat, buffStatus.ToString("N0")) : string.Empty;
            return string.Format(statusHpManaFormat, currentMaxText, totalText, bonusText, equipmentText, buffText);
        }

        /// <summary>
        /// This will be called when user click on a UI button for add amount of STR status point
        /// </summary>
        public void OnAddStrClick()
        {
            // Does nothing when there is no local player; otherwise asks the local player's status
            // to add one STR point, whichever character this panel displays.
            if (PlayerCharacterHandler.Me != null)
            {
                PlayerCharacterHandler.Me.Status.AddStatusStr(1);
            }
        }

        /// <summary>
        /// This will be called when user click on a UI button for add amount of AGI status point
        /// </summary>
        public void OnAddAgiClick()
        {
            // Same rule as STR: one AGI point for the local player, if any.
            if (PlayerCharacterHandler.Me != null)
            {
                PlayerCharacterHandler.Me.Status.AddStatusAgi(1);
            }
        }

        /// <summary>
        /// This will be called when user click on a UI button for add amount of INT status point
        /// </summary>
        public void OnAddIntClick()
        {
            // Same rule as STR: one INT point for the local player, if any.
            if (PlayerCharacterHandler.Me != null)
            {
                PlayerCharacterHandler.Me.Status.AddStatusInt(1);
            }
        }
    }
}
