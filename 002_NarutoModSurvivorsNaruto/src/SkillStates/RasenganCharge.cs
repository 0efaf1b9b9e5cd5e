/*
 * While the key is held, the authority grows chargeTime and pays chakra each tick, and the orb's
 * size follows exp(growth rate × chargeTime) up to a mastery-scaled cap. Lock-on targets are
 * re-found on a timer. On release the state waits for MinHoldSeconds, then hands the charge time,
 * orb and target to a RasenganDash. Virtual members let subclasses change the pose, cost, size and
 * dash.
 */
using EntityStates;
using NarutoMod.Survivors.Naruto.Components;
using RoR2;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    public class RasenganCharge : BaseSkillState
    {
        // Releases shorter than this fire as a tap.
        public const float TapThreshold = 0.2f;

        protected float chargeTime;
        protected float maxCharge;
        protected GameObject orb;
        protected NarutoChakraController chakra;
        protected bool isClone;

        // lock-on
        HurtBox target;
        Indicator indicator;
        float retargetTimer;
        bool released;

        /// <summary>
        /// Returns the charge time at which SizeFor reaches the cap, computed as ln(maxSize) /
        /// growth rate. Example: cap 4 and growth 0.5 give about 2.77 s. The size is floored just
        /// above 1 so the log stays positive.
        /// </summary>
        public static float MaxChargeFor(NarutoChakraController c)
        {
            float total = c && c.mastery ? c.mastery.totalMastery : 1;
            float scale = Mathf.Lerp(1f, NarutoTuning.RasenganMaxSizeMult.Value,
                Mathf.Clamp01((total - 1f) / Mathf.Max(1f, NarutoTuning.RasenganMaxSizeMastery.Value - 1f)));
            float maxSize = NarutoTuning.RasenganMaxSize.Value * scale;
            return Mathf.Log(Mathf.Max(1.0001f, maxSize)) / Mathf.Max(0.01f, NarutoTuning.RasenganSizeGrowthRate.Value);
        }

        public static int PhaseFor(float size)
        {
            // Thresholds are checked from the largest down, so a massive-sized orb is phase 2 even
            // though it also passes the big-ball threshold.
            return size >= NarutoTuning.RasenganMassiveSize.Value ? 2
                 : size >= NarutoTuning.RasenganBigBallSize.Value ? 1 : 0;
        }

        public static float MaxSizeFor(NarutoChakraController c)
        {
            float total = c && c.mastery ? c.mastery.totalMastery : 1;
            // Mastery scales the cap linearly, from 1× at mastery 1 up to the multiplier at
            // RasenganMaxSizeMastery. Example: mastery 3, a mastery cap of 5 and a multiplier of 2
            // give (3−1)/(5−1) = 0.5, so the scale is 1.5. Without a controller or mastery,
            // mastery counts as 1.
            float scale = Mathf.Lerp(1f, NarutoTuning.RasenganMaxSizeMult.Value,
                Mathf.Clamp01((total - 1f) / Mathf.Max(1f, NarutoTuning.RasenganMaxSizeMastery.Value - 1f)));
            return NarutoTuning.RasenganMaxSize.Value * scale;
        }

        public static float SizeFor(float chargeTime, NarutoChakraController c)
        {
            return Mathf.Min(Mathf.Exp(NarutoTuning.RasenganSizeGrowthRate.Value * Mathf.Max(0f, chargeTime)), Mathf.Max(1f, MaxSizeFor(c)));
        }

        protected virtual string PoseLayer => "RightArm, Override";
        protected virtual string StartPose => "RasenganCharge";
        protected virtual bool PaysPerSecond => true;
        protected virtual float ChakraPerSecond => NarutoTuning.RasenganChakraPerSecond.Value;
        protected virtual bool UsePhases => true;
        protected virtual bool AllowTap => true;
        protected virtual bool AllowLockOn => NarutoTuning.RasenganLockOn.Value || isClone;
        protected virtual float MinHoldSeconds => NarutoTuning.RasenganChargeUp.Value;
        protected virtual bool HeldKey() => IsKeyDownAuthority();
        protected virtual float MaxChargeSeconds()
        {
            // Clones apply the same formula to the chakra source's max size multiplied by
            // CloneMaxSizeFraction.
            if (isClone)
                return Mathf.Log(Mathf.Max(1.0001f, MaxSizeFor(chakra) * NarutoTuning.CloneMaxSizeFraction.Value)) / Mathf.Max(0.01f, NarutoTuning.RasenganSizeGrowthRate.Value);
            return MaxChargeFor(chakra);
        }

        // Spends charge chakra from the given body; clones and bodies without chakra pay nothing.
        internal static bool PayCharge(GameObject go, float perSecond, float dt)
        {
            // Counts as paid, without spending anything, when there is no object, no positive
            // cost, the body is a clone, or it has no chakra controller or pool.
            if (!go || perSecond <= 0f || NarutoMod.Survivors.Naruto.Clones.NarutoClones.IsClone(go)) return true;
            var pc = go.GetComponent<NarutoChakraController>();
            if (!pc || !pc.chakra) return true;
            var clone = go.GetComponent<NarutoCloneController>();
            return pc.chakra.TrySpend(perSecond * (clone ? clone.MimicCostMult : 1f) * dt);
        }

        // Charge rate grows with the time already charged.
        protected virtual float ChargeRate() => NarutoTuning.RasenganChargeRate.Value *
            (1f + NarutoTuning.RasenganChargeGrowth.Value * chargeTime);
        protected virtual GameObject MakeOrb() => RasenganVisuals.SpawnOrb(
            FindModelChild("RasenganPalm") ?? FindModelChild("HandR") ?? transform);
        protected virtual float VisualSize(float t) => SizeFor(t, chakra);
        protected virtual void SetOrbSize(float size) => RasenganVisuals.SetSize(orb, size);
        protected virtual RasenganDash MakeDash() => new RasenganDash();
        protected virtual void TickFx(float size, float dt) { }

        protected string armPose = "RasenganCharge";  // which of the two is on the arm right now
        /// <summary>
        /// Taken from the body's clone controller when present, otherwise 1; it scales the per-tick
        /// chakra cost.
        /// </summary>
        float costMult = 1f;

        protected virtual void UpdatePose()
        {
            // Raise the arm once the orb reaches Big Ball size; sprinting carries it behind.
            bool raised = phase >= 1;
            string want = base.characterBody && base.characterBody.isSprinting ? "RasenganBehind"
                        : raised ? "RasenganRaise" : "RasenganCharge";
            if (want != armPose)
            {
                armPose = want;
                PlayCrossfade("RightArm, Override", want, 0.3f);
            }
            var hold = RasenganVisuals.SteadyHold.On(orb, transform);
            // The steady hold is active only when the orb is at big-ball size or larger and is
            // carried behind while sprinting.
            if (hold) hold.active = raised && armPose == "RasenganBehind";
        }

        public static readonly string[] PhaseNames = { "Rasengan", "Big Ball Rasengan", "Massive Rasengan" };
        protected int phase;
        float popTime;

        public override void OnEnter()
        {
            base.OnEnter();
            armPose = StartPose;
            PlayCrossfade(PoseLayer, StartPose, 0.12f);
            chakra = NarutoMod.Survivors.Naruto.Clones.NarutoClones.ChakraSource(gameObject);
            isClone = NarutoMod.Survivors.Naruto.Clones.NarutoClones.IsClone(gameObject);
            costMult = GetComponent<NarutoCloneController>()?.MimicCostMult ?? 1f;
            maxCharge = MaxChargeSeconds();
            orb = MakeOrb();
            if (isClone) ChakraModelSpin.NoLight(orb);
            if (isAuthority && base.characterBody && base.characterBody.isPlayerControlled) indicator = RasenganVisuals.MakeIndicator(gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The recharge is held while charging.
            if (isAuthority && activatorSkillSlot) activatorSkillSlot.rechargeStopwatch = 0f;
            float dt = GetDeltaTime();

            // Lock-on targeting.
            if (isAuthority)
            {
                retargetTimer -= dt;
                if (retargetTimer <= 0f && AllowLockOn)
                {
                    // Targets are searched every 0.1 s, within a range that depends on the current
                    // charge time.
                    retargetTimer = 0.1f;
                    target = RasenganTargeting.Find(gameObject, GetTeam(), GetAimRay(), RasenganTargeting.RangeFor(chargeTime));
                }
                if (indicator != null)
                {
                    bool show = fixedAge >= TapThreshold && RasenganTargeting.Valid(target) && NarutoTuning.RasenganLockOn.Value;
                    indicator.targetTransform = show ? target.transform : null;
                    indicator.active = show;
                }
            }

            if (isAuthority)
            {
                if (!released && HeldKey())
                {
                    float rate = ChargeRate();
                    // Charge grows only below the cap, and only when it is paid for or exempt from
                    // payment. Cost scales with the current rate over the base rate: with growth
                    // 0.5 and 2 s charged, chakra drains twice as fast. A failed spend stops
                    // growth, but the state keeps holding.
                    if (chargeTime < maxCharge && (isClone || !PaysPerSecond ||
                        (chakra && chakra.chakra.TrySpend(costMult * ChakraPerSecond * (rate / Mathf.Max(0.05f, NarutoTuning.RasenganChargeRate.Value)) * dt))))
                        chargeTime = Mathf.Min(maxCharge, chargeTime + dt * rate);
                }
                else
                {
                    // heldFor records how long the key was held, since fixedAge keeps rising while
                    // the state lingers after release.
                    if (!released) { released = true; heldFor = fixedAge; }
                    if (fixedAge >= MinHoldSeconds)   // linger after release, then fire
                    {
                        float cast = AllowTap && heldFor < TapThreshold ? 0f : chargeTime;
                        var shown = orb ? orb.GetComponent<RasenganVisuals.SteadyHold>() : null;
                        if (shown) shown.active = false;            // cast replaces the show pose
                        var dash = MakeDash();
                        dash.chargeTime = cast;
                        dash.carriedOrb = orb;
                        dash.lockedTarget = target;
                        dash.activatorSkillSlot = activatorSkillSlot;
                        outer.SetNextState(dash);
                        // Ownership of the orb passes to the dash; clearing it stops OnExit from
                        // destroying it.
                        orb = null;
                        return;
                    }
                }
            }
            else chargeTime = Mathf.Min(fixedAge, maxCharge);

            // Off the authority, chargeTime only follows elapsed time capped at maxCharge, so
            // remote orbs grow one charge-second per second, whatever the charge rate.
            float size = VisualSize(chargeTime);
            int np = UsePhases ? PhaseFor(size) : 0;
            // Phase only ever rises. Each rise plays a sound with an attack-speed value of 1.25
            // for phase 1 or 1.5 for phase 2.
            if (np > phase)
            {
                phase = np; popTime = 0.18f;
                Util.PlayAttackSpeedSound(np == 2 ? "Play_mage_m2_charge" : "Play_mage_m1_cast_lightning", gameObject, 1f + 0.25f * np);
            }
            // The pop swells the orb over 0.18 s: halfway through, sin(0.5π) = 1 gives 1.22× size,
            // returning to 1× at the end.
            if (popTime > 0f) { popTime -= dt; size *= 1f + 0.22f * Mathf.Sin(Mathf.Clamp01(1f - popTime / 0.18f) * Mathf.PI); }
            SetOrbSize(size);
            TickFx(size, dt);
            UpdateCameraZoom(size, dt);
            UpdatePose();
        }

        // Pull the camera back while the orb blocks the view.
        void UpdateCameraZoom(float size, float dt)
        {
            if (!isAuthority || !base.characterBody || !base.characterBody.isPlayerControlled || !orb) return;
            var zoom = Components.NarutoCameraZoom.Of(gameObject);
            if (!zoom) return;
            // Example: size 4 gives a radius of about 0.75. The orb blocks the view if it is in
            // front of the camera and within 0.75 × 1.2 + 0.3 ≈ 1.2 of the camera's forward axis.
            float radiusM = 0.288f * size * 0.5f * 1.3f;
            var cam = LocalUserManager.GetFirstLocalUser()?.cameraRigController;
            Camera sceneCam = cam ? cam.sceneCam : null;
            bool blocking = false;
            if (sceneCam && radiusM > 0.5f)
            {
                Vector3 toOrb = orb.transform.position - sceneCam.transform.position;
                float along = Vector3.Dot(toOrb, sceneCam.transform.forward);
                blocking = along > 0f && (toOrb - sceneCam.transform.forward * along).magnitude < radiusM * 1.2f + 0.3f;
            }
            // Zoom stays on for 1.2 s after the orb last blocked the view; with a radius of 0.75
            // the factor is 1 + 0.35 × 0.55 ≈ 1.19.
            blockedFor = blocking ? 1.2f : Mathf.Max(0f, blockedFor - dt);
            zoom.Set("rasengan", blockedFor > 0f ? 1f + Mathf.Max(0f, radiusM - 0.4f) * 0.55f : 1f);
        }
        float blockedFor;

        float heldFor;

        public override void OnExit()
        {
            // Ease the camera zoom back, clear the arm pose and drop any orb still held.
            NarutoMod.Survivors.Naruto.Components.NarutoCameraZoom.Of(gameObject)?.Hold("rasengan", 1.2f);
            PlayCrossfade(PoseLayer, "BufferEmpty", 0.15f);
            // When a subclass uses another pose layer, the right-arm layer is cleared too, since
            // the base UpdatePose plays on it.
            if (PoseLayer != "RightArm, Override") PlayCrossfade("RightArm, Override", "BufferEmpty", 0.15f);
            if (indicator != null) { indicator.active = false; indicator = null; }
            if (orb) Destroy(orb);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
