using System;
using UnityEngine;
using Localization;

namespace Localization
{
	/// <summary>
	/// Localized text. You can use this class to localize your own scripts.
	/// 
	/// Whenever localization changes, it'll refetch the text on the next
	/// Text getter call so it should be just as easy to use as standard strings.
	/// </summary>
	public class LocalizedText
	{
		/// <summary>
		/// Gets or sets the ID of the text to be localized.
		/// </summary>
		/// <value>
		/// The ID of the text to be localized.
		/// </value>
		public string SourceText {get;set;}

		private DateTime lastTextUpdate = DateTime.MinValue;
		
		// Cache the previous value so that we don't have to fetch it from localization each time...
		private string localizedCache = "";
		
		public LocalizedText(String sourceText)
		{
			SourceText = sourceText;
			localizedCache = Localization.LT(SourceText);
			lastTextUpdate = DateTime.Now;
		}

		/// <summary>
		/// Refetches at once, for example after SourceText is changed, since its setter does not
		/// refresh.
		/// </summary>
		public void ForceRefetchCache()
		{
			localizedCache = Localization.LT(SourceText);
			lastTextUpdate = DateTime.Now;
		}

		/// <summary>
		/// Gets the text.
		/// </summary>
		/// <value>
		/// Localized text
		/// </value>
		public string Text 
		{
			get
			{
				string localizedString = localizedCache; // until localization is initialized, return the cached value...
				// The cache is refetched only after a language change newer than the last fetch.
				if (DateTime.Compare(Localization.LastLocalizationChange, lastTextUpdate) > 0)
				{
					localizedString = Localization.LT(SourceText);
					localizedCache = localizedString;
					// Before any database loads, the stamp stays behind so that each call retries.
					// The constructor, however, stamps the current time regardless.
					if (Localization.LocalizationInitialized)
						lastTextUpdate = DateTime.Now;
				}
				return localizedString;
			}
		}
	}
}
