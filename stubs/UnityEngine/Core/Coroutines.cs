// Stand-in for the Unity engine: coroutines and yield instructions (WaitForSeconds, WaitForEndOfFrame, CustomYieldInstruction, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityStub;

namespace UnityEngine
{
    public partial class YieldInstruction { }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction { }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    /// <summary>An operation running in the background; done when <see cref="isDone"/>.</summary>
    public partial class AsyncOperation : YieldInstruction
    {
        private volatile bool m_Done;
        internal Func<bool> m_Poll;

        public bool isDone { get { if (!m_Done && m_Poll != null && m_Poll()) Finish(); return m_Done; } }
        /// <summary>
        /// Progress here is only ever 0 or 1, depending on whether the operation has finished,
        /// while Unity reports intermediate values between 0 and 1 as the operation runs.
        /// </summary>
        public float progress => m_Done ? 1f : 0f;
        internal void Finish() => m_Done = true;
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Root;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal bool Done;
        internal object Wait;          // what the routine waits for
        internal int ResumeFrame;      // for yield null
        internal float ResumeTime;     // for WaitForSeconds
        internal bool EndOfFrame;
    }
}

namespace UnityStub
{
    using UnityEngine;

    /// <summary>The coroutine scheduler of the player loop.</summary>
    internal static class Coroutines
    {
        internal static readonly List<Coroutine> All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.m_Destroyed || !owner.m_GameObject.IsLive)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { Owner = owner, Root = routine };
            co.Stack.Push(routine);
            All.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine c in All.ToArray())
                if (c.Owner == (object)owner && which(c)) { c.Done = true; All.Remove(c); }
        }

        /// <summary>Runs the routine until it waits for something or ends.</summary>
        private static void Advance(Coroutine co)
        {
            co.Wait = null; co.EndOfFrame = false;
            while (!co.Done)
            {
                IEnumerator top = co.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.Owner);
                    Finish(co);
                    return;
                }
                if (co.Done) return; // stopped from inside
                if (!moved)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                switch (y)
                {
                    case null:
                        co.Wait = co; co.ResumeFrame = Time.frameCount + 1; return;
                    case WaitForSeconds w:
                        co.Wait = w; co.ResumeTime = Time.time + w.m_Seconds; return;
                    case WaitForEndOfFrame _:
                        co.Wait = y; co.EndOfFrame = true; return;
                    case Coroutine c:
                        co.Wait = c; if (c.Done) co.ResumeFrame = Time.frameCount + 1; return;
                    case AsyncOperation a:
                        co.Wait = a; co.ResumeFrame = Time.frameCount + 1; return;
                    case IEnumerator e:
                        if (e is CustomYieldInstruction cy && !cy.keepWaiting) continue;
                        co.Stack.Push(e);
                        if (e is CustomYieldInstruction) { co.Wait = e; return; }
                        continue;
                    default:
                        co.Wait = co; co.ResumeFrame = Time.frameCount + 1; return;
                }
            }
        }

        private static void Finish(Coroutine co)
        {
            co.Done = true;
            All.Remove(co);
        }

        private static bool Ready(Coroutine co)
        {
            switch (co.Wait)
            {
                case Coroutine c when c != co: return c.Done && Time.frameCount >= co.ResumeFrame;
                case WaitForSeconds _: return Time.time >= co.ResumeTime;
                case AsyncOperation a: return a.isDone && Time.frameCount >= co.ResumeFrame;
                case CustomYieldInstruction cy:
                    if (cy.keepWaiting) return false;
                    co.Stack.Pop(); // the instruction is finished; resume its caller
                    return true;
                default: return Time.frameCount >= co.ResumeFrame;
            }
        }

        /// <summary>Resumes the routines whose wait is over (after Update).</summary>
        internal static void Run()
        {
            foreach (Coroutine co in All.ToArray())
            {
                if (co.Done || co.EndOfFrame) continue;
                if (co.Owner.m_Destroyed) { Finish(co); continue; }
                bool ready;
                try { ready = Ready(co); }
                catch (Exception e) { Debug.LogException(e, co.Owner); Finish(co); continue; }
                if (ready) Advance(co);
            }
        }

        /// <summary>Resumes the routines waiting for the end of the frame.</summary>
        internal static void RunEndOfFrame()
        {
            foreach (Coroutine co in All.ToArray())
                if (!co.Done && co.EndOfFrame && !co.Owner.m_Destroyed) Advance(co);
        }
    }
}
