// Stand-in for the engine's coroutine scheduler and yield instructions: a coroutine runs to its first
// yield at once, then resumes in the frame loop when what it yielded is done.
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
        internal Coroutine parent;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    internal static class Coroutines
    {
        internal enum Phase { FixedUpdate, Update, EndOfFrame }
        static readonly List<Coroutine> running = new List<Coroutine>();
        class Until { public float time; }

        internal static void Clear() { running.Clear(); }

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
            if (y is WaitForSeconds w) y = new Until { time = Time.time + w.seconds };
            else if (y is IEnumerator nested && !(y is CustomYieldInstruction))
            {
                Coroutine child = new Coroutine { owner = c.owner, routine = nested, parent = c };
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

        static bool Ready(Coroutine c, Phase phase)
        {
            switch (c.waitingFor)
            {
                case WaitForFixedUpdate _: return phase == Phase.FixedUpdate;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case Until u: return phase == Phase.Update && Time.time >= u.time;
                case Coroutine other: return phase == Phase.Update && other.done;
                case CustomYieldInstruction cy: return phase == Phase.Update && !cy.keepWaiting;
                case AsyncOperation op: return phase == Phase.Update && op.isDone;
                default: return phase == Phase.Update;
            }
        }

        internal static void Resume(Phase phase)
        {
            foreach (Coroutine c in running.ToList())
            {
                if (c.done || !running.Contains(c)) continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (Ready(c, phase)) Step(c);
            }
        }

        internal static void Stop(MonoBehaviour owner, object key)
        {
            foreach (Coroutine c in running.Where(c => c.owner == (object)owner && (c == key || c.routine == key || (key is string s && c.routine.GetType().Name.Contains("<" + s + ">")))).ToList())
                StopTree(c);
        }
        static void StopTree(Coroutine c)
        {
            Finish(c);
            if (c.waitingFor is Coroutine child && child.parent == c) StopTree(child);
        }
        internal static void StopAll(MonoBehaviour owner) { foreach (Coroutine c in running.Where(c => c.owner == (object)owner).ToList()) Finish(c); }
    }
}
