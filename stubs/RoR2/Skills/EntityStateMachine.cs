// Stand-in for Risk of Rain 2 (EntityStateMachine, NetworkStateMachine), written for this project from its callers.
using System;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public partial class EntityStateMachine : MonoBehaviour
    {
        public partial class CommonComponentCache
        {
            public readonly CharacterBody characterBody;
            public readonly CharacterMotor characterMotor;
            public readonly CharacterDirection characterDirection;
            public readonly InputBankTest inputBank;
            public readonly HealthComponent healthComponent;
            public readonly SkillLocator skillLocator;
            public readonly ModelLocator modelLocator;
            public readonly TeamComponent teamComponent;

            public CommonComponentCache(GameObject go)
            {
                characterBody = go.GetComponent<CharacterBody>();
                characterMotor = go.GetComponent<CharacterMotor>();
                characterDirection = go.GetComponent<CharacterDirection>();
                inputBank = go.GetComponent<InputBankTest>();
                healthComponent = go.GetComponent<HealthComponent>();
                skillLocator = go.GetComponent<SkillLocator>();
                modelLocator = go.GetComponent<ModelLocator>();
                teamComponent = go.GetComponent<TeamComponent>();
            }
        }

        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;
        public NetworkStateMachine networker;

        [NonSerialized] CommonComponentCache cache;
        [NonSerialized] EntityState nextState;

        public EntityState state { get; private set; }
        public bool destroying { get; private set; }
        public CommonComponentCache commonComponents => cache ?? (cache = new CommonComponentCache(gameObject));

        /// <summary>
        /// Here state stays null until Start sets the initial state. The game's machine instead
        /// puts an Uninitialized state in place during Awake, so its state is never null.
        /// </summary>
        void Awake()
        {
            cache = null;
            state = null;
            nextState = null;
            if (!networker) networker = GetComponent<NetworkStateMachine>();
        }

        void Start()
        {
            if (state != null) return;
            EntityState initial = EntityStateCatalog.InstantiateState(ref initialStateType);
            if (initial != null) SetState(initial);
        }

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        void Update()
        {
            state?.Update();
        }

        void OnDestroy()
        {
            destroying = true;
            EntityState s = state;
            state = null;
            s?.OnExit();
        }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            if (!gameObject) return null;
            foreach (EntityStateMachine m in gameObject.GetComponents<EntityStateMachine>())
                if (m.customName == customName) return m;
            return null;
        }

        public void SetState(EntityState newState)
        {
            if (newState == null) return;
            nextState = null;
            newState.outer = this;
            EntityState old = state;
            state = newState;
            old?.OnExit();
            if (state == newState) newState.OnEnter();
        }

        public void SetNextState(EntityState newNextState)
        {
            if (newNextState == null) return;
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain() => SetNextState(EntityStateCatalog.InstantiateState(ref mainStateType));

        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            EntityState s = nextState ?? state;
            return s == null || s.GetMinimumInterruptPriority() <= interruptPriority;
        }

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        public bool HasPendingState() => nextState != null;

        public bool IsInMainState()
        {
            Type t = mainStateType.stateType;
            return state != null && t != null && state.GetType() == t;
        }
    }

    public partial class NetworkStateMachine : MonoBehaviour
    {
        /// <summary>
        /// Only the list of machines is kept. The game's NetworkStateMachine is a NetworkBehaviour
        /// that also sends each machine's state changes over the network, and this class sends
        /// nothing.
        /// </summary>
        public EntityStateMachine[] stateMachines = Array.Empty<EntityStateMachine>();
    }
}
