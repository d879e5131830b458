// Headless stand-in for the Unity engine (see README): Input (mouse and one touch from the host's queued events; no keyboard).
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public sealed class Input
    {
        // Set by EngineHost at the start of each frame.
        internal static Vector2 s_MousePosition;     // bottom-left origin
        internal static Vector2 s_MouseDelta;
        internal static bool s_Held, s_Down, s_Up, s_Moved;

        public static Vector3 mousePosition => new Vector3(s_MousePosition.x, s_MousePosition.y, 0f);

        /// <summary>
        /// Only button 0 is tracked, so buttons 1 and 2 always read false here, unlike Unity.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && (s_Held || s_Down);
        public static bool GetMouseButtonDown(int button) => button == 0 && s_Down;
        public static bool GetMouseButtonUp(int button) => button == 0 && s_Up;

        /// <summary>
        /// The mouse counts as one touch here, whereas Unity on a desktop reports no touches for
        /// the mouse.
        /// </summary>
        public static int touchCount => s_Held || s_Down || s_Up ? 1 : 0;

        public static Touch GetTouch(int index)
        {
            if (index != 0 || touchCount == 0) throw new System.ArgumentException("Index out of bounds.");
            return new Touch
            {
                fingerId = 0,
                position = s_MousePosition,
                deltaPosition = s_MouseDelta,
                deltaTime = Time.deltaTime,
                tapCount = 1,
                phase = s_Down ? TouchPhase.Began : s_Up ? TouchPhase.Ended : s_Moved ? TouchPhase.Moved : TouchPhase.Stationary,
            };
        }

        public static Touch[] touches => touchCount == 0 ? new Touch[0] : new[] { GetTouch(0) };

        public static bool multiTouchEnabled { get; set; }

        public static Vector3 acceleration => Vector3.zero;

        public static bool anyKey => s_Held || s_Down;
        public static bool anyKeyDown => s_Down;

        /// <summary>
        /// Keys, axes and buttons always read false or zero here, unlike Unity, which reads the
        /// keyboard and the input settings.
        /// </summary>
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKey(string name) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyDown(string name) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetKeyUp(string name) => false;
        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;
        public static bool GetButton(string buttonName) => false;
        public static bool GetButtonDown(string buttonName) => false;
        public static bool GetButtonUp(string buttonName) => false;
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
        Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Menu = 319,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
    }
}
