/*
 * Keeps pooled pipe body objects and pipe spline mesh objects alive only near the player,
 * mirroring the world's directed connections and pipe lines. Each sync first walks the live
 * dictionaries. It hands objects that are gone from the world, or beyond the fade-out distance,
 * back to their per-type pool, and removes their keys afterwards. It then walks the world and
 * spawns an object for each entry within the fade-in distance that has no live object yet. Bodies
 * are keyed by connection and pipe type, and splines by the pipe line itself; both are parented
 * under the game's live list object.
 */
using PiperCore;
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Manages syncing bodies and spline meshes around the player.
/// </summary>
public class PipeSyncer {
    /// <summary>
    /// World whose connections and pipe lines are mirrored; it is also passed to getPosition to
    /// resolve endpoint positions.
    /// </summary>
    private World world;

    private Dictionary<PipeType, PipeBody> pipeBodyPrefabs = new();
    private Dictionary<PipeType, GameObjectPool<PipeBody>> pipeBodyObjectPools = new();

    private Dictionary<PipeKey, PipeBody> livePipeBodies = new();

    private Dictionary<PipeType, PipeSplineBehaviour> pipeSplinePrefabs = new();
    private Dictionary<PipeType, GameObjectPool<PipeSplineBehaviour>> pipeSplineObjecPools = new();
    private Dictionary<PipeLine, PipeSplineBehaviour> livePipeSplines = new();

    /// <summary>
    /// Loads one body prefab and one spline prefab per PipeType value, by appending the enum name
    /// to a fixed resource name, and creates an empty pool for each. This way the lookups by pipe
    /// type in the sync methods find an entry for every enum value. The asserts stop startup when a
    /// loaded prefab lacks the expected component.
    /// </summary>
    public PipeSyncer(World world) {
        this.world = world;

        // load prefabs
        foreach (var type in (PipeType[])Enum.GetValues(typeof(PipeType))) {
            pipeBodyPrefabs[type] = Resources.Load<GameObject>("PipePrefabReal" + type.ToString()).GetComponent<PipeBody>();
            SUtil.ReleaseAssert(pipeBodyPrefabs[type] != null);
            pipeBodyObjectPools[type] = new();
            pipeSplinePrefabs[type] = Resources.Load<GameObject>("PipeSplinePrefab" + type.ToString()).GetComponent<PipeSplineBehaviour>();
            SUtil.ReleaseAssert(pipeSplinePrefabs[type] != null);
            pipeSplineObjecPools[type] = new();
        }
    }

    /// <summary>
    /// A body stays only while its connection is still in the world and the nearer of its two
    /// endpoints is within FADEOUT_DISTANCE of the player; squared distances are compared, so no
    /// square roots are taken.
    /// </summary>
    private bool isStillAlive(PipeBody liveObject) {
        if (!world.directedConnections.Contains(liveObject.connection)) {
            return false;
        }

        unsafe {
            var a = world.get(liveObject.connection.a);
            var b = world.get(liveObject.connection.b);

            var distance2ToA = (a->getPosition(world) - PiperMain.p.game.playerObject.transform.position).sqrMagnitude;
            var distance2ToB = (b->getPosition(world) - PiperMain.p.game.playerObject.transform.position).sqrMagnitude;

            if (Math.Min(distance2ToA, distance2ToB) > SystemSync.FADEOUT_DISTANCE * SystemSync.FADEOUT_DISTANCE) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns true as soon as any point of the line is closer than distance; a line with no points
    /// is never within the limit, so it is never spawned and is removed on the next sync.
    /// </summary>
    private unsafe bool isWithinDistanceLimit(PipeLine line, float distance) {
        var playerPosition = PiperMain.p.game.playerObject.transform.position;
        var distanceSq = distance * distance;

        for (int i = 0; i < line.points.Count; i++) {
            if (Vector3.SqrMagnitude(playerPosition - line.points[i].p->getPosition(world)) < distanceSq) {
                return true;
            }
        }

        return false;
    }

    private bool isStillAlive(PipeSplineBehaviour liveObject) {
        if (!world.pipeLines.Contains(liveObject.pipeLine)) {
            return false;
        }

        if (!isWithinDistanceLimit(liveObject.pipeLine, SystemSync.FADEOUT_DISTANCE)) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Bodies are synced before spline meshes; isInitialSync only affects bodies.
    /// </summary>
    public void sync(bool isInitialSync) {
        syncPipeBodies(isInitialSync);
        syncPipelineSplineMeshes();
    }

    /// <summary>
    /// Dictionary key for live bodies, so the same connection with a different pipe type gets its
    /// own body; implementing IEquatable lets the dictionary compare keys without boxing.
    /// </summary>
    private struct PipeKey : IEquatable<PipeKey> {
        public ConnectionPair connection;
        public PipeType pipeType;

        public bool Equals(PipeKey other) {
            return connection.Equals(other.connection) && pipeType == other.pipeType;
        }

        public override int GetHashCode() {
            return HashCode.Combine(connection, (int)pipeType);
        }
    }

    private unsafe void syncPipeBodies(bool isInitialSync) {
        // despawn ones that are too far
        List<PipeKey>? pipesFarAway = null;
        // Removal is deferred until after the loop because a Dictionary cannot be modified while
        // it is enumerated; the list is only allocated once something needs removing.
        foreach (var (pipeKey, liveObject) in livePipeBodies) {
            if (!isStillAlive(liveObject)) {
                pipeBodyObjectPools[pipeKey.pipeType].destroy(liveObject);

                if (pipesFarAway == null) pipesFarAway = new List<PipeKey>();
                pipesFarAway.Add(pipeKey);
            }
        }
        if (pipesFarAway != null) {
            foreach (var item in pipesFarAway) {
                livePipeBodies.Remove(item);
            }
        }

        foreach (var connection in world.directedConnections) {
            var a = world.get(connection.a);
            var b = world.get(connection.b);

            var distance2ToA = (a->getPosition(world) - PiperMain.p.game.playerObject.transform.position).sqrMagnitude;
            var distance2ToB = (b->getPosition(world) - PiperMain.p.game.playerObject.transform.position).sqrMagnitude;

            // Example: endpoints 30 and 50 units away give distance2 = 900, which spawns only if
            // FADEIN_DISTANCE is at least 30.
            var distance2 = Math.Min(distance2ToA, distance2ToB);
            // When FADEOUT_DISTANCE exceeds FADEIN_DISTANCE, an object between the two distances
            // is neither spawned nor removed.
            if (distance2 > SystemSync.FADEIN_DISTANCE * SystemSync.FADEIN_DISTANCE) {
                continue;
            }

            // The pipe type is read from endpoint a only.
            var pipeHashKey = new PipeKey() { connection = connection, pipeType = a->pipeType };
            PipeBody? pipeBody = null;
            if (!livePipeBodies.TryGetValue(pipeHashKey, out pipeBody)) {
                // spawn it
                pipeBody = pipeBodyObjectPools[pipeHashKey.pipeType].instantiate(pipeBodyPrefabs[pipeHashKey.pipeType], null);
                livePipeBodies[pipeHashKey] = pipeBody;
                pipeBody.transform.SetParent(PiperMain.p.game.liveListObject.transform);

                // Snapping is requested only after the first sync and only for connections closer
                // than COUNT_AS_NEW_PLACEMENT_DISTANCE, so every body spawned by the initial sync
                // gets false.
                bool snapPosition = !isInitialSync && distance2 < SystemSync.COUNT_AS_NEW_PLACEMENT_DISTANCE * SystemSync.COUNT_AS_NEW_PLACEMENT_DISTANCE;
                pipeBody.setup(connection, snapPosition);
            }
        }
    }

    public void syncPipelineSplineMeshes() {
        // remove the ones that are far away
        List<PipeLine>? pipeLinesFarAway = null;
        // Same deferred removal as for bodies, using the line's own pipe type to pick the pool.
        foreach (var (pipeLine, liveObject) in livePipeSplines) {
            if (!isStillAlive(liveObject)) {
                pipeSplineObjecPools[pipeLine.pipeType].destroy(liveObject);

                if (pipeLinesFarAway == null) pipeLinesFarAway = new List<PipeLine>();
                pipeLinesFarAway.Add(pipeLine);
            }
        }
        if (pipeLinesFarAway != null) {
            foreach (var item in pipeLinesFarAway) {
                livePipeSplines.Remove(item);
            }
        }

        foreach (var pipeLine in world.pipeLines) {
            if (!isWithinDistanceLimit(pipeLine, SystemSync.FADEIN_DISTANCE)) {
                continue;
            }
            
            var pipeHashKey = pipeLine; // we could pack points into a key, but using the entire list as the key seems fine and even simpler.
            PipeSplineBehaviour? pipeSpline = null;
            if (!livePipeSplines.TryGetValue(pipeHashKey, out pipeSpline)) {
                // spawn it
                pipeSpline = pipeSplineObjecPools[pipeHashKey.pipeType].instantiate(pipeSplinePrefabs[pipeHashKey.pipeType], null);
                livePipeSplines[pipeHashKey] = pipeSpline;
                pipeSpline.transform.SetParent(PiperMain.p.game.liveListObject.transform);

                pipeSpline.setup(pipeLine);
            }
        }
    }
}
