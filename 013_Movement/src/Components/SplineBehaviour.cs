using System;
using System.Collections.Generic;
using Movement.Splines;
using UnityEngine;

namespace Movement.Components
{
    /// <summary>
    /// Base class for the spline game objects. Subclasses should implement Spline
    /// to avoid lookups in the components every frame.
    /// </summary>
    public abstract class SplineBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Not serialized, so it resets to false on reload and gizmos stay hidden until a caller
        /// sets it; OnDrawGizmosSelected ignores this flag.
        /// </summary>
        private bool renderGizmos;

        /// <summary>
        /// A toggle to render the gizmos of this spline or not.
        /// </summary>
        public bool RenderGizmos
        {
            get { return renderGizmos; }
            set { renderGizmos = value; }
        }

        /// <summary>
        /// Serialized so the choice between local and world output survives in the scene; every
        /// Evaluate method branches on it.
        /// </summary>
        [Tooltip("If this spline is optimized.")]
        [SerializeField]
        private bool optimized = true;

        /// <summary>
        /// A toggle whether this spline is optimized or not. If true it will be in local position only.
        /// <para>Make sure there is a uniform scale on this game object. Otherwise it can look strange.</para>
        /// </summary>
        public bool IsOptimized
        {
            get { return optimized; }
            set { optimized = value; }
        }

        [SerializeField]
        [Tooltip("The color of the gizmos.")]
        private Color gizmoColor = Color.cyan;

        /// <summary>
        /// Null or empty means the plain line gizmo is drawn instead of per-point icons.
        /// </summary>
        private string gizmoIconName;

        /// <summary>
        /// The gizmo icon name to use when rendering the spline in the scene editor.
        /// </summary>
        public string GizmoIconName
        {
            get { return gizmoIconName; }
            set { gizmoIconName = value; }
        }

        private string selectedGizmoIconName;

        /// <summary>
        /// The gizmo icon name to use when a point is selected in the spline.
        /// </summary>
        public string SelectedGizmoIconName
        {
            get { return selectedGizmoIconName; }
            set { selectedGizmoIconName = value; }
        }

        /// <summary>
        /// -1 stands for no selection; it is passed through to the icon drawing unchanged.
        /// </summary>
        private int selectedPointIndex = -1;

        /// <summary>
        /// The index of the point that is selected, if a point is selected.
        /// </summary>
        public int SelectedPointIndex
        {
            get { return selectedPointIndex; }
            set { selectedPointIndex = value; }
        }

        /// <summary>
        /// Gets the spline this state uses.
        /// </summary>
        public abstract SplineBase Spline { get; }

        /// <summary>
        /// If this spline is loopable, i.e. the end matches with the start.
        /// </summary>
        public bool IsLoopable
        {
            get
            {
                // Read once into a local, because subclasses may build the spline lazily inside
                // the getter.
                SplineBase sp = Spline;
                return sp != null && sp.IsLoopable;
            }
        }

        /// <summary>
        /// Gets the total distance between the start and end of this spline.
        /// </summary>
        public float TotalDistance
        {
            get
            {
                // Without a spline the length is 0, so distance-based movement has nothing to
                // travel.
                SplineBase sp = Spline;
                if (sp != null)
                {
                    return sp.TotalDistance;
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the number of points in this spline.
        /// </summary>
        public int PointCount
        {
            get
            {
                SplineBase sp = Spline;
                if (sp == null)
                {
                    return 0;
                }
                return sp.PointCount;
            }
        }

        /// <summary>
        /// Gets all the points of this spline.
        /// </summary>
        public virtual IEnumerable<Vector3> Points
        {
            get
            {
                // With no spline the sequence is empty rather than null, so callers can always
                // iterate it.
                SplineBase sp = Spline;
                if (sp != null)
                {
                    IEnumerable<Vector3> points = sp.Points;
                    // Optimized points are yielded as stored in local space; otherwise each one is
                    // moved to world space through this transform.
                    if (optimized)
                    {
                        foreach (Vector3 p in points)
                        {
                            yield return p;
                        }
                    }
                    else
                    {
                        foreach (Vector3 v in points)
                        {
                            // The transform is read while enumerating, so a lazy caller sees the
                            // transform at iteration time, not at call time.
                            yield return transform.TransformPoint(v);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor; this relies on
        /// Spline never returning null, which all shown subclasses ensure.
        /// </summary>
        protected void Reset()
        {
            Spline.Reset();
        }

        protected void OnDrawGizmos()
        {
            if (renderGizmos)
            {
                SplineBase sp = Spline;
                if (sp != null)
                {
                    // A null transform tells the spline to draw in its own coordinates, matching
                    // the optimized points used by Evaluate.
                    Transform t = optimized ? null : transform;
                    Gizmos.color = gizmoColor;
                    if (String.IsNullOrEmpty(gizmoIconName))
                    {
                        // Scale 1 and 100 segments; the same values are used when selected, so
                        // only the colour changes.
                        sp.DrawGizmos(t, 1f, 100);
                    }
                    else
                    {
                        sp.DrawGizmosWithIcons(gizmoIconName, selectedPointIndex, selectedGizmoIconName, t, 100);
                    }
                }
            }
        }

        protected void OnDrawGizmosSelected()
        {
            SplineBase sp = Spline;
            if (sp != null)
            {
                Transform t = optimized ? null : transform;
                // White overrides gizmoColor so a selected spline stands out from unselected ones.
                Gizmos.color = Color.white;
                if (String.IsNullOrEmpty(gizmoIconName))
                {
                    sp.DrawGizmos(t, 1f, 100);
                }
                else
                {
                    sp.DrawGizmosWithIcons(gizmoIconName, selectedPointIndex, selectedGizmoIconName, t, 100);
                }
            }
        }

        /// <summary>
        /// Wraps the given time-value if it goes out of bounds (given by the underlaying spline type).
        /// </summary>
        /// <param name="time">The current time-value.</param>
        /// <returns>The corrected time-value.</returns>
        public float WrapTime(float time)
        {
            // Without a spline the value is returned unchanged, since there are no bounds to wrap
            // against.
            SplineBase sp = Spline;
            if (sp != null)
            {
                return sp.WrapTime(time);
            }
            return time;
        }

        /// <summary>
        /// Calculates the remaining distance between two different time-values.
        /// </summary>
        /// <param name="t1">The first time-value.</param>
        /// <param name="t2">The second time-value.</param>
        /// <returns>The distance between the two time-values.</returns>
        public float DistanceBetweenTimes(float t1, float t2)
        {
            SplineBase sp = Spline;
            if (sp != null)
            {
                return sp.DistanceBetweenTimes(t1, t2);
            }
            return 0;
        }

        /// <summary>
        /// Calculates the advanced time-value by the given distance.
        /// <para>If the distance is larger than it can reach, the defined whole-spline-distance
        /// will be set as the distance.</para>
        /// </summary>
        /// <param name="t">The current time-value.</param>
        /// <param name="s">The distance to advance with, with respect to the current time-value.</param>
        /// <returns>The new time-value that has been advanced by the distance.</returns>
        public float AdvanceTimeByDistance(float t, float s)
        {
            // Without a spline the time is returned unchanged, so a mover stays where it is.
            SplineBase sp = Spline;
            if (sp != null)
            {
                return sp.AdvanceTimeByDistance(t, s);
            }
            return t;
        }

        /// <summary>
        /// Calculates the position at the given time.
        /// </summary>
        /// <param name="t">The time-value.</param>
        /// <returns>The position.</returns>
        public Vector3 EvaluatePoint(float t)
        {
            SplineBase sp = Spline;
            if (sp != null)
            {
                if (optimized)
                {
                    return sp.Evaluate(t);
                }
                Vector3 p = sp.Evaluate(t);
                // Positions take the full transform: translation, rotation and scale.
                return transform.TransformPoint(p);
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Calculates the velocity at the given time.
        /// </summary>
        /// <param name="t">The time-value.</param>
        /// <returns>The velocity.</returns>
        public Vector3 EvaluateVelocity(float t)
        {
            SplineBase sp = Spline;
            if (sp != null)
            {
                if (optimized)
                {
                    return sp.EvaluateVelocity(t);
                }
                Vector3 v = sp.EvaluateVelocity(t);
                // MultiplyVector drops translation but keeps scale, so velocity grows with the
                // object's scale; with scale 2 a local speed of 3 becomes 6.
                return transform.localToWorldMatrix.MultiplyVector(v);
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Calculates the acceleration at the given time.
        /// </summary>
        /// <param name="t">The time-value.</param>
        /// <returns>The acceleration.</returns>
        public Vector3 EvaluateAcceleration(float t)
        {
            SplineBase sp = Spline;
            if (sp != null)
            {
                if (optimized)
                {
                    return sp.EvaluateAcceleration(t);
                }
                Vector3 a = sp.EvaluateAcceleration(t);
                // Like velocity, acceleration is scaled but not translated.
                return transform.localToWorldMatrix.MultiplyVector(a);
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Calculates the rotation at the given time.
        /// </summary>
        /// <param name="t">The time-value.</param>
        /// <returns>The rotation.</returns>
        public Quaternion EvaluateRotation(float t)
        {
            SplineBase sp = Spline;
            if (sp != null)
            {
                if (optimized)
                {
                    return sp.EvaluateRotation(t);
                }
                Quaternion q = sp.EvaluateRotation(t);
                // The local rotation is applied first, then the object's world rotation; this
                // order matters because quaternion products do not commute.
                return transform.rotation * q;
            }
            return Quaternion.identity;
        }

        /// <summary>
        /// Calculates the forward vector at the given time.
        /// </summary>
        /// <param name="t">The time-value.</param>
        /// <returns>The forward vector.</returns>
        public Vector3 EvaluateForward(float t)
        {
            SplineBase sp = Spline;
            if (sp != null)
            {
                if (optimized)
                {
                    return sp.EvaluateForward(t);
                }
                Vector3 f = sp.EvaluateForward(t);
                // TransformDirection ignores scale, so the length stays unit even when the object
                // is scaled unevenly.
                return transform.TransformDirection(f);
            }
            // Without a spline the fallback is the world axis, not this object's forward.
            return Vector3.forward;
        }

        /// <summary>
        /// Calculates the up vector at the given time.
        /// </summary>
        /// <param name="t">The time-value.</param>
        /// <returns>The up vector.</returns>
        public Vector3 EvaluateUp(float t)
        {
            SplineBase sp = Spline;
            if (sp != null)
            {
                if (optimized)
                {
                    return sp.EvaluateUp(t);
                }
                Vector3 u = sp.EvaluateUp(t);
                return transform.TransformDirection(u);
            }
            return Vector3.up;
        }

        /// <summary>
        /// Calculates the right vector at the given time.
        /// </summary>
        /// <param name="t">The time-value.</param>
        /// <returns>The right vector.</returns>
        public Vector3 EvaluateRight(float t)
        {
            SplineBase sp = Spline;
            if (sp != null)
            {
                if (optimized)
                {
                    return sp.EvaluateRight(t);
                }
                Vector3 r = sp.EvaluateRight(t);
                return transform.TransformDirection(r);
            }
            return Vector3.right;
        }

        /// <summary>
        /// Gets the closest spline point at the given point. A fake raycast style.
        /// <para>This method returns the closest point. If the resolution is not high enough
        /// it might not produce the wanted result.</para>
        /// </summary>
        /// <param name="point">Input in world coordinates.</param>
        /// <param name="samples">The samples (or resolution) this method uses. Too low resolution may not provide satisfying results</param>
        /// <returns>The closest point at the curve in world coordinates.</returns>
        public Vector3 GetClosestPoint(Vector3 point, int samples = 100)
        {
            // The input and result are converted by this transform unless the spline is
            // optimized, in which case the spline's own coordinates are used as they are.
            SplineBase sp = Spline;
            if (sp != null)
            {
                // More samples give a closer match at a linear cost; the default is 100.
                if (optimized)
                {
                    return sp.GetClosestPoint(point, samples);
                }
                return transform.TransformPoint(sp.GetClosestPoint(transform.InverseTransformPoint(point), samples));
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Gets the closest t value that is closest to the given point. A fake raycast style.
        /// <para>This method returns the closest value. If the resolution is not high enough
        /// it might not produce the wanted result.</para>
        /// </summary>
        /// <param name="point">Input in world coordinates.</param>
        /// <param name="samples">The samples (or resolution) this method uses. Too low resolution may not provide satisfying results</param>
        /// <returns>The closest t-value at the curve.</returns>
        public float GetClosestT(Vector3 point, int samples = 100)
        {
            SplineBase sp = Spline;
            if (sp != null)
            {
                return sp.GetClosestT(optimized ? point : transform.InverseTransformPoint(point), samples);
            }
            // Returns 0, a valid time at the start of the curve, so a caller cannot tell a missing
            // spline from a closest point at the start.
            return 0;
        }

        /// <summary>
        /// Gets the distance from the given spline point. A fake raycast style.
        /// <para>This method returns the distance to the closest point. If the resolution is not high enough
        /// it might not produce the wanted result.</para>
        /// </summary>
        /// <param name="point">Input in world coordinates.</param>
        /// <param name="samples">The samples (or resolution) this method uses. Too low resolution may not provide satisfying results</param>
        /// <returns>The distance to the closest point at the curve.</returns>
        public float GetDistanceFromPoint(Vector3 point, int samples = 100)
        {
            SplineBase sp = Spline;
            if (sp != null)
            {
                if (optimized)
                {
                    return sp.GetDistanceFromPoint(point, samples);
                }
                return Vector3.Distance(point, transform.TransformPoint(sp.GetClosestPoint(transform.InverseTransformPoint(point), samples)));
            }
            // Returns 0 without a spline, which looks the same as standing on the curve.
            return 0;
        }
    }
}
