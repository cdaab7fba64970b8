/*
 * Reports a character's movement state over the network, with concrete subclasses supplying the
 * real velocity, jump and ground readings. Each physics tick, if the handler's control condition
 * passes, the velocity is reduced to a sign (-1, 0 or 1) per axis and, with the jump and grounded
 * flags, sent to the server through a command only when any value changed since the previous tick.
 * The server stores them in SyncVars for other clients to read. The Sync properties return the
 * locally computed values for the local player and the replicated values for everyone else.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    [NetworkSettings(channel = GlobalNetworkManager.ChannelUnreliable, sendInterval = 1f)]
    public abstract class BaseCharacterMotor : NetworkBehaviour
    {
        [System.NonSerialized]
        public bool inputJump;
        [System.NonSerialized]
        public Vector3 inputMoveDirection = Vector3.zero;
        [System.NonSerialized]
        public float characterMoveSpeed;

        /// <summary>
        /// Each of these three holds only -1, 0 or 1, the sign of one velocity axis as last
        /// reported by the owning client.
        /// </summary>
        [SyncVar]
        public short syncMoveX;
        [SyncVar]
        public short syncMoveY;
        [SyncVar]
        public short syncMoveZ;
        [SyncVar]
        public bool syncJumping;
        [SyncVar]
        public bool syncGrounded;
        protected bool canControl = true;

        /// <summary>
        /// The local values are computed in the current tick, and the last values keep the previous
        /// tick's result so that changes can be detected.
        /// </summary>
        private short localMoveX;
        private short localMoveY;
        private short localMoveZ;
        private bool localJumping;
        private bool localGrounded;
        private short lastMoveX;
        private short lastMoveY;
        private short lastMoveZ;
        private bool lastJumping;
        private bool lastGrounded;

        /// <summary>
        /// As a command, this runs on the server when the client calls it, and the SyncVars
        /// assigned here are then replicated to clients.
        /// </summary>
        [Command]
        protected void CmdUpdateStates(short syncMoveX, short syncMoveY, short syncMoveZ, bool syncJumping, bool syncGrounded)
        {
            this.syncMoveX = syncMoveX;
            this.syncMoveY = syncMoveY;
            this.syncMoveZ = syncMoveZ;
            this.syncJumping = syncJumping;
            this.syncGrounded = syncGrounded;
        }

        public CharacterHandler Handler { get; protected set; }
        public abstract void Teleport(Vector3 position);
        public abstract void UpdateSurfacePosition();
        public virtual void Init(CharacterHandler characterHandler)
        {
            Handler = characterHandler;
        }

        protected virtual void FixedUpdate()
        {
            if (!ShouldUpdate())
                return;
            UpdateStates();
        }

        protected void UpdateStates()
        {
            // The check is repeated here because UpdateStates is protected and can be called from
            // places other than FixedUpdate.
            if (!ShouldUpdate())
                return;
            // Resetting to zero first means that when movement cannot be controlled, a stopped
            // state is reported regardless of velocity.
            localMoveX = 0;
            localMoveY = 0;
            localMoveZ = 0;
            if (CanControlMovement())
            {
                // For example, a velocity of (3.2, 0, -0.5) gives the signs (1, 0, -1).
                if (Velocity.x > 0f)
                {
                    localMoveX = 1;
                }
                else if (Velocity.x < 0f)
                {
                    localMoveX = -1;
                }
                if (Velocity.y > 0f)
                {
                    localMoveY = 1;
                }
                else if (Velocity.y < 0f)
                {
                    localMoveY = -1;
                }
                if (Velocity.z > 0f)
                {
                    localMoveZ = 1;
                }
                else if (Velocity.z < 0f)
                {
                    localMoveZ = -1;
                }
            }
            localJumping = IsJumping;
            localGrounded = IsGrounded;
            // The command is skipped when nothing changed, so a character moving steadily sends
            // nothing.
            if (localMoveX != lastMoveX || localMoveY != lastMoveY || localMoveZ != lastMoveZ || localJumping != lastJumping || localGrounded != lastGrounded)
                CmdUpdateStates(localMoveX, localMoveY, localMoveZ, localJumping, localGrounded);
            // These are updated even when no command was sent, so the next tick compares against
            // this tick's values.
            lastMoveX = localMoveX;
            lastMoveY = localMoveY;
            lastMoveZ = localMoveZ;
            lastJumping = localJumping;
            lastGrounded = localGrounded;
        }

        public virtual void ClearInputs()
        {
            inputMoveDirection = Vector3.zero;
            inputJump = false;
        }

        public virtual bool ShouldUpdate()
        {
            return Handler.IsPassControlCondition();
        }

        public virtual bool CanControlMovement()
        {
            return canControl && !Handler.IsFreezeMovement;
        }

        public void SetControllable(bool controllable)
        {
            canControl = controllable;
        }

        public float GetTotalMoveSpeed(float motorSpeed)
        {
            // The result equals motorSpeed plus characterMoveSpeed: for example, speeds of 5 and
            // 10 give a rate of 0.5 and a total of 10 + 5 = 15.
            var rate = characterMoveSpeed / motorSpeed;
            return motorSpeed + (motorSpeed * rate);
        }

        /// <summary>
        /// The base implementations of IsJumping, IsGrounded and Velocity report no movement, so a
        /// subclass that does not override them never sends a change.
        /// </summary>
        public virtual bool IsJumping
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsGrounded
        {
            get
            {
                return false;
            }
        }

        public virtual Vector3 Velocity
        {
            get
            {
                return Vector3.zero;
            }
        }

        public virtual bool SyncJumping
        {
            get
            {
                if (isLocalPlayer)
                    return localJumping;
                return syncJumping;
            }
        }

        public virtual bool SyncIsGrounded
        {
            get
            {
                if (isLocalPlayer)
                    return localGrounded;
                return syncGrounded;
            }
        }

        public virtual Vector3 SyncVelocity
        {
            get
            {
                // Only the direction signs are returned, not the speed.
                if (isLocalPlayer)
                    return new Vector3(localMoveX, localMoveY, localMoveZ);
                return new Vector3(syncMoveX, syncMoveY, syncMoveZ);
            }
        }
    }
}
