/*
 * Runs the held Tailed Beast Ball as a rooted entity state. On entry a ball visual is spawned, and
 * each frame Update scales it and places it in front of the mouth. Fixed updates pay chakra per
 * tick to build charge until the button is let go. Release starts the throw animation, and a fixed
 * delay later Fire swaps the visual for a projectile. MakeBall, MouthPoint, FireBomb and
 * FullDiameter are static so that the barrage state reuses the same orb, placement and launch.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    /// <summary>Tailed Beast Ball — forming at the mouth, held until released, then hurled (power scales with hold).</summary>
    public class KuramaBeastBomb : KuramaAvatarSkill, IRooted
    {
        private const float FormLen = 2.0333333f;   // Tail_Beast_Ball_Form animation length
        private const float LoopLen = 1.4666667f;   // Beast_Ball_Loop_Idle_Float length (per loop)
        private const float ReleaseLen = 1.3666667f;   // Tail_Beast_Ball_Release animation length
        private const float FireAt = 0.30f;    // release frame
        private const float FormTime = 0.8f;
        private GameObject ball;
        private float charge;       // extra seconds held past FormTime
        private float nextLoop;
        private bool released, thrown, fired;
        private float thrownAt;

        /// <summary>
        /// The 0.2 s floor keeps Frac from dividing by zero or by a tiny number when the tuning
        /// value is zero or negative.
        /// </summary>
        private float MaxCharge => Mathf.Max(0.2f, NarutoTuning.TbbChargeSeconds.Value);
        private float Frac => Mathf.Clamp01(charge / MaxCharge);

        public override void OnEnter()
        {
            base.OnEnter();
            Anim("Skill1", FormLen, 1f);
            // The form animation plays once, and the loop animation first starts when fixedAge
            // passes the form animation's length.
            nextLoop = FormLen;
            ball = MakeBall();
            Util.PlaySound("Play_voidman_m2_chargeUp", gameObject);
        }

        /// <summary>The Tailed Beast Ball orb used by both the form hold and the Chakra Bomb Barrage: the shared orb VFX with its Halo, GatherWhite and GatherBlack particles stopped and hidden, and its lights dimmed.</summary>
        internal static GameObject MakeBall()
        {
            var orb = FormFx.TailedBeastOrb(null, true);
            // Callers treat a null return as having no visual: Update skips placement, and Fire
            // falls back to MouthPoint for the launch position.
            if (!orb) return null;
            foreach (var p in orb.GetComponentsInChildren<ParticleSystem>(true))
                if (p.name == "Halo" || p.name == "GatherWhite" || p.name == "GatherBlack") { p.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear); p.gameObject.SetActive(false); }
            foreach (var l in orb.GetComponentsInChildren<Light>(true)) l.intensity = 0.5f;
            return orb;
        }

        internal static float FullDiameter => NarutoTuning.TbbDiameter.Value * NarutoTuning.AvatarBombScale.Value;
        private float Diameter
        {
            get
            {
                // The ball starts at 0.3 of full size and reaches full size only at full charge.
                // At fixedAge 0.4 with no charge, t = 0.05 * 0.5 and grow is about 0.32. Once
                // formed with half charge, t = 0.5 and grow = 0.65. At full charge, grow = 1.
                float grow = Mathf.Lerp(0.3f, 1f, Mathf.Max(0.05f, Frac) * Mathf.Clamp01(fixedAge / FormTime));
                return FullDiameter * grow;
            }
        }
        internal static Vector3 MouthPoint(KuramaAvatarSkill s, float d)
        {
            var lip = s.BonePublic("3nrv00t0 lip_c00");           // just under the muzzle — the lowest mouth bone
            // With no lip bone the base point falls back to a spot above and ahead of the feet.
            // Either way it is pushed forward by half the diameter plus a small margin, so the
            // ball's surface sits at the mouth and the ball grows outward.
            return (lip ? lip.position : s.FootPublic + Vector3.up * KuramaAvatarSkill.H * 0.75f + s.ForwardPublic * KuramaAvatarSkill.H * 0.3f)
                + s.ForwardPublic * (d * 0.5f + KuramaAvatarSkill.H * 0.03f);
        }

        public override void Update()
        {
            base.Update();
            if (!ball || fired) return;
            ball.transform.localScale = Vector3.one * Diameter / 0.9f;       // mesh is ~0.9m: grows as it's held
            // Placement uses the same Diameter as the scale, so the forward offset keeps pace as
            // the ball grows.
            ball.transform.position = MouthPoint(this, Diameter);
            FormFx.LeakFx.SetOn(ball, Frac >= 1f ? 0.3f : 1.3f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            FaceAim();
            if (!thrown)
            {
                if (isAuthority && activatorSkillSlot) activatorSkillSlot.rechargeStopwatch = 0f;   // technique slot can't cool down mid-form
                if (fixedAge >= nextLoop) { Anim("Skill2", LoopLen, 1f); nextLoop = fixedAge + LoopLen; }
                // Only the authority reads input; other peers estimate charge from the time
                // elapsed past FormTime, so their ball grows roughly in step.
                if (isAuthority)
                {
                    // fixedAge >= form time: can't throw before the ball is fully formed
                    if (!released && IsKeyDownAuthority())
                    {
                        // Charge grows only after FormTime, only while under the cap, and only on
                        // ticks where PayCharge returns true; on other ticks the hold continues
                        // but the size stops growing.
                        if (fixedAge >= FormTime && charge < MaxCharge && RasenganCharge.PayCharge(gameObject, NarutoTuning.FormTechChakraPerSecond.Value, GetDeltaTime()))
                            charge = Mathf.Min(MaxCharge, charge + GetDeltaTime());
                    }
                    else released = true;
                    // A tap before FormTime latches released, and the throw then waits until
                    // fixedAge reaches FormTime; released is never cleared, so pressing again
                    // cannot resume charging.
                    if (released && fixedAge >= FormTime)
                    {
                        thrown = true; thrownAt = fixedAge;
                        Anim("Skill3", ReleaseLen, 1f);
                    }
                }
                else charge = Mathf.Clamp(fixedAge - FormTime, 0f, MaxCharge);
            }
            else
            {
                // Fire runs on every peer for the sound and the visual swap, but only the
                // authority ends the state, at 80% of the release animation, about 1.09 s after
                // the throw began.
                if (!fired && fixedAge >= thrownAt + FireAt) Fire();
                if (isAuthority && fixedAge >= thrownAt + ReleaseLen * 0.8f) outer.SetNextStateToMain();
            }
        }

        // fired on the fixed update after the release keyframe, from where the ball was shown
        private void Fire()
        {
            // Set first so that Update stops moving the ball and OnExit cannot fire a second time.
            fired = true;
            Vector3 from = ball ? ball.transform.position : MouthPoint(this, Diameter);
            if (ball) Destroy(ball);
            ball = null;
            Util.PlaySound("Play_voidman_m2_shoot", gameObject);
            if (isAuthority) FireBomb(this, from, Frac, 1f);
        }

        /// <summary>One tailed-beast ball launch — used by the held form and by each ball of the barrage.</summary>
        internal static void FireBomb(KuramaAvatarSkill s, Vector3 from, float frac, float damageMult)
        {
            if (!AvatarProjectiles.tbb) return;
            var dir = s.AimPointPublic() - from;
            // Within 1 m of the aim point the offset is too short to give a stable direction, so
            // the plain aim direction is used instead.
            if (dir.sqrMagnitude < 1f) dir = s.AimDirPublic;
            var maxCoef = FormTech.MaxRasenganCoef(NarutoMod.Survivors.Naruto.Clones.NarutoClones.ChakraSource(s.gameObject));
            // Damage scales from 60% at no charge to 100% at full charge; frac 0.5 gives a Lerp of
            // 0.8. Force carries frac too, and the barrage uses this same call with its own frac
            // and damageMult.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = AvatarProjectiles.tbb, position = from, rotation = Util.QuaternionSafeLookRotation(dir.normalized),
                owner = s.gameObject, damage = s.DamageStatPublic * maxCoef * NarutoTuning.TbbDamageMult.Value * NarutoTuning.AvatarBombDamageMult.Value * Mathf.Lerp(0.6f, 1f, frac) * damageMult,
                force = frac, crit = s.RollCritPublic(), damageTypeOverride = DamageTypeCombo.GenericSpecial,
                speedOverride = NarutoTuning.TbbSpeed.Value * 1.5f
            });
        }

        public override void OnExit()
        {
            // A throw cut off before the release keyframe still launches the ball, while a ball
            // that was never thrown is only destroyed.
            if (thrown && !fired) Fire();
            if (ball) Destroy(ball);
            base.OnExit();
        }

        /// <summary>
        /// While forming, only Skill priority or higher can interrupt; once thrown, any state may
        /// interrupt, and OnExit still fires the ball.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() { return thrown ? InterruptPriority.Any : InterruptPriority.Skill; }
    }
}
