/*
 * Passes the type, start OID, end OID and mapped start ports to
 * OIDScanEventManager.RegisterMappedOIDRegion, then finishes at once. The ports default to
 * oidStart 0, oidEnd 1 and mappedIDStart 0, and the manager decides how the range maps.
 */
using CytaZa;

namespace Toys.ScriptingNodes
{
	[ScriptNode("Actions/Toys/Register Mapped OID Range", "Registers a mapped OID for future scans.")]
	public sealed class RegisterMappedOIDRangeScriptAction : ScriptAction
	{
		[ScriptPort("oidType", "The OID type.")]
		private InputPort<OIDTypes> oidType = new InputPort<OIDTypes>();
		[ScriptPort("oidStart", "The start OID.")]
		private InputPort<uint> oidStart = new InputPort<uint>(0);
		[ScriptPort("oidEnd", "The end OID.")]
		private InputPort<uint> oidEnd = new InputPort<uint>(1);
		[ScriptPort("mappedIDStart", "The start of the mapped IDs.")]
		private InputPort<uint> mappedIDStart = new InputPort<uint>(0);



		protected override void OnExecuted()
		{
			OIDScanEventManager.RegisterMappedOIDRegion(oidType, oidStart, oidEnd, mappedIDStart);

			SetAsDone();
		}
	} // RegisterMappedOIDRangeScriptAction
} // Toys.ScriptingNodes
