// Stand-in for Unity.Collections (Unity is not available here): NativeArray over a managed array.
using System;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        T[] items;
        public NativeArray(int length, Allocator allocator) { items = new T[length]; }
        public T this[int index] => items[index];
        public void Dispose() => items = null;
    }
}
