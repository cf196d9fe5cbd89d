using UnityEngine;

/// <summary>
/// Stage of a touch gesture; None means no touch.
/// </summary>
public enum TouchType {
	None, Begin, End, Drag, Tap
};
