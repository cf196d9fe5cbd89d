/*
 * Passes the OID type, OID and mapped ID ports to OIDScanEventManager.RegisterMappedOID and
 * finishes in the same execution. Unlike the range action, none of these ports is given an
 * explicit default.
 */
using CytaZa;

namespace Toys.ScriptingNodes
{
	[ScriptNode("Actions/Toys/Register Mapped OID", "Registers a mapped OID for future scans.")]
	public sealed class RegisterMappedOIDScriptAction : ScriptAction
	{
		[ScriptPort("oidType", "The OID type.")]
		private InputPort<OIDTypes> oidType = new InputPort<OIDTypes>();
		[ScriptPort("oid", "The OID.")]
		private InputPort<uint> oid = new InputPort<uint>();
		[ScriptPort("mappedID", "The mapped ID.")]
		private InputPort<uint> mappedID = new InputPort<uint>();



		protected override void OnExecuted()
		{
			OIDScanEventManager.RegisterMappedOID(oidType, oid, mappedID);

			SetAsDone();
		}
	} // RegisterMappedOIDScriptAction
} // Toys.ScriptingNodes
