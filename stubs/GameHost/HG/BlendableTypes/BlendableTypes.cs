// Stand-in for the game's HG library (HG.BlendableTypes): a value with a blend weight, as camera parameters hold them.
using UnityEngine;

namespace HG.BlendableTypes
{
    public struct BlendableFloat
    {
        public float value;
        public float alpha;
    }

    public struct BlendableVector3
    {
        public Vector3 value;
        public float alpha;
    }

    public struct BlendableBool
    {
        public bool value;
        public float alpha;
    }
}
