// Stand-in for the Unity engine (UnityEngine.UI): the scroll state only, nothing is laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public Vector2 velocity { get; set; }
    }
}
