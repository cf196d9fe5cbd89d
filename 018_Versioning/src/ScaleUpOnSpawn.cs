using UnityEngine;

/// <summary>
/// A component that makes the object slowly scale up from zero to normal scale.
/// </summary>
public class ScaleUpOnSpawn : MonoBehaviour {
	/// <summary>
	/// How long the scaling should take, in seconds.
	/// </summary>
	public float spawnTime = 1.0f;

	/// <summary>
	/// Determines how the scaling takes place and at what pace.
	/// </summary>
	public AnimationCurve scaleCurve = AnimationCurve.EaseInOut( 0.0f, 0.0f, 1.0f, 1.0f );

	private float timer = 0.0f;

	private void Start() {
		transform.localScale = Vector3.zero;
	}

	private void Update() {
		timer += Time.deltaTime;
		if( timer < spawnTime ) {
			// The clamp keeps t in 0..1; if spawnTime is zero or less the else branch runs on the
			// first frame.
			float t = Mathf.Clamp01( timer / spawnTime );
			// Lerp driven by scaleCurve evaluated at t.
			transform.localScale = Vector3.Lerp( Vector3.zero, Vector3.one, scaleCurve.Evaluate( t ) );
		}
		else {
			transform.localScale = Vector3.one;
			// Removes only this component once full scale is reached.
			Destroy( this );
		}
	}
}
