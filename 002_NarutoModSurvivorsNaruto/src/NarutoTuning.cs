/*
 * Holds the character's gameplay settings as static BepInEx ConfigEntry fields. Each field is null
 * until Init binds it through Config.BindAndOptions; after that, other code reads the live Value
 * of whichever entry it needs. Init binds the debug-mode flag first and passes its current value
 * to nearly every numeric entry. It then attaches one handler per entry that raises the
 * parameterless Changed event, so a listener learns that something moved but not what, and must
 * reread the values it cares about. Init therefore has to run once before any field is read or
 * Changed is subscribed to. The FormInfo table at the end is fixed data and is not bound to any
 * config entry.
 */
using BepInEx.Configuration;
using NarutoMod.Modules;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto
{
    // Naruto's tunable numbers. Every setting change raises Changed.
    public static class NarutoTuning
    {
        // Debug mode shows every tuning setting in the options menu; with it off only the
        // settings players actually need are visible (the rest keep their own values)
        public static ConfigEntry<bool> DebugMode;

        // Body
        public static ConfigEntry<float> BodyHp;
        /// <summary>
        /// The per-level entries for HP, damage and regen each pair with a base entry above them.
        /// Init gives every per-level entry a lower bound of 0. The base entries start at 1, except
        /// regen and armor, which also allow 0.
        /// </summary>
        public static ConfigEntry<float> BodyHpPerLevel;
        public static ConfigEntry<float> BodyDamage;
        public static ConfigEntry<float> BodyDamagePerLevel;
        public static ConfigEntry<float> BodyRegen;
        public static ConfigEntry<float> BodyRegenPerLevel;
        public static ConfigEntry<float> BodySpeed;
        public static ConfigEntry<float> BodyArmor;
        /// <summary>
        /// The only int in the Body group, so Init binds it with whole-number bounds, 1 to 5,
        /// rather than float ones.
        /// </summary>
        public static ConfigEntry<int> BodyJumps;
        public static ConfigEntry<bool> BodyNoFallDamage;

        // Chakra
        public static ConfigEntry<float> ChakraPoolBase;
        /// <summary>
        /// Pool and regen each come as a value at total mastery 1 plus a per-mastery step, so both
        /// grow in a straight line with total mastery; the worked numbers sit where Init binds
        /// them.
        /// </summary>
        public static ConfigEntry<float> ChakraPoolPerMastery;
        public static ConfigEntry<float> ChakraRegenBase;
        public static ConfigEntry<float> ChakraRegenPerMastery;
        /// <summary>
        /// This ties the chakra pool to the living clone count. The two charge-rate entries below
        /// split chakra charging into the player's own rate plus an amount added per charging
        /// clone.
        /// </summary>
        public static ConfigEntry<float> ChakraCloneReserve;
        public static ConfigEntry<float> ChakraChargeBaseRate;
        public static ConfigEntry<float> ChakraChargeCloneRate;
        public static ConfigEntry<float> ChakraChargeMoveSpeedMult;

        // Mastery
        public static ConfigEntry<int> MasteryStartLevel;
        /// <summary>
        /// Int-typed like MasteryStartLevel, and Init lets it take only 0 or 1.
        /// </summary>
        public static ConfigEntry<int> MasteryNewFormStartLevel;
        public static ConfigEntry<float> MasteryXpBase;
        public static ConfigEntry<float> MasteryXpGrowth;
        public static ConfigEntry<float> MasteryXpPerSecond;
        public static ConfigEntry<float> MasteryXpPerKill;
        public static ConfigEntry<float> MasteryEliteKillMult;
        public static ConfigEntry<float> MasteryBossKillMult;
        /// <summary>
        /// A float although it names a level, so a fractional value such as 15.5 can be stored;
        /// Init bounds it to 2..100.
        /// </summary>
        public static ConfigEntry<float> MasteryDrainZeroAtLevel;

        // Clones
        public static ConfigEntry<float> CloneMaxSizeFraction;
        /// <summary>
        /// With CloneCapPerMastery, CloneHardCap and CloneGlobalCap this forms a chain of limits: a
        /// per-player cap that grows with total mastery, a fixed per-player ceiling, and a ceiling
        /// across the whole lobby.
        /// </summary>
        public static ConfigEntry<int> CloneBaseCap;
        public static ConfigEntry<int> CloneCapPerMastery;
        public static ConfigEntry<int> CloneHardCap;
        public static ConfigEntry<int> CloneGlobalCap;
        public static ConfigEntry<float> CloneDamageFraction;
        public static ConfigEntry<float> CloneHpBase;
        public static ConfigEntry<float> CloneHpPerLevel;
        public static ConfigEntry<bool> CloneInheritItems;
        public static ConfigEntry<float> CloneAiTickSeconds;
        /// <summary>
        /// The cost and timing entries here price clones in chakra. Summoning costs chakra per
        /// clone and takes time per extra clone, while mimicking clones add a percentage to the
        /// owner's own costs.
        /// </summary>
        public static ConfigEntry<float> CloneMimicCostPerClone;
        public static ConfigEntry<float> CloneSummonCostPerClone;
        public static ConfigEntry<float> CloneSummonSecondsPerClone;
        public static ConfigEntry<bool> CloneSimplifiedEffects;
        public static ConfigEntry<float> CloneFollowDistance;
        /// <summary>
        /// The distance entries from CloneFollowDistance through CloneTeleportDistance, together
        /// with CloneEngageRange, describe following. Their defaults rise in the order follow,
        /// engage, leash, teleport.
        /// </summary>
        public static ConfigEntry<float> CloneLeashDistance;
        public static ConfigEntry<float> CloneTeleportDistance;
        public static ConfigEntry<float> CloneStuckSeconds;
        public static ConfigEntry<float> CloneEngageRange;
        public static ConfigEntry<float> CloneStrikeRange;
        public static ConfigEntry<float> CloneStayRadius;
        /// <summary>
        /// The stay entries govern clones left at a post: a melee radius around the post, and a
        /// longer kunai range measured from the same point.
        /// </summary>
        public static ConfigEntry<float> CloneStayKunaiRange;
        public static ConfigEntry<float> CloneStayKunaiInterval;
        public static ConfigEntry<float> CloneMimicSpacing;
        public static ConfigEntry<float> CloneMimicRasenganSpread;
        public static ConfigEntry<float> CloneCoordinateRange;
        public static ConfigEntry<float> CloneHuntRange;
        public static ConfigEntry<float> CloneLeapCooldown;
        public static ConfigEntry<float> CloneRasenganIntervalMin;
        /// <summary>
        /// Paired with CloneRasenganIntervalMin to bracket how long an attacking clone waits before
        /// another Rasengan; the defaults give a window of 9 to 16 seconds.
        /// </summary>
        public static ConfigEntry<float> CloneRasenganIntervalMax;
        public static ConfigEntry<float> CloneWheelHoldSeconds;
        public static ConfigEntry<bool> CloneDodgeEnabled;
        public static ConfigEntry<float> CloneDodgeCooldown;
        public static ConfigEntry<float> CloneDodgeReactMin;
        /// <summary>
        /// React min and max bracket how long a clone waits before dodging, 0.02 to 0.2 seconds by
        /// default, while CloneDodgeCooldown spaces one dodge from the next.
        /// </summary>
        public static ConfigEntry<float> CloneDodgeReactMax;

        // Primary
        public static ConfigEntry<float> M1SixHitDamage;
        public static ConfigEntry<float> M1ThreeHitDamage;
        /// <summary>
        /// A fraction from 0 to 1, unlike the two combo entries above it, which are damage
        /// coefficients.
        /// </summary>
        public static ConfigEntry<float> M1AssistDamage;

        // Rasengan
        public static ConfigEntry<float> RasenganCost;
        public static ConfigEntry<float> RasenganChakraPerSecond;
        public static ConfigEntry<float> RasenganChargeRate;
        /// <summary>
        /// ChargeRate and ChargeGrowth set how fast charge seconds build up. Damage, dash range and
        /// size below are all stated per charge second, so changing this pair shifts all of them.
        /// </summary>
        public static ConfigEntry<float> RasenganChargeGrowth;
        public static ConfigEntry<float> RasenganDamage;
        public static ConfigEntry<float> RasenganDamagePerChargeSecond;
        /// <summary>
        /// Size growth, the Big Ball and Massive thresholds, and the mastery-based maximum all
        /// share one unit: multiples of a tapped Rasengan.
        /// </summary>
        public static ConfigEntry<float> RasenganSizeGrowthRate;
        public static ConfigEntry<float> RasenganBigBallSize;
        public static ConfigEntry<float> RasenganMassiveSize;
        public static ConfigEntry<float> RasenganMaxSize;
        public static ConfigEntry<float> RasenganMaxSizeMult;
        /// <summary>
        /// An int because it names a total mastery level. With RasenganMaxSize and
        /// RasenganMaxSizeMult it fixes the line along which the largest ball grows.
        /// </summary>
        public static ConfigEntry<int> RasenganMaxSizeMastery;
        public static ConfigEntry<float> RasenganDashRange;
        public static ConfigEntry<float> RasenganDashRangePerChargeSecond;
        public static ConfigEntry<float> RasenganDashSpeed;
        public static ConfigEntry<bool> RasenganLockOn;
        public static ConfigEntry<float> RasenganLockCone;
        /// <summary>
        /// A minimum wait before launch, separate from RasenganCooldown, which runs only after a
        /// Rasengan ends.
        /// </summary>
        public static ConfigEntry<float> RasenganChargeUp;
        public static ConfigEntry<float> RasenganCooldown;
        public static ConfigEntry<int> RasenganGrindHits;
        public static ConfigEntry<float> RasenganGrindInterval;
        /// <summary>
        /// The grind entries split one Rasengan's total damage between a run of spinning hits and a
        /// final explosion.
        /// </summary>
        public static ConfigEntry<float> RasenganGrindFraction;

        // Rasenshuriken
        public static ConfigEntry<float> RasenshurikenCost;
        public static ConfigEntry<float> RasenshurikenCooldown;
        public static ConfigEntry<float> RasenshurikenFormTime;
        /// <summary>
        /// Form time and max charge seconds run one after the other, forming first and then
        /// growing, so full size arrives their sum after the press: 0.6 + 2 = 2.6 seconds at
        /// defaults.
        /// </summary>
        public static ConfigEntry<float> RasenshurikenMaxChargeSeconds;
        public static ConfigEntry<float> RasenshurikenChakraPerSecond;
        public static ConfigEntry<float> RasenshurikenTickDamageMin;
        public static ConfigEntry<float> RasenshurikenTickDamageMax;
        /// <summary>
        /// A float even though it counts hits; Init binds it from 1 to 40.
        /// </summary>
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

        // Explosive kunai
        public static ConfigEntry<float> KunaiCooldown;
        public static ConfigEntry<float> KunaiDamage;
        public static ConfigEntry<float> KunaiRadius;
        /// <summary>
        /// The explosive kunai entries are bound under the "Explosive Kunai" section. The Throw
        /// entries further down sit apart from them, under the "Kunai" section.
        /// </summary>
        public static ConfigEntry<float> KunaiSpeed;

        // Primary lunge (at enemies out of reach)
        public static ConfigEntry<float> M1LungeRange;
        /// <summary>
        /// Declared here, but bound under the "Primary" section together with the M1 combo entries.
        /// </summary>
        public static ConfigEntry<float> M1LungeSpeed;

        // Body substitution
        public static ConfigEntry<float> SubCooldown;
        public static ConfigEntry<float> SubHandSignSeconds;
        public static ConfigEntry<float> SubTeleportMinDist;
        public static ConfigEntry<float> SubTeleportMaxDist;
        public static ConfigEntry<float> SubInvulnSeconds;
        /// <summary>
        /// The substitution cooldown starts at the swap, so the SubHandSignSeconds spent arming in
        /// advance do not count against it.
        /// </summary>
        public static ConfigEntry<bool> SubNegateDamageOverTime;

        // Charged jump
        public static ConfigEntry<float> JumpChargedMaxSeconds;
        public static ConfigEntry<float> JumpTapThresholdSeconds;

        // Wall-walk / water-walk
        public static ConfigEntry<bool> WallEnabled;
        public static ConfigEntry<float> WallRunSpeedMult;
        public static ConfigEntry<float> WallClimbBoostMult;
        public static ConfigEntry<float> WallMaxSlideSeconds;
        /// <summary>
        /// Declared with the wall entries but bound under its own "Water" section.
        /// </summary>
        public static ConfigEntry<bool> WaterEnabled;

        // Nine-Tails revive
        public static ConfigEntry<bool> ReviveEnabled;
        public static ConfigEntry<float> ReviveInvulnSeconds;
        /// <summary>
        /// A value of 1 restores full HP; Init keeps it between 0.1 and 1.
        /// </summary>
        public static ConfigEntry<float> ReviveHealFraction;

        // Disguise
        public static ConfigEntry<float> DisguiseCost;
        public static ConfigEntry<float> DisguiseTargetRange;
        public static ConfigEntry<float> DisguiseAmbushBonus;
        public static ConfigEntry<float> DisguiseAmbushWindow;
        /// <summary>
        /// Measured in metres, unlike the chakra and time entries around it.
        /// </summary>
        public static ConfigEntry<float> DisguiseItemSize;

        // Sage sensing
        public static ConfigEntry<float> SenseRange;
        public static ConfigEntry<float> SenseTickSeconds;
        /// <summary>
        /// The only int among the sensing entries.
        /// </summary>
        public static ConfigEntry<int> SenseMaxOutlines;

        // Forms (global behaviour)
        public static ConfigEntry<bool> FormChakraRegenInForms;
        public static ConfigEntry<float> FormWheelHoldSeconds;
        /// <summary>
        /// The one bool toggle in Init that passes debugMode; every other on/off entry is bound
        /// without it.
        /// </summary>
        public static ConfigEntry<bool> FormUnlockAllForTesting;

        /// <summary>
        /// Declared apart from the other revive fields, but bound under the same "Nine-Tails
        /// Revive" section.
        /// </summary>
        public static ConfigEntry<float> ReviveDelaySeconds;

        /// <summary>
        /// The key entries hold BepInEx KeyboardShortcut values. Init binds them with a default key
        /// and a description only, with no bounds.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> InputChakraCharge;
        public static ConfigEntry<KeyboardShortcut> InputFormWheel;
        public static ConfigEntry<KeyboardShortcut> InputCloneSummon;
        public static ConfigEntry<KeyboardShortcut> InputCloneWheel;
        public static ConfigEntry<KeyboardShortcut> InputDisguise;

        /// <summary>
        /// From here on, declarations are not grouped by section. The section each entry lands in
        /// comes from the first argument of its BindAndOptions call.
        /// </summary>
        public static ConfigEntry<float> RasenganFollowSpeed;
        public static ConfigEntry<float> RasenganFollowMaxTime;
        public static ConfigEntry<bool> RasenganCancelExplodes;
        /// <summary>
        /// The Dodge entries share the "Dodge Flip" section with DodgeFlashForm,
        /// DodgeFlashSpeedMult and DodgeFlashCarry, which are declared further down.
        /// </summary>
        public static ConfigEntry<float> DodgeRecharge;
        public static ConfigEntry<float> DodgeTravelSpeed;
        public static ConfigEntry<float> DodgeFlipTime;
        public static ConfigEntry<float> DodgeHop;
        public static ConfigEntry<bool> DodgeInvulnerable;
        public static ConfigEntry<float> DodgeChakraCost;
        public static ConfigEntry<float> RasenganFollowGravity;
        public static ConfigEntry<float> RasenganFollowDrag;
        public static ConfigEntry<bool> RasenganLandingExplodes;
        /// <summary>
        /// These entries, with the four AirkickTrack ones further down, make up the "Air Flip Kick"
        /// section.
        /// </summary>
        public static ConfigEntry<float> AirkickDamage;
        public static ConfigEntry<float> AirkickRadius;
        public static ConfigEntry<float> AirkickDuration;
        public static ConfigEntry<float> AirkickSlam;
        /// <summary>
        /// Bound under "Primary" with a 0.1..20 range. M1FinisherMult scales this value for the
        /// backflip finisher.
        /// </summary>
        public static ConfigEntry<float> M1HitDamage;
        public static ConfigEntry<float> M1ChakraLeech;
        public static ConfigEntry<float> M1FinisherMult;
        /// <summary>
        /// The Throw entries form the "Kunai" section, separate from the explosive group bound
        /// under "Explosive Kunai".
        /// </summary>
        public static ConfigEntry<float> ThrowCooldown;
        public static ConfigEntry<int> ThrowCharges;
        public static ConfigEntry<float> ThrowDamage;
        public static ConfigEntry<float> ThrowSpeed;
        /// <summary>
        /// The Flight entries form the "Six Paths Flight" section. FlightEnabled is its only bool,
        /// and the only one bound without debugMode.
        /// </summary>
        public static ConfigEntry<bool> FlightEnabled;
        public static ConfigEntry<float> FlightSpeedMult;
        public static ConfigEntry<float> FlightSprintMult;
        public static ConfigEntry<float> FlightAcceleration;
        public static ConfigEntry<float> FlightDashDistance;
        public static ConfigEntry<float> FlightDashCatchRadius;
        public static ConfigEntry<float> FlightDoubleTapSeconds;
        /// <summary>
        /// The JumpLeap entries extend the "Charged Jump" section begun by JumpChargedMaxSeconds
        /// and JumpTapThresholdSeconds.
        /// </summary>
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
        public static ConfigEntry<float> AnimWalkStartSmoothing;
        public static ConfigEntry<float> AirkickTrackRange;
        public static ConfigEntry<float> AirkickTrackAngle;
        public static ConfigEntry<float> AirkickTrackSpeed;
        public static ConfigEntry<float> AirkickTrackHeight;
        /// <summary>
        /// The Divepunch entries form the "Diving Punch" section. DivepunchHeightTolerance decides,
        /// by height, between this attack and the air flip kick.
        /// </summary>
        public static ConfigEntry<float> DivepunchDamage;
        public static ConfigEntry<float> DivepunchSpeed;
        public static ConfigEntry<float> DivepunchReach;
        public static ConfigEntry<float> DivepunchRangePerSpeed;
        public static ConfigEntry<float> DivepunchAngle;
        public static ConfigEntry<float> DivepunchHeightTolerance;
        public static ConfigEntry<float> DivepunchRadius;
        /// <summary>
        /// These five tune the movement and pacing of the ground and air combo under "Primary".
        /// </summary>
        public static ConfigEntry<float> M1MoveSpeedMult;
        public static ConfigEntry<float> M1StepInScale;
        public static ConfigEntry<float> M1DurationScale;
        public static ConfigEntry<float> M1AirTravel;
        public static ConfigEntry<float> M1AirFallSpeed;
        public static ConfigEntry<float> SprintkickDamage;
        public static ConfigEntry<float> SprintkickDashDistance;
        public static ConfigEntry<float> SprintkickDuration;
        /// <summary>
        /// A sixth key entry, bound after the first five, with V as its default key.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> InputFormAbility;
        /// <summary>
        /// The Nt, Sage, TbbRasengan, Tbb and SpBarrage groups each give one form technique a cost,
        /// cooldown, charge time and damage multiple. FormTechChakraPerSecond is one drain rate
        /// applied while any of them charges, per its description.
        /// </summary>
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
        public static ConfigEntry<float> TbbHeadSize;
        public static ConfigEntry<float> TbbHeadTilt;
        public static ConfigEntry<float> SpBarrageCost;
        public static ConfigEntry<float> SpBarrageCooldown;
        public static ConfigEntry<int> SpBarrageClones;
        public static ConfigEntry<float> SpBarrageChargeSeconds;
        public static ConfigEntry<float> SpBarrageDamageMult;
        public static ConfigEntry<float> TbbRasenganFlashRange;
        /// <summary>
        /// An int whose description maps the values 3 to 5 onto forms and uses 6 for never. Those
        /// numbers match the order fields of the kyuubi, kyuubi2 and sixPaths entries in Forms.
        /// </summary>
        public static ConfigEntry<int> DodgeFlashForm;
        public static ConfigEntry<float> SixPathsCloakLinger;
        public static ConfigEntry<bool> RasenganTerrainExplodes;
        public static ConfigEntry<float> DodgeFlashSpeedMult;
        public static ConfigEntry<float> DodgeFlashCarry;
        public static ConfigEntry<float> TbbRasenganFlashSpeed;
        /// <summary>
        /// The guided pair steers toward the player's aim point. It is distinct from the
        /// enemy-homing entries, whose range defaults to 0.
        /// </summary>
        public static ConfigEntry<bool> RasenshurikenGuided;
        public static ConfigEntry<float> RasenshurikenGuideTurnRate;
        /// <summary>
        /// A seventh key entry, with G as its default key.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> InputAvatar;
        /// <summary>
        /// Many Avatar entries are fractions of AvatarHeight, or multiples of Naruto's own values,
        /// rather than absolute units; each Init call below shows which.
        /// </summary>
        public static ConfigEntry<float> AvatarHeight;
        public static ConfigEntry<float> AvatarRadius;
        public static ConfigEntry<float> AvatarCost;
        public static ConfigEntry<float> AvatarUpkeep;
        public static ConfigEntry<float> AvatarChargeTime;
        public static ConfigEntry<float> AvatarDamage;
        public static ConfigEntry<float> AvatarSpeed;
        public static ConfigEntry<float> AvatarArmor;
        public static ConfigEntry<float> AvatarCamera;
        public static ConfigEntry<float> AvatarCameraMax;
        public static ConfigEntry<float> AvatarStrideSpeed;
        public static ConfigEntry<float> AvatarTailDamping;
        public static ConfigEntry<float> AvatarTailElasticity;
        public static ConfigEntry<float> AvatarTailStiffness;
        /// <summary>
        /// The five tail physics entries are all bound between 0 and 1, except AvatarTailGravity,
        /// which allows up to 2.
        /// </summary>
        public static ConfigEntry<float> AvatarTailInert;
        public static ConfigEntry<float> AvatarTailGravity;
        public static ConfigEntry<float> AvatarSizeSpeed;
        public static ConfigEntry<float> AvatarMinDrainFraction;
        public static ConfigEntry<float> AvatarClawDamage;
        public static ConfigEntry<float> AvatarDashDamage;
        public static ConfigEntry<float> AvatarDashCooldown;
        public static ConfigEntry<float> AvatarDashSpeed;
        public static ConfigEntry<float> AvatarRsScale;
        public static ConfigEntry<float> AvatarRsDamageMult;
        public static ConfigEntry<float> AvatarYinYangDamageMult;
        public static ConfigEntry<float> AvatarYinYangCost;
        public static ConfigEntry<float> AvatarYinYangCooldown;
        public static ConfigEntry<float> AvatarJumpHeight;
        public static ConfigEntry<float> AvatarJumpAirTime;
        public static ConfigEntry<float> AvatarClawSpeed;
        public static ConfigEntry<float> AvatarRoarDamage;
        public static ConfigEntry<float> AvatarRoarRadius;
        public static ConfigEntry<float> AvatarRoarCooldown;
        public static ConfigEntry<float> AvatarBombScale;
        public static ConfigEntry<float> AvatarBombDamageMult;
        public static ConfigEntry<float> AvatarBombCooldown;
        public static ConfigEntry<float> AvatarBarrageCost;
        public static ConfigEntry<float> AvatarBarrageCooldown;
        public static ConfigEntry<float> AvatarBarrageInterval;
        public static ConfigEntry<float> AvatarBarrageDamageMult;
        /// <summary>
        /// The five claw box entries place and size one hitbox, all as fractions of AvatarHeight.
        /// </summary>
        public static ConfigEntry<float> AvatarClawFront;
        public static ConfigEntry<float> AvatarClawHeight2;
        public static ConfigEntry<float> AvatarClawWidth;
        public static ConfigEntry<float> AvatarClawTall;
        public static ConfigEntry<float> AvatarClawDepth;
        public static ConfigEntry<float> AvatarLeapMult;
        public static ConfigEntry<float> AvatarClawMoveMult;
        public static ConfigEntry<float> AvatarClawGap;
        public static ConfigEntry<float> AvatarClawAirFall;
        /// <summary>
        /// A plain Action with no arguments, so subscribers cannot tell which entry changed and
        /// must reread what they use. Because the event is static, every subscriber stays
        /// referenced until it removes itself. A handler that throws keeps the handlers after it
        /// from running for that change.
        /// </summary>
        public static event System.Action Changed;

        /// <summary>
        /// Binds every field in sequence, then subscribes to each entry's SettingChanged. All
        /// fields stay null until this runs, so it has to come before any read of a field or any
        /// subscription to Changed. The debugMode argument most calls pass is the bool
        /// DebugMode.Value at this moment, not the entry itself. Toggling debug mode later
        /// therefore leaves the bound entries as they were set up, which is why that entry is bound
        /// with restartRequired.
        /// </summary>
        public static void Init()
        {
            // Debug mode first: the rest are bound relative to it (visible only in debug mode)
            DebugMode = Config.BindAndOptions(
                "Debug", "Mode", false,
                "Debug mode: show every tuning setting (damage, cooldowns, chakra, clone and form numbers) in this menu. Takes effect after restarting the game. Hidden settings keep whatever value they have",
                restartRequired: true);

            // In every numeric call the two numbers after the default bracket it from below and
            // above, here 1 and 1000 around a default of 100; debugMode comes last.
            BodyHp = Config.BindAndOptions("Body", "Hp", 100f, 1f, 1000f, "Base HP [host]", debugMode: DebugMode.Value);
            BodyHpPerLevel = Config.BindAndOptions("Body", "Hp Per Level", 30f, 0f, 300f, "HP per level [host]", debugMode: DebugMode.Value);
            BodyDamage = Config.BindAndOptions("Body", "Damage", 12f, 1f, 100f, "Base damage [host]", debugMode: DebugMode.Value);
            BodyDamagePerLevel = Config.BindAndOptions("Body", "Damage Per Level", 2.4f, 0f, 20f, "Damage per level [host]", debugMode: DebugMode.Value);
            BodyRegen = Config.BindAndOptions("Body", "Regen", 1f, 0f, 20f, "Base health regen per second [host]", debugMode: DebugMode.Value);
            BodyRegenPerLevel = Config.BindAndOptions("Body", "Regen Per Level", 0.2f, 0f, 5f, "Regen per level [host]", debugMode: DebugMode.Value);
            BodySpeed = Config.BindAndOptions("Body", "Speed", 7f, 1f, 20f, "Base move speed m/s [host]", debugMode: DebugMode.Value);
            BodyArmor = Config.BindAndOptions("Body", "Armor", 0f, 0f, 200f, "Base armor [host]", debugMode: DebugMode.Value);
            // The int overload takes int bounds: a default of 2 jumps, with 1 to 5 allowed.
            BodyJumps = Config.BindAndOptions("Body", "Jumps", 2, 1, 5, "Jump count (second jump is a front flip) [host]", debugMode: DebugMode.Value);
            // Bool entries pass no bounds. This one also passes no debugMode argument, the pattern
            // every on/off toggle in Init follows except FormUnlockAllForTesting.
            BodyNoFallDamage = Config.BindAndOptions(
                "Body", "No Fall Damage", true,
                "Ninjas take no fall damage [host]");

            // Per this pair's descriptions, max chakra is Pool Base plus Pool Per Mastery for each
            // total mastery level above 1. At total mastery 5 the defaults give 100 + 15 × 4 =
            // 160.
            ChakraPoolBase = Config.BindAndOptions("Chakra", "Pool Base", 100f, 10f, 1000f, "Max chakra at total mastery 1 [host]", debugMode: DebugMode.Value);
            ChakraPoolPerMastery = Config.BindAndOptions("Chakra", "Pool Per Mastery", 15f, 0f, 100f, "Max chakra per total mastery level above 1 [host]", debugMode: DebugMode.Value);
            // Regen follows the same shape, 3 + 0.5 × (mastery − 1). Total mastery 5 therefore
            // regenerates 5 chakra per second and refills an empty 160 pool in 32 seconds.
            ChakraRegenBase = Config.BindAndOptions("Chakra", "Regen Base", 3f, 0f, 50f, "Chakra regen per second at total mastery 1 [host]", debugMode: DebugMode.Value);
            ChakraRegenPerMastery = Config.BindAndOptions("Chakra", "Regen Per Mastery", 0.5f, 0f, 10f, "Regen per total mastery level above 1 [host]", debugMode: DebugMode.Value);
            // Reserved per living clone, so nine clones at the default of 5 hold back up to 45
            // chakra. Against the 100 pool at total mastery 1, that leaves 55 usable.
            ChakraCloneReserve = Config.BindAndOptions("Chakra", "Clone Reserve", 5f, 0f, 15f, "Max chakra reserved per living clone [host]", debugMode: DebugMode.Value);
            // While charging, the player's 20 per second adds to 1 per charging clone from the
            // next entry, so nine charging clones raise it to 29 per second.
            ChakraChargeBaseRate = Config.BindAndOptions("Chakra", "Charge base Rate", 20f, 0f, 200f, "Chakra per second while the player charges chakra [host]", debugMode: DebugMode.Value);
            ChakraChargeCloneRate = Config.BindAndOptions("Chakra", "Charge clone Rate", 1f, 0f, 10f, "Chakra per second added by each clone told to charge chakra [host]", debugMode: DebugMode.Value);
            // At the default 0.65, a 7 m/s base speed drops to about 4.55 m/s while charging.
            ChakraChargeMoveSpeedMult = Config.BindAndOptions("Chakra", "Charge move Speed Mult", 0.65f, 0.1f, 1f, "Move speed multiplier while charging chakra [host]", debugMode: DebugMode.Value);
            // Mastery levels are whole numbers, so these are bound as int
            MasteryStartLevel = Config.BindAndOptions("Mastery", "Start Level", 1, 1, 1, "Starting mastery level of the base form [host]", debugMode: DebugMode.Value);
            // Bound with a 0..1 range, so a newly unlocked form starts at level 0 or 1; its
            // description counts that level toward total mastery.
            MasteryNewFormStartLevel = Config.BindAndOptions("Mastery", "New Form Start Level", 1, 0, 1, "Level a newly unlocked form starts at; it counts toward total mastery [host]", debugMode: DebugMode.Value);
            MasteryXpBase = Config.BindAndOptions("Mastery", "Xp Base", 150f, 1f, 10000f, "XP needed for level 1 to 2 [host]", debugMode: DebugMode.Value);
            // Per these descriptions, level 1→2 costs Xp Base, and each later level costs Xp
            // Growth times the previous one: 150, then 195, then 253.5 for level 3→4.
            MasteryXpGrowth = Config.BindAndOptions("Mastery", "Xp Growth", 1.3f, 1f, 3f, "Each level needs this multiple of the previous level's XP [host]", debugMode: DebugMode.Value);
            // At 1 XP per second, the first 150-XP level takes two and a half minutes from time
            // alone.
            MasteryXpPerSecond = Config.BindAndOptions("Mastery", "Xp Per Second", 1f, 0f, 100f, "XP per second to the active form [host]", debugMode: DebugMode.Value);
            // A normal kill gives 4 XP; the elite and boss multipliers below turn that into 8 and
            // 40.
            MasteryXpPerKill = Config.BindAndOptions("Mastery", "Xp Per Kill", 4f, 0f, 1000f, "XP per kill to the active form [host]", debugMode: DebugMode.Value);
            MasteryEliteKillMult = Config.BindAndOptions("Mastery", "Elite Kill Mult", 2f, 1f, 100f, "Kill XP multiplier for elites [host]", debugMode: DebugMode.Value);
            MasteryBossKillMult = Config.BindAndOptions("Mastery", "Boss Kill Mult", 10f, 1f, 1000f, "Kill XP multiplier for bosses [host]", debugMode: DebugMode.Value);
            // Per the description, the level counted here is the form's own mastery level, not
            // total mastery; the drain starting from FormInfo.baseDrain is gone by this level.
            MasteryDrainZeroAtLevel = Config.BindAndOptions("Mastery", "Drain Zero At Level", 15f, 2f, 100f, "Form mastery level at which a form's chakra drain reaches zero (no floor) [host]", debugMode: DebugMode.Value);

            // At total mastery 1, where his largest Rasengan is 3.5 times a tap, a clone's ball
            // stops growing at 0.8 × 3.5 = 2.8.
            CloneMaxSizeFraction = Config.BindAndOptions("Clone", "Max Size Fraction", 0.8f, 0.1f, 1f, "Shadow clones' largest Rasengan / Rasenshuriken as a fraction of his (they grow at his rate until they hit it) [host]", debugMode: DebugMode.Value);
            // Per the cap descriptions, a player's clone cap is Base Cap plus Cap Per Mastery for
            // each total mastery level above 1, held under Hard Cap. Mastery 4 gives 3 + 3 = 6,
            // while mastery 10 would give 12 but stops at 9.
            CloneBaseCap = Config.BindAndOptions("Clone", "Base Cap", 3, 1, 100, "Clone cap at total mastery 1 [host]", debugMode: DebugMode.Value);
            CloneCapPerMastery = Config.BindAndOptions("Clone", "Cap Per Mastery", 1, 0, 10, "Extra clone cap per total mastery level above 1 [host]", debugMode: DebugMode.Value);
            CloneHardCap = Config.BindAndOptions("Clone", "Hard Cap", 9, 1, 100, "Absolute clone cap per player (raise for bigger armies) [host]", debugMode: DebugMode.Value);
            // A limit across the whole lobby: thirteen players each at the hard cap of 9 make 117
            // clones, just under the default of 120.
            CloneGlobalCap = Config.BindAndOptions("Clone", "Global Cap", 120, 1, 500, "Clone cap across all players in the lobby (performance guard) [host]", debugMode: DebugMode.Value);
            // A fraction of the owner's final damage for each clone, adding linearly, so nine
            // clones at 0.1 together hit for 0.9 times the owner's damage.
            CloneDamageFraction = Config.BindAndOptions("Clone", "Damage Fraction", 0.1f, 0f, 1f, "Each clone's damage as a fraction of the owner's final damage; total adds linearly [host]", debugMode: DebugMode.Value);
            // Per these two descriptions, clone HP is Hp Base plus Hp Per Level tied to the
            // owner's level, 20 and 6 by default.
            CloneHpBase = Config.BindAndOptions("Clone", "Hp Base", 20f, 1f, 1000f, "Clone base HP [host]", debugMode: DebugMode.Value);
            CloneHpPerLevel = Config.BindAndOptions("Clone", "Hp Per Level", 6f, 0f, 100f, "Clone HP per owner level [host]", debugMode: DebugMode.Value);
            // A bool toggle, off by default and bound without debugMode.
            CloneInheritItems = Config.BindAndOptions(
                "Clone", "Inherit Items", false,
                "Clones inherit the owner's items. Off avoids proc spam and lag; clones still copy final damage and crit [host]");
            // At 0.2 seconds each clone updates five times a second, so a full lobby of 120 clones
            // runs about 600 updates a second. A larger interval means fewer updates and slower
            // reactions.
            CloneAiTickSeconds = Config.BindAndOptions("Clone", "Ai Tick Seconds", 0.2f, 0.05f, 2f, "Clone AI update interval (performance) [host]", debugMode: DebugMode.Value);
            // Nine mimicking clones at 2% each add 18%, so a 20-chakra Rasengan would cost 23.6.
            CloneMimicCostPerClone = Config.BindAndOptions("Clone", "Mimic Cost Per Clone", 0.02f, 0f, 0.1f, "Extra chakra cost fraction per mimicking clone (2% each, so 30 clones = +60%) [host]", debugMode: DebugMode.Value);
            // Summoning six clones at defaults spends 6 × 10 = 60 chakra, and the five after the
            // first add 5 × 0.15 = 0.75 seconds of charge.
            CloneSummonCostPerClone = Config.BindAndOptions("Clone", "Summon Cost Per Clone", 10f, 0f, 50f, "Chakra spent per clone summoned [host]", debugMode: DebugMode.Value);
            CloneSummonSecondsPerClone = Config.BindAndOptions("Clone", "Summon Seconds Per Clone", 0.15f, 0.02f, 3f, "Charge time per additional clone [host]", debugMode: DebugMode.Value);
            CloneSimplifiedEffects = Config.BindAndOptions(
                "Clone", "Simplified Effects", true,
                "Clones use cheaper visual effects");
            // The follow defaults are 3 m idle, 13 m engage, 17 m leash and 24 m teleport, each
            // larger than the last; the engage description asks that it stay below the leash.
            CloneFollowDistance = Config.BindAndOptions("Clone", "Follow Distance", 3f, 1f, 30f, "Following clones stop and idle once they're this close to you (m) [host]", debugMode: DebugMode.Value);
            CloneLeashDistance = Config.BindAndOptions("Clone", "Leash Distance", 17f, 8f, 200f, "Following clones break off a fight when they get this far from you (m) [host]", debugMode: DebugMode.Value);
            // Per this entry's and the next one's descriptions, two triggers bring a following
            // clone back. One is crossing this distance; the other is making no progress for
            // CloneStuckSeconds while far behind.
            CloneTeleportDistance = Config.BindAndOptions("Clone", "Teleport Distance", 24f, 15f, 200f, "Following clones further than this from you (or stuck behind something for clone.stuckSeconds) vanish in smoke and reappear behind you (m) [host]", debugMode: DebugMode.Value);
            CloneStuckSeconds = Config.BindAndOptions("Clone", "Stuck Seconds", 3.5f, 1f, 20f, "A following clone that hasn't got any closer to you for this long while far behind pops back to you (s) [host]", debugMode: DebugMode.Value);
            // Measured from the player, not from the clone, per its description, so an enemy 12 m
            // from the player is engaged even when the clone stands farther from it.
            CloneEngageRange = Config.BindAndOptions("Clone", "Engage Range", 13f, 4f, 200f, "Following clones fight the enemy nearest to you within this range of you (m); keep it below the leash [host]", debugMode: DebugMode.Value);
            // At 4 m a clone starts its 3-hit combo, well inside the 13 m engage range, so clones
            // close the gap before striking.
            CloneStrikeRange = Config.BindAndOptions("Clone", "Strike Range", 4f, 1f, 15f, "Clones start the 3-hit combo inside this range (m) [host]", debugMode: DebugMode.Value);
            // Measured from the post, not from the player. At defaults a staying clone fights
            // within 15 m of its post and throws kunai out to 45 m, once every 1.5 seconds.
            CloneStayRadius = Config.BindAndOptions("Clone", "Stay Radius", 15f, 2f, 60f, "Clones told to stay run out and fight enemies inside this distance of their post, then return to it (m) [host]", debugMode: DebugMode.Value);
            CloneStayKunaiRange = Config.BindAndOptions("Clone", "Stay Kunai Range", 45f, 5f, 200f, "Staying clones throw kunai from their post at enemies out to this distance from it (m) [host]", debugMode: DebugMode.Value);
            CloneStayKunaiInterval = Config.BindAndOptions("Clone", "Stay Kunai Interval", 1.5f, 0.2f, 20f, "Seconds between a staying clone's kunai throws [host]", debugMode: DebugMode.Value);
            CloneMimicSpacing = Config.BindAndOptions("Clone", "Mimic Spacing", 2.5f, 1f, 10f, "Spacing of the ring mimicking clones keep around you (m) [host]", debugMode: DebugMode.Value);
            // Per the description, the offset is this share of the distance to the aim point,
            // limited to 1.5..10 m. An aim point 30 m away gives 6 m; one 5 m away gives 1 m,
            // raised to 1.5; one 80 m away gives 16 m, cut to 10.
            CloneMimicRasenganSpread = Config.BindAndOptions("Clone", "Mimic Rasengan Spread", 0.2f, 0f, 1f, "Mimicking clones aim their Rasengan at their own spot around your aim point: up to this share of the distance away (1.5-10 m), a new spot each Rasengan [host]", debugMode: DebugMode.Value);
            CloneCoordinateRange = Config.BindAndOptions("Clone", "Coordinate Range", 25f, 0f, 200f, "Following and mimicking clones within this range jump, coil and leap when you do (m); 0 turns it off [host]", debugMode: DebugMode.Value);
            // Unlike the engage range, this is measured from each clone, so clones spread over a
            // wide area can each pick a different nearest enemy.
            CloneHuntRange = Config.BindAndOptions("Clone", "Hunt Range", 80f, 10f, 500f, "Attack with nothing under the crosshair: each clone hunts the nearest enemy within this range of itself (m) [host]", debugMode: DebugMode.Value);
            CloneLeapCooldown = Config.BindAndOptions("Clone", "Leap Cooldown", 4.5f, 0.5f, 60f, "Attacking clones charge-jump at enemies above them at most this often (s) [host]", debugMode: DebugMode.Value);
            // With the max entry below, the default window is 9 to 16 seconds between one clone's
            // Rasengans.
            CloneRasenganIntervalMin = Config.BindAndOptions("Clone", "Rasengan Interval Min", 9f, 1f, 120f, "Attacking clones wait at least this long between Rasengans (s) [host]", debugMode: DebugMode.Value);
            CloneRasenganIntervalMax = Config.BindAndOptions("Clone", "Rasengan Interval Max", 16f, 1f, 120f, "...and at most this long before they consider another (s) [host]", debugMode: DebugMode.Value);
            // Like the form wheel key, this splits one key into tap and hold at 0.25 seconds.
            CloneWheelHoldSeconds = Config.BindAndOptions(
                "Clone", "Wheel Hold Seconds", 0.25f, 0.05f, 2f,
                "Hold the clone wheel key this long to open the wheel; shorter is a tap (repeat last command)", debugMode: DebugMode.Value);

            // A bool toggle with no debugMode argument, while the three timing entries for the
            // same dodge below do pass one.
            CloneDodgeEnabled = Config.BindAndOptions("Clone", "Dodge Enabled", true, "Clones dodge-dash out of the way of incoming projectiles and enemy attacks [host]");
            CloneDodgeCooldown = Config.BindAndOptions("Clone", "Dodge Cooldown", 2.5f, 0.5f, 30f, "Seconds between a clone's dodges [host]", debugMode: DebugMode.Value);
            CloneDodgeReactMin = Config.BindAndOptions("Clone", "Dodge React Min", 0.02f, 0f, 1f, "Fastest reaction before a clone dodges (s) [host]", debugMode: DebugMode.Value);
            // The defaults place a clone's reaction between 0.02 and 0.2 seconds.
            CloneDodgeReactMax = Config.BindAndOptions("Clone", "Dodge React Max", 0.2f, 0f, 1f, "Slowest reaction before a clone dodges (s) [host]", debugMode: DebugMode.Value);

            M1SixHitDamage = Config.BindAndOptions("Primary", "Six hit Damage", 1.8f, 0.1f, 20f, "Damage coefficient per hit of the 6-hit combo (free) [host]", debugMode: DebugMode.Value);
            // The parity shows in the defaults: 6 hits × 1.8 = 10.8 and 3 hits × 3.6 = 10.8 per
            // full combo.
            M1ThreeHitDamage = Config.BindAndOptions("Primary", "Three hit Damage", 3.6f, 0.1f, 20f, "Damage coefficient per hit of the 3-hit alternate primary (free); set for DPS parity with the 6-hit [host]", debugMode: DebugMode.Value);
            // At 0 the assist clones deal no damage; per the description, 0.5 would have them deal
            // half.
            M1AssistDamage = Config.BindAndOptions("Primary", "Assist Damage", 0f, 0f, 1f, "Damage fraction dealt by the visual assist clones in the 6-hit combo; 0 = visual only [host]", debugMode: DebugMode.Value);

            // A 20-chakra start plus 18 per second held means a 2-second charge at the base rate
            // draws about 56 chakra. With the default Charge Growth of 0, the per-second draw
            // stays flat.
            RasenganCost = Config.BindAndOptions("Rasengan", "Cost", 20f, 0f, 200f, "Chakra to start a Rasengan [host]", debugMode: DebugMode.Value);
            RasenganChakraPerSecond = Config.BindAndOptions("Rasengan", "Chakra Per Second", 18f, 0f, 100f, "Chakra per second while holding the Rasengan (at the base charge rate; rises as it grows) [host]", debugMode: DebugMode.Value);
            RasenganChargeRate = Config.BindAndOptions("Rasengan", "Charge Rate", 1f, 0.1f, 5f, "Charge speed (1 = one second of charge per second held) [host]", debugMode: DebugMode.Value);
            // From the description's formula, growth 0.5 after 2 seconds charged gives a rate of 1
            // × (1 + 0.5 × 2) = 2 charge seconds per second held. The default 0 keeps the rate
            // flat.
            RasenganChargeGrowth = Config.BindAndOptions("Rasengan", "Charge Growth", 0f, 0f, 5f, "Extra charge speed the bigger it gets: rate = chargeRate x (1 + this x seconds charged); chakra drawn scales the same way [host]", debugMode: DebugMode.Value);
            // Damage starts here and adds Damage Per Charge Second for each second charged, so a
            // 2-second charge at defaults gives 10 + 5 × 2 = 20.
            RasenganDamage = Config.BindAndOptions("Rasengan", "Damage", 10f, 0.1f, 50f, "Rasengan damage coefficient at no charge (16 = 1600%) [host]", debugMode: DebugMode.Value);
            RasenganDamagePerChargeSecond = Config.BindAndOptions("Rasengan", "Damage Per Charge Second", 5f, 0f, 50f, "Extra damage coefficient per second of charge [host]", debugMode: DebugMode.Value);
            // From the description's formula, size after t seconds is e^(0.5 t). Two seconds gives
            // about 2.72 times a tap; Big Ball Size 3 is reached near 2.2 seconds, and the
            // mastery-1 cap of 3.5 near 2.5 seconds.
            RasenganSizeGrowthRate = Config.BindAndOptions("Rasengan", "Size Growth Rate", 0.5f, 0.05f, 5f, "How fast the ball grows while charging: size = e^(this x seconds charged), capped by the largest size for your mastery [host]", debugMode: DebugMode.Value);
            RasenganBigBallSize = Config.BindAndOptions("Rasengan", "Big Ball Size", 3f, 1.1f, 50f, "Size (x a tap) where the Rasengan becomes a Big Ball Rasengan [host]", debugMode: DebugMode.Value);
            // Reaching Massive needs a cap of at least 8, so at total mastery 1, with a cap of
            // 3.5, it cannot happen. Once the cap allows it, growth 0.5 reaches 8 after about 4.2
            // seconds.
            RasenganMassiveSize = Config.BindAndOptions("Rasengan", "Massive Size", 8f, 1.2f, 100f, "Size (x a tap) where it becomes a Massive Rasengan (defaults reach it around total mastery 10) [host]", debugMode: DebugMode.Value);
            RasenganMaxSize = Config.BindAndOptions("Rasengan", "Max Size", 3.5f, 1f, 20f, "Largest ball (x a tap) at total mastery 1 [host]", debugMode: DebugMode.Value);
            // Full-charge size grows evenly from Max Size at mastery 1 to Max Size × this at Max
            // Size Mastery: 3.5 × 5.15 ≈ 18.0 at mastery 30, about 0.5 per level. Mastery 10
            // therefore gives about 8.0, the Massive threshold.
            RasenganMaxSizeMult = Config.BindAndOptions("Rasengan", "Max Size Mult", 5.15f, 1f, 30f, "Largest-ball multiplier reached at rasengan.maxSizeMastery (grows evenly from mastery 1; blast and contact radii grow with the ball) [host]", debugMode: DebugMode.Value);
            RasenganMaxSizeMastery = Config.BindAndOptions("Rasengan", "Max Size Mastery", 30, 2, 100, "Total mastery at which the full-charge size reaches its multiplier [host]", debugMode: DebugMode.Value);
            // With the next entry, a 2-second charge dashes 20 + 6 × 2 = 32 m, and lock-on reaches
            // the same distance.
            RasenganDashRange = Config.BindAndOptions("Rasengan", "Dash Range", 20f, 2f, 60f, "Medium-range dash distance in meters [host]", debugMode: DebugMode.Value);

            RasenganDashRangePerChargeSecond = Config.BindAndOptions("Rasengan", "Dash Range Per Charge Second", 6f, 0f, 30f, "Extra dash and lock-on range (m) per second of charge [host]", debugMode: DebugMode.Value);

            // At 55 m/s the base 20 m dash takes about 0.36 seconds.
            RasenganDashSpeed = Config.BindAndOptions("Rasengan", "Dash Speed", 55f, 10f, 150f, "Dash speed m/s toward the target [host]", debugMode: DebugMode.Value);
            // The lock-on toggle passes no debugMode, while its cone below does.
            RasenganLockOn = Config.BindAndOptions(
                "Rasengan", "Lock On", false,
                "Rasengan locks on to the enemy nearest the crosshair and dashes at it (off: it dashes straight where you aim and hits whatever it runs into)");
            RasenganLockCone = Config.BindAndOptions("Rasengan", "Lock Cone", 15f, 5f, 90f, "How far from your crosshair (degrees) an enemy can be and still get locked on", debugMode: DebugMode.Value);
            // A press shorter than 0.2 seconds still waits out the full 0.2 before launch.
            RasenganChargeUp = Config.BindAndOptions("Rasengan", "Charge Up", 0.2f, 0f, 1.5f, "Charge-up (seconds) before the Rasengan can launch: a quick tap still waits this long, holding past it charges as usual [host]", debugMode: DebugMode.Value);
            RasenganCooldown = Config.BindAndOptions("Rasengan", "Cooldown", 1.5f, 0f, 20f, "Cooldown (seconds) after a Rasengan finishes (hit, fizzle or cancel) before the next one can start [host]", debugMode: DebugMode.Value);
            // With the next two entries: five spinning hits, 0.08 seconds apart, together carry
            // 40% of the total, and the final explosion carries the other 60%.
            RasenganGrindHits = Config.BindAndOptions("Rasengan", "Grind Hits", 5, 1, 20, "Spinning hits before the final explosion [host]", debugMode: DebugMode.Value);
            RasenganGrindInterval = Config.BindAndOptions("Rasengan", "Grind Interval", 0.08f, 0.02f, 0.5f, "Seconds between spinning hits [host]", debugMode: DebugMode.Value);
            RasenganGrindFraction = Config.BindAndOptions("Rasengan", "Grind Fraction", 0.4f, 0f, 0.9f, "Share of total damage dealt by the spinning hits; the final explosion deals the rest (and is the only hit with knockback) [host]", debugMode: DebugMode.Value);

            // Total chakra at full size is 60 to form plus 15 per second over the 2 growing
            // seconds, 90 in all.
            RasenshurikenCost = Config.BindAndOptions("Rasenshuriken", "Cost", 60f, 0f, 200f, "Chakra to form a Rasenshuriken [host]", debugMode: DebugMode.Value);
            // Because it starts at detonation, flight time of up to 4.2 seconds by default comes
            // on top of the 4-second cooldown.
            RasenshurikenCooldown = Config.BindAndOptions("Rasenshuriken", "Cooldown", 4f, 0.5f, 60f, "Cooldown in seconds (starts when it detonates) [host]", debugMode: DebugMode.Value);
            RasenshurikenFormTime = Config.BindAndOptions("Rasenshuriken", "Form Time", 0.6f, 0.1f, 3f, "Seconds to form before it can be thrown [host]", debugMode: DebugMode.Value);
            RasenshurikenMaxChargeSeconds = Config.BindAndOptions("Rasenshuriken", "Max Charge Seconds", 2f, 0f, 10f, "Extra holding time (after forming) to reach full size [host]", debugMode: DebugMode.Value);
            RasenshurikenChakraPerSecond = Config.BindAndOptions("Rasenshuriken", "Chakra Per Second", 15f, 0f, 100f, "Chakra per second while the Rasenshuriken grows (after it forms) [host]", debugMode: DebugMode.Value);
            // Tick damage runs from 2.2 at minimum charge to 5.8 at full; over the default 10
            // ticks that makes 22 to 58 multiples of the damage stat in total.
            RasenshurikenTickDamageMin = Config.BindAndOptions("Rasenshuriken", "Tick Damage Min", 2.2f, 0f, 20f, "Damage per hit at minimum charge (x damage stat) [host]", debugMode: DebugMode.Value);
            RasenshurikenTickDamageMax = Config.BindAndOptions("Rasenshuriken", "Tick Damage Max", 5.8f, 0f, 20f, "Damage per hit at full charge (x damage stat) [host]", debugMode: DebugMode.Value);
            // Ten ticks 0.12 seconds apart spread the blast over about 1.2 seconds.
            RasenshurikenTicks = Config.BindAndOptions("Rasenshuriken", "Ticks", 10f, 1f, 40f, "Hits dealt by the wind blast [host]", debugMode: DebugMode.Value);
            RasenshurikenTickInterval = Config.BindAndOptions("Rasenshuriken", "Tick Interval", 0.12f, 0.03f, 1f, "Seconds between blast hits [host]", debugMode: DebugMode.Value);

            // Applied to each of the blast's hits separately.
            RasenshurikenProcCoefficient = Config.BindAndOptions("Rasenshuriken", "Proc Coefficient", 0.5f, 0f, 1f, "Proc coefficient of each blast hit [host]", debugMode: DebugMode.Value);
            // The radius grows from 8 m at minimum charge to 30 m at full, the same span the tick
            // damage covers from min to max.
            RasenshurikenRadiusMin = Config.BindAndOptions("Rasenshuriken", "Radius Min", 8f, 1f, 40f, "Blast radius at minimum charge (m) [host]", debugMode: DebugMode.Value);
            RasenshurikenRadiusMax = Config.BindAndOptions("Rasenshuriken", "Radius Max", 30f, 1f, 60f, "Blast radius at full charge (m) [host]", debugMode: DebugMode.Value);

            // At 40 m/s for 4.2 seconds, a shot can fly about 168 m before bursting on its own.
            RasenshurikenSpeed = Config.BindAndOptions("Rasenshuriken", "Speed", 40f, 5f, 300f, "Flight speed (m/s) [host]", debugMode: DebugMode.Value);
            RasenshurikenLifetime = Config.BindAndOptions("Rasenshuriken", "Lifetime", 4.2f, 0.2f, 10f, "Seconds in flight before it bursts on its own [host]", debugMode: DebugMode.Value);
            // A bool toggle with no debugMode; per its description, clones' shots detonate on the
            // same press.
            RasenshurikenDetonateOnPress = Config.BindAndOptions(
                "Rasenshuriken", "Detonate On Press", true,
                "Press the special again while it flies to detonate it there (your clones' too)");

            RasenshurikenCloneRadiusMult = Config.BindAndOptions("Rasenshuriken", "Clone Radius Mult", 0.6f, 0.1f, 1f,
                "Unused since 1.0.1 (clones' Rasenshuriken grow like his, capped at clone.maxSizeFraction of his full size) [host]", debugMode: DebugMode.Value);

            RasenshurikenHomingRange = Config.BindAndOptions("Rasenshuriken", "Homing Range", 0f, 0f, 60f, "Old enemy homing: enemies this close (m) pull it toward them (0 = off; it follows your aim instead) [host]", debugMode: DebugMode.Value);
            RasenshurikenHomingAngle = Config.BindAndOptions("Rasenshuriken", "Homing Angle", 50f, 5f, 180f, "Only enemies within this angle of its flight direction are homed on [host]", debugMode: DebugMode.Value);
            RasenshurikenHomingTurnRate = Config.BindAndOptions("Rasenshuriken", "Homing Turn Rate", 80f, 0f, 720f, "How fast it can bend toward the enemy (degrees per second); low values give a gentle curve, not a perfect lock [host]", debugMode: DebugMode.Value);

            // Together with the three below: a 16 coefficient in an 8 m radius every 6 seconds,
            // bound apart from the Throw entries.
            KunaiCooldown = Config.BindAndOptions(
                "Explosive Kunai", "Cooldown", 6f, 0.5f, 60f, "Explosive kunai cooldown seconds [host]", debugMode: DebugMode.Value);
            KunaiDamage = Config.BindAndOptions(
                "Explosive Kunai", "Damage", 16f, 0.1f, 100f, "Explosive kunai damage coefficient (16 = 1600%) [host]", debugMode: DebugMode.Value);
            KunaiRadius = Config.BindAndOptions(
                "Explosive Kunai", "Radius", 8f, 1f, 30f, "Explosion radius (m) [host]", debugMode: DebugMode.Value);
            KunaiSpeed = Config.BindAndOptions(
                "Explosive Kunai", "Speed", 120f, 10f, 400f,
                "Flight speed (m/s); flies straight [host]", debugMode: DebugMode.Value);
            // Per the description, the lunge applies only to enemies out of reach within 9 m. At
            // 40 m/s the full 9 m takes about 0.23 seconds.
            M1LungeRange = Config.BindAndOptions("Primary", "Lunge Range", 9f, 0f, 30f, "Primary attacks lunge at an enemy within this range if it is out of reach [host]", debugMode: DebugMode.Value);
            M1LungeSpeed = Config.BindAndOptions("Primary", "Lunge Speed", 40f, 5f, 120f, "Primary lunge speed (m/s) [host]", debugMode: DebugMode.Value);

            SubCooldown = Config.BindAndOptions("Substitution", "Cooldown", 5f, 1f, 60f, "Substitution cooldown seconds; starts when the swap happens, not when you arm it [host]", debugMode: DebugMode.Value);
            SubHandSignSeconds = Config.BindAndOptions("Substitution", "Hand Sign Seconds", 0.4f, 0.1f, 2f, "Hand-sign time when arming in advance [host]", debugMode: DebugMode.Value);
            // The reappear distance runs from 8 to 18 m by default, followed by half a second of
            // invulnerability.
            SubTeleportMinDist = Config.BindAndOptions("Substitution", "Teleport Min Dist", 8f, 2f, 50f, "Minimum reappear distance in meters [host]", debugMode: DebugMode.Value);
            SubTeleportMaxDist = Config.BindAndOptions("Substitution", "Teleport Max Dist", 18f, 4f, 80f, "Maximum reappear distance in meters [host]", debugMode: DebugMode.Value);
            SubInvulnSeconds = Config.BindAndOptions("Substitution", "Invuln Seconds", 0.5f, 0f, 3f, "Invulnerability after swapping [host]", debugMode: DebugMode.Value);
            // A bool toggle without a debugMode argument.
            SubNegateDamageOverTime = Config.BindAndOptions("Substitution", "Negate Damage Over Time", true, "Substitution also ignores damage over time [host]");

            JumpChargedMaxSeconds = Config.BindAndOptions("Charged Jump", "Charged Max Seconds", 1.2f, 0.2f, 5f, "Seconds of holding jump (on the ground) to reach a full-power leap [host]", debugMode: DebugMode.Value);
            // Together with the entry above, this bounds the charge window. At defaults, a hold
            // between 0.15 and 1.2 seconds builds a partial leap, and anything longer is full
            // power.
            JumpTapThresholdSeconds = Config.BindAndOptions("Charged Jump", "Tap Threshold Seconds", 0.15f, 0.05f, 0.5f, "Holding jump longer than this starts charging a leap; shorter is a normal jump (it jumps on release) [host]", debugMode: DebugMode.Value);

            // The wall and water toggles are bool entries in separate "Wall" and "Water" sections,
            // and neither passes debugMode.
            WallEnabled = Config.BindAndOptions("Wall", "Enabled", true, "Wall-walking on [host]");
            // A multiplier of ground speed: at 1, with a 7 m/s base speed, wall running is 7 m/s;
            // jumping while climbing multiplies ascent by 1.5.
            WallRunSpeedMult = Config.BindAndOptions("Wall", "Run Speed Mult", 1f, 0.2f, 3f, "Speed on walls relative to ground [host]", debugMode: DebugMode.Value);
            WallClimbBoostMult = Config.BindAndOptions("Wall", "Climb Boost Mult", 1.5f, 1f, 4f, "Faster ascent when jumping while climbing [host]", debugMode: DebugMode.Value);
            WallMaxSlideSeconds = Config.BindAndOptions("Wall", "Max Slide Seconds", 0.4f, 0f, 2f, "Slide time after landing on a wall [host]", debugMode: DebugMode.Value);
            WaterEnabled = Config.BindAndOptions("Water", "Enabled", true, "Water-walking on [host]");

            // With the delay entry bound further down, the defaults give a 2-second wait after the
            // lethal hit, 4 seconds invulnerable during the rise, and HP restored at fraction 1,
            // full.
            ReviveEnabled = Config.BindAndOptions("Nine-Tails Revive", "Enabled", true, "Nine-Tails revive on the first lethal hit of a run [host]");
            ReviveInvulnSeconds = Config.BindAndOptions("Nine-Tails Revive", "Invuln Seconds", 4f, 1f, 15f, "Invulnerable during the rise animation [host]", debugMode: DebugMode.Value);
            ReviveHealFraction = Config.BindAndOptions("Nine-Tails Revive", "Heal Fraction", 1f, 0.1f, 1f, "HP fraction restored [host]", debugMode: DebugMode.Value);

            // At defaults a disguise costs 10 chakra and looks up to 120 m for something to copy.
            DisguiseCost = Config.BindAndOptions("Disguise", "Cost", 10f, 0f, 200f, "Chakra to transform [host]", debugMode: DebugMode.Value);
            DisguiseTargetRange = Config.BindAndOptions("Disguise", "Target Range", 120f, 5f, 500f, "How far the crosshair looks for a character or item to copy", debugMode: DebugMode.Value);
            // Ambush Bonus 1 means +100%, so the first hit within 1.5 seconds of breaking the
            // disguise deals double damage.
            DisguiseAmbushBonus = Config.BindAndOptions("Disguise", "Ambush Bonus", 1f, 0f, 10f, "Extra damage on the first hit after breaking a disguise by attacking (1 = +100%) [host]", debugMode: DebugMode.Value);
            DisguiseAmbushWindow = Config.BindAndOptions("Disguise", "Ambush Window", 1.5f, 0.1f, 10f, "Seconds after breaking a disguise in which the ambush bonus can land [host]", debugMode: DebugMode.Value);
            DisguiseItemSize = Config.BindAndOptions("Disguise", "Item Size", 1.3f, 0.3f, 5f, "Size in meters of an item disguise", debugMode: DebugMode.Value);

            // Sensing covers 60 m, refreshed every 0.25 seconds, four times a second, drawing at
            // most 40 outlines.
            SenseRange = Config.BindAndOptions("Sage Sensing", "Range", 60f, 10f, 200f, "Sage sensing range in meters", debugMode: DebugMode.Value);
            SenseTickSeconds = Config.BindAndOptions("Sage Sensing", "Tick Seconds", 0.25f, 0.05f, 2f, "Sensing refresh interval", debugMode: DebugMode.Value);
            SenseMaxOutlines = Config.BindAndOptions("Sage Sensing", "Max Outlines", 40, 5, 200, "Maximum outlines drawn at once", debugMode: DebugMode.Value);

            // A bool toggle without debugMode. With it on, drain and regen run together, so once
            // form drain from baseDrain falls far enough with form mastery, regen can outpace it.
            FormChakraRegenInForms = Config.BindAndOptions("Form", "Chakra Regen In Forms", true, "Chakra keeps regenerating while a form is active (forms still drain; at high form mastery the drain can drop below regen) [host]");
            // The form key, held 0.25 seconds, opens the wheel; a shorter press toggles the last
            // form.
            FormWheelHoldSeconds = Config.BindAndOptions(
                "Form", "Wheel Hold Seconds", 0.25f, 0.05f, 1.5f,
                "Hold the form key this long to open the form wheel; a shorter tap toggles your last form", debugMode: DebugMode.Value);

            // Unlike every other bool toggle here, this passes debugMode.
            FormUnlockAllForTesting = Config.BindAndOptions("Form", "Unlock All For Testing", false, "Testing: unlock every form immediately (this also retires the Nine-Tails revive, since Nine-Tails counts as unlocked). Only works in debug mode", debugMode: DebugMode.Value);

            // Bound after the form entries, yet placed in the revive section.
            ReviveDelaySeconds = Config.BindAndOptions("Nine-Tails Revive", "Delay Seconds", 2f, 0.5f, 6f, "Seconds between the lethal hit and the Nine-Tails revive [host]", debugMode: DebugMode.Value);

            // The key defaults across Init are C, F, X, Z, T, V and G, all distinct; a new key
            // entry needs a default outside that set to avoid two actions on one key.
            InputChakraCharge = Config.BindAndOptions("Controls", "Chakra Charge Key", new KeyboardShortcut(KeyCode.C), "Chakra charge key");
            InputFormWheel = Config.BindAndOptions("Controls", "Form Wheel Key", new KeyboardShortcut(KeyCode.F), "Hold: form wheel. Tap: toggle last form");
            // Holding longer summons more clones; at 0.15 seconds per extra clone, nine clones
            // need 8 × 0.15 = 1.2 seconds of hold past the first.
            InputCloneSummon = Config.BindAndOptions(
                "Controls", "Clone Summon Key", new KeyboardShortcut(KeyCode.X),
                "Hold to charge Shadow Clone Jutsu (more clones the longer you hold), release to summon");
            InputCloneWheel = Config.BindAndOptions(
                "Controls", "Clone Wheel Key", new KeyboardShortcut(KeyCode.Z),
                "Hold: clone command wheel. Tap: repeat last command");
            InputDisguise = Config.BindAndOptions("Controls", "Disguise Key", new KeyboardShortcut(KeyCode.T), "Disguise transformation key");
            // Follow speed is a fraction of dash speed: 0.65 × 55 ≈ 35.8 m/s once the dash range
            // runs out, capped at 4 seconds by the next entry.
            RasenganFollowSpeed = Config.BindAndOptions("Rasengan", "Follow Speed", 0.65f, 0.1f, 1.5f,
                "After the dash range is used up, keep flying at this fraction of dash speed until you hit something or press again [host]", debugMode: DebugMode.Value);
            RasenganFollowMaxTime = Config.BindAndOptions("Rasengan", "Follow Max Time", 4f, 0.5f, 15f,
                "Safety cap (seconds) on the follow-through flight [host]", debugMode: DebugMode.Value);
            // Off by default, so pressing again mid-dash makes the orb fizzle instead.
            RasenganCancelExplodes = Config.BindAndOptions(
                "Rasengan", "Cancel Explodes", false,
                "Pressing Rasengan again during the dash detonates it where you are (off: the orb just fizzles) [host]");
            // A recharge of 0 leaves chakra as the only limit: at 20 chakra per flip, a full 100
            // pool allows five dodges in a row.
            DodgeRecharge = Config.BindAndOptions("Dodge Flip", "Recharge", 0f, 0f, 60f, "Dodge Flip cooldown seconds (0 = none; chakra is the limit) [host]", debugMode: DebugMode.Value);
            // 30 m/s over a 0.3-second flip covers about 9 m, starting with a 4.5 m/s upward hop.
            DodgeTravelSpeed = Config.BindAndOptions("Dodge Flip", "Travel Speed", 30f, 5f, 60f, "Dodge Flip travel speed m/s [host]", debugMode: DebugMode.Value);
            DodgeFlipTime = Config.BindAndOptions("Dodge Flip", "Flip Time", 0.3f, 0.1f, 1.5f, "Dodge Flip duration seconds [host]", debugMode: DebugMode.Value);
            DodgeHop = Config.BindAndOptions("Dodge Flip", "Hop", 4.5f, 0f, 30f, "Upward speed at the start of the flip [host]", debugMode: DebugMode.Value);
            DodgeInvulnerable = Config.BindAndOptions("Dodge Flip", "Invulnerable", true, "Invulnerable during the Dodge Flip [host]");
            DodgeChakraCost = Config.BindAndOptions("Dodge Flip", "Chakra Cost", 20f, 0f, 100f, "Chakra spent per Dodge Flip [host]", debugMode: DebugMode.Value);
            // Gravity multiplier 1 and drag 0.8 per second shape the follow-through arc;
            // RasenganLandingExplodes decides what happens when it comes down.
            RasenganFollowGravity = Config.BindAndOptions("Rasengan", "Follow Gravity", 1f, 0f, 4f, "After the dash range, the flight arcs down like an arrow: gravity multiplier [host]", debugMode: DebugMode.Value);
            RasenganFollowDrag = Config.BindAndOptions("Rasengan", "Follow Drag", 0.8f, 0f, 5f, "How fast the follow-through flight loses speed (per second) [host]", debugMode: DebugMode.Value);
            RasenganLandingExplodes = Config.BindAndOptions("Rasengan", "Landing Explodes", true, "Detonate the Rasengan when the follow-through lands (off: it fizzles) [host]");
            // Together with the next three: 400% damage in a 4 m radius over 0.8 seconds, slamming
            // down at 28 m/s.
            AirkickDamage = Config.BindAndOptions("Air Flip Kick", "Damage", 4f, 0.5f, 30f, "Air attack (flip axe kick) damage coefficient (4 = 400%) [host]", debugMode: DebugMode.Value);
            AirkickRadius = Config.BindAndOptions("Air Flip Kick", "Radius", 4f, 1f, 12f, "Air attack impact radius (bigger than a normal hit) [host]", debugMode: DebugMode.Value);
            AirkickDuration = Config.BindAndOptions("Air Flip Kick", "Duration", 0.8f, 0.3f, 2f, "Air attack duration seconds [host]", debugMode: DebugMode.Value);
            AirkickSlam = Config.BindAndOptions("Air Flip Kick", "Slam", 28f, 0f, 80f, "Downward speed of the axe kick [host]", debugMode: DebugMode.Value);
            // Each of the first three hits deals 2.8; the finisher, at Finisher Mult 2, deals 5.6.
            M1HitDamage = Config.BindAndOptions("Primary", "Hit Damage", 2.8f, 0.1f, 20f, "Damage coefficient of each of the first three combo hits (2.8 = 280%) [host]", debugMode: DebugMode.Value);
            // A share of max chakra per enemy hit: 0.025 of a 100 pool is 2.5 chakra, so one swing
            // that hits four enemies restores 10.
            M1ChakraLeech = Config.BindAndOptions("Primary", "Chakra Leech", 0.025f, 0f, 0.2f, "Primary attacks (combo, sprint attack, diving punch) restore this share of your max chakra for every enemy they hit", debugMode: DebugMode.Value);
            M1FinisherMult = Config.BindAndOptions("Primary", "Finisher Mult", 2f, 0.5f, 5f, "The kick-off backflip finisher deals this many times a normal hit [host]", debugMode: DebugMode.Value);
            // With the next three: up to 3 kunai held, each recharging in 6 seconds, single target
            // at 400%.
            ThrowCooldown = Config.BindAndOptions("Kunai", "Cooldown", 6f, 0.5f, 60f, "Kunai: seconds to recharge one kunai [host]", debugMode: DebugMode.Value);
            ThrowCharges = Config.BindAndOptions("Kunai", "Charges", 3, 1, 10, "Kunai: how many kunai you can hold [host]", debugMode: DebugMode.Value);
            ThrowDamage = Config.BindAndOptions("Kunai", "Damage", 4f, 0.1f, 50f, "Kunai damage coefficient (4 = 400%); single target, no explosion [host]", debugMode: DebugMode.Value);
            ThrowSpeed = Config.BindAndOptions("Kunai", "Speed", 120f, 10f, 400f, "Kunai flight speed (m/s); flies straight [host]", debugMode: DebugMode.Value);
            // A bool toggle with no debugMode; per the descriptions, two jump presses within
            // Flight Double Tap Seconds toggle flight.
            FlightEnabled = Config.BindAndOptions(
                "Six Paths Flight", "Enabled", true,
                "Six Paths Sage Mode can fly (double-tap jump) [host]");
            // Flight speed is a multiple of run speed, 1.3 × 7 m/s = 9.1 m/s, and sprinting in
            // flight doubles that to 18.2 m/s.
            FlightSpeedMult = Config.BindAndOptions("Six Paths Flight", "Speed Mult", 1.3f, 0.2f, 5f, "Flight speed as a multiple of run speed [host]", debugMode: DebugMode.Value);
            FlightSprintMult = Config.BindAndOptions("Six Paths Flight", "Sprint Mult", 2f, 1f, 5f, "Extra speed multiplier while sprinting in flight [host]", debugMode: DebugMode.Value);
            // At 90 m/s per second, flight reaches 9.1 m/s from a standstill in about 0.1 seconds.
            FlightAcceleration = Config.BindAndOptions("Six Paths Flight", "Acceleration", 90f, 5f, 500f, "How quickly flight reaches its speed and changes direction (m/s per second) [host]", debugMode: DebugMode.Value);
            // A flight sprint attack with no target dashes 15 m and punches the first enemy that
            // comes within 3.5 m ahead.
            FlightDashDistance = Config.BindAndOptions("Six Paths Flight", "Dash Distance", 15f, 3f, 100f, "Sprint-attacking in flight with no target dashes this far along your aim (m) [host]", debugMode: DebugMode.Value);
            FlightDashCatchRadius = Config.BindAndOptions("Six Paths Flight", "Dash Catch Radius", 3.5f, 0.5f, 15f, "The flight dash punches the first enemy that comes within this distance ahead (m) [host]", debugMode: DebugMode.Value);
            FlightDoubleTapSeconds = Config.BindAndOptions(
                "Six Paths Flight", "Double Tap Seconds", 0.3f, 0.1f, 1f,
                "Two jump presses within this time toggle flight", debugMode: DebugMode.Value);
            // Leap speed runs from 28 m/s at the shortest charge to 58 m/s at full; full charge
            // gains 1 m/s per total mastery level above 1.
            JumpLeapSpeedMin = Config.BindAndOptions("Charged Jump", "Leap Speed Min", 28f, 5f, 150f, "Leap launch speed (m/s) at the shortest charge [host]", debugMode: DebugMode.Value);
            JumpLeapSpeedMax = Config.BindAndOptions("Charged Jump", "Leap Speed Max", 58f, 5f, 200f, "Leap launch speed (m/s) at full charge [host]", debugMode: DebugMode.Value);
            JumpLeapSpeedPerMastery = Config.BindAndOptions("Charged Jump", "Leap Speed Per Mastery", 1f, 0f, 10f, "Full-charge leap speed gained per total mastery level above 1 (longer leaps as you master Naruto) [host]", debugMode: DebugMode.Value);
            // The cap of 95 is reached at total mastery 38, where 58 + 37 = 95. The sprint
            // multiplier applies past the cap, so a sprinting full leap can reach 95 × 1.3 = 123.5
            // m/s.
            JumpLeapSpeedCap = Config.BindAndOptions("Charged Jump", "Leap Speed Cap", 95f, 10f, 300f, "Upper limit on full-charge leap speed [host]", debugMode: DebugMode.Value);
            JumpLeapSprintMult = Config.BindAndOptions("Charged Jump", "Leap Sprint Mult", 1.3f, 1f, 3f, "Releasing a charged jump while sprinting makes the leap this many times faster (also past the speed cap) [host]", debugMode: DebugMode.Value);
            // A floor on launch pitch: aiming 10 degrees up still launches at 25, while aiming 40
            // up launches at 40.
            JumpLeapMinPitch = Config.BindAndOptions("Charged Jump", "Leap Min Pitch", 25f, 0f, 80f, "The leap goes where you aim, but at least this many degrees upward", debugMode: DebugMode.Value);
            JumpLeapGravity = Config.BindAndOptions("Charged Jump", "Leap Gravity", 1f, 0f, 4f, "The leap arcs down like an arrow: gravity multiplier [host]", debugMode: DebugMode.Value);
            // Drag 0.6 per second, gravity 1, steering 6 m/s per second and a 4-second cap
            // together define the leap's arc.
            JumpLeapDrag = Config.BindAndOptions("Charged Jump", "Leap Drag", 0.6f, 0f, 5f, "How fast the leap loses speed (per second) [host]", debugMode: DebugMode.Value);
            JumpLeapAirControl = Config.BindAndOptions("Charged Jump", "Leap Air Control", 6f, 0f, 40f, "How much you can steer during the leap (m/s per second) [host]", debugMode: DebugMode.Value);
            JumpLeapMaxTime = Config.BindAndOptions("Charged Jump", "Leap Max Time", 4f, 0.5f, 15f, "Safety cap (seconds) on the leap [host]", debugMode: DebugMode.Value);
            // At the default 0, the player stands still while charging a leap.
            JumpChargeMoveMult = Config.BindAndOptions("Charged Jump", "Charge Move Mult", 0f, 0f, 1f, "Move speed multiplier while charging a leap (0 = stand still) [host]", debugMode: DebugMode.Value);
            AnimWalkStartSmoothing = Config.BindAndOptions(
                "Animation", "Walk Start Smoothing", 0.023f, 0f, 0.5f,
                "Seconds the run animation takes to catch up with your movement (lower = the legs start the moment you move)", debugMode: DebugMode.Value);
            // 0 turns tracking off. Otherwise the kick homes on an enemy within 16 m and 40
            // degrees of the crosshair, dashing at up to 55 m/s to a point 1.4 m above it.
            AirkickTrackRange = Config.BindAndOptions(
                "Air Flip Kick", "Track Range", 16f, 0f, 40f,
                "Air flip kick homes in on an enemy within this range (m) near your crosshair; 0 = off [host]", debugMode: DebugMode.Value);
            AirkickTrackAngle = Config.BindAndOptions(
                "Air Flip Kick", "Track Angle", 40f, 5f, 90f,
                "How far from your crosshair (degrees) the air kick will look for a target", debugMode: DebugMode.Value);
            AirkickTrackSpeed = Config.BindAndOptions(
                "Air Flip Kick", "Track Speed", 55f, 5f, 150f,
                "Top speed (m/s) of the dash to the kick position [host]", debugMode: DebugMode.Value);
            AirkickTrackHeight = Config.BindAndOptions(
                "Air Flip Kick", "Track Height", 1.4f, 0f, 5f,
                "How far above the target (m) the dash ends, so the heel comes down on it [host]", debugMode: DebugMode.Value);
            DivepunchDamage = Config.BindAndOptions("Diving Punch", "Damage", 4f, 0.5f, 30f, "Diving punch damage coefficient (4 = 400%) [host]", debugMode: DebugMode.Value);
            DivepunchSpeed = Config.BindAndOptions("Diving Punch", "Speed", 45f, 5f, 150f, "Diving punch flight speed (m/s) toward the target [host]", debugMode: DebugMode.Value);
            // Reach grows with current speed: standing still it is 3 m, while during a 58 m/s leap
            // it is 3 + 0.5 × 58 = 32 m.
            DivepunchReach = Config.BindAndOptions("Diving Punch", "Reach", 3f, 2f, 60f, "Diving punch reach (m) when standing still; more with speed (divepunch.rangePerSpeed) [host]", debugMode: DebugMode.Value);
            DivepunchRangePerSpeed = Config.BindAndOptions("Diving Punch", "Range Per Speed", 0.5f, 0f, 3f, "Extra diving punch reach (m) per m/s you are currently moving (a fast leap reaches much further) [host]", debugMode: DebugMode.Value);
            DivepunchAngle = Config.BindAndOptions("Diving Punch", "Angle", 20f, 5f, 60f, "How far from your crosshair (degrees) the diving punch's target can be", debugMode: DebugMode.Value);
            // Chooses the attack by height: a target 0.2 m below gets the diving punch, and one 1
            // m below gets the axe kick.
            DivepunchHeightTolerance = Config.BindAndOptions("Diving Punch", "Height Tolerance", 0.33f, 0f, 5f, "Air primary uses the diving punch when the target is no more than this far (m) below you; lower targets get the axe kick [host]", debugMode: DebugMode.Value);
            DivepunchRadius = Config.BindAndOptions("Diving Punch", "Radius", 2f, 0.5f, 12f, "Diving punch impact radius (m) [host]", debugMode: DebugMode.Value);
            M1MoveSpeedMult = Config.BindAndOptions(
                "Primary", "Move Speed Mult", 0.35f, 0f, 1f,
                "Move speed multiplier while a combo hit is playing [host]", debugMode: DebugMode.Value);
            // Step distance is the animation's step times this, so at 2.6 the punch carries 0.6 ×
            // 2.6 = 1.56 m and the high kick 1.35 × 2.6 ≈ 3.5 m.
            M1StepInScale = Config.BindAndOptions(
                "Primary", "Step In Scale", 2.6f, 0f, 6f,
                "Each ground combo hit moves you forward by the distance its animation steps (punch 0.6 m, high kick 1.35 m, flip kick 0.75 m, palm 0.35 m) times this [host]", debugMode: DebugMode.Value);
            // At 1.3 each combo hit lasts 30% longer than its base length.
            M1DurationScale = Config.BindAndOptions(
                "Primary", "Duration Scale", 1.3f, 0.5f, 3f,
                "Combo hits (ground and air) last this many times their base length: higher = slower combo [host]", debugMode: DebugMode.Value);
            // Each air hit carries the player 1.5 m forward, while the fall is held to at most 2.5
            // m/s by the next entry.
            M1AirTravel = Config.BindAndOptions(
                "Primary", "Air Travel", 1.5f, 0f, 6f,
                "Each air combo hit carries you this far (m) forward [host]", debugMode: DebugMode.Value);
            M1AirFallSpeed = Config.BindAndOptions(
                "Primary", "Air Fall Speed", 2.5f, 0f, 30f,
                "While an air combo hit plays you fall no faster than this (m/s), so the combo connects [host]", debugMode: DebugMode.Value);
            // With the next two: a 500% spin kick that dashes 6 m over 0.75 seconds.
            SprintkickDamage = Config.BindAndOptions("Sprint Attack", "Damage", 5f, 0.5f, 40f, "Sprint attack (primary while sprinting: dashing spin kick) damage coefficient (5 = 500%) [host]", debugMode: DebugMode.Value);
            SprintkickDashDistance = Config.BindAndOptions("Sprint Attack", "Dash Distance", 6f, 0f, 20f, "How far (m) the sprint attack dashes forward into the kick [host]", debugMode: DebugMode.Value);
            SprintkickDuration = Config.BindAndOptions("Sprint Attack", "Duration", 0.75f, 0.3f, 2f, "Sprint attack length (s) [host]", debugMode: DebugMode.Value);

            // A key entry like the others, with V as its default; its description limits it to use
            // while in a form.
            InputFormAbility = Config.BindAndOptions(
                "Controls", "Form Ability Key", new KeyboardShortcut(KeyCode.V),
                "Form ability key: hold to form your current form's technique, release to use it (only in a form)");
            // At defaults: 50 chakra and an 8-second cooldown. Per the charge-seconds description,
            // damage is always the full value, so its charge time changes only the look.
            NtRasenganCost = Config.BindAndOptions("Nine-Tails Rasengan", "Cost", 50f, 0f, 300f, "Nine-Tails Rasengan: chakra cost [host]", debugMode: DebugMode.Value);
            NtRasenganCooldown = Config.BindAndOptions("Nine-Tails Rasengan", "Cooldown", 8f, 0.5f, 120f, "Nine-Tails Rasengan: cooldown in seconds (starts when it is over) [host]", debugMode: DebugMode.Value);
            NtRasenganFormTime = Config.BindAndOptions("Nine-Tails Rasengan", "Form Time", 0.45f, 0.05f, 3f, "Nine-Tails Rasengan: seconds to condense before it can be used [host]", debugMode: DebugMode.Value);
            NtRasenganChargeSeconds = Config.BindAndOptions("Nine-Tails Rasengan", "Charge Seconds", 1.2f, 0.1f, 6f, "Nine-Tails Rasengan: holding longer makes the red chakra leak harder (looks only; damage is always max) [host]", debugMode: DebugMode.Value);
            // Added on top of a technique's up-front cost, so a 1.5-second SpBarrage charge at 160
            // cost draws 160 + 15 × 1.5 = 182.5.
            FormTechChakraPerSecond = Config.BindAndOptions("FormTech", "Chakra Per Second", 15f, 0f, 100f, "Chakra per second while a form technique charges (on top of its cost) [host]", debugMode: DebugMode.Value);
            // Size 0.85 keeps the ball smaller than a tapped Rasengan, while Damage Mult 1 matches
            // a fully charged Rasengan at the current mastery.
            NtRasenganSize = Config.BindAndOptions("Nine-Tails Rasengan", "Size", 0.85f, 0.3f, 3f, "Nine-Tails Rasengan: ball size (1 = a tapped Rasengan; it stays small) [host]", debugMode: DebugMode.Value);
            NtRasenganDamageMult = Config.BindAndOptions("Nine-Tails Rasengan", "Damage Mult", 1f, 0.1f, 10f, "Nine-Tails Rasengan: damage as a multiple of a fully charged Rasengan at your mastery [host]", debugMode: DebugMode.Value);
            // At defaults: 90 chakra, a 14-second cooldown, and 2.4 seconds for both balls to grow
            // from their start size to full.
            SageRasenganCost = Config.BindAndOptions("Sage Super Big Ball Rasengan", "Cost", 90f, 0f, 400f, "Sage Super Big Ball Rasengan (two hands): chakra cost [host]", debugMode: DebugMode.Value);
            SageRasenganCooldown = Config.BindAndOptions("Sage Super Big Ball Rasengan", "Cooldown", 14f, 0.5f, 120f, "Sage Super Big Ball Rasengan: cooldown in seconds [host]", debugMode: DebugMode.Value);
            SageRasenganChargeSeconds = Config.BindAndOptions("Sage Super Big Ball Rasengan", "Charge Seconds", 2.4f, 0.2f, 8f, "Sage Super Big Ball Rasengan: seconds for the clones to build both balls to full size [host]", debugMode: DebugMode.Value);
            SageRasenganStartSize = Config.BindAndOptions("Sage Super Big Ball Rasengan", "Start Size", 0.45f, 0.05f, 1f, "Sage Super Big Ball Rasengan: starting size as a fraction of full [host]", debugMode: DebugMode.Value);
            // Full size for each ball is 1.1 times a full Rasengan at the current mastery, 3.85 at
            // mastery 1, starting from 0.45 × 3.85 ≈ 1.73. Total damage is 2.4 full Rasengans.
            SageRasenganSizeMult = Config.BindAndOptions("Sage Super Big Ball Rasengan", "Size Mult", 1.1f, 0.2f, 3f, "Sage Super Big Ball Rasengan: full size of each ball vs a full Rasengan at your mastery [host]", debugMode: DebugMode.Value);
            SageRasenganDamageMult = Config.BindAndOptions("Sage Super Big Ball Rasengan", "Damage Mult", 2.4f, 0.1f, 20f, "Sage Super Big Ball Rasengan: total damage as a multiple of a full Rasengan [host]", debugMode: DebugMode.Value);
            // At defaults: 80 chakra, a 12-second cooldown, 1.6 seconds to pack, 1.7 times a tap
            // in size, and 1.8 full Rasengans of damage.
            TbbRasenganCost = Config.BindAndOptions("Handheld Tailed Beast Ball", "Cost", 80f, 0f, 400f, "Handheld Tailed Beast Ball (Kyuubi Chakra Mode): chakra cost [host]", debugMode: DebugMode.Value);
            TbbRasenganCooldown = Config.BindAndOptions("Handheld Tailed Beast Ball", "Cooldown", 12f, 0.5f, 120f, "Handheld Tailed Beast Ball: cooldown in seconds [host]", debugMode: DebugMode.Value);
            TbbRasenganChargeSeconds = Config.BindAndOptions("Handheld Tailed Beast Ball", "Charge Seconds", 1.6f, 0.2f, 8f, "Handheld Tailed Beast Ball: seconds to pack it to full [host]", debugMode: DebugMode.Value);
            TbbRasenganSize = Config.BindAndOptions("Handheld Tailed Beast Ball", "Size", 1.7f, 0.3f, 6f, "Handheld Tailed Beast Ball: ball size at full (1 = a tapped Rasengan) [host]", debugMode: DebugMode.Value);
            TbbRasenganDamageMult = Config.BindAndOptions("Handheld Tailed Beast Ball", "Damage Mult", 1.8f, 0.1f, 20f, "Handheld Tailed Beast Ball: damage as a multiple of a full Rasengan [host]", debugMode: DebugMode.Value);
            // The explosion radius runs from 8 m uncharged to 14 m fully charged.
            TbbRasenganRadius = Config.BindAndOptions("Handheld Tailed Beast Ball", "Radius", 8f, 1f, 60f, "Handheld Tailed Beast Ball: explosion radius (m) uncharged [host]", debugMode: DebugMode.Value);
            TbbRasenganRadiusMax = Config.BindAndOptions("Handheld Tailed Beast Ball", "Radius Max", 14f, 1f, 80f, "Handheld Tailed Beast Ball: explosion radius (m) fully charged [host]", debugMode: DebugMode.Value);
            // At defaults: 110 chakra, a 16-second cooldown, a 2.2-second charge, and 3.5 full
            // Rasengans of damage.
            TbbCost = Config.BindAndOptions("Tailed Beast Ball", "Cost", 110f, 0f, 500f, "Tailed Beast Ball (Kurama Mode): chakra cost [host]", debugMode: DebugMode.Value);
            TbbCooldown = Config.BindAndOptions("Tailed Beast Ball", "Cooldown", 16f, 0.5f, 120f, "Tailed Beast Ball: cooldown in seconds [host]", debugMode: DebugMode.Value);
            TbbChargeSeconds = Config.BindAndOptions("Tailed Beast Ball", "Charge Seconds", 2.2f, 0.2f, 8f, "Tailed Beast Ball: seconds to form it to full [host]", debugMode: DebugMode.Value);
            TbbDamageMult = Config.BindAndOptions("Tailed Beast Ball", "Damage Mult", 3.5f, 0.1f, 30f, "Tailed Beast Ball: damage as a multiple of a full Rasengan [host]", debugMode: DebugMode.Value);
            // The explosion radius runs from 13 m uncharged to 24 m fully charged, and the ball
            // flies at 55 m/s.
            TbbRadius = Config.BindAndOptions("Tailed Beast Ball", "Radius", 13f, 1f, 80f, "Tailed Beast Ball: explosion radius (m) uncharged [host]", debugMode: DebugMode.Value);
            TbbRadiusMax = Config.BindAndOptions("Tailed Beast Ball", "Radius Max", 24f, 1f, 120f, "Tailed Beast Ball: explosion radius (m) fully charged [host]", debugMode: DebugMode.Value);
            TbbSpeed = Config.BindAndOptions("Tailed Beast Ball", "Speed", 55f, 5f, 200f, "Tailed Beast Ball: flight speed [host]", debugMode: DebugMode.Value);
            // A 2.6 m diameter at full charge. The two head entries set the chakra head's length
            // and backward tilt; the tilt is bound from −30 to 60 degrees, so negative values tip
            // it forward.
            TbbDiameter = Config.BindAndOptions("Tailed Beast Ball", "Diameter", 2.6f, 0.3f, 10f, "Tailed Beast Ball: ball diameter (m) at full charge [host]", debugMode: DebugMode.Value);
            TbbHeadSize = Config.BindAndOptions("Tailed Beast Ball", "Head Size", 3.8f, 1f, 12f, "Tailed Beast Ball: length (m) of the chakra Kurama head he forms around himself", debugMode: DebugMode.Value);
            TbbHeadTilt = Config.BindAndOptions("Tailed Beast Ball", "Head Tilt", 20f, -30f, 60f, "Tailed Beast Ball: how far (deg) the chakra Kurama head is tilted back, snout up", debugMode: DebugMode.Value);
            // At defaults: 160 chakra, a 25-second cooldown, and a 1.5-second charge.
            SpBarrageCost = Config.BindAndOptions("Super Tailed Beast Rasenshuriken", "Cost", 160f, 0f, 600f, "Super Tailed Beast Rasenshuriken (Six Paths): chakra cost [host]", debugMode: DebugMode.Value);
            SpBarrageCooldown = Config.BindAndOptions("Super Tailed Beast Rasenshuriken", "Cooldown", 25f, 0.5f, 180f, "Super Tailed Beast Rasenshuriken: cooldown in seconds [host]", debugMode: DebugMode.Value);
            // An int bound from 0 to 8. Each shot deals Damage Mult times the player's own full
            // Rasenshuriken, per the damage entry's description.
            SpBarrageClones = Config.BindAndOptions("Super Tailed Beast Rasenshuriken", "Clones", 8, 0, 8, "Super Tailed Beast Rasenshuriken: clones that appear and throw with you (8 in the show: one per tailed beast) [host]", debugMode: DebugMode.Value);
            SpBarrageChargeSeconds = Config.BindAndOptions("Super Tailed Beast Rasenshuriken", "Charge Seconds", 1.5f, 0.2f, 8f, "Super Tailed Beast Rasenshuriken: seconds to charge them to full [host]", debugMode: DebugMode.Value);
            SpBarrageDamageMult = Config.BindAndOptions("Super Tailed Beast Rasenshuriken", "Damage Mult", 1f, 0.05f, 10f, "Super Tailed Beast Rasenshuriken: each one's damage vs your own full Rasenshuriken [host]", debugMode: DebugMode.Value);
            // The flash carries up to 45 m at 130 m/s, about 0.35 seconds of travel.
            TbbRasenganFlashRange = Config.BindAndOptions("Handheld Tailed Beast Ball", "Flash Range", 45f, 5f, 150f, "Handheld Tailed Beast Ball: how far the yellow flash carries you to the enemy / aimed spot (m) [host]", debugMode: DebugMode.Value);
            // An int bound 0..6. The default 3 matches the order of the kyuubi entry in Forms, and
            // 6 sits above every order value there.
            DodgeFlashForm = Config.BindAndOptions("Dodge Flip", "Flash Form", 3, 0, 6, "Dodges become a yellow flash dash (vanish, streak forward, reappear, keep the momentum) in this form and above (3 = Kyuubi Chakra Mode, 4 = Kurama Mode, 5 = Six Paths; 6 = never) [host]", debugMode: DebugMode.Value);
            SixPathsCloakLinger = Config.BindAndOptions("SixPaths", "Cloak Linger", 8f, 0.5f, 60f, "Six Paths: seconds after the last fighting before the cloak gives way to the eyes-only look", debugMode: DebugMode.Value);
            RasenganTerrainExplodes = Config.BindAndOptions(
                "Rasengan", "Terrain Explodes", true,
                "Every Rasengan (and the form versions) detonates when the ball runs into the ground or a wall [host]");
            // The flash dash runs at 1.15 × the 30 m/s dodge, 34.5 m/s, and keeps 0.33 of that,
            // about 11.4 m/s, when it ends.
            DodgeFlashSpeedMult = Config.BindAndOptions("Dodge Flip", "Flash Speed Mult", 1.15f, 1f, 5f, "Flash dash: speed vs a normal dodge [host]", debugMode: DebugMode.Value);
            DodgeFlashCarry = Config.BindAndOptions("Dodge Flip", "Flash Carry", 0.33f, 0f, 1.5f, "Flash dash: share of its speed you keep when it ends (momentum) [host]", debugMode: DebugMode.Value);
            TbbRasenganFlashSpeed = Config.BindAndOptions("Handheld Tailed Beast Ball", "Flash Speed", 130f, 20f, 400f, "Handheld Tailed Beast Ball: speed of the flash dash to the target (m/s) [host]", debugMode: DebugMode.Value);
            // A bool without debugMode. Guided steering turns at up to 200 degrees per second, so
            // a half-turn takes about 0.9 seconds.
            RasenshurikenGuided = Config.BindAndOptions(
                "Rasenshuriken", "Guided", true,
                "While it flies the Rasenshuriken steers toward where you are aiming [host]");
            RasenshurikenGuideTurnRate = Config.BindAndOptions(
                "Rasenshuriken", "Guide Turn Rate", 200f, 0f, 1080f,
                "How fast it turns toward your aim point (degrees per second) [host]", debugMode: DebugMode.Value);
            // Per its description, transforming means holding for Avatar Charge Time, 2.2 seconds
            // by default, and requires Kurama Mode.
            InputAvatar = Config.BindAndOptions(
                "Controls", "Avatar Key", new KeyboardShortcut(KeyCode.G),
                "Hold: charge into the Kurama Avatar (needs Kurama Mode). Tap again: leave it");
            // Height is the unit many later entries scale from: a 20 m avatar with a radius
            // fraction of 0.16 has a 3.2 m collision radius.
            AvatarHeight = Config.BindAndOptions("Kurama Avatar", "Height", 20f, 4f, 40f, "Kurama Avatar height in metres [host]", debugMode: DebugMode.Value);
            AvatarRadius = Config.BindAndOptions("Kurama Avatar", "Radius", 0.16f, 0.05f, 0.4f, "Collision radius as a fraction of the avatar's height [host]", debugMode: DebugMode.Value);
            AvatarCost = Config.BindAndOptions("Kurama Avatar", "Cost", 60f, 0f, 300f, "Chakra to transform into the avatar [host]", debugMode: DebugMode.Value);
            // Upkeep falls with mastery, but not below Min Drain Fraction, so 20 per second never
            // drops under 0.25 × 20 = 5 per second.
            AvatarUpkeep = Config.BindAndOptions("Kurama Avatar", "Upkeep", 20f, 0f, 100f, "Chakra per second while in the Kurama Avatar (falls with the version's mastery, never below avatar.minDrainFraction) [host]", debugMode: DebugMode.Value);
            AvatarChargeTime = Config.BindAndOptions("Kurama Avatar", "Charge Time", 2.2f, 0.3f, 6f, "Seconds the key must be held to transform [host]", debugMode: DebugMode.Value);
            // With the next two, the bonuses are +150% damage, +60% move speed and +60 armor.
            AvatarDamage = Config.BindAndOptions("Kurama Avatar", "Damage", 1.5f, 0f, 10f, "Bonus damage (1.5 = +150%) [host]", debugMode: DebugMode.Value);
            AvatarSpeed = Config.BindAndOptions("Kurama Avatar", "Speed", 0.6f, 0f, 3f, "Bonus move speed (0.6 = +60%) [host]", debugMode: DebugMode.Value);
            AvatarArmor = Config.BindAndOptions("Kurama Avatar", "Armor", 60f, 0f, 500f, "Bonus armor [host]", debugMode: DebugMode.Value);
            // The pull-back multiplier, and the next entry, which is the largest factor any system
            // may ask for, 14 by default.
            AvatarCamera = Config.BindAndOptions("Kurama Avatar", "Camera", 1f, 0.3f, 2f, "Camera pull-back multiplier while in the avatar", debugMode: DebugMode.Value);
            AvatarCameraMax = Config.BindAndOptions("Kurama Avatar", "Camera Max", 14f, 3.5f, 30f, "Largest camera pull-back factor any system may ask for", debugMode: DebugMode.Value);
            AvatarStrideSpeed = Config.BindAndOptions("Kurama Avatar", "Stride Speed", 30f, 2f, 120f, "Ground speed (m/s) at which Kurama's run clip plays at normal speed", debugMode: DebugMode.Value);
            AvatarTailDamping = Config.BindAndOptions("Kurama Avatar", "Tail Damping", 0.12f, 0f, 1f, "Tail physics: damping", debugMode: DebugMode.Value);
            AvatarTailElasticity = Config.BindAndOptions("Kurama Avatar", "Tail Elasticity", 0.06f, 0f, 1f, "Tail physics: pull back to the animated pose", debugMode: DebugMode.Value);
            AvatarTailStiffness = Config.BindAndOptions("Kurama Avatar", "Tail Stiffness", 0.25f, 0f, 1f, "Tail physics: stiffness", debugMode: DebugMode.Value);
            AvatarTailInert = Config.BindAndOptions("Kurama Avatar", "Tail Inert", 0.35f, 0f, 1f, "Tail physics: how much body motion the tails ignore", debugMode: DebugMode.Value);
            AvatarTailGravity = Config.BindAndOptions("Kurama Avatar", "Tail Gravity", 0f, 0f, 2f, "Tail physics: gravity", debugMode: DebugMode.Value);
            // The description's own example, 11 times Naruto's size giving +350%, fits 0.35 per
            // unit of size beyond the first: 10 × 0.35 = 3.5.
            AvatarSizeSpeed = Config.BindAndOptions("Kurama Avatar", "Size Speed", 0.35f, 0f, 1.5f, "Extra move speed per unit of size (20 m avatar = 11x Naruto's size: 0.35 -> +350%) [host]", debugMode: DebugMode.Value);
            AvatarMinDrainFraction = Config.BindAndOptions("Kurama Avatar", "Min Drain Fraction", 0.25f, 0f, 1f, "The avatar's drain never falls below this fraction, however high its mastery [host]", debugMode: DebugMode.Value);
            // The fourth swing deals 1.8 × 5 = 9, per the description.
            AvatarClawDamage = Config.BindAndOptions("Kurama Avatar", "Claw Damage", 5f, 0.5f, 40f, "Claw swing damage coefficient (the 4th swing x1.8) [host]", debugMode: DebugMode.Value);
            // About six hits at 2.5 each come to around 15 per Chakra Charge.
            AvatarDashDamage = Config.BindAndOptions("Kurama Avatar", "Dash Damage", 2.5f, 0f, 30f, "Chakra Charge damage coefficient per hit (about 6 hits) [host]", debugMode: DebugMode.Value);
            AvatarDashCooldown = Config.BindAndOptions("Kurama Avatar", "Dash Cooldown", 5f, 0.5f, 60f, "Chakra Charge cooldown (s) [host]", debugMode: DebugMode.Value);
            // Measured in avatar heights per second: 3 × 20 m = 60 m/s.
            AvatarDashSpeed = Config.BindAndOptions("Kurama Avatar", "Dash Speed", 3f, 0.5f, 10f, "Chakra Charge speed in avatar heights per second [host]", debugMode: DebugMode.Value);
            // The Giant Rasenshuriken is 4 times Naruto's in size and blast radius and 3 times in
            // damage. Each Yin-Yang one deals 1.6 times that, or 4.8 times Naruto's.
            AvatarRsScale = Config.BindAndOptions("Kurama Avatar", "Rs Scale", 4f, 1f, 15f, "Giant Rasenshuriken size and blast radius vs Naruto's [host]", debugMode: DebugMode.Value);
            AvatarRsDamageMult = Config.BindAndOptions("Kurama Avatar", "Rs Damage Mult", 3f, 0.1f, 20f, "Giant Rasenshuriken damage vs Naruto's [host]", debugMode: DebugMode.Value);
            AvatarYinYangDamageMult = Config.BindAndOptions("Kurama Avatar", "Yin Yang Damage Mult", 1.6f, 0.1f, 20f, "Yin-Yang Rasenshuriken: each one's damage vs the Giant Rasenshuriken [host]", debugMode: DebugMode.Value);
            AvatarYinYangCost = Config.BindAndOptions("Kurama Avatar", "Yin Yang Cost", 60f, 0f, 300f, "Yin-Yang Rasenshuriken chakra cost [host]", debugMode: DebugMode.Value);
            AvatarYinYangCooldown = Config.BindAndOptions("Kurama Avatar", "Yin Yang Cooldown", 16f, 0.5f, 120f, "Yin-Yang Rasenshuriken cooldown (s) [host]", debugMode: DebugMode.Value);
            // Jump height is 2.5 times Naruto's, and air time stays equal at 1; lower air-time
            // values make the avatar heavier.
            AvatarJumpHeight = Config.BindAndOptions("Kurama Avatar", "Jump Height", 2.5f, 0.5f, 10f, "Avatar jump height vs Naruto's [host]", debugMode: DebugMode.Value);
            AvatarJumpAirTime = Config.BindAndOptions("Kurama Avatar", "Jump Air Time", 1f, 0.4f, 3f, "Avatar time in the air per jump vs Naruto's (lower = heavier, snappier) [host]", debugMode: DebugMode.Value);
            AvatarClawSpeed = Config.BindAndOptions("Kurama Avatar", "Claw Speed", 0.8f, 0.2f, 4f, "Claw combo animation speed (lower = slower swings; scales with attack speed) [host]", debugMode: DebugMode.Value);
            AvatarRoarDamage = Config.BindAndOptions("Kurama Avatar", "Roar Damage", 10f, 1f, 100f, "Roar damage coefficient [host]", debugMode: DebugMode.Value);
            // The roar radius is a fraction of height, 0.75 × 20 m = 15 m, with a damage
            // coefficient of 10 every 9 seconds.
            AvatarRoarRadius = Config.BindAndOptions("Kurama Avatar", "Roar Radius", 0.75f, 0.2f, 2f, "Roar radius (fraction of the avatar's height) [host]", debugMode: DebugMode.Value);
            AvatarRoarCooldown = Config.BindAndOptions("Kurama Avatar", "Roar Cooldown", 9f, 0.5f, 60f, "Roar cooldown (s) [host]", debugMode: DebugMode.Value);
            // The bomb is 6 times Naruto's Tailed Beast Ball in size and radius, and 5 times in
            // damage.
            AvatarBombScale = Config.BindAndOptions("Kurama Avatar", "Bomb Scale", 6f, 1f, 15f, "Tailed Beast Bomb (R) size and explosion radius vs Naruto's Tailed Beast Ball [host]", debugMode: DebugMode.Value);
            AvatarBombDamageMult = Config.BindAndOptions("Kurama Avatar", "Bomb Damage Mult", 5f, 0.1f, 30f, "Tailed Beast Bomb (R) damage vs Naruto's Tailed Beast Ball [host]", debugMode: DebugMode.Value);
            AvatarBombCooldown = Config.BindAndOptions("Kurama Avatar", "Bomb Cooldown", 10f, 0.5f, 60f, "Tailed Beast Bomb (R) cooldown (s) [host]", debugMode: DebugMode.Value);
            AvatarBarrageCost = Config.BindAndOptions("Kurama Avatar", "Barrage Cost", 60f, 0f, 300f, "Bomb Barrage (V, Kurama Mode avatar) chakra cost [host]", debugMode: DebugMode.Value);
            AvatarBarrageCooldown = Config.BindAndOptions("Kurama Avatar", "Barrage Cooldown", 16f, 0.5f, 120f, "Bomb Barrage cooldown (s) [host]", debugMode: DebugMode.Value);
            // Four bombs 0.35 seconds apart span about 1.05 seconds from first to last; each deals
            // 0.6 of a charged bomb, 2.4 in all.
            AvatarBarrageInterval = Config.BindAndOptions("Kurama Avatar", "Barrage Interval", 0.35f, 0.1f, 2f, "Seconds between the barrage's four bombs [host]", debugMode: DebugMode.Value);
            AvatarBarrageDamageMult = Config.BindAndOptions("Kurama Avatar", "Barrage Damage Mult", 0.6f, 0.1f, 5f, "Each barrage bomb's damage vs a charged Tailed Beast Bomb [host]", debugMode: DebugMode.Value);
            // For a 20 m avatar, the claw box centres 11 m ahead and 8 m up, and measures 18 m
            // wide, 16 m tall and 18 m deep.
            AvatarClawFront = Config.BindAndOptions("Kurama Avatar", "Claw Front", 0.55f, 0f, 1.5f, "Claw hitbox centre: distance in front (fraction of the avatar's height) [host]", debugMode: DebugMode.Value);
            AvatarClawHeight2 = Config.BindAndOptions("Kurama Avatar", "Claw Height2", 0.4f, 0f, 1.2f, "Claw hitbox centre: height (fraction of the avatar's height) [host]", debugMode: DebugMode.Value);
            AvatarClawWidth = Config.BindAndOptions("Kurama Avatar", "Claw Width", 0.9f, 0.1f, 2f, "Claw hitbox width (fraction of the avatar's height) [host]", debugMode: DebugMode.Value);
            AvatarClawTall = Config.BindAndOptions("Kurama Avatar", "Claw Tall", 0.8f, 0.1f, 2f, "Claw hitbox height (fraction of the avatar's height) [host]", debugMode: DebugMode.Value);
            AvatarClawDepth = Config.BindAndOptions("Kurama Avatar", "Claw Depth", 0.9f, 0.1f, 2f, "Claw hitbox depth, front to back (fraction of the avatar's height) [host]", debugMode: DebugMode.Value);
            // Speed scales by 2.2, so distance, which grows with the square, scales by about 4.84.
            AvatarLeapMult = Config.BindAndOptions("Kurama Avatar", "Leap Mult", 2.2f, 1f, 10f, "Charged jump speed in the Kurama Avatar vs Naruto's (distance grows with the square) [host]", debugMode: DebugMode.Value);
            // Movement drops to 0.65 only while a swing is hitting, with 0.15-second stops between
            // swings.
            AvatarClawMoveMult = Config.BindAndOptions("Kurama Avatar", "Claw Move Mult", 0.65f, 0f, 1f, "Move speed multiplier while a claw swing is hitting (only then) [host]", debugMode: DebugMode.Value);
            AvatarClawGap = Config.BindAndOptions("Kurama Avatar", "Claw Gap", 0.15f, 0f, 1f, "Stop (s) between claw swings [host]", debugMode: DebugMode.Value);
            // Air claw swings cap the fall at 12 m/s while they hit.
            AvatarClawAirFall = Config.BindAndOptions("Kurama Avatar", "Claw Air Fall", 12f, 0f, 60f, "While an air claw swing is hitting you fall no faster than this (m/s) [host]", debugMode: DebugMode.Value);

            // Any setting change raises Changed
            DebugMode.SettingChanged += (_, _) => Changed?.Invoke();
            // Like the DebugMode line above, each lambda ignores both arguments and only raises
            // Changed, and the ?. skips the call while nobody has subscribed. This block must run
            // after the binds, because subscribing on a field that is still null would throw. An
            // entry added above also needs its own line here, or its changes will not raise
            // Changed.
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
            // Key entries are subscribed too, so rebinding a key raises Changed the same way a
            // number change does.
            InputChakraCharge.SettingChanged += (_, _) => Changed?.Invoke();
            InputFormWheel.SettingChanged += (_, _) => Changed?.Invoke();
            InputCloneSummon.SettingChanged += (_, _) => Changed?.Invoke();
            InputCloneWheel.SettingChanged += (_, _) => Changed?.Invoke();
            InputDisguise.SettingChanged += (_, _) => Changed?.Invoke();

            // The second run of subscriptions follows the declaration order of the later fields.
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
            TbbHeadSize.SettingChanged += (_, _) => Changed?.Invoke();
            TbbHeadTilt.SettingChanged += (_, _) => Changed?.Invoke();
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
            // The avatar subscriptions run through AvatarClawAirFall, the last entry bound in
            // Init.
            InputAvatar.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarHeight.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarRadius.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarCost.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarUpkeep.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarChargeTime.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarDamage.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarSpeed.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarArmor.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarCamera.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarCameraMax.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarStrideSpeed.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarTailDamping.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarTailElasticity.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarTailStiffness.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarTailInert.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarTailGravity.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarSizeSpeed.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarMinDrainFraction.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarClawDamage.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarDashDamage.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarDashCooldown.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarDashSpeed.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarRsScale.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarRsDamageMult.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarYinYangDamageMult.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarYinYangCost.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarYinYangCooldown.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarJumpHeight.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarJumpAirTime.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarClawSpeed.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarRoarDamage.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarRoarRadius.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarRoarCooldown.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarBombScale.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarBombDamageMult.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarBombCooldown.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarBarrageCost.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarBarrageCooldown.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarBarrageInterval.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarBarrageDamageMult.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarClawFront.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarClawHeight2.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarClawWidth.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarClawTall.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarClawDepth.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarLeapMult.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarClawMoveMult.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarClawGap.SettingChanged += (_, _) => Changed?.Invoke();
            AvatarClawAirFall.SettingChanged += (_, _) => Changed?.Invoke();
        }

        // --- Form balance data ---

        public struct FormInfo
        {
            /// <summary>
            /// Identifies a form by string; the five entries use nineTails, sage, kyuubi, kyuubi2
            /// and sixPaths.
            /// </summary>
            public string id;
            /// <summary>
            /// Runs 1 to 5 in array order, so Forms[order − 1] is the entry with that order; values
            /// 3 to 5 also line up with DodgeFlashForm's description.
            /// </summary>
            public int order;
            /// <summary>
            /// Not sorted by order: sage, at order 2, unlocks at 6, before nineTails at 14, which
            /// shares its threshold with kyuubi.
            /// </summary>
            public int unlockMastery; // total mastery that unlocks the form
            /// <summary>
            /// Rises with order from 4 to 14 per second; MasteryDrainZeroAtLevel sets the form
            /// mastery level at which this drain reaches zero.
            /// </summary>
            public float baseDrain; // chakra per second for a brand-new form
            /// <summary>
            /// damage, speed and attackSpeed hold fractions such as 0.15 to 0.90, while armor holds
            /// flat values from 15 to 80.
            /// </summary>
            public float damage;
            public float speed;
            public float attackSpeed;
            public float armor;
            public float regen; // flat health regen per second while active
            /// <summary>
            /// Set only on sage and sixPaths.
            /// </summary>
            public bool sensing;
        }

        /// <summary>
        /// static readonly fixes the array reference, not its contents. Because FormInfo is a
        /// mutable struct, Forms[i].damage = x changes the shared table, while copying an element
        /// into a local and editing the copy changes nothing here.
        /// </summary>
        public static readonly FormInfo[] Forms =
        {
            new FormInfo { id = "nineTails", order = 1, unlockMastery = 14, baseDrain = 4f, damage = 0.15f, speed = 0.10f, attackSpeed = 0f, armor = 15f, regen = 2f, sensing = false },
            new FormInfo { id = "sage", order = 2, unlockMastery = 6, baseDrain = 6f, damage = 0.25f, speed = 0f, attackSpeed = 0.15f, armor = 35f, regen = 1f, sensing = true },
            new FormInfo { id = "kyuubi", order = 3, unlockMastery = 14, baseDrain = 8f, damage = 0.40f, speed = 0.20f, attackSpeed = 0.20f, armor = 45f, regen = 3f, sensing = false },
            new FormInfo { id = "kyuubi2", order = 4, unlockMastery = 24, baseDrain = 10f, damage = 0.60f, speed = 0.30f, attackSpeed = 0.30f, armor = 60f, regen = 5f, sensing = false },
            new FormInfo { id = "sixPaths", order = 5, unlockMastery = 36, baseDrain = 14f, damage = 0.90f, speed = 0f, attackSpeed = 0.25f, armor = 80f, regen = 8f, sensing = true }
        };
    }
}
