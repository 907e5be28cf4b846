// Stand-in for the Unity engine: Time, Input (touches, keys), Screen, QualitySettings, Application, Debug.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD, fixedTimeD, unscaledTimeD;
        internal static bool inFixed;
        static float delta, unscaledDelta;

        public static float time { get { return (float)(inFixed ? fixedTimeD : timeD); } }
        public static float deltaTime { get { return inFixed ? fixedDeltaTime : delta; } }
        public static float unscaledDeltaTime { get { return unscaledDelta; } }
        public static float realtimeSinceStartup { get { return (float)unscaledTimeD; } }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float dt)
        {
            unscaledDelta = dt;
            unscaledTimeD += dt;
            // The step is not clamped here, unlike Unity, which caps deltaTime at
            // Time.maximumDeltaTime.
            delta = dt * timeScale;
            timeD += delta;
            frameCount++;
        }

        internal static void BeginFixed()
        {
            fixedTimeD += fixedDeltaTime;
            inFixed = true;
        }

        internal static void Reset()
        {
            timeD = fixedTimeD = unscaledTimeD = 0;
            delta = unscaledDelta = 0;
            inFixed = false;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        /// <summary>
        /// These members take consecutive values from zero, unlike Unity's KeyCode, whose values
        /// follow character codes, so casts to and from int give different numbers.
        /// </summary>
        None, Backspace, Tab, Return, Escape, Space, Delete,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    // One finger (fingerId 0) and key presses, fed by the host through Engine between frames.
    public static class Input
    {
        static bool pendingDown, pendingMove, pendingUp;
        static Vector2 pendingPos;
        static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        static Touch touch;
        static bool hasTouch;

        public static int touchCount { get { return hasTouch ? 1 : 0; } }

        public static Touch GetTouch(int index)
        {
            if (!hasTouch || index != 0)
                throw new ArgumentException("Index out of bounds.");
            return touch;
        }

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        internal static void Down(Vector2 p)
        {
            pendingDown = true;
            pendingUp = pendingMove = false;
            pendingPos = p;
        }

        internal static void Move(Vector2 p)
        {
            pendingMove = true;
            pendingPos = p;
        }

        internal static void Up() { pendingUp = true; }
        internal static void Press(KeyCode k) { pendingKeys.Add(k); }

        internal static void BeginFrame()
        {
            keysDown.UnionWith(pendingKeys);
            pendingKeys.Clear();
            if (hasTouch && (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled))
                hasTouch = false;
            if (pendingDown)
            {
                touch = new Touch { fingerId = 0, position = pendingPos, phase = TouchPhase.Began };
                hasTouch = true;
                pendingDown = pendingMove = false;
            }
            else if (hasTouch)
            {
                Vector2 last = touch.position;
                touch.position = pendingPos;
                touch.deltaPosition = pendingPos - last;
                touch.phase = pendingUp ? TouchPhase.Ended : pendingMove ? TouchPhase.Moved : TouchPhase.Stationary;
                if (pendingUp)
                    pendingUp = false;
                pendingMove = false;
            }
            else
                pendingUp = pendingMove = false;
        }

        internal static void EndFrame() { keysDown.Clear(); }

        internal static void Reset()
        {
            pendingDown = pendingMove = pendingUp = hasTouch = false;
            pendingKeys.Clear();
            keysDown.Clear();
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 720;
        public static int height { get; private set; } = 1280;
        public static bool fullScreen { get; set; } = true;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int maxQueuedFrames { get; set; } = 2;
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine(message == null ? "Null" : message.ToString()); }
        public static void LogError(object message) { Console.Out.WriteLine("Error: " + (message == null ? "Null" : message.ToString())); }
    }
}
