/*
 * Core of a networked character. It caches its sibling components, handles death, respawn,
 * teleport, damage, actions and item pickup, and feeds the motor's synced state into the actor's
 * animator every frame. Server-side changes reach clients through ClientRpc calls, and several of
 * these skip the server's own copy because it has already applied them. Command methods let a
 * client ask the server to respawn, run the first-spawn revive, or pick up an item. The server's
 * Update detects death and handles it once per life through isDeadHandled, which DoRespawn clears.
 * Reach is measured between collider bounds rather than centres.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    [RequireComponent(typeof(CharacterStatus))]
    [RequireComponent(typeof(CharacterInventory))]
    [RequireComponent(typeof(CharacterEquipment))]
    [RequireComponent(typeof(CharacterSkills))]
    [RequireComponent(typeof(CharacterCrafts))]
    [RequireComponent(typeof(AttackCharacterAction))]
    [RequireComponent(typeof(CastSkillCharacterAction))]
    [RequireComponent(typeof(SyncCharacterHandlerLists))]
    public class CharacterHandler : GameEntity
    {
        /// <summary>
        /// Seconds after an attack or a cast request before CanRepeatAction is true again.
        /// </summary>
        public const float ActionRepeatDelay = 0.5f;

        /// <summary>
        /// Synced from the server. Data looks up by this name, and an empty name leaves Data null,
        /// which also stops Actor from being built.
        /// </summary>
        [SyncVar]
        public string dataName;
        public bool disableMovements;
        /// <summary>
        /// Kept out of Unity's serialization; OnDead clears it.
        /// </summary>
        [System.NonSerialized]
        public GameEntity currentTarget;
        public bool isSetRespawnPosition;
        public string respawnMap;
        public Vector3 respawnPosition;
        /// <summary>
        /// Set by CmdCheckForNewCharacter, so the full revive on first entry happens only once.
        /// </summary>
        public bool isCharacterSpawnedOnce;

        protected bool isInitComponents;
        protected CharacterStatus characterStatus;
        protected CharacterInventory characterInventory;
        protected CharacterEquipment characterEquipment;
        protected CharacterSkills characterSkills;
        protected CharacterCrafts characterCrafts;
        protected AttackCharacterAction attackAction;
        protected CastSkillCharacterAction castSkillAction;
        protected BaseCharacterMotor motor;
        protected BaseInputController inputController;
        protected CharacterActor actor;
        protected Dictionary<string, GameObject> castEffects;
        /// <summary>
        /// Makes Update run OnDead and RpcDead only once per death; DoRespawn resets it.
        /// </summary>
        protected bool isDeadHandled;
        /// <summary>
        /// Unscaled time from which CanRepeatAction returns true; Attack and CastSkill set it.
        /// </summary>
        protected float nextActionTime;
        /// <summary>
        /// End of the server-side pickup cooldown. It is set only after a pickup succeeds.
        /// </summary>
        protected float nextPickItemTime;

        #region Properties
        public string DataName
        {
            get { return dataName; }
            set { dataName = value; }
        }

        public CharacterData Data
        {
            // The lookup runs again on every read; the result is not cached.
            get { return string.IsNullOrEmpty(dataName) ? null : GameNetworkManagerConfig.GetCharacterData(dataName); }
        }

        /// <summary>
        /// Each component getter caches the first GetComponent result. A null result is not cached,
        /// so the next read looks it up again.
        /// </summary>
        public CharacterStatus Status
        {
            get
            {
                if (characterStatus == null)
                    characterStatus = GetComponent<CharacterStatus>();
                return characterStatus;
            }
        }

        public CharacterInventory Inventory
        {
            get
            {
                if (characterInventory == null)
                    characterInventory = GetComponent<CharacterInventory>();
                return characterInventory;
            }
        }

        public CharacterEquipment Equipment
        {
            get
            {
                if (characterEquipment == null)
                    characterEquipment = GetComponent<CharacterEquipment>();
                return characterEquipment;
            }
        }

        public CharacterSkills Skills
        {
            get
            {
                if (characterSkills == null)
                    characterSkills = GetComponent<CharacterSkills>();
                return characterSkills;
            }
        }

        public CharacterCrafts Crafts
        {
            get
            {
                if (characterCrafts == null)
                    characterCrafts = GetComponent<CharacterCrafts>();
                return characterCrafts;
            }
        }

        protected AttackCharacterAction AttackAction
        {
            get
            {
                if (attackAction == null)
                    attackAction = GetComponent<AttackCharacterAction>();
                return attackAction;
            }
        }

        protected CastSkillCharacterAction CastSkillAction
        {
            get
            {
                if (castSkillAction == null)
                    castSkillAction = GetComponent<CastSkillCharacterAction>();
                return castSkillAction;
            }
        }

        public BaseCharacterMotor Motor
        {
            get
            {
                if (motor == null)
                    motor = GetComponent<BaseCharacterMotor>();
                return motor;
            }
        }

        public BaseInputController InputController
        {
            get
            {
                if (inputController == null)
                    inputController = GetComponent<BaseInputController>();
                return inputController;
            }
        }

        /// <summary>
        /// Built from the data's actor once the data is known, under this character; a blank actor
        /// stands in when the data has none.
        /// </summary>
        public CharacterActor Actor
        {
            get
            {
                // Built only once Data resolves. Reading Actor before dataName arrives returns
                // null, and a later read tries again.
                if (actor == null && Data != null)
                {
                    // The blank actor still gets an Animator, because CharacterActor.Awake adds
                    // one when none is present.
                    actor = Data.actor != null ? Instantiate(Data.actor) : new GameObject("_actor").AddComponent<CharacterActor>();
                    actor.transform.SetParent(transform);
                    actor.transform.localPosition = Vector3.zero;
                    actor.transform.localRotation = Quaternion.identity;
                    // The instance is switched on whatever the prefab's own active state is.
                    actor.gameObject.SetActive(true);
                }
                return actor;
            }
        }

        protected Dictionary<string, GameObject> CastEffects
        {
            get
            {
                if (castEffects == null)
                    castEffects = new Dictionary<string, GameObject>();
                return castEffects;
            }
        }

        public bool IsFreezeMovement
        {
            get { return IsDead() || AttackAction.isActionFreezeMovement || CastSkillAction.isActionFreezeMovement; }
        }

        /// <summary>
        /// Reach of the main weapon's damage, or of the character's own when no weapon is held.
        /// </summary>
        public float AttackDistance
        {
            get
            {
                var weapon = Equipment.MainWeapon;
                // When no weapon is held, Data must resolve, because it is read without a null
                // check.
                return (weapon.IsEmpty() ? Data.WeaponDamage : weapon.Data.WeaponDamage).damageDistance;
            }
        }
        #endregion

        protected virtual void Awake()
        {
            gameObject.layer = LayerMask.NameToLayer("Character");
            // The motor gets this handler before any Update reads its synced state.
            if (Motor != null)
                Motor.Init(this);
        }

        protected virtual void Update()
        {
            // Only the server decides death. Standing in a dead area zeroes HP, and the first
            // Update that sees the character dead runs OnDead here and sends RpcDead to clients.
            if (isServer)
            {
                if (DeadArea.IsInDeadArea(transform))
                    Status.CurrentHp = 0;
                if (IsDead() && !isDeadHandled)
                {
                    isDeadHandled = true;
                    OnDead();
                    RpcDead();
                }
            }
            if (Actor != null && Actor.animator != null && Motor != null)
            {
                var velocity = Motor.SyncVelocity;
                // Vertical speed is dropped so that jumping and falling do not raise the move
                // speed. For example, velocity (3, -9, 4) gives a speed of 5.
                velocity.y = 0f;
                Actor.animator.SetFloat(CharacterData.ANIMATOR_PARAM_FLOAT_MOVE_SPEED, velocity.magnitude);
                Actor.animator.SetBool(CharacterData.ANIMATOR_PARAM_BOOL_GROUNDED, Motor.SyncIsGrounded);
                Actor.animator.SetBool(CharacterData.ANIMATOR_PARAM_BOOL_JUMPING, Motor.SyncJumping);
                Actor.animator.SetBool(CharacterData.ANIMATOR_PARAM_BOOL_DEAD, IsDead());
            }
        }

        #region Life
        public override bool IsDead()
        {
            return Status.IsDead();
        }

        public virtual bool IsPassControlCondition()
        {
            return false;
        }

        protected virtual void OnSpawn(Vector3 position)
        {
            Motor.Teleport(position);
        }

        protected virtual void OnDead()
        {
            currentTarget = null;
            if (Motor != null)
                Motor.ClearInputs();
        }

        [ClientRpc]
        protected void RpcDead()
        {
            // On a host the server already ran OnDead in Update, so only pure clients run it here.
            if (!isServer)
                OnDead();
        }

        public virtual void AttackedTarget(GameEntity target, int damage)
        {
        }

        /// <summary>
        /// Server only. Unless the damage ignores defend, armour takes its share away
        /// (0.06 × armour / (1 + 0.06 × |armour|)).
        /// </summary>
        public override void ReceiveDamage(GameEntity attacker, int damage, bool isDamageIgnoreCharacterDefend)
        {
            // Only the server applies damage, and a dead character takes none.
            if (!isServer || IsDead())
                return;
            if (!isDamageIgnoreCharacterDefend)
            {
                var armor = Status.StatusCalculation.Armor;
                // Positive armour lowers damage and negative armour raises it. With armour 10: 0.6
                // / 1.6 = 0.375, so 100 becomes ceil(62.5) = 63. With armour -10, 100 becomes
                // ceil(137.5) = 138.
                damage = Mathf.CeilToInt(damage * (1f - 0.06f * armor / (1f + 0.06f * Mathf.Abs(armor))));
            }
            // HP is clamped at zero. The death itself is handled by the server's next Update.
            Status.CurrentHp = Mathf.Max(0f, Status.CurrentHp - damage);
            var attackerCharacter = attacker as CharacterHandler;
            // The attacker is given the damage after armour, not the raw amount.
            if (attackerCharacter != null)
                attackerCharacter.AttackedTarget(this, damage);
        }

        public void Teleport(Vector3 position)
        {
            // Call this on the server, since ClientRpc calls are only sent from there. The RPC
            // skips the server, so a host does not teleport twice.
            Motor.Teleport(position);
            RpcTeleport(position);
        }

        [ClientRpc]
        protected void RpcTeleport(Vector3 position)
        {
            if (!isServer)
                Motor.Teleport(position);
        }

        /// <summary>
        /// Brings a dead character back full at its respawn position, or at a player spawn point
        /// when it has none.
        /// </summary>
        public void Respawn()
        {
            if (isServer)
                DoRespawn();
            else
                CmdRespawn();
        }

        [Command]
        protected void CmdRespawn()
        {
            DoRespawn();
        }

        protected void DoRespawn()
        {
            // A respawn request for a living character is ignored, whether it comes from the
            // server or through CmdRespawn.
            if (!IsDead())
                return;
            // A set respawn position wins; otherwise a random player spawn point is used.
            var position = isSetRespawnPosition ? respawnPosition : PlayerSpawnPoint.GetRandomPlayerSpawnPoint();
            Status.Revive();
            // Cleared before spawning so that the next death is detected again.
            isDeadHandled = false;
            OnSpawn(position);
            RpcSpawn(position);
        }

        [ClientRpc]
        protected void RpcSpawn(Vector3 position)
        {
            if (!isServer)
                OnSpawn(position);
        }

        /// <summary>
        /// A character entering the world for the first time starts full.
        /// </summary>
        [Command]
        protected void CmdCheckForNewCharacter()
        {
            if (isCharacterSpawnedOnce)
                return;
            isCharacterSpawnedOnce = true;
            Status.Revive();
        }
        #endregion

        #region Actions
        public bool CanRepeatAction()
        {
            // Unscaled time is used, so changing timeScale does not stretch the 0.5 s delay.
            return Time.unscaledTime >= nextActionTime;
        }

        public bool IsLastActionEnd()
        {
            return !AttackAction.IsDoingAction && !CastSkillAction.IsDoingAction;
        }

        public void Attack(GameEntity target)
        {
            if (IsDead())
                return;
            // The delay starts before the request, so it blocks repeats for 0.5 s whether or not
            // the request goes through.
            nextActionTime = Time.unscaledTime + ActionRepeatDelay;
            // A target that is not a CharacterHandler is passed on as null.
            AttackAction.RequestAction(target as CharacterHandler);
        }

        /// <summary>
        /// Casts the first learned skill that can be cast now.
        /// </summary>
        public void CastSkill(GameEntity target)
        {
            if (IsDead())
                return;
            nextActionTime = Time.unscaledTime + ActionRepeatDelay;
            var skills = Skills.Skills;
            // Skills are tried in list order, and the first request that returns true ends the
            // loop, so earlier skills take priority.
            for (var i = 0; i < skills.Count; ++i)
            {
                if (!skills[i].IsEmpty() && CastSkillAction.RequestAction(skills[i].dataName, target as CharacterHandler))
                    return;
            }
        }

        /// <summary>
        /// Picks the nearest drop within itemPickDistance.
        /// </summary>
        public void PickItem()
        {
            PickItem(FindNearest<CharacterItemDrop>(GlobalNetworkManager.Config.itemPickDistance));
        }

        /// <summary>
        /// The nearest T that the filter accepts within the distance, measured between the two
        /// bodies; null when there is none.
        /// </summary>
        public T FindNearest<T>(float distance, System.Func<T, bool> filter = null) where T : GameEntity
        {
            T nearest = null;
            // FindObjectsOfType scans the whole scene on every call.
            foreach (var entity in FindObjectsOfType<T>())
            {
                if (filter != null && !filter(entity))
                    continue;
                var entityDistance = ClosestDistanceBetweenColliders(entity);
                // distance shrinks to each match, so a later entity replaces the current one only
                // if it is at least as close. On a tie the later entity wins.
                if (entityDistance <= distance)
                {
                    nearest = entity;
                    distance = entityDistance;
                }
            }
            return nearest;
        }

        public void PickItem(CharacterItemDrop itemDrop)
        {
            // The client checks only that the character is alive; the server checks everything
            // again in CmdPickItem.
            if (itemDrop != null && !IsDead())
                CmdPickItem(itemDrop.netId);
        }

        [Command]
        protected void CmdPickItem(NetworkInstanceId netId)
        {
            var config = GlobalNetworkManager.Config;
            CharacterItemDrop itemDrop;
            // The server repeats the death and distance checks, enforces the cooldown, and drops
            // ids that no longer resolve, such as a drop that has already been destroyed.
            if (IsDead() || Time.unscaledTime < nextPickItemTime || !UnityUtils.TryGetByNetId(netId, out itemDrop)
                || ClosestDistanceBetweenColliders(itemDrop) > config.itemPickDistance)
                return;
            var item = new CharacterItem(itemDrop.DataName);
            item.level = itemDrop.Level;
            item.amount = itemDrop.Amount;
            // With no room the drop stays in place and no cooldown starts.
            if (!Inventory.CanAddItem(item))
                return;
            nextPickItemTime = Time.unscaledTime + config.itemPickCoolDown;
            Inventory.AddItem(item);
            // The drop is removed only after its item has been added, and NetworkServer.Destroy
            // removes it on the clients too.
            NetworkServer.Destroy(itemDrop.gameObject);
        }

        [ClientRpc]
        public void RpcActAction(int actionId)
        {
            // The local player played it already when it started the action.
            if (!isLocalPlayer)
                DoActAction(actionId);
        }

        public void DoActAction(int actionId)
        {
            if (Actor == null || Actor.animator == null)
                return;
            Actor.animator.SetInteger(CharacterData.ANIMATOR_PARAM_INT_ACTION_ID, actionId);
            Actor.animator.SetTrigger(CharacterData.ANIMATOR_PARAM_TRIGGER_ACTION);
        }

        [ClientRpc]
        public void RpcActCastSkill(bool isCasting, int actionId)
        {
            // Skipped for the local player, as in RpcActAction.
            if (!isLocalPlayer)
                DoActCastSkill(isCasting, actionId);
        }

        public void DoActCastSkill(bool isCasting, int actionId)
        {
            if (Actor == null || Actor.animator == null)
                return;
            Actor.animator.SetInteger(CharacterData.ANIMATOR_PARAM_INT_ACTION_ID, actionId);
            Actor.animator.SetBool(CharacterData.ANIMATOR_PARAM_BOOL_CASTING, isCasting);
        }

        [ClientRpc]
        public void RpcAddCastEffect(string effectName, string skillDataName)
        {
            var effect = EffectManager.Singleton.SpawnEffect(effectName, transform);
            // Stored under the skill name so that RpcRemoveCastEffect can find and destroy it.
            if (effect != null)
                CastEffects[skillDataName] = effect;
        }

        [ClientRpc]
        public void RpcRemoveCastEffect(string skillDataName)
        {
            GameObject effect;
            if (CastEffects.TryGetValue(skillDataName, out effect))
            {
                Destroy(effect);
                CastEffects.Remove(skillDataName);
            }
        }

        [ClientRpc]
        public void RpcAddGenericEffect(string effectName, string skillDataName)
        {
            EffectManager.Singleton.SpawnEffect(effectName, transform);
        }
        #endregion

        #region Distances
        protected static Vector3 GetClosestPoint(GameEntity entity, Vector3 position)
        {
            // Without a collider, the entity counts as a single point at its transform.
            return entity.PhysicCollider != null ? entity.PhysicCollider.ClosestPointOnBounds(position) : entity.transform.position;
        }

        /// <summary>
        /// From this character's position to the nearest point of the target's collider bounds.
        /// </summary>
        public float ClosestDistanceToBounds(GameEntity target)
        {
            // Measured from this character's pivot, not from its collider.
            return Vector3.Distance(transform.position, GetClosestPoint(target, transform.position));
        }

        public float ClosestDistanceBetweenColliders(GameEntity target)
        {
            // Takes two steps: first the target's bounds point nearest this character, then this
            // character's bounds point nearest that point. For two unit boxes centred 5 apart on
            // x, the target point is at x = 4.5, the own point is at x = 0.5, and the distance is
            // 4.
            var targetPoint = GetClosestPoint(target, transform.position);
            return Vector3.Distance(GetClosestPoint(this, targetPoint), targetPoint);
        }
        #endregion
    }
}
