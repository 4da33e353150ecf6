// Stand-in for Il2CppInterop: managed arrays in place of the IL2CPP array wrappers, the
// ClassInjector registry and the HideFromIl2Cpp attribute. No native runtime is involved.
using System;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    /// <summary>A reference type over a T[]: a table handed out is the table written.</summary>
    public class Il2CppStructArray<T> where T : unmanaged
    {
        private readonly T[] _items;
        public Il2CppStructArray(long size) { _items = new T[size]; }
        public int Length => _items.Length;
        public T this[int index] { get => _items[index]; set => _items[index] = value; }
    }

    public class Il2CppStringArray
    {
        private readonly string[] _items;
        public Il2CppStringArray(long size) { _items = new string[size]; }
        public int Length => _items.Length;
        public string this[int index] { get => _items[index]; set => _items[index] = value; }
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        private static readonly HashSet<Type> Registered = new HashSet<Type>();

        public static void RegisterTypeInIl2Cpp<T>() where T : class { Registered.Add(typeof(T)); }

        public static bool IsTypeRegisteredInIl2Cpp(Type type) { return Registered.Contains(type); }
    }
}

namespace Il2CppInterop.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event)]
    public class HideFromIl2CppAttribute : Attribute { }
}
