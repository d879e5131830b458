// Headless stand-in for the Unity engine (see README): GUIElement, GUIText and GUITexture (screen rects from the viewport position; nothing is drawn).
using System;

namespace UnityEngine
{
    public class GUIElement : Behaviour
    {
        // The element's transform position is a viewport position (0..1, bottom-left origin).
        public Rect GetScreenRect(Camera camera = null)
        {
            Vector2 size = ContentSize();
            Vector3 p = transform.position;
            float x = p.x * Screen.width;
            float y = (1f - p.y) * Screen.height - size.y;
            return new Rect(x, y, size.x, size.y);
        }

        internal virtual Vector2 ContentSize() => Vector2.zero;
    }

    public sealed class GUIText : GUIElement
    {
        public string text { get; set; } = "";

        // Measured like GUIStyle.CalcSize with the default font size.
        internal override Vector2 ContentSize()
        {
            var style = new GUIStyle();
            var content = new GUIContent();
            content.text = text;
            return style.CalcSize(content);
        }
    }

    public sealed class GUITexture : GUIElement
    {
        public Texture texture { get; set; }

        internal override Vector2 ContentSize() => texture == null ? Vector2.zero : new Vector2(texture.width, texture.height);
    }
}
