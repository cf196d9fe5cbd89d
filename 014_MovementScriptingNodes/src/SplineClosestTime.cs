/*
 * Returns the spline time nearest to a reference position through GetClosestT, writing it to a
 * float output before completing.
 */
using CytaZa;
using Movement.Components;
using UnityEngine;

namespace Movement.ScriptingNodes
{
    /// <summary>
    /// Gets the closest time on the spline from a specific point.
    /// </summary>
    [ScriptNode("Actions/Movement/Spline/Spline Closest Time", "Gets the closest time on a spline from a specific point.")]
    public sealed class SplineClosestTime : ScriptAction
    {
        [ScriptPort("spline", "The spline.")]
        InputPort<SplineBehaviour> spline = new InputPort<SplineBehaviour>();

        [ScriptPort("point", "The point used as a reference.")]
        InputPort<Vector3> point = new InputPort<Vector3>();

        [ScriptPort("time", "The closest time on the spline.")]
        OutputPort<float> time = new OutputPort<float>();

        protected override void OnExecuted()
        {
            var splineValue = spline.GetValue();
            var pointValue = point.GetValue();

            if (splineValue != null)
            {
                // A constant 100 is passed as the second argument and cannot be set from the
                // graph; the resulting time can feed SetFollowerTime or the evaluate nodes.
                time.Value = splineValue.GetClosestT(pointValue, 100);
            }
            else
            {
                // A null spline yields time 0, the same value as a point nearest the spline's
                // start.
                time.Value = 0f;
            }

            SetAsDone();
        }
    }
}
