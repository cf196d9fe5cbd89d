/*
 * Wraps single members of a UnityEngine.UI.Image as script actions. Each class reads the target
 * image from its input port, then does one thing: copies a property to an output port, invokes a
 * method, or assigns a property from a second input port. Every OnExecuted has the same shape: a
 * null check on the image, then SetAsDone on both branches. An action therefore completes even
 * when no image is connected. Getters fall back to the default of their result type when the image
 * is missing, and calls and setters do nothing in that case. The classes share no state; each
 * holds only its own ports.
 */
namespace CytaZa
{
	/// <summary>
	/// Publishes the image's layoutPriority as an int. A missing image yields 0, which a downstream
	/// node cannot tell apart from an image whose priority really is 0.
	/// </summary>
	public sealed class ImageGetLayoutPriority : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public OutputPort<int> result = new OutputPort<int>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			// Image derives from UnityEngine.Object, so this comparison uses Unity's overloaded
			// equality and treats a destroyed component the same as an unconnected port.
			if (value != null)
			{
				result.Value = value.layoutPriority;
			}
			else
			{
				result.Value = default(int);
			}

			// Reached after either branch, so completion is signalled whether or not an image was
			// present; moving it inside the if would skip it whenever the image is missing.
			SetAsDone();
		}
	}


	public sealed class ImageGetMainTexture : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public OutputPort<UnityEngine.Texture> result = new OutputPort<UnityEngine.Texture>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				result.Value = value.mainTexture;
			}
			else
			{
				// Reference-typed results fall back to null rather than to some placeholder
				// texture, so consumers of this port need their own null handling.
				result.Value = null;
			}

			SetAsDone();
		}
	}


	/// <summary>
	/// Like the other float getters in this file, reports 0 for a missing image, which is also a
	/// value a real image can return.
	/// </summary>
	public sealed class ImageGetMinHeight : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public OutputPort<float> result = new OutputPort<float>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				result.Value = value.minHeight;
			}
			else
			{
				result.Value = default(float);
			}

			SetAsDone();
		}
	}


	public sealed class ImageGetMinWidth : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public OutputPort<float> result = new OutputPort<float>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				result.Value = value.minWidth;
			}
			else
			{
				result.Value = default(float);
			}

			SetAsDone();
		}
	}


	public sealed class ImageGetOverrideSprite : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public OutputPort<UnityEngine.Sprite> result = new OutputPort<UnityEngine.Sprite>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				result.Value = value.overrideSprite;
			}
			else
			{
				// A null result can come from a missing image or from the image itself, so null
				// alone does not show which case occurred.
				result.Value = null;
			}

			SetAsDone();
		}
	}


	public sealed class ImageGetPixelsPerUnit : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public OutputPort<float> result = new OutputPort<float>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				result.Value = value.pixelsPerUnit;
			}
			else
			{
				result.Value = default(float);
			}

			SetAsDone();
		}
	}


	public sealed class ImageGetPreferredHeight : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public OutputPort<float> result = new OutputPort<float>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				result.Value = value.preferredHeight;
			}
			else
			{
				result.Value = default(float);
			}

			SetAsDone();
		}
	}


	public sealed class ImageGetPreferredWidth : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public OutputPort<float> result = new OutputPort<float>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				result.Value = value.preferredWidth;
			}
			else
			{
				result.Value = default(float);
			}

			SetAsDone();
		}
	}


	public sealed class ImageGetPreserveAspect : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public OutputPort<bool> result = new OutputPort<bool>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				// False doubles as the missing-image result, so false here does not prove that an
				// image was connected.
				result.Value = value.preserveAspect;
			}
			else
			{
				result.Value = default(bool);
			}

			SetAsDone();
		}
	}


	public sealed class ImageGetSprite : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public OutputPort<UnityEngine.Sprite> result = new OutputPort<UnityEngine.Sprite>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				result.Value = value.sprite;
			}
			else
			{
				result.Value = null;
			}

			SetAsDone();
		}
	}


	public sealed class ImageGetType : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public OutputPort<UnityEngine.UI.Image.Type> result = new OutputPort<UnityEngine.UI.Image.Type>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				result.Value = value.type;
			}
			else
			{
				// The default of the Type enum is its zero-valued member, so a missing image
				// reports the same value as an image set to that member.
				result.Value = default(UnityEngine.UI.Image.Type);
			}

			SetAsDone();
		}
	}


	public sealed class ImageCallCalculateLayoutInputHorizontal : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				// Runs the image's horizontal layout calculation at the moment the action
				// executes. The vertical calculation is a separate action, so a graph that needs
				// both must run the two in turn.
				value.CalculateLayoutInputHorizontal();
			}

			SetAsDone();
		}
	}


	public sealed class ImageCallCalculateLayoutInputVertical : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				value.CalculateLayoutInputVertical();
			}

			SetAsDone();
		}
	}


	public sealed class ImageCallIsRaycastLocationValid : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public InputPort<UnityEngine.Vector2> screenPoint = new InputPort<UnityEngine.Vector2>();
		public InputPort<UnityEngine.Camera> eventCamera = new InputPort<UnityEngine.Camera>();
		public OutputPort<bool> result = new OutputPort<bool>();

		protected override void OnExecuted()
		{
			// All three ports are read before the null check, so screenPoint and eventCamera are
			// fetched even when the image is missing. The setters below instead read their value
			// port only after the check.
			UnityEngine.UI.Image value = image.GetValue();
			UnityEngine.Vector2 value2 = screenPoint.GetValue();
			UnityEngine.Camera value3 = eventCamera.GetValue();
			if (value != null)
			{
				// eventCamera is passed through exactly as read; a null camera is not rejected
				// here and is left to IsRaycastLocationValid to interpret.
				result.Value = value.IsRaycastLocationValid(value2, value3);
			}
			else
			{
				// A missing image reports false, the same answer as a point that fails the raycast
				// test.
				result.Value = default(bool);
			}

			SetAsDone();
		}
	}


	/// <summary>
	/// Resizes the image to its native size; nothing happens when the image is missing.
	/// </summary>
	public sealed class ImageCallSetNativeSize : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				// No dimensions are passed; the new size is derived by the image itself from its
				// own content.
				value.SetNativeSize();
			}

			SetAsDone();
		}
	}


	public sealed class ImageSetEventAlphaThreshold : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public InputPort<float> eventAlphaThreshold = new InputPort<float>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				// The threshold port is read only inside the guard, so with no image it is never
				// fetched. The value is assigned unchanged, with no range check in this action.
				value.eventAlphaThreshold = eventAlphaThreshold.GetValue();
			}

			SetAsDone();
		}
	}


	public sealed class ImageSetFillAmount : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public InputPort<float> fillAmount = new InputPort<float>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				// Passed through without clamping here. Unity's Image clamps fillAmount to the
				// range 0 to 1, so 1.5 ends up as 1 and -0.2 as 0. The change is only visible when
				// the image's type is Filled.
				value.fillAmount = fillAmount.GetValue();
			}

			SetAsDone();
		}
	}


	public sealed class ImageSetFillCenter : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public InputPort<bool> fillCenter = new InputPort<bool>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				value.fillCenter = fillCenter.GetValue();
			}

			SetAsDone();
		}
	}


	public sealed class ImageSetFillClockwise : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public InputPort<bool> fillClockwise = new InputPort<bool>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				value.fillClockwise = fillClockwise.GetValue();
			}

			SetAsDone();
		}
	}


	public sealed class ImageSetFillMethod : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public InputPort<UnityEngine.UI.Image.FillMethod> fillMethod = new InputPort<UnityEngine.UI.Image.FillMethod>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				value.fillMethod = fillMethod.GetValue();
			}

			SetAsDone();
		}
	}


	public sealed class ImageSetFillOrigin : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public InputPort<int> fillOrigin = new InputPort<int>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				// The int is assigned without validation, and its meaning depends on the image's
				// current fillMethod. When a graph changes both, run ImageSetFillMethod before
				// this action so the origin is read against the intended method.
				value.fillOrigin = fillOrigin.GetValue();
			}

			SetAsDone();
		}
	}


	public sealed class ImageSetOverrideSprite : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public InputPort<UnityEngine.Sprite> overrideSprite = new InputPort<UnityEngine.Sprite>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				// A null sprite from the port is assigned as is, which clears the override so the
				// image falls back to its regular sprite.
				value.overrideSprite = overrideSprite.GetValue();
			}

			SetAsDone();
		}
	}


	public sealed class ImageSetPreserveAspect : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public InputPort<bool> preserveAspect = new InputPort<bool>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				value.preserveAspect = preserveAspect.GetValue();
			}

			SetAsDone();
		}
	}


	public sealed class ImageSetSprite : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public InputPort<UnityEngine.Sprite> sprite = new InputPort<UnityEngine.Sprite>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				// A null value from the port is assigned as well, leaving the image with no
				// sprite.
				value.sprite = sprite.GetValue();
			}

			SetAsDone();
		}
	}


	public sealed class ImageSetType : ScriptAction
	{
		public InputPort<UnityEngine.UI.Image> image = new InputPort<UnityEngine.UI.Image>();
		public InputPort<UnityEngine.UI.Image.Type> type_2 = new InputPort<UnityEngine.UI.Image.Type>();

		protected override void OnExecuted()
		{
			UnityEngine.UI.Image value = image.GetValue();
			if (value != null)
			{
				// Takes its value from the type_2 port; any value of the Type enum is assigned
				// unchecked.
				value.type = type_2.GetValue();
			}

			SetAsDone();
		}
	}
}
