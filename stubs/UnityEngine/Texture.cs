// Headless stand-in for the Unity engine (see README): Texture, Texture2D (size and name only, no pixels) and ScaleMode.
namespace UnityEngine
{
    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleAndCrop = 1,
        ScaleToFit = 2,
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        // A blank placeholder (e.g. from Resources.Load) is 64 x 64.
        public Texture2D() : this(64, 64) { }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
