using EntityStates;
using NarutoMod.Survivors.Naruto.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
namespace NarutoMod.Survivors.Naruto.SkillStates
{
    // Hold the technique: clone puppets form around you, each holding a small
    // rasengan. Charge while held, release, and the real ball and every
    // clone's ball fire together at the aim point.
    public class SixPathsBarrage : BaseSkillState, IFormTechnique, IRooted
    {
        private const float FormTime = 0.55f, ReleaseDelay = 0.16f, Recovery = 0.9f;
        private readonly Hover hover = new Hover();
        private GameObject held;
        private GameObject[] clonesHeld;
        private FormFx.Puppet[] clones;
        private float charge;
        private bool released, thrown, fired, fullBody;
        private float thrownAt;
        private float MaxCharge => Mathf.Max(0.2f, NarutoTuning.SpBarrageChargeSeconds.Value);
        private float Frac => Mathf.Clamp01(charge / MaxCharge);
        private int Count => Mathf.Clamp(NarutoTuning.SpBarrageClones.Value, 0, 8);
        public override void OnEnter()
        {
            base.OnEnter();
            PlayCrossfade("RightArm, Override", "RasenganRaise", 0.15f);
            held = RasenshurikenVisuals.SpawnHeld(FindModelChild("RasenganPalm") ?? FindModelChild("HandR") ?? transform);
            Util.PlaySound("Play_mage_m2_charge", gameObject);
            if (characterMotor) hover.Set(characterMotor, !characterMotor.isGrounded);
            int n = Count;
            clones = new FormFx.Puppet[n];
            clonesHeld = new GameObject[n];
            Vector3 fwd = characterDirection ? characterDirection.forward : transform.forward;
            fwd.y = 0f; fwd.Normalize();
            for (int i = 0; i < n; i++)
            {
                float angle = n == 1 ? 180f : Mathf.Lerp(-130f, 130f, i / (float)(n - 1)) + 180f; //* fanned out around the back
                Vector3 dir = Quaternion.Euler(0f, angle, 0f) * fwd;
                float dist = 3.2f + 0.8f * (i % 2); //* alternate depth
                var puppet = FormFx.SpawnPuppet(characterBody,
                    characterBody.footPosition + dir * dist, fwd,
                    characterMotor && !characterMotor.isGrounded);
                clones[i] = puppet;
                if (!puppet) continue;
                puppet.Pose("RightArm, Override", "RasenganRaise", 0.1f);
                var ball = RasenshurikenVisuals.SpawnHeld(puppet.Child("RasenganPalm")
                                                          ?? puppet.Child("HandR") ?? puppet.transform);
                foreach (var spin in ball ? ball.GetComponentsInChildren<NarutoMod.ChakraModelSpin>()
                                          : new NarutoMod.ChakraModelSpin[0])
                    spin.tint = FormFx.BeastTints[i];
                foreach (var l in ball ? ball.GetComponentsInChildren<Light>() : new Light[0])
                    Destroy(l);
                clonesHeld[i] = ball;
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!thrown)
            {
                if (isAuthority)
                {
                    if (!released && FormTech.Held(gameObject))
                    {
                        if (fixedAge >= FormTime && charge < MaxCharge
                            && RasenganCharge.PayCharge(gameObject, NarutoTuning.FormTechChakraPerSecond.Value, GetDeltaTime()))
                            charge = Mathf.Min(MaxCharge, charge + GetDeltaTime());
                    }
                    else released = true;
                    if (released && fixedAge >= FormTime) { Throw(); return; }
                }
                else charge = Mathf.Clamp(fixedAge - FormTime, 0f, MaxCharge); //* remote: estimate the charge from age
                float form = Mathf.Clamp01(fixedAge / FormTime);
                float scale = Mathf.Lerp(0.35f, 1f, form) * (1f + 1.8f * Frac);
                RasenshurikenVisuals.SetHeldSize(held, scale, form);
                if (clonesHeld != null) //* small rasengans, size tracks charge
                    foreach (var ball in clonesHeld)
                        RasenshurikenVisuals.SetHeldSize(ball, scale * 0.85f, form);
                Vector3 fwd = characterDirection ? characterDirection.forward : transform.forward;
                fwd.y = 0f; //* puppets turn to face the aim
                if (clones != null && fwd.sqrMagnitude > 0.001f)
                    foreach (var c in clones)
                        if (c) c.transform.rotation = Quaternion.Slerp(c.transform.rotation, Quaternion.LookRotation(AimFlat()), 0.2f);
                var zoom = isAuthority ? NarutoCameraZoom.Of(gameObject) : null;
                if (zoom) zoom.Set("barrage", 1.45f);
            }
            else
            {
                if (!fired && fixedAge >= thrownAt + ReleaseDelay) Fire();
                if (isAuthority && fixedAge >= thrownAt + Recovery) outer.SetNextStateToMain();
            }
        }
        private Vector3 AimFlat() //* the clones' own compass: where you point
        {
            Vector3 fwd = GetAimRay().direction;
            fwd.y = 0f;
            return fwd.sqrMagnitude > 0.0001f ? fwd.normalized : transform.forward;
        }
        private void Throw()
        {
            thrown = true; thrownAt = fixedAge;
            PlayCrossfade("RightArm, Override", "BufferEmpty", 0.1f);
            Vector3 vel = characterMotor ? characterMotor.velocity : Vector3.zero;
            vel.y = 0f;
            fullBody = vel.magnitude < 1.5f && isGrounded;
            PlayCrossfade(fullBody ? "FullBody, Override" : "Gesture, Override", "RasenshurikenThrow", 0.08f);
            if (clones != null) foreach (var c in clones) if (c)
            {
                c.Pose("RightArm, Override", "BufferEmpty", 0.08f);
                c.Pose("FullBody, Override", "RasenshurikenThrow", 0.08f);
            }
        }
        private void Fire()
        {
            fired = true;
            Util.PlaySound("HenryBombThrow", gameObject);
            var aim = GetAimRay();
            Vector3 aimPoint = aim.GetPoint(120f);
            if (Util.CharacterRaycast(gameObject, aim, out var aimHit, 120f,
                LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
                aimPoint = aimHit.point;
            var origins = new System.Collections.Generic.List<Vector3>();
            if (clonesHeld != null)
                foreach (var ball in clonesHeld)
                    origins.Add(ball && ball.transform.childCount > 0
                        ? ball.transform.GetChild(0).position : transform.position);
            if (held) Destroy(held);
            held = null;
            if (clonesHeld != null)
                foreach (var ball in clonesHeld)
                    if (ball) Destroy(ball);
            clonesHeld = null;
            if (!isAuthority) return;
            float dmg = damageStat * Mathf.Lerp(NarutoTuning.RasenshurikenTickDamageMin.Value,
                    NarutoTuning.RasenshurikenTickDamageMax.Value, Frac) * NarutoTuning.SpBarrageDamageMult.Value;
            bool crit = RollCrit();
            void Shoot(GameObject prefab, Vector3 from)
            {
                if (!prefab) return;
                Vector3 d = aimPoint - from;
                if (d.sqrMagnitude < 0.01f) d = aim.direction;
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = prefab, position = from,
                    rotation = Util.QuaternionSafeLookRotation(d.normalized),
                    owner = gameObject, damage = dmg, force = Frac,
                    crit = crit, damageTypeOverride = DamageTypeCombo.GenericSpecial,
                    speedOverride = NarutoTuning.RasenshurikenSpeed.Value
                });
            }
            Shoot(RasenshurikenVisuals.projectilePrefab, aim.origin); //* the real ball
            for (int i = 0; i < origins.Count; i++) //* then one from each clone's ball
                Shoot(FormFx.beastProjectiles[i % 8] ?? RasenshurikenVisuals.projectilePrefab, origins[i]);
        }
        public override void OnExit()
        {
            if (thrown && !fired) Fire();
            if (thrown)
                PlayCrossfade(fullBody ? "FullBody, Override" : "Gesture, Override", "BufferEmpty", 0.3f);
            else PlayCrossfade("RightArm, Override", "BufferEmpty", 0.15f);
            if (held) Destroy(held);
            if (clonesHeld != null) foreach (var c in clonesHeld) if (c) Destroy(c);
            if (clones != null) foreach (var c in clones) if (c) c.Dispel();
            hover.Release();
            NarutoCameraZoom.Of(gameObject)?.Hold("barrage", 0.8f);
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority() =>
            thrown ? InterruptPriority.Any : InterruptPriority.Skill;
    }
}
