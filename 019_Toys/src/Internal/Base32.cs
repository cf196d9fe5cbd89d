using System;
using System.Text;

namespace Toys.Internal {
	/// <summary>
	/// Converts byte data to and from base32 text using the library's own alphabet.
	/// </summary>
	internal static class Base32 {
		// Alphabet used for every base32 conversion, indexed by 5-bit value.
		private const string BASE32_VALID_CHARS = "QAZ2WSX3EDC4RFV5TGB6YHN7UJM8K9LP";

		/// <summary>
		/// Encodes a byte array as a base32 string.
		/// </summary>
		/// <param name="bytes">The data to encode.</param>
		/// <param name="stripEnd">When <c>true</c>, the trailing partial group of the last byte is left out.</param>
		/// <returns>The encoded text.</returns>
		internal static string GetStringFromBase32(byte[] bytes, bool stripEnd) {
			// Capacity is one character per five bits, rounded up: 3 bytes (24 bits) give 5
			// characters.
			StringBuilder builder = new StringBuilder((int)Math.Ceiling(bytes.Length * 8d / 5d));
			byte charIndex;
			// bitPosition is the bit just past the current 5-bit group, counted from the low end
			// of the current byte.
			int bitPosition = 5;
			int byteIndex = 0;
			while( byteIndex < bytes.Length ) {
				if( bitPosition > 8 ) {
					// The group spans the current byte and the next one.
					charIndex = (byte)(bytes[byteIndex++] >> (bitPosition - 5));
					if( byteIndex != bytes.Length ) {
						// Moves the low bits of the next byte into the upper part of the group
						// before shifting down to five bits.
						byte nextBits = (byte)(bytes[byteIndex] << (16 - bitPosition));
						charIndex = (byte)((nextBits >> 3) | charIndex);
					} else if( stripEnd ) {
						// With stripEnd, the last byte's leftover low bits are not written as a
						// final character.
						break;
					}
					bitPosition -= 3;
				} else if( bitPosition == 8 ) {
					// The group is the top five bits of the current byte.
					charIndex = (byte)(bytes[byteIndex++] >> 3);
					bitPosition -= 3;
				} else {
					// The group lies wholly inside the current byte.
					byte shifted = (byte)(bytes[byteIndex] << (8 - bitPosition));
					charIndex = (byte)(shifted >> 3);
					bitPosition += 5;
				}
				builder.Append(BASE32_VALID_CHARS[charIndex]);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Checks that every character of a string belongs to the base32 alphabet.
		/// </summary>
		/// <param name="str">The text to check.</param>
		/// <returns><c>true</c> if all characters are valid; otherwise <c>false</c>.</returns>
		internal static bool IsValidBase32(string str) {
			foreach( char character in str ) {
				if( BASE32_VALID_CHARS.IndexOf(character) == -1 ) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Decodes a base32 string into a byte array.
		/// </summary>
		/// <param name="str">The encoded text.</param>
		/// <returns>The decoded data.</returns>
		internal static byte[] GetBytesFromBase32(string str) {
			// Output length is five bits per character rounded up: 5 characters (25 bits) give 4
			// bytes.
			int byteCount = (int)Math.Ceiling(str.Length * 5d / 8d);
			byte[] result = new byte[byteCount];
			// Strings of length 0 or 1 throw here, since both str[0] and str[1] are read.
			if( str.Length < 3 ) {
				result[0] = (byte)(BASE32_VALID_CHARS.IndexOf(str[0]) | BASE32_VALID_CHARS.IndexOf(str[1]) << 5);
				return result;
			}

			// Characters are packed least significant first: the first character fills bits 0-4,
			// the second bits 5-9.
			int bitBuffer = BASE32_VALID_CHARS.IndexOf(str[0]) | BASE32_VALID_CHARS.IndexOf(str[1]) << 5;
			int bufferedBits = 10;
			int charIndex = 2;
			for( int i=0; i < result.Length; i++ ) {
				result[i] = (byte)bitBuffer;
				bitBuffer >>= 8;
				bufferedBits -= 8;
				// Refill the buffer with five bits per character until a full byte is available.
				while( bufferedBits < 8 && charIndex < str.Length ) {
					// A character outside the alphabet gives IndexOf -1, which sets every bit of
					// the buffer.
					bitBuffer |= BASE32_VALID_CHARS.IndexOf(str[charIndex++]) << bufferedBits;
					bufferedBits += 5;
				}
			}
			return result;
		}
	}
}
