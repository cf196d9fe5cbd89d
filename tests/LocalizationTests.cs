/*
 * Checks the language loader and lookups directly. It covers loading a language by code, the
 * braces fallback for unknown ids, argument formatting with escaped line breaks, and a failed
 * switch. It also covers the default language taken from the stored preference or the system
 * language, and the UI text behaviour.
 */
using System.IO;
using Localization;
using Localization.Behaviours;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class LocalizationTests : Scene
    {
        [Fact]
        public void LanguageFileIsLoadedAndLookedUp()
        {
            // The code is accepted in any case and stored lowercased; the language name and the
            // "SetLang" preference are updated with it.
            Assert.True(LanguageLoader.SetLanguage("EN"));
            Assert.Equal("en", Localization.Localization.CurrentLanguageCode);
            Assert.Equal("English", Localization.Localization.CurrentLanguageName);
            Assert.Equal("{no.such.id}", Localization.Localization.LT("no.such.id"));
            Assert.Equal("en", PlayerPrefs.GetString("SetLang"));
        }

        [Fact]
        public void ArgumentsAndMultiLineAreApplied()
        {
            string file = Path.Combine(Resources.Root, "Localization", "localization-xx.txt");
            // The first line holds the code and the name. In the file, the text holds a backslash
            // followed by n, not a line break.
            File.WriteAllText(file, "xx|Test\nhello|Hello {0}!\\nBye\n");
            try
            {
                Assert.True(LanguageLoader.SetLanguage("xx"));
                Assert.Equal("Hello {0}!\\nBye", Localization.Localization.LT("hello"));
                // With true, the {0} placeholder is filled and the backslash-n becomes a real
                // newline; with false, only the argument is applied.
                Assert.Equal("Hello Ann!\nBye", Localization.Localization.LT("hello", true, "Ann"));
                Assert.Equal("Hello Ann!\\nBye", Localization.Localization.LT("hello", false, "Ann"));
            }
            finally { File.Delete(file); LanguageLoader.SetLanguage("en"); }
        }

        [Fact]
        public void MissingLanguageFailsAndPreferenceChoosesDefault()
        {
            LanguageLoader.SetLanguage("en");
            Assert.False(LanguageLoader.SetLanguage("zz"));
            // A failed switch clears the current language code, so every lookup returns its id in
            // braces. LanguageLoader.CurrentLanguage still reports the last successful code.
            Assert.Null(Localization.Localization.CurrentLanguageCode);
            Assert.Equal("{any}", Localization.Localization.LT("any"));
            Assert.Equal("en", LanguageLoader.CurrentLanguage);

            PlayerPrefs.DeleteAll();
            Application.systemLanguage = SystemLanguage.German;
            // With the preferences cleared, the system language decides and the code comes back
            // uppercase; a stored preference wins and comes back lowercased.
            Assert.Equal("DE", LanguageLoader.GetDefaultLanguage());
            PlayerPrefs.SetString("SetLang", "FI");
            Assert.Equal("fi", LanguageLoader.GetDefaultLanguage());
            Application.systemLanguage = SystemLanguage.English;
        }

        [Fact]
        public void LocalizedUITextShowsTextAfterFrames()
        {
            LanguageLoader.SetLanguage("en");
            GameObject go = new GameObject("label");
            go.AddComponent<Text>();
            LocalizedUIText localized = go.AddComponent<LocalizedUIText>();
            // The id "en" resolves to "English", the same text CurrentLanguageName reports for
            // that file.
            Set(localized, "sourceText", "en");
            Frames(1);
            Assert.Equal("English", go.GetComponent<Text>().text);
        }
    }
}
