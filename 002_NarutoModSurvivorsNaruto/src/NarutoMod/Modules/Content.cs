/*
 * Collects everything the mod adds to the game (bodies, masters, projectiles, survivor, skills,
 * states, buffs, effects, sound events, unlockables) in lists while the plug-in starts, and hands
 * them to the game as one content pack through ContentPacks, the provider the plug-in registers
 * with the content manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace NarutoMod.Modules
{
    /// <summary>
    /// The lists reach the game only when LoadStaticContentAsync copies them, so every Add must
    /// happen before the content manager loads content; anything added later never reaches the
    /// pack.
    /// </summary>
    public static class Content
    {
        internal static List<GameObject> bodyPrefabs = new List<GameObject>();
        internal static List<GameObject> masterPrefabs = new List<GameObject>();
        internal static List<GameObject> projectilePrefabs = new List<GameObject>();
        internal static List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        internal static List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();
        internal static List<SkillFamily> skillFamilies = new List<SkillFamily>();
        internal static List<SkillDef> skillDefs = new List<SkillDef>();
        internal static List<Type> entityStates = new List<Type>();
        internal static List<BuffDef> buffDefs = new List<BuffDef>();
        internal static List<EffectDef> effectDefs = new List<EffectDef>();
        internal static List<NetworkSoundEventDef> networkSoundEventDefs = new List<NetworkSoundEventDef>();

        /// <summary>
        /// No duplicate check: adding the same object twice puts it in the pack twice.
        /// </summary>
        public static void AddCharacterBodyPrefab(GameObject bodyPrefab) { bodyPrefabs.Add(bodyPrefab); }
        internal static void AddMasterPrefab(GameObject masterPrefab) { masterPrefabs.Add(masterPrefab); }
        public static void AddProjectilePrefab(GameObject projectilePrefab) { projectilePrefabs.Add(projectilePrefab); }
        internal static void AddSurvivorDef(SurvivorDef survivorDef) { survivorDefs.Add(survivorDef); }
        internal static void AddSkillFamily(SkillFamily skillFamily) { skillFamilies.Add(skillFamily); }
        internal static void AddSkillDef(SkillDef skillDef) { skillDefs.Add(skillDef); }
        public static void AddEntityState(Type entityState) { entityStates.Add(entityState); }

        /// <summary>
        /// The BuffDef is registered and handed back so the caller can keep the reference; buffName
        /// becomes the asset's name.
        /// </summary>
        public static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff)
        {
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.iconSprite = buffIcon;
            buffDefs.Add(buffDef);
            return buffDef;
        }

        /// <summary>
        /// Wraps the prefab in an EffectDef; Asset.LoadEffect calls this after preparing the
        /// prefab's VFXAttributes and EffectComponent.
        /// </summary>
        public static EffectDef CreateAndAddEffectDef(GameObject effectPrefab)
        {
            EffectDef effectDef = new EffectDef(effectPrefab);
            effectDefs.Add(effectDef);
            return effectDef;
        }

        /// <summary>
        /// eventName names the sound event; the def is registered and returned so callers can keep
        /// it.
        /// </summary>
        public static NetworkSoundEventDef CreateAndAddNetworkSoundEventDef(string eventName)
        {
            NetworkSoundEventDef soundEventDef = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            soundEventDef.eventName = eventName;
            networkSoundEventDefs.Add(soundEventDef);
            return soundEventDef;
        }
    }

    // the provider the game collects the mod's content pack from
    internal class ContentPacks : IContentPackProvider
    {
        /// <summary>
        /// One pack per provider, filled in LoadStaticContentAsync and copied out in
        /// GenerateContentPackAsync, which the content manager calls in that order.
        /// </summary>
        private readonly ContentPack contentPack = new ContentPack();

        /// <summary>
        /// Written onto the pack in LoadStaticContentAsync, so the pack carries the plug-in's
        /// MODUID.
        /// </summary>
        public string identifier => NarutoPlugin.MODUID;

        public void Initialize()
        {
            // The collection event hands over a callback; passing this to it registers the
            // provider, so Initialize must run before the game collects providers.
            ContentManager.collectContentPackProviders += addContentPackProvider => addContentPackProvider(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            contentPack.identifier = identifier;
            // ToArray snapshots each list at this moment; later changes to Content's lists do not
            // reach the pack.
            contentPack.bodyPrefabs.Add(Content.bodyPrefabs.ToArray());
            contentPack.masterPrefabs.Add(Content.masterPrefabs.ToArray());
            contentPack.projectilePrefabs.Add(Content.projectilePrefabs.ToArray());
            contentPack.survivorDefs.Add(Content.survivorDefs.ToArray());
            contentPack.unlockableDefs.Add(Content.unlockableDefs.ToArray());
            contentPack.skillFamilies.Add(Content.skillFamilies.ToArray());
            contentPack.skillDefs.Add(Content.skillDefs.ToArray());
            contentPack.entityStateTypes.Add(Content.entityStates.ToArray());
            contentPack.buffDefs.Add(Content.buffDefs.ToArray());
            contentPack.effectDefs.Add(Content.effectDefs.ToArray());
            contentPack.networkSoundEventDefs.Add(Content.networkSoundEventDefs.ToArray());
            // Everything was built during plug-in start, so loading finishes at once with full
            // progress.
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // Copies the pack's contents into the output the game reads from.
            ContentPack.Copy(contentPack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            // Nothing is left to finish, so progress is reported complete.
            args.ReportProgress(1f);
            yield break;
        }
    }
}
