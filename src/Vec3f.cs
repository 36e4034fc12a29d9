/*
 * Three-float vector for simulation data, converting both ways to Unity's Vector3 and to a Vector4
 * with w 0. Equality between two Vec3f is exact per component, which PropNetworkIdentifier depends
 * on to find props by position; comparing with a Vector3 uses Unity's approximate ==.
 */
using System;
using UnityEngine;

// blittable vector for simulation data; the mixed Vector3 operators keep expressions unambiguous
public struct Vec3f : IEquatable<Vec3f>
{
    public float x, y, z;

    public Vec3f(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => MathF.Sqrt(sqrMagnitude);

    public static implicit operator Vector3(Vec3f v) => new Vector3(v.x, v.y, v.z);
    public static implicit operator Vec3f(Vector3 v) => new Vec3f(v.x, v.y, v.z);
    public static implicit operator Vector4(Vec3f v) => new Vector4(v.x, v.y, v.z, 0);

    /// <summary>
    /// Vec3f minus Vec3f stays Vec3f, while mixing in a Vector3 gives a Vector3.
    /// </summary>
    public static Vec3f operator -(Vec3f a, Vec3f b) => new Vec3f(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator +(Vec3f a, Vector3 b) => (Vector3)a + b;
    public static Vector3 operator -(Vec3f a, Vector3 b) => (Vector3)a - b;

    public static bool operator ==(Vec3f a, Vec3f b) => a.Equals(b);
    public static bool operator !=(Vec3f a, Vec3f b) => !a.Equals(b);
    public static bool operator ==(Vec3f a, Vector3 b) => (Vector3)a == b;
    public static bool operator !=(Vec3f a, Vector3 b) => (Vector3)a != b;

    /// <summary>
    /// Exact float comparison: 0 equals -0, and NaN never equals itself.
    /// </summary>
    public bool Equals(Vec3f other) => x == other.x && y == other.y && z == other.z;
    public override bool Equals(object obj) => obj is Vec3f other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(x, y, z);
}
