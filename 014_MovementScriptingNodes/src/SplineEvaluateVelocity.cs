/*
 * Samples a spline's velocity vector at a normalized time by calling EvaluateVelocity, writes it
 * to an output port and completes in the same execution.
 */
using CytaZa;
using Movement.Components;
using UnityEngine;

namespace Movement.ScriptingNodes
{
    /// <summary>
    /// Evaluates a velocity on a spline.
    /// </summary>
    [ScriptNode("Actions/Movement/Spline/Spline Evaluate Velocity", "Evaluates a velocity on a spline.")]
    public sealed class SplineEvaluateVelocity : ScriptAction
    {
        [ScriptPort("spline", "The spline.")]
        InputPort<SplineBehaviour> spline = new InputPort<SplineBehaviour>();

        /// <summary>
        /// The 0 to 1 range only constrains the editor value; connected inputs pass through to
        /// EvaluateVelocity unchanged by this node.
        /// </summary>
        [Range(0f, 1f)]
        [ScriptPort("time", "The time on the spline to evaluate.")]
        InputPort<float> time = new InputPort<float>();

        [ScriptPort("velocity", "The resulting velocity on the spline.")]
        OutputPort<Vector3> velocity = new OutputPort<Vector3>();

        protected override void OnExecuted()
        {
            var splineValue = spline.GetValue();
            var timeValue = time.GetValue();

            if (splineValue != null)
            {
                velocity.Value = splineValue.EvaluateVelocity(timeValue);
            }
            else
            {
                // Without a spline the output is a zero vector, which reads as no motion.
                velocity.Value = Vector3.zero;
            }

            SetAsDone();
        }
    }
}
