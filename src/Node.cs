// the other half of Node (propCore.cs)
public partial struct Node
{
    public unsafe ConnectionPointHandle getConnectionPoint(int i)
    {
        SUtil.DebugAssert(i < connectionPointCount);
        // Each point uses two uints: the slab index, then the packed player index and generation.
        // Point i is therefore stored at 2i and 2i+1.
        return new ConnectionPointHandle { real = { v = (int)_connectionPoints[i * 2], _playerIndexAndGeneration = _connectionPoints[i * 2 + 1] } };
    }

    public unsafe void addConnectionPoint(ConnectionPointHandle point)
    {
        // This capacity check runs in release builds too, whereas the check in getConnectionPoint
        // only runs in debug builds.
        SUtil.ReleaseAssert(connectionPointCount < MAX_CONNECTION_POINT_COUNT);
        _connectionPoints[connectionPointCount * 2] = (uint)point.real.v;
        _connectionPoints[connectionPointCount * 2 + 1] = point.real._playerIndexAndGeneration;
        ++connectionPointCount;
    }
}
