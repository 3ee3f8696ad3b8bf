// Stands for UnityEngine.Input. Here: the host sets the mouse for the coming frames with SetMouse;
// the "down" and "up" states last one frame; PressKey presses a key for one frame; there is no touch
// screen (touchCount is 0).
namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; }
        public Vector2 position { get; }
        public Vector2 deltaPosition { get; }
    }

    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        static Vector3 nextPosition, lastPosition;
        static bool nextPressed, pressed, down, up;
        static readonly System.Collections.Generic.HashSet<KeyCode> nextKeys = new System.Collections.Generic.HashSet<KeyCode>(), keysDown = new System.Collections.Generic.HashSet<KeyCode>();

        /// <summary>Stand-in only: the key is pressed and released in the next frame.</summary>
        public static void PressKey(KeyCode key) => nextKeys.Add(key);

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        /// <summary>Stand-in only: the mouse state from the next frame on.</summary>
        public static void SetMouse(Vector3 position, bool pressed)
        {
            nextPosition = position;
            nextPressed = pressed;
        }

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new System.ArgumentException("Index out of bounds.");
        public static bool GetMouseButton(int button) => button == 0 && pressed;
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;

        /// <summary>"Mouse X" / "Mouse Y": the mouse movement of this frame in pixels * 0.1.</summary>
        public static float GetAxis(string axisName) =>
            axisName == "Mouse X" ? (mousePosition.x - lastPosition.x) * 0.1f : axisName == "Mouse Y" ? (mousePosition.y - lastPosition.y) * 0.1f : 0;

        internal static void NextFrame()
        {
            lastPosition = mousePosition;
            mousePosition = nextPosition;
            keysDown.Clear();
            keysDown.UnionWith(nextKeys);
            nextKeys.Clear();
            down = nextPressed && !pressed;
            up = !nextPressed && pressed;
            pressed = nextPressed;
        }

        internal static void Clear()
        {
            SetMouse(Vector3.zero, false);
            mousePosition = lastPosition = Vector3.zero;
            pressed = down = up = false;
            nextKeys.Clear();
            keysDown.Clear();
        }
    }
}
