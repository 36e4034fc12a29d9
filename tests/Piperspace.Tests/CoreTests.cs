/*
 * Builds a small world with two props, their nodes, one connection, inventory, a tick count and a
 * player, saves it to bytes, loads the bytes into a fresh World and checks that each value came
 * back. It then checks that the loaded world is marked dirty. After NodeLogic.updateIfNeeded, the
 * loaded world must give the same directed connections as the source and save to the same bytes.
 * Last, it frees the pipe prop twice and removes its node, and expects the machine's point to be
 * unhooked and no directed connections to be left. The helpers build nodes from
 * ConnectionPointPrototype lists, all through one static AllocatorContext.
 */
using System;
using System.Linq;
using Xunit;

// The world's save/load (the fluid rules and the slab allocator are src/Tests.cs's, run by A2).
public unsafe class CoreTests
{
    /// <summary>
    /// Every prop and node allocation in the class goes through this one context, including the
    /// ones in the helpers.
    /// </summary>
    static readonly AllocatorContext context = new();

    /// <summary>
    /// The fluid defaults to None, which the sphere's points use; the loaded check below shows such
    /// a point takes the fluid that flows into it.
    /// </summary>
    static ConnectionPointPrototype point(ConnectionPointType type, FluidPrototypeId fluid = FluidPrototypeId.None)
    {
        return new ConnectionPointPrototype { connectionType = type, staticItemType = fluid };
    }

    static NodeHandle node(World w, params ConnectionPointPrototype[] points)
    {
        return NodeLogic.addNode(w, points.ToList(), context);
    }

    static NodeHandle output(World w, FluidPrototypeId fluid) => node(w, point(ConnectionPointType.Output, fluid));
    static NodeHandle input(World w, FluidPrototypeId fluid) => node(w, point(ConnectionPointType.Input, fluid));
    /// <summary>
    /// The test connects only point 0 of the two; point 1 stays open.
    /// </summary>
    static NodeHandle sphere(World w) => node(w, point(ConnectionPointType.IntermediateConnection), point(ConnectionPointType.IntermediateConnection));

    /// <summary>
    /// get returns a raw pointer, which is why the class is unsafe; this returns the handle of the
    /// node's i-th point.
    /// </summary>
    static ConnectionPointHandle cp(World w, NodeHandle n, int i) => w.get(n)->getConnectionPoint(i);

    [Fact]
    public void SaveAndLoadRoundTripAWorldWithPropsNodesAndConnections()
    {
        var w = new World();
        PropHandle machine = w.props.allocate(context);
        PropHandle pipe = w.props.allocate(context);
        Prop* m = w.get(machine);
        m->prototypeId = PropPrototypeId.BioVat;
        m->position = new Vec3f(1, 2, 3);
        // Slot 1 and crafter output 2 are set so that the loaded checks can tell them apart from
        // slot 0, which is left unset.
        m->setUpgraded(1, true);
        m->data.slotCrafter.setOutput(2, true);
        m->setNode(0, output(w, FluidPrototypeId.Matter));
        m->setNode(1, input(w, FluidPrototypeId.Spark));
        w.get(m->getNode(0))->owner = machine;
        w.get(pipe)->prototypeId = PropPrototypeId.IntermediatePipeSphere;
        w.get(pipe)->setNode(0, sphere(w));
        // Joins the machine's output point 0 to the sphere's point 0; after the update, that
        // sphere point should report Matter, the output's fluid.
        NodeLogic.connect(w, w.get(m->getNode(0))->getConnectionPoint(0), cp(w, w.get(pipe)->getNode(0), 0));
        w.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 42);
        w.data.currentTick = 1234;
        var player = new PlayerData { basicData = { id = new NetUid(Guid.NewGuid()), position = new Vec3f(4, 5, 6) } };
        // The player goes in at index 3, so the load has to keep the index, not only the player.
        w.data.players.set(3, player);
        // The graph is updated before saving, so w holds the directed connections that the loaded
        // world is compared with later.
        NodeLogic.updateIfNeeded(w);
        byte[] saved = w.save();

        var loaded = new World();
        loaded.load(saved);
        saved[saved.Length - 1] ^= 0xFF; // load copied its input

        Prop* lm = loaded.get(machine);
        // Handles taken from w are used on loaded, so load must put each prop back at the same
        // handle.
        Assert.True(lm->prototypeId == PropPrototypeId.BioVat && lm->position == new Vec3f(1, 2, 3) && lm->nodeCount == 2);
        Assert.True(lm->getUpgraded(1) && !lm->getUpgraded(0) && lm->data.slotCrafter.getOutput(2));
        Assert.Equal(42, loaded.data.inventory.getCount(InventoryItemPrototypeId.Obtainium));
        Assert.Equal(1234ul, loaded.data.currentTick);
        Assert.Equal(3, loaded.data.players.indexOf(player.id));
        Assert.Equal(new Vec3f(4, 5, 6), loaded.data.players.get(3).position);

        // the graph is recomputed from the loaded points
        Assert.True(loaded.data.dirty);
        NodeLogic.updateIfNeeded(loaded);
        Assert.Equal(w.directedConnections, loaded.directedConnections);
        ConnectionPoint* sphereIn = loaded.get(loaded.get(loaded.get(pipe)->getNode(0))->getConnectionPoint(0));
        Assert.True(sphereIn->satisfied && sphereIn->currentItemType == FluidPrototypeId.Matter);
        Assert.Equal(loaded.get(lm->getNode(0))->getConnectionPoint(0), sphereIn->connectedTo);
        // Equal bytes show that the round trip keeps everything save writes.
        Assert.Equal(w.save(), loaded.save());

        // freeing a prop takes its nodes and points and unhooks the pipe; a prop already gone is left alone
        NodeHandle sphereNode = loaded.get(pipe)->getNode(0);
        loaded.free(pipe);
        Assert.True(loaded.tryGet(pipe) == null && loaded.tryGet(sphereNode) == null);
        Assert.Equal(ConnectionPointHandle.Null, loaded.get(loaded.get(lm->getNode(0))->getConnectionPoint(0))->connectedTo);
        loaded.free(pipe);
        // removeNode on the node that free already took is expected to do nothing, and the update
        // after it must leave no directed connections.
        NodeLogic.removeNode(loaded, sphereNode);
        NodeLogic.updateIfNeeded(loaded);
        Assert.Empty(loaded.directedConnections);
    }
}
