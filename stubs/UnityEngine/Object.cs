// Headless stand-in for the Unity engine (see README): Object, the base of every engine object (null-equality for destroyed objects, Destroy, Instantiate).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSave = 4,
        NotEditable = 8,
        HideAndDontSave = 13,
    }

    public class Object
    {
        static int s_NextId;
        int m_InstanceId;
        string m_Name;
        internal bool m_Destroyed;          // true once removed at the end of a frame: == null from then on
        internal bool m_DestroyQueued;

        public Object() { }

        public string name
        {
            get
            {
                if (this is Component c && !ReferenceEquals(c.m_GameObject, null)) return c.m_GameObject.name;
                return m_Name ?? "";
            }
            set
            {
                if (this is Component c && !ReferenceEquals(c.m_GameObject, null)) c.m_GameObject.name = value;
                else m_Name = value;
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            // IDs here are handed out on first request as positive numbers counting up from 1, so
            // a copy made by CloneShallow gets its own ID only when asked; Unity gives each object
            // its ID when the object is made, and objects created at runtime get negative IDs.
            if (m_InstanceId == 0) m_InstanceId = ++s_NextId;
            return m_InstanceId;
        }

        public override int GetHashCode() => GetInstanceID();
        public override bool Equals(object other) => other is Object o ? this == o : (other == null && IsNullish(this));
        public override string ToString() => IsNullish(this) ? "null" : name + " (" + GetType().FullName + ")";

        static bool IsNullish(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNullish(x), yn = IsNullish(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNullish(exists);

        // ---- Destroy --------------------------------------------------------------------------

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNullish(obj)) return;
            if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            if (t > 0f) EngineHost.QueueDelayedDestroy(obj, t);
            else EngineHost.QueueDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNullish(target)) return;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        // ---- Find -----------------------------------------------------------------------------

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EngineHost.FindLive(type)) return o;
            return null;
        }

        public static Object[] FindObjectsOfType(Type type) => new List<Object>(EngineHost.FindLive(type)).ToArray();

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (Object o in EngineHost.FindLive(typeof(T))) list.Add((T)o);
            return list.ToArray();
        }

        // ---- Instantiate ----------------------------------------------------------------------

        public static Object Instantiate(Object original)
        {
            if (IsNullish(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            return Cloner.Clone(original, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            if (IsNullish(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            return Cloner.Clone(original, true, position, rotation);
        }

        // A shallow copy with a fresh identity (used by the cloner).
        internal Object CloneShallow()
        {
            var o = (Object)MemberwiseClone();
            o.m_InstanceId = 0;
            o.m_Destroyed = false;
            o.m_DestroyQueued = false;
            return o;
        }

        internal string RawName { get => m_Name; set => m_Name = value; }
    }
}
