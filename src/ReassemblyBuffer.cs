/*
 * Splits a byte payload into numbered fragments for sending and joins them again on receipt. split
 * is static and builds every fragment of one packet at once; add keeps one packet in progress (its
 * index, the fragments so far and how many arrived) and hands back the joined bytes once all are
 * in, whatever their order.
 */
using System;
using System.Collections.Generic;

// World snapshots are larger than one network message may be: the server splits each into fragments
// (PacketType.WorldFragment, packetIndex, fragmentIndex, fragmentCount, then the bytes) and the client puts them together.
public class ReassemblyBuffer
{
    public class ReassembledPacketData
    {
        public uint packetIndex;
        public byte[] data;
    }

    public const int HEADER_SIZE = 16;
    public const int FRAGMENT_SIZE = 64 * 1024;

    uint packetIndex;
    byte[][] fragments = new byte[0][];
    int fragmentsReceived;

    public static List<byte[]> split(uint packetIndex, byte[] data)
    {
        List<byte[]> result = new();
        // Rounds up and keeps at least one fragment, so an empty payload still sends a header:
        // 150000 bytes gives (150000 + 65535) / 65536 = 3 fragments of 65536, 65536 and 18928
        // bytes.
        int fragmentCount = Math.Max(1, (data.Length + FRAGMENT_SIZE - 1) / FRAGMENT_SIZE);
        for (int i = 0; i < fragmentCount; ++i)
        {
            int size = Math.Min(FRAGMENT_SIZE, data.Length - i * FRAGMENT_SIZE);
            byte[] message = new byte[HEADER_SIZE + size];
            BitConverter.TryWriteBytes(message.AsSpan(0), (int)PacketType.WorldFragment);
            BitConverter.TryWriteBytes(message.AsSpan(4), packetIndex);
            BitConverter.TryWriteBytes(message.AsSpan(8), i);
            BitConverter.TryWriteBytes(message.AsSpan(12), fragmentCount);
            Array.Copy(data, i * FRAGMENT_SIZE, message, HEADER_SIZE, size);
            result.Add(message);
        }
        return result;
    }

    // Returns the whole packet once its last fragment arrives. A fragment of a newer packet drops an unfinished one.
    public ReassembledPacketData add(byte[] message)
    {
        SUtil.ReleaseAssert(BitConverter.ToInt32(message, 0) == (int)PacketType.WorldFragment);
        uint index = BitConverter.ToUInt32(message, 4);
        int fragmentIndex = BitConverter.ToInt32(message, 8);
        int fragmentCount = BitConverter.ToInt32(message, 12);
        // A new packet index or a different fragment count starts over and drops what was gathered
        // for the previous packet.
        if (index != packetIndex || fragments.Length != fragmentCount)
        {
            packetIndex = index;
            fragments = new byte[fragmentCount][];
            fragmentsReceived = 0;
        }
        // A fragment that arrives twice is stored and counted once.
        if (fragments[fragmentIndex] == null)
        {
            fragments[fragmentIndex] = message[HEADER_SIZE..];
            ++fragmentsReceived;
        }
        if (fragmentsReceived < fragmentCount)
        {
            return null;
        }
        // Every fragment but the last is full-sized, so the total is (count - 1) * FRAGMENT_SIZE
        // plus the last one's length.
        byte[] data = new byte[(fragmentCount - 1) * FRAGMENT_SIZE + fragments[fragmentCount - 1].Length];
        for (int i = 0; i < fragmentCount; ++i)
        {
            fragments[i].CopyTo(data, i * FRAGMENT_SIZE);
        }
        // Emptying the array makes the next fragment start a fresh packet, even with the same
        // index.
        fragments = new byte[0][];
        return new ReassembledPacketData { packetIndex = index, data = data };
    }
}
