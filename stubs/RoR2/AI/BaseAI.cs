// Stand-in for Risk of Rain 2 (RoR2.CharacterAI: BaseAI, AISkillDriver), written for this project from its callers.
using System.Linq;
using UnityEngine;

namespace RoR2.CharacterAI
{
    public partial class AISkillDriver : MonoBehaviour
    {
        public enum TargetType { CurrentEnemy, NearestFriendlyInSkillRange, CurrentLeader, Custom }
        public enum MovementType { Stop, ChaseMoveTarget, StrafeMovetarget, FleeMoveTarget }
        public enum AimType { None, AtMoveTarget, AtCurrentEnemy, AtCurrentLeader, MoveDirection }
        public enum ButtonPressType { Hold, Abstain, TapContinuous }

        public string customName;
        public SkillSlot skillSlot = SkillSlot.None;
        public bool requireSkillReady;
        /// <summary>
        /// In this stub, requireEquipmentReady and shouldFireEquipment are never read. In RoR2 they
        /// make selection wait for ready equipment and make the AI press the equipment button.
        /// </summary>
        public bool requireEquipmentReady;
        public float minUserHealthFraction = float.NegativeInfinity;
        public float maxUserHealthFraction = float.PositiveInfinity;
        public float minTargetHealthFraction = float.NegativeInfinity;
        public float maxTargetHealthFraction = float.PositiveInfinity;
        public float minDistance;
        public float maxDistance = float.PositiveInfinity;
        public bool selectionRequiresTargetLoS;
        public bool selectionRequiresOnGround;
        public bool selectionRequiresAimTarget;
        public int maxTimesSelected = -1;
        public TargetType moveTargetType;
        public bool activationRequiresTargetLoS;
        public bool activationRequiresAimTargetLoS;
        public bool activationRequiresAimConfirmation;
        public MovementType movementType = MovementType.ChaseMoveTarget;
        public float moveInputScale = 1f;
        public AimType aimType = AimType.AtMoveTarget;
        public bool ignoreNodeGraph;
        public bool shouldSprint;
        public bool shouldFireEquipment;
        public ButtonPressType buttonPressType;
        public float driverUpdateTimerOverride = -1f;
        public bool resetCurrentEnemyOnNextDriverSelection;
        public bool noRepeat;
        public AISkillDriver nextHighPriorityOverride;
        public int timesSelected;
    }

    public partial class BaseAI : MonoBehaviour
    {
        public partial class Target
        {
            readonly BaseAI owner;
            GameObject _gameObject;

            public Target(BaseAI owner) { this.owner = owner; }

            public GameObject gameObject
            {
                get => _gameObject ? _gameObject : null;
                set
                {
                    _gameObject = value;
                    characterBody = value ? value.GetComponent<CharacterBody>() : null;
                    healthComponent = value ? value.GetComponent<HealthComponent>() : null;
                }
            }

            public CharacterBody characterBody { get; private set; }
            public HealthComponent healthComponent { get; private set; }

            public bool GetBullseyePosition(out Vector3 position)
            {
                GameObject go = gameObject;
                if (!go)
                {
                    position = Vector3.zero;
                    return false;
                }
                position = characterBody ? characterBody.corePosition : go.transform.position;
                return true;
            }

            public bool hasLoS
            {
                get
                {
                    CharacterBody me = owner.body;
                    return me && GetBullseyePosition(out Vector3 p) && !Physics.Linecast(me.corePosition, p, LayerIndex.world.mask);
                }
            }

            public void Reset() => gameObject = null;
        }

        public partial struct SkillDriverEvaluation
        {
            public AISkillDriver dominantSkillDriver;
            public Target target;
            public Target aimTarget;
        }

        public bool fullVision;
        /// <summary>
        /// Damage never changes currentEnemy in this stub, so neverRetaliateFriendlies has no
        /// effect. In RoR2 the AI can switch its enemy to whoever hurt it.
        /// </summary>
        public bool neverRetaliateFriendlies;
        public bool copyLeaderTarget;
        /// <summary>
        /// aimVectorDampTime is never read here. The aim turns at a fixed rate of aimVectorMaxSpeed
        /// degrees per second, with no damping as RoR2's AI has.
        /// </summary>
        public float aimVectorDampTime = 0.2f;
        public float aimVectorMaxSpeed = 180f;
        public float enemySearchRange = 200f;
        public CharacterMaster master;
        public CharacterBody body;
        public InputBankTest bodyInputBank;
        public AISkillDriver[] skillDrivers = new AISkillDriver[0];
        public Target currentEnemy;
        public Target leader;
        public Target customTarget;
        public SkillDriverEvaluation skillDriverEvaluation;
        float driverUpdateTimer;
        float enemyRefreshTimer;
        bool tapState;
        AISkillDriver lastDriver;
        AISkillDriver pendingOverride;

        void Awake()
        {
            master = GetComponent<CharacterMaster>();
            skillDrivers = GetComponents<AISkillDriver>();
            currentEnemy = new Target(this);
            leader = new Target(this);
            customTarget = new Target(this);
            skillDriverEvaluation = default(SkillDriverEvaluation);
        }

        /// <summary>
        /// The AI steers straight at its target in the horizontal plane and never consults a node
        /// graph, so ignoreNodeGraph has no effect. RoR2's AI paths through the stage's node graph.
        /// </summary>
        void FixedUpdate()
        {
            body = master ? master.GetBody() : null;
            bodyInputBank = body ? body.inputBank : null;
            if (!body || !bodyInputBank || !body.healthComponent || !body.healthComponent.alive) return;
            float dt = Time.fixedDeltaTime;
            UpdateTargets(dt);
            driverUpdateTimer -= dt;
            if (driverUpdateTimer <= 0f || !skillDriverEvaluation.dominantSkillDriver)
            {
                AISkillDriver d = EvaluateSkillDrivers();
                driverUpdateTimer = d && d.driverUpdateTimerOverride >= 0f ? d.driverUpdateTimerOverride : 0.2f;
                if (d != lastDriver && d) d.timesSelected++;
                lastDriver = d;
                if (d && d.resetCurrentEnemyOnNextDriverSelection) currentEnemy.Reset();
                pendingOverride = d ? d.nextHighPriorityOverride : null;
                skillDriverEvaluation = new SkillDriverEvaluation { dominantSkillDriver = d, target = TargetFor(d), aimTarget = AimTargetFor(d) };
            }
            DriveBody(dt);
        }

        void UpdateTargets(float dt)
        {
            CharacterMaster owner = master.minionOwnership ? master.minionOwnership.ownerMaster : null;
            CharacterBody ownerBody = owner ? owner.GetBody() : null;
            leader.gameObject = ownerBody ? ownerBody.gameObject : null;
            if (copyLeaderTarget && owner)
            {
                BaseAI leaderAI = owner.GetComponent<BaseAI>();
                GameObject e = leaderAI ? leaderAI.currentEnemy.gameObject : null;
                if (e) currentEnemy.gameObject = e;
            }
            enemyRefreshTimer -= dt;
            bool valid = currentEnemy.healthComponent && currentEnemy.healthComponent.alive;
            if (valid && enemyRefreshTimer > 0f) return;
            enemyRefreshTimer = 0.5f;
            if (valid) return;
            BullseyeSearch search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(CombatUtil.TeamOf(body.healthComponent)),
                filterByLoS = !fullVision,
                searchOrigin = body.corePosition,
                maxDistanceFilter = enemySearchRange,
                sortMode = BullseyeSearch.SortMode.Distance
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(body.gameObject);
            HurtBox hb = search.GetResults().FirstOrDefault();
            currentEnemy.gameObject = hb ? hb.healthComponent.gameObject : null;
        }

        Target TargetFor(AISkillDriver d)
        {
            if (!d) return null;
            switch (d.moveTargetType)
            {
                case AISkillDriver.TargetType.CurrentEnemy: return currentEnemy;
                case AISkillDriver.TargetType.CurrentLeader: return leader;
                case AISkillDriver.TargetType.Custom: return customTarget;
                // NearestFriendlyInSkillRange gives no target in this stub, so drivers using it
                // never pass selection. In RoR2 it picks the nearest ally within range.
                default: return null;
            }
        }

        Target AimTargetFor(AISkillDriver d)
        {
            if (!d) return null;
            switch (d.aimType)
            {
                case AISkillDriver.AimType.AtMoveTarget: return TargetFor(d);
                case AISkillDriver.AimType.AtCurrentEnemy: return currentEnemy;
                case AISkillDriver.AimType.AtCurrentLeader: return leader;
                default: return null;
            }
        }

        static float HealthFraction(HealthComponent hc) => hc ? hc.health / Mathf.Max(1f, hc.fullHealth) : 0f;

        AISkillDriver EvaluateSkillDrivers()
        {
            if (pendingOverride && pendingOverride.enabled && Passes(pendingOverride)) return pendingOverride;
            foreach (AISkillDriver d in skillDrivers)
                if (d && d.enabled && Passes(d)) return d;
            return null;
        }

        bool Passes(AISkillDriver d)
        {
            if (d.noRepeat && d == lastDriver) return false;
            if (d.maxTimesSelected >= 0 && d.timesSelected >= d.maxTimesSelected) return false;
            Target t = TargetFor(d);
            if (t == null || !t.gameObject) return false;
            if (d.skillSlot != SkillSlot.None)
            {
                GenericSkill skill = body.skillLocator ? body.skillLocator.GetSkill(d.skillSlot) : null;
                if (!skill) return false;
                if (d.requireSkillReady && !skill.IsReady()) return false;
            }
            if (d.selectionRequiresOnGround && !(body.characterMotor && body.characterMotor.isGrounded)) return false;
            float self = HealthFraction(body.healthComponent);
            if (self < d.minUserHealthFraction || self > d.maxUserHealthFraction) return false;
            if (t.healthComponent)
            {
                float other = HealthFraction(t.healthComponent);
                if (other < d.minTargetHealthFraction || other > d.maxTargetHealthFraction) return false;
            }
            t.GetBullseyePosition(out Vector3 p);
            float dist = Vector3.Distance(body.footPosition, p);
            if (dist < d.minDistance || dist > d.maxDistance) return false;
            if (d.selectionRequiresTargetLoS && !t.hasLoS) return false;
            if (d.selectionRequiresAimTarget && !(AimTargetFor(d)?.gameObject)) return false;
            return true;
        }

        void DriveBody(float dt)
        {
            AISkillDriver d = skillDriverEvaluation.dominantSkillDriver;
            Vector3 move = Vector3.zero;
            Target t = TargetFor(d);
            if (d && t != null && t.GetBullseyePosition(out Vector3 goal))
            {
                Vector3 to = goal - body.footPosition;
                to.y = 0f;
                bool far = to.sqrMagnitude > 0.25f;
                switch (d.movementType)
                {
                    case AISkillDriver.MovementType.ChaseMoveTarget: if (far) move = to.normalized; break;
                    case AISkillDriver.MovementType.FleeMoveTarget: move = far ? -to.normalized : -body.transform.forward; break;
                    case AISkillDriver.MovementType.StrafeMovetarget: if (far) move = Vector3.Cross(Vector3.up, to.normalized); break;
                }
                move *= d.moveInputScale;
            }
            bodyInputBank.moveVector = move;

            Vector3 aim = bodyInputBank.aimDirection;
            Target at = AimTargetFor(d);
            if (at != null && at.GetBullseyePosition(out Vector3 aimPoint))
            {
                Vector3 dir = aimPoint - bodyInputBank.aimOrigin;
                if (dir.sqrMagnitude > 1e-4f) aim = dir.normalized;
            }
            else if (d && d.aimType == AISkillDriver.AimType.MoveDirection && move.sqrMagnitude > 1e-4f) aim = move.normalized;
            float maxStep = aimVectorMaxSpeed * Mathf.Deg2Rad * dt;
            bodyInputBank.aimDirection = aim.sqrMagnitude > 1e-6f ? Vector3.RotateTowards(bodyInputBank.aimDirection, aim, maxStep, 0f).normalized : bodyInputBank.aimDirection;

            bool press = false;
            if (d && d.skillSlot != SkillSlot.None)
            {
                switch (d.buttonPressType)
                {
                    case AISkillDriver.ButtonPressType.Hold: press = true; break;
                    case AISkillDriver.ButtonPressType.TapContinuous: press = tapState = !tapState; break;
                }
                if (press && d.activationRequiresTargetLoS && !(t != null && t.hasLoS)) press = false;
                if (press && d.activationRequiresAimTargetLoS && !(at != null && at.hasLoS)) press = false;
                if (press && d.activationRequiresAimConfirmation && at != null && at.GetBullseyePosition(out Vector3 ap))
                    press = Vector3.Angle(bodyInputBank.aimDirection, ap - bodyInputBank.aimOrigin) < 10f;
            }
            SkillSlot slot = press ? d.skillSlot : SkillSlot.None;
            bodyInputBank.skill1.PushState(slot == SkillSlot.Primary);
            bodyInputBank.skill2.PushState(slot == SkillSlot.Secondary);
            bodyInputBank.skill3.PushState(slot == SkillSlot.Utility);
            bodyInputBank.skill4.PushState(slot == SkillSlot.Special);
            bodyInputBank.sprint.PushState(d && d.shouldSprint && move.sqrMagnitude > 0.01f);
        }
    }
}
