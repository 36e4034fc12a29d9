/// <summary>
/// Names a connection point so another machine can find it: the owning prop's network id, the
/// node's index within that prop and the point's index within the node. The constructor walks from
/// point to node to prop, and tryGet walks back again. tryGet returns null when the prop is missing
/// or either index is out of range; for example, nodeIndex 3 on a prop with 3 nodes gives null.
/// </summary>
public unsafe struct ConnectionPointNetworkIdentifier
{
    public NodeNetworkIdentifier nodeNetworkIdentifier;
    public int connectionIndex;

    public ConnectionPointNetworkIdentifier(World world, ConnectionPoint* point)
    {
        Node* node = world.get(point->owner);
        nodeNetworkIdentifier.propNetworkIdentifier = new PropNetworkIdentifier(world.get(node->owner));
        nodeNetworkIdentifier.nodeIndex = node->indexInOwner;
        connectionIndex = point->indexInOwner;
    }

    public ConnectionPoint* tryGet(World world)
    {
        Prop* prop = nodeNetworkIdentifier.propNetworkIdentifier.tryGet(world);
        if (prop == null || nodeNetworkIdentifier.nodeIndex >= prop->nodeCount)
        {
            return null;
        }
        Node* node = world.get(prop->getNode(nodeNetworkIdentifier.nodeIndex));
        if (connectionIndex >= node->connectionPointCount)
        {
            return null;
        }
        return world.get(node->getConnectionPoint(connectionIndex));
    }
}
