// Stand-in for the game (RoR2): effects and their data; spawning an effect shows nothing here.
using UnityEngine;

namespace RoR2
{
    public class EffectData
    {
        public Vector3 origin;
        public Vector3 start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public GameObject rootObject;
        private GameObject _networkedObject;

        public void SetNetworkedObjectReference(GameObject networkedObject) => _networkedObject = networkedObject;
    }

    public static class EffectManager
    {
        /// <summary>
        /// Both calls do nothing in this stub, while in the game they instantiate the effect prefab
        /// and, with transmit, send it to clients.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) { }
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit) { }
    }

    public class EffectComponent : MonoBehaviour
    {
        public EffectData effectData;
        public bool applyScale;
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }

        public VFXPriority vfxPriority;
        public bool DoNotPool;
    }

    public class EffectManagerHelper : MonoBehaviour { }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        private float _age;

        private void FixedUpdate()
        {
            _age += Time.fixedDeltaTime;
            if (_age > duration) Destroy(gameObject);
        }
    }

    public class Tracer : MonoBehaviour
    {
    }
}
