// Stand-in for Risk of Rain 2 (model, direction, hurt boxes, death and hurt behaviours, skins, overlays), written for this project from its callers.
using System;
using System.Collections.Generic;
using EntityStates;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.Rendering;

namespace RoR2
{
    public partial class ModelLocator : MonoBehaviour
    {
        Transform _modelTransform;
        public Transform modelBaseTransform;
        public bool autoUpdateModelTransform = true, dontDetatchFromParent, noCorpse, dontReleaseModelOnDeath, normalizeToFloor, preserveModel;
        public event Action<Transform> onModelChanged;

        public Transform modelTransform
        {
            get => _modelTransform;
            set { if (_modelTransform == value) return; _modelTransform = value; onModelChanged?.Invoke(value); }
        }

        void LateUpdate() { if (autoUpdateModelTransform) UpdateModelTransform(Time.deltaTime); }

        public void UpdateModelTransform(float deltaTime) => On.RoR2.ModelLocator.Call_UpdateModelTransform((s, dt) => s.UpdateModelTransformImpl(dt), this, deltaTime);

        void UpdateModelTransformImpl(float deltaTime)
        {
            if (!_modelTransform) return;
            Transform parent = modelBaseTransform ? modelBaseTransform : _modelTransform.parent;
            if (parent && parent != _modelTransform) _modelTransform.SetPositionAndRotation(parent.position, parent.rotation);
            else
            {
                var dir = GetComponent<CharacterDirection>();
                _modelTransform.SetPositionAndRotation(transform.position, dir ? Quaternion.Euler(0f, dir.yaw, 0f) : transform.rotation);
            }
        }
    }

    public partial class CharacterDirection : NetworkBehaviour
    {
        public Transform targetTransform;
        public Animator modelAnimator;
        public Vector3 moveVector;
        public float turnSpeed = 720f, yaw;
        public bool driveFromRootRotation;

        public Vector3 forward
        {
            get => Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            set { value.y = 0f; if (value.sqrMagnitude > 1e-8f) yaw = Mathf.Atan2(value.x, value.z) * Mathf.Rad2Deg; Apply(); }
        }
        public Vector3 animatorForward => forward;

        void Start() { if (targetTransform) yaw = targetTransform.rotation.eulerAngles.y; Apply(); }

        void FixedUpdate()
        {
            Vector3 m = new Vector3(moveVector.x, 0f, moveVector.z);
            if (m.sqrMagnitude > 1e-6f) yaw = Mathf.MoveTowardsAngle(yaw, Mathf.Atan2(m.x, m.z) * Mathf.Rad2Deg, turnSpeed * Time.fixedDeltaTime);
            Apply();
        }

        void Apply() { if (targetTransform) targetTransform.rotation = Quaternion.Euler(0f, yaw, 0f); }
    }

    public partial class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public partial struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public Material[] defaultMaterials;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays, hideOnDeath, ignoresMaterialOverrides;
            public AssetReferenceT<Material> defaultMaterialAddress;
        }

        [Serializable]
        public partial struct LightInfo
        {
            public Light light;
            public Color defaultColor;
            public LightInfo(Light light) { this.light = light; defaultColor = light ? light.color : Color.white; }
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public LightInfo[] baseLightInfos = new LightInfo[0];
        public bool autoPopulateLightInfos = true, isDoppelganger, forceUpdate, materialsDirty;
        public int invisibilityCount;
        public ItemDisplayRuleSet itemDisplayRuleSet;
        public SkinnedMeshRenderer mainSkinnedMeshRenderer;
        public readonly List<TemporaryOverlayInstance> temporaryOverlays = new List<TemporaryOverlayInstance>();

        void Awake()
        {
            if (!body)
            {
                var ml = GetComponentInParent<ModelLocator>();
                body = ml ? ml.GetComponent<CharacterBody>() : null;
            }
        }

        /// <summary>
        /// In this stub LateUpdate only puts each renderer's default material back as its shared
        /// material, whereas the game's CharacterModel also applies temporary overlays and hides
        /// renderers while invisibilityCount is above zero. Neither happens here.
        /// </summary>
        void LateUpdate()
        {
            foreach (var ri in baseRendererInfos)
                if (ri.renderer && ri.defaultMaterial) ri.renderer.sharedMaterial = ri.defaultMaterial;
        }
    }

    public partial class TemporaryOverlayInstance
    {
        public GameObject gameObject;
        public float duration = 1f, stopwatch;
        public bool animateShaderAlpha, destroyComponentOnEnd, destroyObjectOnEnd;
        public AnimationCurve alphaCurve;
        public Material originalMaterial;
        Material _instance;
        CharacterModel model;
        public Material materialInstance { get { if (!_instance && originalMaterial) _instance = new Material(originalMaterial); return _instance; } }
        public TemporaryOverlayInstance(GameObject go) { gameObject = go; }
        public void AddToCharacterModel(CharacterModel m) { model = m; if (m && !m.temporaryOverlays.Contains(this)) m.temporaryOverlays.Add(this); }
        public void RemoveFromCharacterModel() { if (model) model.temporaryOverlays.Remove(this); model = null; }
        public void Destroy() { RemoveFromCharacterModel(); TemporaryOverlayManager.instances.Remove(this); }
    }

    public static partial class TemporaryOverlayManager
    {
        /// <summary>
        /// Nothing in this stub advances an instance's stopwatch or ends it after its duration,
        /// unlike the game's manager, which animates and removes overlays every frame.
        /// </summary>
        internal static readonly List<TemporaryOverlayInstance> instances = new List<TemporaryOverlayInstance>();
        public static TemporaryOverlayInstance AddOverlay(GameObject go)
        {
            var o = new TemporaryOverlayInstance(go);
            instances.Add(o);
            return o;
        }
    }

    public partial class ChildLocator : MonoBehaviour
    {
        [Serializable]
        public partial struct NameTransformPair { public string name; public Transform transform; }

        public NameTransformPair[] transformPairs = new NameTransformPair[0];
        public int Count => transformPairs.Length;

        public int FindChildIndex(string childName)
        {
            for (int i = 0; i < transformPairs.Length; i++) if (transformPairs[i].name == childName) return i;
            return -1;
        }
        public int FindChildIndex(Transform t)
        {
            for (int i = 0; i < transformPairs.Length; i++) if (transformPairs[i].transform == t) return i;
            return -1;
        }
        public Transform FindChild(int index) => index >= 0 && index < transformPairs.Length ? transformPairs[index].transform : null;
        public Transform FindChild(string childName)
        {
            int i = FindChildIndex(childName);
            if (i >= 0 && transformPairs[i].transform) return transformPairs[i].transform;
            return Search(transform, childName);
        }
        public GameObject FindChildGameObject(string childName) { var t = FindChild(childName); return t ? t.gameObject : null; }
        public GameObject FindChildGameObject(int index) { var t = FindChild(index); return t ? t.gameObject : null; }
        public T FindChildComponent<T>(string childName) where T : Component { var t = FindChild(childName); return t ? t.GetComponent<T>() : null; }

        static Transform Search(Transform t, string n)
        {
            for (int i = 0; i < t.childCount; i++)
            {
                var c = t.GetChild(i);
                if (c.name == n) return c;
                var d = Search(c, n);
                if (d) return d;
            }
            return null;
        }
    }

    public partial class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal, SniperTarget, Weak, Barrier }

        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye, isSniperTarget;
        public short indexInGroup = -1;
        public DamageModifier damageModifier;
        public Collider collider => GetComponent<Collider>();
        public TeamIndex teamIndex
        {
            get
            {
                var b = healthComponent ? healthComponent.body : null;
                return b && b.teamComponent ? b.teamComponent.teamIndex : TeamIndex.None;
            }
        }
        /// <summary>
        /// In this stub this is always the hurt box's own position, whereas the game picks a random
        /// point inside the collider.
        /// </summary>
        public Vector3 randomVolumePoint => transform.position;
    }

    public partial class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount;
        public int hurtBoxesDeactivatorCounter;
        public void SetHurtboxesActive(bool active) { foreach (var h in hurtBoxes) if (h) h.gameObject.SetActive(active); }
    }

    public partial class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        public void OnDeath()
        {
            if (deathStateMachine)
            {
                var s = EntityStateCatalog.InstantiateState(ref deathState);
                if (s != null) deathStateMachine.SetNextState(s); else Destroy(gameObject);
            }
            else Destroy(gameObject);
            if (idleStateMachine != null)
                foreach (var m in idleStateMachine) if (m) m.SetNextState(new Idle());
        }
    }

    public partial class SetStateOnHurt : NetworkBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public SerializableEntityStateType hurtState;
        public bool canBeHitStunned = true, canBeStunned = true, canBeFrozen = true;
        public float StandInStunnedUntil { get; private set; }

        /// <summary>
        /// In this stub a stun only records an end time in StandInStunnedUntil and zeroes the input
        /// move vector and the motor direction once. The game instead switches targetStateMachine
        /// into a stun state for the duration.
        /// </summary>
        public void SetStun(float duration)
        {
            if (!canBeStunned) return;
            StandInStunnedUntil = Mathf.Max(StandInStunnedUntil, Time.time + duration);
            var b = GetComponent<CharacterBody>();
            if (b && b.inputBank) { b.inputBank.moveVector = Vector3.zero; }
            if (b && b.characterMotor) b.characterMotor.moveDirection = Vector3.zero;
        }
    }

    public partial class Interactor : MonoBehaviour { public float maxInteractionDistance = 1f; }
    public partial class InteractionDriver : MonoBehaviour { public bool highlightInteractor; }
    public partial class EquipmentSlot : NetworkBehaviour { public EquipmentIndex equipmentIndex => EquipmentIndex.None; public int stock; }
    public partial class SfxLocator : MonoBehaviour { public string deathSound, barkSound, openSound, landingSound, fallDamageSound, aliveLoopStart, aliveLoopStop, sprintLoopStart, sprintLoopStop; }
    public partial class FootstepHandler : MonoBehaviour { public string baseFootstepString, sprintFootstepOverrideString; public bool enableFootstepDust; public GameObject footstepDustPrefab; }
    public partial class AimAnimator : MonoBehaviour
    {
        public InputBankTest inputBank;
        public CharacterDirection directionComponent;
        public float pitchRangeMin = -70f, pitchRangeMax = 70f, yawRangeMin = -90f, yawRangeMax = 90f, giveupDuration = 3f, raisedApproachSpeed = 720f, loweredApproachSpeed = 360f, smoothTime = 0.1f;
        public bool fullYaw, enableAimWeight;
    }
    public partial class AnimationEvents : MonoBehaviour { public GameObject soundCenter; }

    public partial class SkinDefParams : ScriptableObject
    {
        [Serializable] public partial struct GameObjectActivation { public GameObject gameObject; public bool shouldActivate; public bool spawnPrefabOnModelObject; public GameObject prefab; }
        [Serializable] public partial struct MeshReplacement { public Renderer renderer; public Mesh mesh; }
        [Serializable] public partial struct MinionSkinReplacement { public GameObject minionBodyPrefab; public SkinDef minionSkin; }
        [Serializable] public partial struct ProjectileGhostReplacement { public GameObject projectilePrefab, projectileGhostReplacementPrefab; }

        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public GameObjectActivation[] gameObjectActivations = new GameObjectActivation[0];
        public MeshReplacement[] meshReplacements = new MeshReplacement[0];
        public MinionSkinReplacement[] minionSkinReplacements = new MinionSkinReplacement[0];
        public ProjectileGhostReplacement[] projectileGhostReplacements = new ProjectileGhostReplacement[0];
    }

    public partial class SkinDef : ScriptableObject
    {
        public SkinDef[] baseSkins = new SkinDef[0];
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public UnlockableDef unlockableDef;
        public SkinDefParams skinDefParams;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public SkinDefParams.GameObjectActivation[] gameObjectActivations = new SkinDefParams.GameObjectActivation[0];
        public SkinDefParams.MeshReplacement[] meshReplacements = new SkinDefParams.MeshReplacement[0];
        public SkinDefParams.MinionSkinReplacement[] minionSkinReplacements = new SkinDefParams.MinionSkinReplacement[0];
        public SkinDefParams.ProjectileGhostReplacement[] projectileGhostReplacements = new SkinDefParams.ProjectileGhostReplacement[0];

        public void Apply(GameObject modelObject)
        {
            if (!modelObject) return;
            foreach (var b in baseSkins) if (b) b.Apply(modelObject);
            var p = skinDefParams;
            var infos = p ? p.rendererInfos : rendererInfos;
            var acts = p ? p.gameObjectActivations : gameObjectActivations;
            var meshes = p ? p.meshReplacements : meshReplacements;
            var cm = modelObject.GetComponent<CharacterModel>();
            if (infos != null && infos.Length > 0)
            {
                var mapped = new CharacterModel.RendererInfo[infos.Length];
                for (int i = 0; i < infos.Length; i++)
                {
                    mapped[i] = infos[i];
                    mapped[i].renderer = Map(infos[i].renderer, modelObject);
                    if (mapped[i].renderer && mapped[i].defaultMaterial) mapped[i].renderer.sharedMaterial = mapped[i].defaultMaterial;
                }
                if (cm) cm.baseRendererInfos = mapped;
            }
            if (acts != null)
                foreach (var a in acts) { var go = Map(a.gameObject ? a.gameObject.transform : null, modelObject); if (go) go.gameObject.SetActive(a.shouldActivate); }
            if (meshes != null)
                foreach (var m in meshes)
                {
                    var r = Map(m.renderer, modelObject);
                    if (r is SkinnedMeshRenderer smr) smr.sharedMesh = m.mesh;
                    else if (r) { var mf = r.GetComponent<MeshFilter>(); if (mf) mf.sharedMesh = m.mesh; }
                }
        }

        /// <summary>
        /// In this stub the skin is applied at once, and the material list, mesh list and
        /// unloadType are ignored. The game loads the skin's addressable assets over several frames
        /// before applying them.
        /// </summary>
        public System.Collections.IEnumerator ApplyAsync(GameObject modelObject, List<AssetReferenceT<Material>> loadedMaterials, List<AssetReferenceT<Mesh>> loadedMeshes, AsyncReferenceHandleUnloadType unloadType)
        {
            Apply(modelObject);
            yield break;
        }

        T Map<T>(T c, GameObject modelObject) where T : Component
        {
            if (!c || !rootObject || c.transform.IsChildOf(modelObject.transform)) return c;
            var path = new List<string>();
            for (var t = c.transform; t && t != rootObject.transform; t = t.parent) path.Insert(0, t.name);
            Transform cur = modelObject.transform;
            foreach (var n in path) { cur = cur ? cur.Find(n) : null; }
            return cur ? cur.GetComponent<T>() : null;
        }
    }

    public partial class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public int currentSkinIndex = -1;
        public AssetOrDirectReference<Avatar> avatarRef;
        public AssetOrDirectReference<RuntimeAnimatorController> animatorControllerRef;
        public CharacterModel characterModel => GetComponent<CharacterModel>();

        public void ApplySkin(int skinIndex)
        {
            if (skins == null || skinIndex < 0 || skinIndex >= skins.Length || !skins[skinIndex]) return;
            skins[skinIndex].Apply(gameObject);
            currentSkinIndex = skinIndex;
        }
    }

    public enum AsyncReferenceHandleUnloadType { Preload, OnSceneUnload, AtWill, Unload }

    public partial class AssetOrDirectReference<T> where T : UnityEngine.Object
    {
        public T directRef;
        public AssetReferenceT<T> address;
        /// <summary>
        /// In this stub loading is synchronous, through LegacyResourcesAPI with the runtime key as
        /// the path, rather than through an Addressables async operation as in the game.
        /// WaitForCompletion therefore only repeats this call.
        /// </summary>
        public void LoadAsync() { if (!directRef && address != null && address.RuntimeKeyIsValid()) directRef = LegacyResourcesAPI.Load<T>(address.RuntimeKey.ToString()); }
        public T WaitForCompletion() { LoadAsync(); return directRef; }
    }

    public partial class RagdollController : MonoBehaviour { public Transform[] bones = new Transform[0]; }
    public partial class ObjectScaleCurve : MonoBehaviour
    {
        public AnimationCurve overallCurve;
        public float timeMax = 1f, time;
        public bool useOverallCurveOnly = true;
    }

    public enum ItemDisplayRuleType { ParentedPrefab, LimbMask }
    [Flags] public enum LimbFlags { None = 0, Head = 1, RightArm = 2, LeftArm = 4, RightCalf = 8, LeftCalf = 16 }

    [Serializable]
    public partial struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public GameObject followerPrefab;
        public string childName;
        public Vector3 localPos, localAngles, localScale;
        public LimbFlags limbMask;
    }

    [Serializable]
    public partial struct DisplayRuleGroup
    {
        public ItemDisplayRule[] rules;
        public static readonly DisplayRuleGroup empty = new DisplayRuleGroup { rules = new ItemDisplayRule[0] };
        public bool isEmpty => rules == null || rules.Length == 0;
    }

    public partial class ItemDisplayRuleSet : ScriptableObject
    {
        [Serializable] public partial struct KeyAssetRuleGroup { public UnityEngine.Object keyAsset; public DisplayRuleGroup displayRuleGroup; }
        public KeyAssetRuleGroup[] keyAssetRuleGroups = new KeyAssetRuleGroup[0];
        /// <summary>
        /// Empty in this stub, whereas the game builds its runtime lookup of display rules per item
        /// and equipment here.
        /// </summary>
        public void GenerateRuntimeValues() { }
    }
}
