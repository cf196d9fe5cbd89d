using UnityEngine;
using System.Collections.Generic;

namespace Movement.Splines
{
    /// <summary>
    /// A straight line from a start point to an end point.
    /// </summary>
    [System.Serializable]
    public class LinearCurve : SplineBase
    {
        [SerializeField]
        private Vector3 startPoint;
        [SerializeField]
        private Vector3 endPoint;

        /// <summary>Gets the number of points in the spline.</summary>
        public override int PointCount
        {
            get { return 2; }
        }

        /// <summary>Returns the start and end points.</summary>
        public override IEnumerable<Vector3> Points
        {
            get
            {
                yield return startPoint;
                yield return endPoint;
            }
        }

        /// <summary>
        /// Create a new line with the default points.
        /// </summary>
        public LinearCurve()
        {
            Reset();
        }

        /// <summary>
        /// Create a new line.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point.</param>
        public LinearCurve(Vector3 startPoint, Vector3 endPoint)
        {
            Set(startPoint, endPoint);
        }

        /// <summary>
        /// Reset the line back to the default and calculate the distance.
        /// </summary>
        public override void Reset()
        {
            startPoint = new Vector3(0, 0, 0);
            endPoint = new Vector3(0, 0, 4);
            CalculateDistance();
        }

        /// <summary>
        /// Set new points for the line.
        /// </summary>
        public void Set(Vector3 startPoint, Vector3 endPoint)
        {
            this.startPoint = startPoint;
            this.endPoint = endPoint;
        }

        /// <summary>Returns the point at the index (0 start, 1 end), or zero for any other.</summary>
        public override Vector3 GetPoint(int index)
        {
            if (index == 0) {
                return startPoint;
            }
            if (index == 1) {
                return endPoint;
            }
            return Vector3.zero;
        }

        /// <summary>Sets the point at the index (0 start, 1 end); other indices are ignored.</summary>
        public override void SetPoint(int index, Vector3 point)
        {
            if (index == 0) {
                startPoint = point;
            } else if (index == 1) {
                endPoint = point;
            }
        }

        /// <summary>Returns the position on the line at the specified time (0 to 1).</summary>
        public override Vector3 Evaluate(float t)
        {
            return Vector3.Lerp(startPoint, endPoint, t);
        }

        /// <summary>Returns the velocity, the same at every time.</summary>
        public override Vector3 EvaluateVelocity(float t)
        {
            return endPoint - startPoint;
        }

        /// <summary>Returns the acceleration, which is zero on a line.</summary>
        public override Vector3 EvaluateAcceleration(float t)
        {
            return Vector3.zero;
        }
    }
}
