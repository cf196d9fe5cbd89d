/*
 * Moves a transform along a quadratic Bezier arc from its current position to a destination over a
 * set time, optionally blending its rotation. OnExecuted captures the target and builds the curve,
 * Update advances it each frame, and OnFinishedJump ends the action. A NavMeshAgent,
 * SplineFollower or active GroundMover on the transform is halted first so it does not move it,
 * and the ground mover is reactivated afterwards if this action disabled it.
 */
using CytaZa;
using Movement.Components;
using Movement.Splines;
using UnityEngine;

namespace Movement.ScriptingNodes
{
    /// <summary>
    /// Moves a transform to the desired position performing a jump event.
    /// </summary>
    [ScriptNode("Actions/Transforms/Transform/Transform Jump", "Makes a transform jump to a desired position.")]
    public sealed class TransformJumpScriptAction : ScriptAction
    {
        [ScriptPort("transform", "The transform.")]
        InputPort<Transform> transform = new InputPort<Transform>();

        [ScriptPort("destination", "The jump destination.")]
        InputPort<Vector3> destination = new InputPort<Vector3>();

        [ScriptPort("ignoreRotation", "If rotation is ignored for this jump. If this is enabled, this action will not take control over the rotation.")]
        InputPort<bool> ignoreRotation = new InputPort<bool>(true);

        [ScriptPort("desiredRot", "The desired rotation.")]
        InputPort<Quaternion> desiredRot = new InputPort<Quaternion>();

        [ScriptPort("jumpHeight", "The jump height.")]
        InputPort<float> jumpHeight = new InputPort<float>(2f);

        [ScriptPort("jumpTime", "The jump time (in seconds).")]
        [AllowOnlyPositive()]
        InputPort<float> jumpTime = new InputPort<float>(1f);

        private Transform jumpTransform;
        private float jumpDuration;
        private float jumpElapsed;
        private QuadraticBezierCurve jumpCurve;
        private Quaternion fromRot = Quaternion.identity;
        private Quaternion toRot = Quaternion.identity;
        private bool useRotation;
        /// <summary>
        /// Holds the ground mover this action switched off, so OnFinishedJump reactivates only a
        /// mover that was active before the jump.
        /// </summary>
        private GroundMover deactivatedGroundMover;

        protected override void OnInit(bool stage)
        {
            // Clearing here keeps a reference left from an earlier run from being reactivated
            // later.
            deactivatedGroundMover = null;

            base.OnInit(stage);
        }

        protected override void OnExecuted()
        {
            var transformValue = transform.GetValue();

            if (transformValue != null)
            {
                jumpTransform = transformValue;
                jumpDuration = jumpTime.GetValue();
                jumpElapsed = 0f;

                // Stopping the agent and turning off its position and rotation updates keeps it
                // from writing to the transform while the curve drives it.
                var navMesh = jumpTransform.GetComponent<NavMeshAgent>();

                if (navMesh != null)
                {
                    navMesh.Stop();

                    navMesh.updatePosition = false;
                    navMesh.updateRotation = false;
                }

                var follower = jumpTransform.GetComponent<SplineFollower>();

                if (follower != null)
                {
                    follower.StopMoving();
                }

                var mover = jumpTransform.GetComponent<GroundMover>();

                if (mover != null &&
                    mover.IsActive)
                {
                    deactivatedGroundMover = mover;
                    mover.IsActive = false;
                }

                // Rotations are captured only when ignoreRotation is false; otherwise fromRot and
                // toRot keep their last values and go unused.
                useRotation = !ignoreRotation.GetValue();

                if (useRotation)
                {
                    fromRot = jumpTransform.rotation;
                    toRot = desiredRot.GetValue();
                }

                var start = jumpTransform.position;
                var end = destination.GetValue();

                // The control point sits above the midpoint at twice jumpHeight because a
                // quadratic Bezier reaches only half its control point's offset: start (0,0,0),
                // end (4,0,0) and height 2 give control (2,4,0), and at t 0.5 the curve is at
                // 0.25*start + 0.5*control + 0.25*end = (2,2,0).
                var controlPoint = Vector3.Lerp(start, end, 0.5f) + new Vector3(0f, jumpHeight * 2f, 0f);

                jumpCurve = new QuadraticBezierCurve(start, controlPoint, end);
            }
            else
            {
                SetAsDone();
            }
        }

        public override void Update(float dt)
        {
            if (jumpTransform != null)
            {
                jumpElapsed += dt;

                if (jumpElapsed < jumpDuration)
                {
                    // t is elapsed over duration, so with a 1 second jump and 0.25 seconds elapsed
                    // the transform sits a quarter of the way along the curve.
                    var t = jumpElapsed / jumpDuration;

                    var point = jumpCurve.Evaluate(t);

                    jumpTransform.position = point;

                    if (useRotation)
                    {
                        jumpTransform.rotation = Quaternion.Lerp(fromRot, toRot, t);
                    }
                }
                else
                {
                    // The last step snaps to t of 1 so the transform ends exactly on the
                    // destination even when dt overshoots the duration; a zero duration lands here
                    // on the first update without dividing.
                    var point = jumpCurve.Evaluate(1f);

                    jumpTransform.position = point;

                    if (useRotation)
                    {
                        jumpTransform.rotation = Quaternion.Lerp(fromRot, toRot, 1f);
                    }

                    OnFinishedJump();
                }
            }
            else
            {
                // With no captured transform the action ends straight away, still restoring any
                // ground mover it holds.
                OnFinishedJump();
            }

            base.Update(dt);
        }

        private void OnFinishedJump()
        {
            if (deactivatedGroundMover != null)
            {
                deactivatedGroundMover.IsActive = true;
            }

            deactivatedGroundMover = null;

            SetAsDone();
        }
    }
}
