/* Stand-in for the native Bluetooth LE libraries of the RenroFen platform layers: `osxble` (OS X), the
 * iOS `__Internal` functions and `WindowsBLE` (the WinBLE* names). It simulates a Bluetooth adapter with
 * the devices listed in the text file named by the BLE_DEVICES environment variable (no file: no
 * adapter). A line of that file is one device:
 *     id type battery distance [data ...] [off]
 * type: reader, pen or golem; data: nfc1:HEX, nfc2:HEX, oid:HEX, oidtext:DIGITS or ga:HEX, sent once the
 * device is connected; "off" makes the device shut down after sending. A line "bluetooth off" starts
 * with the adapter switched off. '#' starts a comment.
 * Built by the build (Game.csproj) with: cc -shared -fPIC -o libnativeble.so nativeble.c */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    void (*onUpdateDeviceType)(int device, int type);
    void (*onUpdateDeviceBattery)(int device, int battery);
    void (*onUpdateDeviceDistance)(int device, float distance);
    void (*onUpdateDeviceConnected)(int device, int connected);
    void (*onUpdateDeviceConnecting)(int device, int connecting);
    void (*onUpdateDeviceAll)(int device, int type, int battery, float distance, int connected, int connecting);
    void (*onRemoveDevice)(int device);
    void (*onDeviceData)(int device, int dataType, int length, const unsigned char *data, int sequence);
    void (*onMultiModeStatus)(int enabled);
} Callbacks;

#define MAX_DEVICES 16
#define MAX_DATA 8

typedef struct { int type, length; unsigned char bytes[64]; } Data;
typedef struct { int id, type, battery, present, off, dataCount; float distance; Data data[MAX_DATA]; } Device;

static Callbacks cb;
static int running, supported, enabled, sequence;
static Device devices[MAX_DEVICES];
static int deviceCount;

static int Lookup(const char *name, const char *const *names, int count)
{
    for (int i = 0; i < count; i++)
        if (strcmp(name, names[i]) == 0) return i + 1;
    return 0;
}

static void ParseData(Data *d, char *item)
{
    static const char *const kinds[] = { "nfc1", "nfc2", "oidtext", "oid", "ga" };
    char *payload = strchr(item, ':');
    if (payload == NULL) return;
    *payload++ = '\0';
    d->type = Lookup(item, kinds, 5);
    if (d->type == 3) {
        d->length = (int)strlen(payload) < 64 ? (int)strlen(payload) : 64;
        memcpy(d->bytes, payload, d->length);
        return;
    }
    for (d->length = 0; d->length < 64 && payload[0] && payload[1]; payload += 2) {
        char hex[3] = { payload[0], payload[1], 0 };
        d->bytes[d->length++] = (unsigned char)strtol(hex, NULL, 16);
    }
}

static void LoadDevices(void)
{
    static const char *const types[] = { "reader", "pen", "golem" };
    const char *path = getenv("BLE_DEVICES");
    FILE *f = path ? fopen(path, "r") : NULL;
    char line[1024];
    deviceCount = 0;
    supported = f != NULL;
    enabled = supported;
    while (f && fgets(line, sizeof line, f)) {
        char *hash = strchr(line, '#');
        if (hash) *hash = '\0';
        char *tok[4 + MAX_DATA + 1];
        int n = 0;
        for (char *t = strtok(line, " \t\r\n"); t && n < 4 + MAX_DATA + 1; t = strtok(NULL, " \t\r\n")) tok[n++] = t;
        if (n == 2 && strcmp(tok[0], "bluetooth") == 0) { enabled = strcmp(tok[1], "off") != 0; continue; }
        if (n < 4 || deviceCount == MAX_DEVICES) continue;
        Device *d = &devices[deviceCount++];
        memset(d, 0, sizeof *d);
        d->id = atoi(tok[0]);
        d->type = Lookup(tok[1], types, 3);
        d->battery = atoi(tok[2]);
        d->distance = (float)atof(tok[3]);
        d->present = 1;
        for (int i = 4; i < n; i++) {
            if (strcmp(tok[i], "off") == 0) d->off = 1;
            else if (d->dataCount < MAX_DATA) ParseData(&d->data[d->dataCount++], tok[i]);
        }
    }
    if (f) fclose(f);
}

/* Reports every device in range, as a scan does once the adapter is on. */
static void Discover(void)
{
    for (int i = 0; running && enabled && i < deviceCount; i++) {
        Device *d = &devices[i];
        if (!d->present) continue;
        cb.onUpdateDeviceType(d->id, d->type);
        cb.onUpdateDeviceBattery(d->id, d->battery);
        cb.onUpdateDeviceDistance(d->id, d->distance);
    }
}

static Device *Find(int id)
{
    for (int i = 0; i < deviceCount; i++)
        if (devices[i].id == id && devices[i].present) return &devices[i];
    return NULL;
}

void StartService(const Callbacks *configuration)
{
    cb = *configuration;
    running = 1;
    sequence = 0;
    LoadDevices();
    Discover();
}

/* The simulated radio keeps no scan running, so there is nothing to pause or resume. */
void PauseService(void) { }
void ResumeService(void) { }

void StopService(void) { running = 0; }

int IsBluetoothSupported(void) { return supported; }
int IsBluetoothEnabled(void) { return enabled; }

int EnableBluetooth(int enable)
{
    if (!supported) return 0;
    int was = enabled;
    enabled = enable;
    if (enabled && !was) Discover();
    return enabled;
}

/* Connects: connecting, connected, connecting done; then the device sends its data (and shuts down). */
int Connect(int id)
{
    Device *d = Find(id);
    if (!running || !enabled || d == NULL) return 0;
    cb.onUpdateDeviceConnecting(id, 1);
    cb.onUpdateDeviceConnected(id, 1);
    cb.onUpdateDeviceConnecting(id, 0);
    for (int i = 0; i < d->dataCount; i++)
        cb.onDeviceData(id, d->data[i].type, d->data[i].length, d->data[i].bytes, ++sequence);
    if (d->off) {
        d->present = 0;
        cb.onRemoveDevice(id);
    }
    return 1;
}

void ConnectDevice(int id) { Connect(id); }

void DisconnectDevice(int id)
{
    if (running && Find(id)) cb.onUpdateDeviceConnected(id, 0);
}

void SetMultiMode(int multiMode)
{
    if (running) cb.onMultiModeStatus(multiMode);
}

/* The same functions under the names the Windows library exports. */
int WinBLEStartService(const Callbacks *configuration) { StartService(configuration); return 1; }
void WinBLEPauseService(void) { PauseService(); }
void WinBLEResumeService(void) { ResumeService(); }
void WinBLEStopService(void) { StopService(); }
int WinBLEIsSupported(void) { return IsBluetoothSupported(); }
int WinBLEIsEnabled(void) { return IsBluetoothEnabled(); }
int WinBLEEnable(int enable) { return EnableBluetooth(enable); }
int WinBLEConnectDevice(int id) { return Connect(id); }
void WinBLEDisconnectDevice(int id) { DisconnectDevice(id); }
void WinBLESetMultiMode(int multiMode) { SetMultiMode(multiMode); }
