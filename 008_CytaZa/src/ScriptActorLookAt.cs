/*
 * Turns the object toward a target. Each frame it damps a look point toward the target position
 * with SmoothDamp over rotationTime, then faces along the direction to that point.
 */
using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// Actor look at behaviour.
	/// </summary>
	[AddComponentMenu("CytaZa/Actor Look At")]
	public class ScriptActorLookAt : MonoBehaviour
	{
		[Tooltip("The look at target.")]
		[SerializeField]
		private Transform target;

		[Tooltip("The rotation time. How long it takes to rotate to desired rotation.")]
		[SerializeField]
		private float rotationTime = 0.2f;
		
		[Tooltip("If the actor only rotates in the XY plane.")]
		[SerializeField]
		private bool rotateXY = false;

		private Vector3 lookPoint = Vector3.zero;
		private Vector3 lookVel = Vector3.zero;

		public float RotationTime
		{
			get { return rotationTime; }
			set { rotationTime = value; }
		}

		public bool RotateXY
		{
			get { return rotateXY; }
			set { rotateXY = value; }
		}

		// Update is called once per frame
		private void Update()
		{
			if (target != null)
			{
				// The damping is applied to the point, not to the rotation, so the turn follows
				// the point's path and takes about rotationTime to catch up.
				lookPoint = Vector3.SmoothDamp(lookPoint, target.position, ref lookVel, rotationTime);
				var lp = (lookPoint - transform.position);

				if (rotateXY)
				{
					// With y zeroed the direction stays horizontal, so the object only turns about
					// its vertical axis.
					lp.y = 0.0f;
				}

				lp.Normalize();
				
				// A zero direction, such as a point on the object's own position, leaves the
				// rotation as it is.
				if (lp != Vector3.zero)
				{
					transform.rotation = Quaternion.LookRotation(lp);
				}
			}
			else
			{
				// With no target the velocity shrinks by a fifth each frame, for example 10, 8,
				// 6.4.
				lookVel *= 0.8f;
			}
		}

		/// <summary>
		/// Sets the look at target.
		/// </summary>
		public void SetTarget(Transform target)
		{
			this.target = target;
			if (target != null)
			{
				float dist = Vector3.Distance(target.position, transform.position);
				// The look point starts halfway to the target along the current facing, so the
				// turn begins from where the object already looks.
				lookPoint = transform.position + transform.forward * (dist * 0.5f);
			}
		}
	}
}
