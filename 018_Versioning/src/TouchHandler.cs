/*
 * TouchEvent tracks one touch's current and starting positions and the last step's delta, tagged
 * with a TouchType; TouchHandler is the base for objects that receive touches and registers itself
 * with TouchSequencer while enabled.
 */
using UnityEngine;

public class TouchEvent
{
    public TouchType touchType;
    
    public Vector3 position = Vector3.zero;
    public Vector3 beginPosition = Vector3.zero;
    public Vector3 delta = Vector3.zero;

    public bool IsBegin { get { return touchType == TouchType.Begin; } }
    public bool IsEnd { get { return touchType == TouchType.End; } }
    public bool IsDrag { get { return touchType == TouchType.Drag; } }
    public bool IsTap { get { return touchType == TouchType.Tap; } }

    /// <summary>
    /// Begin resets the start point and zeroes delta; End, Drag and Tap measure delta from the
    /// previous position, e.g. position (1,0,0) then Drag((3,0,0)) gives delta (2,0,0).
    /// </summary>
    public void Begin(Vector3 position)
    {
        this.position = position;
        this.beginPosition = position;
        this.delta = Vector3.zero;
        touchType = TouchType.Begin;
    }
    
    public void End(Vector3 position)
    {
        this.delta = position - this.position;
        this.position = position;
        touchType = TouchType.End;
    }

    public void Drag(Vector3 position)
    {
        this.delta = position - this.position;
        this.position = position;
        touchType = TouchType.Drag;
    }

    public void Tap(Vector3 position)
    {
        this.delta = position - this.position;
        this.position = position;
        touchType = TouchType.Tap;
    }
}

public abstract class TouchHandler : MonoBehaviour
{
    /// <summary>
    /// Orders handlers in TouchSequencer, highest first.
    /// </summary>
    public abstract float Depth { get; }

    public abstract bool BeginTouch(Vector3 touchPos);
    public abstract void EndTouch(Vector3 touchPos);
    public abstract void TouchDrag(Vector3 touchPos);

    protected void OnEnable()
    {
        TouchSequencer.AddHandler(this);
    }

    protected void OnDisable()
    {
        TouchSequencer.RemoveHandler(this);
    }
}
