using UnityEngine;

/// <summary>
/// Make this object clone its parent camera's position, rotation, fov.
/// </summary>
[RequireComponent( typeof( Camera ) )]
public class OverlayCamera : MonoBehaviour {
	private Camera _camera;

	private void Awake() {
		_camera = GetComponent<Camera>();
		// Registered in Awake so the system has the GUI camera before any Start runs.
		NemieSystem.SetGUICamera( _camera );
	}

	/// <summary>
	/// LateUpdate runs after the main camera has moved this frame, so the overlay does not lag a
	/// frame behind.
	/// </summary>
	private void LateUpdate() {
		var mainCamera = Camera.main;
		if( mainCamera != null && _camera.enabled ) {
			transform.position = mainCamera.transform.position;
			transform.rotation = mainCamera.transform.rotation;
			_camera.fieldOfView = mainCamera.fieldOfView;
		}
	}
}
