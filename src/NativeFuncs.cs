/*
 * Managed versions of native memory and process calls. memset and memcpy work on raw addresses,
 * GetCurrentProcess returns a zero handle, and TerminateProcess exits with the given code.
 */
using System;
using System.Runtime.InteropServices;

// managed bodies for the native calls the game made
public static unsafe class NativeFuncs
{
    public static void memset(IntPtr dst, int val, UIntPtr count)
    {
        // Only the low byte of val is written.
        NativeMemory.Fill((void*)dst, count, (byte)val);
    }

    public static void memcpy(nint dst, nint src, int count)
    {
        Buffer.MemoryCopy((void*)src, (void*)dst, count, count);
    }

    public static IntPtr GetCurrentProcess()
    {
        return IntPtr.Zero;
    }

    public static void TerminateProcess(IntPtr process, uint exitCode)
    {
        Environment.Exit((int)exitCode);
    }
}
