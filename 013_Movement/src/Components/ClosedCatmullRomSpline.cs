using Movement.Splines;
using UnityEngine;

namespace Movement.Components
{
    /// <summary>
    /// Closed Catmull-Rom spline behaviour.
    /// </summary>
    public class ClosedCatmullRomSpline : SplineBehaviour
    {
        /// <summary>
        /// Created lazily when null, so Spline always returns an instance and the base class need
        /// not check it in Reset.
        /// </summary>
        [SerializeField]
        private ClosedCatmullRom spline;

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
                    spline = new ClosedCatmullRom();
                }
                return spline;
            }
        }
    }
}
