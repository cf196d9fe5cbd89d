using UnityEngine;

/// <summary>
/// A workaround to consume NemieDefines on bits after their spawn since you cannot do that in the same frame.
/// </summary>
public class RemoveNemieDefine : MonoBehaviour {
	public float timeLeft = 6.0f;
	public string define = string.Empty;

	private NemieControl nemie;

	void Start() {
		nemie = GetComponent<NemieControl>();
	}

	/// <summary>
	/// Counts scaled time, so a paused time scale delays the consume.
	/// </summary>
	void Update() {
		timeLeft -= Time.deltaTime;
		if( timeLeft <= 0.0f ) {
			if( nemie != null && !string.IsNullOrEmpty( define ) ) {
				nemie.ConsumeDefine( define );
			}
			// Removes only this component, not the game object.
			Destroy( this );
		}
	}
}
