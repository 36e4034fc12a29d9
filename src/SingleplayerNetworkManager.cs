/*
 * Runs the world locally, driven by the player's own input or by a replay file. Each update writes
 * this player into its slot, adds updateRate to the ticks due and runs one world tick per whole
 * tick due, applying that tick's actions first: replayed ones, or local ones after the recorder,
 * if any, has seen them.
 */
using System.Collections.Generic;
using UnityEngine;

public class SingleplayerNetworkManager : NetworkManager
{
    // world ticks per fixed step, fractions carried over
    public float updateRate = 1;
    float ticksDue = 0;
    ReplayPlayer replayPlayer;
    List<BoxStruct<InputAction>> replayActions = new();

    public void startPlayingReplay(string path)
    {
        var world = PiperMain.p.game.world;
        replayPlayer = new ReplayPlayer(path);
        playerIndex = Constants.SPECTATOR_PLAYER_INDEX;
        world.resetSyncerOnNextLoad = true;
        replayPlayer.readInitialWorld(world);
    }

    public override void update(World world, InputActionManager inputActionManager)
    {
        var game = PiperMain.p.game;
        world.data.players.set(playerIndex, new PlayerData(game.playerId, game.playerName, game.playerObject));
        ticksDue += updateRate;
        // With updateRate 0.5 a tick runs on every second call; with 2.5 successive calls run 2,
        // 3, 2, 3 ticks.
        for (; ticksDue >= 1; ticksDue -= 1)
        {
            if (replayPlayer != null)
            {
                // Local input is discarded during a replay so only recorded actions reach the
                // world.
                inputActionManager.myInputActions.Clear();
                if (!replayPlayer.update(world, replayActions))
                {
                    Debug.Log("Replay finished");
                    replayPlayer.Dispose();
                    replayPlayer = null;
                    // Dropping the leftover fraction stops a partial tick carrying over into
                    // normal play.
                    ticksDue = 0;
                    break;
                }
                InputActionManager.apply(world, replayActions);
                replayActions.Clear();
            }
            else
            {
                game.replayRecorder?.update(world, inputActionManager.myInputActions);
                InputActionManager.apply(world, inputActionManager.myInputActions);
                inputActionManager.myInputActions.Clear();
            }
            world.update();
        }
    }

    public override void Dispose()
    {
        replayPlayer?.Dispose();
    }
}
