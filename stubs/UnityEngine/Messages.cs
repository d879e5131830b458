// Headless stand-in for the Unity engine (see README): finds and calls script messages (Awake, Update, OnGUI...) by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo> s_NoArg = new Dictionary<(Type, string), MethodInfo>();

        // A parameterless method of any visibility declared on the type or a base (most derived first).
        public static MethodInfo Find(Type type, string name)
        {
            if (s_NoArg.TryGetValue((type, name), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(Flags))
                    if (mi.Name == name && mi.GetParameters().Length == 0 && !mi.IsGenericMethodDefinition) { found = mi; break; }
            }
            s_NoArg[(type, name)] = found;
            return found;
        }

        // A method with 0 parameters, or 1 parameter that can take `arg`.
        public static MethodInfo FindWithArg(Type type, string name, object arg)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo zero = null;
                foreach (MethodInfo mi in t.GetMethods(Flags))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = mi.GetParameters();
                    if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[0].ParameterType) != null
                                                       : ps[0].ParameterType.IsInstanceOfType(arg)))
                        return mi;
                    if (ps.Length == 0) zero = mi;
                }
                if (zero != null) return zero;
            }
            return null;
        }

        // Calls a message; an exception is logged (as Unity does) and the frame goes on.
        public static object Invoke(object target, MethodInfo mi, object[] args)
        {
            try
            {
                return mi.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        public static object Call(MonoBehaviour mb, string name)
        {
            MethodInfo mi = Find(mb.GetType(), name);
            return mi == null ? null : Invoke(mb, mi, null);
        }
    }
}
