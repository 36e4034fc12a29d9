/*
 * Writes and reads replay files: a length-prefixed saved world, then one frame per update holding
 * the raw player data list, an Int32 action count and the raw bytes of each input action.
 * ReplayPlayer must call readInitialWorld once before update, which reads frames in the same order
 * and returns false at end of file. Both sides copy structs through byte buffers with memcpy, so
 * files depend on the in-memory struct layout and byte order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using static PropLogic;

public class ReplayRecorder : IDisposable
{
    FileStream outputFile;
    /// <summary>
    /// A one-element array lets fixed pin the struct so memcpy can read it.
    /// </summary>
    PlayerDataList[] playerDataList = new PlayerDataList[1];
    InputAction[] unboxed = new InputAction[256];
    byte[] buffer = new byte[1024 * 20];
    public ReplayRecorder(World world)
    {
        Directory.CreateDirectory(Constants.replaysFolder);
        // Names the file by local time to the second, so two recorders started in the same second
        // target the same file.
        string fileName = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".bin";
        outputFile = File.OpenWrite(Path.Join(Constants.replaysFolder, fileName));

        byte[] worldBytes = world.save();
        // The length prefix lets readInitialWorld know how many bytes belong to the saved world
        // before the first frame.
        outputFile.Write(BitConverter.GetBytes(worldBytes.Length));
        outputFile.Write(worldBytes);
    }

    unsafe public void update(World world, List<BoxStruct<InputAction>> inputActions)
    {
        // Grows the scratch buffer only when the player data struct is larger than its current 20
        // KB.
        if (buffer.Length < sizeof(PlayerDataList))
        {
            buffer = new byte[sizeof(PlayerDataList)];
        }

        playerDataList[0] = world.data.players;
        fixed (PlayerDataList* playerDataListPtr = playerDataList)
        {
            fixed (byte* bufferPtr = buffer)
            {
                NativeFuncs.memcpy((nint)bufferPtr, (nint)playerDataListPtr, sizeof(PlayerDataList));
            }
        }
        outputFile.Write(buffer, 0, sizeof(PlayerDataList));


        // The action count lets the player know how many action records follow in this frame.
        outputFile.Write(BitConverter.GetBytes(inputActions.Count));
        if (unboxed.Length < inputActions.Count)
        {
            unboxed = new InputAction[inputActions.Count];
        }
        if (buffer.Length < inputActions.Count * sizeof(InputAction))
        {
            buffer = new byte[inputActions.Count * 80];
        }
        for (int i = 0; i < inputActions.Count; i++)
        {
            // Unboxes actions into one contiguous array so a single memcpy can copy them all.
            unboxed[i] = inputActions[i].v;
        }
        fixed (InputAction* unboxedPtr = unboxed)
        {
            fixed (byte* bufferPtr = buffer)
            {
                NativeFuncs.memcpy((nint)bufferPtr, (nint)unboxedPtr, inputActions.Count * 80);
            }
        }
        outputFile.Write(buffer, 0, inputActions.Count * 80);
    }

    public void Dispose()
    {
        outputFile.Dispose();
    }
}

public class ReplayPlayer : IDisposable
{
    FileStream replayFile;
    byte[] tempBuffer = new byte[1024 * 20];
    public PlayerDataList[] playerDataList = new PlayerDataList[1];
    public InputAction[] action = new InputAction[1];
    public ReplayPlayer(string path)
    {
        replayFile = File.OpenRead(path);
    }
    public void readInitialWorld(World world)
    {
        SUtil.ReleaseAssert(read(4) == 4);
        int count = BitConverter.ToInt32(tempBuffer, 0);
        // Rejects a negative prefix or one larger than the remaining file, so a corrupt header
        // fails the assert instead of causing a huge allocation.
        SUtil.ReleaseAssert(count >= 0 && count <= replayFile.Length - replayFile.Position);

        // Replaced with an exact-size array because world.load receives the whole buffer, which
        // must hold only the world bytes.
        tempBuffer = new byte[count];

        SUtil.ReleaseAssert(read(count) == count);

        world.load(tempBuffer);
    }

    unsafe public bool update(World world, List<BoxStruct<InputAction>> inputActions)
    {
        int result = read(sizeof(PlayerDataList));
        // Zero bytes at a frame boundary is the normal end of the replay; a partial frame fails
        // the assert below.
        if (result == 0)
        {
            return false;
        }
        SUtil.ReleaseAssert(result == sizeof(PlayerDataList));
        fixed (byte* tempBufferPtr = tempBuffer)
        {
            fixed (PlayerDataList* playerDataListPtr = playerDataList)
            {
                NativeFuncs.memcpy((nint)playerDataListPtr, (nint)tempBufferPtr, sizeof(PlayerDataList));
            }
        }
        for (int i = 0; i < Constants.MAX_PLAYER_COUNT; i++)
        {
            PlayerData dataToSet = playerDataList[0].get(i);

            // Slots whose recorded id is the spectator id are skipped, leaving the world's current
            // data in those slots.
            if (dataToSet.id == Constants.spectatorGuid)
                continue;
            
            world.data.players.set(i, dataToSet);
        }
        SUtil.ReleaseAssert(read(4) == 4, "");
        int count = BitConverter.ToInt32(tempBuffer, 0);
        // Each action is read into tempBuffer and copied out on its own, then appended; the
        // caller's list is never cleared here.
        for (int i = 0; i < count; i++)
        {
            SUtil.ReleaseAssert(read(sizeof(InputAction)) == sizeof(InputAction));
            fixed (byte* tempBufferPtr = tempBuffer)
            {
                fixed (InputAction* actionPtr = action)
                {
                    NativeFuncs.memcpy((nint)actionPtr, (nint)tempBufferPtr, sizeof(InputAction));
                }
            }
            inputActions.Add(new BoxStruct<InputAction>(action[0]));
        }
        return true;
    }

    /// <summary>
    /// Grows tempBuffer to fit the request, then returns how many bytes FileStream.Read actually
    /// gave, which callers assert against.
    /// </summary>
    private int read(int count)
    {
        if (tempBuffer.Length < count)
        {
            tempBuffer = new byte[count];
        }
        return replayFile.Read(tempBuffer, 0, count);
    }

    public void Dispose()
    {
        replayFile.Dispose();
    }
}
