/*
 * Picks the sprite for the current language code and shows it on the required SpriteRenderer.
 * Start caches the renderer and applies the choice. Update applies it again whenever
 * Localization's last-change time is later than lastLocalUpdate. The first entry whose locale
 * equals the current code wins; with no match, defaultSprite is used.
 */
using UnityEngine;
using System;

namespace Localization.Behaviours
{
	[AddComponentMenu("Localization/Localized Sprite")]
	[RequireComponent(typeof(SpriteRenderer))]
	internal class LocalizedSprite: MonoBehaviour
	{
		[Serializable]
		internal class LocalSprite
		{
			[SerializeField, Tooltip("Sprite")]
			internal Sprite sprite;
			
			[SerializeField, Tooltip("Language Id, should be same as specified in localization editor.")]
			internal string locale = LanguageLoader.DefaultLanguageCode;
		}
		
		[SerializeField, Tooltip("Localized sprites")]
		private LocalSprite[] sprites;
		
		[Tooltip("Default sprite. This is used if there's no sprite for current language code configured.")]
		[SerializeField]
		private Sprite defaultSprite;
	
		private SpriteRenderer spriteRenderer;
		
		private DateTime lastLocalUpdate = DateTime.MinValue;

		private void Start()
		{
			spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
			UpdateLocalizedSprite();
		}
		
		private void Update()
		{
			if (DateTime.Compare(Localization.LastLocalizationChange, lastLocalUpdate) > 0)
			{
				UpdateLocalizedSprite();
			}
		}

		private void UpdateLocalizedSprite()
		{
			Sprite localizedSprite = null;

			String localeCode = Localization.CurrentLanguageCode;
			for (int i = 0; i < sprites.Length; ++i)
			{
				// An exact, case-sensitive comparison. If no database is loaded,
				// CurrentLanguageCode is null, and an entry matches only if its locale is null as
				// well.
				if (sprites[i].locale == localeCode)
				{
					localizedSprite = sprites[i].sprite;
					break;
				}
			}
			
			if (localizedSprite != null)
			{
				Sprite = localizedSprite;
				spriteRenderer.sprite = localizedSprite;
			}
			else
			{
				Sprite = defaultSprite;
				spriteRenderer.sprite = defaultSprite;
			}
		}

		/// <summary>
		/// Holds the sprite last given to the renderer; it stays null before Start and whenever the
		/// chosen sprite is null.
		/// </summary>
		public Sprite Sprite {get; private set;}
	}
}
