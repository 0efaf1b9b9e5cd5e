using EntityStates;
using NarutoMod.Modules;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Networking;
using RoR2.Projectile;
using SurvivorFramework.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    public class RasenshurikenHoming : MonoBehaviour
    {
        ProjectileController pc;
        HurtBox target;
        float retarget;
        CharacterBody ownerBody;
        float aimPoll;
        Vector3 aimPoint;
        bool hasAim;

        void Awake() => pc = GetComponent<ProjectileController>();

        // Aim-guided flight: re-aim the shuriken at the crosshair's world point (slow
        // turn-rate homing), so it's steerable without a lock. True when this disc is
        // in guided mode (the owner then never falls back to nearest-target homing).
        bool Guide()
        {
            if (!NarutoTuning.RasenshurikenGuided.Value) return false;
            if (!ownerBody && pc.owner) ownerBody = pc.owner.GetComponent<CharacterBody>();
            var input = ownerBody ? ownerBody.inputBank : null;
            if (!input) return false;
            aimPoll -= Time.fixedDeltaTime;
            if (aimPoll <= 0f || !hasAim)
            {
                aimPoll = 0.05f;
                var ray = input.GetAimRay();
                aimPoint = ray.GetPoint(300f);
                if (Util.CharacterRaycast(ownerBody.gameObject, ray, out var hit, 300f,
                    LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
                    aimPoint = hit.point;
                hasAim = true;
            }
            Vector3 to = aimPoint - transform.position;
            if (to.sqrMagnitude < 1f) return true; // already at the target — just keep flying
            float step = NarutoTuning.RasenshurikenGuideTurnRate.Value * Time.fixedDeltaTime;
            transform.rotation = Quaternion.RotateTowards(transform.rotation,
                Quaternion.LookRotation(to.normalized, Vector3.up), step);
            return true;
        }

        void FixedUpdate()
        {
            if (!pc || (!NetworkServer.active && !pc.isPrediction)) return;
            if (Guide()) return;
            float range = NarutoTuning.RasenshurikenHomingRange.Value;
            if (range <= 0f) return;
            retarget -= Time.fixedDeltaTime;
            if (retarget <= 0f || (target && (!target.healthComponent || !target.healthComponent.alive)))
            {
                retarget = 0.15f;
                var search = new BullseyeSearch
                {
                    searchOrigin = transform.position,
                    searchDirection = transform.forward,
                    maxDistanceFilter = range,
                    maxAngleFilter = NarutoTuning.RasenshurikenHomingAngle.Value
                };
                search.teamMaskFilter = TeamMask.GetEnemyTeams(pc.teamFilter ? pc.teamFilter.teamIndex : TeamIndex.Player);
                search.filterByLoS = true;
                search.sortMode = BullseyeSearch.SortMode.Distance;
                search.RefreshCandidates();
                search.FilterOutGameObject(pc.owner);
                target = null;
                foreach (var r in search.GetResults()) { target = r; break; } // best = nearest target
            }
            if (!target) return;
            Vector3 to = target.transform.position - transform.position;
            if (to.sqrMagnitude < 0.01f) return;
            // Turn-rate homing: the disc turns toward the target instead of snapping onto it.
            float step = NarutoTuning.RasenshurikenHomingTurnRate.Value * Time.fixedDeltaTime;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(to.normalized, Vector3.up), step);
        }
    }

    // Early detonation: with shurikens flying, pressing special again
    // detonates them all (once armed, after a brief startup guard).
    public class RasenshurikenDetonator : MonoBehaviour
    {
        CharacterBody body;
        float armedAt = -1f;
        void Awake()
        {
            body = GetComponent<CharacterBody>();
        }
        // While the owner's shurikens fly, the special's recharge is held and the
        // special button detonates them instead.
        void FixedUpdate()
        {
            if (!body || !body.hasEffectiveAuthority || !body.skillLocator || !body.skillLocator.special) return;
            var sp = body.skillLocator.special;
            if (!(sp.skillDef is ResourceSkillDef rsd) || rsd.skillName != "NarutoRasenshuriken")
                return; // not the shuriken slot (e.g. sage mode remaps special)
            if (!RasenshurikenProjectile.AnyOwnedBy(gameObject)) { armedAt = -1f; return; }
            sp.rechargeStopwatch = 0f; // while shurikens fly, special is for re-detonating them
            if (armedAt < 0f) armedAt = Time.time;
            var input = body.inputBank;
            if (NarutoTuning.RasenshurikenDetonateOnPress.Value && input && input.skill4.justPressed
                && Time.time - armedAt > 0.08f)
            {
                if (NetworkServer.active) RasenshurikenProjectile.ServerDetonateAll(gameObject);
                else new RasenshurikenDetonateMessage(body.netId).Send(NetworkDestination.Server); // clients ask the host
                armedAt = Time.time + 999f; // one detonation
            }
        }

    }

    // Client → server: detonate the sender's flying shurikens (authoritative damage).
    public class RasenshurikenDetonateMessage : INetMessage, ISerializableObject
    {
        NetworkInstanceId bodyId;

        public RasenshurikenDetonateMessage() { }
        public RasenshurikenDetonateMessage(NetworkInstanceId id) => bodyId = id;

        public void Serialize(NetworkWriter w) => w.Write(bodyId);

        public void Deserialize(NetworkReader r) => bodyId = r.ReadNetworkId();

        public void OnReceived()
        {
            if (!NetworkServer.active) return;
            var go = NetworkServer.FindLocalObject(bodyId);
            if (go) RasenshurikenProjectile.ServerDetonateAll(go);
        }
    }

    // Repeated-damage blast zone: fires a blast attack at every tick interval
    // until the configured number of pulses has been fired.
    public class RasenshurikenBlast : MonoBehaviour
    {
        public GameObject owner;
        public TeamIndex team;
        public float radius;
        public float damage;
        public bool crit;
        public DamageColorIndex colorIndex;
        int fired;
        float timer;

        void FixedUpdate()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            timer -= Time.fixedDeltaTime;
            if (timer > 0f) return;
            timer = NarutoTuning.RasenshurikenTickInterval.Value;
            new BlastAttack
            {
                attacker = owner,
                inflictor = owner,
                teamIndex = team,
                position = transform.position,
                radius = radius,
                baseDamage = damage,
                crit = crit,
                procCoefficient = NarutoTuning.RasenshurikenProcCoefficient.Value,
                falloffModel = BlastAttack.FalloffModel.None,
                damageType = DamageTypeCombo.GenericSpecial,
                damageColorIndex = colorIndex,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                baseForce = 0f
            }.Fire();
            // RasenshurikenTicks counts fires (rounded); at least one pulse.
            if (++fired >= Mathf.Max(1, Mathf.RoundToInt(NarutoTuning.RasenshurikenTicks.Value)))
                Destroy(gameObject);
        }
    }

    // The bundled model plus its companions: the derived ghost prefab, the
    // hand-held prop, the projectile and the blast-zone effect.
    internal static class RasenshurikenVisuals
    {
        public static GameObject projectilePrefab;
        public static GameObject ghostPrefab;
        public static GameObject blastEffect;
        static GameObject model;
        static Material windMat;
        static Mesh sphereMesh;

        public static void Init(AssetBundle bundle)
        {
            model = bundle ? bundle.LoadAsset<GameObject>("NarutoRasenshuriken") : null;
            windMat = bundle ? bundle.LoadAsset<Material>("matNarutoWind") : null;
            if (!model) Log.Warning("Rasenshuriken model missing from the bundle");
            ChakraModelSpin.GlowMaterial = windMat;

            var sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphereMesh = sphere.GetComponent<MeshFilter>().sharedMesh;
            Object.Destroy(sphere);

            BuildGhost();
            BuildBlast();
            BuildProjectile();
        }

        // Hand-held prop: a copy of the model parented under the given hand anchor,
        // kept level to world-up by ChakraModelSpin.worldFlat.
        public static GameObject SpawnHeld(Transform hand)
        {
            if (!model || !hand) return null;
            var held = new GameObject("RasenshurikenHeld");
            held.transform.SetParent(hand, false);
            // Cancel the bone's scale so the prop keeps its own size.
            float s = Mathf.Max(0.0001f, hand.lossyScale.x);
            held.transform.localScale = Vector3.one / s;
            var heldModel = Object.Instantiate(model, held.transform, false);
            heldModel.name = "Model";
            heldModel.AddComponent<ChakraModelSpin>().worldFlat = true;
            SetHeldSize(held, 0.35f, 0f);
            return held;
        }

        const float HeldDiameter = 1.5f;  // the hand pose diameter at full form
        const float GhostDiameter = 1.9f; // flying/detonating — a bit bigger than the held pose
        const float RasenganFrac = 0.19032258f; // Rasengan core extent as a fraction of the disc diameter

        // Apply the current form: Rasengan-only (form 0) → full jutsu (form 1).
        public static void SetHeldSize(GameObject held, float size, float form)
        {
            if (!held || held.transform.childCount == 0) return;
            var m = held.transform.GetChild(0);
            float d = HeldDiameter * size;
            m.localScale = Vector3.one * d / 1f * ModelNorm();
            // Sit the Rasengan ON the flat plane instead of ringed by it: lift by half the
            // core's height (plus a skin), so the disc's edge meets the ball's equator.
            m.localPosition = Vector3.up * (RasenganFrac * d * 0.5f + 0.05f);
            var spin = m.GetComponent<ChakraModelSpin>();
            if (spin) spin.form = form;
        }

        // Push the disc BEHIND the hand anchor against the given forward direction, so
        // from the player's view it reads at their back while holding.
        public static void PlaceBehind(GameObject held, Vector3 forward, float size)
        {
            if (!held || held.transform.childCount == 0) return;
            var m = held.transform.GetChild(0);
            var hb = m.GetComponent<HeldBehind>() ?? m.gameObject.AddComponent<HeldBehind>();
            hb.forward = forward;
            hb.diameter = HeldDiameter * size;
            hb.lift = RasenganFrac * hb.diameter * 0.5f + 0.05f;
        }

        static float ModelNorm() => model ? model.transform.localScale.x : 1f;

        // Flying/detonating ghost: a bit bigger than the hand pose, spinning,
        // and sized by the throw's charge.
        static void BuildGhost()
        {
            if (!model) return;
            ghostPrefab = PrefabAPI.InstantiateClone(model, "NarutoRasenshurikenGhost", false);
            ghostPrefab.transform.localScale = Vector3.one * GhostDiameter * ModelNorm();
            ghostPrefab.AddComponent<ProjectileGhostController>();
            var vfx = ghostPrefab.AddComponent<VFXAttributes>();
            vfx.vfxPriority = VFXAttributes.VFXPriority.Always;
            vfx.vfxIntensity = VFXAttributes.VFXIntensity.Medium;
            ghostPrefab.AddComponent<ChakraModelSpin>();
            // charge-based size (1x → 2.4x):
            ghostPrefab.AddComponent<RasenshurikenGhostSize>();
        }

        static void BuildProjectile()
        {
            // Based on the commando grenade: its impact explosion and start torque are
            // removed — the blast is ours (RasenshurikenBlast).
            projectilePrefab = Asset.CloneProjectilePrefab("CommandoGrenadeProjectile", "NarutoRasenshurikenProjectile");
            var grenade = projectilePrefab.GetComponent<ProjectileImpactExplosion>();
            if (grenade) Object.DestroyImmediate(grenade);
            var torque = projectilePrefab.GetComponent<ApplyTorqueOnStart>();
            if (torque) Object.DestroyImmediate(torque);
            var rb = projectilePrefab.GetComponent<Rigidbody>();
            if (rb)
            {
                rb.useGravity = false;
                rb.angularVelocity = Vector3.zero;
            }
            var simple = projectilePrefab.GetComponent<ProjectileSimple>();
            if (simple)
            {
                simple.desiredForwardSpeed = NarutoTuning.RasenshurikenSpeed.Value;
                // lifetime past the configured one, so the cap is a safety net
                simple.lifetime = NarutoTuning.RasenshurikenLifetime.Value + 2f;
                simple.updateAfterFiring = true;
            }
            var controller = projectilePrefab.GetComponent<ProjectileController>();
            if (controller)
            {
                NarutoAssets.ClearGhostAddress(controller);
                if (ghostPrefab) controller.ghostPrefab = ghostPrefab;
                controller.startSound = "";
            }
            var pdamage = projectilePrefab.GetComponent<ProjectileDamage>();
            if (pdamage) pdamage.damageType = DamageTypeCombo.GenericSpecial;
            projectilePrefab.AddComponent<RasenshurikenProjectile>();
            projectilePrefab.AddComponent<RasenshurikenHoming>();
            Content.AddProjectilePrefab(projectilePrefab);
        }

        // Blast effect: a spinning wind sphere plus four tilted blade discs,
        // with the commando grenade's explosion sound.
        static void BuildBlast()
        {
            var root = new GameObject("NarutoRasenshurikenBlast");
            root.SetActive(false);
            var effectComponent = root.AddComponent<EffectComponent>();
            effectComponent.applyScale = true;
            effectComponent.soundName = "Play_commando_M2_grenade_explo";
            var vfx = root.AddComponent<VFXAttributes>();
            vfx.vfxPriority = VFXAttributes.VFXPriority.Always;
            vfx.vfxIntensity = VFXAttributes.VFXIntensity.High;
            root.AddComponent<BlastFade>();

            var wind = new GameObject("WindSphere");
            wind.transform.SetParent(root.transform, false);
            wind.transform.localScale = Vector3.one * 2f;
            wind.AddComponent<MeshFilter>().sharedMesh = sphereMesh;
            var windRenderer = wind.AddComponent<MeshRenderer>();
            windRenderer.sharedMaterial = windMat;
            windRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var spinner = wind.AddComponent<WindSpinner>();
            spinner.speed = 400f;
            spinner.intensity = 0.9f;
            spinner.fresnel = 1f;
            spinner.bands = 1f;

            // Blade discs: the model without its Rasengan, each on a differently
            // tilted pivot.
            if (model)
            {
                Vector3[] planes = { new Vector3(0f, 0f, 0f), new Vector3(55f, 0f, 25f),
                    new Vector3(-50f, 70f, -30f), new Vector3(80f, 130f, 0f) };
                foreach (var tilt in planes)
                {
                    var pivot = new GameObject("BladeDisc");
                    pivot.transform.SetParent(root.transform, false);
                    pivot.transform.localRotation = Quaternion.Euler(tilt);
                    var disc = Object.Instantiate(model, pivot.transform, false);
                    disc.transform.localScale = Vector3.one * 2f * ModelNorm();
                    var rg = disc.transform.Find("Rasengan");
                    if (rg) Object.DestroyImmediate(rg.gameObject);
                    var blade = disc.AddComponent<ChakraModelSpin>();
                    blade.speedMult = 1.3f;
                    blade.glow = false;
                }
            }

            blastEffect = PrefabAPI.InstantiateClone(root, "NarutoRasenshurikenBlast", false);
            blastEffect.SetActive(true);
            Object.Destroy(root);
            Content.CreateAndAddEffectDef(blastEffect);
        }
    }

    public class ChakraModelSpin : MonoBehaviour
    {
        public float speedMult = 1f;
        public float brightness = 1f; // chakra PULSE only — colors are untouched
        public float opacity = 0.62f; // translucent wind swirl
        public bool glow = true; // false: no halo (blade discs)
        public bool worldFlat = false; // hand-held: keep the anchor's world-up, not the bone's tilt
        public Color tint = Color.white; // Color.white = keep the model's own palette
        Color lastTint = new Color(-1, 0, 0, 0); // sentinel: differs from anything tintable
        public static Material GlowMaterial; // assigned by the loader
        Transform halo;
        Light glowLight;
        Material haloMat;
        [System.NonSerialized] public float form = 1f; // 1 = full jutsu, 0 = bare Rasengan
        [System.NonSerialized] public float alpha = 1f; // fade-out
        float lastAlpha = -1f; // sentinel: the first LateUpdate paints regardless
        Quaternion windBase = Quaternion.identity, discBase = Quaternion.identity;

        Transform wind, disc, core, shell1, shell2;
        Renderer[] rends;
        MaterialPropertyBlock mpb;
        float windAngle, discAngle, shell1Angle, shell2Angle, coreAngle;

        void Awake()
        {
            wind = transform.Find("Wind");
            disc = transform.Find("Disc");
            var r = transform.Find("Rasengan");
            if (r)
            {
                core = r.Find("RG_Core");
                shell1 = r.Find("RG_Shell1");
                shell2 = r.Find("RG_Shell2");
            }
            else
            {
                core = transform.Find("Rasengan/RG_Core") ?? FindDeep("RG_Core");
                shell1 = FindDeep("RG_Shell1");
                shell2 = FindDeep("RG_Shell2");
            }
            rends = GetComponentsInChildren<Renderer>(true);
            mpb = new MaterialPropertyBlock();
            // Blue glow halo: a sphere around the core with a point light, as the
            // visible chakra aura.
            if (glow && GlowMaterial)
            {
                var glowParent = r ? r : (core ? core.parent : transform);
                var haloGo = new GameObject("ChakraGlow");
                haloGo.transform.SetParent(glowParent, false);
                haloGo.transform.localScale = Vector3.one * 0.295f * 1.6f;
                var mf = haloGo.AddComponent<MeshFilter>();
                var sph = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                mf.sharedMesh = sph.GetComponent<MeshFilter>().sharedMesh;
                Object.Destroy(sph);
                var mr = haloGo.AddComponent<MeshRenderer>();
                haloMat = new Material(GlowMaterial);
                haloMat.SetColor("_Color", new Color(0.55f, 0.82f, 1f, 1f));
                haloMat.SetFloat("_Fresnel", 0f);
                haloMat.SetFloat("_Bands", 0f);
                haloMat.SetFloat("_Glow", 1f);
                haloMat.SetFloat("_GlowPower", 2.5f);
                haloMat.SetFloat("_Intensity", 0.28f);
                mr.sharedMaterial = haloMat;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                halo = haloGo.transform;
                glowLight = haloGo.AddComponent<Light>();
                glowLight.type = LightType.Point;
                glowLight.color = new Color(0.5f, 0.8f, 1f);
                glowLight.intensity = 1f;
                glowLight.shadows = LightShadows.None;
            }
            windAngle = Random.Range(0f, 360f);
            discAngle = Random.Range(0f, 360f);
        }

        void OnDestroy()
        {
            if (haloMat) Destroy(haloMat);
        }

        // Disables and removes every Light under the root.
        public static void NoLight(GameObject root)
        {
            if (!root) return;
            foreach (var l in root.GetComponentsInChildren<Light>(true))
            {
                l.enabled = false;
                Object.Destroy(l);
            }
        }

        Transform FindDeep(string n)
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t.name == n) return t;
            return null;
        }

        void LateUpdate()
        {
            // Per-part one-axis spins at different speeds, so the motion never
            // visibly loops.
            float dt = Time.deltaTime * speedMult;
            windAngle += 1500f * dt;
            discAngle += 950f * dt;
            shell1Angle += 720f * dt;
            shell2Angle += 520f * dt;
            coreAngle += 300f * dt;
            // Hand prop: orient the anchor to world-up every frame instead of the bone's pose.
            if (worldFlat) transform.rotation = Quaternion.identity;
            if (wind) wind.localRotation = Quaternion.Euler(0f, windAngle, 0f);
            if (wind) wind.localScale = Vector3.one * Mathf.Clamp01(form);
            if (disc) disc.localRotation = Quaternion.Euler(0f, discAngle, 0f);
            if (disc) disc.localScale = Vector3.one * Mathf.Clamp01(form * 1.15f);
            if (shell1) shell1.localRotation = Quaternion.Euler(0f, shell1Angle, 0f);
            if (shell2) shell2.localRotation = Quaternion.AngleAxis(-shell2Angle, new Vector3(1f, 1f, 0f).normalized);
            if (core) core.localRotation = Quaternion.AngleAxis(coreAngle, new Vector3(0f, 1f, 1f).normalized);
            if (halo)
            {
                // chakra-pulse: the halo breathes
                if (haloMat) haloMat.SetFloat("_Alpha", Mathf.Clamp01(alpha) * 0.8f
                    * (0.9f + 0.1f * Mathf.Sin(Time.time * 6f)));
                if (glowLight) { glowLight.range = Mathf.Max(0.5f, halo.lossyScale.x * 5f); glowLight.intensity = 1f * Mathf.Clamp01(alpha) * brightness; }
            }
            // Property blocks are only rewritten while alpha or tint change (or a tint is set).
            bool tintChanged = tint != lastTint;
            if (!Mathf.Approximately(alpha, lastAlpha) || tintChanged || tint != Color.white)
            {
                lastAlpha = alpha;
                bool needRepaint = tintChanged;
                lastTint = tint;
                foreach (var rend in rends)
                    if (rend && !(halo && rend.transform == halo))
                    {
                        rend.GetPropertyBlock(mpb);
                        mpb.SetFloat("_Alpha", Mathf.Clamp01(alpha) * opacity);
                        mpb.SetFloat("_Bright", brightness);
                        if (tint != Color.white || needRepaint)
                        {
                            // _Color is the swirl tint, _Mono a 0/1 switch
                            mpb.SetColor("_Color", tint);
                            mpb.SetFloat("_Mono", tint != Color.white ? 1f : 0f);
                        }
                        rend.SetPropertyBlock(mpb);
                    }
                // the halo material follows the same tint
                if (haloMat && tint != Color.white)
                    haloMat.SetColor("_Color", Color.Lerp(new Color(0.55f, 0.82f, 1f), tint, 0.85f));
                if (glowLight && tint != Color.white) glowLight.color = tint;
            }
        }
    }

    // Scales the flying ghost by the throw's charge, read from the projectile's
    // ProjectileDamage.force on the server and for predicted instances; remote
    // proxies use a mid size.
    public class RasenshurikenGhostSize : MonoBehaviour
    {
        Vector3 baseScale;
        bool hasBase, done;
        ProjectileGhostController ghost;

        void OnEnable() // re-anchor across pool reuse; re-enable re-resolves
        {
            done = false;
            if (hasBase) transform.localScale = baseScale;
        }

        void Update()
        {
            if (done) return;
            if (!hasBase) { baseScale = transform.localScale; hasBase = true; }
            if (!ghost) ghost = GetComponent<ProjectileGhostController>();
            var target = ghost ? (ghost.authorityTransform ? ghost.authorityTransform : ghost.predictionTransform) : null;
            if (!target) return; // not attached yet — keep polling
            done = true;
            var pc = target.GetComponent<ProjectileController>();
            var dmg = target.GetComponent<ProjectileDamage>();
            float t = (NetworkServer.active || (pc && pc.isPrediction)) && dmg
                ? Mathf.Clamp01(dmg.force) : 0.5f; // remote proxy: mid size
            transform.localScale = baseScale * Mathf.Lerp(1f, 2.4f, t);
        }
    }

    // Keeps the held disc behind the hand point, opposite the level forward
    // direction, lifted by the given amount.
    public class HeldBehind : MonoBehaviour
    {
        [System.NonSerialized] public Vector3 forward = Vector3.forward;
        [System.NonSerialized] public float diameter = 1f; // disc diameter — sets the offset
        [System.NonSerialized] public float lift; // disc centre above the bone

        void LateUpdate()
        {
            var anchor = transform.parent;
            if (!anchor) return;
            // level the aim for the offset: the disc never tilts, so it stays at the
            // player's back even as the aim changes.
            var f = Vector3.ProjectOnPlane(forward, Vector3.up);
            if (f.sqrMagnitude < 0.0001f) f = Vector3.forward;
            transform.position = anchor.position + Vector3.up * lift
                - f.normalized * (diameter * 0.32f);
        }
    }

    // Spins the wind sphere around its local up axis and drives its own
    // material instance's color, intensity, alpha, fresnel and bands.
    public class WindSpinner : MonoBehaviour
    {
        public float speed = 900f;
        public float intensity = 1.5f;
        public float fresnel;
        public float bands;
        [System.NonSerialized] public float alpha = 1f;
        [System.NonSerialized] public float groupAlpha = 1f;
        Material mat;
        Renderer rend;
        float angle;

        void Awake()
        {
            rend = GetComponent<Renderer>();
            // fresh material instance per sphere
            if (rend && rend.sharedMaterial)
            {
                mat = new Material(rend.sharedMaterial);
                rend.sharedMaterial = mat;
            }
            angle = Random.Range(0f, 360f);
        }

        void LateUpdate()
        {
            angle += speed * Time.deltaTime;
            transform.localRotation = Quaternion.Euler(0f, angle, 0f);
            if (mat)
            {
                mat.SetColor("_Color", new Color(0.72f, 0.9f, 1f, 1f));
                mat.SetFloat("_Intensity", intensity);
                mat.SetFloat("_Alpha", Mathf.Clamp01(alpha * groupAlpha) * 0.8f);
                mat.SetFloat("_Fresnel", fresnel);
                mat.SetFloat("_Bands", bands);
            }
        }

        void OnDestroy()
        {
            if (mat) Destroy(mat);
        }
    }
}
