// Headless stand-in for the Unity engine (see README): Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer, TrailRenderer); nothing is rendered.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
    }
}
