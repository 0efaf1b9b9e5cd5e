/*
 * Three avatar skill states, each run by a state machine through OnEnter, FixedUpdate ticks and
 * OnExit. Each one works out its timing on entry from clip lengths and attack speed and plays a
 * clip through the shared Anim helper. FixedUpdate then waits for fixedAge to cross those
 * thresholds before dealing damage. The claw sweeps its own OverlapAttack box across a timed
 * window, while the roar and the dash fire sphere blasts through the base class's Hit helper. Only
 * the authority places boxes, moves the motor and returns the machine to its main state; every
 * instance plays the clips and sounds.
 */
using EntityStates;
using EntityStates.Huntress;
using NarutoMod.Survivors.Naruto.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    // === Kurama Claw (Primary) — a four-step chain (Attack1..Attack4). The fourth step is the
    // finisher: after its hit window the clip speeds up into a descent, then the Land clip plays.
    // Hits come from an OverlapAttack box placed in front of the avatar.
    public class KuramaClaw : KuramaAvatarSkill
    {
        /// <summary>
        /// step indexes Clips, Len and HitAt together, so the three arrays must stay the same
        /// length and in the same order.
        /// </summary>
        private static readonly string[] Clips = { "Attack1", "Attack2", "Attack3", "Attack4" };
        private static readonly float[] Len = { 1f, 2.0333333f, 1.8f, 3.2666667f };
        private static readonly float[] HitAt = { 0.42f, 0.38f, 0.42f, 0.45f }; // climax fraction of clip
        /// <summary>
        /// Playback multiplier for the part of the finisher clip after its hit window; the
        /// remaining clip time divided by it gives the descent span.
        /// </summary>
        private const float FinisherDescentSpeed = 2.5f;
        private const float LandSpeed = 1.5f;
        /// <summary>
        /// Land clip length at speed 1; at LandSpeed it lasts 0.533 / 1.5 ≈ 0.356 s.
        /// </summary>
        private const float LandLen = 0.53333336f;
        private int step;
        private float duration;
        private float hitTime, hitStart, hitEnd;
        private bool hit;
        private bool air;
        private float clipSpeed;
        private float descentEnd;
        private bool descending;
        private bool landing;
        private OverlapAttack attack;
        private GameObject box;

        public override void OnEnter()
        {
            base.OnEnter();
            step = Avatar ? Avatar.NextClawStep() : 0;
            // Speed is floored at 0.2 so clipLen stays bounded, and the finisher plays 1.3 times
            // faster. With tuning 1 and attack speed 1, step 0 runs at speed 1 and the finisher at
            // 1.3.
            float speed = Mathf.Max(0.2f, NarutoTuning.AvatarClawSpeed.Value * attackSpeedStat * (step == 3 ? 1.3f : 1f));
            float clipLen = Len[step] / speed;
            // The damage window opens 0.15 s before the climax and closes 0.25 s after it, clamped
            // inside the clip. Step 0 at speed 1 gives hitTime 0.42 and a window of 0.27 to 0.67.
            hitTime = clipLen * HitAt[step];
            hitStart = Mathf.Max(0f, hitTime - 0.15f);
            hitEnd = Mathf.Min(clipLen, hitTime + 0.25f);
            clipSpeed = speed;
            // Sampled once on entry, so the fall cap in FixedUpdate applies only when the swing
            // started airborne.
            air = characterMotor && !characterMotor.isGrounded;

            if (step == 3) {
                // Finisher: the rest of the clip plays faster after the hit window, then Land.
                descentEnd = hitEnd + (clipLen - hitEnd) / FinisherDescentSpeed;
                // Finisher at speed 1.3: clipLen ≈ 2.513, hitEnd ≈ 1.381, and descentEnd ≈ 1.381 +
                // 1.132 / 2.5 ≈ 1.834. The state then lasts ≈ 1.834 + 0.356 ≈ 2.190 s plus the
                // gap.
                duration = descentEnd + LandLen / LandSpeed + NarutoTuning.AvatarClawGap.Value;
            }
            else {
                // Non-finishers end 0.1 s after the hit window rather than waiting out the clip.
                // Step 0 at speed 1 lasts min(1, 0.77) = 0.77 s plus the gap.
                duration = Mathf.Min(clipLen, hitEnd + 0.1f) + NarutoTuning.AvatarClawGap.Value;
            }

            Anim(Clips[step], duration, speed);
            Util.PlaySound("Play_beetleguard_attack1", gameObject);

            // Only the authority builds the box and the attack, so attack stays null on other
            // instances and the damage branch in FixedUpdate never runs there.
            if (!isAuthority) {
                return;
            }
            // A new GameObject holding one HitBox inside a HitBoxGroup; this state owns it and
            // destroys it in OnExit.
            box = new GameObject("KuramaClawHitbox");
            var hb = box.AddComponent<HitBox>();
            var group = box.AddComponent<HitBoxGroup>();
            group.groupName = "KuramaClaw";
            group.hitBoxes = new[] { hb };
            PlaceBox();
            // The finisher deals 1.8 times the tuned coefficient. Crit is rolled once here, so
            // every target in this swing shares the result. The push force scales with H.
            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageStat * NarutoTuning.AvatarClawDamage.Value * (step == 3 ? 1.8f : 1f),
                procCoefficient = 1f,
                isCrit = RollCrit(),
                hitBoxGroup = group,
                forceVector = Forward * 600f,
                pushAwayForce = 1500f * H / 10f,
                damageType = DamageTypeCombo.GenericPrimary
            };
        }

        // The box sits in front of the avatar's feet and follows its facing; it is re-placed on every
        // tick of the damage window.
        private void PlaceBox()
        {
            // Returns at once on instances where the box was never created.
            if (!box) {
                return;
            }
            float front = NarutoTuning.AvatarClawFront.Value;
            float depth = NarutoTuning.AvatarClawDepth.Value;
            // Offsets and scale are tuning values times the avatar height H, so the box grows with
            // the model.
            box.transform.SetPositionAndRotation(
                Foot + Forward * H * front + Vector3.up * H * NarutoTuning.AvatarClawHeight2.Value,
                Quaternion.LookRotation(Forward));
            box.transform.localScale = new Vector3(NarutoTuning.AvatarClawWidth.Value, NarutoTuning.AvatarClawTall.Value, depth) * H;
        }

        public override void OnExit()
        {
            if (box) {
                Destroy(box);
            }
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Turning toward the aim each tick also turns the box, because PlaceBox reads Forward.
            FaceAim();
            if (isAuthority && attack != null && fixedAge >= hitStart && fixedAge <= hitEnd) {
                PlaceBox();
                // The same OverlapAttack is fired on every tick of the window; the impact sound
                // plays only on ticks where Fire returns true.
                if (attack.Fire()) {
                    Util.PlaySound("Play_loader_m1_impact", gameObject);
                }
            }
            if (!hit && fixedAge >= hitTime) {
                hit = true;
            }
            if (step == 3) {
                // Once the hit window ends, the finisher's action speed rises to clipSpeed × 2.5.
                // This is how the rest of the clip fits into the descent span computed in OnEnter.
                if (!descending && fixedAge >= hitEnd) {
                    descending = true;
                    if (Avatar) {
                        Avatar.SetActionSpeed(clipSpeed * FinisherDescentSpeed);
                    }
                }
                if (!landing && fixedAge >= descentEnd) {
                    landing = true;
                    // Land gets whatever time is left, which equals LandLen / LandSpeed plus the
                    // gap.
                    Anim("Land", duration - fixedAge, LandSpeed);
                }
            }
            // For an airborne swing with the window still open, downward speed is capped at the
            // tuned fall value. This slows the drop and never pushes the avatar upward.
            if (air && isAuthority && characterMotor && fixedAge <= hitEnd) {
                float fall = NarutoTuning.AvatarClawAirFall.Value;
                if (characterMotor.velocity.y < -fall) {
                    characterMotor.velocity = new Vector3(characterMotor.velocity.x, -fall, characterMotor.velocity.z);
                }
            }
            if (isAuthority && fixedAge >= duration) {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

        /// <summary>
        /// Tuned movement multiplier until the hit window ends, then 1.
        /// </summary>
        public float MoveMult => fixedAge <= hitEnd ? NarutoTuning.AvatarClawMoveMult.Value : 1f;
    }

    // === Kurama Roar (Secondary) — rooted wind-up and a stunning blast in front of the avatar.
    public class KuramaRoar : KuramaAvatarSkill, IRooted
    {
        private const float Len = 2.3666666f; // Grab
        private float duration;
        private float hitTime;
        private bool hit;

        public override void OnEnter()
        {
            base.OnEnter();
            // At attack speed 1: speed 1.1, duration ≈ 2.152 s, and the blast at ≈ 0.753 s.
            float speed = 1.1f * attackSpeedStat;
            duration = Len / speed;
            hitTime = duration * 0.35f;
            Anim("Grab", duration, speed);
            Util.PlaySound("Play_grandParent_attack1_voice", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            FaceAim();
            // Rooted for the whole state: horizontal velocity is cleared every tick.
            if (isAuthority && characterMotor) {
                characterMotor.velocity = new Vector3(0f, characterMotor.velocity.y, 0f);
            }
            // The blast fires once; setting hit also lowers the interrupt priority for the rest of
            // the state.
            if (!hit && fixedAge >= hitTime) {
                hit = true;
                float r = H * NarutoTuning.AvatarRoarRadius.Value;
                // The sphere's centre sits 0.45 radius ahead of the feet and 0.3 H up, so it also
                // reaches 0.55 radius behind the avatar.
                Vector3 pos = Foot + Forward * r * 0.45f + Vector3.up * H * 0.3f;
                // Hit only deals damage on the authority, but the chakra burst and the sound run
                // on every instance.
                Hit(pos, r, NarutoTuning.AvatarRoarDamage.Value, 3000f * H / 10f,
                    Forward * 1500f + Vector3.up * 600f, DamageTypeCombo.GenericSecondary | DamageType.Stun1s);
                FormFx.ChakraBurst(characterBody, Chakra);
                Util.PlaySound("Play_grandParent_attack2_explode", gameObject);
                if (isAuthority) {
                    // The shake reaches twice the blast radius and is created by the authority
                    // only.
                    ShakeEmitter.CreateSimpleShakeEmitter(pos, new Wave { amplitude = 6f, frequency = 18f }, 0.6f, r * 2f, true);
                }
            }
            if (isAuthority && fixedAge >= duration) {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Before the blast, only PrioritySkill or higher can interrupt; after it, any state
            // may cut in.
            return hit ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
        }
    }

    // === Kurama Chakra Dash (Utility) — plays the ChakraDash clip, drives the avatar forward for
    // 0.75s and repeatedly hits anything in front.
    public class KuramaChakraDash : KuramaAvatarSkill
    {
        /// <summary>
        /// tick starts at 0, so the first blast fires on entry and the next ones about every 0.12
        /// s, roughly seven over the 0.75 s.
        /// </summary>
        private const float Duration = 0.75f;
        private const float TickEvery = 0.12f;
        private float tick;
        private Vector3 dir;

        public override void OnEnter()
        {
            base.OnEnter();
            // The direction is fixed on entry, so the dash cannot be steered.
            dir = AimFlat;
            Anim("ChakraDash", 1f, 1.7f);
            Util.PlaySound("Play_huntress_shift_mini_blink", gameObject);
            if (characterDirection) {
                characterDirection.forward = dir;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && characterMotor) {
                Vector3 v = dir * H * NarutoTuning.AvatarDashSpeed.Value;
                // Vertical speed is floored at 0, so the dash never drops but keeps any upward
                // motion.
                characterMotor.velocity = new Vector3(v.x, Mathf.Max(characterMotor.velocity.y, 0f), v.z);
                characterDirection.forward = dir;
            }
            // tick counts down on every instance, but Hit returns early off the authority.
            tick -= GetDeltaTime();
            if (tick <= 0f) {
                tick = TickEvery;
                // A small sphere of radius 0.28 H just ahead of the feet, with proc coefficient
                // 0.5 on every repeat.
                Hit(Foot + Vector3.up * H * 0.3f + dir * H * 0.2f, H * 0.28f, NarutoTuning.AvatarDashDamage.Value, 1800f * H / 10f,
                    dir * 800f, DamageTypeCombo.GenericUtility, 0.5f);
            }
            if (isAuthority && fixedAge >= Duration) {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // Bleed off the forward push so the state change doesn't keep sliding.
            if (isAuthority && characterMotor) {
                characterMotor.velocity *= 0.25f;
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only Death-priority states can interrupt the dash.
            return InterruptPriority.Death;
        }
    }

}
