/*
 * Exposes members of a UnityEngine.UI.InputField as script actions, following the same pattern.
 * Each reads the field from its port and guards against a missing or destroyed component. It then
 * copies one property to a result port, invokes one method, or assigns one property from a second
 * port, and finishes with SetAsDone on every path. Most getters fall back to the result type's
 * default when the field is missing, but asteriskChar falls back to '*' and selectionColor to
 * Color.clear. Reference-typed results such as events, text and components become null. Method
 * actions with arguments read them before the null check, while setters read their value only when
 * a field exists.
 */
namespace CytaZa
{
	public sealed class InputFieldGetAsteriskChar : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<char> result = new OutputPort<char>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				result.Value = value.asteriskChar;
			}
			else
			{
				// Falls back to '*' instead of default(char), which is '\0', so a missing field
				// still reports a printable mask character. A caller cannot tell this apart from a
				// field whose mask really is '*'.
				result.Value = '*';
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldGetCaretBlinkRate : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<float> result = new OutputPort<float>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				result.Value = value.caretBlinkRate;
			}
			else
			{
				// Reports 0 for a missing field, a rate the field itself can also hold.
				result.Value = default(float);
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldGetCharacterLimit : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<int> result = new OutputPort<int>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				result.Value = value.characterLimit;
			}
			else
			{
				// In Unity's InputField a characterLimit of 0 means no limit, so this fallback
				// makes a missing field read the same as an unlimited one.
				result.Value = default(int);
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldGetCharacterValidation : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<UnityEngine.UI.InputField.CharacterValidation> result = new OutputPort<UnityEngine.UI.InputField.CharacterValidation>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				result.Value = value.characterValidation;
			}
			else
			{
				// The enum's zero-valued member stands in for a missing field; the content type,
				// input type, keyboard type and line type getters below use the same rule.
				result.Value = default(UnityEngine.UI.InputField.CharacterValidation);
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldGetContentType : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<UnityEngine.UI.InputField.ContentType> result = new OutputPort<UnityEngine.UI.InputField.ContentType>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				result.Value = value.contentType;
			}
			else
			{
				result.Value = default(UnityEngine.UI.InputField.ContentType);
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldGetInputType : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<UnityEngine.UI.InputField.InputType> result = new OutputPort<UnityEngine.UI.InputField.InputType>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				result.Value = value.inputType;
			}
			else
			{
				result.Value = default(UnityEngine.UI.InputField.InputType);
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldGetIsFocused : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<bool> result = new OutputPort<bool>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				result.Value = value.isFocused;
			}
			else
			{
				// A missing field reads as unfocused, indistinguishable from a present field that
				// lacks focus.
				result.Value = default(bool);
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldGetKeyboardType : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<UnityEngine.TouchScreenKeyboardType> result = new OutputPort<UnityEngine.TouchScreenKeyboardType>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				result.Value = value.keyboardType;
			}
			else
			{
				result.Value = default(UnityEngine.TouchScreenKeyboardType);
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldGetLineType : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<UnityEngine.UI.InputField.LineType> result = new OutputPort<UnityEngine.UI.InputField.LineType>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				result.Value = value.lineType;
			}
			else
			{
				result.Value = default(UnityEngine.UI.InputField.LineType);
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldGetMultiLine : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<bool> result = new OutputPort<bool>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				result.Value = value.multiLine;
			}
			else
			{
				result.Value = default(bool);
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldGetOnEndEdit : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<UnityEngine.UI.InputField.SubmitEvent> result = new OutputPort<UnityEngine.UI.InputField.SubmitEvent>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				result.Value = value.onEndEdit;
			}
			else
			{
				// A null result means no field was available, so downstream nodes must check it
				// before adding listeners.
				result.Value = null;
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldGetOnValidateInput : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<UnityEngine.UI.InputField.OnValidateInput> result = new OutputPort<UnityEngine.UI.InputField.OnValidateInput>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				// onValidateInput is a delegate that a field may leave unassigned, so null can
				// arrive from either branch.
				result.Value = value.onValidateInput;
			}
			else
			{
				result.Value = null;
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldGetOnValueChange : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<UnityEngine.UI.InputField.OnChangeEvent> result = new OutputPort<UnityEngine.UI.InputField.OnChangeEvent>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				result.Value = value.onValueChange;
			}
			else
			{
				result.Value = null;
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldGetPlaceholder : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<UnityEngine.UI.Graphic> result = new OutputPort<UnityEngine.UI.Graphic>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				// Typed as Graphic rather than Text, so the result is whatever graphic the field
				// uses as its placeholder.
				result.Value = value.placeholder;
			}
			else
			{
				result.Value = null;
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldGetSelectionColor : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<UnityEngine.Color> result = new OutputPort<UnityEngine.Color>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				result.Value = value.selectionColor;
			}
			else
			{
				// Color.clear has all four components at 0, the same value as default(Color), so a
				// missing field reads as fully transparent.
				result.Value = UnityEngine.Color.clear;
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldGetShouldHideMobileInput : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<bool> result = new OutputPort<bool>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				result.Value = value.shouldHideMobileInput;
			}
			else
			{
				result.Value = default(bool);
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldGetText : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<string> result = new OutputPort<string>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				result.Value = value.text;
			}
			else
			{
				// Falls back to null, not an empty string, so string operations downstream need a
				// null check before use.
				result.Value = null;
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldGetTextComponent : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<UnityEngine.UI.Text> result = new OutputPort<UnityEngine.UI.Text>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				result.Value = value.textComponent;
			}
			else
			{
				result.Value = null;
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldGetWasCanceled : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public OutputPort<bool> result = new OutputPort<bool>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				result.Value = value.wasCanceled;
			}
			else
			{
				// False for a missing field, the same as for a field whose last edit was not
				// cancelled.
				result.Value = default(bool);
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldCallActivateInputField : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				// Activation and deactivation are separate actions that share no state, so the
				// graph alone decides their order.
				value.ActivateInputField();
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldCallDeactivateInputField : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				value.DeactivateInputField();
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldCallMoveTextEnd : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public InputPort<bool> shift = new InputPort<bool>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			// shift is read before the null check, so its port is fetched even when there is no
			// field. When true, MoveTextEnd extends the selection to the end instead of only
			// moving the caret.
			bool value2 = shift.GetValue();
			if (value != null)
			{
				value.MoveTextEnd(value2);
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldCallMoveTextStart : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public InputPort<bool> shift = new InputPort<bool>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			// Same ordering as the end variant: the flag is fetched first, and true selects back
			// to the start instead of only moving the caret.
			bool value2 = shift.GetValue();
			if (value != null)
			{
				value.MoveTextStart(value2);
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldCallScreenToLocal : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public InputPort<UnityEngine.Vector2> screen = new InputPort<UnityEngine.Vector2>();
		public OutputPort<UnityEngine.Vector2> result = new OutputPort<UnityEngine.Vector2>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			UnityEngine.Vector2 value2 = screen.GetValue();
			if (value != null)
			{
				// Converts the screen point into the field's local coordinates; the port's value
				// is passed through without adjustment.
				UnityEngine.Vector2 vector = value.ScreenToLocal(value2);
				result.Value = vector;
			}
			else
			{
				// The default Vector2 is (0, 0), which is also a valid local position, so a result
				// of (0, 0) does not by itself show that the field was missing.
				result.Value = default(UnityEngine.Vector2);
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldSetAsteriskChar : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public InputPort<char> asteriskChar = new InputPort<char>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				value.asteriskChar = asteriskChar.GetValue();
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldSetCaretBlinkRate : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public InputPort<float> caretBlinkRate = new InputPort<float>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				// The rate is assigned as read, with no range check in this action.
				value.caretBlinkRate = caretBlinkRate.GetValue();
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldSetCharacterLimit : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public InputPort<int> characterLimit = new InputPort<int>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				// Writing 0 removes the limit in Unity's InputField; other values are assigned
				// without a check in this action.
				value.characterLimit = characterLimit.GetValue();
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldSetCharacterValidation : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public InputPort<UnityEngine.UI.InputField.CharacterValidation> characterValidation = new InputPort<UnityEngine.UI.InputField.CharacterValidation>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				// Unity's InputField adjusts its contentType when characterValidation is assigned
				// directly. This interacts with InputFieldSetContentType, so the order in which a
				// graph runs the two matters.
				value.characterValidation = characterValidation.GetValue();
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldSetContentType : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public InputPort<UnityEngine.UI.InputField.ContentType> contentType = new InputPort<UnityEngine.UI.InputField.ContentType>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				// Assigning contentType makes Unity's InputField reset characterValidation,
				// inputType and related settings to match it. When a graph also sets those, run
				// this action first, or it will overwrite them.
				value.contentType = contentType.GetValue();
			}

			SetAsDone();
		}
	}


	public sealed class InputFieldSetInputType : ScriptAction
	{
		public InputPort<UnityEngine.UI.InputField> inputField = new InputPort<UnityEngine.UI.InputField>();
		public InputPort<UnityEngine.UI.InputField.InputType> inputType = new InputPort<UnityEngine.UI.InputField.InputType>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.InputField value = inputField.GetValue();
			if (value != null)
			{
				// A later InputFieldSetContentType can overwrite the inputType assigned here, so
				// run this action after that one when both are used.
				value.inputType = inputType.GetValue();
			}

			SetAsDone();
		}
	}
}
