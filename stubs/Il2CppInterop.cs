// Stand-in for Il2CppInterop: the base of every interop object, with a stable Pointer and
// TryCast, and the Il2CppSystem collections, which here are the System ones.
using System;
using System.Threading;

namespace Il2CppInterop.Runtime
{
    public class Il2CppObjectBase
    {
        private static long _lastPointer;

        /// <summary>The native object's address: one number per object, for as long as it lives.</summary>
        public IntPtr Pointer { get; internal set; } = NewPointer();

        internal static IntPtr NewPointer() => (IntPtr)Interlocked.Increment(ref _lastPointer);

        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T>
    {
    }

    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue>
    {
    }
}
