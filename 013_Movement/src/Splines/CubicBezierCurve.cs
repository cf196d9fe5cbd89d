using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Movement.Splines
{
    /// <summary>
    /// The BezierCurve class allows you to generate a spline by setting 4 control points
    /// to control the spline a cubic bezier curve. It is a lot simpler to use than a Catmull-Rom spline,
    /// but less sophisticated.
    /// </summary>
    [System.Serializable]
    public class CubicBezierCurve : SplineBase
    {
        [SerializeField]
        private Vector3 startPoint;
        [SerializeField]
        private Vector3 endPoint;
        [SerializeField]
        private Vector3 control1;
        [SerializeField]
        private Vector3 control2;

        /// <summary>Gets the number of points in the spline.</summary>
        public override int PointCount
        {
            // Always four points: start, control1, control2, end.
            get { return 4; }
        }

        /// <summary>Returns all the control points.</summary>
        public override IEnumerable<Vector3> Points
        {
            // The points are listed in curve order: start, control1, control2, end.
            get
            {
                yield return startPoint;
                yield return control1;
                yield return control2;
                yield return endPoint;
            }
        }

        /// <summary>
        /// Create a new spline.
        /// </summary>
        public CubicBezierCurve()
        {
            // The parameterless constructor resets, so a new curve starts with valid points and a
            // distance already calculated.
            Reset();
        }

        /// <summary>
        /// Create a new spline.
        /// </summary>
        /// <param name="startPoint">First control point.</param>
        /// <param name="control1">Second control point.</param>
        /// <param name="control2">Third control point.</param>
        /// <param name="endPoint">Fourth control point.</param>
        public CubicBezierCurve(Vector3 startPoint, Vector3 control1, Vector3 control2, Vector3 endPoint)
        {
            // Unlike Reset, Set does not call CalculateDistance.
            Set(startPoint, control1, control2, endPoint);
        }

        /// <summary>
        /// Reset the spline back to the default and calculate the time and distance array.
        /// </summary>
        public override void Reset()
        {
            startPoint = new Vector3(0, 0, 0);
            control1 = new Vector3(0, 2, 1);
            control2 = new Vector3(0, 2, 3);
            // A symmetric arch 4 units long along Z with a height of 2 at the control points.
            endPoint = new Vector3(0, 0, 4);
            CalculateDistance();
        }

        /// <summary>
        /// Indexer to get a control point.
        /// </summary>
        /// <param name="index">The index of the control point.</param>
        /// <returns>The control point specified by the index.</returns>
        public override Vector3 GetPoint(int index)
        {
            if (index == 0) {
                return startPoint;
            }
            if (index == 1) {
                return control1;
            }
            if (index == 2) {
                return control2;
            }
            if (index == 3) {
                return endPoint;
            }
            // Any index outside 0..3 returns zero instead of throwing. SetPoint ignores such
            // indices in the same way.
            return Vector3.zero;
        }

        /// <summary>
        /// Set new points for the spline.
        /// </summary>
        /// <param name="startPoint">First control point.</param>
        /// <param name="control1">Second control point.</param>
        /// <param name="control2">Third control point.</param>
        /// <param name="endPoint">Fourth control point.</param>
        public void Set(Vector3 startPoint, Vector3 control1, Vector3 control2, Vector3 endPoint)
        {
            this.startPoint = startPoint;
            this.endPoint = endPoint;
            this.control1 = control1;
            this.control2 = control2;
        }

        /// <summary>
        /// Set the position of the control point at the specified index.
        /// </summary>
        /// <param name="index">The index of the control point.</param>
        /// <param name="point">The new control point to add.</param>
        public override void SetPoint(int index, Vector3 point)
        {
            if (index == 0) {
                startPoint = point;
            } else if (index == 1) {
                control1 = point;
            } else if (index == 2) {
                control2 = point;
            } else if (index == 3) {
                endPoint = point;
            }
        }

        /// <summary>
        /// Draw Gizmos points to display the spline within the editor window.
        /// </summary>
        /// <param name="transform">Optional transform if the gizmo is to be relative to that transform.</param>
        /// <param name="controlPointScale">The scale of the drawn control points.</param>
        /// <param name="steps">The number of movement steps across the length.</param>
        public override void DrawGizmos(Transform transform = null, float controlPointScale = 1, int steps = 100)
        {
            // This value only decides whether spheres are drawn at all. The spheres themselves are
            // drawn at GizmoSphereSize.
            float realControlPointScale = controlPointScale * GizmoSphereSize;

            // Draw the spline between the control points
            base.DrawGizmos(transform, controlPointScale, steps);

            // Do not draw any gizmo spheres if there is no control point scale.
            if (realControlPointScale > 0) {
                if (transform != null) {
                    var c0 = transform.TransformPoint(startPoint);
                    var c1 = transform.TransformPoint(control1);
                    var c2 = transform.TransformPoint(control2);
                    var c3 = transform.TransformPoint(endPoint);
                    Gizmos.DrawSphere(c0, GizmoSphereSize);
                    Gizmos.DrawSphere(c1, GizmoSphereSize);
                    Gizmos.DrawSphere(c2, GizmoSphereSize);
                    Gizmos.DrawSphere(c3, GizmoSphereSize);
                } else {
                    Gizmos.DrawSphere(startPoint, GizmoSphereSize);
                    Gizmos.DrawSphere(control1, GizmoSphereSize);
                    Gizmos.DrawSphere(control2, GizmoSphereSize);
                    Gizmos.DrawSphere(endPoint, GizmoSphereSize);
                }
            }
        }

        /// <summary>
        /// Draw Gizmos points in the shape of icons to display the spline within the editor window.
        /// </summary>
        /// <param name="iconName">The name of the icon texture.</param>
        /// <param name="selectedIndex">The index of the control point that is currently selected.</param>
        /// <param name="selectedIconName">The texture to use when the control point icon is selected.</param>
        /// <param name="steps">The number of movement steps across the length.</param>
        public override void DrawGizmosWithIcons(string iconName, int selectedIndex = -1, string selectedIconName = null, Transform transform = null, int steps = 100)
        {
            base.DrawGizmosWithIcons(iconName, selectedIndex, selectedIconName, transform, steps);

            var start = startPoint;
            var c1 = control1;
            var c2 = control2;
            var end = endPoint;
            if (transform != null) {
                start = transform.TransformPoint(start);
                c1 = transform.TransformPoint(c1);
                c2 = transform.TransformPoint(c2);
                end = transform.TransformPoint(end);
            }
            // The selected index uses selectedIconName, and every other point uses iconName.
            Gizmos.DrawIcon(start, selectedIndex != 0 ? iconName : selectedIconName, false);
            Gizmos.DrawIcon(c1, selectedIndex != 1 ? iconName : selectedIconName, false);
            Gizmos.DrawIcon(c2, selectedIndex != 2 ? iconName : selectedIconName, false);
            Gizmos.DrawIcon(end, selectedIndex != 3 ? iconName : selectedIconName, false);
        }

        /// <summary>Returns the position of the spline at the specified time.</summary>
        /// <param name="t">The time, between 0 and 1, on the spline to get the position.</param>
        /// <returns>The position of the spline at the specified time.</returns>
        public override Vector3 Evaluate(float t)
        {
            // t is clamped to 0..1, so the curve does not loop or extrapolate: t = 2 returns
            // endPoint.
            t = Mathf.Clamp01(t);

            float oneMinusT = 1 - t;
            // Cubic Bernstein form. At t = 0.5 the weights are 1/8, 3/8, 3/8 and 1/8.
            return oneMinusT * oneMinusT * oneMinusT * startPoint +
                    3 * oneMinusT * oneMinusT * t * control1 +
                        3 * oneMinusT * t * t * control2 + t * t * t * endPoint;
        }

        /// <summary>Returns the velocity of the spline at the specified time.</summary>
        /// <param name="t">The time on the spline to get the velocity.</param>
        /// <returns>The velocity of the spline at the specified time.</returns>
        public override Vector3 EvaluateVelocity(float t)
        {
            t = Mathf.Clamp01(t);

            float oneMinusT = 1 - t;
            // Derivative with respect to t. At t = 0 it is 3 * (control1 - startPoint).
            return 3 * (oneMinusT * oneMinusT * (control1 - startPoint) +
                    2 * oneMinusT * t * (control2 - control1) + t * t * (endPoint - control2));
        }

        /// <summary>Returns the acceleration of the spline at the specified time.</summary>
        /// <param name="t">The time on the spline to get the acceleration.</param>
        /// <returns>The acceleration of the spline at the specified time.</returns>
        public override Vector3 EvaluateAcceleration(float t)
        {
            t = Mathf.Clamp01(t);

            float oneMinusT = 1 - t;
            // Second derivative, which changes linearly from 6 * (start - 2*c1 + c2) to 6 * (c1 -
            // 2*c2 + end).
            return 6 * (oneMinusT * (control2 - 2 * control1 + startPoint) + t * (endPoint - 2 * control2 + control1));
        }
    }
}
