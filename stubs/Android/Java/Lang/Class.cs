// Stand-in for Mono.Android's Java.Lang.Class, Java.Lang.Reflect.Method and Java.Lang.Runtime: a Java
// class is the managed type behind it, its methods are found by name with .NET reflection, and the
// runtime's figures are this process's.
using System;
using System.Linq;
using System.Reflection;

namespace Java.Lang
{
    public sealed class Class : Object
    {
        internal readonly Type Type;

        Class(Type type)
        {
            Type = type;
        }

        public static Class FromType(Type type) => new Class(type);

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            var method = Type.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.IgnoreCase, parameterTypes.Select(p => p.Type).ToArray());
            return method == null ? throw new Exception("java.lang.NoSuchMethodException: " + name) : new Reflect.Method(method);
        }
    }

    public sealed class Runtime : Object
    {
        static readonly Runtime runtime = new Runtime();

        public static Runtime GetRuntime() => runtime;

        public int AvailableProcessors() => System.Environment.ProcessorCount;

        public long MaxMemory() => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;

        public long TotalMemory() => GC.GetGCMemoryInfo().HeapSizeBytes;

        public long FreeMemory() => Math.Max(0, TotalMemory() - GC.GetTotalMemory(false));
    }

    // Named in 001's binding signatures only.
    public sealed class StringBuilder : Object
    {
    }

    public class Thread : Object
    {
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Object
    {
        readonly MethodInfo method;

        internal Method(MethodInfo method)
        {
            this.method = method;
        }

        // Java hands back primitives boxed: here as an Object holding the value.
        public Object Invoke(Object receiver, params Object[] args)
        {
            var result = method.Invoke(receiver, args);
            return result as Object ?? (result == null ? null : new Object { Value = result });
        }
    }
}

namespace Java.Net
{
    // Named in 001's binding signatures only.
    public class HttpURLConnection : Java.Lang.Object
    {
    }
}
