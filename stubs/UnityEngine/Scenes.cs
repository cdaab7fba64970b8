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
    }

    public static class Resources
    {
        static readonly List<Object> assets = new List<Object>();
        public static void Register(Object asset) { assets.Add(asset); }
        internal static void Clear() { assets.Clear(); }
        public static T[] LoadAll<T>(string path) where T : Object { return assets.Where(a => a != null && a is T).Cast<T>().ToArray(); }
    }

    public static class Application
    {
        static string persistent;
        public static string persistentDataPath
        {
            // A PersistentData folder under the current directory in this stub; Unity picks a
            // per-platform user data path.
            get { return Directory.CreateDirectory(persistent ?? (persistent = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData"))).FullName; }
            set { persistent = value; }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<AsyncOperation> pending = new List<AsyncOperation>();
        static string active = "";

        public static void RegisterScene(string name, Action build) { builders[name] = build; }
        public static Scene GetActiveScene() { return new Scene { name = active }; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        /// <summary>
        /// Builds the scene at once by running its registered builder, while Unity finishes a
        /// synchronous LoadScene on the next frame.
        /// </summary>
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
        }
    }
}
