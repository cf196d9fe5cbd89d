using CytaZa;


namespace Localization.Nodes
{
	/// <summary>
	/// An action that translates a string ID into a localized text.
	/// </summary>
	[ScriptNode("Actions/Localization/Localization Localize Text", "Translates a string ID into a localized text.")]
	public sealed class LocalizationLocalizeText : ScriptAction
	{
		#region	Input/Output Ports
		
		/// <summary>
		/// The string ID to localize.
		/// </summary>
		[ScriptPort("stringID", "The string ID to localize.")]
		private InputPort<string>		stringID		= new InputPort<string>();
		
		/// <summary>
		/// If this string is a multi-line text.
		/// </summary>
		[ScriptPort("isMultiLine", "If the string is a multi-line text.")]
		private InputPort<bool>			isMultiLine		= new InputPort<bool>(false);
		
		/// <summary>
		/// The resulting localized string.
		/// </summary>
		[ScriptPort("localizedString", "The output localized string.")]
		private OutputPort<string>		result			= new OutputPort<string>();

		#endregion	Input/Output Ports

		#region ScriptAction

		/// <summary>
		/// Called after this script node is forced to execute.
		/// </summary>
		protected override void OnExecuted ()
		{
			string	stringID		= this.stringID.GetValue();;
			bool	isMultiLine		= this.isMultiLine.GetValue();
			
			// Null or empty IDs skip the lookup and yield an empty string rather than being passed
			// to LT.
			if (!string.IsNullOrEmpty(stringID))
			{
				// The multi-line flag is passed through to LT unchanged; it defaults to false when
				// the port is not connected.
				this.result.Value	= Localization.LT(stringID, isMultiLine);
			}
			else
			{
				this.result.Value	= string.Empty;
			}
			
			this.SetAsDone();
		}

		#endregion	ScriptAction
	}
}
