/*
 * Turns axis and button input into motor input for the local player's character, with directions
 * relative to the camera. Each LateUpdate locks the free-look cursor, then either stops movement
 * while UI or chat has focus or reads input through UpdateKey. Disabling the component clears the
 * motor's inputs, so key input does not linger after a switch of control mode.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityStandardAssets.Cameras;
using UnityStandardAssets.CrossPlatformInput;

namespace Ixvavo.MultiplayerRPG
{
    public class PlayerKeyInputController : BaseInputController
    {
        public PlayerCharacterHandler playerCharacterHandler
        {
            get
            {
                return Handler as PlayerCharacterHandler;
            }
        }

        protected virtual void LateUpdate()
        {
            if (Handler != PlayerCharacterHandler.Me)
                return;

            FreeLookCam.Singleton.lockCursor = true;
            if (UIInGameCharacterController.IsActive())
                FreeLookCam.Singleton.enabledRotation = (!UIInGameController.IsAnyDialogOpened() && !UIInGameController.IsChatMessageInputSelect());
            else
                FreeLookCam.Singleton.enabledRotation = (!UIInGameController.IsAnyDialogOpened() && !UIInGameController.IsChatMessageInputSelect());

            // When the pointer is over an on-screen control, the UI focus checks are skipped so
            // that touch controls can still drive the character.
            if (!UIInGameCharacterController.IsActive() || !UIInGameCharacterController.IsPointerOverAnyController())
            {
                if (playerCharacterHandler.disableMovements || EventSystem.current.IsPointerOverGameObject() || UIInGameController.IsChatMessageInputSelect())
                {
                    StopMovement();
                    return;
                }
            }
            UpdateKey();
        }

        protected void OnDisable()
        {
            if (Handler != null && Motor != null)
                Motor.ClearInputs();
        }

        protected void UpdateKey()
        {
            // No input is read while dead or frozen, and the motor is given no new inputs.
            if (Handler != null && Motor != null && !Handler.IsDead() && !Handler.IsFreezeMovement)
            {
                // Update movement
                Vector3 moveDirection = new Vector3(CrossPlatformInputManager.GetAxisRaw("Horizontal"), CrossPlatformInputManager.GetAxisRaw("Vertical"), 0f);
                moveDirection = moveDirection.normalized;
                if (moveDirection != Vector3.zero)
                {
                    float magnitude = moveDirection.magnitude;
                    moveDirection /= magnitude;
                    magnitude = Mathf.Min(1, magnitude);
                    magnitude *= magnitude;
                    moveDirection *= magnitude;
                }

                // The axes become a direction in the camera's screen plane. The second rotation
                // turns the camera's backward axis onto the character's up, which lays that plane
                // flat. With a camera looking straight down, -forward already equals up, so the
                // second rotation is identity and Vertical moves toward the top of the screen.
                moveDirection = inputCamera.transform.rotation * moveDirection;
                Quaternion q = Quaternion.FromToRotation(-inputCamera.transform.forward, transform.up);
                moveDirection = q * moveDirection;

                Motor.inputMoveDirection = moveDirection;
                Motor.inputJump = CrossPlatformInputManager.GetButton("Jump");

                // Actions fire only while grounded; attack and skill are called with no target.
                if (Motor.IsGrounded)
                {
                    // Check attack
                    if (CrossPlatformInputManager.GetButton("Fire1"))
                        playerCharacterHandler.Attack(null);

                    // Check cast skill
                    if (CrossPlatformInputManager.GetButton("Fire2"))
                        playerCharacterHandler.CastSkill(null);

                    // Check pick item
                    if (CrossPlatformInputManager.GetButton("PickItem"))
                        playerCharacterHandler.PickItem();

                    // Active target
                    if (CrossPlatformInputManager.GetButton("ActiveTarget"))
                        playerCharacterHandler.ActivePlayerOrNpc();
                }
            }
        }
    }
}
