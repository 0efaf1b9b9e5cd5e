// Stand-in for Risk of Rain 2 (RoR2.ContentManagement: content packs, providers, loading), written for this project from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public partial class NamedAssetCollection<TAsset> : IEnumerable<TAsset>
    {
        readonly List<TAsset> assets = new List<TAsset>();
        public int Length => assets.Count;
        public int Count => assets.Count;
        public TAsset this[int i] => assets[i];
        public void Add(TAsset[] newAssets) { foreach (var a in newAssets) if (a != null && !assets.Contains(a)) assets.Add(a); }
        public void Clear() => assets.Clear();
        public void CopyFrom(NamedAssetCollection<TAsset> src) { assets.Clear(); assets.AddRange(src.assets); }
        public TAsset[] ToArray() => assets.ToArray();
        public IEnumerator<TAsset> GetEnumerator() => assets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => assets.GetEnumerator();
    }

    public partial class ContentPack
    {
        public string identifier { get; set; }
        public NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<GameObject> masterPrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<GameObject> gameModePrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<GameObject> networkedObjectPrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();
        public NamedAssetCollection<ItemDef> itemDefs = new NamedAssetCollection<ItemDef>();
        public NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public NamedAssetCollection<EliteDef> eliteDefs = new NamedAssetCollection<EliteDef>();
        public NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();
        public NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            dest.bodyPrefabs.CopyFrom(src.bodyPrefabs);
            dest.masterPrefabs.CopyFrom(src.masterPrefabs);
            dest.projectilePrefabs.CopyFrom(src.projectilePrefabs);
            dest.gameModePrefabs.CopyFrom(src.gameModePrefabs);
            dest.networkedObjectPrefabs.CopyFrom(src.networkedObjectPrefabs);
            dest.skillDefs.CopyFrom(src.skillDefs);
            dest.skillFamilies.CopyFrom(src.skillFamilies);
            dest.survivorDefs.CopyFrom(src.survivorDefs);
            dest.unlockableDefs.CopyFrom(src.unlockableDefs);
            dest.itemDefs.CopyFrom(src.itemDefs);
            dest.buffDefs.CopyFrom(src.buffDefs);
            dest.eliteDefs.CopyFrom(src.eliteDefs);
            dest.effectDefs.CopyFrom(src.effectDefs);
            dest.networkSoundEventDefs.CopyFrom(src.networkSoundEventDefs);
            dest.entityStateTypes.CopyFrom(src.entityStateTypes);
        }
    }

    public partial class LoadStaticContentAsyncArgs
    {
        public float progress;
        public void ReportProgress(float p) => progress = p;
    }

    public partial class GetContentPackAsyncArgs
    {
        public ContentPack output;
        public int retriesRemaining;
        public float progress;
        public void ReportProgress(float p) => progress = p;
    }

    public partial class FinalizeAsyncArgs
    {
        public float progress;
        public void ReportProgress(float p) => progress = p;
    }

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public static partial class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
        public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);
        public static event CollectContentPackProvidersDelegate collectContentPackProviders;

        public static readonly List<ContentPack> StandInPacks = new List<ContentPack>();

        public static IEnumerable<GameObject> bodyPrefabs { get { foreach (var p in StandInPacks) foreach (var b in p.bodyPrefabs) yield return b; } }
        public static IEnumerable<SurvivorDef> survivorDefs { get { foreach (var p in StandInPacks) foreach (var s in p.survivorDefs) yield return s; } }

        /// <summary>
        /// Unlike the game's loader, which runs the providers as coroutines over many frames, this
        /// runs them all inside one call. It does every static load first, then builds every pack,
        /// then runs every finalizer. Each args object starts fresh, so retriesRemaining stays 0,
        /// and no reported progress is ever read.
        /// </summary>
        public static void StandInLoadAll()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(p => { if (p != null) providers.Add(p); });
            foreach (var p in providers) RunToEnd(p.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            var packs = new List<ContentPack>();
            foreach (var p in providers)
            {
                var pack = new ContentPack { identifier = p.identifier };
                RunToEnd(p.GenerateContentPackAsync(new GetContentPackAsyncArgs { output = pack }));
                packs.Add(pack);
            }
            foreach (var pack in packs)
            {
                StandInPacks.Add(pack);
                foreach (var d in pack.buffDefs) BuffCatalog.StandInRegister(d);
                foreach (var d in pack.itemDefs) ItemCatalog.StandInRegister(d);
                foreach (var b in pack.bodyPrefabs) BodyCatalog.StandInRegister(b);
                foreach (var m in pack.masterPrefabs) MasterCatalog.StandInRegister(m);
                foreach (var s in pack.survivorDefs) SurvivorCatalog.StandInRegister(s);
                foreach (var e in pack.effectDefs) EffectCatalog.StandInRegister(e);
                foreach (var n in pack.networkSoundEventDefs) NetworkSoundEventCatalog.StandInRegister(n);
                foreach (var u in pack.unlockableDefs) if (u && string.IsNullOrEmpty(u.cachedName)) u.cachedName = u.name;
            }
            foreach (var p in providers) RunToEnd(p.FinalizeAsync(new FinalizeAsyncArgs()));
            RoR2Application.StandInLoaded();
        }

        static void RunToEnd(IEnumerator e)
        {
            if (e == null) return;
            var stack = new Stack<IEnumerator>();
            stack.Push(e);
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                // Only a yielded IEnumerator is run as a nested step. Any other yielded value,
                // such as a WaitForSeconds or an AsyncOperation, counts as one step and is passed
                // over at once, whereas Unity's coroutine runner waits on it.
                if (top.Current is IEnumerator inner) stack.Push(inner);
            }
        }
    }
}
