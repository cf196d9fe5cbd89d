/*
 * Holds process-wide debugger state for script execution: whether play is active, whether the
 * editor is paused, and which node hit a breakpoint. OnEnterBreakpoint records the frame, node and
 * resume callback, and asks Unity to pause. The script side then polls CanContinue, which refuses
 * during that same frame; on a later frame it runs the resume callback once and clears the
 * breakpoint. OnPaused and OnResume pass only real state changes on to the registered client, and
 * OnStop drops any pending breakpoint without running its callback.
 */
using System;
using UnityEngine;

namespace CytaZa
{
    internal static class ScriptDebugger
    {
        internal delegate void BreakpointActivatedCallback(ScriptNode node, ScriptCallstack callstack);
        internal delegate void BreakpointResumeCallback();

        private static bool isPlaying = false;
        private static bool isPaused = false;
        private static bool isBreakpointPause = false;
        /// <summary>
        /// -1 means no breakpoint is pending; otherwise it holds the Time.frameCount at which the
        /// breakpoint was hit.
        /// </summary>
        private static int breakpointFrameCount = -1;
        private static ScriptNode breakpointNode = null;
        private static BreakpointResumeCallback resumeCallback = null;
        private static BreakpointActivatedCallback activatedBreakpointCallback = null;

        private static IDebuggerClient debuggerClient = null;
        private static IDebuggerServer debuggerServer = null;

        public static bool IsPlaying { get { return isPlaying; } internal set { isPlaying = value; } }
        public static bool IsPaused { get { return isPaused; } internal set { isPaused = value; } }
        public static bool IsBreakpointPause { get { return isBreakpointPause; } }
        public static ScriptNode ActiveBreakpointNode { get { return breakpointNode; } }
        internal static BreakpointActivatedCallback ActivatedBreakpointCallback { get { return activatedBreakpointCallback; } set { activatedBreakpointCallback = value; } }

        internal static void OnEnterBreakpoint(ScriptNode node, ScriptCallstack callstack, BreakpointResumeCallback resumeCallback)
        {
            isBreakpointPause = true;
            // Stored so CanContinue can tell a poll in the same frame from one made after the
            // editor has stepped or resumed.
            breakpointFrameCount = Time.frameCount;
            breakpointNode = node;
            ScriptDebugger.resumeCallback = resumeCallback;
            // Debug.Break requests an editor pause, but the current frame still runs to its end,
            // so polls in this frame must be refused separately.
            Debug.Break();
            if (activatedBreakpointCallback != null)
            {
                try
                {
                    // Listener exceptions are logged, so a failing listener cannot abort entering
                    // the breakpoint.
                    activatedBreakpointCallback(node, callstack);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static bool CanContinue()
        {
            // Cannot continue unless in a new frame after a breakpoint pause.
            if (isBreakpointPause)
            {
                // Example: a breakpoint hit at frame 120 makes a poll in frame 120 return false,
                // while a poll in frame 121 runs the resume callback and returns true.
                if (Time.frameCount == breakpointFrameCount)
                    return false;
                if (resumeCallback != null)
                {
                    try
                    {
                        resumeCallback();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                // The state is cleared after the callback, so it resets even when the callback
                // threw and its exception was logged.
                isBreakpointPause = false;
                breakpointFrameCount = -1;
                breakpointNode = null;
                resumeCallback = null;
            }
            return true;
        }

        internal static void OnPlay()
        {
            if (!isPlaying)
            {
                isPlaying = true;
            }
        }

        internal static void OnStop()
        {
            if (isPlaying)
            {
                isPlaying = false;
                // A pending breakpoint is discarded here without invoking its resume callback.
                isBreakpointPause = false;
                breakpointFrameCount = -1;
                breakpointNode = null;
                resumeCallback = null;
            }
        }

        internal static void OnPaused()
        {
            if (!isPaused)
            {
                isPaused = true;
                // The client is told only on a transition, so repeated calls send no duplicate
                // notifications.
                if (debuggerClient != null)
                    debuggerClient.Pause();
            }
        }

        internal static void OnResume()
        {
            if (isPaused)
            {
                isPaused = false;
                if (debuggerClient != null)
                    debuggerClient.Resume();
            }
        }

        internal static void RegisterClient(IDebuggerClient client)
        {
            // Replacing the client does not notify the previous one; passing null turns
            // notifications off.
            debuggerClient = client;
        }

        internal static void RegisterServer(IDebuggerServer server)
        {
            // The previous server is stopped before it is replaced, so passing null only stops the
            // current one, and registering the same server again restarts it.
            if (debuggerServer != null)
                debuggerServer.Stop();
            debuggerServer = server;
            if (server != null)
                server.Start();
        }
    }
}
