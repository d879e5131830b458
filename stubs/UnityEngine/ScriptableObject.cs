// Headless stand-in for the Unity engine (see README): ScriptableObject (a plain engine object not attached to a GameObject).
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
