// Headless stand-in for the Unity engine (see README): GUI, the immediate-mode GUI (draws of the Repaint pass are recorded as GUIDraw).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // One draw call of the last Repaint pass, in screen space (after groups and GUI.matrix).
    public sealed class GUIDraw
    {
        public string kind;          // "label", "texture", "button", "box", "toggle", "textfield", "slider", "style"
        public string text;
        public string texture;
        public Rect screenRect;
        public MonoBehaviour owner;
        public Color color;          // a label's text colour (its style's normal.textColor)

        public override string ToString() =>
            kind + " " + screenRect + (text != null ? " \"" + text + "\"" : "") + (texture != null ? " [" + texture + "]" : "");
    }

    public class GUI
    {
        // ---- state driven by the frame loop (EngineHost) ----------------------------------------

        internal static List<GUIDraw> lastRepaint = new List<GUIDraw>();
        internal static bool s_InEvent;

        static MonoBehaviour s_CurrentOwner;

        // The MonoBehaviour whose OnGUI is running; setting it starts a fresh OnGUI (state reset as in Unity).
        internal static MonoBehaviour currentOwner
        {
            get => s_CurrentOwner;
            set
            {
                s_CurrentOwner = value;
                ResetState();
            }
        }

        // Starts processing one GUI event (Layout, a queued mouse event or Repaint).
        internal static void BeginEvent(Event evt)
        {
            Event.current = evt;
            s_InEvent = true;
            ResetState();
            if (evt != null && evt.type == EventType.Repaint) lastRepaint = new List<GUIDraw>();
            if (evt != null && evt.type == EventType.MouseDown) s_HasFocus = false;
        }

        internal static void EndEvent()
        {
            ResetState();
            s_InEvent = false;
            Event.current = null;
            s_CurrentOwner = null;
        }

        static void ResetState()
        {
            s_Matrix = Matrix4x4.identity;
            s_Color = Color.white;
            s_Enabled = true;
            s_Skin = null;
            s_Groups.Clear();
            s_Offset = Vector2.zero;
            s_Clip = NoClip;
            s_TextFieldIndex = 0;
        }

        // ---- properties -------------------------------------------------------------------------

        static GUISkin s_Skin;
        static GUISkin s_DefaultSkin;
        static Color s_Color = Color.white;
        static bool s_Enabled = true;
        static Matrix4x4 s_Matrix = Matrix4x4.identity;

        public static GUISkin skin
        {
            get
            {
                if (s_Skin != null) return s_Skin;
                if (s_DefaultSkin == null) s_DefaultSkin = new GUISkin { name = "GameSkin" };
                return s_DefaultSkin;
            }
            set => s_Skin = value;
        }

        public static Color color { get => s_Color; set => s_Color = value; }

        public static bool enabled { get => s_Enabled; set => s_Enabled = value; }

        public static Matrix4x4 matrix { get => s_Matrix; set => s_Matrix = value; }

        // ---- groups and coordinates ------------------------------------------------------------

        static readonly Rect NoClip = new Rect(-1e9f, -1e9f, 2e9f, 2e9f);

        struct Group { public Vector2 offset; public Rect clip; }

        static readonly Stack<Group> s_Groups = new Stack<Group>();
        static Vector2 s_Offset = Vector2.zero;     // GUI-space origin of the current group
        static Rect s_Clip = NoClip;                // screen-space clip of the current group

        internal static Vector2 GroupOffset => s_Offset;

        // A GUI-space rect of the current group, as a screen rect.
        internal static Rect ToScreen(Rect r)
        {
            float x0 = r.x + s_Offset.x, y0 = r.y + s_Offset.y;
            float x1 = r.xMax + s_Offset.x, y1 = r.yMax + s_Offset.y;
            Vector3 a = s_Matrix.MultiplyPoint3x4(new Vector3(x0, y0, 0));
            Vector3 b = s_Matrix.MultiplyPoint3x4(new Vector3(x1, y0, 0));
            Vector3 c = s_Matrix.MultiplyPoint3x4(new Vector3(x0, y1, 0));
            Vector3 d = s_Matrix.MultiplyPoint3x4(new Vector3(x1, y1, 0));
            float minX = Math.Min(Math.Min(a.x, b.x), Math.Min(c.x, d.x));
            float maxX = Math.Max(Math.Max(a.x, b.x), Math.Max(c.x, d.x));
            float minY = Math.Min(Math.Min(a.y, b.y), Math.Min(c.y, d.y));
            float maxY = Math.Max(Math.Max(a.y, b.y), Math.Max(c.y, d.y));
            return Rect.MinMaxRect(minX, minY, maxX, maxY);
        }

        static Rect Intersect(Rect a, Rect b)
        {
            float x0 = Math.Max(a.x, b.x), y0 = Math.Max(a.y, b.y);
            float x1 = Math.Min(a.xMax, b.xMax), y1 = Math.Min(a.yMax, b.yMax);
            if (x1 < x0) x1 = x0;
            if (y1 < y0) y1 = y0;
            return Rect.MinMaxRect(x0, y0, x1, y1);
        }

        static bool Visible(Rect sr) =>
            s_Clip.width > 0 && s_Clip.height > 0 &&
            sr.xMax >= s_Clip.x && sr.x <= s_Clip.xMax && sr.yMax >= s_Clip.y && sr.y <= s_Clip.yMax;

        public static void BeginGroup(Rect position)
        {
            PushGroup(position, new Vector2(position.x, position.y));
        }

        public static void EndGroup()
        {
            PopGroup();
        }

        static void PushGroup(Rect position, Vector2 contentOrigin)
        {
            s_Groups.Push(new Group { offset = s_Offset, clip = s_Clip });
            Rect sr = ToScreen(position);
            s_Clip = Intersect(s_Clip, sr);
            s_Offset = new Vector2(s_Offset.x + contentOrigin.x, s_Offset.y + contentOrigin.y);
        }

        static void PopGroup()
        {
            if (s_Groups.Count == 0)
            {
                Debug.LogError("GUI Error: You are popping more GUIClips than you are pushing. Make sure they are balanced)");
                return;
            }
            Group g = s_Groups.Pop();
            s_Offset = g.offset;
            s_Clip = g.clip;
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
            => BeginScrollView(position, scrollPosition, viewRect, false, false);

        /// <summary>
        /// This stub draws no scrollbars, ignores both alwaysShow flags and does not react to the
        /// scroll wheel; it only clamps the scroll position and shifts the content. Unity draws the
        /// scrollbars and handles their input.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            float maxX = Math.Max(0f, viewRect.width - position.width);
            float maxY = Math.Max(0f, viewRect.height - position.height);
            scrollPosition = new Vector2(Math.Max(0f, Math.Min(scrollPosition.x, maxX)), Math.Max(0f, Math.Min(scrollPosition.y, maxY)));
            PushGroup(position, new Vector2(position.x - scrollPosition.x - viewRect.x, position.y - scrollPosition.y - viewRect.y));
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            PopGroup();
        }

        // ---- recording and input helpers -------------------------------------------------------

        internal static void Record(string kind, Rect position, string text, string texture, Color color = default)
        {
            Event e = Event.current;
            if (e == null || e.type != EventType.Repaint) return;
            Rect sr = ToScreen(position);
            if (!Visible(sr)) return;
            lastRepaint.Add(new GUIDraw { kind = kind, text = text, texture = texture, screenRect = sr, owner = s_CurrentOwner, color = color });
        }

        static string TexName(Texture t) => t == null ? null : t.name;

        static string StyleTex(GUIStyle style) => style == null || style.normal == null ? null : TexName(style.normal.background);

        // True when the current event is a live mouse event of `type` inside the control's screen rect.
        static bool Hit(Rect position, EventType type)
        {
            Event e = Event.current;
            if (e == null || !s_Enabled || e.type != type) return false;
            Vector2 p = e.m_ScreenMousePosition;
            return s_Clip.Contains(p) && ToScreen(position).Contains(p);
        }

        // ---- drawing ----------------------------------------------------------------------------

        public static void Label(Rect position, string text) => Label(position, text, skin.label);

        public static void Label(Rect position, Texture image) => Label(position, image, skin.label);

        public static void Label(Rect position, string text, GUIStyle style) => Record("label", position, text, StyleTex(style), style != null && style.normal != null ? style.normal.textColor : Color.black);

        /// <summary>
        /// The style argument is ignored here and only the image is recorded, unlike Unity, which
        /// draws the image with that style.
        /// </summary>
        public static void Label(Rect position, Texture image, GUIStyle style) => Record("label", position, null, TexName(image));

        public static void DrawTexture(Rect position, Texture image) => DrawTexture(position, image, ScaleMode.StretchToFill);

        /// <summary>
        /// scaleMode is ignored here and only the texture name and rect are recorded, unlike Unity,
        /// which uses the scale mode to fit the image inside the rect.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
        {
            if (image == null)
            {
                if (Event.current != null && Event.current.type == EventType.Repaint)
                    Debug.LogError("Texture is null in GUI.DrawTexture");
                return;
            }
            Record("texture", position, null, TexName(image));
        }

        public static void Box(Rect position, string text, GUIStyle style) => Record("box", position, text, StyleTex(style));

        public static void Box(Rect position, Texture image, GUIStyle style) => Record("box", position, null, TexName(image) ?? StyleTex(style));

        // ---- controls -----------------------------------------------------------------------------

        public static bool Button(Rect position, string text) => Button(position, text, skin.button);

        /// <summary>
        /// This stub returns true on any MouseUp inside the rect, even when the press began
        /// elsewhere. Unity only clicks the button when the MouseDown also landed on it.
        /// </summary>
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Record("button", position, text, StyleTex(style));
            if (Hit(position, EventType.MouseUp))
            {
                Event.current.Use();
                return true;
            }
            return false;
        }

        public static bool RepeatButton(Rect position, string text, GUIStyle style)
        {
            Record("button", position, text, StyleTex(style));
            if (Hit(position, EventType.MouseDown) || Hit(position, EventType.MouseDrag) || Hit(position, EventType.MouseUp))
            {
                Event.current.Use();
                return true;
            }
            return false;
        }

        /// <summary>
        /// As with Button, any MouseUp inside the rect flips the value here. Unity only flips it
        /// when the press also started on the toggle.
        /// </summary>
        public static bool Toggle(Rect position, bool value, Texture image, GUIStyle style)
        {
            Record("toggle", position, null, TexName(image) ?? StyleTex(style));
            if (Hit(position, EventType.MouseUp))
            {
                Event.current.Use();
                return !value;
            }
            return value;
        }

        /// <summary>
        /// The thumb style is ignored, and the value is mapped linearly over the full rect height.
        /// Unity accounts for the thumb when mapping the mouse position to a value.
        /// </summary>
        public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue, GUIStyle slider, GUIStyle thumb)
        {
            Record("slider", position, null, StyleTex(slider));
            if (Hit(position, EventType.MouseDown) || Hit(position, EventType.MouseDrag))
            {
                Rect sr = ToScreen(position);
                float t = sr.height > 0 ? (Event.current.m_ScreenMousePosition.y - sr.y) / sr.height : 0f;
                t = Math.Max(0f, Math.Min(1f, t));
                value = topValue + (bottomValue - topValue) * t;
                Event.current.Use();
            }
            return value;
        }

        // ---- text fields: focus goes to the field that contained the last MouseDown -----------------

        static bool s_HasFocus;
        static MonoBehaviour s_FocusOwner;
        static int s_FocusIndex;
        static int s_TextFieldIndex;

        public static string TextField(Rect position, string text, int maxLength) => DoTextField(position, text, maxLength, skin.textField, null);

        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) => DoTextField(position, text, maxLength, style, null);

        public static string PasswordField(Rect position, string password, char maskChar, int maxLength) => DoTextField(position, password, maxLength, skin.textField, maskChar);

        /// <summary>
        /// No key events are handled here, so typing does not edit the text. A focused field
        /// instead takes EngineHost.PendingText whole and clears it, unlike Unity, which edits the
        /// text from key events.
        /// </summary>
        static string DoTextField(Rect position, string text, int maxLength, GUIStyle style, char? mask)
        {
            if (text == null) text = "";
            int id = s_TextFieldIndex++;
            if (Hit(position, EventType.MouseDown))
            {
                s_HasFocus = true;
                s_FocusOwner = s_CurrentOwner;
                s_FocusIndex = id;
                Event.current.Use();
            }
            bool focused = s_HasFocus && ReferenceEquals(s_FocusOwner, s_CurrentOwner) && s_FocusIndex == id;
            if (focused && EngineHost.PendingText != null)
            {
                text = EngineHost.PendingText;
                EngineHost.PendingText = null;
            }
            if (maxLength > 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
            Record("textfield", position, mask.HasValue ? new string(mask.Value, text.Length) : text, StyleTex(style));
            return text;
        }
    }
}
