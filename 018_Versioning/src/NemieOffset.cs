/*
 * Moves a child visual transform, and the sphere collider's center, to per-state offsets read from
 * a NemieOffsetSettings on this object or a child. Update eases the visual's local position toward
 * the current state's offset at offsetSpeed units per second. OnStateChanged snaps the collider
 * center whenever the state changes, and ForceTranslate jumps the visual straight to its target
 * for some states. OverrideBounceOnCollision swaps in the bounced-on radius and center. Turning it
 * off restores the default radius and re-applies the current state's collider center.
 */
using UnityEngine;
using Movement;
using Movement.Components;

public class NemieOffset : NemieStateBehaviour
{
    private SphereCollider sphereCollider;

    private NemieOffsetSettings offsetSettings;

    private Transform nemieTransform;
    private Vector3 nemieTransformDefPos = Vector3.zero;

    public float offsetSpeed = 1.0f;

    // Collider
    private float nemieDefaultColliderRadius;

    // Ground move
    private GroundMover groundMover;
    private NemieBehaviourControl behaviourControl;

    private bool overrideBounceOnCollision = false;

    private void Start()
    {
        sphereCollider = collider as SphereCollider;
        // GetComponentInChildren also searches this object. offsetSettings is read just below
        // without a null check, so Start needs one to be present.
        offsetSettings = GetComponentInChildren<NemieOffsetSettings>();
        groundMover = GetComponent<GroundMover>();
        behaviourControl = GetComponent<NemieBehaviourControl>();

        // Nemie offset transform
        if (offsetSettings.offsetTransform != null)
        {
            nemieTransform = offsetSettings.offsetTransform;
        }
        else
        {
            // Without an offsetTransform, the visual is looked up by name. If neither gives a
            // transform, Update and ForceTranslate do nothing.
            nemieTransform = transform.Search("nemie");
        }
        if (nemieTransform != null)
        {
            // This starting local position is the base that every state offset is added to.
            nemieTransformDefPos = nemieTransform.localPosition;
        }

        if (sphereCollider != null)
        {
            nemieDefaultColliderRadius = sphereCollider.radius;
        }
        else
        {
            // The default radius is only read back when a sphere collider exists.
            nemieDefaultColliderRadius = 1.0f;
        }
    }

    private void Update()
    {
        if (nemieTransform != null)
        {
            Vector3 nemieTransformPos = Vector3.zero;
            // Ground, dragged and tossed offsets raise the visual on Y, while the climb offset
            // moves it back on local Z. Example: groundMoveOffset 1 with a base of (0, 0.2, 0)
            // gives a target of (0, 1.2, 0).
            switch (NemieState)
            {
                case NemieStates.Flying:
                case NemieStates.Collecting:
                case NemieStates.Reseting:
                case NemieStates.Despawning:
                    nemieTransformPos = nemieTransformDefPos;
                    break;

                case NemieStates.Behaviour:
                    {
                        if (behaviourControl != null && behaviourControl.IsWalkingBehaviour)
                        {
                            nemieTransformPos = nemieTransformDefPos + new Vector3(0.0f, offsetSettings.groundMoveOffset, 0.0f);
                        }
                        else
                        {
                            nemieTransformPos = nemieTransformDefPos;
                        }
                    }
                    break;

                case NemieStates.Dragged:
                    nemieTransformPos = nemieTransformDefPos + new Vector3(0.0f, offsetSettings.draggedMoveOffset, 0.0f);
                    break;
                case NemieStates.Tossed:
                    nemieTransformPos = nemieTransformDefPos + new Vector3(0.0f, offsetSettings.tossedMoveOffset, 0.0f);
                    break;
                case NemieStates.Walking:
                    nemieTransformPos = nemieTransformDefPos + new Vector3(0.0f, offsetSettings.groundMoveOffset, 0.0f);
                    break;
                case NemieStates.Climbing:
                    nemieTransformPos = nemieTransformDefPos + new Vector3(0f, 0f, -offsetSettings.climbMoveOffset);
                    break;

                case NemieStates.Holding:
                    // Holding returns before MoveTowards, leaving the visual exactly where it is
                    // for as long as that state lasts.
                    return;

                default:
                    nemieTransformPos = nemieTransformDefPos;
                    break;
            }

            // MoveTowards caps each step at offsetSpeed * deltaTime and never overshoots: speed 1
            // at 60 fps moves at most about 0.017 units per frame.
            nemieTransform.localPosition = Vector3.MoveTowards(nemieTransform.localPosition, nemieTransformPos, (offsetSpeed * Time.deltaTime));
        }
    }

    protected override void OnStateChanged(NemieStates newState, NemieStates oldState)
    {
        // Collider offsets apply only to Walking (Y), Climbing (-Z) and walking behaviours.
        // Holding keeps the current center, and every other state recenters the collider at zero.
        switch (newState)
        {
            case NemieStates.Walking:
                if (sphereCollider != null)
                {
                    sphereCollider.center = offsetSettings != null
                        ? new Vector3(0.0f, offsetSettings.groundCollisionOffset, 0.0f)
                        : Vector3.zero;
                }
                break;

            case NemieStates.Climbing:
                if (sphereCollider != null)
                {
                    sphereCollider.center = offsetSettings != null
                        ? new Vector3(0f, 0f, -offsetSettings.climbCollisionOffset)
                        : Vector3.zero;
                }
                break;

            case NemieStates.Behaviour:
                {
                    if (sphereCollider != null)
                    {
                        if (behaviourControl != null && behaviourControl.IsWalkingBehaviour)
                        {
                            sphereCollider.center = offsetSettings != null
                                ? new Vector3(0.0f, offsetSettings.groundCollisionOffset, 0.0f)
                                : Vector3.zero;
                        }
                        else
                        {
                            sphereCollider.center = Vector3.zero;
                        }
                    }
                }
                break;

            case NemieStates.Holding:
                break;

            default:
                {
                    if (sphereCollider != null)
                    {
                        sphereCollider.center = Vector3.zero;
                    }
                }
                break;
        }

        // Only a ground mover already using physics is toggled off and on, and this happens after
        // the collider center has been set.
        if (groundMover != null && groundMover.UsePhysics)
        {
            groundMover.UsePhysics = false;
            groundMover.UsePhysics = true;
        }
    }
	
    public void ForceTranslate()
    {
        if (nemieTransform != null)
        {
            // Only Flying, Dragged, Tossed, Walking and Climbing are snapped; in any other state
            // the position is left for Update to ease.
            switch (NemieState)
            {
                case NemieStates.Flying:
                    nemieTransform.localPosition = nemieTransformDefPos;
                    break;
                case NemieStates.Dragged:
                    nemieTransform.localPosition = nemieTransformDefPos + new Vector3(0.0f, offsetSettings.draggedMoveOffset, 0.0f);
                    break;
                case NemieStates.Tossed:
                    nemieTransform.localPosition = nemieTransformDefPos + new Vector3(0.0f, offsetSettings.tossedMoveOffset, 0.0f);
                    break;
                case NemieStates.Walking:
                    nemieTransform.localPosition = nemieTransformDefPos + new Vector3(0.0f, offsetSettings.groundMoveOffset, 0.0f);
                    break;
                case NemieStates.Climbing:
                    nemieTransform.localPosition = nemieTransformDefPos + new Vector3(0f, 0f, -offsetSettings.climbMoveOffset);
                    break;
            }
        }
    }

    public void OverrideBounceOnCollision(bool enabled)
    {
        // Repeated calls with the same value return early, so the override is applied or undone
        // only once per change.
        if (overrideBounceOnCollision == enabled)
            return;

        overrideBounceOnCollision = enabled;

        if (enabled)
        {
            if (sphereCollider != null && offsetSettings != null && offsetSettings.bouncedOn != null)
            {
                sphereCollider.radius = offsetSettings.bouncedOn.collisionRadius;
                sphereCollider.center = offsetSettings.bouncedOn.collisionOffset;
            }
        }
        else
        {
            if (sphereCollider != null)
            {
                sphereCollider.radius = nemieDefaultColliderRadius;
            }

            // Tossed only fills the old-state argument; this class's OnStateChanged reads just the
            // new state, so the current state's collider center comes back.
            OnStateChanged(NemieState, NemieStates.Tossed);
        }
    }
}
