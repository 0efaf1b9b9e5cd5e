/*
 * Two skill states that run on the character's state machine (the barrage is in SixPathsBarrage.cs).
 * The two chakra-mode techniques
 * follow one timeline: a form period, then a charge that the authority pays for in chakra every
 * tick while the button is held, then a throw latched on release, a projectile fired a short delay
 * later, and a return to the main state after a recovery time. Non-authority copies only estimate
 * the charge from elapsed time, to drive visuals. The bomb keeps a palm ball and a head effect in
 * step with the charge each frame, and the barrage does the same with puppet clones and their held
 * balls. The avatar charge holds a skill-lock counter for its whole duration and asks the avatar
 * to grow only when the charge completes.
 */
using EntityStates;
using NarutoMod.Survivors.Naruto.Clones;
using NarutoMod.Survivors.Naruto.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    /// <summary>
    /// Chakra-mode M2 (Form of the Tailed Beast): form the Kurama head and a
    /// chakra ball between the palms and charge it while the button is held.
    /// Releasing the button, once the form time has passed, throws the bomb;
    /// it fires shortly after and the head is released.
    /// </summary>
    public class TailedBeastBombCharge : BaseSkillState, IFormTechnique, IRooted
    {
        /// <summary>
        /// Charging cannot start and a throw cannot happen before this much state time. It is also
        /// the time over which the form animation fraction runs from 0 to 1.
        /// </summary>
        private const float FormTime = 0.5f;
        /// <summary>Delay between the throw and the bomb being fired.</summary>
        private const float ReleaseDelay = 0.3f;
        /// <summary>Time from the throw until the state ends.</summary>
        private const float Recovery = 0.8f;

        /// <summary>
        /// Palm ball visual. Fire destroys it and sets it to null, which also stops Update from
        /// touching it.
        /// </summary>
        private GameObject ball;
        /// <summary>
        /// Seconds of charge, capped at MaxCharge. On the authority it grows only on ticks where
        /// the chakra payment succeeds; elsewhere it is derived from fixedAge.
        /// </summary>
        private float charge;
        /// <summary>
        /// Latched once the button is seen up, so pressing again cannot resume charging.
        /// </summary>
        private bool released;
        private bool thrown;
        private bool fired;
        /// <summary>
        /// fixedAge at the throw. The fire, head release and recovery timings all count from here.
        /// </summary>
        private float thrownAt;
        private Transform palmR;
        private Transform palmL;
        private KuramaHeadFx head;
        /// <summary>
        /// Guards against releasing the head twice, once in FixedUpdate and again in OnExit.
        /// </summary>
        private bool headReleased;
        /// <summary>
        /// Set in OnEnter only when airborne, and released on landing and in OnExit.
        /// </summary>
        private readonly Hover hover = new Hover();
        /// <summary>
        /// Particle systems stopped by MuteOwnEffects, kept so OnExit can restart them. The
        /// Contains check keeps each system once, even though muting repeats every tick.
        /// </summary>
        private readonly List<ParticleSystem> muted = new List<ParticleSystem>();
        private bool diagLogged;

        // Stop all of the caster's own particle FX (except the head and the
        // ball), searching the caster's own hierarchy and its model.
        private void MuteOwnEffects()
        {
            // Both the body root and the model root are searched. A system found under both is
            // stopped again but only listed once.
            var roots = new List<Transform> { transform };
            if (modelLocator && modelLocator.modelTransform)
            {
                roots.Add(modelLocator.modelTransform);
            }
            foreach (var root in roots)
            {
                foreach (var ps in root.GetComponentsInChildren<ParticleSystem>(false))
                {
                    // The head and ball are skipped so the skill's own visuals keep playing while
                    // everything else on the caster is silenced.
                    if (!ps || (head && ps.transform.IsChildOf(head.transform)) || (ball && ps.transform.IsChildOf(ball.transform)))
                    {
                        continue;
                    }
                    // Only systems that are playing or still have live particles are stopped. Idle
                    // ones never enter the list, so OnExit does not start them.
                    if (ps.isPlaying || ps.particleCount > 0)
                    {
                        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                        if (!muted.Contains(ps))
                        {
                            muted.Add(ps);
                        }
                    }
                }
            }
        }

        // One-shot scan that logs the particle systems still active near the caster.
        private void LogNearbyEffects()
        {
            // The flag is set before the scan, so the scene-wide search runs at most once per
            // state.
            diagLogged = true;
            Vector3 pos = characterBody ? characterBody.corePosition : transform.position;
            StringBuilder sb = new StringBuilder("[TBB diag] active particle systems within 12 m:");
            foreach (var ps in UnityEngine.Object.FindObjectsOfType<ParticleSystem>())
            {
                // 144 is 12 squared, so squared distances are compared against the 12 m radius
                // without a square root.
                if (!ps || ps.particleCount == 0 || (ps.transform.position - pos).sqrMagnitude > 144f)
                {
                    continue;
                }
                string path = ps.name;
                Transform t = ps.transform.parent;
                // Prefixes up to six ancestor names, giving a path such as "Root/Model/Spark".
                for (int i = 0; i < 6 && t; i++, t = t.parent)
                {
                    path = t.name + "/" + path;
                }
                var r = ps.GetComponent<ParticleSystemRenderer>();
                sb.Append($"\n  {path}  n={ps.particleCount}  mat={(r && r.sharedMaterial ? r.sharedMaterial.name : "-")}  mode={(r ? r.renderMode.ToString() : "-")}");
            }
            Log.Info(sb.ToString());
        }

        private float HeadSize => Mathf.Max(0.5f, NarutoTuning.TbbHeadSize.Value);
        /// <summary>
        /// The 0.2 floor keeps Frac from dividing by zero or by a tiny configured value.
        /// </summary>
        private float MaxCharge => Mathf.Max(0.2f, NarutoTuning.TbbChargeSeconds.Value);
        /// <summary>
        /// Charge as a 0..1 fraction. For example, 0.6 s charged with MaxCharge 1.5 gives 0.4.
        /// </summary>
        private float Frac => Mathf.Clamp01(charge / MaxCharge);

        public override void OnEnter()
        {
            base.OnEnter();
            PlayCrossfade("FullBody, Override", "TbbPalms", 0.15f);
            // Falls back to the hand bones when the palm sockets are absent. Update copes with
            // either palm being null.
            palmR = FindModelChild("RasenganPalm") ?? FindModelChild("HandR");
            palmL = FindModelChild("RasenganPalmL") ?? FindModelChild("HandL");

            // Palm ball: the orb without its halo and gather bursts, lights dimmed.
            ball = FormFx.TailedBeastOrb(null, true);
            if (ball)
            {
                foreach (var g in ball.GetComponentsInChildren<ParticleSystem>(true))
                {
                    // Children are matched by name, and only these three are stopped and
                    // deactivated.
                    if (g.name == "Halo" || g.name == "GatherWhite" || g.name == "GatherBlack")
                    {
                        g.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                        g.gameObject.SetActive(false);
                    }
                }
                foreach (var l in ball.GetComponentsInChildren<Light>(true))
                {
                    l.intensity = 0.5f;
                }
            }

            // The same frame that Update recomputes every frame, so the head appears exactly where
            // it will be held.
            HeadFrame(out Vector3 pos, out Quaternion rot);
            head = KuramaHeadFx.Spawn(pos, rot, HeadSize);
            if (head)
            {
                head.footAnchor = characterBody ? characterBody.footPosition : transform.position;
            }

            Util.PlaySound("Play_voidman_m2_chargeUp", gameObject);
            if (characterMotor)
            {
                // Hover is requested only when the caster starts airborne.
                hover.Set(characterMotor, !characterMotor.isGrounded);
            }
        }

        /// <summary>Head frame: position from the feet, rotation from the aim.</summary>
        private void HeadFrame(out Vector3 pos, out Quaternion rot)
        {
            // Aim falls back to the character direction, then to the transform's forward.
            Vector3 aim = (inputBank ? inputBank.aimDirection : (characterDirection ? characterDirection.forward : transform.forward));
            Vector3 fwd = aim;
            fwd.y = 0f;
            // Aiming straight up or down leaves almost no horizontal part. Falling back avoids a
            // zero vector reaching LookRotation.
            if (fwd.sqrMagnitude < 0.0001f)
            {
                fwd = characterDirection ? characterDirection.forward : transform.forward;
            }
            fwd.Normalize();
            // Pitch follows the aim (capped), on top of the configured head tilt.
            float upTilt = Mathf.Clamp(-Mathf.Asin(Mathf.Clamp(aim.normalized.y, -1f, 1f)) * Mathf.Rad2Deg, -25f, 20f);
            // Worked example: aim pitched 30° up gives aim.y 0.5 and asin 30°, negated to -30 and
            // clamped to -25. Times 0.6 that is -15°, from which the configured tilt is
            // subtracted.
            rot = Quaternion.LookRotation(fwd) * Quaternion.Euler(upTilt * 0.6f - NarutoTuning.TbbHeadTilt.Value, 0f, 0f);
            Vector3 feet = characterBody ? characterBody.footPosition : transform.position;
            // Anchored at the feet. With HeadSize 4, the head sits 2.48 up and 0.48 back along its
            // own forward axis.
            pos = feet + Vector3.up * (HeadSize * 0.62f) - rot * Vector3.forward * (HeadSize * 0.12f);
        }

        /// <summary>
        /// 0.3 is the smallest share of the configured diameter: frac 0 gives
        /// 30% and frac 1 gives 100%. With TbbDiameter 3 and frac 0.5 the result is 3 × 0.65 =
        /// 1.95.
        /// </summary>
        private float Diameter(float frac) => NarutoTuning.TbbDiameter.Value * Mathf.Lerp(0.3f, 1f, frac);

        public override void Update()
        {
            base.Update();
            // Once the bomb has fired, the head is no longer moved by this method.
            if (!ball || fired)
            {
                return;
            }
            // Frac is floored at 0.05 so the ball is visible before any charge, then scaled by
            // form progress. At fixedAge 0.25 with no charge: 0.05 × 0.5 = 0.025, giving Lerp(0.3,
            // 1, 0.025) ≈ 0.32 of the diameter.
            float dia = Diameter(Mathf.Max(0.05f, Frac) * Mathf.Clamp01(fixedAge / FormTime));
            ball.transform.localScale = Vector3.one * dia / 0.9f;

            // Ramps from 0 to 1 over the 0.18 s after the throw, and drives both the head lurch
            // and the ball push.
            float throwFrac = thrown ? Mathf.Clamp01((fixedAge - thrownAt) / 0.18f) : 0f;
            HeadFrame(out Vector3 pos, out Quaternion rot);
            Vector3 fwd = rot * Vector3.forward;

            if (head)
            {
                // Small forward lurch at the throw.
                head.transform.SetPositionAndRotation(pos + fwd * (HeadSize * 0.14f * Mathf.Sin(throwFrac * Mathf.PI * 0.5f)), rot);
                head.footAnchor = characterBody ? characterBody.footPosition : transform.position;
                float formFrac = Mathf.Clamp01(fixedAge / FormTime);
                // Before the throw, forming gives up to 0.4 and charge up to 0.6 (fully formed at
                // Frac 0.5 gives 0.7). After the throw, the jaw eases from its charged opening to
                // 1.25.
                head.jawOpen = thrown ? Mathf.Lerp(Mathf.Lerp(0.4f, 1f, Frac), 1.25f, throwFrac) : (0.4f * formFrac + 0.6f * Frac);
            }

            // The ball starts between the palms and is pushed forward, level,
            // past the head's mouth, moving out further as it grows.
            Vector3 mid = (palmR && palmL) ? (palmR.position + palmL.position) * 0.5f : (characterBody ? characterBody.corePosition + Vector3.up * 0.3f : transform.position);
            Vector3 throwDir = fwd;
            throwDir.y = 0f;
            throwDir.Normalize();
            // Distance along the level throw direction from the palms' midpoint to a point half a
            // head ahead of the head's origin.
            float sep = Vector3.Dot(pos + fwd * (HeadSize * 0.5f) - mid, throwDir);
            float min = 0.12f + dia * 0.5f;
            // The ball always clears the palms by its radius plus 0.12. Otherwise it sits past
            // that mouth point by its radius plus 0.3.
            float toss = Mathf.Max(min, sep + dia * 0.5f + 0.3f);
            ball.transform.position = mid + throwDir * (toss + HeadSize * 0.14f * throwFrac);
            // The argument drops from 1.3 to 0.3 once the charge is full.
            FormFx.LeakFx.SetOn(ball, Frac >= 1f ? 0.3f : 1.3f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Hover ends for good on landing. Nothing re-enables it later in the state.
            if (characterMotor && characterMotor.isGrounded)
            {
                hover.Release();
            }
            // Renewed every tick for as long as the state runs.
            NarutoChakraAura.Of(gameObject)?.Suppress(0.3f);

            // Re-asserted every tick for the whole hold.
            MuteOwnEffects();
            // Waits one second so the effects started by the cast are included, and logs only
            // once.
            if (!diagLogged && fixedAge > 1f)
            {
                LogNearbyEffects();
            }

            if (!thrown)
            {
                // Only the authority reads input, pays chakra and decides the throw.
                if (isAuthority)
                {
                    // Hold M2 up to cap. Releasing the button simply ends
                    // charging and throws once the form time has passed.
                    if (!released && FormTech.Held(gameObject))
                    {
                        // Charge grows only after FormTime, below the cap, and on ticks where
                        // PayCharge succeeds. Running out of chakra stalls the charge without
                        // ending the state.
                        if (fixedAge >= FormTime && charge < MaxCharge && RasenganCharge.PayCharge(gameObject, NarutoTuning.FormTechChakraPerSecond.Value, GetDeltaTime()))
                        {
                            charge = Mathf.Min(MaxCharge, charge + GetDeltaTime());
                        }
                    }
                    else
                    {
                        // Any tick with the button up latches the release, including one during
                        // the form time. The throw then waits until FormTime has passed.
                        released = true;
                    }
                    if (released && fixedAge >= FormTime)
                    {
                        // Returning here leaves the fire and recovery checks to later ticks.
                        Throw();
                        return;
                    }
                }
                else
                {
                    // Assumes a hold that started at FormTime. It feeds only the visuals, so it
                    // can differ from the authority's paid charge.
                    charge = Mathf.Clamp(fixedAge - FormTime, 0f, MaxCharge);
                }
                NarutoCameraZoom zoom = isAuthority ? NarutoCameraZoom.Of(gameObject) : null;
                if (zoom)
                {
                    // Zoom runs from 1.45 with no charge to 1.8 at full charge.
                    zoom.Set("tbb", 1.45f + 0.35f * Frac);
                }
                return;
            }

            // Timeline from the throw at time t: fire at t+0.3, head release at t+0.5, state end
            // at t+0.8.
            if (!fired && fixedAge >= thrownAt + ReleaseDelay)
            {
                Fire();
            }
            // Shortly after the bomb is fired, the head is released.
            if (fired && !headReleased && fixedAge >= thrownAt + ReleaseDelay + 0.2f)
            {
                headReleased = true;
                if (head)
                {
                    head.Release();
                }
            }
            if (isAuthority && fixedAge >= thrownAt + Recovery)
            {
                // Only the authority ends the state.
                outer.SetNextStateToMain();
            }
        }

        private void Throw()
        {
            thrown = true;
            // Records the throw time; all later timings are offsets from it.
            thrownAt = base.fixedAge;
        }

        private void Fire()
        {
            // Set first, so the OnExit check cannot fire a second bomb.
            fired = true;
            // The spawn point is read from the ball before it is destroyed, so the bomb leaves
            // where the ball was shown.
            Vector3 spawn = ball ? ball.transform.position : (characterBody ? characterBody.corePosition : transform.position);
            if (ball)
            {
                Destroy(ball);
            }
            ball = null;
            Util.PlaySound("Play_voidman_m2_shoot", gameObject);
            // The ball is destroyed and the sound plays wherever Fire runs, but only the authority
            // spawns the projectile, and only if the prefab exists.
            if (!isAuthority || !FormFx.tbbProjectile)
            {
                return;
            }
            Ray aim = GetAimRay();
            Vector3 target = aim.GetPoint(150f);
            // A hit on world geometry or precise entity hitboxes, ignoring triggers, replaces the
            // 150 m default target.
            if (Util.CharacterRaycast(gameObject, aim, out RaycastHit hit, 150f, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
            {
                target = hit.point;
            }
            // Aimed from the ball toward the crosshair point rather than along the camera ray, so
            // the bomb converges on what the player aims at.
            Vector3 dir = target - spawn;
            // A target on top of the ball would give a near-zero vector, so the raw aim direction
            // is used instead.
            if (dir.sqrMagnitude < 0.01f)
            {
                dir = aim.direction;
            }
            NarutoChakraController master = NarutoClones.ChakraSource(gameObject);
            // Damage runs from 60% of the full value at no charge to 100% at full charge. Force
            // carries the same charge fraction.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = FormFx.tbbProjectile,
                position = spawn,
                rotation = Util.QuaternionSafeLookRotation(dir.normalized),
                owner = gameObject,
                damage = damageStat * FormTech.MaxRasenganCoef(master) * NarutoTuning.TbbDamageMult.Value * Mathf.Lerp(0.6f, 1f, Frac),
                force = Frac,
                crit = RollCrit(),
                damageTypeOverride = DamageTypeCombo.GenericSpecial,
                speedOverride = NarutoTuning.TbbSpeed.Value
            });
        }

        public override void OnExit()
        {
            // If the state is interrupted after the throw but before the bomb fires, the bomb
            // still fires here.
            if (thrown && !fired)
            {
                Fire();
            }
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.25f);
            if (ball)
            {
                Destroy(ball);
            }
            if (head && !headReleased)
            {
                head.Release();
            }
            // Restarts the caster's effects that MuteOwnEffects stopped, skipping any that were
            // destroyed meanwhile.
            foreach (var ps in muted)
            {
                if (ps)
                {
                    ps.Play(true);
                }
            }
            hover.Release();
            NarutoCameraZoom.Of(gameObject)?.Hold("tbb", 0.6f);
            base.OnExit();
        }

        /// <summary>
        /// Before the throw, only Skill-priority or higher can interrupt. After the throw, anything
        /// can.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => thrown ? InterruptPriority.Any : InterruptPriority.Skill;
    }

    /// <summary>
    /// Kurama: hold to charge the avatar transformation. At full charge the
    /// caster grows into the avatar if there is room; releasing the key early
    /// ends the cast without growing. The cast cannot be interrupted.
    /// </summary>
    public class KuramaAvatarCharge : BaseSkillState
    {
        /// <summary>
        /// The 0.2 floor keeps the progress fraction from dividing by zero.
        /// </summary>
        private static float ChargeTime => Mathf.Max(0.2f, NarutoTuning.AvatarChargeTime.Value);
        private AvatarChargeFx fx;
        /// <summary>
        /// The controller whose skillLock was raised, kept so OnExit lowers the same counter.
        /// </summary>
        private NarutoChakraController lockOwner;
        /// <summary>
        /// Ensures the avatar request, or the no-room message, happens only once.
        /// </summary>
        private bool done;

        public override void OnEnter()
        {
            base.OnEnter();
            lockOwner = GetComponent<NarutoChakraController>();
            if (lockOwner)
            {
                // Paired with the decrement in OnExit, which runs on every exit path.
                lockOwner.skillLock++;
            }

            fx = AvatarChargeFx.Spawn(characterBody);
            Util.PlaySound("Play_voidman_m2_chargeUp", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            float frac = Mathf.Clamp01(fixedAge / ChargeTime);
            if (fx)
            {
                // Progress is pushed to the effect on every client. The rest of this method runs
                // only on the authority.
                fx.progress = frac;
            }
            if (!isAuthority)
            {
                return;
            }
            // Keep the body still while it condenses.
            if (characterMotor)
            {
                // Horizontal speed is damped 15% per tick and vertical speed is untouched. After
                // ten ticks about 20% of the horizontal speed remains.
                characterMotor.velocity = new Vector3(characterMotor.velocity.x * 0.85f, characterMotor.velocity.y, characterMotor.velocity.z * 0.85f);
            }
            // Zoom eases from 1 toward a value based on the avatar height. For example, a Height
            // of 3.6 gives 1 + (2 − 1) × 0.45 = 1.45 at full charge.
            NarutoCameraZoom.Of(gameObject)?.Set("avatarCharge", Mathf.Lerp(1f, 1f + (NarutoKuramaAvatar.Height / 1.8f - 1f) * 0.45f, frac));
            var avatar = NarutoKuramaAvatar.Of(gameObject);
            // Without an avatar component on the body, the cast simply ends.
            if (!avatar)
            {
                outer.SetNextStateToMain();
                return;
            }
            // Releasing the key before the charge completes ends the cast
            // without requesting the avatar.
            if (frac < 1f)
            {
                if (!avatar.KeyHeld())
                {
                    outer.SetNextStateToMain();
                }
                return;
            }
            if (done)
            {
                return;
            }
            done = true;
            // With no room, the cast still ends. Only player-controlled bodies get the chat
            // notice.
            if (avatar.HasRoom())
            {
                avatar.Request(true);
            }
            else if (characterBody.isPlayerControlled)
            {
                RoR2.Chat.AddMessage("<color=#ffb347>Kurama Avatar</color>: not enough room to grow here.");
            }
            outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (lockOwner)
            {
                lockOwner.skillLock--;
            }
            // The FX finishes as a success only if the charge completed.
            if (fx)
            {
                // Passes whether the full charge was reached, so an early release finishes the
                // effect differently from a completed one.
                fx.Release(done);
            }
            base.OnExit();
        }

        /// <summary>
        /// Only death-level interrupts can end the cast early.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
