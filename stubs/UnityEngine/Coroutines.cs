// Stand-in for the engine's coroutine scheduler: a coroutine runs to its first yield at once, then resumes
// in the frame loop when what it yielded (a frame, a coroutine, a custom yield instruction or an async
// operation) is done.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitingFor;
        internal bool done;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Clear() { running.Clear(); }

        /// <summary>
        /// Starts even when the owner's object is inactive, where Unity logs an error and starts
        /// nothing; here such a coroutine is only dropped at the next Resume.
        /// </summary>
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            running.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { Finish(c); return; }
            object y = c.routine.Current;
            if (y is IEnumerator nested && !(y is CustomYieldInstruction))
            {
                Coroutine child = new Coroutine { owner = c.owner, routine = nested };
                c.waitingFor = child;
                running.Add(child);
                Step(child);
                return;
            }
            c.waitingFor = y;
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            running.Remove(c);
        }

        static bool Ready(Coroutine c)
        {
            switch (c.waitingFor)
            {
                case Coroutine other: return other.done;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        /// <summary>Resumes each coroutine whose yield is done, after Update as the engine does.</summary>
        internal static void Resume()
        {
            foreach (Coroutine c in running.ToList())
            {
                if (c.done || !running.Contains(c)) continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (Ready(c)) Step(c);
            }
        }

        internal static void StopAll(MonoBehaviour owner) { foreach (Coroutine c in running.Where(c => c.owner == (object)owner).ToList()) Finish(c); }
    }
}
