// Stand-in for the Unity engine (UnityEngine.EventSystems): no rendering, so nothing is under the pointer unless the host says so.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();
        private GameObject m_CurrentSelected;

        public static EventSystem current
        {
            get { return m_EventSystems.Count > 0 ? m_EventSystems[0] : null; }
        }

        // Stand-in only: the UI objects under the pointer, topmost first.
        public List<GameObject> objectsUnderPointer { get; } = new List<GameObject>();

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        protected virtual void OnEnable()
        {
            // Each newly enabled system becomes current here; Unity appends it instead, so there
            // the first enabled one stays current.
            m_EventSystems.Insert(0, this);
        }

        protected virtual void OnDisable()
        {
            m_EventSystems.Remove(this);
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            // Only stores the object; Unity's version also sends deselect to the old object and
            // select to the new one.
            m_CurrentSelected = selected;
        }

        public bool IsPointerOverGameObject()
        {
            return objectsUnderPointer.Exists(obj => obj != null && obj.activeInHierarchy);
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var obj in objectsUnderPointer)
            {
                if (obj != null && obj.activeInHierarchy)
                    raycastResults.Add(new RaycastResult { gameObject = obj });
            }
        }
    }

    public class BaseEventData
    {
        protected readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}
