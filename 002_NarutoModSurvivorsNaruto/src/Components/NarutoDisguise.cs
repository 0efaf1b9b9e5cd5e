using System.Collections.Generic;
using R2API.Networking;
using R2API.Networking.Interfaces;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.ContentManagement;
using SurvivorFramework.Forms;
using SurvivorFramework.Movement;
using SurvivorFramework.Resources;
using KinematicCharacterController;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace NarutoMod.Survivors.Naruto.Components
{
    // Transform: a hotkey turns the character into the body or pickup under the aim, otherwise a
    // random one. Networked so everybody sees it. Costs chakra. Using a primary, secondary or special
    // skill shatters it back with a smoke reveal.
    public class NarutoDisguise : MonoBehaviour
    {
        public enum Kind : byte { None, Body, Pickup }

        public Kind kind { get; private set; }
        public int index { get; private set; } = -1;
        public bool Disguised => kind != Kind.None;

        CharacterBody body;
        CharacterModel ownModel;
        bool hidingOwn;
        GameObject copy;
        Animator copyAnim;
        readonly HashSet<int> animParams = new();
        Vector3 offsetFromFeet;
        Quaternion relRot = Quaternion.identity;
        float itemLift;
        float spin;
        float targetRootSpeed = 1f;
        bool serverCloak;                       // pickup and monster disguises are cloaked
        readonly List<Material> ownedMats = new();

        static readonly string[] FallbackMonsters =
            { "LemurianBody", "BeetleBody", "ImpBody", "GolemBody", "BisonBody", "ClayBruiserBody" };

        void Awake() => body = GetComponent<CharacterBody>();

        void Start()
        {
            if (body) body.onSkillActivatedAuthority += OnSkillAuthority;
            var fc = GetComponent<FormController>();
            if (fc) fc.onFormChanged += (o, n) => { if (Disguised && body.hasEffectiveAuthority) RequestEnd(false); };
        }

        bool Owner => body && body.hasEffectiveAuthority && body.isPlayerControlled;

        void Update()
        {
            // died - clear remotely so nobody keeps seeing the corpse being a bush
            if (Disguised && body && body.healthComponent && !body.healthComponent.alive)
            {
                ApplyLocal(Kind.None, -1, false);
                return;
            }
            if (!Owner) return;
            var lu = LocalUserManager.GetFirstLocalUser();
            if (lu == null || lu.isUIFocused || lu.cachedBody != body || PauseManager.isPaused) return;
            if (!Input.GetKeyDown(NarutoTuning.InputDisguise.Value.MainKey)) return;

            if (Disguised) { RequestEnd(false); return; }
            // input priority: chakra charge and kunai charge own input while winding
            var chakra = GetComponent<NarutoChakraController>();
            if (chakra && (chakra.isCharging || chakra.skillLock > 0)) return;

            var pool = GetComponent<ResourcePool>();
            float cost = NarutoTuning.DisguiseCost.Value;
            if (!PickLook(out var k, out int idx)) return;
            if (pool && cost > 0f && !pool.TrySpend(cost))
            {
                Util.PlaySound("Play_UI_insufficient_funds", gameObject);
                return;
            }
            Send(k, idx, false);
        }

        void OnSkillAuthority(GenericSkill skill)
        {
            if (!Disguised || !body.skillLocator) return;
            var s = body.skillLocator;
            if (skill == s.primary || skill == s.secondary || skill == s.special)
                RequestEnd(true);
        }

        void RequestEnd(bool ambush) => Send(Kind.None, -1, ambush);

        // an attack made while disguised pops the body back
        public void BreakForAttack() { if (Disguised) RequestEnd(true); }

        void Send(Kind k, int idx, bool ambush)
        {
            if (NetworkServer.active)
                ServerApply(body, k, idx, ambush);
            else
            {
                ApplyLocal(k, idx, true);
                new DisguiseMessage(body.netId, k, idx, ambush).Send(R2API.Networking.NetworkDestination.Server);
            }
        }

        // ---------------------------------------------------------------- target

        bool PickLook(out Kind k, out int idx)
        {
            k = Kind.None; idx = -1;
            if (body.inputBank)
            {
                var hits = Physics.RaycastAll(body.inputBank.GetAimRay(),
                    NarutoTuning.DisguiseTargetRange.Value, -1, QueryTriggerInteraction.Collide);
                System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
                foreach (var h in hits)
                {
                    if (!h.collider || h.collider.transform.IsChildOf(transform)) continue;
                    // through a wall stops the ray
                    var hb = h.collider.GetComponent<HurtBox>();
                    if (hb && hb.healthComponent)
                    {
                        var tb = hb.healthComponent.body;
                        if (!tb || tb == body || !UsableBody(tb.bodyIndex)) continue;
                        k = Kind.Body; idx = (int)tb.bodyIndex;
                        return true;
                    }
                    var pu = h.collider.GetComponentInParent<GenericPickupController>();
                    if (pu && UsablePickup(pu.pickupIndex))
                    {
                        k = Kind.Pickup; idx = pu.pickupIndex.value;
                        return true;
                    }
                    if (!h.collider.isTrigger && ((1 << h.collider.gameObject.layer) & LayerIndex.world.mask) != 0)
                        break;
                }
            }
            return PickRandom(out k, out idx);
        }

        // "otherwise picks from the enemy or survivors" - one of all three categories the doc lists
        bool PickRandom(out Kind k, out int idx)
        {
            k = Kind.None; idx = -1;
            for (int attempt = 0; attempt < 12; attempt++)
            {
                int c = Random.Range(0, 3);
                if (c == 0)
                {
                    var bi = RandomMonster();
                    if (bi != BodyIndex.None && UsableBody(bi)) { k = Kind.Body; idx = (int)bi; return true; }
                }
                else if (c == 1)
                {
                    var list = new List<BodyIndex>();
                    foreach (var def in SurvivorCatalog.allSurvivorDefs)
                    {
                        if (!def || def.hidden || !def.bodyPrefab) continue;
                        // no disguise-as-disguiser chains
                        if (def.bodyPrefab.GetComponent<NarutoDisguise>()) continue;
                        var bi = BodyCatalog.FindBodyIndex(def.bodyPrefab);
                        if (UsableBody(bi)) list.Add(bi);
                    }
                    if (list.Count > 0) { k = Kind.Body; idx = (int)list[Random.Range(0, list.Count)]; return true; }
                }
                else
                {
                    var list = new List<PickupIndex>();
                    foreach (var def in ItemCatalog.allItemDefs)
                    {
                        if (!def || def.hidden || !def.pickupModelPrefab) continue;
                        // white, green, red and boss - no lunar, no void, no untiered
                        if (def.tier != ItemTier.Tier1 && def.tier != ItemTier.Tier2
                            && def.tier != ItemTier.Tier3 && def.tier != ItemTier.Boss) continue;
                        var pi = PickupCatalog.FindPickupIndex(def.itemIndex);
                        if (UsablePickup(pi)) list.Add(pi);
                    }
                    if (list.Count > 0) { k = Kind.Pickup; idx = list[Random.Range(0, list.Count)].value; return true; }
                }
            }
            return false;
        }

        static BodyIndex RandomMonster()
        {
            // stage monster table is the honest source of "enemies" - contains shared instances,
            // so never mutate it
            var table = ClassicStageInfo.instance ? ClassicStageInfo.instance.monsterSelection : null;
            if (table != null && table.Count > 0)
            {
                for (int tryIdx = 0; tryIdx < 6; tryIdx++)
                {
                    var dir = table.Evaluate(Random.value);
                    var master = dir != null && dir.spawnCard && dir.spawnCard.prefab
                        ? dir.spawnCard.prefab.GetComponent<CharacterMaster>() : null;
                    var prefab = master ? master.bodyPrefab : null;
                    var cb = prefab ? prefab.GetComponent<CharacterBody>() : null;
                    if (cb && !cb.isChampion) return BodyCatalog.FindBodyIndex(prefab);
                }
            }
            return BodyCatalog.FindBodyIndex(FallbackMonsters[Random.Range(0, FallbackMonsters.Length)]);
        }

        internal static bool UsableBody(BodyIndex bi)
        {
            var pref = BodyCatalog.GetBodyPrefab(bi);
            if (!pref || pref.GetComponent<NarutoDisguise>() || pref.name.StartsWith("NarutoClone")) return false;
            var ml = pref.GetComponent<ModelLocator>();
            return ml && ml.modelTransform && ml.modelTransform.GetComponentInChildren<Renderer>(true);
        }

        internal static bool UsablePickup(PickupIndex pi)
        {
            var def = pi.isValid ? PickupCatalog.GetPickupDef(pi) : null;
            return def != null && (def.displayPrefab || (def.displayPrefabReference != null && def.displayPrefabReference.RuntimeKeyIsValid()));
        }

        // ---------------------------------------------------------------- apply

        // server: validates the request, cloaks pickup and monster disguises, arms the ambush bonus
        // and relays the result to every client
        internal static void ServerApply(CharacterBody body, Kind k, int idx, bool ambush)
        {
            if (!NetworkServer.active || !body) return;
            var dis = body.GetComponent<NarutoDisguise>();
            if (!dis) return;
            if (k == Kind.Body && (idx < 0 || idx >= BodyCatalog.bodyCount || !UsableBody((BodyIndex)idx))) return;
            if (k == Kind.Pickup && (idx < 0 || idx >= PickupCatalog.pickupCount || !UsablePickup(new PickupIndex(idx))))
                return;

            bool wantsCloak = k == Kind.Pickup || (k == Kind.Body && !IsSurvivorBody((BodyIndex)idx));
            bool hasCloak = body.HasBuff(RoR2Content.Buffs.Cloak);
            if (wantsCloak && !dis.serverCloak)
            {
                body.AddBuff(RoR2Content.Buffs.Cloak);
                dis.serverCloak = true;
            }
            else if (!wantsCloak && dis.serverCloak)
            {
                if (hasCloak) body.RemoveBuff(RoR2Content.Buffs.Cloak);
                dis.serverCloak = false;
            }
            if (k == Kind.None && ambush && dis.Disguised)
                ambushUntil[body] = Time.time + NarutoTuning.DisguiseAmbushWindow.Value;

            dis.ApplyLocal(k, idx, true);
            new DisguiseMessage(body.netId, k, idx, false).Send(R2API.Networking.NetworkDestination.Clients);
        }

        internal static bool IsSurvivorBody(BodyIndex bi)
            => SurvivorCatalog.GetSurvivorIndexFromBodyIndex(bi) != SurvivorIndex.None;

        internal static void InstallHooks()
        {
            NetworkingAPI.RegisterMessageType<DisguiseMessage>();
            // copy's transform must be written AFTER the model locator has moved the model
            On.RoR2.ModelLocator.UpdateModelTransform += (orig, self, dt) =>
            {
                orig(self, dt);
                var d = self ? self.GetComponent<NarutoDisguise>() : null;
                if (d && d.copy) d.Place(dt);
            };
            // ambush: a hit landed within the window after breaking the disguise hits harder
            On.RoR2.HealthComponent.TakeDamage += (orig, self, info) =>
            {
                if (NetworkServer.active && info != null && info.attacker && ambushUntil.Count > 0)
                {
                    var ab = info.attacker.GetComponent<CharacterBody>();
                    if (ab && ambushUntil.TryGetValue(ab, out float until))
                    {
                        ambushUntil.Remove(ab);
                        if (Time.time <= until && self && self.body && self.body.teamComponent && ab.teamComponent
                            && self.body.teamComponent.teamIndex != ab.teamComponent.teamIndex)
                        {
                            info.damage *= 1f + NarutoTuning.DisguiseAmbushBonus.Value;
                            info.damageColorIndex = DamageColorIndex.WeakPoint;
                        }
                    }
                }
                orig(self, info);
            };
            Run.onRunDestroyGlobal += _ => ambushUntil.Clear();
        }

        static readonly Dictionary<CharacterBody, float> ambushUntil = new();

        internal void ApplyLocal(Kind k, int idx, bool smoke)
        {
            if (k == kind && idx == index) return;
            bool wasDisguised = Disguised;
            kind = k;
            index = idx;
            DestroyCopy();
            if (k != Kind.None) BuildCopy();
            SetOwnHidden(Disguised && copy);
            UpdateCamera();
            // smoke reveal - doc: "a 0.5 second time delay to reveal himself with a smoke effect"
            if (smoke && (wasDisguised || Disguised) && body)
            {
                var smokeEffect = Clones.NarutoClones.Smoke();
                if (smokeEffect) EffectManager.SpawnEffect(smokeEffect, new EffectData { origin = body.corePosition, scale = 2.2f }, false);
                Util.PlaySound("Play_bandit2_shift_exit", gameObject);
            }
        }

        // ---------------------------------------------------------------- camera

        // disguised as a big target means the third-person camera sits in the wrong place - scale
        // its ideal offset so the shot matches the body's actual size
        void UpdateCamera()
        {
            var ctp = body ? body.GetComponent<CameraTargetParams>() : null;
            if (!ctp) return;
            if (camOverride) { ctp.RemoveParamsOverride(camHandle, 0.4f); camOverride = false; }
            if (!Owner || kind != Kind.Body || !ctp.cameraParams) return;
            var pref = BodyCatalog.GetBodyPrefab((BodyIndex)index);
            float scale = pref ? Height(pref) / Mathf.Max(0.5f, Height(gameObject)) : 1f;
            if (scale <= 1.2f) return;
            scale = Mathf.Min(scale, 6f);
            var data = ctp.cameraParams.data;
            data.idealLocalCameraPos = data.idealLocalCameraPos.value * scale;
            data.pivotVerticalOffset = data.pivotVerticalOffset.value * scale;
            camHandle = ctp.AddParamsOverride(
                new CameraTargetParams.CameraParamsOverrideRequest { cameraParamsData = data, priority = 0.5f }, 0.4f);
            camOverride = true;
        }

        static float Height(GameObject o)
        {
            var cap = o.GetComponent<CapsuleCollider>();
            if (cap) return cap.height * o.transform.lossyScale.y;
            var sp = o.GetComponent<SphereCollider>();
            if (sp) return sp.radius * 2f * o.transform.lossyScale.y;
            return 1.8f;
        }

        void SetOwnHidden(bool hide)
        {
            if (!ownModel && body && body.modelLocator && body.modelLocator.modelTransform)
                ownModel = body.modelLocator.modelTransform.GetComponent<CharacterModel>();
            if (!ownModel || hide == hidingOwn) return;
            hidingOwn = hide;
            // invisibility hides renderers without hurting target priority - exactly what a disguise is
            ownModel.invisibilityCount = hide ? ownModel.invisibilityCount + 1 : Mathf.Max(0, ownModel.invisibilityCount - 1);
        }

        // ---------------------------------------------------------------- copy

        void BuildCopy()
        {
            GameObject src = null;
            if (kind == Kind.Body)
            {
                var pref = BodyCatalog.GetBodyPrefab((BodyIndex)index);
                var ml = pref ? pref.GetComponent<ModelLocator>() : null;
                if (!ml || !ml.modelTransform) return;
                src = ml.modelTransform.gameObject;
                // keep both the offset and the authored rotation relative to the body root - model
                // prefabs almost never share the body's transform (-90 pitch, +180 yaw are common)
                var root = pref.transform;
                var mt = ml.modelTransform;
                var local = root.InverseTransformPoint(mt.position);
                relRot = Quaternion.Inverse(root.rotation) * mt.rotation;
                offsetFromFeet = local - FeetLocal(pref);
                // the model source has no CharacterBody of its own to supply scale/speed calibration
                var pb = pref.GetComponent<CharacterBody>();
                targetRootSpeed = pb && pb.mainRootSpeed > 0.01f ? pb.mainRootSpeed : 1f;
            }
            else
            {
                var def = PickupCatalog.GetPickupDef(new PickupIndex(index));
                if (def == null) return;
                if (def.displayPrefabReference != null && def.displayPrefabReference.RuntimeKeyIsValid())
                {
                    try
                    {
                        AsyncOperationHandle<GameObject> h = Addressables.LoadAssetAsync<GameObject>(def.displayPrefabReference.RuntimeKey);
                        src = h.WaitForCompletion();
                    }
                    catch (System.Exception e) { Log.Warning($"[Disguise] pickup prefab load failed: {e.Message}"); }
                }
                if (!src) src = def.displayPrefab;
                if (!src) return;
            }

            // child into a disabled holder before copying: the copy must never be active while it
            // still carries any component - OnEnable -> ItemDisplay.Awake would hit the new parent's
            // CharacterModel and NRE
            var holder = new GameObject("NarutoDisguiseHolder");
            holder.SetActive(false);
            var c = Object.Instantiate(src, holder.transform, false);
            if (kind == Kind.Body)
                // the model is unparented below - carry over the world scale it had under its body
                c.transform.localScale = src.transform.lossyScale;
            Strip(c);
            c.transform.SetParent(null, false);
            Object.Destroy(holder);
            c.name = "NarutoDisguise";
            copy = c;
            copyAnim = c.GetComponentInChildren<Animator>();
            animParams.Clear();
            if (copyAnim)
            {
                copyAnim.fireEvents = false;
                copyAnim.applyRootMotion = true;
                // root motion writes the copy's OWN transform - would undo Place()'s write after
                // ModelLocator's frame. The sink lets the animator run it and throws away position.
                copyAnim.gameObject.AddComponent<NarutoRootMotionSink>();
                copyAnim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            }
            var cm = c.GetComponent<CharacterModel>();
            if (cm) cm.enabled = false;
            var msc = c.GetComponent<ModelSkinController>();
            if (msc) msc.enabled = false;
            c.SetActive(true);

            if (kind == Kind.Body)
            {
                // the base model renderer often ships enabled=false waiting for a skin to pick it -
                // and sets no material until then. Hide it until the skin lands instead of showing
                // an unshaded white mesh.
                var orig = new Dictionary<Renderer, bool>();
                foreach (var r in c.GetComponentsInChildren<Renderer>(true))
                {
                    if (r is ParticleSystemRenderer) continue;
                    orig[r] = r.enabled;
                    r.enabled = false;
                }
                StartCoroutine(FinishBodyCopy(c, orig));
            }
            else InitAnimParams();
            if (kind == Kind.Pickup)
            {
                // every pickup prefab has its own authored transform (scale can be 0.02-0.5,
                // orientation anything) - normalize to a fixed size and mount it upright on the feet
                var bounds = new Bounds();
                bool have = false;
                foreach (var r in c.GetComponentsInChildren<Renderer>())
                {
                    if (r is ParticleSystemRenderer) continue;
                    if (!have) { bounds = r.bounds; have = true; }
                    else bounds.Encapsulate(r.bounds);
                }
                float longest = have ? Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z) : 1f;
                if (longest > 0.01f) c.transform.localScale *= NarutoTuning.DisguiseItemSize.Value / longest;
                // the item hovers at an appropriate distance above his feet
                itemLift = NarutoTuning.DisguiseItemSize.Value * 0.5f + 0.25f;
            }
            Place(0f);
        }

        void InitAnimParams()
        {
            animParams.Clear();
            if (!copyAnim || !copyAnim.runtimeAnimatorController) return;
            foreach (var p in copyAnim.parameters) animParams.Add(p.nameHash);
            SetF("aimPitchCycle", 0.5f);
            SetF("aimYawCycle", 0.5f);
        }

        // Materials that still print (PRINT_CUTOFF or _PrintOn) would leave the copy dissolved -
        // swap in an owned copy with printing turned off. Owned copies are destroyed with the copy.
        Material NoPrint(Material m)
        {
            if (!m) return m;
            bool keywordOn = m.IsKeywordEnabled("PRINT_CUTOFF");
            bool variantPrint = m.HasProperty("_PrintOn") && m.GetFloat("_PrintOn") > 0.5f;
            if (!keywordOn && !variantPrint) return m;
            var n = new Material(m) { name = m.name + " (disguise)" };
            n.DisableKeyword("PRINT_CUTOFF");
            if (n.HasProperty("_PrintOn")) n.SetFloat("_PrintOn", 0f);
            if (n.HasProperty("_SliceHeight")) n.SetFloat("_SliceHeight", 1000f);
            ownedMats.Add(n);
            return n;
        }

        // missing or unsupported shaders render magenta
        static bool BadMaterial(Material m)
            => !m || !m.shader || m.shader.name == "Hidden/InternalErrorShader" || !m.shader.isSupported;

        System.Collections.IEnumerator FinishBodyCopy(GameObject c, Dictionary<Renderer, bool> orig)
        {
            var cm = c.GetComponent<CharacterModel>();
            var msc = c.GetComponent<ModelSkinController>();
            // apply the body's own skin so the copy gets its real materials
            if (cm && msc && msc.skins != null && msc.skins.Length > 0 && msc.skins[0])
            {
                var e = msc.skins[0].ApplyAsync(c, new List<AssetReferenceT<Material>>(),
                    new List<AssetReferenceT<Mesh>>(), AsyncReferenceHandleUnloadType.Preload);
                while (true)
                {
                    bool more;
                    try { more = e.MoveNext(); }
                    catch (System.Exception ex)
                    {
                        Log.Warning($"[Disguise] skin apply failed on {c.name}: {ex.Message}");
                        break;
                    }
                    if (!more) break;
                    yield return e.Current;
                    if (copy != c) yield break;
                }
            }
            if (copy != c || !c) yield break;
            // the skin may leave avatar and animator controller unset - load them from the
            // skin controller's references
            if (copyAnim && msc)
            {
                try
                {
                    if (!copyAnim.avatar && msc.avatarRef != null)
                    {
                        msc.avatarRef.LoadAsync();
                        copyAnim.avatar = msc.avatarRef.WaitForCompletion();
                    }
                    if (!copyAnim.runtimeAnimatorController && msc.animatorControllerRef != null)
                    {
                        msc.animatorControllerRef.LoadAsync();
                        copyAnim.runtimeAnimatorController = msc.animatorControllerRef.WaitForCompletion();
                    }
                }
                catch (System.Exception e) { Log.Warning($"[Disguise] animator load failed on {c.name}: {e.Message}"); }
            }
            var handled = new HashSet<Renderer>();
            if (cm)
            {
                foreach (var i in cm.baseRendererInfos)
                {
                    if (!i.renderer) continue;
                    var m = i.defaultMaterial;
                    // a default material may only be given by address - resolve it here so the copy
                    // is never null-fed
                    if (!m && i.defaultMaterialAddress != null && i.defaultMaterialAddress.RuntimeKeyIsValid())
                    {
                        try { m = Addressables.LoadAssetAsync<Material>(i.defaultMaterialAddress.RuntimeKey).WaitForCompletion(); }
                        catch { }
                    }
                    handled.Add(i.renderer);
                    if (BadMaterial(m)) { i.renderer.enabled = false; continue; }
                    i.renderer.sharedMaterial = NoPrint(m);
                    i.renderer.shadowCastingMode = i.defaultShadowCastingMode;
                    i.renderer.enabled = true;
                }
            }
            // renderers the model doesn't list get their original enabled state back, as long as
            // every material they carry can be drawn
            foreach (var pair in orig)
            {
                var r = pair.Key;
                if (!r || handled.Contains(r)) continue;
                bool show = pair.Value && r.sharedMaterials.Length > 0;
                foreach (var m in r.sharedMaterials)
                    if (BadMaterial(m)) { show = false; break; }
                r.enabled = show;
                if (show)
                {
                    var mats = r.sharedMaterials;
                    for (int mi = 0; mi < mats.Length; mi++) mats[mi] = NoPrint(mats[mi]);
                    r.sharedMaterials = mats;
                }
            }
            InitAnimParams();
        }

        // ---------------------------------------------------------------- layout

        // the collider's authored offset gives where the body's feet are relative to its root
        static Vector3 FeetLocal(GameObject prefab)
        {
            var cap = prefab.GetComponent<CapsuleCollider>();
            if (cap) return cap.center - Vector3.up * (cap.height * 0.5f);
            var sp = prefab.GetComponent<SphereCollider>();
            if (sp) return sp.center - Vector3.up * sp.radius;
            return Vector3.down;
        }

        // DestroyImmediate anything but what the model genuinely needs for mesh + animation, so the
        // copy never wakes up with gameplay components. Passes because a component another one
        // requires (RequireComponent) can only go once the requiring one is gone.
        public static void StripCopy(GameObject c) => Strip(c);
        static void Strip(GameObject c)
        {
            for (int pass = 0; pass < 6; pass++)
            {
                bool more = false;
                foreach (var m in c.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    if (!m || m is ChildLocator or CharacterModel or ModelSkinController) continue;
                    if (m.GetType().Name.Contains("DynamicBone")) continue;
                    if (DependedOn(m)) { more = true; continue; }
                    Object.DestroyImmediate(m);
                }
                if (!more) break;
            }
            foreach (var j in c.GetComponentsInChildren<Joint>(true)) Object.DestroyImmediate(j);
            foreach (var col in c.GetComponentsInChildren<Collider>(true)) Object.DestroyImmediate(col);
            foreach (var rb in c.GetComponentsInChildren<Rigidbody>(true)) Object.DestroyImmediate(rb);
        }

        static bool DependedOn(Component target)
        {
            System.Type t = target.GetType();
            foreach (var other in target.GetComponents<MonoBehaviour>())
            {
                if (!other || other == target) continue;
                foreach (RequireComponent req in other.GetType().GetCustomAttributes(typeof(RequireComponent), true))
                    if ((req.m_Type0 != null && req.m_Type0.IsAssignableFrom(t)) ||
                        (req.m_Type1 != null && req.m_Type1.IsAssignableFrom(t)) ||
                        (req.m_Type2 != null && req.m_Type2.IsAssignableFrom(t)))
                        return true;
            }
            return false;
        }

        void SetF(string name, float v)
        {
            int h = Animator.StringToHash(name);
            if (animParams.Contains(h)) copyAnim.SetFloat(h, v);
        }
        void SetB(string name, bool v)
        {
            int h = Animator.StringToHash(name);
            if (animParams.Contains(h)) copyAnim.SetBool(h, v);
        }

        void LateUpdate()
        {
            if (!copy) return;
            if (copyAnim && animParams.Count > 0 && body)
            {
                var vel = body.characterMotor ? body.characterMotor.velocity : Vector3.zero;
                var local = Quaternion.Inverse(BaseRotation()) * vel;
                float speed = Mathf.Max(1f, body.moveSpeed);
                bool moving = new Vector2(local.x, local.z).magnitude > 0.5f;
                bool grounded = !body.characterMotor || body.characterMotor.isGrounded;
                var wk = GetComponent<SurfaceWalker>();
                if (wk && wk.onWall) grounded = true;   // wall-grounded must read grounded
                SetB("isMoving", moving);
                SetB("isGrounded", grounded);
                SetB("isSprinting", body.isSprinting);
                SetF("walkSpeed", speed);
                // class run/walk/sprint clips are authored for their own movespeed vs their own
                // gait scale - the copy's own scale counts too, since it is rendered bigger or
                // smaller by exactly that factor
                float copyScale = copy.transform.localScale.x > 0.001f ? copy.transform.localScale.x : 1f;
                SetF("mainRootPlaybackRate", speed / (targetRootSpeed * copyScale));
                SetF("forwardSpeed", local.z / speed);
                SetF("rightSpeed", local.x / speed);
                SetF("upSpeed", vel.y);
            }
        }

        Quaternion BaseRotation()
        {
            var ml = body ? body.modelLocator : null;
            var t = ml ? (ml.modelBaseTransform ? ml.modelBaseTransform : ml.modelTransform) : null;
            if (t) return t.rotation;
            return Quaternion.LookRotation(body && body.characterDirection ? body.characterDirection.forward : transform.forward, Vector3.up);
        }

        // one path for building the copy and the post-ModelLocator write, so the copy always sits
        // where the body is
        void Place(float dt)
        {
            if (!copy || !body) return;
            var rot = BaseRotation();
            var feet = body.footPosition;
            if (kind == Kind.Body)
            {
                copy.transform.SetPositionAndRotation(feet + rot * offsetFromFeet, rot * relRot);
            }
            else
            {
                spin += dt * 60f;
                float bob = Mathf.Sin(Time.time * 2f) * 0.08f;
                var up = rot * Vector3.up;
                copy.transform.SetPositionAndRotation(
                    feet + up * (itemLift + bob), rot * Quaternion.Euler(0f, spin, 0f));
            }
        }

        void DestroyCopy()
        {
            if (copy) Object.Destroy(copy);
            foreach (var m in ownedMats) if (m) Object.Destroy(m);
            ownedMats.Clear();
            copy = null;
            copyAnim = null;
            animParams.Clear();
        }

        bool camOverride;
        CameraTargetParams.CameraParamsOverrideHandle camHandle;

        void OnDisable()
        {
            if (camOverride)
            {
                var ctp = GetComponent<CameraTargetParams>();
                if (ctp) ctp.RemoveParamsOverride(camHandle, 0f);
                camOverride = false;
            }
            DestroyCopy();
            SetOwnHidden(false);
            kind = Kind.None;
            index = -1;
        }

        void OnDestroy()
        {
            DestroyCopy();
            if (body) body.onSkillActivatedAuthority -= OnSkillAuthority;
            ambushUntil.Remove(body);
        }
    }
}
