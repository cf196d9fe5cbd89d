/*
 * Runs one ScriptFunction copy created by Invoke and acts as its executor. It queues the triggers
 * fired during execution and processes them on each Update. Once the copy stops executing, it
 * reads the return-port values. Instances come from a static locked pool through Get and go back
 * through Release, which disposes the copy, so an invocation must not be used after it is
 * released. Results are computed on first access after Finished and then cached.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CytaZa
{
    public class ScriptInvocation : IScriptExecutor
    {
        private static Queue<ScriptInvocation> s_pool = new Queue<ScriptInvocation>();

        public bool Finished
        {
            // Also true after Release, because the function reference is cleared.
            get { return function == null || !function.IsExecuting; }
        }

        public int ResultCount
        {
            get
            {
                // Results stay null while the function runs, so each access tries again until it
                // has finished.
                if (results == null)
                {
                    GetFunctionResults();
                }

                return (results != null) ? results.Length : 0;
            }
        }

        public object Result
        {
            get
            {
                if (results == null)
                {
                    GetFunctionResults();
                }
                
                return (results != null && results.Length > 0) ? results[0] : 0;
            }
        }

        public object[] Results
        {
            get
            {
                if (results == null)
                {
                    GetFunctionResults();
                }

                return results;
            }
        }

        private ScriptFunction function;
        private object[] results;

        private Queue<TriggerPort> triggerQueue = new Queue<TriggerPort>();

        private ScriptInvocation(ScriptFunction function)
        {
            SetFunction(function);
        }

        private void SetFunction(ScriptFunction function)
        {
            this.function = function;
            this.results = null;
        }

        private void GetFunctionResults()
        {
            // Returning early leaves results null, so nothing stale is cached before the run ends.
            if (Finished == false)
            {
                return;
            }

            var returnPorts = this.function.ReturnPorts;

            if (returnPorts != null)
            {
                this.results = new object[returnPorts.Length];

                for (int i = 0; i < returnPorts.Length; i++)
                {
                    this.results[i] = returnPorts[i].OutputPort.GetValue();
                }
            }
            else
            {
                this.results = new object[0];
            }
        }

        /// <summary>
        /// Disposes the function copy, clears results and queued triggers, then returns this
        /// instance to the shared pool.
        /// </summary>
        public void Release()
        {
            if (function != null)
            {
                function.Dispose();
                function = null;
            }

            results = null;

            triggerQueue.Clear();

            lock (s_pool)
            {
                s_pool.Enqueue(this);
            }
        }

        public object GetResult(int index)
        {
            if (results == null)
            {
                GetFunctionResults();
            }

            if (results != null && index >= 0 && index < results.Length)
            {
                return results[index];
            }

            return null;
        }

        /// <summary>
        /// Returns default(T) if the run has not finished, the index is out of range, or the value
        /// is not a T.
        /// </summary>
        public T GetResult<T>(int index)
        {
            if (results == null)
            {
                GetFunctionResults();
            }

            if (results != null && index >= 0 && index < results.Length)
            {
                if (results[index] is T)
                {
                    return (T)results[index];
                }
            }

            return default(T);
        }

        /// <summary>
        /// Advances the stage first, then processes the triggers it queued.
        /// </summary>
        internal void Update(float dt)
        {
            function.Update(dt);
            ExecuteTriggers();
        }

        /// <summary>
        /// Reuses a pooled instance when one is available, resetting its function and results. Get
        /// and Release both lock the pool.
        /// </summary>
        internal static ScriptInvocation Get(ScriptFunction function)
        {
            lock (s_pool)
            {
                if (s_pool.Count > 0)
                {
                    var obj = s_pool.Dequeue();
                    obj.SetFunction(function);
                    return obj;
                }
            }

            return new ScriptInvocation(function);
        }

        /// <summary>
        /// Each trigger is peeked, processed, then dequeued. A breakpoint pause during processing
        /// leaves it at the head to run again on the next Update. Triggers queued while processing
        /// run in the same loop.
        /// </summary>
        private void ExecuteTriggers()
        {
            try
            {
                while (triggerQueue.Count > 0)
                {
                    if (ScriptDebugger.IsBreakpointPause == true)
                    {
                        break;
                    }

                    var trigger = triggerQueue.Peek();
                    trigger.ProcessTriggers(this);

                    if (ScriptDebugger.IsBreakpointPause == true)
                    {
                        break;
                    }

                    if (triggerQueue.Count > 0)
                    {
                        triggerQueue.Dequeue();
                    }
                }
            }
            catch (OverthrowException e)
            {
                // Unwraps the exception so the caller sees the inner one.
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Called during execution to schedule a trigger for the next ExecuteTriggers pass.
        /// </summary>
        void IScriptExecutor.AddTriggerToQueue(TriggerPort trigger)
        {
            triggerQueue.Enqueue(trigger);
        }
    }
}
