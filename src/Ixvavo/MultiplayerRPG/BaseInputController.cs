/*
 * Base for the input controllers: it holds the handler passed to Init, reaches the motor through
 * it, and falls back to the main camera when no camera is assigned.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public abstract class BaseInputController : MonoBehaviour
    {
        public Camera inputCamera;

        public CharacterHandler Handler { get; protected set; }
        /// <summary>
        /// Reads through Handler, so Init must run before Motor or StopMovement is used.
        /// </summary>
        public BaseCharacterMotor Motor
        {
            get { return Handler.Motor; }
        }

        protected virtual void Awake()
        {
            if (inputCamera == null)
                inputCamera = Camera.main;
        }

        public virtual void Init(CharacterHandler characterHandler)
        {
            Handler = characterHandler;
        }

        public virtual void StopMovement()
        {
            if (Motor != null)
            {
                Motor.inputMoveDirection = Vector3.zero;
                Motor.inputJump = false;
            }
        }
    }
}
