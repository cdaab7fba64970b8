/*
 * Switches the local player's character between key control and point-click control by enabling
 * one controller component and disabling the other each frame. Awake gives both controllers the
 * same handler. In BOTH mode, any movement axis or jump selects key input for that frame, and
 * point-click is used otherwise. Each controller clears its inputs or target in OnDisable, so
 * switching also cancels whatever the other controller was doing.
 */
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace Ixvavo.MultiplayerRPG
{
    [RequireComponent(typeof(CharacterHandler))]
    [RequireComponent(typeof(PlayerPointClickInputController))]
    [RequireComponent(typeof(PlayerKeyInputController))]
    public class PlayerMixInputController : MonoBehaviour
    {
        public enum ControllerMode
        {
            KEY_INPUT,
            POINT_CLICK,
            BOTH,
        }

        public ControllerMode controllerMode;
        public System.Action<ControllerMode> onChangeControllerMode;
        protected CharacterHandler characterHandler;
        protected PlayerKeyInputController keyInput;
        protected PlayerPointClickInputController pointClick;
        protected bool isKeyboardControlling;
        /// <summary>
        /// Last mode reported to onChangeControllerMode. It starts at KEY_INPUT, so a component
        /// that starts in KEY_INPUT raises no change event, while one starting in POINT_CLICK
        /// raises one on the first local frame.
        /// </summary>
        protected ControllerMode controllerModeDirtyCheck;

        public PlayerMixInputController()
        {
            
        }

        private void Awake()
        {
            characterHandler = GetComponent<CharacterHandler>();
            keyInput = GetComponent<PlayerKeyInputController>();
            pointClick = GetComponent<PlayerPointClickInputController>();
            keyInput.Init(characterHandler);
            pointClick.Init(characterHandler);
        }

        private void Update()
        {
            if (characterHandler != PlayerCharacterHandler.Me)
                return;
            
            if (controllerMode != controllerModeDirtyCheck)
            {
                if (onChangeControllerMode != null)
                    onChangeControllerMode(controllerMode);
                controllerModeDirtyCheck = controllerMode;
            }
            switch (controllerMode)
            {
                case ControllerMode.KEY_INPUT:
                    keyInput.enabled = true;
                    pointClick.enabled = false;
                    break;
                case ControllerMode.POINT_CLICK:
                    keyInput.enabled = false;
                    pointClick.enabled = true;
                    break;
                case ControllerMode.BOTH:
                    // Pressing a movement key or jump cancels a click destination, because
                    // disabling pointClick clears its target.
                    isKeyboardControlling = CrossPlatformInputManager.GetAxisRaw("Horizontal") != 0f ||
                        CrossPlatformInputManager.GetAxisRaw("Vertical") != 0f ||
                        CrossPlatformInputManager.GetButton("Jump");

                    if (isKeyboardControlling)
                    {
                        keyInput.enabled = true;
                        pointClick.enabled = false;
                    }
                    else
                    {
                        keyInput.enabled = false;
                        pointClick.enabled = true;
                    }
                    break;
            }
        }
    }
}
