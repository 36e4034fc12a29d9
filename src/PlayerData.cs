/*
 * Fixed-size player record: basic id and transform data, plus the name stored inline as
 * zero-terminated UTF-8 bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

public unsafe struct PlayerData
{
    public BasicPlayerData basicData;
    fixed byte _name[Constants.MAX_PLAYER_NAME_LENGTH_UTF8_BYTES + 1]; // UTF-8, zero-terminated

    public PlayerData(NetUid id, string name, FirstPersonController controller)
    {
        basicData = new BasicPlayerData { id = id, position = controller.transform.position, rotation = controller.transform.eulerAngles };
        byte[] utf8 = Encoding.UTF8.GetBytes(name);
        // Names are cut to the byte limit, and the extra buffer byte holds the terminator. For
        // example, a 40-byte name with a limit of 32 keeps 32 bytes and writes zero at index 32.
        int length = Math.Min(utf8.Length, Constants.MAX_PLAYER_NAME_LENGTH_UTF8_BYTES);
        fixed (byte* p = _name)
        {
            Marshal.Copy(utf8, 0, (IntPtr)p, length);
            p[length] = 0;
        }
    }

    public NetUid id => basicData.id;
    public Vec3f position => basicData.position;
    public Vec3f rotation => basicData.rotation;

    public string name
    {
        get
        {
            fixed (byte* p = _name)
            {
                return Encoding.UTF8.GetString(MemoryMarshal.CreateReadOnlySpanFromNullTerminated(p));
            }
        }
    }
}
