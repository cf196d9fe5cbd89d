// Stand-in for the engine's EventSystem: the scene object that routes input to UI (held only).
namespace UnityEngine.EventSystems
{
    public partial class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
    }
}
