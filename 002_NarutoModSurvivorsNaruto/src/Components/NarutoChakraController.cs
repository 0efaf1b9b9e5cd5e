/*
 * Builds a chakra resource pool and a mastery tracker from tuning values, copies tuning into the
 * body's stats and its optional defense and movement components, and runs a hold-to-charge state.
 * Awake installs provider lambdas that read the tuning values each time they are called, so later
 * tuning edits reach the pool and tracker without rewiring. Start applies tuning once and
 * subscribes to NarutoTuning.Changed, and OnDestroy removes that subscription. Update sets
 * isCharging from the charge key on the instance with effective authority, and FixedUpdate adds
 * the charge rate to the pool on each physics tick while charging. Static hooks slow charging
 * bodies and refuse skill execution while charging or locked.
 */
using System;
using R2API;
using RoR2;
using SurvivorFramework.Mastery;
using SurvivorFramework.Resources;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.Components;

[RequireComponent(typeof(ResourcePool), typeof(MasteryTracker))]
public class NarutoChakraController : MonoBehaviour
{
    public static readonly Color ChakraBlue = new Color(0.3f, 0.6f, 1f);

    /// <summary>Greater than zero blocks skill use and chakra charging.</summary>
    [NonSerialized]
    public int skillLock;

    private CharacterBody body;
    public ResourcePool chakra { get; private set; }
    public MasteryTracker mastery { get; private set; }
    public bool isCharging { get; private set; }

    void Awake()
    {
        body = GetComponent<CharacterBody>();
        chakra = GetComponent<ResourcePool>();
        mastery = GetComponent<MasteryTracker>();

        chakra.displayName = "Chakra";
        chakra.barColor = ChakraBlue;
        var clonesCtl = GetComponent<NarutoCloneController>();
        // The clone controller is looked up once, here; if it is absent, only this controller's
        // own charging makes the bar glow.
        chakra.glowProvider =
            () => isCharging || clonesCtl && clonesCtl.chargeCount > 0;
        // Growth starts after mastery 1: at totalMastery 0 or 1 the factor is 0, and at 3 it is 2,
        // giving max = base + 2 × per-mastery.
        chakra.maxProvider =
            () => NarutoTuning.ChakraPoolBase.Value
                + NarutoTuning.ChakraPoolPerMastery.Value * (Mathf.Max(1, mastery.totalMastery) - 1);
        chakra.regenProvider =
            () => NarutoTuning.ChakraRegenBase.Value
                + NarutoTuning.ChakraRegenPerMastery.Value * (Mathf.Max(1, mastery.totalMastery) - 1);

        mastery.xpBaseProvider = () => NarutoTuning.MasteryXpBase.Value;
        mastery.xpGrowthProvider = () => NarutoTuning.MasteryXpGrowth.Value;
        mastery.xpPerSecond = () => NarutoTuning.MasteryXpPerSecond.Value;
        mastery.xpPerKill = () => NarutoTuning.MasteryXpPerKill.Value;
        mastery.eliteKillMult = () => NarutoTuning.MasteryEliteKillMult.Value;
        mastery.bossKillMult = () => NarutoTuning.MasteryBossKillMult.Value;
        mastery.startLevelProvider = () => NarutoTuning.MasteryStartLevel.Value;
    }

    void Start()
    {
        ApplyTuning();
        // The static event holds this delegate, so the unsubscribe in OnDestroy is needed to stop
        // callbacks into a destroyed body.
        NarutoTuning.Changed += ApplyTuning;
    }

    void OnDestroy() => NarutoTuning.Changed -= ApplyTuning;

    void ApplyTuning()
    {
        if (!body)
            return;
        // The flag is cleared as well as set, so turning the setting off at runtime takes fall
        // damage back.
        if (NarutoTuning.BodyNoFallDamage.Value)
            body.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
        else
            body.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
        body.baseMaxHealth = NarutoTuning.BodyHp.Value;
        body.levelMaxHealth = NarutoTuning.BodyHpPerLevel.Value;
        body.baseRegen = NarutoTuning.BodyRegen.Value;
        body.levelRegen = NarutoTuning.BodyRegenPerLevel.Value;
        body.baseDamage = NarutoTuning.BodyDamage.Value;
        body.levelDamage = NarutoTuning.BodyDamagePerLevel.Value;
        body.baseMoveSpeed = NarutoTuning.BodySpeed.Value;
        body.baseArmor = NarutoTuning.BodyArmor.Value;
        body.baseJumpCount = NarutoTuning.BodyJumps.Value;

        var sub = GetComponent<SurvivorFramework.Defense.SubstitutionController>();
        if (sub)
        {
            sub.minDistance = NarutoTuning.SubTeleportMinDist.Value;
            sub.maxDistance = NarutoTuning.SubTeleportMaxDist.Value;
            sub.invulnSeconds = NarutoTuning.SubInvulnSeconds.Value;
            sub.negateDamageOverTime = NarutoTuning.SubNegateDamageOverTime.Value;
        }
        var walker = GetComponent<SurvivorFramework.Movement.SurfaceWalker>();
        if (walker)
        {
            walker.wallEnabled = NarutoTuning.WallEnabled.Value;
            walker.runSpeedMult = NarutoTuning.WallRunSpeedMult.Value;
            walker.climbBoostMult = NarutoTuning.WallClimbBoostMult.Value;
            walker.maxSlideSeconds = NarutoTuning.WallMaxSlideSeconds.Value;
            walker.waterEnabled = NarutoTuning.WaterEnabled.Value;
        }

        NarutoSurvivor.ApplySkillTuning();
        // Marking stats dirty makes the new base values count in the next stat recalculation.
        body.MarkAllStatsDirty();
    }

    void Update()
    {
        // isCharging changes only past this check, so on copies without authority it stays false
        // and FixedUpdate adds nothing.
        if (!body || !body.hasEffectiveAuthority)
            return;
        bool wantCharge = skillLock <= 0
            && ChargeKeyHeld()
            && body.healthComponent
            && body.healthComponent.alive;
        // Acting only on a change means stats are dirtied and the pose is played once per
        // transition, not on every frame.
        if (wantCharge != isCharging)
        {
            isCharging = wantCharge;
            body.MarkAllStatsDirty();
            PlayChargePose(isCharging);
        }
    }

    void PlayChargePose(bool on) => SurvivorFramework.Net.AnimSync.Play(
        body, "Arms, Override", on ? "ChakraCharge" : "BufferEmpty", 0.15f);

    void FixedUpdate()
    {
        if (isCharging)
            chakra.pendingRateThisTick += NarutoTuning.ChakraChargeBaseRate.Value;
    }

    bool ChargeKeyHeld()
    {
        var lu = LocalUserManager.GetFirstLocalUser();
        // A focused UI, a missing local user, or a local user bound to a different body all count
        // as the key not being held.
        if (lu == null || lu.isUIFocused || (lu.cachedBody && lu.cachedBody != body))
            return false;
        if (PauseManager.isPaused)
            return false;
        return Input.GetKey(NarutoTuning.InputChakraCharge.Value.MainKey);
    }

    /// <summary>Installs the global hooks, once per session.</summary>
    internal static void InstallHooks()
    {
        RecalculateStatsAPI.GetStatCoefficients += (sender, args) =>
        {
            var ctrl = sender ? sender.GetComponent<NarutoChakraController>() : null;
            if (ctrl && ctrl.isCharging)
            {
                // The multiplier is clamped to 0.05–1, and 1/m − 1 turns it into a reduction term:
                // with m = 0.5 the term is 1, so speed is halved when there are no other
                // reductions.
                float m = Mathf.Clamp(NarutoTuning.ChakraChargeMoveSpeedMult.Value, 0.05f, 1f);
                args.moveSpeedReductionMultAdd += 1f / m - 1f;
            }
        };
        On.RoR2.GenericSkill.CanExecute += (orig, self) =>
        {
            if (self.characterBody)
            {
                var ctrl = self.characterBody.GetComponent<NarutoChakraController>();
                // Returning false without calling orig blocks every skill slot on the body.
                if (ctrl && (ctrl.isCharging || ctrl.skillLock > 0))
                    return false;
            }
            return orig(self);
        };
    }
}
