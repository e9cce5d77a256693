// Stand-in for the game (RoR2): CharacterDirection and RigidbodyMotor, the facing and rigidbody movers of a body; they only keep their values.
using UnityEngine;

namespace RoR2
{
    public class CharacterDirection : MonoBehaviour
    {
    }

    public class RigidbodyMotor : MonoBehaviour
    {
        public Vector3 moveVector;
    }
}
