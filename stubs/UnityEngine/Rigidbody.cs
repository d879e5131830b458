// Headless stand-in for the Unity engine (see README): Rigidbody (velocity integration with gravity, stopping on the ground plane y = 0) and ForceMode.
namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2,
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 velocity { get; set; } = Vector3.zero;
        public Vector3 angularVelocity { get; set; } = Vector3.zero;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;

        // A force in this body's local space.
        public void AddRelativeForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            Vector3 f = transform.TransformDirection(force);
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force: velocity = velocity + f * (Time.fixedDeltaTime / m); break;
                case ForceMode.Acceleration: velocity = velocity + f * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity = velocity + f * (1f / m); break;
                default: velocity = velocity + f; break;
            }
        }

        public void Sleep()
        {
            velocity = Vector3.zero;
            angularVelocity = Vector3.zero;
        }

        // One physics step: gravity, then the move; a body falling through y = 0 lands there.
        internal void Integrate(float dt)
        {
            if (isKinematic) return;
            if (useGravity) velocity = velocity + Physics.gravity * dt;
            Vector3 old = transform.position;
            Vector3 p = old + velocity * dt;
            if (useGravity && old.y >= 0f && p.y < 0f)
            {
                p = new Vector3(p.x, 0f, p.z);
                velocity = new Vector3(velocity.x, 0f, velocity.z);
            }
            transform.position = p;
        }
    }
}
