/*
 * Provides slot-based storage for unmanaged records. Each record starts with a SlabHeader holding
 * an allocated flag, a 1-based slot index, a player index and a generation. SlabHandle copies the
 * index and the player/generation word, so lookups can reject handles to freed or reallocated
 * slots. SlabAllocator<T> keeps the records in one growable unmanaged array, hands out handles
 * from allocate, resolves them with a throwing get or a null-returning tryGet, zeroes slots on
 * free, and copies its raw bytes for saving and loading. SystemInit.init creates the prototype
 * tables in dependency order.
 */
using System;
using System.Runtime.InteropServices;
using Unity.VisualScripting;
using UnityEngine;
using Object = UnityEngine.Object;

public struct SlabHeader
{
    // this is separate because unions cannot have fields requiring construction
    uint _indexAndAllocated;      // bit 31 is the flag, so bits 0-30 are the index
    public uint _playerIndexAndGeneration; // bit 24-31 is the player index (for players), and 0-23 is the generation (increments on each new allocation in a slot)

    public bool allocated
    {
        get
        {
            return (_indexAndAllocated & 0x80000000) != 0;
        }
        set
        {
            var indexBits = _indexAndAllocated & 0x7FFFFFFF;
            var allocBits = value ? 1U << 31 : 0U;
            _indexAndAllocated = indexBits | allocBits;
        }
    }

    public int index
    {
        get
        {
            return (int)(_indexAndAllocated & 0x7FFFFFFF);
        }
        set
        {
            SUtil.DebugAssert(value >= 0);
            var allocBits = _indexAndAllocated & 0x80000000;
            var indexBits = (uint)value;
            _indexAndAllocated = allocBits | indexBits;
        }
    }

    public int playerIndex
    {
        get
        {
            return (int)((_playerIndexAndGeneration & 0xFF000000U) >> 24);
        }
        set
        {
            SUtil.DebugAssert(value >= 0 && value < 256);
            // Keeps the low 24 generation bits and replaces the top 8; e.g. a value of 3 makes the
            // word 0x03 followed by the generation.
            _playerIndexAndGeneration = (_playerIndexAndGeneration & 0x00FFFFFF) | ((uint)value << 24);
        }
    }

    public uint perPlayerGeneration
    {
        get
        {
            return _playerIndexAndGeneration & 0x00FFFFFFU;
        }
        set
        {
            SUtil.DebugAssert(value <= 0xFFFFFF);
            _playerIndexAndGeneration = (_playerIndexAndGeneration & 0xFF000000U) | value;
        }
    }
};

public struct SlabHandle : IEquatable<SlabHandle>
{
    public int v;  // 0 is invalid
    public uint _playerIndexAndGeneration; // bit 24-31 is the player index (for players), and 0-23 is the generation (increments on each new allocation in a slot)

    public int playerIndex
    {
        get
        {
            return (int)((_playerIndexAndGeneration & 0xFF000000U) >> 24);
        }
    }

    public uint perPlayerGeneration
    {
        get
        {
            return _playerIndexAndGeneration & 0x00FFFFFFU;
        }
    }

    public static SlabHandle Null
    {
        get
        {
            return new SlabHandle() { v = 0, _playerIndexAndGeneration = 0 };
        }
    }

    /// <summary>
    /// Compares the slot and the player/generation word, so two allocations of the same slot with
    /// different generations give unequal handles.
    /// </summary>
    public bool Equals(SlabHandle other)
    {
        return v == other.v && _playerIndexAndGeneration == other._playerIndexAndGeneration;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(v, _playerIndexAndGeneration);
    }
}

public abstract class SlabAllocator<T> : SlabAllocator
    where T : unmanaged
{
    /// <summary>
    /// T's first field must be a SlabHeader at offset zero, because get, tryGet and allocate cast
    /// slot pointers to SlabHeader*. The array starts zeroed, so every slot begins unallocated.
    /// </summary>
    protected unsafe SlabAllocator(int initialSize = 256)
    {
        var requiredFields = typeof(T).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
        SUtil.DebugAssert(requiredFields[0].FieldType == typeof(SlabHeader));
        SUtil.DebugAssert(Marshal.OffsetOf(typeof(T), requiredFields[0].Name) == IntPtr.Zero);

        slabs = new(initialSize);
        slabs.zeroMemory();
    }

    protected unsafe T* get(SlabHandle handle)
    {
        // Handles are 1-based: v = 5 reads slot 4, and SlabHandle.Null maps to -1, which fails the
        // range check.
        var v = handle.v - 1;
        SUtil.ReleaseAssert(v >= 0 && v < slabs.size);

        var item = (SlabHeader*)(slabs.get(v));
        SUtil.ReleaseAssert(item->allocated);
        // Rejects a handle whose player/generation word differs from the slot's, as after the slot
        // is freed and allocated again with another generation.
        SUtil.ReleaseAssert(item->_playerIndexAndGeneration == handle._playerIndexAndGeneration);
        return (T*)item;
    }


    // NOT checked
    protected unsafe T* tryGet(SlabHandle handle)
    {
        // Runs the same checks as get but returns null on any failure, including the Null handle.
        var v = handle.v - 1;
        if (v < 0 || v >= slabs.size)
        {
            return null;
        }

        var item = (SlabHeader*)(slabs.get(v));
        if (!item->allocated) return null;
        if (item->_playerIndexAndGeneration != handle._playerIndexAndGeneration) return null;
        return (T*)item;
    }

    protected unsafe SlabHandle allocate(int playerIndex, uint perPlayerGeneration)
    {
        // find free slot
        int indexOfNextFree = -1;
        SlabHeader* item;
        // Linear scan for the first unallocated slot, so freed slots are reused before the array
        // grows.
        for (int j = 0; j < slabs.size; j++)
        {
            item = (SlabHeader*)slabs.get(j);
            if (!item->allocated)
            {
                indexOfNextFree = j;
                break;
            }
        }
        if (indexOfNextFree == -1)
        {
            // grow by 2x
            var prevSize = slabs.size;
            // Max(1, ...) keeps an empty array from staying empty. The first new slot is prevSize;
            // e.g. 256 full slots grow to 512 and the new allocation gets slot 256 and stored
            // index 257.
            slabs.realloc(Math.Max(1, prevSize * 2), true);
            indexOfNextFree = prevSize;
        }

        item = (SlabHeader*)slabs.get(indexOfNextFree);

        item->allocated = true;
        // Storing slot+1 means a zeroed header has index 0, which maps to the invalid handle
        // value.
        item->index = indexOfNextFree+1;
        item->playerIndex = playerIndex;
        item->perPlayerGeneration = perPlayerGeneration;

        return fabricateHandleFromPointer((T*)item);
    }

    public static SlabHandle fabricateHandleFromHeader(SlabHeader header)
    {
        return new SlabHandle() { v = header.index, _playerIndexAndGeneration = header._playerIndexAndGeneration };
    }

    protected unsafe static SlabHandle fabricateHandleFromPointer(T* item)
    {
        var header = *(SlabHeader*)item;
        return fabricateHandleFromHeader(header);
    }

    protected unsafe void free(SlabHandle handle)
    {
        // get validates the handle first, so a stale or null handle throws instead of clearing
        // another allocation.
        var item = (SlabHeader*)get(handle);
        SUtil.ReleaseAssert(item->allocated);
        // null the entire item
        var size = (ulong)sizeof(T);
        // Zeroing the header clears allocated and the generation, so get and tryGet with the old
        // handle then fail.
        NativeFuncs.memset((IntPtr)item, 0, (UIntPtr)size);
    }

    /// <summary>
    /// Replaces the whole slab array with size raw bytes, and headers come back exactly as saved,
    /// so handles in the saved data resolve again.
    /// </summary>
    public unsafe void loadFromBytes(byte[] bytes, int offset, int size)
    {
        slabs.reallocInBytes(size, false);
        Marshal.Copy(bytes, offset, (IntPtr)slabs.bytes, size);
    }

    public unsafe void writeToBytes(byte[] bytes, int offset)
    {
        Marshal.Copy((IntPtr)slabs.bytes, bytes, offset, slabs.sizeInBytes);
    }

    public unsafe int sizeInBytes => slabs.sizeInBytes;

    public UnManagedArray<T> slabs;
}

public class SUtil
{
    public static void ReleaseAssert(bool val, string message="")
    {
        if (!val)
        {
            // E.g. message "x" gives "assertion failed: x", and an empty message gives just
            // "assertion failed".
            throw new Exception("assertion failed" + (message.Length == 0 ? "" : ": " + message));
        }
    }

    public static void ReleaseAssertEqual(int expected, int actual)
    {
        if (expected != actual)
        {
            throw new Exception("assertion failed, expected: " + expected.ToString() + ", actual: " + actual.ToString());
        }
    }

    // only used in debug mode, if the condition is particularly slow (like searching)
    public static void DebugAssert(bool val, string message="")
    {
    }

    /// <summary>
    /// Fisher–Yates shuffle: walks n down from Count-1 to 1 and swaps list[n] with a random index
    /// in 0..n. Lists with 0 or 1 items are left unchanged.
    /// </summary>
    public static void shuffle<T>(System.Collections.Generic.IList<T> list, System.Random random)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = random.Next(n + 1);
            (list[n], list[k]) = (list[k], list[n]);
        }
    }
}

/// <summary>
/// Bit positions count from the least significant bit; e.g. setting bit 1 on 0 gives 2, and
/// clearing it gives 0 again.
/// </summary>
public static class Bit
{
    public static void set(ref int bits, int i, bool value)
    {
        SUtil.DebugAssert(i < 32);
        if (value)
        {
            bits = bits | (1 << i);
        }
        else
        {
            bits = bits & ~(1 << i);
        }
    }

    public static bool get(int bits, int i)
    {
        SUtil.DebugAssert(i < 32);
        return (bits & (1 << i)) != 0;
    }

    public static void set(ref byte bits, int i, bool value)
    {
        SUtil.DebugAssert(i < 8);
        if (value)
        {
            bits = (byte)(bits | (1 << i));
        }
        else
        {
            bits = (byte)(bits & ~(1 << i));
        }
    }

    public static bool get(byte bits, int i)
    {
        SUtil.DebugAssert(i < 8);
        return (bits & (1 << i)) != 0;
    }
}

public static class SystemInit
{

    /// <summary>
    /// Order matters: PropPrototypes' builders write placedBuildingId into
    /// InventoryItemPrototypes.instance, so that table must be created first.
    /// </summary>
    public static void init()
    {
        InventoryItemPrototypes.instance = new();
        FluidPrototypes.instance = new();
        PropPrototypes.instance = new ();
    }
}
