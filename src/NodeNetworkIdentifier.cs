/// <summary>
/// Names a node by its prop's network identifier plus the node's index.
/// </summary>
public struct NodeNetworkIdentifier
{
    public PropNetworkIdentifier propNetworkIdentifier;
    public int nodeIndex;
}
