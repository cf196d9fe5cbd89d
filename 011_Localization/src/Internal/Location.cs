/*
 * Maps Unity's SystemLanguage values to two-letter uppercase codes. SetLanguage lower-cases the
 * result before building the resource path; for example, German gives DE and loads
 * localization-de.
 */
using UnityEngine;

namespace Localization.Internal
{
	internal static class Location
	{
		public static string GetLanguageCode(SystemLanguage language)
		{
			switch (language)
			{
				case SystemLanguage.Afrikaans: return "AF";
				case SystemLanguage.Belarusian: return "BE";
				case SystemLanguage.Bulgarian: return "BG";
				case SystemLanguage.Catalan: return "CA";
				// All three Chinese variants share one code, so they load the same file.
				case SystemLanguage.Chinese:
				case SystemLanguage.ChineseSimplified:
				case SystemLanguage.ChineseTraditional: return "ZH";
				case SystemLanguage.Czech: return "CS";
				case SystemLanguage.Danish: return "DA";
				case SystemLanguage.Dutch: return "NL";
				case SystemLanguage.English: return "EN";
				case SystemLanguage.Estonian: return "ET";
				case SystemLanguage.Faroese: return "FO";
				case SystemLanguage.Finnish: return "FI";
				case SystemLanguage.French: return "FR";
				case SystemLanguage.German: return "DE";
				case SystemLanguage.Greek: return "EL";
				// Hebrew and Indonesian use IW and IN, not HE and ID, so their files must be named
				// with those codes.
				case SystemLanguage.Hebrew: return "IW";
				case SystemLanguage.Hungarian: return "HU";
				case SystemLanguage.Icelandic: return "IS";
				case SystemLanguage.Indonesian: return "IN";
				case SystemLanguage.Italian: return "IT";
				case SystemLanguage.Japanese: return "JA";
				case SystemLanguage.Korean: return "KO";
				case SystemLanguage.Latvian: return "LV";
				case SystemLanguage.Lithuanian: return "LT";
				case SystemLanguage.Norwegian: return "NO";
				case SystemLanguage.Polish: return "PL";
				case SystemLanguage.Portuguese: return "PT";
				case SystemLanguage.Romanian: return "RO";
				case SystemLanguage.Russian: return "RU";
				case SystemLanguage.Slovak: return "SK";
				case SystemLanguage.Slovenian: return "SL";
				case SystemLanguage.Spanish: return "ES";
				case SystemLanguage.Swedish: return "SV";
				case SystemLanguage.Thai: return "TH";
				case SystemLanguage.Turkish: return "TR";
				case SystemLanguage.Ukrainian: return "UK";
				// Unknown and every unlisted language give null, which GetDefaultLanguage replaces
				// with the default code.
				case SystemLanguage.Unknown: return null;
				case SystemLanguage.Vietnamese: return "VI";
			}
			
			return null;
		}
	}
}
