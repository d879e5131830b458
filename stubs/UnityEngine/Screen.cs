// Headless stand-in for the Unity engine (see README): Screen (size from EngineHost, 960x640 by default) and SystemInfo.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3,
    }

    public sealed class Screen
    {
        public static int width => EngineHost.ScreenWidth;
        public static int height => EngineHost.ScreenHeight;
        /// <summary>
        /// This stub gives a fixed 326, while Unity reports the display's actual DPI.
        /// </summary>
        public static float dpi => 326f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static int sleepTimeout { get; set; }
        public static bool fullScreen { get; set; } = true;
    }

    public sealed class SystemInfo
    {
        /// <summary>
        /// Each SystemInfo value here is a fixed constant, while Unity reads them from the device.
        /// </summary>
        public static string deviceUniqueIdentifier => "headless-device-0000";
        public static string deviceModel => "Headless";
        public static string deviceName => "headless";
        public static string operatingSystem => "Headless OS";
        public static int systemMemorySize => 1024;
        public static int graphicsMemorySize => 256;
        public static string graphicsDeviceName => "None";
        public static int processorCount => 1;
    }
}
