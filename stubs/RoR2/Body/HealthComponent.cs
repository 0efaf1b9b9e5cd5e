// Stand-in for Risk of Rain 2 (HealthComponent, DamageInfo, DamageReport, GlobalEventManager), written for this project from its callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>
    /// Defines the damage, proc and report types, and a health component that takes damage through
    /// a hookable call. Damage is spent on barrier first, then shield, then health, and the global
    /// damage and death events fire in that order. Death is reported once per life, because
    /// FixedUpdate clears the guard only while alive; it also adds regen and decays barrier.
    /// </summary>
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0, NonLethal = 1, BypassArmor = 2, ResetCooldownsOnKill = 4, SlowOnHit = 8, WeakPointHit = 16, Stun1s = 32,
        BleedOnHit = 64, IgniteOnHit = 128, Freeze2s = 256, ClayGoo = 512, BypassOneShotProtection = 1024, PercentIgniteOnHit = 2048,
        BypassBlock = 4096, Shock5s = 8192, AOE = 16384, Silent = 32768, FallDamage = 65536, Nullify = 131072, CrippleOnHit = 262144,
        VoidDeath = 524288, ApplyMercExpose = 1048576, DoT = 2097152
    }

    [Flags]
    public enum DamageTypeExtended : ulong { Generic = 0 }

    [Flags]
    public enum DamageSource : byte { NoneSpecified = 0, Primary = 1, Secondary = 2, Utility = 4, Special = 8, Equipment = 16, Hazard = 32, DOT = 64 }

    public partial struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;

        public DamageTypeCombo(DamageType type, DamageTypeExtended extended, DamageSource source)
        { damageType = type; damageTypeExtended = extended; damageSource = source; }

        public static DamageTypeCombo Generic => new DamageTypeCombo(DamageType.Generic, 0, DamageSource.NoneSpecified);
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo(DamageType.Generic, 0, DamageSource.Primary);
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo(DamageType.Generic, 0, DamageSource.Secondary);
        public static DamageTypeCombo GenericUtility => new DamageTypeCombo(DamageType.Generic, 0, DamageSource.Utility);
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo(DamageType.Generic, 0, DamageSource.Special);

        public static implicit operator DamageTypeCombo(DamageType t) => new DamageTypeCombo(t, 0, DamageSource.NoneSpecified);
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageType b) => new DamageTypeCombo(a.damageType | b, a.damageTypeExtended, a.damageSource);
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeCombo b)
            => new DamageTypeCombo(a.damageType | b.damageType, a.damageTypeExtended | b.damageTypeExtended, a.damageSource | b.damageSource);
        public static DamageType operator &(DamageTypeCombo a, DamageType b) => a.damageType & b;
        public static bool operator ==(DamageTypeCombo a, DamageTypeCombo b) => a.damageType == b.damageType && a.damageTypeExtended == b.damageTypeExtended && a.damageSource == b.damageSource;
        public static bool operator !=(DamageTypeCombo a, DamageTypeCombo b) => !(a == b);
        public override bool Equals(object o) => o is DamageTypeCombo c && c == this;
        public override int GetHashCode() => (int)damageType ^ ((int)damageSource << 24);
    }

    public enum DamageColorIndex : byte { Default, Bleed, Heal, Item, Fragile, WeakPoint, CritHeal, Void, DeathMark, Poison, Count }

    public partial class DotController : MonoBehaviour
    {
        public enum DotIndex { None = -1, Bleed, Burn, PercentBurn, Blight, Poison, SuperBleed, StrongerBurn, Count }
    }

    public enum ProcType { Behemoth, ChainLightning, Missile, Count = 64 }

    public partial struct ProcChainMask
    {
        public ulong mask;
        public void AddProc(ProcType p) => mask |= 1UL << (int)p;
        public void RemoveProc(ProcType p) => mask &= ~(1UL << (int)p);
        public bool HasProc(ProcType p) => (mask & (1UL << (int)p)) != 0;
    }

    public partial class DamageInfo
    {
        public GameObject attacker, inflictor;
        public float damage, procCoefficient = 1f;
        public bool crit, rejected, canRejectForce = true;
        public Vector3 position, force;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public DotController.DotIndex dotIndex = DotController.DotIndex.None;
        public ProcChainMask procChainMask;
        public HurtBox inflictedHurtbox;
    }

    public partial class DamageReport
    {
        public readonly DamageInfo damageInfo;
        public readonly HealthComponent victim;
        public readonly CharacterBody victimBody, attackerBody;
        public readonly CharacterMaster victimMaster, attackerMaster, attackerOwnerMaster;
        public readonly GameObject attacker;
        public readonly TeamIndex victimTeamIndex = TeamIndex.None, attackerTeamIndex = TeamIndex.None;
        public readonly bool victimIsElite, victimIsBoss, victimIsChampion;
        public readonly float damageDealt, combinedHealthBeforeDamage;
        public DamageTypeCombo damageType => damageInfo.damageType;
        public DotController.DotIndex dotType => damageInfo.dotIndex;
        public bool isFallDamage => (damageInfo.damageType.damageType & DamageType.FallDamage) != 0;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt, float combinedHealthBeforeDamage)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            this.combinedHealthBeforeDamage = combinedHealthBeforeDamage;
            attacker = damageInfo.attacker;
            victimBody = victim ? victim.body : null;
            if (victimBody)
            {
                victimMaster = victimBody.master;
                victimTeamIndex = victimBody.teamComponent ? victimBody.teamComponent.teamIndex : TeamIndex.None;
                victimIsElite = victimBody.isElite;
                victimIsBoss = victimBody.isBoss;
                victimIsChampion = victimBody.isChampion;
            }
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            if (attackerBody)
            {
                attackerMaster = attackerBody.master;
                attackerTeamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.None;
                attackerOwnerMaster = attackerMaster && attackerMaster.minionOwnership ? attackerMaster.minionOwnership.ownerMaster : null;
            }
        }
    }

    public static partial class GlobalEventManager
    {
        public static event Action<DamageReport> onCharacterDeathGlobal;
        public static event Action<DamageReport> onServerDamageDealt;
        public static event Action<DamageReport> onClientDamageNotified;

        internal static void StandInDamageDealt(DamageReport r) { onServerDamageDealt?.Invoke(r); onClientDamageNotified?.Invoke(r); }
        internal static void StandInDeath(DamageReport r) => onCharacterDeathGlobal?.Invoke(r);
    }

    public partial class HealthComponent : NetworkBehaviour
    {
        static readonly List<HealthComponent> instancesList = new List<HealthComponent>();
        public static readonly ReadOnlyCollection<HealthComponent> readOnlyInstancesList = instancesList.AsReadOnly();

        public float health, shield, barrier;
        public bool godMode, dontShowHealthbar;
        public float globalDeathEventChainsEnabled;
        [NonSerialized] bool deathHandled;
        CharacterBody _body;

        public CharacterBody body { get { if (!_body) _body = GetComponent<CharacterBody>(); return _body; } }
        public float fullHealth => body ? body.maxHealth : 100f;
        public float fullShield => body ? body.maxShield : 0f;
        public float fullBarrier => fullCombinedHealth;
        public float combinedHealth => health + shield + barrier;
        public float fullCombinedHealth => fullHealth + fullShield;
        public float combinedHealthFraction => combinedHealth / Mathf.Max(1f, fullCombinedHealth);
        public bool alive => health > 0f;
        public bool isHealthLow => health / Mathf.Max(1f, fullHealth) <= 0.25f;

        void Awake() { if (health <= 0f && body && body.maxHealth > 0f) health = body.maxHealth; }
        void OnEnable() { if (!instancesList.Contains(this)) instancesList.Add(this); }
        void OnDisable() => instancesList.Remove(this);

        void FixedUpdate()
        {
            if (!alive || !body) return;
            deathHandled = false;
            float dt = Time.fixedDeltaTime;
            // Shield never recharges in this stub, whereas the real component refills it after a
            // spell without damage.
            if (body.regen > 0f && health < fullHealth) health = Mathf.Min(fullHealth, health + body.regen * dt);
            if (barrier > 0f) barrier = Mathf.Max(0f, barrier - fullBarrier / 30f * dt);
        }

        /// <summary>
        /// Before reaching health, damage here passes only through crit, armor, a weak-point bonus
        /// and the invincibility and immune buffs; the real component also weighs items, one-shot
        /// protection and more.
        /// </summary>
        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.Call_TakeDamage((s, d) => s.TakeDamageImpl(d), this, damageInfo);

        void TakeDamageImpl(DamageInfo info)
        {
            if (info == null || !alive || godMode) return;
            var b = body;
            if (b && (b.HasBuff(RoR2Content.Buffs.HiddenInvincibility) || b.HasBuff(RoR2Content.Buffs.Immune))) info.rejected = true;
            if (info.rejected) return;
            var attackerBody = info.attacker ? info.attacker.GetComponent<CharacterBody>() : null;
            float dmg = info.damage;
            if (info.crit) dmg *= attackerBody ? attackerBody.critMultiplier : 2f;
            if (b && (info.damageType.damageType & DamageType.BypassArmor) == 0)
            {
                float armor = b.armor;
                dmg *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            }
            if (info.inflictedHurtbox && info.inflictedHurtbox.damageModifier == HurtBox.DamageModifier.Weak) dmg *= 1.5f;
            dmg = Mathf.Max(0f, dmg);
            float before = combinedHealth;
            float left = dmg;
            if (barrier > 0f) { float t = Mathf.Min(barrier, left); barrier -= t; left -= t; }
            if (shield > 0f) { float t = Mathf.Min(shield, left); shield -= t; left -= t; }
            health -= left;
            if ((info.damageType.damageType & DamageType.NonLethal) != 0 && health < 1f) health = 1f;
            TakeDamageForce(info.force, false, false);
            if (b)
            {
                b.StandInOnDamageTaken();
                if ((info.damageType.damageType & DamageType.Stun1s) != 0)
                {
                    var soh = GetComponent<SetStateOnHurt>();
                    if (soh) soh.SetStun(1f);
                }
            }
            if (attackerBody) attackerBody.StandInOnDamageDealt();
            var report = new DamageReport(info, this, dmg, before);
            // Server and client damage events fire back to back in the same call here, where the
            // real game notifies clients over the network.
            GlobalEventManager.StandInDamageDealt(report);
            if (health <= 0f) Die(report);
        }

        void Die(DamageReport report)
        {
            health = 0f;
            if (deathHandled) return;
            deathHandled = true;
            GlobalEventManager.StandInDeath(report);
            var cdb = GetComponent<CharacterDeathBehavior>();
            if (cdb) cdb.OnDeath();
            var m = body ? body.master : null;
            if (m) m.OnBodyDeath(body);
        }

        public void TakeDamageForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            if (force.sqrMagnitude <= 0f) return;
            var motor = body ? body.characterMotor : null;
            if (motor) { motor.ApplyForce(force, alwaysApply, disableAirControlUntilCollision); return; }
            var rb = GetComponent<Rigidbody>();
            if (rb) rb.AddForce(force, ForceMode.Impulse);
        }

        public void TakeDamageForce(DamageInfo info, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
            => TakeDamageForce(info.force, alwaysApply, disableAirControlUntilCollision);

        /// <summary>
        /// procChainMask and nonRegen are ignored, so no healing bonuses or heal-triggered effects
        /// apply, unlike the real Heal.
        /// </summary>
        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Min(fullHealth, health + amount);
            return health - before;
        }

        public float HealFraction(float fraction, ProcChainMask procChainMask) => Heal(fraction * fullHealth, procChainMask);

        public void AddBarrier(float value) { if (alive) barrier = Mathf.Min(fullBarrier, barrier + value); }

        public void Suicide(GameObject killerOverride = null, GameObject inflictorOverride = null, DamageTypeCombo damageType = default)
        {
            if (!alive) return;
            var info = new DamageInfo { attacker = killerOverride, inflictor = inflictorOverride, damage = combinedHealth, damageType = damageType, position = transform.position, procCoefficient = 0f };
            float before = combinedHealth;
            health = 0f; shield = 0f; barrier = 0f;
            Die(new DamageReport(info, this, before, before));
        }
    }
}
