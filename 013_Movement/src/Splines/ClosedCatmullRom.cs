using UnityEngine;
using System.Collections.Generic;

namespace Movement.Splines
{
    /// <summary>
    /// A spline class which is a closed loop.
    /// </summary>
    [System.Serializable]
    public class ClosedCatmullRom : CatmullRomBase
    {
        /// <summary>Can the spline be looped or does it end?</summary>
        public override bool IsLoopable
        {
            // Tells callers that time may run past the end and wrap back to the start.
            get { return true; }
        }

        /// <summary>
        /// Create a new spline.
        /// </summary>
        public ClosedCatmullRom() { }

        /// <summary>
        /// Create a new spline from the given points.
        /// </summary>
        /// <param name="points">The control point array of points.</param>
        public ClosedCatmullRom(Vector3[] points) : base(points) { }

        /// <summary>
        /// Create a new spline from the given transforms.
        /// </summary>
        /// <param name="transformPoints">The control point array of transform points.</param>
        /// <param name="local">Should the local or world position be used?</param>
        public ClosedCatmullRom(Transform[] transformPoints, bool local) : base(transformPoints, local) { }

        /// <summary>
        /// Reset the spline to the default.
        /// </summary>
        public override void Reset()
        {
            // A diamond of four points in the XZ plane, which is the minimum accepted and gives a
            // loop with no sharp corners.
            Set(new Vector3[] { new Vector3(-1, 0, 0), new Vector3(0, 0, -1), new Vector3(1, 0, 0), new Vector3(0, 0, 1) });
            CalculateDistance();
        }

        /// <summary>
        /// Wrap the specified time within the times array.
        /// </summary>
        /// <param name="time">The time to wrap.</param>
        /// <returns>The wrapped time.</returns>
        public override float WrapTime(float time)
        {
            // Wraps time into [first, last). For times 0..1, 1.25 maps to 0.25 and -0.25 maps to
            // 0.75. C# % keeps the sign of the dividend, which is why negative results are shifted
            // by delta.
            float firstTime = times[0];
            float lastTime = times[times.Length - 1];
            float delta = lastTime - firstTime;
            float value = (time - firstTime) % delta;
            if (value < 0) {
                value = delta + value;
            }
            return value + firstTime;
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
            if (points.Length < 4) {
                throw new System.ArgumentException("The control points must be at least 4.", "points");
            }
            // Holds one more time than there are points, because the closing segment runs from the
            // last point back to the first. Four points give times 0, 0.25, 0.5, 0.75, 1.
            float[] times = new float[points.Length + 1];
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
            if (times.Length != points.Length + 1) {
                throw new System.ArgumentException("The control point times array must be the length of the control point array plus one extra (for the looping end to start segment).", "times");
            }
            // The arrays are stored by reference, not copied. Lengths are only allocated here, so
            // CalculateDistance must run before any arc-length query.
            controlPoints = points;
            this.times = times;
            lengths = new float[points.Length];
        }

        /// <summary>Returns the position of the spline at the specified time.</summary>
        /// <param name="t">The time on the spline to get the position.</param>
        /// <returns>The position of the spline at the specified time.</returns>
        public override Vector3 Evaluate(float t)
        {
            t = WrapTime(t);
            int index = 0;
            for (; index < controlPoints.Length - 1; ++index) {
                if (t <= times[index + 1]) {
                    break;
                }
            }

            float startTime = times[index];
            float endTime = times[index + 1];
            float normalizedTime = (t - startTime) / (endTime - startTime);
            // Indices wrap in both directions, so the segment from the last point back to the
            // first uses the last, first, second and third points.
            int i0 = index > 0 ? index - 1 : controlPoints.Length - 1;
            int i1 = index;
            int i2 = (index + 1) % controlPoints.Length;
            int i3 = (index + 2) % controlPoints.Length;

            var a = 3 * controlPoints[i1] - controlPoints[i0] - 3 * controlPoints[i2] + controlPoints[i3];
            var b = 2 * controlPoints[i0] - 5 * controlPoints[i1] + 4 * controlPoints[i2] - controlPoints[i3];
            var c = controlPoints[i2] - controlPoints[i0];

            // Position on a uniform Catmull-Rom cubic. At normalizedTime 0 it equals
            // controlPoints[index], and at 1 it equals the next point.
            return controlPoints[index] + 0.5f * normalizedTime * (c + normalizedTime * (b + normalizedTime * a));
        }

        /// <summary>
        /// Derivative of the cubic with respect to normalizedTime, not with respect to t. It is not
        /// scaled by the segment duration.
        /// </summary>
        public override Vector3 EvaluateVelocity(float t)
        {
            t = WrapTime(t);
            int index = 0;
            for (; index < controlPoints.Length - 1; ++index) {
                if (t <= times[index + 1]) {
                    break;
                }
            }

            float startTime = times[index];
            float endTime = times[index + 1];
            float normalizedTime = (t - startTime) / (endTime - startTime);
            int i0 = index > 0 ? index - 1 : controlPoints.Length - 1;
            int i1 = index;
            int i2 = (index + 1) % controlPoints.Length;
            int i3 = (index + 2) % controlPoints.Length;

            var a = 3 * controlPoints[i1] - controlPoints[i0] - 3 * controlPoints[i2] + controlPoints[i3];
            var b = 2 * controlPoints[i0] - 5 * controlPoints[i1] + 4 * controlPoints[i2] - controlPoints[i3];
            var c = controlPoints[i2] - controlPoints[i0];

            return 0.5f * c + normalizedTime * (b + 1.5f * normalizedTime * a);
        }

        /// <summary>Returns the acceleration of the spline at the specified time.</summary>
        /// <param name="t">The time on the spline to get the acceleration.</param>
        /// <returns>The acceleration of the spline at the specified time.</returns>
        public override Vector3 EvaluateAcceleration(float t)
        {
            t = WrapTime(t);
            int index = 0;
            for (; index < controlPoints.Length - 1; ++index) {
                if (t <= times[index + 1]) {
                    break;
                }
            }

            float startTime = times[index];
            float endTime = times[index + 1];
            float normalizedTime = (t - startTime) / (endTime - startTime);
            int i0 = index > 0 ? index - 1 : controlPoints.Length - 1;
            int i1 = index;
            int i2 = (index + 1) % controlPoints.Length;
            int i3 = (index + 2) % controlPoints.Length;

            var a = 3 * controlPoints[i1] - controlPoints[i0] - 3 * controlPoints[i2] + controlPoints[i3];
            var b = 2 * controlPoints[i0] - 5 * controlPoints[i1] + 4 * controlPoints[i2] - controlPoints[i3];

            // Second derivative of the cubic with respect to normalizedTime: 0.5 * (2b + 6 *
            // normalizedTime * a).
            return b + 3 * normalizedTime * a;
        }

        /// <summary>
        /// Advance the time (t) by the magnitude specified (s).
        /// </summary>
        /// <param name="t">The original time value.</param>
        /// <param name="s">The distance to move from the original time value.</param>
        /// <returns>The time the position the length from the original time value.</returns>
        public override float AdvanceTimeByDistance(float t, float s)
        {
            // The old time is returned if no change needs to be made.
            var oldT = t;

            var endTime = times[times.Length - 1];
            var startTime = times[0];
            var positive = true;
            // A distance that reaches past the end of the loop wraps by recursing from time 0 with
            // the remaining distance. Backward travel wraps the same way from the end time.
            if (s > 0) {
                var currentToEndDistance = ArcLength(t, endTime);
                if (s >= currentToEndDistance) {
                    return AdvanceTimeByDistance(0, s - currentToEndDistance);
                }
            } else if (s < 0) {
                positive = false;
                var startToCurrentDistance = ArcLength(startTime, t);
                if (s <= -startToCurrentDistance) {
                    return AdvanceTimeByDistance(endTime, s + startToCurrentDistance);
                }
            } else {
                // A zero distance returns the input time unchanged.
                return oldT;
            }

            return SolveTimeByDistance(t, s, positive, oldT, startTime, endTime);
        }

        /// <summary>
        /// Repair the spline if it is null or invalid.
        /// </summary>
        protected override void RepairSpline()
        {
            // Pads to four points by continuing a unit step past the last point in the direction
            // of the last two. With no points the direction defaults to backward from the origin.
            if (controlPoints.Length < 4) {
                List<Vector3> controlPointsList = new List<Vector3>(controlPoints);
                Vector3 lastPoint = controlPointsList.Count > 0 ? controlPointsList[controlPointsList.Count - 1] : Vector3.zero;
                Vector3 secondToLastPoint = controlPointsList.Count > 1 ? controlPointsList[controlPointsList.Count - 2] : lastPoint + Vector3.forward;
                Vector3 offset = (lastPoint - secondToLastPoint).normalized;
                for (int i = controlPoints.Length; i < 4; ++i) {
                    Vector3 newPoint = lastPoint + offset;
                    lastPoint = newPoint;
                    controlPointsList.Add(newPoint);
                }
                controlPoints = controlPointsList.ToArray();
            }
            // Times must hold points + 1 entries to cover the closing segment.
            if (times.Length != controlPoints.Length + 1) {
                times = new float[controlPoints.Length + 1];
                SetupTimesByNormalize();
            }
            if (lengths.Length != controlPoints.Length) {
                lengths = new float[controlPoints.Length];
                CalculateDistance();
            }
        }

        /// <summary>
        /// Arc length the segment from the specified points and times.
        /// </summary>
        /// <param name="t1">The start time of the arc length calculation.</param>
        /// <param name="t2">The end time of the arc length calculation.</param>
        /// <returns>The arc length of the segment.</returns>
        protected override float ArcLength(float t1, float t2)
        {
            // Make sure the time values lie within the deltaTimes.
            // Both times are wrapped into the loop range. Note that t1 at the end time wraps to the
            // start time, while t2 may stay at the end time.
            if (t1 < times[0] || t1 >= times[times.Length - 1]) {
                t1 = WrapTime(t1);
            }
            if (t2 < times[0] || t2 > times[times.Length - 1]) {
                t2 = WrapTime(t2);
            }

            // The length should be 0 if the times are the same.
            if (t1 == t2) {
                return 0;
            }

            // The order must be flipped if the second time is before the first time.
            if (t2 < t1) {
                float firstPart = ArcLength(t1, times[times.Length - 1]);
                float secondPart = ArcLength(times[0], t2);
                return firstPart + secondPart;
            }

            int index1 = 0;
            for (; index1 < controlPoints.Length - 1; ++index1) {
                if (t1 <= times[index1 + 1]) {
                    break;
                }
            }

            float normalizedt1 = (t1 - times[index1]) / (times[index1 + 1] - times[index1]);

            int index2 = 0;
            for (; index2 < controlPoints.Length - 1; ++index2) {
                if (t2 <= times[index2 + 1]) {
                    break;
                }
            }

            float normalizedt2 = (t2 - times[index2]) / (times[index2 + 1] - times[index2]);

            // If the same segment then the arc length is simply the arc length between the two points within the segment.
            // Otherwise, it is the arc length of the first segment, plus the sum of the intermediate segments, plus
            // the arc length of the last segment.
            float arcLength;
            // Full segments between the two ends use the cached lengths, which must be kept
            // current by CalculateDistance.
            if (index1 == index2) {
                arcLength = SegmentArcLength(index1, normalizedt1, normalizedt2);
            } else {
                arcLength = SegmentArcLength(index1, normalizedt1, 1);
                for (int i = index1 + 1; i < index2; i++) {
                    arcLength += lengths[i];
                }
                arcLength += SegmentArcLength(index2, 0, normalizedt2);
            }
            return arcLength;
        }

        /// <summary>
        /// Arc length the segment from the specified points and times.
        /// </summary>
        /// <param name="index">Index of the Catmull-Rom control points.</param>
        /// <param name="u1">The normalized (between 0 and 1) start time of the arc length calculation.</param>
        /// <param name="u2">The normalized (between 0 and 1) end time of the arc length calculation.</param>
        /// <returns>The arc length of the segment.</returns>
        protected override float SegmentArcLength(int index, float u1, float u2)
        {
            // There is no length if the end value is not after the start value.
            if (u2 <= u1) {
                return 0;
            }
            if (u1 < 0) {
                u1 = 0;
            }
            if (u2 > 1) {
                u2 = 1;
            }

            // Use Gauss-Legendre to calculate the arc length.
            int index0 = (index > 0) ? index - 1 : controlPoints.Length - 1;
            int index1 = index;
            int index2 = (index + 1) % controlPoints.Length;
            int index3 = (index + 2) % controlPoints.Length;

            float arcLength = 0;
            var a = 3 * controlPoints[index1] - controlPoints[index0] - 3 * controlPoints[index2] + controlPoints[index3];
            var b = 2 * controlPoints[index0] - 5 * controlPoints[index1] + 4 * controlPoints[index2] - controlPoints[index3];
            var c = controlPoints[index2] - controlPoints[index0];

            for (int i = 0; i < 5; i++) {
                // Maps the abscissa from [-1, 1] into [u1, u2]. The integrand is the same speed
                // expression as EvaluateVelocity.
                float t = 0.5f * ((u2 - u1) * gaussAbscissae[i] + u2 + u1);
                var speedVector = 0.5f * c + t * (b + 1.5f * t * a);

                arcLength += gaussWeights[i] * speedVector.magnitude;
            }

            // Scale by half since the loop earlier doesn't include this.
            arcLength *= 0.5f * (u2 - u1);

            return arcLength;
        }

        /// <summary>
        /// Five-point Gauss-Legendre nodes and weights on [-1, 1]. The weights sum to 2.
        /// </summary>
        private static readonly float[] gaussAbscissae = { 0, 0.5384693f, -0.5384693f, 0.90617985f, -0.90617985f };
        private static readonly float[] gaussWeights = { 0.5688889f, 0.47862867f, 0.47862867f, 0.23692688f, 0.23692688f };
    }
}
