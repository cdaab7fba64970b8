/*
 * Describes one buff: stat bonuses, regeneration amounts, a duration, an application range and a
 * chance to apply. Properties expose the fields through ICharacterBuff. getDescription turns the
 * non-zero values into display lines, and RandomApply rolls whether the buff takes effect.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    [System.Serializable]
    public class SkillBuff : ICharacterBuff
    {
        public enum BuffApplyType
        {
            Self,
            NearbyPlayer,
            NearbyEnemy,
        }

        public BuffApplyType applyType;

        public int addStr;
        public int addAgi;
        public int addInt;
        public int addDamage;
        public int addArmor;
        public int regenHp;
        public int regenMana;
        public int regenFood;
        public int regenWater;

        public float buffDuration;
        public float activeRange;

        /// <summary>
        /// The inspector slider keeps this between 0 and 1 when edited there. At 1, the roll in
        /// RandomApply always passes, because the roll never exceeds 1.
        /// </summary>
        [Range(0f, 1f)]
        public float applyRate;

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

        public int AddDamage
        {
            get { return addDamage; }
            set { addDamage = value; }
        }

        public int AddArmor
        {
            get { return addArmor; }
            set { addArmor = value; }
        }

        public int RegenHp
        {
            get { return regenHp; }
            set { regenHp = value; }
        }

        public int RegenMana
        {
            get { return regenMana; }
            set { regenMana = value; }
        }

        public int RegenFood
        {
            get { return regenFood; }
            set { regenFood = value; }
        }

        public int RegenWater
        {
            get { return regenWater; }
            set { regenWater = value; }
        }

        public float BuffDuration
        {
            get { return buffDuration; }
            set { buffDuration = value; }
        }

        /// <summary>
        /// Builds the text from an empty string, adding a part only for values that are set;
        /// StringHelpers.AppendWithSeparator joins the parts with newlines.
        /// </summary>
        public string getDescription()
        {
            var result = string.Empty;
            // A chance line is shown only when applyRate is not exactly 1; for applyRate 0.25 it
            // reads Chance 25%.
            if (applyRate != 1f)
                result = "Chance " + (applyRate * 100f) + "%";
            if (AddStr != 0)
                result = StringHelpers.AppendWithSeparator(result, "+ " + AddStr + " STR", "\n");
            if (AddAgi != 0)
                result = StringHelpers.AppendWithSeparator(result, "+ " + AddAgi + " AGI", "\n");
            if (AddInt != 0)
                result = StringHelpers.AppendWithSeparator(result, "+ " + AddInt + " INT", "\n");
            if (AddDamage != 0)
                result = StringHelpers.AppendWithSeparator(result, "+ " + AddDamage + " Damage", "\n");
            if (AddArmor != 0)
                result = StringHelpers.AppendWithSeparator(result, "+ " + AddArmor + " Armor", "\n");
            // Regeneration parts follow the stat bonuses in a fixed order: Hp, Mana, Food, then
            // Water.
            if (RegenHp != 0)
                result = StringHelpers.AppendWithSeparator(result, "Regenerate " + RegenHp + " Hp", "\n");
            if (RegenMana != 0)
                result = StringHelpers.AppendWithSeparator(result, "Regenerate " + RegenMana + " Mana", "\n");
            if (RegenFood != 0)
                result = StringHelpers.AppendWithSeparator(result, "Regenerate " + RegenFood + " Food", "\n");
            if (RegenWater != 0)
                result = StringHelpers.AppendWithSeparator(result, "Regenerate " + RegenWater + " Water", "\n");
            // Duration is listed only when positive. For example, applyRate 1, addStr 5 and
            // buffDuration 10 give the parts + 5 STR and Duration 10 Seconds, in that order.
            if (BuffDuration > 0)
                result = StringHelpers.AppendWithSeparator(result, "Duration " + BuffDuration + " Seconds", "\n");
            return result;
        }

        public bool RandomApply()
        {
            // The float Random.Range includes both ends, so with applyRate 0.3 about 30% of calls
            // return true.
            var rate = Random.Range(0f, 1f);
            return rate <= applyRate;
        }
    }
}
