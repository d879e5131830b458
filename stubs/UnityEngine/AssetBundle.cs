// Headless stand-in for the Unity engine (see README): AssetBundle (a bundle made from bytes holds one placeholder main asset).
using System;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        Object m_MainAsset;

        internal AssetBundle() { }

        public Object mainAsset => m_MainAsset;

        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
        {
            var req = new AssetBundleCreateRequest();
            if (binary != null && binary.Length > 0)
            {
                var bundle = new AssetBundle { name = "AssetBundle" };
                bundle.m_MainAsset = new GameObject("mainAsset", true);
                req.m_AssetBundle = bundle;
            }
            req.m_IsDone = true;
            return req;
        }

        public Object Load(string name) => Load(name, typeof(Object));

        public Object Load(string name, Type type)
        {
            // The name is ignored, so any name gives the placeholder main asset if its type fits,
            // while Unity looks the name up in the bundle.
            if (m_MainAsset != null && type.IsInstanceOfType(m_MainAsset)) return m_MainAsset;
            return null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects && m_MainAsset != null) m_MainAsset.m_Destroyed = true;
            m_MainAsset = null;
            m_Destroyed = true;
        }
    }

    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle m_AssetBundle;
        public AssetBundle assetBundle => m_AssetBundle;
    }
}
