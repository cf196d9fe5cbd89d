using System;
using System.Reflection;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace CytaZa {
	/// <summary>
	/// Provides extended reflection support to retrieve, create and work with
	/// methods, fields and types from a method signature declaration.
	/// </summary>
	internal static class ReflectionHelper {

		#region Fields

		/// <summary>
		/// Maps short keywords to types in both directions; "list" and "dictionary" map to open
		/// generic definitions.
		/// </summary>
		private static Dictionary<string, Type> commonTypes;

		#endregion

		#region Constructors

		static ReflectionHelper() {

			commonTypes = new Dictionary<string, Type>();
			commonTypes.Add("sbyte", typeof(System.SByte));
			commonTypes.Add("byte", typeof(System.Byte));
			commonTypes.Add("short", typeof(System.Int16));
			commonTypes.Add("ushort", typeof(System.UInt16));
			commonTypes.Add("int", typeof(System.Int32));
			commonTypes.Add("uint", typeof(System.UInt32));
			commonTypes.Add("long", typeof(System.Int64));
			commonTypes.Add("ulong", typeof(System.UInt64));
			commonTypes.Add("float", typeof(System.Single));
			commonTypes.Add("double", typeof(System.Double));
			commonTypes.Add("string", typeof(System.String));
			commonTypes.Add("decimal", typeof(System.Decimal));
			commonTypes.Add("object", typeof(System.Object));
			commonTypes.Add("list", typeof(List<>));
			commonTypes.Add("dictionary", typeof(Dictionary<,>));
		}

		#endregion

		#region Methods

		/// <summary>
		/// Retrieves the method name and the types from a method declaration.
		/// </summary>
		/// <param name="methodDeclaration">The method declaration, eg: DoSomething()</param>
		/// <param name="allowEditorTypes">Also finds editor specific types such as nodes.</param>
		/// <param name="types">The types array making up the arguments for the method if any.</param>
		/// <param name="genericTypes">The types array making up the generic arguments for the method if any.</param>
		/// <returns>The method name.</returns>
		public static string GetMethodNameAndTypes(string methodDeclaration, bool allowEditorTypes, out Type[] types, out Type[] genericTypes) {

			// Expects the form Name<G1:G2>(T1,T2); generic arguments use ':' and parameters use
			// ',' as separators.
			int index = methodDeclaration.IndexOf('(');
			if(index != -1) {
				// A missing ')' leaves types null, while empty parentheses give an empty array.
				int endIndex = methodDeclaration.IndexOf(')', index + 1);
				if(endIndex != -1) {
					var typesStr = methodDeclaration.Substring(index + 1, endIndex - (index + 1));
					types = GetTypeArrayFromStr(typesStr, ',', allowEditorTypes);
					return GetMethodNameAndGenerics(methodDeclaration.Substring(0, index), allowEditorTypes, out genericTypes);
				}
				types = null;
				return GetMethodNameAndGenerics(methodDeclaration.Substring(0, index), allowEditorTypes, out genericTypes);
			}

			types = null;
			return GetMethodNameAndGenerics(methodDeclaration, allowEditorTypes, out genericTypes);
		}

		/// <summary>
		/// Retrieves the method declaration from a method.
		/// </summary>
		/// <param name="methodInfo">The method info.</param>
		/// <returns>The method declaration, eg: DoSomething()</returns>
		public static string GetMethodDeclaration(MethodInfo methodInfo) {
			
			var sb = new StringBuilder();

			sb.Append(methodInfo.Name);

			Type[] types;

			if(methodInfo.IsGenericMethod) {
				sb.Append('<');
				types = methodInfo.GetGenericArguments();
				// Generic arguments use ':' so the ',' between parameters is not confused with
				// them.
				GetTypeArrayString(sb, types, ':');
				sb.Append('>');
			}

			var parameters = methodInfo.GetParameters();
			if(parameters != null && parameters.Length > 0) {
				types = new Type[parameters.Length];
				for(int i = 0; i < parameters.Length; ++i) {
					types[i] = parameters[i].ParameterType;
				}
				sb.Append('(');
				GetTypeArrayString(sb, types, ',');
				sb.Append(')');
			}
			else {
				// Always writes parentheses, so the result can be read back by
				// GetMethodNameAndTypes.
				sb.Append("()");
			}

			return sb.ToString();
		}

		/// <summary>
		/// Tries to retrieve all the types from a loaded assembly without throwing insane warnings.
		/// </summary>
		public static Type[] GetAssemblyTypes(Assembly assembly) {

			try {
				return assembly.GetTypes();
			}
			catch(ReflectionTypeLoadException e) {

				Debug.LogError("Unable to analyze types in assembly: " + assembly.FullName);
				Debug.LogError("=== START OF EXCEPTIONS ===");
				Debug.LogException(e);
				if(e.InnerException != null) {
					Debug.LogException(e.InnerException);
				}
				if(e.LoaderExceptions != null) {
					foreach(var loaderException in e.LoaderExceptions) {
						if(loaderException != null) {
							Debug.LogException(loaderException);
							if(loaderException.InnerException != null) {
								Debug.LogException(loaderException.InnerException);
							}
						}
					}
				}
				Debug.LogError("=== END OF EXCEPTIONS ===");

				// Types that failed to load are null in this array and are skipped.
				var loaderTypes = e.Types;
				var types = new List<Type>();
				for(int i = 0; i < loaderTypes.Length; ++i) {
					try {
						// Touching a partly loaded type can throw, so each check is guarded
						// separately.
						if(loaderTypes[i] != null && loaderTypes[i].Assembly == assembly) {
							types.Add(loaderTypes[i]);
						}
					}
					catch {
						try {
							if(loaderTypes[i] != null) {
								Debug.LogError("Unable to analyze type: " + loaderTypes[i].FullName);
							}
						}
						catch {}
					}
				}

				return types.ToArray() ;
			}
		}

		// PRIVATE ///////////////////////////////////////////////////////////

		/// <summary>
		/// Retrieves the method name, generics and construct all the types from the generic declaration.
		/// </summary>
		private static string GetMethodNameAndGenerics(string method, bool allowEditorTypes, out Type[] genericArgs) {

			int index = method.IndexOf('<');
			if(index != -1) {
				// LastIndexOf pairs the first '<' with the last '>', so nested generics stay
				// inside the argument string.
				int endIndex = method.LastIndexOf('>');
				if(endIndex != -1 && endIndex > index) {
					var genericsStr = method.Substring(index + 1, endIndex - (index + 1));
					genericArgs = GetTypeArrayFromStr(genericsStr, ':', allowEditorTypes);
					return method.Substring(0, index);
				}
				genericArgs = null;
				return method.Substring(0, index);
			}

			genericArgs = null;
			return method;
		}

		/// <summary>
		/// Constructs a type array from its declaration.
		/// </summary>
		private static Type[] GetTypeArrayFromStr(string typesStr, char separatorChar, bool allowEditorTypes) {

			if(string.IsNullOrEmpty(typesStr)) {
				return new Type[0];
			}

			string[] types = CustomTypeSplit(typesStr, separatorChar);

			var resultArray = new Type[types.Length];
			for(int i = 0; i < types.Length; ++i) {
				resultArray[i] = GetTypeFromStr(types[i].Trim(), allowEditorTypes);
				if(resultArray[i] == null) {
					Debug.LogError("[REFLECTION] Unable to get type from string '"+ types[i] + "'.");
				}
			}

			return resultArray;
		}

		/// <summary>
		/// A string split that takes into consideration parenthesis and other separators.
		/// </summary>
		private static string[] CustomTypeSplit(string typesStr, char separatorChar) {

			int index = GetNextSeparator(typesStr, 0, separatorChar);
			if(index != -1) {
				int beginningIndex = 0;
				var strings = new List<string>();
				while(index != -1) {
					strings.Add(typesStr.Substring(beginningIndex, index - beginningIndex));
					beginningIndex = index + 1;
					index = GetNextSeparator(typesStr, index + 1, separatorChar);
				}
				strings.Add(typesStr.Substring(beginningIndex));

				return strings.ToArray();
			}
			
			return new string[] { typesStr };
		}

		/// <summary>
		/// Separator seek that takes level into consideration.
		/// </summary>
		private static int GetNextSeparator(string text, int offset, char separatorChar) {

			int index = text.IndexOf(separatorChar, offset);
			if(index == -1) {
				return -1;
			}
			else {
				// Looks only at the text before the found separator for an opening '<' or '['.
				int innerGenericsIndex = text.IndexOf('<', offset, index - offset);
				int innerArrayIndex = text.IndexOf('[', offset, index - offset);

				if(innerGenericsIndex != -1) {
					// Closing '>' is found through the same search, so nested generics are skipped
					// level by level.
					int genEnd = GetNextSeparator(text, innerGenericsIndex + 1, '>');
					if(genEnd != -1) {
						return GetNextSeparator(text, genEnd + 1, separatorChar);
					}
				}
				else if(innerArrayIndex != -1) {
					int brackEnd = text.IndexOf(']', innerArrayIndex + 1);
					if(brackEnd != -1) {
						return GetNextSeparator(text, brackEnd+1, separatorChar);
					}
				}
				else {
					return index;
				}
			}

			// An unclosed '<' or '[' means no separator is reported, so the rest is treated as one
			// type.
			return -1;
		}

		/// <summary>
		/// Gets the type from a standard string such as 'System.Collections.Hashtable'.
		/// </summary>
		private static Type GetTypeFromStr(string typeName, bool allowEditorTypes) {

			if(typeName == null || typeName.Length < 1) {
				return null;
			}

			try {
				// Suffix order matters: '&' is removed first, then array brackets, then '*',
				// reversing the writing order.
				char lastChar = typeName[typeName.Length - 1];

				// Check if type is passed by ref
				if(lastChar == '&') {
					var type = GetTypeFromStr(typeName.Substring(0, typeName.Length - 1), allowEditorTypes);
					if(type != null) {
						type = type.MakeByRefType();
					}
					return type;
				}

				// Check if type is an Array
				if(lastChar == ']' && typeName.Length > 2) {
					char prevToken = typeName[typeName.Length - 2];

					// 1D array type
					if(prevToken == '[') {
						typeName = typeName.Substring(0, typeName.Length - 2);
						var type = GetTypeFromStr(typeName, allowEditorTypes);
						if(type != null) {
							type = type.MakeArrayType();
						}
						return type;
					}

					// Multi-dimension array type
					if(prevToken == '.') {

						// "[.]" is rank 2 and each extra '.' adds one, e.g. "int[..]" is rank 3.
						int rank = 2;
						int index = typeName.Length - 3;
						while(index > 0 && typeName[index] == '.') {
							rank += 1;
							index -= 1;
						}

						typeName = typeName.Substring(0, index);
						var type = GetTypeFromStr(typeName, allowEditorTypes);
						if(type != null) {
							type = type.MakeArrayType(rank);
						}
						return type;
					}
				}
				else if(lastChar == '*') {
					var type = GetTypeFromStr(typeName.Substring(0, typeName.Length-1), allowEditorTypes);
					if(type != null) {
						type = type.MakePointerType();
					}
					return type;
				}
				else if(lastChar == '>') {
					int index = typeName.IndexOf('<');
					if(index != -1) {
						// Takes the text between the first '<' and the final '>', e.g. "list<int>"
						// gives "int".
						string genericsStrings = typeName.Substring(index + 1, typeName.Length - 1 - (index + 1));
						typeName = typeName.Substring(0, index);
						Type baseType = GetOnlyTypeFromStr(typeName, allowEditorTypes);
						if(baseType != null) {
							var genArgs = GetTypeArrayFromStr(genericsStrings, ':', allowEditorTypes);
							// Throws if the argument count does not fit; the catch below then logs
							// it and returns null.
							baseType = baseType.MakeGenericType(genArgs);
						}
						return baseType;
					}
				}
				else {
					return GetOnlyTypeFromStr(typeName, allowEditorTypes);
				}
			}
			catch(Exception e) {
				Debug.LogException(e);
			}

			return null;
		}

		/// <summary>
		/// Gets a raw type without it being an array, pointer or a private type.
		/// </summary>
		private static Type GetOnlyTypeFromStr(string typeName, bool allowEditorTypes) {

			Type type;
			// Keyword lookup first, then types registered with ScriptNodeRegister, then the
			// runtime's own type search.
			if(commonTypes.TryGetValue(typeName, out type)) {
				return type;
			}

			type = ScriptNodeRegister.FindType(typeName, allowEditorTypes);
			if(type != null) {
				return type;
			}

			return Type.GetType(typeName, false);
		}

		/// <summary>
		/// Constructs the type string of an array of types.
		/// </summary>
		private static void GetTypeArrayString(StringBuilder sb, Type[] types, char separatorChar) {
			
			if(types != null) {
				for(int i = 0; i < types.Length; ++i) {

					if(i > 0) {
						sb.Append(separatorChar);
					}

					var type = types[i];
					if(type.HasElementType) {
						GetTypeArrayString(sb, new Type[] { type.GetElementType() }, separatorChar);
					}
					else {
						sb.Append(GetTypeString(type));
					}

					// Handle genercics
					if(type.IsGenericType) {
						var genericArgs = type.GetGenericArguments();
						sb.Append('<');
						GetTypeArrayString(sb, genericArgs, ':');
						sb.Append('>');
					}

					// Handle arrays
					if(type.IsArray) {
						int rank = type.GetArrayRank();
						// GetArrayRank is at least 1, so a 1D array writes "[]" via the else
						// branch; each extra rank adds '.'.
						if(rank == 0) {
							sb.Append("[]");
						}
						else {
							sb.Append('[');
							for(int r = 1; r < rank; ++r) {
								sb.Append('.');
							}
							sb.Append(']');
						}
					}

					// Handle by ref
					if(type.IsByRef) {
						sb.Append('&');
					}

					// Handle pointers
					if(type.IsPointer) {
						sb.Append('*');
					}
				}
			}
		}
		/// <summary>
		/// Converts a type to its declaration.
		/// </summary>
		private static string GetTypeString(Type type) {
			
			// Construct base type by ignoring modifiers
			while(type.IsPointer || type.IsByRef || type.IsArray) {
				// Strips modifiers so the base name is written once; the suffixes are added by
				// GetTypeArrayString.
				type = type.GetElementType();
			}

			// If type is generic, return the generic definition elements
			if(type.IsGenericType) {
				type = type.GetGenericTypeDefinition();
			}

			// Serialize commonly used types
			foreach(var kvp in commonTypes) {
				// Linear scan; the keyword is used when the type is in the table, otherwise the
				// full name.
				if(kvp.Value == type) {
					return kvp.Key;
				}
			}

			return type.FullName;
		}

		#endregion
	}
}
