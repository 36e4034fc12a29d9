/*
 * A fixed inline array of MAX_PLAYER_COUNT BasicPlayerData entries, read and written by index
 * through get and set.
 */
using System.Runtime.CompilerServices;

[InlineArray(Constants.MAX_PLAYER_COUNT)]
public struct BasicPlayerDataList
{
    BasicPlayerData first;

    public BasicPlayerData get(int i) => this[i];

    public void set(int i, BasicPlayerData data) => this[i] = data;
}
