/*
 * Holds one skill's display data, timings, animation action ids, effects and per-level settings,
 * with the same lazy weapon damage fallback as the other data assets.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public class SkillData : ScriptableObject
    {
        public string title;
        public string description;
        public Texture iconTexture;
        public float actionExecuteDuration;
        public float totalActionDuration;
        public int castActionId;
        public int activeActionId;
        public GameObject castSkillEffect;
        public GameObject activeSkillEffect;
        public bool isAttack;
        public CharacterWeaponDamage weaponDamage;
        public SkillLevel[] levels;

        public CharacterWeaponDamage WeaponDamage
        {
            get
            {
                if (weaponDamage == null)
                    weaponDamage = GlobalNetworkManager.Config.defaultWeaponDamage;
                return weaponDamage;
            }
        }

        /// <summary>
        /// There is one SkillLevel entry per level, so a skill with three entries reports 3.
        /// </summary>
        public int MaxLevel
        {
            get { return levels.Length; }
        }
    }
}
