/*
 * Keeps a local SQLite cache of toy codes in step with a server and looks codes up in it.
 * CheckForUpdates starts an index request, and UpdateStatus must then be called repeatedly to
 * finish it. UpdateStatus compares the index's MD5 with the cached file's hash, starts a download
 * when they differ, and writes the downloaded bytes to the cache. Writing clears the loaded flag,
 * so the next SearchToy reloads the file into per-type sorted code arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

using Ionic.Zlib;
using SQLite;

using UnityEngine;
using Utils;

namespace Toys
{
	public static class OnlineToyDatabase
	{
		private const string IndexDefaultUrl = "https://toydata.example/toy/index.json";
		private const int RequestTimeout = 5;

		public static string IndexUrl { get { return indexUrl; } set { indexUrl = value; } }
		public static bool IsCheckingForUpdates { get { return isCheckingForUpdates; } }
		public static bool IsDownloading { get { return isDownloading; } }
		public static bool SuccessfulDownload { get { return successfulDownload; } }
		public static string DownloadError { get { return downloadError; } }

		private static string indexUrl = IndexDefaultUrl;
		private static readonly string cachePath;
		
		private static bool isCheckingForUpdates = false;
		private static bool isDownloading = false;
		private static bool successfulDownload = false;
		private static string downloadError = null;

		private static bool hasLoadedDatabase = false;
		private static CodeCollection[] collections = null;

		private static WWW updateCheckWww = null;
		private static WWW downloadWww = null;

		private static object syncObj = new object();

		static OnlineToyDatabase()
		{
			// persistentDataPath is resolved once here, so every read and write targets the same
			// file.
			cachePath = Path.Combine(Application.persistentDataPath, "toy_codes_online.db");
		}

		public static bool CheckForUpdates()
		{
			// Returns false without touching any status flags when offline, so an earlier error or
			// success stays visible.
			if (Application.internetReachability == NetworkReachability.NotReachable)
				return false;

			isCheckingForUpdates = true;
			successfulDownload = false;
			downloadError = null;

			updateCheckWww = new WWW(indexUrl);
			
			return true;
		}

		public static void UpdateStatus()
		{
			// A request that fails only records its message; in either case it is disposed and its
			// flag cleared, so a later check can start.
			if (updateCheckWww != null && updateCheckWww.isDone)
			{
				if (!string.IsNullOrEmpty(updateCheckWww.error))
				{
					downloadError = updateCheckWww.error;
				}
				else
				{
					// -1 also comes back when no STATUS header is present or it cannot be parsed,
					// and those cases proceed as success.
					int responseCode = GetResponseCode(updateCheckWww);

					// Web response 200 means OK.
					// For development purposes, the cache cannot be checked in the editor and the status is always -1.
					if (responseCode == 200 || responseCode == -1)
					{
						ProcessIndex(updateCheckWww.text);
					}
					else
					{
						downloadError = string.Format("Error downloading index from server: status {0}", responseCode);
					}
				}

				updateCheckWww.Dispose();
				updateCheckWww = null;

				isCheckingForUpdates = false;
			}

			if (downloadWww != null && downloadWww.isDone)
			{
				if (!string.IsNullOrEmpty(downloadWww.error))
				{
					downloadError = downloadWww.error;
				}
				else
				{
					int responseCode = GetResponseCode(downloadWww);

					if (responseCode == 200 || responseCode == -1)
					{
						CreateCacheFile(downloadWww.bytes);
					}
					else
					{
						downloadError = string.Format("Error downloading database from server: status {0}", responseCode);
					}
				}

				downloadWww.Dispose();
				downloadWww = null;

				isDownloading = false;
			}
		}

		/// <summary>
		/// Loads the cache on first use or after a new download; a code absent from every
		/// collection yields false and ToyType.UNDEFINED.
		/// </summary>
		public static bool SearchToy(uint toyCode, bool legacy, out ToyType toyType)
		{
			lock (syncObj)
			{
				if (!hasLoadedDatabase)
				{
					LoadDatabase();
				}
			}

			bool toyFound = false;
			toyType = ToyType.UNDEFINED;

			if (collections != null)
			{
				// Collections follow the ascending toy_type order of the load query, so a code
				// present under two types reports the lower one.
				for (int i = 0; i < collections.Length; ++i)
				{
					if (collections[i].ContainsCode(toyCode, legacy))
					{
						toyFound = true;
						toyType = collections[i].ToyType;
						break;
					}
				}
			}

			return toyFound;
		}

		private static void ProcessIndex(string indexJson)
		{
			if (string.IsNullOrEmpty(indexJson))
				return;

			Index index;

			if (Json.TryDeserialize(indexJson, out index) &&
				!string.IsNullOrEmpty(index.md5) &&
				!string.IsNullOrEmpty(index.url))
			{
				string cacheHash = GetCacheHash();
				string hash = index.md5;

				// A missing or unreadable cache hashes to null, which never equals the non-empty
				// server hash, so it always triggers a download.
				if (!string.Equals(cacheHash, hash, StringComparison.CurrentCultureIgnoreCase))
				{
					Debug.Log(string.Format("The online toy database has been modified and will be downloaded.\nOur hash: {0}\nServer hash: {1}", cacheHash, hash));
					isDownloading = true;
					downloadWww = new WWW(index.url);
				}
				else
				{
					Debug.Log("The online toy database is up to date.");
				}
			}
		}

		/// <summary>
		/// Returns the hex MD5 of the whole cache file, or null if the file is missing or reading
		/// fails.
		/// </summary>
		private static string GetCacheHash()
		{
			if (!File.Exists(cachePath))
				return null;

			try
			{
				var md5 = MD5.Create();

				using (var cacheStream = File.OpenRead(cachePath))
				{
					byte[] hashBytes = md5.ComputeHash(cacheStream);
					return HexUtils.BytesToHex(hashBytes);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		private static void CreateCacheFile(byte[] fileContents)
		{
			try
			{
				string dirName = Path.GetDirectoryName(cachePath);

				if (!Directory.Exists(dirName))
				{
					Directory.CreateDirectory(dirName);
				}

				File.WriteAllBytes(cachePath, fileContents);
				// Set only after the write succeeds; an exception leaves the flag false and the
				// previously loaded collections in use.
				successfulDownload = true;

				// Force re-loading the database.
				hasLoadedDatabase = false;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		private static void LoadDatabase()
		{
			// Set before loading so a missing or corrupt file is not retried on every search; only
			// CreateCacheFile clears it again.
			hasLoadedDatabase = true;

			try
			{
				// If the file is absent, collections keeps its previous value, which is null until
				// a first successful load.
				if (File.Exists(cachePath))
				{
					using (SQLiteDatabase db = new SQLiteDatabase(cachePath, false))
					{
						int[] typesArray = db.QueryMultiple<int>("SELECT DISTINCT `toy_type` FROM `toy` ORDER BY `toy_type`;");

						collections = new CodeCollection[typesArray.Length];

						for (int i = 0; i < typesArray.Length; ++i)
						{
							ToyType type = (ToyType) typesArray[i];

							uint[] codesArray = ConvertToyCodes(db.QueryMultiple<string>(string.Format("SELECT `code` FROM `toy` WHERE `toy_type` = {0};", (int) type)));
							// Sorting is required by the binary search in ContainsCode.
							Array.Sort(codesArray);
							collections[i] = new CodeCollection(type, codesArray);
						}
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		private static uint[] ConvertToyCodes(string[] toyCodes)
		{
			uint[] codesArray = new uint[toyCodes.Length];

			for (int i = 0; i < toyCodes.Length; ++i)
			{
				// Each string is Base32-decoded and its first four bytes are read by BitConverter
				// as a uint.
				codesArray[i] = ToyDatabase.StringToCode32(toyCodes[i]);
			}

			return codesArray;
		}

		private static int GetResponseCode(WWW request)
		{
			Dictionary<string, string> headers = request.responseHeaders;

			if (headers == null)
				return -1;

			string responseHeader;

			if (headers.TryGetValue("STATUS", out responseHeader))
			{
				// A header such as "HTTP/1.1 404 Not Found" splits into three parts, giving 404;
				// "HTTP/1.1 200" has only two parts and returns -1.
				string[] statusCodeArray = responseHeader.Split(new char[] { ' ' }, 3);
				int code;

				if (statusCodeArray.Length == 3 && Int32.TryParse(statusCodeArray[1] /* Status code */, out code))
					return code;
				else
					return -1;
			}
			else
			{
				return -1;
			}
		}

		[Serializable]
		private struct Index
		{
			public string md5, url;

			private Index(string md5, string url)
			{
				this.md5 = md5;
				this.url = url;
			}
		}

		private class CodeCollection
		{
			private readonly ToyType toyType;
			private readonly uint[] codes;

			public ToyType ToyType { get { return toyType; } }

			public CodeCollection(ToyType toyType, uint[] codes)
			{
				this.toyType = toyType;
				this.codes = codes;
			}

			/// <summary>
			/// In legacy mode every stored code is masked with the complement of LegacyCodeBitmask
			/// and compared one by one with the argument as given; otherwise an exact binary search
			/// runs over the sorted array.
			/// </summary>
			public bool ContainsCode(uint code, bool legacy)
			{
				if (codes == null)
					return false;

				bool findUsingLinearSearch;

				if (legacy)
				{
					findUsingLinearSearch = false;

					for (int i = 0; i < codes.Length; ++i)
					{
						if ((codes[i] & ~RalvonexToy.LegacyCodeBitmask) == code)
						{
							findUsingLinearSearch = true;
							break;
						}
					}
				}
				else
				{
					// Binary search requires codes sorted ascending; LoadDatabase sorts them after
					// converting them, as the load query has no ORDER BY on code.
					findUsingLinearSearch = Array.BinarySearch(codes, code) >= 0;
				}

				return findUsingLinearSearch;
			}
		}
	}
}
