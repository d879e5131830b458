// Headless stand-in for the Unity engine (see README): Resources.Load (text files from EngineHost.ResourcesPath, placeholders for art).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public sealed class Resources
    {
        static readonly string[] s_TextExtensions = { ".txt", ".bytes", ".json", ".xml", ".csv" };
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            Type type = systemTypeInstance ?? typeof(Object);
            if (s_Cache.TryGetValue((path, type), out Object cached) && cached != null) return cached;
            Object result = LoadUncached(path, type);
            if (result != null) s_Cache[(path, type)] = result;
            return result;
        }

        static Object LoadUncached(string path, Type type)
        {
            string file = FindTextFile(path);
            if (type == typeof(TextAsset) || (type == typeof(Object) && file != null))
            {
                if (file == null) return null;
                return new TextAsset(path, File.ReadAllBytes(file));
            }
            // For Object or GameObject with no matching text file, this stub makes a new
            // placeholder GameObject for any path; Unity returns null when no asset lies at the
            // path.
            if (type == typeof(Object) || type == typeof(GameObject)) return PlaceholderPrefab(path);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                var go = new GameObject(path, true);
                return go.AddComponent(type);
            }
            if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract) return null;
            return CreatePlaceholder(type, path);
        }

        static string FindTextFile(string path)
        {
            string root = EngineHost.ResourcesPath;
            if (string.IsNullOrEmpty(root)) return null;
            foreach (string ext in s_TextExtensions)
            {
                string f = Path.Combine(root, path + ext);
                if (File.Exists(f)) return f;
            }
            return null;
        }

        // A prefab that is not shipped (a model): a blank object with what a model prefab holds, an
        // Animation (placeholder clips) and a SkinnedMeshRenderer (no mesh), as DynLoaded* refs take them.
        static GameObject PlaceholderPrefab(string path)
        {
            var go = new GameObject(path, true);
            go.AddComponent<Animation>();
            go.AddComponent<SkinnedMeshRenderer>();
            return go;
        }

        // A blank object of the asked type, named after the path.
        internal static Object CreatePlaceholder(Type type, string name)
        {
            Object o;
            try
            {
                o = (Object)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                o = (Object)RuntimeHelpers.GetUninitializedObject(type);
            }
            o.name = name;
            return o;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // This stub unloads nothing and only drops cache entries whose object already compares
            // equal to null. The operation it returns is already done, whereas Unity unloads
            // unreferenced assets over time.
            var toRemove = new List<(string, Type)>();
            foreach (var kv in s_Cache) if (kv.Value == null) toRemove.Add(kv.Key);
            foreach (var k in toRemove) s_Cache.Remove(k);
            return new AsyncOperation { m_IsDone = true };
        }

        internal static void ClearCache() => s_Cache.Clear();
    }
}
