/*
 * Internal debugger contracts: a client that pauses, resumes and toggles per-node breakpoints and
 * takes callbacks for node pauses and pause changes, plus a server that starts and stops.
 */
namespace CytaZa
{
    internal interface IDebuggerCallbacks
    {
        void OnPausedOnNode(ScriptNode node);
        void OnPauseChanged(bool isPaused);
    }

    internal interface IDebuggerClient
    {
        bool IsPaused { get; }
        void RegisterCallbacks(IDebuggerCallbacks callbacks);
        void Pause();
        void Resume();
        void SetBreakpoint(ScriptNode node, bool state);
    }

    internal interface IDebuggerServer
    {
        bool IsStarted { get; }
        bool IsConnected { get; }
        void Start();
        void Stop();
    }
}
