// Stand-in for the engine's navigation agent (NavMeshAgent, in the UnityEngine namespace as in the
// engine versions the scripts were written for): a holder of the values the code sets; no path is
// planned or followed.
namespace UnityEngine
{
    public partial class NavMeshAgent : Behaviour
    {
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; private set; }
        public void Stop() { isStopped = true; }
    }
}
