using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// The simulation core: the fluid rules of NodeLogic (as src/Tests.cs asserts them), the slab allocator, raw sizes, save/load.
public unsafe class CoreTests
{
    static readonly AllocatorContext context = new();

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
    static NodeHandle sphere(World w) => node(w, point(ConnectionPointType.IntermediateConnection), point(ConnectionPointType.IntermediateConnection));

    static ConnectionPointHandle cp(World w, NodeHandle n, int i) => w.get(n)->getConnectionPoint(i);
    static ConnectionPoint* at(World w, NodeHandle n, int i) => w.get(cp(w, n, i));

    [Fact]
    public void FlowRunsFromProducerThroughSpheresToInputCountingDistance()
    {
        var w = new World();
        var producer = output(w, FluidPrototypeId.Spark);
        var consumer = input(w, FluidPrototypeId.Spark);
        var s = sphere(w);
        var open = sphere(w);
        // connected from the consumer's side, as in testConnectionDirection
        NodeLogic.connect(w, cp(w, consumer, 0), cp(w, s, 1));
        NodeLogic.connect(w, cp(w, s, 0), cp(w, producer, 0));
        NodeLogic.updateIfNeeded(w);

        Assert.False(w.data.dirty);
        Assert.True(w.get(producer)->satisfied);
        Assert.Equal(new short[] { 0, 1, 2, 3 }, new[] { cp(w, producer, 0), cp(w, s, 0), cp(w, s, 1), cp(w, consumer, 0) }.Select(h => w.get(h)->distanceFromProducer));
        Assert.True(at(w, s, 1)->satisfied && at(w, s, 1)->currentItemType == FluidPrototypeId.Spark);
        Assert.True(w.get(s)->satisfied && w.get(consumer)->satisfied && at(w, consumer, 0)->satisfied);
        Assert.False(w.get(open)->satisfied);
        Assert.Equal(-1, at(w, open, 0)->distanceFromProducer);

        // each link once, oriented with the flow, whichever order the pair is named in
        Assert.Equal(2, w.directedConnections.Count);
        var first = new ConnectionPair(w, cp(w, s, 0), cp(w, producer, 0));
        Assert.Equal(cp(w, producer, 0), first.a);
        Assert.Contains(first, w.directedConnections);
        Assert.Contains(new ConnectionPair(w, cp(w, consumer, 0), cp(w, s, 1)), w.directedConnections);

        // one pipe line from machine to machine through both points of the sphere; an open sphere end starts a line
        Assert.Equal(new[] { cp(w, producer, 0), cp(w, s, 0), cp(w, s, 1), cp(w, consumer, 0) }, w.pipeLines.Single().points);
        NodeLogic.disconnect(w, cp(w, consumer, 0));
        NodeLogic.connect(w, cp(w, s, 1), cp(w, open, 0));
        NodeLogic.updateIfNeeded(w);
        var line = w.pipeLines.Single().points;
        Assert.Equal(5, line.Count);
        Assert.True(line[0] == cp(w, producer, 0) && line[^1] == cp(w, open, 1));
        Assert.False(NodeLogic.intermediateIsValid(w, at(w, open, 1)));
        Assert.True(NodeLogic.intermediateGetOtherSide(w, at(w, open, 1)) == at(w, open, 0));
    }

    [Fact]
    public void InputsTakeOnlyTheirFluidAndMachinesProduceOnlyWhenEveryInputIsFed()
    {
        var w = new World();
        // wrong fluid: the sphere carries it, the input refuses it
        var exo = output(w, FluidPrototypeId.Exo);
        var s = sphere(w);
        var sparkOnly = input(w, FluidPrototypeId.Spark);
        NodeLogic.connect(w, cp(w, exo, 0), cp(w, s, 0));
        NodeLogic.connect(w, cp(w, s, 1), cp(w, sparkOnly, 0));

        // a machine with two inputs and an output, fed one input at a time; a machine it feeds follows it
        var spark = output(w, FluidPrototypeId.Spark);
        var exo2 = output(w, FluidPrototypeId.Exo);
        var maker = node(w, point(ConnectionPointType.Input, FluidPrototypeId.Spark), point(ConnectionPointType.Input, FluidPrototypeId.Exo),
            point(ConnectionPointType.Output, FluidPrototypeId.Aether));
        var user = input(w, FluidPrototypeId.Aether);
        NodeLogic.connect(w, cp(w, spark, 0), cp(w, maker, 0));
        NodeLogic.connect(w, cp(w, maker, 2), cp(w, user, 0));
        NodeLogic.updateIfNeeded(w);

        Assert.True(at(w, s, 1)->satisfied && at(w, s, 1)->currentItemType == FluidPrototypeId.Exo);
        Assert.False(at(w, sparkOnly, 0)->satisfied);
        Assert.False(w.get(sparkOnly)->satisfied);
        Assert.True(at(w, maker, 0)->satisfied);
        Assert.False(w.get(maker)->satisfied);
        Assert.Equal(-1, at(w, maker, 2)->distanceFromProducer);
        Assert.Equal(-1, at(w, user, 0)->distanceFromProducer);
        Assert.False(w.get(user)->satisfied);

        NodeLogic.connect(w, cp(w, exo2, 0), cp(w, maker, 1));
        NodeLogic.updateIfNeeded(w);
        Assert.True(w.get(maker)->satisfied);
        Assert.Equal(0, at(w, maker, 2)->distanceFromProducer);
        Assert.True(w.get(user)->satisfied);
        Assert.Equal(FluidPrototypeId.Aether, at(w, user, 0)->currentItemType);

        // an input with no fluid set does not hold its machine back; changing a fluid marks the graph dirty
        at(w, maker, 1)->setStaticItemType(w, FluidPrototypeId.None);
        Assert.True(w.data.dirty);
        NodeLogic.disconnect(w, cp(w, maker, 1));
        NodeLogic.updateIfNeeded(w);
        Assert.True(w.get(maker)->satisfied);
    }

    [Fact]
    public void ConsumingMarksThePathFromEachFedInputBackToItsProducer()
    {
        var w = new World();
        var producer = output(w, FluidPrototypeId.Spark);
        var s1 = sphere(w);
        var s2 = sphere(w);
        var consumer = input(w, FluidPrototypeId.Spark);
        NodeLogic.connect(w, cp(w, producer, 0), cp(w, s1, 0));
        NodeLogic.connect(w, cp(w, s1, 1), cp(w, s2, 0));
        NodeLogic.updateIfNeeded(w);
        var path = new[] { cp(w, producer, 0), cp(w, s1, 0), cp(w, s1, 1), cp(w, s2, 0), cp(w, s2, 1) };
        Assert.All(path, h => Assert.True(w.get(h)->satisfied && !w.get(h)->consuming));

        NodeLogic.connect(w, cp(w, s2, 1), cp(w, consumer, 0));
        NodeLogic.updateIfNeeded(w);
        Assert.All(path.Append(cp(w, consumer, 0)), h => Assert.True(w.get(h)->satisfied && w.get(h)->consuming));

        NodeLogic.disconnect(w, cp(w, s2, 0));
        NodeLogic.updateIfNeeded(w);
        Assert.All(path.Take(3), h => Assert.True(w.get(h)->satisfied && !w.get(h)->consuming));
        Assert.All(new[] { cp(w, s2, 0), cp(w, s2, 1), cp(w, consumer, 0) }, h => Assert.False(w.get(h)->satisfied || w.get(h)->consuming));
        Assert.Equal(ConnectionPointHandle.Null, at(w, s1, 1)->connectedTo);
    }

    [Fact]
    public void SlabAllocatorReusesTheFirstFreeSlotAndRefusesStaleHandles()
    {
        var a = new PropAllocator();
        PropHandle h1 = a.allocate(context);
        PropHandle h2 = a.allocate(context);
        Assert.True(a.get(h1) == a.slabs.get(0) && a.get(h2) == a.slabs.get(1));
        Assert.Equal(2, a.slabs.get(1)->slabHeader.index);
        a.get(h1)->position = new Vec3f(1, 2, 3);

        a.free(h1);
        Assert.True(a.tryGet(h1) == null);
        Assert.False(a.slabs.get(0)->slabHeader.allocated);
        Assert.Equal(default, a.slabs.get(0)->position);
        Assert.Throws<Exception>(() => { a.get(h1); });
        Assert.Throws<Exception>(() => a.free(h1));

        PropHandle h3 = a.allocate(context);
        Assert.True(a.get(h3) == a.slabs.get(0));
        Assert.NotEqual(h1, h3);
        Assert.True(a.tryGet(h1) == null);
        Assert.True(a.tryGet(PropHandle.Null) == null);

        // growing keeps what is there and adds free slots
        int size = a.slabs.size;
        var handles = Enumerable.Range(0, size).Select(_ => a.allocate(context)).ToList();
        Assert.Equal(size * 2, a.slabs.size);
        Assert.True(a.get(h2) == a.slabs.get(1) && a.get(handles[^1]) == a.slabs.get(size + 1));
        Assert.False(a.slabs.get(size * 2 - 1)->slabHeader.allocated);
    }

    // handles resolve in the game's world: a game object holding only a world
    static void withBareGame(Action<World> test)
    {
        UnityEngine.StandInPlayer.Reset();
        PiperMain.p = new UnityEngine.GameObject().AddComponent<PiperMain>();
        PiperMain.p.game = new UnityEngine.GameObject().AddComponent<PiperGame>();
        try
        {
            test(PiperMain.p.game.world = new World());
        }
        finally
        {
            UnityEngine.StandInPlayer.Reset();
            PiperMain.p = null;
        }
    }

    [Fact]
    public void HandlesCompareEqualToNullWhenNullOrDangling()
    {
        withBareGame(w =>
        {
            PropHandle h = w.props.allocate(context);
            Assert.True(h != null && h.p == w.get(h));
            w.free(h);
            Assert.True(h == null && h.p == null);
            Assert.True(ConnectionPointHandle.Null == null);
        });
    }

    [Fact]
    public void RawStructsHaveTheSizesTheFormatsUse()
    {
        Assert.Equal(104, sizeof(PlayerData));
        Assert.Equal(40, sizeof(BasicPlayerData));
        Assert.Equal(80, sizeof(InputAction));
        Assert.Equal(32 * 104, sizeof(PlayerDataList));
    }

    [Fact]
    public void SaveAndLoadRoundTripAWorldWithPropsNodesAndConnections()
    {
        var w = new World();
        PropHandle machine = w.props.allocate(context);
        PropHandle pipe = w.props.allocate(context);
        Prop* m = w.get(machine);
        m->prototypeId = PropPrototypeId.BioVat;
        m->position = new Vec3f(1, 2, 3);
        m->setUpgraded(1, true);
        m->data.slotCrafter.setOutput(2, true);
        m->setNode(0, output(w, FluidPrototypeId.Matter));
        m->setNode(1, input(w, FluidPrototypeId.Spark));
        w.get(m->getNode(0))->owner = machine;
        w.get(pipe)->prototypeId = PropPrototypeId.IntermediatePipeSphere;
        w.get(pipe)->setNode(0, sphere(w));
        NodeLogic.connect(w, w.get(m->getNode(0))->getConnectionPoint(0), cp(w, w.get(pipe)->getNode(0), 0));
        w.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 42);
        w.data.currentTick = 1234;
        var player = new PlayerData { basicData = { id = new NetUid(Guid.NewGuid()), position = new Vec3f(4, 5, 6) } };
        w.data.players.set(3, player);
        NodeLogic.updateIfNeeded(w);
        byte[] saved = w.save();

        var loaded = new World();
        loaded.load(saved);
        saved[saved.Length - 1] ^= 0xFF; // load copied its input

        Prop* lm = loaded.get(machine);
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
        Assert.Equal(w.save(), loaded.save());

        // freeing a prop takes its nodes and points and unhooks the pipe; a prop already gone is left alone
        NodeHandle sphereNode = loaded.get(pipe)->getNode(0);
        loaded.free(pipe);
        Assert.True(loaded.tryGet(pipe) == null && loaded.tryGet(sphereNode) == null);
        Assert.Equal(ConnectionPointHandle.Null, loaded.get(loaded.get(lm->getNode(0))->getConnectionPoint(0))->connectedTo);
        loaded.free(pipe);
        NodeLogic.removeNode(loaded, sphereNode);
        NodeLogic.updateIfNeeded(loaded);
        Assert.Empty(loaded.directedConnections);
    }
}
