/*
 * Holds one language's string table, mapping string IDs to localized text, plus the language code
 * and name. LoadLocalizationDefinition parses text with one entry per line, split at '|'. The
 * first line's two fields give the code and name and are also stored as an entry, so looking up
 * the code yields the language name, which DebugLogContent and ToString use. Other members read,
 * add, overwrite or rename entries.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Locale = System.Collections.Generic.Dictionary<string, string>;

namespace Localization.Internal
{
	internal class LocalizationDatabase
	{
		public static char StringDelimiter = '\n';
		public static char LocalizationDelimiter = '|';
		
		// StringID -> String
		private Locale localizedStrings = new Locale();
		
		public string[] LocalizedValues
		{
			get
			{
				// Returns a copy, so callers can't change the table through it.
				string[] res = new string[localizedStrings.Values.Count];
				localizedStrings.Values.CopyTo(res, 0);
				return res;
			}
		}

		private string languageID;
		public string LanguageCode {
			get{return languageID;}
			internal set{ languageID = value;}
		}

		private string languageName;
		public string LanguageName {
			get{return languageName;}
			internal set{ languageName = value;}
		}

		public void ReplaceId(String oldId, String newId)
		{
			if (oldId == newId)
			{
				return;
			}
			// Renaming does nothing when oldId is absent or newId already exists, so an existing
			// entry is never overwritten.
			if (localizedStrings.ContainsKey(oldId) && !localizedStrings.ContainsKey(newId))
			{
				localizedStrings.Add(newId, localizedStrings[oldId]);
				localizedStrings.Remove(oldId);
			}
		}

		public bool GetLocalized(String id, out String result)
		{
			// A null key would make the dictionary throw, so a null ID reports not found with an
			// empty result.
			if (id == null)
			{
				result = "";
				return false;
			}

			return localizedStrings.TryGetValue(id, out result);
		}
		
		public void SetLocalized(String id, String localized)
		{
			if (localizedStrings.ContainsKey(id))
			{
				localizedStrings[id] = localized;
			}
			else
			{
				localizedStrings.Add(id, localized);
			}
		}

		public void LoadLocalizationDefinition(String definition)
		{
			String[] lines = definition.Split(StringDelimiter);

			for (int i = 0; i < lines.Length; i++)
			{
				String line = lines[i];
				String[] fields = line.Split(LocalizationDelimiter);
				// Lines with fewer than two fields, such as blank lines, are skipped; fields after
				// the second are ignored, e.g. 'a|b|c' stores 'b' under 'a'.
				if (fields.Length > 1)
				{
					if (i == 0)
					{
						LanguageCode = fields[0];
						LanguageName = fields[1];
					}
					
					if (!localizedStrings.ContainsKey(fields[0]))
					{
						// Only the value is trimmed, which also drops a trailing carriage return
						// left when CRLF text is split at '\n'; the key keeps any surrounding
						// spaces.
						localizedStrings.Add(fields[0], fields[1].Trim());
					}
					else
					{
						// The first occurrence of an ID is kept.
						Debug.LogWarning(String.Format("[{0}]: Duplicate localization entry: '{1}' ... Ignoring.", languageID, fields[0]));
					}
				}
			}
		}

		public void DebugLogContent()
		{
			string langIdName = "";
			string langName = LanguageCode;
			if (GetLocalized(languageID, out langIdName))
			{
				langName = langIdName;
			}
			Debug.Log(String.Format("{0} contains {1} localized strings.", langName, localizedStrings.Values.Count));
			foreach (KeyValuePair<String, String> localized in localizedStrings)
			{
				Debug.Log(String.Format("{0}::{1}",localized.Key, localized.Value));
			}
		}

		public override string ToString ()
		{
			String langNameStr = "unknown language";
			if (!GetLocalized(LanguageCode, out langNameStr))
				langNameStr = LanguageCode;
			return langNameStr;
		}
	}
}
