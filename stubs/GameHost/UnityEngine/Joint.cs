// Stand-in for Unity's engine (UnityEngine): joints; no physics runs, and their settings are not kept.
namespace UnityEngine
{
    public struct SoftJointLimit
    {
        public float limit { set { } }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { set { } }
    }

    public class CharacterJoint : Joint
    {
        public bool enableProjection { set { } }
        public SoftJointLimit lowTwistLimit { set { } }
        public SoftJointLimit highTwistLimit { set { } }
        public SoftJointLimit swing1Limit { set { } }
        public SoftJointLimit swing2Limit { set { } }
    }
}
