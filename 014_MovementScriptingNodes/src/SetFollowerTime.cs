/*
 * Writes a normalized time into a spline follower's SplineTime and then completes, leaving the
 * follower untouched when none is supplied.
 */
using CytaZa;
using Movement.Components;
using UnityEngine;

namespace Movement.ScriptingNodes
{
    /// <summary>
    /// Sets the time of a <see cref="SplineFollower"/>.
    /// </summary>
    [ScriptNode("Actions/Movement/Follower/Set/Set Follower Time", "Sets the time of a spline follower.")]
    public class SetFollowerTime : ScriptAction
    {
        [ScriptPort("follower", "The spline follower.")]
        InputPort<SplineFollower> follower = new InputPort<SplineFollower>();

        /// <summary>
        /// Range bounds the inspector value to 0 through 1 with a default of 0; this node does no
        /// clamping of its own before assigning it.
        /// </summary>
        [Range(0f, 1f)]
        [ScriptPort("time", "The time of the spline follower.")]
        InputPort<float> time = new InputPort<float>(0f);

        protected override void OnExecuted()
        {
            var followerValue = follower.GetValue();
            var timeValue = time.GetValue();

            if (followerValue != null)
            {
                followerValue.SplineTime = timeValue;
            }

            SetAsDone();
        }
    }
}
