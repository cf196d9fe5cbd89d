using UnityEngine;

/// <summary>
/// Flies the nemie onto the screen, holds and turns it there, then moves it onto a UI target and
/// drops it; disabled until Activate.
/// </summary>
public class NemieAutoCollector : NemieStateBehaviour
{
    public float timeToScreen = 0.3f;
    public float timeAtScreen = 3.0f;
    public float timePerSide = 1.0f;
    public float collectTime = 1.0f;
    public Vector3 scaleAtScreen = new Vector3(0.35f, 0.35f, 0.35f);
    public Vector3 stopViewportPos = new Vector3(0.5f, 0.5f, 0.0f);
    public float distFromScreen = 1.0f;
    public string overlayLayerName = "NemiesOverlay";
    public AudioClip successSound;

    private float timer;
    private int stage;
    private Vector3 startScale = Vector3.one;
    private Vector3 startPosition = Vector3.zero;
    private Quaternion startRotation = Quaternion.identity;
    private Vector3 collectDirection = Vector3.forward;
    private int overlayLayer = -1;
    private RectTransform targetTransform;

    void Start()
    {
        // Stays off until Activate turns it on.
        enabled = false;
        overlayLayer = LayerMask.NameToLayer(overlayLayerName);
    }

    void Update()
    {
        // Does nothing while enabled but no longer in the collecting state, so a state change
        // halts the sequence where it is.
        if (NemieState != NemieStates.Collecting)
            return;

        // sometimes angular velocity can be > 0 for some reason, let's zero it out
        rigidbody.angularVelocity = Vector3.zero;

        // ray to the user
        Ray ray = Camera.main.ViewportPointToRay(stopViewportPos);
        // stop position on screen
        Vector3 stopPos = ray.GetPoint(distFromScreen);
        // direction to collect in
        Vector3 collectDir = collectDirection;

        // Timer restarts at zero at each stage change, so each stage measures its own duration.
        timer += Time.deltaTime;

        // stage: we're moving towards the screen
        if (stage == 0)
        {
            // still moving towards the screen
            if (timer < timeToScreen)
            {
                // With timeToScreen 0.3, a 0.15 second timer gives t 0.5, halfway along position,
                // scale and rotation.
                float t = timer/timeToScreen;
                Vector3 movePos = Vector3.Lerp(startPosition, stopPos, t);
                ChildTransform.localScale =
                    Vector3.Lerp(startScale, scaleAtScreen, t);

                Quaternion angle = Quaternion.LookRotation(collectDir);
                Quaternion nemieAngle = Quaternion.Lerp(startRotation, angle, t);

                rigidbody.MovePosition(movePos);
                rigidbody.MoveRotation(nemieAngle);
            }
            // moving has finished, start waiting at the screen
            else
            {
                // Snaps exactly to the end values because the lerp stops just short of t equal to
                // one.
                Quaternion angle = Quaternion.LookRotation(collectDir);

                ChildTransform.localScale = scaleAtScreen;
                rigidbody.MovePosition(stopPos);
                rigidbody.MoveRotation(angle);

                stage = 1;
                timer = 0.0f;
            }
        }
        // stage: we're stopped on the screen
        else if (stage == 1)
        {
            // Re-applied each frame because the stop point follows the camera.
            rigidbody.MovePosition(stopPos);

            // still waiting on the screen
            if (timer < timeAtScreen)
            {
                // still waiting to rotate
                if (timer < timePerSide)
                {
                    Quaternion angle = Quaternion.LookRotation(collectDir);
                    rigidbody.MoveRotation(angle);
                }
                // make Nemie rotate on his side for a while
                else if (timer < (timeAtScreen - timePerSide))
                {
                    // t = 0.0 .. 1.0, 0 = on his side, 1 = back to normal
                    float t =
                        (timer - timePerSide) /
                        (timeAtScreen - (timePerSide * 2));
                    Quaternion angle1 = Quaternion.LookRotation(collectDir);
                    Quaternion angle2 = Quaternion.LookRotation(-collectDir);
                    Quaternion angle = Quaternion.Lerp(angle1, angle2, t);
                    rigidbody.MoveRotation(angle);
                }
                // keep holds onto his side for a while
                else
                {
                    Quaternion angle = Quaternion.LookRotation(-collectDir);
                    rigidbody.MoveRotation(angle);
                }
            }
            // we waited enough, time to keep going
            else
            {
                stage = 2;
                timer = 0.0f;
            }
        }
        // stage: we're moving into the target area
        else
        {
            if (timer < collectTime)
            {
                float t = timer/collectTime;
                // Recomputed each frame so the path follows the UI element if it moves.
                Vector3 targetPos =
                    NemieSystem.UiToWorld(targetTransform, distFromScreen);
                Vector3 movePos = Vector3.Lerp(stopPos, targetPos, t);
                rigidbody.MovePosition(movePos);
            }
            // check collection when done
            else
            {
                // world pos matching ui element
                Vector3 targetPos =
                    NemieSystem.UiToWorld(targetTransform, distFromScreen);
                rigidbody.MovePosition(targetPos);

                // try to drop the nemie onto the zenur
                Vector3 dropPos;
                bool reset;
                if (NemieSystem.OnDropNemie(Parent.NemieType, targetPos, out dropPos, out reset))
                {
                    enabled = false;
                    // Keeps the nemie's current depth rather than the drop point's.
                    dropPos.z = transform.position.z;
                    Parent.Despawn(false, dropPos);

                    if (successSound != null)
                    {
                        // Played at the world origin rather than at the nemie.
                        AudioSource.PlayClipAtPoint(successSound, Vector3.zero);
                    }
                }
                else
                {
                    Debug.LogError("Auto collecting is not supposed to fail!", this);
                }
            }
        }
    }

    protected override void OnStateChanged(NemieStates newState, NemieStates oldState)
    {
    }

    public void Activate(RectTransform transform)
    {
        enabled = true;
        Parent.SetState(NemieStates.Collecting);

        // lock the rigidbody, movement is controlled from here
        rigidbody.constraints = RigidbodyConstraints.FreezeAll;

        // control from here
        startScale = ChildTransform.localScale;
        startPosition = rigidbody.position;
        startRotation = rigidbody.rotation;
        // Facing back toward the camera.
        collectDirection = -Camera.main.transform.forward;
        timer = 0.0f;
        stage = 0;

        // make sure no other cams renders it
        if (overlayLayer != -1)
        {
            // Moves the nemie to the overlay layer when that layer exists in the project.
            Parent.ChangeLayer(overlayLayer, false);
        }

        // The parameter shadows the component's transform; this stores the UI target only.
        targetTransform = transform;

        // remove spawn growing component, as we don't want that while collecting
        ScaleUpOnSpawn spawn = ChildTransform.GetComponent<ScaleUpOnSpawn>();
        if (spawn != null)
        {
            Destroy(spawn);
        }
    }
}
