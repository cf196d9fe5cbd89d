// Stand-in for the Google Play OBB downloader plugin's C# class GooglePlayDownloader: where the expansion
// (OBB) files of the installed package live on the device's external storage and which of them are there.
// The device is the simulated one of com.galdevel.calmobb.ObbDevice (the file named by OBB_DEVICE).
using System.IO;
using com.galdevel.calmobb;
using UnityEngine;

public static class GooglePlayDownloader
{
    /// <summary>The installed package's version code, which names its expansion files.</summary>
    public static int OBBVersionCode { get { return ObbDevice.VersionCode; } }

    /// <summary>The package's folder under Android/obb on the external storage; null when none is mounted.</summary>
    public static string GetExpansionFilePath()
    {
        string storage = ObbDevice.Storage;
        return storage == null ? null : storage + "/Android/obb/" + Application.bundleIdentifier;
    }

    public static string GetMainOBBPath(string expansionFilePath) { return OBBPath(expansionFilePath, "main"); }
    public static string GetPatchOBBPath(string expansionFilePath) { return OBBPath(expansionFilePath, "patch"); }

    static string OBBPath(string expansionFilePath, string kind)
    {
        if (expansionFilePath == null) return null;
        string file = OBBFile(expansionFilePath, kind);
        return File.Exists(file) ? file : null;
    }

    /// <summary>Where the expansion file of this kind ("main" or "patch") goes in the folder.</summary>
    internal static string OBBFile(string expansionFilePath, string kind)
    {
        return expansionFilePath + "/" + kind + "." + OBBVersionCode + "." + Application.bundleIdentifier + ".obb";
    }
}
