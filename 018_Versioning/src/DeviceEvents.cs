/*
 * Shows an animated status icon for a Bluetooth device type when the first device of that type
 * connects or the last one disconnects. It listens to the BLE connect, disconnect and remove
 * events while enabled, and keeps lists of connected pens and readers to detect those transitions.
 * Icons are spawned from the prefab into a slot list whose index sets each icon's x position. A
 * type's new icon replaces its old one, and freed slots are reused by later icons.
 */
using UnityEngine;
using UnityEngine.UI;
using RenroFen;
using System.Collections.Generic;

public class DeviceEvents : MonoBehaviour
{
    [System.Serializable]
    public class DeviceSprites
    {
        public BLEDeviceType deviceType;
        public Sprite connectedSprite;
        public Sprite disconnectedSprite;
    }

    public DeviceSprites[] deviceSprites;

    public GameObject statusIconPrefab;
    public float iconSpacing = 120.0f;
    public float iconSpawnYOffset = 120.0f;

    /// <summary>
    /// Index i places an icon at x = iconSpacing * i; null entries are free slots that
    /// GetEmptySlotIndex hands out before it grows the list.
    /// </summary>
    List<DeviceStatusIcon> iconSpots = new List<DeviceStatusIcon>();

    // If a different device of a type connects, there's no need to display their "connected" icon
    List<BLEDevice> connectedPens = new List<BLEDevice>();
    List<BLEDevice> connectedReaders = new List<BLEDevice>();

    void OnEnable()
    {
        BLE.DeviceConnected += BLE_DeviceConnected;
        BLE.DeviceDisconnected += BLE_DeviceDisconnected;
        // Removal is handled exactly like a disconnect.
        BLE.DeviceRemoved += BLE_DeviceDisconnected;
    }

    void OnDisable()
    {
        BLE.DeviceConnected -= BLE_DeviceConnected;
        BLE.DeviceDisconnected -= BLE_DeviceDisconnected;
        BLE.DeviceRemoved -= BLE_DeviceDisconnected;
    }

    void DisplayStatusSprite(BLEDeviceType type, Sprite sprite)
    {
        // Any icon already shown for this type is removed and its slot freed first, so the new
        // icon can take that slot.
        for (int i = 0; i < iconSpots.Count; i++)
        {
            if (iconSpots[i] != null && iconSpots[i].DeviceType == type)
            {
                iconSpots[i].Remove();
                iconSpots[i] = null;
            }
        }

        int spawnIndex = GetEmptySlotIndex();

        GameObject newIcon = Instantiate(statusIconPrefab) as GameObject;
        newIcon.transform.parent = transform;
        // The icon starts iconSpawnYOffset below its slot and gets the slot position at y = 0 as
        // its target; e.g. with spacing 120 and slot 2 it spawns at (240, -120) and targets (240,
        // 0).
        newIcon.transform.localPosition = new Vector3(iconSpacing * spawnIndex, -iconSpawnYOffset, 0.0f);
        newIcon.transform.localRotation = Quaternion.identity;
        newIcon.transform.localScale = Vector3.one;

        Vector3 iconTargetPos = new Vector3(iconSpacing * spawnIndex, 0.0f, 0.0f);

        DeviceStatusIcon statusIcon = newIcon.GetComponent<DeviceStatusIcon>();
        if (statusIcon != null)
        {
            statusIcon.Init(this, type, iconTargetPos);
            iconSpots[spawnIndex] = statusIcon;
        }

        Image image = newIcon.GetComponent<Image>();
        if (image != null)
        {
            image.sprite = sprite;
        }
    }

    int GetEmptySlotIndex()
    {
        for (int i = 0; i < iconSpots.Count; i++)
        {
            if (iconSpots[i] == null)
            {
                return i;
            }
        }

        int index = iconSpots.Count;
        iconSpots.Add(null);
        return index;
    }

    void BLE_DeviceConnected(BLEDevice device)
    {
        BLEDeviceType device_type = device.DeviceType;

        // Only pens and readers are counted; any other device type never shows an icon.
        bool isOnlyOfDeviceType = false;
        if (device_type == BLEDeviceType.RalvonexPen)
        {
            isOnlyOfDeviceType = connectedPens.Count == 0;
            connectedPens.Add(device);
        }
        else if (device_type == BLEDeviceType.RalvonexReader)
        {
            isOnlyOfDeviceType = connectedReaders.Count == 0;
            connectedReaders.Add(device);
        }

        if (isOnlyOfDeviceType)
        {
            DeviceSprites sprites = GetDeviceSprites(device.DeviceType);
            if (sprites != null)
            {
                DisplayStatusSprite(device.DeviceType, sprites.connectedSprite);
            }
        }
    }

    void BLE_DeviceDisconnected(BLEDevice device)
    {
        // Emptiness is sampled before removal so an icon shows only when a list goes from
        // non-empty to empty; e.g. one connected pen disconnecting gives wasPenZero false and a
        // count of 0, showing the disconnected sprite, while a disconnect with no pens listed
        // shows nothing.
        bool wasPenZero = connectedPens.Count <= 0;
        bool wasReaderZero = connectedReaders.Count <= 0;

        // A disconnect event may come from a non-connected device
        // and overwrite what is already connected, if the standard
        // else-if ladder is used.
        connectedPens.Remove(device);
        connectedReaders.Remove(device);

        BLEDeviceType device_type = device.DeviceType;

        bool wasOnlyOfDeviceType = false;
        if (device_type == BLEDeviceType.RalvonexPen)
        {
            wasOnlyOfDeviceType = connectedPens.Count == 0 && !wasPenZero;
        }
        else if (device_type == BLEDeviceType.RalvonexReader)
        {
            wasOnlyOfDeviceType = connectedReaders.Count == 0 && !wasReaderZero;
        }

        if (wasOnlyOfDeviceType)
        {
            DeviceSprites sprites = GetDeviceSprites(device.DeviceType);
            if (sprites != null)
            {
                DisplayStatusSprite(device.DeviceType, sprites.disconnectedSprite);
            }
        }
    }

    /// <summary>
    /// Returns the first entry matching the type, or null when none is configured, in which case no
    /// icon is shown.
    /// </summary>
    DeviceSprites GetDeviceSprites(BLEDeviceType type)
    {
        if (deviceSprites != null)
        {
            for (int i = 0; i < deviceSprites.Length; i++)
            {
                if (deviceSprites[i].deviceType == type)
                {
                    return deviceSprites[i];
                }
            }
        }
        return null;
    }

    public void RemoveIcon(DeviceStatusIcon icon)
    {
        for (int i = 0; i < iconSpots.Count; i++)
        {
            if (object.ReferenceEquals(iconSpots[i], icon))
            {
                iconSpots[i] = null;
                break;
            }
        }
    }
}
