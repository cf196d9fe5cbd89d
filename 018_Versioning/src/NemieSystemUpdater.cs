/// <summary>
/// Add NemieSystemUpdater to the scene to get NemieSystem to execute its update method every frame.
/// </summary>
public class NemieSystemUpdater : UnityEngine.MonoBehaviour {
	/// <summary>
	/// Unscaled delta keeps the character system running while Time.timeScale is zero or slowed.
	/// </summary>
	private void Update() {
		NemieSystem.Update(UnityEngine.Time.unscaledDeltaTime);
	}
}
