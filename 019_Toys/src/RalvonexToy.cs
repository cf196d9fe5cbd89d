namespace Toys
{
	/// <summary>
	/// Layout of a Ralvonex toy code.
	/// </summary>
	internal static class RalvonexToy
	{
		/// <summary>
		/// The top two bits of a code, which legacy lookups ignore.
		/// </summary>
		public const uint LegacyCodeBitmask = 0xC0000000;
	}
}
