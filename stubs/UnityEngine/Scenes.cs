// Stand-in for the Unity engine: scenes (built by host-registered builders), AsyncOperation, Resources, Application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        internal int startFrame;
        internal SceneManagement.LoadSceneMode mode;
        public bool isDone { get; internal set; }
        public float progress { get { return isDone ? 1f : 0.9f; } }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
    }

    public static class Resources
    {
        static readonly List<Object> assets = new List<Object>();
        public static void Register(Object asset) { assets.Add(asset); }
        internal static void Clear() { assets.Clear(); }
        public static T[] LoadAll<T>(string path) where T : Object { return assets.Where(a => a != null && a is T).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path, Type systemTypeInstance) { return assets.Where(a => a != null && systemTypeInstance.IsInstanceOfType(a)).ToArray(); }
        public static T Load<T>(string path) where T : Object { return LoadAll<T>(path).FirstOrDefault(a => a.name == path || path.EndsWith("/" + a.name)); }
    }

    public static class Application
    {
        static string persistent;
        public static string persistentDataPath
        {
            get { return Directory.CreateDirectory(persistent ?? (persistent = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData"))).FullName; }
            set { persistent = value; }
        }
        public static string dataPath { get { return Directory.GetCurrentDirectory(); } }
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public bool isLoaded { get { return !string.IsNullOrEmpty(name); } }
        public bool IsValid() { return isLoaded; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<AsyncOperation> pending = new List<AsyncOperation>();
        static string active = "";
        internal static float loadTime;

        public static void RegisterScene(string name, Action build) { builders[name] = build; }
        public static Scene GetActiveScene() { return new Scene { name = active }; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!builders.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered.");
                return;
            }
            if (mode == LoadSceneMode.Single)
                foreach (GameObject go in GameObject.AllLive.ToArray())
                    if (go.transform.parent == null && !go.keptOnLoad)
                        Lifecycle.DestroyNow(go);
            active = sceneName;
            loadTime = Time.time;
            build?.Invoke();
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered.");
                return null;
            }
            var op = new AsyncOperation { sceneName = sceneName, startFrame = Time.frameCount, mode = mode };
            pending.Add(op);
            return op;
        }

        internal static void LoadPending()
        {
            foreach (AsyncOperation op in pending.ToArray())
            {
                if (op.startFrame >= Time.frameCount || !op.allowSceneActivation)
                    continue;
                pending.Remove(op);
                LoadScene(op.sceneName, op.mode);
                op.isDone = true;
            }
        }

        internal static void Clear()
        {
            pending.Clear();
            active = "";
            loadTime = 0f;
        }
    }
}
