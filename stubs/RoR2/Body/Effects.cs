// Stand-in for Risk of Rain 2 (EffectManager, EffectData, EffectComponent, VFXAttributes, DestroyOnTimer, ShakeEmitter), written for this project from its callers.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum EffectIndex { Invalid = -1 }

    public partial class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f, genericFloat;
        public uint genericUInt;
        public bool genericBool;
        public Color32 color = new Color32(255, 255, 255, 255);
        public GameObject rootObject;
        public short modelChildIndex = -1;
        public NetworkSoundEventIndex networkSoundEventIndex = NetworkSoundEventIndex.Invalid;

        public void SetHurtBoxReference(HurtBox hurtBox) => rootObject = hurtBox ? hurtBox.gameObject : null;
        public void SetHurtBoxReference(GameObject go) => rootObject = go;
        public void SetNetworkedObjectReference(GameObject go) => rootObject = go;
        public GameObject ResolveNetworkedObjectReference() => rootObject;
        public EffectData Clone() => (EffectData)MemberwiseClone();
    }

    public partial class EffectComponent : MonoBehaviour
    {
        public EffectIndex effectIndex = EffectIndex.Invalid;
        public bool applyScale, parentToReferencedTransform, positionAtReferencedTransform, disregardZScale;
        public string soundName;
        [System.NonSerialized] public EffectData effectData;

        /// <summary>
        /// soundName is not played here, while the game's EffectComponent plays it when the effect
        /// starts.
        /// </summary>
        void Start()
        {
            if (effectData == null) return;
            var root = effectData.rootObject ? effectData.rootObject.transform : null;
            if (root && positionAtReferencedTransform) transform.SetPositionAndRotation(root.position, root.rotation);
            if (root && parentToReferencedTransform) transform.SetParent(root, true);
            if (applyScale) transform.localScale = new Vector3(effectData.scale, effectData.scale, disregardZScale ? 1f : effectData.scale);
        }
    }

    public partial class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, High, Always }
        public enum VFXIntensity { Low, Medium, High }
        public VFXPriority vfxPriority;
        public VFXIntensity vfxIntensity;
        public Light[] optionalLights = new Light[0];
        public ParticleSystem[] secondaryParticleSystem = new ParticleSystem[0];
    }

    public partial class EffectDef
    {
        public GameObject prefab;
        public EffectIndex index = EffectIndex.Invalid;
        public string prefabName => prefab ? prefab.name : null;
        public EffectComponent prefabEffectComponent => prefab ? prefab.GetComponent<EffectComponent>() : null;
        public VFXAttributes prefabVfxAttributes => prefab ? prefab.GetComponent<VFXAttributes>() : null;
        public EffectDef() { }
        public EffectDef(GameObject prefab) { this.prefab = prefab; }
    }

    public static partial class EffectManager
    {
        public static readonly List<string> StandInSpawned = new List<string>();

        /// <summary>
        /// This stub instantiates the prefab directly and records its name in StandInSpawned,
        /// ignoring transmit and skipping any effect catalog lookup; the game looks the prefab up
        /// in its catalog and sends the effect to clients when transmit is set on the server.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab || effectData == null) return;
            StandInSpawned.Add(effectPrefab.name);
            var go = Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            var ec = go.GetComponent<EffectComponent>();
            if (ec) ec.effectData = effectData.Clone();
            else go.transform.localScale = Vector3.one * effectData.scale;
        }

        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit)
            => SpawnEffect(effectPrefab, new EffectData { origin = position, rotation = rotation }, transmit);

        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit)
            => SpawnEffect(effectPrefab, new EffectData { origin = hitPos, rotation = normal == Vector3.zero ? Quaternion.identity : Util.QuaternionSafeLookRotation(normal) }, transmit);

        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (!obj) return;
            var ml = obj.GetComponent<ModelLocator>();
            var cl = ml && ml.modelTransform ? ml.modelTransform.GetComponent<ChildLocator>() : null;
            var t = cl ? cl.FindChild(muzzleName) : null;
            var data = new EffectData { origin = t ? t.position : obj.transform.position };
            if (t) data.rootObject = t.gameObject;
            SpawnEffect(effectPrefab, data, transmit);
        }
    }

    public partial class DestroyOnTimer : MonoBehaviour
    {
        public float duration = 1f;
        public bool resetAgeOnDisable;
        float age;
        void FixedUpdate() { age += Time.fixedDeltaTime; if (age >= duration) Destroy(gameObject); }
        void OnDisable() { if (resetAgeOnDisable) age = 0f; }
    }

    [System.Serializable]
    public partial struct Wave
    {
        public float amplitude, frequency, cycleOffset;
        public float Evaluate(float t) => Mathf.Sin(2f * Mathf.PI * (frequency * t + cycleOffset)) * amplitude;
    }

    public partial class ShakeEmitter : MonoBehaviour
    {
        public static readonly List<ShakeEmitter> instances = new List<ShakeEmitter>();
        public bool shakeOnStart = true, shakeOnEnable, scaleShakeRadiusWithLocalScale, amplitudeTimeDecay = true;
        public Wave wave;
        public float duration = 0.5f, radius = 20f;
        float age = float.PositiveInfinity;

        public void StartShake() => age = 0f;
        void OnEnable() { instances.Add(this); if (shakeOnEnable) StartShake(); }
        void OnDisable() => instances.Remove(this);
        void Start() { if (shakeOnStart) StartShake(); }
        void Update() => age += Time.deltaTime;

        public float CurrentAmplitude(Vector3 at)
        {
            if (age > duration) return 0f;
            float r = scaleShakeRadiusWithLocalScale ? radius * transform.lossyScale.x : radius;
            float d = Vector3.Distance(at, transform.position);
            if (d > r) return 0f;
            float a = wave.amplitude * (1f - d / r);
            return amplitudeTimeDecay ? a * (1f - age / duration) : a;
        }

        public static ShakeEmitter CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool scaleShakeRadiusWithLocalScale)
        {
            var go = new GameObject("ShakeEmitter");
            go.transform.position = position;
            var s = go.AddComponent<ShakeEmitter>();
            s.wave = wave; s.duration = duration; s.radius = radius; s.scaleShakeRadiusWithLocalScale = scaleShakeRadiusWithLocalScale;
            Object.Destroy(go, duration + 0.1f);
            return s;
        }
    }
}

namespace RoR2
{
    public partial class Indicator
    {
        public readonly GameObject owner, visualizerPrefab;
        public Transform targetTransform;
        public GameObject visualizerInstance { get; private set; }
        bool _active;

        public Indicator(GameObject owner, GameObject visualizerPrefab) { this.owner = owner; this.visualizerPrefab = visualizerPrefab; }

        public bool active
        {
            get => _active;
            set
            {
                _active = value;
                if (value && !visualizerInstance && visualizerPrefab) visualizerInstance = Object.Instantiate(visualizerPrefab);
                else if (!value && visualizerInstance) { Object.Destroy(visualizerInstance); visualizerInstance = null; }
                if (visualizerInstance && targetTransform) visualizerInstance.transform.position = targetTransform.position;
            }
        }
    }
}
