/*
 * Mirrors the simulation's props as pooled Unity objects near the player. sync first returns to
 * their pools the live objects whose prop is gone, changed, moved or past the fade-out distance.
 * It then walks every allocated prop slot within the fade-in distance and spawns an object for
 * each prop whose key has none. The tryGet overloads map world handles to live objects by chaining
 * prop, node and connection point, returning null as soon as a link is missing. Keys come from the
 * prop's state, so a prop that moves gets a new key and a fresh object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PropSyncer
{
    /// <summary>
    /// Identifies a live object by prototype, position and rotation instead of by handle, so two
    /// props with identical values resolve to the same live object.
    /// </summary>
    public struct LiveKey : IEquatable<LiveKey>
    {
        public PropPrototypeId id;
        public Vec3f position;
        public Vec3f eulerRotation;

        public bool Equals(LiveKey other)
        {
            return id == other.id && position.Equals(other.position) && eulerRotation.Equals(other.eulerRotation);
        }

        /// <summary>
        /// Hashes exactly the three fields that Equals compares, so equal keys land in the same
        /// bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine((int)id, position, eulerRotation);
        }
    }
    readonly World world;
    /// <summary>
    /// One pool per prototype, created lazily in sync the first time a prop of that prototype is
    /// spawned.
    /// </summary>
    Dictionary<PropPrototypeId, GameObjectPool<PropBehaviour>> objectPools = new Dictionary<PropPrototypeId, GameObjectPool<PropBehaviour>>();
    public Dictionary<LiveKey, PropBehaviour> liveObjects = new Dictionary<LiveKey, PropBehaviour>();
    public PropSyncer(World world)
    {
        this.world = world;
    }
    public unsafe PropBehaviour tryGet(PropHandle propHandle)
    {
        Prop* prop = world.tryGet(propHandle);
        if (prop == null)
        {
            return null;
        }
        liveObjects.TryGetValue(getLiveKey(prop), out var result);
        return result;
    }
    public unsafe NodeBody tryGet(NodeHandle nodeHandle)
    {
        Node* node = world.tryGet(nodeHandle);
        if (node == null)
        {
            return null;
        }

        // A node resolves only while its owning prop has a live object; the body is then picked by
        // the node's index within that owner.
        PropBehaviour owner = tryGet((*node).owner);
        if (owner == null)
        {
            return null;
        }
        return owner.myNodeBodies[(*node).indexInOwner];
    }
    public unsafe ConnectionPointBody tryGet(ConnectionPointHandle connectionPointHandle)
    {
        ConnectionPoint* connectionPoint = world.tryGet(connectionPointHandle);
        if (connectionPoint == null)
        {
            return null;
        }

        NodeBody owner = tryGet((*connectionPoint).owner);
        if (owner == null)
        {
            return null;
        }
        return owner.myConnectionPointBodies[(*connectionPoint).indexInOwner];
    }
    private unsafe LiveKey getLiveKey(Prop* prop)
    {
        return new LiveKey()
        {
            id = prop->prototypeId,
            position = prop->position,
            eulerRotation = prop->eulerRotation,
        };
    }
    /// <summary>
    /// Returns false if the handle no longer resolves, the prototype changed, the transform no
    /// longer matches the prop's position or rotation, or the prop is beyond FADEOUT_DISTANCE from
    /// the player.
    /// </summary>
    private unsafe bool isStillAlive(PropBehaviour liveObject)
	{
        Prop* prop = world.tryGet(liveObject.propHandle);
        if (prop == null)
            return false;
        if (prop->prototypeId != liveObject.PropPrototypeId)
            return false;
        if (prop->position != liveObject.transform.position)
            return false;
        if (Quaternion.Euler(prop->eulerRotation) != liveObject.transform.rotation)
            return false;
        // Compares squared lengths to avoid a square root; with a fade-out distance of 10, any
        // squared distance above 100 counts as gone.
        if ((prop->position - PiperMain.p.game.playerObject.transform.position).sqrMagnitude > (SystemSync.FADEOUT_DISTANCE * SystemSync.FADEOUT_DISTANCE))
        {
            return false;
        }
        return true;
	}
    public unsafe void sync(bool isInitialSync)
    {
        // Keys are gathered and removed after the loop because a Dictionary must not be modified
        // while it is enumerated; the list is allocated only if something dies.
        List<LiveKey> destroyKeys = null;
        foreach (var pair in liveObjects)
        {
            if (!isStillAlive(pair.Value))
            {
                PropBehaviour liveObject = pair.Value;
                // The pool always exists here, because every live object was created through a
                // pool in the spawn loop below.
                objectPools[liveObject.PropPrototypeId].destroy(liveObject);
                destroyKeys ??= new List<LiveKey>();
                destroyKeys.Add(pair.Key);
            }
        }

        if (destroyKeys != null)
        {
            foreach (LiveKey key in destroyKeys)
            {
                liveObjects.Remove(key);
            }
        }

        // Scans the raw slab storage, so freed slots must be skipped by checking the allocated
        // flag.
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop* prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated)
            {
                continue;
            }
            
            float distSqr = (prop->position - PiperMain.p.game.playerObject.transform.position).sqrMagnitude;
            // Props beyond the fade-in distance are not spawned; ones already live are judged by
            // the fade-out test above instead.
            if (distSqr > (SystemSync.FADEIN_DISTANCE * SystemSync.FADEIN_DISTANCE))
                continue;
            
            LiveKey key = getLiveKey(prop);
            // Does this prop exist in the live world?
            PropBehaviour liveObject = null;
            // A missing key means either a new prop or one whose position or rotation changed
            // since its last object was made.
            if (!liveObjects.TryGetValue(key, out liveObject))
            {
                // It does not, send it to live world
                objectPools.TryGetValue(prop->prototypeId, out GameObjectPool<PropBehaviour> pool);
                if (pool == null)
                {
                    pool = new GameObjectPool<PropBehaviour>();
                    objectPools.Add(prop->prototypeId, pool);
                }

                PropBehaviour prefab = PropPrototypes.instance[prop->prototypeId].prefab;
                liveObject = pool.instantiate(prefab, null);
                liveObjects[key] = liveObject;

                liveObject.transform.SetParent(PiperMain.p.game.liveListObject.transform);
                // Placement animations play only after the first sync and only for props closer
                // than COUNT_AS_NEW_PLACEMENT_DISTANCE; with that distance 5, a prop 3 away gives
                // 9 < 25 and animates.
                bool allowAnimations = isInitialSync == false && distSqr < (SystemSync.COUNT_AS_NEW_PLACEMENT_DISTANCE * SystemSync.COUNT_AS_NEW_PLACEMENT_DISTANCE);
                liveObject.transform.position = prop->position;
                liveObject.transform.eulerAngles = prop->eulerRotation;
                // The handle is stored before resetVisualisation because later liveness checks and
                // visual code read propHandle.
                liveObject.propHandle = prop->getHandleToSelf();
                liveObject.resetVisualisation(allowAnimations);

            }
        }
    }
}
