using System;

public abstract class NetworkManager : IDisposable
{
    public AllocatorContextData allocatorContextData;
    // index of the local player in world.data.players
    public int playerIndex = 0;

    public abstract void update(World world, InputActionManager inputActionManager);

    public virtual void Dispose()
    {
    }
}
