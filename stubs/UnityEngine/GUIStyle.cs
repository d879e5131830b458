// Headless stand-in for the Unity engine (see README): GUIStyle, GUIStyleState, RectOffset and TextAnchor (plain data; CalcSize from text length).
using System;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8,
    }

    [Serializable]
    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
    }

    [Serializable]
    public class RectOffset
    {
        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }

    [Serializable]
    public class GUIStyle
    {
        // Font size used for measuring when fontSize is 0 (the font's own size).
        internal const int DefaultFontSize = 16;

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }

        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
            => Draw(position, null, isHover, isActive, on, hasKeyboardFocus);

        // Recorded as a "style" draw of the Repaint pass, with the background of the state shown.
        public void Draw(Rect position, string text, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            GUIStyleState state = isActive && active != null && active.background != null ? active : normal;
            Texture2D bg = state == null ? null : state.background;
            GUI.Record("style", position, string.IsNullOrEmpty(text) ? null : text, bg == null ? null : bg.name);
        }

        // A plain size: half the font size per character of the longest line, one font size per line.
        public Vector2 CalcSize(GUIContent content)
        {
            string text = content == null ? null : content.text;
            int size = fontSize > 0 ? fontSize : DefaultFontSize;
            if (string.IsNullOrEmpty(text)) return new Vector2(0, size);
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * size * 0.5f, lines.Length * size);
        }
    }
}
