using UnityEngine;

namespace RenroFen
{
    /// <summary>
    /// Type of GalriLia devices.
    /// </summary>
    public enum BLEDeviceType
    {
        /// <summary>
        /// A device is created as Unknown until its type is reported; only RalvonexReader entries
        /// are checked for duplicate HID scans.
        /// </summary>
        Unknown,            // No type is known yet
        RalvonexReader,     // Ralvonex Reader device
        RalvonexPen,        // Ralvonex Pen device
        GolemArcanaPen,     // GolemArcanaPen device
    }
}
