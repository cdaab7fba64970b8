// Stand-in for the Unity engine: Debug, Animator, Camera, Canvas, Screen, SystemInfo, Gizmos.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine(message); }
        public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Out.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { LogError(exception); }
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();
        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name)
                h = (h ^ c) * 16777619;
            return (int)h;
        }
        public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }
        public void SetBool(string name, bool value) { parameters[StringToHash(name)] = value; }
        public void SetInteger(string name, int value) { parameters[StringToHash(name)] = value; }
        public void SetTrigger(string name) { parameters[StringToHash(name)] = true; }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            layer = Math.Max(layer, 0);
            float t = float.IsNegativeInfinity(normalizedTime) ? (states.TryGetValue(layer, out var s) && s.shortNameHash == stateNameHash ? s.normalizedTime : 0f) : normalizedTime;
            states[layer] = new AnimatorStateInfo { shortNameHash = stateNameHash, normalizedTime = t };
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
        public static Camera main
        {
            get
            {
                Camera[] cams = GameObject.AllLive.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Camera>()).Where(c => c.enabled).ToArray();
                return cams.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cams.FirstOrDefault();
            }
        }
        /// <summary>
        /// Always returns a straight-down ray from height 1000 above the point's x and y, whatever
        /// the camera's position or projection; Unity instead casts the ray from the camera through
        /// that screen pixel.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position) { return new Ray(new Vector3(position.x, 1000f, position.y), Vector3.down); }
        public Vector3 WorldToScreenPoint(Vector3 position) { return new Vector3(position.x, position.z, 1000f - position.y); }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed, settable 720 in this stub, while Unity's Screen.height is read-only and reports
        /// the real window height.
        /// </summary>
        public static int height { get; set; } = 720;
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
        /// <summary>
        /// Draws nothing in this stub; Unity draws the wire sphere in the Scene view.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
}
