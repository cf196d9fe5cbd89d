/*
 * Reads and rewrites the guid held in the first line of a script or library text, and compares
 * file paths. GetGuidFromFile looks only at the first line and parses the text between "guid=" and
 * the last ">" as a Guid. Any failure is logged and turned into Guid.Empty. ReplaceGUIDInFile
 * rewrites that header line on disk, turning a module header into a library header. IsPathsEqual
 * treats both slash styles as equal and ignores case.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace CytaZa
{
    internal static class ScriptFileUtility
    {
        internal static Guid GetGuidFromFile(TextAsset textAsset)
        {
            var data = textAsset.text;

            // The TextAsset overload wraps the asset text in a reader, so both overloads share one
            // parser.
            using (var stringReader = new StringReader(data))
            {
                return GetGuidFromFile(stringReader);
            }
        }

        internal static Guid GetGuidFromFile(TextReader reader)
        {
            try
            {
                var firstLine = reader.ReadLine();

                if (firstLine != null)
                {
                    // Example: for "<script guid=" followed by a 36-character guid and ">",
                    // "guid=" is found at 8, so the guid starts at 13 and ends before the ">" at
                    // 49.
                    var indexGuidBegin = firstLine.IndexOf("guid=");

                    if (indexGuidBegin != -1)
                    {
                        indexGuidBegin += 5;

                        // A missing ">" gives -1, which fails the next check and returns
                        // Guid.Empty. A substring that is not a valid guid makes the Guid
                        // constructor throw, and the catch below handles it.
                        var indexGuidEnd = firstLine.LastIndexOf(">");

                        if (indexGuidEnd > indexGuidBegin)
                        {
                            var guid = firstLine.Substring(indexGuidBegin, indexGuidEnd - indexGuidBegin);

                            return new Guid(guid);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return Guid.Empty;
        }
        
        internal static void ReplaceGUIDInFile(string filePath, Guid guid)
        {
            // Nothing here catches read or write errors, so they reach the caller.
            var lines = File.ReadAllLines(filePath, Encoding.UTF8);

            if (lines == null || lines.Length == 0)
            {
                return;
            }

            var firstLine = lines[0];

            // Check if the file started with <script or <library with the appropriate guid.
            if (firstLine.StartsWith("<script"))
            {
                // The whole first line is replaced, so any other text on the header line is
                // dropped.
                lines[0] = string.Format("<script guid={0}>", guid.ToString());
            }
            else if (firstLine.StartsWith("<library"))
            {
                lines[0] = string.Format("<library guid={0}>", guid.ToString());
            }
            else if (firstLine.StartsWith("<module"))
            {
                // Denote that this is a module and not really a library, but replace it anyway.
                lines[0] = string.Format("<library guid={0}>", guid.ToString());

                // Scans from the end so only the last line starting with "</module>" is rewritten
                // to match the new library header.
                for (int replaceIndex = lines.Length - 1; replaceIndex >= 0; replaceIndex--)
                {
                    if (lines[replaceIndex].StartsWith("</module>"))
                    {
                        lines[replaceIndex] = "</library>";
                        break;
                    }
                }
            }
            else
            {
                // Files with any other header are left untouched and are not written.
                return;
            }

            File.WriteAllLines(filePath, lines, Encoding.UTF8);
        }
        
        public static bool IsPathsEqual(string pathA, string pathB)
        {
            // Slash replacement keeps the length, so paths of different lengths are rejected
            // before any strings are allocated.
            if (pathA.Length == pathB.Length)
            {
                pathA = pathA.Replace('\\', '/');
                pathB = pathB.Replace('\\', '/');

                return string.Equals(pathA, pathB, StringComparison.InvariantCultureIgnoreCase);
            }

            return false;
        }
    }
}
