// Headless stand-in for the Unity engine (see README): Font and Material (named placeholders).
namespace UnityEngine
{
    public sealed class Font : Object
    {
    }

    public class Material : Object
    {
    }
}
