// Stand-in for the Unity engine: the frame loop (the stand-in's own API), lifecycle calls, Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public static float frameTime = 0.02f;
        public static string[] commandLineArgs = Environment.GetCommandLineArgs();
        public static event Action onFrameStart;
        public static event Action onReset;
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();

        internal static void QueueDestroy(Object obj, float due) { destroys.Add(new KeyValuePair<Object, float>(obj, due)); }

        static Behaviour[] LiveBehaviours()
        {
            return GameObject.AllLive.ToArray().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<Behaviour>().ToArray()).ToArray();
        }

        static void RunAll(int method)
        {
            foreach (Behaviour b in LiveBehaviours())
                if (b.started && b.isActiveAndEnabled)
                    Lifecycle.Invoke(b, method);
        }

        public static void Step()
        {
            onFrameStart?.Invoke();
            Input.BeginFrame();
            foreach (Behaviour b in LiveBehaviours())
            {
                if (b.started || !b.awoken || !b.isActiveAndEnabled)
                    continue;
                b.started = true;
                if (Lifecycle.Invoke(b, Lifecycle.Start) is IEnumerator routine && b is MonoBehaviour mb)
                    mb.StartCoroutine(routine);
            }
            // FixedUpdate runs exactly once per frame with the same Time.deltaTime; Unity runs it
            // zero or more times per frame at a fixed timestep.
            RunAll(Lifecycle.FixedUpdate);
            RunAll(Lifecycle.Update);
            Coroutines.Tick(false);
            RunAll(Lifecycle.LateUpdate);
            Coroutines.Tick(true);
            // Due destroys happen after the end-of-frame coroutines; Unity destroys objects after
            // the Update loop and before rendering, so before WaitForEndOfFrame resumes.
            foreach (var d in destroys.ToArray())
            {
                if (d.Value > Time.time)
                    continue;
                destroys.Remove(d);
                Lifecycle.DestroyNow(d.Key);
            }
            SceneManager.LoadPending();
            Time.frameCount++;
            Time.unscaledTime += frameTime;
            Time.time += frameTime * Time.timeScale;
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
                Step();
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames = 2000)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                Step();
            return condition();
        }

        public static void Reset()
        {
            foreach (GameObject go in GameObject.AllLive.ToArray())
                if (go.transform.parent == null)
                    Lifecycle.DestroyNow(go);
            foreach (GameObject go in GameObject.AllLive.ToArray())
                Lifecycle.DestroyNow(go);
            Resources.Clear();
            destroys.Clear();
            Coroutines.Clear();
            SceneManager.Clear();
            Input.Clear();
            Random.Reset();
            Time.time = Time.unscaledTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            onReset?.Invoke();
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// Fixed per frame: frameTime scaled by timeScale, whatever real time passed; in Unity it
        /// is the measured length of the last frame.
        /// </summary>
        public static float deltaTime { get { return EngineLoop.frameTime * timeScale; } }
        public static float unscaledDeltaTime { get { return EngineLoop.frameTime; } }
    }

    internal static class Lifecycle
    {
        internal const int Awake = 0, OnEnable = 1, Start = 2, Update = 3, LateUpdate = 4, FixedUpdate = 5, OnDisable = 6, OnDestroy = 7;
        static readonly string[] names = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "FixedUpdate", "OnDisable", "OnDestroy" };
        static readonly Dictionary<Type, MethodInfo[]> cache = new Dictionary<Type, MethodInfo[]>();

        internal static object Invoke(Object target, int method)
        {
            Type type = target.GetType();
            if (!cache.TryGetValue(type, out MethodInfo[] methods))
            {
                methods = new MethodInfo[names.Length];
                for (int i = 0; i < names.Length; i++)
                    for (Type t = type; t != typeof(Object) && methods[i] == null; t = t.BaseType)
                        methods[i] = t.GetMethod(names[i], BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                cache[type] = methods;
            }
            if (methods[method] == null)
                return null;
            try
            {
                return methods[method].Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void Activate(Component c)
        {
            if (!(c is Behaviour b) || b.destroyed)
                return;
            if (!b.awoken)
            {
                b.awoken = true;
                Invoke(b, Awake);
            }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
                Invoke(b, OnEnable);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (active)
                    Activate(c);
                else if (c is Behaviour b && b.awoken && !b.destroyed)
                {
                    if (b.enabled)
                        Invoke(b, OnDisable);
                    if (b is MonoBehaviour mb)
                        mb.StopAllCoroutines();
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    HierarchyActiveChanged(child.gameObject, active);
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c is Behaviour b && b.awoken)
            {
                if (active && b.enabled)
                    Invoke(b, OnDisable);
                Invoke(b, OnDestroy);
                if (b is MonoBehaviour mb)
                    mb.StopAllCoroutines();
            }
            c.destroyed = true;
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
                return;
            if (obj is GameObject go)
            {
                bool active = go.activeInHierarchy;
                foreach (Component c in go.components.ToArray())
                    DestroyComponent(c, active);
                foreach (Transform child in go.transform.children.ToArray())
                    DestroyNow(child.gameObject);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                GameObject.AllLive.Remove(go);
            }
            else if (obj is Transform)
                Debug.LogError("Destroying the transform component is not permitted.");
            else if (obj is Component comp)
            {
                DestroyComponent(comp, comp.gameObject.activeInHierarchy);
                comp.gameObject.components.Remove(comp);
            }
            else
            {
                Invoke(obj, OnDisable);
                Invoke(obj, OnDestroy);
                obj.destroyed = true;
            }
        }
    }
}
