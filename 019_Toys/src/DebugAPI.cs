/*
 * Exposes debug toy registration, by encoded string or 32-bit code, forwarding both overloads to
 * the internal toy database.
 */
namespace Toys
{
	public static class DebugAPI
	{
		public static bool RegisterDebugToy(ToyType toyType, string toyCode)
		{
			return ToyDatabase.RegisterDebugToy(toyType, toyCode);
		}

		public static bool RegisterDebugToy(ToyType toyType, uint toyCode)
		{
			return ToyDatabase.RegisterDebugToy(toyType, toyCode);
		}
	}
}
