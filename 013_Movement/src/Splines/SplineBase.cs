using UnityEngine;
using System;
using System.Collections.Generic;

namespace Movement.Splines
{
	/// <summary>
	/// Abstract spline base class.
	/// </summary>
	[Serializable]
	public abstract class SplineBase 
	{
		//constants
		public const float GizmoSphereSize = 0.2f;

		//variables
		[SerializeField]
		protected float totalDistance;

		//properties
		/// <summary>
		/// Gets the point count.
		/// </summary>
		/// <value>The point count.</value>
		public abstract int PointCount
		{
			// Implementations decide how PointCount relates to the control points used by
			// Evaluate.
			get;
		}

		/// <summary>
		/// Gets the position points.
		/// </summary>
		/// <value>The points.</value>
		public abstract IEnumerable<Vector3> Points
		{
			get;
		}

		/// <summary>
		/// Gets the rotations. May be null if no rotations are included with the spline.
		/// </summary>
		/// <value>The rotations.</value>
		public virtual IEnumerable<Quaternion> Rotations
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the total distance of the spline.
		/// </summary>
		/// <value>The total distance.</value>
		public float TotalDistance
		{
			get
			{
				return totalDistance;
			}
		}

		/// <summary>
		/// If the spline is a closed loop.
		/// </summary>
		/// <value>If the spline is a closed loop.</value>
		public virtual bool IsLoopable
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// If this instance has rotation information.
		/// </summary>
		/// <value>If rotations are included.</value>
		public virtual bool IncludesRotations
		{
			get
			{
				return false;
			}
		}
		//functions
		/// <summary>
		/// Gets the point.
		/// </summary>
		/// <returns>The point.</returns>
		/// <param name="index">Index.</param>
		public abstract Vector3 GetPoint(int index);

		/// <summary>
		/// Sets a new world space point.
		/// </summary>
		/// <param name="index">The point index.</param>
		/// <param name="point">The new world space position.</param>
		public abstract void SetPoint(int index, Vector3 point);

		/// <summary>
		/// Sets a point rotation.
		/// </summary>
		/// <param name="index">The point index.</param>
		/// <param name="rotation">The world space rotation.</param>
		public virtual void SetPointRotation(int index, Quaternion rotation)
		{

		}

		/// <summary>
		/// Gets a point rotation.
		/// </summary>
		/// <param name="index">The point index.</param>
		/// <returns>The world space rotation.</returns>
		public virtual Quaternion GetPointRotation(int index)
		{
			return Quaternion.identity;
		}

		/// <summary>
		/// Wraps the time and returns an updated value.
		/// </summary>
		/// <param name="time">Time.</param>
		public virtual float WrapTime(float time)
		{
			// Open splines clamp to 0 to 1; looping subclasses may override this to wrap around
			// instead.
			return Mathf.Clamp01(time);
		}

		/// <summary>
		/// Evaluates a value (position) on the spline.
		/// </summary>
		/// <param name="t">Normalized position (0-1) to evaluate.</param>
		public abstract Vector3 Evaluate(float t);

		/// <summary>
		/// Evaluates the rotation on the spline (if the spline includes rotation info, see IncludesRotations). Should be overridden.
		/// </summary>
		/// <returns>The rotation.</returns>
		/// <param name="t">Normalized position (0-1) to evaluate.</param>
		public virtual Quaternion EvaluateRotation(float t)
		{
			return Quaternion.identity;
		}

		/// <summary>
		/// Evaluates the velocity on the spline at position t.
		/// </summary>
		/// <param name="t">Normalized position (0-1) to evaluate.</param>
		public abstract Vector3 EvaluateVelocity(float t);

		/// <summary>
		/// Evaluates the forward direction of the spline at position t. This is a convenience function, meant to replace the common call of: 'EvaluateVelocity(t).normalized'.
		/// </summary>
		/// <returns>The forward direction.</returns>
		/// <param name="t">Normalized position (0-1) to evaluate.</param>
		public Vector3 EvaluateForward(float t)
		{
			return EvaluateVelocity(t).normalized;
		}

		/// <summary>
		/// Evaluates the acceleration on the spline at position t.
		/// </summary>
		/// <param name="t">Normalized position (0-1) to evaluate.</param>
		public abstract Vector3 EvaluateAcceleration(float t);

		/// <summary>
		/// Evaluates the right vector of the spline at position t. This is a convenience function, based upon the velocity and the acceleration of the spline.
		/// </summary>
		/// <returns>The right direction.</returns>
		/// <param name="t">Normalized position (0-1) to evaluate.</param>
		public Vector3 EvaluateRight(float t)
		{
			Vector3 velocity = EvaluateVelocity(t);
			Vector3 acceleration = EvaluateAcceleration(t);
			// This is zero along straight segments where the acceleration is parallel to the
			// velocity, which makes EvaluateUp degenerate there.
			return Vector3.Cross(velocity, acceleration).normalized;
		}

		/// <summary>
		/// Evaluates the up vector of the spline at position t. This is a convenience function, based upon the forward and right vectors.
		/// </summary>
		/// <returns>The up direction.</returns>
		/// <param name="t">Normalized position (0-1) to evaluate.</param>
		public Vector3 EvaluateUp(float t)
		{
			Vector3 fwd = EvaluateForward(t);
			Vector3 right = EvaluateRight(t);
			// Right is unit length and perpendicular to the unit forward, so this up is unit
			// length whenever right is nonzero.
			return Vector3.Cross(right, fwd);
		}

		/// <summary>
		/// Calculates the closest point on the spline from the point. This is done by performing 100 iterations on the spline in normalized space (0-1) and checking each one compared results based on the squared magnitude (to avoid sqrt).
		/// </summary>
		/// <returns>The closest point.</returns>
		/// <param name="point">Point.</param>
		public virtual Vector3 GetClosestPoint(Vector3 point)
		{
			return GetClosestPoint(point, 100);
		}

		/// <summary>
		/// Calculates the closest point on the spline from the point. This is done by performing X amount of iterations on the spline in normalized space (0-1) and checking each one compared results based on the squared magnitude (to avoid sqrt).
		/// </summary>
		/// <returns>The closest point.</returns>
		/// <param name="point">Point.</param>
		/// <param name="samples">the number of subdivisions to use.</param>
		public virtual Vector3 GetClosestPoint(Vector3 point, int samples)
		{
			float t = GetClosestT(point, samples);
			return Evaluate(t);
		}

		/// <summary>
		/// Calculates the closest time on the spline from the point. This is done by performing 100 iterations on the spline in normalized space (0-1) and checking each one compared results based on the squared magnitude (to avoid sqrt).
		/// </summary>
		/// <returns>The closest time.</returns>
		/// <param name="point">Point.</param>
		public virtual float GetClosestT(Vector3 point)
		{
			return GetClosestT(point, 100);
		}

		/// <summary>
		/// Calculates the closest time on the spline from the point. This is done by performing X amount of iterations on the spline in normalized space (0-1) and checking each one compared results based on the squared magnitude (to avoid sqrt).
		/// </summary>
		/// <returns>The closest time.</returns>
		/// <param name="point">Point.</param>
		/// <param name="samples">the number of subdivisions to use.</param>
		public virtual float GetClosestT(Vector3 point, int samples)
		{
			float closestTime = 0f;
			float closest = float.MaxValue;
			// The samples include both ends, so samples must be at least 2; with 1 the step
			// becomes infinite and the first sample works out as 0 * infinity.
			float stepTime = 1f / (samples - 1);
			
			for (int i = 0; i < samples; i++)
			{
				float t = i * stepTime;
				Vector3 position = Evaluate(t);
				
				//no need for sqrt for magnitude checking
				float sqrMag = (position - point).sqrMagnitude;
				
				// A strict less-than keeps the earliest time when several samples are equally
				// close.
				if (sqrMag < closest)
				{
					closestTime = t;
					closest = sqrMag;
				}
			}
			
			return closestTime;
		}

		/// <summary>
		/// Calculates the distance between the splines closest point and the point parameter. See GetClosestPoint for more information
		/// </summary>
		/// <returns>The distance.</returns>
		/// <param name="point">Point.</param>
		public float GetDistanceFromPoint(Vector3 point)
		{
			return GetDistanceFromPoint(point, 100);
		}

		/// <summary>
		/// Calculates the distance between the splines closest point and the point parameter. See GetClosestPoint for more information
		/// </summary>
		/// <returns>The distance.</returns>
		/// <param name="point">Point.</param>
		/// <param name="samples">the number of subdivisions to use.</param>
		public float GetDistanceFromPoint(Vector3 point, int samples)
		{
			Vector3 closestPosition = GetClosestPoint(point, samples);
			return (point - closestPosition).magnitude;
		}

		/// <summary>
		/// Gets the linear distance between two times on the spline. This is done by performing a fixed amount of subdivisions using loops (0-1) and adding the distance between them.
		/// </summary>
		/// <returns>The distance between the two times.</returns>
		/// <param name="t1">Time 1.</param>
		/// <param name="t2">Time 2.</param>
		public virtual float DistanceBetweenTimes(float t1, float t2)
		{
			// A fixed 10 samples (9 segments) per call, whatever the span, so long spans are
			// underestimated on tight curves.
			float samples = 10;
			// If t2 is less than t1 the step is negative and the sum of segment lengths is still
			// positive.
			float stepTime = (t2 - t1) / (samples - 1);
			Vector3 prevPoint = Evaluate(t1);
			float distance = 0;
			
			for (int s = 1; s < samples; s++)
			{
				float t = t1 + s * stepTime;
				Vector3 point = Evaluate(t);
				distance += Vector3.Distance(prevPoint, point);
				prevPoint = point;
			}

			return distance;
		}

		/// <summary>
		/// Calculates an advance in time on the spline, based on a traveled distance.
		/// </summary>
		/// <returns>The advanced time.</returns>
		/// <param name="t">The starting time.</param>
		/// <param name="d">The traveled distance.</param>
		/// <remarks>This function utilizes binary search, evaluating up to 32 times (iterations).</remarks>
		public virtual float AdvanceTimeByDistance(float t, float d)
		{
			float result = t;
			float upper = 1f;
			float lower = 0f;
			bool positive = true;

			// Distances past either end clamp to that end instead of wrapping.
			if (d > 0)
			{
				//check bounds
				float distToUpper = DistanceBetweenTimes(t, upper);

				if (d >= distToUpper)
				{
					return upper;
				}
			}
			else if (d < 0f)
			{
				positive = false;

				//check bounds
				float distToLower = DistanceBetweenTimes(lower, t);

				if (d <= -distToLower)
				{
					return lower;
				}
			}
			else
			{
				//no change
				return result;
			}

			//estimate start value
			float newT = t + d / totalDistance;

			//perform binary search
			for (int i = 0; i < 32; i++)
			{
				//d should initially have the same sign (direction) as the time (t) parameter
				float error = positive ? DistanceBetweenTimes(t, newT) - d : DistanceBetweenTimes(newT, t) + d;

				// The tolerance is an absolute distance in world units, 0.001, not a fraction of
				// the path.
				if (Mathf.Abs(error) < 0.001f)
				{
					return newT;
				}

				//update bounds
				if (error < 0)
				{
					result = newT;
				}
				else
				{
					if (positive)
					{
						upper = newT;
					}
					else
					{
						lower = newT;
					}
				}

				//fix wrong point issue
				//conserve velocity
				float velocity = EvaluateVelocity(newT).magnitude;

				if (positive)
				{
					// If the Newton step would leave the bracket, the next guess is the bracket
					// midpoint instead.
					if (((newT - result) * velocity - error) * ((newT - upper) * velocity - error) > -0.001f)
					{
						//we have a wrong point selected, correct it by selecting the midpoint
						newT = (result + upper) * .5f;
					}
					else
					{
						//use newton raphson
						newT -= error / velocity;
					}
				}
				else
				{
					if (((result - newT) * velocity - error) * ((lower - newT) * velocity - error) > -0.001f)
					{
						//we have a wrong point selected, correct it by selecting the midpoint
						newT = (result + lower) * .5f;
					}
					else
					{
						//use newton raphson
						newT += error / velocity;
					}
				}		
			}

			//no solution found, return original
			return t;
		}

		/// <summary>
		/// Calculates and updates the totalDistance member. Call this after each change to the spline. Default number of subdivisions: 100.
		/// </summary>
		public void CalculateDistance()
		{
			CalculateDistance(100);
		}

		/// <summary>
		/// Calculates and updates the totalDistance member. Call this after each change to the spline. This version adds the possibility to specify the number of subdivisions used.
		/// </summary>
		/// <param name="samples">The number of subdivisions to use. Default: 100.</param>
		public virtual void CalculateDistance(int samples)
		{
			// Samples include both ends as in GetClosestT, so at least 2 are needed for a finite
			// step.
			float stepTime = 1f / (samples - 1);
			Vector3 prevPoint = Evaluate(0f);
			float dist = 0f;

			for (int s = 1; s < samples; s++)
			{
				float t = s * stepTime;
				Vector3 point = Evaluate(t);
				dist += Vector3.Distance(prevPoint, point);
				prevPoint = point;
			}

			// TotalDistance is cached, so it goes stale when points change until this is called
			// again.
			totalDistance = dist;
		}

		/// <summary>
		/// Draws the spline using debug lines, in the editor.
		/// </summary>
		/// <param name="color">The color to use.</param>
		/// <param name="duration">The duration of the line; 0 for 1 frame.</param>
		/// <param name="steps">Number of lines used to draw the spline.</param>
		public virtual void DrawDebug(Color color, float duration, int steps = 100)
		{
			// Draws steps - 1 segments from t 0 to 1, so steps must be at least 2.
			float stepSize = 1f / (steps - 1);
			Vector3 prevPoint = Evaluate(0f);

			for (int i = 1; i < steps; i++)
			{
				float t = i * stepSize;
				Vector3 currentPoint = Evaluate(t);
				Debug.DrawLine(prevPoint, currentPoint, color, duration);
				prevPoint = currentPoint;
			}
		}

		/// <summary>
		/// Draws the gizmos for this object.
		/// </summary>
		/// <param name="transform">The transform of the component containing this spline. Optional.</param>
		/// <param name="controlPointScale">Scale of the control points.</param>
		/// <param name="steps">Number of lines used for the spline representation.</param>
		public virtual void DrawGizmos(Transform transform = null, float controlPointScale = 1.0f, int steps = 100)
		{
			float stepSize = 1f / (steps - 1);
			Vector3 previous = Evaluate(0f);

			if (transform != null)
			{
				// Points are treated as local to the transform when one is given, and as world
				// positions otherwise.
				previous = transform.TransformPoint(previous);
			}

			for (int i = 1; i < steps; i++)
			{
				float t = i * stepSize;
				Vector3 currentPoint = Evaluate(t);

				if (transform != null)
				{
					currentPoint = transform.TransformPoint(currentPoint);
				}

				Gizmos.DrawLine(previous, currentPoint);
				previous = currentPoint;
			}
		}

		/// <summary>
		/// Draws the gizmos with icons for this object.
		/// </summary>
		/// <param name="iconName">Icon name.</param>
		/// <param name="selectedIndex">Selected index. Negative selected index values will enable the 'selected icon' to be drawn on all points.</param>
		/// <param name="selectedIconName">Selected icon name.</param>
		/// <param name="transform">The transform of the component containing this spline. Optional.</param>
		/// <param name="steps">Number of lines used for the spline representation.</param>
		public virtual void DrawGizmosWithIcons(string iconName, int selectedIndex = -1, string selectedIconName = null, Transform transform = null, int steps = 100)
		{
			// The icon arguments are not used in this method; only the curve is drawn.
			float stepSize = 1f / (steps - 1);
			Vector3 previous = Evaluate(0f);

			if (transform != null)
			{
				previous = transform.TransformPoint(previous);
			}

			for (int i = 1; i < steps; i++)
			{
				float t = i * stepSize;
				Vector3 currentPoint = Evaluate(t);

				if (transform != null)
				{
					currentPoint = transform.TransformPoint(currentPoint);
				}

				Gizmos.DrawLine(previous, currentPoint);
				previous = currentPoint;
			}
		}

		/// <summary>
		/// Resets this instance by clearing all points and then adding a basic layout back to the spline.
		/// </summary>
		public abstract void Reset();
	}
}
