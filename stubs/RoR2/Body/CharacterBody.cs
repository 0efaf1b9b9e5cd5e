// Stand-in for Risk of Rain 2 (CharacterBody: stats, buffs, components), written for this project from its callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum BodyIndex { None = -1 }

    public partial class CharacterBody : NetworkBehaviour
    {
        [Flags]
        public enum BodyFlags : uint
        {
            None = 0, IgnoreFallDamage = 1, Mechanical = 2, Masterless = 4, ImmuneToGoo = 8, SprintAnyDirection = 16,
            ResistantToAOE = 32, HasBackstabPassive = 64, HasBackstabImmunity = 128, OverheatImmune = 256, Void = 512,
            ImmuneToExecutes = 1024, Devotion = 2048, IgnoreItemUpdates = 4096, Ungrabbable = 8192, ImmuneToVoidDeath = 16384, ImmuneToLava = 32768
        }

        static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = instancesList.AsReadOnly();

        public string baseNameToken, subtitleNameToken;
        public Texture portraitIcon;
        public Color bodyColor = Color.white;
        public BodyFlags bodyFlags;
        public BodyIndex bodyIndex = BodyIndex.None;
        public bool hideCrosshair, isChampion, autoCalculateLevelStats;
        public GameObject preferredPodPrefab, defaultCrosshairPrefab;
        public SerializableEntityStateType preferredInitialStateType;
        public Transform aimOriginTransform, coreTransform;
        public float baseMaxHealth = 100f, levelMaxHealth = 30f, baseMaxShield, levelMaxShield;
        public float baseRegen = 1f, levelRegen = 0.2f;
        public float baseMoveSpeed = 7f, levelMoveSpeed, baseAcceleration = 80f;
        public float baseJumpPower = 15f, levelJumpPower;
        public float baseDamage = 12f, levelDamage = 2.4f;
        public float baseAttackSpeed = 1f, levelAttackSpeed;
        public float baseCrit = 1f, levelCrit;
        public float baseArmor, levelArmor;
        public int baseJumpCount = 1;
        public float sprintingSpeedMultiplier = 1.45f;
        public float critMultiplier = 2f, mainRootSpeed;
        public GameObject masterObject;

        public float maxHealth { get; set; }
        public float maxShield { get; set; }
        public float regen { get; set; }
        public float moveSpeed { get; set; }
        public float acceleration { get; set; }
        public float jumpPower { get; set; }
        public float damage { get; set; }
        public float attackSpeed { get; set; }
        public float crit { get; set; }
        public float armor { get; set; }
        public float cursePenalty { get; set; } = 1f;
        public int maxJumpCount { get; set; } = 1;
        public float level { get; set; } = 1f;
        public bool isElite { get; set; }
        public bool isBoss => master && master.isBoss;

        public event Action<GenericSkill> onSkillActivatedAuthority;
        public event Action<GenericSkill> onSkillActivatedServer;

        readonly Dictionary<BuffIndex, int> buffs = new Dictionary<BuffIndex, int>();
        struct TimedBuff { public BuffIndex index; public float timer; }
        readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();
        bool statsDirty = true, sprinting;
        [NonSerialized] float oldMaxHealth;
        float aimTimer, outOfCombatStopwatch = 99f, outOfDangerStopwatch = 99f;

        T Get<T>(ref T cache) where T : Component { if (!cache) cache = GetComponent<T>(); return cache; }
        CharacterMotor _motor; InputBankTest _input; HealthComponent _health; SkillLocator _skills; ModelLocator _models;
        TeamComponent _team; CharacterDirection _dir; EquipmentSlot _equip; CharacterMaster _master;
        public CharacterMotor characterMotor => Get(ref _motor);
        public InputBankTest inputBank => Get(ref _input);
        public HealthComponent healthComponent => Get(ref _health);
        public SkillLocator skillLocator => Get(ref _skills);
        public ModelLocator modelLocator => Get(ref _models);
        public TeamComponent teamComponent => Get(ref _team);
        public CharacterDirection characterDirection => Get(ref _dir);
        public EquipmentSlot equipmentSlot => Get(ref _equip);
        public HurtBoxGroup hurtBoxGroup => modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<HurtBoxGroup>() : null;
        public HurtBox mainHurtBox => hurtBoxGroup ? hurtBoxGroup.mainHurtBox : null;
        public CharacterMaster master
        {
            get { if (!_master && masterObject) _master = masterObject.GetComponent<CharacterMaster>(); return _master; }
        }
        public Inventory inventory => master ? master.inventory : null;
        public bool isPlayerControlled => master && master.playerCharacterMasterController;
        /// <summary>
        /// Always true in this stub, so every body acts as if it held authority; in the game this
        /// follows the object's network authority.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public bool isSprinting
        {
            get => sprinting;
            set { if (sprinting != value) { sprinting = value; statsDirty = true; } }
        }
        public bool outOfCombat => outOfCombatStopwatch >= 5f;
        public bool outOfDanger => outOfDangerStopwatch >= 7f;
        public float radius
        {
            get { var c = GetComponent<CapsuleCollider>(); return c ? c.radius : 0.5f; }
        }
        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position;
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : corePosition;
        public Vector3 footPosition
        {
            get
            {
                var c = GetComponent<CapsuleCollider>();
                return c ? transform.position + Vector3.up * (c.center.y - c.height * 0.5f) : transform.position;
            }
        }

        void Awake()
        {
            RoR2Application.StandInEnsure();
            RecalculateStats();
        }
        void OnEnable() { if (!instancesList.Contains(this)) instancesList.Add(this); }
        void OnDisable() => instancesList.Remove(this);

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            outOfCombatStopwatch += dt;
            outOfDangerStopwatch += dt;
            if (aimTimer > 0f) aimTimer -= dt;
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                var t = timedBuffs[i];
                t.timer -= dt;
                if (t.timer <= 0f) { timedBuffs.RemoveAt(i); RemoveBuff(t.index); }
                else timedBuffs[i] = t;
            }
            if (statsDirty) RecalculateStats();
        }

        public void MarkAllStatsDirty() => statsDirty = true;

        /// <summary>
        /// Unlike the game, which folds in item counts from the inventory along with many buffs,
        /// this stub reads no items and only three buffs (ArmorBoost, Slow50, CloakSpeed), then
        /// lets the RecalculateStatsAPI hook add its values.
        /// </summary>
        public void RecalculateStats()
        {
            statsDirty = false;
            float lv = level - 1f;
            var a = new R2API.RecalculateStatsAPI.StatHookEventArgs();
            if (HasBuff(RoR2Content.Buffs.ArmorBoost)) a.armorAdd += 200f;
            if (HasBuff(RoR2Content.Buffs.Slow50)) a.moveSpeedReductionMultAdd += 1f;
            if (HasBuff(RoR2Content.Buffs.CloakSpeed)) a.moveSpeedMultAdd += 0.4f;
            R2API.RecalculateStatsAPI.StandInRaise(this, a);
            maxHealth = Mathf.Max(1f, (baseMaxHealth + levelMaxHealth * lv + a.baseHealthAdd + a.levelHealthAdd * lv) * (1f + a.healthMultAdd));
            maxShield = (baseMaxShield + levelMaxShield * lv + a.baseShieldAdd) * (1f + a.shieldMultAdd);
            regen = (baseRegen + levelRegen * lv + a.baseRegenAdd + a.levelRegenAdd * lv) * (1f + a.regenMultAdd);
            float speed = (baseMoveSpeed + levelMoveSpeed * lv + a.baseMoveSpeedAdd + a.levelMoveSpeedAdd * lv) * (1f + a.moveSpeedMultAdd);
            speed /= 1f + a.moveSpeedReductionMultAdd;
            if (a.moveSpeedRootCount > 0) speed = 0f;
            if (sprinting) speed *= sprintingSpeedMultiplier * (1f + a.sprintSpeedAdd);
            moveSpeed = speed;
            acceleration = baseMoveSpeed > 0f ? baseAcceleration * moveSpeed / baseMoveSpeed : baseAcceleration;
            jumpPower = (baseJumpPower + levelJumpPower * lv + a.baseJumpPowerAdd) * (1f + a.jumpPowerMultAdd);
            maxJumpCount = baseJumpCount + a.jumpCountAdd;
            damage = (baseDamage + levelDamage * lv + a.baseDamageAdd + a.levelDamageAdd * lv) * (1f + a.damageMultAdd);
            attackSpeed = (baseAttackSpeed + levelAttackSpeed * lv + a.baseAttackSpeedAdd) * (1f + a.attackSpeedMultAdd) / (1f + a.attackSpeedReductionMultAdd);
            crit = baseCrit + levelCrit * lv + a.critAdd;
            armor = baseArmor + levelArmor * lv + a.armorAdd + a.levelArmorAdd * lv;
            critMultiplier = 2f + a.critDamageMultAdd;
            if (skillLocator)
                foreach (var s in GetComponents<GenericSkill>())
                    s.cooldownScale = (1f + a.cooldownMultAdd) / (1f + a.cooldownReductionMultAdd);
            var hc = healthComponent;
            if (hc)
            {
                float delta = maxHealth - oldMaxHealth;
                if (delta > 0f && hc.alive || oldMaxHealth <= 0f) hc.health += delta;
                if (hc.health > maxHealth) hc.health = maxHealth;
                if (hc.shield > maxShield) hc.shield = maxShield;
            }
            oldMaxHealth = maxHealth;
        }

        public static BuffIndex IndexOf(BuffDef def)
        {
            if (!def) return BuffIndex.None;
            if (def.buffIndex == BuffIndex.None) BuffCatalog.StandInRegister(def);
            return def.buffIndex;
        }
        public bool HasBuff(BuffDef def) => def && GetBuffCount(def) > 0;
        public bool HasBuff(BuffIndex index) => GetBuffCount(index) > 0;
        public int GetBuffCount(BuffDef def) => def ? GetBuffCount(IndexOf(def)) : 0;
        public int GetBuffCount(BuffIndex index) => buffs.TryGetValue(index, out int n) ? n : 0;
        public void AddBuff(BuffDef def) { if (def) AddBuff(IndexOf(def)); }
        public void AddBuff(BuffIndex index)
        {
            if (index == BuffIndex.None) return;
            var def = BuffCatalog.GetBuffDef(index);
            int n = GetBuffCount(index);
            if (def && !def.canStack && n > 0) return;
            SetBuffCount(index, n + 1);
        }
        public void RemoveBuff(BuffDef def) { if (def) RemoveBuff(IndexOf(def)); }
        public void RemoveBuff(BuffIndex index) { int n = GetBuffCount(index); if (n > 0) SetBuffCount(index, n - 1); }
        public void SetBuffCount(BuffIndex index, int count)
        {
            if (index == BuffIndex.None || GetBuffCount(index) == count) return;
            if (count <= 0) buffs.Remove(index); else buffs[index] = count;
            statsDirty = true;
        }
        public void AddTimedBuff(BuffDef def, float duration) { if (def) AddTimedBuff(IndexOf(def), duration); }
        public void AddTimedBuff(BuffIndex index, float duration)
        {
            if (index == BuffIndex.None) return;
            var def = BuffCatalog.GetBuffDef(index);
            if (def && !def.canStack)
            {
                for (int i = 0; i < timedBuffs.Count; i++)
                    if (timedBuffs[i].index == index)
                    {
                        timedBuffs[i] = new TimedBuff { index = index, timer = Mathf.Max(timedBuffs[i].timer, duration) };
                        return;
                    }
                if (HasBuff(index)) return;
            }
            timedBuffs.Add(new TimedBuff { index = index, timer = duration });
            AddBuff(index);
        }
        public void ClearTimedBuffs(BuffDef def)
        {
            var index = IndexOf(def);
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
                if (timedBuffs[i].index == index) { timedBuffs.RemoveAt(i); RemoveBuff(index); }
        }

        public void SetAimTimer(float duration) => aimTimer = Mathf.Max(aimTimer, duration);
        public bool shouldAim => aimTimer > 0f;

        public void OnSkillActivated(GenericSkill skill)
        {
            outOfCombatStopwatch = 0f;
            onSkillActivatedServer?.Invoke(skill);
            onSkillActivatedAuthority?.Invoke(skill);
        }
        public void StandInOnDamageDealt() => outOfCombatStopwatch = 0f;
        public void StandInOnDamageTaken() { outOfCombatStopwatch = 0f; outOfDangerStopwatch = 0f; }

        public string GetDisplayName() => Language.GetString(baseNameToken);
        /// <summary>
        /// A player-controlled body gives the fixed text "Player" here, whereas the game gives the
        /// controlling player's name.
        /// </summary>
        public string GetUserName() => isPlayerControlled ? "Player" : GetDisplayName();
    }
}
