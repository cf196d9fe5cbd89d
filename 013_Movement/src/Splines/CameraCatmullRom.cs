using UnityEngine;
using System.Collections.Generic;

namespace Movement.Splines
{
    /// <summary>
    /// A spline that travels through a set of points using Catmull-Rom interpolation.
    /// </summary>
    [System.Serializable]
    public class CameraCatmullRom : OpenCatmullRom
    {
        /// <summary>
        /// Kept parallel to the control points: index i is the orientation of control point i, and
        /// RepairSpline pads or trims it to the same length.
        /// </summary>
        [SerializeField]
        protected Quaternion[] rotations;

        /// <summary>Returns all the control point rotations.</summary>
        public override IEnumerable<Quaternion> Rotations
        {
            get { return rotations; }
        }

        /// <summary>
        /// Reports that per-point rotations are stored, so EvaluateRotation blends them instead of
        /// using a fixed facing.
        /// </summary>
        public override bool IncludesRotations
        {
            get { return true; }
        }

        public CameraCatmullRom() { }

        /// <summary>
        /// Create a new spline from the given points and rotations.
        /// </summary>
        /// <param name="points">The control points for the curve. Needs to be at least four control points to give the curve a place to start and end.</param>
        /// <param name="rotations">Additional rotations for adding rotation control points.</param>
        public CameraCatmullRom(Vector3[] points, Quaternion[] rotations)
        {
            Set(points, rotations);
        }

        /// <summary>
        /// Create a new spline from the transform points.
        /// </summary>
        /// <param name="transformPoints">Transforms in the scene for adding points and rotations.</param>
        /// <param name="local">Should the local position of the transforms be used?</param>
        public CameraCatmullRom(Transform[] transformPoints, bool local)
            : base(transformPoints, local)
        {
        }

        /// <summary>
        /// Reset the spline back to the default.
        /// </summary>
        public override void Reset()
        {
            // Four points are the minimum every Set overload accepts; all four face world forward,
            // so the blended rotation starts out as a plain forward look.
            Set(new Vector3[] { new Vector3(0, 0, 0), new Vector3(0, 1, 1), new Vector3(0, 1.5f, 2), new Vector3(0, 0, 3) },
                new Quaternion[] { Quaternion.LookRotation(Vector3.forward), Quaternion.LookRotation(Vector3.forward), Quaternion.LookRotation(Vector3.forward), Quaternion.LookRotation(Vector3.forward) });
            CalculateDistance();
        }

        /// <summary>Returns the point rotation at the specified index.</summary>
        /// <param name="index">The index of the control point.</param>
        /// <returns>The requested rotation, or Quaternion.identity if the index is out of range.</returns>
        public override Quaternion GetPointRotation(int index)
        {
            // An out-of-range index returns identity instead of throwing, matching
            // SetPointRotation, which ignores such indices.
            return (index >= 0 && index < rotations.Length) ? rotations[index] : Quaternion.identity;
        }

        /// <summary>
        /// Set the spline from the transformPoints array.
        /// </summary>
        /// <param name="transformPoints">The new points to use.</param>
        /// <param name="local">Should the local position or world position be used?</param>
        public override void Set(Transform[] transformPoints, bool local)
        {
            if (transformPoints == null) {
                throw new System.ArgumentNullException("transformPoints", "The control points cannot be null.");
            }
            if (transformPoints.Length < 4) {
                throw new System.ArgumentException("The control points must be at least 4.", "transformPoints");
            }
            Vector3[] points = new Vector3[transformPoints.Length];
            Quaternion[] rotations = new Quaternion[transformPoints.Length];
            for (int i = 0; i < transformPoints.Length; ++i) {
                points[i] = local ? transformPoints[i].localPosition : transformPoints[i].position;
                rotations[i] = local ? transformPoints[i].localRotation : transformPoints[i].rotation;
            }
            Set(points, rotations);
        }

        /// <summary>
        /// Set the spline from the points.
        /// </summary>
        /// <param name="points">The new points to use.</param>
        public override void Set(Vector3[] points)
        {
            // Spaces the times evenly from 0 to 1; with 5 points they are 0, 0.25, 0.5, 0.75, 1.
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
            // Points given without rotations all get identity, so this overload still leaves
            // rotations the same length as the points.
            var rotations = new Quaternion[points.Length];
            for (int i = 0; i < rotations.Length; ++i)
                rotations[i] = Quaternion.identity;
            Set(points, rotations, times);
        }

        /// <summary>
        /// Set the spline from the points and the rotations.
        /// </summary>
        /// <param name="points">The new points to use.</param>
        /// <param name="rotations">The new rotations to use.</param>
        public void Set(Vector3[] points, Quaternion[] rotations)
        {
            if (points == null) {
                throw new System.ArgumentNullException("points", "The control points cannot be null.");
            }
            if (rotations == null) {
                throw new System.ArgumentNullException("rotations", "The rotations cannot be null.");
            }
            if (points.Length < 4) {
                throw new System.ArgumentException("The control points must be at least 4.", "points");
            }
            if (points.Length != rotations.Length) {
                throw new System.ArgumentException("The rotations array must be the same length as the control point array.", "rotations");
            }

            // Even times over 0..1, the same spacing as Set(Vector3[]).
            float[] times = new float[points.Length];
            for (int i = 0; i < times.Length; ++i) {
                times[i] = i / (float)(times.Length - 1);
            }
            Set(points, rotations, times);
        }

        /// <summary>
        /// Set the spline from the points, rotations, and times.
        /// </summary>
        /// <param name="points">The new points to use.</param>
        /// <param name="rotations">The new rotations to use.</param>
        /// <param name="times">The new times to use.</param>
        public void Set(Vector3[] points, Quaternion[] rotations, float[] times)
        {
            if (points == null) {
                throw new System.ArgumentNullException("points", "The control points cannot be null.");
            }
            if (rotations == null) {
                throw new System.ArgumentNullException("rotations", "The rotations cannot be null.");
            }
            // The point count and times are checked by base.Set, which runs before the rotations
            // are stored, so a failed check leaves the old rotations in place.
            if (points.Length != rotations.Length) {
                throw new System.ArgumentException("The rotations array must be the same length as the control point array.", "rotations");
            }
            base.Set(points, times);
            this.rotations = rotations;
        }

        /// <summary>Sets the point rotation at the specified index.</summary>
        /// <param name="index">The index of the control point.</param>
        /// <param name="rotation">The new rotation of the control point.</param>
        public override void SetPointRotation(int index, Quaternion rotation)
        {
            if (index >= 0 && index < rotations.Length) {
                rotations[index] = rotation;
            }
        }

        /// <summary>
        /// Add a control point.
        /// </summary>
        /// <param name="point">The new control point to add.</param>
        public override void AddPoint(Vector3 point)
        {
            AddPoint(point, Quaternion.identity);
        }

        /// <summary>
        /// Add a control point with rotation.
        /// </summary>
        /// <param name="point">The new control point to add.</param>
        /// <param name="rotation">The rotation of the new control point.</param>
        public void AddPoint(Vector3 point, Quaternion rotation)
        {
            // Repairs first so that controlPoints and rotations have the same length before both
            // lists grow by one and stay index-aligned.
            RepairSpline();
            var points = new List<Vector3>(controlPoints);
            var rotations = new List<Quaternion>(this.rotations);
            points.Add(point);
            rotations.Add(rotation);
            var newPoints = points.ToArray();
            var newRotations = rotations.ToArray();

            Set(newPoints, newRotations);
        }

        /// <summary>
        /// Insert a control point at the specified index.
        /// </summary>
        /// <param name="index">The index to insert the control point.</param>
        /// <param name="point">The new control point to add.</param>
        public override void InsertPoint(int index, Vector3 point)
        {
            InsertPoint(index, point, Quaternion.identity);
        }

        /// <summary>
        /// Insert a control point at the specified index.
        /// </summary>
        /// <param name="index">The index to insert the control point.</param>
        /// <param name="point">The new control point to add.</param>
        /// <param name="rotation">The rotation of the new control point.</param>
        public void InsertPoint(int index, Vector3 point, Quaternion rotation)
        {
            // Any index at or past the end appends instead; negative indices go to the front.
            if (index < controlPoints.Length) {
                RepairSpline();
                List<Vector3> points = new List<Vector3>(controlPoints);
                List<Quaternion> rotations = new List<Quaternion>(this.rotations);
                if (index <= 0) {
                    points.Insert(0, point);
                    rotations.Insert(0, rotation);
                } else {
                    points.Insert(index, point);
                    rotations.Insert(index, rotation);
                }
                var newPoints = points.ToArray();
                var newRotations = rotations.ToArray();

                Set(newPoints, newRotations);
                return;
            }
            AddPoint(point, rotation);
        }

        /// <summary>
        /// Remove a control point at the specified index.
        /// </summary>
        /// <param name="index">The index to remove the control point.</param>
        public override void RemovePoint(int index)
        {
            // Removing a point can leave three, and then Set throws on the minimum of four.
            if (index >= 0 && index < controlPoints.Length) {
                var points = new List<Vector3>(controlPoints);
                var rotations = new List<Quaternion>(this.rotations);
                points.RemoveAt(index);
                rotations.RemoveAt(index);
                var newPoints = points.ToArray();
                var newRotations = rotations.ToArray();
                Set(newPoints, newRotations);
            }
        }

        /// <summary>Returns the rotation that the spline should be at.</summary>
        /// <param name="t">The time on the spline to get the rotation.</param>
        /// <returns>The rotation of the spline at the specified time.</returns>
        public override Quaternion EvaluateRotation(float t)
        {
            // Before the first time or after the last, the end rotation is returned as it is, with
            // no blending.
            if (t <= times[0]) {
                return rotations[0];
            }
            if (t >= times[rotations.Length - 1]) {
                return rotations[rotations.Length - 1];
            }

            // Finds the segment whose end time is at or after t; segment i runs from times[i] to
            // times[i+1].
            int index = 0;
            for (; index < rotations.Length - 1; ++index) {
                if (t <= times[index + 1]) {
                    break;
                }
            }

            float startTime = times[index];
            float endTime = times[index + 1];
            float normalizedTime = (t - startTime) / (endTime - startTime);
            // Each rotation is turned into two points this far from its control point, one along
            // its local up and one along its local forward. These points are pushed through the
            // same curve as the positions, and the facing is rebuilt from where they land, which
            // blends the orientations smoothly. A larger distance makes the result depend less on
            // the position curve.
            const float desiredDistance = 20;
            // The first segment has no point before it, so a quadratic through p0, p1 and p2 is
            // used. At normalizedTime 0 it gives p0, and at 1 it gives p0 + 0.5*(b + a) = p1.
            if (index == 0) {
                var p0 = controlPoints[0];
                var p1 = controlPoints[1];
                var p2 = controlPoints[2];

                var a = p0 - 2 * p1 + p2;
                var b = 4 * p1 - 3 * p0 - p2;
                var pos = p0 + 0.5f * normalizedTime * (b + normalizedTime * a);

                var rotatedPoint0 = Vector3.up * desiredDistance;
                var r0p0 = p0 + rotations[0] * rotatedPoint0;
                var r0p1 = p1 + rotations[1] * rotatedPoint0;
                var r0p2 = p2 + rotations[2] * rotatedPoint0;

                var r0a = r0p0 - 2 * r0p1 + r0p2;
                var r0b = 4 * r0p1 - 3 * r0p0 - r0p2;
                var r0Pos = r0p0 + 0.5f * normalizedTime * (r0b + normalizedTime * r0a);

                // The up direction is taken from the curve position toward the interpolated
                // up-offset point.
                var upVector = (r0Pos - pos).normalized;

                var rotatedPoint1 = Vector3.forward * desiredDistance;
                var r1p0 = p0 + rotations[0] * rotatedPoint1;
                var r1p1 = p1 + rotations[1] * rotatedPoint1;
                var r1p2 = p2 + rotations[2] * rotatedPoint1;

                var r1a = r1p0 - 2 * r1p1 + r1p2;
                var r1b = 4 * r1p1 - 3 * r1p0 - r1p2;
                var r1Pos = r1p0 + 0.5f * normalizedTime * (r1b + normalizedTime * r1a);

                // The forward vector is left unnormalized, because LookRotation only needs its
                // direction.
                var forwardVector = r1Pos - pos;

                return Quaternion.LookRotation(forwardVector, upVector);
            }
            if (index >= rotations.Length - 1) {
                return rotations[rotations.Length - 1];
            }
            // The last segment has no point after it, so a quadratic through the previous, current
            // and next points is used, starting at the current point.
            if (index == rotations.Length - 2) {
                // The last index is the last control point so adjust it accordingly.
                index = controlPoints.Length - 2;

                // Position spline
                var sp10 = controlPoints[index - 1];
                var sp11 = controlPoints[index];
                var sp12 = controlPoints[index + 1];

                var s1a = sp10 - 2 * sp11 + sp12;
                var s1b = sp12 - sp10;
                var s1Position = controlPoints[index] + 0.5f * normalizedTime * (s1b + normalizedTime * s1a);

                // Up spline
                var vector0 = Vector3.up * desiredDistance;
                var r20p0 = sp10 + rotations[index - 1] * vector0;
                var r20p1 = sp11 + rotations[index] * vector0;
                var r20p2 = sp12 + rotations[index + 1] * vector0;

                var v20a = r20p0 - 2 * r20p1 + r20p2;
                var v20b = r20p2 - r20p0;
                var rp0Position = r20p1 + 0.5f * normalizedTime * (v20b + normalizedTime * v20a);

                var upVector = (rp0Position - s1Position).normalized;

                // Forward spline
                var vector1 = Vector3.forward * desiredDistance;
                var r21p0 = sp10 + rotations[index - 1] * vector1;
                var r21p1 = sp11 + rotations[index] * vector1;
                var r21p2 = sp12 + rotations[index + 1] * vector1;

                var v21a = r21p0 - 2 * r21p1 + r21p2;
                var v21b = r21p2 - r21p0;
                var rp1Position = r21p1 + 0.5f * normalizedTime * (v21b + normalizedTime * v21a);

                var forwardVector = rp1Position - s1Position;
                return Quaternion.LookRotation(forwardVector, upVector);
            }

            // Position spline
            var sp0 = controlPoints[index - 1];
            var sp1 = controlPoints[index];
            var sp2 = controlPoints[index + 1];
            var sp3 = controlPoints[index + 2];

            var a1 = 3 * sp1 - sp0 - 3 * sp2 + sp3;
            var a2 = 2 * sp0 - 5 * sp1 + 4 * sp2 - sp3;
            var a3 = sp2 - sp0;

            var position = sp1 + 0.5f * normalizedTime * (a3 + normalizedTime * (a2 + normalizedTime * a1));

            // Up spline
            var v0 = Vector3.up * desiredDistance;
            var up0 = sp0 + rotations[index - 1] * v0;
            var up1 = sp1 + rotations[index] * v0;
            var up2 = sp2 + rotations[index + 1] * v0;
            var up3 = sp3 + rotations[index + 2] * v0;

            var upa = 3 * up1 - up0 - 3 * up2 + up3;
            var upb = 2 * up0 - 5 * up1 + 4 * up2 - up3;
            var upc = up2 - up0;

            var upPosition = up1 + 0.5f * normalizedTime * (upc + normalizedTime * (upb + normalizedTime * upa));

            var up = (upPosition - position).normalized;

            // Look rotation
            var v02 = Vector3.forward * desiredDistance;
            var r2p00 = sp0 + rotations[index - 1] * v02;
            var r2p01 = sp1 + rotations[index] * v02;
            var r2p02 = sp2 + rotations[index + 1] * v02;
            var r2p03 = sp3 + rotations[index + 2] * v02;

            var r2lp0 = 3 * r2p01 - r2p00 - 3 * r2p02 + r2p03;
            var r2pp0 = 2 * r2p00 - 5 * r2p01 + 4 * r2p02 - r2p03;
            var r2p3p0 = r2p02 - r2p00;

            var forwardPosition = r2p01 + 0.5f * normalizedTime * (r2p3p0 + normalizedTime * (r2pp0 + normalizedTime * r2lp0));

            var forward = forwardPosition - position;

            return Quaternion.LookRotation(forward, up);
        }

        /// <summary>
        /// Draw the Gizmo representation of the spline.
        /// </summary>
        /// <param name="transform">Transform the gizmo relative to a transform's space.</param>
        /// <param name="controlPointScale">The scale of the drawn control points.</param>
        /// <param name="steps">The number of movement steps across the length.</param>
        public override void DrawGizmos(Transform transform = null, float controlPointScale = 1, int steps = 100)
        {
            // Nothing is drawn until the points, rotations and times all hold at least four
            // entries, so a partly built spline cannot index out of range here.
            if (controlPoints.Length < 4 || rotations.Length < 4 || times.Length < 4)
                return;

            float realControlPointScale = controlPointScale * GizmoSphereSize;

            // The step count is scaled by the number of points: 10 points at 100 steps give 1000
            // samples for the whole curve.
            int loops = controlPoints.Length * steps;
            base.DrawGizmos(transform, controlPointScale, loops);

            // Draw the rotation points
            if (realControlPointScale > 0) {
                if (transform != null) {
                    for (int i = 0; i < controlPoints.Length; ++i) {
                        var point = transform.TransformPoint(controlPoints[i]);
                        // The forward and up lines are one unit long in local space and are scaled
                        // by the transform.
                        var forwardVector = transform.TransformDirection(rotations[i] * Vector3.forward);
                        var upVector = transform.TransformDirection(rotations[i] * Vector3.up);
                        Gizmos.DrawSphere(point, realControlPointScale);
                        Gizmos.DrawLine(point, point + forwardVector);
                        Gizmos.DrawLine(point, point + upVector);
                    }
                } else {
                    for (int i = 0; i < controlPoints.Length; ++i) {
                        var point = controlPoints[i];
                        var forwardVector = rotations[i] * Vector3.forward;
                        var upVector = rotations[i] * Vector3.up;
                        Gizmos.DrawSphere(point, realControlPointScale);
                        Gizmos.DrawLine(point, point + forwardVector);
                        Gizmos.DrawLine(point, point + upVector);
                    }
                }
            }
        }

        /// <summary>
        /// Repair the spline if it is null or invalid.
        /// </summary>
        protected override void RepairSpline()
        {
            base.RepairSpline();

            // The rotations should be the same length as the control points.
            if (rotations.Length < controlPoints.Length) {
                Quaternion[] temp = new Quaternion[controlPoints.Length];
                // Missing rotations copy the last existing rotation, or identity when there are
                // none.
                Quaternion lastRotation = rotations.Length > 0 ? rotations[rotations.Length - 1] : Quaternion.identity;
                for (int i = 0; i < rotations.Length; ++i) {
                    temp[i] = rotations[i];
                }
                for (int i = rotations.Length; i < controlPoints.Length; ++i) {
                    temp[i] = lastRotation;
                }

                rotations = temp;
            } else if (rotations.Length > controlPoints.Length) {
                Quaternion[] temp = new Quaternion[controlPoints.Length];
                for (int i = 0; i < controlPoints.Length; ++i) {
                    temp[i] = rotations[i];
                }

                rotations = temp;
            }
        }
    }
}
