// Stand-in for Risk of Rain 2 (run, stage, application, utilities, chat, language, layers, animation parameters, teleports, RNG), written for this project from its callers.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class Run : NetworkBehaviour
    {
        public partial struct FixedTimeStamp
        {
            /// <summary>
            /// Provides run and stage singletons with start events, a weighted picker and a seeded
            /// xoroshiro generator. It also supplies application update events, silent sound calls,
            /// chance rolls, raycasts, chat and language lookups, layer masks, and a teleport
            /// helper that probes up to sixteen spots for flat, open ground.
            /// </summary>
            public readonly float t;
            public FixedTimeStamp(float t) { this.t = t; }
            public static FixedTimeStamp now => new FixedTimeStamp(Time.fixedTime);
            public static readonly FixedTimeStamp negativeInfinity = new FixedTimeStamp(float.NegativeInfinity);
            public static readonly FixedTimeStamp positiveInfinity = new FixedTimeStamp(float.PositiveInfinity);
            public float timeSince => Time.fixedTime - t;
            public float timeUntil => t - Time.fixedTime;
            public bool hasPassed => Time.fixedTime >= t;
            public static float operator -(FixedTimeStamp a, FixedTimeStamp b) => a.t - b.t;
            public static FixedTimeStamp operator +(FixedTimeStamp a, float b) => new FixedTimeStamp(a.t + b);
        }

        public static Run instance { get; private set; }
        public static event Action<Run> onRunStartGlobal, onRunDestroyGlobal;
        public int stageClearCount;
        /// <summary>
        /// The run generator gets a fixed seed of 1 here rather than one taken from the run's seed.
        /// </summary>
        public Xoroshiro128Plus runRNG = new Xoroshiro128Plus(1UL);
        public float fixedTime => Time.fixedTime;
        public float time => Time.time;

        void Awake() => instance = this;
        void Start() => onRunStartGlobal?.Invoke(this);
        void OnDestroy()
        {
            if (instance == this) instance = null;
            onRunDestroyGlobal?.Invoke(this);
        }
        /// <summary>
        /// Costs come back unscaled in this stub; the real run raises them with difficulty.
        /// </summary>
        public int GetDifficultyScaledCost(int baseCost) => baseCost;
    }

    public partial class Stage : NetworkBehaviour
    {
        public static Stage instance { get; private set; }
        public static event Action<Stage> onServerStageBegin, onStageStartGlobal;
        void Awake() => instance = this;
        void Start() { onStageStartGlobal?.Invoke(this); onServerStageBegin?.Invoke(this); }
        void OnDestroy() { if (instance == this) instance = null; }
    }

    public partial class WeightedSelection<T>
    {
        public partial struct ChoiceInfo { public T value; public float weight; }
        readonly List<ChoiceInfo> choices = new List<ChoiceInfo>();
        public int Count => choices.Count;
        public void AddChoice(T value, float weight) => choices.Add(new ChoiceInfo { value = value, weight = weight });
        public T Evaluate(float normalizedIndex)
        {
            float total = 0f;
            foreach (var c in choices) total += c.weight;
            float x = normalizedIndex * total;
            foreach (var c in choices) { if (x < c.weight) return c.value; x -= c.weight; }
            return choices.Count > 0 ? choices[choices.Count - 1].value : default;
        }
    }

    public partial class SpawnCard : ScriptableObject { public GameObject prefab; }
    public partial class CharacterSpawnCard : SpawnCard { }
    public partial class DirectorCard { public SpawnCard spawnCard; public int selectionWeight = 1; }
    public partial class ClassicStageInfo : MonoBehaviour
    {
        public static ClassicStageInfo instance { get; private set; }
        public WeightedSelection<DirectorCard> monsterSelection = new WeightedSelection<DirectorCard>();
        void Awake() => instance = this;
        void OnDestroy() { if (instance == this) instance = null; }
    }

    public partial class RoR2Application : MonoBehaviour
    {
        public static RoR2Application instance { get; private set; }
        public static bool isModded = true;
        public static readonly Xoroshiro128Plus rng = new Xoroshiro128Plus((ulong)DateTime.UtcNow.Ticks);
        public static event Action onUpdate, onLateUpdate, onLoad;
        static Action fixedUpdate;
        public static event Action onFixedUpdate { add { StandInEnsure(); fixedUpdate += value; } remove => fixedUpdate -= value; }

        public static void StandInEnsure()
        {
            if (instance) return;
            instance = new GameObject("RoR2Application").AddComponent<RoR2Application>();
        }
        public static void StandInLoaded() => onLoad?.Invoke();
        void Awake() { if (!instance) instance = this; }
        void FixedUpdate() => fixedUpdate?.Invoke();
        void Update() => onUpdate?.Invoke();
        void LateUpdate() => onLateUpdate?.Invoke();
    }

    public partial class Xoroshiro128Plus
    {
        ulong s0, s1;
        public Xoroshiro128Plus(ulong seed) { ResetSeed(seed); }
        public void ResetSeed(ulong seed)
        {
            ulong z = seed;
            s0 = SplitMix(ref z); s1 = SplitMix(ref z);
        }
        static ulong SplitMix(ref ulong x)
        {
            ulong z = x += 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }
        public ulong nextUlong
        {
            get
            {
                ulong a = s0, b = s1, r = a + b;
                b ^= a;
                s0 = (a << 55 | a >> 9) ^ b ^ (b << 14);
                s1 = b << 36 | b >> 28;
                return r;
            }
        }
        public uint nextUint => (uint)(nextUlong >> 32);
        public int nextInt => (int)nextUint;
        public bool nextBool => (nextUlong & 1UL) != 0;
        public float nextNormalizedFloat => (nextUlong >> 40) * (1f / (1 << 24));
        public float RangeFloat(float min, float max) => min + (max - min) * nextNormalizedFloat;
        public int RangeInt(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : minInclusive + (int)(nextUlong % (ulong)(maxExclusive - minInclusive));
        public T NextElementUniform<T>(IList<T> list) => list[RangeInt(0, list.Count)];
    }

    public static partial class Util
    {
        /// <summary>
        /// No sound plays and every call returns 0, whereas the real Util posts the event to the
        /// sound engine and returns its playing id.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject) => 0u;
        public static uint PlaySound(string soundString, GameObject gameObject, string rtpcName, float rtpcValue) => 0u;
        public static uint PlayAttackSpeedSound(string soundString, GameObject gameObject, float attackSpeedStat) => 0u;
        public static uint PlayScaledSound(string soundString, GameObject gameObject, float playbackRate) => 0u;

        public static string GetBestBodyName(GameObject bodyObject)
        {
            var b = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            if (!b) return "???";
            string s = Language.GetString(b.baseNameToken);
            return string.IsNullOrEmpty(s) ? bodyObject.name : s;
        }
        /// <summary>
        /// luck and effectOriginMaster are ignored, so no rerolls happen, unlike the real roll,
        /// which rerolls once per point of luck and keeps the best or worst result.
        /// </summary>
        public static bool CheckRoll(float percentChance, float luck = 0f, CharacterMaster effectOriginMaster = null)
            => percentChance > 0f && UnityEngine.Random.Range(0f, 100f) < percentChance;
        public static Vector3 GetCorePosition(CharacterBody body) => body ? body.corePosition : Vector3.zero;
        public static Vector3 GetCorePosition(GameObject go)
        {
            var b = go ? go.GetComponent<CharacterBody>() : null;
            return b ? b.corePosition : go ? go.transform.position : Vector3.zero;
        }
        /// <summary>
        /// Any non-null object counts as having authority here, while the real check looks at
        /// network authority.
        /// </summary>
        public static bool HasEffectiveAuthority(GameObject go) => go;
        public static float Remap(float value, float inMin, float inMax, float outMin, float outMax) => outMin + (value - inMin) / (inMax - inMin) * (outMax - outMin);
        public static float ConvertAmplificationPercentageIntoReductionPercentage(float amp) => (1f - 100f / (100f + amp)) * 100f;
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward.sqrMagnitude > 1e-10f ? Quaternion.LookRotation(forward) : Quaternion.identity;
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward, Vector3 upwards) => forward.sqrMagnitude > 1e-10f ? Quaternion.LookRotation(forward, upwards) : Quaternion.identity;
        public static GameObject FindNetworkObject(NetworkInstanceId id) => NetworkServer.active ? NetworkServer.FindLocalObject(id) : ClientScene.FindLocalObject(id);

        public static bool CharacterRaycast(GameObject bodyObject, Ray ray, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = Physics.RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = default;
            float best = float.PositiveInfinity;
            foreach (var h in hits)
            {
                if (h.distance >= best || !h.collider) continue;
                if (bodyObject && h.collider.transform.IsChildOf(bodyObject.transform)) continue;
                var hb = h.collider.GetComponent<HurtBox>();
                if (bodyObject && hb && hb.healthComponent && hb.healthComponent.gameObject == bodyObject) continue;
                best = h.distance;
                hitInfo = h;
            }
            return best < float.PositiveInfinity;
        }
    }

    public static partial class Chat
    {
        public static readonly List<string> StandInMessages = new List<string>();
        public static void AddMessage(string message) { StandInMessages.Add(message); Debug.Log("[Chat] " + message); }
    }

    public partial class Language
    {
        static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public static Language currentLanguage { get; } = new Language();
        public static string currentLanguageName => "en";
        public string name => "en";
        public static event Action onCurrentLanguageChanged;
        public static string GetString(string token) => token != null && strings.TryGetValue(token, out var s) ? s : token;
        /// <summary>
        /// The language is fixed to English in this stub, and the given language is ignored, unlike
        /// the real lookup, which uses the chosen or given language.
        /// </summary>
        public static string GetString(string token, string language) => GetString(token);
        public static string GetStringFormatted(string token, params object[] args) => string.Format(GetString(token), args);
        public static bool IsTokenInvalid(string token) => string.IsNullOrEmpty(token) || !strings.ContainsKey(token);
        public string GetLocalizedStringByToken(string token) => GetString(token);
        public void SetStringByToken(string token, string text) => StandInSetString(token, text);
        public bool TokenIsRegistered(string token) => token != null && strings.ContainsKey(token);
        public static void StandInSetString(string token, string text)
        {
            if (token == null) return;
            strings[token] = text;
            onCurrentLanguageChanged?.Invoke();
        }
    }

    public partial struct LayerIndex
    {
        public int intVal;
        LayerIndex(int i) { intVal = i; }
        public LayerMask mask => intVal >= 0 ? (LayerMask)(1 << intVal) : (LayerMask)0;
        public LayerMask collisionMask => intVal == noCollision.intVal ? (LayerMask)0 : (LayerMask)~0;

        public static readonly LayerIndex invalidLayer = new LayerIndex(-1);
        public static readonly LayerIndex defaultLayer = new LayerIndex(0);
        public static readonly LayerIndex transparentFX = new LayerIndex(1);
        public static readonly LayerIndex ignoreRaycast = new LayerIndex(2);
        public static readonly LayerIndex water = new LayerIndex(4);
        public static readonly LayerIndex ui = new LayerIndex(5);
        public static readonly LayerIndex body = new LayerIndex(8);
        public static readonly LayerIndex playerBody = new LayerIndex(9);
        public static readonly LayerIndex enemyBody = new LayerIndex(10);
        public static readonly LayerIndex world = new LayerIndex(11);
        public static readonly LayerIndex ragdoll = new LayerIndex(12);
        public static readonly LayerIndex debris = new LayerIndex(13);
        public static readonly LayerIndex projectile = new LayerIndex(14);
        public static readonly LayerIndex pickups = new LayerIndex(15);
        public static readonly LayerIndex triggerZone = new LayerIndex(16);
        public static readonly LayerIndex collideWithCharacterHullOnly = new LayerIndex(18);
        public static readonly LayerIndex postProcess = new LayerIndex(20);
        public static readonly LayerIndex entityPrecise = new LayerIndex(22);
        public static readonly LayerIndex fakeActor = new LayerIndex(23);
        public static readonly LayerIndex noCollision = new LayerIndex(25);
        public static readonly LayerIndex projectileWorldOnly = new LayerIndex(26);
    }

    public static partial class CommonMasks
    {
        public static readonly LayerMask bullet = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
        public static readonly LayerMask characterCollisions = LayerIndex.world.mask | LayerIndex.body.mask | LayerIndex.playerBody.mask | LayerIndex.enemyBody.mask;
        public static readonly LayerMask interactable = LayerIndex.pickups.mask | LayerIndex.defaultLayer.mask;
    }

    public static partial class AnimationParameters
    {
        public static readonly int aimWeight = Animator.StringToHash("aimWeight");
        public static readonly int forwardSpeed = Animator.StringToHash("forwardSpeed");
        public static readonly int rightSpeed = Animator.StringToHash("rightSpeed");
        public static readonly int upSpeed = Animator.StringToHash("upSpeed");
        public static readonly int isMoving = Animator.StringToHash("isMoving");
        public static readonly int isSprinting = Animator.StringToHash("isSprinting");
        public static readonly int isGrounded = Animator.StringToHash("isGrounded");
        public static readonly int walkSpeed = Animator.StringToHash("walkSpeed");
        public static readonly int walkSpeedSmoothed = Animator.StringToHash("walkSpeedSmoothed");
        public static readonly int turnAngle = Animator.StringToHash("turnAngle");
        public static readonly int inCombat = Animator.StringToHash("inCombat");
    }

    public static partial class TeleportHelper
    {
        public static Vector3? FindSafeTeleportDestination(Vector3 characterFootPosition, CharacterBody characterBodyOrPrefabComponent, Xoroshiro128Plus rng)
        {
            var cap = characterBodyOrPrefabComponent ? characterBodyOrPrefabComponent.GetComponent<CapsuleCollider>() : null;
            float r = cap ? cap.radius : 0.5f, h = cap ? cap.height : 2f;
            for (int i = 0; i < 16; i++)
            {
                Vector3 p = characterFootPosition;
                if (i > 0)
                {
                    float ang = rng != null ? rng.RangeFloat(0f, 360f) : i * 47f, dist = Mathf.Min(1f + i, 10f);
                    p += Quaternion.Euler(0f, ang, 0f) * Vector3.forward * dist;
                }
                if (!Physics.Raycast(p + Vector3.up * 5f, Vector3.down, out var hit, 20f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                if (hit.normal.y < 0.5f) continue;
                Vector3 a = hit.point + Vector3.up * (r + 0.05f), b = hit.point + Vector3.up * Mathf.Max(r + 0.05f, h - r);
                if (!Physics.CheckCapsule(a, b, r, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) return hit.point;
            }
            return null;
        }

        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition)
        {
            if (!body) return;
            Vector3 pos = body.transform.position + (targetFootPosition - body.footPosition);
            if (body.characterMotor)
            {
                if (body.characterMotor.Motor) body.characterMotor.Motor.SetPosition(pos, true); else body.transform.position = pos;
                body.characterMotor.velocity = Vector3.zero;
            }
            else body.transform.position = pos;
        }
    }
}
