// Stand-in for the engine's UnityEvent: listeners added in code, and the persistent calls a scene
// file holds (a target object and a method name), which Instantiate points at the copied objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        List<(Object target, string method)> persistent = new List<(Object, string)>();

        /// <summary>Adds a call saved with the scene: the named method of target, given the event's argument if it takes one.</summary>
        public void AddPersistentListener(Object target, string methodName) { persistent.Add((target, methodName)); }

        protected void InvokePersistent(object[] args)
        {
            foreach ((Object target, string method) in persistent.ToList())
            {
                if (target == null) continue;
                MethodInfo m = Lifecycle.Find(target.GetType(), method, args.Length) ?? Lifecycle.Find(target.GetType(), method, 0);
                m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
            }
        }

        /// <summary>A copy for an instantiated object: persistent calls only, aimed at the copies of their targets.</summary>
        internal UnityEventBase CopyFor(Func<Object, Object> map)
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            copy.persistent = persistent.Select(p => (map(p.target), p.method)).ToList();
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void Invoke() { InvokePersistent(new object[0]); }
    }

    public abstract class UnityEvent<T0> : UnityEventBase
    {
        event UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) { calls += call; }
        public void Invoke(T0 arg0) { InvokePersistent(new object[] { arg0 }); calls?.Invoke(arg0); }
    }
}
