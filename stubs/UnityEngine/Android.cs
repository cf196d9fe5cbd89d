// Stand-in for the engine's Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJNIHelper). There is
// no Java VM: a Java class is the C# class whose full name is the Java class name (nested classes: '$'),
// and calls, fields and statics go to its members by name. The stand-ins of the Java classes the code
// uses (the activity, the plugins) are in stubs/Android/ (assembly Android).
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal readonly Type type;
        internal readonly object instance;

        public AndroidJavaObject(string className, params object[] args)
        {
            type = JavaClasses.Find(className);
            instance = Activator.CreateInstance(type, JavaClasses.Unwrap(args));
        }

        internal AndroidJavaObject(Type type, object instance) { this.type = type; this.instance = instance; }

        public void Call(string methodName, params object[] args) { JavaClasses.Invoke(type, instance, methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return JavaClasses.Wrap<T>(JavaClasses.Invoke(type, instance, methodName, args)); }

        public T GetStatic<T>(string fieldName)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
            FieldInfo field = type.GetField(fieldName, flags);
            if (field != null) return JavaClasses.Wrap<T>(field.GetValue(null));
            PropertyInfo property = type.GetProperty(fieldName, flags);
            if (property == null) throw new AndroidJavaException("java.lang.NoSuchFieldError: " + fieldName);
            return JavaClasses.Wrap<T>(property.GetValue(null));
        }

        /// <summary>The Java reference: zero for Java's null.</summary>
        public IntPtr GetRawObject() { return JavaClasses.Handle(instance); }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(JavaClasses.Find(className), null) { }
    }

    public static class AndroidJNIHelper
    {
        public static ArrayType ConvertFromJNIArray<ArrayType>(IntPtr array)
        {
            return array == IntPtr.Zero ? default(ArrayType) : (ArrayType)GCHandle.FromIntPtr(array).Target;
        }
    }

    internal static class JavaClasses
    {
        internal static Type Find(string className)
        {
            string name = className.Replace('$', '+');
            try { Assembly.Load("Android"); } catch (Exception) { }
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
            if (type == null) throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            return type;
        }

        internal static object[] Unwrap(object[] args)
        {
            return args.Select(a => a is AndroidJavaObject o ? o.instance : a).ToArray();
        }

        internal static object Invoke(Type type, object instance, string methodName, object[] args)
        {
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | (instance == null ? BindingFlags.Static : BindingFlags.Instance);
            MethodInfo method = type.GetMethods(flags).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            if (method == null) throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
            try { return method.Invoke(instance, Unwrap(args)); }
            catch (TargetInvocationException e) { throw new AndroidJavaException(e.InnerException.ToString()); }
        }

        /// <summary>A returned Java object comes back as an AndroidJavaObject (around null for Java's null).</summary>
        internal static T Wrap<T>(object value)
        {
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)))
                return (T)(object)new AndroidJavaObject(value == null ? typeof(object) : value.GetType(), value);
            return (T)value;
        }

        internal static IntPtr Handle(object instance)
        {
            return instance == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(instance));
        }
    }
}
