// Headless stand-in for the Unity engine (see README): GameObject (components, activation, tags, lookup by name).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_ActiveInHierarchy;      // cached, kept current by UpdateActiveState
        internal bool m_DontDestroyOnLoad;
        internal bool m_IsAsset;                // a loaded asset (prefab): not in the scene, gets no messages
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asset, bool addTransform = true)
        {
            RawName = name;
            m_IsAsset = asset;
            if (addTransform)
            {
                m_Transform = new Transform();
                m_Transform.m_GameObject = this;
                m_Components.Add(m_Transform);
            }
            if (!asset) EngineHost.RegisterObject(this);
            m_ActiveInHierarchy = !asset;
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;

        /// <summary>
        /// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and reports an
        /// error for others.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get => m_Tag;
            // Any non-empty string is stored here, unlike Unity, which throws for a tag that is
            // not defined in the tag manager.
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        /// <summary>
        /// A plain string comparison here, unlike Unity, which reports an undefined tag as an
        /// error.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;

        // ---- activation -----------------------------------------------------------------------

        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveInHierarchy && !m_Destroyed;

        // Unity 4 legacy: reads activeInHierarchy, writes SetActive.
        public bool active
        {
            get => activeInHierarchy;
            set => SetActive(value);
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            EngineHost.UpdateActiveState(this);
        }

        public void SetActiveRecursively(bool state)
        {
            SetActiveRecursivelyNoUpdate(this, state);
            EngineHost.UpdateActiveState(this);
        }

        static void SetActiveRecursivelyNoUpdate(GameObject go, bool state)
        {
            go.m_ActiveSelf = state;
            foreach (Transform c in go.m_Transform.m_Children) SetActiveRecursivelyNoUpdate(c.gameObject, state);
        }

        internal bool ComputeActiveInHierarchy()
        {
            if (m_IsAsset || m_Destroyed) return false;
            if (!m_ActiveSelf) return false;
            Transform p = m_Transform.m_Parent;
            return p == null || p.m_GameObject.m_ActiveInHierarchy;
        }

        // ---- components -----------------------------------------------------------------------

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            if (componentType == typeof(Transform)) return m_Transform;
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            }
            var comp = (Component)Activator.CreateInstance(componentType, true);
            comp.m_GameObject = this;
            m_Components.Add(comp);
            EngineHost.ComponentAdded(comp);
            return comp;
        }

        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c.GetType().Name == type) return c;
            return null;
        }

        public T[] GetComponents<T>() where T : Component
        {
            var list = new List<T>();
            foreach (Component c in m_Components)
                if (c is T t && !c.m_Destroyed) list.Add(t);
            return list.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) list.Add(c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() where T : Component => (T)GetComponentInChildren(typeof(T));

        public Component GetComponentInChildren(Type type)
        {
            if (activeInHierarchy || m_IsAsset)
            {
                Component c = GetComponent(type);
                if (c != null) return c;
            }
            foreach (Transform child in m_Transform.m_Children)
            {
                Component c = child.m_GameObject.GetComponentInChildren(type);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() where T : Component => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            var list = new List<T>();
            foreach (Component c in CollectInChildren(typeof(T), includeInactive)) list.Add((T)c);
            return list.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
            => CollectInChildren(type, includeInactive).ToArray();

        List<Component> CollectInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            Collect(this, type, includeInactive, list);
            return list;
        }

        static void Collect(GameObject go, Type type, bool includeInactive, List<Component> list)
        {
            if (!includeInactive && !go.m_IsAsset && !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) list.Add(c);
            foreach (Transform child in go.m_Transform.m_Children) Collect(child.m_GameObject, type, includeInactive, list);
        }

        // ---- Unity 4 component shortcuts ------------------------------------------------------

        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public Animation animation => GetComponent<Animation>();
        public Renderer renderer => GetComponent<Renderer>();
        public AudioSource audio => GetComponent<AudioSource>();
        public Collider collider => GetComponent<Collider>();
        public GUITexture guiTexture => GetComponent<GUITexture>();
        public ParticleEmitter particleEmitter => GetComponent<ParticleEmitter>();

        // ---- lookup ---------------------------------------------------------------------------

        // Finds an active object by name; "a/b/c" is a path from a root object (a leading '/' is allowed).
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in EngineHost.LiveObjects())
                {
                    if (go.m_Transform.m_Parent != null || go.name != rootName || !go.activeInHierarchy) continue;
                    if (slash < 0) return go;
                    Transform t = go.m_Transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in EngineHost.LiveObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        /// <summary>
        /// An undefined tag just finds nothing here, in this method and in FindGameObjectsWithTag,
        /// unlike Unity, which throws for a tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in EngineHost.LiveObjects())
                if (go.m_Tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (GameObject go in EngineHost.LiveObjects())
                if (go.m_Tag == tag && go.activeInHierarchy) list.Add(go);
            return list.ToArray();
        }

        // ---- messages -------------------------------------------------------------------------

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            // Deliver is asked for enabled behaviours only, so a disabled MonoBehaviour never
            // receives the message here, unlike Unity, which calls its method anyway.
            bool received = Deliver(methodName, value, true);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // Calls `method` (any visibility, 0 or 1 parameter) on every enabled MonoBehaviour of this object.
        internal void SendMessageToAll(string method, object arg) => Deliver(method, arg, true);

        bool Deliver(string method, object arg, bool onlyEnabled)
        {
            bool received = false;
            foreach (Component c in m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                if (onlyEnabled && !mb.enabled) continue;
                MethodInfo mi = Messages.FindWithArg(mb.GetType(), method, arg);
                if (mi == null) continue;
                received = true;
                object[] args = mi.GetParameters().Length == 0 ? null : new[] { arg };
                Messages.Invoke(mb, mi, args);
            }
            return received;
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }
}
