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
        public Color32 color = new Color32(255, 255, 255, 255);
        public float genericFloat;
        public uint genericUInt;
        public GameObject rootObject;
        public short modelChildIndex = -1;
        private GameObject _networkedObject;

        public void SetNetworkedObjectReference(GameObject networkedObject) => _networkedObject = networkedObject;
        public GameObject ResolveNetworkedObjectReference() => _networkedObject;
        public void SetHurtBoxReference(HurtBox hurtBox) { }
        public void SetHurtBoxReference(GameObject gameObject) { }
    }

    public static class EffectManager
    {
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) { }
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit) { }
        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit) { }
        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit) { }
    }

    public class EffectComponent : MonoBehaviour
    {
        public EffectData effectData;
        public bool applyScale;
        public bool parentToReferencedTransform;
        public bool positionAtReferencedTransform;
        public string soundName;
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }
        public enum VFXIntensity { Low, Medium, High }

        public VFXPriority vfxPriority;
        public VFXIntensity vfxIntensity;
        public bool DoNotPool;
        public Light[] optionalLights = new Light[0];
        public ParticleSystem[] secondaryParticleSystem = new ParticleSystem[0];
    }

    public class EffectManagerHelper : MonoBehaviour { }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        public bool resetAgeOnDisable;
        private float _age;

        private void FixedUpdate()
        {
            _age += Time.fixedDeltaTime;
            if (_age > duration) Destroy(gameObject);
        }
    }

    public class Tracer : MonoBehaviour
    {
        public Transform startTransform;
        public GameObject beamObject;
        public Transform headTransform;
        public Transform tailTransform;
        public float length;
        public float speed = 1f;
        public bool reverse;
    }
}
