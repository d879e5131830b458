// Headless stand-in for the Unity engine (see README): Debug (messages printed as "Debug: ..." through EngineHost.Output).
using System;

namespace UnityEngine
{
    public sealed class Debug
    {
        static void Print(string text) => (EngineHost.Output ?? Console.WriteLine)("Debug: " + text);

        public static void Log(object message) => Print(Str(message));
        public static void Log(object message, Object context) => Print(Str(message));
        public static void LogWarning(object message) => Print("warning: " + Str(message));
        public static void LogWarning(object message, Object context) => Print("warning: " + Str(message));
        public static void LogError(object message) => Print("error: " + Str(message));
        public static void LogError(object message, Object context) => Print("error: " + Str(message));
        public static void LogException(Exception exception) => Print("exception: " + exception);
        public static void LogException(Exception exception, Object context) => Print("exception: " + exception);

        public static void DrawLine(Vector3 start, Vector3 end) => Print("DrawLine " + start + " " + end);
        public static void DrawLine(Vector3 start, Vector3 end, Color color) => Print("DrawLine " + start + " " + end + " " + color);
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) => Print("DrawLine " + start + " " + end + " " + color);

        /// <summary>
        /// Break does nothing in this stub; in Unity it pauses the editor.
        /// </summary>
        public static void Break() { }

        /// <summary>
        /// Always true in this stub; Unity gives true only in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => true;

        static string Str(object o) => o == null ? "Null" : o.ToString();
    }
}
