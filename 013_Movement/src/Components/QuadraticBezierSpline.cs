/*
 * Supplies this SplineBehaviour component's spline, which is a serialized QuadraticBezierCurve
 * instance.
 */
using UnityEngine;
using Movement.Splines;

namespace Movement.Components
{
	public class QuadraticBezierSpline : SplineBehaviour
	{
		[SerializeField]
		private QuadraticBezierCurve spline;

		public override SplineBase Spline
		{
			get
			{
				// The getter creates a new curve on first access if none was stored.
				if (spline == null)
				{
					spline = new QuadraticBezierCurve();
				}

				return spline;
			}
		}
	}
}
