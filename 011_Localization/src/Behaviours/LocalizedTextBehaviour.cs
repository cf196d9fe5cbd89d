/*
 * Base for components that show the localized string for sourceText; subclasses get each result
 * through LocalizedTextUpdate and write it to their own text component. Setting SourceText fetches
 * again at once. Start fetches if nothing has been fetched yet, and Update fetches again when
 * Localization's last-change time is later than lastTextUpdate.
 */
using System;
using UnityEngine;

namespace Localization.Behaviours
{
	[AddComponentMenu("")]
	public abstract class LocalizedTextBehaviour: MonoBehaviour
	{
		[SerializeField, Tooltip("Localized text ID.")]
		private string sourceText;

		[Tooltip("Should this text have multiple lines.")]
		public bool IsMultiLine = false;
		
		private DateTime lastTextUpdate = DateTime.MinValue;

		protected abstract void LocalizedTextUpdate(string newText);

		public string SourceText
		{
			get{ return sourceText;}
			set
			{
				sourceText = value;
				UpdateLocalizedText();
			}
		}

		public string LocalizedText{get; private set;}
		
		protected void Start()
		{
			if (lastTextUpdate == DateTime.MinValue)
			{
				UpdateLocalizedText();
			}
		}
		
		protected void Update()
		{
			if (DateTime.Compare(Localization.LastLocalizationChange, lastTextUpdate) > 0)
			{
				UpdateLocalizedText();
			}
		}

		private void UpdateLocalizedText()
		{
			String localizedString = Localization.LT(sourceText, IsMultiLine);
			this.LocalizedText = localizedString;
			// Until a database has loaded, lastTextUpdate stays at MinValue, so Start and Update
			// treat the text as never fetched.
			if (Localization.LocalizationInitialized)
				lastTextUpdate = DateTime.Now;
			
			LocalizedTextUpdate(this.LocalizedText);
		}
	}
}
