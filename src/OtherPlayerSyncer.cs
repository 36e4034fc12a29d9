/*
 * Keeps one OtherPlayer prefab instance for each player slot, indexed like world.data.players.
 * Each sync call destroys an object when its slot empties, becomes the local player or holds a
 * different id. It then creates an object for each newly shown slot and copies position, yaw and
 * name on every call.
 */
using UnityEngine;

// Shows the other players in world.data.players where they stand, each with its name tag (PlayerText).
public class OtherPlayerSyncer
{
    readonly World world;
    readonly GameObject prefab;
    readonly GameObject[] liveObjects = new GameObject[Constants.MAX_PLAYER_COUNT];
    readonly NetUid[] liveIds = new NetUid[Constants.MAX_PLAYER_COUNT];

    public OtherPlayerSyncer(World world)
    {
        this.world = world;
        prefab = Resources.Load<GameObject>("OtherPlayer");
        // Checked once at load, since sync fetches PlayerText from each instance without a null
        // check.
        SUtil.ReleaseAssert(prefab != null && prefab.GetComponentInChildren<PlayerText>() != null);
    }

    public void sync()
    {
        NetUid myId = PiperMain.p.game.playerId;
        for (int i = 0; i < Constants.MAX_PLAYER_COUNT; ++i)
        {
            PlayerData data = world.data.players.get(i);
            // An Empty id marks an unused slot; the local player is skipped by id, not by slot
            // index.
            bool shown = data.id != NetUid.Empty && data.id != myId;
            // Comparing liveIds catches a slot reused by another player, so that player gets a
            // fresh object.
            if (liveObjects[i] != null && (!shown || liveIds[i] != data.id))
            {
                Object.Destroy(liveObjects[i]);
                liveObjects[i] = null;
            }
            if (!shown)
            {
                continue;
            }
            if (liveObjects[i] == null)
            {
                liveObjects[i] = Object.Instantiate(prefab);
                liveIds[i] = data.id;
            }
            Vector3 rotation = (Vector3)data.rotation;
            liveObjects[i].transform.position = (Vector3)data.position;
            // Only yaw is applied, so the model stays upright whatever pitch the rotation holds.
            liveObjects[i].transform.rotation = Quaternion.Euler(0, rotation.y, 0);
            liveObjects[i].GetComponentInChildren<PlayerText>().setText(data.name);
        }
    }
}
