/*
 * Loads a language's definition from a Resources text asset, builds a LocalizationDatabase from it
 * and hands it to Localization, saving the chosen code in PlayerPrefs. GetDefaultLanguage prefers
 * the saved code, then the system language, then 'en'. Localization's static constructor passes
 * that choice to SetLanguage.
 */
using System;
using Localization.Internal;
using UnityEngine;

namespace Localization
{
	public static class LanguageLoader
	{
		public const string DefaultLanguageCode = "en";

		private static string currentLanguageCode = DefaultLanguageCode;

		private const string LanguagePrefKey = "SetLang";
		
		public static string CurrentLanguage { get { return currentLanguageCode; } }
		
		public static bool SetLanguage(string languageCode)
		{
			// Null or empty becomes 'en'; codes are lower-cased, so 'DE' loads
			// Resources/Localization/localization-de.
			if (languageCode == null || languageCode.Length == 0)
			{
				languageCode = DefaultLanguageCode;
			}
			
			languageCode = languageCode.ToLower();
			
			TextAsset localizationDefinition = Resources.Load(String.Format("Localization/localization-{0}", languageCode)) as TextAsset;

			if (localizationDefinition != null)
			{
				LocalizationDatabase db = new LocalizationDatabase();
				db.LoadLocalizationDefinition(localizationDefinition.text);

				// Localization's static constructor loads the default language on first use; it runs
				// here, before the new code is set, so that it does not set the code back.
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Localization).TypeHandle);

				currentLanguageCode = languageCode;
				
				Localization.SetDB(db);
				
				// The text has already been parsed, so the asset can be released.
				Resources.UnloadAsset(localizationDefinition);
				
				// The saved code is what GetDefaultLanguage returns on later runs.
				PlayerPrefs.SetString(LanguagePrefKey, languageCode);
				PlayerPrefs.Save();
				
				return true;
			}
			else
			{
				// A failed load clears the database, so LT returns '{id}' for every ID;
				// currentLanguageCode keeps its old value.
				Localization.SetDB(null);
				Debug.LogWarning(String.Format("Unable to set localization to language code [{0}]: localization file not found!", languageCode));
				return false;
			}
		}

		public static String GetDefaultLanguage()
		{
			if (PlayerPrefs.HasKey(LanguagePrefKey))
			{
				return PlayerPrefs.GetString(LanguagePrefKey).ToLower();
			}
			String systemLanguage = Location.GetLanguageCode(Application.systemLanguage);
			if (systemLanguage == null)
			{
				systemLanguage = DefaultLanguageCode;
			}
			return systemLanguage;
		}
	}
}
