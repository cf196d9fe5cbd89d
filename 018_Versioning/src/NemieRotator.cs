/*
 * Turns the nemie's rigidbody each LateUpdate toward a target angle chosen by state. While
 * climbing it aligns with the climbing surface, while walking it follows its movement, and while
 * flying, dragged or reseting it faces toward or away from the main camera. The current Euler
 * angles ease toward the target per axis with SmoothDampAngle, using each state's smoothing time,
 * and the result is applied with MoveRotation. Tossed, Collecting, Behaviour and Despawning leave
 * rotation alone. Tossing also frees the rigidbody's rotation constraints until the nemie leaves
 * that state.
 */
using UnityEngine;

public class NemieRotator : NemieStateBehaviour
{
    public float flyingSmoothTime = 1.0f;
    public float walkingSmoothTime = 0.3f;
    public float draggedSmoothTime = 0.2f;

    public float flipDelay = 6.0f;

    /// <summary>
    /// angle is the eased rotation, destAngle the target, and angleVelocity the per-axis velocity
    /// SmoothDampAngle needs to keep between frames.
    /// </summary>
    private Vector3 angle = Vector3.zero;
    private Vector3 destAngle = Vector3.zero;
    private Vector3 angleVelocity = Vector3.zero;
    /// <summary>
    /// Updated only after a rotation is applied, so the climbing and walking movement directions
    /// are measured since the last frame this script acted.
    /// </summary>
    private Vector3 lastPosition = Vector3.zero;

    private bool isFlipped = false;
    private float flipTimer = 0.0f;

    private bool isShowingLetter = false;
    private float showLetterTimer = 0.0f;

    private Transform mainCamera;

    private NemieMovement nemieMovement;

    void Start()
    {
        nemieMovement = GetComponent<NemieMovement>();

        mainCamera = Camera.main.transform;
        angle = transform.eulerAngles;
        destAngle = angle;

        // The first flip comes flipDelay seconds after flying starts.
        flipTimer = flipDelay;
    }

    void LateUpdate()
    {
        float deltaTime = Time.deltaTime;
        // States not named in the switch keep easing toward the last target with this default of
        // 1.0.
        float smoothTime = 1.0f;

        switch (NemieState)
        {
            case NemieStates.Climbing:
                smoothTime = walkingSmoothTime;
                UpdateClimbing(deltaTime);
                break;

            case NemieStates.Dragged:
                smoothTime = draggedSmoothTime;
                UpdateFlying(deltaTime);
                break;

            case NemieStates.Flying:
            case NemieStates.Reseting:
                smoothTime = flyingSmoothTime;
                UpdateFlying(deltaTime);
                break;

            case NemieStates.Tossed:
                return;

            case NemieStates.Walking:
                smoothTime = walkingSmoothTime;
                UpdateWalking(deltaTime);
                break;

            case NemieStates.Collecting:
            case NemieStates.Behaviour:
            case NemieStates.Despawning:
                return;
        }

        // SmoothDampAngle takes the short way around: easing from 350 to 10 degrees covers 20
        // degrees, not 340.
        angle.x = Mathf.SmoothDampAngle(angle.x, destAngle.x, ref angleVelocity.x, smoothTime);
        angle.y = Mathf.SmoothDampAngle(angle.y, destAngle.y, ref angleVelocity.y, smoothTime);
        angle.z = Mathf.SmoothDampAngle(angle.z, destAngle.z, ref angleVelocity.z, smoothTime);

        rigidbody.MoveRotation(Quaternion.Euler(angle));
        lastPosition = transform.position;
    }

    private void UpdateClimbing(float dt)
    {
        // sometimes angular velocity can be > 0 for some reason, let's zero it out
        rigidbody.angularVelocity = Vector3.zero;

        // If the nemie has not moved, the direction is zero and the previous target is kept.
        Vector3 moveDir = (transform.position - lastPosition).normalized;
        if (moveDir != Vector3.zero)
        {
            // get climb direction
            NemieMovementArea moveArea = nemieMovement.MovementArea;
            Vector3 climbDir = (moveArea != null ? moveArea.ClimbDirection : Vector3.forward);

            // get direction to left/right of climbdir
            Vector3 left = Vector3.Cross(climbDir, moveDir);
            Vector3 forward = Vector3.Cross(left, moveDir);

            // set look dir
            Quaternion lookTo = Quaternion.LookRotation(-forward, moveDir);
            destAngle = lookTo.eulerAngles;
        }
    }

    private void UpdateFlying(float dt)
    {
        // sometimes angular velocity can be > 0 for some reason, let's zero it out
        rigidbody.angularVelocity = Vector3.zero;

        // While a letter is shown, the nemie faces the camera. When showLetterTimer runs out,
        // flipTimer is set to 0, so the next frame flips the nemie to face away at once.
        if (isShowingLetter)
        {
            isFlipped = false;
            showLetterTimer -= Time.deltaTime;
            if (showLetterTimer <= 0.0f)
            {
                isShowingLetter = false;
                flipTimer = 0.0f;
            }
        }
        else
        {
            flipTimer -= Time.deltaTime;
            if (flipTimer <= 0.0f)
            {
                flipTimer = flipDelay;
                isFlipped = !isFlipped;
            }
        }

        // Facing along this direction points the nemie at the camera, and the flipped state turns
        // it away.
        Vector3 lookDir = (mainCamera.position - transform.position).normalized;
        if (isFlipped)
        {
            lookDir = -lookDir;
        }

        Quaternion lookRot = Quaternion.LookRotation(lookDir, Vector3.up);
        destAngle = lookRot.eulerAngles;
    }

    private void UpdateWalking(float dt)
    {
        // sometimes angular velocity can be > 0 for some reason, let's zero it out
        rigidbody.angularVelocity = Vector3.zero;

        Vector3 moveDir = (transform.position - lastPosition).normalized;
        if (moveDir != Vector3.zero)
        {
            Quaternion lookTo = Quaternion.LookRotation(moveDir, Vector3.up);
            destAngle = lookTo.eulerAngles;
        }
    }

    protected override void OnStateChanged(NemieStates newState, NemieStates oldState)
    {
        // Resyncs the eased angle to the actual rotation, which other code or physics may have
        // changed while this script was not applying it.
        angle = transform.eulerAngles;
        if (newState == NemieStates.Tossed)
        {
            rigidbody.constraints = RigidbodyConstraints.None;
        }
        else if (oldState == NemieStates.Tossed)
        {
            // Leaving a toss locks rotation again, so only MoveRotation from this script turns the
            // nemie.
            rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
        }
    }

    /// <summary>
    /// Holds the nemie facing the camera for the given seconds during flying, dragged and reseting
    /// updates. Calling again restarts the hold with the new time.
    /// </summary>
    public void ShowLetter(float time)
    {
        isShowingLetter = true;
        showLetterTimer = time;
    }
}
