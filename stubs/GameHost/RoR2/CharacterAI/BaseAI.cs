// Stand-in for the game (RoR2.CharacterAI): the monster AI, here only so that the namespace the plug-in imports exists.
using UnityEngine;

namespace RoR2.CharacterAI
{
    public class BaseAI : MonoBehaviour { }
}
