using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zlib;

namespace Toys.Internal
{
	/// <summary>
	/// Offline lookup of NFC product codes, split across compressed resource chunks; all access to
	/// the cache and chunk stream goes through syncObject.
	/// </summary>
	internal static class ToyDatabase
	{
		// Locks
		private static object syncObject = new object();

		// Caches
		private static Dictionary<uint, ToyType> cache = new Dictionary<uint, ToyType>();
		private static Dictionary<uint, ToyType> debugToys = new Dictionary<uint, ToyType>();

		// Binary
		private static string binaryDirPath = "OfflineToyDatabase";
		private static int currentChunkIndex = -1;
		private static MemoryStream currentChunkStream = null;


		public static string Code32ToString(uint code, bool limitSix)
		{
			byte[] bytes = System.BitConverter.GetBytes(code);
			return Base32.GetStringFromBase32(bytes, limitSix);
		}


		/// <summary>
		/// Only the first four decoded bytes are used; fewer than four are zero-padded.
		/// </summary>
		public static uint StringToCode32(string encodedCode)
		{
			byte[] bytes = Base32.GetBytesFromBase32(encodedCode);
			int byteSize = Mathf.Min(4, bytes.Length);
			byte[] fourBytes = new byte[4];

			for(int i = 0; i < byteSize; i++)
			{
				fourBytes[i] = bytes[i];
			}

			return BitConverter.ToUInt32(fourBytes, 0);
		}


		/// <summary>
		/// Determines the ToyType based on the a full Ralvonex-Style code string.
		/// </summary>
		/// <returns>The ToyType from toy code.</returns>
		/// <param name="code">Code.</param>
		public static ToyType GetToy(string code)
		{
			uint codeToSearch = StringToCode32(code);
			return GetToy(codeToSearch, true);
		}


		/// <summary>
		/// Returns the ToyType result of a full 32-bit code.
		/// </summary>
		/// <returns>The ToyType of the code, or <c>ToyType.UNDEFINED</c> if it was not found.</returns>
		/// <param name="code">Full 32-bit code.</param>
		/// <param name="legacy">Legacy cares about the lop off the 1GB portion of the field.</param>
		public static ToyType GetToy(uint code, bool legacy = false, bool ignoreCache = false)
		{
			lock(syncObject)
			{
				// Check cache first
				if(cache.ContainsKey(code) && !ignoreCache)
				{
					return cache[code];
				}
				else
				{
					// If we assume the cache would caught the legacy
					// code then we know this is a newer toy.
					legacy = true;
					// The top two bits are always stripped here, whatever legacy was passed, so
					// the cache key is the masked code, e.g. 0xC0000005 is stored under
					// 0x00000005.
					code = code & 0x3FFFFFFF;

					// Cache was not hit, we need to query the database
					ToyType toySearched = ToyType.UNDEFINED;

					SearchToy(code, legacy, out toySearched);

					// Assign onto cache
					cache[code] = toySearched;

					return toySearched;
				}
			}
		}


		// This is only used for offline raw file search casting from the Ralvonex-Style
		private static bool SearchToy(string toyCode, out ToyType toyType)
		{
			uint toyCodeInt = StringToCode32(toyCode);
			return SearchToy(toyCodeInt, true, out toyType);
		}


		/// <summary>
		/// Searches a code from the offline database.
		/// </summary>
		/// <returns><c>true</c>, if toy was searched, <c>false</c> otherwise.</returns>
		/// <param name="toyCode">Integer 32bit code.</param>
		/// <param name="toyType">Toy type in out value.</param>
		/// <param name="legacy">The legacy setting for older products where the most significant bit is set.</param>
		private static bool SearchToy(uint toyCode, bool legacy, out ToyType toyType)
		{
			// Check the debugtoys first
			if(debugToys.TryGetValue(toyCode, out toyType))
			{
				return true;
			}

			// Start search
			toyType = ToyType.UNDEFINED;

			// Figure out which database chunk to load
			byte binaryChunk = (byte)((toyCode >> 20) & 0x00FF);

			LoadBinaryChunk(binaryChunk);


			// Variables used in search
			bool toyFound = false;

			if(currentChunkStream != null)
			{
				// The first four bytes are a header skipped before the deflate data; the stream is
				// left open so the chunk can be searched again.
				byte[] magicBytes = new byte[4];
				currentChunkStream.Seek(0, SeekOrigin.Begin);
				currentChunkStream.Read(magicBytes, 0, 4);

				using(var ds = new DeflateStream(currentChunkStream, CompressionMode.Decompress, CompressionLevel.BestCompression, true))
				{
					using(var binaryReader = new BinaryReader(ds))
					{
						// Layout: int32 type count, then per type a byte type, a byte count and
						// that many uint32 codes, so a type holds at most 255 codes.
						int toyTypesCount = binaryReader.ReadInt32();

						// Read type
						for(int j = 0; j < toyTypesCount; j++)
						{
							ToyType type = (ToyType)binaryReader.ReadByte();
							int toyCountOfType = binaryReader.ReadByte();

							// Read each toy of type
							for(int k = 0; k < toyCountOfType; k++)
							{
								uint readToyID = binaryReader.ReadUInt32();
								if(legacy)
								{
									// Stored codes are masked the same way as the search code so
									// they compare equal.
									readToyID = readToyID & 0x3FFFFFFF;
								}

								// Pass to testing
								if(readToyID == toyCode)
								{
									toyFound = true;
									toyType = type;
									break;
								}
							}

							// Break out of type search
							if(toyFound)
							{
								break;
							}
						}
					}
				}
			}

			// Finish search
			return toyFound;
		}

		private static void LoadBinaryChunk(byte chunkIndex)
		{
			// Only one chunk is kept in memory; a scan in another chunk reloads from Resources.
			if(currentChunkIndex != chunkIndex)
			{
				// Close current chunk
				if(currentChunkStream != null)
				{
					currentChunkStream.Close();
					currentChunkStream.Dispose();
					currentChunkStream = null;
				}

				// Load new chunk
				currentChunkIndex = chunkIndex;
				var resourceFilename = string.Format("toys_{0}", currentChunkIndex);
				TextAsset toyDatabase = Resources.Load(binaryDirPath + "/" + resourceFilename) as TextAsset;

				// Convert to memory stream so we can use BinaryReader
				if(toyDatabase != null)
				{
					currentChunkStream = new MemoryStream(toyDatabase.bytes);
					// The bytes are already copied into the stream, so the asset can be unloaded
					// at once.
					Resources.UnloadAsset(toyDatabase);
				}
				else
				{
					Debug.LogWarning("Unable to find offline binary toy database chunk index " + chunkIndex);
				}
			}
		}

		public static bool RegisterDebugToy(ToyType toyType, string toyCode)
		{
			uint toyCodeInt = StringToCode32(toyCode);
			return RegisterDebugToy(toyType, toyCodeInt);
		}

		/// <summary>
		/// Debug toys are checked before the database; an existing code is never overwritten and
		/// returns false.
		/// </summary>
		public static bool RegisterDebugToy(ToyType toyType, uint toyCode)
		{
			if(!debugToys.ContainsKey(toyCode))
			{
				debugToys.Add(toyCode, toyType);
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
