/*
 * Holds per-character settings as a ScriptableObject asset: attack actions, stat growth, skills
 * and weapon damage, plus reward, team, distance and delay values under an Npc/Monster header. Two
 * properties build or fill derived data on their first read and then keep it. One helper picks a
 * random attack action id.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Ixvavo.MultiplayerRPG
{
    public class CharacterData : ScriptableObject
    {
        /// <summary>
        /// These are plain string keys. ANIMATOR_PARAM_FLOAT_GRAVITY holds the text JumpSpeed, so
        /// any lookup by literal text must use that value, not the constant's name.
        /// </summary>
        public const string ANIMATOR_PARAM_FLOAT_MOVE_SPEED = "MoveSpeed";
        public const string ANIMATOR_PARAM_FLOAT_GRAVITY = "JumpSpeed";
        public const string ANIMATOR_PARAM_BOOL_JUMPING = "IsJump";
        public const string ANIMATOR_PARAM_BOOL_GROUNDED = "IsGround";
        public const string ANIMATOR_PARAM_BOOL_DEAD = "IsDead";
        public const string ANIMATOR_PARAM_BOOL_CASTING = "IsCast";
        public const string ANIMATOR_PARAM_TRIGGER_ACTION = "DoAction";
        public const string ANIMATOR_PARAM_INT_ACTION_ID = "ActionID";

        public enum AttackActionSequence
        {
            ByOrder,
            Random,
        }

        public enum CharacterType
        {
            STR,
            AGI,
            INT
        }

        public enum Characteristic
        {
            Normal,
            Aggressive,
            Assist,
            NoneAttack,
        }

        [Header("General")]
        public Texture iconTexture;
        public CharacterActor actor;
        public string characterName;
        public string className;
        public AttackActionSequence attackActionSequence;
        public int[] attackActionIds;
        public OverrideActionData[] overrideAttackActionData;
        public CharacterType characterType;
        public Status status;
        public SkillData[] skills;
        /// <summary>
        /// This field is private and has no SerializeField, so Unity does not save it. It starts
        /// null after load and is filled by OverrideAttackActionDataMap.
        /// </summary>
        private Dictionary<int, OverrideActionData> overrideAttackActionDataMap;
        public CharacterWeaponDamage weaponDamage;
        public bool canPlayerCreate;

        [Header("Npc/Monster")]
        public NpcScript npcScript;
        public Characteristic characteristic;
        public ItemDrop[] itemDrops;
        public int rewardExpMin;
        public int rewardExpMax;
        public int rewardMoneyMin;
        public int rewardMoneyMax;
        public int teamId;
        public float respawnDelay = 10f;
        public float followDistance = 20f;
        public float seeDistance = 30f;
        public float moveProbability = 0.1f;

        public Dictionary<int, OverrideActionData> OverrideAttackActionDataMap
        {
            get
            {
                // The map is built once on the first read and then reused, so entries added to
                // overrideAttackActionData afterwards are not picked up.
                if (overrideAttackActionDataMap == null)
                {
                    overrideAttackActionDataMap = new Dictionary<int, OverrideActionData>();
                    for (var i = 0; i < overrideAttackActionData.Length; ++i)
                    {
                        var overrideAction = overrideAttackActionData[i];
                        // When two entries share an actionId, the first one wins; for ids 3, 5, 3
                        // the map holds the first 3 and the 5.
                        if (overrideAttackActionDataMap.ContainsKey(overrideAction.actionId))
                            continue;
                        overrideAttackActionDataMap.Add(overrideAction.actionId, overrideAction);
                    }
                }
                return overrideAttackActionDataMap;
            }
        }

        public CharacterWeaponDamage WeaponDamage
        {
            get
            {
                // Falls back to the shared default from GlobalNetworkManager.Config and stores it
                // in the field, so later reads return that same object.
                if (weaponDamage == null)
                    weaponDamage = GlobalNetworkManager.Config.defaultWeaponDamage;
                return weaponDamage;
            }
        }

        public int GetRandomedAttackActionId()
        {
            // The int overload of Random.Range excludes its upper bound, so the index stays within
            // the array. An empty array gives 0. attackActionSequence is not read here.
            if (attackActionIds.Length > 0)
                return attackActionIds[Random.Range(0, attackActionIds.Length)];
            return 0;
        }
    }
}
