using BepInEx.Configuration;
using NarutoMod.Modules;
using System;
using System.Linq;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto
{
    // Every number in the mod is configurable, with the defaults being the mod's
    // designed values.
    //
    // Debug mode gates visibility: with it off, only the toggles and key bindings
    // show in the menu. With it on, everything shows and adjusts. Hidden settings
    // keep whatever value they hold.
    public static class NarutoTuning
    {
        public static void Init()
        {
            DebugMode = Config.BindAndOptions("Debug", "Mode", false,
                "Debug mode: show every tuning setting (damage, cooldowns, chakra, clone and form numbers) in this menu. Takes effect after restarting the game. Hidden settings keep whatever value they have", true, true);

            BodyHp = Config.BindAndOptions("Body", "Hp", 100f, 1f, 1000f,
                "Base HP [host]", false, DebugMode.Value);
            BodyHpPerLevel = Config.BindAndOptions("Body", "Hp Per Level", 30f, 0f, 300f,
                "HP per level [host]", false, DebugMode.Value);
            BodyDamage = Config.BindAndOptions("Body", "Damage", 12f, 1f, 100f,
                "Base damage [host]", false, DebugMode.Value);
            BodyDamagePerLevel = Config.BindAndOptions("Body", "Damage Per Level", 2.4f, 0f, 20f,
                "Damage per level [host]", false, DebugMode.Value);
            BodyRegen = Config.BindAndOptions("Body", "Regen", 1f, 0f, 20f,
                "Base health regen per second [host]", false, DebugMode.Value);
            BodyRegenPerLevel = Config.BindAndOptions("Body", "Regen Per Level", 0.2f, 0f, 5f,
                "Regen per level [host]", false, DebugMode.Value);
            BodySpeed = Config.BindAndOptions("Body", "Speed", 7f, 1f, 20f,
                "Base move speed m/s [host]", false, DebugMode.Value);
            BodyArmor = Config.BindAndOptions("Body", "Armor", 0f, 0f, 200f,
                "Base armor [host]", false, DebugMode.Value);
            BodyJumps = Config.BindAndOptions("Body", "Jumps", 2, 1, 5,
                "Jump count (second jump is a front flip) [host]", false, DebugMode.Value);
            BodyNoFallDamage = Config.BindAndOptions("Body", "No Fall Damage", true,
                "Ninjas take no fall damage [host]", false, true);

            ChakraPoolBase = Config.BindAndOptions("Chakra", "Pool Base", 100f, 10f, 1000f,
                "Max chakra at total mastery 1 [host]", false, DebugMode.Value);
            ChakraPoolPerMastery = Config.BindAndOptions("Chakra", "Pool Per Mastery", 15f, 0f, 100f,
                "Max chakra per total mastery level above 1 [host]", false, DebugMode.Value);
            ChakraRegenBase = Config.BindAndOptions("Chakra", "Regen Base", 3f, 0f, 50f,
                "Chakra regen per second at total mastery 1 [host]", false, DebugMode.Value);
            ChakraRegenPerMastery = Config.BindAndOptions("Chakra", "Regen Per Mastery", 0.5f, 0f, 10f,
                "Regen per total mastery level above 1 [host]", false, DebugMode.Value);
            ChakraCloneReserve = Config.BindAndOptions("Chakra", "Clone Reserve", 5f, 0f, 15f,
                "Max chakra reserved per living clone [host]", false, DebugMode.Value);
            ChakraChargeBaseRate = Config.BindAndOptions("Chakra", "Charge base Rate", 20f, 0f, 200f,
                "Chakra per second while the player charges chakra [host]", false, DebugMode.Value);
            ChakraChargeCloneRate = Config.BindAndOptions("Chakra", "Charge clone Rate", 1f, 0f, 10f,
                "Chakra per second added by each clone told to charge chakra [host]", false, DebugMode.Value);
            ChakraChargeMoveSpeedMult = Config.BindAndOptions("Chakra", "Charge move Speed Mult", 0.65f, 0.1f, 1f,
                "Move speed multiplier while charging chakra [host]", false, DebugMode.Value);

            MasteryStartLevel = Config.BindAndOptions("Mastery", "Start Level", 1, 1, 1,
                "Starting mastery level of the base form [host]", false, DebugMode.Value);
            MasteryNewFormStartLevel = Config.BindAndOptions("Mastery", "New Form Start Level", 1, 0, 1,
                "Level a newly unlocked form starts at; it counts toward total mastery [host]", false, DebugMode.Value);
            MasteryXpBase = Config.BindAndOptions("Mastery", "Xp Base", 150f, 1f, 10000f,
                "XP needed for level 1 to 2 [host]", false, DebugMode.Value);
            MasteryXpGrowth = Config.BindAndOptions("Mastery", "Xp Growth", 1.3f, 1f, 3f,
                "Each level needs this multiple of the previous level's XP [host]", false, DebugMode.Value);
            MasteryXpPerSecond = Config.BindAndOptions("Mastery", "Xp Per Second", 1f, 0f, 100f,
                "XP per second to the active form [host]", false, DebugMode.Value);
            MasteryXpPerKill = Config.BindAndOptions("Mastery", "Xp Per Kill", 4f, 0f, 1000f,
                "XP per kill to the active form [host]", false, DebugMode.Value);
            MasteryEliteKillMult = Config.BindAndOptions("Mastery", "Elite Kill Mult", 2f, 1f, 100f,
                "Kill XP multiplier for elites [host]", false, DebugMode.Value);
            MasteryBossKillMult = Config.BindAndOptions("Mastery", "Boss Kill Mult", 10f, 1f, 1000f,
                "Kill XP multiplier for bosses [host]", false, DebugMode.Value);
            MasteryDrainZeroAtLevel = Config.BindAndOptions("Mastery", "Drain Zero At Level", 15f, 2f, 100f,
                "Form mastery level at which a form's chakra drain reaches zero (no floor) [host]", false, DebugMode.Value);

            CloneMaxSizeFraction = Config.BindAndOptions<float>("Clone", "Max Size Fraction", 0.8f, 0.1f, 1f,
                "Shadow clones' largest Rasengan / Rasenshuriken as a fraction of his (they grow at his rate until they hit it) [host]", false, DebugMode.Value);
            CloneBaseCap = Config.BindAndOptions("Clone", "Base Cap", 3, 1, 100,
                "Clone cap at total mastery 1 [host]", false, DebugMode.Value);
            CloneCapPerMastery = Config.BindAndOptions("Clone", "Cap Per Mastery", 1, 0, 10,
                "Extra clone cap per total mastery level above 1 [host]", false, DebugMode.Value);
            CloneHardCap = Config.BindAndOptions("Clone", "Hard Cap", 9, 1, 100,
                "Absolute clone cap per player (raise for bigger armies) [host]", false, DebugMode.Value);
            CloneGlobalCap = Config.BindAndOptions("Clone", "Global Cap", 120, 1, 500,
                "Clone cap across all players in the lobby (performance guard) [host]", false, DebugMode.Value);
            CloneDamageFraction = Config.BindAndOptions("Clone", "Damage Fraction", 0.1f, 0f, 1f,
                "Each clone's damage as a fraction of the owner's final damage; total adds linearly [host]", false, DebugMode.Value);
            CloneHpBase = Config.BindAndOptions("Clone", "Hp Base", 20f, 1f, 1000f,
                "Clone base HP [host]", false, DebugMode.Value);
            CloneHpPerLevel = Config.BindAndOptions("Clone", "Hp Per Level", 6f, 0f, 100f,
                "Clone HP per owner level [host]", false, DebugMode.Value);
            CloneInheritItems = Config.BindAndOptions("Clone", "Inherit Items", false,
                "Clones inherit the owner's items. Off avoids proc spam and lag; clones still copy final damage and crit [host]", false, true);
            CloneAiTickSeconds = Config.BindAndOptions("Clone", "Ai Tick Seconds", 0.2f, 0.05f, 2f,
                "Clone AI update interval (performance) [host]", false, DebugMode.Value);
            CloneMimicCostPerClone = Config.BindAndOptions("Clone", "Mimic Cost Per Clone", 0.02f, 0f, 0.1f,
                "Extra chakra cost fraction per mimicking clone (2% each, so 30 clones = +60%) [host]", false, DebugMode.Value);
            CloneSummonCostPerClone = Config.BindAndOptions("Clone", "Summon Cost Per Clone", 10f, 0f, 50f,
                "Chakra spent per clone summoned [host]", false, DebugMode.Value);
            CloneSummonSecondsPerClone = Config.BindAndOptions("Clone", "Summon Seconds Per Clone", 0.15f, 0.02f, 3f,
                "Charge time per additional clone [host]", false, DebugMode.Value);
            CloneSimplifiedEffects = Config.BindAndOptions("Clone", "Simplified Effects", true,
                "Clones use cheaper visual effects", false, true);
            CloneFollowDistance = Config.BindAndOptions("Clone", "Follow Distance", 3f, 1f, 30f,
                "Following clones stop and idle once they're this close to you (m) [host]", false, DebugMode.Value);
            CloneLeashDistance = Config.BindAndOptions("Clone", "Leash Distance", 17f, 8f, 200f,
                "Following clones break off a fight when they get this far from you (m) [host]", false, DebugMode.Value);
            CloneTeleportDistance = Config.BindAndOptions("Clone", "Teleport Distance", 24f, 15f, 200f,
                "Following clones further than this from you (or stuck behind something for clone.stuckSeconds) vanish in smoke and reappear behind you (m) [host]", false, DebugMode.Value);
            CloneStuckSeconds = Config.BindAndOptions("Clone", "Stuck Seconds", 3.5f, 1f, 20f,
                "A following clone that hasn't got any closer to you for this long while far behind pops back to you (s) [host]", false, DebugMode.Value);
            CloneEngageRange = Config.BindAndOptions("Clone", "Engage Range", 13f, 4f, 200f,
                "Following clones fight the enemy nearest to you within this range of you (m); keep it below the leash [host]", false, DebugMode.Value);
            CloneStrikeRange = Config.BindAndOptions("Clone", "Strike Range", 4f, 1f, 15f,
                "Clones start the 3-hit combo inside this range (m) [host]", false, DebugMode.Value);
            CloneStayRadius = Config.BindAndOptions("Clone", "Stay Radius", 15f, 2f, 60f,
                "Clones told to stay run out and fight enemies inside this distance of their post, then return to it (m) [host]", false, DebugMode.Value);
            CloneStayKunaiRange = Config.BindAndOptions("Clone", "Stay Kunai Range", 45f, 5f, 200f,
                "Staying clones throw kunai from their post at enemies out to this distance from it (m) [host]", false, DebugMode.Value);
            CloneStayKunaiInterval = Config.BindAndOptions("Clone", "Stay Kunai Interval", 1.5f, 0.2f, 20f,
                "Seconds between a staying clone's kunai throws [host]", false, DebugMode.Value);
            CloneMimicSpacing = Config.BindAndOptions("Clone", "Mimic Spacing", 2.5f, 1f, 10f,
                "Spacing of the ring mimicking clones keep around you (m) [host]", false, DebugMode.Value);
            CloneMimicRasenganSpread = Config.BindAndOptions("Clone", "Mimic Rasengan Spread", 0.2f, 0f, 1f,
                "Mimicking clones aim their Rasengan at their own spot around your aim point: up to this share of the distance away (1.5-10 m), a new spot each Rasengan [host]", false, DebugMode.Value);
            CloneCoordinateRange = Config.BindAndOptions("Clone", "Coordinate Range", 25f, 0f, 200f,
                "Following and mimicking clones within this range jump, coil and leap when you do (m); 0 turns it off [host]", false, DebugMode.Value);
            CloneHuntRange = Config.BindAndOptions("Clone", "Hunt Range", 80f, 10f, 500f,
                "Attack with nothing under the crosshair: each clone hunts the nearest enemy within this range of itself (m) [host]", false, DebugMode.Value);
            CloneLeapCooldown = Config.BindAndOptions("Clone", "Leap Cooldown", 4.5f, 0.5f, 60f,
                "Attacking clones charge-jump at enemies above them at most this often (s) [host]", false, DebugMode.Value);
            CloneRasenganIntervalMin = Config.BindAndOptions("Clone", "Rasengan Interval Min", 9f, 1f, 120f,
                "Attacking clones wait at least this long between Rasengans (s) [host]", false, DebugMode.Value);
            CloneRasenganIntervalMax = Config.BindAndOptions("Clone", "Rasengan Interval Max", 16f, 1f, 120f,
                "...and at most this long before they consider another (s) [host]", false, DebugMode.Value);
            CloneWheelHoldSeconds = Config.BindAndOptions("Clone", "Wheel Hold Seconds", 0.25f, 0.05f, 2f,
                "Hold the clone wheel key this long to open the wheel; shorter is a tap (repeat last command)", false, DebugMode.Value);
            CloneDodgeEnabled = Config.BindAndOptions("Clone", "Dodge Enabled", true,
                "Clones dodge-dash out of the way of incoming projectiles and enemy attacks [host]", false, true);
            CloneDodgeCooldown = Config.BindAndOptions("Clone", "Dodge Cooldown", 2.5f, 0.5f, 30f,
                "Seconds between a clone's dodges [host]", false, DebugMode.Value);
            CloneDodgeReactMin = Config.BindAndOptions("Clone", "Dodge React Min", 0.02f, 0f, 1f,
                "Fastest reaction before a clone dodges (s) [host]", false, DebugMode.Value);
            CloneDodgeReactMax = Config.BindAndOptions("Clone", "Dodge React Max", 0.2f, 0f, 1f,
                "Slowest reaction before a clone dodges (s) [host]", false, DebugMode.Value);

            M1SixHitDamage = Config.BindAndOptions("Primary", "Six hit Damage", 1.8f, 0.1f, 20f,
                "Damage coefficient per hit of the 6-hit combo (free) [host]", false, DebugMode.Value);
            M1ThreeHitDamage = Config.BindAndOptions("Primary", "Three hit Damage", 3.6f, 0.1f, 20f,
                "Damage coefficient per hit of the 3-hit alternate primary (free); set for DPS parity with the 6-hit [host]", false, DebugMode.Value);
            M1AssistDamage = Config.BindAndOptions("Primary", "Assist Damage", 0f, 0f, 1f,
                "Damage fraction dealt by the visual assist clones in the 6-hit combo; 0 = visual only [host]", false, DebugMode.Value);

            RasenganCost = Config.BindAndOptions<float>("Rasengan", "Cost", 20f, 0f, 200f,
                "Chakra to start a Rasengan [host]", false, DebugMode.Value);
            RasenganChakraPerSecond = Config.BindAndOptions<float>("Rasengan", "Chakra Per Second", 18f, 0f, 100f,
                "Chakra per second while holding the Rasengan (at the base charge rate; rises as it grows) [host]", false, DebugMode.Value);
            RasenganChargeRate = Config.BindAndOptions<float>("Rasengan", "Charge Rate", 1f, 0.1f, 5f,
                "Charge speed (1 = one second of charge per second held) [host]", false, DebugMode.Value);
            RasenganChargeGrowth = Config.BindAndOptions("Rasengan", "Charge Growth", 0f, 0f, 5f,
                "Extra charge speed the bigger it gets: rate = chargeRate x (1 + this x seconds charged); chakra drawn scales the same way [host]", false, DebugMode.Value);
            RasenganDamage = Config.BindAndOptions<float>("Rasengan", "Damage", 10f, 0.1f, 50f,
                "Rasengan damage coefficient at no charge (16 = 1600%) [host]", false, DebugMode.Value);
            RasenganDamagePerChargeSecond = Config.BindAndOptions("Rasengan", "Damage Per Charge Second", 5f, 0f, 50f,
                "Extra damage coefficient per second of charge [host]", false, DebugMode.Value);
            RasenganSizeGrowthRate = Config.BindAndOptions("Rasengan", "Size Growth Rate", 0.5f, 0.05f, 5f,
                "How fast the ball grows while charging: size = e^(this x seconds charged), capped by the largest size for your mastery [host]", false, DebugMode.Value);
            RasenganBigBallSize = Config.BindAndOptions("Rasengan", "Big Ball Size", 3.0f, 1.1f, 50f,
                "Size (x a tap) where the Rasengan becomes a Big Ball Rasengan [host]", false, DebugMode.Value);
            RasenganMassiveSize = Config.BindAndOptions("Rasengan", "Massive Size", 8.0f, 1.2f, 100f,
                "Size (x a tap) where it becomes a Massive Rasengan (defaults reach it around total mastery 10) [host]", false, DebugMode.Value);
            RasenganMaxSize = Config.BindAndOptions<float>("Rasengan", "Max Size", 3.5f, 1f, 20f,
                "Largest ball (x a tap) at total mastery 1 [host]", false, DebugMode.Value);
            RasenganMaxSizeMult = Config.BindAndOptions<float>("Rasengan", "Max Size Mult", 5.15f, 1f, 30f,
                "Largest-ball multiplier reached at rasengan.maxSizeMastery (grows evenly from mastery 1; blast and contact radii grow with the ball) [host]", false, DebugMode.Value);
            RasenganMaxSizeMastery = Config.BindAndOptions("Rasengan", "Max Size Mastery", 30, 2, 100,
                "Total mastery at which the full-charge size reaches its multiplier [host]", false, DebugMode.Value);
            RasenganDashRange = Config.BindAndOptions<float>("Rasengan", "Dash Range", 20f, 2f, 60f,
                "Medium-range dash distance in meters [host]", false, DebugMode.Value);
            RasenganDashRangePerChargeSecond = Config.BindAndOptions("Rasengan", "Dash Range Per Charge Second", 6f, 0f, 30f,
                "Extra dash and lock-on range (m) per second of charge [host]", false, DebugMode.Value);
            RasenganDashSpeed = Config.BindAndOptions("Rasengan", "Dash Speed", 55f, 10f, 150f,
                "Dash speed m/s toward the target [host]", false, DebugMode.Value);
            RasenganLockOn = Config.BindAndOptions("Rasengan", "Lock On", false,
                "Rasengan locks on to the enemy nearest the crosshair and dashes at it (off: it dashes straight where you aim and hits whatever it runs into)", false, true);
            RasenganLockCone = Config.BindAndOptions("Rasengan", "Lock Cone", 15f, 5f, 90f,
                "How far from your crosshair (degrees) an enemy can be and still get locked on", false, DebugMode.Value);
            RasenganChargeUp = Config.BindAndOptions("Rasengan", "Charge Up", 0.2f, 0f, 1.5f,
                "Charge-up (seconds) before the Rasengan can launch: a quick tap still waits this long, holding past it charges as usual [host]", false, DebugMode.Value);
            RasenganCooldown = Config.BindAndOptions("Rasengan", "Cooldown", 1.5f, 0f, 20f,
                "Cooldown (seconds) after a Rasengan finishes (hit, fizzle or cancel) before the next one can start [host]", false, DebugMode.Value);
            RasenganGrindHits = Config.BindAndOptions("Rasengan", "Grind Hits", 5, 1, 20,
                "Spinning hits before the final explosion [host]", false, DebugMode.Value);
            RasenganGrindInterval = Config.BindAndOptions("Rasengan", "Grind Interval", 0.08f, 0.02f, 0.5f,
                "Seconds between spinning hits [host]", false, DebugMode.Value);
            RasenganGrindFraction = Config.BindAndOptions("Rasengan", "Grind Fraction", 0.4f, 0f, 0.9f,
                "Share of total damage dealt by the spinning hits; the final explosion deals the rest (and is the only hit with knockback) [host]", false, DebugMode.Value);

            RasenshurikenCost = Config.BindAndOptions<float>("Rasenshuriken", "Cost", 60f, 0f, 200f,
                "Chakra to form a Rasenshuriken [host]", false, DebugMode.Value);
            RasenshurikenCooldown = Config.BindAndOptions<float>("Rasenshuriken", "Cooldown", 4f, 0.5f, 60f,
                "Cooldown in seconds (starts when it detonates) [host]", false, DebugMode.Value);
            RasenshurikenFormTime = Config.BindAndOptions<float>("Rasenshuriken", "Form Time", 0.6f, 0.1f, 3f,
                "Seconds to form before it can be thrown [host]", false, DebugMode.Value);
            RasenshurikenMaxChargeSeconds = Config.BindAndOptions<float>("Rasenshuriken", "Max Charge Seconds", 2f, 0f, 10f,
                "Extra holding time (after forming) to reach full size [host]", false, DebugMode.Value);
            RasenshurikenChakraPerSecond = Config.BindAndOptions<float>("Rasenshuriken", "Chakra Per Second", 15f, 0f, 100f,
                "Chakra per second while the Rasenshuriken grows (after it forms) [host]", false, DebugMode.Value);
            RasenshurikenTickDamageMin = Config.BindAndOptions<float>("Rasenshuriken", "Tick Damage Min", 2.2f, 0f, 20f,
                "Damage per hit at minimum charge (x damage stat) [host]", false, DebugMode.Value);
            RasenshurikenTickDamageMax = Config.BindAndOptions<float>("Rasenshuriken", "Tick Damage Max", 5.8f, 0f, 20f,
                "Damage per hit at full charge (x damage stat) [host]", false, DebugMode.Value);
            RasenshurikenTicks = Config.BindAndOptions<float>("Rasenshuriken", "Ticks", 10f, 1f, 40f,
                "Hits dealt by the wind blast [host]", false, DebugMode.Value);
            RasenshurikenTickInterval = Config.BindAndOptions<float>("Rasenshuriken", "Tick Interval", 0.12f, 0.03f, 1f,
                "Seconds between blast hits [host]", false, DebugMode.Value);
            RasenshurikenProcCoefficient = Config.BindAndOptions<float>("Rasenshuriken", "Proc Coefficient", 0.5f, 0f, 1f,
                "Proc coefficient of each blast hit [host]", false, DebugMode.Value);
            RasenshurikenRadiusMin = Config.BindAndOptions<float>("Rasenshuriken", "Radius Min", 8f, 1f, 40f,
                "Blast radius at minimum charge (m) [host]", false, DebugMode.Value);
            RasenshurikenRadiusMax = Config.BindAndOptions<float>("Rasenshuriken", "Radius Max", 30f, 1f, 60f,
                "Blast radius at full charge (m) [host]", false, DebugMode.Value);
            RasenshurikenSpeed = Config.BindAndOptions<float>("Rasenshuriken", "Speed", 40f, 5f, 300f,
                "Flight speed (m/s) [host]", false, DebugMode.Value);
            RasenshurikenLifetime = Config.BindAndOptions<float>("Rasenshuriken", "Lifetime", 4.2f, 0.2f, 10f,
                "Seconds in flight before it bursts on its own [host]", false, DebugMode.Value);
            RasenshurikenDetonateOnPress = Config.BindAndOptions("Rasenshuriken", "Detonate On Press", true,
                "Press the special again while it flies to detonate it there (your clones' too)", false, true);
            RasenshurikenCloneRadiusMult = Config.BindAndOptions<float>("Rasenshuriken", "Clone Radius Mult", 0.6f, 0.1f, 1f,
                "Unused since 1.0.1 (clones' Rasenshuriken grow like his, capped at clone.maxSizeFraction of his full size) [host]", false, DebugMode.Value);
            RasenshurikenHomingRange = Config.BindAndOptions<float>("Rasenshuriken", "Homing Range", 0f, 0f, 60f,
                "Old enemy homing: enemies this close (m) pull it toward them (0 = off; it follows your aim instead) [host]", false, DebugMode.Value);
            RasenshurikenHomingAngle = Config.BindAndOptions<float>("Rasenshuriken", "Homing Angle", 50f, 5f, 180f,
                "Only enemies within this angle of its flight direction are homed on [host]", false, DebugMode.Value);
            RasenshurikenHomingTurnRate = Config.BindAndOptions<float>("Rasenshuriken", "Homing Turn Rate", 80f, 0f, 720f,
                "How fast it can bend toward the enemy (degrees per second); low values give a gentle curve, not a perfect lock [host]", false, DebugMode.Value);

            KunaiCooldown = Config.BindAndOptions<float>("Explosive Kunai", "Cooldown", 6f, 0.5f, 60f,
                "Explosive kunai cooldown seconds [host]", false, DebugMode.Value);
            KunaiDamage = Config.BindAndOptions<float>("Explosive Kunai", "Damage", 16f, 0.1f, 100f,
                "Explosive kunai damage coefficient (16 = 1600%) [host]", false, DebugMode.Value);
            KunaiRadius = Config.BindAndOptions<float>("Explosive Kunai", "Radius", 8f, 1f, 30f,
                "Explosion radius (m) [host]", false, DebugMode.Value);
            KunaiSpeed = Config.BindAndOptions<float>("Explosive Kunai", "Speed", 120f, 10f, 400f,
                "Flight speed (m/s); flies straight [host]", false, DebugMode.Value);

            M1LungeRange = Config.BindAndOptions<float>("Primary", "Lunge Range", 9f, 0f, 30f,
                "Primary attacks lunge at an enemy within this range if it is out of reach [host]", false, DebugMode.Value);
            M1LungeSpeed = Config.BindAndOptions<float>("Primary", "Lunge Speed", 40f, 5f, 120f,
                "Primary lunge speed (m/s) [host]", false, DebugMode.Value);

            SubCooldown = Config.BindAndOptions<float>("Substitution", "Cooldown", 5f, 1f, 60f,
                "Substitution cooldown seconds; starts when the swap happens, not when you arm it [host]", false, DebugMode.Value);
            SubHandSignSeconds = Config.BindAndOptions<float>("Substitution", "Hand Sign Seconds", 0.4f, 0.1f, 2f,
                "Hand-sign time when arming in advance [host]", false, DebugMode.Value);
            SubTeleportMinDist = Config.BindAndOptions<float>("Substitution", "Teleport Min Dist", 8f, 2f, 50f,
                "Minimum reappear distance in meters [host]", false, DebugMode.Value);
            SubTeleportMaxDist = Config.BindAndOptions<float>("Substitution", "Teleport Max Dist", 18f, 4f, 80f,
                "Maximum reappear distance in meters [host]", false, DebugMode.Value);
            SubInvulnSeconds = Config.BindAndOptions<float>("Substitution", "Invuln Seconds", 0.5f, 0f, 3f,
                "Invulnerability after swapping [host]", false, DebugMode.Value);
            SubNegateDamageOverTime = Config.BindAndOptions("Substitution", "Negate Damage Over Time", true,
                "Substitution also ignores damage over time [host]", false, true);

            JumpChargedMaxSeconds = Config.BindAndOptions("Charged Jump", "Charged Max Seconds", 1.2f, 0.2f, 5f,
                "Seconds of holding jump (on the ground) to reach a full-power leap [host]", false, DebugMode.Value);
            JumpTapThresholdSeconds = Config.BindAndOptions("Charged Jump", "Tap Threshold Seconds", 0.15f, 0.05f, 0.5f,
                "Holding jump longer than this starts charging a leap; shorter is a normal jump (it jumps on release) [host]", false, DebugMode.Value);

            WallEnabled = Config.BindAndOptions("Wall", "Enabled", true,
                "Wall-walking on [host]", false, true);
            WallRunSpeedMult = Config.BindAndOptions("Wall", "Run Speed Mult", 1f, 0.2f, 3f,
                "Speed on walls relative to ground [host]", false, DebugMode.Value);
            WallClimbBoostMult = Config.BindAndOptions("Wall", "Climb Boost Mult", 1.5f, 1f, 4f,
                "Faster ascent when jumping while climbing [host]", false, DebugMode.Value);
            WallMaxSlideSeconds = Config.BindAndOptions("Wall", "Max Slide Seconds", 0.4f, 0f, 2f,
                "Slide time after landing on a wall [host]", false, DebugMode.Value);

            WaterEnabled = Config.BindAndOptions("Water", "Enabled", true,
                "Water-walking on [host]", false, true);

            ReviveEnabled = Config.BindAndOptions("Nine-Tails Revive", "Enabled", true,
                "Nine-Tails revive on the first lethal hit of a run [host]", false, true);
            ReviveInvulnSeconds = Config.BindAndOptions("Nine-Tails Revive", "Invuln Seconds", 4f, 1f, 15f,
                "Invulnerable during the rise animation [host]", false, DebugMode.Value);
            ReviveHealFraction = Config.BindAndOptions("Nine-Tails Revive", "Heal Fraction", 1f, 0.1f, 1f,
                "HP fraction restored [host]", false, DebugMode.Value);

            DisguiseCost = Config.BindAndOptions<float>("Disguise", "Cost", 10f, 0f, 200f,
                "Chakra to transform [host]", false, DebugMode.Value);
            DisguiseTargetRange = Config.BindAndOptions<float>("Disguise", "Target Range", 120f, 5f, 500f,
                "How far the crosshair looks for a character or item to copy", false, DebugMode.Value);
            DisguiseAmbushBonus = Config.BindAndOptions("Disguise", "Ambush Bonus", 1f, 0f, 10f,
                "Extra damage on the first hit after breaking a disguise by attacking (1 = +100%) [host]", false, DebugMode.Value);
            DisguiseAmbushWindow = Config.BindAndOptions("Disguise", "Ambush Window", 1.5f, 0.1f, 10f,
                "Seconds after breaking a disguise in which the ambush bonus can land [host]", false, DebugMode.Value);
            DisguiseItemSize = Config.BindAndOptions<float>("Disguise", "Item Size", 1.3f, 0.3f, 5f,
                "Size in meters of an item disguise", false, DebugMode.Value);

            SenseRange = Config.BindAndOptions<float>("Sage Sensing", "Range", 60f, 10f, 200f,
                "Sage sensing range in meters", false, DebugMode.Value);
            SenseTickSeconds = Config.BindAndOptions("Sage Sensing", "Tick Seconds", 0.25f, 0.05f, 2f,
                "Sensing refresh interval", false, DebugMode.Value);
            SenseMaxOutlines = Config.BindAndOptions("Sage Sensing", "Max Outlines", 40, 5, 200,
                "Maximum outlines drawn at once", false, DebugMode.Value);

            FormChakraRegenInForms = Config.BindAndOptions("Form", "Chakra Regen In Forms", true,
                "Chakra keeps regenerating while a form is active (forms still drain; at high form mastery the drain can drop below regen) [host]", false, true);
            FormWheelHoldSeconds = Config.BindAndOptions("Form", "Wheel Hold Seconds", 0.25f, 0.05f, 1.5f,
                "Hold the form key this long to open the form wheel; a shorter tap toggles your last form", false, DebugMode.Value);
            FormUnlockAllForTesting = Config.BindAndOptions("Form", "Unlock All For Testing", false,
                "Testing: unlock every form immediately (this also retires the Nine-Tails revive, since Nine-Tails counts as unlocked). Only works in debug mode", false, DebugMode.Value);

            ReviveDelaySeconds = Config.BindAndOptions("Nine-Tails Revive", "Delay Seconds", 2f, 0.5f, 6f,
                "Seconds between the lethal hit and the Nine-Tails revive [host]", false, DebugMode.Value);

            InputChakraCharge = Config.BindAndOptions("Controls", "Chakra Charge Key", new KeyboardShortcut(KeyCode.C),
                               "Chakra charge key", false, true);
            InputFormWheel = Config.BindAndOptions("Controls", "Form Wheel Key", new KeyboardShortcut(KeyCode.F),
                               "Hold: form wheel. Tap: toggle last form", false, true);
            InputCloneSummon = Config.BindAndOptions("Controls", "Clone Summon Key", new KeyboardShortcut(KeyCode.X),
                               "Hold to charge Shadow Clone Jutsu (more clones the longer you hold), release to summon", false, true);
            InputCloneWheel = Config.BindAndOptions("Controls", "Clone Wheel Key", new KeyboardShortcut(KeyCode.Z),
                              "Hold: clone command wheel. Tap: repeat last command", false, true);
            InputDisguise = Config.BindAndOptions("Controls", "Disguise Key", new KeyboardShortcut(KeyCode.T),
                            "Disguise transformation key", false, true);

            RasenganFollowSpeed = Config.BindAndOptions("Rasengan", "Follow Speed", 0.65f, 0.1f, 1.5f,
                                  "After the dash range is used up, keep flying at this fraction of dash speed until you hit something or press again [host]", false, DebugMode.Value);
            RasenganFollowMaxTime = Config.BindAndOptions("Rasengan", "Follow Max Time", 4f, 0.5f, 15f,
                                    "Safety cap (seconds) on the follow-through flight [host]", false, DebugMode.Value);
            RasenganCancelExplodes = Config.BindAndOptions("Rasengan", "Cancel Explodes", false,
                                     "Pressing Rasengan again during the dash detonates it where you are (off: the orb just fizzles) [host]", false, true);

            DodgeRecharge = Config.BindAndOptions("Dodge Flip", "Recharge", 0f, 0f, 60f,
                            "Dodge Flip cooldown seconds (0 = none; chakra is the limit) [host]", false, DebugMode.Value);
            DodgeTravelSpeed = Config.BindAndOptions("Dodge Flip", "Travel Speed", 30f, 5f, 60f, "Dodge Flip travel speed m/s [host]", false, DebugMode.Value);
            DodgeFlipTime = Config.BindAndOptions("Dodge Flip", "Flip Time", 0.3f, 0.1f, 1.5f, "Dodge Flip duration seconds [host]", false, DebugMode.Value);
            DodgeHop = Config.BindAndOptions("Dodge Flip", "Hop", 4.5f, 0f, 30f,
                       "Upward speed at the start of the flip [host]", false, DebugMode.Value);
            DodgeInvulnerable = Config.BindAndOptions("Dodge Flip", "Invulnerable", true,
                                "Invulnerable during the Dodge Flip [host]", false, true);
            DodgeChakraCost = Config.BindAndOptions("Dodge Flip", "Chakra Cost", 20f, 0f, 100f,
                              "Chakra spent per Dodge Flip [host]", false, DebugMode.Value);

            RasenganFollowGravity = Config.BindAndOptions("Rasengan", "Follow Gravity", 1f, 0f, 4f,
                                    "After the dash range, the flight arcs down like an arrow: gravity multiplier [host]", false, DebugMode.Value);
            RasenganFollowDrag = Config.BindAndOptions("Rasengan", "Follow Drag", 0.8f, 0f, 5f,
                                 "How fast the follow-through flight loses speed (per second) [host]", false, DebugMode.Value);
            RasenganLandingExplodes = Config.BindAndOptions("Rasengan", "Landing Explodes", true,
                                      "Detonate the Rasengan when the follow-through lands (off: it fizzles) [host]", false, true);

            AirkickDamage = Config.BindAndOptions("Air Flip Kick", "Damage", 4f, 0.5f, 30f,
                            "Air attack (flip axe kick) damage coefficient (4 = 400%) [host]", false, DebugMode.Value);
            AirkickRadius = Config.BindAndOptions("Air Flip Kick", "Radius", 4f, 1f, 12f,
                            "Air attack impact radius (bigger than a normal hit) [host]", false, DebugMode.Value);
            AirkickDuration = Config.BindAndOptions("Air Flip Kick", "Duration", 0.8f, 0.3f, 2f, "Air attack duration seconds [host]", false, DebugMode.Value);
            AirkickSlam = Config.BindAndOptions("Air Flip Kick", "Slam", 28f, 0f, 80f, "Downward speed of the axe kick [host]", false, DebugMode.Value);

            M1HitDamage = Config.BindAndOptions("Primary", "Hit Damage", 2.8f, 0.1f, 20f,
                        "Damage coefficient of each of the first three combo hits (2.8 = 280%) [host]", false, DebugMode.Value);
            M1ChakraLeech = Config.BindAndOptions("Primary", "Chakra Leech", 0.025f, 0f, 0.2f,
                        "Primary attacks (combo, sprint attack, diving punch) restore this share of your max chakra for every enemy they hit", false, DebugMode.Value);
            M1FinisherMult = Config.BindAndOptions("Primary", "Finisher Mult", 2f, 0.5f, 5f,
                        "The kick-off backflip finisher deals this many times a normal hit [host]", false, DebugMode.Value);

            ThrowCooldown = Config.BindAndOptions("Kunai", "Cooldown", 6f, 0.5f, 60f,
                        "Kunai: seconds to recharge one kunai [host]", false, DebugMode.Value);
            ThrowCharges = Config.BindAndOptions("Kunai", "Charges", 3, 1, 10, "Kunai: how many kunai you can hold [host]", false, DebugMode.Value);
            ThrowDamage = Config.BindAndOptions("Kunai", "Damage", 4f, 0.1f, 50f, "Kunai damage coefficient (4 = 400%); single target, no explosion [host]", false, DebugMode.Value);
            ThrowSpeed = Config.BindAndOptions("Kunai", "Speed", 120f, 10f, 400f, "Kunai flight speed (m/s); flies straight [host]", false, DebugMode.Value);

            FlightEnabled = Config.BindAndOptions("Six Paths Flight", "Enabled", true,
                            "Six Paths Sage Mode can fly (double-tap jump) [host]", false, true);
            FlightSpeedMult = Config.BindAndOptions("Six Paths Flight", "Speed Mult", 1.3f, 0.2f, 5f,
                              "Flight speed as a multiple of run speed [host]", false, DebugMode.Value);
            FlightSprintMult = Config.BindAndOptions("Six Paths Flight", "Sprint Mult", 2f, 1f, 5f,
                               "Extra speed multiplier while sprinting in flight [host]", false, DebugMode.Value);
            FlightAcceleration = Config.BindAndOptions("Six Paths Flight", "Acceleration", 90f, 5f, 500f,
                                 "How quickly flight reaches its speed and changes direction (m/s per second) [host]", false, DebugMode.Value);
            FlightDashDistance = Config.BindAndOptions("Six Paths Flight", "Dash Distance", 15f, 3f, 100f,
                                 "Sprint-attacking in flight with no target dashes this far along your aim (m) [host]", false, DebugMode.Value);
            FlightDashCatchRadius = Config.BindAndOptions("Six Paths Flight", "Dash Catch Radius", 3.5f, 0.5f, 15f,
                                    "The flight dash punches the first enemy that comes within this distance ahead (m) [host]", false, DebugMode.Value);
            FlightDoubleTapSeconds = Config.BindAndOptions("Six Paths Flight", "Double Tap Seconds", 0.3f, 0.1f, 1f,
                                     "Two jump presses within this time toggle flight", false, DebugMode.Value);

            JumpLeapSpeedMin = Config.BindAndOptions("Charged Jump", "Leap Speed Min", 28f, 5f, 150f,
                               "Leap launch speed (m/s) at the shortest charge [host]", false, DebugMode.Value);
            JumpLeapSpeedMax = Config.BindAndOptions("Charged Jump", "Leap Speed Max", 58f, 5f, 200f,
                               "Leap launch speed (m/s) at full charge [host]", false, DebugMode.Value);
            JumpLeapSpeedPerMastery = Config.BindAndOptions("Charged Jump", "Leap Speed Per Mastery", 1f, 0f, 10f,
                                      "Full-charge leap speed gained per total mastery level above 1 (longer leaps as you master Naruto) [host]", false, DebugMode.Value);
            JumpLeapSpeedCap = Config.BindAndOptions("Charged Jump", "Leap Speed Cap", 95f, 10f, 300f,
                               "Upper limit on full-charge leap speed [host]", false, DebugMode.Value);
            JumpLeapSprintMult = Config.BindAndOptions("Charged Jump", "Leap Sprint Mult", 1.3f, 1f, 3f,
                                 "Releasing a charged jump while sprinting makes the leap this many times faster (also past the speed cap) [host]", false, DebugMode.Value);
            JumpLeapMinPitch = Config.BindAndOptions("Charged Jump", "Leap Min Pitch", 25f, 0f, 80f,
                               "The leap goes where you aim, but at least this many degrees upward", false, DebugMode.Value);
            JumpLeapGravity = Config.BindAndOptions("Charged Jump", "Leap Gravity", 1f, 0f, 4f,
                              "The leap arcs down like an arrow: gravity multiplier [host]", false, DebugMode.Value);
            JumpLeapDrag = Config.BindAndOptions("Charged Jump", "Leap Drag", 0.6f, 0f, 5f,
                           "How fast the leap loses speed (per second) [host]", false, DebugMode.Value);
            JumpLeapAirControl = Config.BindAndOptions("Charged Jump", "Leap Air Control", 6f, 0f, 40f,
                                 "How much you can steer during the leap (m/s per second) [host]", false, DebugMode.Value);
            JumpLeapMaxTime = Config.BindAndOptions("Charged Jump", "Leap Max Time", 4f, 0.5f, 15f,
                              "Safety cap (seconds) on the leap [host]", false, DebugMode.Value);
            JumpChargeMoveMult = Config.BindAndOptions("Charged Jump", "Charge Move Mult", 0f, 0f, 1f,
                                 "Move speed multiplier while charging a leap (0 = stand still) [host]", false, DebugMode.Value);

            AnimWalkStartSmoothing = Config.BindAndOptions("Animation", "Walk Start Smoothing", 0.023f, 0f, 0.5f,
                                     "Seconds the run animation takes to catch up with your movement (lower = the legs start the moment you move)", false, DebugMode.Value);

            AirkickTrackRange = Config.BindAndOptions("Air Flip Kick", "Track Range", 16f, 0f, 40f,
                                "Air flip kick homes in on an enemy within this range (m) near your crosshair; 0 = off [host]", false, DebugMode.Value);
            AirkickTrackAngle = Config.BindAndOptions("Air Flip Kick", "Track Angle", 40f, 5f, 90f,
                                "How far from your crosshair (degrees) the air kick will look for a target", false, DebugMode.Value);
            AirkickTrackSpeed = Config.BindAndOptions("Air Flip Kick", "Track Speed", 55f, 5f, 150f,
                                "Top speed (m/s) of the dash to the kick position [host]", false, DebugMode.Value);
            AirkickTrackHeight = Config.BindAndOptions("Air Flip Kick", "Track Height", 1.4f, 0f, 5f,
                                 "How far above the target (m) the dash ends, so the heel comes down on it [host]", false, DebugMode.Value);

            DivepunchDamage = Config.BindAndOptions("Diving Punch", "Damage", 4f, 0.5f, 30f,
                              "Diving punch damage coefficient (4 = 400%) [host]", false, DebugMode.Value);
            DivepunchSpeed = Config.BindAndOptions("Diving Punch", "Speed", 45f, 5f, 150f,
                             "Diving punch flight speed (m/s) toward the target [host]", false, DebugMode.Value);
            DivepunchReach = Config.BindAndOptions("Diving Punch", "Reach", 3f, 2f, 60f,
                             "Diving punch reach (m) when standing still; more with speed (divepunch.rangePerSpeed) [host]", false, DebugMode.Value);
            DivepunchRangePerSpeed = Config.BindAndOptions("Diving Punch", "Range Per Speed", 0.5f, 0f, 3f,
                                     "Extra diving punch reach (m) per m/s you are currently moving (a fast leap reaches much further) [host]", false, DebugMode.Value);
            DivepunchAngle = Config.BindAndOptions("Diving Punch", "Angle", 20f, 5f, 60f,
                             "How far from your crosshair (degrees) the diving punch's target can be", false, DebugMode.Value);
            DivepunchHeightTolerance = Config.BindAndOptions("Diving Punch", "Height Tolerance", 0.33f, 0f, 5f,
                             "Air primary uses the diving punch when the target is no more than this far (m) below you; lower targets get the axe kick [host]", false, DebugMode.Value);
            DivepunchRadius = Config.BindAndOptions("Diving Punch", "Radius", 2f, 0.5f, 12f,
                              "Diving punch impact radius (m) [host]", false, DebugMode.Value);

            M1MoveSpeedMult = Config.BindAndOptions("Primary", "Move Speed Mult", 0.35f, 0f, 1f,
                              "Move speed multiplier while a combo hit is playing [host]", false, DebugMode.Value);
            M1StepInScale = Config.BindAndOptions("Primary", "Step In Scale", 2.6f, 0f, 6f,
                            "Each ground combo hit moves you forward by the distance its animation steps (punch 0.6 m, high kick 1.35 m, flip kick 0.75 m, palm 0.35 m) times this [host]", false, DebugMode.Value);
            M1DurationScale = Config.BindAndOptions("Primary", "Duration Scale", 1.3f, 0.5f, 3f,
                              "Combo hits (ground and air) last this many times their base length: higher = slower combo [host]", false, DebugMode.Value);
            M1AirTravel = Config.BindAndOptions("Primary", "Air Travel", 1.5f, 0f, 6f,
                          "Each air combo hit carries you this far (m) forward [host]", false, DebugMode.Value);
            M1AirFallSpeed = Config.BindAndOptions("Primary", "Air Fall Speed", 2.5f, 0f, 30f,
                             "While an air combo hit plays you fall no faster than this (m/s), so the combo connects [host]", false, DebugMode.Value);

            SprintkickDamage = Config.BindAndOptions("Sprint Attack", "Damage", 5f, 0.5f, 40f,
                               "Sprint attack (primary while sprinting: dashing spin kick) damage coefficient (5 = 500%) [host]", false, DebugMode.Value);
            SprintkickDashDistance = Config.BindAndOptions("Sprint Attack", "Dash Distance", 6f, 0f, 20f,
                                     "How far (m) the sprint attack dashes forward into the kick [host]", false, DebugMode.Value);
            SprintkickDuration = Config.BindAndOptions("Sprint Attack", "Duration", 0.75f, 0.3f, 2f,
                                 "Sprint attack length (s) [host]", false, DebugMode.Value);

            InputFormAbility = Config.BindAndOptions("Controls", "Form Ability Key", new KeyboardShortcut(KeyCode.V),
                                 "Form ability key: hold to form your current form's technique, release to use it (only in a form)", false, true);

            NtRasenganCost = Config.BindAndOptions("Nine-Tails Rasengan", "Cost", 50f, 0f, 300f,
                             "Nine-Tails Rasengan: chakra cost [host]", false, DebugMode.Value);
            NtRasenganCooldown = Config.BindAndOptions("Nine-Tails Rasengan", "Cooldown", 8f, 0.5f, 120f,
                                 "Nine-Tails Rasengan: cooldown in seconds (starts when it is over) [host]", false, DebugMode.Value);
            NtRasenganFormTime = Config.BindAndOptions("Nine-Tails Rasengan", "Form Time", 0.45f, 0.05f, 3f,
                                 "Nine-Tails Rasengan: seconds to condense before it can be used [host]", false, DebugMode.Value);
            NtRasenganChargeSeconds = Config.BindAndOptions("Nine-Tails Rasengan", "Charge Seconds", 1.2f, 0.1f, 6f,
                                      "Nine-Tails Rasengan: holding longer makes the red chakra leak harder (looks only; damage is always max) [host]", false, DebugMode.Value);
            FormTechChakraPerSecond = Config.BindAndOptions("FormTech", "Chakra Per Second", 15f, 0f, 100f,
                                      "Chakra per second while a form technique charges (on top of its cost) [host]", false, DebugMode.Value);

            NtRasenganSize = Config.BindAndOptions("Nine-Tails Rasengan", "Size", 0.85f, 0.3f, 3f,
                             "Nine-Tails Rasengan: ball size (1 = a tapped Rasengan; it stays small) [host]", false, DebugMode.Value);
            NtRasenganDamageMult = Config.BindAndOptions("Nine-Tails Rasengan", "Damage Mult", 1f, 0.1f, 10f,
                                   "Nine-Tails Rasengan: damage as a multiple of a fully charged Rasengan at your mastery [host]", false, DebugMode.Value);
            SageRasenganCost = Config.BindAndOptions("Sage Super Big Ball Rasengan", "Cost", 90f, 0f, 400f,
                               "Sage Super Big Ball Rasengan (two hands): chakra cost [host]", false, DebugMode.Value);
            SageRasenganCooldown = Config.BindAndOptions("Sage Super Big Ball Rasengan", "Cooldown", 14f, 0.5f, 120f,
                                   "Sage Super Big Ball Rasengan: cooldown in seconds [host]", false, DebugMode.Value);
            SageRasenganChargeSeconds = Config.BindAndOptions("Sage Super Big Ball Rasengan", "Charge Seconds", 2.4f, 0.2f, 8f,
                                        "Sage Super Big Ball Rasengan: seconds for the clones to build both balls to full size [host]", false, DebugMode.Value);
            SageRasenganStartSize = Config.BindAndOptions("Sage Super Big Ball Rasengan", "Start Size", 0.45f, 0.05f, 1f,
                                    "Sage Super Big Ball Rasengan: starting size as a fraction of full [host]", false, DebugMode.Value);
            SageRasenganSizeMult = Config.BindAndOptions("Sage Super Big Ball Rasengan", "Size Mult", 1.1f, 0.2f, 3f,
                                   "Sage Super Big Ball Rasengan: full size of each ball vs a full Rasengan at your mastery [host]", false, DebugMode.Value);
            SageRasenganDamageMult = Config.BindAndOptions("Sage Super Big Ball Rasengan", "Damage Mult", 2.4f, 0.1f, 20f,
                                     "Sage Super Big Ball Rasengan: total damage as a multiple of a full Rasengan [host]", false, DebugMode.Value);

            TbbRasenganCost = Config.BindAndOptions("Handheld Tailed Beast Ball", "Cost", 80f, 0f, 400f,
                              "Handheld Tailed Beast Ball (Kyuubi Chakra Mode): chakra cost [host]", false, DebugMode.Value);
            TbbRasenganCooldown = Config.BindAndOptions("Handheld Tailed Beast Ball", "Cooldown", 12f, 0.5f, 120f,
                                  "Handheld Tailed Beast Ball: cooldown in seconds [host]", false, DebugMode.Value);
            TbbRasenganChargeSeconds = Config.BindAndOptions("Handheld Tailed Beast Ball", "Charge Seconds", 1.6f, 0.2f, 8f,
                                       "Handheld Tailed Beast Ball: seconds to pack it to full [host]", false, DebugMode.Value);
            TbbRasenganSize = Config.BindAndOptions("Handheld Tailed Beast Ball", "Size", 1.7f, 0.3f, 6f,
                              "Handheld Tailed Beast Ball: ball size at full (1 = a tapped Rasengan) [host]", false, DebugMode.Value);
            TbbRasenganDamageMult = Config.BindAndOptions("Handheld Tailed Beast Ball", "Damage Mult", 1.8f, 0.1f, 20f,
                                    "Handheld Tailed Beast Ball: damage as a multiple of a full Rasengan [host]", false, DebugMode.Value);
            TbbRasenganRadius = Config.BindAndOptions("Handheld Tailed Beast Ball", "Radius", 8f, 1f, 60f,
                                "Handheld Tailed Beast Ball: explosion radius (m) uncharged [host]", false, DebugMode.Value);
            TbbRasenganRadiusMax = Config.BindAndOptions("Handheld Tailed Beast Ball", "Radius Max", 14f, 1f, 80f,
                                   "Handheld Tailed Beast Ball: explosion radius (m) fully charged [host]", false, DebugMode.Value);

            TbbCost = Config.BindAndOptions("Tailed Beast Ball", "Cost", 110f, 0f, 500f,
                      "Tailed Beast Ball (Kurama Mode): chakra cost [host]", false, DebugMode.Value);
            TbbCooldown = Config.BindAndOptions("Tailed Beast Ball", "Cooldown", 16f, 0.5f, 120f,
                          "Tailed Beast Ball: cooldown in seconds [host]", false, DebugMode.Value);
            TbbChargeSeconds = Config.BindAndOptions("Tailed Beast Ball", "Charge Seconds", 2.2f, 0.2f, 8f,
                               "Tailed Beast Ball: seconds to form it to full [host]", false, DebugMode.Value);
            TbbDamageMult = Config.BindAndOptions("Tailed Beast Ball", "Damage Mult", 3.5f, 0.1f, 30f,
                            "Tailed Beast Ball: damage as a multiple of a full Rasengan [host]", false, DebugMode.Value);
            TbbRadius = Config.BindAndOptions("Tailed Beast Ball", "Radius", 13f, 1f, 80f,
                        "Tailed Beast Ball: explosion radius (m) uncharged [host]", false, DebugMode.Value);
            TbbRadiusMax = Config.BindAndOptions("Tailed Beast Ball", "Radius Max", 24f, 1f, 120f,
                           "Tailed Beast Ball: explosion radius (m) fully charged [host]", false, DebugMode.Value);
            TbbSpeed = Config.BindAndOptions("Tailed Beast Ball", "Speed", 55f, 5f, 200f,
                       "Tailed Beast Ball: flight speed [host]", false, DebugMode.Value);
            TbbDiameter = Config.BindAndOptions("Tailed Beast Ball", "Diameter", 2.6f, 0.3f, 10f,
                          "Tailed Beast Ball: ball diameter (m) at full charge [host]", false, DebugMode.Value);

            SpBarrageCost = Config.BindAndOptions("Super Tailed Beast Rasenshuriken", "Cost", 160f, 0f, 600f,
                            "Super Tailed Beast Rasenshuriken (Six Paths): chakra cost [host]", false, DebugMode.Value);
            SpBarrageCooldown = Config.BindAndOptions("Super Tailed Beast Rasenshuriken", "Cooldown", 25f, 0.5f, 180f,
                                "Super Tailed Beast Rasenshuriken: cooldown in seconds [host]", false, DebugMode.Value);
            SpBarrageClones = Config.BindAndOptions("Super Tailed Beast Rasenshuriken", "Clones", 8, 0, 8,
                              "Super Tailed Beast Rasenshuriken: clones that appear and throw with you (8 in the show: one per tailed beast) [host]", false, DebugMode.Value);
            SpBarrageChargeSeconds = Config.BindAndOptions("Super Tailed Beast Rasenshuriken", "Charge Seconds", 1.5f, 0.2f, 8f,
                                     "Super Tailed Beast Rasenshuriken: seconds to charge them to full [host]", false, DebugMode.Value);
            SpBarrageDamageMult = Config.BindAndOptions("Super Tailed Beast Rasenshuriken", "Damage Mult", 1f, 0.05f, 10f,
                                  "Super Tailed Beast Rasenshuriken: each one's damage vs your own full Rasenshuriken [host]", false, DebugMode.Value);

            TbbRasenganFlashRange = Config.BindAndOptions("Handheld Tailed Beast Ball", "Flash Range", 45f, 5f, 150f,
                                    "Handheld Tailed Beast Ball: how far the yellow flash carries you to the enemy / aimed spot (m) [host]", false, DebugMode.Value);
            DodgeFlashForm = Config.BindAndOptions("Dodge Flip", "Flash Form", 3, 0, 6,
                             "Dodges become a yellow flash dash (vanish, streak forward, reappear, keep the momentum) in this form and above (3 = Kyuubi Chakra Mode, 4 = Kurama Mode, 5 = Six Paths; 6 = never) [host]", false, DebugMode.Value);
            SixPathsCloakLinger = Config.BindAndOptions<float>("SixPaths", "Cloak Linger", 8f, 0.5f, 60f,
                                  "Six Paths: seconds after the last fighting before the cloak gives way to the eyes-only look", false, DebugMode.Value);
            RasenganTerrainExplodes = Config.BindAndOptions("Rasengan", "Terrain Explodes", true,
                                      "Every Rasengan (and the form versions) detonates when the ball runs into the ground or a wall [host]", false, true);
            DodgeFlashSpeedMult = Config.BindAndOptions("Dodge Flip", "Flash Speed Mult", 1.15f, 1f, 5f,
                                  "Flash dash: speed vs a normal dodge [host]", false, DebugMode.Value);
            DodgeFlashCarry = Config.BindAndOptions("Dodge Flip", "Flash Carry", 0.33f, 0f, 1.5f,
                              "Flash dash: share of its speed you keep when it ends (momentum) [host]", false, DebugMode.Value);
            TbbRasenganFlashSpeed = Config.BindAndOptions("Handheld Tailed Beast Ball", "Flash Speed", 130f, 20f, 400f,
                                    "Handheld Tailed Beast Ball: speed of the flash dash to the target (m/s) [host]", false, DebugMode.Value);

            RasenshurikenGuided = Config.BindAndOptions("Rasenshuriken", "Guided", true,
                                  "While it flies the Rasenshuriken steers toward where you are aiming [host]", false, true);
            RasenshurikenGuideTurnRate = Config.BindAndOptions("Rasenshuriken", "Guide Turn Rate", 200f, 0f, 1080f,
                                         "How fast it turns toward your aim point (degrees per second) [host]", false, DebugMode.Value);

            DebugMode.SettingChanged += (_, _) => Changed?.Invoke();

            BodyHp.SettingChanged += (_, _) => Changed?.Invoke();
            BodyHpPerLevel.SettingChanged += (_, _) => Changed?.Invoke();
            BodyDamage.SettingChanged += (_, _) => Changed?.Invoke();
            BodyDamagePerLevel.SettingChanged += (_, _) => Changed?.Invoke();
            BodyRegen.SettingChanged += (_, _) => Changed?.Invoke();
            BodyRegenPerLevel.SettingChanged += (_, _) => Changed?.Invoke();
            BodySpeed.SettingChanged += (_, _) => Changed?.Invoke();
            BodyArmor.SettingChanged += (_, _) => Changed?.Invoke();
            BodyJumps.SettingChanged += (_, _) => Changed?.Invoke();
            BodyNoFallDamage.SettingChanged += (_, _) => Changed?.Invoke();

            ChakraPoolBase.SettingChanged += (_, _) => Changed?.Invoke();
            ChakraPoolPerMastery.SettingChanged += (_, _) => Changed?.Invoke();
            ChakraRegenBase.SettingChanged += (_, _) => Changed?.Invoke();
            ChakraRegenPerMastery.SettingChanged += (_, _) => Changed?.Invoke();
            ChakraCloneReserve.SettingChanged += (_, _) => Changed?.Invoke();
            ChakraChargeBaseRate.SettingChanged += (_, _) => Changed?.Invoke();
            ChakraChargeCloneRate.SettingChanged += (_, _) => Changed?.Invoke();
            ChakraChargeMoveSpeedMult.SettingChanged += (_, _) => Changed?.Invoke();

            MasteryStartLevel.SettingChanged += (_, _) => Changed?.Invoke();
            MasteryNewFormStartLevel.SettingChanged += (_, _) => Changed?.Invoke();
            MasteryXpBase.SettingChanged += (_, _) => Changed?.Invoke();
            MasteryXpGrowth.SettingChanged += (_, _) => Changed?.Invoke();
            MasteryXpPerSecond.SettingChanged += (_, _) => Changed?.Invoke();
            MasteryXpPerKill.SettingChanged += (_, _) => Changed?.Invoke();
            MasteryEliteKillMult.SettingChanged += (_, _) => Changed?.Invoke();
            MasteryBossKillMult.SettingChanged += (_, _) => Changed?.Invoke();
            MasteryDrainZeroAtLevel.SettingChanged += (_, _) => Changed?.Invoke();

            CloneMaxSizeFraction.SettingChanged += (_, _) => Changed?.Invoke();
            CloneBaseCap.SettingChanged += (_, _) => Changed?.Invoke();
            CloneCapPerMastery.SettingChanged += (_, _) => Changed?.Invoke();
            CloneHardCap.SettingChanged += (_, _) => Changed?.Invoke();
            CloneGlobalCap.SettingChanged += (_, _) => Changed?.Invoke();
            CloneDamageFraction.SettingChanged += (_, _) => Changed?.Invoke();
            CloneHpBase.SettingChanged += (_, _) => Changed?.Invoke();
            CloneHpPerLevel.SettingChanged += (_, _) => Changed?.Invoke();
            CloneInheritItems.SettingChanged += (_, _) => Changed?.Invoke();
            CloneAiTickSeconds.SettingChanged += (_, _) => Changed?.Invoke();
            CloneMimicCostPerClone.SettingChanged += (_, _) => Changed?.Invoke();
            CloneSummonCostPerClone.SettingChanged += (_, _) => Changed?.Invoke();
            CloneSummonSecondsPerClone.SettingChanged += (_, _) => Changed?.Invoke();
            CloneSimplifiedEffects.SettingChanged += (_, _) => Changed?.Invoke();
            CloneFollowDistance.SettingChanged += (_, _) => Changed?.Invoke();
            CloneLeashDistance.SettingChanged += (_, _) => Changed?.Invoke();
            CloneTeleportDistance.SettingChanged += (_, _) => Changed?.Invoke();
            CloneStuckSeconds.SettingChanged += (_, _) => Changed?.Invoke();
            CloneEngageRange.SettingChanged += (_, _) => Changed?.Invoke();
            CloneStrikeRange.SettingChanged += (_, _) => Changed?.Invoke();
            CloneStayRadius.SettingChanged += (_, _) => Changed?.Invoke();
            CloneStayKunaiRange.SettingChanged += (_, _) => Changed?.Invoke();
            CloneStayKunaiInterval.SettingChanged += (_, _) => Changed?.Invoke();
            CloneMimicSpacing.SettingChanged += (_, _) => Changed?.Invoke();
            CloneMimicRasenganSpread.SettingChanged += (_, _) => Changed?.Invoke();
            CloneCoordinateRange.SettingChanged += (_, _) => Changed?.Invoke();
            CloneHuntRange.SettingChanged += (_, _) => Changed?.Invoke();
            CloneLeapCooldown.SettingChanged += (_, _) => Changed?.Invoke();
            CloneRasenganIntervalMin.SettingChanged += (_, _) => Changed?.Invoke();
            CloneRasenganIntervalMax.SettingChanged += (_, _) => Changed?.Invoke();
            CloneWheelHoldSeconds.SettingChanged += (_, _) => Changed?.Invoke();
            CloneDodgeEnabled.SettingChanged += (_, _) => Changed?.Invoke();
            CloneDodgeCooldown.SettingChanged += (_, _) => Changed?.Invoke();
            CloneDodgeReactMin.SettingChanged += (_, _) => Changed?.Invoke();
            CloneDodgeReactMax.SettingChanged += (_, _) => Changed?.Invoke();

            M1SixHitDamage.SettingChanged += (_, _) => Changed?.Invoke();
            M1ThreeHitDamage.SettingChanged += (_, _) => Changed?.Invoke();
            M1AssistDamage.SettingChanged += (_, _) => Changed?.Invoke();

            RasenganCost.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganChakraPerSecond.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganChargeRate.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganChargeGrowth.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganDamage.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganDamagePerChargeSecond.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganSizeGrowthRate.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganBigBallSize.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganMassiveSize.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganMaxSize.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganMaxSizeMult.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganMaxSizeMastery.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganDashRange.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganDashRangePerChargeSecond.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganDashSpeed.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganLockOn.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganLockCone.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganChargeUp.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganCooldown.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganGrindHits.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganGrindInterval.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganGrindFraction.SettingChanged += (_, _) => Changed?.Invoke();

            RasenshurikenCost.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenCooldown.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenFormTime.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenMaxChargeSeconds.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenChakraPerSecond.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenTickDamageMin.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenTickDamageMax.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenTicks.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenTickInterval.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenProcCoefficient.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenRadiusMin.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenRadiusMax.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenSpeed.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenLifetime.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenDetonateOnPress.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenCloneRadiusMult.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenHomingRange.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenHomingAngle.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenHomingTurnRate.SettingChanged += (_, _) => Changed?.Invoke();

            KunaiCooldown.SettingChanged += (_, _) => Changed?.Invoke();
            KunaiDamage.SettingChanged += (_, _) => Changed?.Invoke();
            KunaiRadius.SettingChanged += (_, _) => Changed?.Invoke();
            KunaiSpeed.SettingChanged += (_, _) => Changed?.Invoke();

            M1LungeRange.SettingChanged += (_, _) => Changed?.Invoke();
            M1LungeSpeed.SettingChanged += (_, _) => Changed?.Invoke();

            SubCooldown.SettingChanged += (_, _) => Changed?.Invoke();
            SubHandSignSeconds.SettingChanged += (_, _) => Changed?.Invoke();
            SubTeleportMinDist.SettingChanged += (_, _) => Changed?.Invoke();
            SubTeleportMaxDist.SettingChanged += (_, _) => Changed?.Invoke();
            SubInvulnSeconds.SettingChanged += (_, _) => Changed?.Invoke();
            SubNegateDamageOverTime.SettingChanged += (_, _) => Changed?.Invoke();
            JumpChargedMaxSeconds.SettingChanged += (_, _) => Changed?.Invoke();
            JumpTapThresholdSeconds.SettingChanged += (_, _) => Changed?.Invoke();

            WallEnabled.SettingChanged += (_, _) => Changed?.Invoke();
            WallRunSpeedMult.SettingChanged += (_, _) => Changed?.Invoke();
            WallClimbBoostMult.SettingChanged += (_, _) => Changed?.Invoke();
            WallMaxSlideSeconds.SettingChanged += (_, _) => Changed?.Invoke();
            WaterEnabled.SettingChanged += (_, _) => Changed?.Invoke();

            ReviveEnabled.SettingChanged += (_, _) => Changed?.Invoke();
            ReviveInvulnSeconds.SettingChanged += (_, _) => Changed?.Invoke();
            ReviveHealFraction.SettingChanged += (_, _) => Changed?.Invoke();

            DisguiseCost.SettingChanged += (_, _) => Changed?.Invoke();
            DisguiseTargetRange.SettingChanged += (_, _) => Changed?.Invoke();
            DisguiseAmbushBonus.SettingChanged += (_, _) => Changed?.Invoke();
            DisguiseAmbushWindow.SettingChanged += (_, _) => Changed?.Invoke();
            DisguiseItemSize.SettingChanged += (_, _) => Changed?.Invoke();

            SenseRange.SettingChanged += (_, _) => Changed?.Invoke();
            SenseTickSeconds.SettingChanged += (_, _) => Changed?.Invoke();
            SenseMaxOutlines.SettingChanged += (_, _) => Changed?.Invoke();
            FormChakraRegenInForms.SettingChanged += (_, _) => Changed?.Invoke();
            FormWheelHoldSeconds.SettingChanged += (_, _) => Changed?.Invoke();
            FormUnlockAllForTesting.SettingChanged += (_, _) => Changed?.Invoke();
            ReviveDelaySeconds.SettingChanged += (_, _) => Changed?.Invoke();

            InputChakraCharge.SettingChanged += (_, _) => Changed?.Invoke();
            InputFormWheel.SettingChanged += (_, _) => Changed?.Invoke();
            InputCloneSummon.SettingChanged += (_, _) => Changed?.Invoke();
            InputCloneWheel.SettingChanged += (_, _) => Changed?.Invoke();
            InputDisguise.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganFollowSpeed.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganFollowMaxTime.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganCancelExplodes.SettingChanged += (_, _) => Changed?.Invoke();
            DodgeRecharge.SettingChanged += (_, _) => Changed?.Invoke();
            DodgeTravelSpeed.SettingChanged += (_, _) => Changed?.Invoke();
            DodgeFlipTime.SettingChanged += (_, _) => Changed?.Invoke();
            DodgeHop.SettingChanged += (_, _) => Changed?.Invoke();
            DodgeInvulnerable.SettingChanged += (_, _) => Changed?.Invoke();
            DodgeChakraCost.SettingChanged += (_, _) => Changed?.Invoke();

            RasenganFollowGravity.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganFollowDrag.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganLandingExplodes.SettingChanged += (_, _) => Changed?.Invoke();
            AirkickDamage.SettingChanged += (_, _) => Changed?.Invoke();
            AirkickRadius.SettingChanged += (_, _) => Changed?.Invoke();
            AirkickDuration.SettingChanged += (_, _) => Changed?.Invoke();
            AirkickSlam.SettingChanged += (_, _) => Changed?.Invoke();

            M1HitDamage.SettingChanged += (_, _) => Changed?.Invoke();
            M1ChakraLeech.SettingChanged += (_, _) => Changed?.Invoke();
            M1FinisherMult.SettingChanged += (_, _) => Changed?.Invoke();

            ThrowCooldown.SettingChanged += (_, _) => Changed?.Invoke();
            ThrowCharges.SettingChanged += (_, _) => Changed?.Invoke();
            ThrowDamage.SettingChanged += (_, _) => Changed?.Invoke();
            ThrowSpeed.SettingChanged += (_, _) => Changed?.Invoke();

            FlightEnabled.SettingChanged += (_, _) => Changed?.Invoke();
            FlightSpeedMult.SettingChanged += (_, _) => Changed?.Invoke();
            FlightSprintMult.SettingChanged += (_, _) => Changed?.Invoke();
            FlightAcceleration.SettingChanged += (_, _) => Changed?.Invoke();
            FlightDashDistance.SettingChanged += (_, _) => Changed?.Invoke();
            FlightDashCatchRadius.SettingChanged += (_, _) => Changed?.Invoke();
            FlightDoubleTapSeconds.SettingChanged += (_, _) => Changed?.Invoke();

            JumpLeapSpeedMin.SettingChanged += (_, _) => Changed?.Invoke();
            JumpLeapSpeedMax.SettingChanged += (_, _) => Changed?.Invoke();
            JumpLeapSpeedPerMastery.SettingChanged += (_, _) => Changed?.Invoke();
            JumpLeapSpeedCap.SettingChanged += (_, _) => Changed?.Invoke();
            JumpLeapSprintMult.SettingChanged += (_, _) => Changed?.Invoke();
            JumpLeapMinPitch.SettingChanged += (_, _) => Changed?.Invoke();
            JumpLeapGravity.SettingChanged += (_, _) => Changed?.Invoke();
            JumpLeapDrag.SettingChanged += (_, _) => Changed?.Invoke();
            JumpLeapAirControl.SettingChanged += (_, _) => Changed?.Invoke();
            JumpLeapMaxTime.SettingChanged += (_, _) => Changed?.Invoke();
            JumpChargeMoveMult.SettingChanged += (_, _) => Changed?.Invoke();
            AnimWalkStartSmoothing.SettingChanged += (_, _) => Changed?.Invoke();

            AirkickTrackRange.SettingChanged += (_, _) => Changed?.Invoke();
            AirkickTrackAngle.SettingChanged += (_, _) => Changed?.Invoke();
            AirkickTrackSpeed.SettingChanged += (_, _) => Changed?.Invoke();
            AirkickTrackHeight.SettingChanged += (_, _) => Changed?.Invoke();

            DivepunchDamage.SettingChanged += (_, _) => Changed?.Invoke();
            DivepunchSpeed.SettingChanged += (_, _) => Changed?.Invoke();
            DivepunchReach.SettingChanged += (_, _) => Changed?.Invoke();
            DivepunchRangePerSpeed.SettingChanged += (_, _) => Changed?.Invoke();
            DivepunchAngle.SettingChanged += (_, _) => Changed?.Invoke();
            DivepunchHeightTolerance.SettingChanged += (_, _) => Changed?.Invoke();
            DivepunchRadius.SettingChanged += (_, _) => Changed?.Invoke();

            M1MoveSpeedMult.SettingChanged += (_, _) => Changed?.Invoke();
            M1StepInScale.SettingChanged += (_, _) => Changed?.Invoke();
            M1DurationScale.SettingChanged += (_, _) => Changed?.Invoke();
            M1AirTravel.SettingChanged += (_, _) => Changed?.Invoke();
            M1AirFallSpeed.SettingChanged += (_, _) => Changed?.Invoke();

            SprintkickDamage.SettingChanged += (_, _) => Changed?.Invoke();
            SprintkickDashDistance.SettingChanged += (_, _) => Changed?.Invoke();
            SprintkickDuration.SettingChanged += (_, _) => Changed?.Invoke();

            InputFormAbility.SettingChanged += (_, _) => Changed?.Invoke();
            NtRasenganCost.SettingChanged += (_, _) => Changed?.Invoke();
            NtRasenganCooldown.SettingChanged += (_, _) => Changed?.Invoke();
            NtRasenganFormTime.SettingChanged += (_, _) => Changed?.Invoke();
            NtRasenganChargeSeconds.SettingChanged += (_, _) => Changed?.Invoke();
            FormTechChakraPerSecond.SettingChanged += (_, _) => Changed?.Invoke();

            NtRasenganSize.SettingChanged += (_, _) => Changed?.Invoke();
            NtRasenganDamageMult.SettingChanged += (_, _) => Changed?.Invoke();
            SageRasenganCost.SettingChanged += (_, _) => Changed?.Invoke();
            SageRasenganCooldown.SettingChanged += (_, _) => Changed?.Invoke();
            SageRasenganChargeSeconds.SettingChanged += (_, _) => Changed?.Invoke();
            SageRasenganStartSize.SettingChanged += (_, _) => Changed?.Invoke();
            SageRasenganSizeMult.SettingChanged += (_, _) => Changed?.Invoke();
            SageRasenganDamageMult.SettingChanged += (_, _) => Changed?.Invoke();

            TbbRasenganCost.SettingChanged += (_, _) => Changed?.Invoke();
            TbbRasenganCooldown.SettingChanged += (_, _) => Changed?.Invoke();
            TbbRasenganChargeSeconds.SettingChanged += (_, _) => Changed?.Invoke();
            TbbRasenganSize.SettingChanged += (_, _) => Changed?.Invoke();
            TbbRasenganDamageMult.SettingChanged += (_, _) => Changed?.Invoke();
            TbbRasenganRadius.SettingChanged += (_, _) => Changed?.Invoke();
            TbbRasenganRadiusMax.SettingChanged += (_, _) => Changed?.Invoke();

            TbbCost.SettingChanged += (_, _) => Changed?.Invoke();
            TbbCooldown.SettingChanged += (_, _) => Changed?.Invoke();
            TbbChargeSeconds.SettingChanged += (_, _) => Changed?.Invoke();
            TbbDamageMult.SettingChanged += (_, _) => Changed?.Invoke();
            TbbRadius.SettingChanged += (_, _) => Changed?.Invoke();
            TbbRadiusMax.SettingChanged += (_, _) => Changed?.Invoke();
            TbbSpeed.SettingChanged += (_, _) => Changed?.Invoke();
            TbbDiameter.SettingChanged += (_, _) => Changed?.Invoke();

            SpBarrageCost.SettingChanged += (_, _) => Changed?.Invoke();
            SpBarrageCooldown.SettingChanged += (_, _) => Changed?.Invoke();
            SpBarrageClones.SettingChanged += (_, _) => Changed?.Invoke();
            SpBarrageChargeSeconds.SettingChanged += (_, _) => Changed?.Invoke();
            SpBarrageDamageMult.SettingChanged += (_, _) => Changed?.Invoke();

            TbbRasenganFlashRange.SettingChanged += (_, _) => Changed?.Invoke();
            DodgeFlashForm.SettingChanged += (_, _) => Changed?.Invoke();
            SixPathsCloakLinger.SettingChanged += (_, _) => Changed?.Invoke();
            RasenganTerrainExplodes.SettingChanged += (_, _) => Changed?.Invoke();
            DodgeFlashSpeedMult.SettingChanged += (_, _) => Changed?.Invoke();
            DodgeFlashCarry.SettingChanged += (_, _) => Changed?.Invoke();
            TbbRasenganFlashSpeed.SettingChanged += (_, _) => Changed?.Invoke();

            RasenshurikenGuided.SettingChanged += (_, _) => Changed?.Invoke();
            RasenshurikenGuideTurnRate.SettingChanged += (_, _) => Changed?.Invoke();
        }

        // Fires when any setting changes.
        public static event Action Changed;

        // --- Debug mode / body ---
        public static ConfigEntry<bool> DebugMode;
        public static ConfigEntry<float> BodyHp;
        public static ConfigEntry<float> BodyHpPerLevel;
        public static ConfigEntry<float> BodyDamage;
        public static ConfigEntry<float> BodyDamagePerLevel;
        public static ConfigEntry<float> BodyRegen;
        public static ConfigEntry<float> BodyRegenPerLevel;
        public static ConfigEntry<float> BodySpeed;
        public static ConfigEntry<float> BodyArmor;
        public static ConfigEntry<int> BodyJumps;
        public static ConfigEntry<bool> BodyNoFallDamage;

        // --- Chakra ---
        public static ConfigEntry<float> ChakraPoolBase;
        public static ConfigEntry<float> ChakraPoolPerMastery;
        public static ConfigEntry<float> ChakraRegenBase;
        public static ConfigEntry<float> ChakraRegenPerMastery;
        public static ConfigEntry<float> ChakraCloneReserve;
        public static ConfigEntry<float> ChakraChargeBaseRate;
        public static ConfigEntry<float> ChakraChargeCloneRate;
        public static ConfigEntry<float> ChakraChargeMoveSpeedMult;

        // --- Mastery ---
        public static ConfigEntry<int> MasteryStartLevel;
        public static ConfigEntry<int> MasteryNewFormStartLevel;
        public static ConfigEntry<float> MasteryXpBase;
        public static ConfigEntry<float> MasteryXpGrowth;
        public static ConfigEntry<float> MasteryXpPerSecond;
        public static ConfigEntry<float> MasteryXpPerKill;
        public static ConfigEntry<float> MasteryEliteKillMult;
        public static ConfigEntry<float> MasteryBossKillMult;
        public static ConfigEntry<float> MasteryDrainZeroAtLevel;

        // --- Clones ---
        public static ConfigEntry<float> CloneMaxSizeFraction;
        public static ConfigEntry<int> CloneBaseCap;
        public static ConfigEntry<int> CloneCapPerMastery;
        public static ConfigEntry<int> CloneHardCap;
        public static ConfigEntry<int> CloneGlobalCap;
        public static ConfigEntry<float> CloneDamageFraction;
        public static ConfigEntry<float> CloneHpBase;
        public static ConfigEntry<float> CloneHpPerLevel;
        public static ConfigEntry<bool> CloneInheritItems;
        public static ConfigEntry<float> CloneAiTickSeconds;
        public static ConfigEntry<float> CloneMimicCostPerClone;
        public static ConfigEntry<float> CloneSummonCostPerClone;
        public static ConfigEntry<float> CloneSummonSecondsPerClone;
        public static ConfigEntry<bool> CloneSimplifiedEffects;
        public static ConfigEntry<float> CloneFollowDistance;
        public static ConfigEntry<float> CloneLeashDistance;
        public static ConfigEntry<float> CloneTeleportDistance;
        public static ConfigEntry<float> CloneStuckSeconds;
        public static ConfigEntry<float> CloneEngageRange;
        public static ConfigEntry<float> CloneStrikeRange;
        public static ConfigEntry<float> CloneStayRadius;
        public static ConfigEntry<float> CloneStayKunaiRange;
        public static ConfigEntry<float> CloneStayKunaiInterval;
        public static ConfigEntry<float> CloneMimicSpacing;
        public static ConfigEntry<float> CloneMimicRasenganSpread;
        public static ConfigEntry<float> CloneCoordinateRange;
        public static ConfigEntry<float> CloneHuntRange;
        public static ConfigEntry<float> CloneLeapCooldown;
        public static ConfigEntry<float> CloneRasenganIntervalMin;
        public static ConfigEntry<float> CloneRasenganIntervalMax;
        public static ConfigEntry<float> CloneWheelHoldSeconds;
        public static ConfigEntry<bool> CloneDodgeEnabled;
        public static ConfigEntry<float> CloneDodgeCooldown;
        public static ConfigEntry<float> CloneDodgeReactMin;
        public static ConfigEntry<float> CloneDodgeReactMax;

        // --- Primary ---
        public static ConfigEntry<float> M1SixHitDamage;
        public static ConfigEntry<float> M1ThreeHitDamage;
        public static ConfigEntry<float> M1AssistDamage;

        // --- Rasengan ---
        public static ConfigEntry<float> RasenganCost;
        public static ConfigEntry<float> RasenganChakraPerSecond;
        public static ConfigEntry<float> RasenganChargeRate;
        public static ConfigEntry<float> RasenganChargeGrowth;
        public static ConfigEntry<float> RasenganDamage;
        public static ConfigEntry<float> RasenganDamagePerChargeSecond;
        public static ConfigEntry<float> RasenganSizeGrowthRate;
        public static ConfigEntry<float> RasenganBigBallSize;
        public static ConfigEntry<float> RasenganMassiveSize;
        public static ConfigEntry<float> RasenganMaxSize;
        public static ConfigEntry<float> RasenganMaxSizeMult;
        public static ConfigEntry<int> RasenganMaxSizeMastery;
        public static ConfigEntry<float> RasenganDashRange;
        public static ConfigEntry<float> RasenganDashRangePerChargeSecond;
        public static ConfigEntry<float> RasenganDashSpeed;
        public static ConfigEntry<bool> RasenganLockOn;
        public static ConfigEntry<float> RasenganLockCone;
        public static ConfigEntry<float> RasenganChargeUp;
        public static ConfigEntry<float> RasenganCooldown;
        public static ConfigEntry<int> RasenganGrindHits;
        public static ConfigEntry<float> RasenganGrindInterval;
        public static ConfigEntry<float> RasenganGrindFraction;

        // --- Rasenshuriken ---
        public static ConfigEntry<float> RasenshurikenCost;
        public static ConfigEntry<float> RasenshurikenCooldown;
        public static ConfigEntry<float> RasenshurikenFormTime;
        public static ConfigEntry<float> RasenshurikenMaxChargeSeconds;
        public static ConfigEntry<float> RasenshurikenChakraPerSecond;
        public static ConfigEntry<float> RasenshurikenTickDamageMin;
        public static ConfigEntry<float> RasenshurikenTickDamageMax;
        public static ConfigEntry<float> RasenshurikenTicks;
        public static ConfigEntry<float> RasenshurikenTickInterval;
        public static ConfigEntry<float> RasenshurikenProcCoefficient;
        public static ConfigEntry<float> RasenshurikenRadiusMin;
        public static ConfigEntry<float> RasenshurikenRadiusMax;
        public static ConfigEntry<float> RasenshurikenSpeed;
        public static ConfigEntry<float> RasenshurikenLifetime;
        public static ConfigEntry<bool> RasenshurikenDetonateOnPress;
        public static ConfigEntry<float> RasenshurikenCloneRadiusMult;
        public static ConfigEntry<float> RasenshurikenHomingRange;
        public static ConfigEntry<float> RasenshurikenHomingAngle;
        public static ConfigEntry<float> RasenshurikenHomingTurnRate;

        // --- Explosive kunai ---
        public static ConfigEntry<float> KunaiCooldown;
        public static ConfigEntry<float> KunaiDamage;
        public static ConfigEntry<float> KunaiRadius;
        public static ConfigEntry<float> KunaiSpeed;
        public static ConfigEntry<float> M1LungeRange;
        public static ConfigEntry<float> M1LungeSpeed;

        // --- Substitution ---
        public static ConfigEntry<float> SubCooldown;
        public static ConfigEntry<float> SubHandSignSeconds;
        public static ConfigEntry<float> SubTeleportMinDist;
        public static ConfigEntry<float> SubTeleportMaxDist;
        public static ConfigEntry<float> SubInvulnSeconds;
        public static ConfigEntry<bool> SubNegateDamageOverTime;

        // --- Charged jump ---
        public static ConfigEntry<float> JumpChargedMaxSeconds;
        public static ConfigEntry<float> JumpTapThresholdSeconds;

        // --- Wall / water ---
        public static ConfigEntry<bool> WallEnabled;
        public static ConfigEntry<float> WallRunSpeedMult;
        public static ConfigEntry<float> WallClimbBoostMult;
        public static ConfigEntry<float> WallMaxSlideSeconds;
        public static ConfigEntry<bool> WaterEnabled;

        // --- Nine-Tails revive ---
        public static ConfigEntry<bool> ReviveEnabled;
        public static ConfigEntry<float> ReviveInvulnSeconds;
        public static ConfigEntry<float> ReviveHealFraction;

        // --- Disguise ---
        public static ConfigEntry<float> DisguiseCost;
        public static ConfigEntry<float> DisguiseTargetRange;
        public static ConfigEntry<float> DisguiseAmbushBonus;
        public static ConfigEntry<float> DisguiseAmbushWindow;
        public static ConfigEntry<float> DisguiseItemSize;

        // --- Sage sensing ---
        public static ConfigEntry<float> SenseRange;
        public static ConfigEntry<float> SenseTickSeconds;
        public static ConfigEntry<int> SenseMaxOutlines;

        // --- Forms (shared) ---
        public static ConfigEntry<bool> FormChakraRegenInForms;
        public static ConfigEntry<float> FormWheelHoldSeconds;
        public static ConfigEntry<bool> FormUnlockAllForTesting;
        public static ConfigEntry<float> ReviveDelaySeconds;
        public static ConfigEntry<KeyboardShortcut> InputChakraCharge;
        public static ConfigEntry<KeyboardShortcut> InputFormWheel;
        public static ConfigEntry<KeyboardShortcut> InputCloneSummon;
        public static ConfigEntry<KeyboardShortcut> InputCloneWheel;
        public static ConfigEntry<KeyboardShortcut> InputDisguise;

        public static ConfigEntry<float> RasenganFollowSpeed;
        public static ConfigEntry<float> RasenganFollowMaxTime;
        public static ConfigEntry<bool> RasenganCancelExplodes;
        public static ConfigEntry<float> DodgeRecharge;
        public static ConfigEntry<float> DodgeTravelSpeed;
        public static ConfigEntry<float> DodgeFlipTime;
        public static ConfigEntry<float> DodgeHop;
        public static ConfigEntry<bool> DodgeInvulnerable;
        public static ConfigEntry<float> DodgeChakraCost;

        public static ConfigEntry<float> RasenganFollowGravity;
        public static ConfigEntry<float> RasenganFollowDrag;
        public static ConfigEntry<bool> RasenganLandingExplodes;
        // Air flip kick
        public static ConfigEntry<float> AirkickDamage;
        public static ConfigEntry<float> AirkickRadius;
        public static ConfigEntry<float> AirkickDuration;
        public static ConfigEntry<float> AirkickSlam;
        public static ConfigEntry<float> M1HitDamage;
        public static ConfigEntry<float> M1ChakraLeech;
        public static ConfigEntry<float> M1FinisherMult;

        public static ConfigEntry<float> ThrowCooldown;
        public static ConfigEntry<int> ThrowCharges;
        public static ConfigEntry<float> ThrowDamage;
        public static ConfigEntry<float> ThrowSpeed;

        // Six Paths Sage Mode flight
        public static ConfigEntry<bool> FlightEnabled;
        public static ConfigEntry<float> FlightSpeedMult;
        public static ConfigEntry<float> FlightSprintMult;
        public static ConfigEntry<float> FlightAcceleration;
        public static ConfigEntry<float> FlightDashDistance;
        public static ConfigEntry<float> FlightDashCatchRadius;
        public static ConfigEntry<float> FlightDoubleTapSeconds;

        // Charged jump tuning
        public static ConfigEntry<float> JumpLeapSpeedMin;
        public static ConfigEntry<float> JumpLeapSpeedMax;
        public static ConfigEntry<float> JumpLeapSpeedPerMastery;
        public static ConfigEntry<float> JumpLeapSpeedCap;
        public static ConfigEntry<float> JumpLeapSprintMult;
        public static ConfigEntry<float> JumpLeapMinPitch;
        public static ConfigEntry<float> JumpLeapGravity;
        public static ConfigEntry<float> JumpLeapDrag;
        public static ConfigEntry<float> JumpLeapAirControl;
        public static ConfigEntry<float> JumpLeapMaxTime;
        public static ConfigEntry<float> JumpChargeMoveMult;

        // Animation feel
        public static ConfigEntry<float> AnimWalkStartSmoothing;

        // Air flip kick turns toward a target near the aim; range in metres, 0 = off
        public static ConfigEntry<float> AirkickTrackRange;
        public static ConfigEntry<float> AirkickTrackAngle;

        public static ConfigEntry<float> AirkickTrackSpeed;
        public static ConfigEntry<float> AirkickTrackHeight;

        // Airborne primary: diving punch when near/above the target's height
        public static ConfigEntry<float> DivepunchDamage;
        public static ConfigEntry<float> DivepunchSpeed;
        public static ConfigEntry<float> DivepunchReach;
        public static ConfigEntry<float> DivepunchRangePerSpeed;
        public static ConfigEntry<float> DivepunchAngle;
        public static ConfigEntry<float> DivepunchHeightTolerance;
        public static ConfigEntry<float> DivepunchRadius;

        // The 6-hit (and the 3-hit) combo
        public static ConfigEntry<float> M1MoveSpeedMult;
        public static ConfigEntry<float> M1StepInScale;
        public static ConfigEntry<float> M1DurationScale;
        public static ConfigEntry<float> M1AirTravel;
        public static ConfigEntry<float> M1AirFallSpeed;

        // Sprint attack
        public static ConfigEntry<float> SprintkickDamage;
        public static ConfigEntry<float> SprintkickDashDistance;
        public static ConfigEntry<float> SprintkickDuration;

        // --- Form techniques ---
        public static ConfigEntry<KeyboardShortcut> InputFormAbility;

        public static ConfigEntry<float> NtRasenganCost;
        public static ConfigEntry<float> NtRasenganCooldown;
        public static ConfigEntry<float> NtRasenganFormTime;
        public static ConfigEntry<float> NtRasenganChargeSeconds;
        public static ConfigEntry<float> FormTechChakraPerSecond;
        public static ConfigEntry<float> NtRasenganSize;
        public static ConfigEntry<float> NtRasenganDamageMult;
        public static ConfigEntry<float> SageRasenganCost;
        public static ConfigEntry<float> SageRasenganCooldown;
        public static ConfigEntry<float> SageRasenganChargeSeconds;
        public static ConfigEntry<float> SageRasenganStartSize;
        public static ConfigEntry<float> SageRasenganSizeMult;
        public static ConfigEntry<float> SageRasenganDamageMult;

        public static ConfigEntry<float> TbbRasenganCost;
        public static ConfigEntry<float> TbbRasenganCooldown;
        public static ConfigEntry<float> TbbRasenganChargeSeconds;
        public static ConfigEntry<float> TbbRasenganSize;
        public static ConfigEntry<float> TbbRasenganDamageMult;
        public static ConfigEntry<float> TbbRasenganRadius;
        public static ConfigEntry<float> TbbRasenganRadiusMax;

        public static ConfigEntry<float> TbbCost;
        public static ConfigEntry<float> TbbCooldown;
        public static ConfigEntry<float> TbbChargeSeconds;
        public static ConfigEntry<float> TbbDamageMult;
        public static ConfigEntry<float> TbbRadius;
        public static ConfigEntry<float> TbbRadiusMax;
        public static ConfigEntry<float> TbbSpeed;
        public static ConfigEntry<float> TbbDiameter;

        public static ConfigEntry<float> SpBarrageCost;
        public static ConfigEntry<float> SpBarrageCooldown;
        public static ConfigEntry<int> SpBarrageClones;
        public static ConfigEntry<float> SpBarrageChargeSeconds;
        public static ConfigEntry<float> SpBarrageDamageMult;

        // --- Flash and Six Paths look ---
        public static ConfigEntry<float> TbbRasenganFlashRange;
        public static ConfigEntry<int> DodgeFlashForm;
        public static ConfigEntry<float> SixPathsCloakLinger;

        // Every Rasengan (and the form versions) detonates when the ball runs into
        // the ground or a wall.
        public static ConfigEntry<bool> RasenganTerrainExplodes;

        public static ConfigEntry<float> DodgeFlashSpeedMult;
        public static ConfigEntry<float> DodgeFlashCarry;
        public static ConfigEntry<float> TbbRasenganFlashSpeed;

        // Guided Rasenshuriken: while flying, it steers toward the crosshair
        public static ConfigEntry<bool> RasenshurikenGuided;
        public static ConfigEntry<float> RasenshurikenGuideTurnRate;

        // --- Forms ---
        public static readonly FormInfo[] Forms =
        {
            new FormInfo { id = "nineTails", order = 1, unlockMastery = 14, baseDrain = 4f, damage = 0.15f,
                           speed = 0.10f, attackSpeed = 0f, armor = 15f, regen = 2f, sensing = false },
            new FormInfo { id = "sage", order = 2, unlockMastery = 6, baseDrain = 6f, damage = 0.25f,
                           speed = 0f, attackSpeed = 0.15f, armor = 35f, regen = 1f, sensing = true },
            new FormInfo { id = "kyuubi", order = 3, unlockMastery = 14, baseDrain = 8f, damage = 0.40f,
                           speed = 0.20f, attackSpeed = 0.20f, armor = 45f, regen = 3f, sensing = false },
            new FormInfo { id = "kyuubi2", order = 4, unlockMastery = 24, baseDrain = 10f, damage = 0.60f,
                           speed = 0.30f, attackSpeed = 0.30f, armor = 60f, regen = 5f, sensing = false },
            new FormInfo { id = "sixPaths", order = 5, unlockMastery = 36, baseDrain = 14f, damage = 0.90f,
                           speed = 0f, attackSpeed = 0.25f, armor = 80f, regen = 8f, sensing = true },
        };

        public struct FormInfo
        {
            public string id;
            public int order;
            public int unlockMastery;
            public float baseDrain;
            public float damage;
            public float speed;
            public float attackSpeed;
            public float armor;
            public float regen;
            public bool sensing;
        }
    }
}
