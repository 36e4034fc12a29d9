// Stand-in for Unity's Time, Input, KeyCode, Cursor and Screen (Unity is not available here): driven by StandInPlayer's frames and input commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 1f / 60f;
        /// <summary>
        /// The default here is 1/60 second, while Unity's default fixed timestep is 0.02 seconds.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = 1f / 60f;
        public static int frameCount { get; internal set; }
        public static double realtimeSinceStartupAsDouble => clock.Elapsed.TotalSeconds;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080 here, while Unity reports the actual window or display
        /// size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Input
    {
        // key -> the frame numbers it is down through; pressed on the first, released after the last
        static readonly Dictionary<KeyCode, (int first, int last)> held = new Dictionary<KeyCode, (int, int)>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly Dictionary<string, float> nextAxes = new Dictionary<string, float>();

        internal static void Hold(KeyCode key, int frames)
        {
            int start = Time.frameCount + 1;
            held[key] = held.TryGetValue(key, out var h) && h.last >= start - 1 ? (h.first, start + frames - 1) : (start, start + frames - 1);
        }

        internal static void Move(string axis, float amount) => nextAxes[axis] = nextAxes.GetValueOrDefault(axis) + amount;

        internal static void BeginFrame()
        {
            axes.Clear();
            foreach (var p in nextAxes) axes[p.Key] = p.Value;
            nextAxes.Clear();
            foreach (var k in new List<KeyCode>(held.Keys))
            {
                if (held[k].last < Time.frameCount - 1) held.Remove(k);
            }
        }

        internal static void Reset()
        {
            held.Clear();
            axes.Clear();
            nextAxes.Clear();
        }

        public static bool GetKey(KeyCode key) => held.TryGetValue(key, out var h) && h.first <= Time.frameCount && Time.frameCount <= h.last;
        public static bool GetKeyDown(KeyCode key) => held.TryGetValue(key, out var h) && h.first == Time.frameCount;
        public static bool GetKeyUp(KeyCode key) => held.TryGetValue(key, out var h) && h.last + 1 == Time.frameCount;
        public static Vector2 mouseScrollDelta => new Vector2(0, GetAxis("Mouse ScrollWheel"));
        /// <summary>
        /// The value is the raw sum of this frame's Move calls with no smoothing, and an unknown
        /// axis gives 0 here, where Unity throws for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axis) => axes.GetValueOrDefault(axis);
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32, Quote = 39, Comma = 44, Minus = 45,
        Period = 46, Slash = 47, Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        CapsLock = 301, RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }
}
