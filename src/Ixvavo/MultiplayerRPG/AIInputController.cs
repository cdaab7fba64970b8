/*
 * Runs a computer-controlled character on the server by reusing the point-click movement code.
 * Each server LateUpdate either counts down a respawn while the character is dead, or moves it
 * toward its current destination. At most once per aiUpdateInterval it also scans nearby
 * characters to pick a target according to the character's characteristic. Targets come from
 * wandering around respawnPosition, from that scan, or from NotifyAttacked, all through the
 * inherited SetTarget overloads. UpdateActionOnTarget then decides each frame whether to attack,
 * give up or keep chasing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public class AIInputController : PlayerPointClickInputController
    {
        /// <summary>
        /// Server time at which the death was first seen; UpdateDead measures respawnDelay from it.
        /// </summary>
        protected float deadTime;
        protected float aiUpdateElapsed;

        public float aiUpdateInterval = 1f;
        public bool isRespawning { get; protected set; }

        public AIInputController()
        {
        }

        protected override void Awake()
        {
            // The AI reads no screen input. Base Awake is not called, so Camera.main is never
            // looked up.
            inputCamera = null;
            // The clock starts at now plus a random share of one interval, so AIs spawned together
            // do not all scan on the same frame. With an interval of 1 and a roll of 0.4 at time
            // 10, the first scan comes at 11.4 or later.
            aiUpdateElapsed = Time.unscaledTime + Random.Range(0f, aiUpdateInterval);
        }

        protected override void LateUpdate()
        {
            // Only the server simulates AI, and the player-only checks of the base LateUpdate are
            // replaced entirely.
            if (Handler == null || !Handler.isServer)
                return;

            if (Handler.Status.IsDead())
            {
                // The first dead frame only records the time; the countdown is checked from the
                // next frame on.
                if (!isRespawning)
                {
                    isRespawning = true;
                    deadTime = GameNetworkManager.ServerTime;
                }
                else
                    UpdateDead();
            }
            else
            {
                // Keeps the handler's shared target in sync, cleared too when a chase ends, so
                // allies using the Assist rule can copy it.
                Handler.currentTarget = TargetEntity;

                if (Handler.disableMovements)
                    StopMovement();
                else
                {
                    UpdateMovement();
                    // Movement runs every frame, but the target scan is throttled by unscaled
                    // time.
                    if (Time.unscaledTime - aiUpdateElapsed >= aiUpdateInterval)
                    {
                        UpdateCharacteristicAction();
                        aiUpdateElapsed = Time.unscaledTime;
                    }
                }
            }
        }

        protected override void UpdateMovement()
        {
            if (hasDestination && TargetEntity != null)
            {
                var characterEntity = TargetEntity as CharacterHandler;
                // The chase ends when the target is not a character, has died, or is beyond
                // followDistance. Returning early skips base movement, so no direction is written
                // this frame.
                if (characterEntity == null || characterEntity.Status.IsDead() || GetDistanceToEntity() > Handler.Data.followDistance)
                {
                    // Stop movement
                    ClearTarget();
                    return;
                }
            }
            else if (Random.value <= Handler.Data.moveProbability * Time.unscaledDeltaTime)
            {
                // Wander roll: the per-frame chance scales with frame time, so moveProbability is
                // roughly a chance per second. At 0.5 and 60 fps, each frame has about 0.0083.
                // This branch also runs while already wandering, so a new roll can replace the
                // current point.
                var target = Handler.respawnPosition;
                // Each axis is offset independently within plus or minus aiRandomMovementDistance,
                // giving a square around the respawn position.
                var offset = new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f)) * GlobalNetworkManager.Config.aiRandomMovementDistance;
                SetTarget(target + offset);
            }

            base.UpdateMovement();
        }

        /// <summary>
        /// Replaces the player version, so item pickup, NPC talk and activation do not apply here.
        /// True tells base UpdateMovement not to write a move direction. An out-of-range character
        /// target is set again so the destination follows it and the path is recomputed. A
        /// non-character entity target gives false, so the AI keeps walking to its last
        /// destination.
        /// </summary>
        protected override bool UpdateActionOnTarget()
        {
            if (TargetEntity != null)
            {
                if (TargetEntity is CharacterHandler)
                {
                    var characterTarget = TargetEntity as CharacterHandler;
                    if (characterTarget.IsDead())
                    {
                        ClearTarget();
                        return true;
                    }
                    else if (Handler.ClosestDistanceToBounds(TargetEntity) <= Handler.AttackDistance)
                    {
                        if (!characterTarget.IsSameTeamWith(Handler))
                        {
                            Handler.Attack(characterTarget);
                            // The AI stands still while attacking in range.
                            Motor.inputMoveDirection = Vector3.zero;
                        }
                        else
                        {
                            // Don't attack same team
                            ClearTarget();
                        }
                        return true;
                    }
                    else
                        SetTarget(TargetEntity);
                }
            }
            else if (DistanceToTarget <= stopDistance)
            {
                ClearTarget();
                return true;
            }
            return false;
        }

        protected void UpdateCharacteristicAction()
        {
            if (TargetEntity != null)
                return;

            // Only an idle AI scans. Characteristics other than Aggressive and Assist never pick
            // targets on their own.
            switch (Handler.Data.characteristic)
            {
                case CharacterData.Characteristic.Aggressive:
                    // SetTarget overwrites without clearing, so with several hostile characters in
                    // range, the last one the overlap returns becomes the target.
                    FindCharacterHandlers(UpdateAggressive);
                    break;
                case CharacterData.Characteristic.Assist:
                    FindCharacterHandlers(UpdateAssist);
                    break;
            }
        }

        protected void UpdateAggressive(CharacterHandler targetCharacter)
        {
            // Monsters are never chosen, whatever their team.
            if (!(targetCharacter is MonsterHandler) && !targetCharacter.IsSameTeamWith(Handler))
            {
                SetTarget(targetCharacter);
            }
        }

        protected void UpdateAssist(CharacterHandler targetCharacter)
        {
            if (targetCharacter.IsSameTeamWith(Handler))
            {
                // SetTarget ignores a null target or this AI itself.
                SetTarget(targetCharacter.currentTarget);
            }
        }

        protected void UpdateDead()
        {
            if (isRespawning && GameNetworkManager.ServerTime - deadTime >= Handler.Data.respawnDelay)
            {
                Respawn();
                isRespawning = false;
            }
        }

        public void Respawn()
        {
            Handler.Respawn();
        }

        public void NotifyAttacked(GameEntity attacker)
        {
            // An AI that is already chasing keeps its target; NoneAttack characters never
            // retaliate.
            if (Handler.Data.characteristic != CharacterData.Characteristic.NoneAttack && TargetEntity == null)
                SetTarget(attacker);
        }

        protected CharacterHandler[] FindCharacterHandlers(System.Action<CharacterHandler> action)
        {
            var list = new List<CharacterHandler>();
            // Only colliders on the Character layer within seeDistance are found; those without a
            // CharacterHandler are skipped.
            Collider[] colliders = Physics.OverlapSphere(transform.position, Handler.Data.seeDistance, LayerMask.GetMask("Character"));
            foreach (var collider in colliders)
            {
                var otherChar = collider.GetComponent<CharacterHandler>();
                if (otherChar != null)
                {
                    list.Add(otherChar);
                    if (action != null)
                        action(otherChar);
                }
            }
            return list.ToArray();
        }
    }
}
