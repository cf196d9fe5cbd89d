// Stand-in for the engine members the visual-scripting engine (CytaZa) calls beyond the core files.
using System;
using System.Linq;

namespace UnityEngine
{
    public partial class GameObject
    {
        public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type).FirstOrDefault(); }
        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren<Component>().Where(type.IsInstanceOfType).ToArray(); }
    }
}
