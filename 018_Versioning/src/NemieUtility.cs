using System.Collections.Generic;

/// <summary>
/// Utility methods.
/// </summary>
public static class NemieUtility {
	/// <summary>
	/// Random the specified items.
	/// </summary>
	/// <param name="items">Items.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static T Random<T>( T[] items ) {
		// Null or empty input returns default(T): null for reference types, zero for numbers.
		if( items != null && items.Length > 0 ) {
			if( items.Length > 1 ) {
				// Unity's int Range excludes the upper bound, so i stays within 0..Length-1.
				int i = UnityEngine.Random.Range( 0, items.Length );
				return items[i];
			}
			else
				return items[0];
		}
		return default(T);
	}

	/// <summary>
	/// Random the specified items.
	/// </summary>
	/// <param name="items">Items.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static T Random<T>( List<T> items ) {
		// Null or empty input returns default(T), as in the array overload.
		if( items != null && items.Count > 0 ) {
			if( items.Count > 1 ) {
				int i = UnityEngine.Random.Range( 0, items.Count );
				return items[i];
			}
			else
				return items[0];
		}
		return default(T);
	}

	/// <summary>
	/// Checks if <paramref name="str"/> contains the character <c>c</c>.
	/// </summary>
	/// <returns><c>true</c>, if <paramref name="str"/> contains <c>c</c>, <c>false</c> otherwise.</returns>
	/// <param name="str">String (can be null).</param>
	/// <param name="c">Character.</param>
	public static bool StringContains( string str, char c ) {
		// A null string counts as not containing the character.
		if( str != null ) {
			for( int i = 0; i < str.Length; ++i ) {
				if( str[i] == c )
					return true;
			}
		}
		return false;
	}
}
