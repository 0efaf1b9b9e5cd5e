// Stand-in for Risk of Rain 2 (EntityStates: entity state lifecycle, base states), written for this project from its callers.
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public partial struct SerializableEntityStateType
    {
        private Type _stateType;
        public SerializableEntityStateType(Type stateType) { _stateType = stateType; }
        public SerializableEntityStateType(string typeName) { _stateType = Type.GetType(typeName); }
        public string typeName => _stateType != null ? _stateType.AssemblyQualifiedName : "";
        public Type stateType
        {
            get => _stateType != null && _stateType.IsSubclassOf(typeof(EntityState)) ? _stateType : null;
            set => _stateType = value;
        }
    }

    public static partial class EntityStateCatalog
    {
        /// <summary>
        /// Makes the state by reflection alone, while RoR2 also applies the field values set in its
        /// EntityStateConfiguration assets.
        /// </summary>
        public static EntityState InstantiateState(Type stateType) =>
            stateType != null && stateType.IsSubclassOf(typeof(EntityState)) ? (EntityState)Activator.CreateInstance(stateType) : null;

        public static EntityState InstantiateState(ref SerializableEntityStateType serializableStateType) => InstantiateState(serializableStateType.stateType);
    }

    public interface ISkillState
    {
        GenericSkill activatorSkillSlot { get; set; }
    }

    public partial class EntityState
    {
        public EntityStateMachine outer;
        public float age;
        public float fixedAge;

        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => outer ? outer.transform : null;
        public CharacterBody characterBody => outer ? outer.commonComponents.characterBody : null;
        public CharacterMotor characterMotor => outer ? outer.commonComponents.characterMotor : null;
        public CharacterDirection characterDirection => outer ? outer.commonComponents.characterDirection : null;
        public InputBankTest inputBank => outer ? outer.commonComponents.inputBank : null;
        public HealthComponent healthComponent => outer ? outer.commonComponents.healthComponent : null;
        public SkillLocator skillLocator => outer ? outer.commonComponents.skillLocator : null;
        public ModelLocator modelLocator => outer ? outer.commonComponents.modelLocator : null;
        public TeamComponent teamComponent => outer ? outer.commonComponents.teamComponent : null;
        public bool isAuthority
        {
            get
            {
                CharacterBody b = characterBody;
                return b ? b.hasEffectiveAuthority : NetworkServer.active;
            }
        }

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void Update() { age += Time.deltaTime; }
        public virtual void FixedUpdate() { fixedAge += GetDeltaTime(); }
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;

        public float GetDeltaTime() => Time.fixedDeltaTime;

        public static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);

        public T GetComponent<T>() where T : Component => outer ? outer.GetComponent<T>() : null;
        public Component GetComponent(Type type) => outer ? outer.GetComponent(type) : null;

        public TeamIndex GetTeam()
        {
            TeamComponent t = teamComponent;
            return t ? t.teamIndex : TeamIndex.None;
        }

        public Transform GetModelTransform()
        {
            ModelLocator ml = modelLocator;
            return ml ? ml.modelTransform : null;
        }

        public Animator GetModelAnimator()
        {
            Transform m = GetModelTransform();
            return m ? m.GetComponent<Animator>() : null;
        }

        public ChildLocator GetModelChildLocator()
        {
            Transform m = GetModelTransform();
            return m ? m.GetComponent<ChildLocator>() : null;
        }

        public Transform FindModelChild(string childName)
        {
            ChildLocator cl = GetModelChildLocator();
            Transform t = cl ? cl.FindChild(childName) : null;
            return t ? t : null;
        }

        public void PlayAnimation(string layerName, string animationStateName)
        {
            Animator a = GetModelAnimator();
            if (!a) return;
            int layer = a.GetLayerIndex(layerName);
            if (layer >= 0) a.PlayInFixedTime(animationStateName, layer, 0f);
        }

        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration)
        {
            Animator a = GetModelAnimator();
            if (!a) return;
            int layer = a.GetLayerIndex(layerName);
            if (layer < 0) return;
            a.PlayInFixedTime(animationStateName, layer, 0f);
            // RoR2 calls Animator.Update(0) between playing and reading the length, so it gets the
            // new state's clip length; no update runs here, so the length comes from whatever the
            // layer reports right after PlayInFixedTime.
            SetRate(a, playbackRateParam, a.GetCurrentAnimatorStateInfo(layer).length, duration);
        }

        public void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
            Animator a = GetModelAnimator();
            if (!a) return;
            int layer = a.GetLayerIndex(layerName);
            if (layer >= 0) a.CrossFadeInFixedTime(animationStateName, crossfadeDuration, layer);
        }

        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            Animator a = GetModelAnimator();
            if (!a) return;
            int layer = a.GetLayerIndex(layerName);
            if (layer < 0) return;
            a.CrossFadeInFixedTime(animationStateName, crossfadeDuration, layer);
            SetRate(a, playbackRateParam, a.GetNextAnimatorStateInfo(layer).length, duration);
        }

        static void SetRate(Animator a, string param, float length, float duration)
        {
            if (string.IsNullOrEmpty(param)) return;
            a.SetFloat(param, duration > 0f && length > 0f ? length / duration : 1f);
        }
    }

    public partial class BaseState : EntityState
    {
        public float damageStat, attackSpeedStat = 1f, critStat, moveSpeedStat;

        public bool isGrounded => characterMotor && characterMotor.isGrounded;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody b = characterBody;
            if (!b) return;
            damageStat = b.damage;
            attackSpeedStat = b.attackSpeed;
            critStat = b.crit;
            moveSpeedStat = b.moveSpeed;
        }

        public Ray GetAimRay()
        {
            InputBankTest ib = inputBank;
            if (ib) return ib.GetAimRay();
            return new Ray(transform.position, transform.forward);
        }

        /// <summary>
        /// A plain roll against critStat as a percent: 25 crits when Random.value is below 0.25.
        /// RoR2 rolls through Util.CheckRoll with the body's master, so luck can change the odds.
        /// </summary>
        public bool RollCrit() => critStat > 0f && UnityEngine.Random.value * 100f < critStat;

        public void StartAimMode(float duration = 2f, bool snap = false) => StartAimMode(GetAimRay(), duration, snap);

        public void StartAimMode(Ray aimRay, float duration = 2f, bool snap = false)
        {
            CharacterDirection cd = characterDirection;
            if (cd && aimRay.direction != Vector3.zero)
            {
                if (snap) cd.forward = aimRay.direction;
                else cd.moveVector = aimRay.direction;
            }
            CharacterBody b = characterBody;
            if (b) b.SetAimTimer(duration);
        }

        /// <summary>
        /// Empty here, so no recoil is applied, while RoR2 passes the recoil on to the camera.
        /// </summary>
        public void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax)
        {
        }

        public static void SmallHop(CharacterMotor motor, float verticalSpeed)
        {
            if (!motor) return;
            if (motor.Motor) motor.Motor.ForceUnground(0.1f);
            Vector3 v = motor.velocity;
            motor.velocity = new Vector3(v.x, Mathf.Max(v.y, verticalSpeed), v.z);
        }

        public HitBoxGroup FindHitBoxGroup(string groupName)
        {
            Transform m = GetModelTransform();
            if (!m) return null;
            foreach (HitBoxGroup g in m.GetComponents<HitBoxGroup>())
                if (g.groupName == groupName) return g;
            return null;
        }
    }

    public partial class BaseSkillState : BaseState, ISkillState
    {
        public GenericSkill activatorSkillSlot { get; set; }

        public bool IsKeyDownAuthority()
        {
            SkillLocator sl = skillLocator;
            InputBankTest ib = inputBank;
            if (!sl || !ib || !activatorSkillSlot) return false;
            switch (sl.FindSkillSlot(activatorSkillSlot))
            {
                case SkillSlot.Primary: return ib.skill1.down;
                case SkillSlot.Secondary: return ib.skill2.down;
                case SkillSlot.Utility: return ib.skill3.down;
                case SkillSlot.Special: return ib.skill4.down;
                default: return false;
            }
        }
    }

    public partial class Idle : EntityState
    {
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }

    public partial class SpawnTeleporterState : BaseState
    {
        public static float duration = 1f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterMotor) characterMotor.velocity = Vector3.zero;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    public partial class GenericProjectileBaseState : BaseState
    {
        public GameObject effectPrefab;
        public GameObject projectilePrefab;
        public float damageCoefficient;
        public float force;
        public float baseDuration = 2f;
        public float baseDelayBeforeFiringProjectile;
        public float recoilAmplitude;
        public float bloom;
        public string attackSoundString;
        public string targetMuzzle;
        public float stopwatch;
        public float duration;
        public float delayBeforeFiringProjectile;
        public bool firedProjectile;

        public override void OnEnter()
        {
            base.OnEnter();
            stopwatch = 0f;
            duration = baseDuration / Mathf.Max(0.01f, attackSpeedStat);
            delayBeforeFiringProjectile = baseDelayBeforeFiringProjectile / Mathf.Max(0.01f, attackSpeedStat);
            if (characterBody) characterBody.SetAimTimer(2f);
            PlayAnimation(duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            stopwatch += GetDeltaTime();
            if (stopwatch >= delayBeforeFiringProjectile && !firedProjectile)
            {
                firedProjectile = true;
                FireProjectile();
                DoFireEffects();
            }
            if (stopwatch >= duration && isAuthority) outer.SetNextStateToMain();
        }

        public virtual void PlayAnimation(float duration) { }

        public virtual void FireProjectile()
        {
            if (!isAuthority || !projectilePrefab) return;
            Ray aim = ModifyProjectileAimRay(GetAimRay());
            RoR2.Projectile.ProjectileManager.instance.FireProjectile(new RoR2.Projectile.FireProjectileInfo
            {
                projectilePrefab = projectilePrefab,
                position = aim.origin,
                rotation = Util.QuaternionSafeLookRotation(aim.direction),
                owner = gameObject,
                damage = damageStat * damageCoefficient,
                force = force,
                crit = RollCrit()
            });
        }

        public virtual Ray ModifyProjectileAimRay(Ray aimRay) => aimRay;

        public virtual void DoFireEffects()
        {
            if (!string.IsNullOrEmpty(attackSoundString)) Util.PlaySound(attackSoundString, gameObject);
            AddRecoil(-recoilAmplitude, -2f * recoilAmplitude, -recoilAmplitude, recoilAmplitude);
            if (!effectPrefab) return;
            EffectManager.SimpleMuzzleFlash(effectPrefab, gameObject, targetMuzzle, false);
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}

namespace EntityStates.Huntress
{
    public partial class BlinkState : BaseState
    {
    }
}
