// Stand-in for Unity (Rigidbody, ForceMode), written for this project from its callers.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public partial class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> all = new List<Rigidbody>();

        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public bool useGravity = true;
        public bool isKinematic;
        Vector3 accel, dv;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force) accel += force / mass;
            else if (mode == ForceMode.Acceleration) accel += force;
            else if (mode == ForceMode.Impulse) dv += force / mass;
            else dv += force;
        }

        internal void Step(float dt)
        {
            if (!isKinematic)
            {
                velocity += accel * dt + dv;
                if (useGravity) velocity += Physics.gravity * dt;
                // Position moves with no collision response here, unlike Unity, whose solver stops
                // a body at contacts.
                if (velocity != Vector3.zero) transform.position += velocity * dt;
                float w = angularVelocity.magnitude;
                // Spin is never damped here, unlike Unity, where the default angular drag slows
                // it.
                if (w > 1e-6f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * transform.rotation;
            }
            accel = dv = Vector3.zero;
        }

        void OnEnable() { if (!all.Contains(this)) all.Add(this); }
        void OnDisable() => all.Remove(this);
        void OnDestroy() => all.Remove(this);
    }
}

namespace UnityEngine
{
    // Ragdoll joints: the code only finds and removes them.
    public partial class Joint : Component { }
}
