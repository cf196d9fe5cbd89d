// Stand-in for the card readers behind PC/SC: the readers attached and the NFC tag on each are read
// from the text file named by the PCSC_READERS environment variable, each time they are asked for, so
// editing the file plugs in or removes a reader or places or lifts a tag. One reader a line:
//
//     ACS ACR122U PICC Interface 00 00 | 04 A1 B2 97 C3 D4 E5 F6 ...
//
// the reader's name, then optionally "|" and the tag's memory as hex bytes from page 0 (4 bytes a
// page; pages 0-2 hold the 7-byte UID). Blank lines and lines starting with '#' are skipped.
// A session answers the APDUs the drivers send: the pseudo-APDU READ BINARY (class FF) of ACS
// readers and the proprietary commands (class FE) of Silicon Craft readers: tag check, RF field
// off/on, REQ-A, anti-collision and read block.
using System;
using System.Collections.Generic;
using System.IO;

namespace PCSC
{
    internal static class SimulatedReaders
    {
        internal const string Variable = "PCSC_READERS";

        /// <summary>The readers now attached, by name, each with its tag's memory or null.</summary>
        internal static Dictionary<string, byte[]> Load()
        {
            Dictionary<string, byte[]> readers = new Dictionary<string, byte[]>();
            string file = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return readers;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                int bar = line.IndexOf('|');
                string name = (bar < 0 ? line : line.Substring(0, bar)).Trim();
                readers[name] = bar < 0 ? null : Hex(line.Substring(bar + 1));
            }
            return readers;
        }

        static byte[] Hex(string text)
        {
            string digits = text.Replace(" ", "").Replace("\t", "");
            return digits.Length == 0 ? null : Convert.FromHexString(digits);
        }

        /// <summary>One connection's RF state: the field, and whether the tag answered REQ-A and was selected.</summary>
        internal class Session
        {
            bool fieldOn, requested, selected;

            internal void Reset() { fieldOn = requested = selected = false; }

            static readonly byte[] Done = { 0x00, 0x90, 0x00 };
            static readonly byte[] Failed = { 0x01, 0x90, 0x00 };
            static readonly byte[] NotSupported = { 0x6D, 0x00 };

            internal byte[] Answer(byte[] tag, byte[] apdu)
            {
                if (apdu.Length < 4) return new byte[] { 0x67, 0x00 };
                if (apdu[0] == 0xFF && apdu[1] == 0xB0)
                {
                    // READ BINARY: Le bytes from page P2.
                    int le = apdu.Length > 4 ? (apdu[4] == 0 ? 256 : apdu[4]) : 256;
                    int start = apdu[3] * 4;
                    if (start + le > tag.Length) return new byte[] { 0x6A, 0x82 };
                    return Concat(Slice(tag, start, le), new byte[] { 0x90, 0x00 });
                }
                if (apdu[0] != 0xFE) return NotSupported;
                switch (apdu[1])
                {
                    case 0x81: return Done;                                     // tag check on/off
                    case 0x11: fieldOn = requested = selected = false; return Done; // RF off
                    case 0x10: fieldOn = true; return Done;                     // RF on
                    case 0x21:                                                  // REQ-A
                        if (!fieldOn) return Failed;
                        requested = true;
                        return new byte[] { 0x00, 0x44, 0x00, 0x90, 0x00 };
                    case 0x3D:                                                  // anti-collision / select
                        if (!requested) return Failed;
                        selected = true;
                        byte[] uid = { tag[0], tag[1], tag[2], tag[4], tag[5], tag[6], tag[7] };
                        return Concat(new byte[] { 0x00, 0x00 }, uid, new byte[] { 0x90, 0x00 });
                    case 0x41:                                                  // tag command
                        if (apdu.Length < 7 || apdu[5] != 0x30) return NotSupported;
                        if (!selected) return Failed;
                        // READ (0x30): four pages from the block, wrapping at the end of memory.
                        byte[] block = new byte[16];
                        for (int i = 0; i < 16; i++) block[i] = tag[(apdu[6] * 4 + i) % tag.Length];
                        return Concat(new byte[] { 0x00 }, block, new byte[] { 0x90, 0x00 });
                }
                return NotSupported;
            }

            static byte[] Slice(byte[] bytes, int start, int length)
            {
                byte[] part = new byte[length];
                Array.Copy(bytes, start, part, 0, length);
                return part;
            }

            static byte[] Concat(params byte[][] parts)
            {
                List<byte> all = new List<byte>();
                foreach (byte[] part in parts) all.AddRange(part);
                return all.ToArray();
            }
        }
    }
}
