/*
 * Moves the local player's character toward a clicked point or entity, then performs the action
 * that entity calls for once in range. A left click casts a ray, and SetTarget records a
 * destination plus, for entities, an action type. Each frame UpdateMovement steers along a navmesh
 * path, or straight when off the mesh, by writing the motor's move direction. UpdateActionOnTarget
 * decides whether to pick up, talk, activate or attack instead. The NavMeshAgent only plans: it is
 * enabled while a destination exists, never moves the transform, and is resynced to the transform
 * every physics step.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityStandardAssets.Cameras;

namespace Ixvavo.MultiplayerRPG
{
    public class PlayerPointClickInputController : BaseInputController
    {
        public enum ActionType
        {
            None,
            Attack,
            NpcTalk,
            ActivePlayer,
        }

        /// <summary>
        /// Distance at which a plain ground destination counts as reached.
        /// </summary>
        public float stopDistance = 0.5f;
        /// <summary>
        /// Extra reach of the wall probe beyond the collider's surface.
        /// </summary>
        public float detectWallDistance = 1f;
        public bool isJumpOnDetectWall;
        /// <summary>
        /// Minimum seconds between wall probes.
        /// </summary>
        public const float JumpUpdateDuration = 1f;

        protected Vector3 moveDestination;
        protected bool hasDestination;
        /// <summary>
        /// SetTarget resets this flag, so a path is requested once per target rather than every
        /// frame.
        /// </summary>
        protected bool isSetNavAgentDestination;
        protected float lastJumpUpdateTime;
        protected NavMeshAgent navAgent;

        public PlayerCharacterHandler CurrentPlayerCharacterHandler
        {
            get
            {
                return Handler as PlayerCharacterHandler;
            }
        }
        public ActionType CurrentActionType { get; protected set; }
        public float DistanceToTarget { get; protected set; }
        public GameEntity TargetEntity { get; protected set; }
        public NavMeshAgent NavAgent
        {
            get
            {
                // The agent is looked up lazily and added when missing. Off-mesh links are not
                // auto-traversed, since the agent never moves the character itself.
                if (navAgent == null)
                    navAgent = GetComponent<NavMeshAgent>();

                if (navAgent == null)
                {
                    navAgent = gameObject.AddComponent<NavMeshAgent>();
                    navAgent.autoTraverseOffMeshLink = false;
                }
                return navAgent;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // The agent stays off until a destination is set, and ClearTarget turns it off again.
            NavAgent.enabled = false;
        }

        protected virtual void FixedUpdate()
        {
            // The motor, not the agent, moves the character. Zeroing the agent's velocity and
            // copying the transform position makes paths start where the character really is.
            if (NavAgent.isOnNavMesh)
            {
                NavAgent.velocity = Vector3.zero;
                NavAgent.nextPosition = transform.position;
            }
        }

        protected virtual void LateUpdate()
        {
            if (Handler != PlayerCharacterHandler.Me)
                return;

            // In this mode, camera rotation and cursor lock are off by default. UpdateCamera turns
            // them back on each frame only while the right button is held or the wheel scrolls.
            FreeLookCam.Singleton.enabledRotation = false;
            FreeLookCam.Singleton.lockCursor = false;
            UpdateCamera();

            if (Handler.disableMovements)
            {
                StopMovement();
                return;
            }
            UpdatePointClick();
        }

        protected void OnDisable()
        {
            // Disabling this component, as the mix controller does when switching, drops any
            // destination and stops the motor.
            ClearTarget();
        }

        protected void OnDrawGizmos()
        {
        }

        /// <summary>
        /// Reach of the wall probe: the distance from the pivot to the closest point on the
        /// collider's bounds, plus detectWallDistance. If the pivot lies inside the bounds, the
        /// closest point is the pivot itself, so the result is just detectWallDistance.
        /// </summary>
        protected float GetWallDetectionDistance()
        {
            Vector3 colliderClosestPoint = Vector3.zero;
            if (Handler != null && Handler.PhysicCollider != null)
                colliderClosestPoint = Handler.PhysicCollider.ClosestPointOnBounds(transform.position);
            return Vector3.Distance(transform.position, colliderClosestPoint) + detectWallDistance;
        }

        protected Ray GetWallDetectionRay()
        {
            float colliderHalfHeight = 0f;
            if (Handler != null && Handler.PhysicCollider != null)
                colliderHalfHeight = Handler.PhysicCollider.bounds.size.y / 2;
            // The probe starts half a collider height above the pivot and points the way the
            // character faces.
            return new Ray(transform.position + Vector3.up * colliderHalfHeight, transform.forward);
        }

        protected void UpdatePointClick()
        {
            if (Handler != null && Motor != null && !Handler.IsDead())
            {
                // Clicks over UI are ignored, so pressing a button does not also move the
                // character.
                if (Input.GetMouseButtonDown(0) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
                {
                    Ray ray = inputCamera.ScreenPointToRay(UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.mousePosition);
                    SetTarget(ray);
                }
                UpdateMovement();
            }
            else
            {
                // A dead character, or one without a motor, loses its destination.
                ClearTarget();
            }
        }

        protected void UpdateCamera()
        {
            if (Input.GetMouseButton(1) || UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.GetAxis("Mouse ScrollWheel") != 0)
            {
                if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
                {
                    FreeLookCam.Singleton.enabledRotation = true;
                    FreeLookCam.Singleton.lockCursor = true;
                }
            }
        }

        protected virtual void UpdateMovement()
        {
            if (!hasDestination)
                return;
            
            Vector3 moveDirection = Vector3.zero;
            // A disabled agent is never on the navmesh, so it is enabled before the check.
            NavAgent.enabled = true;
            if (NavAgent.isOnNavMesh)
            {
                if (!isSetNavAgentDestination)
                {
                    NavAgent.SetDestination(moveDestination);
                    // The agent only supplies the path; the motor does the moving.
                    NavAgent.updatePosition = false;
                    NavAgent.updateRotation = false;
                    isSetNavAgentDestination = true;
                }
                // corners[0] is the path start and corners[1] the next waypoint. With fewer than
                // two corners, or while frozen, the direction stays zero.
                if (NavAgent.path.corners.Length > 1 && !Handler.IsFreezeMovement)
                {
                    Vector3 nextCorner = NavAgent.path.corners[1];
                    moveDirection = (nextCorner - transform.position).normalized;
                }
                DistanceToTarget = Vector3.Distance(transform.position, moveDestination);
            }
            else
            {
                // Off the navmesh, the character heads straight for the destination.
                moveDirection = (moveDestination - transform.position).normalized;
                DistanceToTarget = Vector3.Distance(transform.position, moveDestination);
            }
            
            // A true result means arrived or acting, so no new direction or jump is written this
            // frame.
            if (!UpdateActionOnTarget())
            {
                Motor.inputMoveDirection = moveDirection;
                UpdateJump();
            }
        }

        protected virtual void UpdateJump()
        {
            if (!isJumpOnDetectWall)
                return;

            // The wall probe runs only when enabled, and at most once per JumpUpdateDuration
            // seconds of unscaled time.
            if (Time.unscaledTime - lastJumpUpdateTime >= JumpUpdateDuration)
            {
                float maxDistance = GetWallDetectionDistance();
                Ray ray = GetWallDetectionRay();
                RaycastHit hitInfo;
                if (Physics.Raycast(ray, out hitInfo, maxDistance))
                {
                    // A jump is requested only when the hit is neither this character nor any
                    // GameEntity.
                    if (hitInfo.transform.gameObject != gameObject)
                    {
                        var hitEntity = hitInfo.transform.GetComponent<GameEntity>();
                        if (hitEntity == null)
                            Motor.inputJump = true;
                    }
                }
                lastJumpUpdateTime = Time.unscaledTime;
            }
        }

        /// <summary>
        /// Returns true when movement should stop for this frame, and a ground target ends within
        /// stopDistance. For entities, the item check runs first. Because of &amp;&amp;, the
        /// character check runs only when the item check did not ask to keep moving. An entity that
        /// is neither an item nor a character passes both checks and returns true.
        /// </summary>
        protected virtual bool UpdateActionOnTarget()
        {
            if (TargetEntity == null)
            {
                if (DistanceToTarget <= stopDistance)
                {
                    ClearTarget();
                    return true;
                }
                return false;
            }
            return UpdateActionOnItem() && UpdateActionOnCharacter();
        }

        /// <summary>
        /// Returns true for non-items and for finished or invalid pickups, and false while still
        /// approaching. A child drop piece is resolved to its parent, which is what gets picked.
        /// Out of range, the entity is set again so the destination follows its current position
        /// and the path is recomputed.
        /// </summary>
        public bool UpdateActionOnItem()
        {
            if (!IsItemDropEntity())
                return true;

            var itemDrop = TargetEntity as CharacterItemDrop;
            var itemDropChild = TargetEntity as CharacterItemDropChildren;
            if (itemDrop == null && itemDropChild != null && itemDropChild.parent != null)
                itemDrop = itemDropChild.parent;

            if (itemDrop == null)
            {
                ClearTarget();
                return true;
            }

            if (GetDistanceToEntity() <= GlobalNetworkManager.Config.itemPickDistance)
            {
                Handler.PickItem(itemDrop);
                ClearTarget();
                return true;
            }
            else
                SetTarget(TargetEntity);

            return false;
        }

        /// <summary>
        /// Uses the same return rule as UpdateActionOnItem. Dead or non-character targets are
        /// dropped. The action type chosen at click time selects talk, activate or attack, each
        /// with its own range from the global config. None and any other value fall through to the
        /// attack case.
        /// </summary>
        public bool UpdateActionOnCharacter()
        {
            if (!IsCharacterEntity())
                return true;

            var playerEntity = TargetEntity as PlayerCharacterHandler;
            var characterEntity = TargetEntity as CharacterHandler;
            var npcEntity = TargetEntity as NpcHandler;
            if (characterEntity == null || characterEntity.IsDead())
            {
                ClearTarget();
                return true;
            }

            switch(CurrentActionType)
            {
                case ActionType.NpcTalk:
                    {
                        if (npcEntity == null)
                        {
                            ClearTarget();
                            return true;
                        }
                        else
                        {
                            if (GetDistanceToEntity() <= GlobalNetworkManager.Config.npcTalkDistance)
                            {
                                CurrentPlayerCharacterHandler.NpcTalkHandler.NpcTalk(npcEntity);
                                ClearTarget();
                                return true;
                            }
                            else
                                SetTarget(TargetEntity);
                        }
                    }
                    break;
                case ActionType.ActivePlayer:
                    {
                        if (playerEntity == null)
                        {
                            ClearTarget();
                            return true;
                        }
                        else
                        {
                            if (GetDistanceToEntity() <= GlobalNetworkManager.Config.playerActiveDistance)
                            {
                                CurrentPlayerCharacterHandler.ActivePlayer(playerEntity);
                                ClearTarget();
                                return true;
                            }
                            else
                                SetTarget(TargetEntity);
                        }
                    }
                    break;
                case ActionType.Attack:
                default:
                    {
                        // In attack range the target is kept, so Attack is called on every frame
                        // while the target stays alive and in range. Clearing the motor inputs
                        // halts the character.
                        if (Handler.ClosestDistanceToBounds(TargetEntity) <= Handler.AttackDistance)
                        {
                            Handler.Attack(characterEntity);
                            if (Motor != null)
                                Motor.ClearInputs();
                            return true;
                        }
                        else
                            SetTarget(TargetEntity);
                    }
                    break;
            }
            return false;
        }

        public bool IsItemDropEntity()
        {
            if (TargetEntity == null)
                return false;
            return TargetEntity is CharacterItemDrop || TargetEntity is CharacterItemDropChildren;
        }

        public bool IsCharacterEntity()
        {
            if (TargetEntity == null)
                return false;
            return TargetEntity is NpcHandler || TargetEntity is PlayerCharacterHandler || TargetEntity is CharacterHandler;
        }

        public void SetTarget(Ray ray)
        {
            // Hits are walked in the order RaycastAll returns them, and the loop stops at the
            // first live GameEntity. Dead characters count as plain hits. firstHit keeps the first
            // hit without such an entity, and its point becomes a ground destination when no
            // entity is found.
            RaycastHit[] hits = Physics.RaycastAll(ray);
            GameEntity entity = null;
            RaycastHit? firstHit = null;
            for (int i = 0; i < hits.Length; ++i)
            {
                entity = hits[i].collider.GetComponent<GameEntity>();
                // Ignore dead entity
                var characterEntity = entity as CharacterHandler;
                if (characterEntity != null && characterEntity.IsDead())
                    entity = null;

                if (entity != null)
                    break;

                if (firstHit == null)
                    firstHit = hits[i];
            }

            if (hits.Length > 0)
            {
                if (entity != null)
                {
                    SetTarget(entity);
                    // Item drops need no action type; the entity's type alone selects their
                    // handling.
                    if (entity is CharacterItemDrop || entity is CharacterItemDropChildren)
                        return;

                    var playerEntity = TargetEntity as PlayerCharacterHandler;
                    var npcEntity = TargetEntity as NpcHandler;
                    // Players get the activate action. NPCs get talk or attack from their response
                    // to this character, and any other response leaves the action type unchanged.
                    if (playerEntity != null)
                        CurrentActionType = ActionType.ActivePlayer;
                    else if (npcEntity != null)
                    {
                        switch (npcEntity.GetNpcResponseTypeForCharacter(Handler))
                        {
                            case NpcHandler.NpcResponseType.TALK:
                                CurrentActionType = ActionType.NpcTalk;
                                break;
                            case NpcHandler.NpcResponseType.ATTACK:
                                CurrentActionType = ActionType.Attack;
                                break;
                        }
                    }
                }
                else if (firstHit != null)
                    SetTarget(firstHit.Value.point);
            }
        }

        public void SetTarget(Vector3 position)
        {
            // Clearing first drops any entity target and action type, so the point becomes a plain
            // ground destination.
            ClearTarget();
            moveDestination = position;
            hasDestination = true;
            isSetNavAgentDestination = false;
        }

        public void SetTarget(GameEntity entity)
        {
            // Null and the own character are ignored. The destination is a snapshot of the
            // entity's position, which is why the chase code calls this again while out of range.
            // The previous target is replaced without ClearTarget, so motor inputs are not reset
            // here.
            if (entity == null || entity == Handler)
                return;

            TargetEntity = entity;
            moveDestination = entity.transform.position;
            hasDestination = true;
            isSetNavAgentDestination = false;
        }

        public float GetDistanceToEntity()
        {
            if (TargetEntity != null)
                return Handler.ClosestDistanceBetweenColliders(TargetEntity);
            // With no target, the distance is float.MaxValue, so every range check fails.
            return float.MaxValue;
        }

        public virtual void ClearTarget()
        {
            // Does nothing without a destination. Otherwise it resets all target state and turns
            // the agent off until the next SetTarget.
            if (hasDestination)
            {
                if (Motor != null)
                    Motor.ClearInputs();
                TargetEntity = null;
                DistanceToTarget = 0f;
                hasDestination = false;
                CurrentActionType = ActionType.None;
                NavAgent.enabled = false;
            }
        }
    }
}
