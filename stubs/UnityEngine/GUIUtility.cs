// Headless stand-in for the Unity engine (see README): GUIUtility (GUI <-> screen point conversion through groups and GUI.matrix).
namespace UnityEngine
{
    public class GUIUtility
    {
        // A point of the current group (GUI space) as a screen point (top-left origin).
        public static Vector2 GUIToScreenPoint(Vector2 guiPoint)
        {
            Vector2 o = GUI.GroupOffset;
            Vector3 p = GUI.matrix.MultiplyPoint3x4(new Vector3(guiPoint.x + o.x, guiPoint.y + o.y, 0));
            return new Vector2(p.x, p.y);
        }

        // A screen point as a point of the current group (GUI space).
        public static Vector2 ScreenToGUIPoint(Vector2 screenPoint)
        {
            Vector3 p = GUI.matrix.inverse.MultiplyPoint3x4(new Vector3(screenPoint.x, screenPoint.y, 0));
            Vector2 o = GUI.GroupOffset;
            return new Vector2(p.x - o.x, p.y - o.y);
        }

        // As in Unity 4: the pivot is taken in group coordinates without the current matrix, and the
        // scale is applied on top of the current matrix.
        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
        {
            Vector2 o = GUI.GroupOffset;
            Vector3 pivot = new Vector3(pivotPoint.x + o.x, pivotPoint.y + o.y, 0);
            GUI.matrix = Matrix4x4.TRS(pivot, Quaternion.identity, new Vector3(scale.x, scale.y, 1f))
                       * Matrix4x4.TRS(new Vector3(-pivot.x, -pivot.y, 0), Quaternion.identity, Vector3.one)
                       * GUI.matrix;
        }
    }
}
