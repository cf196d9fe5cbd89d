/*
 * Touch handler that turns screen touches into physics hits through this object's camera and
 * forwards begin, drag and end to an InteractableObject on the hit transform. BeginTouch claims a
 * touch and records the collider, interactable and hit distance; TouchDrag and EndTouch reuse
 * them, raycasting only against that collider and otherwise using a point at the last known
 * distance along the new ray.
 */
using UnityEngine;
using System.Collections.Generic;

public class TouchCamera : TouchHandler
{
    public LayerMask raycastLayers = -1;
    public float raycastDistance = 100.0f;

    TouchEvent touchEvent = new TouchEvent();
    Collider lastCollider;
    InteractableObject lastInteractable;
    float lastDepth;

    public override float Depth { get { return camera.depth; } }

    public override bool BeginTouch(Vector3 touchPos)
    {
        Ray ray = camera.ScreenPointToRay(touchPos);
        
        List<RaycastHit> hits = new List<RaycastHit>(Physics.RaycastAll(ray, raycastDistance, raycastLayers));
        // RaycastAll does not return hits in distance order, so they are sorted nearest first.
        hits.Sort((x, y) => { return x.distance.CompareTo(y.distance); });
        
        for (int i = 0; i < hits.Count; i++)
        {
            RaycastHit hit = hits[i];
            InteractableObject interactable = hit.transform.GetComponent<InteractableObject>();

            // A hit without an InteractableObject blocks and claims the touch; an interactable
            // claims it only if enabled and accepting, otherwise the next farther hit is tried.
            if (interactable == null || (interactable.enabled && interactable.OnBeginInteraction(hit.point)))
            {
                touchEvent.Begin(hit.point);
                lastCollider = hit.collider;
                lastInteractable = interactable;
                lastDepth = hit.distance;
                return true;
            }   // else, nothing.
        }
        return false;
    }

    public override void EndTouch(Vector3 touchPos)
    {
        Ray ray = camera.ScreenPointToRay(touchPos);

        RaycastHit hit;

        bool endAtCollider = false;

        Vector3 touchEndPos;
        // endAtCollider tells the interactable whether the release was still over the collider the
        // touch began on.
        if (lastCollider != null && lastCollider.Raycast(ray, out hit, raycastDistance))
        {
            endAtCollider = true;
            touchEndPos = hit.point;
        }
        else
        {
            touchEndPos = ray.GetPoint(lastDepth);
        }

        if (lastInteractable != null)
        {
            lastInteractable.OnEndInteraction(endAtCollider, touchEndPos);
        }

        lastCollider = null;
        lastInteractable = null;
    }

    public override void TouchDrag(Vector3 touchPos)
    {
        Ray ray = camera.ScreenPointToRay(touchPos);
        
        RaycastHit hit;

        if (lastCollider != null && lastCollider.Raycast(ray, out hit, raycastDistance))
        {
            lastDepth = hit.distance;

            if (lastInteractable != null)
            {
                lastInteractable.OnDragInteraction(hit.point);
            }
        }
        else if (lastInteractable != null)
        {
            Vector3 dragPos = ray.GetPoint(lastDepth);
            lastInteractable.OnDragInteraction(dragPos);
        }
    }
}
