/*
 * Tests the game rules by building a fresh world the way the game does, then driving it only
 * through batched input actions and ticks. The constructor builds a blank world for each test, and
 * tests that need level-only props call build again with a callback that creates them before the
 * level import runs. Actions go in one list per act call, and ticks call World.update. Results are
 * read back from inventory counts, research flags and unsafe Prop and ConnectionPoint pointers,
 * found again by prototype and exact position. The pipe helper empties the Obtainium it adds, so
 * later counts show only refunds and rule effects.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 3: the game rules of jobs C1-C12, C14-C17 and C19 (the job tests take the rest) driven by InputActions through
// InputActionManager.apply and World.update on a world built as the game builds it (SystemInit.init, PiperGame.init on a
// blank level), props placed by PlaceProp; the props only a level holds are put into the level for its import (SystemSync).
public unsafe class RulesTests
{
    /// <summary>
    /// The world under test. Each build call replaces it, so pointers taken from an earlier build
    /// must not be reused after a rebuild.
    /// </summary>
    World world;

    /// <summary>
    /// xUnit creates a new instance for each Fact, so every test starts from its own blank world.
    /// </summary>
    public RulesTests() => build();

    // level, if given, puts props into the scene before PiperGame.init's level import takes them in
    void build(Action level = null)
    {
        // Reset runs before anything else is created, so no state from an earlier test's build
        // reaches this one.
        StandInPlayer.Reset();
        PiperMain.p = new GameObject("PiperMain").AddComponent<PiperMain>();
        // Settings are assigned before the level callback and before SystemInit.init, so both can
        // read them.
        PiperMain.p.settings = new Settings();
        // Level props have to exist in the scene at this point, because the level import inside
        // PiperGame.init takes them in. Props created after init are not imported.
        level?.Invoke();
        SystemInit.init();
        new GameObject("SystemHolder").AddComponent<PiperGame>().init();
        world = PiperMain.p.game.world;
    }

    void act(params InputAction[] actions)
    {
        // Each action is wrapped in a BoxStruct, and the whole array is applied as one batch. C9
        // shows that one refused action in a batch does not stop the rest from applying.
        InputActionManager.apply(world, actions.Select(a => new BoxStruct<InputAction>(a)).ToList());
    }

    void tick(int n = 1)
    {
        // Each pass advances the world by a single update. For example, C19 checks that 120 passes
        // move currentTick forward by exactly 120.
        for (int i = 0; i < n; i++)
        {
            world.update();
        }
    }

    int count(InventoryItemPrototypeId item) => world.data.inventory.getCount(item);
    void give(InventoryItemPrototypeId item, int amount) => world.data.inventory.adjustCount(item, amount);
    bool unlocked(ResearchId id) => world.data.researchData.getUnlocked(id);

    static Vec3f at(float x, float z) => new Vec3f(x, 0, z);
    /// <summary>
    /// Props are identified by prototype plus exact position, so lookups match only a prop of that
    /// type at that same Vec3f.
    /// </summary>
    static PropNetworkIdentifier id(PropPrototypeId type, Vec3f position) => new PropNetworkIdentifier { propPrototypeId = type, position = position };
    /// <summary>
    /// Returns null when no prop of that type is at that position. Most removal assertions depend
    /// on this null.
    /// </summary>
    Prop* find(PropPrototypeId type, Vec3f position) => id(type, position).tryGet(world);

    Prop* place(PropPrototypeId type, float x, float z)
    {
        act(new PlacePropData { propPrototypeId = type, position = at(x, z) });
        // The placement goes through the input pipeline, and the result is fetched again by type
        // and position rather than returned by the action.
        return imported(type, x, z);
    }

    Prop* imported(PropPrototypeId type, float x, float z)
    {
        Prop* prop = find(type, at(x, z));
        // Fails the test at once if the prop is missing, instead of letting a null pointer be
        // dereferenced later.
        Assert.True(prop != null);
        return prop;
    }

    /// <summary>
    /// Two lookups are needed: node index to node, then the node's connection point i to the point
    /// itself. Node defaults to 0, and C7 passes 1 for the consolidator's second node.
    /// </summary>
    ConnectionPoint* cp(Prop* prop, int i, int node = 0) => world.get(world.get(prop->getNode(node))->getConnectionPoint(i));
    bool satisfied(Prop* prop, int node = 0) => world.get(prop->getNode(node))->satisfied;

    void pipe(ConnectionPoint* from, ConnectionPoint* to)
    {
        // 100 Obtainium is enough for any pipe in these tests, so placing a pipe never fails for
        // lack of funds.
        give(InventoryItemPrototypeId.Obtainium, 100);
        act(new PlacePipeData { from = from, to = to });
        // Adds the negative of the current count, which leaves exactly 0 Obtainium. Later
        // assertions then count only refunds, for example the 4 + 2 in C3.
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, -count(InventoryItemPrototypeId.Obtainium));
        // Checks that the pipe was really placed. A refused placement would otherwise go unnoticed
        // here.
        Assert.True(from->connectedTo != null);
    }

    InputAction upgrade(Prop* prop, int index, bool upgraded) => new SetPropUpgradeSlotData { prop = new PropNetworkIdentifier(prop), index = index, upgraded = upgraded };
    InputAction part(Prop* prop, int index) => new CollectPartData { prop = new PropNetworkIdentifier(prop), partIndex = index };
    InputAction disintegrate(Prop* prop) => new DisintegrateData { prop = new PropNetworkIdentifier(prop) };

    [Fact]
    public void EveryPropIdPlacesAndTicks()
    {
        // Prototype slots can be null, so those are skipped, and only real prototypes are placed.
        var ids = PropPrototypes.instance.prototypes.Where(p => p != null).Select(p => p.id).ToList();
        for (int i = 0; i < ids.Count; i++)
        {
            // Props go 3 units apart along x, in a row at z = 50. For example, the fourth id lands
            // at (9, 50).
            Prop* prop = place(ids[i], 3 * i, 50);
            // Each placed prop must have one node for each node its prototype lists.
            Assert.Equal(PropPrototypes.instance[ids[i]].nodes.Count, prop->nodeCount);
        }
        tick(3);
    }

    [Fact]
    public void C1_FluidFlowsFromSourceThroughSpheresAndMachines()
    {
        Prop* source = place(PropPrototypeId.SourceSingle, 0, 0);
        Prop* foamGen = place(PropPrototypeId.FoamGen, 10, 0);
        Prop* congealer = place(PropPrototypeId.Congealer, 20, 0);
        Prop* bioVat = place(PropPrototypeId.BioVat, 30, 0);
        give(InventoryItemPrototypeId.Obtainium, 100);
        // The pipe ends at a point in space rather than on a connection point. The next line
        // expects an IntermediatePipeSphere at that point, and the chain continues from that
        // sphere's point 1.
        act(new PlacePipeData { from = cp(source, 0), to = (Vector3)at(5, 0) });
        Prop* sphere = find(PropPrototypeId.IntermediatePipeSphere, at(5, 0));
        act(new PlacePipeData { from = cp(sphere, 1), to = cp(foamGen, 0) });
        pipe(cp(foamGen, 1), cp(congealer, 0));
        tick();

        // The FoamGen output and the Congealer input on the same pipe must both be satisfied after
        // a single tick.
        Assert.True(satisfied(foamGen) && cp(foamGen, 1)->satisfied && cp(congealer, 0)->satisfied && satisfied(congealer));
        Assert.True(cp(source, 0)->consuming && cp(sphere, 1)->consuming && PropLogic.outputPointSatisfied(world, cp(source, 0)));
        // The fluid seen at the sphere's point 1 is Spark, which is the fluid the source sends
        // downstream.
        Assert.Equal(FluidPrototypeId.Spark, cp(sphere, 1)->currentItemType);

        // the wrong fluid does not satisfy an input
        pipe(cp(congealer, 1), cp(bioVat, 0));
        // The Congealer's output fluid is not the fluid the BioVat takes, so the BioVat stays
        // unsatisfied.
        tick();
        Assert.False(satisfied(bioVat));
    }

    [Fact]
    public void C2_PlaceFreeWithCostOrItemAndRemoveWithRefund()
    {
        give(InventoryItemPrototypeId.Obtainium, 40);
        // The two placements share one batch. The first FoamGen costs 30 of the 40 Obtainium, and
        // the second is refused because 10 is left.
        act(new PlacePropWithCostData { propPrototypeId = PropPrototypeId.FoamGen, position = at(0, 0) },
            new PlacePropWithCostData { propPrototypeId = PropPrototypeId.FoamGen, position = at(5, 0) });
        Assert.True(find(PropPrototypeId.FoamGen, at(0, 0)) != null);
        Assert.True(find(PropPrototypeId.FoamGen, at(5, 0)) == null); // not enough Obtainium left
        Assert.Equal(10, count(InventoryItemPrototypeId.Obtainium));

        // Without a LightUnit in the inventory, placing the lamp is refused.
        act(new PlacePropUsingItemData { propPrototypeId = PropPrototypeId.PlaceableLamp, position = at(9, 0) });
        Assert.True(find(PropPrototypeId.PlaceableLamp, at(9, 0)) == null);
        give(InventoryItemPrototypeId.LightUnit, 1);
        act(new PlacePropUsingItemData { propPrototypeId = PropPrototypeId.PlaceableLamp, position = at(9, 0) });
        Assert.True(find(PropPrototypeId.PlaceableLamp, at(9, 0)) != null);
        // Placing the lamp with an item uses up that one LightUnit.
        Assert.Equal(0, count(InventoryItemPrototypeId.LightUnit));

        act(new RemovePropWithCraftCostRefundData { prop = id(PropPrototypeId.FoamGen, at(0, 0)) });
        Assert.True(find(PropPrototypeId.FoamGen, at(0, 0)) == null);
        // Removing the FoamGen refunds its full cost of 30, so the count goes from 10 back to 40.
        Assert.Equal(40, count(InventoryItemPrototypeId.Obtainium));
    }

    [Fact]
    public void C3_MovingAPropDisconnectsAndRefundsItsPipes()
    {
        Prop* source = place(PropPrototypeId.SourceSingle, 0, 0);
        Prop* foamGen = place(PropPrototypeId.FoamGen, 4, 0);
        give(InventoryItemPrototypeId.Obtainium, 2);
        // The 2 Obtainium added just before this pay for the 2-unit pipe from x = 4 to the free
        // point at x = 6. After this, the pipe helper leaves the count at 0.
        act(new PlacePipeData { from = cp(foamGen, 1), to = (Vector3)at(6, 0) });
        pipe(cp(source, 0), cp(foamGen, 0));
        // The move gives the FoamGen a new position and a 90-degree turn. The assertions after it
        // expect all of its pipes to be cut.
        act(new MovePropData { prop = new PropNetworkIdentifier(foamGen), position = at(8, 2), eulerRotation = new Vec3f(0, 90, 0) });
        Assert.True(cp(foamGen, 0)->connectedTo == null && cp(source, 0)->connectedTo == null);
        Assert.True(find(PropPrototypeId.IntermediatePipeSphere, at(6, 0)) == null); // the pipe sphere left unused is removed, as DisconnectPipe removes it
        Assert.True(find(PropPrototypeId.FoamGen, at(8, 2)) != null);
        // The refund adds both pipe lengths: 4 for source to FoamGen and 2 for the pipe to the
        // sphere.
        Assert.Equal(4 + 2, count(InventoryItemPrototypeId.Obtainium)); // both pipes refunded, as DisconnectPipe refunds
    }

    [Fact]
    public void C4_PipesCostTheDistanceBetweenTheirPropsAndAreRefunded()
    {
        build(() =>
        {
            // This broken pipe is only read again at the end of the test, when deleting it is
            // expected to give 7 Obtainium.
            GameHarness.levelProp<BrokenPipeBehaviour>(PropPrototypeId.BrokenPipe, 30, 0);
            var from = GameHarness.levelProp<SourceSingleBehaviour>(PropPrototypeId.SourceSingle, 0, 10).GetComponentInChildren<ConnectionPointBody>();
            var to = GameHarness.levelProp<FoamGenBehavior>(PropPrototypeId.FoamGen, 4, 10).GetComponentInChildren<ConnectionPointBody>();
            // The LineRenderer's two points are the connection-point positions of the source and
            // the FoamGen, so the importer can join the two props with a pipe.
            new GameObject("Pipe").AddComponent<LineToPipeImporter>().gameObject.AddComponent<LineRenderer>().SetPositions(new[] { from.transform.position, to.transform.position });
        });
        Assert.True(cp(imported(PropPrototypeId.FoamGen, 4, 10), 0)->connectedTo != null); // the level's pipe ends on the machine
        Prop* source = place(PropPrototypeId.SourceSingle, 0, 0);
        give(InventoryItemPrototypeId.Obtainium, 3);
        act(new PlacePipeData { from = cp(source, 0), to = (Vector3)at(3.5f, 0) });
        // The distance from (0, 0) to (3.5, 0) is 3.5 and is charged as 4, which is more than the
        // 3 held, so no pipe is placed.
        Assert.True(cp(source, 0)->connectedTo == null); // ceil(3.5) = 4 > 3, from the source's position
        give(InventoryItemPrototypeId.Obtainium, 1);
        act(new PlacePipeData { from = cp(source, 0), to = (Vector3)at(3.5f, 0) });
        // With 4 Obtainium held, the same pipe is placed and uses all 4.
        Assert.Equal(0, count(InventoryItemPrototypeId.Obtainium));

        act(new DisconnectPipeData { point = new ConnectionPointNetworkIdentifier(world, cp(source, 0)) });
        // Disconnecting refunds the full 4 and also removes the sphere at the free end.
        Assert.Equal(4, count(InventoryItemPrototypeId.Obtainium));
        Assert.True(find(PropPrototypeId.IntermediatePipeSphere, at(3.5f, 0)) == null);

        imported(PropPrototypeId.BrokenPipe, 30, 0);
        act(new DeletePropData { prop = id(PropPrototypeId.BrokenPipe, at(30, 0)) });
        // Deleting the broken pipe adds 7 on top of the 4 already held.
        Assert.Equal(4 + 7, count(InventoryItemPrototypeId.Obtainium));
    }

    [Fact]
    public void C5_PlatformChainsAreLinkedExtendedAndDeleted()
    {
        // The true flag marks the source point as grounded, and the false flag marks the
        // destination as not grounded, as the next assertion checks.
        act(new PlacePlatformData { source = new PlatformPointNetworkIdentifier(at(0, 0), true), destination = new PlatformPointNetworkIdentifier(at(3, 0), false) });
        Prop* a = find(PropPrototypeId.Platform, at(0, 0));
        Prop* b = find(PropPrototypeId.Platform, at(3, 0));
        Assert.True(a->data.platform.grounded && !b->data.platform.grounded);
        Assert.True(world.tryGet(a->data.platform.next) == b && world.tryGet(b->data.platform.previous) == a);

        // The chain is extended from the existing platform b, so b's next link must now be the new
        // platform c.
        act(new PlacePlatformData { source = new PlatformPointNetworkIdentifier(b), destination = new PlatformPointNetworkIdentifier(at(6, 0), false) });
        Prop* c = find(PropPrototypeId.Platform, at(6, 0));
        Assert.True(world.tryGet(b->data.platform.next) == c);

        act(new DeletePlatformData { platform = new PropNetworkIdentifier(b) });
        // Deleting the middle platform b also removes a at (0, 0) and c at (6, 0).
        Assert.True(find(PropPrototypeId.Platform, at(0, 0)) == null && find(PropPrototypeId.Platform, at(6, 0)) == null);
    }

    [Fact]
    public void C6_FabricatorRefusesUnpaidInputsAndRefundsOnRecipeChange()
    {
        Prop* source = place(PropPrototypeId.SourceMatter, 0, 0);
        Prop* fab = place(PropPrototypeId.Fabricator, 4, 0);
        // A newly placed Fabricator starts with the IndexProcessor recipe, which has 3 slots.
        Assert.Equal(InventoryItemPrototypeId.IndexProcessor, fab->data.slotCrafter.recipe);
        Assert.Equal(3, fab->data.slotCrafter.slotCount);
        pipe(cp(source, 0), cp(fab, 0));
        var fabId = new PropNetworkIdentifier(fab);
        give(InventoryItemPrototypeId.Obtainium, 30);

        act(new SlotCrafterSlotInteractionData { prop = fabId, slotIndex = 0 }, new SlotCrafterSlotInteractionData { prop = fabId, slotIndex = 1 });
        // Each slot costs 20 Obtainium. With 30 held, slot 0 is paid and leaves 10, which is too
        // little for slot 1.
        Assert.True(fab->data.slotCrafter.getInput(0) && !fab->data.slotCrafter.getInput(1)); // 20 each, 30 owned
        Assert.Equal(10, count(InventoryItemPrototypeId.Obtainium));

        // a new recipe returns the inputs and asks for its own fluid
        act(new SlotCrafterChangeRecipeData { prop = fabId, recipe = InventoryItemPrototypeId.GoalProcessor });
        // Changing the recipe refunds the 20 paid for slot 0, bringing the count from 10 back to
        // 30.
        Assert.Equal(30, count(InventoryItemPrototypeId.Obtainium));
        Assert.Equal(2, fab->data.slotCrafter.slotCount);
        Assert.Equal(FluidPrototypeId.Flux, cp(fab, 0)->staticItemType);
        tick(2);
        // The source is not changed, and its fluid does not meet the Flux input the new recipe
        // needs, so the Fabricator stays unsatisfied.
        Assert.False(satisfied(fab));
    }

    [Fact]
    public void C7_ConsolidatorIsFasterWithAPowerCell()
    {
        Prop* source = place(PropPrototypeId.SourceSmall, 0, 0);
        Prop* consolidator = place(PropPrototypeId.Consolidator, 4, 0);
        pipe(cp(source, 0), cp(consolidator, 0, 1));
        tick(2);
        Assert.Equal(1, consolidator->data.itemMaker.connectionCount);
        // With one connection, the next make is due at tick 1440.
        Assert.Equal(1440uL, consolidator->data.itemMaker.nextMakeTick);

        give(InventoryItemPrototypeId.PowerCell, 1);
        act(upgrade(consolidator, 0, true));
        tick(1440);
        ulong next = consolidator->data.itemMaker.nextMakeTick;
        // Ticks up to one tick past the next make time, so exactly one more make happens while the
        // PowerCell is fitted.
        tick((int)(next - world.data.currentTick) + 1);
        Assert.Equal(300, consolidator->data.itemMaker.maxStored);
        Assert.Equal(2, consolidator->data.itemMaker.storedCount);
        // With the PowerCell fitted, the interval until the next make is expected to be 1152
        // ticks, 288 fewer than 1440.
        Assert.Equal(next + 1152, consolidator->data.itemMaker.nextMakeTick);
    }

    [Fact]
    public void C8_VendingMachineRefusesUnpaidItemsAndTakesObtainium()
    {
        give(InventoryItemPrototypeId.Obtainium, 150);
        // The research flag is set directly so the HackSpike purchase is not refused for missing
        // research.
        world.data.researchData.setUnlocked(ResearchId.AdvancedVending, true);
        act(new BuyItemData { itemToBuy = InventoryItemPrototypeId.HackSpike }, new BuyItemData { itemToBuy = InventoryItemPrototypeId.HackSpike },
            new BuyItemData { itemToBuy = InventoryItemPrototypeId.HackSpike });
        // Each HackSpike costs 60 Obtainium. Two cost 120 of the 150, and the third is refused
        // because 30 is left.
        Assert.Equal(2, count(InventoryItemPrototypeId.HackSpike)); // the third: not enough Obtainium
        Assert.Equal(30, count(InventoryItemPrototypeId.Obtainium));

        Prop* vending = place(PropPrototypeId.VendingMachine, 0, 0);
        // Inserting moves all 30 Obtainium held into the vending machine's input, leaving none in
        // the inventory.
        act(new InsertMakerInputData { prop = new PropNetworkIdentifier(vending) });
        Assert.Equal(30, vending->data.itemMaker.inputCount);
        Assert.Equal(0, count(InventoryItemPrototypeId.Obtainium));
    }

    [Fact]
    public void C9_CollectablesAndPartsGiveTheirItems()
    {
        build(() =>
        {
            // The cell at (0, 0) needs WildAether, which is never unlocked in this test, so
            // collecting it is refused.
            GameHarness.levelProp<CollectablePowerCellBehavior>(PropPrototypeId.CollectablePowerCell, 0, 0).editorOnly_requiredResearch = ResearchId.WildAether;
            GameHarness.levelProp<CollectablePowerCellBehavior>(PropPrototypeId.CollectablePowerCell, 2, 0).editorOnly_amount = 2;
            GameHarness.levelProp<CollectableLockerBehaviour>(PropPrototypeId.CollectableLocker, 4, 0);
        });
        Prop* locked = imported(PropPrototypeId.CollectablePowerCell, 0, 0); // the prefabs give a Power Cell
        // the locked one is refused and the rest of the batch still applies
        act(new CollectCollectableData { prop = new PropNetworkIdentifier(locked) }, new CollectCollectableData { prop = id(PropPrototypeId.CollectablePowerCell, at(2, 0)) });
        // Only the cell with amount 2 is collected, and it gives 2 Power Cells.
        Assert.Equal(2, count(InventoryItemPrototypeId.PowerCell));
        Assert.True(find(PropPrototypeId.CollectablePowerCell, at(2, 0)) == null && find(PropPrototypeId.CollectablePowerCell, at(0, 0)) != null);

        Prop* locker = imported(PropPrototypeId.CollectableLocker, 4, 0);
        // The third action asks again for part 1, which is already collected.
        act(part(locker, 0), part(locker, 1), part(locker, 1));
        Assert.False(locker->data.multiPart.getCollected(0)); // hull: FixFoamHarvesting
        Assert.True(locker->data.multiPart.getCollected(1));
        // Only part 1 is collected, and the three actions together leave 5 Obtainium.
        Assert.Equal(5, count(InventoryItemPrototypeId.Obtainium));
    }

    [Fact]
    public void C10_RefreshableLootRefusesAnEmptyPullAndConvertsOnceResearched()
    {
        build(() =>
        {
            var level = GameHarness.levelProp<ToolRackBehavior>(PropPrototypeId.ToolRack, 0, 0);
            level.editorOnly_itemGiven = InventoryItemPrototypeId.Obtainium;
            level.editorOnly_amountPerPull = 3;
            // amountPerPull is 3 and maxAmount is 2. The import fills both slots, so 3 Obtainium
            // is available in each.
            level.editorOnly_maxAmount = 2; // the import fills both slots
        });
        Prop* rack = imported(PropPrototypeId.ToolRack, 0, 0);
        act(part(rack, 0), part(rack, 0));
        // The first pull gives 3 and leaves slot 0 empty, so the second pull on slot 0 gives
        // nothing.
        Assert.Equal(3, count(InventoryItemPrototypeId.Obtainium)); // the second pull finds the slot empty

        act(disintegrate(rack));
        Assert.True(find(PropPrototypeId.ToolRack, at(0, 0)) != null); // Convert needs FixFoamHarvesting
        world.data.researchData.setUnlocked(ResearchId.FixFoamHarvesting, true);
        act(disintegrate(rack));
        Assert.True(find(PropPrototypeId.ToolRack, at(0, 0)) == null);
        // Converting the rack gives the 3 Obtainium still held in the other slot, for 6 in total.
        Assert.Equal(6, count(InventoryItemPrototypeId.Obtainium)); // what was left in the rack
    }

    [Fact]
    public void C11_LockersNeedADisintegratorCharge()
    {
        Prop* locker = place(PropPrototypeId.Locker, 2, 0);
        act(disintegrate(locker));
        // Without a Disintegrator Charge, disintegrating is refused and the Locker stays.
        Assert.True(find(PropPrototypeId.Locker, at(2, 0)) != null);
        give(InventoryItemPrototypeId.DisintegratorCharge, 1);
        act(disintegrate(locker));
        Assert.True(find(PropPrototypeId.Locker, at(2, 0)) == null);
        // Disintegrating uses up the one charge.
        Assert.Equal(0, count(InventoryItemPrototypeId.DisintegratorCharge));
    }

    [Fact]
    public void C12_UpgradeSlotsOutOfRangeAreIgnoredAndItemlessSocketsNeedNothing()
    {
        Prop* sink = place(PropPrototypeId.EndGoalSink, 0, 0);
        give(InventoryItemPrototypeId.PowerCell, 1);
        // Slot 5 is out of range, so the action is ignored and the PowerCell is not spent.
        act(upgrade(sink, 5, true));
        Assert.Equal(1, count(InventoryItemPrototypeId.PowerCell));

        Prop* locker = place(PropPrototypeId.Locker, 4, 0); // a socket that needs no item
        act(upgrade(locker, 0, true));
        Assert.True(locker->getUpgraded(0));
    }

    [Fact]
    public void C14_ResearchNodeWaitsForItsFluidAndASubstrate()
    {
        // The research node is a level-only prop, so it is created before the import and given its
        // starting research there.
        build(() => GameHarness.levelProp<ResearchNodeBehaviour>(PropPrototypeId.ResearchNode, 4, 0).editorOnly_startingResearchId = ResearchId.SpatialConfiguration);
        Prop* source = place(PropPrototypeId.SourceSingle, 0, 0);
        Prop* node = imported(PropPrototypeId.ResearchNode, 4, 0);
        tick(2);
        Assert.False(unlocked(ResearchId.SpatialConfiguration));
        pipe(cp(source, 0), cp(node, 0));
        tick(2);
        Assert.True(satisfied(node));
        // The node is satisfied by its fluid but does not unlock its research, because no
        // Substrate has been given.
        Assert.False(unlocked(ResearchId.SpatialConfiguration)); // no Substrate yet
        Assert.True(unlocked(ResearchId.Base) && !unlocked(ResearchId.Chemistry));
        // Setting the debug flag directly lets the next tick unlock Chemistry, which neither tick
        // above unlocked.
        world.data.goalData.debugTechCheat = true;
        tick();
        Assert.True(unlocked(ResearchId.Chemistry));
    }

    [Fact]
    public void C15_OverclockerTurnsFluidIntoResearchPoints()
    {
        Prop* source = place(PropPrototypeId.SourceMatter, 0, 0);
        Prop* sink = place(PropPrototypeId.EndGoalSink, 4, 0);
        pipe(cp(source, 0), cp(sink, 0));
        tick(60);
        // After 60 ticks with no substrate claimed, the expected total is 6000.
        Assert.Equal(6000f, world.data.goalData.researchPointsProduced); // holds off while a substrate waits
        act(new CollectSubstrateData());
        tick(60);
        // After claiming the substrate, the total after the next 60 ticks is expected to be 150.
        // The last argument compares to 1 decimal place.
        Assert.Equal(150f, world.data.goalData.researchPointsProduced, 1);
        give(InventoryItemPrototypeId.PowerCell, 1);
        give(InventoryItemPrototypeId.PlasmaCell, 1);
        // Both upgrade slots are filled in one batch, using the one PowerCell and the one
        // PlasmaCell given above.
        act(upgrade(sink, 0, true), upgrade(sink, 1, true));
        tick(60);
        // With both slots fitted, the next 60 ticks add 600, for 750 in total.
        Assert.Equal(150f + 600f, world.data.goalData.researchPointsProduced, 1);

        // Cycling the input switches the sink to Aether, which the SourceMatter feed does not
        // satisfy.
        act(new CycleGoalSinkInputData { goalSink = new PropNetworkIdentifier(sink) });
        Assert.Equal(FluidPrototypeId.Aether, cp(sink, 0)->staticItemType);
        tick(60);
        Assert.False(satisfied(sink));
        // While the sink is unsatisfied, the total stays at 750.
        Assert.Equal(750f, world.data.goalData.researchPointsProduced, 1);
    }

    [Fact]
    public void C16_SubstrateMakerShowsItsProgressAndHandsOutEverySubstrateMade()
    {
        world.data.goalData.researchPointsProduced = 3000;
        // At 3000 research points, the next substrate is expected to be half complete.
        Assert.Equal(0.5f, PropLogic.GetNextSubstrateCompletion(world));
        world.data.goalData.researchPointsProduced = 12500;
        act(new CollectSubstrateData());
        // At 12500 points, one claim hands out 2 substrates, and substratesClaimed records both.
        Assert.Equal(2, count(InventoryItemPrototypeId.Substrate));
        Assert.Equal(2, world.data.goalData.substratesClaimed);
    }

    [Fact]
    public void C17_SocketedSourcesProduceOnlyFromFittedSockets()
    {
        Prop* spark = place(PropPrototypeId.SourceSpark, 0, 0);
        tick(2);
        // Before any socket is fitted, output 0 has no fluid type and is not satisfied.
        Assert.Equal(FluidPrototypeId.None, cp(spark, 0)->staticItemType);
        Assert.False(PropLogic.outputPointSatisfied(world, cp(spark, 0)));

        give(InventoryItemPrototypeId.Socket, 1);
        // One batch collects part 0, tries part 1 and fits a socket into slot 0.
        act(part(spark, 0), part(spark, 1), upgrade(spark, 0, true));
        Assert.True(spark->data.multiPart.getCollected(0));
        Assert.False(spark->data.multiPart.getCollected(1)); // needs SparkHacking and a Disintegrator Charge
        Assert.Equal(0, count(InventoryItemPrototypeId.Socket));
        // Collecting part 0 gives 10 Obtainium, and fitting slot 0 uses up the one Socket.
        Assert.Equal(10, count(InventoryItemPrototypeId.Obtainium));
        tick(2);
        Assert.Equal(FluidPrototypeId.Spark, cp(spark, 0)->staticItemType);
        Assert.True(PropLogic.outputPointSatisfied(world, cp(spark, 0)));
        // Only output 0 has a fitted socket, so output 1 still produces nothing.
        Assert.False(PropLogic.outputPointSatisfied(world, cp(spark, 1)));
    }

    [Fact]
    public void C19_LifeSupportRunsDownWithTheTicks()
    {
        Assert.Equal(Constants.lifeSupportInitialTimeRemaining, world.data.goalData.lifeSupportPointsRemaining);
        ulong start = world.data.currentTick;
        tick(120);
        // 120 ticks use up 2 points of life support. The last argument compares to 6 decimal
        // places.
        Assert.Equal(Constants.lifeSupportInitialTimeRemaining - 2, world.data.goalData.lifeSupportPointsRemaining, 6);
        Assert.Equal(start + 120, world.data.currentTick);
    }
}
