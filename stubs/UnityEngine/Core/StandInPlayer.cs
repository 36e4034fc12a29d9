// Stand-in for Unity's player loop (Unity is not available here): runs frames and reads input commands, one a line.
using System;
using System.Globalization;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandInPlayer
    {
        public static event Action lateFrame;
        // While a frame or a UI command runs, LoadScene waits until it has finished, as Unity loads at the end of the frame.
        internal static int busy;

        public static void Run(string firstScene, TextReader commands)
        {
            SceneManager.LoadScene(firstScene);
            string line;
            while (!Application.quitRequested && (line = commands.ReadLine()) != null)
            {
                Execute(line);
            }
            SceneRegistry.DestroyAll(false);
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n && !Application.quitRequested; i++) Frame();
        }

        static void Guarded(Action action)
        {
            busy++;
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                busy--;
            }
            if (busy == 0) SceneManager.FlushPending();
        }

        static void Frame()
        {
            Time.frameCount++;
            // Every frame here lasts exactly 1/60 second and runs FixedUpdate once. Unity measures
            // real frame time and runs FixedUpdate zero or more times per frame as fixed steps
            // come due.
            Time.deltaTime = 1f / 60f;
            Time.time += Time.deltaTime;
            Input.BeginFrame();
            Guarded(() =>
            {
                GameObject[] objects = SceneRegistry.Snapshot();
                SceneRegistry.RunStarts(objects);
                SceneRegistry.Broadcast(objects, "FixedUpdate");
                objects = SceneRegistry.Snapshot();
                SceneRegistry.RunStarts(objects);
                SceneRegistry.Broadcast(objects, "Update");
                SceneRegistry.Broadcast(objects, "LateUpdate");
                try
                {
                    lateFrame?.Invoke();
                    Rendering.RenderPipelineManager.RenderCameras();
                }
                finally
                {
                    // Pending destroys are carried out only after the cameras render here, while
                    // Unity finishes them after the update loop and before rendering.
                    SceneRegistry.FlushDestroys();
                }
            });
        }

        public static void Execute(string commandLine)
        {
            string line = commandLine.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string Arg(int i) => i < words.Length ? words[i] : throw new ArgumentException("Missing argument in command: " + line);
            int Int(int i) => int.Parse(Arg(i), CultureInfo.InvariantCulture);
            float Float(int i) => float.Parse(Arg(i), CultureInfo.InvariantCulture);
            KeyCode Key(int i) => Enum.Parse<KeyCode>(Arg(i), true);
            switch (words[0])
            {
                case "frames": Frames(Int(1)); break;
                case "key": Input.Hold(Key(1), 1); Frames(2); break;
                case "hold": Input.Hold(Key(1), Int(2)); Frames(Int(2) + 1); break;
                case "down": Input.Hold(Key(1), Int(2)); break;
                case "mouse": Input.Hold(KeyCode.Mouse0 + Int(1), 1); Frames(2); break;
                case "holdmouse": Input.Hold(KeyCode.Mouse0 + Int(1), Int(2)); Frames(Int(2) + 1); break;
                case "look": Input.Move("Mouse X", Float(1)); Input.Move("Mouse Y", Float(2)); Frames(1); break;
                case "scroll": Input.Move("Mouse ScrollWheel", Float(1)); Frames(1); break;
                case "click":
                case "type":
                    if (words.Length < 2) throw new ArgumentException("Missing argument in command: " + line);
                    Guarded(() => UiCommand(words, line));
                    break;
                case "ui": Console.Write(UIElements.ScreenDriver.Print()); break;
                case "quit": Application.Quit(); break;
                default: Console.WriteLine("Unknown command: " + line); break;
            }
        }

        static void UiCommand(string[] words, string line)
        {
            switch (words[0])
            {
                case "click":
                    if (!UIElements.ScreenDriver.Click(words[1])) Console.WriteLine("click: no visible element named " + words[1]);
                    break;
                default:
                    string text = line.Substring(line.IndexOf(words[1], words[0].Length, StringComparison.Ordinal) + words[1].Length).Trim();
                    if (!UIElements.ScreenDriver.Type(words[1], text)) Console.WriteLine("type: no visible text field named " + words[1]);
                    break;
            }
        }

        public static void Reset()
        {
            SceneRegistry.DestroyAll(false);
            SceneManager.Reset();
            Input.Reset();
            Time.time = 0;
            Time.frameCount = 0;
            Time.deltaTime = 1f / 60f;
            Time.fixedDeltaTime = 1f / 60f;
            Application.quitRequested = false;
        }
    }
}
