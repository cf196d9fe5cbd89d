/*
 * Asks OIDScanEventManager to clear its mapped OIDs, then finishes in the same execution without
 * waiting for any event.
 */
using CytaZa;

namespace Toys.ScriptingNodes
{
	[ScriptNode("Actions/Toys/Clear Mapped OIDs", "Clears out the currently mapped OIDs for future scans.")]
	public sealed class ClearMappedOIDsScriptAction : ScriptAction
	{
		protected override void OnExecuted()
		{
			OIDScanEventManager.ClearMappedOIDs();

			SetAsDone();
		}
	} // ClearMappedOIDsScriptAction
} // Toys.ScriptingNodes
