// Stand-in for Unity's engine (UnityEngine): Animator; nothing animates, and the parameters set on it are not kept.
namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; }
        public AnimatorControllerParameterType type { get; }
        public int nameHash => Animator.StringToHash(name);
    }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
        /// <summary>
        /// Always empty and layerCount is zero, so loops over parameters or layers do nothing; a
        /// real Animator with a controller lists them.
        /// </summary>
        public AnimatorControllerParameter[] parameters { get; } = new AnimatorControllerParameter[0];

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }
        public void SetFloat(string name, float value) { }
        public void SetBool(string name, bool value) { }
        public void SetInteger(string name, int value) { }
        public void SetTrigger(string name) { }
        public void ResetTrigger(string name) { }
        public void ResetTrigger(int id) { }
        public int layerCount => 0;
        public bool HasState(int layerIndex, int stateID) => false;
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
        public int GetLayerIndex(string layerName) => -1;
        public float GetLayerWeight(int layerIndex) => 0f;
        public void SetLayerWeight(int layerIndex, float weight) { }
    }
}
