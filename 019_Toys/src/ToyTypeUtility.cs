using System;
using UnityEngine;

namespace Toys {
	/// <summary>
	/// Utility class that provides <see cref="Toys.ToyType"/> conversion and string methods.
	/// </summary>
	public static class ToyTypeUtility {
		/// <summary>
		/// Retrieves the <see cref="Toys.ToyType"/> as a lower-case string suitable for
		/// NDEF text record payloads and other text-based data.
		/// </summary>
		/// <param name="type"><see cref="Toys.ToyType"/> to convert to string.</param>
		/// <returns>Lower-cased, non-upper string representing the <see cref="Toys.ToyType"/>.</returns>
		public static string ToyTypeString(ToyType type) {
			// Enum names are upper case, so "LETTER_A" becomes "letter_a"; StringToyType reverses
			// this by upper-casing.
			return type.ToString().ToLowerInvariant();
		}

		/// <summary>
		/// Converts a string value to the corresponding <see cref="Toys.ToyType"/> value.
		/// </summary>
		/// <param name="type">Uppered or lower-cased type string.</param>
		/// <returns>A valid <see cref="Toys.ToyType"/>.</returns>
		/// <exception cref="System.ArgumentException">Throws an exception if the string was not valid enumerant(s).</exception>
		/// <exception cref="System.NullReferenceException">Throws an exception if the string was null.</exception>
		public static ToyType StringToyType(string type) {
			// Throws ArgumentException for a name that is not a member and NullReferenceException
			// for null, as documented above.
			return (ToyType) Enum.Parse(typeof(ToyType), type.ToUpperInvariant());
		}
	}
}
