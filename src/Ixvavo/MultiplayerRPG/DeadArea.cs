/*
 * Scene singleton that reports whether a transform's height falls outside optional vertical
 * limits; with no instance in the scene, no transform is ever in the dead area.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public class DeadArea : MonoBehaviour
    {
        public static DeadArea singleton;

        public bool checkMinYDead;
        public float minYDead;
        public bool checkMaxYDead;
        public float maxYDead;

        private void Awake()
        {
            singleton = this;
        }

        public static bool IsInDeadArea(Transform tran)
        {
            if (singleton == null)
                return false;
            // Each bound counts only when its flag is set, and both bounds are inclusive. For
            // example, with minYDead -10, y = -10 counts as dead.
            if (singleton.checkMinYDead && tran.position.y <= singleton.minYDead || singleton.checkMaxYDead && tran.position.y >= singleton.maxYDead)
                return true;
            return false;
        }
    }
}
