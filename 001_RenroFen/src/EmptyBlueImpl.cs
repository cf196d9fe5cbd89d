/*
 * Implements the base contract with no Bluetooth behavior: support and enabled checks report
 * false, connecting fails and the rest do nothing. The inherited Update still parses keyboard
 * (HID) scans.
 */
using System.Linq;

namespace RenroFen
{
    [UnityEngine.AddComponentMenu("")] // Hide this from the AddComponent menu
    class EmptyBlueImpl : RenroFenBase
    {
        public EmptyBlueImpl() { }

        public override void Initialize() { }

        public override void Uninitialize() { }

        public override bool IsBluetoothSupported() { return false; }

        public override bool IsBluetoothEnabled() { return false; }

        public override void SetMultiMode(bool enabled) { }

        public override bool ConnectDevice(BLEDevice device) { return false; }

        public override void DisconnectDevice(BLEDevice device) { }
    }
}
