using CytaZa;


namespace Localization.Nodes
{
	/// <summary>
	/// An action that returns the currently set language.
	/// </summary>
	[ScriptNode("Actions/Localization/Get/Localization Get Current Language", "Returns the currently set language.")]
	public sealed class LocalizationGetCurrentLanguage : ScriptAction
	{
		#region	Input/Output Ports

		/// <summary>
		/// The language code for the currently set language.
		/// </summary>
		[ScriptPort("languageCode", "The language code for the currently set language.")]
		private OutputPort<string> languageCode = new OutputPort<string>();

		#endregion	Input/Output Ports
		#region ScriptAction

		/// <summary>
		/// Called after this script node is forced to execute.
		/// </summary>
		protected override void OnExecuted ()
		{
			// The output port is only filled when this node executes, so it holds the language as
			// of that moment and does not follow later language changes.
			this.languageCode.Value	= LanguageLoader.CurrentLanguage;
			// Set the output before marking the node done so that nodes reading it afterwards see
			// the new value.
			this.SetAsDone();
		}
		
		#endregion	ScriptAction
	}
}
