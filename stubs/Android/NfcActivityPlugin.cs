// Stand-in for the Java plugin com.galdevel.garmetix.NfcActivityPlugin (the Java side of 016_Nfc). The
// device's NFC is simulated from the text file named by the ANDROID_NFC environment variable: the device
// has NFC when the file exists, and each line is one tag tapped on it, its record as hex bytes with the
// version byte first (blank lines and lines starting with '#' are skipped). While attached to the activity
// the plugin keeps the tags' records in order and hands them out one by one; a line added to the file
// is a new tap.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.unity3d.player;

namespace com.galdevel.garmetix
{
    public class NfcActivityPlugin
    {
        UnityPlayerActivity activity;
        int popped;

        static string TapsFile { get { return Environment.GetEnvironmentVariable("ANDROID_NFC"); } }

        public void attachPlugin(UnityPlayerActivity activity)
        {
            this.activity = activity;
            popped = 0;
        }

        public void detachPlugin()
        {
            activity = null;
        }

        public bool isNfcSupported()
        {
            return !string.IsNullOrEmpty(TapsFile) && File.Exists(TapsFile);
        }

        /// <summary>The next tag's record, or null when no tag was read since the last call.</summary>
        public byte[] popRecord()
        {
            if (activity == null || !isNfcSupported())
                return null;
            List<string> taps = File.ReadAllLines(TapsFile).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).ToList();
            if (popped >= taps.Count)
                return null;
            return Convert.FromHexString(taps[popped++].Replace(" ", ""));
        }
    }
}
