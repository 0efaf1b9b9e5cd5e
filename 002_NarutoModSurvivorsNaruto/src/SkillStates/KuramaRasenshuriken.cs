/*
 * A special-slot state that spawns a held visual at the hand, grows it while the key is held, and
 * then throws a projectile whose damage follows the charge fraction. FixedUpdate moves it through
 * phases: forming for FormTime seconds, optional paid charging, a latched release, then Throw.
 * Throw starts the animation, and Fire spawns the projectile ReleaseDelay later. The thrown and
 * fired flags keep Fire to a single call, and OnExit fires the projectile if the state ends
 * between the two.
 */
using EntityStates;
using NarutoMod.Survivors.Naruto.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    // === Kurama Rasenshuriken (Special) — hold to charge (the held shuriken grows; after the form
    // time, chakra is paid for every second of charge), release to throw. The thrown projectile's
    // damage scales with the charge reached.
    public class KuramaRasenshuriken : KuramaAvatarSkill
    {
        /// <summary>
        /// Fire comes 0.25 s after Throw, and the state ends 0.75 s after Throw.
        /// </summary>
        private const float ReleaseDelay = 0.25f;
        private const float Recovery = 0.75f;

        private GameObject held;
        private float charge;
        private bool released;
        private bool thrown;
        private bool fired;
        private float thrownAt;

        /// <summary>
        /// Floored at 0.01 so charge / MaxCharge never divides by zero.
        /// </summary>
        private float MaxCharge => Mathf.Max(0.01f, NarutoTuning.RasenshurikenMaxChargeSeconds.Value);
        private float FormTime => NarutoTuning.RasenshurikenFormTime.Value;

        public override void OnEnter()
        {
            base.OnEnter();
            // Falls back to the body's transform when the bone is not found.
            held = RasenshurikenVisuals.SpawnHeld(Bone("3nrv00t0 r hand") ?? transform);
            Util.PlaySound("Play_mage_m2_charge", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            FaceAim();
            if (!thrown) {
                if (isAuthority && activatorSkillSlot) {
                    // Holding the recharge stopwatch at zero for the whole hold keeps the cooldown
                    // from running until the throw.
                    activatorSkillSlot.rechargeStopwatch = 0f;
                }
                if (isAuthority) {
                    // Once released is set it stays set, so letting go early still throws, but
                    // never before FormTime.
                    if (!released && IsKeyDownAuthority()) {
                        // Charge grows by the tick's delta only after FormTime, while below
                        // MaxCharge, and when PayCharge succeeds. A failed payment freezes charge
                        // without releasing.
                        if (fixedAge >= FormTime && charge < MaxCharge
                            && RasenganCharge.PayCharge(gameObject, NarutoTuning.RasenshurikenChakraPerSecond.Value, GetDeltaTime())) {
                            charge = Mathf.Min(MaxCharge, charge + GetDeltaTime());
                        }
                    }
                    else {
                        released = true;
                    }
                    if (released && fixedAge >= FormTime) {
                        Throw();
                        return;
                    }
                }
                else {
                    // Non-authority view of the same state machine: mirror the predicted charge
                    // clock (fixedAge - FormTime) so the growth looks continuous to watchers.
                    charge = Mathf.Clamp(fixedAge - FormTime, 0f, MaxCharge);
                }
                // f runs from 0 to 1 over FormTime. A fully formed shuriken is 1 times
                // AvatarRsScale with no charge and 1 × (1 + 1.8) = 2.8 times it at full charge.
                float f = Mathf.Clamp01(fixedAge / Mathf.Max(0.05f, FormTime));
                float size = Mathf.Lerp(0.35f, 1f, f) * (1f + 1.8f * charge / MaxCharge) * NarutoTuning.AvatarRsScale.Value;
                RasenshurikenVisuals.SetHeldSize(held, size, f);
                return;
            }
            if (!fired && fixedAge >= thrownAt + ReleaseDelay) {
                Fire();
            }
            if (isAuthority && fixedAge >= thrownAt + Recovery) {
                outer.SetNextStateToMain();
            }
        }

        private void Throw()
        {
            thrown = true;
            thrownAt = fixedAge;
            Anim("Attack1", 0.95f, 1.6f);
        }

        private void Fire()
        {
            fired = true;
            // Spawns at the held visual's first child when there is one, otherwise at the body's
            // core.
            Vector3 spawn = held && held.transform.childCount > 0 ? held.transform.GetChild(0).position : characterBody.corePosition;
            if (held) {
                Destroy(held);
            }
            held = null;
            Util.PlaySound("HenryBombThrow", gameObject);
            // Every instance tears down the visual and plays the sound; only the authority spawns
            // the projectile.
            if (!isAuthority || !AvatarProjectiles.rs) {
                return;
            }
            float fill = Mathf.Clamp01(charge / MaxCharge);
            Vector3 aim = AimPoint() - spawn;
            // If the crosshair point is within 1 unit of the spawn, it is too close to give a
            // direction, so the raw aim ray is used instead.
            if (aim.sqrMagnitude < 1f) {
                aim = GetAimRay().direction;
            }
            // Damage lerps between the tuned min and max by fill, so fill 0.5 gives their
            // midpoint. fill is also passed in the force field.
            FireProjectileInfo info = new FireProjectileInfo {
                projectilePrefab = AvatarProjectiles.rs,
                position = spawn,
                rotation = Util.QuaternionSafeLookRotation(aim.normalized),
                owner = gameObject,
                damage = damageStat * Mathf.Lerp(NarutoTuning.RasenshurikenTickDamageMin.Value, NarutoTuning.RasenshurikenTickDamageMax.Value, fill) * NarutoTuning.AvatarRsDamageMult.Value,
                force = fill,
                crit = RollCrit(),
                damageTypeOverride = DamageTypeCombo.GenericSpecial,
                speedOverride = NarutoTuning.RasenshurikenSpeed.Value * 1.5f
            };
            ProjectileManager.instance.FireProjectile(info);
        }

        public override void OnExit()
        {
            // A shuriken that was thrown but not yet fired, because the state ended before
            // ReleaseDelay, is still fired here.
            if (thrown && !fired) {
                Fire();
            }
            if (held) {
                Destroy(held);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // While holding, only Skill-priority or higher can interrupt; after the throw anything
            // may, and OnExit still fires.
            return thrown ? InterruptPriority.Any : InterruptPriority.Skill;
        }
    }
}
