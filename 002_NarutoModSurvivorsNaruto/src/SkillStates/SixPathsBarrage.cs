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
    /// Chakra-mode M1 (Barrage of the Six Paths): the caster and a fan of
    /// clones each charge a rasenshuriken while the button is held, then all
    /// throw at the aim point together. The clones are dispelled on exit.
    /// </summary>
    public class SixPathsBarrage : BaseSkillState, IFormTechnique, IRooted
    {
        private const float FormTime = 0.55f;
        /// <summary>
        /// A shorter gap than the bomb's between the throw pose and the launch.
        /// </summary>
        private const float ReleaseDelay = 0.16f;
        /// <summary>Time from the throw until the state ends.</summary>
        private const float Recovery = 0.9f;

        private GameObject held;
        /// <summary>
        /// Index-parallel to clones. An entry is null where the clone or its ball failed to spawn.
        /// </summary>
        private GameObject[] clonesHeld;
        private FormFx.Puppet[] clones;
        private float charge;
        private bool released;
        private bool thrown;
        private bool fired;
        /// <summary>
        /// Remembers which layer the throw played on, so OnExit clears that same layer.
        /// </summary>
        private bool fullBody;
        private float thrownAt;
        private readonly Hover hover = new Hover();

        private float MaxCharge => Mathf.Max(0.2f, NarutoTuning.SpBarrageChargeSeconds.Value);
        private float Frac => Mathf.Clamp01(charge / MaxCharge);
        /// <summary>
        /// Caps the clone count at 0 to 8. Zero means the caster throws alone.
        /// </summary>
        private int Count => Mathf.Clamp(NarutoTuning.SpBarrageClones.Value, 0, 8);

        public override void OnEnter()
        {
            base.OnEnter();
            PlayCrossfade("RightArm, Override", "RasenganRaise", 0.15f);
            // Falls back through the right hand to the body root, so the held ball always has a
            // parent.
            Transform palm = FindModelChild("RasenganPalm") ?? FindModelChild("HandR") ?? transform;
            held = RasenshurikenVisuals.SpawnHeld(palm);
            Util.PlaySound("Play_mage_m2_charge", gameObject);
            if (characterMotor)
            {
                hover.Set(characterMotor, !characterMotor.isGrounded);
            }

            int n = Count;
            clones = new FormFx.Puppet[n];
            clonesHeld = new GameObject[n];
            // Fan the clones out behind the caster across 260°.
            Vector3 fwd = characterDirection ? characterDirection.forward : transform.forward;
            fwd.y = 0f;
            fwd.Normalize();
            for (int i = 0; i < n; i++)
            {
                // A single clone stands straight behind the caster; otherwise
                // clones alternate between two distances.
                float angle = n == 1 ? 180f : Mathf.Lerp(-130f, 130f, (float)i / (n - 1)) + 180f;
                Vector3 dir = Quaternion.Euler(0f, angle, 0f) * fwd;
                // Even-indexed clones stand 3.2 m out and odd-indexed ones 4.0 m.
                float dist = 3.2f + 0.8f * (i % 2);
                FormFx.Puppet clone = FormFx.SpawnPuppet(characterBody, characterBody.footPosition + dir * dist, fwd, characterMotor && !characterMotor.isGrounded);
                clones[i] = clone;
                // A failed spawn leaves null in both arrays. Every later loop checks for it.
                if (!clone)
                {
                    continue;
                }
                // Charge pose on the arm layer; the full-body throw replaces it
                // at release.
                clone.Pose("RightArm, Override", "RasenganRaise", 0.1f);
                GameObject cheld = RasenshurikenVisuals.SpawnHeld(clone.Child("RasenganPalm") ?? clone.Child("HandR") ?? clone.transform);
                foreach (var s in cheld ? cheld.GetComponentsInChildren<ChakraModelSpin>() : new ChakraModelSpin[0])
                {
                    s.tint = FormFx.BeastTints[i];
                }
                // Lights are removed from the clones' balls; only the caster's ball keeps its
                // lights.
                foreach (var l in cheld ? cheld.GetComponentsInChildren<Light>() : new Light[0])
                {
                    Destroy(l);
                }
                clonesHeld[i] = cheld;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Same charge and release rules as the bomb, with this state's own timings.
            if (!thrown)
            {
                if (isAuthority)
                {
                    if (!released && FormTech.Held(gameObject))
                    {
                        if (fixedAge >= FormTime && charge < MaxCharge && RasenganCharge.PayCharge(gameObject, NarutoTuning.FormTechChakraPerSecond.Value, GetDeltaTime()))
                        {
                            charge = Mathf.Min(MaxCharge, charge + GetDeltaTime());
                        }
                    }
                    else
                    {
                        released = true;
                    }
                    if (released && fixedAge >= FormTime)
                    {
                        Throw();
                        return;
                    }
                }
                else
                {
                    charge = Mathf.Clamp(fixedAge - FormTime, 0f, MaxCharge);
                }

                // Grow the palm ball with the charge; clones mirror it slightly smaller.
                float formFrac = Mathf.Clamp01(fixedAge / FormTime);
                // Grows from 0.35 to 1 while forming, then up to 2.8 times at full charge. For
                // example, formFrac 1 and Frac 0.5 give 1.9.
                float scale = Mathf.Lerp(0.35f, 1f, formFrac) * (1f + 1.8f * Frac);
                RasenshurikenVisuals.SetHeldSize(held, scale, formFrac);
                if (clonesHeld != null)
                {
                    foreach (var ch in clonesHeld)
                    {
                        RasenshurikenVisuals.SetHeldSize(ch, scale * 0.85f, formFrac);
                    }
                }

                // Turn the clones toward the aim.
                Vector3 aimF = characterDirection ? characterDirection.forward : transform.forward;
                aimF.y = 0f;
                if (clones != null && aimF.sqrMagnitude > 0.001f)
                {
                    foreach (var clone in clones)
                    {
                        if (clone)
                        {
                            // Moves 20% of the remaining angle each tick, so clones ease toward
                            // the aim instead of snapping.
                            clone.transform.rotation = Quaternion.Slerp(clone.transform.rotation, Quaternion.LookRotation(AimFlat()), 0.2f);
                        }
                    }
                }
                NarutoCameraZoom zoom = isAuthority ? NarutoCameraZoom.Of(gameObject) : null;
                if (zoom)
                {
                    zoom.Set("barrage", 1.45f);
                }
                return;
            }

            // Fires ReleaseDelay after the throw, and the state ends Recovery after it.
            if (!fired && fixedAge >= thrownAt + ReleaseDelay)
            {
                Fire();
            }
            if (isAuthority && fixedAge >= thrownAt + Recovery)
            {
                outer.SetNextStateToMain();
            }
        }

        /// <summary>Level horizontal aim direction.</summary>
        private Vector3 AimFlat()
        {
            Vector3 f = GetAimRay().direction;
            f.y = 0f;
            // Falls back to the transform's forward when aiming straight up or down.
            return f.sqrMagnitude > 0.0001f ? f.normalized : transform.forward;
        }

        private void Throw()
        {
            thrown = true;
            thrownAt = base.fixedAge;
            // Drop the charge pose and play the throw: full body when grounded
            // and nearly still, the gesture layer otherwise. Clones always
            // throw full body.
            PlayCrossfade("RightArm, Override", "BufferEmpty", 0.1f);
            Vector3 motion = characterMotor ? characterMotor.velocity : Vector3.zero;
            motion.y = 0f;
            // Horizontal speed under 1.5 while grounded counts as standing still.
            fullBody = motion.magnitude < 1.5f && isGrounded;
            PlayCrossfade(fullBody ? "FullBody, Override" : "Gesture, Override", "RasenshurikenThrow", 0.08f);
            if (clones != null)
            {
                foreach (var clone in clones)
                {
                    if (clone)
                    {
                        clone.Pose("RightArm, Override", "BufferEmpty", 0.08f);
                        clone.Pose("FullBody, Override", "RasenshurikenThrow", 0.08f);
                    }
                }
            }
        }

        private void Fire()
        {
            fired = true;
            Util.PlaySound("HenryBombThrow", gameObject);
            Ray aim = GetAimRay();
            // Default target is 120 m along the aim, replaced by the first world or entity hit.
            Vector3 target = aim.GetPoint(120f);
            if (Util.CharacterRaycast(gameObject, aim, out RaycastHit hit, 120f, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
            {
                target = hit.point;
            }
            // Capture clone origins before their visuals vanish; a missing held
            // ball falls back to the caster's position.
            var origins = new List<Vector3>();
            if (clonesHeld != null)
            {
                foreach (var ch in clonesHeld)
                {
                    // A clone's shuriken starts at the first child of its held ball. A missing
                    // ball uses the caster's position.
                    origins.Add(ch && ch.transform.childCount > 0 ? ch.transform.GetChild(0).position : transform.position);
                }
            }
            if (held)
            {
                Destroy(held);
            }
            held = null;
            if (clonesHeld != null)
            {
                foreach (var ch in clonesHeld)
                {
                    if (ch)
                    {
                        Destroy(ch);
                    }
                }
            }
            clonesHeld = null;
            // Visuals are removed on every client, but only the authority spawns projectiles.
            if (!isAuthority)
            {
                return;
            }
            // Per-shot damage is interpolated between the tick-damage minimum and maximum by Frac,
            // then multiplied. One crit roll is shared by every shot.
            float dmg = damageStat * Mathf.Lerp(NarutoTuning.RasenshurikenTickDamageMin.Value, NarutoTuning.RasenshurikenTickDamageMax.Value, Frac) * NarutoTuning.SpBarrageDamageMult.Value;
            bool crit = RollCrit();
            // Every shuriken, the caster's and each clone's, shares damage,
            // crit and speed and flies at the aim point; clones fire the
            // beast-tinted variants.
            void Shoot(GameObject prefab, Vector3 from)
            {
                if (!prefab)
                {
                    return;
                }
                Vector3 d = target - from;
                // Guards against a zero direction when the origin sits on the target.
                if (d.sqrMagnitude < 0.01f)
                {
                    d = aim.direction;
                }
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = prefab,
                    position = from,
                    rotation = Util.QuaternionSafeLookRotation(d.normalized),
                    owner = gameObject,
                    damage = dmg,
                    force = Frac,
                    crit = crit,
                    damageTypeOverride = DamageTypeCombo.GenericSpecial,
                    speedOverride = NarutoTuning.RasenshurikenSpeed.Value
                });
            }
            // The caster's shuriken starts at the aim ray origin, not at the palm.
            Shoot(RasenshurikenVisuals.projectilePrefab, aim.origin);
            for (int i = 0; i < origins.Count; i++)
            {
                // Clone i uses beast prefab i modulo their count, and the default prefab when that slot is null.
                Shoot(FormFx.beastProjectiles[i % FormFx.beastProjectiles.Length] ?? RasenshurikenVisuals.projectilePrefab, origins[i]);
            }
        }

        public override void OnExit()
        {
            // A throw interrupted before its launch still fires all the shuriken.
            if (thrown && !fired)
            {
                Fire();
            }
            // After a throw, the layer chosen in Throw is cleared. Otherwise the arm charge pose
            // is cleared.
            if (thrown)
            {
                PlayCrossfade(fullBody ? "FullBody, Override" : "Gesture, Override", "BufferEmpty", 0.3f);
            }
            else
            {
                PlayCrossfade("RightArm, Override", "BufferEmpty", 0.15f);
            }
            if (held)
            {
                Destroy(held);
            }
            if (clonesHeld != null)
            {
                foreach (var ch in clonesHeld)
                {
                    if (ch)
                    {
                        Destroy(ch);
                    }
                }
            }
            // Clones are dispelled on every exit, whether the barrage was thrown or cancelled.
            if (clones != null)
            {
                foreach (var clone in clones)
                {
                    if (clone)
                    {
                        clone.Dispel();
                    }
                }
            }
            hover.Release();
            NarutoCameraZoom.Of(gameObject)?.Hold("barrage", 0.8f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => thrown ? InterruptPriority.Any : InterruptPriority.Skill;
    }
}
