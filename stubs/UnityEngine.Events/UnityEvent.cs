// Stand-in for the Unity engine (UnityEngine.Events): runtime listeners only, no persistent calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        private List<Delegate> m_Calls;
        protected List<Delegate> Calls
        {
            get
            {
                if (m_Calls == null)
                    m_Calls = new List<Delegate>();
                return m_Calls;
            }
        }

        public void RemoveAllListeners()
        {
            Calls.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            Calls.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in Calls.ToArray())
                call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            Calls.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls.ToArray())
                call(arg0);
        }
    }
}
