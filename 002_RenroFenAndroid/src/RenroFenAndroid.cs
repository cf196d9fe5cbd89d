/*
 * Connects the shared RenroFenLib Bluetooth LE layer to a Java plugin on Android. The outgoing
 * path starts with Initialize, which gets the current activity, creates the plugin object,
 * registers a callback proxy and attaches the plugin. Every later request goes to the plugin
 * through JNI, and any AndroidJavaException is logged instead of thrown. Incoming updates come in
 * two forms. The OnJava handlers each take one '!'-separated string, parse it and call the base On
 * handlers. The nested proxy takes typed Java calls and sends them to the OnDirect methods, which
 * push events. If Initialize has not run, or Uninitialize has cleared the plugin, the outgoing
 * calls do nothing and return false.
 */
using System;
using UnityEngine;
using System.Globalization;

namespace RenroFen.Android
{
    /// <summary>
    /// Marks this class as the implementation used on Android. The empty AddComponentMenu path
    /// keeps it out of Unity's Add Component menu.
    /// </summary>
    [RenroFenPlatformImpl(RuntimePlatform.Android)]
    [AddComponentMenu("")]
    sealed class RenroFenAndroid : RenroFenLib
    {
        /// <summary>
        /// Holds the current Unity activity. Initialize fills it and hands it to attachPlugin, and
        /// Uninitialize disposes it after the plugin is detached.
        /// </summary>
        private AndroidJavaObject activity;
        /// <summary>
        /// Holds the Java plugin instance. It is null before Initialize and after Uninitialize, and
        /// every outgoing wrapper checks for null before calling it.
        /// </summary>
        private AndroidJavaObject bluetoothPlugin;

        /// <summary>
        /// Holds the proxy that the plugin was given through setDirectCallback. Uninitialize clears
        /// this field only after the plugin's callback has been reset.
        /// </summary>
        private AndroidBLEProxy directCallback;

        /// <summary>
        /// The order of steps matters here. The activity must exist before attachPlugin, and the
        /// proxy must exist before setDirectCallback. The callback is registered before the plugin
        /// is attached to the activity.
        /// </summary>
        public override void Initialize()
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            this.activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            // The UnityPlayer class handle is needed only to read currentActivity, so it is
            // released at once. The activity object it returned stays alive in the field.
            unityPlayer.Dispose();
            unityPlayer = null;

            this.directCallback = new AndroidBLEProxy(this);

            // find the class in the plugin .jar file: com.galdevel.renrofen.RenroFenActivityPlugin
            this.bluetoothPlugin = new AndroidJavaObject("com.galdevel.renrofen.RenroFenActivityPlugin");
            // Registers the proxy before attachPlugin, so the proxy is already in place when the
            // plugin joins the activity.
            this.bluetoothPlugin.Call("setDirectCallback", this.directCallback);
            this.bluetoothPlugin.Call("attachPlugin", this.activity);
        }

        /// <summary>
        /// Tears down in the reverse order of Initialize. Each step checks its field for null, so
        /// calling this before Initialize, or twice, only clears the proxy field.
        /// </summary>
        public override void Uninitialize()
        {
            if (this.bluetoothPlugin != null)
            {
                // Resets the plugin's callback before detachPlugin and before the Java object is
                // disposed. The cast makes null the whole argument array rather than a single
                // element.
                this.bluetoothPlugin.Call("setDirectCallback", (object[])null);

                this.bluetoothPlugin.Call("detachPlugin");
                // Releases the JNI reference. Nulling the field makes every later wrapper call
                // skip the plugin.
                this.bluetoothPlugin.Dispose();
                this.bluetoothPlugin = null;
            }

            if (this.activity != null)
            {
                this.activity.Dispose();
                this.activity = null;
            }

            this.directCallback = null;
        }

        /// <summary>
        /// Returns false when there is no plugin or when the Java call throws. A false result
        /// therefore covers both "not supported" and "could not ask".
        /// </summary>
        public override bool IsBluetoothSupported()
        {
            if (this.bluetoothPlugin != null)
            {
                try
                {
                    return this.bluetoothPlugin.Call<bool>("isBluetoothSupported");
                }
                catch (AndroidJavaException ex)
                {
                    Debug.LogException(ex);
                }
            }

            return false;
        }

        /// <summary>
        /// Follows the same rule as IsBluetoothSupported: false is also returned when the plugin is
        /// missing or the call fails.
        /// </summary>
        public override bool IsBluetoothEnabled()
        {
            if (this.bluetoothPlugin != null)
            {
                try
                {
                    return this.bluetoothPlugin.Call<bool>("isBluetoothEnabled");
                }
                catch (AndroidJavaException ex)
                {
                    Debug.LogException(ex);
                }
            }

            return false;
        }

        /// <summary>
        /// This is a one-way request. Nothing is returned, and a Java failure is only logged.
        /// </summary>
        protected override void RequestEnableBluetooth()
        {
            if (this.bluetoothPlugin != null)
            {
                try
                {
                    this.bluetoothPlugin.Call("requestEnableBluetooth");
                }
                catch (AndroidJavaException ex)
                {
                    Debug.LogException(ex);
                }
            }
        }

        /// <summary>
        /// A null device throws even when the plugin is missing. A true result only means the
        /// connectDevice call returned without a Java exception.
        /// </summary>
        public override bool ConnectDevice(BLEDevice device)
        {
            if (device == null)
            {
                throw new System.ArgumentNullException("device");
            }

            if (this.bluetoothPlugin != null)
            {
                try
                {
                    // Passes only the device's Id across JNI.
                    this.bluetoothPlugin.Call("connectDevice", device.Id);
                    return true;
                }
                catch (AndroidJavaException ex)
                {
                    Debug.LogException(ex);
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the argument the same way as ConnectDevice but returns nothing. A Java failure is
        /// only logged.
        /// </summary>
        public override void DisconnectDevice(BLEDevice device)
        {
            if (device == null)
            {
                throw new System.ArgumentNullException("device");
            }

            if (this.bluetoothPlugin != null)
            {
                try
                {
                    this.bluetoothPlugin.Call("disconnectDevice", device.Id);
                }
                catch (AndroidJavaException ex)
                {
                    Debug.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Forwards the flag as-is. The wrapper returns no status and only logs a Java failure.
        /// </summary>
        public override void SetMultiMode(bool enabled)
        {
            if (this.bluetoothPlugin != null)
            {
                try
                {
                    this.bluetoothPlugin.Call("setMultiMode", enabled);
                }
                catch (AndroidJavaException ex)
                {
                    Debug.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Every OnJava handler wraps its work in a catch-all that logs the exception. A malformed
        /// string, or a throw inside a base handler, therefore stops at this handler.
        /// </summary>
        private void OnJavaBluetoothResponse(string argsStr)
        {
            // Argument is "0" for bluetooth disabled or "1" for enabled
            // e.g. OnJavaBluetoothResponse(1)

            try
            {
                // Only the exact string "1" counts as enabled. Null, "true", " 1" and any other
                // value all give false.
                bool bluetoothEnabled = String.Equals(argsStr, "1");
                OnBluetoothResponse(bluetoothEnabled);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void OnJavaUpdateDeviceType(string argsStr)
        {
            // Argument is concatenated string, separated by char(33), with device type ID string separated by
            // a single char(33)
            // e.g. OnJavaUpdateDeviceType(device_address!0)

            try
            {
                // Split keeps empty fields. "a!b!c" gives three parts and is dropped without
                // notice, while "!0" passes with an empty address.
                string[] argsArray = argsStr.Split('!');
                if (argsArray.Length == 2)
                {
                    // device_address
                    string device_address = argsArray[0];

                    // device_type
                    int iDeviceType;
                    // Parses with the current culture's integer rules. A non-numeric type drops
                    // the whole message.
                    if (Int32.TryParse(argsArray[1], out iDeviceType))
                    {
                        // The cast does not check that the number is a defined BLEDeviceType
                        // value.
                        BLEDeviceType deviceType = (BLEDeviceType)iDeviceType;

                        // The address is reported before the type update, the same order that
                        // OnDirectUpdateDeviceType uses.
                        OnDeviceAddress(device_address, device_address);
                        OnUpdateDeviceType(device_address, deviceType);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void OnJavaUpdateDeviceBattery(string argsStr)
        {
            // Argument is concatenated string, separated by char(33), with device battery string separated by
            // a single char(33), ie: device_address!device_battery
            // e.g. OnJavaUpdateDeviceBattery(device_address!100)

            try
            {
                // "addr!100" gives battery 100. No range is enforced, so "addr!-5" passes -5 on to
                // the base handler.
                string[] argsArray = argsStr.Split('!');
                if (argsArray.Length == 2)
                {
                    // device_address
                    string device_address = argsArray[0];

                    // device_battery
                    int iDeviceBattery;
                    if (Int32.TryParse(argsArray[1], out iDeviceBattery))
                    {
                        OnUpdateDeviceBattery(device_address, iDeviceBattery);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void OnJavaUpdateDeviceDistance(string argsStr)
        {
            // Argument is concatenated string, separated by char(33), with device distance string separated by
            // a single char(33), ie: device_address!device_distance
            // e.g. OnJavaUpdateDeviceDistance(device_address!0.0)

            try
            {
                string[] argsArray = argsStr.Split('!');
                if (argsArray.Length == 2)
                {
                    // device_address
                    string device_address = argsArray[0];

                    // device_distance
                    float fDeviceDistance;
                    // The invariant culture is tried first, so "0.5" means 0.5 under any locale.
                    // NumberStyles.Float does not allow thousands separators, so "1,5" fails that
                    // parse. Under a comma-decimal current culture the second parse then reads it
                    // as 1.5.
                    if (Single.TryParse(argsArray[1], NumberStyles.Float, CultureInfo.InvariantCulture, out fDeviceDistance) ||
                        Single.TryParse(argsArray[1], NumberStyles.Float, CultureInfo.CurrentCulture, out fDeviceDistance))
                    {
                        OnUpdateDeviceDistance(device_address, fDeviceDistance);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void OnJavaUpdateDeviceConnected(string argsStr)
        {
            // Argument is concatenated string, separated by char(33), with device connected bool string separated by
            // a single char(33), ie: device_address!device_connected
            // Bool is "0" or "1"
            // e.g. OnJavaUpdateDeviceConnected(device_address!1)

            try
            {
                // Anything after the '!' other than exactly "1" reads as not connected.
                string[] argsArray = argsStr.Split('!');
                if (argsArray.Length == 2)
                {
                    // device_address
                    string device_address = argsArray[0];

                    // device_connected
                    bool bDeviceConnected = String.Equals(argsArray[1], "1");

                    // Reports the address before the connected state.
                    OnDeviceAddress(device_address, device_address);
                    OnUpdateDeviceConnected(device_address, bDeviceConnected);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void OnJavaUpdateDeviceConnecting(string argsStr)
        {
            // Argument is concatenated string, separated by char(33), with device connecting bool string separated by
            // a single char(33), ie: device_address!device_connecting
            // Bool is "0" or "1"
            // e.g. OnJavaUpdateDeviceConnecting(device_address!1)

            try
            {
                // Uses the same shape and "1"-only rule as the connected handler, and also reports
                // the address first.
                string[] argsArray = argsStr.Split('!');
                if (argsArray.Length == 2)
                {
                    // device_address
                    string device_address = argsArray[0];

                    // device_connecting
                    bool bDeviceConnecting = String.Equals(argsArray[1], "1");

                    OnDeviceAddress(device_address, device_address);
                    OnUpdateDeviceConnecting(device_address, bDeviceConnecting);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void OnJavaUpdateDeviceFull(string argsStr)
        {
            // Argument is concatenated string, separated by char(33), ie:
            // device_address!device_type_int!device_battery!device_distance!device_connected!device_connecting
            // Connected and connecting bool is "0" or "1"
            // e.g. OnJavaUpdateDeviceFull(device_address!0!100!0.0!1!0)

            try
            {
                // Exactly six fields are required. Any field that fails to parse drops the whole
                // update, so nothing partial reaches the base class.
                string[] argsArray = argsStr.Split('!');
                if (argsArray.Length == 6)
                {
                    // device_address
                    string device_address = argsArray[0];

                    // device_type
                    int iDeviceType;
                    // Example: "addr!0!100!0.0!1!0" becomes type 0, battery 100, distance 0,
                    // connected true and connecting false.
                    if (Int32.TryParse(argsArray[1], out iDeviceType))
                    {
                        BLEDeviceType deviceType = (BLEDeviceType)iDeviceType;

                        // device_battery
                        int iDeviceBattery;
                        if (Int32.TryParse(argsArray[2], out iDeviceBattery))
                        {
                            // device_distance
                            float fDeviceDistance;
                            // Uses the same invariant-then-current-culture fallback as the
                            // distance handler.
                            if (Single.TryParse(argsArray[3], NumberStyles.Float, CultureInfo.InvariantCulture, out fDeviceDistance) ||
                                Single.TryParse(argsArray[3], NumberStyles.Float, CultureInfo.CurrentCulture, out fDeviceDistance))
                            {
                                // device_connected
                                bool bDeviceConnected = String.Equals(argsArray[4], "1");

                                // device_connecting
                                bool bDeviceConnecting = String.Equals(argsArray[5], "1");

                                // Here the full update goes out before the address, the reverse of
                                // the single-field handlers. OnDirectUpdateDeviceFull keeps the
                                // same order.
                                OnUpdateDeviceFull(device_address, deviceType, iDeviceBattery, fDeviceDistance,
                                    bDeviceConnected, bDeviceConnecting);
                                OnDeviceAddress(device_address, device_address);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void OnJavaRemoveDevice(string address)
        {
            // Argument is device_address
            // e.g. OnJavaRemoveDevice(device_address)

            try
            {
                // The string is passed through unparsed, so it may contain '!' or be empty.
                OnDeviceRemoved(address);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void OnJavaDeviceData(string argsStr)
        {
            // Argument is concatenated string, separated by char(33), ie:
            // device_address!data_type_int!sequence!data_b64
            // e.g. OnJavaDeviceData(device_address!2!56!AAAAQQAAAEIAAACAPgAAgEAAAKBAAACwQAAAwEAAAMhAAADQQAAA2E...)

            try
            {
                // The Base64 alphabet never contains '!', so a well-formed message always splits
                // into exactly four parts.
                string[] argsArray = argsStr.Split('!');
                if (argsArray.Length == 4)
                {
                    // device_address
                    string device_address = argsArray[0];

                    // data_type
                    int iDataType;
                    if (Int32.TryParse(argsArray[1], out iDataType))
                    {
                        // sequence
                        int iSequence;
                        // The sequence is parsed as an int here, while the direct path receives it
                        // as a byte.
                        if (Int32.TryParse(argsArray[2], out iSequence))
                        {
                            // data
                            byte[] b64Bytes = System.Convert.FromBase64String(argsArray[3]);

                            // The cast runs only after decoding succeeds and does not check for a
                            // defined DeviceDataType value.
                            DeviceDataType dataType = (DeviceDataType)iDataType;
                            OnDeviceDataReceived(device_address, dataType, iSequence, b64Bytes);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void OnJavaMultiModeStatus(string argsStr)
        {
            // Argument is "0" for multimode disabled or "1" for enabled
            // e.g. OnJavaMultiModeStatus(1)

            try
            {
                // Only exactly "1" means enabled.
                bool multiModeEnabled = String.Equals(argsStr, "1");
                OnMultiModeStatus(multiModeEnabled);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void OnJavaDeviceShutdown(string argsStr)
        {
            // Argument is concatenated string, separated by char(33), with device shutdown int string separated by
            // a single char(33), ie: device_address!shutdown_int
            // e.g. OnJavaDeviceShutdown(device_address!1)

            try
            {
                // "addr!1" yields shutdown value 1. The cast to DeviceShutdownType does not check
                // that the value is defined.
                string[] argsArray = argsStr.Split('!');
                if (argsArray.Length == 2)
                {
                    // device_address
                    string device_address = argsArray[0];

                    // shutdown_int
                    int iDeviceShutdown;
                    if (Int32.TryParse(argsArray[1], out iDeviceShutdown))
                    {
                        DeviceShutdownType deviceShutdown = (DeviceShutdownType)iDeviceShutdown;
                        OnDeviceShutdown(device_address, deviceShutdown);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// The OnDirect methods push events themselves instead of calling the base On handlers that
        /// the string path uses. The address event comes before the type event, as it does in the
        /// string path.
        /// </summary>
        public void OnDirectUpdateDeviceType(string address, BLEDeviceType type)
        {
            PushEvent(new BLEDeviceAddressEvent(address, address));
            PushEvent(new BLEDeviceTypeEvent(address, type));
        }

        /// <summary>
        /// Pushes the battery value without any range check.
        /// </summary>
        public void OnDirectUpdateDeviceBattery(string address, int battery)
        {
            PushEvent(new BLEDeviceBatteryEvent(address, battery));
        }

        /// <summary>
        /// Receives an already-typed float, so no culture parsing is involved.
        /// </summary>
        public void OnDirectUpdateDeviceDistance(string address, float distance)
        {
            PushEvent(new BLEDeviceDistanceEvent(address, distance));
        }

        /// <summary>
        /// Pushes an address event first, then the connected state.
        /// </summary>
        public void OnDirectUpdateDeviceConnected(string address, bool connected)
        {
            PushEvent(new BLEDeviceAddressEvent(address, address));
            PushEvent(new BLEDeviceConnectedEvent(address, connected));
        }

        /// <summary>
        /// Pushes an address event first, then the connecting state.
        /// </summary>
        public void OnDirectUpdateDeviceConnecting(string address, bool connecting)
        {
            PushEvent(new BLEDeviceAddressEvent(address, address));
            PushEvent(new BLEDeviceConnectingEvent(address, connecting));
        }

        /// <summary>
        /// The full event is pushed before the address event, matching OnJavaUpdateDeviceFull.
        /// </summary>
        public void OnDirectUpdateDeviceFull(string address, BLEDeviceType type, int battery, float distance, bool connected, bool connecting)
        {
            PushEvent(new BLEDeviceFullEvent(address, type, battery, distance, connected, connecting));
            PushEvent(new BLEDeviceAddressEvent(address, address));
        }

        /// <summary>
        /// Pushes only a removal event; no address event accompanies it.
        /// </summary>
        public void OnDirectDeviceRemoved(string address)
        {
            PushEvent(new BLEDeviceRemovedEvent(address));
        }

        /// <summary>
        /// Here the sequence is a byte, and the event constructor takes data before sequence,
        /// unlike this method's parameter order.
        /// </summary>
        public void OnDirectDeviceDataReceived(string address, DeviceDataType dataType, byte sequence, byte[] data)
        {
            PushEvent(new BLEDeviceDataEvent(address, dataType, data, sequence));
        }

        /// <summary>
        /// Names the event type with its full namespace.
        /// </summary>
        public void OnDirectMultiModeStatus(bool enabled)
        {
            PushEvent(new RenroFen.BLEMultiModeEvent(enabled));
        }

        /// <summary>
        /// Pushes the shutdown type already converted by the proxy.
        /// </summary>
        public void OnDirectDeviceShutdown(string address, DeviceShutdownType type)
        {
            PushEvent(new BLEDeviceShutdownEvent(address, type));
        }

        /// <summary>
        /// Receives calls made directly from Java through the proxy, and hands each one to a
        /// matching OnDirect method on the owning RenroFenAndroid.
        /// </summary>
        private class AndroidBLEProxy : AndroidJavaProxy
        {
            /// <summary>
            /// Back reference to the owner. It is set once in the constructor, and every proxy
            /// method forwards through it.
            /// </summary>
            private RenroFenAndroid renroFen;

            /// <summary>
            /// The interface name given to the base constructor has to match the Java interface.
            /// AndroidJavaProxy dispatches calls by method name and arguments, so the lower-case
            /// method names below must match that interface.
            /// </summary>
            public AndroidBLEProxy(RenroFenAndroid renroFen) : base("com.galdevel.renrofen.IDirectCallback")
            {
                this.renroFen = renroFen;
            }

            /// <summary>
            /// The Java type arrives as an object. getId turns it into an int, which is cast to
            /// BLEDeviceType without a range check.
            /// </summary>
            void onUpdateDeviceType(string address, AndroidJavaObject type)
            {
                int typeId = type.Call<int>("getId");
                this.renroFen.OnDirectUpdateDeviceType(address, (BLEDeviceType)typeId);
            }

            /// <summary>
            /// Forwards the battery value unchanged.
            /// </summary>
            void onUpdateDeviceBattery(string address, int battery)
            {
                this.renroFen.OnDirectUpdateDeviceBattery(address, battery);
            }

            /// <summary>
            /// Forwards the distance value unchanged.
            /// </summary>
            void onUpdateDeviceDistance(string address, float distance)
            {
                this.renroFen.OnDirectUpdateDeviceDistance(address, distance);
            }

            /// <summary>
            /// Forwards the connected flag unchanged.
            /// </summary>
            void onUpdateDeviceConnected(string address, bool connected)
            {
                this.renroFen.OnDirectUpdateDeviceConnected(address, connected);
            }

            /// <summary>
            /// Forwards the connecting flag unchanged.
            /// </summary>
            void onUpdateDeviceConnecting(string address, bool connecting)
            {
                this.renroFen.OnDirectUpdateDeviceConnecting(address, connecting);
            }

            /// <summary>
            /// Converts the Java type object through getId, as in onUpdateDeviceType, then forwards
            /// the other values unchanged.
            /// </summary>
            void onUpdateDeviceFull(string address, AndroidJavaObject type, int battery, float distance, bool connected, bool connecting)
            {
                int typeId = type.Call<int>("getId");
                this.renroFen.OnDirectUpdateDeviceFull(address, (BLEDeviceType)typeId, battery, distance, connected, connecting);
            }

            /// <summary>
            /// Forwards the address unchanged.
            /// </summary>
            void onRemoveDevice(string address)
            {
                this.renroFen.OnDirectDeviceRemoved(address);
            }

            /// <summary>
            /// The Java parameter order is address, type, data object, sequence. Both Java objects
            /// are unwrapped here before the call.
            /// </summary>
            void onDeviceData(string address, AndroidJavaObject dataType, AndroidJavaObject deviceData, byte sequence)
            {
                int typeId = dataType.Call<int>("getId");
                // Reads the Java object's field named "data" directly as a byte array. No getter
                // method is called.
                byte[] data = deviceData.Get<byte[]>("data");
                this.renroFen.OnDirectDeviceDataReceived(address, (DeviceDataType)typeId, sequence, data);
            }

            /// <summary>
            /// Forwards the flag unchanged.
            /// </summary>
            void onMultiModeStatus(bool enabled)
            {
                this.renroFen.OnDirectMultiModeStatus(enabled);
            }

            /// <summary>
            /// Converts through getId in the same way as the device type.
            /// </summary>
            void onDeviceShutdown(string address, AndroidJavaObject shutdownType)
            {
                int typeId = shutdownType.Call<int>("getId");
                this.renroFen.OnDirectDeviceShutdown(address, (DeviceShutdownType)typeId);
            }
        }
    }
}
