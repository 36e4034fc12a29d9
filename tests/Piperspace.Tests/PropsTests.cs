/*
 * Each test starts a new game, puts props in through the input action manager or the level
 * callback, then turns the camera onto a prop and clicks or holds the mouse. It then checks the
 * prop's world record, the inventory counts and the printed screen. The helpers read inventory
 * counts and change them directly in the world data, and look up a prop's record through its
 * behaviour's handle. feed places a source set to a chosen fluid, pipes it to the machine's first
 * point, and waits until the machine's node 0 is satisfied, so it must come before any check that
 * needs a running machine.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameHarness;

// Issue 6: props in the world, handled as the player does it: a new game, props placed by InputActions (those only a level
// holds put into its level), the player's camera turned onto a prop with the mouse and the left button clicked or held.
public unsafe class PropsTests
{
    static int count(InventoryItemPrototypeId item)
    {
        // Reads the count straight from the world's inventory, with no UI in between.
        return world.data.inventory.getCount(item);
    }

    static void give(InventoryItemPrototypeId item, int amount)
    {
        // A negative amount takes items away.
        world.data.inventory.adjustCount(item, amount);
    }

    static Prop* prop(PropBehaviour behaviour)
    {
        // Looks up the prop's record in the world through the behaviour's handle; most tests call
        // this again after each step.
        return world.tryGet(behaviour.propHandle);
    }

    static void aimAt(Component target)
    {
        GameHarness.aimAt(target.transform.position);
    }

    static void aimAt(Vector3 target)
    {
        GameHarness.aimAt(target);
    }

    static void click(Component target)
    {
        aimAt(target);
        // Three frames after the click let the input action reach the world before anything is
        // checked.
        Run("mouse 0", "frames 3");
    }

    static void hold(Component target, float seconds)
    {
        aimAt(target);
        // The hold lasts seconds × 60 frames plus 2, rounded up: 0.25 s gives 17 frames.
        Run("holdmouse 0 " + Mathf.CeilToInt(seconds * 60 + 2), "frames 3");
    }

    static T part<T>(PropBehaviour owner) where T : Component
    {
        // true includes inactive children, so parts the prop has hidden can still be found.
        return owner.GetComponentInChildren<T>(true);
    }

    // a pipe from the source's first point to the machine's first point, as the pipe tool sends it
    static void pipe(PropBehaviour source, PropBehaviour machine)
    {
        ConnectionPoint* from = source.myNodeBodies[0].myConnectionPointBodies[0].getConnectionPoint();
        ConnectionPoint* to = machine.myNodeBodies[0].myConnectionPointBodies[0].getConnectionPoint();
        // Gives 10 Obtainium to pay for the pipe, then waits until the source's point reports that
        // it is connected.
        give(InventoryItemPrototypeId.Obtainium, 10);
        game.inputActionManager.addPipe(from, to);
        GameHarness.runUntil(() => from->connectedTo != null, "the pipe to connect");
    }

    static void feed(PropBehaviour machine, FluidPrototypeId fluid, float x, float z)
    {
        var source = place<SourceSingleBehaviour>(PropPrototypeId.SourceSingle, x, z);
        // Fixes the source's output to the given fluid before the pipe is laid.
        source.myNodeBodies[0].myConnectionPointBodies[0].getConnectionPoint()->setStaticItemType(world, fluid);
        pipe(source, machine);
        GameHarness.runUntil(() => world.get(machine.propHandle.p->getNode(0))->satisfied, "the machine to be fed");
    }

    [Fact]
    public void C6_FabricatorChangesRecipeTakesInputsAndCraftsWhileFed()
    {
        GameHarness.NewGame();
        var fabricator = place<TransmuterBehavior>(PropPrototypeId.Fabricator, 0, -3);
        // The fabricator is fed Matter from a source three units to its side, so that it can
        // craft.
        feed(fabricator, FluidPrototypeId.Matter, 3, -3);
        var first = prop(fabricator)->data.slotCrafter.recipe;
        var button = part<SlotCrafterRecipeButton>(fabricator);
        // the button's tooltip shows the current recipe's output; it is made anew when the crosshair comes back to it
        Func<string> heading = () =>
        {
            // Builds the expected heading from the current recipe, read fresh on each call: the
            // output item's name, " x", then the output amount.
            var current = Constants.fabricatorRecipes[prop(fabricator)->data.slotCrafter.recipe];
            return "Label #heading \"" + InventoryItemPrototypes.instance[current.outputId].name + " x" + current.outputAmount + "\"";
        };
        aimAt(button);
        Assert.Contains(heading(), GameHarness.Screen());

        click(button);
        Assert.NotEqual(first, prop(fabricator)->data.slotCrafter.recipe);
        // Aiming away at the slot and then back at the button makes the tooltip rebuild for the
        // new recipe.
        aimAt(part<SlotCrafterSlot>(fabricator));
        aimAt(button);
        Assert.Contains(heading(), GameHarness.Screen());
        click(button);
        // Three clicks in all bring back the first recipe.
        click(button);
        Assert.Equal(first, prop(fabricator)->data.slotCrafter.recipe);

        var recipe = Constants.fabricatorRecipes[first];
        give(recipe.inputId, recipe.inputAmount);
        int owned = count(recipe.inputId);
        // Clicking the slot with enough inputs owned fills input 0 and takes inputAmount from the
        // inventory.
        click(part<SlotCrafterSlot>(fabricator));
        Assert.True(prop(fabricator)->data.slotCrafter.getInput(0));
        Assert.Equal(owned - recipe.inputAmount, count(recipe.inputId));

        // Waits up to craftTime + 60 frames for output 0 to be filled.
        GameHarness.runUntil(() => prop(fabricator)->data.slotCrafter.getOutput(0), "the craft", recipe.craftTime + 60);
        int before = count(recipe.outputId);
        // Clicking the finished slot hands over outputAmount of the output item.
        click(part<SlotCrafterSlot>(fabricator));
        Assert.Equal(before + recipe.outputAmount, count(recipe.outputId));

        // Shift-click: Superfill puts inputs into every slot
        int slots = prop(fabricator)->data.slotCrafter.slotCount;
        give(recipe.inputId, slots * recipe.inputAmount);
        owned = count(recipe.inputId);
        aimAt(part<SlotCrafterSlot>(fabricator));
        // Holding LeftShift for three frames changes the prompt to Superfill. The click then fills
        // every slot and takes slots × inputAmount.
        Run("down LeftShift 3", "frames 1");
        Assert.Contains("Label #action \"LMB: Superfill\"", GameHarness.Screen());
        Run("mouse 0", "frames 3");
        for (int i = 0; i < slots; i++)
        {
            Assert.True(prop(fabricator)->data.slotCrafter.getInput(i));
        }
        Assert.Equal(owned - slots * recipe.inputAmount, count(recipe.inputId));
    }

    [Fact]
    public void C7_ConsolidatorMakesScrapWhileFedAndHandsItOver()
    {
        GameHarness.NewGame();
        var consolidator = place<ConsolidatorBehaviour>(PropPrototypeId.Consolidator, 0, -3);
        // 30 Obtainium, three times what pipe gives for one pipe, since three pipes are laid here.
        give(InventoryItemPrototypeId.Obtainium, 30);
        // the pipe tool lays a pipe from a source to each of its three nodes
        Run("key Alpha2");
        for (int i = 0; i < 3; i++)
        {
            var source = place<SourceSingleBehaviour>(PropPrototypeId.SourceSingle, -5, -1 - 2 * i);
            source.myNodeBodies[0].myConnectionPointBodies[0].getConnectionPoint()->setStaticItemType(world, FluidPrototypeId.FixFoam);
            // Source i sits at z = -1 - 2i. The player is moved to 2.5 units beside it, then
            // clicks the source's point and then node i's point.
            game.playerObject.teleport(new Vector3(-2.5f, 0, 1 - 2 * i));
            aimAt(source.myNodeBodies[0].myConnectionPointBodies[0]);
            Run("mouse 0", "frames 1");
            aimAt(consolidator.myNodeBodies[i].myConnectionPointBodies[0]);
            Run("mouse 0", "frames 2");
        }
        // A connection count of 3 shows that every pipe landed; Alpha1 then switches back from the
        // pipe tool.
        GameHarness.runUntil(() => prop(consolidator)->data.itemMaker.connectionCount == 3, "three fed nodes");
        Run("key Alpha1");
        var output = part<StackOutputSlotContinuous>(consolidator);
        // Allows up to 1500 frames for scrap to appear.
        GameHarness.runUntil(() => output.amount > 0, "scrap in the output slot", 1500);

        int stored = prop(consolidator)->data.itemMaker.storedCount;
        int before = count(InventoryItemPrototypeId.Obtainium);
        click(output);
        // The check is a lower bound, set by the stored count read before the click.
        Assert.True(count(InventoryItemPrototypeId.Obtainium) >= before + stored);
    }

    [Fact]
    public void C8_VendingMachineSellsOnlyResearchedItemsForObtainium()
    {
        GameHarness.NewGame();
        var vending = place<VendingMachineBehaviour>(PropPrototypeId.VendingMachine, 0, -3);
        var selector = vending.recipeButtons.First(r => r.recipeToSet == InventoryItemPrototypeId.HackSpike);
        var recipe = InventoryItemPrototypes.instance[selector.recipeToSet].recipe;
        // Brings Obtainium to exactly twice the recipe's cost, whatever the starting count was.
        give(InventoryItemPrototypeId.Obtainium, 2 * recipe.cost - count(InventoryItemPrototypeId.Obtainium));
        // the button, not the machine behind it, is under the crosshair, also for the move tool
        world.data.researchData.setUnlocked(ResearchId.SpatialConfiguration, true);
        aimAt(selector);
        Assert.Contains("Costs " + recipe.cost + " Obtainium", GameHarness.Screen());
        click(selector);
        // While the recipe's research is locked, a click buys nothing.
        Assert.Equal(0, count(selector.recipeToSet));

        world.data.researchData.setUnlocked(recipe.requiredResearch, true);
        click(selector);
        // Once the research is unlocked, one click gives stackMod items for one cost, leaving
        // exactly one cost of Obtainium.
        Assert.Equal(InventoryItemPrototypes.instance[selector.recipeToSet].stackMod, count(selector.recipeToSet));
        Assert.Equal(recipe.cost, count(InventoryItemPrototypeId.Obtainium));
        // After the purchase SuperTool is the only enabled mode.
        Assert.IsType<SuperTool>(game.interactionModeSelector.allModes.Single(m => m.enabled));
    }

    [Fact]
    public void C9_CollectablesAndPartsOfMultiPartPropsAreTaken()
    {
        GameHarness.NewGame(() =>
        {
            // The level spike gives a HackSpike. Clicking it adds one to the inventory and removes
            // its view.
            levelProp<CollectableHackSpikeBehavior>(PropPrototypeId.CollectableHackSpike, 0, -2).editorOnly_givenItem = InventoryItemPrototypeId.HackSpike;
            levelProp<CollectableLockerBehaviour>(PropPrototypeId.CollectableLocker, 0, -3);
        });
        var spike = levelPropAt<CollectableHackSpikeBehavior>(0, -2);
        click(spike);
        Assert.Equal(1, count(InventoryItemPrototypeId.HackSpike));
        Assert.Null(liveAt<CollectableHackSpikeBehavior>(new Vector3(0, 0, -2)));

        var locker = levelPropAt<CollectableLockerBehaviour>(0, -3);
        // Part 1 of the locker; the multiPartCollectableMap entry at index 1 gives the item and
        // amount it yields.
        var door = locker.parts.OfType<CollectablePart>().First(p => p.partIndex == 1);
        var data = Constants.multiPartCollectableMap[PropPrototypeId.CollectableLocker][1];
        int before = count(data.obtainedItem);
        hold(door, door.interactionTime());
        Assert.True(prop(locker)->data.multiPart.getCollected(1));
        Assert.Equal(before + data.obtainedAmount, count(data.obtainedItem));
        // A collected part's object is deactivated.
        Assert.False(door.gameObject.activeSelf);
    }

    [Fact]
    public void C10_RefreshableRackIsPulledAndRefills()
    {
        GameHarness.NewGame(() =>
        {
            var level = levelProp<ToolRackBehavior>(PropPrototypeId.ToolRack, 0, -3);
            level.editorOnly_itemGiven = InventoryItemPrototypeId.Obtainium;
            // Each pull gives 2 Obtainium. A 0.25 s hold pulls once, after which getCollected(0)
            // is false until the refill sets it again.
            level.editorOnly_amountPerPull = 2;
            level.editorOnly_maxAmount = 1; // the import fills the rack's one slot
        });
        var rack = levelPropAt<ToolRackBehavior>(0, -3);
        var refreshable = &prop(rack)->data.refreshable;
        int before = count(InventoryItemPrototypeId.Obtainium);

        var loot = part<LootablePart>(rack);
        hold(loot, 0.25f);
        Assert.Equal(before + 2, count(InventoryItemPrototypeId.Obtainium));
        Assert.False(refreshable->getCollected(0));
        // The refill must happen within twice respawnTicksPerScrap plus 10 frames.
        GameHarness.runUntil(() => refreshable->getCollected(0), "the refill", Constants.respawnTicksPerScrap * 2 + 10);
    }

    [Fact]
    public void C11_DisintegratingJunkPaysItsItemAndGivesItsLoot()
    {
        GameHarness.NewGame(() =>
        {
            var level = levelProp<JunkObjectBehavior>(PropPrototypeId.JunkObject, 0, -3);
            level.editorOnly_neededItem = InventoryItemPrototypeId.DisintegratorCharge;
            level.editorOnly_givenItem = InventoryItemPrototypeId.PowerCell;
        });
        // CanisterRecycling is unlocked and Alpha4 is pressed, so the right tool is in hand.
        world.data.researchData.setUnlocked(ResearchId.CanisterRecycling, true);
        Run("key Alpha4");
        var junk = levelPropAt<JunkObjectBehavior>(0, -3);
        click(junk);
        // Without a DisintegratorCharge, the click leaves the junk in place.
        Assert.NotNull(liveAt<JunkObjectBehavior>(new Vector3(0, 0, -3)));

        give(InventoryItemPrototypeId.DisintegratorCharge, 1);
        // With one charge, the click spends it, gives one PowerCell and removes the junk's view.
        click(junk);
        Assert.Equal(0, count(InventoryItemPrototypeId.DisintegratorCharge));
        Assert.Equal(1, count(InventoryItemPrototypeId.PowerCell));
        Assert.Null(liveAt<JunkObjectBehavior>(new Vector3(0, 0, -3)));
    }

    [Fact]
    public void C12_SocketTakesAndGivesBackAPowerCell()
    {
        GameHarness.NewGame();
        var sink = place<EndGoalSinkBehaviour>(PropPrototypeId.EndGoalSink, 0, -3);
        var socket = sink.myItemSockets[0];
        // An empty-handed click leaves socket 0 empty. With a PowerCell, the socket takes it, and
        // the next click gives it back.
        click(socket);
        Assert.False(prop(sink)->getUpgraded(0));

        give(InventoryItemPrototypeId.PowerCell, 1);
        click(socket);
        Assert.True(prop(sink)->getUpgraded(0));
        Assert.Equal(0, count(InventoryItemPrototypeId.PowerCell));
        click(socket);
        Assert.False(prop(sink)->getUpgraded(0));
        Assert.Equal(1, count(InventoryItemPrototypeId.PowerCell));
    }

    [Fact]
    public void C13_DoorIsHackedWithAHackSpikeOnceItsAccessIsResearched()
    {
        GameHarness.NewGame(() => levelProp<DoorMaintBehaviour>(PropPrototypeId.DoorMaint, 0, 3, 180)._editorOnlyRequiredResearch = ResearchId.InternalNetwork);
        var door = levelPropAt<DoorMaintBehaviour>(0, 3);
        give(InventoryItemPrototypeId.HackSpike, 1);
        aimAt(door.transform.position + Vector3.up);
        // The tooltip names the missing research, and clicking then leaves the door unhacked.
        Assert.Contains("Insufficient access (InternalNetwork)", GameHarness.Screen());
        Run("mouse 0", "frames 3");
        Assert.False(prop(door)->getUpgraded(0));

        world.data.researchData.setUnlocked(ResearchId.InternalNetwork, true);
        Run("mouse 0", "frames 3");
        Assert.True(prop(door)->getUpgraded(0));
        Assert.Equal(0, count(InventoryItemPrototypeId.HackSpike));
        Assert.False(door.doorAnimIndicator.offObject.activeSelf); // the closed panel is gone: the way is open
    }

    [Fact]
    public void C14_ResearchNodeUnlocksItsResearchWhenFedAndGivenASubstrate()
    {
        // the prefab's first point takes Spark, the other two nothing
        GameHarness.NewGame(() => levelProp<ResearchNodeBehaviour>(PropPrototypeId.ResearchNode, 0, -3).editorOnly_startingResearchId = ResearchId.Nanites);
        var node = levelPropAt<ResearchNodeBehaviour>(0, -3);
        // Feeds whatever item type the first point of node 0 takes, read from the world.
        feed(node, world.get(world.get(prop(node)->getNode(0))->getConnectionPoint(0))->staticItemType, 3, -3);

        give(InventoryItemPrototypeId.Substrate, 1);
        // A Substrate in socket 0 of the fed node unlocks its starting research.
        click(node.myItemSockets[0]);
        Run("frames 3");
        Assert.True(world.data.researchData.getUnlocked(ResearchId.Nanites));
    }

    [Fact]
    public void C15_OverclockerTurnsItsFluidIntoEffortAndCyclesItsInput()
    {
        GameHarness.NewGame();
        var sink = place<EndGoalSinkBehaviour>(PropPrototypeId.EndGoalSink, 0, -3);
        ConnectionPoint* input = world.get(world.get(prop(sink)->getNode(0))->getConnectionPoint(0));
        var first = input->staticItemType;
        // Clicking the cycle button changes the sink's input type, and the sink is then fed that
        // new type.
        click(part<CycleRecipeButton>(sink));
        Assert.NotEqual(first, input->staticItemType);

        feed(sink, input->staticItemType, 3, -3);
        // Reset to 0, so any positive value after 60 frames comes from this sink.
        world.data.goalData.researchPointsProduced = 0;
        Run("frames 60");
        Assert.True(world.data.goalData.researchPointsProduced > 0);
    }

    [Fact]
    public void C16_SubstrateMakerHandsOverTheSubstratesThePointsMade()
    {
        GameHarness.NewGame();
        var maker = place<SubstrateMakerBehaviour>(PropPrototypeId.SubstrateMaker, 0, -3);
        // Points worth 0.4 of a substrate give none and fill the indicator to 0.4. At 1.5, one
        // substrate is handed over and none count as available.
        world.data.goalData.researchPointsProduced = Constants.juicePerSubstrate * 0.4f;
        click(maker);
        Assert.Equal(0, count(InventoryItemPrototypeId.Substrate));
        Assert.Equal(0.4f, maker.substrateProgressIndicator.fill.localScale.y, 2);

        world.data.goalData.researchPointsProduced = Constants.juicePerSubstrate * 1.5f;
        click(maker);
        Assert.Equal(1, count(InventoryItemPrototypeId.Substrate));
        Assert.Equal(0, PropLogic.getAvailableSubstrates(world));
    }

    [Fact]
    public void C17_SourceGetsASocketAndLosesItsCover()
    {
        GameHarness.NewGame();
        var source = place<SourceSparkBehaviour>(PropPrototypeId.SourceSpark, 0, -3, -90);
        var cover = part<SourceRemovablePart>(source);
        // Holding the cover for its interaction time collects it, which exposes the socket behind
        // it.
        hold(cover, cover.interactionTime());
        Assert.True(prop(source)->data.multiPart.getCollected(cover.partIndex));

        var socketPart = part<SourceSocketPart>(source);
        give(InventoryItemPrototypeId.Socket, 1);
        aimAt(socketPart.transform.position + Vector3.down * 0.15f); // below the other output's cover
        // 62 frames is one second at 60 frames per second plus 2. With a Socket owned, this
        // upgrades the output, and its point then has a fluid type.
        Run("holdmouse 0 62", "frames 3");
        Assert.True(prop(source)->getUpgraded(socketPart.outputIndex));
        Assert.NotEqual(FluidPrototypeId.None, world.get(world.get(prop(source)->getNode(0))->getConnectionPoint(socketPart.outputIndex))->staticItemType);
    }

    [Fact]
    public void C18_FedTeleportPadSendsThePlayerToTheOtherPad()
    {
        GameHarness.NewGame();
        var pad = place<TeleportPadBehavior>(PropPrototypeId.TeleportPad, 0, -3);
        var other = place<TeleportPadBehavior>(PropPrototypeId.TeleportPad, 30, -30);
        // The unfed pad ignores the click, so the player stays at the origin. Once fed, the click
        // moves the player to the other pad's position.
        click(pad);
        Assert.Equal(Vector3.zero, game.playerObject.transform.position);

        feed(pad, world.get(world.get(prop(pad)->getNode(0))->getConnectionPoint(0))->staticItemType, 3, -3);
        click(pad);
        Assert.Equal(other.transform.position, game.playerObject.transform.position);
    }

    [Fact]
    public void D3_HoldingIsCancelledByLettingGoEarly()
    {
        GameHarness.NewGame(() => levelProp<CollectableLockerBehaviour>(PropPrototypeId.CollectableLocker, 0, -3));
        var locker = levelPropAt<CollectableLockerBehaviour>(0, -3);
        var door = locker.parts.OfType<CollectablePart>().First(p => p.partIndex == 1);
        aimAt(door);
        Assert.Contains("Disassemble", GameHarness.Screen());
        // A 5-frame hold, followed by 30 frames after letting go, leaves part 1 uncollected.
        Run("holdmouse 0 5", "frames 30");
        Assert.False(prop(locker)->data.multiPart.getCollected(1));
    }

    [Fact]
    public void E1_TooltipOfThePropUnderTheCrosshairIsShown()
    {
        GameHarness.NewGame(() => levelProp<CollectablePowerCellBehavior>(PropPrototypeId.CollectablePowerCell, 3, 0).editorOnly_givenItem = InventoryItemPrototypeId.PowerCell);
        var sink = place<EndGoalSinkBehaviour>(PropPrototypeId.EndGoalSink, 0, -3);
        // Aims at the body of the unconnected sink. The tooltip shows its name, Not Connected, and
        // the effort it would give.
        aimAt(sink.transform.position + Vector3.up);
        string screen = GameHarness.Screen();
        Assert.Contains(PropPrototypes.instance[PropPrototypeId.EndGoalSink].name, screen);
        Assert.Contains("Not Connected", screen);
        Assert.Contains("Would contribute 0.15 effort", screen); // Matter: 150 / 1000

        aimAt(levelPropAt<CollectablePowerCellBehavior>(3, 0));
        Assert.Contains(InventoryItemPrototypes.instance[InventoryItemPrototypeId.PowerCell].name, GameHarness.Screen());
    }

    [Fact]
    public void G2_PropsAndPipesSpawnNearThePlayerAndDespawnFarOrFreed()
    {
        GameHarness.NewGame();
        // The cauldron and its pipe are 80 units away.
        var machine = place<CauldronBehaviour>(PropPrototypeId.Cauldron, 0, -80);
        pipe(place<SourceSingleBehaviour>(PropPrototypeId.SourceSingle, 3, -80), machine);
        Assert.NotNull(UnityEngine.Object.FindFirstObjectByType<PipeBody>());

        // Teleporting to z = 200 despawns every prop view and the pipe body. Back at the origin,
        // they spawn again.
        game.playerObject.teleport(new Vector3(0, 0, 200));
        Run("frames 2");
        Assert.Null(liveAt<CauldronBehaviour>(new Vector3(0, 0, -80)));
        Assert.Empty(game.syncer.propSyncer.liveObjects);
        Assert.Null(UnityEngine.Object.FindFirstObjectByType<PipeBody>());

        game.playerObject.teleport(Vector3.zero);
        Run("frames 2");
        var again = liveAt<CauldronBehaviour>(new Vector3(0, 0, -80));
        Assert.NotNull(again);
        Assert.NotNull(UnityEngine.Object.FindFirstObjectByType<PipeBody>());

        // Turning the cauldron to a yaw of 90 must still leave exactly one cauldron view.
        game.inputActionManager.add(new MovePropData { prop = new PropNetworkIdentifier(again), position = again.transform.position, eulerRotation = new Vector3(0, 90, 0) });
        Run("frames 3");
        Assert.Single(game.syncer.propSyncer.liveObjects.Values.OfType<CauldronBehaviour>());

        // Removing it with a craft refund frees the prop, and its view disappears.
        game.inputActionManager.add(new RemovePropWithCraftCostRefundData { prop = new PropNetworkIdentifier(again) });
        Run("frames 3");
        Assert.Null(liveAt<CauldronBehaviour>(new Vector3(0, 0, -80)));
    }
}
