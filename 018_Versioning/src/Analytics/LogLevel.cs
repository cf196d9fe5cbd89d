/*
 * Declares the Analytics log severity levels, from None to Info.
 */
namespace Analytics
{
	public enum LogLevel
	{
		None,
		Error,
		Warning,
		Info,
	}
}
