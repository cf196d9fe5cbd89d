/*
 * Immutable pair of float coordinates passed to coordinate event receivers.
 */
using UnityEngine;

namespace Toys
{
	public struct CoordinateEventData
	{
		public readonly float x;
		public readonly float y;

		public CoordinateEventData(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}
}
