/*
 * Samples a spline's position at a normalized time and outputs it as a Vector3, completing
 * immediately; it is the time-to-position counterpart of the closest-time node.
 */
using CytaZa;
using Movement.Components;
using UnityEngine;

namespace Movement.ScriptingNodes
{
    /// <summary>
    /// Evaluates a point on a spline.
    /// </summary>
    [ScriptNode("Actions/Movement/Spline/Spline Evaluate Point", "Evaluates a point on a spline.")]
    public sealed class SplineEvaluatePoint : ScriptAction
    {
        [ScriptPort("spline", "The spline.")]
        InputPort<SplineBehaviour> spline = new InputPort<SplineBehaviour>();

        /// <summary>
        /// Range is an editor hint with a default of 0; the time reaches EvaluatePoint unclamped by
        /// this node.
        /// </summary>
        [Range(0f, 1f)]
        [ScriptPort("time", "The time on the spline to evaluate.")]
        InputPort<float> time = new InputPort<float>();

        [ScriptPort("point", "The resulting point on the spline.")]
        OutputPort<Vector3> point = new OutputPort<Vector3>();

        protected override void OnExecuted()
        {
            var splineValue = spline.GetValue();
            var timeValue = time.GetValue();

            if (splineValue != null)
            {
                point.Value = splineValue.EvaluatePoint(timeValue);
            }
            else
            {
                // A missing spline gives Vector3.zero instead of an error.
                point.Value = Vector3.zero;
            }

            SetAsDone();
        }
    }
}
