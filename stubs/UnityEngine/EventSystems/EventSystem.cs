// Stand-in for the engine's EventSystem: the current one (the last enabled), the selected object, and
// whether the pointer is over a UI graphic that takes raycasts (canvases are taken as screen-space overlays).
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public partial class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;

        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[systems.Count - 1] : null; }
            set { if (systems.Remove(value)) systems.Add(value); }
        }
        public GameObject currentSelectedGameObject { get { return selected; } }
        public bool alreadySelecting { get; private set; }

        protected virtual void OnEnable() { systems.Add(this); }
        protected virtual void OnDisable() { systems.Remove(this); }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            alreadySelecting = true;
            this.selected = selected;
            alreadySelecting = false;
        }

        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }
        /// <summary>
        /// The pointerId argument is ignored in this stub: any id tests the mouse position, unlike
        /// Unity, which checks the given pointer's own raycast.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            Vector2 point = Input.mousePosition;
            foreach (Graphic g in FindObjectsOfType<Graphic>())
            {
                RectTransform rt = g.rectTransform;
                if (g.canvas != null && rt != null && rt.rect.Contains(rt.InverseTransformPoint(point)) && g.Raycast(point, null)) return true;
            }
            return false;
        }
    }
}
