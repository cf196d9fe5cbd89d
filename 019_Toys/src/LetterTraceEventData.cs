using CalmCentral;
using Android.NDK;

namespace Toys {
    /// <summary>
    /// Carries a single completed letter trace, with its time in milliseconds since the epoch.
    /// </summary>
    public class LetterTraceEventData : BaseEventData {
        /// <summary>
        /// Which letter was just traced.
        /// </summary>
        public Letters letter;
		
        /// <summary>
        /// Time of completed trace
        /// </summary>
        public long timeStampInMillisecondsSinceEpoch;
		
        /// <summary>
        /// Reference to the <see cref="Toys.OIDInterface"/> that generated the scan event.
        /// Used for analytics / debugging purposes.
        /// </summary>
        public ToysInterface source;
    }
}
