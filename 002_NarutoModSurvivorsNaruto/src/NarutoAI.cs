/*
 * The AI master that spawns Naruto as a monster or ally (Vengeance, Goobo). Its skill drivers are
 * tried front to back: throw a Rasenshuriken from range, drive a Rasengan in at mid range, dodge
 * away when hurt and close, fight with taijutsu up close, and otherwise sprint at the enemy. The
 * charged jutsu hold their button while the driver stays chosen and throw on release; a chase step
 * after each key-press jutsu lets go of the button, so it is thrown and the next choice is a fresh press.
 */
using NarutoMod.Modules;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto
{
    public static class NarutoAI
    {
        public static void Init(GameObject bodyPrefab, string masterName)
        {
            GameObject master = Prefabs.CreateBlankMasterPrefab(bodyPrefab, masterName);

            AISkillDriver rasenshuriken = Driver(master, "Rasenshuriken", SkillSlot.Special, 12f, 40f, false);
            rasenshuriken.requireSkillReady = true;
            rasenshuriken.driverUpdateTimerOverride = 1.5f;

            AISkillDriver rasengan = Driver(master, "Rasengan", SkillSlot.Secondary, 0f, 20f, false);
            rasengan.requireSkillReady = true;
            rasengan.driverUpdateTimerOverride = 1f;

            AISkillDriver dodge = Driver(master, "Dodge", SkillSlot.Utility, 0f, 8f, false);
            dodge.requireSkillReady = true;
            dodge.maxUserHealthFraction = 0.5f;
            dodge.movementType = AISkillDriver.MovementType.FleeMoveTarget;

            Driver(master, "Taijutsu", SkillSlot.Primary, 0f, 4f, false);
            AISkillDriver chase = Driver(master, "Chase", SkillSlot.None, 0f, float.PositiveInfinity, true);
            rasenshuriken.nextHighPriorityOverride = rasengan.nextHighPriorityOverride = dodge.nextHighPriorityOverride = chase;
        }

        // chases and aims at the current enemy; the other conditions keep the game's defaults (none)
        private static AISkillDriver Driver(GameObject master, string name, SkillSlot slot, float minDistance, float maxDistance, bool sprint)
        {
            AISkillDriver driver = master.AddComponent<AISkillDriver>();
            driver.customName = name;
            driver.skillSlot = slot;
            driver.minDistance = minDistance;
            driver.maxDistance = maxDistance;
            driver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            driver.aimType = AISkillDriver.AimType.AtCurrentEnemy;
            driver.shouldSprint = sprint;
            return driver;
        }
    }
}
