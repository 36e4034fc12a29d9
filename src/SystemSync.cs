/*
 * Turns scene-authored objects into simulation data and keeps that data in sync each tick. sync()
 * runs the prop, pipe and other-player syncers in a fixed order, all bound to one World, and tells
 * the first two whether this is the first pass. movePropsFromSceneToSystem converts scene objects
 * in two passes under one spectator AllocatorContext. First, each active PropBehaviour becomes an
 * allocated Prop whose per-type data is copied from its editor component. Then each
 * LineToPipeImporter line becomes a chain of pipe spheres, attaching where it can to free
 * connection points from the first pass. Converted scene objects are destroyed.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

public class SystemSync
{

    public const float FADEOUT_DISTANCE = 100;
    public const float FADEIN_DISTANCE = 90;
    public const float COUNT_AS_NEW_PLACEMENT_DISTANCE = 50f;


    /// <summary>
    /// Stays false until the first sync() call has run all three syncers, so only that call passes
    /// true to the prop and pipe syncers.
    /// </summary>
    public bool initialSyncDone = false;


    public PropSyncer propSyncer;
    public PipeSyncer pipeSyncer;
    public OtherPlayerSyncer otherPlayerSyncer;


    /// <summary>
    /// All three syncers are built against the same World instance, so they read and write shared
    /// simulation state.
    /// </summary>
    public SystemSync(World world)
    {
        this.propSyncer = new PropSyncer(world);
        this.pipeSyncer = new PipeSyncer(world);
        this.otherPlayerSyncer = new OtherPlayerSyncer(world);
    }


    /// <summary>
    /// The flag is set only after all three syncers return, so if one of them throws, the next call
    /// again passes true as the initial-sync argument.
    /// </summary>
    public void sync()
    {
        this.propSyncer.sync(!this.initialSyncDone);
        this.pipeSyncer.sync(!this.initialSyncDone);
        this.otherPlayerSyncer.sync();
        this.initialSyncDone = true;
    }




    /// <summary>
    /// Props are imported before pipes so that the connection points props create already exist
    /// when pipe ends are matched against them.
    /// </summary>
    public unsafe void movePropsFromSceneToSystem(World world)
    {

        // One allocator context is used for every prop and sphere allocated here, so all of them
        // are created under the spectator player index.
        AllocatorContext allocator = new AllocatorContext();
        allocator.data.playerIndex = Constants.SPECTATOR_PLAYER_INDEX;

        // Goal counters are reset to their starting constants each time the scene is imported.
        world.data.goalData.researchPointsProduced = Constants.juicePerSubstrate;
        world.data.goalData.lifeSupportPointsRemaining = Constants.lifeSupportInitialTimeRemaining;


        // Unity's FindObjectsOfType returns only active objects by default, so disabled
        // PropBehaviours in the scene are not imported.
        var props = UnityEngine.Object.FindObjectsOfType<PropBehaviour>();

        foreach (PropBehaviour partProp in props)
        {
            // The prototype id and transform are written before PropLogic.setupProp runs, and the
            // per-type data below is written after it.
            Prop* prop = world.get(world.props.allocate(allocator));
            prop->prototypeId = partProp.PropPrototypeId;
            prop->position = partProp.transform.position;
            prop->eulerRotation = partProp.transform.eulerAngles;
            PropLogic.setupProp(world, prop, allocator);

            switch (prop->prototypeId)
            {
                // Parts 0 and 1 are always left uncollected, and part 2 is marked collected on
                // rolls 0 to 89 of 0 to 99, which is a 90 percent chance. Random.Range(3, 6)
                // yields 3, 4 or 5, so exactly one of parts 3 to 5 stays uncollected. For example,
                // with boomboxIndex 4, parts 3 and 5 are marked collected and part 4 is not.
                case PropPrototypeId.CollectableLocker:
                    int boomboxIndex = UnityEngine.Random.Range(3, 6);
                    int boomboxSpawnChance = UnityEngine.Random.Range(0, 100);
                    prop->data.multiPart.setCollected(0, false);
                    prop->data.multiPart.setCollected(1, false);
                    prop->data.multiPart.setCollected(2, boomboxSpawnChance < 90);
                    for (int i = 3; i < 6; i++)
                    {
                        prop->data.multiPart.setCollected(i, i != boomboxIndex);
                    }
                    break;

                // Part 0 stays uncollected. Each of parts 1 to 5 is marked collected independently
                // on a roll below 50 out of 0 to 99, which is even odds.
                case PropPrototypeId.CollectableCanisterCrate:
                    int spawnChance = 0;
                    prop->data.multiPart.setCollected(0, false);
                    for (int p = 1; p < 6; p++)
                    {
                        spawnChance = UnityEngine.Random.Range(0, 100);
                        prop->data.multiPart.setCollected(p, spawnChance < 50);
                    }
                    break;

                // specialIndex ranges from 0 to 6. Only the part equal to it among parts 1 to 6
                // stays uncollected, so when it rolls 0 (a 1 in 7 chance), every one of parts 1 to
                // 6 is marked collected.
                case PropPrototypeId.CollectableWorkshopTable:
                    int specialIndex = UnityEngine.Random.Range(0, 7);
                    prop->data.multiPart.setCollected(0, false);
                    for (int p = 1; p < 7; p++)
                    {
                        prop->data.multiPart.setCollected(p, p != specialIndex);
                    }
                    break;

                // The endpoints come from child transforms named exactly "Start" and "End". If
                // either child is missing, Find returns null and the position read throws. Every
                // connection point of node 0 is fixed to the authored fluid.
                case PropPrototypeId.PipePassThrough:
                    PipePassThroughBehaviour passThroughScript = partProp.GetComponent<PipePassThroughBehaviour>();
                    prop->data.passthrough.fluid = passThroughScript.editorOnly_fluidType;
                    prop->data.passthrough.pos1 = passThroughScript.transform.Find("Start").position;
                    prop->data.passthrough.rot1 = passThroughScript.transform.Find("Start").eulerAngles;
                    prop->data.passthrough.pos2 = passThroughScript.transform.Find("End").position;
                    prop->data.passthrough.rot2 = passThroughScript.transform.Find("End").eulerAngles;
                    Node* passthroughNode = world.get(prop->getNode(0));
                    for (int i = 0; i < passthroughNode->connectionPointCount; i++)
                    {
                        world.get(passthroughNode->getConnectionPoint(i))->setStaticItemType(world, passThroughScript.editorOnly_fluidType);
                    }
                    break;

                // All six door prototypes share DoorBehaviour and copy only the sector and
                // required access level.
                case PropPrototypeId.DoorSingleItem:
                case PropPrototypeId.DoorMaint:
                case PropPrototypeId.DoorGarageItem:
                case PropPrototypeId.DoorHatch:
                case PropPrototypeId.DoorSingleGlass:
                case PropPrototypeId.DoorTriplePanel:
                    DoorBehaviour doorScript = partProp.GetComponent<DoorBehaviour>();
                    prop->data.door.sectorIndex = doorScript._editorOnlySectorIndex;
                    prop->data.door.accessLevel = doorScript._editorOnlyRequiredResearch;
                    break;

                case PropPrototypeId.BrokenPipe:
                    BrokenPipeBehaviour brokenPipeScript = partProp.GetComponent<BrokenPipeBehaviour>();
                    prop->data.junk.meshIndex = brokenPipeScript.meshIndex;
                    break;

                // Unlike the sources, which touch only node 0, a teleport pad fixes the required
                // fluid on every connection point of every node.
                case PropPrototypeId.TeleportPad:
                    TeleportPadBehavior teleportPadScript = partProp.GetComponent<TeleportPadBehavior>();
                    for (int i = 0; i < prop->nodeCount; i++)
                    {
                        Node* node = world.get(prop->getNode(i));
                        for (int j = 0; j < node->connectionPointCount; j++)
                        {
                            world.get(node->getConnectionPoint(j))->setStaticItemType(world, teleportPadScript.editorOnly_fluidRequired);
                        }
                    }
                    prop->data.telepad.group = teleportPadScript.editorOnly_group;
                    break;

                case PropPrototypeId.SourceMulti:
                    SourceMultiBehaviour sourceMultiScript = partProp.GetComponent<SourceMultiBehaviour>();
                    Node* multiSourceNode = world.get(prop->getNode(0));
                    for (int i = 0; i < multiSourceNode->connectionPointCount; i++)
                    {
                        world.get(multiSourceNode->getConnectionPoint(i))->setStaticItemType(world, sourceMultiScript.editorOnly_fluidType);
                    }
                    break;
                // When the first source is authored as active, part 0 is marked both collected and
                // upgraded. Otherwise the prop is left as setup produced it.
                case PropPrototypeId.SourceSpark:
                case PropPrototypeId.SourceMultiOperations:
                    MultiSourceBehaviour multiOperationsSourceScript = partProp.GetComponent<MultiSourceBehaviour>();
                    if (multiOperationsSourceScript.editorOnly_firstSourceActive)
                    {
                        prop->data.multiPart.setCollected(0, true);
                        prop->setUpgraded(0, true);
                    }
                    break;

                // Only connection point 0 of node 0 is typed, so any further points on this
                // prototype keep their setup defaults.
                case PropPrototypeId.SourceSmall:
                    SourceSmallBehaviour sourceSmallScript = partProp.GetComponent<SourceSmallBehaviour>();
                    Node* smallSourceNode = world.get(prop->getNode(0));
                    world.get(smallSourceNode->getConnectionPoint(0))->setStaticItemType(world, sourceSmallScript.editorOnly_fluidType);
                    break;

                case PropPrototypeId.SourceSingle:
                    SourceSingleBehaviour sourceSingleScript = partProp.GetComponent<SourceSingleBehaviour>();
                    Node* singleSourceNode = world.get(prop->getNode(0));
                    world.get(singleSourceNode->getConnectionPoint(0))->setStaticItemType(world, sourceSingleScript.editorOnly_fluidType);
                    break;


                // The five loot containers share one component, and maxAmount also decides how
                // many bits the loop below sets.
                case PropPrototypeId.ToolRack:
                case PropPrototypeId.OverheadLocker:
                case PropPrototypeId.OxyRack:
                case PropPrototypeId.LootablePanel:
                case PropPrototypeId.CanisterRack:
                    RefreshableLootBehavior refreshableLootScript = partProp.GetComponent<RefreshableLootBehavior>();
                    prop->data.refreshable.maxAmount = refreshableLootScript.editorOnly_maxAmount;
                    prop->data.refreshable.givenItem = refreshableLootScript.editorOnly_itemGiven;
                    prop->data.refreshable.amountPerPull = refreshableLootScript.editorOnly_amountPerPull;
                    prop->data.refreshable.requiredId = refreshableLootScript.editorOnly_requiredId;

                    //Refreshable loot is stored in inverted bits, so the fact this is a 1 is correct
                    for (int i = 0; i < prop->data.refreshable.maxAmount; i++)
                    {
                        prop->data.refreshable.setCollected(i, true);
                    }
                    break;

                // Every prototype in this group reads CollectableItemBehavior, so each of those
                // scene objects must carry that component or the field reads throw.
                case PropPrototypeId.CollectableGreenSlate:
                case PropPrototypeId.CollectableHackSpike:
                case PropPrototypeId.CollectableOverrideModule:
                case PropPrototypeId.CollectablePowerCell:
                case PropPrototypeId.CollectableStruct:
                case PropPrototypeId.CollectablePlasmaCell:
                case PropPrototypeId.CollectableComponent:

                case PropPrototypeId.CollectableGeneric:
                case PropPrototypeId.CollectableCart:
                case PropPrototypeId.CollectableChairBacked:
                case PropPrototypeId.CollectableChairControl:
                case PropPrototypeId.CollectableStool:
                case PropPrototypeId.CollectableScreen:
                case PropPrototypeId.CollectableKeyboard:
                case PropPrototypeId.CollectableCanisterLong:
                case PropPrototypeId.CollectableCanisterShort:
                    CollectableItemBehavior collectableScript = partProp.GetComponent<CollectableItemBehavior>();
                    prop->data.collectable.givenItem = collectableScript.editorOnly_givenItem;
                    prop->data.collectable.amount = collectableScript.editorOnly_amount;
                    prop->data.collectable.requiredId = collectableScript.editorOnly_requiredResearch;
                    break;

                case PropPrototypeId.JunkObject:
                    JunkObjectBehavior junkScript = partProp.GetComponent<JunkObjectBehavior>();
                    prop->data.junk.givenItem = junkScript.editorOnly_givenItem;
                    prop->data.junk.neededItem = junkScript.editorOnly_neededItem;
                    prop->data.junk.meshIndex = junkScript.editorOnly_meshIndex;
                    break;

                // The goal sink's single input point starts out typed with the authored starting
                // input.
                case PropPrototypeId.EndGoalSink:
                    EndGoalSinkBehaviour endGoalScript = partProp.GetComponent<EndGoalSinkBehaviour>();
                    Node* endGoalNode = world.get(prop->getNode(0));
                    world.get(endGoalNode->getConnectionPoint(0))->setStaticItemType(world, endGoalScript.editorOnly_startingInput);
                    break;

                // Connection point i is paired with myConnectionPointBodies[i] by index. The body
                // list must therefore list at least connectionPointCount entries, in the same
                // order as the node's points.
                case PropPrototypeId.ResearchNode:
                    ResearchNodeBehaviour researchNodeScript = partProp.GetComponent<ResearchNodeBehaviour>();
                    prop->data.researchNode.researchId = researchNodeScript.editorOnly_startingResearchId;
                    NodeBody nodeBodyScript = partProp.GetComponent<NodeBody>();
                    Node* researchNode = world.get(prop->getNode(0));
                    for (int i = 0; i < researchNode->connectionPointCount; i++)
                    {
                        ConnectionPoint* connectionPoint = world.get(researchNode->getConnectionPoint(i));
                        ConnectionPointBody connectionBody = nodeBodyScript.myConnectionPointBodies[i];
                        connectionPoint->setStaticItemType(world, connectionBody.editorOnly_fluidType);
                        connectionPoint->connectionType = connectionBody.editorOnly_connectionPointType;
                    }
                    break;

                // Prototypes not listed keep only what PropLogic.setupProp gave them.
                default:
                    break;
            }

            // Destroy takes effect only at the end of the frame. Deactivating first hides the
            // object at once and drops it from any later FindObjectsOfType call in the same frame.
            partProp.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(partProp.gameObject);
        }



        // The line's points are offsets added to the renderer's world position, so rotation and
        // scale of the line object are ignored.
        var pipes = UnityEngine.Object.FindObjectsOfType<LineToPipeImporter>();

        foreach (LineToPipeImporter partPipe in pipes)
        {
            
            UnityEngine.LineRenderer lineRenderer = partPipe.GetComponent<UnityEngine.LineRenderer>();
            // A line with zero positions makes the index positionCount - 1 negative and throws. A
            // line with one position has its head and tail at the same spot.
            UnityEngine.Vector3[] linePositions = new UnityEngine.Vector3[lineRenderer.positionCount];
            lineRenderer.GetPositions(linePositions);

            // head is the point the next segment starts from, tail is the inlet of the latest
            // middle sphere, and end is the point the final segment joins.
            ConnectionPointHandle head = ConnectionPointHandle.Null;
            ConnectionPointHandle tail = ConnectionPointHandle.Null;
            ConnectionPointHandle end = ConnectionPointHandle.Null;
            Vec3f tailPosFromPipe = lineRenderer.transform.position + linePositions[lineRenderer.positionCount - 1];
            
            //We need to find any spheres that the pipe should connect into, atop any existing pipes 
            for (int i = 0; i < world.connectionPoints.slabs.size; i++)
            {
                // The scan runs over every slab slot, and only allocated slots hold live
                // connection points.
                ConnectionPoint* cp = world.connectionPoints.slabs.get(i);
                if (!cp->slabHeader.allocated)
                {
                    continue;
                }

                //Reject any connectors that don't match
                Vec3f headPosFromPipe = lineRenderer.transform.position + linePositions[0];
                // A free point within 0.1 units of the line's first or last position is reused. If
                // several match, the last one in slab order wins.
                if (cp->connectedTo == null) //Only match unconnected connectors
                {
                    Vec3f posInCp = cp->getPosition(world);

                    float distance = (headPosFromPipe - posInCp).magnitude;
                    if (distance < 0.1f)
                    {
                        head = cp->getHandleToSelf();
                    }
                    if ((tailPosFromPipe - posInCp).magnitude < 0.1f)
                    {
                        end = cp->getHandleToSelf();
                    }
                }
            }

            //If we are unable to find an extruding connector point, we need to make a new pipe
            if (head == ConnectionPointHandle.Null)
            {
                // With no free point at the start, a new sphere is made there and its point 0
                // becomes the head.
                Prop* sphereProp = newSphere(world, lineRenderer.transform.position + linePositions[0], partPipe.pipeType, allocator);
                head = sphereProp->getNode(0).p->getConnectionPoint(0);
            }

            //If we have more than 2 points, we need to break into a series of connected circles
            if (lineRenderer.positionCount > 2)
            {
                for (int pointIndex = 1; pointIndex < lineRenderer.positionCount - 1; pointIndex++)
                {
                    Prop* middleSphereProp = newSphere(world, lineRenderer.transform.position + linePositions[pointIndex], partPipe.pipeType, allocator);
                    tail = middleSphereProp->getNode(0).p->getConnectionPoint(0);
                    NodeLogic.connect(world, head, tail);

                    head = middleSphereProp->getNode(0).p->getConnectionPoint(1);
                }
            }


            // With no free point at the last position, a new sphere is created there and its point
            // 0 is used as the end.
            if (end == ConnectionPointHandle.Null)
            {
                Prop* tailSphereProp = newSphere(world, tailPosFromPipe, partPipe.pipeType, allocator);
                end = tailSphereProp->getNode(0).p->getConnectionPoint(0);
            }

            // This single connect closes the chain from the last head to the end, whether that end
            // is reused or new.
            NodeLogic.connect(world, head, end);
            // Pipe objects are destroyed without being deactivated, so removal waits for the end
            // of the frame.
            UnityEngine.Object.Destroy(partPipe.gameObject);
        }
    }

    /// <summary>
    /// Allocates an IntermediatePipeSphere at the given position, runs setup, then gives connection
    /// points 0 and 1 of its node 0 the line's pipe type. Callers use point 0 as the inlet and
    /// point 1 as the outlet.
    /// </summary>
    private static unsafe Prop* newSphere(World world, Vec3f position, PipeType pipeType, AllocatorContext allocator)
    {
        Prop* sphereProp = world.get(world.props.allocate(allocator));
        sphereProp->prototypeId = PropPrototypeId.IntermediatePipeSphere;
        sphereProp->position = position;
        // Setup runs before the connection points are read, since the node handle is fetched from
        // the prop only after this call.
        PropLogic.setupProp(world, sphereProp, allocator);

        Node* middleNode = world.get(sphereProp->getNode(0));
        ConnectionPoint* middleSphereCp0 = world.get(middleNode->getConnectionPoint(0));
        ConnectionPoint* middleSphereCp1 = world.get(middleNode->getConnectionPoint(1));

        middleSphereCp0->pipeType = pipeType;
        middleSphereCp1->pipeType = pipeType;

        return sphereProp;
    }
}
