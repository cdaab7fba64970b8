/*
 * Each frame where ShouldUpdate holds, builds a horizontal move from the input, limits it to
 * length 1, turns to face it and scales it by GetTotalMoveSpeed. It then combines that move with a
 * vertical speed from gravity or a jump and passes the result to CharacterController.Move,
 * followed by UpdateStates. Start and Teleport snap the body onto the surface below.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    /// <summary>
    /// Moves the character's CharacterController by the input direction at the total move speed,
    /// turning it to face where it goes, with gravity and jumping.
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    public class SimpleCharacterMotor : BaseCharacterMotor
    {
        public float moveSpeed = 5f;
        public float jumpSpeed = 8f;
        public float gravity = 20f;

        protected CharacterController characterController;
        protected Vector3 velocity;

        public CharacterController CacheCharacterController
        {
            get
            {
                if (characterController == null)
                    characterController = GetComponent<CharacterController>();
                return characterController;
            }
        }

        public override Vector3 Velocity
        {
            get { return velocity; }
        }

        public override bool IsGrounded
        {
            get { return CacheCharacterController.isGrounded; }
        }

        public override bool IsJumping
        {
            // Falling while airborne reports false, because only rising counts as a jump.
            get { return !IsGrounded && velocity.y > 0f; }
        }

        protected virtual void Start()
        {
            if (Handler != null && ShouldUpdate())
                UpdateSurfacePosition();
        }

        protected virtual void Update()
        {
            if (Handler == null || !ShouldUpdate())
                return;
            var moveDirection = Vector3.zero;
            if (CanControlMovement())
            {
                moveDirection = new Vector3(inputMoveDirection.x, 0f, inputMoveDirection.z);
                // Only lengths above 1 are normalized. Input (0.5,0,0) keeps half speed, while
                // diagonal (1,0,1) is cut to length 1.
                if (moveDirection.sqrMagnitude > 1f)
                    moveDirection.Normalize();
                if (moveDirection != Vector3.zero)
                    transform.rotation = Quaternion.LookRotation(moveDirection);
                // The buffed move speed is refreshed before GetTotalMoveSpeed uses it, but only
                // when the handler has Data.
                if (Handler.Data != null)
                    characterMoveSpeed = Handler.Status.StatusCalculation.TotalStatusWithBuffs.statusMoveSpd;
                moveDirection *= GetTotalMoveSpeed(moveSpeed);
            }
            // While airborne, speed builds up downward. With gravity 20 and a 0.02 s frame, it
            // drops by 0.4 each frame.
            var verticalSpeed = velocity.y - gravity * Time.deltaTime;
            if (IsGrounded)
                verticalSpeed = inputJump && CanControlMovement() ? jumpSpeed : -gravity * Time.deltaTime;
            velocity = new Vector3(moveDirection.x, verticalSpeed, moveDirection.z);
            // Velocity is per second, so it is scaled by the frame time to get this frame's
            // displacement.
            CacheCharacterController.Move(velocity * Time.deltaTime);
            UpdateStates();
        }

        public override void Teleport(Vector3 position)
        {
            transform.position = position;
            velocity = Vector3.zero;
            UpdateSurfacePosition();
        }

        /// <summary>
        /// Sets the controller's bottom on the nearest surface below its top.
        /// </summary>
        public override void UpdateSurfacePosition()
        {
            var controller = CacheCharacterController;
            // The ray starts at the controller's top, which is the position plus the center plus
            // half the height, and points down.
            var ray = new Ray(transform.position + controller.center + Vector3.up * controller.height * 0.5f, Vector3.down);
            var surfaceY = float.MinValue;
            foreach (var hit in Physics.RaycastAll(ray))
            {
                // Hits on this object's own collider are ignored, and the highest remaining point
                // is kept.
                if (hit.collider.gameObject != gameObject && hit.point.y > surfaceY)
                    surfaceY = hit.point.y;
            }
            // With no hit the position is left alone. Otherwise, for example with center.y 1 and
            // height 2, the transform is set to surfaceY, which puts the controller's bottom on
            // the surface.
            if (surfaceY > float.MinValue)
                transform.position = new Vector3(transform.position.x, surfaceY - controller.center.y + controller.height * 0.5f, transform.position.z);
        }
    }
}
