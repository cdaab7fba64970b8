// Stand-in for the Unity engine: Debug, Animator, Camera, Canvas, Screen, Cursor, SystemInfo, Gizmos.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine(message); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Console.Out.WriteLine("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { LogError(exception); }
        public static void LogException(Exception exception, Object context) { LogError(exception); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) { return Animator.StringToHash(name) == shortNameHash || Animator.StringToHash("Base Layer." + name) == fullPathHash; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name)
                h = (h ^ c) * 16777619;
            return (int)h;
        }

        T Get<T>(int id) { return parameters.TryGetValue(id, out object v) && v is T t ? t : default(T); }
        public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { parameters[id] = value; }
        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
        public float GetFloat(int id) { return Get<float>(id); }
        public void SetBool(string name, bool value) { parameters[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { parameters[id] = value; }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetInteger(string name, int value) { parameters[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { parameters[id] = value; }
        public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
        public int GetInteger(int id) { return Get<int>(id); }
        public void SetTrigger(string name) { parameters[StringToHash(name)] = true; }
        public void SetTrigger(int id) { parameters[id] = true; }
        public void ResetTrigger(string name) { parameters[StringToHash(name)] = false; }
        public void ResetTrigger(int id) { parameters[id] = false; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            layer = Math.Max(layer, 0);
            float t = float.IsNegativeInfinity(normalizedTime) ? (states.TryGetValue(layer, out var s) && s.shortNameHash == stateNameHash ? s.normalizedTime : 0f) : normalizedTime;
            states[layer] = new AnimatorStateInfo { shortNameHash = stateNameHash, fullPathHash = stateNameHash, normalizedTime = t };
        }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return states.TryGetValue(layerIndex, out var s) ? s : default(AnimatorStateInfo); }

        void Update()
        {
            foreach (int layer in states.Keys.ToArray())
            {
                AnimatorStateInfo s = states[layer];
                s.normalizedTime += Time.deltaTime * speed;
                states[layer] = s;
            }
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public static Camera main
        {
            get
            {
                Camera[] cams = GameObject.AllLive.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Camera>()).Where(c => c.enabled).ToArray();
                return cams.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cams.FirstOrDefault();
            }
        }
        public Ray ScreenPointToRay(Vector3 position) { return new Ray(new Vector3(position.x, 1000f, position.y), Vector3.down); }
        public Vector3 WorldToScreenPoint(Vector3 position) { return new Vector3(position.x, position.z, 1000f - position.y); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return new Vector3(position.x, 1000f - position.z, position.y); }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public int sortingOrder { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType
        {
            get { return EngineLoop.commandLineArgs.Any(a => a == "-batchmode" || a == "-nographics") ? GraphicsDeviceType.Null : GraphicsDeviceType.OpenGLCore; }
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
}
