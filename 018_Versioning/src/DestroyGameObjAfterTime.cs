using UnityEngine;

public class DestroyGameObjAfterTime : MonoBehaviour 
{
	float aliveTimer;
	public float destroyTime = 45;

	// Use this for initialization
	void Start () 
	{
		aliveTimer = 0;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Uses scaled time, so a zero timeScale halts the countdown. The default is 45 s.
		aliveTimer += Time.deltaTime;

        if (aliveTimer >= destroyTime)
        {
            // The whole GameObject is removed, not just this component.
            Destroy(gameObject);
        }
	}
}
