/*
 * Supplies this SplineBehaviour component's spline, which is a serialized OpenCatmullRom instance.
 */
using UnityEngine;
using Movement.Splines;

namespace Movement.Components
{
	public class OpenCatmullRomSpline : SplineBehaviour
	{
		[SerializeField]
		private OpenCatmullRom spline;

		public override SplineBase Spline
		{
			get
			{
				// The getter creates a new spline on first access if none was stored.
				if (spline == null)
				{
					spline = new OpenCatmullRom();
				}

				return spline;
			}
		}
	}
}
