// Stand-in for the game (RoR2.Audio): sound loops and point sounds; they play nothing here.
using UnityEngine;

namespace RoR2.Audio
{
    public class LoopSoundDef : ScriptableObject { }

    public static class LoopSoundManager
    {
        public struct SoundLoopPtr
        {
            /// <summary>
            /// Always false here; the game's pointers to started loops are valid.
            /// </summary>
            public bool isValid => false;
        }

        public static SoundLoopPtr PlaySoundLoopLocal(GameObject gameObject, LoopSoundDef loopSoundDef) => default;
        public static void StopSoundLoopLocal(SoundLoopPtr ptr) { }
    }

    public static class PointSoundManager
    {
        public static uint EmitSoundLocal(string soundString, Vector3 position) => 0;
        public static void EmitSoundServer(NetworkSoundEventIndex networkSoundEventIndex, Vector3 position) { }
    }
}
