// Headless stand-in for the Unity engine (see README): Application (levels via EngineHost scenes, paths, OpenURL printed, Quit).
using System;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        OSXDashboardPlayer = 4,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
    }

    public sealed class Application
    {
        public static void LoadLevel(string name) => EngineHost.LoadScene(name, false);
        public static void LoadLevelAdditive(string name) => EngineHost.LoadScene(name, true);

        public static string loadedLevelName => EngineHost.CurrentScene ?? "";
        public static int loadedLevel => EngineHost.SceneIndex(EngineHost.CurrentScene);
        public static bool isLoadingLevel => EngineHost.IsLoadPending;

        public static string persistentDataPath => EngineHost.PersistentDataPath;
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        /// <summary>
        /// Temporary cache files share the persistent data folder here, while Unity gives a
        /// separate cache folder.
        /// </summary>
        public static string temporaryCachePath => EngineHost.PersistentDataPath;
        public static string unityVersion => "4.6.9f1";

        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => true;
        /// <summary>
        /// This always reports an Android player, whatever machine runs it, while Unity reports the
        /// real platform.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;

        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url) => EngineHost.Output?.Invoke("OpenURL: " + url);

        public static void CaptureScreenshot(string filename) => EngineHost.Output?.Invoke("CaptureScreenshot: " + filename);

        public static void Quit() => EngineHost.QuitRequested = true;
    }
}
