using UnityEngine;

/// <summary>
/// An object that TouchCamera hands a touch to: it accepts or refuses the touch's begin, then hears
/// the drag and the end (and whether the end was still on its collider).
/// </summary>
public abstract class InteractableObject : MonoBehaviour
{
    public abstract bool OnBeginInteraction(Vector3 interactPos);

    public virtual void OnDragInteraction(Vector3 interactPos)
    {
    }

    public virtual void OnEndInteraction(bool endAtObject, Vector3 interactPos)
    {
    }
}
