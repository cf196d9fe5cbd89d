/*
 * A field attribute that describes which characters a string port accepts, and turns those
 * settings into an explicit character array. Letters and digits are allowed by default, with
 * letters limited to ASCII. Optional groups add space, punctuation and symbols, or control
 * characters. ExtraCharacters adds individual characters, and ExcludeCharacters removes characters
 * last, so an exclusion beats every other setting. The full Unicode scans make
 * GetAllowedCharacters costly when non-ASCII letters, special characters or control characters are
 * enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace CytaZa
{
    /// <summary>
    /// Marks a string field as "safe", requiring only certain characters, which the script port allows input in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class StrictStringAttribute : Attribute
    {
        /// <summary>
        /// With these defaults, only ASCII letters and digits are allowed.
        /// </summary>
        private bool allowLetters = true;
        private bool allowNumbers = true;
        private bool allowSpecial = false;
        private bool allowSpace = false;
        private bool allowControl = false;

        private bool onlyAsciiLetters = true;

        private string extraCharacters = null;
        private string excludeCharacters = null;


        public bool     AllowLetters        { get { return allowLetters; } set { allowLetters = value; } }
        public bool     AllowNumbers        { get { return allowNumbers; } set { allowNumbers = value; } }
        public bool     AllowSpecial        { get { return allowSpecial; } set { allowSpecial = value; } }
        public bool     AllowSpace          { get { return allowSpace; } set { allowSpace = value; } }
        public bool     AllowControl        { get { return allowControl; } set { allowControl = value; } }
        public bool     OnlyAsciiLetters    { get { return onlyAsciiLetters; } set { onlyAsciiLetters = value; } }
        public string   ExtraCharacters     { get { return extraCharacters; } set { extraCharacters = value; } }
        public string   ExcludeCharacters   { get { return excludeCharacters; } set { excludeCharacters = value; } }


        public StrictStringAttribute()
        {
        }

        /// <summary>
        /// OnlyAsciiLetters and the extra and exclude strings keep their defaults with this
        /// constructor.
        /// </summary>
        public StrictStringAttribute(bool allowLetters, bool allowNumbers, bool allowSpecial, bool allowSpace = false, bool allowControl = false)
        {
            this.allowLetters = allowLetters;
            this.allowNumbers = allowNumbers;
            this.allowSpecial = allowSpecial;
            this.allowSpace = allowSpace;
            this.allowControl = allowControl;
        }

        /// <summary>
        /// Groups are added in a fixed order: letters, digits, space, special, control, extras.
        /// Exclusions are applied last.
        /// </summary>
        public char[] GetAllowedCharacters()
        {
            List<char> characters = new List<char>();

            if (allowLetters)
            {
                if (onlyAsciiLetters)
                {
                    for (char ch = 'A'; ch <= 'Z'; ch++)
                        characters.Add(ch);

                    for (char ch = 'a'; ch <= 'z'; ch++)
                        characters.Add(ch);
                }
                else
                {
                    // Scans every UTF-16 code unit from the space character up to, but not
                    // including, U+FFFF. The strict less-than also stops the char counter from
                    // wrapping around to zero.
                    for (char ch = ' '; ch < UInt16.MaxValue; ch++)
                    {
                        if (Char.IsLetter(ch))
                            characters.Add(ch);
                    }
                }
            }

            if (allowNumbers)
            {
                for (char ch = '0'; ch <= '9'; ch++)
                    characters.Add(ch);
            }

            if (allowSpace)
            {
                characters.Add(' ');
            }

            if (allowSpecial)
            {
                // Tab and other whitespace count as special here. A plain space is skipped because
                // only AllowSpace controls it.
                for (char ch = '\0'; ch < UInt16.MaxValue; ch++)
                {
                    if (Char.IsPunctuation(ch) || Char.IsSeparator(ch) || Char.IsSymbol(ch) || Char.IsWhiteSpace(ch))
                    {
                        if (ch != ' ')
                            characters.Add(ch);
                    }
                }
            }

            if (allowControl)
            {
                // Characters such as tab are both whitespace and control characters, so with both
                // groups on they appear twice in the result.
                for (char ch = '\0'; ch < UInt16.MaxValue; ch++)
                {
                    if (Char.IsControl(ch))
                        characters.Add(ch);
                }
            }

            if (!String.IsNullOrEmpty(extraCharacters))
            {
                for (int i = 0; i < extraCharacters.Length; i++)
                {
                    char extraChar = extraCharacters[i];
                    // Extras are added only when not already present, so extras never create
                    // duplicates.
                    if (!characters.Contains(extraChar))
                        characters.Add(extraCharacters[i]);
                }
            }

            if (!String.IsNullOrEmpty(excludeCharacters))
            {
                // Removes every occurrence of each excluded character. For example, extra "_-"
                // with exclude "-" adds '_' and removes '-'.
                for (int i = 0; i < excludeCharacters.Length; i++)
                    characters.RemoveAll(c => c == excludeCharacters[i]);
            }

            return characters.ToArray();
        }
    }
}
