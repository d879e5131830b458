// Headless stand-in for the Unity engine (see README): GUISkin (holds the styles the code sets) and GUIContent.
using System;

namespace UnityEngine
{
    public sealed class GUISkin : ScriptableObject
    {
        public Font font { get; set; }
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle textField { get; set; } = new GUIStyle();
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];
    }

    [Serializable]
    public class GUIContent
    {
        public GUIContent() { }

        public string text { get; set; } = "";
    }
}
