using Movement.Splines;
using UnityEngine;

namespace Movement.Components
{
    /// <summary>
    /// Linear spline behaviour.
    /// </summary>
    public class LinearSpline : SplineBehaviour
    {
        /// <summary>
        /// Created on first read of Spline when null, so callers and the base Reset always get a
        /// curve.
        /// </summary>
        [SerializeField]
        private LinearCurve spline;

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
                    spline = new LinearCurve();
                }
                return spline;
            }
        }
    }
}
