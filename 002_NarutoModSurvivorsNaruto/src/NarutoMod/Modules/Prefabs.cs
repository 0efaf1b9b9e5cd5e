/*
 * Edits body and master prefabs: hitbox groups on the model, the body's entity state machines
 * (with the death, hurt and network components pointing at them) and a blank AI master cloned
 * from a vanilla one, with no skill drivers, that is added to the content pack.
 */
using System;
using EntityStates;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace NarutoMod.Modules
{
    public static class Prefabs
    {
        // one HitBox on each named child of the model, gathered in a group the melee states find by name
        public static void SetupHitBoxGroup(GameObject modelPrefab, string hitBoxGroupName, params string[] hitboxTransformNames)
        {
            ChildLocator childLocator = modelPrefab.GetComponent<ChildLocator>();
            HitBox[] hitBoxes = new HitBox[hitboxTransformNames.Length];
            for (int i = 0; i < hitboxTransformNames.Length; i++)
            {
                Transform hitboxTransform = childLocator.FindChild(hitboxTransformNames[i]);
                hitBoxes[i] = hitboxTransform.gameObject.AddComponent<HitBox>();
            }
            HitBoxGroup hitBoxGroup = modelPrefab.AddComponent<HitBoxGroup>();
            hitBoxGroup.groupName = hitBoxGroupName;
            hitBoxGroup.hitBoxes = hitBoxes;
        }

        // removes the template's state machines and every reference to them
        public static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            foreach (EntityStateMachine stateMachine in bodyPrefab.GetComponents<EntityStateMachine>())
                UnityEngine.Object.DestroyImmediate(stateMachine);

            NetworkStateMachine networkStateMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            if (networkStateMachine) networkStateMachine.stateMachines = new EntityStateMachine[0];

            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior)
            {
                deathBehavior.deathStateMachine = null;
                deathBehavior.idleStateMachine = new EntityStateMachine[0];
            }

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt)
            {
                setStateOnHurt.targetStateMachine = null;
                setStateOnHurt.idleStateMachine = new EntityStateMachine[0];
            }
        }

        // the body's own machine: the one death and hurt states run in
        public static void AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            EntityStateMachine stateMachine = AddEntityStateMachine(bodyPrefab, machineName, mainStateType, initialStateType, false, false);

            CharacterBody body = bodyPrefab.GetComponent<CharacterBody>();
            if (body) body.preferredInitialStateType = stateMachine.initialStateType;

            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior) deathBehavior.deathStateMachine = stateMachine;

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt) setStateOnHurt.targetStateMachine = stateMachine;
        }

        // a machine idles when the body is hurt or dies if addToHurt / addToDeath; no state given means Idle
        public static EntityStateMachine AddEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType = null, Type initialStateType = null, bool addToHurt = true, bool addToDeath = true)
        {
            EntityStateMachine stateMachine = bodyPrefab.AddComponent<EntityStateMachine>();
            stateMachine.customName = machineName;
            stateMachine.mainStateType = new SerializableEntityStateType(mainStateType ?? typeof(Idle));
            stateMachine.initialStateType = new SerializableEntityStateType(initialStateType ?? mainStateType ?? typeof(Idle));

            NetworkStateMachine networkStateMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            if (networkStateMachine) networkStateMachine.stateMachines = Append(networkStateMachine.stateMachines, stateMachine);

            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (addToDeath && deathBehavior) deathBehavior.idleStateMachine = Append(deathBehavior.idleStateMachine, stateMachine);

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (addToHurt && setStateOnHurt) setStateOnHurt.idleStateMachine = Append(setStateOnHurt.idleStateMachine, stateMachine);

            return stateMachine;
        }

        private static EntityStateMachine[] Append(EntityStateMachine[] machines, EntityStateMachine machine)
        {
            EntityStateMachine[] result = new EntityStateMachine[machines.Length + 1];
            machines.CopyTo(result, 0);
            result[machines.Length] = machine;
            return result;
        }

        // an AI master for the body, without skill drivers: the caller adds its own
        public static GameObject CreateBlankMasterPrefab(GameObject bodyPrefab, string masterName)
        {
            GameObject masterPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster"), masterName, true);
            masterPrefab.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            foreach (AISkillDriver driver in masterPrefab.GetComponents<AISkillDriver>())
                UnityEngine.Object.DestroyImmediate(driver);

            Content.AddMasterPrefab(masterPrefab);
            return masterPrefab;
        }
    }
}
