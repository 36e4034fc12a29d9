/*
 * Logs, for each struct that is copied as raw bytes, its size, the offset and size of each leaf
 * field, and the byte ranges no field covers. inspectPaddingMain gathers the types from three
 * sources: a fixed list, the World's non-primitive value-type fields, and the element types of any
 * SlabAllocator<> in the base chain of a World field's type. It then runs inspect on each type
 * named in args, or on all of them when args is empty. inspect flattens a struct through collect,
 * which recurses into nested structs and gets each field offset from offsetOf, then marks the
 * covered bytes to find the holes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine;

// inspect_padding [TypeName...]: size, field offsets and padding holes of the structs that saves, packets and replays copy raw.
public static class InspectPaddingMain
{
    const BindingFlags instanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static void inspectPaddingMain(string[] args)
    {
        var types = new List<Type> { typeof(InputAction), typeof(PlayerData), typeof(BasicPlayerData), typeof(PlayerDataList), typeof(ClientToServerPacket) };
        // the world's data and the elements of its slab allocators
        foreach (var field in typeof(World).GetFields(instanceFields))
        {
            if (field.FieldType.IsValueType && !field.FieldType.IsPrimitive)
            {
                types.Add(field.FieldType);
            }
            // Walks the whole base-type chain, so a World field of a class derived from
            // SlabAllocator<Node>, such as NodeAllocator, still yields Node.
            for (var t = field.FieldType; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(SlabAllocator<>))
                {
                    types.AddRange(t.GetGenericArguments());
                }
            }
        }
        // Distinct drops a type reached twice, for example one that is both in the fixed list and
        // a World field.
        foreach (var type in types.Distinct())
        {
            // Matches on the simple Name, not the full name; a name in args that matches no
            // gathered type prints nothing.
            if (args.Length == 0 || args.Contains(type.Name))
            {
                inspect(type);
            }
        }
    }

    static void inspect(Type type)
    {
        int size = sizeOf(type);
        var leaves = new List<(int offset, int size, string name, Type type)>();
        collect(type, 0, "", leaves);
        var lines = new List<string> { $"{type.Name}: size {size}" };
        // One flag per byte of the struct; any byte still false after the leaves are marked counts
        // as padding.
        var covered = new bool[size];
        foreach (var leaf in leaves.OrderBy(l => l.offset))
        {
            lines.Add($"  {leaf.offset,6} {leaf.size,6}  {leaf.name} ({leaf.type.Name})");
            // The i < size bound keeps a leaf that runs past the reported size from indexing
            // outside the array.
            for (int i = leaf.offset; i < leaf.offset + leaf.size && i < size; i++)
            {
                covered[i] = true;
            }
        }
        int padding = 0;
        // Each run of uncovered bytes is one hole. For example, an int at 0 and a long at 8 in a
        // 16-byte struct cover bytes 0–3 and 8–15, which logs "hole at 4, 4 bytes". The inner loop
        // stops on a covered byte, which the outer i++ then skips.
        for (int i = 0; i < size; i++)
        {
            if (!covered[i])
            {
                int start = i;
                while (i < size && !covered[i])
                {
                    i++;
                }
                lines.Add($"  hole at {start}, {i - start} bytes");
                padding += i - start;
            }
        }
        lines.Add($"  padding total: {padding} bytes");
        Debug.Log(string.Join("\n", lines));
    }

    static void collect(Type type, int baseOffset, string prefix, List<(int, int, string, Type)> leaves)
    {
        // An InlineArray struct declares a single field that repeats Length times, so it is
        // reported as one leaf of element size × Length instead of being recursed into.
        var inlineArray = type.GetCustomAttribute<InlineArrayAttribute>();
        foreach (var field in type.GetFields(instanceFields))
        {
            var fieldType = field.FieldType;
            int offset = baseOffset + offsetOf(field);
            string name = prefix + field.Name;
            if (inlineArray != null)
            {
                leaves.Add((offset, sizeOf(fieldType) * inlineArray.Length, $"{name}[{inlineArray.Length}]", fieldType));
            }
            else if (fieldType.IsPrimitive || fieldType.IsEnum || fieldType.IsPointer || !fieldType.IsValueType
                || field.IsDefined(typeof(FixedBufferAttribute)) || fieldType.GetFields(instanceFields).Length == 0)
            {
                // Primitives, enums, pointers, references, fixed buffers and structs with no
                // instance fields end the recursion as single leaves; any other field is a nested
                // struct.
                leaves.Add((offset, sizeOf(fieldType), name, fieldType));
            }
            else
            {
                // Nested fields get a dotted path as their name, and their offsets are added to
                // the enclosing field's offset.
                collect(fieldType, offset, name + ".", leaves);
            }
        }
    }

    static int sizeOf(Type type)
    {
        // Pointers and reference-type fields take one native pointer: 8 bytes in a 64-bit process.
        if (type.IsPointer || !type.IsValueType)
        {
            return IntPtr.Size;
        }
        // Unsafe.SizeOf is generic-only, so reflection binds it to the runtime Type; the size it
        // gives includes trailing padding.
        return (int)typeof(Unsafe).GetMethod("SizeOf").MakeGenericMethod(type).Invoke(null, null);
    }

    // ldflda on a real block of the declaring type's size gives the field's address; minus the block's is its offset
    static int offsetOf(FieldInfo field)
    {
        // The last argument skips visibility checks, so the IL can take the address of private
        // fields of other types.
        var method = new DynamicMethod("offsetOf", typeof(int), new[] { typeof(IntPtr) }, typeof(InspectPaddingMain).Module, true);
        var il = method.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldflda, field);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Sub);
        il.Emit(OpCodes.Conv_I4);
        il.Emit(OpCodes.Ret);
        // The block is only addressed through ldflda and never read, so its contents don't matter;
        // finally frees it even if Invoke throws.
        var block = Marshal.AllocHGlobal(sizeOf(field.DeclaringType));
        try
        {
            return (int)method.Invoke(null, new object[] { block });
        }
        finally
        {
            Marshal.FreeHGlobal(block);
        }
    }
}
