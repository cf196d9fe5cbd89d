using UnityEngine;

namespace Movement
{
	/// <summary>
	/// Math help class. Support not available in Unitys Mathf.
	/// </summary>
	internal static class MathHelp 
	{
		/// <summary>
		/// Gradually changes a quaternion towards a desired goal over time by using Vector3.SmoothDamp. Look up their documentation for more info on how this function works (remember that SmoothDamp operates in relation to current velocity).
		/// </summary>
		/// <returns>The new rotation.</returns>
		/// <param name="current">Current rotation.</param>
		/// <param name="target">Target rotation.</param>
		/// <param name="currentVelocity">Current rotation change velocity.</param>
		/// <param name="smoothTime">Approximately the time it will take to reach the target.</param>
		/// <remarks>This function convert the current and target quaternions to Vector3 in direction space, then convert them back when the smoothing is done.</remarks>
		public static Quaternion QuaternionSmoothDamp(Quaternion current, Quaternion target, ref Vector3 currentVelocity, float smoothTime)
		{
			// Directions are scaled to length 20 before smoothing, so SmoothDamp works on points
			// on a sphere of that radius rather than on unit vectors.
			Vector3 currentVector = current * Vector3.forward * 20f;
			Vector3 targetVector = target * Vector3.forward * 20f;
			// Opposite directions can pass near the origin, and the normalised result becomes
			// unstable there.
			return Quaternion.LookRotation(Vector3.SmoothDamp(currentVector, targetVector, ref currentVelocity, smoothTime).normalized);
		}

		/// <summary>
		/// Gradually changes a quaternion towards a desired goal over time by using Vector3.SmoothDamp. This version takes two set of velocities, one for the forward vector calculation and the other for the up vector calculation.
		/// </summary>
		/// <returns>The new rotation.</returns>
		/// <param name="current">Current rotation.</param>
		/// <param name="target">Target rotation.</param>
		/// <param name="fwdVelocity">Current forward rotation change velocity.</param>
		/// <param name="upVelocity">Current up rotation change velocity.</param>
		/// <param name="smoothTime">Approximately the time it will take to reach the target.</param>
		/// <remarks>This function convert the current and target quaternions to Vector3 in direction space, then convert them back when the smoothing is done.</remarks>
		public static Quaternion QuaternionSmoothDamp(Quaternion current, Quaternion target, ref Vector3 fwdVelocity, ref Vector3 upVelocity, float smoothTime)
		{
			//for forward
			Vector3 currentFwdVector = current * Vector3.forward * 20f;
			// The velocity argument carries state between calls; it must belong to this rotation
			// alone and persist from frame to frame.
			Vector3 targetFwdVector = target * Vector3.forward * 20f;

			//for up
			Vector3 currentUpVector = current * Vector3.up * 20f;
			Vector3 targetUpVector = target * Vector3.up * 20f;

			//result
			Vector3 resultFwd = Vector3.SmoothDamp(currentFwdVector, targetFwdVector, ref fwdVelocity, smoothTime);
			Vector3 resultUp = Vector3.SmoothDamp(currentUpVector, targetUpVector, ref upVelocity, smoothTime);
			return Quaternion.LookRotation(resultFwd.normalized, resultUp.normalized);
		}
	}
}
