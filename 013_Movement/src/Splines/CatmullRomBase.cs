using UnityEngine;
using System.Collections.Generic;

namespace Movement.Splines
{
    /// <summary>
    /// Base class of the Catmull-Rom splines: holds the control points, the time of each point and
    /// the cached arc length of each segment.
    /// </summary>
    [System.Serializable]
    public abstract class CatmullRomBase : SplineBase
    {
        [SerializeField]
        protected Vector3[] controlPoints;

        /// <summary>
        /// The time of each point; segment i runs from times[i] to times[i + 1].
        /// </summary>
        [SerializeField]
        protected float[] times;

        /// <summary>
        /// The arc length of each segment, filled by CalculateDistance.
        /// </summary>
        [SerializeField]
        protected float[] lengths;

        /// <summary>Gets the number of points in the spline.</summary>
        public override int PointCount
        {
            get { return controlPoints.Length; }
        }

        /// <summary>Returns all the control points.</summary>
        public override IEnumerable<Vector3> Points
        {
            get { return controlPoints; }
        }

        /// <summary>
        /// Create a new spline with the default points.
        /// </summary>
        protected CatmullRomBase()
        {
            Reset();
        }

        /// <summary>
        /// Create a new spline from the given points.
        /// </summary>
        /// <param name="points">The control point array of points.</param>
        protected CatmullRomBase(Vector3[] points)
        {
            Set(points);
        }

        /// <summary>
        /// Create a new spline from the given transforms.
        /// </summary>
        /// <param name="transformPoints">The control point array of transform points.</param>
        /// <param name="local">Should the local or world position be used?</param>
        protected CatmullRomBase(Transform[] transformPoints, bool local)
        {
            Set(transformPoints, local);
        }

        /// <summary>Returns the control point at the specified index.</summary>
        /// <param name="index">The index of the control point.</param>
        /// <returns>The control point, or Vector3.zero if the index is out of range.</returns>
        public override Vector3 GetPoint(int index)
        {
            return (index >= 0 && index < controlPoints.Length) ? controlPoints[index] : Vector3.zero;
        }

        /// <summary>Sets the control point at the specified index.</summary>
        /// <param name="index">The index of the control point.</param>
        /// <param name="point">The new position of the control point.</param>
        public override void SetPoint(int index, Vector3 point)
        {
            if (index >= 0 && index < controlPoints.Length) {
                controlPoints[index] = point;
            }
        }

        /// <summary>
        /// Set the spline from the transformPoints array.
        /// </summary>
        /// <param name="transformPoints">The new points to use.</param>
        /// <param name="local">Should the local position or world position be used?</param>
        public virtual void Set(Transform[] transformPoints, bool local)
        {
            if (transformPoints == null) {
                throw new System.ArgumentNullException("transformPoints", "The control points cannot be null.");
            }
            Vector3[] points = new Vector3[transformPoints.Length];
            for (int i = 0; i < transformPoints.Length; ++i) {
                points[i] = local ? transformPoints[i].localPosition : transformPoints[i].position;
            }
            Set(points);
        }

        /// <summary>
        /// Set the spline from the points.
        /// </summary>
        /// <param name="points">The new points to use.</param>
        public abstract void Set(Vector3[] points);

        /// <summary>
        /// Set the spline from the points and the times.
        /// </summary>
        /// <param name="points">The new points to use.</param>
        /// <param name="times">The new times to use.</param>
        public abstract void Set(Vector3[] points, float[] times);

        /// <summary>
        /// Add a control point.
        /// </summary>
        /// <param name="point">The new control point to add.</param>
        public virtual void AddPoint(Vector3 point)
        {
            RepairSpline();
            var points = new List<Vector3>(controlPoints);
            points.Add(point);
            Set(points.ToArray());
        }

        /// <summary>
        /// Insert a control point at the specified index.
        /// </summary>
        /// <param name="index">The index to insert the control point.</param>
        /// <param name="point">The new control point to add.</param>
        public virtual void InsertPoint(int index, Vector3 point)
        {
            if (index < controlPoints.Length) {
                RepairSpline();
                var points = new List<Vector3>(controlPoints);
                points.Insert(index <= 0 ? 0 : index, point);
                Set(points.ToArray());
                return;
            }
            AddPoint(point);
        }

        /// <summary>
        /// Remove a control point at the specified index.
        /// </summary>
        /// <param name="index">The index to remove the control point.</param>
        public virtual void RemovePoint(int index)
        {
            if (index >= 0 && index < controlPoints.Length) {
                var points = new List<Vector3>(controlPoints);
                points.RemoveAt(index);
                Set(points.ToArray());
            }
        }

        /// <summary>
        /// Calculates the arc length of every segment and the total distance. The segments are
        /// integrated exactly enough by Gauss-Legendre, so the sample count is not used.
        /// </summary>
        /// <param name="samples">The number of subdivisions (not used).</param>
        public override void CalculateDistance(int samples)
        {
            float distance = 0;
            for (int i = 0; i < lengths.Length; ++i) {
                lengths[i] = SegmentArcLength(i, 0, 1);
                distance += lengths[i];
            }
            totalDistance = distance;
        }

        /// <summary>
        /// Spaces the times evenly from 0 to 1.
        /// </summary>
        protected void SetupTimesByNormalize()
        {
            for (int i = 0; i < times.Length; ++i) {
                times[i] = i / (float)(times.Length - 1);
            }
        }

        /// <summary>
        /// Finds the time the distance s away from t, searching forward (positive) or backward between
        /// the given bounds, which must hold the answer.
        /// </summary>
        protected float SolveTimeByDistance(float t, float s, bool positive, float oldT, float startTime, float endTime)
        {
            // Use Newton-Raphson iteration to find the solution.
            var time = t + s * (endTime - startTime) / totalDistance;
            // Newton-Raphson steps are kept inside a shrinking bracket. oldT is moved up when the
            // arc falls short and the far bound is moved in when it overshoots.
            for (int i = 0; i < 32; i++) {
                var f = positive ? ArcLength(t, time) - s : ArcLength(time, t) + s;
                if (Mathf.Abs(f) < 0.001f) {
                    return time;
                }
                if (f < 0) {
                    oldT = time;
                } else if (positive) {
                    endTime = time;
                } else {
                    startTime = time;
                }
                var df = EvaluateVelocity(time).magnitude;
                if (positive) {
                    // Takes a bisection step when the Newton step would leave the bracket,
                    // detected by the sign test on both bounds.
                    if (((time - oldT) * df - f) * ((time - endTime) * df - f) > -0.001f) {
                        // Bisection used if next Newton-Raphson iteration is outside of bounds.
                        time = 0.5f * (oldT + endTime);
                    } else {
                        // Newton-Raphson iteration.
                        time -= f / df;
                    }
                } else {
                    // The backward case mirrors the forward case, with startTime as the far bound.
                    if (((oldT - time) * df - f) * ((startTime - time) * df - f) > -0.001f) {
                        // Bisection used if next Newton-Raphson iteration is outside of bounds.
                        time = 0.5f * (oldT + startTime);
                    } else {
                        // Newton-Raphson iteration.
                        time += f / df;
                    }
                }
            }

            // Ensure that we don't end up with an unreasonable result because no root was found.
            return t;
        }

        /// <summary>
        /// Repair the spline if it is null or invalid.
        /// </summary>
        protected abstract void RepairSpline();

        /// <summary>
        /// Arc length between two times on the spline.
        /// </summary>
        protected abstract float ArcLength(float t1, float t2);

        /// <summary>
        /// Arc length of one segment between two normalized (0 to 1) times of that segment.
        /// </summary>
        protected abstract float SegmentArcLength(int index, float u1, float u2);
    }
}
