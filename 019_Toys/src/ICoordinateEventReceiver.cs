/*
 * Contract for receiving scanned coordinates and optionally consuming them before channel
 * broadcast.
 */
using UnityEngine;

using CalmCentral;
using Toys.Internal;

namespace Toys
{
	public interface ICoordinateEventReceiver
	{
		string ReceiverName { get; }
		void OnCoordinateScanned(CoordinateEventData coordinateData, out bool consumeEvent);
	}
}
