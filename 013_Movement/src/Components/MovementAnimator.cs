using UnityEngine;

namespace Movement.Components
{
	/// <summary>
	/// Attach to an object with an Animator to trigger movement animations based on the ground mover.
	/// </summary>
	[AddComponentMenu("Movement/Movement Animator")]
	public class MovementAnimator : MonoBehaviour
	{
		//properties
		[Tooltip("The animator to operate on. Optional, if not set it will attempt to find in children.")]
		[SerializeField]
		private Animator animator;

		[Tooltip("The ground mover. Optional, if not set it will attempt to find on the same object.")]
		[SerializeField]
		private GroundMover groundMover;

		[Tooltip("If the ground mover is recollected each time the parent changes for this object.")]
		[SerializeField]
		private bool recollectGroundMover = true;

		[Tooltip("If running is allowed.")]
		[SerializeField]
		private bool allowRun = true;

		[Tooltip("The minimum walk speed. No movement animation will be performed under this speed.")]
		[SerializeField]
		private float minWalkSpeed = 0.1f;

		[Tooltip("The minimum run speed. Speed below will trigger walking and speed above will trigger running.")]
		[SerializeField]
		private float minRunSpeed = 2f;

		[Tooltip("This time (in seconds) specify how long the unit must keep a certain speed (walk or running) to switch over. Protects against fast switching.")]
		[SerializeField]
		private float safeTime = 0.6f;

		[Tooltip("Use if the animator is set up with a single node for moving containing a blendtree for walking and running animations.")]
		[SerializeField]
		private bool useBlending;

		[Tooltip("The bool parameter for walking in the animation controller.")]
		[SerializeField]
		private string walkBoolParameter = "IsWalking";

		[Tooltip("The bool parameter for running in the animation controller.")]
		[SerializeField]
		private string runBoolParameter = "IsRunning";

		[Tooltip("The base speed for the walk animation. The speed that the unit will move in when no animation speed scaling is required.")]
		[SerializeField]
		private float walkBaseSpeed = 1f;

		[Tooltip("The base speed for the run animation. The speed that the unit will move in when no animation speed scaling is required.")]
		[SerializeField]
		private float runBaseSpeed = 3f;

		[Tooltip("The float parameter for blending in the animation controller.")]
		[SerializeField]
		private string blendFloatParameter = "WalkRunBlend";

		[Tooltip("The time blending between walk and run takes.")]
		[SerializeField]
		private float blendTime = 1f;

		[Tooltip("Maximum animation speed allowed.")]
		[SerializeField]
		private float maxAnimationSpeed = 2.5f;

		//variables
		private float blendValue;

		private bool isBlending;

		//we need to save some info on state updates to reduce switching
		private bool wasWalking;

		private bool wasRunning;

		private float speedKeptTimer;

		//for recollecting ground mover on parent change
		private Transform lastParent;

		private Vector3 lastPosition = Vector3.zero;

		//functions
		void Start()
		{
			//try find animator if not set
			if (animator == null)
			{
				animator = GetComponentInChildren<Animator>();
			}

			//try find ground mover if not set
			if (groundMover == null)
			{
				groundMover = GetComponentInParent<GroundMover>();
			}

			lastParent = transform.parent;
		}

		void LateUpdate()
		{
			if (animator == null)
			{
				return;
			}

			//check for parent change and get ground mover if changed
			if (recollectGroundMover)
			{
				Transform curParent = transform.parent;

				if (lastParent != curParent)
				{
					//update parent
					lastParent = curParent;

					//update ground mover
					groundMover = GetComponentInParent<GroundMover>();
				}
			}

			//calculate real move speed
			float deltaTime = Time.deltaTime;
			// Speed is measured from how far this transform actually moved since last frame, not
			// from the ground mover, so teleports or parent moves also count as movement.
			Vector3 diff = transform.position - lastPosition;
			lastPosition = transform.position;
			float speed = diff.magnitude;

			if (speed > 0)
			{
				// Normalises diff to a direction; guarded so a stationary frame does not divide by
				// zero.
				diff /= speed;
			}

			// Distance per frame turned into units per second, e.g. 0.05 units in a 0.02 s frame
			// gives 2.5.
			float currentSpeed = speed / deltaTime;

			// Animations only switch while grounded; in the air the walk and run state is cleared
			// below.
			if (groundMover != null && groundMover.IsOnGround)
			{
				if (useBlending)
				{
					//blended version of animations
					//walking
					if (currentSpeed >= minWalkSpeed)
					{
						animator.SetBool(walkBoolParameter, true);
						wasWalking = true;

						//running
						if (currentSpeed >= minRunSpeed)
						{
							// Blending starts once running speed is reached and continues over
							// later frames until blendValue reaches 1.
							if (blendValue < 1 && !isBlending)
							{
								isBlending = true;
							}

							if (isBlending)
							{
								if (blendValue >= 1)
								{
									isBlending = false;
									blendValue = 1;
								}
								else
								{
									// blendValue rises by deltaTime / blendTime each frame, so a
									// full blend takes blendTime seconds; a blendTime of zero
									// gives an infinite step.
									blendValue += Time.deltaTime * (1f / blendTime);
									animator.SetFloat(blendFloatParameter, Mathf.Lerp(0, 1, blendValue));
								}
							}

							// Animation playback is scaled to the real speed over the run base
							// speed, e.g. 4.5 / 3 = 1.5, capped at maxAnimationSpeed.
							animator.speed = Mathf.Clamp(currentSpeed / runBaseSpeed, 0f, maxAnimationSpeed);
							return;
						}

						//running not performed
						if (currentSpeed < minRunSpeed)
						{
							if (blendValue > 0 && !isBlending)
							{
								isBlending = true;
							}

							if (isBlending)
							{
								if (blendValue <= 0)
								{
									isBlending = false;
									blendValue = 0;
								}
								else
								{
									// Mirrors the running branch, stepping the blend back towards
									// walk at the same rate.
									blendValue -= Time.deltaTime * (1f / blendTime);
									animator.SetFloat(blendFloatParameter, Mathf.Lerp(0, 1, blendValue));
								}
							}

							// The walk clip is scaled against the walk base speed, so the feet
							// stay matched while walking faster or slower.
							animator.speed = Mathf.Clamp(currentSpeed / walkBaseSpeed, 0f, maxAnimationSpeed);
							return;
						}
					}
					else
					{
						// Below walking speed the blend still eases back towards zero, but only
						// while this branch keeps running each frame.
						if (blendValue > 0)
						{
							blendValue -= Time.deltaTime * (1f / blendTime);
							animator.SetFloat(blendFloatParameter, Mathf.Lerp(0, 1, blendValue));
						}

						animator.SetBool(walkBoolParameter, false);
						wasWalking = false;
						animator.speed = 1;
						return;
					}
				}
				else
				{
					//normal version of animations
					//walking
					if (currentSpeed >= minWalkSpeed)
					{
						// The state machine below keeps walk and run exclusive and only swaps
						// after the new speed has held for safeTime.
						if (allowRun)
						{
							//if we were walking but want to check for run
							if (wasWalking)
							{
								//check for run
								if (currentSpeed >= minRunSpeed)
								{
									//safe speed kept check
									speedKeptTimer += deltaTime;

									// Both the time above and the time below minRunSpeed share one
									// timer, which any frame back in the current band resets to
									// zero.
									if (speedKeptTimer > safeTime)
									{
										//swap states to running
										wasRunning = true;
										wasWalking = false;
										speedKeptTimer = 0;
										animator.speed = 1;
										animator.SetBool(runBoolParameter, true);
										animator.SetBool(walkBoolParameter, false);
										return;
									}
								}
								else
								{
									//speed is right for walking and since we were walking we guess we want to continue with walking
									speedKeptTimer = 0;
									// This multiplier is not clamped to maxAnimationSpeed, unlike
									// the blended path.
									animator.speed = currentSpeed / walkBaseSpeed;
									return;
								}
							}
							//we were running but want to check for walk
							else if (wasRunning)
							{
								//check for walk
								if (currentSpeed < minRunSpeed)
								{
									speedKeptTimer += deltaTime;

									if (speedKeptTimer > safeTime)
									{
										//swap states to walking
										wasRunning = false;
										wasWalking = true;
										speedKeptTimer = 0;
										animator.speed = 1;
										animator.SetBool(runBoolParameter, false);
										animator.SetBool(walkBoolParameter, true);
										return;
									}
								}
								else
								{
									//speed is right for running and since we were running we guess we want to continue with running
									speedKeptTimer = 0;
									animator.speed = currentSpeed / runBaseSpeed;
									return;
								}
							}
							else
							{
								// First movement after standing picks walk or run straight away
								// with no safe-time wait.
								speedKeptTimer = 0;

								//state was not walk or run set state
								if (currentSpeed >= minRunSpeed)
								{
									wasRunning = true;
									animator.SetBool(runBoolParameter, true);
									return;
								}

								wasWalking = true;
								animator.SetBool(walkBoolParameter, true);
								return;
							}
						}
						else
						{
							// Without running only the walk bool is used; the run bool is never
							// set here.
							if (!wasWalking)
							{
								//we keep the walk state, there is nothing to swap. Only update bools
								wasWalking = true;
								animator.SetBool(walkBoolParameter, true);
							}

							//update the speed multiplier
							animator.speed = currentSpeed / walkBaseSpeed;
							return;
						}
					}
					else
					{
						// The animator speed is restored to 1 so idle animations are not left
						// scaled by the last move speed.
						if (wasWalking || wasRunning)
						{
							animator.speed = 1;
						}

						if (wasWalking)
						{
							wasWalking = false;
							animator.SetBool(walkBoolParameter, false);
						}

						if (wasRunning)
						{
							wasRunning = false;
							animator.SetBool(runBoolParameter, false);
							return;
						}
					}
				}
			}
			else
			{
				// Leaving the ground, or having no ground mover, drops any walk or run state
				// straight away without waiting for safeTime.
				if (wasWalking || wasRunning)
				{
					animator.speed = 1;
				}

				if (wasWalking)
				{
					wasWalking = false;
					animator.SetBool(walkBoolParameter, false);
				}

				if (wasRunning)
				{
					wasRunning = false;
					animator.SetBool(runBoolParameter, false);
				}
			}
		}

		/// <summary>
		/// Updates the position manually, if called within the correct script during update.
		/// </summary>
		/// <param name="position">Position.</param>
		public void UpdatePosition(Vector3 position)
		{
			// Lets a script that moves the object set the reference point, so that movement is not
			// counted as speed on the next LateUpdate.
			lastPosition = position;
		}
	}
}
