// Headless stand-in for the Unity engine (see README): Physics queries over plain shapes, the physics step (trigger/collision enter messages), LayerMask, RaycastHit, Collision.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] s_Names = new string[32];
        static int s_NextUserLayer = 8;

        static LayerMask()
        {
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
        }

        // A name not seen before is given the next free user layer (8..31); -1 when none is left.
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < 32; i++)
                if (s_Names[i] == layerName) return i;
            // An unknown name is registered here as a new user layer, while Unity returns -1 for
            // any name not defined in the project's layer settings.
            if (s_NextUserLayer > 31) return -1;
            s_Names[s_NextUserLayer] = layerName;
            return s_NextUserLayer++;
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public float distance { get; set; }
        public Collider collider => m_Collider;
    }

    public class Collision
    {
        internal Collider m_Collider;

        internal Collision(Collider other)
        {
            m_Collider = other;
        }

        public Collider collider => m_Collider;
    }

    public class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        static readonly int[] s_IgnoreMasks = new int[32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) return;
            if (ignore)
            {
                s_IgnoreMasks[layer1] |= 1 << layer2;
                s_IgnoreMasks[layer2] |= 1 << layer1;
            }
            else
            {
                s_IgnoreMasks[layer1] &= ~(1 << layer2);
                s_IgnoreMasks[layer2] &= ~(1 << layer1);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) return false;
            return (s_IgnoreMasks[layer1] & (1 << layer2)) != 0;
        }

        // ---- queries --------------------------------------------------------------------------------

        static List<Collider> LiveColliders(int layerMask)
        {
            var list = new List<Collider>();
            foreach (GameObject go in EngineHost.AllObjects)
            {
                if (go == null || !go.activeInHierarchy) continue;
                if ((layerMask & (1 << (go.layer & 31))) == 0) continue;
                foreach (Collider c in go.GetComponents<Collider>())
                    if (c.Live) list.Add(c);
            }
            return list;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            var hits = new List<Collider>();
            foreach (Collider c in LiveColliders(layerMask))
                if (c.DistanceTo(position) <= radius) hits.Add(c);
            return hits.ToArray();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask)
        {
            foreach (Collider c in LiveColliders(layerMask))
                if (c.DistanceTo(position) <= radius) return true;
            return false;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layermask)
            => SweepAll(origin, 0f, direction, distance, layermask).ToArray();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
            => Nearest(SweepAll(origin, 0f, direction, distance, layerMask), out hitInfo);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
            => Nearest(SweepAll(origin, radius, direction, distance, layerMask), out hitInfo);

        static bool Nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = default;
            if (hits.Count == 0) return false;
            hitInfo = hits[0];
            foreach (RaycastHit h in hits)
                if (h.distance < hitInfo.distance) hitInfo = h;
            return true;
        }

        // A sphere of `radius` (0 for a ray) swept along the direction, by sphere tracing each convex shape;
        // shapes that already contain the start are not hit (as in Unity).
        static List<RaycastHit> SweepAll(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len <= 0f) return hits;
            Vector3 dir = direction * (1f / len);
            // Unlike Unity, which tests the whole ray, this sweep stops at 1e6 units and after 256
            // tracing steps, so a shape it does not reach by then is reported as no hit.
            if (float.IsInfinity(distance) || distance > 1e6f) distance = 1e6f;
            foreach (Collider c in LiveColliders(layerMask))
            {
                if (c.DistanceTo(origin) - radius <= 0f) continue;
                float t = 0f;
                for (int i = 0; i < 256 && t <= distance; i++)
                {
                    float d = c.DistanceTo(origin + dir * t) - radius;
                    if (d <= 1e-4f)
                    {
                        hits.Add(new RaycastHit { m_Collider = c, distance = t });
                        break;
                    }
                    t += d;
                }
            }
            return hits;
        }

        // ---- the physics step (called by the frame loop after FixedUpdate) ------------------------------

        // Pairs touching after the last step, by reference.
        static HashSet<(int, int, Collider, Collider)> s_Touching = new HashSet<(int, int, Collider, Collider)>(PairComparer.Instance);

        sealed class PairComparer : IEqualityComparer<(int, int, Collider, Collider)>
        {
            public static readonly PairComparer Instance = new PairComparer();
            public bool Equals((int, int, Collider, Collider) x, (int, int, Collider, Collider) y) => ReferenceEquals(x.Item3, y.Item3) && ReferenceEquals(x.Item4, y.Item4);
            public int GetHashCode((int, int, Collider, Collider) p) => p.Item1 * 31 + p.Item2;
        }

        internal static void Step(float dt)
        {
            var bodies = new List<Rigidbody>();
            var colliders = new List<Collider>();
            foreach (GameObject go in EngineHost.AllObjects)
            {
                if (go == null || !go.activeInHierarchy) continue;
                foreach (Rigidbody rb in go.GetComponents<Rigidbody>()) bodies.Add(rb);
                foreach (Collider c in go.GetComponents<Collider>())
                    if (c.Live) colliders.Add(c);
            }
            foreach (Rigidbody rb in bodies) rb.Integrate(dt);

            var bodyOf = new Dictionary<Collider, Rigidbody>(ReferenceEqualityComparer.Instance);
            foreach (Collider c in colliders) bodyOf[c] = c.attachedRigidbody;

            var touching = new HashSet<(int, int, Collider, Collider)>(PairComparer.Instance);
            var entered = new List<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider a = colliders[i];
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider b = colliders[j];
                    Rigidbody ra = bodyOf[a], rb = bodyOf[b];
                    if (ra == null && rb == null && !(a is CharacterController) && !(b is CharacterController)) continue;
                    if (ReferenceEquals(a.gameObject, b.gameObject) || (ra != null && ReferenceEquals(ra, rb))) continue;
                    if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
                    if (!Overlap(a, b)) continue;
                    var key = (RuntimeHelpers.GetHashCode(a), RuntimeHelpers.GetHashCode(b), a, b);
                    touching.Add(key);
                    if (!s_Touching.Contains(key)) entered.Add((a, b));
                }
            }
            s_Touching = touching;

            // Only enter messages are sent; Unity also sends OnTriggerStay, OnTriggerExit,
            // OnCollisionStay and OnCollisionExit, which this step never calls.
            foreach ((Collider a, Collider b) in entered)
            {
                if (a.isTrigger || b.isTrigger)
                {
                    Send(a, "OnTriggerEnter", b);
                    Send(b, "OnTriggerEnter", a);
                }
                else
                {
                    Rigidbody ra = bodyOf[a], rb = bodyOf[b];
                    bool dynamic = (ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic);
                    if (!dynamic) continue;
                    Send(a, "OnCollisionEnter", new Collision(b));
                    Send(b, "OnCollisionEnter", new Collision(a));
                }
            }
        }

        // Two convex shapes overlap when alternating projections between them meet.
        static bool Overlap(Collider a, Collider b)
        {
            Vector3 p = a.WorldCenter;
            for (int i = 0; i < 24; i++)
            {
                Vector3 q = b.ClosestPoint(p);
                Vector3 p2 = a.ClosestPoint(q);
                if ((p2 - q).sqrMagnitude <= 1e-8f) return true;
                if ((p2 - p).sqrMagnitude <= 1e-12f) break;
                p = p2;
            }
            return (a.ClosestPoint(b.ClosestPoint(p)) - b.ClosestPoint(p)).magnitude <= 1e-3f;
        }

        // Collision messages reach every script of the collider's object (and of its rigidbody's object),
        // enabled or not, as in Unity.
        static void Send(Collider target, string method, object arg)
        {
            if (target == null) return;
            GameObject go = target.gameObject;
            Deliver(go, method, arg);
            Rigidbody rb = target.attachedRigidbody;
            if (rb != null && !ReferenceEquals(rb.gameObject, go)) Deliver(rb.gameObject, method, arg);
        }

        static void Deliver(GameObject go, string method, object arg)
        {
            if (go == null) return;
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                if (mb == null) continue;
                var mi = Messages.FindWithArg(mb.GetType(), method, arg);
                if (mi == null) continue;
                Messages.Invoke(mb, mi, mi.GetParameters().Length == 0 ? null : new[] { arg });
            }
        }
    }
}
