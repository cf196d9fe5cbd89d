/*
 * Finds the point on a spline nearest to a reference position by calling the spline's
 * GetClosestPoint, writes it to a Vector3 output and completes in the same execution.
 */
using CytaZa;
using Movement.Components;
using UnityEngine;

namespace Movement.ScriptingNodes
{
    /// <summary>
    /// Gets the closest point on the spline from a specific point.
    /// </summary>
    [ScriptNode("Actions/Movement/Spline/Spline Closest Point", "Gets the closest point on a spline from a specific point.")]
    public sealed class SplineClosestPoint : ScriptAction
    {
        [ScriptPort("spline", "The spline.")]
        InputPort<SplineBehaviour> spline = new InputPort<SplineBehaviour>();

        [ScriptPort("point", "The point used as a reference.")]
        InputPort<Vector3> point = new InputPort<Vector3>();

        [ScriptPort("result", "The resulting point on the spline.")]
        OutputPort<Vector3> result = new OutputPort<Vector3>();

        protected override void OnExecuted()
        {
            var splineValue = spline.GetValue();
            var pointValue = point.GetValue();

            if (splineValue != null)
            {
                // The second argument is fixed at 100 here; the node exposes no port to change it.
                result.Value = splineValue.GetClosestPoint(pointValue, 100);
            }
            else
            {
                // With no spline the output falls back to the world origin, which looks the same
                // as a real result at the origin.
                result.Value = Vector3.zero;
            }

            SetAsDone();
        }
    }
}
