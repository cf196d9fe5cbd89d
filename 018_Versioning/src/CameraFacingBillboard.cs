/*
 * Before each render, turns the object so its forward axis faces the assigned camera, or the main
 * camera if none is set.
 */
using UnityEngine;

public class CameraFacingBillboard : MonoBehaviour
{
	public Camera cam;
	public bool reverseDirection;
	public bool ignoreYaxis = true;
	
	// Use this for initialization
	void Start ()
    {
		if (cam == null) {cam = Camera.main;}
	}
	
	public void OnWillRenderObject ()
    {
		Vector3 facingDirection = cam.transform.position - transform.position;
		
		// Zeroing y keeps the object upright, so it turns only about the vertical axis.
		if (ignoreYaxis) {facingDirection.y = 0;}
		if (reverseDirection) {facingDirection = -facingDirection;}
		
		transform.rotation = Quaternion.LookRotation(facingDirection);
	}
}
