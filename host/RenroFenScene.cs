// The RenroFen part of the host's scene: a BLE auto-connector, the device-manager levels (built in code,
// as their scene files hold them), and a console monitor that prints what is broadcast on the BLE and
// NFC channels. The native BLE libraries are mapped to their stand-in, built beside the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using CalmCentral;
using RenroFen;
using RenroFen.Components;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class RenroFenScene
{
    /// <summary>
    /// Every library name the BLE assembly imports maps to the same file; a name not listed returns
    /// IntPtr.Zero and so falls back to the runtime's default lookup.
    /// </summary>
    static readonly Dictionary<string, string> nativeLibraries = new Dictionary<string, string>
    { { "osxble", "libnativeble.so" }, { "WindowsBLE", "libnativeble.so" }, { "__Internal", "libnativeble.so" } };
    static bool mapped;

    /// <summary>Points the native libraries the platform layers import at the stand-in (before anything starts RenroFen).</summary>
    internal static void MapNativeLibraries()
    {
        // SetDllImportResolver throws if the assembly already has a resolver, so a second call has
        // to return here.
        if (mapped) return;
        mapped = true;
        // Only imports from the assembly holding BLE go through this resolver, and the file is
        // loaded from the host's own directory rather than the working directory.
        NativeLibrary.SetDllImportResolver(typeof(BLE).Assembly, (name, assembly, path) =>
            nativeLibraries.TryGetValue(name, out string file) ? NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, file)) : IntPtr.Zero);
    }

    internal static void Build()
    {
        GameObject go = new GameObject("BLEAutoConnector");
        // The component is added while its object is inactive, so its fields are set before it
        // wakes; activating the object afterwards runs it with them in place.
        go.SetActive(false);
        BLEAutoConnector connector = go.AddComponent<BLEAutoConnector>();
        Program.Set(connector, "askToEnableBLE", true);
        Program.Set(connector, "deviceTypes", new[] { BLEDeviceType.RalvonexReader, BLEDeviceType.RalvonexPen, BLEDeviceType.GolemArcanaPen });
        go.SetActive(true);

        // Both level names build the same scene.
        Player.RegisterLevel("RenroFen.DeviceUI", BuildDeviceUI);
        Player.RegisterLevel("RenroFen.DeviceUI.Localized", BuildDeviceUI);

        // The monitor hears only the BLE and NFC channels.
        ComUser monitor = Communicator.RegisterUser("Console", new Monitor());
        Communicator.ListenToChannel(monitor, "BLE");
        Communicator.ListenToChannel(monitor, "NFC");
    }

    /// <summary>The device-manager level: the window with its list, scan button and automatic toggle, and the prefabs.</summary>
    internal static void BuildDeviceUI()
    {
        new GameObject("EventSystem").AddComponent<EventSystem>();
        GameObject root = new GameObject("RenroFen.DeviceUI");
        // The root stays inactive while the hierarchy is wired, so BLEDeviceUI wakes once, at the
        // end, with every reference already set.
        root.SetActive(false);
        GameObject window = Child(root, "DeviceManager");
        Transform list = Child(window, "DeviceList").transform;
        GameObject spinner = Child(window, "ScanningSpinner");
        spinner.SetActive(false);
        GameObject scan = Child(window, "ScanButton");
        Toggle automatic = Child(window, "AutomaticToggle").AddComponent<Toggle>();
        GameObject notifications = Child(root, "Notifications");
        GameObject prefabs = Child(root, "Prefabs");
        // The inactive parent keeps the entry template and the notification from running, while
        // their own active flags stay on, so copies placed under an active parent are active.
        prefabs.SetActive(false);

        GameObject entryObject = Child(prefabs, "DeviceEntry");
        BLEDeviceEntry entry = entryObject.AddComponent<BLEDeviceEntry>();
        Program.Set(entry, "deviceIcon", Child(entryObject, "Icon").AddComponent<Image>());
        Program.Set(entry, "deviceTypeText", Child(entryObject, "Type").AddComponent<Text>());
        Program.Set(entry, "deviceAddressText", Child(entryObject, "Address").AddComponent<Text>());
        Program.Set(entry, "deviceConnectedStatusIcon", Child(entryObject, "Connected").AddComponent<Image>());
        Program.Set(entry, "deviceDisconnectedStatusIcon", Child(entryObject, "Disconnected").AddComponent<Image>());
        Program.Set(entry, "lowBatteryWarning", Child(entryObject, "LowBattery"));
        Program.Set(entry, "pendingConnectSpinner", Child(entryObject, "Spinner"));
        Toggle enabled = Child(entryObject, "AutoConnect").AddComponent<Toggle>();
        // A persistent listener is copied with the entry and retargeted at the copy's own
        // BLEDeviceEntry.
        enabled.onValueChanged.AddPersistentListener(entry, "EnableDeviceToggle");
        Program.Set(entry, "deviceEnabledToggle", enabled);
        Program.Set(entry, "unknownDeviceSprite", new Sprite { name = "unknown" });
        Program.Set(entry, "penDeviceSprite", new Sprite { name = "pen" });
        Program.Set(entry, "readerDeviceSprite", new Sprite { name = "reader" });

        BLEDeviceUI ui = root.AddComponent<BLEDeviceUI>();
        Program.Set(ui, "deviceEntryPrefab", entryObject);
        Program.Set(ui, "lowBatteryNotification", Child(prefabs, "LowBatteryNotification"));
        Program.Set(ui, "deviceManagerRoot", window);
        Program.Set(ui, "notificationRoot", notifications);
        Program.Set(ui, "deviceListObject", list);
        Program.Set(ui, "scanningSpinner", spinner);
        Program.Set(ui, "scanButton", scan);
        Program.Set(ui, "automaticToggle", automatic);
        scan.AddComponent<Button>().onClick.AddPersistentListener(ui, "StartScan");
        automatic.onValueChanged.AddPersistentListener(ui, "SetAutomaticManagement");
        root.SetActive(true);
    }

    /// <summary>
    /// With worldPositionStays false the child keeps an identity local transform under its parent.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>Prints each message on the channels it listens to.</summary>
    sealed class Monitor : IComChannelListener
    {
        /// <summary>
        /// Messages arrive by numeric id or by name; both overloads print the channel, the key and
        /// the arguments joined by commas.
        /// </summary>
        public void OnComMessageReceived(ComChannel channel, ComUser sender, int messageID, object[] args)
        {
            Debug.Log(channel + " " + messageID + ": " + string.Join(", ", args));
        }
        public void OnComMessageReceived(ComChannel channel, ComUser sender, string messageName, object[] args)
        {
            Debug.Log(channel + " " + messageName + ": " + string.Join(", ", args));
        }
    }
}
