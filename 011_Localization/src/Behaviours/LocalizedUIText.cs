/*
 * Shows localized text in the same object's UI Text, found in Awake; updates are skipped without
 * one and when the text is unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Localization.Behaviours
{
	[AddComponentMenu("Localization/Localized UI Text")]
	internal class LocalizedUIText : LocalizedTextBehaviour
	{
		protected Text uiText;
		
		protected void Awake()
		{
			uiText = GetComponent<Text>();
		}

		protected override void LocalizedTextUpdate(string newText)
		{
			if (uiText != null && uiText.text != newText)
			{
				uiText.text = newText;
			}
		}
	}
}
