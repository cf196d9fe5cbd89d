/*
 * Finds every concrete class whose direct base is a closed GlobalScriptVariable<T>, creates one
 * instance of each, and serves them by name, by variable type, or by the value type they hold. The
 * scan runs once, in the static constructor, on first use of any member, so only assemblies loaded
 * by then contribute. The array keeps discovery order for enumeration, and the dictionary backs
 * Find. The GetWith* methods yield matches lazily. Each HasWith* method applies the same test as
 * its GetWith* counterpart but stops at the first match.
 */
using System;
using System.Collections.Generic;


namespace CytaZa
{
    public static class GlobalVariables
    {
        /// <summary>
        /// Both collections are filled together in CollectVariables and are never changed
        /// afterwards.
        /// </summary>
        private static IScriptVariable[]                            variables       = null;
        private static Dictionary<string, IScriptVariable>          variablesByName = null;


        public static int   VariableCount   { get { return variables.Length; } }
        public static IEnumerable<IScriptVariable>      Variables   { get { return variables; } }


        static GlobalVariables()
        {
            CollectVariables();
        }

        private static void CollectVariables()
        {
            List<IScriptVariable> varsList = new List<IScriptVariable>();
            variablesByName = new Dictionary<string, IScriptVariable>();

            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    foreach (Type type in ReflectionHelper.GetAssemblyTypes(assembly))
                    {
                        // Only the immediate base type is checked, so a class that derives from an
                        // existing global subclass is not picked up.
                        if (!type.IsAbstract && type.BaseType != null && type.BaseType.IsGenericType)
                        {
                            Type genericType = type.BaseType.GetGenericTypeDefinition();

                            if (genericType.TypeHandle.Equals(typeof(GlobalScriptVariable<>).TypeHandle))
                            {
                                // The nonPublic flag is needed because the built-in globals
                                // declare private parameterless constructors.
                                IScriptVariable variable = Activator.CreateInstance(type, true) as IScriptVariable;
                                varsList.Add(variable);
                                // Dictionary.Add throws on a repeated name; the catch below then
                                // logs the error and skips the remaining types of that assembly.
                                variablesByName.Add(variable.Name, variable);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure in one assembly is logged and the scan moves on to the next
                    // assembly.
                    UnityEngine.Debug.LogError("Unable to collect types in assembly: " + assembly.FullName);
                    UnityEngine.Debug.LogException(e);
                }
            }

            variables = varsList.ToArray();
        }

        /// <summary>
        /// For a generic type, this yields variables of exactly that type or of a subclass; for
        /// example, GlobalScriptVariable&lt;float&gt; matches Math.PI and Time.time. For an
        /// interface, it yields every variable. Any other type yields nothing.
        /// </summary>
        public static IEnumerable<IScriptVariable> GetWithType(Type variableType)
        {
            if (variableType.IsGenericType)
            {
                for (int i = 0; i < variables.Length; i++)
                {
                    Type varType = variables[i].GetType();
                    if (varType == variableType || varType.IsSubclassOf(variableType))
                        yield return variables[i];
                }
            }
            else if (variableType.IsInterface)
            {
                for (int i = 0; i < variables.Length; i++)
                    yield return variables[i];
            }
        }

        /// <summary>
        /// Matches when the variable's value type can be assigned to inputType; for example,
        /// typeof(object) matches every variable, while typeof(float) skips Camera.main.
        /// </summary>
        public static IEnumerable<IScriptVariable> GetWithInput(Type inputType)
        {
            for (int i = 0; i < variables.Length; i++)
            {
                if (variables[i].InputType == inputType || inputType.IsAssignableFrom(variables[i].InputType))
                {
                    yield return variables[i];
                }
            }
        }

        /// <summary>
        /// Uses the same type test as GetWithInput but skips read-only globals; among the globals
        /// shown, only Time.timeScale passes.
        /// </summary>
        public static IEnumerable<IScriptVariable> GetWithOutput(Type inputType)
        {
            for (int i = 0; i < variables.Length; i++)
            {
                if (!variables[i].IsReadOnly)
                {
                    if (variables[i].InputType == inputType || inputType.IsAssignableFrom(variables[i].InputType))
                    {
                        yield return variables[i];
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same rules as GetWithType, returning true at the first match; for an
        /// interface, the answer is true whenever any global exists.
        /// </summary>
        public static bool HasWithType(Type variableType)
        {
            if (variableType.IsGenericType)
            {
                for (int i = 0; i < variables.Length; i++)
                {
                    Type varType = variables[i].GetType();
                    if (varType == variableType || varType.IsSubclassOf(variableType))
                        return true;
                }
            }
            else if (variableType.IsInterface)
            {
                if (variables.Length > 0)
                    return true;
            }

            return false;
        }

        public static bool HasWithInput(Type inputType)
        {
            for (int i = 0; i < variables.Length; i++)
            {
                if (variables[i].InputType == inputType || inputType.IsAssignableFrom(variables[i].InputType))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool HasWithOutput(Type inputType)
        {
            for (int i = 0; i < variables.Length; i++)
            {
                if (!variables[i].IsReadOnly)
                {
                    if (variables[i].InputType == inputType || inputType.IsAssignableFrom(variables[i].InputType))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null for an unknown name; a null name makes Dictionary.TryGetValue throw.
        /// </summary>
        public static IScriptVariable Find(string variableName)
        {
            IScriptVariable variable;

            if (variablesByName.TryGetValue(variableName, out variable))
                return variable;

            return null;
        }

        /// <summary>
        /// Returns null both for an unknown name and for a variable whose value type is not T.
        /// </summary>
        public static GlobalScriptVariable<T> Find<T>(string variableName)
        {
            IScriptVariable variable;

            if (variablesByName.TryGetValue(variableName, out variable))
                return variable as GlobalScriptVariable<T>;

            return null;
        }
    }
}
