/*
 * Scans the loaded assemblies on first use and builds shared static tables from them. It produces
 * path-sorted menu entries for ScriptNode subclasses carrying a ScriptNodeAttribute, split into
 * runtime and editor lists and into Stage and Function subsets. It also builds full-name maps of
 * node types and of public top-level types, a flag table keyed by type handle, and a sorted list
 * of public Component subclasses. Every public getter and lookup calls Collect first if the field
 * it reads is still null, and one Collect call fills every table. FindType adds array and generic
 * name parsing on top of these maps, plus a per-name cache filled by probing assemblies directly.
 */
#pragma warning disable 0618
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace CytaZa
{
    /// <summary>
    /// 脚本节点编辑器信息收集器
    /// </summary>
    public static class ScriptNodeRegister
    {
        // 收集到的脚本节点信息列表
        private static NodeEntry[] nodeEntries;

        // 收集到可以用于 Stage 中的脚本节点信息列表
        private static NodeEntry[] nodeStageEntries;

        // 收集到可以用于 Function 中的脚本节点信息列表
        private static NodeEntry[] nodeFunctionEntries;

        // 收集到的编辑器脚本节点信息列表
        private static NodeEntry[] nodeEditorEntries;

        // 收集到编辑器可以用于 Stage 中的脚本节点信息列表
        private static NodeEntry[] nodeEditorStageEntries;

        // 收集到编辑器可以用于 Function 中的脚本节点信息列表
        private static NodeEntry[] nodeEditorFunctionEntries;

        // 收集到的脚本节点类型映射表
        private static Dictionary<string, Type> nodeTypeMap;

        // 收集到的编辑器脚本节点类型映射表
        private static Dictionary<string, Type> nodeEditorTypeMap;

        // 收集到的所有类型
        private static Dictionary<string, Type> allTypeMap;

        // 收集到所有编辑器类型
        private static Dictionary<string, Type> allEditorTypeMap;

        // 额外找到的全类名映射表
        private static Dictionary<string, Type> cachedTypeMap;

        // 额外找到的所有编辑器类型映射表
        private static Dictionary<string, Type> cachedEditorTypeMap;

        // 节点类型标记表
        private static Dictionary<RuntimeTypeHandle, ScriptNode.NodeFlags> nodeFlagsMap;

        // 收集到的组件类型列表
        private static List<Type> componentTypes;

        /// <summary>
        /// 收集到的组件类型列表
        /// </summary>
        public static IEnumerable<Type> ComponentTypes
        {
            get
            {
                // Collect assigns every table in one pass, so a null field here means no scan has
                // run yet, and the first reader of any table triggers the whole scan.
                if (componentTypes == null)
                {
                    Collect();
                }

                return componentTypes;
            }
        }

        /// <summary>
        /// 收集到的所有类型
        /// </summary>
        public static IEnumerable<Type> AllTypes
        {
            get
            {
                if (allTypeMap == null)
                {
                    Collect();
                }

                // Only runtime-assembly types are exposed here; editor-assembly types live in a
                // separate map, and static classes are never indexed at all.
                return allTypeMap.Values;
            }
        }

        // 收集函数
        private static void Collect()
        {
            // Entries collect in lists first; the public arrays are built from them only after
            // every assembly is scanned and each list is sorted.
            List<NodeEntry> entryList = new List<NodeEntry>();
            List<NodeEntry> stageEntryList = new List<NodeEntry>();
            List<NodeEntry> functionEntryList = new List<NodeEntry>();
            List<NodeEntry> editorEntryList = new List<NodeEntry>();
            List<NodeEntry> editorStageEntryList = new List<NodeEntry>();
            List<NodeEntry> editorFunctionEntryList = new List<NodeEntry>();

            // Fresh instances make a repeated Collect a full rebuild rather than an append onto
            // old contents.
            nodeTypeMap = new Dictionary<string, Type>();
            nodeEditorTypeMap = new Dictionary<string, Type>();
            allTypeMap = new Dictionary<string, Type>();
            allEditorTypeMap = new Dictionary<string, Type>();
            // Both caches start empty and are filled later by FindTypeInAllAssemblies; FindType
            // always ensures Collect has run, so that method can use them without a null check.
            cachedTypeMap = new Dictionary<string, Type>();
            cachedEditorTypeMap = new Dictionary<string, Type>();
            nodeFlagsMap = new Dictionary<RuntimeTypeHandle, ScriptNode.NodeFlags>();
            componentTypes = new List<Type>();

            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblies.Length; i++)
            {
                Assembly assembly = assemblies[i];
                if (IsAssemblyIgnored(assembly))
                {
                    continue;
                }

                // Decided once per assembly: all of its types go either to the editor-side tables
                // or to the runtime-side ones. Outside the editor this is always false.
                bool editor = IsAssemblyEditor(assembly);
                // An exception while handling this assembly's types stops only the rest of that
                // assembly; anything already added from it stays, and the scan moves on to the
                // next assembly.
                try
                {
                    Type[] types = ReflectionHelper.GetAssemblyTypes(assembly);
                    for (int j = 0; j < types.Length; j++)
                    {
                        Type type = types[j];

                        // Reflection reports static classes as both abstract and sealed. They go
                        // to InitializeType and are then skipped, so no static class enters the
                        // type maps, the component list or the node tables.
                        if (type.IsAbstract && type.IsSealed)
                        {
                            InitializeType(type);
                            continue;
                        }

                        // Only public, non-generic, top-level types are indexed by full name; the
                        // indexer lets a later assembly silently replace an earlier type with the
                        // same full name.
                        if (type.IsVisible && !type.IsGenericType && !type.IsNested)
                        {
                            if (!editor)
                            {
                                allTypeMap[type.FullName] = type;
                            }
                            else
                            {
                                allEditorTypeMap[type.FullName] = type;
                            }

                            //收集 Component 继承的 Type
                            if (type.IsSubclassOf(typeof(Component)) && type.IsPublic)
                            {
                                // Public Component subclasses are gathered from runtime and editor
                                // assemblies alike and sorted by full name at the end.
                                componentTypes.Add(type);
                            }
                        }

                        // 仅收集 Node 继承的类
                        if (!type.IsAbstract && !type.IsGenericType && !type.IsNested && type.IsSubclassOf(typeof(ScriptNode)))
                        {
                            // 特性
                            object[] arr = type.GetCustomAttributes(typeof(ScriptNodeAttribute), false);
                            // Inherit is false, so a subclass counts as attributed only if it
                            // declares ScriptNodeAttribute itself; only the first instance is
                            // read.
                            if (arr.Length > 0)
                            {
                                ScriptNodeAttribute attribute = arr[0] as ScriptNodeAttribute;
                                // A null or empty Path leaves the type out of every table: no
                                // entry, no name mapping and no flags. A node with no attribute at
                                // all is treated differently and still gets a name mapping below.
                                if (attribute != null && !string.IsNullOrEmpty(attribute.Path))
                                {
                                    if (!editor)
                                    {
                                        // One NodeEntry object is shared by the full list and by
                                        // whichever of the Stage and Function lists it qualifies
                                        // for.
                                        NodeEntry item = new NodeEntry(attribute.Path, attribute.Description, type, attribute.Flags);
                                        entryList.Add(item);

                                        if (attribute.AllowInStages)
                                        {
                                            stageEntryList.Add(item);
                                        }

                                        if (attribute.AllowInFunctions)
                                        {
                                            functionEntryList.Add(item);
                                        }
                                    }
                                    else
                                    {
                                        // Editor nodes get an Editor/ path prefix, so after
                                        // sorting they sit together under that branch; for
                                        // example, Math/Add becomes Editor/Math/Add.
                                        NodeEntry edi = new NodeEntry("Editor/" + attribute.Path, attribute.Description, type, attribute.Flags);
                                        editorEntryList.Add(edi);

                                        if (attribute.AllowInStages)
                                        {
                                            editorStageEntryList.Add(edi);
                                        }

                                        if (attribute.AllowInFunctions)
                                        {
                                            editorFunctionEntryList.Add(edi);
                                        }
                                    }

                                    // Unlike the indexer used for allTypeMap, Add throws on a
                                    // repeated full name. The catch logs the error and keeps the
                                    // first type, while the entry lists above already hold both
                                    // duplicates.
                                    try
                                    {
                                        if (!editor)
                                        {
                                            nodeTypeMap.Add(type.FullName, type);
                                        }
                                        else
                                        {
                                            nodeEditorTypeMap.Add(type.FullName, type);
                                        }
                                    }
                                    catch (ArgumentException)
                                    {
                                        Debug.LogError("Duplicated script nodes found with full name: " + type.FullName);
                                    }

                                    // The alias is an extra key in the same map pointing at this
                                    // type, so FindNodeType also resolves the former name. A taken
                                    // key drops the alias with a warning. An alias that claims a
                                    // name first makes a later real type of that name hit the
                                    // duplicate error, so the outcome depends on assembly scan
                                    // order.
                                    string oldClassFullName = attribute.OldClassFullName;
                                    if (!string.IsNullOrEmpty(oldClassFullName))
                                    {
                                        Dictionary<string, Type> dictionary = editor ? nodeEditorTypeMap : nodeTypeMap;
                                        if (!dictionary.ContainsKey(oldClassFullName))
                                        {
                                            dictionary.Add(oldClassFullName, type);
                                        }
                                        else
                                        {
                                            Debug.LogWarning("Unable to add node with OldClassFullName, as the class name already exists in the type map.");
                                        }
                                    }

                                    // Flags are stored only for attributed nodes with a path;
                                    // GetNodeFlags answers None for every other type.
                                    nodeFlagsMap.Add(type.TypeHandle, attribute.Flags);
                                }
                            }
                            else
                            {
                                // A concrete ScriptNode subclass without the attribute gets no
                                // menu entry and no flags, yet remains resolvable by full name
                                // through FindNodeType.
                                try
                                {
                                    if (!editor)
                                    {
                                        nodeTypeMap.Add(type.FullName, type);
                                    }
                                    else
                                    {
                                        nodeEditorTypeMap.Add(type.FullName, type);
                                    }
                                }
                                catch (ArgumentException)
                                {
                                    Debug.LogError("Duplicated script nodes found with full name: " + type.FullName);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Unable to collect types in assembly: " + assembly.FullName);
                    Debug.LogException(e);
                }
            }

            // string.CompareTo orders by the current culture; component types are ordered by full
            // name the same way.
            entryList.Sort((x, y) => x.nodePath.CompareTo(y.nodePath));
            stageEntryList.Sort((x, y) => x.nodePath.CompareTo(y.nodePath));
            functionEntryList.Sort((x, y) => x.nodePath.CompareTo(y.nodePath));
            editorEntryList.Sort((x, y) => x.nodePath.CompareTo(y.nodePath));
            editorStageEntryList.Sort((x, y) => x.nodePath.CompareTo(y.nodePath));
            editorFunctionEntryList.Sort((x, y) => x.nodePath.CompareTo(y.nodePath));
            componentTypes.Sort((x, y) => x.FullName.CompareTo(y.FullName));

            nodeEntries = entryList.ToArray();
            nodeStageEntries = stageEntryList.ToArray();
            nodeFunctionEntries = functionEntryList.ToArray();
            nodeEditorEntries = editorEntryList.ToArray();
            nodeEditorStageEntries = editorStageEntryList.ToArray();
            nodeEditorFunctionEntries = editorFunctionEntryList.ToArray();
        }

        /// <summary>
        /// Forces the static constructor of a static class marked InitializeWithScriptAttribute to
        /// run during the scan. The runtime runs a static constructor at most once, so an already
        /// initialized class is not rerun. A failing constructor is logged and the scan continues.
        /// </summary>
        private static void InitializeType(Type type)
        {
            object[] customAttributes = type.GetCustomAttributes(typeof(InitializeWithScriptAttribute), false);
            if (customAttributes.Length > 0)
            {
                try
                {
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// 获取NodeEntries
        /// </summary>
        /// <param name="includeEditor">是否包含编辑器自带的脚本</param>
        public static IEnumerable<NodeEntry> GetEntries(bool includeEditor)
        {
            // This is an iterator, so the null check and Collect run when enumeration starts, not
            // when the method is called. Runtime entries come first, then editor entries, each
            // group in path order.
            if (nodeEntries == null)
            {
                Collect();
            }

            for (int i = 0; i < nodeEntries.Length; i++)
            {
                yield return nodeEntries[i];
            }

            if (includeEditor)
            {
                for (int j = 0; j < nodeEditorEntries.Length; j++)
                {
                    yield return nodeEditorEntries[j];
                }
            }
        }

        /// <summary>
        /// 获取可用于 Stage 中的 NodeEntries
        /// </summary>
        /// <param name="includeEditor">是否包含编辑器自带的脚本</param>
        public static IEnumerable<NodeEntry> GetStageEntries(bool includeEditor)
        {
            // Same deferred pattern as GetEntries, over the Stage subsets.
            if (nodeStageEntries == null)
            {
                Collect();
            }

            for (int i = 0; i < nodeStageEntries.Length; i++)
            {
                yield return nodeStageEntries[i];
            }

            if (includeEditor)
            {
                for (int i = 0; i < nodeEditorStageEntries.Length; i++)
                {
                    yield return nodeEditorStageEntries[i];
                }
            }
        }

        /// <summary>
        /// 获取可用于 Function 中的 NodeEntries
        /// </summary>
        /// <param name="includeEditor">是否包含编辑器自带的脚本</param>
        public static IEnumerable<NodeEntry> GetFunctionEntries(bool includeEditor)
        {
            // Same deferred pattern as GetEntries, over the Function subsets.
            if (nodeFunctionEntries == null)
            {
                Collect();
            }

            for (int i = 0; i < nodeFunctionEntries.Length; i++)
            {
                yield return nodeFunctionEntries[i];
            }

            if (includeEditor)
            {
                for (int i = 0; i < nodeEditorFunctionEntries.Length; i++)
                {
                    yield return nodeEditorFunctionEntries[i];
                }
            }
        }

        /// <summary>
        /// 查找全类名匹配的节点类型
        /// </summary>
        /// <param name="fullName">类型全名</param>
        /// <param name="allowEditorNodes">是否允许查找编辑器类</param>
        public static Type FindNodeType(string fullName, bool allowEditorNodes)
        {
            // Runtime names, including OldClassFullName aliases, take precedence; an editor node
            // is returned only when no runtime key matches. A null fullName makes TryGetValue
            // throw ArgumentNullException.
            if (nodeTypeMap == null)
            {
                Collect();
            }

            Type type;
            if (nodeTypeMap.TryGetValue(fullName, out type))
            {
                return type;
            }

            if (allowEditorNodes && nodeEditorTypeMap.TryGetValue(fullName, out type))
            {
                return type;
            }

            return null;
        }

        /// <summary>
        /// 查找包含数组、泛型的类型全名
        /// </summary>
        /// <param name="fullName">支持格式：
        ///                         int[]
        ///                         Dictionary&lt;int,float&gt;
        ///                         System.Collections.Generic.List&lt;int&gt; </param>
        /// <param name="allowEditorTypes">是否允许查找编辑器类型</param>
        public static Type FindType(string fullName, bool allowEditorTypes)
        {
            //初始化类型字典
            if (allTypeMap == null)
            {
                Collect();
            }

            //查找数组类型
            if (fullName.EndsWith("[]"))
            {
                // Each trailing [] is stripped and the rest resolved recursively; for example,
                // System.Int32[][] resolves System.Int32[] first and then wraps it once more.
                fullName = fullName.Substring(0, fullName.Length - 2);
                Type type = FindType(fullName, allowEditorTypes);
                if (type != null)
                {
                    return type.MakeArrayType();
                }

                return null;
            }

            //查找泛型类型
            if (fullName.EndsWith(">"))
            {
                // Worked example: for
                // System.Collections.Generic.Dictionary<System.Int32,System.Single>, gName is
                // System.Collections.Generic.Dictionary and arrPara is System.Int32,System.Single.
                // Two arguments add one comma, so the lookup key becomes
                // System.Collections.Generic.Dictionary<,>.
                int iLeft = fullName.IndexOf('<');
                if (iLeft != -1)
                {
                    string gName = fullName.Substring(0, iLeft);
                    // The length drops the '<' and the final '>', leaving only the argument text;
                    // an empty argument list such as List<> returns null.
                    string arrPara = fullName.Substring(iLeft + 1, fullName.Length - 1 - (iLeft + 1));
                    if (arrPara.Length > 0)
                    {
                        // Every comma splits and nothing is trimmed, so an argument cannot itself
                        // contain a comma, and a space after a comma stays part of the next name.
                        string[] aryStrPara = arrPara.Split(',');
                        gName += '<';
                        gName += new string(',', aryStrPara.Length - 1);
                        gName += '>';

                        // FindGenericType knows only the fully qualified List<> and Dictionary<,>
                        // definitions; a short name such as Dictionary<,> yields null, and so does
                        // the whole lookup.
                        Type genDefType = FindGenericType(gName);
                        if (genDefType != null)
                        {
                            Type[] aryTypePara = new Type[aryStrPara.Length];
                            for (int i = 0; i < aryStrPara.Length; ++i)
                            {
                                // Arguments resolve under the same rules, arrays and generics
                                // included; one unresolved argument fails the whole type.
                                aryTypePara[i] = FindType(aryStrPara[i], allowEditorTypes);
                                if (aryTypePara[i] == null)
                                    return null;
                            }

                            return genDefType.MakeGenericType(aryTypePara);
                        }
                    }
                }

                return null;
            }

            Type type1;
            // Plain names are tried in the runtime map, then in the editor map if allowed, and
            // only then by probing assemblies.
            if (allTypeMap.TryGetValue(fullName, out type1))
            {
                return type1;
            }

            if (allowEditorTypes)
            {
                if (allEditorTypeMap.TryGetValue(fullName, out type1))
                {
                    return type1;
                }
            }

            return FindTypeInAllAssemblies(fullName, allowEditorTypes);
        }

        // 直接寻找所有的 Assembly 类型
        private static Type FindTypeInAllAssemblies(string fullName, bool allowEditorTypes)
        {
            Type type;
            // The caches hold names found by earlier probes, such as static, nested or generic
            // types that Collect leaves out of allTypeMap.
            if (cachedTypeMap.TryGetValue(fullName, out type))
            {
                return type;
            }

            if (allowEditorTypes)
            {
                if (cachedEditorTypeMap.TryGetValue(fullName, out type))
                {
                    return type;
                }
            }

            // A name that is not assembly-qualified makes Type.GetType search only the calling
            // assembly and the core library; a hit is cached in the map matching its assembly's
            // editor status.
            type = Type.GetType(fullName, false);
            if (type != null)
            {
                bool typeIsEditor = IsAssemblyEditor(type.Assembly);
                if (typeIsEditor)
                {
                    cachedEditorTypeMap[fullName] = type;
                }
                else
                {
                    cachedTypeMap[fullName] = type;
                }

                return type;
            }

            // The executing assembly is skipped because Type.GetType above already searched it.
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblies.Length; i++)
            {
                //排除当前程序集
                Assembly assembly = assemblies[i];

                //排除一些程序集加速查找
                if (assembly == executingAssembly || IsAssemblyIgnored(assembly))
                {
                    continue;
                }

                //检查程序集是否为编辑器程序集
                bool isEditorAssmebly = IsAssemblyEditor(assembly);
                // Editor assemblies are skipped unless allowed; the first assembly in AppDomain
                // order that defines the name wins and is cached.
                if (!allowEditorTypes && isEditorAssmebly)
                {
                    continue;
                }

                type = assembly.GetType(fullName, false);
                if (type != null)
                {
                    if (isEditorAssmebly)
                    {
                        cachedEditorTypeMap[fullName] = type;
                    }
                    else
                    {
                        cachedTypeMap[fullName] = type;
                    }

                    return type;
                }
            }

            // Misses are not cached, so an unknown name probes every assembly again on each call.
            return null;
        }


        /// <summary>
        /// Maps the name FindType builds to an open generic definition, using exact ordinal
        /// matching.
        /// </summary>
        private static Type FindGenericType(string fullName)
        {
            if (string.Equals(fullName, "System.Collections.Generic.List<>"))
            {
                return typeof(System.Collections.Generic.List<>);
            }
            else if (string.Equals(fullName, "System.Collections.Generic.Dictionary<,>"))
            {
                return typeof(System.Collections.Generic.Dictionary<,>);
            }

            return null;
        }

        /// <summary>
        /// 获取 Node 节点的标签
        /// </summary>
        public static ScriptNode.NodeFlags GetNodeFlags(Type nodeType)
        {
            if (nodeType == null)
            {
                throw new ArgumentNullException("nodeType", "The node type cannot be null.");
            }

            if (nodeFlagsMap == null)
            {
                Collect();
            }

            ScriptNode.NodeFlags nodeFlags;
            // The lookup uses the exact type handle, so a subclass without its own registration
            // reads None even when its base class has flags.
            if (nodeFlagsMap.TryGetValue(nodeType.TypeHandle, out nodeFlags))
            {
                return nodeFlags;
            }

            return ScriptNode.NodeFlags.None;
        }

        /// <summary>
        /// 是否排除的程序集
        /// </summary>
        private static bool IsAssemblyIgnored(Assembly assembly)
        {
            // 排除 Syntax
            if (assembly.FullName.StartsWith("SyntaxTree.VisualStudio.Unity"))
            {
                // Assemblies with this name prefix are skipped both by the scan and by the probe
                // in FindTypeInAllAssemblies.
                return true;
            }

            return false;
        }

        /// <summary>
        /// 是否Editor程序集
        /// </summary>
        private static bool IsAssemblyEditor(Assembly assembly)
        {
            // In a built player no assembly counts as editor, so everything goes to the runtime
            // tables and the editor lists stay empty.
            if (!Application.isEditor)
            {
                return false;
            }

            // Dynamic assemblies have no file location and get an empty path. Backslashes become
            // slashes on both sides so the prefix test also works on Windows paths.
            string assemblyPath = (assembly.IsDynamic ? string.Empty : assembly.Location).Replace('\\', '/');
            string unityDataPath = Application.dataPath.Replace('\\', '/');

            // An assembly outside the project's Assets folder counts as editor when its full name
            // contains Editor anywhere, matched case-sensitively.
            if (!assemblyPath.StartsWith(unityDataPath))
            {
                // 非 Assets 内的程序集
                if (assembly.FullName.Contains("Editor"))
                {
                    return true;
                }

                return false;
            }

            // Inside Assets, path segments are walked from the file name back toward Assets, and
            // any folder named exactly Editor marks the assembly as editor. With dataPath
            // /P/Assets, /P/Assets/Lib/Editor/X.dll returns true at the second segment from the
            // end, while /P/Assets/Lib/X.dll reaches Assets and returns false.
            string[] paths = assemblyPath.Split('/');
            for (int i = paths.Length - 1; i >= 0; i--)
            {
                string path = paths[i];
                if (string.Equals(path, "Editor"))
                {
                    return true;
                }

                if (string.Equals(path, "Assets"))
                {
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// 收集到的节点描述
        /// </summary>
        public class NodeEntry
        {
            /// <summary>
            /// 路径
            /// </summary>
            public string nodePath;

            /// <summary>
            /// 描述
            /// </summary>
            public string nodeDescription;

            /// <summary>
            /// 节点类型
            /// </summary>
            public Type nodeType;

            /// <summary>
            /// 标签
            /// </summary>
            public ScriptNode.NodeFlags nodeFlags;

            /// <summary>
            /// 节点描述构造
            /// </summary>
            /// <param name="path">路径</param>
            /// <param name="description">描述</param>
            /// <param name="nodeType">节点类型</param>
            /// <param name="nodeFlags">标签</param>
            public NodeEntry(string path, string description, Type nodeType, ScriptNode.NodeFlags nodeFlags)
            {
                this.nodePath = path;
                // A null description becomes empty, so nodeDescription is never null after
                // construction; path, type and flags are stored as given.
                this.nodeDescription = description ?? string.Empty;
                this.nodeType = nodeType;
                this.nodeFlags = nodeFlags;
            }
        }
    }
}
#pragma warning restore 0618
#pragma warning restore 1591 
