using CytaZa;


namespace Localization.Nodes
{
	/// <summary>
	/// An action that sets the current localization language.
	/// </summary>
	[ScriptNode("Actions/Localization/Set/Localization Set Language", "Sets the current localization language.")]
	public sealed class LocalizationSetLanguage : ScriptAction
	{
		#region	Input/Output Ports

		/// <summary>
		/// The language code of the language.
		/// </summary>
		[ScriptPort("languageCode", "The language code of the language.")]
		private InputPort<string> languageCode = new InputPort<string>();
		
		/// <summary>
		/// If successful.
		/// </summary>
		[ScriptPort("result", "If successful.")]
		private OutputPort<bool> result = new OutputPort<bool>();

		#endregion	Input/Output Ports

		#region ScriptAction

		/// <summary>
		/// Called after this script node is forced to execute.
		/// </summary>
		protected override void OnExecuted ()
		{
			// The input port converts to its value as it is handed to SetLanguage. The
			// boolean result reports whether the change succeeded, and the graph can branch on it.
			this.result.Value	= LanguageLoader.SetLanguage(this.languageCode);
			this.SetAsDone();
		}

		#endregion	ScriptAction
	}
}
