/*
 * Drives the localization scripting nodes through one-stage scripts built from node text, and
 * checks the UI text, text mesh and sprite behaviours as the language changes. Entry and Action
 * chain nodes by id, each pointing its onEvent or onFinished port at the next id. Run wraps the
 * nodes in a stage and starts a ScriptComponent on them. Expected values come from the language
 * files the tests load, where the id "greeting" reads "Hello!" in English and "Hallo!" in German.
 */
using System.Linq;
using CytaZa;
using Localization;
using Localization.Behaviours;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class LocalizationNodeTests : Scene
    {
        /// <summary>
        /// Prefixes the node type with the Localization.Nodes namespace and appends an onFinished
        /// port naming id + 1, so a run of Action calls with consecutive ids forms one chain; for
        /// example, Action(2, ...) continues at node 3.
        /// </summary>
        static string Action(int id, string node, params string[] props)
        {
            return Node(id, "Localization.Nodes." + node, props.Concat(new[] { "'onFinished':'" + (id + 1) + "'" }).ToArray());
        }

        /// <summary>Runs the nodes as a one-stage script in a ScriptComponent.</summary>
        static void Run(params string[] nodes)
        {
            string text = "<script>\n<stage index=0 name=\"S\">\n" + string.Concat(nodes) + "</stage>\n</script>\n";
            GameObject go = new GameObject("localization");
            // The object stays inactive while the private script field is set, so the component's
            // start-up on SetActive(true) already sees the script.
            go.SetActive(false);
            Set(go.AddComponent<ScriptComponent>(), "script", new ScriptBrowser { scriptAsset = new TextAsset(text) { name = "localization" } });
            go.SetActive(true);
        }

        /// <summary>
        /// Node 1 is the stage entry point; its onEvent hands control to the node whose id is
        /// first.
        /// </summary>
        static string Entry(int first) { return Node(1, "CytaZa.StageEntrypointScriptEvent", "'onEvent':'" + first + "'"); }

        [Fact]
        public void SetLanguageSwitchesLookupsAndReportsIt()
        {
            // The first use of Localization (a fresh load of the game's assembly) sets and reports the language.
            System.Type loader = new System.Runtime.Loader.AssemblyLoadContext("first use").LoadFromAssemblyPath(typeof(LanguageLoader).Assembly.Location).GetType("Localization.LanguageLoader");
            // SetLanguage returns a bool, and only a true result lets CurrentLanguage be compared;
            // otherwise the null fails the assertion. A type loaded in its own load context has
            // its own static state, so this first use leaves the test's own Localization statics
            // untouched.
            Assert.Equal("de", loader.GetMethod("SetLanguage").Invoke(null, new object[] { "de" }) is true ? loader.GetProperty("CurrentLanguage").GetValue(null) : null);
            // Each action is followed by a Print of one of its output ports: ids 2 to 13 alternate
            // between action and print, and node 14 ends the stage.
            Run(Entry(2), Action(2, "LocalizationSetLanguage", "'languageCode':'DE'"), Print(3, "link(2:result)", 4),
                Action(4, "LocalizationGetCurrentLanguage"), Print(5, "link(4:languageCode)", 6),
                Action(6, "LocalizationLocalizeText", "'stringID':'greeting'"), Print(7, "link(6:result)", 8),
                Action(8, "LocalizationSetLanguage", "'languageCode':'zz'"), Print(9, "link(8:result)", 10),
                Action(10, "LocalizationLocalizeText", "'stringID':'greeting'"), Print(11, "link(10:result)", 12),
                Action(12, "LocalizationGetDefaultLanguage"), Print(13, "link(12:languageCode)", 14), Node(14, "CytaZa.StageExitScriptAction"));
            Frames(2);
            // Setting "DE" reports "de", so the code is stored lowercased. The failed switch to
            // "zz" logs its error before its False result, and the lookup after it falls back to
            // the id in braces. The default language is still "de" because the failed switch left
            // the stored preference alone, as the next assertion checks.
            Assert.Equal(new[] { "True", "de", "Hallo!", "Unable to set localization to language code [zz]: localization file not found!", "False", "{greeting}", "de" }, Log);
            Assert.Equal("de", PlayerPrefs.GetString("SetLang"));
        }

        [Fact]
        public void LanguageChangedEventFiresOnTheNextUpdate()
        {
            Run(Node(1, "CytaZa.StageEntrypointScriptEvent"), Node(2, "Localization.Nodes.LocalizationLanguageChanged", "'onEvent':'3'"), Print(3, "link(2:languageCode)", 4),
                Node(4, "CytaZa.StageExitScriptAction"));
            // Two frames with no language change produce no output, so the event node does not
            // fire just because the stage started.
            Frames(2);
            Assert.Empty(Log);
            LanguageLoader.SetLanguage("de");
            // A change made outside the script reaches the event node within two frames, and the
            // node prints the new code.
            Frames(2);
            Assert.Equal(new[] { "de" }, Log);
        }

        [Fact]
        public void LocalizedUITextFollowsTheLanguage()
        {
            LanguageLoader.SetLanguage("en");
            GameObject go = new GameObject("label");
            Text text = go.AddComponent<Text>();
            Set(go.AddComponent<LocalizedUIText>(), "sourceText", "greeting");
            // One frame lets the component fill the Text from the current language.
            Frames(1);
            Assert.Equal("Hello!", text.text);
            LanguageLoader.SetLanguage("de");
            // After the switch to German, one frame is enough for the label to follow.
            Frames(1);
            Assert.Equal("Hallo!", text.text);
        }

        [Fact]
        public void LocalizedTextMeshFollowsTheLanguage()
        {
            LanguageLoader.SetLanguage("de");
            GameObject go = new GameObject("sign");
            TextMesh mesh = go.AddComponent<TextMesh>();
            go.AddComponent<LocalizedTextMesh>().SourceText = "greeting";
            // No frame runs before this check: setting SourceText applies the lookup at once.
            Assert.Equal("Hallo!", mesh.text);
            LanguageLoader.SetLanguage("en");
            Frames(1);
            Assert.Equal("Hello!", mesh.text);
        }

        [Fact]
        public void LocalizedSpriteFollowsTheLanguageElseTheDefault()
        {
            LanguageLoader.SetLanguage("en");
            Sprite en = new Sprite { name = "flag-en" }, de = new Sprite { name = "flag-de" }, other = new Sprite { name = "flag" };
            GameObject go = new GameObject("flag");
            // The object is inactive while the private sprites and defaultSprite fields are set,
            // so the component sees them when it is activated.
            go.SetActive(false);
            LocalizedSprite localized = go.AddComponent<LocalizedSprite>();
            Set(localized, "sprites", new[] { new LocalizedSprite.LocalSprite { sprite = en, locale = "en" }, new LocalizedSprite.LocalSprite { sprite = de, locale = "de" } });
            Set(localized, "defaultSprite", other);
            go.SetActive(true);
            Frames(1);
            // The entry whose locale matches the current language "en" is the one shown.
            Assert.Same(en, go.GetComponent<SpriteRenderer>().sprite);
            LanguageLoader.SetLanguage("de");
            Frames(1);
            Assert.Same(de, go.GetComponent<SpriteRenderer>().sprite);
            LanguageLoader.SetLanguage("zz");
            Frames(1);
            // No entry has locale "zz", so the default sprite is chosen; here it is read from the
            // component's Sprite property rather than from the renderer.
            Assert.Same(other, localized.Sprite);
        }
    }
}
