/*
 * Turns BLE library callbacks into script events. The handlers push (device, action) pairs into a
 * locked queue. Update pops one pair per frame while the node is not busy, writes it to the output
 * ports and fires the event. Pairs come from a fixed pool filled in OnInit, so OnInit must run
 * before any callback or Update. OnDeinit unsubscribes before dropping the queues. A separate
 * locked list of known devices filters out repeated detections and removals.
 */
using System.Collections.Generic;
using RenroFen;
using CytaZa;

namespace RenroFen.ScriptingNodes
{
	/// <summary>
	/// Kind of change reported on the action port. Detected and Removed come only from changes to
	/// the known-device list; the others pass straight through from the BLE events.
	/// </summary>
	public enum DeviceAction
	{
		Detected,
		Removed,
		Connected,
		Disconnected,
		FailedToConnect
	}

	[ScriptNode(
		 path: "Events/BLE/Device Action",
		 description: "An event that occurs when BLE device is detected, removed, connected or disconnected.")]
	internal class BluetoothDeviceActionEvent : ScriptEvent
	{
		#region Folding

		/// <summary>
		/// Number of pairs preallocated in the pool. When all of them are pending, a new action
		/// overwrites the oldest queued one.
		/// </summary>
		private const int DeviceActionCacheSize = 200;

		private class DeviceActionPair
		{
			internal DeviceAction action;
			internal BLEDevice device;
		}

		#endregion

		#region Ports

		[ScriptPort(
			 name: "device",
			 description: "Device associated with action.")]
		private OutputPort<BLEDevice> outDevice = new OutputPort<BLEDevice>();

		[ScriptPort(
			 name: "action",
			 description: "The action.")]
		private OutputPort<DeviceAction> outAction = new OutputPort<DeviceAction>();

		#endregion
		/// <summary>
		/// Devices seen so far, seeded from BLE.GetDeviceList in OnInit. It is guarded by
		/// detectedDevicesSyncObj and set to null in OnDeinit, which the handlers check for.
		/// </summary>
		private List<BLEDevice>					detectedDevices;
		private object								detectedDevicesSyncObj = new object();
		/// <summary>
		/// Pending and free pairs. A pair moves from the pool to pending in PushDeviceAction and
		/// back to the pool in Update, both under deviceActionLock.
		/// </summary>
		private Queue<DeviceActionPair>		deviceActions;
		private Queue<DeviceActionPair>		deviceActionPool;
		private object								deviceActionLock = new object();

		#region Script

		protected override void OnInit(bool stage)
		{
			if (stage)
			{
				// The pool is filled with 200 empty pairs before the handlers are subscribed, so
				// the first callback already finds a pair to reuse.
				var cachedActions = new DeviceActionPair[DeviceActionCacheSize];

				for (var i = 0; i < cachedActions.Length; i++)
				{
					cachedActions [i] = new DeviceActionPair();
				}

				deviceActionPool = new Queue<DeviceActionPair>(cachedActions);
				deviceActions = new Queue<DeviceActionPair>(DeviceActionCacheSize);

				BLE.DeviceDetected += BLE_DeviceDetected;
				BLE.DeviceRemoved += BLE_DeviceRemoved;
				BLE.DeviceConnected += BLE_DeviceConnected;
				BLE.DeviceDisconnected += BLE_DeviceDisconnected;
				BLE.DeviceFailedToConnect += BLE_DeviceFailedToConnect;

				lock (detectedDevicesSyncObj) 
				{
					// Because the list is seeded with the current devices, devices already present
					// at init raise no Detected event.
					detectedDevices = new List<BLEDevice> (BLE.GetDeviceList ());
				}
			}

			base.OnInit(stage);
		}

		protected override void OnDeinit(bool stage)
		{
			if (stage)
			{
				// Unsubscribing comes first so that no handler runs against the list or queues
				// after they are cleared.
				BLE.DeviceDetected -= BLE_DeviceDetected;
				BLE.DeviceRemoved -= BLE_DeviceRemoved;
				BLE.DeviceConnected -= BLE_DeviceConnected;
				BLE.DeviceDisconnected -= BLE_DeviceDisconnected;
				BLE.DeviceFailedToConnect -= BLE_DeviceFailedToConnect;

				lock (detectedDevicesSyncObj) 
				{
					if (detectedDevices != null) 
					{
						detectedDevices.Clear ();
						detectedDevices = null;
					}
				}

				deviceActionPool = null;
				deviceActions = null;
			}

			base.OnDeinit(stage);
		}

        public override void Update(float dt)
        {
			// dequeue current action if not busy
			if (!IsBusy) 
			{
				// At most one action is delivered per Update. The pair's values are copied to the
				// ports first, so the pair can go back to the pool before OnEventOccured runs.
				lock (deviceActionLock) 
				{
					if (deviceActions.Count > 0) 
					{
						var actionPair = deviceActions.Dequeue ();

						outDevice.Value = actionPair.device;
						outAction.Value = actionPair.action;

						ReturnCachedDeviceAction (actionPair);

						OnEventOccured();
					}
				}
			}
        }

		private	DeviceActionPair GetCachedDeviceAction()
		{
			DeviceActionPair		result = null;

			if (deviceActionPool.Count > 0) 
			{
				result = deviceActionPool.Dequeue ();
			}

			return result;
		}

		private void ReturnCachedDeviceAction(DeviceActionPair actionPair)
		{
			deviceActionPool.Enqueue(actionPair);
		}

		private void PushDeviceAction(BLEDevice device, DeviceAction action)
		{
			lock (deviceActionLock) 
			{
				// enqueue current action
				var actionPair = GetCachedDeviceAction ();
				// If the pool is empty, the oldest pending pair is reused, so that action is lost
				// and the newest one is kept. A new pair is made only when nothing is pending
				// either.
				if (actionPair == null) 
				{
					if (deviceActions.Count > 0) 
					{
						actionPair = deviceActions.Dequeue ();
					} 
					else 
					{
						actionPair = new DeviceActionPair ();
					}
				}

				actionPair.action = action;
				actionPair.device = device;

				deviceActions.Enqueue(actionPair);
			}
		}

		private void BLE_DeviceDetected(BLEDevice device)
		{
			lock (detectedDevicesSyncObj) 
			{
				// Contains stops a repeated detection of the same device from raising a second
				// Detected event.
				if (detectedDevices != null && !detectedDevices.Contains (device)) 
				{
					detectedDevices.Add (device);
					PushDeviceAction (device, DeviceAction.Detected);

					// A device that is already connected when detected yields Detected followed by
					// Connected, in that order.
					if (device.IsConnected) 
					{
						PushDeviceAction (device, DeviceAction.Connected);
					}
				}
			}
		}

		private void BLE_DeviceRemoved(BLEDevice device)
		{
			lock (detectedDevicesSyncObj) 
			{
				if (detectedDevices != null && detectedDevices.Contains (device)) 
				{
					detectedDevices.Remove (device);
					PushDeviceAction (device, DeviceAction.Removed);
				}
			}
		}

		/// <summary>
		/// Connection changes are queued without checking the known-device list.
		/// </summary>
		private void BLE_DeviceConnected(BLEDevice device)
		{
			PushDeviceAction (device, DeviceAction.Connected);
		}

		private void BLE_DeviceDisconnected(BLEDevice device)
		{
			PushDeviceAction (device, DeviceAction.Disconnected);
		}

		private void BLE_DeviceFailedToConnect(BLEDevice device)
		{
			PushDeviceAction (device, DeviceAction.FailedToConnect);
		}
		#endregion
	}
}
