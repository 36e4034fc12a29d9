// what other machines need to show a player
public struct BasicPlayerData
{
    public NetUid id;
    public Vec3f position;
    public Vec3f rotation; // Euler angles
}
