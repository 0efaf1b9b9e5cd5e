/*
 * Turns a survivor into a giant avatar while a buff is present. On the owning client, a key press
 * checks the unlock, the idle weapon state and the chakra, then starts a charge state. Request
 * spends the cost, picks form 4 or 5 and sets the buff on the server, either directly or through a
 * network message. On every instance, Update compares the buff with whether the avatar is shown
 * and calls Show or Hide; these hide the body model, spawn the avatar and flames, resize the
 * collision capsule and hurtbox, and swap the skill bar. LateUpdate keeps the avatar on the body
 * and picks its animation, while the owner's FixedUpdate drains chakra and adds extra gravity.
 */
using System.Collections.Generic;
using NarutoMod.Survivors.Naruto.SkillStates;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Skills;
using SurvivorFramework.Forms;
using SurvivorFramework.Movement;
using SurvivorFramework.Mastery;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;

namespace NarutoMod.Survivors.Naruto.Components
{
    /// <summary>
    /// Kurama Avatar: a towering model shown in place of the body while the avatar buff is present.
    /// - Every frame LateUpdate places the avatar at the body and turns it toward the character direction
    /// (or the model's rotation while flying or surface walking).
    /// - While active: chakra drain scaled by mastery level, bigger collision, skill bar overrides,
    /// flames clinging to the avatar mesh, and stat boosts from the buff.
    /// </summary>
    public class NarutoKuramaAvatar : MonoBehaviour
    {
        /// <summary>
        /// Returns null for a missing object as well as for one without this component.
        /// </summary>
        public static NarutoKuramaAvatar Of(GameObject o)
        {
            return o ? o.GetComponent<NarutoKuramaAvatar>() : null;
        }

        /// <summary>
        /// Decided by the buff alone, so it can be true before the avatar model has been spawned or
        /// after it is gone.
        /// </summary>
        public bool Active => body && NarutoBuffs.avatarBuff && body.HasBuff(NarutoBuffs.avatarBuff);

        public static bool IsActive(GameObject o)
        {
            NarutoKuramaAvatar a = Of(o);
            return a && a.Active;
        }

        /// <summary>
        /// Shared by every instance; when it is null, Show spawns no model but still resizes
        /// collision and swaps skills.
        /// </summary>
        public static GameObject prefab;
        /// <summary>
        /// Body material put on the avatar only for version 5; when null, the original materials
        /// stay.
        /// </summary>
        public static Material spBodyMaterial;

        /// <summary>
        /// Avatar height in world units, floored at 2; it scales the model, collision, flames,
        /// camera and the size speed bonus.
        /// </summary>
        public static float Height => Mathf.Max(2f, NarutoTuning.AvatarHeight.Value);

        static float AirTime => Mathf.Max(0.3f, NarutoTuning.AvatarJumpAirTime.Value);
        /// <summary>
        /// Jump power multiplier, the height factor divided by the air-time factor; with gravity
        /// multiplied by JumpMult / AirTime, rise time scales by AirTime and apex height by the
        /// height setting, ignoring other jump modifiers. Example: height 2 and air time 0.5 give
        /// JumpMult 4 and JumpGravity 8, so the jump goes twice as high in half the time.
        /// </summary>
        public static float JumpMult => Mathf.Max(0.2f, NarutoTuning.AvatarJumpHeight.Value) / AirTime;

        /// <summary>Gravity multiplier applied while airborne in the avatar.</summary>
        public static float JumpGravity => JumpMult / AirTime;

        public const int RequiredForm = 4;
        public bool Unlocked => mastery && mastery.IsUnlocked(RequiredForm);

        public const int SixPaths = 5;
        public bool SixPathsUnlocked => mastery && mastery.IsUnlocked(SixPaths);
        public Transform AvatarRoot => avatar ? avatar.transform : null;

        /// <summary>The mastery form whose level this avatar's toll answers.</summary>
        public int MasteryForm => Version;

        /// <summary>
        /// The avatar version in use: the active form while it is 4 or 5, else the player's PREFERRED version.
        /// </summary>
        public int Version
        {
            // An active form 4 or 5 wins, so the avatar matches the current form; any other active
            // form falls back to PreferredVersion, so the result is always 4 or 5.
            get
            {
                if (!formCtl) formCtl = GetComponent<FormController>();
                int a = formCtl ? formCtl.ActiveForm : 0;
                return (a == SixPaths || a == RequiredForm) ? a : PreferredVersion;
            }
        }

        /// <summary>
        /// Which avatar the player wants.
        /// Default: 5 once Six Paths is unlocked, else 4.
        /// </summary>
        int preferred;

        /// <summary>
        /// A stored 5 counts only while Six Paths is unlocked, a stored 4 always counts, and
        /// anything else, including the initial 0, becomes 5 if unlocked or else 4. Example: a
        /// stored 5 with Six Paths locked reads as 4. The setter stores any value and the getter
        /// filters it.
        /// </summary>
        public int PreferredVersion
        {
            get => preferred == SixPaths && SixPathsUnlocked ? SixPaths
                : preferred == RequiredForm ? RequiredForm
                : SixPathsUnlocked ? SixPaths : RequiredForm;
            set => preferred = value;
        }

        CharacterBody body;
        CharacterModel model;
        NarutoChakraController ctl;
        MasteryTracker mastery;
        EntityStateMachine weapon;
        GameObject avatar;
        Animator anim;
        /// <summary>
        /// True while the avatar is shown; Update compares it with the wanted state, so Show and
        /// Hide run only on a change.
        /// </summary>
        bool shown;
        /// <summary>
        /// State name last cross-faded to; Loop reads it so a looping state is not restarted.
        /// </summary>
        string playing;
        /// <summary>
        /// Until this time, Animate leaves the current one-shot action alone.
        /// </summary>
        float actionUntil;
        Vector3 lastPos;
        float hSpeed, vSpeed;      // world units/s, low-pass filtered
        bool wasGrounded = true;
        FormController formCtl;

        /// <summary>
        /// Original body capsule radius, height and center y, saved on the first resize and
        /// restored when the avatar ends.
        /// </summary>
        float capR, capH, capY;
        bool capSaved;
        /// <summary>
        /// Main hurtbox capsule and its original shape, saved once in the same way.
        /// </summary>
        CapsuleCollider hurt;
        Vector3 hurtC;
        float hurtR, hurtH;
        int hurtDir;
        bool hurtSaved;

        public static SkillDef clawDef;
        public static SkillDef roarDef;
        public static SkillDef dashDef;
        public static SkillDef rasenshurikenDef;
        public static SkillDef bombDef;
        SkillDef specialDef;
        bool overridden;

        /// <summary>
        /// Time of the last claw, used to decide whether a flurry continues.
        /// </summary>
        float lastClaw;
        ParticleSystem flames;
        GameObject flamesGo;
        float nextMute;
        /// <summary>
        /// True while the motor capsule has the avatar's size; Foot and Follow then treat the body
        /// position as the capsule center.
        /// </summary>
        bool bigNow;
        SurfaceWalker walker;

        /// <summary>
        /// Clip length in seconds used to turn a normalized jump pose into a fixed-time start
        /// offset.
        /// </summary>
        const float JumpAirLen = 0.8666667f;

        /// <summary>
        /// Starts at -1 so that a first call inside the pause window still yields (−1+1) % 4 = 0.
        /// </summary>
        int clawStep = -1;
        readonly Dictionary<string, Transform> bones = new Dictionary<string, Transform>();
        /// <summary>
        /// Makes the next Follow set the rotation outright instead of slerping from a stale pose.
        /// </summary>
        bool snapRot = true;
        /// <summary>
        /// Version whose look is applied; -1 forces ApplyVersionLook on the next Update, because
        /// Version is always 4 or 5.
        /// </summary>
        int lookVersion = -1;

        /// <summary>
        /// Each renderer's original material, so a switch from version 5 back to 4 restores it.
        /// </summary>
        readonly Dictionary<Renderer, Material> baseMats = new Dictionary<Renderer, Material>();
        readonly List<Mesh> ownMeshes = new List<Mesh>();   // instanced per avatar instance; destroyed with it
        /// <summary>
        /// Particle systems stopped while the avatar is shown; Hide restarts them.
        /// </summary>
        readonly List<ParticleSystem> muted = new List<ParticleSystem>();

        /// <summary>
        /// Only the locally controlled player body handles input, drain and chat notices.
        /// </summary>
        bool Owner => body && body.hasEffectiveAuthority && body.isPlayerControlled;

        /// <summary>Chakra per second drained while active, shrinking with the form's mastery level.</summary>
        public float CurrentDrain()
        {
            // Drain falls linearly from the full upkeep at level 1 to zero at zeroAt, but never
            // below AvatarMinDrainFraction of the upkeep. Example with zeroAt 10 and a min
            // fraction of 0.2: level 1 gives 1, level 5 gives 1 − 4/9 ≈ 0.56, and level 12 gives
            // max(0.2, −0.22) = 0.2 of the upkeep. zeroAt is floored at 2 so the divisor is at
            // least 1, and a missing tracker counts as level 1.
            float zeroAt = Mathf.Max(2f, NarutoTuning.MasteryDrainZeroAtLevel.Value);
            int level = mastery ? Mathf.Max(1, mastery.GetLevel(MasteryForm)) : 1;
            return NarutoTuning.AvatarUpkeep.Value * Mathf.Max(NarutoTuning.AvatarMinDrainFraction.Value, 1f - (level - 1) / (zeroAt - 1f));
        }

        public bool KeyHeld()
        {
            LocalUser u = LocalUserManager.GetFirstLocalUser();
            // Input counts only when a local user exists, no UI has focus, the game is not paused,
            // and that user's current body, if it has one, is this body.
            if (u == null || u.isUIFocused || (u.cachedBody && u.cachedBody != body) || PauseManager.isPaused) return false;
            return Input.GetKey(NarutoTuning.InputAvatar.Value.MainKey);
        }

        /// <summary>The claw attack that plays next: 0..3, then a fresh flurry after a pause.</summary>
        public int NextClawStep()
        {
            // A gap over 1.4 s starts again at 0; otherwise steps cycle 0,1,2,3,0. Example: claws
            // at 10.0, 10.5 and 11.0 give 0,1,2, and a claw at 13.0 gives 0 again.
            clawStep = Time.time - lastClaw > 1.4f ? 0 : (clawStep + 1) % 4;
            lastClaw = Time.time;
            return clawStep;
        }

        public Transform Bone(string n)
        {
            // Null when no avatar is spawned or when no descendant, inactive ones included, has
            // the name.
            if (!avatar) return null;
            Transform t;   // cached
            // A cached entry whose transform was destroyed fails this test and triggers a fresh
            // search; Show and Hide clear the cache.
            if (bones.TryGetValue(n, out t) && t) return t;
            foreach (Transform c in avatar.GetComponentsInChildren<Transform>(true))
            {
                // The first transform with a matching name is cached and returned.
                if (c.name == n) { bones[n] = c; return c; }
            }
            return null;
        }

        void ApplyVersionLook()
        {
            if (!avatar) return;
            // Recorded first, so Update stops calling this until Version changes.
            lookVersion = Version;
            bool sixPaths = lookVersion == SixPaths;
            foreach (SkinnedMeshRenderer smr in avatar.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                // The first material seen is kept as the base, so a swapped-in version 5 material
                // never becomes the base.
                if (!baseMats.ContainsKey(smr)) baseMats[smr] = smr.sharedMaterial;
                Material mat = baseMats[smr];
                // Only avatar body materials, judged by name, get the version 5 material; eye and
                // inner materials always keep their own.
                bool isBody = mat && mat.name.StartsWith("matNarutoKuramaAvatar") && !mat.name.Contains("Eyes") && !mat.name.Contains("Inner");
                smr.sharedMaterial = sixPaths && isBody && spBodyMaterial ? spBodyMaterial : mat;
            }
            if (flames)
            {
                // Recolors the flames to the version's colors, with the same alpha keys that
                // BuildClingingFlames sets.
                Color color = NarutoChakraAura.FormColor(lookVersion);
                Color light = NarutoChakraAura.FormLight(lookVersion);
                ParticleSystem.MainModule main = flames.main;
                main.startColor = new ParticleSystem.MinMaxGradient(light, color);
                ParticleSystem.ColorOverLifetimeModule col = flames.colorOverLifetime;
                Gradient grad = new Gradient();
                grad.SetKeys(
                    new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(color, 1f) },
                    new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.18f, 0.15f), new GradientAlphaKey(0.12f, 0.55f), new GradientAlphaKey(0f, 1f) });
                col.color = grad;
            }
        }

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            ctl = GetComponent<NarutoChakraController>();
            mastery = GetComponent<MasteryTracker>();
        }

        void Start()
        {
            // Looked up in Start; weapon may stay null, and OwnerUpdate then refuses to start the
            // avatar, while model may be null and every use checks it.
            weapon = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
            ModelLocator ml = GetComponent<ModelLocator>();
            model = ml && ml.modelTransform ? ml.modelTransform.GetComponent<CharacterModel>() : null;
        }

        bool KeyDown()
        {
            LocalUser u = LocalUserManager.GetFirstLocalUser();
            if (u == null || u.isUIFocused || (u.cachedBody && u.cachedBody != body) || PauseManager.isPaused) return false;
            // Same gate as KeyHeld, but true only on the frame the key goes down.
            return Input.GetKeyDown(NarutoTuning.InputAvatar.Value.MainKey);
        }

        void Notify(string msg) { if (Owner) Chat.AddMessage(msg); }

        void Update()
        {
            if (!body) return;
            // Shown only while the buff is present and the body is alive, so death hides the
            // avatar even with the buff still on.
            bool want = Active && body.healthComponent && body.healthComponent.alive;
            if (want != shown)
            {
                if (want) Show(); else Hide();
            }
            if (shown)
            {
                // Called every frame while shown but throttled inside; the look and the special
                // skill are reapplied only when Version changes, such as a form switch from 4 to 5.
                MuteOwnEffects();
                if (Version != lookVersion) { ApplyVersionLook(); SetOverrides(true); }
            }
            if (Owner) OwnerUpdate();
        }

        void OwnerUpdate()
        {
            if (KeyDown() && body.healthComponent && body.healthComponent.alive)
            {
                // Pressing the key again ends the avatar.
                if (Active) { Request(false); return; }
                if (!Unlocked)
                {
                    Notify("<color=#ffb347>Kurama Avatar</color> unlocks with <b>Kurama Mode</b>.");
                    return;
                }
                // Starts only from the weapon machine's main state, so the avatar cannot cut into
                // an attack or another cast.
                if (weapon == null || weapon.state == null || weapon.state.GetType() != weapon.mainStateType.stateType) return;
                if (ctl && (ctl.skillLock > 0 || ctl.isCharging)) return;
                // Pre-check the chakra before entering the cast: if short, don't start it at all.
                if (ctl && ctl.chakra && ctl.chakra.current < NarutoTuning.AvatarCost.Value)
                {
                    RoR2.Util.PlaySound("Play_UI_insufficient_funds", gameObject);
                    Notify($"Kurama Avatar needs {NarutoTuning.AvatarCost.Value:0} chakra.");
                    return;
                }
                // Any disguise is broken before the charge state is set; the chakra itself is
                // spent only later, in Request.
                GetComponent<NarutoDisguise>()?.BreakForAttack();
                weapon.SetNextState(new KuramaAvatarCharge());
            }
        }

        /// <summary>Whether the avatar's capsule fits above the feet without hitting the world.</summary>
        public bool HasRoom()
        {
            float h = Height;
            // The capsule test starts 0.6 above the feet, so the floor does not count. Example:
            // Height 10 and AvatarRadius 0.2 give radius 2, so the sphere centers run from
            // feet+2.6 to feet+8 with radius 1.8, covering feet+0.8 to feet+9.8. For a short
            // avatar, both centers stay at radius+0.6.
            float radius = h * NarutoTuning.AvatarRadius.Value;
            Vector3 feet = body.footPosition;
            return !Physics.CheckCapsule(feet + Vector3.up * (radius + 0.6f),
                                         feet + Vector3.up * Mathf.Max(radius + 0.6f, h - radius),
                                         radius * 0.9f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
        }

        /// <summary>The one on/off switch: spends the cost, selects the version's form and applies the buff on the server.</summary>
        public void Request(bool on)
        {
            // A failed spend aborts before any form change or buff; turning off costs nothing and
            // refunds nothing.
            if (on && ctl && ctl.chakra && !ctl.chakra.TrySpend(NarutoTuning.AvatarCost.Value)) return;

            if (on)
            {
                if (!formCtl) formCtl = GetComponent<FormController>();
                // Same choice as Version; it is stored back as the preference, and the form
                // controller is asked to switch when its active form differs.
                int v = (formCtl && (formCtl.ActiveForm == SixPaths || formCtl.ActiveForm == RequiredForm)) ? formCtl.ActiveForm : PreferredVersion;
                PreferredVersion = v;
                if (formCtl && formCtl.ActiveForm != v) formCtl.Request(v);
            }

            // The server sets the buff directly; a client sends the body's net id so the server
            // can apply it.
            if (NetworkServer.active) ApplyServer(on);
            else new AvatarRequestMessage(body.netId, on).Send(NetworkDestination.Server);
        }

        public void ApplyServer(bool on)
        {
            if (!NetworkServer.active || !body || !NarutoBuffs.avatarBuff) return;
            // Sets the count to exactly 1 or 0, so repeated requests to turn on never stack the
            // buff.
            body.SetBuffCount(NarutoBuffs.avatarBuff.buffIndex, on ? 1 : 0);
        }

        void FixedUpdate()
        {
            if (!Owner || !Active) return;
            if (ctl && ctl.chakra)
            {
                // Subtracts a per-second rate from this tick's pending rate rather than a fixed
                // amount.
                ctl.chakra.pendingRateThisTick -= CurrentDrain();
                if (ctl.chakra.current <= 0.01f)
                {
                    Notify("Out of chakra: Kurama Avatar ends.");
                    Request(false);
                }
            }
            NarutoCameraZoom cam = NarutoCameraZoom.Of(gameObject);
            // Camera distance grows with height: Height 9 gives 5 × AvatarCamera.
            if (cam) cam.Set("avatar", Height / 1.8f * NarutoTuning.AvatarCamera.Value);
            CharacterMotor motor = body.characterMotor;
            if (motor && !motor.isGrounded && motor.useGravity && !OnSurface && !NarutoAirFlags.Of(gameObject).flying)
            {
                // Adds gravity times (JumpGravity − 1), so total airborne gravity is JumpGravity
                // times normal; this is skipped on the ground, with gravity off, while surface
                // walking or while flying. Example: JumpGravity 8 adds seven more units of
                // gravity.
                motor.velocity.y += Physics.gravity.y * (JumpGravity - 1f) * Time.fixedDeltaTime;
            }
        }

        void Show()
        {
            shown = true;
            // Hides the body's own model; Hide decrements the count and never lets it go below 0.
            if (model) model.invisibilityCount++;
            if (prefab)
            {
                avatar = Instantiate(prefab);
                // Scale is set before SetupTails, so the bones' lossy scale already includes
                // Height.
                avatar.transform.localScale = Vector3.one * Height;
                anim = avatar.GetComponentInChildren<Animator>();
                if (anim)
                {
                    // With root motion off, only Follow moves the avatar; AlwaysAnimate keeps the
                    // animation running off screen.
                    anim.applyRootMotion = false;
                    anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                }
                foreach (SkinnedMeshRenderer smr in avatar.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    smr.updateWhenOffscreen = true;
                    Mesh mesh = smr.sharedMesh;
                    // A readable mesh without one color per vertex is copied and given opaque
                    // white vertex colors, which leaves the shared asset unchanged; the copy is
                    // listed in ownMeshes so Hide and OnDestroy destroy it.
                    if (mesh && mesh.isReadable && (mesh.colors32 == null || mesh.colors32.Length != mesh.vertexCount))
                    {
                        mesh = Instantiate(mesh);
                        Color32[] colors = new Color32[mesh.vertexCount];
                        for (int i = 0; i < colors.Length; i++) colors[i] = new Color32(255, 255, 255, 255);
                        mesh.colors32 = colors;
                        smr.sharedMesh = mesh;
                        ownMeshes.Add(mesh);
                    }
                }
                SetupTails();
                BuildClingingFlames();
                // Places the avatar and flames before the first frame; the entry action then holds
                // off locomotion choices for 0.6 s.
                Follow();
                PlayAction("Enter", 0.6f);
            }
            // Runs even without a prefab, so collision, skills and effects still change.
            ResizeCollision(true);
            // Starts lastPos at the new foot, so the first Animate does not read the capsule lift
            // as speed.
            lastPos = Foot;
            snapRot = true;
            bones.Clear();
            SetOverrides(true);
            FormFx.ChakraBurst(body, NarutoChakraAura.FormColor(RequiredForm));
            RoR2.Util.PlaySound("Play_voidman_transform", gameObject);
        }

        void Hide()
        {
            shown = false;
            if (model) model.invisibilityCount = Mathf.Max(0, model.invisibilityCount - 1);
            if (avatar) Destroy(avatar);
            if (flamesGo) Destroy(flamesGo);
            foreach (Mesh m in ownMeshes)
            {
                if (m) Destroy(m);
            }
            ownMeshes.Clear();
            avatar = null;
            anim = null;
            playing = null;
            flames = null;
            baseMats.Clear();
            lookVersion = -1;
            // Restarts every effect that MuteOwnEffects stopped.
            foreach (ParticleSystem ps in muted)
            {
                if (ps) ps.Play(true);
            }
            muted.Clear();
            // Collision and skills go back only after the avatar's objects are destroyed.
            ResizeCollision(false);
            SetOverrides(false);
            bones.Clear();
            if (body) FormFx.ChakraBurst(body, NarutoChakraAura.FormColor(RequiredForm));
        }

        void OnDestroy()
        {
            // Destroys the spawned avatar, flames and mesh copies if the body goes away while
            // shown.
            if (avatar) Destroy(avatar);
            if (flamesGo) Destroy(flamesGo);
            foreach (Mesh m in ownMeshes)
            {
                if (m) Destroy(m);
            }
        }

        void MuteOwnEffects()
        {
            // Scans at most every 0.25 s, and suppresses the aura for 0.5 s each time so it stays
            // off between scans.
            if (Time.time < nextMute) return;
            nextMute = Time.time + 0.25f;
            NarutoChakraAura.Of(gameObject)?.Suppress(0.5f);
            // Searches the body and its model, active objects only.
            List<Transform> roots = new List<Transform> { transform };
            if (body.modelLocator && body.modelLocator.modelTransform) roots.Add(body.modelLocator.modelTransform);
            foreach (Transform root in roots)
            {
                foreach (ParticleSystem ps in root.GetComponentsInChildren<ParticleSystem>(false))
                {
                    if (!ps) continue;
                    // Skips the avatar's own systems; the flames live on a separate object outside
                    // both roots.
                    if (avatar && ps.transform.IsChildOf(avatar.transform)) continue;
                    if (ps.isPlaying || ps.particleCount > 0)
                    {
                        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                        // Each stopped system is listed once, so Hide restarts it once.
                        if (!muted.Contains(ps)) muted.Add(ps);
                    }
                }
            }
        }

        void BuildClingingFlames()
        {
            Material mat = NarutoChakraAura.FlameMaterial;
            if (!mat) return;
            SkinnedMeshRenderer source = null;
            // Emits from the readable skinned mesh with the most vertices; unreadable meshes are
            // never chosen.
            foreach (SkinnedMeshRenderer r in avatar.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (r.sharedMesh && r.sharedMesh.isReadable && (!source || r.sharedMesh.vertexCount > source.sharedMesh.vertexCount))
                    source = r;
            }
            if (!source) return;

            GameObject go = new GameObject("AvatarFlames");
            flamesGo = go;
            go.transform.SetPositionAndRotation(avatar.transform.position, avatar.transform.rotation);
            // Forces ApplyVersionLook to recolor the new flames on the next Update.
            lookVersion = -1;
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            flames = ps;
            // Stopped while the modules are set up, then started at the end.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = ps.main;
            main.loop = true;
            main.playOnAwake = false;
            main.maxParticles = 900;
            main.startSpeed = 0f;
            // Local simulation keeps particles on the flame object, which Follow moves with the
            // avatar every frame.
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.scalingMode = ParticleSystemScalingMode.Shape;
            float h = Height;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.3f, 0.45f);
            main.startSize3D = true;
            // Sizes and rise speed scale with Height: at Height 10, particles are 0.5–0.8 wide,
            // 0.9–1.3 tall and rise at 0.8 units per second.
            main.startSizeX = new ParticleSystem.MinMaxCurve(h * 0.05f, h * 0.08f);
            main.startSizeY = new ParticleSystem.MinMaxCurve(h * 0.09f, h * 0.13f);
            main.startSizeZ = 1f;
            main.startRotation = new ParticleSystem.MinMaxCurve(-0.1f, 0.1f);
            // Colors start as form 4's; ApplyVersionLook replaces them for version 5.
            main.startColor = new ParticleSystem.MinMaxGradient(NarutoChakraAura.FormLight(RequiredForm), NarutoChakraAura.FormColor(RequiredForm));

            ParticleSystem.EmissionModule emission = ps.emission;
            emission.enabled = true;
            emission.rateOverTime = 420f;

            ParticleSystem.ShapeModule shape = ps.shape;
            shape.enabled = true;
            // Particles spawn on the triangles of the skinned mesh in its current pose, so they
            // cling to the animated body.
            shape.shapeType = ParticleSystemShapeType.SkinnedMeshRenderer;
            shape.skinnedMeshRenderer = source;
            shape.meshShapeType = ParticleSystemMeshShapeType.Triangle;
            shape.normalOffset = 0f;

            ParticleSystem.VelocityOverLifetimeModule vel = ps.velocityOverLifetime;
            vel.enabled = true;
            // The upward drift is in world space, so it stays vertical when the avatar tilts.
            vel.space = ParticleSystemSimulationSpace.World;
            vel.x = new ParticleSystem.MinMaxCurve(0f);
            vel.y = new ParticleSystem.MinMaxCurve(h * 0.08f);
            vel.z = new ParticleSystem.MinMaxCurve(0f);

            ParticleSystem.ColorOverLifetimeModule col = ps.colorOverLifetime;
            col.enabled = true;
            Gradient grad = new Gradient();
            grad.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(NarutoChakraAura.FormColor(RequiredForm), 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.18f, 0.15f), new GradientAlphaKey(0.12f, 0.55f), new GradientAlphaKey(0f, 1f) });
            col.color = grad;

            ParticleSystem.NoiseModule noise = ps.noise;
            noise.enabled = true;
            noise.strength = h * 0.01f;
            noise.frequency = 1.4f;
            noise.scrollSpeed = 2f;
            noise.damping = true;

            ParticleSystem.TextureSheetAnimationModule sheet = ps.textureSheetAnimation;
            sheet.enabled = true;
            sheet.numTilesX = 4;
            sheet.numTilesY = 1;
            // Each particle starts on a random one of 4 horizontal tiles and cycles the sheet
            // twice.
            sheet.startFrame = new ParticleSystem.MinMaxCurve(0f, 3.99f);
            sheet.cycleCount = 2;

            ParticleSystemRenderer psr = go.GetComponent<ParticleSystemRenderer>();
            psr.sharedMaterial = mat;
            psr.renderMode = ParticleSystemRenderMode.Billboard;
            psr.shadowCastingMode = ShadowCastingMode.Off;
            psr.receiveShadows = false;
            ps.Play(false);
        }

        /// <summary>
        /// With the big capsule centered on the transform, the feet sit half a height below it;
        /// otherwise the body's own foot position is used.
        /// </summary>
        public Vector3 Foot => bigNow ? transform.position - Vector3.up * Height * 0.5f : body.footPosition;

        void ResizeCollision(bool big)
        {
            // --- body collider ---
            var motor = body.characterMotor ? body.characterMotor.Motor : null;
            if (motor)
            {
                if (!capSaved) { capR = motor.Capsule.radius; capH = motor.Capsule.height; capY = motor.Capsule.center.y; capSaved = true; }
                // Original feet offset from the transform. Raising the transform by feetY + h/2
                // keeps the feet at the same world height under a capsule of height h centered at
                // 0. Example: capH 1.8, capY 0 and Height 10 give feetY −0.9 and a lift of 4.1;
                // shrinking moves down by the same amount.
                float feetY = capY - capH * 0.5f;
                float h = Height;
                float radius = h * NarutoTuning.AvatarRadius.Value;
                // Only the authority that owns a living body moves it.
                bool ownsBody = body.hasEffectiveAuthority && body.healthComponent && body.healthComponent.alive;
                if (big)
                {
                    if (ownsBody) motor.SetPosition(transform.position + Vector3.up * (feetY + h * 0.5f), true);
                    motor.SetCapsuleDimensions(radius, h, 0f);
                    bigNow = true;
                }
                else
                {
                    // Moves down only if the big capsule is in place, so shrinking without an
                    // earlier grow leaves the body where it is.
                    if (ownsBody && bigNow) motor.SetPosition(transform.position - Vector3.up * (h * 0.5f + feetY), true);
                    motor.SetCapsuleDimensions(capR, capH, capY);
                    bigNow = false;
                }
            }

            // --- main hurtbox, resized in its own transform's lossy space ---
            HurtBoxGroup group = model ? model.GetComponent<HurtBoxGroup>() : null;
            // Only a capsule main hurtbox is resized; any other shape leaves the hurtbox
            // untouched.
            if (!hurt && group && group.mainHurtBox) hurt = group.mainHurtBox.collider as CapsuleCollider;
            if (!hurt) return;
            if (!hurtSaved)
            {
                hurtC = hurt.center; hurtR = hurt.radius; hurtH = hurt.height; hurtDir = hurt.direction;
                hurtSaved = true;
            }

            if (big)
            {
                float h = Height;
                float radius = h * NarutoTuning.AvatarRadius.Value;
                Transform t = hurt.transform;
                Vector3 s = t.lossyScale;
                // Becomes a Y-axis capsule centered on the body transform, with its size divided
                // by the hurtbox's lossy scale (floored at 0.001) so that its world size matches
                // the avatar; the radius uses the wider horizontal scale.
                hurt.direction = 1;
                hurt.center = t.InverseTransformPoint(transform.position);
                hurt.radius = radius / Mathf.Max(0.001f, Mathf.Max(s.x, s.z));
                hurt.height = h / Mathf.Max(0.001f, s.y);
            }
            else
            {
                hurt.center = hurtC;
                hurt.radius = hurtR;
                hurt.height = hurtH;
                hurt.direction = hurtDir;
            }
        }

        void SetupTails()
        {
            Transform[] all = avatar.GetComponentsInChildren<Transform>(true);
            GameObject ground = new GameObject("avatarGround");
            ground.transform.SetParent(avatar.transform, false);
            // A sphere of radius 25 whose center is 24.98 below the avatar root, in local space,
            // has its top just above the root and acts as a floor for the tails.
            ground.transform.localPosition = new Vector3(0f, -24.98f, 0f);
            DynamicBoneCollider floor = ground.AddComponent<DynamicBoneCollider>();
            floor.m_Radius = 25f;
            floor.m_Direction = DynamicBoneCollider.Direction.Y;
            List<DynamicBoneCollider> colliders = new List<DynamicBoneCollider> { floor };
            int count = 0;
            foreach (Transform t in all)
            {
                // Tail chains are bones named tail bone whose direct parent is a pelvis dummy;
                // each gets its own DynamicBone on the avatar root, and all share the floor
                // collider.
                if (t.parent && t.parent.name.Contains("pelvis dummy") && t.name.Contains("tail bone"))
                {
                    DynamicBone tail = avatar.AddComponent<DynamicBone>();
                    tail.m_Root = t;
                    tail.m_UpdateRate = 60f;
                    tail.m_Damping = NarutoTuning.AvatarTailDamping.Value;
                    tail.m_Elasticity = NarutoTuning.AvatarTailElasticity.Value;
                    tail.m_Stiffness = NarutoTuning.AvatarTailStiffness.Value;
                    tail.m_Inert = NarutoTuning.AvatarTailInert.Value;
                    // Radius and gravity are divided by the bone's lossy x scale, floored at
                    // 0.001.
                    float scale = Mathf.Max(0.001f, t.lossyScale.x);
                    tail.m_Radius = 0.25f / scale;
                    tail.m_Gravity = new Vector3(0f, -NarutoTuning.AvatarTailGravity.Value / scale, 0f);
                    tail.m_Colliders = colliders;
                    tail.neverOptimize = true;
                    count++;
                }
            }
            Log.Info($"Kurama Avatar: {count} tail chains on DynamicBone");
        }

        void LateUpdate()
        {
            // Runs only while an avatar exists, placing it and then choosing its animation.
            if (!avatar) return;
            Follow();
            Animate(Time.deltaTime);
        }

        bool OnSurface
        {
            get
            {
                if (!walker) walker = GetComponent<SurfaceWalker>();
                // Any walker mode other than the default counts as being on a surface.
                return walker && walker.mode != default;
            }
        }

        void Follow()
        {
            Transform mt = body.modelLocator ? body.modelLocator.modelTransform : null;
            Vector3 fwd = mt ? mt.forward : transform.forward;
            // Facing prefers the character direction, then the model, then the body transform.
            if (body.characterDirection) fwd = body.characterDirection.forward;
            Vector3 flat = new Vector3(fwd.x, 0f, fwd.z);
            // Flattened to stay upright; a forward that is almost vertical falls back to world
            // forward.
            Quaternion upright = Quaternion.LookRotation(flat.sqrMagnitude > 0.0001f ? flat : Vector3.forward);
            // Flying or surface walking uses the model's full rotation instead.
            Quaternion target = mt && (NarutoAirFlags.Of(gameObject).flying || OnSurface) ? mt.rotation : upright;
            // Frame-rate independent smoothing: at 60 fps, k is about 0.21 per frame.
            float k = 1f - Mathf.Exp(-Time.deltaTime * 14f);
            avatar.transform.rotation = snapRot ? target : Quaternion.Slerp(avatar.transform.rotation, target, k);
            snapRot = false;
            if (bigNow)
            {
                Vector3 up = avatar.transform.up;
                float h = Height;
                // Distance from the capsule center to the avatar root is h/2 when upright and the
                // capsule radius when on its side, blended by how upright the avatar is. Example:
                // Height 10, radius fraction 0.2 and up.y 0.5 give a drop of 3.5.
                float drop = Mathf.Lerp(h * NarutoTuning.AvatarRadius.Value, h * 0.5f, Mathf.Abs(up.y));
                avatar.transform.position = transform.position - up * drop;
            }
            else
            {
                avatar.transform.position = Foot;
            }
            avatar.transform.localScale = Vector3.one * Height;
            if (flamesGo) flamesGo.transform.SetPositionAndRotation(avatar.transform.position, avatar.transform.rotation);
        }

        public void PlayAction(string state, float seconds, float fade = 0.12f, float speed = 1f)
        {
            if (!anim) return;
            // Speed is floored at 0.05, so the action never stalls at zero; the action holds the
            // animator until actionUntil.
            anim.speed = Mathf.Max(0.05f, speed);
            anim.CrossFadeInFixedTime(state, fade, 0, 0f);
            playing = state;
            actionUntil = Time.time + seconds;
        }

        public void SetActionSpeed(float speed)
        {
            if (anim) anim.speed = Mathf.Max(0.05f, speed);
        }

        void Loop(string state, float fade = 0.2f)
        {
            // Skipped when already in the state, so the cross-fade does not restart every frame.
            if (playing == state) return;
            anim.CrossFadeInFixedTime(state, fade, 0);
            playing = state;
        }

        void Animate(float dt)
        {
            if (!anim || dt <= 0f) return;
            Vector3 foot = Foot;
            // Speed comes from how far the foot moved since the last frame, not from the motor
            // velocity.
            Vector3 delta = foot - lastPos;
            lastPos = foot;
            bool onSurface = OnSurface;
            // On a surface, movement is measured in the surface plane; otherwise only x and z
            // count.
            float speed = (onSurface && walker ? Vector3.ProjectOnPlane(delta, walker.surfaceNormal).magnitude : new Vector2(delta.x, delta.z).magnitude) / dt;
            // Both speeds are low-passed; at 60 fps each frame moves about 15% toward the new
            // value.
            hSpeed = Mathf.Lerp(hSpeed, speed, 1f - Mathf.Exp(-dt * 10f));
            vSpeed = Mathf.Lerp(vSpeed, delta.y / dt, 1f - Mathf.Exp(-dt * 10f));
            bool grounded = !body.characterMotor || body.characterMotor.isGrounded || onSurface;
            bool flying = NarutoAirFlags.Of(gameObject).flying;
            // During an action only the grounded flag is tracked, so a landing during the action
            // does not trigger Land afterward.
            if (Time.time < actionUntil)
            {
                wasGrounded = grounded;
                return;
            }
            float stride = Mathf.Max(1f, NarutoTuning.AvatarStrideSpeed.Value);
            if (flying)
            {
                anim.speed = 1f;
                // While flying, enough speed plays Sprint; otherwise a JumpAir pose is held frozen
                // at speed 0.
                if (hSpeed > stride * 0.5f)
                {
                    Loop("Sprint");
                }
                else
                {
                    Loop("JumpAir");
                    anim.speed = 0f;
                }
            }
            else if (!grounded)
            {
                float jump = Mathf.Max(5f, body.jumpPower);
                // Maps vertical speed onto the jump clip: +jump gives 0, 0 gives 0.5, and −jump or
                // a faster fall gives 0.98. Example: jump 20 and vSpeed −10 give 0.75.
                float t = Mathf.Clamp(Mathf.InverseLerp(jump, -jump, vSpeed), 0f, 0.98f);
                if (playing != "JumpAir")
                {
                    anim.speed = 1f;
                    // Enters the clip at t × JumpAirLen seconds, then scrubs it frozen by
                    // normalized time once the fade ends.
                    anim.CrossFadeInFixedTime("JumpAir", 0.15f, 0, t * JumpAirLen);
                    playing = "JumpAir";
                }
                else if (!anim.IsInTransition(0))
                {
                    anim.speed = 0f;
                    anim.Play("JumpAir", 0, t);
                }
            }
            else
            {
                if (!wasGrounded)
                {
                    // The first grounded frame after being airborne plays Land for 0.3 s and
                    // returns before normal locomotion.
                    PlayAction("Land", 0.3f);
                    wasGrounded = true;
                    return;
                }
                // Run starts above 15% of stride speed, with playback speed proportional to speed
                // and clamped to 0.5–2, or 2.6 while sprinting. Example: stride 10 and hSpeed 15
                // give Run at 1.5.
                if (hSpeed > stride * 0.15f)
                {
                    bool sprinting = body.isSprinting;
                    Loop("Run");
                    anim.speed = Mathf.Clamp(hSpeed / stride, 0.5f, sprinting ? 2.6f : 2f);
                }
                else
                {
                    anim.speed = 1f;
                    Loop("Idle", 0.3f);
                }
            }
            wasGrounded = grounded;
        }

        void SetOverrides(bool on)
        {
            SkillLocator loc = body ? body.skillLocator : null;
            if (!loc) return;
            // R: the Tailed Beast Bomb in the Kurama version, the giant Rasenshuriken in Six Paths;
            // a 4 <-> 5 flip while the avatar is up swaps the special alone.
            SkillDef versionSpecial = Version == SixPaths ? rasenshurikenDef : bombDef;
            if (on && overridden && specialDef != versionSpecial && loc.special && specialDef && versionSpecial)
            {
                loc.special.UnsetSkillOverride(this, specialDef, GenericSkill.SkillOverridePriority.Replacement);
                loc.special.SetSkillOverride(this, specialDef = versionSpecial, GenericSkill.SkillOverridePriority.Replacement);
            }
            // Does nothing when the state is unchanged, so overrides are never added or removed twice.
            if (on == overridden) return;
            overridden = on;
            Apply(loc.primary, clawDef);
            Apply(loc.secondary, roarDef);
            Apply(loc.utility, dashDef);
            if (on) specialDef = versionSpecial;
            Apply(loc.special, specialDef);
            void Apply(GenericSkill g, SkillDef d)
            {
                if (!g || !d) return;
                // This component is the override source, so unsetting removes exactly the override
                // it set; a null slot or definition is skipped.
                if (on) g.SetSkillOverride(this, d, GenericSkill.SkillOverridePriority.Replacement);
                else g.UnsetSkillOverride(this, d, GenericSkill.SkillOverridePriority.Replacement);
            }
        }

        internal static void InstallHooks()
        {
            // Registers the request message and the stat hook once; both are static and apply to
            // every body.
            NetworkingAPI.RegisterMessageType<AvatarRequestMessage>();
            RecalculateStatsAPI.GetStatCoefficients += (sender, args) =>
            {
                // Applies to any body with the buff, whether or not it has this component.
                if (!sender || !NarutoBuffs.avatarBuff || !sender.HasBuff(NarutoBuffs.avatarBuff)) return;
                args.damageMultAdd += NarutoTuning.AvatarDamage.Value;
                float size = Height / 1.8f;
                // The speed bonus adds a size term: Height 9 gives size 5, adding 4 ×
                // AvatarSizeSpeed on top of AvatarSpeed.
                args.moveSpeedMultAdd += NarutoTuning.AvatarSpeed.Value + (size - 1f) * NarutoTuning.AvatarSizeSpeed.Value;
                // An additive multiplier of JumpMult − 1, so on its own it multiplies jump power
                // by JumpMult.
                args.jumpPowerMultAdd += JumpMult - 1f;
                args.armorAdd += NarutoTuning.AvatarArmor.Value;
            };
        }
    }
}
