/*
 * Fixed inline array of MAX_PLAYER_COUNT player records, with slot access and a lookup by id.
 */
using System.Runtime.CompilerServices;

[InlineArray(Constants.MAX_PLAYER_COUNT)]
public struct PlayerDataList
{
    PlayerData first;

    public PlayerData get(int i) => this[i];

    public void set(int i, PlayerData data) => this[i] = data;

    public int indexOf(NetUid id)
    {
        for (int i = 0; i < Constants.MAX_PLAYER_COUNT; i++)
        {
            // The first slot with a matching id wins; the result is -1 when none match.
            if (this[i].id == id)
            {
                return i;
            }
        }
        return -1;
    }
}
