/*
 * Runs the simulated startup on four platforms: each test names its devices (a leading "bluetooth
 * off" line starts with the adapter off), starts RenroFen for that platform, runs 70 frames and
 * checks the log and the NFC and BLE broadcasts.
 */
using RenroFen;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PlatformTests : BleScene
    {
        [Fact]
        public void AndroidAsksToEnableBluetoothThenConnectsTheNearestReader()
        {
            Devices("bluetooth off", "4 pen 50 2.0 oid:D204", "9 reader 80 0.5 nfc2:0100070040E20100000000A4");
            Start(RuntimePlatform.Android);
            Frames(70);
            Assert.Contains("User approved request to enable bluetooth.", Log);
            Assert.Contains("Connected to device: 9", Log);
            Assert.Equal(new[] { "NFC 2: 7, 123456" }, Messages);
        }

        [Fact]
        public void IPhoneTurnsAsciiPenCodesIntoOids()
        {
            Devices("5 pen 50 1.0 oidtext:1234");
            Start(RuntimePlatform.IPhonePlayer);
            Frames(70);
            Assert.Equal(new[] { "BLE 1: 1234" }, Messages);
        }

        [Fact]
        public void OSXReportsDataThenRemovalOfADeviceThatShutsDown()
        {
            Devices("3 golem 60 1.0 ga:0102 off");
            Start(RuntimePlatform.OSXPlayer);
            Frames(70);
            Assert.Equal(new[] { "BLE 1000: 513" }, Messages);
            Assert.Contains("Lost device: 3", Log);
            // The device that turns off is both reported lost and removed, leaving no devices.
            Assert.Equal(0, BLE.DeviceCount);
        }

        [Fact]
        public void WindowsEnablesTheAdapterThenConnectsAndBroadcasts()
        {
            Devices("bluetooth off", "12 reader 90 0.5 nfc1:01020304");
            Start(RuntimePlatform.WindowsPlayer);
            // On Windows the adapter is already enabled right after Start, before any frame has
            // run.
            Assert.True(BLE.IsBluetoothEnabled);
            Frames(70);
            Assert.Contains("Connected to device: 12", Log);
            Assert.Equal(new[] { "NFC 1: 67305985, ATQXQZ" }, Messages);
        }
    }
}
