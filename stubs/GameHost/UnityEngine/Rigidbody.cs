// Stand-in for Unity's engine (UnityEngine): Rigidbody keeping the settings read back; forces do nothing.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { set { } }
        public float mass { get; set; } = 1f;
        public float drag { set { } }
        public float angularDrag { set { } }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyInterpolation interpolation { set { } }
        public CollisionDetectionMode collisionDetectionMode { set { } }

        /// <summary>
        /// Does nothing here, so velocity never changes from forces, while Unity applies the force
        /// in its physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { }
    }
}
