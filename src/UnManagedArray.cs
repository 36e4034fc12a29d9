/*
 * A resizable array of unmanaged values in native memory, counted in elements and reached by
 * pointer. The finalizer frees the block, so pointers from get hold only while the object lives
 * and until the next realloc may move it.
 */
using System.Runtime.InteropServices;

public unsafe class UnManagedArray<T> where T : unmanaged
{
    public byte* bytes;
    public int size;

    public UnManagedArray(int count)
    {
        // bytes starts null, so Realloc acts as a first allocation.
        realloc(count, false);
    }

    ~UnManagedArray()
    {
        NativeMemory.Free(bytes);
    }

    public int sizeInBytes => size * sizeof(T);

    public T* get(int i)
    {
        // The caller must keep i within [0, size).
        return (T*)bytes + i;
    }

    public void zeroMemory()
    {
        NativeMemory.Clear(bytes, (nuint)sizeInBytes);
    }

    public void realloc(int newCount, bool zeroNewItems)
    {
        reallocInBytes(newCount * sizeof(T), zeroNewItems);
    }

    // keeps the old contents; zeroNewItems clears the grown tail (free slots must read as unallocated)
    public void reallocInBytes(int newSizeInBytes, bool zeroNewItems)
    {
        int oldSizeInBytes = sizeInBytes;
        bytes = (byte*)NativeMemory.Realloc(bytes, (nuint)newSizeInBytes);
        size = newSizeInBytes / sizeof(T);
        if (zeroNewItems && newSizeInBytes > oldSizeInBytes)
        {
            NativeMemory.Clear(bytes + oldSizeInBytes, (nuint)(newSizeInBytes - oldSizeInBytes));
        }
    }
}
