/*
 * Fades a child TrailRenderer's time back up to its starting length while IsActive, and down
 * toward -1 while not, at disappearSpeed per second; IsOverriden pauses this so TrailTime can
 * drive it.
 */
using UnityEngine;

public class NemieTrail : MonoBehaviour {
	private bool isActive = false;
	public bool IsActive {
		get { return isActive; }
		set { 
			isActive = value;
			
			// Only enables; clearing IsActive leaves the renderer on so Update can shrink the
			// trail.
			if( isActive ) 
				trailRenderer.enabled = true;
		}
	}

	private bool isOverriden = false;
	public bool IsOverriden {
		get { return isOverriden; }
		set { isOverriden = value; }
	}

	private TrailRenderer trailRenderer;

	public float TrailTime {
		get { return trailRenderer.time; }
		set { trailRenderer.time = Mathf.Clamp( value, -1.0f, 1.0f ); }
	}

	private float trailTime;
	public float disappearSpeed = 1.0f;

	void Start() {
		trailRenderer = GetComponentInChildren<TrailRenderer>();
		if( trailRenderer != null ) {
			trailRenderer.enabled = false;
			// Starting length, the target Update grows back to.
			trailTime = trailRenderer.time;
		}
		else
			enabled = false;
	}

	void Update() {
		if( !isOverriden ) {
			if( isActive ) {
				if( trailRenderer.time < trailTime )
					trailRenderer.time += Time.deltaTime * disappearSpeed;
				else if( trailRenderer.time > trailTime )
					trailRenderer.time = trailTime;
			}
			else {
				if( trailRenderer.time > -1.0f )
					trailRenderer.time -= Time.deltaTime * disappearSpeed;
				else if( trailRenderer.time < -1.0f )
					trailRenderer.time = -1.0f;
			}
		}
	}
}
