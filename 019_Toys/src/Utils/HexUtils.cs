using System;

namespace Utils
{
	public static class HexUtils
	{
		/// <summary>
		/// Writes the bytes as hexadecimal text, two digits per byte.
		/// </summary>
		public static string BytesToHex(byte[] bytes)
		{
			return Convert.ToHexString(bytes);
		}
	}
}
