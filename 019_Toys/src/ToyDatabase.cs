using System;
using System.Collections.Generic;
using System.IO;

using Ionic.Zlib;

using UnityEngine;
using Toys.Internal;


namespace Toys
{
	/// <summary>
	/// Database for retrieving toy types based on their code.
	/// </summary>
	public static class ToyDatabase
	{
		private static object syncObject = new object();

		private static Dictionary<uint, ToyType> cache = new Dictionary<uint, ToyType>();
		private static Dictionary<uint, ToyType> debugToys = new Dictionary<uint, ToyType>();
		private static string binaryDirPath = "OfflineToyDatabase";

		private static int currentChunkIndex = -1;
		private static MemoryStream currentChunkStream = null;

		/// <summary>
		/// Converts a 32-bit toy code into the string representation.
		/// </summary>
		/// <param name="code">The 32-bit code to convert.</param>
		public static string Code32ToString(uint code, bool limitSix)
		{
			return Base32.GetStringFromBase32(BitConverter.GetBytes(code), limitSix);
		}
		
		/// <summary>
		/// Converts a toy string into a 32-bit toy code.
		/// </summary>
		/// <param name="encodedCode">The string code to convert.</param>
		public static uint StringToCode32(string encodedCode)
		{
			byte[] code = Base32.GetBytesFromBase32(encodedCode);

			// Takes at most the first 4 decoded bytes; fewer bytes are zero-padded.
			int getLength = Mathf.Min(4, code.Length);
			byte[] code32 = new byte[4];

			for (int i = 0; i < getLength; ++i) code32[i] = code[i];

			return BitConverter.ToUInt32(code32, 0);
		}

		/// <summary>
		/// Returns the toy type corresponding to the specified string code.
		/// </summary>
		/// <param name="code">The 6-character string code to convert and find.</param>
		public static ToyType GetToy(string code)
		{
			return GetToy(StringToCode32(code), true, false);
		}

		/// <summary>
		/// Returns the toy type corresponding to the specified code.
		/// </summary>
		/// <param name="code">The 32-bit code to get the toy type from.</param>
		public static ToyType GetToy(uint code, bool legacy = false, bool ignoreCache = false)
		{
			lock (syncObject)
			{
				// The cache is checked with the code before masking, so an unmasked code only hits
				// entries that were stored under that same value.
				if (cache.ContainsKey(code) && !ignoreCache)
				{
					return cache[code];
				}

				// always use legacy search
				legacy = true;
				code &= ~RalvonexToy.LegacyCodeBitmask;

				ToyType toyType = ToyType.UNDEFINED;
				SearchToy(code, legacy, out toyType);

				cache[code] = toyType;

				return toyType;
			}
		}

		private static bool SearchToy(string toyCode, out ToyType toyType)
		{
			return SearchToy(StringToCode32(toyCode), true, out toyType);
		}

		/// <summary>
		/// Lookup order is registered test toys, then the downloaded database, then the shipped
		/// chunk tables.
		/// </summary>
		private static bool SearchToy(uint toyCode, bool legacy, out ToyType toyType)
		{
			if (debugToys.TryGetValue(toyCode, out toyType))
				return true;

			if (OnlineToyDatabase.SearchToy(toyCode, legacy, out toyType))
				return true;

			toyType = ToyType.UNDEFINED;

			// Find current chunk.
			LoadBinaryChunk((byte)((toyCode >> 20) & 0xFF));

			bool toyFound = false;

			if (currentChunkStream != null)
			{
				// Skip 4 bytes
				byte[] skippedBytes = new byte[4];
				// Each chunk is a 4-byte header followed by deflate data holding: an int32 block
				// count, then for each block a type byte, a count byte and that many uint32 codes.
				currentChunkStream.Seek(0, SeekOrigin.Begin);
				currentChunkStream.Read(skippedBytes, 0, 4);

				// Leaves the chunk stream open so the same chunk can be searched again without
				// reloading.
				using (DeflateStream deflateStream = new DeflateStream(currentChunkStream, CompressionMode.Decompress, CompressionLevel.BestCompression, true))
				{
					using (var reader = new BinaryReader(deflateStream))
					{
						var blockCount = reader.ReadInt32();

						for (int i = 0; i < blockCount; ++i)
						{
							ToyType blockType = (ToyType)reader.ReadByte();

							var codesCount = reader.ReadByte();

							for (int c = 0; c < codesCount; ++c)
							{
								uint code = reader.ReadUInt32();

								if (legacy)
									code &= ~RalvonexToy.LegacyCodeBitmask;

								if (code == toyCode)
								{
									toyFound = true;
									toyType = blockType;
									break;
								}
							}

							if (toyFound)
								break;
						}
					}
				}
			}

			return toyFound;
		}

		/// <summary>
		/// Only one chunk is held in memory; switching chunks drops the previous one. A missing
		/// asset is remembered as the current index too, so the warning appears only once until
		/// another chunk is asked for.
		/// </summary>
		private static void LoadBinaryChunk(byte chunkIndex)
		{
			if (currentChunkIndex != chunkIndex)
			{
				if (currentChunkStream != null)
				{
					currentChunkStream.Close();
					currentChunkStream.Dispose();
					currentChunkStream = null;
				}

				currentChunkIndex = chunkIndex;

				string chunkName = string.Format("toys_{0}", currentChunkIndex);
				TextAsset toysAsset = Resources.Load(binaryDirPath + "/" + chunkName) as TextAsset;

				if (toysAsset != null)
				{
					currentChunkStream = new MemoryStream(toysAsset.bytes);
					Resources.UnloadAsset(toysAsset);
				}
				else
				{
					Debug.LogWarning("Unable to find offline binary toy database chunk index " + chunkIndex);
				}
			}
		}
		
		internal static bool RegisterDebugToy(ToyType toyType, string toyCode)
		{
			uint toyCode32 = StringToCode32(toyCode);
			return RegisterDebugToy(toyType, toyCode32);
		}
		
		/// <summary>
		/// The first registration of a code wins; a duplicate returns false and keeps the existing
		/// type.
		/// </summary>
		internal static bool RegisterDebugToy(ToyType toyType, uint toyCode)
		{
			if (!debugToys.ContainsKey(toyCode))
			{
				debugToys.Add(toyCode, toyType);
				return true;
			}

			return false;
		}
	}
}
