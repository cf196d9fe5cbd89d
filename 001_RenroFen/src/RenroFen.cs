/*
 * Holds the device registry and a keyboard (HID) scan reader for an abstract Bluetooth manager
 * component. Platform subclasses implement the abstract connect and enable methods and report
 * changes through the protected On* handlers, which look up or create BLEDevice entries by id and
 * announce additions and removals through BLE once a device has an address. Each frame, Update
 * runs OnUpdated for subclasses, then, when HIDInput is on, gathers typed characters up to a line
 * break, parses them as hex and passes the record to AnalyzeInput, which filters repeats and
 * broadcasts through CommunicationHelper.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CalmCentral;
using System.Text;

namespace RenroFen
{
    public delegate void BLEDataReceivedCallback(BLEDevice device, DeviceDataType dataType, int sequence, byte[] data);
    public delegate void BluetoothResponseCallback(bool approved);
    public delegate void BLEDeviceCallback(BLEDevice device);

    internal abstract class RenroFenBase : MonoBehaviour
    {
        /// <summary>
        /// deviceList keeps arrival order for GetDeviceList while deviceMap gives lookup by id;
        /// both change only together, under syncObject.
        /// </summary>
        List<BLEDevice> deviceList = new List<BLEDevice>();
        Dictionary<string, BLEDevice> deviceMap = new Dictionary<string, BLEDevice>();
        System.Object syncObject = new System.Object();
        /// <summary>
        /// True from the first RequestEnableBluetooth call until OnBluetoothResponse; while set,
        /// further requests only add callbacks.
        /// </summary>
        bool isRequestingEnableBluetooth = false;

        bool multiMode = false;
        bool hidInput = true;
        public bool MultiMode
        {
            get { return multiMode; }
        }

        /// <summary>
        /// Multicast delegate gathering every callback passed in while a request is pending;
        /// cleared after one response.
        /// </summary>
        BluetoothResponseCallback bluetoothResponseInvoker;

        public int DeviceCount
        {
            get { return deviceList.Count; }
        }

        /// <summary>
        /// Becomes true the first time a keyboard scan is broadcast and is never reset.
        /// </summary>
        bool hasUsedHid = false;

        #region HID
        char[] keyboardInputBuffer = new char[256];
        int keyboardInputCount = 0;

        /// <summary>
        /// Static, so the last broadcast sequence is shared by every instance; HIDData keeps that
        /// scan's bytes.
        /// </summary>
        internal static int HIDSequence = 0;
        internal static byte[] HIDData;

        public bool HIDInput
        {
            get { return hidInput; }
            set { this.hidInput = value; }
        }

        public bool HasUsedHID
        {
            get { return hasUsedHid; }
        }

        /// <summary>
        /// Two null arrays count as different, because either null returns false.
        /// </summary>
        internal static bool CompareData(byte[] in1, byte[] in2)
        {
            if (in1 == null || in2 == null)
                return false;
            if (in1.Length != in2.Length)
                return false;
            bool valid = true;
            for (int i = 0; i < in1.Length; ++i)
            {
                if (in1[i] != in2[i])
                {
                    valid = false;
                    break;
                }
            }
            return valid;
        }

        /// <summary>
        /// Maps a hex digit by its character code: '0' to '9' subtract 48, 'A' to 'F' subtract 55
        /// and 'a' to 'f' subtract 87, so 'B' and 'b' both give 11. UpdateHID strips non-hex
        /// characters before calling here.
        /// </summary>
        static int GetHexValue(char hex)
        {
            int val = (int)hex;
            return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
        }

        /// <summary>
        /// Reads two characters per byte, high digit first, so "0AFF" gives {0x0A, 0xFF}; an odd
        /// trailing character is ignored and fewer than two characters give null.
        /// </summary>
        static byte[] ConvertToBytes(string hexInput)
        {
            byte[] ret = null;
            int numBytes = hexInput.Length / 2;
            if (numBytes > 0)
            {
                byte[] bytes = new byte[numBytes];
                for (int i = 0; i < numBytes; ++i)
                {
                    bytes[i] = (byte)((GetHexValue(hexInput[i << 1])<<4) + (GetHexValue(hexInput[(i << 1) + 1])));
                }
                ret = bytes;
            }
            return ret;
        }

        /// <summary>
        /// Expects byte 0 to hold the count of bytes after it, byte 1 the 0xFF marker, byte 2 the
        /// version and byte 3 the payload length, then the payload and an optional sequence byte.
        /// Version 1 must carry 4 payload bytes and version 2 must carry 12; anything else is
        /// logged and dropped.
        /// </summary>
        private void AnalyzeInput(byte[] data)
        {
            int recordLength = (int)data[0];
            int actualLength = data.Length - 1;

            if (actualLength < recordLength)
            {
                Debug.Log(string.Format("Data length mismatch: {0} != {1}", actualLength, recordLength));
            }
            else
            {
                int manufacturerDataIdentifier = (int)data[1];

                if (manufacturerDataIdentifier != 0xff)
                {
                    Debug.Log(string.Format("Data isn't valid, manufacturer data identifier wrong: {0}", data[1]));
                }
                else
                {
                    int dataVersion = (int)(data[2]);
                    int dataLength = (int)(data[3]);

                    if (dataVersion == 1 && dataLength != 4)
                    {
                        Debug.Log(string.Format("Nfc data version 1, invalid length: {0}", dataLength));
                    }
                    else if (dataVersion == 2 && dataLength != 12)
                    {
                        Debug.Log(string.Format("Nfc data version 2, invalid length: {0}", dataLength));
                    }
                    else if (dataVersion != 1 && dataVersion != 2)
                    {
                        Debug.Log(string.Format("Nfc data format isn't valid: {0} {1}", dataVersion, dataLength));
                    }
                    else
                    {
                        int sequence = 0;
                        bool hasSequence = false;
                        // A sequence exists only if bytes follow the payload: for version 2 the
                        // payload ends at index 15, so a 17-byte record (actualLength 16 > 15)
                        // takes its sequence from index 16.
                        if (actualLength > (3 + dataLength))
                        {
                            sequence = (int)data[dataLength + 4];
                            hasSequence = true;
                        }

                        byte[] nfcData = new byte[dataLength];
                        Buffer.BlockCopy(data, 4, nfcData, 0, dataLength);

                       // The scan is also dropped when any RalvonexReader device already holds
                       // this sequence number with identical bytes.
                       bool newData = true;
                       for (int i = 0; i < deviceList.Count; ++i)
                       {
                           if (deviceList[i].DeviceType == BLEDeviceType.RalvonexReader)
                           {
                               bool sameSequence = deviceList[i].DataSequence == sequence;
                               bool sameData = CompareData(deviceList[i].Data, nfcData);

                               if(sameSequence)
                               {
                                   if(sameData)
                                   {
                                       newData = false;
                                       break;
                                   }
                               }
                           }
                       }
                       // Two scans in a row that share a sequence number are treated as one, even
                       // when their bytes differ. A scan without a sequence byte is always sent.
                       if (newData && (!hasSequence || sequence != HIDSequence))
                       {
                           HIDSequence = sequence;
                           HIDData = nfcData;
                           hasUsedHid = true;
                           DeviceDataType type = (dataVersion == 2 ? DeviceDataType.NFCv2 : (dataVersion == 1 ? DeviceDataType.NFCv1 : DeviceDataType.Unknown));
                           CommunicationHelper.BroadcastBLEData(type, nfcData);
                       }
                    }
                }
            }
        }

        /// <summary>
        /// Unity's inputString holds only this frame's characters, so one scan may span several
        /// frames and is gathered in keyboardInputBuffer until a carriage return or line feed.
        /// </summary>
        void UpdateHID()
        {
            string inputStr = UnityEngine.Input.inputString;

            bool doInput = false;
            bool doFlush = false;

            for (int i = 0; i < inputStr.Length; ++i)
            {
                // Characters after the line break in the same frame are not buffered.
                if (inputStr[i] == '\r' || inputStr[i] == '\n')
                {
                    doInput = true;
                    break;
                }
                else
                {
                    if (keyboardInputCount < keyboardInputBuffer.Length)
                    {
                        keyboardInputBuffer[keyboardInputCount++] = inputStr[i];
                    }
                    else
                    {
                        // On overflow past 256 characters the partial line is discarded and the
                        // rest of this frame is skipped.
                        doFlush = true;
                        break;
                    }
                }
            }

            if (doFlush)
            {
                keyboardInputCount = 0;
            }

            if (doInput)
            {
                if (keyboardInputCount > 0)
                {
                    string input = new string(keyboardInputBuffer, 0, keyboardInputCount);
                    StringBuilder sb = new StringBuilder();

                    // Spaces and other non-hex characters are removed, so "0a ff" and "0AFF" parse
                    // alike.
                    for (int i = 0; i < input.Length; ++i)
                    {
                        int c = input[i];
                        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f'))
                        {
                            sb.Append(input[i]);
                        }
                    }
                    byte[] sanitizedData = ConvertToBytes(sb.ToString());

                    if (sanitizedData == null || sanitizedData.Length <= 4)
                    {
                        Debug.Log(string.Format("Data too short: {0}", sanitizedData == null ? 0 : sanitizedData.Length));
                    }
                    else
                    {
                        // Finds the first 0xFF from index 1 onward, since the byte before the
                        // marker is the record length.
                        int indexOfManufacturerStart = 1;
                        while (indexOfManufacturerStart < sanitizedData.Length && sanitizedData[indexOfManufacturerStart] != 0xFF)
                        {
                            ++indexOfManufacturerStart;
                        }

                        if (indexOfManufacturerStart > 0 && indexOfManufacturerStart < sanitizedData.Length)
                        {
                            // The record starts one byte before the marker, so any leading bytes
                            // are skipped: with parsed bytes {0x12, 0x11, 0xFF, ...} the marker is
                            // at 2 and the record begins at index 1.
                            int newLength = indexOfManufacturerStart - 1;
                            int dataLength = sanitizedData.Length - newLength;

                            byte[] recordData = new byte[dataLength];
                            Buffer.BlockCopy(sanitizedData, newLength, recordData, 0, dataLength);

                            AnalyzeInput(recordData);
                        }
                    }

                    // The buffer resets after each complete line, whether or not it parsed.
                    keyboardInputCount = 0;
                }
            }
        }
        #endregion

        protected void Awake()
        {
            Initialize();
        }

        protected void OnDestroy()
        {
            Uninitialize();
        }

        protected void Update()
        {
            OnUpdated(Time.deltaTime);

            if (hidInput)
            {
                UpdateHID();
            }
        }

        protected void OnApplicationFocus(bool focusState)
        {
            if (focusState)
            {
                OnGainedFocus();
            }
            else
            {
                OnLostFocus();
            }
        }

        /// <summary>
        /// Destroying the object makes Unity call OnDestroy, so Uninitialize runs on quit.
        /// </summary>
        protected void OnApplicationQuit()
        {
            DestroyImmediate(this.gameObject);
        }

        protected RenroFenBase() { }

        protected virtual void OnUpdated(float dt) { }

        protected virtual void OnGainedFocus() { }
        protected virtual void OnLostFocus() { }

        public abstract void Initialize();

        public abstract void Uninitialize();

        public abstract bool IsBluetoothSupported();

        public abstract bool IsBluetoothEnabled();

        public abstract bool ConnectDevice(BLEDevice device);

        public abstract void DisconnectDevice(BLEDevice device);

        public abstract void SetMultiMode(bool enabled);

        /// <summary>
        /// The default answers at once with the current state and enables nothing. An override that
        /// answers later must still call OnBluetoothResponse, or the pending flag stays set.
        /// </summary>
        protected virtual void RequestEnableBluetooth()
        {
            if (IsBluetoothSupported())
            {
                bool isEnabled = IsBluetoothEnabled();

                OnBluetoothResponse(isEnabled);
            }
            else
            {
                OnBluetoothResponse(false);
            }
        }

        /// <summary>
        /// Only the first call while nothing is pending starts a request; later calls just add
        /// callbacks that share the same answer.
        /// </summary>
        public void RequestEnableBluetooth(BluetoothResponseCallback callback)
        {
            if (callback != null)
            {
                bluetoothResponseInvoker += callback;
            }

            if (!isRequestingEnableBluetooth)
            {
                isRequestingEnableBluetooth = true;

                RequestEnableBluetooth();
            }
        }

        public BLEDevice[] GetDeviceList()
        {
            BLEDevice[] ret;

            lock (syncObject)
            {
                ret = deviceList.ToArray();
            }

            return ret;
        }

        #region listener callbacks
        /// <summary>
        /// The pending flag is cleared before callbacks run and the delegate is cleared in finally,
        /// so each callback fires once. If one callback throws, later ones in the chain are skipped
        /// and the exception is logged.
        /// </summary>
        protected void OnBluetoothResponse(bool approved)
        {
            isRequestingEnableBluetooth = false;

            var invoker = bluetoothResponseInvoker;

            try
            {
                if (invoker != null)
                {
                    invoker(approved);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                bluetoothResponseInvoker = null;
            }
        }

        protected void OnUpdateDeviceType(string id, BLEDeviceType deviceType)
        {
            bool isNew;

            var device = GetOrCreateDevice(id, out isNew);

            if (device != null)
            {
                device.DeviceType = deviceType;

                if (isNew)
                {
                    NewDeviceDetected(device);
                }
            }
        }

        protected void OnUpdateDeviceBattery(string id, int battery)
        {
            bool isNew;

            var device = GetOrCreateDevice(id, out isNew);
            if (device != null)
            {
                device.Battery = battery;

                if (isNew)
                {
                    NewDeviceDetected(device);
                }
            }
        }

        /// <summary>
        /// Uses GetDevice, so a distance for an unknown id is ignored instead of creating a device.
        /// </summary>
        protected void OnUpdateDeviceDistance(string id, float distance)
        {
            var device = GetDevice(id);
            if (device != null)
            {
                device.Distance = distance;
            }
        }

        /// <summary>
        /// The announcement comes before IsConnected is updated, while the type and connecting
        /// handlers set their value first.
        /// </summary>
        protected void OnUpdateDeviceConnected(string id, bool connected)
        {
            bool isNew;

            var device = GetOrCreateDevice(id, out isNew);

            if (device != null)
            {
                if (isNew)
                {
                    NewDeviceDetected(device);
                }

                device.IsConnected = connected;
            }
        }

        protected void OnUpdateDeviceConnecting(string id, bool connecting)
        {
            bool isNew;

            var device = GetOrCreateDevice(id, out isNew);

            if (device != null)
            {
                device.IsConnecting = connecting;
                if (isNew)
                {
                    NewDeviceDetected(device);
                }
            }
        }

        protected void OnUpdateDeviceFull(string id, BLEDeviceType deviceType, int battery, float distance, bool connected, bool connecting)
        {
            bool isNew;

            var device = GetOrCreateDevice(id, out isNew);
            if (device != null)
            {
                device.DeviceType = deviceType;
                device.Battery = battery;
                device.Distance = distance;

                if (isNew)
                {
                    NewDeviceDetected(device);
                }

                device.IsConnected = connected;
                device.IsConnecting = connecting;
            }
        }

        protected void OnDeviceRemoved(string id)
        {
            var device = GetDevice(id);

            if (device != null)
            {
                device.IsConnecting = false;
                device.IsConnected = false;

                RemoveDevice(device);
            }
        }

        protected void OnDeviceDataReceived(string id, DeviceDataType dataType, int sequence, byte[] data)
        {
            bool isNew;

            var device = GetOrCreateDevice(id, out isNew);

            if (device != null)
            {
                if (isNew)
                {
                    NewDeviceDetected(device);
                }

                device.OnReceivedData(dataType, sequence, data);
            }
        }

        protected void OnMultiModeStatus(bool enabled)
        {
            multiMode = enabled;
        }

        protected void OnDeviceShutdown(string id, DeviceShutdownType shutdownType)
        {
        }

        /// <summary>
        /// Other handlers cannot announce a device without an address, since NewDeviceDetected
        /// requires one; the announcement happens here when the address goes from empty to set.
        /// Changing one non-empty address to another does not announce again.
        /// </summary>
        protected void OnDeviceAddress(string id, string address)
        {
            bool isNew;
            var device = GetOrCreateDevice(id, out isNew);

            if (device != null)
            {
                bool fromNoAddress = string.IsNullOrEmpty(device.Address) && (!string.IsNullOrEmpty(address));

                device.Address = address;
                if (fromNoAddress)
                {
                    NewDeviceDetected(device);
                }
            }
        }

        #endregion

        /// <summary>
        /// Devices with no address stay in the registry but are not reported to BLE listeners.
        /// </summary>
        void NewDeviceDetected(BLEDevice device)
        {
            if (!string.IsNullOrEmpty(device.Address))
            {
                BLE.OnDeviceDetectedInvoke(device);
            }
        }

        BLEDevice GetDevice(string id)
        {
            lock (syncObject)
            {
                BLEDevice device;
                if (deviceMap.TryGetValue(id, out device))
                {
                    return device;
                }
                return null;
            }
        }

        /// <summary>
        /// Lookup and insertion share one lock, so two threads reporting the same new id create
        /// only one entry.
        /// </summary>
        BLEDevice GetOrCreateDevice(string id, out bool isNew)
        {
            lock (syncObject)
            {
                BLEDevice device;
                if (deviceMap.TryGetValue(id, out device))
                {
                    isNew = false;
                    return device;
                }
                var newDevice = new BLEDevice(id);

                deviceList.Add(newDevice);
                deviceMap.Add(id, newDevice);

                isNew = true;

                return newDevice;
            }
        }

        /// <summary>
        /// The removal event is raised outside the lock, and only for devices with an address,
        /// matching the detection rule.
        /// </summary>
        void RemoveDevice(BLEDevice device)
        {
            lock (syncObject)
            {
                deviceList.Remove(device);

                deviceMap.Remove(device.Id);
            }

            if (!string.IsNullOrEmpty(device.Address))
            {
                BLE.OnDeviceRemovedInvoke(device);
            }
        }
    }
}
