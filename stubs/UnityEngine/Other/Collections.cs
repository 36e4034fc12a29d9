// Stand-in for Unity.Collections (Unity is not available here): NativeArray over a managed array.

namespace Unity.Collections
{
    public enum Allocator { Temp }

    public struct NativeArray<T> where T : struct
    {
        T[] items;
        public NativeArray(int length, Allocator allocator) { items = new T[length]; }
        public T this[int index] => items[index];
    }
}
