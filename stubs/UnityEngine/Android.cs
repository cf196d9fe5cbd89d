// Stand-in for the engine's Java bridge: AndroidJavaObject, AndroidJavaClass and AndroidJavaProxy call,
// by Java class name, the C# stand-ins of those Java classes (stubs/Android, assembly AndroidJava); a
// proxy reaches the Java side as an object of the Java interface it names; a class passed as an argument
// reaches it as its Java class (the C# type).
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message, Exception inner) : base(message, inner) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal object obj;
        internal Type type;
        const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        internal AndroidJavaObject(object obj, Type type) { this.obj = obj; this.type = type; }
        public AndroidJavaObject(string className, params object[] args) : this((object)null, JavaClass(className))
        {
            obj = Run(() => Activator.CreateInstance(type, ToJava(args ?? new object[] { null })));
        }

        internal static Type JavaClass(string className)
        {
            Type t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(x => x != null)
                ?? Assembly.Load("AndroidJava").GetType(className);
            if (t == null) throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className, null);
            return t;
        }

        static object[] ToJava(object[] args)
        {
            return args.Select(a => a is AndroidJavaClass c ? c.type : a is AndroidJavaObject o ? o.obj : a is AndroidJavaProxy p ? p.ToJava() : a).ToArray();
        }

        static T Run<T>(Func<T> call)
        {
            try { return call(); }
            catch (TargetInvocationException e) { throw new AndroidJavaException(e.InnerException.GetType().Name + ": " + e.InnerException.Message, e.InnerException); }
        }

        object Invoke(string methodName, object[] args)
        {
            args = ToJava(args ?? new object[] { null });
            MethodInfo m = type.GetMethods(Members).FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == args.Length);
            if (m == null) throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName, null);
            return Run(() => m.Invoke(obj, args));
        }

        internal static T FromJava<T>(object value)
        {
            // A Java null comes back as an object whose raw reference is zero.
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(value, value == null ? typeof(object) : value.GetType());
            return (T)value;
        }

        object Field(string fieldName)
        {
            FieldInfo f = type.GetField(fieldName, Members);
            if (f == null) throw new AndroidJavaException("java.lang.NoSuchFieldError: " + fieldName, null);
            return f.GetValue(obj);
        }

        public void Call(string methodName, params object[] args) { Invoke(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return FromJava<T>(Invoke(methodName, args)); }
        public T Get<T>(string fieldName) { return FromJava<T>(Field(fieldName)); }
        public T GetStatic<T>(string fieldName) { return FromJava<T>(Field(fieldName)); }
        public void Dispose() { obj = null; }

        /// <summary>The Java reference: zero for Java's null.</summary>
        public IntPtr GetRawObject() { return obj == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(obj)); }
    }

    public static class AndroidJNIHelper
    {
        public static ArrayType ConvertFromJNIArray<ArrayType>(IntPtr array)
        {
            return array == IntPtr.Zero ? default(ArrayType) : (ArrayType)GCHandle.FromIntPtr(array).Target;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base((object)null, JavaClass(className)) { }
    }

    public class AndroidJavaProxy
    {
        public readonly AndroidJavaClass javaInterface;
        public AndroidJavaProxy(string javaInterface) { this.javaInterface = new AndroidJavaClass(javaInterface); }

        /// <summary>Called for each call the Java side makes on the interface: the method of this name, with Java objects as AndroidJavaObject.</summary>
        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            MethodInfo m = GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == args.Length);
            if (m == null) throw new AndroidJavaException("No such proxy method: " + methodName, null);
            ParameterInfo[] ps = m.GetParameters();
            object result = m.Invoke(this, args.Select((a, i) => ps[i].ParameterType == typeof(AndroidJavaObject) ? AndroidJavaObject.FromJava<AndroidJavaObject>(a) : a).ToArray());
            return result == null ? null : new AndroidJavaObject(result, result.GetType());
        }

        internal object ToJava()
        {
            object java = DispatchProxy.Create(javaInterface.type, typeof(JavaInterface));
            ((JavaInterface)java).proxy = this;
            return java;
        }

        /// <summary>The Java interface object that forwards each call to the proxy.</summary>
        public class JavaInterface : DispatchProxy
        {
            internal AndroidJavaProxy proxy;
            protected override object Invoke(MethodInfo targetMethod, object[] args) { return proxy.Invoke(targetMethod.Name, args)?.obj; }
        }
    }
}
