using System;

namespace CytaZa
{
	/// <summary>
	/// Makes a ScriptNode appear in the list of node types available within the editor.
	/// 
	/// Inside the script node, the following methods must be defined:
	/// 
	/// public int GetDataHash();
	/// <param name="nodeIndex">The node's id used within its owning FunctionData. This FunctionData is already specified within the ScriptExecutor as well.</param>
	/// <param name="outlet">An OutletData. Ideally store it inside the script node. Only needs to be set onc if the node has only 1 outlet. The OutletData can be accessed using the outlets array.</param>
	/// public void Execute( ScriptExecutor scriptExecutor, int nodeIndex, OutletData outlet );
	/// <param name="scriptExecutor">Script executor running the script.</param>
	/// <param name="prevValue">The value stored in this variable from the previous execution.</param>
	/// <param name="delta">The frame's delta time.</param>
	/// public void UpdateTickingNode( ScriptExecutor scriptExecutor, ref IScriptStructure prevValue, float delta );
	/// 
	/// 
	/// Methods to make data room between execution.
	/// First ensure SwallowedDataSize == 0, as that stuff gets removed from the data.
	/// If data is created in an array, these methods may also be implemented:
	/// [In a script node]
	/// public void CalculateArrayDataOffsetsAndSize( ref int dataSize, int start, int end );
	/// public void InitArrayData( System.IntPtr data, int start, int end );
	/// public void CleanupArrayData( System.IntPtr data, int start, int end );
	///
	/// 
	/// For tick functions, these methods may be implemented:
	/// [In a script node]
	/// public void TickInitArrayData( System.IntPtr data, int start, int end );
	/// public void TickCleanupArrayData( System.IntPtr data, int start, int end );
	/// </summary>
	[AttributeUsage( AttributeTargets.Class )]
	public class ScriptNodeAttribute : Attribute
	{
		string path;
		string description;
		/// <summary>
		/// Null unless set through OldClassFullName.
		/// </summary>
		string oldClassFullName = null;
		ScriptNode.NodeFlags flags;
		string unityDocsFunc = null;

		//Restrictions
		bool allowInStages = true;
		bool allowInFunctions = true;

		public string Path
		{
			get { return path; }
		}

		public string Description
		{
			get { return description; }
		}

		/// <summary>
		/// A previous full class name for the node type, held so it can still be matched by its
		/// older name.
		/// </summary>
		public string OldClassFullName
		{
			get { return oldClassFullName; }
			set { oldClassFullName = value; }
		}

		public bool AllowInStages
		{
			get { return allowInStages; }
			set { allowInStages = value; }
		}
		public bool AllowInFunctions
		{
			get { return allowInFunctions; }
			set { allowInFunctions = value; }
		}
		/// <summary>
		/// Optional; null unless a value is given in the attribute usage.
		/// </summary>
		public string UnityDocsFunction
		{
			get { return unityDocsFunc; }
			set { unityDocsFunc = value; }
		}
		/// <summary>
		/// Flags default to the enum's zero value when not set in the attribute usage.
		/// </summary>
		public ScriptNode.NodeFlags Flags
		{
			get { return flags; }
			set { flags = value; }
		}

		/// <summary>
		/// Path and description can only be given through the constructor and have no setters, so
		/// every use of the attribute must supply both.
		/// </summary>
		public ScriptNodeAttribute( string path, string description )
		{
			this.path = path;
			this.description = description;
		}

		/// <summary>
		/// The form the UI nodes use: the node is listed under its category by its label.
		/// </summary>
		public ScriptNodeAttribute( NodeType nodeType, string category, string label ) : this( category + "/" + label, label )
		{
		}
	}

	/// <summary>
	/// What a node made for one engine member does with it.
	/// </summary>
	public enum NodeType
	{
		Getter,
		Setter,
		Caller,
	}
}
