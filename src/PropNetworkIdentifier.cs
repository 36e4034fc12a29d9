// names a prop by content (type and position), so that it means the same prop on every machine
public unsafe struct PropNetworkIdentifier
{
    public PropPrototypeId propPrototypeId;
    public Vec3f position;

    public PropNetworkIdentifier(PropBehaviour propBehaviour) : this(propBehaviour.propHandle.p)
    {
    }

    public PropNetworkIdentifier(Prop* prop)
    {
        propPrototypeId = prop->prototypeId;
        position = prop->position;
    }

    public Prop* tryGet(World world)
    {
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop* prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated && prop->prototypeId == propPrototypeId && prop->position == position)
            {
                return prop;
            }
        }
        return null;
    }
}
