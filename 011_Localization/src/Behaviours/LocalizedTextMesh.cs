/*
 * Shows localized text in the same object's TextMesh, found in Awake; updates are skipped without
 * one and when the text is unchanged.
 */
using UnityEngine;


namespace Localization.Behaviours
{
	[AddComponentMenu("Localization/Localized Text Mesh")]
	internal class LocalizedTextMesh : LocalizedTextBehaviour
	{
		protected TextMesh textMesh;
		
		protected void Awake()
		{
			textMesh = GetComponent<TextMesh>();
		}
		
		protected override void LocalizedTextUpdate(string newText)
		{
			if (textMesh != null && textMesh.text != newText)
			{
				textMesh.text = newText;
			}
		}
	}
}
