// Headless stand-in for the Unity engine (see README): Camera (Camera.main is the "MainCamera"-tagged one; Render draws nothing) and Projector.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        Rect m_PixelRect;
        bool m_PixelRectSet;

        public static Camera main
        {
            get
            {
                GameObject go = GameObject.FindWithTag("MainCamera");
                return go == null ? null : go.GetComponent<Camera>();
            }
        }

        public Rect pixelRect
        {
            get => m_PixelRectSet ? m_PixelRect : new Rect(0, 0, Screen.width, Screen.height);
            set { m_PixelRect = value; m_PixelRectSet = true; }
        }

        public void Render()
        {
        }
    }

    public sealed class Projector : Behaviour
    {
        public float orthographicSize { get; set; } = 2f;
    }
}
