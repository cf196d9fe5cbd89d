/*
 * Exposes a public method of a chosen type as a script node and calls it through reflection.
 * OnModified and OnInit resolve the method from the type and method-declaration inputs via
 * GetMethodInfo. GetMethodInfo also splits the parameters into values to pass in and by-ref or out
 * values to read back. The two Gather methods turn those lists into dynamic input and output
 * ports, so resolution has to happen before ports are gathered. OnExecuted packs port values into
 * an argument array in declaration order and invokes the method on null or on the obj input.
 * HandleReturns then copies the main result and the written-back arguments to the output ports.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace CytaZa
{
	[ScriptNode("Actions/Reflection/Reflection Call Method", "Calls a method through .NET reflection. For advanced users.", Flags = NodeFlags.IsDynamic)]
	public class ReflectionCallMethodScriptAction : ScriptAction
	{
		/// <summary>
		/// Covers public instance and static members; FlattenHierarchy also lets public static
		/// methods declared on base types be found.
		/// </summary>
		private const BindingFlags MethodBindingFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

		[ScriptPort("reflectionType", "The type to reflect.")]
		private InputPort<Type> reflectionType = new InputPort<Type>();

		[ScriptPort("obj", "The object to get the method from. Not needed for static methods."), AllowNull]
		private DynamicInputPort obj = new DynamicInputPort();

		[ScriptPort("method", "The method to call."), ReflectionPort(ReflectionPortTypes.Method, MethodBindingFlags, true, false)]
		private InputPort<string> methodName = new InputPort<string>();

		/// <summary>
		/// Type seen on the previous OnModified call; a change forces the method to be looked up
		/// again and retypes the obj port.
		/// </summary>
		private Type lastType;

		private MethodInfo methodInfo;
		/// <summary>
		/// allParameterInfos holds every parameter in declaration order and parameterInfos the ones
		/// given a value (all but out). returnInfos holds the ref and out ones read back, and
		/// methodReturnIndices gives each read-back parameter's position in allParameterInfos.
		/// </summary>
		private ParameterInfo[] allParameterInfos;
		private ParameterInfo[] parameterInfos;
		private ParameterInfo[] returnInfos;
		private int[] methodReturnIndices;
		/// <summary>
		/// Argument array reused across executions; Invoke writes ref and out results back into it,
		/// and HandleReturns reads them from there.
		/// </summary>
		private object[] paramArray;

		/// <summary>
		/// Ports built by the Gather methods: methodParams matches parameterInfos by index and
		/// methodReturns matches returnInfos.
		/// </summary>
		private DynamicInputPort[] methodParams;
		private DynamicOutputPort[] methodReturns;
		private DynamicOutputPort methodMainReturn;
		
		/// <summary>
		/// Resolves lazily, so callers get the method even before OnModified or OnInit has run.
		/// </summary>
		internal MethodInfo MethodInfo
		{
			get
			{
				if (methodInfo == null)
				{
					GetMethodInfo();
				}
				return methodInfo;
			}
		}

		/// <summary>
		/// The type and method name ports do not accept bindings; their values drive the lookup
		/// done on modification and on init.
		/// </summary>
		public ReflectionCallMethodScriptAction()
		{
			reflectionType.AllowBindings = false;
			methodName.AllowBindings = false;
		}
		
		protected override void OnDisposing()
		{
			methodParams = null;
			// Return ports are unregistered from the stage before the array is dropped, as
			// GatherExtraOutputPorts also does before a rebuild.
			if (methodReturns != null)
			{
				for (int i = 0; i < methodReturns.Length; i++)
				{
					Stage.UnregisterPort(methodReturns[i]);
				}
				methodReturns = null;
			}
			methodMainReturn = null;

			methodInfo = null;
			allParameterInfos = null;
			parameterInfos = null;
			returnInfos = null;
			methodReturnIndices = null;

			base.OnDisposing();
		}

		protected override ExtraInputPort[] GatherExtraInputPorts()
		{
			// Cleared first, so an unresolved method leaves no stale parameter ports for
			// OnExecuted to read.
			methodParams = null;

			if (methodInfo == null || parameterInfos == null)
			{
				return null;
			}

			int extraPorts = parameterInfos.Length;
			ExtraInputPort[] res = new ExtraInputPort[extraPorts];

			methodParams = new DynamicInputPort[extraPorts];
			for (int i = 0; i < methodParams.Length; i++)
			{
				// Port IDs use the parameter name; for example, a parameter named count gives
				// param-count.
				string portID = string.Format("param-{0}", parameterInfos[i].Name);
				
				DynamicInputPort port = new DynamicInputPort();
				Type portType = parameterInfos[i].ParameterType;
				// A ref parameter has a by-ref type such as Int32&; the port takes the element
				// type Int32 so that ordinary values connect.
				if (portType.IsByRef)
				{
					portType = portType.GetElementType();
				}
				port.ChangeType(portType);
				methodParams[i] = port;

				res[i] = new ExtraInputPort(port, GetSafeDisplayName(parameterInfos[i].Name), string.Format("Parameter #{0}: {1}", i + 1, parameterInfos[i].Name), portID);
			}
			return res;
		}
		
		protected override ExtraOutputPort[] GatherExtraOutputPorts()
		{
			// Old return ports are unregistered before new ones are made, so each rebuild leaves
			// only the current ports registered with the stage.
			if (methodReturns != null)
			{
				for (int i = 0; i < methodReturns.Length; i++)
				{
					Stage.UnregisterPort(methodReturns[i]);
				}
				methodReturns = null;
			}

			if (methodInfo == null || returnInfos == null)
			{
				return null;
			}

			ParameterInfo mainReturnInfo = methodInfo.ReturnParameter;
			// Slot 0 is reserved for the main return when ReturnParameter exists, and ref/out
			// outputs follow. For example, Foo(ref int a, out bool b) gives three ports: return, a
			// and b.
			int extraPorts = returnInfos.Length + ((mainReturnInfo != null) ? 1 : 0);
			ExtraOutputPort[] res = new ExtraOutputPort[extraPorts];

			methodReturns = new DynamicOutputPort[returnInfos.Length];
			if (mainReturnInfo != null)
			{
				DynamicOutputPort mainReturnPort = new DynamicOutputPort();
				mainReturnPort.ChangeType(mainReturnInfo.ParameterType);
				methodMainReturn = mainReturnPort;

				res[0] = new ExtraOutputPort(mainReturnPort, "return", "Main Return Value", "result");
			}
			
			// j offsets the output slots past the main return.
			int j = (mainReturnInfo != null) ? 1 : 0;
			for (int i = 0; i < methodReturns.Length; i++, j++)
			{
				string portID = string.Format("return-{0}", returnInfos[i].Name);

				DynamicOutputPort port = new DynamicOutputPort();
				Type portType = returnInfos[i].ParameterType;
				if (portType.IsByRef)
				{
					portType = portType.GetElementType();
				}
				port.ChangeType(portType);
				methodReturns[i] = port;

				res[j] = new ExtraOutputPort(port, GetSafeDisplayName(returnInfos[i].Name), string.Format("Return #{0}: {1}", i + 1, returnInfos[i].Name), portID);
			}

			return res;
		}

		protected override void OnModified()
		{
			Type type = reflectionType.GetValue();
			string method = methodName.GetValue();

			bool forceRecheck = false;
			
			// Reference comparison of Type; a new or cleared type retypes obj, which falls back to
			// object when no type is set.
			if (lastType != type)
			{
				lastType = type;
				forceRecheck = true;
				if (type != null)
				{
					obj.ChangeType(type);
				}
				else
				{
					obj.ChangeType(typeof(object));
				}
			}
			
			// Lookup repeats when nothing is resolved, when the type changed, or when the selected
			// declaration string no longer matches the one built from the cached method.
			if (methodInfo == null || forceRecheck || !string.Equals(ReflectionHelper.GetMethodDeclaration(methodInfo), method))
			{
				GetMethodInfo();
				if (methodInfo != null)
				{
					ResetPorts();
				}
				else
				{
					// With no method, the port arrays are dropped before ResetPorts so nothing
					// stale stays reachable.
					methodParams = null;
					methodReturns = null;
					methodMainReturn = null;
					ResetPorts();
				}
			}
		}

		protected override void OnInit(bool stage)
		{
			// This is needed so we can get meta data on the method!
			base.OnInit(stage);
			if (stage)
			{
				// Resolves only on stage init, and only if nothing is resolved yet.
				if (methodInfo == null)
				{
					GetMethodInfo();
				}
			}
		}

		protected override void OnExecuted()
		{
			if (methodInfo != null)
			{
				// The array is reallocated only when the parameter count changes, so repeated
				// calls of one method reuse it.
				if (paramArray == null || paramArray.Length != allParameterInfos.Length)
				{
					paramArray = new object[allParameterInfos.Length];
				}

				// params_j walks methodParams, which skips out parameters. For Foo(int a, ref
				// string b, out bool c): paramArray[0] comes from methodParams[0], [1] from
				// methodParams[1], and [2] is null.
				int params_j = 0;
				for (int i = 0; i < allParameterInfos.Length; i++)
				{
					bool isPureOut = allParameterInfos[i].IsOut;
					if (!isPureOut)
					{
						paramArray[i] = methodParams[params_j++].GetValue();
					}
					else
					{
						paramArray[i] = null;
					}
				}

				if (methodInfo.IsStatic)
				{
					var mainReturn = methodInfo.Invoke(null, paramArray);
					HandleReturns(mainReturn);
				}
				else
				{
					var o = obj.GetValue();
					// Instance calls need a target; without one an error is logged, no output is
					// written and the node still finishes.
					if (o != null)
					{
						var mainReturn = methodInfo.Invoke(o, paramArray);
						HandleReturns(mainReturn);
					}
					else
					{
						LogError("Object instance is not set!");
					}
				}
			}

			// Reached whether or not a method was resolved or invoked, so a missing method or
			// target does not stall the flow.
			SetAsDone();
		}

		private void HandleReturns(object mainReturn)
		{
			if (methodMainReturn != null)
			{
				methodMainReturn.Value = mainReturn;
			}

			if (parameterInfos != null && paramArray != null)
			{
				// methodReturnIndices maps each return port to its argument slot. For Foo(int a,
				// ref string b, out bool c) the indices are 1 and 2, so the final values of b and
				// c reach methodReturns[0] and [1].
				for (int i = 0; i < methodReturns.Length; i++)
				{
					int returnIndex = methodReturnIndices[i];
					methodReturns[i].Value = paramArray[returnIndex];
				}
			}
		}
		
		protected override bool EvaluateErrors(out string errorParam, out string errorText)
		{
			if (base.EvaluateErrors(out errorParam, out errorText))
			{
				return true;
			}
			
			// Static methods need no target; an instance method reports an error on the obj port
			// when obj is not set.
			if (methodInfo != null && !methodInfo.IsStatic && !obj.IsSet())
			{
				errorParam = "obj";
				errorText = "The object instance must be set for instance (non-static) methods.";
				return true;
			}
			return false;
		}

		private void GetMethodInfo()
		{
			try
			{
				Type type = reflectionType.GetValue();
				string methodDecl = methodName.GetValue();
			
				if (type != null && !string.IsNullOrEmpty(methodDecl))
				{
					Type[] paramTypes;
					Type[] genericArgs;
					// GetMethodNameAndTypes returns the bare name and outputs the parameter types
					// and generic arguments parsed from the declaration; IsEditorScript is passed
					// through to it.
					methodDecl = ReflectionHelper.GetMethodNameAndTypes(methodDecl, IsEditorScript, out paramTypes, out genericArgs);

					// With parameter types, the exact overload is chosen. Without them, the name
					// alone must be unique, or GetMethod throws AmbiguousMatchException, which the
					// catch below logs and clears.
					if (paramTypes != null)
					{
						methodInfo = type.GetMethod(methodDecl, MethodBindingFlags, null, paramTypes, null);
					}
					else
					{
						methodInfo = type.GetMethod(methodDecl, MethodBindingFlags);
					}
				
					if (methodInfo != null)
					{
						// Open generic methods are closed over the parsed type arguments before
						// parameters are read, so the port types are concrete.
						if (methodInfo.IsGenericMethodDefinition && genericArgs != null)
						{
							methodInfo = methodInfo.MakeGenericMethod(genericArgs);
						}
						GetParametersAndReturns(methodInfo);
					}
					else
					{
						// A failed lookup clears the derived arrays so the Gather methods build no
						// ports.
						allParameterInfos = null;
						parameterInfos = null;
						returnInfos = null;
						methodReturnIndices = null;
						LogError(string.Format("Unable to find method with name [{0}] in type [{1}].", methodDecl, type.FullName));
					}
				}
				else
				{
					methodInfo = null;
					allParameterInfos = null;
					parameterInfos = null;
					returnInfos = null;
					methodReturnIndices = null;
				}
			}
			catch (Exception e)
			{
				// Any exception from parsing or lookup leaves the node unresolved and is logged to
				// the Unity console.
				methodInfo = null;
				allParameterInfos = null;
				parameterInfos = null;
				returnInfos = null;
				methodReturnIndices = null;
				Debug.LogException(e);
			}
		}

		private void GetParametersAndReturns(MethodInfo methodInfo)
		{
			ParameterInfo[] pinfos = methodInfo.GetParameters();
			allParameterInfos = pinfos;
			if (pinfos != null)
			{
				List<ParameterInfo> sourceParams = new List<ParameterInfo>();
				List<ParameterInfo> destParams = new List<ParameterInfo>();
				List<int> outIndices = new List<int>();
				for (int i = 0; i < pinfos.Length; i++)
				{
					// IsOut marks out parameters; ref parameters are by-ref but not IsOut, so they
					// land in both lists and are passed in as well as read back.
					bool isPureOut = pinfos[i].IsOut;
					bool isRef = pinfos[i].ParameterType.IsByRef;
					if (!isPureOut)
					{
						sourceParams.Add(pinfos[i]);
					}
					if (isPureOut || isRef)
					{
						destParams.Add(pinfos[i]);
						outIndices.Add(i);
					}
				}
				parameterInfos = sourceParams.ToArray();
				returnInfos = destParams.ToArray();
				methodReturnIndices = outIndices.ToArray();
			}
			else
			{
				parameterInfos = null;
				returnInfos = null;
				methodReturnIndices = null;
			}
		}

		private string GetSafeDisplayName(string displayName)
		{
			// Parameter names equal to the node's own port names get a -2 suffix (obj shows as
			// obj-2) so their labels stay distinct.
			if (string.Equals(displayName, "reflectionType"))
			{
				return "reflectionType-2";
			}
			if (string.Equals(displayName, "obj"))
			{
				return "obj-2";
			}
			if (string.Equals(displayName, "method"))
			{
				return "method-2";
			}

			return displayName;
		}
	}
}
