/*
 * Exposes a constant true flag for localized device UI under an OptionalPackage attribute.
 */
using RenroFen.Helpers;

[OptionalPackage("RenroFen.Localized")]
public static class RenroFenLocalizationEnabler
{
	public const  bool		LocalizedDeviceUI			= true;
}
