// Stand-in for the game (RoR2.ExpansionManagement): a game expansion's definition.
using UnityEngine;

namespace RoR2.ExpansionManagement
{
    public class ExpansionDef : ScriptableObject { }
}
