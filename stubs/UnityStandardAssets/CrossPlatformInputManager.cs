// Stand-in for the Unity Standard Assets package (CrossPlatformInput): the standalone input, read from the engine's Input.
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        public static Vector3 mousePosition
        {
            get { return Input.mousePosition; }
        }

        public static float GetAxis(string name)
        {
            return Input.GetAxis(name);
        }

        public static float GetAxisRaw(string name)
        {
            return Input.GetAxisRaw(name);
        }

        public static bool GetButton(string name)
        {
            return Input.GetButton(name);
        }
    }
}
