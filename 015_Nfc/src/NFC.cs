using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using CalmCentral;           // Broadcast system...
using PCSC;

using Nfc.Internal;

namespace Nfc {
	internal sealed class NfcPlatformImplAttribute : System.Attribute {
		/// <summary>
		/// Associated platforms for the decorated implementation, used by the
		/// NFC system to determine if an implementation is supported or not.
		/// </summary>
		private readonly RuntimePlatform[] platforms;
		public RuntimePlatform[] Platforms {
			get { return platforms; }
		}
		
		/// <summary>
		/// The fixed-arity overloads exist alongside params, so the attribute can be written with
		/// plain positional arguments.
		/// </summary>
		public NfcPlatformImplAttribute (RuntimePlatform platform) : this (new RuntimePlatform[] { platform }) { }
		public NfcPlatformImplAttribute (RuntimePlatform platform1, RuntimePlatform platform2) : this (new RuntimePlatform[] { platform1, platform2 }) { }
		public NfcPlatformImplAttribute (RuntimePlatform platform1, RuntimePlatform platform2, RuntimePlatform platform3) : this (new RuntimePlatform[] { platform1, platform2, platform3 }) { }
		public NfcPlatformImplAttribute (params RuntimePlatform[] platforms) { this.platforms = platforms; }
		
		/// <summary>
		/// Utility check to do a 'platform supported test' against a given platform.
		/// </summary>
		/// <param name="platform">Platform to test.</param>
		/// <returns>true if the platform is supported, false otherwise.</returns>
		public bool SupportsPlatform(RuntimePlatform platform) {
			// Linear scan over the declared platforms. An attribute built with no platforms
			// supports none.
			for (int i=0; i < platforms.Length; i++)
				if (platforms[i] == platform)
					return true;
			return false;
		}
	}
	
	/// <summary>
	/// Encoder/decoder for (V1)/V2-style tags.  Is platform independent but
	/// requires the raw record to have been constructed with the tag data.
	/// </summary>
	public class NfcRecordDecoder {
	
		/// <summary>
		/// Base32 using a custom 32-character alphabet. A character's index in BASE32_VALID_CHARS
		/// is its 5-bit value, so reordering the alphabet changes every code.
		/// </summary>
		internal static class Base32 {
			private const string BASE32_VALID_CHARS = "QAZ2WSX3EDC4RFV5TGB6YHN7UJM8K9LP";
			
			public static string GetStringFromBase32 (byte[] bytes) {
				// Capacity is 8 bits per byte over 5 bits per character, rounded up. For example,
				// 4 bytes need ceil(32 / 5) = 7 characters.
				var base32 = new StringBuilder ((int)Math.Ceiling (bytes.Length * 8.0 / 5.0));
				
				byte b;
				// shifter tracks where the next 5-bit group sits relative to the current byte.
				// Above 8, the group straddles two bytes. At exactly 8, it is the top 5 bits of
				// the byte.
				int shifter = 5; // how many bits do we have to drop?
				for (int i = 0; i < bytes.Length; ) {
					if (shifter > 8) {
						b = (byte)(bytes [i++] >> (shifter - 5)); // drop bits
						// When the last byte is used up mid-group, the leftover bits are not
						// emitted.
						if (i == bytes.Length)
							break;
						b = (byte)(((byte)(bytes [i] << (16 - shifter)) >> 3) | b);
						shifter -= 3;
					} else if (shifter == 8) {
						b = (byte)(bytes [i++] >> 3); // drop bits
						shifter -= 3;
					} else {
						b = (byte)((byte)(bytes [i] << (8 - shifter)) >> 3);
						shifter += 5;
					}
					base32.Append (BASE32_VALID_CHARS[b]);
				}
				return base32.ToString();
			}
		
			/// <summary>
			/// An empty string passes, because there is no character to reject.
			/// </summary>
			public static bool IsValidBase32 (string str) {
				string s = str;
				foreach (char c in s) {
					if (BASE32_VALID_CHARS.IndexOf (c) == -1)
						return false;
				}
				return true;
			}

			public static byte[] GetBytesFromBase32 (string str) {
				// Output length rounds down. For example, 7 characters give 35 bits, which is 4
				// whole bytes, and the partial bits are dropped.
				int num = str.Length * 5 / 8;
				byte[] bytes = new Byte[num];
		 
				// With fewer than 3 characters, only the first two are combined into a single
				// byte.
				if (str.Length < 3) {
					bytes [0] = (byte)(BASE32_VALID_CHARS.IndexOf (str [0]) |
			                     (BASE32_VALID_CHARS.IndexOf (str [1]) << 5));
					return bytes;
				}
		 
				int x  = BASE32_VALID_CHARS.IndexOf (str [0]) |
					(BASE32_VALID_CHARS.IndexOf (str [1]) << 5);
				int i;
				// x starts with the first two characters, 10 bits. Each output byte consumes 8
				// bits, and more characters are shifted in until at least 8 are buffered or the
				// input ends.
				int bitsLeft = 10;
				i = 2;
		 
				for (int j = 0; j < bytes.Length; j++) {
					bytes [j] = (byte)x;
					x >>= 8;
					bitsLeft -= 8;
					while (bitsLeft < 8 && i < str.Length) {
						x |= (BASE32_VALID_CHARS.IndexOf (str [i++])) << bitsLeft;
						bitsLeft += 5;
					}
				}
				return bytes;
			}
		}
		
		public class DecodedRecord {
			Version			version;
			bool			valid;
			System.Byte[]	data;
		
			internal DecodedRecord (bool valid, System.Byte[] data, Version version) {
				this.valid   = valid;
				this.data    = data;
				this.version = version;
			}
			
			public Version Version {
				get { return version; }
			}
			public bool Valid {
				get { return valid; }
			}
			public Byte[] Data {
				get { return data; }
			}
		}
		
		public class DecodedV1 : DecodedRecord {
			uint		productValue;
			string		productCode = "";
			
			internal DecodedV1 (uint productValue, string productCode, bool valid, System.Byte[] data) : base (valid, data, Version.VERSION_V1) {
				this.productValue = productValue;
				this.productCode  = productCode;
			}
			
			public string ProductCode {
				get { return productCode; }
			}
			public uint ProductValue {
				get { return productValue; }
			}
		}
		
		public class DecodedV2 : DecodedRecord {
			ushort	encodingVersion;
			ushort	toyType;
			ulong	toyCode;
		
			internal DecodedV2 (ushort encoding, ushort toyType, ulong toyCode, bool valid, System.Byte[] data, Version version) : base (valid, data, version) {
				encodingVersion = encoding;
				this.toyType    = toyType;
				this.toyCode    = toyCode;
			}
			
			public ushort Encoding {
				get { return encodingVersion; }
			}
			public ushort ToyType {
				get { return toyType; }
			}
			public ulong ToyCode {
				get { return toyCode; }
			}
		}
		
		/// <summary>
		/// Static method to decode a received NfcRecord.
		/// </summary>
		/// <returns>A parsed instance of the record.</returns>
		/// <param name="record">Record.</param>
		public static DecodedRecord Decode (NfcRecord record) {
			// A null record yields null, and callers treat that the same as an undecodable record.
			if (record == null)
				return null;
				
			DecodedRecord result = null;
			// V3 records share the V2 layout and checksum. Any other version leaves the result
			// null.
			switch (record.Version) {
				case Version.VERSION_V1 : result = DecodeV1 (record); break;
				case Version.VERSION_V2 : result = DecodeV2 (record); break;
				case Version.VERSION_V3 : result = DecodeV2 (record); break;
			}
			
			return result;
		}

		/// <summary>
		/// A V1 record is valid only when it holds exactly 4 bytes. Any other length returns null,
		/// unlike DecodeV2, which returns a record with Valid false.
		/// </summary>
		private static DecodedV1 DecodeV1 (NfcRecord record) {
			System.Byte[] data  = record.Data;
			System.Boolean valid = (data != null && data.Length == 4);
			if (!valid)
				return null;
			System.Byte[] bytes = new System.Byte [4];
			System.Buffer.BlockCopy (data, 0, bytes, 0, 4);
			// BitConverter reads in the machine's byte order. The same 4 bytes also feed the
			// Base32 product code below.
			System.UInt32 toyType = System.BitConverter.ToUInt32 (bytes, 0);
			System.String pCode = Base32.GetStringFromBase32 (bytes);
			return new NfcRecordDecoder.DecodedV1 (toyType, pCode, valid, bytes);
		}
		
		private static DecodedV2 DecodeV2 (NfcRecord record) {
			bool valid = false;
			if (record.Data != null) {
				// Only 12- and 24-byte payloads are decoded. Any other length, or null data, makes
				// this method return null instead of a record marked invalid.
				if (record.Data.Length == 24 || record.Data.Length == 12) {
					if (record.Version == Version.VERSION_V2 || record.Version == Version.VERSION_V3)
						valid = true;
				}
			}
			DecodedV2 decoded = null;
			if (valid) {
				System.Byte[] data = record.Data;
				
				// Field layout: bytes 0-1 hold the encoding, 2-3 the toy type, and 4-10 the toy
				// code, each lowest byte first. Byte 11 holds the checksum. Only these first 12
				// bytes are read, even for 24-byte records.
				System.UInt16 encodingVersion = (System.UInt16)((data[1] << 8) | data[0]);
				System.UInt16 toyType = (System.UInt16)((data[3] << 8) | data[2]);
				System.UInt64 toyCode =  ((System.UInt64)data[10] << 48) | ((System.UInt64)data[9] << 40) | ((System.UInt64)data[8] << 32) | ((System.UInt64)data[7] << 24) | ((System.UInt64)data[6] << 16) | ((System.UInt64)data[5] << 8) | (System.UInt64)data[4];
		
				// From here on, a record of the right size is always returned, and Valid only
				// reports whether the checksum byte matched.
				valid = false;
				// Validate checksum round 1.
				System.Byte encodingL = (System.Byte)(toyType & 0xFF);
				System.Byte encodingH = (System.Byte)((toyType >> 8) & 0xFF);
				// This already carries 0x6D, and the second table lookup XORs 0x6D in again. The
				// two cancel, so that index works out to chkB ^ encodingL ^ encodingH.
				System.Byte encoding = (System.Byte)((encodingL ^ encodingH ^ 0x6D) & 0xFF);
	
				// The eight toy-code slices (bits 0, 5, 12, 20, 27, 32, 40 and 48) are XORed with
				// 0x92 and inverted, then cut to a byte. Changing any shift or constant changes
				// which records pass the checksum.
				System.Byte chkA = (System.Byte)(~(
					((byte)(toyCode & 0xFF)) ^
					((byte)(toyCode >> 5) & 0xFF) ^
					((byte)(toyCode >> 12) & 0xFF) ^
					((byte)(toyCode >> 20) & 0xFF) ^
					0x92 ^
					((byte)(toyCode >> 27) & 0xFF) ^
					((byte)(toyCode >> 32) & 0xFF) ^
					((byte)(toyCode >> 40) & 0xFF) ^
					((byte)(toyCode >> 48) & 0xFF)
					) & 0xFF);
	
				// Validate checksum round 2.
				System.Byte chkB = ValidatorTable[chkA];
				
				// The second lookup mixes the toy-code byte (chkB) with both toy-type bytes, so
				// byte 11 depends on every field read above.
				System.Byte chkC = ValidatorTable[(int)(chkB ^ encoding ^ 0x6D)];
				
				// Test checksum round 4.
				valid = data [11] == chkC;
				// The raw data array is stored as-is, not trimmed to the 12 bytes used.
				decoded = new DecodedV2 (encodingVersion, toyType, toyCode, valid, data, record.Version);
			}
			return decoded;
		}
	
		/// <summary>
		/// 256 entries, so any byte value can index it directly; DecodeV2 looks up chkA and then
		/// the mixed byte in it.
		/// </summary>
		private static readonly byte[] ValidatorTable = {
        (byte)0xB0, (byte)0xE5, (byte)0xEB, (byte)0xF5, (byte)0x70, (byte)0x06, (byte)0x50, (byte)0xA6, 
        (byte)0xE4, (byte)0xC9, (byte)0xFA, (byte)0x81, (byte)0x9A, (byte)0xE7, (byte)0x00, (byte)0xCC,
        (byte)0x41, (byte)0xAA, (byte)0x9D, (byte)0x6F, (byte)0xF6, (byte)0x1C, (byte)0x8A, (byte)0x1F, 
        (byte)0x69, (byte)0x7B, (byte)0x0F, (byte)0xF7, (byte)0x27, (byte)0x38, (byte)0xA7, (byte)0xF8,
        (byte)0x55, (byte)0x98, (byte)0xED, (byte)0x20, (byte)0xFE, (byte)0x71, (byte)0x6A, (byte)0x5C, 
        (byte)0x3C, (byte)0x93, (byte)0xAD, (byte)0x35, (byte)0x53, (byte)0x82, (byte)0xDC, (byte)0xBE,
        (byte)0x66, (byte)0x15, (byte)0xEE, (byte)0xD1, (byte)0x31, (byte)0xC7, (byte)0x3D, (byte)0x90, 
        (byte)0x52, (byte)0xC6, (byte)0x84, (byte)0xF0, (byte)0xF4, (byte)0x56, (byte)0x7D, (byte)0xAB,
        (byte)0x1E, (byte)0x02, (byte)0x2B, (byte)0x03, (byte)0xF3, (byte)0xD8, (byte)0xCB, (byte)0xC5, 
        (byte)0x3E, (byte)0x42, (byte)0x33, (byte)0x5F, (byte)0x6C, (byte)0x54, (byte)0xC1, (byte)0xE2,
        (byte)0x97, (byte)0x4A, (byte)0x88, (byte)0x0E, (byte)0x46, (byte)0xCF, (byte)0xBC, (byte)0x87, 
        (byte)0x5B, (byte)0x5A, (byte)0xC2, (byte)0x2D, (byte)0xE6, (byte)0x78, (byte)0x64, (byte)0xDE,
        (byte)0x12, (byte)0x01, (byte)0x16, (byte)0x4F, (byte)0x57, (byte)0xDA, (byte)0xBF, (byte)0x8C, 
        (byte)0x40, (byte)0x22, (byte)0x96, (byte)0xEC, (byte)0x95, (byte)0xD6, (byte)0x24, (byte)0xFF,
        (byte)0x05, (byte)0x9C, (byte)0x51, (byte)0xA5, (byte)0xC4, (byte)0x72, (byte)0x65, (byte)0x48, 
        (byte)0x37, (byte)0xA2, (byte)0xA1, (byte)0x9B, (byte)0x14, (byte)0x9F, (byte)0xDB, (byte)0xBA,
        (byte)0xD4, (byte)0x49, (byte)0x45, (byte)0x6D, (byte)0x39, (byte)0x76, (byte)0x8F, (byte)0xB6, 
        (byte)0x80, (byte)0xFD, (byte)0xC3, (byte)0x1D, (byte)0x32, (byte)0xCE, (byte)0xEF, (byte)0x79,
        (byte)0x2C, (byte)0xBD, (byte)0x28, (byte)0x4C, (byte)0x1B, (byte)0xB5, (byte)0x11, (byte)0xA0, 
        (byte)0x92, (byte)0xC0, (byte)0x10, (byte)0xAF, (byte)0x36, (byte)0x26, (byte)0x74, (byte)0xA4,
        (byte)0x3F, (byte)0xD3, (byte)0x13, (byte)0x47, (byte)0x8D, (byte)0xB4, (byte)0xB8, (byte)0x86, 
        (byte)0x08, (byte)0x94, (byte)0x23, (byte)0xD2, (byte)0xA8, (byte)0x43, (byte)0x0C, (byte)0x68,
        (byte)0xB2, (byte)0x25, (byte)0x67, (byte)0x58, (byte)0x75, (byte)0x8E, (byte)0xA3, (byte)0x19, 
        (byte)0x3A, (byte)0xB1, (byte)0xDD, (byte)0x7A, (byte)0x61, (byte)0xE8, (byte)0x7E, (byte)0x5E,
        (byte)0x89, (byte)0x21, (byte)0xE9, (byte)0x6B, (byte)0xC8, (byte)0xB3, (byte)0xF1, (byte)0x77, 
        (byte)0x09, (byte)0xA9, (byte)0x44, (byte)0x85, (byte)0x9E, (byte)0x3B, (byte)0xFC, (byte)0x4E,
        (byte)0xCA, (byte)0xB7, (byte)0x04, (byte)0x17, (byte)0xD5, (byte)0x29, (byte)0x2F, (byte)0xBB, 
        (byte)0x30, (byte)0xFB, (byte)0x0B, (byte)0xE3, (byte)0xE1, (byte)0x4D, (byte)0x2E, (byte)0x1A,
        (byte)0x18, (byte)0xD7, (byte)0x60, (byte)0x83, (byte)0x6E, (byte)0xAE, (byte)0xB9, (byte)0x07, 
        (byte)0x59, (byte)0xEA, (byte)0x5D, (byte)0xD9, (byte)0x62, (byte)0x0D, (byte)0x91, (byte)0xF2,
        (byte)0xAC, (byte)0x7F, (byte)0xD0, (byte)0xCD, (byte)0xE0, (byte)0x63, (byte)0x7C, (byte)0x4B, 
        (byte)0xF9, (byte)0x2A, (byte)0x34, (byte)0x99, (byte)0x8B, (byte)0x0A, (byte)0xDF, (byte)0x73
	};
	} // NfcRecordDecoder
	
} // Nfc

namespace Nfc.Internal {
	
	/// <summary>
	/// Base class for the different platform specific NFC "card reader" &
	/// "tag" implementations.  This also provides helper functions that handle
	/// the NFC record "tag data" hookup to the broadcast system.
	/// </summary>
	[AddComponentMenu("")]
	internal abstract class NfcBase : MonoBehaviour {
		/// <summary>
		/// Broadcast message ids: V1 scans send the product value and product code, and V2/V3 scans
		/// send the toy type and toy code.
		/// </summary>
		const int NFC_SCAN_V1_MSG_ID   = 0x00000001;
		const int NFC_SCAN_V2_V3_MSG_ID = 2;
		
		#region --- Event support ---
		public event NfcCallback ReadersUpdated {
			add { readersUpdatedInvoker  += value; }
			remove { readersUpdatedInvoker -= value; }
		}
		#endregion
		
		#region --- Fields ---
		Queue<NfcRecord> records = new Queue<NfcRecord>();
		NewTagScanned tagScannedCallback;

		NfcCallback readersUpdatedInvoker;
		#endregion
	
		protected Version UsedVersion = Version.VERSION_V2;

		#region --- Mono methods ---
		
		/// <summary>
		/// The reader component survives scene loads, so queued records and registered callbacks
		/// persist across scenes.
		/// </summary>
		protected void Awake () {
			DontDestroyOnLoad (this);
		}

		// OnDestroy function is added to allow inheritors to call
		// base.OnDestroy if they define their own OnDestroy methods.
		protected void OnDestroy () {
		}
		#endregion
	
		#region --- Implementation ---

		/// <summary>
		/// Clears the record queue....
		/// </summary>
		public void ClearRecords () {
			records.Clear ();
		}

		/// <summary>
		/// Pops the head of the queue of received NFC records.
		/// </summary>
		/// <returns>A dequeued NfcRecord instance if any available, otherwise
		/// null.</returns>
		public NfcRecord PopRecord () {
			// Returns null on an empty queue instead of throwing.
			return records.Count > 0 ? records.Dequeue () : null;
		}

		/// <summary>
		/// Returns the record count.
		/// </summary>
		/// <returns>Number of received records.</returns>
		public int GetRecordCount () {
			return records == null ? 0 : records.Count;
		}
		
		/// <summary>
		/// Returns a resource status enumeration of readers that are configured.
		/// This can be used by down-stream accessors.
		/// </summary>
		/// <returns>The readers.</returns>
		public abstract ReaderStatus[] GetReaders ();

		public void RegisterCallback (NewTagScanned callback) {
			tagScannedCallback += callback;
		}

		public void UnregisterCallback (NewTagScanned callback) {
			tagScannedCallback -= callback;
		}
		#endregion
		
		#region --- Protected members ---
		
		/// <summary>
		/// Returns true if the implemented uses Platform based NFC system support.
		/// </summary>
		/// <returns>True if the method has implemented and uses native platform 
		/// NFC framework support.</returns>
		public abstract bool HasNfcSupport { get; }
		
		/// <summary>
		/// Gets the name of the implementation.
		/// </summary>
		/// <value>The name of the implementation.</value>
		public abstract string ImplementationName { get; } // used for logging purposes
		
		/// <summary>
		/// Gets the number of available card readers.
		/// </summary>
		/// <value>The reader count.</value>
		public abstract int ReaderCount { get ; }
		
		/// <summary>
		/// Adds a raw NFC record (tag data) to the received records queue and
		/// immediately fires off broadcast messages based on 'v1' or 'v2/3'
		/// records and also fires the associated update delegates.
		/// </summary>
		/// <param name="record">The NFC record (tag data).</param>
		protected void AddRecord (NfcRecord record) {
			// Every record is queued, including ones that fail to decode or fail the checksum.
			// Only the broadcast below is gated on validity.
			records.Enqueue (record);

			var user            = Nfc.nfcUser;
			var channel         = Nfc.nfcChannel;

			// With no channel set, nothing is broadcast, but the record is still queued and tag
			// callbacks still run.
			if (channel != null) {
				NfcRecordDecoder.DecodedRecord decoded = NfcRecordDecoder.Decode (record);
				if (decoded != null && decoded.Valid) {
					if (decoded.Version == Version.VERSION_V1) {
						NfcRecordDecoder.DecodedV1 decodedv1 = decoded as NfcRecordDecoder.DecodedV1;
						channel.Broadcast (user, NFC_SCAN_V1_MSG_ID,   decodedv1.ProductValue, decodedv1.ProductCode);
					}
					else if (decoded.Version == Version.VERSION_V2 || decoded.Version == Version.VERSION_V3)  {
						NfcRecordDecoder.DecodedV2 decodedv2 = decoded as NfcRecordDecoder.DecodedV2;
						channel.Broadcast (user, NFC_SCAN_V2_V3_MSG_ID, decodedv2.ToyType,    decodedv2.ToyCode);
					}
				}
			}
			
			// The delegate is copied to a local before the null test, so a concurrent unregister
			// cannot null it between the test and the call.
			var del = tagScannedCallback;
			if (del != null) {
				try {
					del (record);
				} catch (Exception x) {
					Debug.LogException (x);
				}
			}
		}

		/// <summary>
		/// Fires each registered delegate to signal that the available readers
		/// list has been updated.
		/// </summary>
		protected void OnReadersUpdated () {
			// Listener exceptions are logged and swallowed, so the reader scan that called this
			// keeps running.
			try {
				if (readersUpdatedInvoker != null)
					readersUpdatedInvoker ();
			} catch (System.Exception x) {
				UnityEngine.Debug.LogException (x);
			}
		}
		#endregion

	} // NfcBase

	/// <summary>
	/// Empty (no-op) NFC implemented used by the system if no implementations
	/// are available across any platform that the key is being used from.
	/// </summary>
	[AddComponentMenu("")]
	internal class EmptyNfcImpl : NfcBase {
		public override bool HasNfcSupport { get { return false; } } // no platform support at all..
		public override string ImplementationName { get { return "EmptyNfcImpl"; } }
		
		public override int ReaderCount { 
			get { return 0; } 
		}

		public override ReaderStatus[] GetReaders () {
			// The same zero-length array is returned on every call, never null.
			return status;
		}

		private ReaderStatus[] status = new ReaderStatus[0];
	} // EmptyNfcImpl

} // Nfc.Internal


namespace Nfc {

	/// <summary>
	/// An abstract base class for all supported NFC 'reader' implementations.
	/// </summary>
	internal abstract class Reader {
		
		private string name = "";
		protected PCSC.SCardReader cardReader = null;
		
		bool debug = false;
		
		/// <summary>
		/// Starts reading events on the card reader.  If the card reader becomes 
		/// disconnected it is the implementors duty to either shut down and 
		/// signal the Nfc system for dynamic unload and information, or register
		/// a callback into the associated Nfc system and let that handle the
		/// reader survaliance.
		/// </summary>
		/// <returns>bool, no return.</returns>
		public abstract bool StartReading ();
		
		/// <summary>
		/// Stops asynchronous reading from the target reader where asynchronous 
		/// reading is supported.  The return value notes 'true' if the stop call 
		/// was issued (but not necessarily complete if async) or false if the 
		/// command to stop could not be issued (illegal designation).
		/// </summary>
		/// <returns>true if the expression succeeds, false otherwise.</returns>
		public abstract bool StopReading ();
		
		/// <summary>
		/// Reads the data from the NFC record and populates an out byte (response
		/// byte) with the proprietary command data (if any).
		/// </summary>
		/// <returns>Any bytes read.</returns>
		/// <param name="page">Page.</param>
		/// <param name="length">Length.</param>
		/// <param name="responseByte">Response byte - proprietary command 
		/// response.</param>
		public abstract byte[] ReadData (byte page, byte length, out byte responseByte);
		
		/// <summary>
		/// Authorize the specified password.
		/// </summary>
		/// <param name="password">Password to authorize against NFC target.</param>
		public abstract bool Authorize (uint password);
		
		public string Name {
			get { return name; }
		}
		
		public bool IsConnected {
			get { return (cardReader == null ? false : cardReader.IsConnected); }
		}
		
		public bool IsInitialized {
			get { return (cardReader == null ? false : true); }
		}
		
		public Reader (string readerName) {
			name = readerName;
		}

		public virtual bool Connect () {
			if (cardReader == null)
				return false;

			// Shared mode lets other applications keep using the same reader.
			SCardError error = cardReader.Connect (name, SCardShareMode.Shared, SCardProtocol.Any);
			if (error != SCardError.Success) {
				Debug.LogError ("[NFC] Could not connect to reader [" + name + "] : " + SCardHelper.StringifyError (error));
				return false;
			}
			
			return true;
		}
		
		public virtual bool Reconnect () {
			// An already connected reader counts as success without reconnecting.
			if (cardReader.IsConnected)
				return true;
			
			return Connect ();
		}
		
		public virtual bool Disconnect () {
			if (cardReader == null)
				return false;
			
			SCardError error = cardReader.Disconnect (SCardReaderDisposition.Leave);
			if (error != SCardError.Success) {
				Debug.LogError ("[NFC] Could not disconnect from reader : " + SCardHelper.StringifyError (error));
				return false;
			}
			
			return true;
		}
		
		public virtual void Initialize (SCardContext context) {
			// cardReader is created only for a valid context. IsInitialized and Connect both
			// depend on that.
			if (context.CheckValidity () == SCardError.Success)
				cardReader = new SCardReader (context);			
		}
		
		public virtual void Uninitialize () {
			if (cardReader != null) {
				cardReader.Dispose ();
				cardReader = null;
			}
		}
		
		public virtual byte[] ReadData (byte page, byte length) {
			byte responseByte = 0x00;
			return ReadData (page, length, out responseByte);
		}
		
		protected virtual bool BeginTransaction () {
			SCardError error = cardReader.BeginTransaction ();
			if (error != SCardError.Success)
				return false;
			
			return true;
		}
		
		protected virtual bool EndTransaction () {
			SCardError error = cardReader.EndTransaction (SCardReaderDisposition.Leave);
			if (error != SCardError.Success)
				return false;
			
			return true;
		}
		
		/// <summary>
		/// Trims the response from a command by the specified length.
		/// 
		/// If the length specified is zero then the length is set to 
		/// the overall length of the buffer.  The overall method returns true if the
		/// command length is positive and the resulting buffer is set with each 
		/// response element, basically the length can not be less than the full
		/// length of the response.
		/// </summary>
		/// <returns>
		/// The response buffer.
		/// </returns>
		/// <param name='response'>
		/// Full possible response.
		/// </param>
		/// <param name='result'>
		/// Response buffer of 'length'.
		/// </param>
		/// <param name='commandLength'>
		/// Length of the response buffer to trim.
		/// </param>
		protected void TrimResponseBuffer (byte[] response, out byte[] result, int commandLength = 0) {
			
			result = null;
			
			// A commandLength of 0 means the whole response is kept. If the response is shorter
			// than commandLength, the trailing bytes of result remain zero.
			if (commandLength == 0)
				if (response != null)
					commandLength = response.Length;
			
			// A negative length, or 0 with a null response, leaves result null.
			if (commandLength > 0) {
				result = new byte[commandLength];
				if (response != null && result != null) {
					for (int i=0; (i < commandLength) && (i < response.Length); ++i)
						result[i] = response[i];
				}
			}
		}
		
		protected void LogCommand (byte[] data, bool tx, string description = "") {
			if (debug) {
				string result = System.String.Format ("{0}: Data({1}){2}", (tx ? "Tx" : "Rx"), System.BitConverter.ToString(data), (!string.IsNullOrEmpty(description) ? "  :  " + description : ""));
				Debug.Log (result);
			}
		}
		
	} // Reader
	
	/// <summary>
	/// ACS read/write implementation, handles NFC readers ACR122|.* and the following;
	////
	/// ACS ACR128 U Reader
	/// ACS ACR128 U Reader 00 00
	/// ACS ACR128 U Reader 01 00
	/// </summary>
	internal class ReaderACS : Reader {
		
		public ReaderACS (String readerName) : base (readerName) { }
		
		/// <summary>
		/// Starts the reading from the reader instance, not-op for ACS as this
		/// automatically monitors RFID events.
		/// </summary>
		/// <returns>true if reading was started.</returns>
		public override bool StartReading () { return true; }
		
		/// <summary>
		/// Stops the reading from the reader instance, no-op for ACS as this
		/// is always waiting for RFID events that occur after interval connection.
		/// </summary>
		/// <returns>true if reading was stopped.</returns>
		public override bool StopReading  () { return true; }
		
		public override byte[] ReadData (byte page, byte length, out byte responseByte) {
			responseByte = 0xFF; // not supported - set
			byte[] data = null;

			if (BeginTransaction ()) {
				SCardError error = SCardError.UnknownError;
				
				// This is a Case 2 short READ BINARY with CLA 0xFF: P2 selects the start page and
				// Le the number of bytes expected.
				PCSC.Iso7816.CommandApdu APDU = new PCSC.Iso7816.CommandApdu (PCSC.Iso7816.IsoCase.Case2Short, cardReader.ActiveProtocol);
				APDU.CLA		=	0xFF;
				APDU.Instruction=	PCSC.Iso7816.InstructionCode.ReadBinary;
				APDU.P1 		=	0x00;
				APDU.P2			=	page;
				APDU.Le			=	length;
	
				SCardPCI receivePCI = new SCardPCI ();
				IntPtr sendPCI		= SCardPCI.GetPci (cardReader.ActiveProtocol);

				byte[] receiveBuffer= new byte[256];
				byte[] command 		= APDU.ToArray ();
				
				LogCommand (command, true);
				error = cardReader.Transmit (sendPCI, command, receivePCI, ref receiveBuffer);
				if (error != SCardError.Success)
					return null;
				
				LogCommand (receiveBuffer, false);
				PCSC.Iso7816.ResponseApdu response = new PCSC.Iso7816.ResponseApdu (receiveBuffer, PCSC.Iso7816.IsoCase.Case2Short, cardReader.ActiveProtocol);
				// responseByte drops to 0x00 only when data came back. Otherwise it stays 0xFF and
				// the method returns null.
				if (response.HasData) {
					responseByte = 0x00; // no response command from an ACR
					data = response.GetData ();
				}
			}

			// EndTransaction runs whether or not BeginTransaction succeeded.
			EndTransaction ();
			
			return data;
		}
		
		public override bool Authorize (uint password) {
			byte[] command = new byte[] {
//				   CLA   INS   P1    P2    Lc    Data   Le
/*Authorize*/	0xFF, 0x00, 0x00, 0x00, 0x07, 0xD4, 0x42, 0x1B, 0x00, 0x00, 0x00, 0x00
			};

			// The password goes in most significant byte first. For example, 0x11223344 is sent as
			// 11 22 33 44 in bytes 8-11.
			command[8] = (byte)(password >> 24);
			command[9] = (byte)(password >> 16);
			command[10] = (byte)(password >> 8);
			command[11] = (byte)(password >> 0);

			SCardError error = SCardError.UnknownError;
			
			if (BeginTransaction ()) {
				SCardPCI receivePCI = new SCardPCI ();
				IntPtr sendPCI		= SCardPCI.GetPci (cardReader.ActiveProtocol);
				
				LogCommand (command, true, "Authorization command");
				byte[] receiveBuffer= new byte[256];
				error = cardReader.Transmit (sendPCI, command, receivePCI, ref receiveBuffer);
				if (error != SCardError.Success)
					return false;

				LogCommand (receiveBuffer, false, "Authorization response");
			}

			EndTransaction ();

			// Success here reflects only the transport result. The reply bytes are logged but not
			// inspected.
			return (error == SCardError.Success);
		}
		
	} // ReaderACS
	

	/// <summary>
	/// Card-reader factory used by individual platforms to easily garner the most
	/// recent / compatible card-reader for the given platform.
	/// </summary>
	internal class ReaderFactory {
		public enum ReaderType {
			READER_UNKNOWN,
			READER_ACS,
			READER_SC,
			READER_DUALI
		}
		
		private class ReaderLookup {
			public ReaderType Type { get; set; }
			public string[] MatchPattern { get; set; }
		}
		
		static ReaderLookup[] lookup = new ReaderLookup[] {
				new ReaderLookup () {
					Type = ReaderType.READER_ACS,
					MatchPattern = new string[] { "ACS", "acs", "ACR" }
				},
				new ReaderLookup () {
					Type = ReaderType.READER_SC,
					MatchPattern = new string[] { "SC", "sc", "Silicon Craft", "Silicon", "Craft" }
				},
				new ReaderLookup () {
					Type = ReaderType.READER_DUALI,
					MatchPattern = new string[] { "DUALi INC. USB Card Reader", "DUALi", "DUALi INC." }
				}
		};
		
		/// <summary>
		/// Matches a readers name against it's type.
		/// </summary>
		/// <returns>The matched reader type or READER_UNKNOWN if no match.</returns>
		/// <param name="readerName">Reader name.</param>
		public static ReaderType MatchReaderType (string readerName) {
			ReaderType result = ReaderType.READER_UNKNOWN;
			// The first table entry that matches wins, so order in lookup decides ties. Note that
			// "ACS" contains the substring "SC".
			for (int i=0; i<lookup.Length && result == ReaderType.READER_UNKNOWN; i++) {
				for (int p=0; p<lookup[i].MatchPattern.Length; p++) {
					string pattern = lookup[i].MatchPattern[p];
					// Matching is a case-sensitive substring test, which is why several casings
					// are listed.
					bool match = readerName.Contains (pattern);
					if (match) {
						result = lookup[i].Type;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// For a given reader name constructor create a reader type that
		/// best encompasses this readers name.
		/// </summary>
		/// <param name="readerName">Reader name.</param>
		/// <returns>A new instance of the reader that matches this named card
		/// reader.</returns>
		public static Reader CreateReaderForName (string readerName) {
			Reader result = null;
			ReaderType readerType = ReaderType.READER_UNKNOWN;
			
			ReaderType matchedType = MatchReaderType (readerName);
			if (matchedType != ReaderType.READER_UNKNOWN)
				readerType = matchedType;
				
			ReaderType type = readerType;
			// SC and DUALi names both map to ReaderSC. An unknown name returns null.
			switch (type) {
				case ReaderType.READER_ACS    : result = new ReaderACS (readerName); break;
				case ReaderType.READER_SC     :
				case ReaderType.READER_DUALI  : result = new ReaderSC (readerName); break;
			}
			
			return result;
		}

		/// <summary>
		/// Creates the reader by searching the available readers for
		/// a specific readers.
		/// </summary>
		/// <returns>The Reader.</returns>
		/// <param name="availableReaders">Available readers.</param>
		public static Reader CreateReader (string[] availableReaders) {
			Reader result = null;
			string readerName = "";
			ReaderType type = ReaderType.READER_UNKNOWN;
			
			// These should perform name checks
			int i = 0;
			// The first name in the list that matches any pattern wins. If none match, the result
			// is null and readerName stays empty.
			for (i=0; i<availableReaders.Length; ++i) {
				ReaderType matchedType = MatchReaderType (availableReaders[i]);
				if (matchedType != ReaderType.READER_UNKNOWN) {
					readerName = availableReaders[i];
					type = matchedType;
					break;
				}
			}
			
			switch (type) {
				case ReaderType.READER_ACS    : result = new ReaderACS    (readerName); break;
				case ReaderType.READER_SC     :
				case ReaderType.READER_DUALI  : result = new ReaderSC     (readerName); break;
			}
			
			return result;
		}
	}
	
	/// <summary>
	/// Silicon Craft read/write implementation, handles NFC readers and the
	/// following:
	/// 
	/// SCR3310 v2.0 x 00
	/// DUALi DE-620 xx 00
	/// </summary>
	internal class ReaderSC : Reader {
		public ReaderSC (String readerName) : base (readerName) { }
		
		public override byte[] ReadData (byte page, byte length, out byte responseByte) {
			responseByte = 0xFF; // not supported - set
			int offset = 0;
			byte[] data = new byte [length];
			// Each command reads one block of four pages, so i steps by 4. For example, page 4
			// with length 16 gives l = 8, so blocks 4 and 8 at most, and the loop stops as soon as
			// 16 bytes have been copied.
			for (byte i = page, l = (byte)(page + (length >> 2)); offset < length && i <= l; i += 4) {
				
				SCardError error = SCardError.UnknownError;

				byte[] response = new byte[128];
				byte[] trimmedResponse = null;

				byte[] command = new byte [] {
	//				 CLA   INS   P1    P2    Lc    Data   Le
	/* Read Block */ 0xFE, 0x41, 0xFE, 0xFE, 0x03, 0x30, 0x00, 0x02 // CLA:0xFE AC:0x41 REQ_DATA:0x03 CMD:0x30
	//				 s.n. c.c                                 block:0x00
				};
				// The block number goes into the data byte after the 0x30 read command.
				command[6] = i;
				
				LogCommand (command, true, "Read Data");
				
				int responseLength = 128;
				error = cardReader.Transmit (command, command.Length, response, ref responseLength);
				
				// The response is trimmed to the length the reader reported before it is parsed as
				// an APDU.
				TrimResponseBuffer (response, out trimmedResponse, responseLength);
				
				if (error != SCardError.Success) {
					Debug.LogWarning (error);
					return null;
				}
				
				LogCommand (trimmedResponse, false, "Read Data");

				PCSC.Iso7816.ResponseApdu apdu = new PCSC.Iso7816.ResponseApdu (trimmedResponse, PCSC.Iso7816.IsoCase.Case4Short, cardReader.ActiveProtocol);				
				if (apdu.HasData) {
					byte[] readData = apdu.GetData ();
					// The first data byte of each reply is a status byte, not tag data. It is kept
					// in responseByte, so the value from the last block read wins.
					if (readData.Length > 0)
						responseByte = readData[0];

					// Copying starts after that status byte and stops at length, so extra bytes in
					// the last block are discarded.
					for( int di = 1; di < readData.Length; di++ ) {
						data[offset++] = readData[di];
						if( offset >= length )
							break;
					}
				}
			}
			return data;
		}
		
		public override bool Authorize (uint password) {
			SCardError error = SCardError.UnknownError;

			byte[] command = new byte [] {
//				 CLA   INS   P1    P2    Lc    Data   Le
/* Authorize */	0xFE, 0x41, 0xFE, 0xFE, 0x06, 0x1B, 0x00, 0x00, 0x00, 0x00, 0x02
			};
			
			// The password goes in most significant byte first, in bytes 6-9, after the 0x1B
			// command byte.
			command[6] = (byte)(password >> 24);
			command[7] = (byte)(password >> 16);
			command[8] = (byte)(password >> 8);
			command[9] = (byte)(password >> 0);
			
			byte[] response = new byte[128];
			byte[] trimmedResponse = null;
			
			LogCommand (command, true, "Authorize Command");
			
			int responseLength = 128;
			error = cardReader.Transmit (command, command.Length, response, ref responseLength);
			if (error != SCardError.Success)
				return false;

			TrimResponseBuffer (response, out trimmedResponse, responseLength);
			
			LogCommand (trimmedResponse, false, "Authorize Response");
			
			// Returns true whenever the transmit succeeds. The trimmed reply is logged only.
			return true;
		}
		
		/// <summary>
		/// Determines if basic response is successful the specified response from
		/// a command.
		/// </summary>
		/// <returns><c>true</c> if basic response is successful the specified response; otherwise, <c>false</c>.</returns>
		/// <param name="response">Response from a command.</param>
		private bool BasicResponseSuccessful (byte[] response) {
			if (response == null) return false;
			if (response.Length != 3) return false;
			if ( response[0] != 0x00) return false;
			// A basic success reply is exactly three bytes: a 0x00 lead byte, then status 90 00.
			if ((response[1] != 0x90) || (response[2] != 0x00)) return false;
			return true;
		}
		
		private bool ReqAResponseSuccessful (byte[] response) {
			if (response == null) return false;
			if (response.Length != 5) return false;
			// A REQ-A success reply is 00 44 00 followed by 90 00.
			if ((response[0] != 0x00) || (response[1] != 0x44) || (response[2] != 0x00) || (response[3] != 0x90) || (response[4] != 0x00)) return false;
			return true;
		}
		
		private bool AntiCollisionResponseSuccessful (byte[] response) {
			if (response == null) return false;
			if (response.Length != 11) return false;
			// An anti-collision reply is 11 bytes: two zero bytes, seven bytes that are not
			// checked, then 90 00.
			if ((response[0] != 0x00) || (response[1] != 0x00) || (response[9] != 0x90) || (response[10] != 0x00)) return false;
			return true;
		}
		
		/// <summary>
		/// Starts reading events from the reader.
		/// </summary>
		/// <returns><c>true</c>, if reading was started, <c>false</c> otherwise.</returns>
		public override bool StartReading () {
			// The steps must run in order: tag check off, RF field off, then on, then REQ-A, then
			// anti-collision. Each must return its expected reply shape, or reading is not
			// started.
			SCardError error = SCardError.UnknownError;
			// The transaction opened here stays open after a successful start. StopReading is what
			// ends it.
			if (!BeginTransaction ())
				return false;
			bool started = false;
			try {
				
			int responseLength = 128;
			byte[] response = new byte[responseLength];
			byte[] trimmedResponse = null;

			//  Disable tag check
			byte[] tagCheckOff = new byte[] {
//				  CLA    INS   P1    P2    Lc    Data   Le
/*Tag Check*/	0xFE, 0x81, 0xFE, 0xFE, 0x01, 0xFF, 0x00
			};
			LogCommand (tagCheckOff, true, "Disable Tag Check");
			int length = responseLength;
			error = cardReader.Transmit (tagCheckOff, tagCheckOff.Length, response, ref length);
			TrimResponseBuffer (response, out trimmedResponse, length);
			LogCommand (trimmedResponse, false, "Disable Tag Check");
				
			if (error != SCardError.Success) {
				Debug.LogWarning (error);
				return false;
			}
			
			// A transport success with an unexpected reply still aborts the sequence.
			if (!BasicResponseSuccessful (trimmedResponse))	return false;


			//  Turn off NFC field
			byte[] rfOff = new byte[] {
//				  CLA    INS   P1    P2    Lc    Data   Le
/*RF Off*/		0xFE, 0x11, 0xFE, 0xFE, 0x00, 0x00
			};
			LogCommand (rfOff, true, "Turn Off RF field");
			length = responseLength;
			error = cardReader.Transmit (rfOff, rfOff.Length, response, ref length);
			TrimResponseBuffer (response, out trimmedResponse, length);
			LogCommand (trimmedResponse, false, "Turn Off RF field");
			
			if (error != SCardError.Success) {
				Debug.LogWarning (error);
				return false;
			}
			
			if (!BasicResponseSuccessful (trimmedResponse))	return false;


			//  Turn on NFC field
			byte[] rfOn = new byte[] {
//				  CLA    INS   P1    P2    Lc    Data   Le
/*RF On*/		0xFE, 0x10, 0xFE, 0xFE, 0x00, 0x00
			};
			LogCommand (rfOn, true, "Turn On RF field");
			length = responseLength;
			error = cardReader.Transmit (rfOn, rfOn.Length, response, ref length);
			TrimResponseBuffer (response, out trimmedResponse, length);
			LogCommand (trimmedResponse, false, "Turn On RF field");
			
			if (error != SCardError.Success) {
				Debug.LogWarning (error);
				return false;
			}
			
			if (!BasicResponseSuccessful (trimmedResponse)) return false;


			// Tell system to start scanning
			// REQA
			byte[] requestTag = new byte[] {
//				  CLA    INS   P1    P2    Lc    Data   Le
/* Req-Tag */	0xFE, 0x21, 0xFE, 0xFE, 0x00, 0x00
			};
			LogCommand (requestTag, true, "REQ-A Command");
			length = responseLength;
			error = cardReader.Transmit (requestTag, requestTag.Length, response, ref length);
			TrimResponseBuffer (response, out trimmedResponse, length);
			LogCommand (trimmedResponse, false, "REQ-A Command");
			
			if (error != SCardError.Success) {
				Debug.LogWarning (error);
				return false;
			}
			
			if (!ReqAResponseSuccessful (trimmedResponse)) return false;

			// Anti-collision / Select.
			byte[] antiCollision = new byte[] {
//				  CLA    INS   P1    P2    Lc    Data   Le
/*Anti-Coll*/	0xFE, 0x3D, 0xFE, 0xFE, 0x00, 0x00
			};
			LogCommand (antiCollision, true, "ANTI-COLLISION Command");
			length = responseLength;
			error = cardReader.Transmit (antiCollision, antiCollision.Length, response, ref length);
			TrimResponseBuffer (response, out trimmedResponse, length);
			LogCommand (trimmedResponse, false, "ANTI-COLLISION Command");
			
			if (error != SCardError.Success) {
				Debug.LogWarning (error);
				return false;
			}
			
			if (!AntiCollisionResponseSuccessful (trimmedResponse)) return false;

			started = true;
			return true;
			} finally {
				if (!started)
					EndTransaction ();
			}
		}
		
		/// <summary>
		/// Stops the reading for RFID events from a SC reader.
		/// </summary>
		/// <returns><c>true</c>, if reading was stopped, <c>false</c> otherwise.</returns>
		public override bool StopReading () {
			SCardError error = SCardError.UnknownError;

			int responseLength = 128;
			byte[] response = new byte[responseLength];
			byte[] trimmedResponse = null;
		
			// The 0x01 payload re-enables the tag check that StartReading turned off with 0xFF.
			byte[] command = new byte[] {1};
			PCSC.Iso7816.CommandApdu APDU = new PCSC.Iso7816.CommandApdu (PCSC.Iso7816.IsoCase.Case4Short, SCardProtocol.Any);
			APDU.CLA		=	0xFE;
			APDU.INS		=	0x81;
			APDU.P1			=	0xFE;
			APDU.P2			=	0xFE;
			APDU.Data		=	command;

			byte[] stopCommand = APDU.ToArray ();
			LogCommand (stopCommand, true, "Enable Tag Check");
			int length = responseLength;
			error = cardReader.Transmit (stopCommand, stopCommand.Length, response, ref length);
			TrimResponseBuffer (response, out trimmedResponse, length);

			LogCommand (trimmedResponse, false, "Enable Tag Check");
			
			if (error != SCardError.Success) {
				Debug.LogWarning (error);
				return false;
			}
	
			if (!BasicResponseSuccessful (trimmedResponse))	return false;
			// The transaction is closed only after the tag-check reply has been verified.
			return EndTransaction ();
		}

	} // ReaderSC

} // Nfc
