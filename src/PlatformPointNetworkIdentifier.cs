/*
 * Names a platform endpoint either by an existing platform prop or by a raw position. isPlatform
 * chooses which of the two overlapping union fields is meaningful.
 */
using System.Runtime.InteropServices;
using UnityEngine;

// either end of a platform being placed: an existing platform, or a position (on a surface when grounded)
public unsafe struct PlatformPointNetworkIdentifier
{
    public bool isPlatform;
    public bool grounded;
    public Target u;

    [StructLayout(LayoutKind.Explicit)]
    public struct Target
    {
        [FieldOffset(0)] public Vec3f position;
        [FieldOffset(0)] public PropNetworkIdentifier platform;
    }

    /// <summary>
    /// The invalid value is a position holding Utils.INVALID_VECTOR3; isInvalid recognises only
    /// that position form, never a platform.
    /// </summary>
    public static PlatformPointNetworkIdentifier INVALID => new PlatformPointNetworkIdentifier { u = { position = Utils.INVALID_VECTOR3 } };

    public PlatformPointNetworkIdentifier(Prop* platform)
    {
        isPlatform = true;
        // Groundedness is copied from the platform when the identifier is built.
        grounded = platform->data.platform.grounded;
        u = new Target { platform = new PropNetworkIdentifier(platform) };
    }

    public PlatformPointNetworkIdentifier(Vector3 position, bool grounded)
    {
        isPlatform = false;
        this.grounded = grounded;
        u = new Target { position = position };
    }

    public bool isInvalid()
    {
        return !isPlatform && u.position == Utils.INVALID_VECTOR3;
    }

    public Vector3 getPosition(World world)
    {
        if (!isPlatform)
        {
            return u.position;
        }
        Prop* platform = u.platform.tryGet(world);
        // A platform that no longer resolves yields INVALID_VECTOR3 rather than a position.
        return platform != null ? platform->position : Utils.INVALID_VECTOR3;
    }
}
