/*
 * Routes mouse button 0 to registered touch handlers, one touch at a time. A hidden, persistent
 * instance is created on the first AddHandler call. On any frame with no active handler, a fresh
 * press not over UI is offered to handlers in descending Depth order until one accepts; that
 * handler then receives the drags and the end of the touch.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class TouchSequencer : MonoBehaviour
{
    static TouchSequencer instance = null;
    static List<TouchHandler> touchHandlers = new List<TouchHandler>();

    TouchHandler activeHandler;
    Vector3 lastMousePos = Vector3.zero;

    void Update()
    {
        if (activeHandler != null)
        {
            if (Input.GetMouseButton(0))
            {
                // A drag is sent only when the mouse has moved since the last one.
                if (lastMousePos != Input.mousePosition)
                {
                    lastMousePos = Input.mousePosition;

                    activeHandler.TouchDrag(lastMousePos);
                }
            }
            else
            {
                // The end uses the last recorded position, not the position at release.
                activeHandler.EndTouch(lastMousePos);
                activeHandler = null;
            }
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
                bool isPointerOverGUI = EventSystem.current.IsPointerOverGameObject();
                if (!isPointerOverGUI)
                {
                    lastMousePos = Input.mousePosition;

                    for (int i = 0; i < touchHandlers.Count; i++)
                    {
                        if (touchHandlers[i].BeginTouch(lastMousePos))
                        {
                            activeHandler = touchHandlers[i];
                            break;
                        }
                    }
                }
            }
        }
    }
    
    static void CreateInstance()
    {
        if (instance == null)
        {
            // HideAndDontSave plus DontDestroyOnLoad keep the sequencer out of the hierarchy and
            // alive across scene loads.
            GameObject go = new GameObject("_TouchSequencer", typeof(TouchSequencer));
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            instance = go.GetComponent<TouchSequencer>();
        }
    }

    public static void AddHandler(TouchHandler handler)
    {
        if (instance == null)
        {
            CreateInstance();
        }

        if (!touchHandlers.Contains(handler))
        {
            touchHandlers.Add(handler);
            // Sorted by descending Depth, so the highest camera depth is asked first; duplicates are
            // skipped.
            touchHandlers.Sort((x, y) => { return y.Depth.CompareTo(x.Depth); });
        }
    }

    public static void RemoveHandler(TouchHandler handler)
    {
        touchHandlers.Remove(handler);
    }
}
