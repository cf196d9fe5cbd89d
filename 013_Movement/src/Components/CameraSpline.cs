using Movement.Splines;
using UnityEngine;

namespace Movement.Components
{
    /// <summary>
    /// Camera spline behaviour.
    /// </summary>
    public class CameraSpline : SplineBehaviour
    {
        /// <summary>
        /// Built on first access if the serialized field is null, so Spline never returns null and
        /// Reset in the base class can always call into it.
        /// </summary>
        [SerializeField]
        private CameraCatmullRom spline;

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
                    spline = new CameraCatmullRom();
                }
                return spline;
            }
        }
    }
}
