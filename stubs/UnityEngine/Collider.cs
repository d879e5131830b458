// Headless stand-in for the Unity engine (see README): colliders as plain shapes at their transform (Collider, BoxCollider, SphereCollider, CapsuleCollider, CharacterController).
using System;

namespace UnityEngine
{
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        CollidedSides = 1,
        Above = 2,
        CollidedAbove = 2,
        Below = 4,
        CollidedBelow = 4,
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // The rigidbody on this object or the nearest parent with one.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        // The point of the shape's world bounding box nearest to `position`.
        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            GetWorldBounds(out Vector3 min, out Vector3 max);
            return new Vector3(Clamp(position.x, min.x, max.x), Clamp(position.y, min.y, max.y), Clamp(position.z, min.z, max.z));
        }

        // ---- shape (world space) -------------------------------------------------------------------

        // A plain Collider is a point at its transform.
        internal virtual Vector3 WorldCenter => transform.position;

        // The point of the shape nearest to p (p itself when inside).
        internal virtual Vector3 ClosestPoint(Vector3 p) => WorldCenter;

        internal virtual void GetWorldBounds(out Vector3 min, out Vector3 max)
        {
            min = max = WorldCenter;
        }

        internal float DistanceTo(Vector3 p) => (p - ClosestPoint(p)).magnitude;

        internal bool Live => this != null && enabled && gameObject != null && gameObject.activeInHierarchy;

        internal static float Clamp(float v, float lo, float hi) => v < lo ? lo : (v > hi ? hi : v);

        internal static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));

        internal float MaxScale
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Math.Max(Math.Abs(s.x), MaxAbs(s.y, s.z));
            }
        }

        // Shapes around a segment a-b with radius r (spheres, capsules, character controllers).
        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 <= 1e-12f) return a;
            float t = Clamp(Vector3.Dot(p - a, ab) / len2, 0f, 1f);
            return a + ab * t;
        }

        internal static Vector3 ClosestOnCapsule(Vector3 a, Vector3 b, float r, Vector3 p)
        {
            Vector3 c = ClosestOnSegment(a, b, p);
            Vector3 d = p - c;
            float m = d.magnitude;
            if (m <= r) return p;
            return c + d * (r / m);
        }

        internal static void CapsuleBounds(Vector3 a, Vector3 b, float r, out Vector3 min, out Vector3 max)
        {
            min = new Vector3(Math.Min(a.x, b.x) - r, Math.Min(a.y, b.y) - r, Math.Min(a.z, b.z) - r);
            max = new Vector3(Math.Max(a.x, b.x) + r, Math.Max(a.y, b.y) + r, Math.Max(a.z, b.z) + r);
        }

        // A capsule of the given local center/height/radius along local axis 0 (X), 1 (Y) or 2 (Z).
        internal void CapsuleSegment(Vector3 center, float height, float radius, int direction, out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            Vector3 axis;
            float axisScale, radiusScale;
            if (direction == 0) { axis = new Vector3(1, 0, 0); axisScale = Math.Abs(s.x); radiusScale = MaxAbs(s.y, s.z); }
            else if (direction == 2) { axis = new Vector3(0, 0, 1); axisScale = Math.Abs(s.z); radiusScale = MaxAbs(s.x, s.y); }
            else { axis = new Vector3(0, 1, 0); axisScale = Math.Abs(s.y); radiusScale = MaxAbs(s.x, s.z); }
            r = radius * radiusScale;
            float half = Math.Max(0f, height * axisScale * 0.5f - r);
            Vector3 c = transform.TransformPoint(center);
            Vector3 dir = transform.rotation * axis;
            a = c - dir * half;
            b = c + dir * half;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override Vector3 WorldCenter => transform.TransformPoint(center);

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 lp = transform.InverseTransformPoint(p);
            Vector3 h = size * 0.5f;
            Vector3 c = center;
            var q = new Vector3(Clamp(lp.x, c.x - Math.Abs(h.x), c.x + Math.Abs(h.x)),
                                Clamp(lp.y, c.y - Math.Abs(h.y), c.y + Math.Abs(h.y)),
                                Clamp(lp.z, c.z - Math.Abs(h.z), c.z + Math.Abs(h.z)));
            return transform.TransformPoint(q);
        }

        internal override void GetWorldBounds(out Vector3 min, out Vector3 max)
        {
            Vector3 h = size * 0.5f;
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = transform.TransformPoint(new Vector3(center.x + ((i & 1) != 0 ? h.x : -h.x),
                                                                      center.y + ((i & 2) != 0 ? h.y : -h.y),
                                                                      center.z + ((i & 4) != 0 ? h.z : -h.z)));
                min = new Vector3(Math.Min(min.x, corner.x), Math.Min(min.y, corner.y), Math.Min(min.z, corner.z));
                max = new Vector3(Math.Max(max.x, corner.x), Math.Max(max.y, corner.y), Math.Max(max.z, corner.z));
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        internal override Vector3 WorldCenter => transform.TransformPoint(center);

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = WorldCenter;
            return ClosestOnCapsule(c, c, radius * MaxScale, p);
        }

        internal override void GetWorldBounds(out Vector3 min, out Vector3 max)
        {
            Vector3 c = WorldCenter;
            CapsuleBounds(c, c, radius * MaxScale, out min, out max);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override Vector3 WorldCenter => transform.TransformPoint(center);

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            CapsuleSegment(center, height, radius, direction, out Vector3 a, out Vector3 b, out float r);
            return ClosestOnCapsule(a, b, r, p);
        }

        internal override void GetWorldBounds(out Vector3 min, out Vector3 max)
        {
            CapsuleSegment(center, height, radius, direction, out Vector3 a, out Vector3 b, out float r);
            CapsuleBounds(a, b, r, out min, out max);
        }
    }

    // An upright capsule moved by Move/SimpleMove; the ground is the plane y = 0.
    public sealed class CharacterController : Collider
    {
        float m_FallSpeed;

        public bool isGrounded { get; private set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 center { get; set; } = Vector3.zero;

        // Moves the transform by `motion`; at y <= 0 it stands on the ground (y = 0, grounded).
        public CollisionFlags Move(Vector3 motion)
        {
            // Unlike Unity's CharacterController, which collides with and slides along other
            // colliders, Move here ignores every collider and only stops at the ground plane y =
            // 0, so the flags it returns are only None or Below, never Sides or Above.
            Vector3 p = transform.position + motion;
            CollisionFlags flags = CollisionFlags.None;
            if (p.y <= 0f)
            {
                p = new Vector3(p.x, 0f, p.z);
                isGrounded = true;
                flags = CollisionFlags.Below;
            }
            else
            {
                isGrounded = false;
            }
            transform.position = p;
            return flags;
        }

        // Moves at `speed` (y ignored) for this frame's deltaTime, falling under gravity when not grounded.
        public bool SimpleMove(Vector3 speed)
        {
            float dt = Time.deltaTime;
            if (isGrounded) m_FallSpeed = 0f;
            else m_FallSpeed += Physics.gravity.y * dt;
            Move(new Vector3(speed.x * dt, m_FallSpeed * dt, speed.z * dt));
            return isGrounded;
        }

        internal override Vector3 WorldCenter => transform.TransformPoint(center);

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            CapsuleSegment(center, height, radius, 1, out Vector3 a, out Vector3 b, out float r);
            return ClosestOnCapsule(a, b, r, p);
        }

        internal override void GetWorldBounds(out Vector3 min, out Vector3 max)
        {
            CapsuleSegment(center, height, radius, 1, out Vector3 a, out Vector3 b, out float r);
            CapsuleBounds(a, b, r, out min, out max);
        }
    }
}
