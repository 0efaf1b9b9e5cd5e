using UnityEngine;
using RoR2;
using RoR2.Projectile;
using EntityStates;
using NarutoMod.Survivors.Naruto.Components;
using NarutoMod.Survivors.Naruto.Clones;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    /// <summary>
    /// Tailed-Beast Bomb: hold the form key; the ball forms over 0.5s between the hands, then charges
    /// further while held. Release → a short wind-up plays; then it's THROWN at the aim point as its own
    /// projectile. The ball is the SAME model as the TBB rasengan.
    /// </summary>
    public class TailedBeastBombCharge : BaseSkillState, IFormTechnique, IRooted
    {
        private const float FormTime = 0.5f;     // time for the ball to form
        private const float ReleaseDelay = 0.3f; // the ball hangs this long after the throw before it flies
        private const float Recovery = 0.8f;
        private readonly Hover hover = new Hover();

        private GameObject ball;
        private float charge;     // seconds held past formation
        private bool released, thrown, fired; // 'thrown' drives animation; 'fired' spawns the projectile
        private float thrownAt;  // fixedAge when released
        private Transform palmR;
        private Transform palmL;

        private float MaxCharge => Mathf.Max(0.2f, NarutoTuning.TbbChargeSeconds.Value);
        private float Frac => Mathf.Clamp01(charge / MaxCharge);

        public override void OnEnter()
        {
            base.OnEnter();
            PlayCrossfade("FullBody, Override", "TbbCharge", 0.15f);
            palmR = FindModelChild("RasenganPalm") ?? FindModelChild("HandR");
            palmL = FindModelChild("RasenganPalmL") ?? FindModelChild("HandL");
            ball = FormFx.TailedBeastOrb(null, true);
            Util.PlaySound("Play_voidman_m2_chargeUp", gameObject);
            if (characterMotor) { hover.Set(characterMotor, !characterMotor.isGrounded); }
        }

        private float Diameter(float frac) => NarutoTuning.TbbDiameter.Value * Mathf.Lerp(ReleaseDelay, 1f, frac);

        public override void Update()
        {
            base.Update();
            if (!ball || fired) { return; }
            float frac = Mathf.Max(0.05f, Frac) * Mathf.Clamp01(fixedAge / FormTime);
            ball.transform.localScale = Vector3.one * Diameter(frac) / 0.9f; // model radius 0.9
            Vector3 hip = (palmR && palmL)
                ? (palmR.position + palmL.position) * 0.5f
                : (characterBody ? characterBody.corePosition + Vector3.up * 1.2f : transform.position);
            Vector3 fwd = characterDirection ? characterDirection.forward : transform.forward;
            float throwT = thrown ? Mathf.Clamp01((fixedAge - thrownAt - 0.12f) / 0.18f) : 0f;
            Vector3 dir = Vector3.Slerp(Vector3.up, (fwd + Vector3.up * 0.15f).normalized, throwT);
            ball.transform.position = hip + dir * (Diameter(frac) * 0.5f + 0.05f);
            FormFx.LeakFx.SetOn(ball, Frac >= 1f ? ReleaseDelay : 1.3f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor && characterMotor.isGrounded) { hover.Release(); }
            if (!thrown)
            {
                if (isAuthority)
                {
                    if (!released && FormTech.Held(gameObject))
                    {
                        if (fixedAge >= FormTime && charge < MaxCharge
                            && RasenganCharge.PayCharge(gameObject, NarutoTuning.FormTechChakraPerSecond.Value, GetDeltaTime()))
                        {
                            charge = Mathf.Min(MaxCharge, charge + GetDeltaTime());
                        }
                    }
                    else { released = true; }
                    if (released && fixedAge >= FormTime) { Throw(); return; } // minimum: it still forms for FormTime
                }
                else
                {
                    charge = Mathf.Clamp(fixedAge - FormTime, 0f, MaxCharge);
                }
                // draw out on the cast
                var zoom = isAuthority ? NarutoCameraZoom.Of(gameObject) : null;
                if (zoom) { zoom.Set("tbb", 1f + 0.45f * Frac); }
            }
            else
            {
                // the throw takes a beat: the ball hangs above you while you wind up, then it goes
                if (!fired && fixedAge >= thrownAt + ReleaseDelay) { Fire(); }
                if (isAuthority && fixedAge >= thrownAt + Recovery) { outer.SetNextStateToMain(); }
            }
        }

        private void Throw()
        {
            thrown = true;
            thrownAt = fixedAge;
            PlayCrossfade("FullBody, Override", "TbbThrow", 0.08f);
        }

        private void Fire()
        {
            fired = true;
            Vector3 spawn = ball ? ball.transform.position
                : (characterBody ? characterBody.corePosition : transform.position);
            if (ball) { Destroy(ball); }
            ball = null;
            Util.PlaySound("Play_voidman_m2_shoot", gameObject);
            if (!isAuthority || !FormFx.tbbProjectile) { return; }
            Ray aim = GetAimRay();
            Vector3 aimed = aim.GetPoint(150f);
            if (Util.CharacterRaycast(gameObject, aim, out var hit, 150f,
                    LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
            {
                aimed = hit.point;
            }
            Vector3 dir = (aimed - spawn);
            if (dir.sqrMagnitude < 0.01f) { dir = aim.direction; }

            var chakra = NarutoClones.ChakraSource(gameObject);
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = FormFx.tbbProjectile,
                position = spawn,
                rotation = Util.QuaternionSafeLookRotation(dir.normalized),
                owner = gameObject,
                damage = damageStat * FormTech.MaxRasenganCoef(chakra)
                         * NarutoTuning.TbbDamageMult.Value * Mathf.Lerp(0.6f, 1f, Frac),
                force = Frac,
                crit = RollCrit(),
                damageTypeOverride = DamageTypeCombo.GenericSpecial,
                speedOverride = NarutoTuning.TbbSpeed.Value
            });
        }

        public override void OnExit()
        {
            if (thrown && !fired) { Fire(); } // interrupts: don't destroy what you've already cast
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.25f);
            if (ball) { Destroy(ball); }
            hover.Release();
            NarutoCameraZoom.Of(gameObject)?.Hold("tbb", 0.6f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
            => thrown ? InterruptPriority.Any : InterruptPriority.Skill;
    }

}
