/*
 * Keeps a game object on the ground below it. A ray is cast from just above the object along
 * raycastDirection against groundLayers, and the object either snaps to the hit or falls under
 * gravity with optional bounce. When physics is off, Update moves the transform directly,
 * integrating a vertical velocity from lastPosition, the position recorded at the end of the
 * previous frame. When physics is on, FixedUpdate only adds gravity to the rigidbody until its
 * collider's bottom point reaches the ground. Turning IsActive off lets the object fly, and each
 * state change eases the height over a time derived from the distance moved.
 */
using UnityEngine;

namespace Movement.Components
{
    /// <summary>
    /// A component that glues (snaps) t game object to a target ground.
    /// </summary>
    [AddComponentMenu("Movement/Ground Mover")]
    public sealed class GroundMover : MonoBehaviour
    {
        /// <summary>
        /// Saves only when the position is down between 5 cm. Used during gravity so that
        /// the unit does not float above ground.
        /// </summary>
        private const float SaveGroundDistance = 0.05f;

        /// <summary>
        /// Defaults to -1, so every layer counts as ground; Start strips this object's own layer
        /// when ignoreOurLayer is set.
        /// </summary>
        [SerializeField]
        [Tooltip("The layers used for moving on as ground.")]
        private LayerMask groundLayers = -1;

        /// <summary>
        /// The layers this unit detects as ground.
        /// </summary>
        public LayerMask GroundLayers
        {
            get
            {
                return groundLayers;
            }
            set
            {
                // Unlike Start, the setter always strips this object's own layer, whatever
                // ignoreOurLayer says, so a ray from inside the object never hits itself.
                groundLayers = value & ~(1 << gameObject.layer);
            }
        }

        [Tooltip("If the layer of the game object is ignored from the ground layers. To avoid from raycasting on ourself.")]
        [SerializeField]
        private bool ignoreOurLayer = true;

        [SerializeField]
        [Tooltip("If the physics system is used.")]
        private bool usePhysics = false;

        /// <summary>
        /// If physics is used. Only glue (snaps) the unit to the ground at start, such as in Fixed update.
        /// </summary>
        public bool UsePhysics
        {
            get { return usePhysics; }
            set
            {
                // The offset is recomputed only when physics is switched on; switching it off
                // leaves physicsOffset as it was, and only FixedUpdate reads it.
                if (usePhysics != value)
                {
                    usePhysics = value;
                    if (usePhysics)
                    {
                        InitializePhysics();
                    }
                }
            }
        }

        [Tooltip("The higher the amount, the more this unit will bounce on the ground.")]
        [Range(0.0f, 1.0f)]
        [SerializeField]
        private float bouncyness = 0.0f;

        [SerializeField]
        [Tooltip("If gravity is used.")]
        private bool useGravity = true;

        /// <summary>
        /// If gravity is used.
        /// </summary>
        public bool UseGravity
        {
            get { return useGravity; }
            set { useGravity = value; }
        }

        [Tooltip("If the ground mover is active. If not, this unity will be able to fly.")]
        [SerializeField]
        private bool isActive = true;

        /// <summary>
        /// If the ground mover is active, otherwise this unit will be able to fly.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    // CalculateInterpolateTime must run before lastPosition is overwritten below,
                    // because it measures from lastPosition and copies it into lastStatePosition
                    // as the height to ease from.
                    inStateTimer = 0.0f;
                    CalculateInterpolateTime();

                    if(isActive)
                    {
                        // Resetting lastPosition on landing stops the gravity step from
                        // integrating from a position recorded while flying.
                        lastPosition = transform.position;
                    }
                }
            }
        }

        /// <summary>
        /// Clamps the vertical velocity in both directions, for falling and for bounces alike.
        /// </summary>
        [SerializeField]
        [Tooltip("The maximum allowed velocity. Used for gravity.")]
        private float maximumVelocity = 10.0f;

        /// <summary>
        /// The bouncyness on this unit, between 0 and 1.
        /// Relies on UseGravity.
        /// </summary>
        public float Bouncyness
        {
            get { return bouncyness; }
            set { bouncyness = Mathf.Clamp01(value); }
        }

        /// <summary>
        /// The ray starts this far back against raycastDirection, so ground slightly above the
        /// pivot, such as after sinking a little, is still hit.
        /// </summary>
        [Tooltip("How far up we start the raycast at.")]
        [SerializeField]
        private float rayStartHeight = 0.1f;

        [SerializeField]
        [Tooltip("How far we raycast when detecting ground.")]
        private float raycastDistance = 5.0f;

        /// <summary>
        /// The distance for the raycasts when trying to find ground.
        /// </summary>
        public float RaycastDistance
        {
            get
            {
                return raycastDistance;
            }
            set
            {
                raycastDistance = value;
            }
        }

        [SerializeField]
        [Tooltip("The direction for the raycasts.")]
        private Vector3 raycastDirection = Vector3.down;

        /// <summary>
        /// The direction of the raycasts when finding ground.
        /// </summary>
        public Vector3 RaycastDirection
        {
            get
            {
                return raycastDirection;
            }
            set
            {
                raycastDirection = value;
            }
        }

        /// <summary>
        /// If the unit is on ground or not.
        /// </summary>
        public bool IsOnGround
        {
            get
            {
                // This is the result of the most recent update step, not a fresh raycast.
                return wasOnGround;
            }
        }

        /// <summary>
        /// The physics offset for the position. Used only when Physics is used.
        /// </summary>
        public Vector3 PhysicsOffset
        {
            get
            {
                return physicsOffset;
            }
        }

        [SerializeField]
        [Tooltip("How many units per second this unit interpolates when changing state.")]
        private float interpolateUnitsPerSec = 5.0f;

        [SerializeField]
        [Tooltip("The maximum time for interpolation when changing state.")]
        private float maxInterpolateTime = 2.0f;

        [SerializeField]
        [Tooltip("The curve used for interpolations.")]
        private AnimationCurve interpolationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        /// <summary>
        /// The position at the end of the previous update; the non-physics gravity and ground
        /// checks measure against it.
        /// </summary>
        private Vector3 lastPosition = Vector3.zero;
        private Vector3 lastStatePosition = Vector3.zero;

        private Vector3 physicsOffset = Vector3.zero;

        /// <summary>
        /// The last ray hit, used as the floor when a later ray misses.
        /// </summary>
        private Vector3 lastGroundPosition = Vector3.zero;

        private float inStateTimer = 0.0f;

        private float interpolateTime = 0.0f;

        /// <summary>
        /// Signed vertical speed for the non-physics path; negative means falling, because
        /// Physics.gravity.y is added to it.
        /// </summary>
        private float velocity = 0.0f;

        private bool wasOnGround = false;
        /// <summary>
        /// Holds this value only until Start replaces it with the magnitude of Physics.gravity.
        /// </summary>
        private float gravityMagnitude = 9.82f;

        /// <summary>
        /// Initializes ground offset when using Physics.
        /// </summary>
        private void InitializePhysics()
        {
            if(collider is SphereCollider)
            {
                SphereCollider sc = collider as SphereCollider;
                // The offset is in local space and points at the sphere's surface along the ray.
                // For example, center (0, 0.5, 0), radius 0.5 and a downward ray give (0, 0, 0),
                // the sphere's bottom point.
                physicsOffset = sc.center + raycastDirection * sc.radius;
            }
            else
            {
                physicsOffset = Vector3.zero;
            }
        }

        /// <summary>
        /// Calcualtes the interpolation time based on the units per second.
        /// </summary>
        private void CalculateInterpolateTime()
        {
            float distance = Vector3.Distance(lastPosition, transform.position);
            // For example, moving 3 units at 5 units per second gives 0.6 seconds, and moving 20
            // units gives 4 seconds, which is clamped to 2.
            interpolateTime = Mathf.Clamp(distance / interpolateUnitsPerSec, 0, maxInterpolateTime);
            lastStatePosition = lastPosition;
        }

        private void Start()
        {
            if (ignoreOurLayer)
            {
                groundLayers = groundLayers & ~(1 << gameObject.layer);
            }
            lastPosition = transform.position;
            if (usePhysics)
            {
                InitializePhysics();
            }
            gravityMagnitude = Physics.gravity.magnitude;
        }

        private void Update()
        {
            if (!usePhysics)
            {
                float dt = Time.deltaTime;
                // The timer counts time since the last IsActive change, which the easing in
                // UpdateAir relies on.
                inStateTimer += dt;
                if (isActive)
                {
                    UpdateGround(dt);
                }
                else
                {
                    UpdateAir(dt);
                }
                // Recorded after the state update so the next frame integrates velocity from where
                // this frame ended.
                lastPosition = transform.position;
            }
        }

        private void FixedUpdate()
        {
            if (usePhysics)
            {
                float dt = Time.fixedDeltaTime;
                inStateTimer += dt;
                if (isActive)
                {
                    UpdateGroundPhysics(dt);
                }
                // The rigidbody position is used here because physics, not this component, moves
                // the object.
                lastPosition = rigidbody.position;
            }
        }

        /// <summary>
        /// Warps this object to the given position only once. This will not be kept updated, this component
        /// will handle all the calculations afterwards.
        /// </summary>
        /// <param name="position">The position in world space to warp to.</param>
        public void Warp(Vector3 position)
        {
            if (usePhysics)
            {
                rigidbody.position = position;
            }
            else
            {
                transform.position = position;
            }
            // Setting lastPosition stops the next update from reading the jump as movement and
            // integrating from the old spot.
            lastPosition = position;
        }

        private void UpdateAir(float dt)
        {
            // With an interpolateTime of zero this check fails once the timer has advanced, so the
            // division below never uses zero.
            if (inStateTimer < interpolateTime)
            {
                float t = inStateTimer / interpolateTime;
                float evaluatedTime = Mathf.Clamp01(interpolationCurve.Evaluate(t));

                Vector3 groundPosition = transform.position;
                // Only the height is eased, from lastStatePosition toward the current height; x
                // and z stay where other code put them.
                groundPosition.y = Mathf.Lerp(lastStatePosition.y, groundPosition.y, evaluatedTime);
                transform.position = groundPosition;
            }
            wasOnGround = false;
        }

        private void UpdateGround(float dt)
        {
            Vector3 groundPosition;
            if (GetGroundPosition(out groundPosition))
            {
                // This is lastPosition.y minus the ground height, so it is positive while above
                // ground. For example, 1.03 over ground at 1.0 gives 0.03, which is within the
                // 0.05 snap distance.
                float yDistance = Vector3.Dot(groundPosition - lastPosition, Vector3.down);
                if (yDistance <= SaveGroundDistance)
                {
                    // A bounce happens only on the first grounded frame after being airborne. For
                    // example, landing at -8 with bouncyness 0.5 gives +4, so the object rises by
                    // 4 * dt.
                    if (!wasOnGround && bouncyness > 0 && useGravity)
                    {
                        velocity *= -bouncyness;
                        if (velocity > maximumVelocity)
                        {
                            velocity = maximumVelocity;
                        }
                        else if (velocity < -maximumVelocity)
                        {
                            velocity = -maximumVelocity;
                        }

                        // Speeds of 0.2 or less end the bounce and snap the object to the ground,
                        // so tiny bounces never go on forever.
                        if (Mathf.Abs(velocity) > 0.2f)
                        {
                            Vector3 pos = groundPosition;
                            // x and z come from the ray hit, while y continues the bounce from the
                            // previous height.
                            pos.y = lastPosition.y + velocity * dt;
                            transform.position = pos;
                        }
                        else
                        {
                            velocity = 0.0f;
                            transform.position = groundPosition;
                        }
                    }
                    else
                    {
                        velocity = 0.0f;
                        transform.position = groundPosition;
                    }
                    wasOnGround = true;
                }
                else if (useGravity)
                {
                    velocity += Physics.gravity.y * dt;
                    if (velocity > maximumVelocity)
                    {
                        velocity = maximumVelocity;
                    }
                    else if (velocity < -maximumVelocity)
                    {
                        velocity = -maximumVelocity;
                    }

                    Vector3 pos = transform.position;
                    pos.y = lastPosition.y + velocity * dt;
                    // The fall is floored at the hit. When it is floored, wasOnGround keeps its
                    // previous value rather than being set.
                    if (pos.y < groundPosition.y)
                    {
                        pos.y = groundPosition.y;
                    }
                    else
                    {
                        wasOnGround = false;
                    }
                    transform.position = pos;
                }
                else
                {
                    wasOnGround = false;
                }
                // The hit is stored so later frames with no hit can still fall toward or rest on
                // it.
                lastGroundPosition = groundPosition;
            }
            else
            {
                if (useGravity)
                {
                    Vector3 yDistance = (lastGroundPosition - transform.position);
                    // This is the current height minus the last known ground height; note it
                    // measures from transform.position, not from lastPosition.
                    float dist = Vector3.Dot(yDistance, Vector3.down);
                    // Without a fresh hit, the object falls while 5 cm or more above the
                    // remembered ground, and otherwise rests at that height with the same bounce
                    // rules. Without gravity nothing changes here.
                    if (dist >= SaveGroundDistance)
                    {
                        wasOnGround = false;
                        velocity += Physics.gravity.y * dt;
                        if (velocity > maximumVelocity)
                        {
                            velocity = maximumVelocity;
                        }
                        else if (velocity < -maximumVelocity)
                        {
                            velocity = -maximumVelocity;
                        }

                        Vector3 pos = transform.position;
                        pos.y = lastPosition.y + velocity * dt;
                        transform.position = pos;
                    }
                    else
                    {
                        if (!wasOnGround && bouncyness > 0 && useGravity)
                        {
                            velocity *= -bouncyness;
                            if (velocity > maximumVelocity)
                            {
                                velocity = maximumVelocity;
                            }
                            else if (velocity < -maximumVelocity)
                            {
                                velocity = -maximumVelocity;
                            }

                            if (Mathf.Abs(velocity) > 0.2f)
                            {
                                Vector3 pos = transform.position;
                                pos.y = lastPosition.y + velocity * dt;
                                transform.position = pos;
                            }
                            else
                            {
                                velocity = 0.0f;
                                Vector3 pos = transform.position;
                                pos.y = lastGroundPosition.y;
                                transform.position = pos;
                            }
                        }
                        else
                        {
                            velocity = 0.0f;
                            Vector3 pos = transform.position;
                            pos.y = lastGroundPosition.y;
                            transform.position = pos;
                        }
                        wasOnGround = true;
                    }
                }
            }
        }

        private void UpdateGroundPhysics(float dt)
        {
            Vector3 groundPosition;
            if (GetGroundPosition(out groundPosition))
            {
                Vector3 offsetDirection = groundPosition - transform.TransformPoint(physicsOffset);
                // The distance runs along raycastDirection from the collider's bottom point to the
                // hit; it is positive while that point is still short of the ground.
                float distance = Vector3.Dot(offsetDirection, raycastDirection);
                if (distance <= SaveGroundDistance)
                {
                    wasOnGround = true;
                }
                else
                {
                    wasOnGround = false;
                    if (useGravity)
                    {
                        // Only velocity is changed, using the gravity magnitude along
                        // raycastDirection, so the ray direction sets which way the rigidbody
                        // falls.
                        rigidbody.velocity += raycastDirection * gravityMagnitude * dt;
                    }
                }
                lastGroundPosition = groundPosition;
            }
            else
            {
                wasOnGround = false;
                Vector3 offsetDirection = lastGroundPosition - transform.TransformPoint(physicsOffset);
                float distance = Vector3.Dot(offsetDirection, raycastDirection);
                // With no hit, gravity keeps acting while the remembered ground still lies ahead
                // along the ray.
                if (distance >= 0.0f && useGravity)
                {
                    rigidbody.velocity += raycastDirection * gravityMagnitude * dt;
                }
            }
        }

        private bool GetGroundPosition(out Vector3 groundPosition)
        {
            Vector3 rayStart = transform.position - raycastDirection * rayStartHeight;
            RaycastHit hit;
            if(Physics.Raycast(rayStart, raycastDirection, out hit, raycastDistance, groundLayers))
            {
                groundPosition = hit.point;
                return true;
            }
            // On a miss the output is a placeholder; callers read it only when true is returned.
            groundPosition = Vector3.zero;
            return false;
        }
    }
}
