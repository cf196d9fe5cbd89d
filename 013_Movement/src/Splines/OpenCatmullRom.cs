using UnityEngine;
using System.Collections.Generic;

namespace Movement.Splines
{
    /// <summary>
    /// A spline that travels through a set of points using Catmull-Rom interpolation, from the
    /// first point to the last.
    /// </summary>
    [System.Serializable]
    public class OpenCatmullRom : CatmullRomBase
    {
        /// <summary>
        /// Create a new spline.
        /// </summary>
        public OpenCatmullRom() { }

        /// <summary>
        /// Create a new spline from the given points.
        /// </summary>
        /// <param name="points">The control point array of points.</param>
        public OpenCatmullRom(Vector3[] points) : base(points) { }

        /// <summary>
        /// Create a new spline from the given transforms.
        /// </summary>
        /// <param name="transformPoints">The control point array of transform points.</param>
        /// <param name="local">Should the local or world position be used?</param>
        public OpenCatmullRom(Transform[] transformPoints, bool local) : base(transformPoints, local) { }

        /// <summary>
        /// Reset the spline to the default.
        /// </summary>
        public override void Reset()
        {
            Set(new Vector3[] { new Vector3(0, 0, 0), new Vector3(0, 1, 1), new Vector3(0, 1.5f, 2), new Vector3(0, 0, 3) });
            CalculateDistance();
        }

        /// <summary>
        /// Set the spline from the points.
        /// </summary>
        /// <param name="points">The new points to use.</param>
        public override void Set(Vector3[] points)
        {
            if (points == null) {
                throw new System.ArgumentNullException("points", "The control points cannot be null.");
            }
            // One time per point, spaced evenly from 0 to 1.
            float[] times = new float[points.Length];
            for (int i = 0; i < times.Length; ++i) {
                times[i] = i / (float)(times.Length - 1);
            }
            Set(points, times);
        }

        /// <summary>
        /// Set the spline from the points and the times.
        /// </summary>
        /// <param name="points">The new points to use.</param>
        /// <param name="times">The new times to use.</param>
        public override void Set(Vector3[] points, float[] times)
        {
            if (points == null) {
                throw new System.ArgumentNullException("points", "The control points cannot be null.");
            }
            if (times == null) {
                throw new System.ArgumentNullException("times", "The control point times cannot be null.");
            }
            if (points.Length < 4) {
                throw new System.ArgumentException("The control points must be at least 4.", "points");
            }
            if (times.Length != points.Length) {
                throw new System.ArgumentException("The control point times array must be the same length as the control point array.", "times");
            }
            controlPoints = points;
            this.times = times;
            lengths = new float[points.Length - 1];
        }

        /// <summary>Returns the position of the spline at the specified time.</summary>
        /// <param name="t">The time on the spline to get the position.</param>
        /// <returns>The position of the spline at the specified time.</returns>
        public override Vector3 Evaluate(float t)
        {
            float normalizedTime;
            Vector3 start, a, b, c;
            Segment(WrapTime(t), out normalizedTime, out start, out a, out b, out c);
            return start + 0.5f * normalizedTime * (c + normalizedTime * (b + normalizedTime * a));
        }

        /// <summary>
        /// Derivative of the segment's curve with respect to its normalized time.
        /// </summary>
        public override Vector3 EvaluateVelocity(float t)
        {
            float normalizedTime;
            Vector3 start, a, b, c;
            Segment(WrapTime(t), out normalizedTime, out start, out a, out b, out c);
            return 0.5f * c + normalizedTime * (b + 1.5f * normalizedTime * a);
        }

        /// <summary>Returns the acceleration of the spline at the specified time.</summary>
        /// <param name="t">The time on the spline to get the acceleration.</param>
        /// <returns>The acceleration of the spline at the specified time.</returns>
        public override Vector3 EvaluateAcceleration(float t)
        {
            float normalizedTime;
            Vector3 start, a, b, c;
            Segment(WrapTime(t), out normalizedTime, out start, out a, out b, out c);
            return b + 3 * normalizedTime * a;
        }

        /// <summary>
        /// Advance the time (t) by the magnitude specified (s). Travel past either end stops at
        /// that end.
        /// </summary>
        /// <param name="t">The original time value.</param>
        /// <param name="s">The distance to move from the original time value.</param>
        /// <returns>The time the position the length from the original time value.</returns>
        public override float AdvanceTimeByDistance(float t, float s)
        {
            var oldT = t;

            var endTime = times[times.Length - 1];
            var startTime = times[0];
            var positive = true;
            if (s > 0) {
                if (s >= ArcLength(t, endTime)) {
                    return endTime;
                }
            } else if (s < 0) {
                positive = false;
                if (s <= -ArcLength(startTime, t)) {
                    return startTime;
                }
            } else {
                return oldT;
            }

            return SolveTimeByDistance(t, s, positive, oldT, startTime, endTime);
        }

        /// <summary>
        /// Repair the spline if it is null or invalid.
        /// </summary>
        protected override void RepairSpline()
        {
            if (controlPoints.Length < 4) {
                List<Vector3> controlPointsList = new List<Vector3>(controlPoints);
                Vector3 lastPoint = controlPointsList.Count > 0 ? controlPointsList[controlPointsList.Count - 1] : Vector3.zero;
                Vector3 secondToLastPoint = controlPointsList.Count > 1 ? controlPointsList[controlPointsList.Count - 2] : lastPoint + Vector3.forward;
                Vector3 offset = (lastPoint - secondToLastPoint).normalized;
                for (int i = controlPoints.Length; i < 4; ++i) {
                    lastPoint = lastPoint + offset;
                    controlPointsList.Add(lastPoint);
                }
                controlPoints = controlPointsList.ToArray();
            }
            if (times.Length != controlPoints.Length) {
                times = new float[controlPoints.Length];
                SetupTimesByNormalize();
            }
            if (lengths.Length != controlPoints.Length - 1) {
                lengths = new float[controlPoints.Length - 1];
                CalculateDistance();
            }
        }

        /// <summary>
        /// Arc length between two times; negative when t2 is before t1.
        /// </summary>
        protected override float ArcLength(float t1, float t2)
        {
            t1 = Mathf.Clamp(t1, times[0], times[times.Length - 1]);
            t2 = Mathf.Clamp(t2, times[0], times[times.Length - 1]);
            if (t1 == t2) {
                return 0;
            }
            if (t2 < t1) {
                return -ArcLength(t2, t1);
            }

            int index1 = SegmentIndex(t1);
            float normalizedt1 = (t1 - times[index1]) / (times[index1 + 1] - times[index1]);
            int index2 = SegmentIndex(t2);
            float normalizedt2 = (t2 - times[index2]) / (times[index2 + 1] - times[index2]);

            if (index1 == index2) {
                return SegmentArcLength(index1, normalizedt1, normalizedt2);
            }
            float arcLength = SegmentArcLength(index1, normalizedt1, 1);
            for (int i = index1 + 1; i < index2; i++) {
                arcLength += lengths[i];
            }
            arcLength += SegmentArcLength(index2, 0, normalizedt2);
            return arcLength;
        }

        /// <summary>
        /// Arc length of one segment between two normalized times, by Gauss-Legendre.
        /// </summary>
        protected override float SegmentArcLength(int index, float u1, float u2)
        {
            if (u2 <= u1) {
                return 0;
            }
            if (u1 < 0) {
                u1 = 0;
            }
            if (u2 > 1) {
                u2 = 1;
            }

            Vector3 start, a, b, c;
            Coefficients(index, out start, out a, out b, out c);

            float arcLength = 0;
            for (int i = 0; i < 5; i++) {
                float t = 0.5f * ((u2 - u1) * gaussAbscissae[i] + u2 + u1);
                var speedVector = 0.5f * c + t * (b + 1.5f * t * a);
                arcLength += gaussWeights[i] * speedVector.magnitude;
            }
            arcLength *= 0.5f * (u2 - u1);
            return arcLength;
        }

        /// <summary>
        /// The segment holding time t (segment i runs from times[i] to times[i + 1]).
        /// </summary>
        private int SegmentIndex(float t)
        {
            int index = 0;
            for (; index < controlPoints.Length - 2; ++index) {
                if (t <= times[index + 1]) {
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Finds the segment of time t, its normalized time and its curve coefficients.
        /// </summary>
        private void Segment(float t, out float normalizedTime, out Vector3 start, out Vector3 a, out Vector3 b, out Vector3 c)
        {
            int index = SegmentIndex(t);
            normalizedTime = (t - times[index]) / (times[index + 1] - times[index]);
            Coefficients(index, out start, out a, out b, out c);
        }

        /// <summary>
        /// The curve of segment index is start + 0.5 * u * (c + u * (b + u * a)) for u from 0 to 1.
        /// The first and last segments have no point beyond them, so they are quadratics through
        /// three points (a is zero), as in CameraCatmullRom.EvaluateRotation; the others are
        /// uniform Catmull-Rom cubics.
        /// </summary>
        private void Coefficients(int index, out Vector3 start, out Vector3 a, out Vector3 b, out Vector3 c)
        {
            if (index == 0) {
                var p0 = controlPoints[0];
                var p1 = controlPoints[1];
                var p2 = controlPoints[2];
                start = p0;
                a = Vector3.zero;
                b = p0 - 2 * p1 + p2;
                c = 4 * p1 - 3 * p0 - p2;
            } else if (index == controlPoints.Length - 2) {
                var p0 = controlPoints[index - 1];
                var p1 = controlPoints[index];
                var p2 = controlPoints[index + 1];
                start = p1;
                a = Vector3.zero;
                b = p0 - 2 * p1 + p2;
                c = p2 - p0;
            } else {
                var p0 = controlPoints[index - 1];
                var p1 = controlPoints[index];
                var p2 = controlPoints[index + 1];
                var p3 = controlPoints[index + 2];
                start = p1;
                a = 3 * p1 - p0 - 3 * p2 + p3;
                b = 2 * p0 - 5 * p1 + 4 * p2 - p3;
                c = p2 - p0;
            }
        }

        /// <summary>
        /// Five-point Gauss-Legendre nodes and weights on [-1, 1].
        /// </summary>
        private static readonly float[] gaussAbscissae = { 0, 0.5384693f, -0.5384693f, 0.90617985f, -0.90617985f };
        private static readonly float[] gaussWeights = { 0.5688889f, 0.47862867f, 0.47862867f, 0.23692688f, 0.23692688f };
    }
}
