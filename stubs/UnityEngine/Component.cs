// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public bool CompareTag(string tag) { return gameObject.tag == tag; }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return gameObject.GetComponents(type); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return gameObject.GetComponentsInParent<T>(includeInactive); }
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
        public Coroutine StartCoroutine(string methodName)
        {
            var m = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }
        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }
        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.Root == routine); }
        public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }
        public static void print(object message) { Debug.Log(message); }
    }
}
