/*
 * Decides whether a pipe segment may run from a connection point to a free world point or to
 * another connection point, and returns an error message when it may not. Both public checks first
 * apply shared reach, length and Obtainium tests. They then reject sharp bends at intermediate
 * connections, and finally sphere-cast along the segment, ignoring hits that belong to the end
 * nodes. The first failing test decides the message.
 */
using Unity.Mathematics;
using UnityEngine;

public static class CanPlacePipe
{
    /// <summary>
    /// Largest allowed angle in degrees between an intermediate point's incoming direction and the
    /// new segment.
    /// </summary>
    private const float angleLimit = 120f;

    /// <summary>
    /// Tests run in order (reach to the end point, segment length, then Obtainium cost) and return
    /// at the first failure.
    /// </summary>
    private static CanPlacePipeResult CheckCommon(Vector3 from, Vector3 to, Vector3 playerPos, float interactDistance, float maxLength)
    {
        // Squared distances avoid a square root; with interactDistance 5 the limit is 25, and
        // exactly 5 metres already fails because the test is >=.
        if (Vector3.SqrMagnitude(playerPos - to) >= interactDistance * interactDistance)
            return new CanPlacePipeResult { canPlace = false, errorMessage = "Point out of range" };

        if (Vector3.SqrMagnitude(from - to) >= maxLength * maxLength)
            return new CanPlacePipeResult { canPlace = false, errorMessage = "Pipe segment too long" };

        int obtainiumCount = PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);
        int obtainiumCost = InputActionManager.calculatePipeCost(from, to);
        // The message gives only the shortfall: a cost of 12 against 8 in stock reads Need 4 more
        // Obtainium.
        if(obtainiumCost > obtainiumCount)
            return new CanPlacePipeResult { canPlace = false, errorMessage = $"Need {obtainiumCost - obtainiumCount} more Obtainium" };

        return new CanPlacePipeResult { canPlace = true };
    }

    /// <summary>
    /// Overload ending at a free world point, so only the start point's bend is checked.
    /// </summary>
    public unsafe static CanPlacePipeResult Check(ConnectionPoint* from, Vector3 to, Vector3 playerPos, float interactDistance, float maxLength)
    {
        World world = PiperMain.p.game.world;
        
        var result = CheckCommon(from->getPosition(world), to, playerPos, interactDistance, maxLength);
        if(!result.canPlace) return result;

        // Check that we aren't going against the intermediate spline its on
        if(from->connectionType == ConnectionPointType.IntermediateConnection)
        {
            // The incoming direction runs from whatever the opposite side connects to, through
            // this point; if that side is unconnected, the bend test is skipped.
            var otherSide = NodeLogic.intermediateGetOtherSide(world, from);
            var otherConnectedTo = otherSide->connectedTo.tryGetPointer();
            if(otherConnectedTo != null)
            {
                var fromDir = from->getPosition(world) - otherConnectedTo->getPosition(world);
                var toDir = to - from->getPosition(world);
                // Vector3.Angle gives 0 to 180 degrees, and 0 means straight continuation, so only
                // segments that double back by more than 120 degrees are refused.
                if(Vector3.Angle(fromDir, toDir) > angleLimit)
                    return new CanPlacePipeResult { canPlace = false, errorMessage = "Pipe path blocked" };
            }
        }

        // Every hit along the swept path blocks placement unless it is a pipe, intermediate sphere
        // or connection collider tied to the starting node.
        var path = castPath(from, to);
        foreach(var hit in path)
        {
            var pipe = hit.transform.GetComponentInParent<PipeBody>();
            if(pipe != null)
            {
                if(pipe.connection.a.p->owner == from->owner) continue;
                if(pipe.connection.b.p->owner == from->owner) continue;
            }
            
            var intermediatePipeSphere = hit.transform.GetComponentInParent<IntermediatePipeSphereBehaviour>();
            if(intermediatePipeSphere != null)
            {
                Node* intermediateNode = intermediatePipeSphere.getNode();
                if(from->owner == intermediateNode->getHandleToSelf()) continue;
            }
            
            var connectionPoint = hit.transform.GetComponentInParent<ConnectionInteractionCollider>();
            if(connectionPoint != null)
            {
                var nodeMaybe = connectionPoint.GetConnectionPoint().owner.getNode();
                if(from->owner == nodeMaybe->getHandleToSelf()) continue;
            }

            return new CanPlacePipeResult { canPlace = false, errorMessage = "Pipe path blocked" };
        }

        return new CanPlacePipeResult { canPlace = true };
    }

    /// <summary>
    /// Overload joining two connection points: each intermediate end gets its own bend test, and
    /// hits owned by either end node are ignored.
    /// </summary>
    public unsafe static CanPlacePipeResult Check(ConnectionPoint* from, ConnectionPoint* to, Vector3 playerPos, float interactDistance, float maxLength)
    {
        World world = PiperMain.p.game.world;

        var result = CheckCommon(from->getPosition(world), to->getPosition(world), playerPos, interactDistance, maxLength);
        if(!result.canPlace) return result;

        // Check that we aren't going against the intermediate spline its on
        if(from->connectionType == ConnectionPointType.IntermediateConnection)
        {
            var otherSide = NodeLogic.intermediateGetOtherSide(world, from);
            var otherConnectedTo = otherSide->connectedTo.tryGetPointer();
            if(otherConnectedTo != null)
            {
                var fromDir = from->getPosition(world) - otherConnectedTo->getPosition(world);
                var toDir = to->getPosition(world) - from->getPosition(world);
                if(Vector3.Angle(fromDir, toDir) > angleLimit)
                    return new CanPlacePipeResult { canPlace = false, errorMessage = "Pipe path blocked" };
            }
        }
        if(to->connectionType == ConnectionPointType.IntermediateConnection)
        {
            var otherSide = NodeLogic.intermediateGetOtherSide(world, to);
            var otherConnectedTo = otherSide->connectedTo.tryGetPointer();
            if(otherConnectedTo != null)
            {
                // Mirrors the start-side test from the far end by comparing the incoming direction
                // through the target with the segment running back to the start.
                var fromDir = to->getPosition(world) - otherConnectedTo->getPosition(world);
                var toDir = from->getPosition(world) - to->getPosition(world);
                if(Vector3.Angle(fromDir, toDir) > angleLimit)
                    return new CanPlacePipeResult { canPlace = false, errorMessage = "Pipe path blocked" };
            }
        }

        // The cast still sweeps from the start point, and its radius comes from the start point's
        // pipe type.
        var path = castPath(from, to->getPosition(world));
        foreach(var hit in path)
        {
            var pipe = hit.transform.GetComponentInParent<PipeBody>();
            if(pipe != null)
            {
                if(pipe.connection.a.p->owner == from->owner) continue;
                if(pipe.connection.b.p->owner == from->owner) continue;
                if(pipe.connection.a.p->owner == to->owner) continue;
                if(pipe.connection.b.p->owner == to->owner) continue;
            }
            
            var intermediatePipeSphere = hit.transform.GetComponentInParent<IntermediatePipeSphereBehaviour>();
            if(intermediatePipeSphere != null)
            {
                Node* intermediateNode = intermediatePipeSphere.getNode();
                if(from->owner == intermediateNode->getHandleToSelf() ||
                   to->owner == intermediateNode->getHandleToSelf()) continue;
            }
            
            var connectionPoint = hit.transform.GetComponentInParent<ConnectionInteractionCollider>();
            if(connectionPoint != null)
            {
                var nodeMaybe = connectionPoint.GetConnectionPoint().owner.getNode();
                if(from->owner == nodeMaybe->getHandleToSelf() ||
                   to->owner == nodeMaybe->getHandleToSelf()) continue;
            }

            return new CanPlacePipeResult { canPlace = false, errorMessage = "Pipe path blocked" };
        }

        return new CanPlacePipeResult { canPlace = true };
    }

    /// <summary>
    /// Sweeps a sphere of half the pipe type's radius from the start point to the target on the
    /// normal collision layer, returning every hit rather than the first.
    /// </summary>
    private unsafe static RaycastHit[] castPath(ConnectionPoint* from, Vector3 to)
    {
        var worldSpaceFrom = from->getPosition(PiperMain.p.game.world);
        float r = Constants.pipeTypeRadii[from->pipeType];
        float distance = Vector3.Distance(worldSpaceFrom, to);
        Vector3 fromDirection = Vector3.Normalize(to - worldSpaceFrom);

        return Physics.SphereCastAll(worldSpaceFrom, r * 0.5f, fromDirection, distance, Constants.LAYER_NORMAL_COLLISION);
    }
}
