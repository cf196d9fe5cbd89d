using Movement.Splines;
using UnityEngine;

namespace Movement.Components
{
    /// <summary>
    /// Cubic bézier spline behaviour.
    /// </summary>
    public class CubicBezierSpline : SplineBehaviour
    {
        /// <summary>
        /// If Unity left this field null, the getter creates a default curve, so Spline is never
        /// null here.
        /// </summary>
        [SerializeField]
        private CubicBezierCurve spline;

        /// <summary>
        /// Gets the spline used.
        /// </summary>
        /// <value>
        /// The spline.
        /// </value>
        public override SplineBase Spline
        {
            get
            {
                if (spline == null)
                {
                    spline = new CubicBezierCurve();
                }
                return spline;
            }
        }
    }
}
