using CytaZa;


namespace Localization.Nodes
{
	/// <summary>
	/// A script event that occurs whenever the curently set Localization language is changed.
	/// </summary>
	[ScriptNode("Events/Localization/Localization Language Changed", "Occurs whenever the localization language is changed.")]
	public sealed class LocalizationLanguageChanged : ScriptEvent
	{
		/// <summary>
		/// Set from the LanguageLoaded handler and consumed in Update, so the event fires on the
		/// graph's update rather than inside the language load.
		/// </summary>
		private bool		languageHasChanged;

		#region	Input/Output Ports

		/// <summary>
		/// The language code of the new language.
		/// </summary>
		[ScriptPort("languageCode", "The language code of the new language.")]
		private OutputPort<string> languageCode = new OutputPort<string>();

		#endregion	Input/Output Ports

		#region ScriptEvent

		/// <summary>
		/// Called when this ScriptNode is initialized.
		/// </summary>
		protected override void OnInit (bool stage)
		{
			base.OnInit (stage);
			
			// Clear any change left over from an earlier lifetime before subscribing.
			this.languageHasChanged	= false;
			
			Localization.LanguageLoaded += Localization_LanguageLoaded;
		}
		
		/// <summary>
		/// Called when this ScriptNode is deinitialized.
		/// </summary>
		protected override void OnDeinit (bool stage)
		{
			base.OnDeinit (stage);
			
			// Unsubscribe to match the subscription in OnInit; otherwise the static event keeps
			// this node alive and keeps setting its flag.
			Localization.LanguageLoaded -= Localization_LanguageLoaded;
		}
		
		/// <summary>
		/// Updates itself with the specified delta time.
		/// </summary>
		public override void Update (float dt)
		{
			// While the node is busy the flag stays set, so the event fires once it is free;
			// several changes before then collapse into one event.
			if (this.languageHasChanged && !this.IsBusy)
			{
				this.languageHasChanged	= false;
				
				// Output data
				this.languageCode.Value	= LanguageLoader.CurrentLanguage;
				
				this.OnEventOccured();
			}
			
			base.Update(dt);
		}
		
		#endregion	ScriptEvent

		private void Localization_LanguageLoaded ()
		{
			this.languageHasChanged	= true;
		}
	}
}
