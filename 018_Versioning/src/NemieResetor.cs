/*
 * Pulls a Nemie back to a stored reset position while its state is Reseting, then hands it back to
 * its movement state. SetReset records the target. OnStateChanged enables this component and
 * measures the starting distance when Reseting begins, and disables it when Reseting ends.
 * FixedUpdate accelerates the rigidbody toward the target under a distance-based speed cap and
 * grows the child scale as the Nemie closes in. Update eases that scale toward one and, after
 * maxResetTime, turns off collision detection until the reset ends.
 */
using UnityEngine;

[RequireComponent(typeof(NemieControl))]
public class NemieResetor : NemieStateBehaviour
{
    private const float Reset2DMaxDistDiff = 1.5f;

    public float acceleration = 10.0f;
    public float maxSpeed = 10.0f;
    public float brakeForce = 1.0f;
    
    public float desiredDistance = 2.0f;
    private float startDist;

    public float maxResetTime = 5.0f;
    private float resetTimer;
    private bool isTryingToRecover;
    
    private Vector3 startPosition = Vector3.zero;
    private Vector3 resetPosition = Vector3.zero;

    private NemieMovement movement;

    void Start()
    {
        movement = GetComponent<NemieMovement>();

        // The component stays disabled until a reset begins; Unity skips Update and FixedUpdate on
        // a disabled component.
        enabled = false;
    }

    void Update()
    {
        // Scale
        ChildTransform.localScale = Vector3.MoveTowards(ChildTransform.localScale, Vector3.one, (1.0f * Time.deltaTime));

        if (!isTryingToRecover)
        {
            resetTimer += Time.deltaTime;
            // After maxResetTime without arriving, collisions are switched off so nothing can
            // block the pull; OnStateChanged turns them back on when Reseting ends.
            if (resetTimer > maxResetTime)
            {
                // Try to recover!
                isTryingToRecover = true;
                rigidbody.detectCollisions = false;
            }
        }
    }

    private void FixedUpdate()
    {
        if (NemieState != NemieStates.Reseting)
            return;

        // Remove angular velocity
        rigidbody.angularVelocity = Vector3.zero;

        Vector3 offset = resetPosition - rigidbody.position;
        Vector3 direction = offset;
        float mag = direction.magnitude;
        if (mag > 0.0f)
        {
            direction /= mag;
        }

        // For walking and climbing, distance is judged in the plane of movement: the flattened
        // distance replaces the full one unless it is at least Reset2DMaxDistDiff shorter.
        // Example: full 3 and flat 2 gives mag 2, while flat 1 keeps 3. The pull direction stays
        // three-dimensional.
        NemieStates moveState = movement != null ? movement.MovementState : NemieStates.Flying;
        if (moveState == NemieStates.Walking)
        {
            offset.y = 0.0f;
            float offsetMag = offset.magnitude;
            if (offsetMag > (mag - Reset2DMaxDistDiff))
            {
                mag = offsetMag;
            }
        }
        else if (moveState == NemieStates.Climbing)
        {
            NemieMovementArea movementArea = movement != null ? movement.MovementArea : null;
            if (movementArea != null)
            {
                offset = movementArea.VecRemoveDepth(offset);
                float offsetMag = offset.magnitude;
                if (offsetMag > (mag - Reset2DMaxDistDiff))
                {
                    mag = offsetMag;
                }
            }
        }

        // The speed cap shrinks as the Nemie nears the target: mag 5 with brakeForce 1 allows 5,
        // limited to maxSpeed and never below 0.1.
        if (mag > desiredDistance)
        {
            // Limit velocity
            float maxVel = Mathf.Clamp(mag / brakeForce, 0.1f, maxSpeed);

            // Apply force
            Vector3 vel = rigidbody.velocity + (direction * acceleration * Time.fixedDeltaTime);

            // Clamp to max velocity
            float velMag = vel.magnitude;
            if (velMag > maxVel)
            {
                vel = (vel / velMag) * maxVel;
            }

            // Set velocity
            rigidbody.velocity = vel;

            // Scale
            Vector3 nemieScale = Vector3.one * (1.0f - Mathf.Clamp01((mag - desiredDistance) / startDist));
            // Scale runs from 0 at the reset start to 1 at desiredDistance, since startDist is the
            // starting gap minus desiredDistance. Example: startDist 8, mag 6 and desired 2 give
            // 0.5. The scale is only ever raised here.
            if (ChildTransform.localScale.x < nemieScale.x)
            {
                ChildTransform.localScale = nemieScale;
            }
        }
        else
        {
            ChildTransform.localScale = Vector3.one;
            // Inside desiredDistance, the reset ends by returning to the movement state, or to
            // Flying when there is no movement component.
            ReturnToMovement();
        }
    }

    protected override void OnStateChanged(NemieStates newState, NemieStates oldState)
    {
        if (newState == NemieStates.Reseting)
        {
            enabled = true;

            startPosition = transform.position;
            // This uses the resetPosition already stored, so SetReset must be called before the
            // switch to Reseting, as NemieHitDetector does.
            startDist = Vector3.Distance(startPosition, resetPosition) - desiredDistance;

            resetTimer = 0.0f;
            isTryingToRecover = false;
        }
        else if (oldState == NemieStates.Reseting)
        {
            enabled = false;

            if (isTryingToRecover)
            {
                rigidbody.detectCollisions = true;
            }
        }
    }

    private void ReturnToMovement()
    {
        NemieStates moveState = movement != null ? movement.MovementState : NemieStates.Flying;
        Parent.SetState(moveState);
    }

    public void SetReset(Transform transform)
    {
        SetReset(transform.position);
    }
    public void SetReset(Vector3 position)
    {
        resetPosition = position;
    }
}
