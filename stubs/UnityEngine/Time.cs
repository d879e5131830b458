// Headless stand-in for the Unity engine (see README): Time (fixed step per frame, set by the EngineHost frame loop).
namespace UnityEngine
{
    public sealed class Time
    {
        internal static float s_Time;
        internal static float s_Realtime;
        internal static float s_DeltaTime;
        internal static float s_TimeScale = 1f;
        internal static float s_LevelLoadTime;
        internal static float s_FixedTime;
        internal static bool s_InFixed;

        public static float time => s_InFixed ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_DeltaTime;
        /// <summary>
        /// This is a stored field, not a live clock as in Unity, so it stays the same within a
        /// frame unless something assigns it.
        /// </summary>
        public static float realtimeSinceStartup => s_Realtime;
        public static float timeSinceLevelLoad => s_Time - s_LevelLoadTime;
        public static float fixedTime => s_FixedTime;
        public static int frameCount => EngineHost.FrameCount;

        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = value < 0f ? 0f : value;
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;
    }
}
