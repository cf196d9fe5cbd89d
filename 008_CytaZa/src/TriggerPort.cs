/*
 * A trigger port on a script node that holds an ordered list of target actions and fires them as
 * one run. Trigger marks the port busy, picks a callstack, and queues the port on an executor;
 * ProcessTriggers then executes the targets. If a breakpoint pauses the run, ProcessTriggers
 * resumes from the next target on its next call. Each executed action reports back through
 * TriggerAction_Executed, and when every target has reported, OnCompleted notifies the parent
 * action and Completed subscribers. Targets are saved as comma-separated node IDs; IDs that cannot
 * be resolved yet are held as delayed binds until LateBindings resolves them.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace CytaZa
{
    public class TriggerPort
    {
        /// <summary>
        /// Holds the ID of a target node that could not be resolved yet; LateBindings looks it up
        /// later.
        /// </summary>
        private class DelayedBind
        {
            public ulong nodeID;

            public DelayedBind(ulong nodeID)
            {
                this.nodeID = nodeID;
            }
        }

        public delegate void CompletedCallback(TriggerPort trigger);

        internal ScriptNode parentNode = null;
        internal int portIndex = 0;
        internal string fieldName = null;
        internal string displayName = null;
        internal string description = null;

        /// <summary>
        /// Targets run in list order. AddAction keeps this list free of duplicates and of the
        /// parent node.
        /// </summary>
        private List<ScriptAction> triggerActions = new List<ScriptAction>();
        private List<DelayedBind> delayedBinds = null;
        private bool isProcessing = false;
        /// <summary>
        /// Index where ProcessTriggers resumes after a breakpoint pause; 0 means start from the
        /// first target.
        /// </summary>
        private int abortedAtIndex = 0;
        /// <summary>
        /// Number of targets still expected to report back in the current run.
        /// </summary>
        private int waitingExecutes = 0;
        /// <summary>
        /// Chosen on the first Trigger call and reused afterwards; Reset does not clear it.
        /// </summary>
        private ScriptCallstack callstack = null;

        private CompletedCallback completedInvoker = null;


        public ScriptNode ParentNode
        {
            get { return parentNode; }
        }

        public string FieldName
        {
            get { return fieldName; }
        }

        public string DisplayName
        {
            get { return displayName; }
        }

        public string ConnectString
        {
            get { return ScriptUtility.GetConnectionString(parentNode, fieldName); }
        }

        public string Description
        {
            get { return description; }
        }

        public int TriggerCount
        {
            get { return triggerActions.Count; }
        }

        public IEnumerable<ScriptAction> TriggerActions
        {
            get { return triggerActions; }
        }

        public bool IsProcessing
        {
            get { return isProcessing; }
        }

        public bool IsCompleted
        {
            get { return !isProcessing; }
        }

        public event CompletedCallback Completed
        {
            add { completedInvoker += value; }
            remove { completedInvoker -= value; }
        }


        /// <summary>
        /// Ignores the parent node and any action already present. A successful add also registers
        /// this port on the action and marks the parent node modified.
        /// </summary>
        public void AddAction(ScriptAction action)
        {
            if (action != parentNode && !triggerActions.Contains(action))
            {
                triggerActions.Add(action);
                action.RegisterTrigger(this);

                parentNode.SetModifiedInternal();
            }
        }

        /// <summary>
        /// Unregisters the action and marks the parent modified only if it was actually in the
        /// list.
        /// </summary>
        public void RemoveAction(ScriptAction action)
        {
            if (triggerActions.Remove(action))
            {
                action.UnregisterTrigger(this);

                parentNode.SetModifiedInternal();
            }
        }

        /// <summary>
        /// Also drops pending delayed binds, so a later LateBindings call cannot bring back any
        /// removed targets.
        /// </summary>
        public void ClearActions()
        {
            for (int i = 0; i < triggerActions.Count; i++)
            {
                triggerActions[i].UnregisterTrigger(this);
            }

            triggerActions.Clear();

            if (delayedBinds != null)
            {
                delayedBinds.Clear();
                delayedBinds = null;
            }

            parentNode.SetModifiedInternal();
        }

        /// <summary>
        /// Resolves delayed IDs against the parent's stage. When idMap is given, each ID is
        /// translated first, and IDs missing from the map are dropped. For example, with idMap
        /// {5→12}, delayed 5 binds node 12 and delayed 7 is discarded. Nodes that are missing, or
        /// are not actions, are dropped too, and the pending list is always cleared.
        /// </summary>
        internal void LateBindings(Dictionary<ulong, ulong> idMap = null)
        {
            if (delayedBinds != null)
            {
                foreach (DelayedBind bind in delayedBinds)
                {
                    ulong actionID = bind.nodeID;

                    if (idMap == null || idMap.TryGetValue(actionID, out actionID))
                    {
                        ScriptNode action = parentNode.Stage.FindNode(actionID);

                        if (action != null)
                        {
                            ScriptAction act = action as ScriptAction;

                            if (act != null)
                            {
                                triggerActions.Add(act);
                                act.RegisterTrigger(this);
                            }
                        }
                    }
                }

                delayedBinds.Clear();
                delayedBinds = null;
            }
        }

        /// <summary>
        /// Executes targets in order starting at the saved resume index. If a breakpoint pauses
        /// after target i, the next call starts at i + 1. For example, with 4 targets and a pause
        /// after index 1, the next call runs indexes 2 and 3.
        /// </summary>
        internal void ProcessTriggers(IScriptExecutor executor)
        {
            int startIndex = abortedAtIndex;
            abortedAtIndex = 0;

            for (int i = startIndex; i < triggerActions.Count; i++)
            {
                triggerActions[i].Execute(executor, this, callstack);

                // If the action requested a break because of a breakpoint, we need to abort and we'll resume next frame
                if (ScriptDebugger.IsBreakpointPause)
                {
                    abortedAtIndex = i + 1;
                    return;
                }
            }
        }

        [Obsolete("Remove in CytaZa 0.15")]
        public bool Trigger()
        {
            ScriptAction action = parentNode as ScriptAction;

            if (action != null)
            {
                return Trigger(action.CurrentExecutor);
            }
            else
            {
                Debug.LogError("[CYTAZA] Unable to use Trigger() without script executor in trigger ports anymore, unless it's attached to an action.\nEvents must be converted to the new format.");
                return false;
            }
        }

        /// <summary>
        /// Returns false if a run is already in progress, so the port cannot be re-entered.
        /// Otherwise it returns true, either after queueing the port or after completing at once
        /// when there are no targets.
        /// </summary>
        public bool Trigger(IScriptExecutor executor)
        {
            if (!isProcessing)
            {
                if (triggerActions.Count > 0)
                {
                    isProcessing = true;

                    // The callstack comes from the parent action, or from a function entry event.
                    // Failing both, a new callstack is started with the parent node pushed onto
                    // it.
                    if (callstack == null)
                    {
                        ScriptAction action = parentNode as ScriptAction;

                        if (action != null)
                        {
                            callstack = action.callstack;
                        }
                        else
                        {
                            FunctionEntryScriptEvent entryEvent = parentNode as FunctionEntryScriptEvent;

                            if (entryEvent != null)
                            {
                                callstack = entryEvent.callstack;
                            }
                            else
                            {
                                callstack = new ScriptCallstack();
                                callstack.Push(parentNode);
                            }
                        }
                    }

                    // One report is expected per target before the run counts as complete.
                    waitingExecutes = triggerActions.Count;
                    executor.AddTriggerToQueue(this);
                }
                else
                {
                    // Needed so that IsProcessing/Completed have correct values even with no actions
                    isProcessing = true;
                    OnCompleted();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Coroutine that yields once per frame until the run completes. If Trigger returns false
        /// because a run is already active, it ends at once without waiting.
        /// </summary>
        public IEnumerator TriggerRoutine(IScriptExecutor executor)
        {
            if (Trigger(executor))
            {
                while (isProcessing)
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Counts reports, not particular actions. For example, with 3 targets the run completes on
        /// the third report, whichever action sends it.
        /// </summary>
        internal void TriggerAction_Executed(ScriptAction action)
        {
            waitingExecutes--;

            if (waitingExecutes <= 0)
                OnCompleted();
        }

        private void OnCompleted()
        {
            // The guard makes completion fire once per run. The flag is cleared before any
            // callbacks run, so a callback may start a new run.
            if (isProcessing)
            {
                isProcessing = false;

                // This section is for ScriptControl, to tell state is complete!
                ScriptAction parentAction = parentNode as ScriptAction;

                if (parentAction != null)
                {
                    parentAction.TriggerPort_Completed(this);
                }

                // Copying to a local means the delegate being invoked is fixed, even if a callback
                // subscribes or unsubscribes during the call.
                CompletedCallback invoker = completedInvoker;

                if (invoker != null)
                    invoker(this);
            }
        }

        /// <summary>
        /// Clears only the run state. The targets and the cached callstack are kept; subscribers
        /// are kept too unless resetInvoker is true.
        /// </summary>
        public void Reset(bool resetInvoker)
        {
            isProcessing = false;
            abortedAtIndex = 0;
            waitingExecutes = 0;

            if (resetInvoker)
            {
                completedInvoker = null;
            }
        }

        /// <summary>
        /// Text is a list of decimal node IDs, such as "3,7,12". Empty entries and non-numeric
        /// entries are skipped. IDs that are not found, and every ID when delayBind is true, go to
        /// the delayed list; nodes that exist but are not actions are dropped.
        /// </summary>
        public void Parse(ScriptStage stage, string text, bool delayBind = false)
        {
            triggerActions.Clear();
            if (String.IsNullOrEmpty(text))
            {
                return;
            }

            string[] strSet = text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            ulong id;

            foreach (var strEl in strSet)
            {
                if (ulong.TryParse(strEl, out id))
                {
                    ScriptNode action = delayBind ? null : stage.FindNode(id);

                    if (action != null)
                    {
                        ScriptAction act = action as ScriptAction;

                        if (act != null)
                        {
                            triggerActions.Add(act);
                            act.RegisterTrigger(this);
                        }
                    }
                    else
                    {
                        if (delayedBinds == null)
                            delayedBinds = new List<DelayedBind>();

                        delayedBinds.Add(new DelayedBind(id));
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the target list on trigger using nodes with the same IDs in the given stage.
        /// IDs that are not found there become delayed binds, and this port's own pending IDs are
        /// copied as well.
        /// </summary>
        public void CopyTo(ScriptStage stage, TriggerPort trigger)
        {
            if (trigger.delayedBinds != null)
            {
                trigger.delayedBinds.Clear();
                trigger.delayedBinds = null;
            }

            // The destination list is expected to be empty: setting Capacity below the list's
            // current Count throws.
            trigger.triggerActions.Capacity = triggerActions.Count;

            for (int i = 0; i < triggerActions.Count; i++)
            {
                ulong actionID = triggerActions[i].ID;
                ScriptNode action = stage.FindNode(actionID);

                if (action != null)
                {
                    if (action is ScriptAction)
                        trigger.triggerActions.Add(action as ScriptAction);
                }
                else
                {
                    if (trigger.delayedBinds == null)
                        trigger.delayedBinds = new List<DelayedBind>();

                    trigger.delayedBinds.Add(new DelayedBind(actionID));
                }
            }

            if (delayedBinds != null)
            {
                if (trigger.delayedBinds == null)
                    trigger.delayedBinds = new List<DelayedBind>(delayedBinds.Count);

                for (int i = 0; i < delayedBinds.Count; i++)
                {
                    trigger.delayedBinds.Add(new DelayedBind(delayedBinds[i].nodeID));
                }
            }
        }

        /// <summary>
        /// Produces the same comma-separated format that Parse reads. Pending delayed IDs are not
        /// included.
        /// </summary>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();

            for (int i = 0; i < triggerActions.Count; i++)
            {
                if (i > 0)
                    str.Append(',');
                str.Append(triggerActions[i].ID);
            }

            return str.ToString();
        }
    }
}
