// Stand-in for the engine's raw JNI access (AndroidJNI): the Java bridge stand-in (Android.cs) raises a
// Java exception at once as an AndroidJavaException, so none is ever left pending.
using System;

namespace UnityEngine
{
    public static class AndroidJNI
    {
        public static IntPtr ExceptionOccurred() { return IntPtr.Zero; }
        public static void ExceptionDescribe() { }
        public static void ExceptionClear() { }
    }
}
