// Stand-in for the game's HG library (HG.BlendableTypes): a value with a blend weight, as camera parameters hold them.
using UnityEngine;

namespace HG.BlendableTypes
{
    public struct BlendableFloat
    {
        public float value;
        public float alpha;

        public static implicit operator BlendableFloat(float value) => new BlendableFloat { value = value, alpha = 1f };
    }

    public struct BlendableVector3
    {
        public Vector3 value;
        public float alpha;

        public static implicit operator BlendableVector3(Vector3 value) => new BlendableVector3 { value = value, alpha = 1f };
    }

    public struct BlendableBool
    {
        public bool value;
        public float alpha;

        public static implicit operator BlendableBool(bool value) => new BlendableBool { value = value, alpha = 1f };
    }
}
