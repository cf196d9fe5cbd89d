using UnityEngine;
using Movement.Splines;

namespace Movement.Components
{
	/// <summary>
	/// For moving an object along a spline movement path.
	/// </summary>
	public class SplineFollower : MonoBehaviour 
	{
		public delegate void FollowerDelegate(SplineFollower follower);

		public enum RotationModes { None, Forward, ForwardUp, LookAt, Camera }

		//constants
		private const float DistanceUpdateTimer = 1f;

		/// <summary>
		/// The floor speed while easing towards the end, so the follower still arrives rather than
		/// stalling just short of it.
		/// </summary>
		private const float AbsoluteMinSpeed = 0.1f;

		//properties
		[Tooltip("The speed.")]
		[SerializeField]
		private float speed = 1f;

		[Tooltip("If we start moving directly without a call.")]
		[SerializeField]
		private bool startEnabled;

		[Tooltip("The spline to use for movement.")]
		[SerializeField]
		private SplineBehaviour spline;

		[Tooltip("The spline to use for LookAt rotation mode.")]
		[SerializeField]
		private SplineBehaviour lookAtSpline;

		[Tooltip("If the follower should move in a constant speed, rather than variable speed.")]
		[SerializeField]
		private bool constantSpeed;

		[Tooltip("The rotation mode.")]
		[SerializeField]
		private RotationModes rotationMode;

		[Tooltip("The time it takes to rotate to the destination.")]
		[SerializeField]
		private float rotationTime = 0.4f;

		[Tooltip("If acceleration and deacceleration should be used.")]
		[SerializeField]
		private bool useAcceleration;

		[Tooltip("The acceleration speed.")]
		[SerializeField]
		private float acceleration = 1f;

		/// <summary>
		/// Static: the reached-destination event is shared by every follower, and handlers tell
		/// them apart by the follower argument.
		/// </summary>
		private static FollowerDelegate followerReachedDestinationInvoker;

		//variables
		private bool isRunning;

		private float time;

		private float currentSpeed;

		private bool splineIsLoopable;

		//for constant speed/distance calculation
		private float currentDistance;

		private float totalDistance;

		private float nextDistanceUpdate;

		//for use with SmoothDamp
		private Vector3 rotFwdVel = Vector3.zero;

		private Vector3 rotUpVel = Vector3.zero;

		//properties
		/// <summary>
		/// Sets or returns the current spline.
		/// </summary>
		/// <value>The spline.</value>
		public SplineBehaviour Spline
		{
			get
			{
				return spline;
			}
			set
			{
				spline = value;
				OnChangedSpline();
			}
		}

		/// <summary>
		/// Sets or returns the look at spline used with the LookAt rotation mode.
		/// </summary>
		/// <value>The look at spline.</value>
		public SplineBehaviour LookAtSpline
		{
			get
			{
				return lookAtSpline;
			}
			set
			{
				lookAtSpline = value;
			}
		}

		/// <summary>
		/// If the spline should be followed in a constant speed. Changing this value recalculates the internal spline distance.
		/// </summary>
		/// <value>If constant speed is enabled.</value>
		public bool ConstantSpeed
		{
			get
			{
				return constantSpeed;
			}
			set
			{
				constantSpeed = value;
				OnChangedSpline();
			}
		}

		/// <summary>
		/// The speed.
		/// </summary>
		/// <value>The speed.</value>
		public float Speed
		{
			get
			{
				return speed;
			}
			set
			{
				speed = value;
			}
		}

		/// <summary>
		/// If acceleration and deacceleration should be used.
		/// </summary>
		/// <value>If acceleration is used.</value>
		public bool UseAcceleration
		{
			get
			{
				return useAcceleration;
			}
			set
			{
				useAcceleration = value;
			}
		}

		/// <summary>
		/// The acceleration speed.
		/// </summary>
		/// <value>The acceleration value.</value>
		public float Acceleration
		{
			get
			{
				return acceleration;
			}
			set
			{
				acceleration = value;
			}
		}

		/// <summary>
		/// The rotation mode.
		/// </summary>
		/// <value>The rotation mode.</value>
		public RotationModes RotationMode
		{
			get
			{
				return rotationMode;
			}
			set
			{
				rotationMode = value;
			}
		}

		/// <summary>
		/// The time the rotation takes.
		/// </summary>
		/// <value>The rotation time.</value>
		public float RotationTime
		{
			get
			{
				return rotationTime;
			}
			set
			{
				rotationTime = value;
			}
		}

		/// <summary>
		/// Sets or returns the current time of the spline (position on the spline).
		/// </summary>
		/// <value>The time of the spline.</value>
		public float SplineTime
		{
			get
			{
				return time;
			}
			set
			{
				// Setting time wraps it by the spline's rules and recomputes the cached distance
				// so constant-speed stepping stays in step.
				time = WrapTime(value);
				OnChangedSpline();
			}
		}

		/// <summary>
		/// If the follower is running (moving).
		/// </summary>
		/// <value>If running.</value>
		public bool IsRunning
		{
			get
			{
				return isRunning;
			}
		}

		//events
		public static event FollowerDelegate FollowerReachedDestination
		{
			add
			{
				followerReachedDestinationInvoker += value;
			}
			remove
			{
				followerReachedDestinationInvoker -= value;
			}
		}

		//functions
		/// <summary>
		/// Starts moving.
		/// </summary>
		public void StartMoving()
		{
			if (!isRunning)
			{
				isRunning = true;
			}
		}

		/// <summary>
		/// Stops moving.
		/// </summary>
		public void StopMoving()
		{
			if (isRunning)
			{
				isRunning = false;
			}
		}

		/// <summary>
		/// Without a spline the time is clamped to the 0 to 1 range.
		/// </summary>
		private float WrapTime(float time)
		{
			if (spline != null)
			{
				return spline.WrapTime(time);
			}

			return Mathf.Clamp01(time);
		}

		private void OnChangedSpline()
		{
			if (spline != null)
			{
				splineIsLoopable = spline.IsLoopable;
				
				if (constantSpeed)
				{
					// currentDistance is only tracked in constant-speed mode; otherwise the
					// end-of-path check works in time units.
					currentDistance = spline.DistanceBetweenTimes(0f, time);
				}
				else
				{
					currentDistance = 0f;
				}

				totalDistance = spline.TotalDistance;
				// Restarts the countdown after which the running distance is resampled from the
				// spline.
				nextDistanceUpdate = DistanceUpdateTimer;
			}
			else
			{
				splineIsLoopable = false;
				currentDistance = 0f;
				totalDistance = 0f;
			}
		}

		private void UpdateTransform(float dt)
		{
			Vector3 position = spline.EvaluatePoint(time);
			transform.position = position;

			switch (rotationMode)
			{
				case RotationModes.None:
					break;

				case RotationModes.Forward:
					Vector3 fwd = spline.EvaluateForward(time);
					Quaternion fwdRotation = Quaternion.LookRotation(fwd);
					transform.rotation = MathHelp.QuaternionSmoothDamp(transform.rotation, fwdRotation, ref rotFwdVel, rotationTime);
					break;

				case RotationModes.ForwardUp:
					Vector3 fwdUp = spline.EvaluateForward(time);
					Vector3 up = spline.EvaluateUp(time);
					Quaternion quat = Quaternion.LookRotation(fwdUp, up);
					transform.rotation = MathHelp.QuaternionSmoothDamp(transform.rotation, quat, ref rotFwdVel, ref rotUpVel, rotationTime);
					break;

				case RotationModes.LookAt:
					if (lookAtSpline != null)
					{
						Vector3 targetPos = lookAtSpline.EvaluatePoint(time);
						// Points at the same time on the second spline; no smoothing is applied in
						// this mode.
						transform.rotation = Quaternion.LookRotation(targetPos - position);
					}

					break;

				case RotationModes.Camera:
					Quaternion posQuat = spline.EvaluateRotation(time);
					transform.rotation = MathHelp.QuaternionSmoothDamp(transform.rotation, posQuat, ref rotFwdVel, ref rotUpVel, rotationTime);
					break;
			}
		}

		private void OnReachedDestination()
		{
			if (followerReachedDestinationInvoker != null)
			{
				followerReachedDestinationInvoker(this);
			}
		}

		//unity
		void Start()
		{
			OnChangedSpline();

			if (spline != null)
			{
				//update the transform immediately
				UpdateTransform(100000f);

				//start moving directly (if enabled)
				if (startEnabled)
				{
					StartMoving();
				}
			}
		}

		void Update()
		{
			if (spline != null)
			{
				// With acceleration on, the follower keeps moving after StopMoving until
				// currentSpeed has decayed to zero.
				if (isRunning || (useAcceleration && currentSpeed != 0f))
				{
					float dt = Time.deltaTime;
					
					if (useAcceleration)
					{
						//add acceleration
						float target = (isRunning ? speed : 0f);

						if (currentSpeed > target)
						{
							// Speed moves towards the target by acceleration * dt and is clamped
							// so it never overshoots.
							currentSpeed -= acceleration * dt;

							//make sure we do not overshoot
							if (currentSpeed < target)
							{
								currentSpeed = target;
							}
						}
						else if (currentSpeed < target)
						{
							currentSpeed += acceleration * dt;
							
							//make sure we do not overshoot
							if (currentSpeed > target)
							{
								currentSpeed = target;
							}
						}

						if (!splineIsLoopable)
						{
							//check for deacceleration
							//time left until end
							float timeLeft;
							
							if (constantSpeed)
							{
								if (speed > 0f)
								{
									// The remaining amount is a distance in constant-speed mode
									// and a fraction of time otherwise, matching the units of
									// currentSpeed.
									timeLeft = totalDistance - currentDistance;
								}
								else
								{
									timeLeft = currentDistance;
								}
							}
							else
							{
								if (speed > 0f)
								{
									timeLeft = 1f - time;
								}
								else
								{
									timeLeft = time;
								}
							}
							
							//acceleration time
							float absSpeed = Mathf.Abs(currentSpeed);
							// If currentSpeed is zero this divides by zero; acceleration of zero
							// also makes accelTime infinite.
							float timeUntilEnd = timeLeft / absSpeed;
							float accelTime = absSpeed / acceleration;
							
							//check de-acceleration or acceleration stop
							if (timeUntilEnd < accelTime)
							{
								//calculate current target speed
								//slow down until we reach AbsoluteMinSpeed, then keep speed until we reach destination
								float targetSpeed = currentSpeed * (timeUntilEnd / accelTime);
								
								if (currentSpeed > 0)
								{
									if (targetSpeed < AbsoluteMinSpeed)
									{
										targetSpeed = AbsoluteMinSpeed;
									}
									
									if (currentSpeed > targetSpeed)
									{
										currentSpeed = targetSpeed;
									}
								}
								else
								{
									// Mirror of the forward case for travel at negative speed,
									// keeping a minimum magnitude of AbsoluteMinSpeed.
									if (targetSpeed > -AbsoluteMinSpeed)
									{
										targetSpeed = -AbsoluteMinSpeed;
									}
									
									if (currentSpeed < targetSpeed)
									{
										currentSpeed = targetSpeed;
									}
								}
							}
						}
					}
					else
					{
						//no acceleration, set speed directly
						currentSpeed = speed;
					}

					//advance for constant speed
					if (constantSpeed)
					{
						float deltaDistance = currentSpeed * dt;
						time = spline.AdvanceTimeByDistance(time, deltaDistance);

						//update distance calculation
						nextDistanceUpdate -= dt;

						// Between resamples currentDistance is advanced by the step and wrapped
						// into 0 to totalDistance, which lets small drift build up.
						if (nextDistanceUpdate > 0)
						{
							currentDistance += deltaDistance;

							//wrap
							if (currentDistance < 0)
							{
								currentDistance += totalDistance;
							}
							else if (currentDistance > totalDistance)
							{
								currentDistance -= totalDistance;
							}
						}
						else
						{
							nextDistanceUpdate += DistanceUpdateTimer;

							//reset distance to real value
							currentDistance = spline.DistanceBetweenTimes(0f, time);
						}
					}
					else
					{
						time += currentSpeed * dt;
						time = WrapTime(time);
					}

					//check destination, if not loopable
					if (!splineIsLoopable)
					{
						// The direction is taken from the set speed, not currentSpeed, so a
						// follower still easing in the other direction can trigger arrival early.
						if ((speed >= 0f && time >= 1f) || (speed < 0f && time <= 0f))
						{
							// The state is cleared before the event fires, so a handler may call
							// StartMoving or change the spline without it being overwritten.
							isRunning = false;
							currentSpeed = 0f;
							OnReachedDestination();
						}
					}

					//update transform
					UpdateTransform(dt);
				}
			}
		}
	}
}
