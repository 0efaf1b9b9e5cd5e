/*
 * Builds the player-facing text for the Naruto survivor and registers each string with
 * Language.Add under a key made of NarutoSurvivor.NARUTO_PREFIX plus a fixed suffix. That text
 * covers the name, description, lore, outro lines, skin names, skill tooltips, avatar skills and
 * the mastery achievement. Numbers in the tooltips are read from NarutoTuning config entries and
 * turned into text through Pct, Dmg and Num, while key names come from configured shortcuts
 * through the local helper K. Several sentences appear only when their config toggle is on. The
 * strings are built once per call, so they reflect the config values at the moment Init or
 * AddNarutoTokens runs.
 */
using System;
using NarutoMod.Modules;

namespace NarutoMod.Survivors.Naruto {
    public static class NarutoTokens {
        /// <summary>
        /// Only forwards to AddNarutoTokens, so calling either public method produces the same
        /// registrations.
        /// </summary>
        public static void Init() {
            AddNarutoTokens();
        }

        /// <summary>
        /// Turns a damage coefficient into a percentage with at most one decimal place: 1.25 gives
        /// "125%", 0.0456 becomes 4.56 and prints as "4.6%", and a whole result drops the decimal
        /// point entirely.
        /// </summary>
        private static string Pct(float coefficient) {
            return string.Format("{0:0.#}%", coefficient * 100f);
        }

        /// <summary>
        /// Wraps the Pct text in the cIsDamage style tag and appends the word damage, so a
        /// coefficient of 2.5 becomes "250% damage" inside the style; callers therefore never add
        /// their own "damage" after it.
        /// </summary>
        private static string Dmg(float coefficient) {
            return "<style=cIsDamage>" + Pct(coefficient) + " damage</style>";
        }

        /// <summary>
        /// Formats a plain number with up to two decimals and no trailing zeros, used for chakra
        /// costs, seconds, metres and multipliers rather than percentages: 3 prints as "3", 1.5 as
        /// "1.5", 3.14159 as "3.14".
        /// </summary>
        private static string Num(float v) {
            return string.Format("{0:0.##}", v);
        }

        public static void AddNarutoTokens()
        {
            // Only the shortcut's MainKey goes into the label, so any modifier keys configured
            // with it do not appear in the text; the label is wrapped in the cIsUtility style.
            static string K(BepInEx.Configuration.ConfigEntry<BepInEx.Configuration.KeyboardShortcut> s)
                => "<style=cIsUtility>" + Survivors.Naruto.Components.NarutoCloneSkillIcon.KeyLabel(s.Value.MainKey) + "</style>";

            string prefix = NarutoSurvivor.NARUTO_PREFIX;

            // m1b is the finisher hit derived from the per-hit value: with M1HitDamage 1.5 and
            // M1FinisherMult 2 it is 3.0, which Dmg prints as "300% damage".
            float m1 = NarutoTuning.M1HitDamage.Value;
            float m1b = m1 * NarutoTuning.M1FinisherMult.Value;
            float rsBase = NarutoTuning.RasenganDamage.Value;
            float rsPerSecond = NarutoTuning.RasenganDamagePerChargeSecond.Value;
            // Called with null; the maximum charge time it returns is multiplied by the per-second
            // bonus to give the Rasengan's upper damage figure in its description.
            float rsMax = SkillStates.RasenganCharge.MaxChargeFor(null);
            string chakraKey = K(NarutoTuning.InputChakraCharge);
            string wheelKey = K(NarutoTuning.InputFormWheel);
            string ultKey = K(NarutoTuning.InputFormAbility);
            string cloneKey = K(NarutoTuning.InputCloneSummon);
            string cloneWheelKey = K(NarutoTuning.InputCloneWheel);
            string disguiseKey = K(NarutoTuning.InputDisguise);
            // Two line breaks make the blank line that separates the bullet points of the
            // character description.
            string nl2 = Environment.NewLine + Environment.NewLine;

            string desc = $"Naruto is a close-range brawler who fuels his jutsu with chakra.<color=#CCD3E0>" + nl2
                + $"< ! > Hold {chakraKey} to charge chakra when you run low." + nl2
                + $"< ! > Taijutsu ends in a knockback kick and works on the ground, in the air and on walls." + nl2
                + $"< ! > Hold Rasengan longer for a much bigger hit." + nl2
                + $"< ! > Hold {cloneKey} to summon shadow clones and {cloneWheelKey} to command them." + nl2
                + $"< ! > Mastery unlocks forms: tap {wheelKey} to transform." + nl2;

            Language.Add(prefix + "NAME", "Naruto");
            Language.Add(prefix + "DESCRIPTION", desc);
            Language.Add(prefix + "SUBTITLE", "Number One Knucklehead Ninja");
            Language.Add(prefix + "CLONE_NAME", "Shadow Clone");
            Language.Add(prefix + "CLONE_SUBTITLE", "Kage Bunshin");
            Language.Add(prefix + "LORE", "A ninja of the Hidden Leaf who never goes back on his word.");
            Language.Add(prefix + "OUTRO_FLAVOR", "..and so he left, still believing in his friends.");
            Language.Add(prefix + "OUTRO_FAILURE", "..and so he fell, his dream left unfinished.");
            Language.Add(prefix + "MASTERY_SKIN_NAME", "Alternate");
            Language.Add(prefix + "SKIN_DMG_NAME", "Battle Damaged");
            Language.Add(prefix + "SKIN_WRAP_NAME", "Final Battle");
            Language.Add(prefix + "SKIN_SAGE_NAME", "Sage Mode");

            Language.Add(prefix + "PASSIVE_NAME", "Will of the Leaf");
            Language.Add(prefix + "SHADOWCLONE_SKILL_NAME", "Shadow Clone Jutsu");
            // The :0 format rounds the per-clone chakra cost to a whole number, so a configured
            // 12.6 shows as 13.
            Language.Add(prefix + "SHADOWCLONE_SKILL_DESCRIPTION", $"Hold {cloneKey} to summon shadow clones, more the longer you hold (" +
                $"<style=cIsUtility>{NarutoTuning.CloneSummonCostPerClone.Value:0} chakra</style> each). " +
                $"Hold {cloneWheelKey} to command them.");

            // per-form technique lines
            Language.Add(prefix + "FORMTECH_NONE_NAME", "Form Technique");
            Language.Add(prefix + "FORMTECH_NONE_DESCRIPTION", "Transform to use your form's own technique.");
            Language.Add(prefix + "FORMTECH_NT_NAME", "Nine-Tails Rasengan");
            Language.Add(prefix + "FORMTECH_NT_DESCRIPTION", "Hold to form a Rasengan of <style=cIsHealth>Nine-Tails chakra</style>, release to drive it in. Hits like a <style=cIsDamage>fully charged Rasengan</style>.");
            Language.Add(prefix + "FORMTECH_SAGE_NAME", "Super Big Ball Rasengan");
            Language.Add(prefix + "FORMTECH_SAGE_DESCRIPTION", "Two <style=cIsUtility>shadow clones</style> help you form a " +
                "<style=cIsDamage>Super Big Ball Rasengan in each hand</style>. Release to drive both in.");
            Language.Add(prefix + "FORMTECH_TBB_NAME", "Tailed Beast Ball");
            Language.Add(prefix + "FORMTECH_TBB_DESCRIPTION", "Form a <style=cIsDamage>Tailed Beast Ball</style> in your hand. Release to <style=cIsUtility>flash</style> to the target and detonate it.");
            Language.Add(prefix + "FORMTECH_TBB2_NAME", "Tailed Beast Ball");
            Language.Add(prefix + "FORMTECH_TBB2_DESCRIPTION", "Form a full <style=cIsDamage>Tailed Beast Ball</style> above you, then release to hurl it for a <style=cIsDamage>huge explosion</style>.");
            Language.Add(prefix + "FORMTECH_SP_NAME", "Super Tailed Beast Rasenshuriken");
            Language.Add(prefix + "FORMTECH_SP_DESCRIPTION", "Eight <style=cIsUtility>shadow clones</style> form Rasenshuriken with you. Release: " +
                "<style=cIsDamage>all nine</style> fly at your crosshair.");

            // passive
            string passiveDesc = $"<style=cIsUtility>Chakra</style> powers your jutsu. Hold {chakraKey} to charge it " +
                              $"(you move slower while charging).\n\n" +
                              $"<style=cIsDamage>Forms</style>: mastery grows as you fight and unlocks Sage Mode, Kyuubi " +
                              $"Chakra Mode, Kurama Mode and Six Paths Sage Mode. Tap {wheelKey} to transform, hold it to " +
                              $"pick a form. Forms are stronger but drain chakra. In a form, hold {ultKey} for its own technique." +
                              (NarutoTuning.ReviveEnabled.Value ? $" The first time you would die, the " +
                              $"<style=cIsHealth>Nine-Tails</style> awakens and brings you back." : "") +
                              $"\n\n<style=cIsUtility>Shadow Clones</style>: hold {cloneKey} to summon. Hold " +
                              $"{cloneWheelKey} for the command wheel: click an order, right click to switch between " +
                              $"all clones and one at a time. Tap {cloneWheelKey} to repeat the selected order.\n\n" +
                              $"<style=cIsUtility>Transformation</style>: tap {disguiseKey} to disguise yourself as what's " +
                              $"under your crosshair. Attacking breaks it with a <style=cIsDamage>surprise hit</style>.\n\n" +
                              $"<style=cIsUtility>Ninja movement</style>: run on walls, ceilings and water. Hold jump " +
                              $"for a long leap." +
                              (NarutoTuning.FlightEnabled.Value ? " In Six Paths, double-tap jump to fly." : "") +
                              (NarutoTuning.BodyNoFallDamage.Value ? " No fall damage." : "");
            // passiveDesc, built just above, grows or shrinks with three toggles: the revive
            // sentence needs ReviveEnabled, the flight sentence needs FlightEnabled and the
            // fall-damage sentence needs BodyNoFallDamage; each toggle that is off adds an empty
            // string instead.
            Language.Add(prefix + "PASSIVE_DESCRIPTION", passiveDesc);

            // ------- PRIMARY -------
            Language.Add(prefix + "PRIMARY_SLASH_NAME", "Taijutsu");
            // The combo text quotes two figures, m1 for each regular hit and m1b for the closing
            // kick, while the chakra gain per hit goes through Pct so it carries no damage style.
            Language.Add(prefix + "PRIMARY_SLASH_DESCRIPTION",
                $"<style=cIsUtility>Agile.</style>A four-hit combo for {Dmg(m1)} per hit, ending in a flipping kick for {Dmg(m1b)} " +
                $"that knocks enemies back. Lunges at nearby enemies and works in the air and on walls. " +
                $"Each hit restores <style=cIsUtility>{Pct(NarutoTuning.M1ChakraLeech.Value)} chakra</style>.");

            // ------- SECONDARY -------
            Language.Add(prefix + "SECONDARY_RASENGAN_NAME", "Rasengan");
            // The upper figure is rsBase plus rsPerSecond times rsMax: a base of 4, 2 per second
            // and a 3 second maximum give 10, shown as "1000% damage".
            Language.Add(prefix + "SECONDARY_RASENGAN_DESCRIPTION",
                $"Costs <style=cIsUtility>{Num(NarutoTuning.RasenganCost.Value)} chakra</style>. " +
                $"Dash at an enemy and grind a Rasengan into it for {Dmg(rsBase)}. " +
                $"<style=cIsDamage>Hold</style> to grow it, up to {Dmg(rsBase + rsPerSecond * rsMax)}.");

            Language.Add(prefix + "SECONDARY_GUN_NAME", "Handgun");
            Language.Add(prefix + "SECONDARY_GUN_DESCRIPTION", $"<style=cIsUtility>Agile.</style>" +
                $"Fire a handgun for <style=cIsDamage>{419.99997f}% damage</style>.");

            // ------- UTILITY -------
            Language.Add(prefix + "UTILITY_DODGE_NAME", "Shunshin");
            // The cooldown sentence is left out when DodgeRecharge is zero or negative, so a dodge
            // configured with no recharge shows no cooldown at all.
            string rechargeNote = NarutoTuning.DodgeRecharge.Value > 0
                ? $" Cooldown {Num(NarutoTuning.DodgeRecharge.Value)}s." : "";
            // The invulnerability sentence appears only when DodgeInvulnerable is set, while the
            // chakra cost is always shown through Num.
            Language.Add(prefix + "UTILITY_DODGE_DESCRIPTION",
                $"Costs <style=cIsUtility>{Num(NarutoTuning.DodgeChakraCost.Value)} chakra</style>. Vanish and dash the way you're moving." +
                (NarutoTuning.DodgeInvulnerable.Value ? " <style=cIsUtility>Invulnerable</style> during the dash." : "") +
                rechargeNote);

            Language.Add(prefix + "UTILITY_SUBSTITUTION_NAME", "Substitution");
            Language.Add(prefix + "UTILITY_SUBSTITUTION_DESCRIPTION",
                $"Make a hand sign: the <style=cIsUtility>next hit you take is negated</style> " +
                $"and you swap with a log, reappearing nearby. Cooldown {Num(NarutoTuning.SubCooldown.Value)}s.");

            Language.Add(prefix + "UTILITY_ROLL_NAME", "Roll");
            Language.Add(prefix + "UTILITY_ROLL_DESCRIPTION", "Roll a short distance, gaining <style=cIsUtility>300 armor</style>. <style=cIsUtility>You cannot be hit during the roll.</style>");

            // ------- SPECIAL -------
            Language.Add(prefix + "SPECIAL_RASENSHURIKEN_NAME", "Rasenshuriken");
            // The per-hit range is two Dmg strings joined by a dash, running from
            // RasenshurikenTickDamageMin to RasenshurikenTickDamageMax.
            Language.Add(prefix + "SPECIAL_RASENSHURIKEN_DESCRIPTION",
                $"Costs <style=cIsUtility>{Num(NarutoTuning.RasenshurikenCost.Value)} chakra</style>. Hold to form it, release to throw. " +
                $"It bursts into a sphere of wind blades that hits everything inside <style=cIsDamage>repeatedly</style> " +
                $"for {Dmg(NarutoTuning.RasenshurikenTickDamageMin.Value)}-{Dmg(NarutoTuning.RasenshurikenTickDamageMax.Value)} per hit. " +
                $"Press again to detonate it early.");
            Language.Add(prefix + "SPECIAL_KUNAI_NAME", "Explosive Kunai");
            Language.Add(prefix + "SPECIAL_KUNAI_DESCRIPTION",
                $"Throw a kunai with an explosive tag. It explodes on impact " +
                $"for {Dmg(NarutoTuning.KunaiDamage.Value)} in a <style=cIsDamage>{Num(NarutoTuning.KunaiRadius.Value)}m</style> radius.");
            Language.Add(prefix + "SPECIAL_THROWKUNAI_NAME", "Kunai");
            // ThrowCharges is inserted with its default string form rather than through Num.
            Language.Add(prefix + "SPECIAL_THROWKUNAI_DESCRIPTION", $"Throw a kunai for {Dmg(NarutoTuning.ThrowDamage.Value)}. Holds <style=cIsUtility>{NarutoTuning.ThrowCharges.Value}</style> charges.");
            Language.Add(prefix + "SPECIAL_BOMB_NAME", "Bomb");
            Language.Add(prefix + "SPECIAL_BOMB_DESCRIPTION", $"Throw a bomb for <style=cIsDamage>{1600f}% damage</style>.");

            // ------- KURAMA AVATAR -------
            float claw = NarutoTuning.AvatarClawDamage.Value, rsMult = NarutoTuning.AvatarRsDamageMult.Value;
            Language.Add(prefix + "AVATAR_CLAW_NAME", "Kurama Claws");
            // The every-fourth-swipe figure uses a fixed 1.8 factor written here, not a
            // NarutoTuning value, so a claw value of 2 shows as 360%.
            Language.Add(prefix + "AVATAR_CLAW_DESCRIPTION", $"Hold to swipe with giant claws for {Dmg(claw)} per hit; every fourth swipe hits for {Dmg(claw * 1.8f)}.");
            Language.Add(prefix + "AVATAR_ROAR_NAME", "Roar");
            Language.Add(prefix + "AVATAR_ROAR_DESCRIPTION", $"Roar at everything in front for {Dmg(NarutoTuning.AvatarRoarDamage.Value)}, <style=cIsUtility>stunning</style> it.");
            Language.Add(prefix + "AVATAR_DASH_NAME", "Chakra Dash");
            Language.Add(prefix + "AVATAR_DASH_DESCRIPTION", $"Charge forward through enemies, hitting them repeatedly for {Dmg(NarutoTuning.AvatarDashDamage.Value)}.");
            Language.Add(prefix + "AVATAR_RASENSHURIKEN_NAME", "Giant Rasenshuriken");
            // Both ends of the range are the normal Rasenshuriken tick values scaled by
            // AvatarRsDamageMult: with min 0.5, max 1 and a multiplier of 3, the range is 150% to
            // 300% damage.
            Language.Add(prefix + "AVATAR_RASENSHURIKEN_DESCRIPTION", $"Hold to form a giant Rasenshuriken, release to throw it. Its wind blades hit " +
                $"<style=cIsDamage>repeatedly</style> for {Dmg(NarutoTuning.RasenshurikenTickDamageMin.Value * rsMult)}-{Dmg(NarutoTuning.RasenshurikenTickDamageMax.Value * rsMult)} per hit.");
            Language.Add(prefix + "AVATAR_BOMB_NAME", "Tailed Beast Bomb");
            // The multiplier is the product of two config values, printed through Num with no
            // percent sign: TbbDamageMult 3 and AvatarBombDamageMult 1.5 give "4.5x".
            Language.Add(prefix + "AVATAR_BOMB_DESCRIPTION", $"Hold to form a Tailed Beast Bomb, release to hurl it for a <style=cIsDamage>huge explosion</style> " +
                $"of up to {Num(NarutoTuning.TbbDamageMult.Value * NarutoTuning.AvatarBombDamageMult.Value)}x a fully charged Rasengan.");

            // The achievement keys come from the Tokens helpers applied to the prefix plus
            // masteryAchievement, instead of the prefix plus suffix pattern used for every entry
            // above.
            Language.Add(Tokens.GetAchievementNameToken(NarutoSurvivor.NARUTO_PREFIX + "masteryAchievement"), "Naruto: Mastery");
            Language.Add(Tokens.GetAchievementDescriptionToken(NarutoSurvivor.NARUTO_PREFIX + "masteryAchievement"), "As Naruto, beat the game or obliterate on Monsoon.");
        }
    }
}
