/*
 * Bobs the object around its starting position using three sine waves with a random phase offset.
 * movementVector.x scales the up axis and .y scales the right axis. With the default zero speeds,
 * every sine is 0 and the object stays still.
 */
using UnityEngine;

public class HoverEffect : MonoBehaviour {
	private	Vector3 startPos;
	private float startOffset;
	public 	Vector3 movementVector 	= Vector3.one;
	public 	Vector3 movementSpeed 	= Vector3.zero;

	// Use this for initialization
	void Start () {
		startPos	= transform.position;
		startOffset = Random.Range(0.0f, 360.0f);
	}
	
	void FixedUpdate () {
		Vector3 offset 	 = Vector3.up *  	movementVector.x * Mathf.Sin((Time.timeSinceLevelLoad + startOffset) * movementSpeed.x);
		offset 			+= Vector3.right * 	movementVector.y * Mathf.Sin((Time.timeSinceLevelLoad + startOffset) * movementSpeed.y);
		offset 			+= Vector3.forward * movementVector.z * Mathf.Sin((Time.timeSinceLevelLoad + startOffset) * movementSpeed.z);

		transform.position = offset + startPos;
	}
}
