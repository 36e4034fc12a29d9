/*
 * Applies prop game rules to a World. setupProp fills a newly allocated prop, the try and collect
 * methods carry out player actions against the shared inventory, and update advances every prop by
 * one tick. State lives in the prop's PropData union and in world.data (inventory, research, goals
 * and the current tick). The bool-returning actions report false when a check fails, leaving
 * inventory and prop untouched. Timed behaviours share one scheme: a next tick of ulong.MaxValue
 * means idle, the first eligible tick schedules, and a later tick at or past the schedule
 * completes.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The game rules of props: setting them up, the player's actions on them (called from InputActionManager) and what they do each tick.
/// </summary>
public static class PropLogic
{
    /// <summary>
    /// Creates one node per prototype node and records it in the prop, with an owner and index
    /// back-reference. This must come first, because for a Fabricator setRecipe reaches into node
    /// 0's first connection point.
    /// </summary>
    public static unsafe void setupProp(World world, Prop* prop, AllocatorContext context)
    {
        PropPrototype prototype = PropPrototypes.instance[prop->prototypeId];
        PropHandle self = prop->getHandleToSelf();
        for (int i = 0; i < prototype.nodes.Count; ++i)
        {
            NodeHandle nodeHandle = NodeLogic.addNode(world, prototype.nodes[i].connections, context);
            Node* node = world.get(nodeHandle);
            node->owner = self;
            node->indexInOwner = i;
            prop->setNode(i, nodeHandle);
        }

        switch (prop->prototypeId)
        {
            case PropPrototypeId.Fabricator:
                // A new Fabricator starts on the first key that Constants.fabricatorRecipes.Keys
                // enumerates.
                setRecipe(world, prop, Constants.fabricatorRecipes.Keys.First());
                break;
            case PropPrototypeId.Consolidator:
                prop->data.itemMaker.maxStored = Constants.consolidatorStorage;
                // Stays idle until updateConsolidator schedules the first make.
                prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                break;
            case PropPrototypeId.VendingMachine:
                prop->data.itemMaker.maxInput = vendingMachineMaxInput;
                break;
            default:
                if (isRefreshable(prop->prototypeId))
                {
                    // Refreshable props start idle; updateRefreshable starts the timer once a part
                    // is missing.
                    prop->data.refreshable.nextRefreshTick = ulong.MaxValue;
                }
                break;
        }
    }

    const int vendingMachineMaxInput = 100;

    // the Fabricator's fluid input asks for the recipe's fluid
    static unsafe void setRecipe(World world, Prop* prop, InventoryItemPrototypeId recipe)
    {
        // Changing recipe resizes the slot count to the recipe's slotsAvailable and cancels any
        // crafting timer.
        prop->data.slotCrafter.recipe = recipe;
        prop->data.slotCrafter.slotCount = Constants.fabricatorRecipes[recipe].slotsAvailable;
        prop->data.slotCrafter.nextMakeTick = ulong.MaxValue;
        world.get(world.get(prop->getNode(0))->getConnectionPoint(0))->setStaticItemType(world, Constants.fabricatorRecipes[recipe].requiredFluid);
    }

    static bool isRefreshable(PropPrototypeId id)
    {
        return id == PropPrototypeId.ToolRack || id == PropPrototypeId.CanisterRack || id == PropPrototypeId.OverheadLocker
            || id == PropPrototypeId.OxyRack || id == PropPrototypeId.LootablePanel;
    }

    static bool isDoor(PropPrototypeId id)
    {
        return id == PropPrototypeId.DoorSingleItem || id == PropPrototypeId.DoorSingleGlass || id == PropPrototypeId.DoorGarageItem
            || id == PropPrototypeId.DoorMaint || id == PropPrototypeId.DoorTriplePanel || id == PropPrototypeId.DoorHatch;
    }

    static bool tryPay(World world, InventoryItemPrototypeId item, int amount)
    {
        // Nothing is deducted when stock is short, so a false return leaves the inventory
        // untouched.
        if (world.data.inventory.getCount(item) < amount)
        {
            return false;
        }
        world.data.inventory.adjustCount(item, -amount);
        return true;
    }

    public static unsafe bool trySetUpgradeSlot(World world, Prop* prop, int index, bool upgraded)
    {
        List<UpgradeSlotPrototype> slots = PropPrototypes.instance[prop->prototypeId].upgradeSlots;
        // Out-of-range slots and requests that would not change the flag fail.
        if (index < 0 || index >= slots.Count || prop->getUpgraded(index) == upgraded)
        {
            return false;
        }
        // A door can be upgraded only once its access level's research is unlocked; removing an
        // upgrade has no such check.
        if (upgraded && isDoor(prop->prototypeId) && !world.data.researchData.getUnlocked(prop->data.door.accessLevel))
        {
            return false;
        }
        InventoryItemPrototypeId item = slots[index].itemType;
        // Slots whose item is None toggle for free; otherwise, adding an upgrade costs one item
        // and removing it refunds one.
        if (item != InventoryItemPrototypeId.None)
        {
            if (upgraded && !tryPay(world, item, 1))
            {
                return false;
            }
            if (!upgraded)
            {
                world.data.inventory.adjustCount(item, 1);
            }
        }
        prop->setUpgraded(index, upgraded);
        return true;
    }

    public static unsafe bool trySetSlotCrafterRecipe(World world, Prop* prop, InventoryItemPrototypeId recipe)
    {
        if (!Constants.fabricatorRecipes.ContainsKey(recipe) || prop->data.slotCrafter.recipe == recipe)
        {
            return false;
        }
        // Outputs are collected and inputs refunded under the old recipe, so this loop must run
        // before setRecipe replaces it; it covers the old slot count.
        for (int i = 0; i < prop->data.slotCrafter.slotCount; ++i)
        {
            tryCollectSlotCrafterOutput(world, prop, i);
            trySetSlotCrafterInput(world, prop, i, false);
        }
        setRecipe(world, prop, recipe);
        return true;
    }

    public static unsafe bool trySetSlotCrafterInput(World world, Prop* prop, int slot, bool input)
    {
        // The cost or refund uses the prop's current recipe, looked up before the slot checks.
        SlotCrafterRecipe recipe = Constants.fabricatorRecipes[prop->data.slotCrafter.recipe];
        if (slot < 0 || slot >= prop->data.slotCrafter.slotCount || prop->data.slotCrafter.getInput(slot) == input)
        {
            return false;
        }
        if (input)
        {
            // A slot still holding finished output can't be loaded until that output is collected.
            if (prop->data.slotCrafter.getOutput(slot) || !tryPay(world, recipe.inputId, recipe.inputAmount))
            {
                return false;
            }
        }
        else
        {
            // Unloading refunds the full input amount.
            world.data.inventory.adjustCount(recipe.inputId, recipe.inputAmount);
        }
        prop->data.slotCrafter.setInput(slot, input);
        return true;
    }

    public static unsafe bool tryCollectSlotCrafterOutput(World world, Prop* prop, int slot)
    {
        // Only a slot with its output bit set yields the recipe's output amount, and the bit is
        // then cleared.
        if (slot < 0 || slot >= prop->data.slotCrafter.slotCount || !prop->data.slotCrafter.getOutput(slot))
        {
            return false;
        }
        SlotCrafterRecipe recipe = Constants.fabricatorRecipes[prop->data.slotCrafter.recipe];
        world.data.inventory.adjustCount(recipe.outputId, recipe.outputAmount);
        prop->data.slotCrafter.setOutput(slot, false);
        return true;
    }

    public static unsafe void tryCollectItems(World world, Prop* prop)
    {
        // Moves every stored unit into the inventory as Obtainium; with nothing stored, this adds
        // zero.
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, prop->data.itemMaker.storedCount);
        prop->data.itemMaker.storedCount = 0;
    }

    public static unsafe void tryInsertMakerInput(World world, Prop* prop)
    {
        // Inserts as much Obtainium as both free capacity and stock allow. With maxInput 100 and
        // inputCount 30, holding 50 inserts 50, and holding 200 inserts 70.
        int amount = System.Math.Min(prop->data.itemMaker.maxInput - prop->data.itemMaker.inputCount, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium));
        if (amount > 0)
        {
            world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, -amount);
            prop->data.itemMaker.inputCount += amount;
        }
    }

    public static bool tryBuyItem(World world, InventoryItemPrototypeId item)
    {
        ItemRecipePrototype recipe = InventoryItemPrototypes.instance[item].recipe;
        // Items without a recipe can't be bought. The research check runs before payment, so a
        // locked item costs nothing.
        if (recipe == null || !world.data.researchData.getUnlocked(recipe.requiredResearch) || !tryPay(world, InventoryItemPrototypeId.Obtainium, recipe.cost))
        {
            return false;
        }
        // One purchase yields stackMod units of the item.
        world.data.inventory.adjustCount(item, InventoryItemPrototypes.instance[item].stackMod);
        return true;
    }

    public static unsafe void CollectCollectable(World world, Prop* prop)
    {
        world.data.inventory.adjustCount(prop->data.collectable.givenItem, prop->data.collectable.amount);
    }

    public static unsafe bool tryCollectPart(World world, Prop* prop, int partIndex)
    {
        // For refreshable props, a set bit marks a part that is available. Pulling it, with its
        // research unlocked, clears the bit, and updateRefreshable sets it again later.
        if (isRefreshable(prop->prototypeId))
        {
            if (partIndex < 0 || partIndex >= prop->data.refreshable.maxAmount || !prop->data.refreshable.getCollected(partIndex)
                || !world.data.researchData.getUnlocked(prop->data.refreshable.requiredId))
            {
                return false;
            }
            world.data.inventory.adjustCount(prop->data.refreshable.givenItem, prop->data.refreshable.amountPerPull);
            prop->data.refreshable.setCollected(partIndex, false);
            return true;
        }

        // For multi-part props, a set bit means the part is already collected. The part table
        // comes from Constants.multiPartCollectableMap, and props missing from it have no
        // collectable parts.
        if (!Constants.multiPartCollectableMap.TryGetValue(prop->prototypeId, out CollectablePartData[] parts)
            || partIndex < 0 || partIndex >= parts.Length || prop->data.multiPart.getCollected(partIndex))
        {
            return false;
        }
        CollectablePartData part = parts[partIndex];
        // Research is checked before the needed item is paid, so a locked part costs nothing.
        if (!world.data.researchData.getUnlocked(part.requiredResearchId)
            || (part.neededItem != InventoryItemPrototypeId.None && !tryPay(world, part.neededItem, 1)))
        {
            return false;
        }
        world.data.inventory.adjustCount(part.obtainedItem, part.obtainedAmount);
        prop->data.multiPart.setCollected(partIndex, true);
        return true;
    }

    public static unsafe bool tryDisintegrateJunk(World world, Prop* prop, AllocatorContext context)
    {
        switch (prop->prototypeId)
        {
            case PropPrototypeId.JunkObject:
                if (prop->data.junk.neededItem != InventoryItemPrototypeId.None && !tryPay(world, prop->data.junk.neededItem, 1))
                {
                    return false;
                }
                world.data.inventory.adjustCount(prop->data.junk.givenItem, 1);
                return true;
            case PropPrototypeId.Locker:
            case PropPrototypeId.BoxCrate:
                // Lockers and crates cost one DisintegratorCharge; a PlaceableLamp succeeds at no
                // cost.
                return tryPay(world, InventoryItemPrototypeId.DisintegratorCharge, 1);
            case PropPrototypeId.PlaceableLamp:
                return true;
        }
        // A refreshable prop can be disintegrated only with FixFoamHarvesting unlocked. This first
        // pulls every available part whose research is unlocked, and returns true even if none
        // were pulled.
        if (isRefreshable(prop->prototypeId) && world.data.researchData.getUnlocked(ResearchId.FixFoamHarvesting))
        {
            for (int i = 0; i < prop->data.refreshable.maxAmount; ++i)
            {
                tryCollectPart(world, prop, i);
            }
            return true;
        }
        return false;
    }

    public static int getAvailableSubstrates(World world)
    {
        // Counts whole substrates only, because the cast truncates: with juicePerSubstrate 100 and
        // 250 points produced, this returns 2.
        return (int)(world.data.goalData.researchPointsProduced / Constants.juicePerSubstrate);
    }

    public static float GetNextSubstrateCompletion(World world)
    {
        // Gives the fraction toward the next substrate: 250 points with juicePerSubstrate 100
        // gives 50 / 100 = 0.5.
        return world.data.goalData.researchPointsProduced % Constants.juicePerSubstrate / Constants.juicePerSubstrate;
    }

    public static unsafe bool outputPointSatisfied(World world, ConnectionPoint* point)
    {
        // An output counts only if it is satisfied and has a fixed fluid type.
        return point->satisfied && point->staticItemType != FluidPrototypeId.None;
    }

    /// <summary>
    /// One tick of every prop's rules, called from World.update.
    /// </summary>
    public static unsafe void update(World world)
    {
        // The research data's cheat flag follows the goal data's flag each tick.
        world.data.researchData.debugTechCheat = world.data.goalData.debugTechCheat;
        // Walks every slab slot and skips unallocated ones.
        for (int i = 0; i < world.props.slabs.size; ++i)
        {
            Prop* prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated)
            {
                continue;
            }
            switch (prop->prototypeId)
            {
                case PropPrototypeId.Fabricator:
                    updateFabricator(world, prop);
                    break;
                case PropPrototypeId.Consolidator:
                    updateConsolidator(world, prop);
                    break;
                case PropPrototypeId.EndGoalSink:
                    updateGoalSink(world, prop);
                    break;
                case PropPrototypeId.ResearchNode:
                    // A research node unlocks its research while upgrade slot 0 is set and node 0
                    // is satisfied; this path only ever sets the unlock.
                    if (prop->getUpgraded(0) && world.get(prop->getNode(0))->satisfied)
                    {
                        world.data.researchData.setUnlocked(prop->data.researchNode.researchId, true);
                    }
                    break;
                case PropPrototypeId.SourceSpark:
                case PropPrototypeId.SourceMultiOperations:
                    updateSocketedSource(world, prop);
                    break;
                case PropPrototypeId.SubstrateMaker:
                    // These flags latch: once a player has been within reach, they stay true.
                    world.data.goalData.hasBeenToSubstrateMaker |= anyPlayerWithinReach(world, prop);
                    break;
                case PropPrototypeId.LifeSupport:
                    world.data.goalData.hasBeenToLifeSupport |= anyPlayerWithinReach(world, prop);
                    break;
                default:
                    if (isRefreshable(prop->prototypeId))
                    {
                        updateRefreshable(world, prop);
                    }
                    break;
            }
        }

        if (world.data.goalData.lifeSupportPointsRemaining > 0)
        {
            // Counts down one second's worth per second of ticks and clamps at zero; e.g. at 20
            // ticks per second, each tick removes 0.05.
            world.data.goalData.lifeSupportPointsRemaining = System.Math.Max(0, world.data.goalData.lifeSupportPointsRemaining - 1.0 / Constants.TICKS_PER_SECOND);
        }
        // Latches once the remaining time has exceeded the first threshold.
        if (world.data.goalData.lifeSupportPointsRemaining > Constants.lifeSupportFirstThresholdTime)
        {
            world.data.goalData.lifeSupportHasBeenOverFirstThreshold = true;
        }
        // The tick advances after all props, so every prop in one pass sees the same currentTick.
        ++world.data.currentTick;
    }

    // a player standing within the hand's reach (InteractionMode.interactDistance) of the prop
    static unsafe bool anyPlayerWithinReach(World world, Prop* prop)
    {
        // Distances are compared squared to avoid a square root, and empty player slots with id
        // NetUid.Empty are skipped.
        const float reach = 5;
        for (int i = 0; i < Constants.MAX_PLAYER_COUNT; ++i)
        {
            PlayerData player = world.data.players.get(i);
            if (player.id != NetUid.Empty && (player.position - prop->position).sqrMagnitude <= reach * reach)
            {
                return true;
            }
        }
        return false;
    }

    static unsafe void updateFabricator(World world, Prop* prop)
    {
        bool anyInput = false;
        for (int i = 0; i < prop->data.slotCrafter.slotCount; ++i)
        {
            anyInput |= prop->data.slotCrafter.getInput(i) && !prop->data.slotCrafter.getOutput(i);
        }
        // There are three states. With no loaded slot, or with node 0 unsatisfied, the timer is
        // cleared. When idle but able to run, it schedules currentTick plus craftTime. At or past
        // the schedule, every loaded slot turns to output at once. E.g. craftTime 60 started at
        // tick 100 completes at tick 160, and losing supply before then restarts the full wait.
        if (!anyInput || !world.get(prop->getNode(0))->satisfied)
        {
            prop->data.slotCrafter.nextMakeTick = ulong.MaxValue;
        }
        else if (prop->data.slotCrafter.nextMakeTick == ulong.MaxValue)
        {
            prop->data.slotCrafter.nextMakeTick = world.data.currentTick + (ulong)Constants.fabricatorRecipes[prop->data.slotCrafter.recipe].craftTime;
        }
        else if (world.data.currentTick >= prop->data.slotCrafter.nextMakeTick)
        {
            for (int i = 0; i < prop->data.slotCrafter.slotCount; ++i)
            {
                if (prop->data.slotCrafter.getInput(i) && !prop->data.slotCrafter.getOutput(i))
                {
                    prop->data.slotCrafter.setInput(i, false);
                    prop->data.slotCrafter.setOutput(i, true);
                }
            }
            prop->data.slotCrafter.nextMakeTick = ulong.MaxValue;
        }
    }

    static unsafe void updateConsolidator(World world, Prop* prop)
    {
        // Each satisfied node counts as one connection and shortens the production interval.
        int connections = 0;
        for (int i = 0; i < prop->nodeCount; ++i)
        {
            if (world.get(prop->getNode(i))->satisfied)
            {
                ++connections;
            }
        }
        prop->data.itemMaker.connectionCount = connections;
        bool upgraded = prop->getUpgraded(0);
        // Capacity is recomputed every tick, so an upgrade change takes effect on the same tick.
        prop->data.itemMaker.maxStored = Constants.consolidatorStorage * (upgraded ? Constants.consolidatorStorageUpgradeMod : 1);
        if (connections == 0 || prop->data.itemMaker.storedCount >= prop->data.itemMaker.maxStored)
        {
            prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
            return;
        }
        if (prop->data.itemMaker.nextMakeTick != ulong.MaxValue && world.data.currentTick < prop->data.itemMaker.nextMakeTick)
        {
            return;
        }
        // Nothing is stored on the tick that only schedules, so an idle consolidator first waits
        // one full interval before producing.
        if (prop->data.itemMaker.nextMakeTick != ulong.MaxValue)
        {
            ++prop->data.itemMaker.storedCount;
        }
        // More connections shorten the interval: with respawnTicksPerScrap 1000 and 2 connections,
        // it is 1000 / 2 * 0.8 = 400 ticks. It is then scaled by the speed upgrade when upgrade
        // slot 0 is set.
        int interval = (int)(Constants.respawnTicksPerScrap / connections * 0.8f);
        if (upgraded)
        {
            interval = (int)(interval * Constants.consolidatorSpeedUpgradeMod);
        }
        prop->data.itemMaker.nextMakeTick = world.data.currentTick + (ulong)interval;
    }

    static unsafe void updateGoalSink(World world, Prop* prop)
    {
        Node* node = world.get(prop->getNode(0));
        ConnectionPoint* point = world.get(node->getConnectionPoint(0));
        // Produces no points while node 0 is unsatisfied, while a whole substrate is available, or
        // when the input's fluid has no entry in goalSinkNodeValues.
        if (!node->satisfied || getAvailableSubstrates(world) > 0 || !Constants.goalSinkNodeValues.TryGetValue(point->staticItemType, out int value))
        {
            return;
        }
        float perSecond = value;
        // Upgrade slots 0 and 1 each double the rate: a value of 3 with both gives 12 per second,
        // spread over TICKS_PER_SECOND ticks.
        for (int i = 0; i < 2; ++i)
        {
            if (prop->getUpgraded(i))
            {
                perSecond *= 2;
            }
        }
        world.data.goalData.researchPointsProduced += perSecond / Constants.TICKS_PER_SECOND;
    }

    static unsafe void updateSocketedSource(World world, Prop* prop)
    {
        Node* node = world.get(prop->getNode(0));
        List<ConnectionPointPrototype> connections = PropPrototypes.instance[prop->prototypeId].nodes[0].connections;
        for (int i = 0; i < node->connectionPointCount; ++i)
        {
            ConnectionPoint* point = world.get(node->getConnectionPoint(i));
            // Socket i provides its prototype fluid only while upgrade slot i is set, and None
            // otherwise; the point is updated only when its type changes.
            FluidPrototypeId fluid = prop->getUpgraded(i) ? connections[i].staticItemType : FluidPrototypeId.None;
            if (point->staticItemType != fluid)
            {
                point->setStaticItemType(world, fluid);
            }
        }
    }

    static unsafe void updateRefreshable(World world, Prop* prop)
    {
        int missing = -1;
        // Scanning downward leaves missing at the lowest-indexed unavailable part, or at -1 when
        // all parts are available.
        for (int i = prop->data.refreshable.maxAmount - 1; i >= 0; --i)
        {
            if (!prop->data.refreshable.getCollected(i))
            {
                missing = i;
            }
        }
        if (missing < 0)
        {
            prop->data.refreshable.nextRefreshTick = ulong.MaxValue;
        }
        else if (prop->data.refreshable.nextRefreshTick == ulong.MaxValue)
        {
            // The wait scales with what one pull gives: an amountPerPull of 3 waits three times
            // respawnTicksPerScrap.
            prop->data.refreshable.nextRefreshTick = world.data.currentTick + (ulong)(Constants.respawnTicksPerScrap * prop->data.refreshable.amountPerPull);
        }
        else if (world.data.currentTick >= prop->data.refreshable.nextRefreshTick)
        {
            // One part returns per completed wait; clearing the timer lets the next tick schedule
            // the next missing part.
            prop->data.refreshable.setCollected(missing, true);
            prop->data.refreshable.nextRefreshTick = ulong.MaxValue;
        }
    }
}
