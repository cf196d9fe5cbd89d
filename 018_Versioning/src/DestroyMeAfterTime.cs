/*
 * Destroys the game object once lifeTime, counted down each frame, reaches zero.
 */
using UnityEngine;

public class DestroyMeAfterTime : MonoBehaviour
{
	void Update()
    {
		lifeTime -= Time.deltaTime;

        if (lifeTime <= 0f)
        {
            Destroy(gameObject);
        }
	}

	public float lifeTime;
}
