/*
 * Keeps the world's pipe network. addNode, removeNode, connect and disconnect change
 * slab-allocated nodes and points and set world.data.dirty, and updateIfNeeded recomputes the
 * derived state only while that flag is set. The recompute runs repeated passes: the outputs of
 * satisfied nodes seed a breadth-first search through reach, and node satisfaction is worked out
 * again from the points reached, until a pass changes nothing. It then marks consuming paths by
 * walking cameFrom back from satisfied inputs, and rebuilds directedConnections and pipeLines.
 */
using System.Collections.Generic;

/// <summary>
/// The pipe network: nodes and their connection points, pipe links between points, and the flow of fluids from
/// producers (outputs of satisfied machines) through pipe spheres (intermediate nodes) to inputs.
/// </summary>
public static class NodeLogic
{
    /// <summary>
    /// Each prototype becomes a new point whose indexInOwner is its position in connections, so
    /// getConnectionPoint(i) on the node returns it.
    /// </summary>
    public static unsafe NodeHandle addNode(World world, List<ConnectionPointPrototype> connections, AllocatorContext context)
    {
        NodeHandle nodeHandle = world.nodes.allocate(context);
        Node* node = world.get(nodeHandle);
        for (int i = 0; i < connections.Count; i++)
        {
            ConnectionPointHandle pointHandle = world.connectionPoints.allocate(context);
            ConnectionPoint* point = world.get(pointHandle);
            point->connectionType = connections[i].connectionType;
            point->pipeType = connections[i].pipeType;
            point->setStaticItemType(world, connections[i].staticItemType);
            point->owner = nodeHandle;
            point->indexInOwner = i;
            // -1 means no producer has reached the point; updateIfNeeded uses it as the
            // not-visited mark.
            point->distanceFromProducer = -1;
            node->addConnectionPoint(pointHandle);
        }
        // Makes the next updateIfNeeded call recompute the flow.
        world.data.dirty = true;
        return nodeHandle;
    }

    // disconnects and frees the node's points and the node; a node already gone is left alone
    public static unsafe void removeNode(World world, NodeHandle nodeHandle)
    {
        Node* node = world.tryGet(nodeHandle);
        if (node == null)
        {
            return;
        }
        // Each point is disconnected before it is freed, so its partner ends up with a Null link
        // instead of a handle to a freed slot.
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            ConnectionPointHandle pointHandle = node->getConnectionPoint(i);
            disconnect(world, pointHandle);
            world.connectionPoints.free(pointHandle);
        }
        world.nodes.free(nodeHandle);
        world.data.dirty = true;
    }

    public static unsafe void connect(World world, ConnectionPointHandle a, ConnectionPointHandle b)
    {
        // Links are symmetric: each point stores the other's handle, and disconnect relies on this
        // to clear both sides.
        world.get(a)->connectedTo = b;
        world.get(b)->connectedTo = a;
        world.data.dirty = true;
    }

    public static unsafe void disconnect(World world, ConnectionPointHandle point)
    {
        disconnect(world, world.get(point));
    }

    public static unsafe void disconnect(World world, ConnectionPoint* point)
    {
        // tryGet returns null for a Null or dangling link, so disconnecting an unconnected point
        // changes nothing and leaves dirty untouched.
        ConnectionPoint* other = world.tryGet(point->connectedTo);
        if (other == null)
        {
            return;
        }
        other->connectedTo = ConnectionPointHandle.Null;
        point->connectedTo = ConnectionPointHandle.Null;
        world.data.dirty = true;
    }

    // the other point of a pipe sphere's node
    public static unsafe ConnectionPoint* intermediateGetOtherSide(World world, ConnectionPoint* point)
    {
        // Returns the first point on the owner node that is not this one, which is the opposite
        // end for a two-point sphere. A node holding only this point gives null.
        Node* node = world.get(point->owner);
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            ConnectionPoint* other = world.get(node->getConnectionPoint(i));
            if (other != point)
            {
                return other;
            }
        }
        return null;
    }

    // a sphere point whose pipe goes on: where one pipe line meets the next
    public static unsafe bool intermediateIsValid(World world, ConnectionPoint* point)
    {
        return world.tryGet(point->connectedTo) != null;
    }

    public static unsafe void updateIfNeeded(World world)
    {
        // When the flag is clear, satisfied, consuming, directedConnections and pipeLines keep the
        // values from the last recompute.
        if (!world.data.dirty)
        {
            return;
        }
        world.data.dirty = false;

        var nodes = world.nodes.slabs;
        var points = world.connectionPoints.slabs;
        // Indexed by slot, the same number passed to points.get. Only entries for points reached
        // in the latest pass are current.
        int[] cameFrom = new int[points.size]; // slot of the point the flow came from
        var queue = new Queue<int>();

        // All nodes start unsatisfied, so the first pass seeds nothing. Its node step satisfies
        // machines with no required inputs, and their outputs seed the second pass.
        for (int i = 0; i < nodes.size; i++)
        {
            Node* node = nodes.get(i);
            if (node->slabHeader.allocated)
            {
                node->satisfied = false;
            }
        }

        // Satisfied machines produce, which can satisfy machines downstream: repeat until nothing changes.
        bool changed = true;
        // Each pass satisfies one more link of a chain. For example, three machines each fed only
        // by the one before are satisfied in passes 0, 1 and 2, and pass 3 sees no change. The cap
        // of nodes.size + 1 passes ends the loop even if satisfaction keeps flipping.
        for (int pass = 0; changed && pass <= nodes.size; pass++)
        {
            for (int i = 0; i < points.size; i++)
            {
                ConnectionPoint* point = points.get(i);
                if (!point->slabHeader.allocated)
                {
                    continue;
                }
                // The flow state of every point is reset on each pass, because the set of
                // satisfied producers may have changed.
                point->satisfied = false;
                point->consuming = false;
                point->distanceFromProducer = -1;
                point->currentItemType = FluidPrototypeId.None;
                Node* node = world.get(point->owner);
                // An output produces only if its node was satisfied by the previous pass and it
                // has a fixed fluid; it then seeds the search at distance 0.
                if (point->connectionType == ConnectionPointType.Output && node->satisfied && point->staticItemType != FluidPrototypeId.None)
                {
                    point->satisfied = true;
                    point->distanceFromProducer = 0;
                    point->currentItemType = point->staticItemType;
                    queue.Enqueue(i);
                }
            }

            // breadth first from the producers: along pipes, and across pipe spheres; inputs take but pass nothing on
            while (queue.Count > 0)
            {
                int i = queue.Dequeue();
                ConnectionPoint* point = points.get(i);
                // Along the pipe: from this point to the point it is linked to.
                reach(world, point, world.tryGet(point->connectedTo), i, cameFrom, queue);
                // A sphere point also reaches the other points of its own node; reach skips the
                // point itself because its distance is already set.
                if (point->connectionType == ConnectionPointType.IntermediateConnection)
                {
                    Node* node = world.get(point->owner);
                    for (int j = 0; j < node->connectionPointCount; j++)
                    {
                        reach(world, point, world.get(node->getConnectionPoint(j)), i, cameFrom, queue);
                    }
                }
            }

            changed = false;
            for (int i = 0; i < nodes.size; i++)
            {
                Node* node = nodes.get(i);
                if (!node->slabHeader.allocated)
                {
                    continue;
                }
                // A node with no points counts as a machine and, having no required inputs,
                // becomes satisfied.
                bool intermediate = node->connectionPointCount > 0 && node->isIntermediateNode(world);
                // A machine starts true and is ANDed with each input that needs a fluid; inputs
                // without a fixed fluid don't count. A sphere starts false and ORs its points, so
                // it is satisfied once flow reaches either side.
                bool satisfied = !intermediate;
                for (int j = 0; j < node->connectionPointCount; j++)
                {
                    ConnectionPoint* point = world.get(node->getConnectionPoint(j));
                    if (intermediate)
                    {
                        satisfied |= point->satisfied;
                    }
                    else if (point->connectionType == ConnectionPointType.Input && point->staticItemType != FluidPrototypeId.None)
                    {
                        satisfied &= point->satisfied;
                    }
                }
                // Any node whose satisfaction flips keeps changed true, which runs another pass.
                changed |= satisfied != node->satisfied;
                node->satisfied = satisfied;
            }
        }

        // consuming: the path from each satisfied input back to its producer
        for (int i = 0; i < points.size; i++)
        {
            ConnectionPoint* point = points.get(i);
            if (point->slabHeader.allocated && point->connectionType == ConnectionPointType.Input && point->satisfied)
            {
                // Walks cameFrom from the input back to distance 0 and marks every step consuming,
                // sphere points included. Each point on the path was reached in the final pass, so
                // its cameFrom entry is current.
                for (int j = i; ; j = cameFrom[j])
                {
                    ConnectionPoint* step = points.get(j);
                    step->consuming = true;
                    if (step->distanceFromProducer == 0)
                    {
                        break;
                    }
                }
            }
        }

        // One entry per connected point, so each link appears twice, once from each end.
        world.directedConnections.Clear();
        for (int i = 0; i < points.size; i++)
        {
            ConnectionPoint* point = points.get(i);
            if (point->slabHeader.allocated && world.tryGet(point->connectedTo) != null)
            {
                world.directedConnections.Add(new ConnectionPair(world, point->getHandleToSelf(), point->connectedTo));
            }
        }

        buildPipeLines(world);
    }

    static unsafe void reach(World world, ConnectionPoint* from, ConnectionPoint* to, int fromSlot, int[] cameFrom, Queue<int> queue)
    {
        // A point already reached keeps its first distance, which is the shortest because the
        // search is breadth first. Outputs never receive flow.
        if (to == null || to->distanceFromProducer != -1 || to->connectionType == ConnectionPointType.Output)
        {
            return;
        }
        // Slab index minus one is treated as the slot that points.get takes, so cameFrom and the
        // queue use the same numbering.
        int slot = to->slabHeader.index - 1;
        // For example, a producer at 0 gives its pipe partner 1 and the far side of that sphere 2.
        to->distanceFromProducer = (short)(from->distanceFromProducer + 1);
        to->currentItemType = from->currentItemType;
        cameFrom[slot] = fromSlot;
        // Sphere points pass flow on and are satisfied whatever they carry. A machine input ends
        // the path and is satisfied only when the fluid matches its fixed type.
        if (to->connectionType == ConnectionPointType.IntermediateConnection)
        {
            to->satisfied = true;
            queue.Enqueue(slot);
        }
        else
        {
            to->satisfied = to->currentItemType == to->staticItemType;
        }
    }

    // Each line runs from a machine's point or an open sphere end to the next one, taking in both points of every
    // sphere on the way. Closed loops of spheres start anywhere.
    static unsafe void buildPipeLines(World world)
    {
        world.pipeLines.Clear();
        var points = world.connectionPoints.slabs;
        var visited = new HashSet<ConnectionPointHandle>();
        // Pass 0 starts only from connected machine points or open sphere ends, so lines that
        // touch one of these begin there. Pass 1 picks up the rest, such as closed loops of
        // spheres, which then start wherever the slot order puts them.
        for (int pass = 0; pass < 2; pass++)
        {
            for (int i = 0; i < points.size; i++)
            {
                ConnectionPoint* start = points.get(i);
                if (!start->slabHeader.allocated || visited.Contains(start->getHandleToSelf()))
                {
                    continue;
                }
                bool connected = world.tryGet(start->connectedTo) != null;
                bool intermediate = start->connectionType == ConnectionPointType.IntermediateConnection;
                // An unconnected sphere point is an open end. Its line starts by crossing the
                // sphere, and only when the point on the other side is connected.
                bool crossSphereFirst = intermediate && !connected;
                if (crossSphereFirst)
                {
                    ConnectionPoint* other = intermediateGetOtherSide(world, start);
                    if (other == null || world.tryGet(other->connectedTo) == null)
                    {
                        continue;
                    }
                }
                else if (!connected || (intermediate && pass == 0))
                {
                    continue;
                }

                var line = new PipeLine { pipeType = start->pipeType };
                ConnectionPoint* current = start;
                bool crossSphere = crossSphereFirst;
                // visited.Add fails on a point already in a line; this ends loops and stops a
                // second line from retracing the same points.
                while (current != null && visited.Add(current->getHandleToSelf()))
                {
                    line.points.Add(current->getHandleToSelf());
                    if (crossSphere)
                    {
                        current = intermediateGetOtherSide(world, current);
                    }
                    else
                    {
                        current = world.tryGet(current->connectedTo);
                        // Reaching a machine point ends the line there; reaching a sphere point
                        // continues the line by crossing that sphere.
                        if (current != null && current->connectionType != ConnectionPointType.IntermediateConnection)
                        {
                            visited.Add(current->getHandleToSelf());
                            line.points.Add(current->getHandleToSelf());
                            current = null;
                        }
                    }
                    // Steps alternate: along a pipe, across a sphere, along a pipe, and so on.
                    crossSphere = !crossSphere;
                }
                world.pipeLines.Add(line);
            }
        }
    }
}
