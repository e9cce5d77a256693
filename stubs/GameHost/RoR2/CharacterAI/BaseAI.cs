// Stand-in for the game (RoR2.CharacterAI): the monster AI driving a master; it thinks nothing here.
using UnityEngine;

namespace RoR2.CharacterAI
{
    public class BaseAI : MonoBehaviour { }
}
