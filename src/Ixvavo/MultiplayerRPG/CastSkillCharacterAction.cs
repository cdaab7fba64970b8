/*
 * Casts a named skill as a two-phase timed action. RequestAction checks that the skill can be
 * cast, predicts the cast on a non-server local player and sends a command; DoCastSkill then
 * checks mana, starts the base timer for the cast time and, on the server, consumes mana, records
 * the cast time and adds the cast effect. When the cast time ends, ActiveSkill switches to the
 * active state, restarts the timer with the skill's own durations and keeps the action open, and
 * the next execute step runs ExecuteSkill, which on the server spawns damage and applies buffs.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class CastSkillCharacterAction : BaseCharacterAction
    {
        /// <summary>
        /// Name of the skill being cast; both phases look the skill up again by this name and clear
        /// the action if it is no longer available.
        /// </summary>
        protected string actionSkillDataName;
        protected int castActionId;
        /// <summary>
        /// Which phase ExecuteActionLogic runs next: DoCastSkill sets SKILL_CAST and ActiveSkill
        /// moves it to SKILL_ACTIVE.
        /// </summary>
        protected ActionState actionState;

        public enum ActionState
        {
            SKILL_CAST,
            SKILL_ACTIVE,
        }

        public CastSkillCharacterAction() { }

        /// <summary>
        /// The parameterless form refuses because a cast needs a skill name; it logs a warning and
        /// reports failure.
        /// </summary>
        public override bool RequestAction()
        {
            Debug.LogWarning("[CastSkillCharacterAction] Can't request action, please call RequestAction(string, CharacterHandler) instead.");
            return false;
        }

        /// <summary>
        /// The client checks only availability and CanCast, while mana is checked in DoCastSkill,
        /// so true means the request was sent, not that the cast started.
        /// </summary>
        public bool RequestAction(string skillDataName, CharacterHandler target)
        {
            // If doing any action, return fail
            if (IsDoingAction)
                return false;
            // Cannot cast if skill is not available
            CharacterSkill skill;
            if (!Handler.Skills.IsSkillAvailable(skillDataName, out skill) || !skill.CanCast())
                return false;
            // Get animation id from skill's equiped weapon
            int actionId = Handler.FindAnimatorSkillCastActionId(skill);

            // Local player will play actions on clients with spawned objects
            if (!isServer && isLocalPlayer)
            {
                // Do action immediately
                DoCastSkill(actionId, skillDataName, target);
            }
            // Request action on server
            if (target == null)
                CmdCastSkill(actionId, skillDataName);
            else
                CmdCastSkillWithTarget(actionId, skillDataName, target.netId);
            return true;
        }

        /// <summary>
        /// Server path for targeted commands: a network id that finds no object gives an untargeted
        /// cast.
        /// </summary>
        protected void DoCastSkill(int actionId, string skillDataName, NetworkInstanceId netId)
        {
            GameObject go = NetworkServer.FindLocalObject(netId);
            if (go != null)
                DoCastSkill(actionId, skillDataName, go.GetComponent<CharacterHandler>());
            else
                DoCastSkill(actionId, skillDataName, null);
        }

        /// <summary>
        /// On a failed check the action data is cleared and nothing starts; otherwise StartAction
        /// must run before the fields below, because it resets the total duration and the start
        /// stamp.
        /// </summary>
        protected void DoCastSkill(int actionId, string skillDataName, CharacterHandler target = null)
        {
            CharacterSkill skill;
            if (!Handler.Skills.IsSkillAvailable(skillDataName, out skill) || !skill.CanCast()
                || Handler.Status.CurrentMana < skill.UsageMana)
            {
                ClearActionData();
                return;
            }
            // If action cannot start, return
            if (!StartAction())
                return;
            // Server decides animation id from skill's equiped weapon
            if (isServer)
                actionId = Handler.FindAnimatorSkillCastActionId(skill);
            // Assign targeting
            Handler.currentTarget = target;
            // Prepare data
            actionState = ActionState.SKILL_CAST;
            IsActionExecuted = false;
            IsDoingAction = true;
            // Freeze movement when attack
            isActionFreezeMovement = true;
            // Prepare property
            actionSkillDataName = skillDataName;
            castActionId = actionId;
            // Both durations equal the cast time, so the first execute step falls at the end of
            // the cast: with a cast time of 1.0 started at 20, ActiveSkill runs on the first
            // update at or after 21.0.
            ActionExecuteDuration = skill.CastDuration;
            TotalActionDuration = skill.CastDuration;
            // Play animations on all clients
            if (isServer)
            {
                // Mana, cast time and the cast effect are handled only on the server; a predicting
                // client only plays the cast animation.
                Handler.RpcActCastSkill(true, castActionId);
                // Play animation immediately at server
                if (isLocalPlayer)
                    Handler.DoActCastSkill(true, castActionId);
                // Consume mana at server
                Handler.Status.CurrentMana -= skill.UsageMana;
                // Update skill cast time
                Handler.Skills.UpdateCastTime(skillDataName);
                // Add cast effect
                if (skill.Data.castSkillEffect != null)
                {
                    Handler.RpcAddCastEffect(skill.Data.castSkillEffect.name, skill.dataName);
                }
            }
            else
            {
                // Play animation immediately when not server
                Handler.DoActCastSkill(true, castActionId);
            }
        }

        public override void ExecuteActionLogic()
        {
            switch (actionState)
            {
                case ActionState.SKILL_CAST:
                    ActiveSkill();
                    break;
                case ActionState.SKILL_ACTIVE:
                    ExecuteSkill();
                    break;
            }
        }

        protected void ActiveSkill()
        {
            CharacterSkill skill;
            if (!Handler.Skills.IsSkillAvailable(actionSkillDataName, out skill))
            {
                ClearActionData();
                return;
            }
            if (actionState == ActionState.SKILL_CAST)
            {
                // Setting the continue flag makes ExecuteAction leave the action unexecuted, and
                // restamping starts the active phase's own timer: with an active execute of 0.4
                // and a total of 0.9 from 21.0, ExecuteSkill runs at 21.4 and the action ends at
                // 21.9.
                actionState = ActionState.SKILL_ACTIVE;
                // Change action state to use skill on next update state
                isContinueActionExecuteNextTime = true;
                // Adjust duration
                ActionTimeElapsed = GameNetworkManager.ServerTime;
                ActionExecuteDuration = skill.ActionExecuteDuration;
                TotalActionDuration = skill.TotalActionDuration;
                int actionId = Handler.FindAnimatorSkillActiveActionId(skill);
                // Play animations on all clients
                if (isServer)
                {
                    // Stops the cast animation on clients with (false, 0), then starts the active
                    // animation.
                    Handler.RpcActCastSkill(false, 0);
                    Handler.RpcActAction(actionId);
                    // Play animation immediately at server
                    if (isLocalPlayer)
                    {
                        Handler.DoActCastSkill(false, 0);
                        Handler.DoActAction(actionId);
                    }
                    // Remove cast effect
                    if (skill.Data.castSkillEffect != null)
                    {
                        Handler.RpcRemoveCastEffect(skill.dataName);
                    }
                }
                else
                {
                    Handler.DoActCastSkill(false, 0);
                    Handler.DoActAction(actionId);
                }
            }
        }

        /// <summary>
        /// Runs on every machine, but only the server applies its effects; on clients it does
        /// nothing, and ExecuteAction then marks the action executed.
        /// </summary>
        protected void ExecuteSkill()
        {
            CharacterSkill skill;
            if (!Handler.Skills.IsSkillAvailable(actionSkillDataName, out skill))
            {
                ClearActionData();
                return;
            }
            if (actionState == ActionState.SKILL_ACTIVE && isServer)
            {
                // Buffs from the skill are applied whether or not it is an attack, tagged with the
                // skill applier type and the skill name.
                SkillData skillData = skill.Data;
                // Spawn weapon damage which will apply buffs
                if (skillData.isAttack)
                {
                    // Only attack skills spawn weapon damage, using minimum and maximum damage
                    // computed for this handler and the skill's ignore-defend setting.
                    string weaponDamageName = skill.Data.WeaponDamage.name;
                    Handler.SpawnWeaponDamage(weaponDamageName,
                        skill.GetMinDamage(Handler),
                        skill.GetMaxDamage(Handler),
                        skill.IsDamageIgnoreCharacterDefend,
                        Handler.GetSpawningWeaponDamagePosition(),
                        Handler.GetLookAtActionTargetRotation());
                }
                // Apply by skill usage
                Handler.ApplyBuffs(CharacterBuff.APPLIER_TYPE_SKILL, skill.dataName, skill.Buffs);
                // Add active effect
                if (skill.Data.activeSkillEffect != null)
                {
                    Handler.RpcAddGenericEffect(skillData.activeSkillEffect.name, skill.dataName);
                }
            }
        }

        /// <summary>
        /// Resets the skill name and cast id; actionState is left as it is and is set again by the
        /// next DoCastSkill.
        /// </summary>
        public override void ClearActionData()
        {
            base.ClearActionData();
            actionSkillDataName = string.Empty;
            castActionId = 0;
        }

        [Command]
        private void CmdCastSkill(int actionId, string skillDataName)
        {
            // Because this runs on the server, DoCastSkill replaces the sent action id with its
            // own choice.
            DoCastSkill(actionId, skillDataName, null);
        }

        [Command]
        private void CmdCastSkillWithTarget(int actionId, string skillDataName, NetworkInstanceId netId)
        {
            DoCastSkill(actionId, skillDataName, netId);
        }
    }
}
