/*
 * Adds a locked event queue to the device manager: PushEvent may be called from any thread, and
 * queued BLEEvent objects run in order during Unity's update and also when the application loses
 * focus. The internal On*Event methods forward unchanged to the base class's protected handlers,
 * so code outside the class hierarchy can reach them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenroFen
{
    abstract class RenroFenLib : RenroFenBase
    {
        Queue<BLEEvent> eventQueue = new Queue<BLEEvent>();
        object eventLock = new System.Object();

        protected override void OnUpdated(float dt)
        {
            base.OnUpdated(dt);

            BLEEvent curEvent = null;

            // The lock is held only for each dequeue, so Execute runs unlocked and events pushed
            // meanwhile are drained in the same loop.
            while ((curEvent = GetNextEvent()) != null)
            {
                curEvent.Execute(this);
            }
        }

        /// <summary>
        /// Empties the queue here too, so events queued before focus is lost are handled without
        /// waiting for the next Update.
        /// </summary>
        protected override void OnLostFocus()
        {
            base.OnLostFocus();

            BLEEvent curEvent = null;

            while ((curEvent = GetNextEvent()) != null)
            {
                curEvent.Execute(this);
            }
        }

        /// <summary>
        /// Returns null on an empty queue, which ends both draining loops.
        /// </summary>
        BLEEvent GetNextEvent()
        {
            BLEEvent ret = null;

            lock (eventLock)
            {
                if (eventQueue.Count > 0)
                {
                    ret = eventQueue.Dequeue();
                }
            }

            return ret;
        }

        protected void PushEvent(BLEEvent ev)
        {
            lock (eventLock)
            {
                eventQueue.Enqueue(ev);
            }
        }

        internal void OnDeviceTypeEvent(string device, BLEDeviceType deviceType)
        {
            OnUpdateDeviceType(device, deviceType);
        }

        internal void OnDeviceBatteryEvent(string device, int battery)
        {
            OnUpdateDeviceBattery(device, battery);
        }

        internal void OnDeviceDistanceEvent(string device, float distance)
        {
            OnUpdateDeviceDistance(device, distance);
        }

        internal void OnDeviceConnectedEvent(string device, bool connected)
        {
            OnUpdateDeviceConnected(device, connected);
        }

        internal void OnDeviceConnectingEvent(string device, bool connecting)
        {
            OnUpdateDeviceConnecting(device, connecting);
        }

        internal void OnDeviceAllEvent(string device, BLEDeviceType deviceType, int battery, float distance, bool connected, bool connecting)
        {
            OnUpdateDeviceFull(device, deviceType, battery, distance, connected, connecting);
        }

        internal void OnRemoveDeviceEvent(string device)
        {
            OnDeviceRemoved(device);
        }

        internal void OnDeviceDataEvent(string device, DeviceDataType dataType, int sequence, byte[] data)
        {
            OnDeviceDataReceived(device, dataType, sequence, data);
        }

        internal void OnMultiModeEvent(bool multiMode)
        {
            OnMultiModeStatus(multiMode);
        }

        internal void OnDeviceShutdownEvent(string device, DeviceShutdownType shutdownType)
        {
            OnDeviceShutdown(device, shutdownType);
        }

        internal void OnDeviceAddressEvent(string device, string address)
        {
            OnDeviceAddress(device, address);
        }
    }
}
