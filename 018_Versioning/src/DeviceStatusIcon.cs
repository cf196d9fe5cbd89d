/*
 * Animates a UI icon for one BLE device type. Over spawnTime the icon slides from its position at
 * Init to desiredPos along inCurve, stays there, and slides back out during the last despawnTime
 * seconds of lifeTime, then destroys itself. On destruction the icon calls RemoveIcon on its
 * owning DeviceEvents.
 */
using UnityEngine;
using RenroFen;

public class DeviceStatusIcon : MonoBehaviour 
{
	RectTransform	rectTransform;
	DeviceEvents 	owner;
	BLEDeviceType 	deviceType;
	float 			age;
	
	Vector2			startPos			= Vector2.zero;
	Vector2			desiredPos			= Vector2.zero;

	public float	lifeTime			= 5.0f;
	public float	spawnTime			= 1.0f;
	public float	despawnTime			= 1.0f;

	public AnimationCurve	inCurve		= AnimationCurve.EaseInOut(0, 0, 1, 1);

	// Accessors
	public BLEDeviceType DeviceType
	{ get { return deviceType; } }

	void Awake()
	{
		rectTransform 			= transform as RectTransform;
	}

	void OnDestroy()
	{
		if(owner != null)
		{
			owner.RemoveIcon(this);
			owner 				= null;
		}
	}

	void Update () 
	{
		// Unscaled time keeps the animation running when Time.timeScale is zero.
		age 					+= Time.unscaledDeltaTime;
		
		if(age < spawnTime)
		{
			// Move In
			float t 			 = age / spawnTime;
			t					 = Mathf.Clamp01(inCurve.Evaluate(t));
			rectTransform.anchoredPosition 
				 				 = Vector2.Lerp (startPos, desiredPos, t);
		}
		else if(age >= lifeTime)
		{
			GameObject.Destroy(gameObject);
		}
		else if(age >= lifeTime-despawnTime)
		{
			// Move Out
			float t 			 = (age - (lifeTime-despawnTime)) / despawnTime;
			t					 = Mathf.Clamp01(inCurve.Evaluate(1.0f-t));
			rectTransform.anchoredPosition 
				 				 = Vector2.Lerp (startPos, desiredPos, t);
		}
		else
		{
			rectTransform.anchoredPosition	
								 = desiredPos;
		}
	}

	public void Init(DeviceEvents owner, BLEDeviceType deviceType, Vector3 desiredPos)
	{		
		this.owner				= owner;
		this.deviceType			= deviceType;		
		startPos 				= transform.localPosition;
		this.desiredPos 		= desiredPos;
	}

	/// <summary>
	/// Jumps age to the matching point of the move-out phase. Example with the defaults: age 0.4
	/// during spawn gives 5 - 0.4 = 4.6, which evaluates the curve at 0.4, the same position.
	/// </summary>
	public void Remove()
	{
		if(age < spawnTime)
		{
			// Convert to despawn state
			float t 			 = age / spawnTime;
			age					 = lifeTime - t * despawnTime;
		}
		else if(age < lifeTime-despawnTime)
		{
			age					 = lifeTime - despawnTime;
		}
	}

}
