/*
 * Lists an assembly's types for Communicator's startup scan, keeping the loadable ones when
 * GetTypes throws ReflectionTypeLoadException.
 */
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
                Type[] types = exp.Types;
                List<Type> loadedTypes = new List<Type>();
                for (int i = 0; i < types.Length; i++) {
                    try {
                        // Types that failed to load appear as null in exp.Types, and any entry
                        // whose check throws is silently dropped.
                        if (types[i] != null && types[i].Assembly == assembly) {
                            loadedTypes.Add(types[i]);
                        }
                    } catch { }
                }
                return loadedTypes.ToArray();
            }
        }
    }
}
