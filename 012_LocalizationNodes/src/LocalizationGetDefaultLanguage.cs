using CytaZa;


namespace Localization.Nodes
{
	/// <summary>
	/// An action that returns the default OS/Device language or the saved language.
	/// </summary>
	[ScriptNode("Actions/Localization/Get/Localization Get Default Language", "Returns the default OS/Device language or the saved language.")]
	public sealed class LocalizationGetDefaultLanguage : ScriptAction
	{
		#region	Input/Output Ports

		/// <summary>
		/// The language code for the default language.
		/// </summary>
		[ScriptPort("languageCode", "The language code for the default language.")]
		private OutputPort<string> languageCode = new OutputPort<string>();

		#endregion	Input/Output Ports

		#region ScriptAction

		/// <summary>
		/// Called after this script node is forced to execute.
		/// </summary>
		protected override void OnExecuted ()
		{
			// This reads LanguageLoader's default, which the node description says is either the
			// saved language or the OS/device language, not necessarily the one currently in use.
			this.languageCode.Value	= LanguageLoader.GetDefaultLanguage();
			// Mark done only after the output port is written, so downstream nodes never read a
			// stale code.
			this.SetAsDone();
		}

		#endregion	ScriptAction
	}
}
