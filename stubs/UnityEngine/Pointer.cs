// Stand-in for the engine's mouse/touch input: the host feeds the pointer's state for each coming
// frame (its screen position and whether the left button or finger is down); each frame takes the next
// state fed, or keeps the last one.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        static readonly Queue<(Vector3 position, bool down)> pointer = new Queue<(Vector3, bool)>();
        static bool buttonHeld, buttonWasHeld;

        public static Vector3 mousePosition { get; private set; }
        public static void FeedPointer(Vector3 position, bool down) { lock (pointer) pointer.Enqueue((position, down)); }
        public static bool GetMouseButton(int button) { return button == 0 && buttonHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && buttonHeld && !buttonWasHeld; }

        static partial void BeginPointerFrame()
        {
            buttonWasHeld = buttonHeld;
            lock (pointer)
                if (pointer.Count > 0) (mousePosition, buttonHeld) = pointer.Dequeue();
        }
    }
}
