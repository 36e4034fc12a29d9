using System.Runtime.InteropServices;
using UnityEngine;

// either end of a pipe being placed: an existing connection point, or a free position where a pipe sphere goes
public unsafe struct PipeTargetNetworkIdentifier
{
    public bool isExistingPoint;
    public Target u;

    [StructLayout(LayoutKind.Explicit)]
    public struct Target
    {
        [FieldOffset(0)] public Vec3f position;
        [FieldOffset(0)] public ConnectionPointNetworkIdentifier connectionPoint;
    }

    public static implicit operator PipeTargetNetworkIdentifier(ConnectionPoint* point)
    {
        return new PipeTargetNetworkIdentifier { isExistingPoint = true, u = { connectionPoint = new(PiperMain.p.game.world, point) } };
    }

    public static implicit operator PipeTargetNetworkIdentifier(Vector3 position)
    {
        return new PipeTargetNetworkIdentifier { u = { position = position } };
    }
}
