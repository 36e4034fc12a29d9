using System;
using System.Collections.Generic;
using UnityEngine;

// Input.GetKeyDown for the fixed tick: a press is seen by exactly one FixedUpdate, however many run in its frame.
public static class InputFixed
{
    static readonly KeyCode[] allKeys = (KeyCode[])Enum.GetValues(typeof(KeyCode));
    static HashSet<KeyCode> keysDown = new();
    static int lastFrame = -1;

    public static void update()
    {
        keysDown.Clear();
        if (Time.frameCount == lastFrame)
        {
            return;
        }
        lastFrame = Time.frameCount;
        foreach (var key in allKeys)
        {
            if (Input.GetKeyDown(key))
            {
                keysDown.Add(key);
            }
        }
    }

    public static bool GetKeyDown(KeyCode key)
    {
        return keysDown.Contains(key);
    }
}
