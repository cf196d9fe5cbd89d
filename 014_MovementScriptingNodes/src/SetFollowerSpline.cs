/*
 * Assigns a spline behaviour to a spline follower from two input ports and completes in the same
 * execution.
 */
using CytaZa;
using Movement.Components;

namespace Movement.ScriptingNodes
{
    /// <summary>
    /// Sets the spline of a <see cref="SplineFollower"/>.
    /// </summary>
    [ScriptNode("Actions/Movement/Follower/Set/Set Follower Spline", "Sets the spline of a spline follower.")]
    public class SetFollowerSpline : ScriptAction
    {
        [ScriptPort("follower", "The spline follower.")]
        InputPort<SplineFollower> follower = new InputPort<SplineFollower>();

        [ScriptPort("spline", "The spline of the spline follower.")]
        InputPort<SplineBehaviour> spline = new InputPort<SplineBehaviour>();

        protected override void OnExecuted()
        {
            var followerValue = follower.GetValue();
            // The spline is read before the null check and passed on as is, so a null spline input
            // is still assigned; only a missing follower skips the assignment.
            var splineValue = spline.GetValue();

            if (followerValue != null)
            {
                followerValue.Spline = splineValue;
            }

            SetAsDone();
        }
    }
}
