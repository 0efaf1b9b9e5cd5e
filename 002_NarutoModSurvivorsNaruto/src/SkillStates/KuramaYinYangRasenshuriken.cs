/*
 * Holds a Yin and a Yang Rasenshuriken visual on the left and right hand bones, tinted purple and
 * white, and grows them each fixed update while the authority holds the form-technique input and
 * pays chakra for extra charge. Release starts the two-handed throw. At the keyframe, Fire reads
 * each orb's world position, destroys the visuals, and launches the matching Yin and Yang
 * projectiles from those points toward one shared aim point. The released, thrown and fired flow
 * mirrors the held Tailed Beast Ball, with FormTech.Held in place of the key check.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Util = RoR2.Util;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    /// <summary>Yin-Yang Rasenshuriken — double Rasenshuriken, one held in each hand, released together in a line with the aim. Yin is held in the left hand, Yang in the right; thrown, each becomes its colour variant (ghost tint + matching projectile pair).</summary>
    public class KuramaYinYangRasenshuriken : KuramaAvatarSkill, IFormTechnique, IRooted
    {
        private const float FormLen = 2.0333333f;   // Pr_Rasen_Charging_Start: same grip pose as the Avatar's Rasenshuriken form
        private const float LoopLen = 1.4666667f;   // Rasenshuriken_Loop_Idle: the loop pose while the hold continues
        private const float ThrowLen = 1.3666667f;   // Rasenshuriken_Announced_Finishing: the two-handed throw
        private const float FireAt = 0.30f;    // throw keyframe
        public static readonly Color YinTint = new Color(0.30f, 0.12f, 0.45f);   // purple Rasenshuriken
        public static readonly Color YangTint = new Color(1.00f, 0.97f, 0.88f);  // white Rasenshuriken
        private GameObject yin, yang;
        private float charge, nextLoop;
        private bool released, thrown, fired;
        private float thrownAt;
        private float MaxCharge => Mathf.Max(0.2f, NarutoTuning.RasenshurikenMaxChargeSeconds.Value);
        /// <summary>
        /// Floored at FireAt, so the orbs always get at least 0.3 s to form before a throw.
        /// </summary>
        private float FormTime => Mathf.Max(FireAt, NarutoTuning.RasenshurikenFormTime.Value);

        public override void OnEnter()
        {
            base.OnEnter();
            Anim("Skill1", FormLen, 1f);
            nextLoop = FormLen;
            // When Bone returns null, the orb is spawned on the character's own transform instead.
            yin = RasenshurikenVisuals.SpawnHeld(Bone("3nrv00t0 l hand") ?? transform);
            yang = RasenshurikenVisuals.SpawnHeld(Bone("3nrv00t0 r hand") ?? transform);
            Tint(yin, YinTint);
            Tint(yang, YangTint);
            Util.PlaySound("Play_mage_m2_charge", gameObject);
        }

        private static void Tint(GameObject g, Color c)
        {
            // Skips a visual that failed to spawn, and searches inactive children too so that
            // every spin component takes the tint.
            if (!g) return;
            foreach (var spin in g.GetComponentsInChildren<ChakraModelSpin>(true)) spin.tint = c;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            FaceAim();
            if (!thrown)
            {
                if (fixedAge >= nextLoop) { Anim("Skill2", LoopLen, 1f); nextLoop = fixedAge + LoopLen; }
                if (isAuthority)
                {
                    if (!released && FormTech.Held(gameObject))
                    {
                        // As with the bomb, charge grows only past FormTime, only under the cap,
                        // and only on ticks where PayCharge returns true.
                        if (fixedAge >= FormTime && charge < MaxCharge && RasenganCharge.PayCharge(gameObject, NarutoTuning.FormTechChakraPerSecond.Value, GetDeltaTime()))
                            charge = Mathf.Min(MaxCharge, charge + GetDeltaTime());
                    }
                    else released = true;
                    // The released latch means a tap before FormTime still throws, just not until
                    // FormTime is reached.
                    if (released && fixedAge >= FormTime)
                    {
                        thrown = true; thrownAt = fixedAge;
                        Anim("Skill3", ThrowLen, 1f);
                    }
                }
                else charge = Mathf.Clamp(fixedAge - FormTime, 0f, MaxCharge);
                float grow = Mathf.Clamp01(fixedAge / FormTime);                 // each orb inflates in its hand while you hold
                // Orbs start at 0.35 size, reach 1x when formed and up to 2.8x at full charge, all
                // scaled by AvatarRsScale; half charge once formed gives 1.9x.
                float sizeMult = Mathf.Lerp(0.35f, 1f, grow) * (1f + 1.8f * charge / MaxCharge) * NarutoTuning.AvatarRsScale.Value;
                // Sizing runs in FixedUpdate on every peer, using the charge each peer knows or
                // estimates.
                RasenshurikenVisuals.SetHeldSize(yin, sizeMult, grow);
                RasenshurikenVisuals.SetHeldSize(yang, sizeMult, grow);
            }
            else
            {
                // Fire runs everywhere for visuals and sound, but only the authority ends the
                // state, at 80% of the throw animation.
                if (!fired && fixedAge >= thrownAt + FireAt) Fire();
                if (isAuthority && fixedAge >= thrownAt + ThrowLen * 0.8f) outer.SetNextStateToMain();
            }
        }

        private static Vector3 HeldPos(GameObject g, Vector3 fallback)
        {
            // Uses the first child as the orb's visible centre; a missing visual or one with no
            // children returns the fallback point.
            if (!g || g.transform.childCount <= 0) return fallback;
            var tr = g.transform.GetChild(0);
            return tr ? tr.position : fallback;
        }

        private void Fire()
        {
            fired = true;
            // The fallback points sit to either side of the body core, Yin on the left and Yang on
            // the right, matching the hands that held them.
            Vector3 center = characterBody.corePosition;
            // throw from each orb's visual position (fallback: beside the matching arm), so the handoff has no jump
            Vector3 yinFrom = HeldPos(yin, center - transform.right * KuramaAvatarSkill.H * 0.2f),
                    yangFrom = HeldPos(yang, center + transform.right * KuramaAvatarSkill.H * 0.2f);
            if (yin) Destroy(yin);
            if (yang) Destroy(yang);
            yin = yang = null;
            Util.PlaySound("HenryBombThrow", gameObject);
            // Only the authority spawns projectiles, and only when both variant prefabs exist, so
            // a missing variant drops both throws rather than one.
            if (!isAuthority || !AvatarProjectiles.yin || !AvatarProjectiles.yang) return;

            float frac = Mathf.Clamp01(charge / MaxCharge);
            // Both directions are taken toward this one point, so the two throws start apart at
            // the hands and converge on it.
            Vector3 target = AimPoint(400f);
            // Damage interpolates between the tick minimum and maximum by charge; frac 0.5 lands
            // halfway between them.
            float dmg = damageStat * Mathf.Lerp(NarutoTuning.RasenshurikenTickDamageMin.Value, NarutoTuning.RasenshurikenTickDamageMax.Value, frac) * NarutoTuning.AvatarRsDamageMult.Value * NarutoTuning.AvatarYinYangDamageMult.Value;
            // One crit roll is shared, so both projectiles crit together or not at all.
            bool crit = RollCrit();
            foreach (var launch in new[] { (proj: AvatarProjectiles.yin, pos: yinFrom), (proj: AvatarProjectiles.yang, pos: yangFrom) })
            {
                var dir = target - launch.pos;
                if (dir.sqrMagnitude < 1f) dir = GetAimRay().direction;
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = launch.proj, position = launch.pos, rotation = Util.QuaternionSafeLookRotation(dir.normalized),
                    owner = gameObject, damage = dmg, force = frac, crit = crit, damageTypeOverride = DamageTypeCombo.GenericSpecial,
                    speedOverride = NarutoTuning.RasenshurikenSpeed.Value * 1.5f
                });
            }
        }

        public override void OnExit()
        {
            // A throw interrupted before its keyframe still launches; otherwise the held visuals
            // are only destroyed.
            if (thrown && !fired) Fire();
            if (yin) Destroy(yin);
            if (yang) Destroy(yang);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return thrown ? InterruptPriority.Any : InterruptPriority.Skill; }
    }
}
