// Headless stand-in for the Unity engine (see README): Instantiate's copier (a GameObject tree with its components, references into the tree remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxDepth = 7;     // Unity's serialization depth limit
        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public static Object Clone(Object original, bool setPose, Vector3 position, Quaternion rotation)
        {
            GameObject srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcGo == null)
            {
                Object copy = original.CloneShallow();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            EngineHost.BeginDeferAwake();
            try
            {
                root = CloneTree(srcGo, null, map);
                root.name = srcGo.name + "(Clone)";
                Transform rt = root.m_Transform;
                if (setPose)
                {
                    rt.m_LocalPosition = position;
                    rt.m_LocalRotation = rotation;
                }
                else
                {
                    rt.m_LocalPosition = srcGo.m_Transform.position;
                    rt.m_LocalRotation = srcGo.m_Transform.rotation;
                }

                var clones = new List<object>(map.Values);
                foreach (object c in clones)
                    if (c is Component comp) RemapFields(comp, map, 0);

                SetActiveStates(root);
            }
            finally
            {
                EngineHost.EndDeferAwake();
            }
            if (original is GameObject) return root;
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, false, false);
            go.tag = src.tag;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;

            var added = new List<Component>();
            foreach (Component comp in src.m_Components)
            {
                if (comp.m_Destroyed) continue;
                // Each component is a memberwise copy, so every field keeps its value, private and
                // non-serialized ones included, while Unity copies only serialized fields and
                // leaves the rest at their initial values.
                var cc = (Component)comp.CloneShallow();
                cc.m_GameObject = go;
                cc.m_Awoken = false;
                if (cc is MonoBehaviour mb) mb.m_Started = false;
                if (cc is Transform t)
                {
                    t.m_Children = new List<Transform>();
                    t.m_Parent = parent;
                    parent?.m_Children.Add(t);
                    go.m_Transform = t;
                }
                go.m_Components.Add(cc);
                map[comp] = cc;
                added.Add(cc);
            }
            foreach (Component cc in added)
                if (!(cc is Transform)) EngineHost.ComponentAdded(cc);

            foreach (Transform child in src.m_Transform.m_Children.ToArray())
                if (!child.m_GameObject.m_Destroyed) CloneTree(child.m_GameObject, go.m_Transform, map);
            return go;
        }

        static void SetActiveStates(GameObject go)
        {
            go.m_ActiveInHierarchy = go.ComputeActiveInHierarchy();
            foreach (Transform child in go.m_Transform.m_Children) SetActiveStates(child.m_GameObject);
        }

        static bool IsEngineCoreType(Type t)
            => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);

        static void RemapFields(object target, Dictionary<object, object> map, int depth)
        {
            for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (IsEngineCoreType(t)) continue;
                foreach (FieldInfo f in t.GetFields(FieldFlags))
                {
                    if (f.FieldType.IsPrimitive || f.FieldType.IsEnum || f.FieldType.IsPointer) continue;
                    if (f.FieldType.IsValueType) continue;
                    object v = f.GetValue(target);
                    object nv = CopyValue(v, map, depth);
                    if (!ReferenceEquals(v, nv)) f.SetValue(target, nv);
                }
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            // Delegates stay shared with the original, so a copied callback still calls whatever
            // the original's did, while Unity does not serialize delegate fields and does not copy
            // them.
            if (v == null || v is string || v is Delegate || v is Type) return v;
            if (map.TryGetValue(v, out object mapped)) return mapped;
            if (v is Object) return v;                      // outside the copied tree: shared
            if (depth >= MaxDepth) return v;
            Type type = v.GetType();

            if (v is Array arr)
            {
                var copy = (Array)arr.Clone();
                map[v] = copy;
                Type et = type.GetElementType();
                if (!et.IsValueType && arr.Rank == 1)
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                return copy;
            }

            if (type.IsGenericType)
            {
                Type def = type.GetGenericTypeDefinition();
                if (def == typeof(List<>))
                {
                    var list = (IList)Activator.CreateInstance(type);
                    map[v] = list;
                    foreach (object item in (IList)v) list.Add(CopyValue(item, map, depth + 1));
                    return list;
                }
                if (def == typeof(Dictionary<,>))
                {
                    // The dictionary is copied with its comparer and its values are remapped,
                    // while Unity does not serialize dictionaries and would not copy their
                    // contents.
                    var src = (IDictionary)v;
                    object comparer = type.GetProperty("Comparer").GetValue(v);
                    var dict = (IDictionary)Activator.CreateInstance(type, comparer);
                    map[v] = dict;
                    foreach (DictionaryEntry e in src) dict[e.Key] = CopyValue(e.Value, map, depth + 1);
                    return dict;
                }
            }

            if (type.IsClass && (type.Attributes & TypeAttributes.Serializable) != 0 && !IsSystemType(type))
            {
                object copy = s_MemberwiseClone.Invoke(v, null);
                map[v] = copy;
                RemapFields(copy, map, depth + 1);
                return copy;
            }
            return v;
        }

        static bool IsSystemType(Type t)
        {
            string asm = t.Assembly.GetName().Name;
            return asm == "System.Private.CoreLib" || asm.StartsWith("System.", StringComparison.Ordinal) || asm == "mscorlib" || asm == "netstandard";
        }
    }
}
