using System;
using System.Collections.Generic;
using System.Reflection;

namespace CalmCentral
{
    static class ReflectionHelper {
        public static Type[] GetAssemblyTypes(Assembly assembly) {
            try {
                return assembly.GetTypes();
            } catch (ReflectionTypeLoadException exp) {
                // After a partial load failure, Types holds null for each type that failed. Only
                // the loaded types from this assembly are kept.
                Type[] el = exp.Types;
                List<Type> elOut = new List<Type>();
                for (int i = 0; i < el.Length; i++) {
                    // Touching a broken type can throw, and such a type is skipped.
                    try {
                        if (el[i] != null && el[i].Assembly == assembly) {
                            elOut.Add(el[i]);
                        }
                    } catch { }
                }
                return elOut.ToArray();
            }
        }
    }
}
