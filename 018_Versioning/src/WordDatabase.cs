/*
 * ScriptableObject that stores word entries with audio and sentence entries with narration data,
 * and looks both up by case-insensitive key. The serialized arrays become two dictionaries keyed
 * by upper-cased text, built in OnEnable or on the first lookup; GetNarratorText, GetPromptText
 * and GetWordAudio read through those maps and return false or null on a miss.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WordDatabase : ScriptableObject
{
    [SerializeField]
    string databaseKey;

    [SerializeField]
    WordEntry[] wordEntries;

    [SerializeField]
    SentenceEntry[] entries;

    Dictionary<string, WordEntry> wordMap;
    Dictionary<string, SentenceEntry> sentenceMap;

    public string DatabaseKey { get { return databaseKey; } }

    void OnEnable()
    {
        if (sentenceMap == null)
        {
            Initialize();
        }
    }

    /// <summary>
    /// Both maps are created together before filling, so a null check on either one tells whether
    /// this ran. A duplicate word or key, compared after upper-casing, makes Dictionary.Add throw.
    /// </summary>
    void Initialize()
    {
        if (sentenceMap == null)
        {
            wordMap = new Dictionary<string, WordEntry>();
            sentenceMap = new Dictionary<string, SentenceEntry>();

            if (wordEntries != null)
            {
                for (int i = 0; i < wordEntries.Length; i++)
                {
                    wordMap.Add(wordEntries[i].word.ToUpper(), wordEntries[i]);
                }
            }

            if (entries != null)
            {
                for (int i = 0; i < entries.Length; i++)
                {
                    sentenceMap.Add(entries[i].key.ToUpper(), entries[i]);
                }
            }
        }
    }

    /// <summary>
    /// Matched after upper-casing, so lookups ignore case.
    /// </summary>
    WordEntry GetWord(string word)
    {
        if (wordMap == null)
        {
            Initialize();
        }

        WordEntry entry;
        if (wordMap.TryGetValue(word.ToUpper(), out entry))
        {
            return entry;
        }

        return null;
    }

    SentenceEntry GetSentence(string key)
    {
        if (sentenceMap == null)
        {
            Initialize();
        }

        SentenceEntry entry;
        if (sentenceMap.TryGetValue(key.ToUpper(), out entry))
        {
            return entry;
        }

        return null;
    }

    public bool GetNarratorText(string key, out string text, out int keywordIndex, out float initialDelay, out float[] timing, out AudioClip[] audios, out int[] paramAudioIndex)
    {
        SentenceEntry entry = GetSentence(key);

        if (entry != null)
        {
            // Strips the [, ] and * markers from the text, e.g. "The [cat]* sat" becomes "The cat
            // sat".
            text = entry.text.Replace("[", string.Empty).Replace("]", string.Empty).Replace("*", string.Empty);
            keywordIndex = entry.keywordIndex;
            initialDelay = entry.initialNarratorDelay;
            timing = entry.wordNarratorTimes;
            audios = entry.narratorAudios;
            paramAudioIndex = entry.parameterAudioIndex;
            return true;
        }
        else
        {
            // On a miss every out value gets its empty default, with keywordIndex -1.
            text = null;
            keywordIndex = -1;
            initialDelay = 0;
            timing = null;
            audios = null;
            paramAudioIndex = null;
        }

        return false;
    }

    public bool GetPromptText(string key, out string word, out AudioClip promptAudio)
    {
        SentenceEntry entry = GetSentence(key);

        if (entry != null)
        {
            // A negative keywordIndex means no keyword, which falls through to the null outputs
            // and false.
            if(entry.keywordIndex >= 0)
            {
                int index = entry.keywordIndex;
                string[] words = entry.text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (index < words.Length)
                {
                    word = words[index];
                    promptAudio = entry.promptAudio;

                    // Remove any illegal characters
                    int wordLength = GetWordLength(word);

                    if (wordLength < word.Length)
                    {
                        word = word.Substring(0, wordLength);
                    }

                    return true;
                }
                else
                {
                    word = null;
                    promptAudio = null;
                }

                return false;
            }
        }

        word = null;
        promptAudio = null;

        return false;
    }

    public AudioClip GetWordAudio(string word)
    {
        WordEntry entry = GetWord(word);
        if (entry != null)
        {
            return entry.audio;
        }

        return null;
    }

    /// <summary>
    /// Returns the index of the first character that is neither a letter or digit nor one of [ ] *,
    /// or the full length when there is none; an empty string gives 0.
    /// </summary>
    public static int GetWordLength(string word)
    {
        int wordLength = -1;

        for (int k = 0; k < word.Length; k++)
        {
            if (!Char.IsLetterOrDigit(word[k]) && word[k] != '[' && word[k] != ']' && word[k] != '*')
            {
                wordLength = k;
                break;
            }
        }

        if (wordLength == -1)
        {
            wordLength = word.Length;
        }

        return wordLength;
    }

    [Serializable]
    class WordEntry
    {
        public string word;
        public AudioClip audio;
    }

    [Serializable]
    class SentenceEntry
    {
        public string key;

        public string text;

        /// <summary>
        /// Defaults to -1, meaning the sentence has no keyword for prompts.
        /// </summary>
        public int keywordIndex=-1;

        public float initialNarratorDelay;
        public float[] wordNarratorTimes;

        public AudioClip promptAudio;

        public AudioClip[] narratorAudios;

        public int[] parameterAudioIndex;
    }
}
