// Stand-in for Unity (UnityEngine.Input and Screen), written for this project from its callers.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        public static void StandInSetKey(KeyCode key, bool down)
        {
            if (down && held.Add(key)) pressed.Add(key);
            else if (!down) held.Remove(key);
        }

        public static void StandInSetMousePosition(Vector3 position) => mousePosition = position;

        /// <summary>
        /// GetKeyDown stays true until this is called, instead of for exactly one frame as in
        /// Unity.
        /// </summary>
        public static void StandInNextFrame() => pressed.Clear();

        public static void StandInReset()
        {
            held.Clear();
            StandInNextFrame();
            mousePosition = Vector3.zero;
        }
    }

    public static partial class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }
}
