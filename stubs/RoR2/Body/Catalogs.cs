// Stand-in for Risk of Rain 2 (body, master, survivor, sound and effect catalogs; survivor, unlockable and achievement definitions), written for this project from its callers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static partial class BodyCatalog
    {
        static readonly List<GameObject> prefabs = new List<GameObject>();
        public static int bodyCount => prefabs.Count;
        public static IEnumerable<GameObject> allBodyPrefabs => prefabs;
        public static GameObject GetBodyPrefab(BodyIndex i) => i >= 0 && (int)i < prefabs.Count ? prefabs[(int)i] : null;
        public static CharacterBody GetBodyPrefabBodyComponent(BodyIndex i) { var p = GetBodyPrefab(i); return p ? p.GetComponent<CharacterBody>() : null; }
        public static string GetBodyName(BodyIndex i) { var p = GetBodyPrefab(i); return p ? p.name : null; }
        public static BodyIndex FindBodyIndex(string bodyName)
        {
            for (int i = 0; i < prefabs.Count; i++) if (prefabs[i] && prefabs[i].name == bodyName) return (BodyIndex)i;
            return BodyIndex.None;
        }
        public static BodyIndex FindBodyIndex(GameObject bodyObject)
        {
            if (!bodyObject) return BodyIndex.None;
            int i = prefabs.IndexOf(bodyObject);
            if (i >= 0) return (BodyIndex)i;
            var b = bodyObject.GetComponent<CharacterBody>();
            if (b && !bodyObject.isPrefab && b.bodyIndex != BodyIndex.None) return b.bodyIndex;
            return FindBodyIndex(bodyObject.name.Replace("(Clone)", ""));
        }
        public static BodyIndex FindBodyIndex(CharacterBody body) => body ? FindBodyIndex(body.gameObject) : BodyIndex.None;
        public static GameObject FindBodyPrefab(string bodyName) => GetBodyPrefab(FindBodyIndex(bodyName));
        public static GameObject FindBodyPrefab(CharacterBody body) => GetBodyPrefab(FindBodyIndex(body));

        public static BodyIndex StandInRegister(GameObject prefab)
        {
            if (!prefab) return BodyIndex.None;
            int i = prefabs.IndexOf(prefab);
            if (i < 0) { i = prefabs.Count; prefabs.Add(prefab); }
            var b = prefab.GetComponent<CharacterBody>();
            if (b) b.bodyIndex = (BodyIndex)i;
            return (BodyIndex)i;
        }
    }

    public static partial class MasterCatalog
    {
        static readonly List<GameObject> prefabs = new List<GameObject>();
        public static IEnumerable<GameObject> allMasters => prefabs;
        public static GameObject FindMasterPrefab(string name) { foreach (var p in prefabs) if (p && p.name == name) return p; return null; }
        public static void StandInRegister(GameObject prefab) { if (prefab && !prefabs.Contains(prefab)) prefabs.Add(prefab); }
    }

    public enum SurvivorIndex { None = -1 }

    public partial class SurvivorDef : ScriptableObject
    {
        public SurvivorIndex survivorIndex = SurvivorIndex.None;
        public string cachedName, displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor = Color.white;
        public UnlockableDef unlockableDef;
        public float desiredSortPosition;
        public bool hidden;
    }

    public static partial class SurvivorCatalog
    {
        static readonly List<SurvivorDef> defs = new List<SurvivorDef>();
        public static IEnumerable<SurvivorDef> allSurvivorDefs => defs;
        /// <summary>
        /// Gives registration order here. RoR2 sorts survivors by desiredSortPosition.
        /// </summary>
        public static IEnumerable<SurvivorDef> orderedSurvivorDefs => defs;
        public static int survivorCount => defs.Count;
        public static SurvivorDef GetSurvivorDef(SurvivorIndex i) => i >= 0 && (int)i < defs.Count ? defs[(int)i] : null;
        public static SurvivorDef FindSurvivorDef(string name) { foreach (var d in defs) if (d && (d.cachedName == name || d.name == name)) return d; return null; }
        public static SurvivorIndex GetSurvivorIndexFromBodyIndex(BodyIndex b)
        {
            if (b == BodyIndex.None) return SurvivorIndex.None;
            foreach (var d in defs) if (d && d.bodyPrefab && BodyCatalog.FindBodyIndex(d.bodyPrefab) == b) return d.survivorIndex;
            return SurvivorIndex.None;
        }
        public static SurvivorDef FindSurvivorDefFromBody(GameObject body) => GetSurvivorDef(GetSurvivorIndexFromBodyIndex(BodyCatalog.FindBodyIndex(body)));
        public static void StandInRegister(SurvivorDef d)
        {
            if (!d || defs.Contains(d)) return;
            d.survivorIndex = (SurvivorIndex)defs.Count;
            defs.Add(d);
            if (d.bodyPrefab && BodyCatalog.FindBodyIndex(d.bodyPrefab) == BodyIndex.None) BodyCatalog.StandInRegister(d.bodyPrefab);
        }
    }

    public enum UnlockableIndex { None = -1 }

    public partial class UnlockableDef : ScriptableObject
    {
        public UnlockableIndex index = UnlockableIndex.None;
        public string cachedName, nameToken;
        public Sprite achievementIcon;
        public bool hidden;
        public Func<string> getHowToUnlockString, getUnlockedString;
    }

    public partial class AchievementDef
    {
        public string identifier, unlockableRewardIdentifier, prerequisiteAchievementIdentifier, nameToken, descriptionToken;
        public Type type, serverTrackerType;
        public Sprite achievementIcon;
        public static string GetNameToken(string id) => "ACHIEVEMENT_" + id.ToUpperInvariant() + "_NAME";
        public static string GetDescriptionToken(string id) => "ACHIEVEMENT_" + id.ToUpperInvariant() + "_DESCRIPTION";
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class RegisterAchievementAttribute : Attribute
    {
        public readonly string identifier, unlockableRewardIdentifier, prerequisiteAchievementIdentifier;
        public readonly uint lunarCoinReward;
        public readonly Type serverTrackerType;
        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier, uint lunarCoinReward = 5u, Type serverTrackerType = null)
        {
            this.identifier = identifier;
            this.unlockableRewardIdentifier = unlockableRewardIdentifier;
            this.prerequisiteAchievementIdentifier = prerequisiteAchievementIdentifier;
            this.lunarCoinReward = lunarCoinReward;
            this.serverTrackerType = serverTrackerType;
        }
    }

    public abstract partial class BaseAchievement
    {
        public AchievementDef achievementDef;
        public bool granted { get; private set; }
        public LocalUser localUser;
        public virtual void OnInstall() { }
        public virtual void OnUninstall() { }
        public virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;
        /// <summary>
        /// Here Grant only sets the flag. In RoR2, granting goes through the local user's
        /// achievement handling, which awards the achievement and its unlockable.
        /// </summary>
        public void Grant() => granted = true;
    }

    public enum NetworkSoundEventIndex { Invalid = -1 }

    public partial class NetworkSoundEventDef : ScriptableObject
    {
        public NetworkSoundEventIndex index = NetworkSoundEventIndex.Invalid;
        public string eventName;
        public uint akId;
    }

    public static partial class NetworkSoundEventCatalog
    {
        static readonly List<NetworkSoundEventDef> defs = new List<NetworkSoundEventDef>();
        public static NetworkSoundEventDef GetNetworkSoundEventDef(NetworkSoundEventIndex i) => i >= 0 && (int)i < defs.Count ? defs[(int)i] : null;
        public static NetworkSoundEventIndex FindNetworkSoundEventIndex(string eventName) { foreach (var d in defs) if (d.eventName == eventName) return d.index; return NetworkSoundEventIndex.Invalid; }
        public static void StandInRegister(NetworkSoundEventDef d) { if (d && !defs.Contains(d)) { d.index = (NetworkSoundEventIndex)defs.Count; defs.Add(d); } }
    }

    public static partial class EffectCatalog
    {
        static readonly List<EffectDef> defs = new List<EffectDef>();
        public static int effectCount => defs.Count;
        public static EffectDef GetEffectDef(EffectIndex i) => i >= 0 && (int)i < defs.Count ? defs[(int)i] : null;
        public static EffectIndex FindEffectIndexFromPrefab(GameObject prefab) { foreach (var d in defs) if (d.prefab == prefab) return d.index; return EffectIndex.Invalid; }
        public static void StandInRegister(EffectDef d)
        {
            if (d == null || defs.Contains(d)) return;
            d.index = (EffectIndex)defs.Count;
            defs.Add(d);
            var ec = d.prefabEffectComponent;
            if (ec) ec.effectIndex = d.index;
        }
    }
}

namespace RoR2.Audio
{
    public static partial class EntitySoundManager
    {
        public static readonly List<string> StandInPlayed = new List<string>();
        /// <summary>
        /// Only the event name is recorded here. No sound plays and no network message is sent,
        /// unlike RoR2, which has the event played for clients; EmitSoundLocal below records in the
        /// same way.
        /// </summary>
        public static void EmitSoundServer(NetworkSoundEventIndex index, GameObject go)
        {
            var d = NetworkSoundEventCatalog.GetNetworkSoundEventDef(index);
            if (d) StandInPlayed.Add(d.eventName);
        }
        public static void EmitSoundLocal(NetworkSoundEventIndex index, GameObject go) => EmitSoundServer(index, go);
    }
}
