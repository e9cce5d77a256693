// Stand-in for Unity's engine (UnityEngine): colliders; no physics runs, and only the settings read back are kept.
namespace UnityEngine
{
    public class Collider : Component
    {
        /// <summary>
        /// Set-only properties here drop their values; Unity's colliders keep them and can return
        /// them.
        /// </summary>
        public bool enabled { set { } }
        public bool isTrigger { get; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { set { } }
        public Vector3 size { set { } }
    }

    public class SphereCollider : Collider
    {
        public float radius { set { } }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { set { } }
        public float radius { get; set; } = 0.5f;
        public float height { set { } }
        public int direction { set { } }
    }

    public class MeshCollider : Collider
    {
    }

    public class Collision
    {
        public Collider collider { get; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }
}
