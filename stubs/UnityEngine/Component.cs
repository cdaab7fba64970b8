// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour.
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        /// <summary>
        /// A plain string comparison: an undefined tag just gives false, where Unity reports an
        /// error.
        /// </summary>
        public bool CompareTag(string tag) { return gameObject.tag == tag; }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(false); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal bool awoken, started;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                if (m_GameObject != null && !destroyed && gameObject.activeInHierarchy && awoken)
                    Lifecycle.Invoke(this, value ? Lifecycle.OnEnable : Lifecycle.OnDisable);
            }
        }
        public bool isActiveAndEnabled { get { return m_Enabled && !destroyed && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }
        public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }
    }
}
