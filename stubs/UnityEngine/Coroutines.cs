// Stand-in for the Unity engine: coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal object wait;
        internal float waitUntil;
        internal int resumeFrame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>
    /// This derives from YieldInstruction here; in Unity it is a CustomYieldInstruction, so it is
    /// also an IEnumerator with keepWaiting.
    /// </summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    internal static class Coroutines
    {
        static readonly List<Coroutine> active = new List<Coroutine>();
        static bool inEndOfFrame;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            active.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in active.ToArray())
                if (ReferenceEquals(c.owner, owner) && match(c))
                    Finish(c);
        }

        internal static void Clear() { active.Clear(); }

        static void Finish(Coroutine c)
        {
            c.done = true;
            active.Remove(c);
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0)
                {
                    Finish(c);
                    foreach (Coroutine waiter in active.ToArray())
                        if (waiter.wait == c && !inEndOfFrame && waiter.owner != null && waiter.owner.gameObject.activeInHierarchy)
                            Advance(waiter);
                    return;
                }
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.done)
                    return;
                if (!more)
                {
                    c.stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator inner)
                {
                    c.stack.Push(inner);
                    continue;
                }
                c.wait = y;
                c.resumeFrame = Time.frameCount + (y is WaitForEndOfFrame && !inEndOfFrame ? 0 : 1);
                if (y is WaitForSeconds w)
                    c.waitUntil = Time.time + w.m_Seconds;
                else if (y is WaitForSecondsRealtime r)
                    c.waitUntil = Time.unscaledTime + r.waitTime;
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (Time.frameCount < c.resumeFrame || (c.wait is WaitForEndOfFrame) != endOfFrame)
                return false;
            if (c.wait is WaitForSeconds)
                return Time.time + 1e-5f >= c.waitUntil;
            if (c.wait is WaitForSecondsRealtime)
                return Time.unscaledTime + 1e-5f >= c.waitUntil;
            if (c.wait is AsyncOperation op)
                return op.isDone;
            if (c.wait is Coroutine other)
                return other.done;
            return true;
        }

        internal static void Tick(bool endOfFrame)
        {
            inEndOfFrame = endOfFrame;
            foreach (Coroutine c in active.ToArray())
            {
                if (c.done || !Ready(c, endOfFrame))
                    continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy)
                    Finish(c);
                else
                    Advance(c);
            }
            inEndOfFrame = false;
        }
    }
}
