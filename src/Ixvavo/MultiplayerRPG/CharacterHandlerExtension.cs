/*
 * Extension methods that aim a character's actions, spawn weapon damage objects and item drops,
 * test team, trade and duel relations, look up skill animation action ids, and hand out skill
 * buffs. Aiming and spawning work together: GetLookAtActionTargetRotation turns toward
 * GetActionTargetVector3, and SpawnWeaponDamage places its object at the given pose.
 * GetSpawningWeaponDamagePosition can supply that position. Buffs go from ApplyBuffs, which builds
 * one CharacterBuff per SkillBuff, into ApplyBuff. ApplyBuff uses IsSameTeamWith to choose which
 * characters near the caster receive a buff.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public static class CharacterHandlerExtension
    {
        /// <summary>
        /// Uses the current target's position, or else a point one unit along the character's
        /// forward direction; e.g. a character at (0,0,0) facing +Z with no target gives (0,0,1).
        /// </summary>
        public static Vector3 GetActionTargetVector3(this CharacterHandler characterHandler)
        {
            Transform characterTransform = characterHandler.transform;
            GameEntity tempTargetEntity = characterHandler.currentTarget;
            Vector3 targetPosition = characterTransform.position + characterTransform.forward;
            if (tempTargetEntity != null)
                targetPosition = tempTargetEntity.transform.position;
            return targetPosition;
        }

        public static Quaternion GetLookAtActionTargetRotation(this CharacterHandler characterHandler)
        {
            // Only the Y rotation follows the target; X and Z keep their current values.
            return characterHandler.transform.GetLookAtRotation(characterHandler.GetActionTargetVector3(), false, true, false);
        }

        /// <summary>
        /// An assigned weaponDamageSpawnTransform on the actor takes priority; only without one is
        /// the position derived from the CharacterController.
        /// </summary>
        public static Vector3 GetSpawningWeaponDamagePosition(this CharacterHandler characterHandler)
        {
            // Use damage spawn point if it is available
            if (characterHandler.Actor.weaponDamageSpawnTransform != null)
                return characterHandler.Actor.weaponDamageSpawnTransform.position;

            // Calculate position to spawn weapon damage entity
            Transform characterTransform = characterHandler.transform;
            CharacterControllerWeaponDamageOffset weaponDamageOffset = new CharacterControllerWeaponDamageOffset();
            // Init must run before GetOffset, because GetOffset reads the CharacterController that
            // Init fetches, so this path needs a CharacterController on the character.
            weaponDamageOffset.Init(characterHandler);
            // The controller center is added along world axes as it is; e.g. position (5,0,5) with
            // center (0,1,0) gives (5,1,5).
            return characterTransform.position + weaponDamageOffset.GetOffset(characterTransform);
        }

        /// <summary>
        /// Takes min and max damage from the character's current status calculation and never lets
        /// the damage ignore defence.
        /// </summary>
        public static void SpawnWeaponDamage(this CharacterHandler characterHandler, string dataName, Vector3 position, Quaternion rotation)
        {
            SpawnWeaponDamage(characterHandler, dataName, characterHandler.Status.StatusCalculation.MinDamage, characterHandler.Status.StatusCalculation.MaxDamage, false, position, rotation);
        }

        /// <summary>
        /// Nothing happens for a null or empty data name. Otherwise the prefab mapped to the name
        /// is instantiated and server-spawned with the given damage range, owner and pose.
        /// </summary>
        public static void SpawnWeaponDamage(this CharacterHandler characterHandler, string dataName, int minDamage, int maxDamage, bool isDamageIgnoreCharacterDefend, Vector3 position, Quaternion rotation)
        {
            if (!string.IsNullOrEmpty(dataName))
            {
                // The caster is turned to the same rotation as the damage object it fires.
                characterHandler.transform.rotation = rotation;

                // Spawn weapon damage bullet prefab
                CharacterWeaponDamage weaponDamageSpawning = GameObject.Instantiate<CharacterWeaponDamage>(GameNetworkManagerConfig.WeaponDamageMap[dataName]);
                weaponDamageSpawning.damageMin = minDamage;
                weaponDamageSpawning.damageMax = maxDamage;
                weaponDamageSpawning.isDamageIgnoreCharacterDefend = isDamageIgnoreCharacterDefend;
                weaponDamageSpawning.owner = characterHandler;
                weaponDamageSpawning.transform.position = position;
                weaponDamageSpawning.transform.rotation = rotation;
                // All values are set before the object becomes active and before
                // NetworkServer.Spawn creates it on clients.
                weaponDamageSpawning.gameObject.SetActive(true);
                NetworkServer.Spawn(weaponDamageSpawning.gameObject);
            }
        }

        /// <summary>
        /// Does nothing when no drop prototype is configured; only the item's data name and level
        /// go to the drop, together with the separate amount argument.
        /// </summary>
        public static void SpawnDropItem(this CharacterHandler characterHandler, CharacterItem item, int amount, Vector3 position)
        {
            CharacterItemDrop itemDropPrototype = GlobalNetworkManager.Config.itemDropPrototype;
            if (itemDropPrototype == null)
                return;

            CharacterItemDrop iDrop = GameObject.Instantiate<CharacterItemDrop>(itemDropPrototype);
            iDrop.Spawn(item.DataName, item.Level, amount, position);
        }

        /// <summary>
        /// Team id 0 means no team, so two teamless entities are never teammates. For example,
        /// teams 3 and 3 give true, 0 and 0 give false, and 3 and 5 give false. An entity with a
        /// nonzero team counts as its own teammate.
        /// </summary>
        public static bool IsSameTeamWith(this GameEntity entity, GameEntity target)
        {
            return entity.TeamId != 0 && target.TeamId != 0 && entity.TeamId == target.TeamId;
        }

        /// <summary>
        /// True only when both are players and each one's TradeHandler targets the other; a
        /// one-sided request or any non-player entity gives false.
        /// </summary>
        public static bool IsTradeWith(this GameEntity entity, GameEntity target)
        {
            bool isTradingWithTarget = false;
            if (entity is PlayerCharacterHandler && target is PlayerCharacterHandler)
            {
                PlayerCharacterHandler source = entity as PlayerCharacterHandler;
                PlayerCharacterHandler targetCharacter = target as PlayerCharacterHandler;
                bool isStartedTargetPlayer = source.TradeHandler.TargetPlayer == targetCharacter;
                bool isTargetStartedPlayer = targetCharacter.TradeHandler.TargetPlayer == source;
                isTradingWithTarget = isStartedTargetPlayer && isTargetStartedPlayer;
            }
            return isTradingWithTarget;
        }

        /// <summary>
        /// Same mutual check as IsTradeWith, but with each player's DuelHandler target.
        /// </summary>
        public static bool IsDuelWith(this GameEntity entity, GameEntity target)
        {
            bool isDuelingWithTarget = false;
            if (entity is PlayerCharacterHandler && target is PlayerCharacterHandler)
            {
                PlayerCharacterHandler source = entity as PlayerCharacterHandler;
                PlayerCharacterHandler targetCharacter = target as PlayerCharacterHandler;
                bool isStartedTargetPlayer = source.DuelHandler.TargetPlayer == targetCharacter;
                bool isTargetStartedPlayer = targetCharacter.DuelHandler.TargetPlayer == source;
                isDuelingWithTarget = isStartedTargetPlayer && isTargetStartedPlayer;
            }
            return isDuelingWithTarget;
        }

        /// <summary>
        /// A negative index from GetSkillIndexByDataName means the character lacks the skill. The
        /// result is 0 for a missing skill, an empty skill, or a skill whose cast action id is 0.
        /// </summary>
        public static int FindAnimatorSkillCastActionId(this CharacterHandler characterHandler, string dataName)
        {
            int actionId = 0;
            int skillIndex = characterHandler.Skills.GetSkillIndexByDataName(dataName);
            if (skillIndex >= 0)
            {
                CharacterSkill characterSkill = characterHandler.Skills.Skills[skillIndex];
                actionId = characterHandler.FindAnimatorSkillCastActionId(characterSkill);
            }
            return actionId;
        }

        /// <summary>
        /// Reads castActionId from the skill's data unless the skill is empty, in which case 0 is
        /// returned.
        /// </summary>
        public static int FindAnimatorSkillCastActionId(this CharacterHandler characterHandler, CharacterSkill skill)
        {
            int actionId = 0;
            if (!skill.IsEmpty())
                actionId = skill.Data.castActionId;
            return actionId;
        }

        /// <summary>
        /// Same lookup as the cast version but returns activeActionId, again with 0 when the skill
        /// is missing or empty.
        /// </summary>
        public static int FindAnimatorSkillActiveActionId(this CharacterHandler characterHandler, string dataName)
        {
            int actionId = 0;
            int skillIndex = characterHandler.Skills.GetSkillIndexByDataName(dataName);
            if (skillIndex >= 0)
            {
                CharacterSkill characterSkill = characterHandler.Skills.Skills[skillIndex];
                actionId = characterHandler.FindAnimatorSkillActiveActionId(characterSkill);
            }
            return actionId;
        }

        public static int FindAnimatorSkillActiveActionId(this CharacterHandler characterHandler, CharacterSkill skill)
        {
            if (!skill.IsEmpty())
                return skill.Data.activeActionId;
            return 0;
        }

        /// <summary>
        /// A null or empty array applies nothing. Each buff carries its index in the array; e.g.
        /// three entries give buffs with indices 0, 1 and 2 that share the applier type and data
        /// name.
        /// </summary>
        public static void ApplyBuffs(this CharacterHandler characterHandler, short buffApplierType, string dataName, SkillBuff[] skillBuffs)
        {
            if (skillBuffs != null && skillBuffs.Length > 0)
            {
                for (int buffIndex = 0; buffIndex < skillBuffs.Length; ++buffIndex)
                {
                    SkillBuff skillBuff = skillBuffs[buffIndex];
                    CharacterBuff buff = new CharacterBuff(buffApplierType, dataName, buffIndex, skillBuffs[buffIndex]);
                    characterHandler.ApplyBuff(skillBuff, buff);
                }
            }
        }

        /// <summary>
        /// RandomApply is rolled once per call, so for the nearby types one roll decides for every
        /// receiver at once. An apply type that isn't handled below does nothing.
        /// </summary>
        public static void ApplyBuff(this CharacterHandler characterHandler, SkillBuff skillBuff, CharacterBuff buff)
        {
            if (skillBuff.RandomApply())
            {
                switch (skillBuff.applyType)
                {
                    case SkillBuff.BuffApplyType.Self:
                        characterHandler.Status.AddBuff(buff);
                        break;
                    case SkillBuff.BuffApplyType.NearbyPlayer:
                    case SkillBuff.BuffApplyType.NearbyEnemy:
                        // Searches a sphere of radius activeRange around the caster's position,
                        // counting only colliders on the "Character" layer.
                        Collider[] overlapColliders = Physics.OverlapSphere(characterHandler.transform.position, skillBuff.activeRange, UnityEngine.LayerMask.GetMask("Character"));
                        // Each overlapping collider is handled on its own, so a character with two
                        // such colliders in range is passed to AddBuff twice.
                        for (int i = overlapColliders.Length - 1; i >= 0; --i)
                        {
                            Collider overlapCollider = overlapColliders[i];
                            if (overlapCollider == null)
                                continue;
                            // The CharacterHandler must sit on the collider's own game object; a
                            // collider whose object has none is skipped.
                            CharacterHandler applyingCharacter = overlapCollider.gameObject.GetComponent<CharacterHandler>();
                            if (applyingCharacter == null)
                                continue;

                            // Only teammates are buffed, including the caster itself when its
                            // collider is found and it has a team. A teamless caster buffs no one
                            // this way.
                            if (skillBuff.applyType == SkillBuff.BuffApplyType.NearbyPlayer)
                            {
                                if (applyingCharacter.IsSameTeamWith(characterHandler))
                                    applyingCharacter.Status.AddBuff(buff);
                            }
                            else
                            {
                                // Anyone but the caster who is not a teammate, including all teamless
                                // characters, counts as an enemy here.
                                if (applyingCharacter != characterHandler && !applyingCharacter.IsSameTeamWith(characterHandler))
                                    applyingCharacter.Status.AddBuff(buff);
                            }
                        }
                        break;
                }
            }
        }
    }
}
