public struct AllocatorContextData
{
    public int playerIndex; // -1 until a server assigns one, 0 in single player, Constants.SPECTATOR_PLAYER_INDEX for the level
    public uint perPlayerGeneration; // counts this player's allocations, so that every player makes distinct handles
}
