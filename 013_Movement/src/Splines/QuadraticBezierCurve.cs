using UnityEngine;
using System.Collections.Generic;

namespace Movement.Splines
{
    /// <summary>
    /// A quadratic bezier curve from a start point to an end point, pulled towards one control
    /// point.
    /// </summary>
    [System.Serializable]
    public class QuadraticBezierCurve : SplineBase
    {
        [SerializeField]
        private Vector3 startPoint;
        [SerializeField]
        private Vector3 control;
        [SerializeField]
        private Vector3 endPoint;

        /// <summary>Gets the number of points in the spline.</summary>
        public override int PointCount
        {
            get { return 3; }
        }

        /// <summary>Returns all the control points: start, control, end.</summary>
        public override IEnumerable<Vector3> Points
        {
            get
            {
                yield return startPoint;
                yield return control;
                yield return endPoint;
            }
        }

        /// <summary>
        /// Create a new spline with the default points.
        /// </summary>
        public QuadraticBezierCurve()
        {
            Reset();
        }

        /// <summary>
        /// Create a new spline.
        /// </summary>
        /// <param name="startPoint">First control point.</param>
        /// <param name="control">Second control point.</param>
        /// <param name="endPoint">Third control point.</param>
        public QuadraticBezierCurve(Vector3 startPoint, Vector3 control, Vector3 endPoint)
        {
            Set(startPoint, control, endPoint);
        }

        /// <summary>
        /// Reset the spline back to the default and calculate the distance.
        /// </summary>
        public override void Reset()
        {
            startPoint = new Vector3(0, 0, 0);
            control = new Vector3(0, 2, 2);
            endPoint = new Vector3(0, 0, 4);
            CalculateDistance();
        }

        /// <summary>
        /// Set new points for the spline.
        /// </summary>
        public void Set(Vector3 startPoint, Vector3 control, Vector3 endPoint)
        {
            this.startPoint = startPoint;
            this.control = control;
            this.endPoint = endPoint;
        }

        /// <summary>Returns the control point at the index, or zero outside 0..2.</summary>
        public override Vector3 GetPoint(int index)
        {
            if (index == 0) {
                return startPoint;
            }
            if (index == 1) {
                return control;
            }
            if (index == 2) {
                return endPoint;
            }
            return Vector3.zero;
        }

        /// <summary>Sets the control point at the index; other indices are ignored.</summary>
        public override void SetPoint(int index, Vector3 point)
        {
            if (index == 0) {
                startPoint = point;
            } else if (index == 1) {
                control = point;
            } else if (index == 2) {
                endPoint = point;
            }
        }

        /// <summary>Returns the position of the spline at the specified time (0 to 1).</summary>
        public override Vector3 Evaluate(float t)
        {
            t = Mathf.Clamp01(t);

            float oneMinusT = 1 - t;
            return oneMinusT * oneMinusT * startPoint + 2 * oneMinusT * t * control + t * t * endPoint;
        }

        /// <summary>Returns the velocity of the spline at the specified time.</summary>
        public override Vector3 EvaluateVelocity(float t)
        {
            t = Mathf.Clamp01(t);

            float oneMinusT = 1 - t;
            return 2 * (oneMinusT * (control - startPoint) + t * (endPoint - control));
        }

        /// <summary>Returns the acceleration of the spline, the same at every time.</summary>
        public override Vector3 EvaluateAcceleration(float t)
        {
            return 2 * (endPoint - 2 * control + startPoint);
        }
    }
}
