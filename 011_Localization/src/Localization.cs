using System;
using System.Collections.Generic;
using UnityEngine;

using Locale = System.Collections.Generic.Dictionary<string, string>;

namespace Localization
{
	public delegate void LocalizationCallback();

	public class Localization
	{
		private static bool localizationInitialized = false;
		public static bool LocalizationInitialized 
		{
			get { return localizationInitialized; }
			internal set { localizationInitialized = value; }
		}

		public static DateTime LastLocalizationChange { get; internal set; }

		private static LocalizationCallback languageLoadedInvoker = null;
		public static event LocalizationCallback LanguageLoaded
		{
			add
			{
                languageLoadedInvoker += value;
            }
			remove
			{
                languageLoadedInvoker -= value;
            }
        }

		public static string CurrentLanguageCode { 
			get 
			{ 
				if (localizationDatabase != null)
				{
					return localizationDatabase.LanguageCode;
				}
				return null;
			}
		}

		public static string CurrentLanguageName { 
			get 
			{ 
				if (localizationDatabase != null)
				{
					return localizationDatabase.LanguageName;
				}
				return null;
			}
		}

		/// <summary>
		/// Doubled braces escape themselves, so the id "start" renders as "{start}".
		/// </summary>
		private static string MissingLocalizationFormat = "{{{0}}}";

		private static Internal.LocalizationDatabase localizationDatabase = null;

		/// <summary>
		/// Sets default language to the static constructor.
		/// </summary>
		static Localization()
		{
			// The first touch of this class loads the saved or device language. Because SetDB runs
			// here, handlers added later miss this first event.
			String defaultLanguage = LanguageLoader.GetDefaultLanguage();
			LanguageLoader.SetLanguage(defaultLanguage);
		}
		
		/// <summary>
		/// Sets the localization database used to internal variable.
		/// </summary>
		/// <param name='database'>
		/// The Database; may be null
		/// </param>
		internal static void SetDB(Internal.LocalizationDatabase database)
		{
			localizationDatabase = database;
			
			// Passing null does not reset LocalizationInitialized; once true it stays true.
			if (localizationDatabase != null)
			{
				LocalizationInitialized = true;
			}

			// The behaviours compare this timestamp against their own stamps to notice a language
			// change.
			LastLocalizationChange = DateTime.Now;
			
			// The delegate is copied so that handlers removed during the call do not affect it. An
			// exception from one handler is logged and stops the handlers after it.
			LocalizationCallback callback = languageLoadedInvoker;
			if (callback != null)
			{
				try
				{
					callback();
				}
				catch(Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		/// <summary>
		/// Localizes the string using current language.
		/// </summary>
		/// <returns>
		/// Localized text
		/// </returns>
		/// <param name='stringID'>
		/// String ID
		/// </param>
		public static String LT(String stringID)
		{
			return LT(stringID, false);
		}

		/// <summary>
		/// Localizes the string using current language and escape sequences if multiline.
		/// </summary>
		/// <returns>
		/// Localized text
		/// </returns>
		/// <param name='stringID'>
		/// String ID.
		/// </param>
		/// <param name='isMultiLine'>
		/// Should all text be formatted to multiple lines; will escape '\n' -> ENTER and '\t' -> TAB 
		/// </param>
		public static String LT(String stringID, bool isMultiLine)
		{
			if (localizationDatabase != null)
			{
				String localizedStr = "";
				bool found = localizationDatabase.GetLocalized(stringID, out localizedStr);
								
				// An empty translation counts as missing, so it also gives "{id}".
				if (found && localizedStr.Length > 0)
				{
					if (isMultiLine)
						return localizedStr.Replace("\\n", "\n").Replace("\\t", "\t");
					else
						return localizedStr;
				}
			}

			return String.Format(MissingLocalizationFormat, stringID);
		}
		
		/// <summary>
		/// Localizes the string using current language and escape sequences if multiline.
		/// </summary>
		/// <returns>
		/// Localized text
		/// </returns>
		/// <param name='stringID'>
		/// String ID.
		/// </param>
		/// <param name='isMultiLine'>
		/// Should all text be formatted to multiple lines; will escape '\n' -> ENTER and '\t' -> TAB 
		/// </param>
		public static String LT(String stringID, bool isMultiLine, params object[] args)
		{
			if (localizationDatabase != null)
			{
				String localizedStr = "";
				bool found = localizationDatabase.GetLocalized(stringID, out localizedStr);
				
				if (found && localizedStr.Length > 0)
				{
					if (isMultiLine)
						return String.Format(localizedStr.Replace("\\n", "\n").Replace("\\t", "\t"), args);
					else
						return String.Format(localizedStr, args);
				}
			}

			return String.Format(MissingLocalizationFormat, stringID);

		}
	}
}
