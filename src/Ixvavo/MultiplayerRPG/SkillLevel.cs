/*
 * Holds one skill level's damage range and scaling rates, mana cost, timings, buffs and
 * requirements.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    [System.Serializable]
    public class SkillLevel
    {
        public int minDamage;
        public int maxDamage;
        public float minDamageByCharacterRate;
        public float maxDamageByCharacterRate;
        public bool isDamageIgnoreCharacterDefend;
        public int usageMana;
        public float castDuration;
        public float coolDown;
        public SkillBuff[] buffs;
        public StatusRequirement requireStatus;
        public SkillRequirement[] requireSkills;
        /// <summary>
        /// The field initializer sets this to 1.
        /// </summary>
        public int requireSkillPoint = 1;
    }
}
