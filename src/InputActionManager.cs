using System.Collections.Generic;
using UnityEngine;

/**
 * Use this for all gameplay modifying actions (building, deleting, changing recipe, upgrading...) so that they can be passed over network.
 * Must reference world-states via handles, not memory addresses.
 */
public class InputActionManager
{
    public void add(InputAction inputAction)
    {
        // Numbers rise strictly from 1 per manager. Client acknowledgement tracking compares
        // against them.
        inputAction.sequenceNumber = nextSequenceNumber;
        ++nextSequenceNumber;

        myInputActions.Add(new(inputAction));
    }

    /// <summary>
    /// Just adds to action queue.
    /// </summary>
    /// <returns>Returns a dummy handle, not pointing to anything.</returns>
    public ConnectionPointNetworkIdentifier addPipe(PipeTargetNetworkIdentifier from, PipeTargetNetworkIdentifier to)
    {
        add(new PlacePipeData() { from = from, to = to });

        // Connecting to an existing point creates nothing new, so there is nothing to hand back.
        if (to.isExistingPoint) {
            return default;
        } else {
            // This names, by prototype and position, the sphere apply() will create at `to`. It
            // uses connection point 1 because apply() connects the pipe to point 0, leaving point
            // 1 free to continue from.
            ConnectionPointNetworkIdentifier dummy = default;
            dummy.nodeNetworkIdentifier.propNetworkIdentifier.propPrototypeId = PropPrototypeId.IntermediatePipeSphere;
            dummy.nodeNetworkIdentifier.propNetworkIdentifier.position = to.u.position;
            dummy.nodeNetworkIdentifier.nodeIndex = 0;
            dummy.connectionIndex = 1;
            return dummy;
        }
    }

    public unsafe void addDisconnectPipe(World world, ConnectionPoint* point)
    {
        SUtil.DebugAssert(world.tryGet(point->connectedTo) != null);
        add(new DisconnectPipeData() { point = new(world, point) });
    }

    /// <summary>
    /// Just adds to action queue.
    /// </summary>
    /// <returns>Returns a dummy handle, not pointing to anything.</returns>
    public PlatformPointNetworkIdentifier addPlacePlatform(PlatformPointNetworkIdentifier start, PlatformPointNetworkIdentifier end)
    {
        add(new PlacePlatformData() { source = start, destination = end });

        // An existing platform as the end creates nothing new, so INVALID is returned.
        if (end.isPlatform) {
            return PlatformPointNetworkIdentifier.INVALID;
        } else {
            // This identifies the platform apply() will create at `end`, with the same grounded
            // flag.
            PlatformPointNetworkIdentifier dummy = default;
            dummy.isPlatform = true;
            dummy.grounded = end.grounded;
            dummy.u.platform.propPrototypeId = PropPrototypeId.Platform;
            dummy.u.platform.position = end.u.position;
            return dummy;
        }
    }

    // whence the InputActions that haven't yet been applied to anything
    public List<BoxStruct<InputAction>> myInputActions = new();
    int nextSequenceNumber = 1;

    public static unsafe void apply(World world, List<BoxStruct<InputAction>> inputActions)
    {
        foreach (var box in inputActions) {
            AllocatorContext context = new();
            context.data = box.v.allocatorData;

            // For local-only games PlayerData.playerIndex is always 0
            bool preserveAllocatorStateInSingleplayer = (context.data.playerIndex == 0);
            if (preserveAllocatorStateInSingleplayer) {
                context.data = PiperMain.p.game.networkManager.allocatorContextData;
                box.v.allocatorData = PiperMain.p.game.networkManager.allocatorContextData;
            }

            switch (box.v.type)
            {
                case InputActionType.PlaceProp:
                    {
                        Prop* prop = world.get(world.props.allocate(context));
                        prop->prototypeId = box.v.data.placeProp.propPrototypeId;
                        prop->position = box.v.data.placeProp.position;
                        prop->eulerRotation = box.v.data.placeProp.eulerRotation;
                        PropLogic.setupProp(world, prop, context); // Includes connecting to nodes.
                    }
                    break;
                case InputActionType.PlacePropUsingItem:
                    {
                        // One item of the prop's itemId is required and consumed after setup.
                        // Without it the action does nothing.
                        InventoryItemPrototypeId craftCostItemId = PropPrototypes.instance[box.v.data.placePropWithCost.propPrototypeId].itemId;
                        if (world.data.inventory.getCount(craftCostItemId) >= 1)
                        {
                            Prop* prop = world.get(world.props.allocate(context));
                            prop->prototypeId = box.v.data.placePropWithCost.propPrototypeId;
                            prop->position = box.v.data.placePropWithCost.position;
                            prop->eulerRotation = box.v.data.placePropWithCost.eulerRotation;
                            PropLogic.setupProp(world, prop, context); // Includes connecting to nodes.
                            world.data.inventory.adjustCount(craftCostItemId, -1);
                        }
                    }
                    break;
                case InputActionType.PlacePropWithCost:
                    {
                        int craftCost = PropPrototypes.instance[box.v.data.placePropWithCost.propPrototypeId].craftCost;
                        // The whole craft cost must be available, or the action is dropped with no
                        // partial charge.
                        if (world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium) >= craftCost) // We don't want to overdraw...
                        {
                            Prop* prop = world.get(world.props.allocate(context));
                            prop->prototypeId = box.v.data.placePropWithCost.propPrototypeId;
                            prop->position = box.v.data.placePropWithCost.position;
                            prop->eulerRotation = box.v.data.placePropWithCost.eulerRotation;
                            PropLogic.setupProp(world, prop, context); // Includes connecting to nodes.
                            world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, -craftCost);
                        }
                    }
                    break;
                case InputActionType.RemovePropWithCraftCostRefund:
                    {
                        Prop* prop = box.v.data.removePropWithCraftCostRefund.prop.tryGet(world);
                        if (prop == null) {
                            break;
                        }
                        // The refund uses the prototype id carried by the action's identifier, not
                        // prop->prototypeId.
                        PropPrototypeId propPrototypeId = box.v.data.removePropWithCraftCostRefund.prop.propPrototypeId;

                        // Upgrades are unset, and fabricator slots are emptied and collected,
                        // before deletion so their contents go back to the inventory.
                        for (int i = 0; i < PropPrototypes.instance[prop->prototypeId].upgradeSlots.Count; ++i) {
                            PropLogic.trySetUpgradeSlot(world, prop, i, false);
                        }

                        if (propPrototypeId == PropPrototypeId.Fabricator) {
                            for (int i = 0; i < prop->data.slotCrafter.slotCount; ++i) {
                                PropLogic.tryCollectSlotCrafterOutput(world, prop, i);
                                PropLogic.trySetSlotCrafterInput(world, prop, i, false);
                            }
                        }

                        int craftCost = PropPrototypes.instance[propPrototypeId].craftCost;
                        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, craftCost);
                        deleteProp(world, prop);
                    }
                    break;
                case InputActionType.DeleteProp:
                    {
                        Prop* prop = box.v.data.deleteProp.prop.tryGet(world);
                        if (prop != null) {
                            if (prop->prototypeId == PropPrototypeId.BrokenPipe) {
                                // Deleting a BrokenPipe grants a fixed 7 Obtainium.
                                world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 7);
                            }
                            deleteProp(world, prop);
                        }
                    }
                    break;
                case InputActionType.MoveProp:
                    {
                        Prop* prop = box.v.data.moveProp.prop.tryGet(world);
                        if (prop != null) {
                            // Disconnect from nodes.
                            for (int i = 0; i < prop->nodeCount; ++i) {
                                Node* node = world.get(prop->getNode(i));
                                for (int j = 0; j < node->connectionPointCount; ++j) {
                                    ConnectionPoint* point = world.get(node->getConnectionPoint(j));
                                    disconnect(world, point);
                                }
                            }
                            prop->position = box.v.data.moveProp.position;
                            prop->eulerRotation = box.v.data.moveProp.eulerRotation;
                        }
                    }
                    break;
                case InputActionType.SlotCrafterChangeRecipe:
                    {
                        Prop* prop = box.v.data.slotCrafterChangeRecipe.prop.tryGet(world);
                        if (prop != null) {
                            PropLogic.trySetSlotCrafterRecipe(
                                world,
                                prop,
                                box.v.data.slotCrafterChangeRecipe.recipe
                            );
                        }
                    }
                    break;
                case InputActionType.SlotCrafterSlotInteraction:
                    {
                        Prop* prop = box.v.data.slotCrafterSlotInteraction.prop.tryGet(world);
                        int slotIndex = box.v.data.slotCrafterSlotInteraction.slotIndex;

                        if (prop == null) {
                            break;
                        }
                        // The slot index comes from action data and is bounds-checked against this
                        // prop's slot count.
                        if (slotIndex < 0 || slotIndex >= prop->data.slotCrafter.slotCount) {
                            break;
                        }
                        bool hadOutput = prop->data.slotCrafter.getOutput(slotIndex);
                        bool hadInput = prop->data.slotCrafter.getInput(slotIndex);
                        // A ready output takes priority. Otherwise the slot's input is toggled.
                        if (hadOutput) {
                            PropLogic.tryCollectSlotCrafterOutput(world, prop, slotIndex);
                        }
                        else {
                            PropLogic.trySetSlotCrafterInput(world, prop, slotIndex, !hadInput);
                        }
                    }
                    break;
                case InputActionType.SlotCrafterSuperSlotInteraction:
                    {
                        Prop* prop = box.v.data.slotCrafterSuperSlotInteraction.prop.tryGet(world);
                        if (prop == null) {
                            break;
                        }
                        for (int i = 0; i < prop->data.slotCrafter.slotCount; ++i) {
                            if (prop->data.slotCrafter.getOutput(i)) {
                                PropLogic.tryCollectSlotCrafterOutput(world, prop, i);
                            }

                            PropLogic.trySetSlotCrafterInput(world, prop, i, true);
                        }
                    }
                    break;
                case InputActionType.PlacePipe:
                    {
                        // At least 1 Obtainium is needed before endpoints are resolved. The real
                        // cost is checked again below.
                        if (world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium) > 0)
                        {
                            ConnectionPointHandle from = ConnectionPointHandle.Null;
                            ConnectionPointHandle to = ConnectionPointHandle.Null;
                            if (box.v.data.placePipe.from.isExistingPoint) {
                                ConnectionPoint* fromConnectionPoint = box.v.data.placePipe.from.u.connectionPoint.tryGet(world);
                                // An existing endpoint that is gone, or already connected, cancels
                                // the whole placement.
                                if (fromConnectionPoint == null || fromConnectionPoint->connectedTo != null) {
                                    // This ConnectionPoint was sabotaged, disconnect happened first.
                                    break;
                                }
                                from = fromConnectionPoint->getHandleToSelf();
                            }
                            if (box.v.data.placePipe.to.isExistingPoint) {
                                ConnectionPoint* toConnectionPoint = box.v.data.placePipe.to.u.connectionPoint.tryGet(world);
                                if (toConnectionPoint == null || toConnectionPoint->connectedTo != null) {
                                    // This ConnectionPoint was sabotaged, disconnect happened first.
                                    break;
                                }
                                to = toConnectionPoint->getHandleToSelf();
                            }
                            // The cost is measured in PiperMain.p.game.world, not the `world`
                            // passed in.
                            int craftCost = calculatePipeCost(box.v.data.placePipe.from, box.v.data.placePipe.to);
                            if (craftCost <= world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium))
                            {
                                if (!box.v.data.placePipe.from.isExistingPoint)
                                {
                                    Prop* intermediateProp = world.get(world.props.allocate(context));
                                    intermediateProp->prototypeId = PropPrototypeId.IntermediatePipeSphere;
                                    intermediateProp->position = box.v.data.placePipe.from.u.position;
                                    PropLogic.setupProp(world, intermediateProp, context);
                                    from = intermediateProp->getNode(0).p->getConnectionPoint(0);
                                }
                                if (!box.v.data.placePipe.to.isExistingPoint)
                                {
                                    // A new point at both ends is never accepted. At least `from`
                                    // must already exist.
                                    SUtil.ReleaseAssert(box.v.data.placePipe.from.isExistingPoint);
                                    Prop* intermediateProp = world.get(world.props.allocate(context));
                                    intermediateProp->prototypeId = PropPrototypeId.IntermediatePipeSphere;
                                    intermediateProp->position = box.v.data.placePipe.to.u.position;
                                    PropLogic.setupProp(world, intermediateProp, context);
                                    Node* node = world.get(intermediateProp->getNode(0));
                                    ConnectionPoint* connectionPoint0 = world.get(node->getConnectionPoint(0));
                                    ConnectionPoint* connectionPoint1 = world.get(node->getConnectionPoint(1));
                                    // The new end sphere takes the pipe type of `from` on both of
                                    // its points, so a pipe continued from point 1 keeps the same
                                    // type.
                                    connectionPoint0->pipeType = world.get(from)->pipeType;
                                    connectionPoint1->pipeType = world.get(from)->pipeType;
                                    to = intermediateProp->getNode(0).p->getConnectionPoint(0);
                                }
                                NodeLogic.connect(world, from, to);
                                world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, -craftCost);
                            }
                        }
                    }
                    break;
                case InputActionType.DisconnectPipe:
                    {
                        ConnectionPoint* point = box.v.data.disconnectPipe.point.tryGet(world);
                        if (point != null) {
                            disconnect(world, point);
                        }
                    }
                    break;
                case InputActionType.PlacePlatform:
                    {
                        // Platforms form doubly linked chains through next and previous. The
                        // source must end with a free next, and the destination with a free
                        // previous.
                        PropHandle sourceHandle = PropHandle.Null;
                        if (box.v.data.placePlatform.source.isPlatform) {
                            Prop* sourcePtr = box.v.data.placePlatform.source.u.platform.tryGet(world);
                            if (sourcePtr == null) {
                                // Something interferred; placed a platform where this platform is in the meantime.
                                break;
                            }
                            sourceHandle = sourcePtr->getHandleToSelf();
                        }
                        PropHandle destinationHandle = PropHandle.Null;
                        if (box.v.data.placePlatform.destination.isPlatform) {
                            Prop* destinationPtr = box.v.data.placePlatform.destination.u.platform.tryGet(world);
                            if (destinationPtr == null) {
                                // Something interferred; placed a platform where this platform is in the meantime.
                                break;
                            }
                            destinationHandle = destinationPtr->getHandleToSelf();
                        }

                        if (!box.v.data.placePlatform.source.isPlatform) {
                            sourceHandle = world.props.allocate(context);
                            Prop* source = world.get(sourceHandle);
                            source->prototypeId = PropPrototypeId.Platform;
                            source->position = box.v.data.placePlatform.source.u.position;
                            source->data.platform.grounded = box.v.data.placePlatform.source.grounded;
                            PropLogic.setupProp(world, source, context);
                        }
                        if (!box.v.data.placePlatform.destination.isPlatform) {
                            destinationHandle = world.props.allocate(context);
                            Prop* destination = world.get(destinationHandle);
                            destination->prototypeId = PropPrototypeId.Platform;
                            destination->position = box.v.data.placePlatform.destination.u.position;
                            destination->data.platform.grounded = box.v.data.placePlatform.destination.grounded;
                            PropLogic.setupProp(world, destination, context);
                        }

                        Prop* sourcePtr2 = world.get(sourceHandle);
                        Prop* destinationPtr2 = world.get(destinationHandle);

                        // Worked example: chain A->B->C, with source A (next B, no previous).
                        // Reversal gives C->B->A, so A.next is free.
                        if (world.tryGet(sourcePtr2->data.platform.next) != null) {
                            if (world.tryGet(sourcePtr2->data.platform.previous) != null) {
                                // This platform already has 2 connections.
                                break;
                            } else {
                                // We must flip the whole chain around!
                                Prop* iter = sourcePtr2;
                                // Old next is saved before the swap and followed. The walk goes
                                // along the original chain direction until it runs out.
                                while (iter != null) {
                                    PropHandle previous = iter->data.platform.previous;
                                    PropHandle next = iter->data.platform.next;
                                    iter->data.platform.previous = next;
                                    iter->data.platform.next = previous;
                                    iter = world.tryGet(next);
                                }
                            }
                        }
                        if (world.tryGet(destinationPtr2->data.platform.previous) != null) {
                            if (world.tryGet(destinationPtr2->data.platform.next) != null) {
                                // This platform already has 2 connections.
                                break;
                            } else {
                                // We must flip the whole chain around!
                                Prop* iter = destinationPtr2;
                                // This mirrors the source case, walking the original previous
                                // links back to the chain's start.
                                while (iter != null) {
                                    PropHandle previous = iter->data.platform.previous;
                                    PropHandle next = iter->data.platform.next;
                                    iter->data.platform.previous = next;
                                    iter->data.platform.next = previous;
                                    iter = world.tryGet(previous);
                                }
                            }
                        }

                        sourcePtr2->data.platform.next = destinationPtr2->getHandleToSelf();
                        destinationPtr2->data.platform.previous = sourcePtr2->getHandleToSelf();
                    }
                    break;
                case InputActionType.DeletePlatform:
                    {
                        // The neighbours are unlinked from the deleted platform. Each one is then
                        // freed if it has no other link left.
                        Prop* nextPtr = null;
                        Prop* previousPtr = null;
                        Prop* prop = box.v.data.deletePlatform.platform.tryGet(world);
                        if (prop != null) {
                            nextPtr = world.tryGet(prop->data.platform.next);
                            previousPtr = world.tryGet(prop->data.platform.previous);

                            world.props.free(prop->getHandleToSelf());

                            if (nextPtr != null)
                            {
                                nextPtr->data.platform.previous = PropHandle.Null;
                                garbageCollectUnusedPlatform(world, nextPtr);
                            }
                            if (previousPtr != null)
                            {
                                previousPtr->data.platform.next = PropHandle.Null;
                                garbageCollectUnusedPlatform(world, previousPtr);
                            }
                        }
                    }
                    break;
                case InputActionType.SetPropUpgradeSlot:
                    {
                        Prop* prop = box.v.data.setPropUpgradeSlot.prop.tryGet(world);
                        if (prop != null
                            && box.v.data.setPropUpgradeSlot.index >= 0
                            && box.v.data.setPropUpgradeSlot.index < PropPrototypes.instance[prop->prototypeId].upgradeSlots.Count) {
                            PropLogic.trySetUpgradeSlot(world, prop, box.v.data.setPropUpgradeSlot.index, box.v.data.setPropUpgradeSlot.upgraded);
                        }
                    }
                    break;
                case InputActionType.CollectMakerOutput:
                    {
                        Prop* prop = box.v.data.collectMakerOutput.prop.tryGet(world);
                        if (prop != null) {
                            PropLogic.tryCollectItems(world, prop);
                        }
                    }
                    break;
                case InputActionType.BuyItem:
                    PropLogic.tryBuyItem(world, box.v.data.buyItem.itemToBuy);
                    break;
                case InputActionType.CollectCollectable:
                    {
                        Prop* prop = box.v.data.collectCollectable.prop.tryGet(world);
                        if (prop != null) {
                            if (!world.data.researchData.getUnlocked(prop->data.collectable.requiredId)) {
                                break;
                            }
                            PropLogic.CollectCollectable(world, prop);
                            deleteProp(world, prop);
                        }
                    }
                    break;
                case InputActionType.CollectPart:
                    {
                        Prop* prop = box.v.data.collectPart.prop.tryGet(world);
                        if (prop != null) {
                            PropLogic.tryCollectPart(world, prop, box.v.data.collectPart.partIndex);
                        }
                    }
                    break;
                case InputActionType.Disintegrate:
                    {
                        Prop* prop = box.v.data.disintegrate.prop.tryGet(world);
                        if (prop != null) {
                            bool success = PropLogic.tryDisintegrateJunk(world, prop, context);
                            if (success) {
                                deleteProp(world, prop);
                            }
                        }
                    }
                    break;
                case InputActionType.CollectSubstrate:
                    {
                        // All available substrate is claimed at once, and the produced research
                        // points restart from 0.
                        int availableSubstrates = PropLogic.getAvailableSubstrates(world);
                        world.data.inventory.adjustCount(InventoryItemPrototypeId.Substrate, availableSubstrates);
                        world.data.goalData.substratesClaimed += availableSubstrates;
                        world.data.goalData.researchPointsProduced = 0.0f;
                    }
                    break;
                case InputActionType.InsertMakerInput:
                    {
                        Prop* prop = box.v.data.insertMakerInput.prop.tryGet(world);
                        if (prop != null) {
                            PropLogic.tryInsertMakerInput(world, prop);
                        }
                    }
                    break;
                case InputActionType.CycleGoalSinkInput:
                    {
                        Prop* prop = box.v.data.cycleGoalSinkInput.goalSink.tryGet(world);
                        if (prop != null) {
                            Node* node = world.get(prop->getNode(0));
                            ConnectionPoint* point = world.get(node->getConnectionPoint(0));
                            // IndexOf gives -1 for an unlisted type, so the cycle starts at option
                            // 0. Worked example: with 3 options, index 2 wraps to 0.
                            int currOption = System.Array.IndexOf(Constants.goalSinkNodeFluidTypes, point->staticItemType);
                            int nextOption = (currOption + 1) % Constants.goalSinkNodeFluidTypes.Length;
                            point->setStaticItemType(world, Constants.goalSinkNodeFluidTypes[nextOption]);

                            // To get the FluidType colour on the goalsink model to flash
                            world.data.dirty = true;
                        }
                    }
                    break;
            }

            if (preserveAllocatorStateInSingleplayer) {
                PiperMain.p.game.networkManager.allocatorContextData = context.data;
            }
        }
    }

    /// <summary>
    /// Positions are those of the prop owning each point (point, then node, then prop). An endpoint
    /// that no longer resolves costs 0.
    /// </summary>
    public static unsafe int calculatePipeCost(PipeTargetNetworkIdentifier a, PipeTargetNetworkIdentifier b)
    {
        World world = PiperMain.p.game.world;
        Vec3f PointA;
        if (a.isExistingPoint) {
            ConnectionPoint* point = a.u.connectionPoint.tryGet(world);
            if (point == null) {
                return 0;
            }
            PointA = world.get(world.get(point->owner)->owner)->position;
        } else {
            PointA = a.u.position;
        }
        Vec3f PointB;
        if (b.isExistingPoint) {
            ConnectionPoint* point = b.u.connectionPoint.tryGet(world);
            if (point == null) {
                return 0;
            }
            PointB = world.get(world.get(point->owner)->owner)->position;
        } else {
            PointB = b.u.position;
        }

        float length = (PointA - PointB).magnitude;
        // Rounded up per unit of length. Worked example: 2.1 costs 3, and 0 costs 0.
        return (int)System.Math.Ceiling(length);
    }

    /// <summary>
    /// Every connection is disconnected first, which refunds each pipe, then the nodes and the prop
    /// are removed.
    /// </summary>
    private static unsafe void deleteProp(World world, Prop* prop)
    {
        PropHandle propHandle = prop->getHandleToSelf();
        for (int i = 0; i < prop->nodeCount; ++i) {
            NodeHandle nodeHandle = prop->getNode(i);
            Node* node = world.get(nodeHandle);
            for (int j = 0; j < node->connectionPointCount; ++j) {
                ConnectionPoint* point = world.get(node->getConnectionPoint(j));
                disconnect(world, point);
                // If disconnecting freed this prop as an unused pipe sphere, its nodes are already
                // invalid, so stop here.
                if (world.tryGet(propHandle) == null) {
                    // an unused pipe sphere is freed by disconnect
                    return;
                }
            }
            NodeLogic.removeNode(world, nodeHandle);
        }
        world.free(prop->getHandleToSelf());
    }

    /// <summary>
    /// Does nothing unless the point is connected. The refund equals the pipe's placement cost.
    /// </summary>
    private static unsafe void disconnect(World world, ConnectionPoint* point)
    {
        ConnectionPoint* point2 = world.tryGet(point->connectedTo);
        if (point2 != null) {
            NodeLogic.disconnect(world, point);
            int craftCost = calculatePipeCost(point, point2);
            world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, craftCost);
            // Owners are read after disconnecting so both ends can be checked. Either may be a
            // sphere left with no connections.
            PropHandle propHandle1 = world.get(point->owner)->owner;
            PropHandle propHandle2 = world.get(point2->owner)->owner;

            garbageCollectUnusedIntermediatePipeNode(world, propHandle1);
            garbageCollectUnusedIntermediatePipeNode(world, propHandle2);
        }
    }

    /// <summary>
    /// Only intermediate pipe spheres are freed, and only when no point on node 0 is connected.
    /// </summary>
    private static unsafe void garbageCollectUnusedIntermediatePipeNode(World world, PropHandle propHandle)
    {
        Prop* prop = world.tryGet(propHandle);
        if (prop == null || prop->prototypeId != PropPrototypeId.IntermediatePipeSphere) {
            return;
        }

        Node* node = world.get(prop->getNode(0));
        for (int i = 0; i < node->connectionPointCount; ++i) {
            var connectionPointHandle = node->getConnectionPoint(i);
            if (world.tryGet(world.get(connectionPointHandle)->connectedTo) != null) {
                // It's still used.
                return;
            }
        }

        world.free(prop->getHandleToSelf());
    }

    /// <summary>
    /// A platform is freed only when it has neither a next nor a previous link.
    /// </summary>
    private static unsafe void garbageCollectUnusedPlatform(World world, Prop* platform)
    {
        if (world.tryGet(platform->data.platform.next) != null) {
            // It's still used.
            return;
        }
        if (world.tryGet(platform->data.platform.previous) != null) {
            // It's still used.
            return;
        }

        world.free(platform->getHandleToSelf());
    }
}
