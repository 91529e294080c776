// Stand-in for UnityEngine.Input, the legacy input manager (Unity engine not available here): keys, mouse buttons and mouse axes that the start feeds, delivered at the start of the next frame.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public enum KeyCode { None, Space, E, F }

    public static class Input
    {
        private static readonly List<KeyCode> queuedKeys = new List<KeyCode>(), keysDown = new List<KeyCode>();
        private static readonly List<(int button, bool down)> queuedButtons = new List<(int, bool)>();
        private static readonly HashSet<int> buttonsHeld = new HashSet<int>();
        private static Vector2 queuedMouseDelta, mouseDelta;

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetMouseButton(int button) => buttonsHeld.Contains(button);

        public static float GetAxis(string axisName)
        {
            if (axisName == "Mouse X") return mouseDelta.x;
            if (axisName == "Mouse Y") return mouseDelta.y;
            throw new ArgumentException($"Input Axis {axisName} is not setup.");
        }

        // Driver (the start): what happens during a frame is seen by the scripts in the next one.
        public static void PressKey(KeyCode key) => queuedKeys.Add(key);
        public static void SetMouseButton(int button, bool down) => queuedButtons.Add((button, down));
        public static void MoveMouse(float dx, float dy) => queuedMouseDelta += new Vector2(dx, dy);

        internal static void BeginFrame()
        {
            keysDown.Clear();
            keysDown.AddRange(queuedKeys);
            queuedKeys.Clear();
            foreach (var (button, down) in queuedButtons)
                if (down) buttonsHeld.Add(button); else buttonsHeld.Remove(button);
            queuedButtons.Clear();
            mouseDelta = queuedMouseDelta;
            queuedMouseDelta = Vector2.zero;
            Keyboard.Deliver();
        }

        /// <summary>Forgets every queued and held input (for Engine.Reset).</summary>
        internal static void Reset()
        {
            queuedKeys.Clear(); keysDown.Clear(); queuedButtons.Clear(); buttonsHeld.Clear();
            queuedMouseDelta = mouseDelta = Vector2.zero;
            Keyboard.Reset();
        }
    }
}
