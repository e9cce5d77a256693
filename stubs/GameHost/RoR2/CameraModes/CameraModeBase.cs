// Stand-in for the game (RoR2.CameraModes): the camera modes; the player mode's look input passes through unchanged here.
using UnityEngine;

namespace RoR2.CameraModes
{
    public abstract class CameraModeBase
    {
        public struct TargetInfo
        {
            public CharacterBody body;
        }

        public struct CameraModeContext
        {
            public TargetInfo targetInfo;
        }

        public struct CollectLookInputResult
        {
            public Vector2 lookInput;
        }
    }

    public class CameraModePlayerBasic : CameraModeBase
    {
    }
}
