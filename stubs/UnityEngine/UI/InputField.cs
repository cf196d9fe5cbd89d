// Stand-in for the engine's UI InputField (with its older member names): the text as the engine
// validates, limits and shows it, the content type presets, focus, caret moves and the change and end
// events (no on-screen keyboard; nothing is drawn).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }
}

namespace UnityEngine.UI
{
    public partial class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }

        const string EmailSpecialCharacters = "!#$%&'*+-/=?^_`{|}~";

        string textValue = "";
        ContentType contentTypeValue;
        LineType lineTypeValue;
        InputType inputTypeValue;
        TouchScreenKeyboardType keyboardTypeValue;
        CharacterValidation characterValidationValue;
        bool allowInput, shouldActivateNextUpdate;
        string originalText = "";
        int caretPosition, caretSelectPosition;

        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public char asteriskChar { get; set; } = '*';
        public float caretBlinkRate { get; set; } = 0.85f;
        public int characterLimit { get; set; }
        public Color selectionColor { get; set; } = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        public bool shouldHideMobileInput { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChange { get; set; } = new OnChangeEvent();
        public OnValidateInput onValidateInput { get; set; }
        public bool isFocused { get { return allowInput; } }
        public bool wasCanceled { get; private set; }
        public bool multiLine { get { return lineType == LineType.MultiLineNewline || lineType == LineType.MultiLineSubmit; } }

        public ContentType contentType { get { return contentTypeValue; } set { contentTypeValue = value; EnforceContentType(); } }
        public LineType lineType
        {
            get { return lineTypeValue; }
            set { lineTypeValue = value; if (contentType != ContentType.Standard && contentType != ContentType.Autocorrected) contentTypeValue = ContentType.Custom; }
        }
        public InputType inputType { get { return inputTypeValue; } set { inputTypeValue = value; contentTypeValue = ContentType.Custom; } }
        public TouchScreenKeyboardType keyboardType { get { return keyboardTypeValue; } set { keyboardTypeValue = value; contentTypeValue = ContentType.Custom; } }
        public CharacterValidation characterValidation { get { return characterValidationValue; } set { characterValidationValue = value; contentTypeValue = ContentType.Custom; } }

        /// <summary>
        /// Setting the text drops NULs (and line breaks and tabs on a single line), passes each
        /// character through the validator, keeps to the character limit, then shows it and reports it.
        /// </summary>
        public string text
        {
            get { return textValue; }
            set
            {
                if (textValue == value) return;
                if (value == null) value = "";
                value = value.Replace("\0", string.Empty);
                if (lineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
                if (onValidateInput != null || characterValidation != CharacterValidation.None)
                {
                    textValue = "";
                    OnValidateInput validatorMethod = onValidateInput ?? Validate;
                    caretPosition = caretSelectPosition = value.Length;
                    int charactersToCheck = characterLimit > 0 ? Math.Min(characterLimit, value.Length) : value.Length;
                    for (int i = 0; i < charactersToCheck; ++i)
                    {
                        char c = validatorMethod(textValue, textValue.Length, value[i]);
                        if (c != 0) textValue += c;
                    }
                }
                else
                {
                    textValue = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
                }
                caretPosition = Math.Min(caretPosition, textValue.Length);
                caretSelectPosition = Math.Min(caretSelectPosition, textValue.Length);
                if (onValueChange != null) onValueChange.Invoke(textValue);
                UpdateLabel();
            }
        }

        protected char Validate(string text, int pos, char ch)
        {
            if (characterValidation == CharacterValidation.None || !enabled) return ch;
            if (characterValidation == CharacterValidation.Integer || characterValidation == CharacterValidation.Decimal)
            {
                bool cursorBeforeDash = pos == 0 && text.Length > 0 && text[0] == '-';
                if (!cursorBeforeDash)
                {
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0) return ch;
                    if (ch == '.' && characterValidation == CharacterValidation.Decimal && !text.Contains(".")) return ch;
                }
            }
            else if (characterValidation == CharacterValidation.Alphanumeric)
            {
                if (IsAsciiLetterOrDigit(ch)) return ch;
            }
            else if (characterValidation == CharacterValidation.Name)
            {
                char lastChar = text.Length > 0 ? text[Mathf.Clamp(pos, 0, text.Length - 1)] : ' ';
                if (char.IsLetter(ch))
                {
                    if (char.IsLower(ch) && lastChar == ' ') return char.ToUpper(ch);
                    if (char.IsUpper(ch) && lastChar != ' ' && lastChar != '\'') return char.ToLower(ch);
                    return ch;
                }
                if (ch == '\'' && lastChar != ' ' && lastChar != '\'' && !text.Contains("'")) return ch;
                if (ch == ' ' && lastChar != ' ' && lastChar != '\'') return ch;
            }
            else if (characterValidation == CharacterValidation.EmailAddress)
            {
                if (IsAsciiLetterOrDigit(ch)) return ch;
                if (ch == '@' && text.IndexOf('@') == -1) return ch;
                if (EmailSpecialCharacters.IndexOf(ch) != -1) return ch;
                if (ch == '.')
                {
                    char lastChar = text.Length > 0 ? text[Mathf.Clamp(pos, 0, text.Length - 1)] : ' ';
                    char nextChar = text.Length > 0 ? text[Mathf.Clamp(pos + 1, 0, text.Length - 1)] : '\n';
                    if (lastChar != '.' && nextChar != '.') return ch;
                }
            }
            return (char)0;
        }
        static bool IsAsciiLetterOrDigit(char ch) { return (ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9'); }

        void EnforceContentType()
        {
            switch (contentType)
            {
                case ContentType.Standard: Preset(lineTypeValue, InputType.Standard, TouchScreenKeyboardType.Default, CharacterValidation.None); break;
                case ContentType.Autocorrected: Preset(lineTypeValue, InputType.AutoCorrect, TouchScreenKeyboardType.Default, CharacterValidation.None); break;
                case ContentType.IntegerNumber: Preset(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.NumberPad, CharacterValidation.Integer); break;
                case ContentType.DecimalNumber: Preset(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.NumbersAndPunctuation, CharacterValidation.Decimal); break;
                case ContentType.Alphanumeric: Preset(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.ASCIICapable, CharacterValidation.Alphanumeric); break;
                case ContentType.Name: Preset(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.Default, CharacterValidation.Name); break;
                case ContentType.EmailAddress: Preset(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.EmailAddress, CharacterValidation.EmailAddress); break;
                case ContentType.Password: Preset(LineType.SingleLine, InputType.Password, TouchScreenKeyboardType.Default, CharacterValidation.None); break;
                case ContentType.Pin: Preset(LineType.SingleLine, InputType.Password, TouchScreenKeyboardType.NumberPad, CharacterValidation.Integer); break;
            }
        }
        void Preset(LineType line, InputType input, TouchScreenKeyboardType keyboard, CharacterValidation validation)
        {
            lineTypeValue = line; inputTypeValue = input; keyboardTypeValue = keyboard; characterValidationValue = validation;
        }

        void UpdateLabel()
        {
            if (placeholder != null) placeholder.enabled = string.IsNullOrEmpty(textValue);
            // The whole text is shown; Unity shows only the part that fits, around the caret.
            if (textComponent != null) textComponent.text = inputType == InputType.Password ? new string(asteriskChar, textValue.Length) : textValue;
        }

        /// <summary>The field takes focus on the next update, as the engine does.</summary>
        public void ActivateInputField()
        {
            // Unity also returns when the text component has no font; this stub only checks that
            // the component exists.
            if (textComponent == null || !IsActive() || !IsInteractable()) return;
            shouldActivateNextUpdate = true;
        }
        protected virtual void LateUpdate()
        {
            if (!shouldActivateNextUpdate) return;
            shouldActivateNextUpdate = false;
            if (isFocused) return;
            // Unity also selects the field in the event system and opens a touch keyboard where
            // one is supported; here only the flags change.
            allowInput = true;
            originalText = text;
            wasCanceled = false;
        }
        public void DeactivateInputField()
        {
            if (!allowInput) return;
            allowInput = false;
            if (placeholder != null) placeholder.enabled = string.IsNullOrEmpty(textValue);
            if (textComponent != null && IsInteractable())
            {
                // Nothing here sets wasCanceled to true; in Unity the Escape key does.
                if (wasCanceled) text = originalText;
                caretPosition = caretSelectPosition = 0;
                if (onEndEdit != null) onEndEdit.Invoke(textValue);
            }
        }

        public void MoveTextEnd(bool shift) { MoveCaret(text.Length, shift); }
        public void MoveTextStart(bool shift) { MoveCaret(0, shift); }
        void MoveCaret(int position, bool shift)
        {
            caretSelectPosition = position;
            if (!shift) caretPosition = position;
        }

        /// <summary>A screen point in the text component's local space, through the canvas camera unless the canvas is an overlay.</summary>
        public Vector2 ScreenToLocal(Vector2 screen)
        {
            Canvas theCanvas = textComponent != null ? textComponent.canvas : null;
            if (theCanvas == null) return screen;
            Transform t = textComponent.transform;
            Vector3 pos = Vector3.zero;
            if (theCanvas.renderMode == RenderMode.ScreenSpaceOverlay) pos = t.InverseTransformPoint(screen);
            else if (theCanvas.worldCamera != null)
            {
                Ray ray = theCanvas.worldCamera.ScreenPointToRay(screen);
                float along = Vector3.Dot(t.forward, ray.direction);
                float dist = along == 0f ? 0f : Vector3.Dot(t.forward, t.position - ray.origin) / along;
                pos = t.InverseTransformPoint(ray.GetPoint(dist));
            }
            return new Vector2(pos.x, pos.y);
        }
    }
}
