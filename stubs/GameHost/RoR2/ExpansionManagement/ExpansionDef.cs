// Stand-in for the game (RoR2.ExpansionManagement): a game expansion's definition, here only so that the namespace the plug-in imports exists.
using UnityEngine;

namespace RoR2.ExpansionManagement
{
    public class ExpansionDef : ScriptableObject { }
}
