// Stand-in for Risk of Rain 2 (CharacterMaster, teams, inventory, minions, summons, loadouts), written for this project from its callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>
    /// Models teams, item and pickup catalogs, inventories, loadouts and character masters. A
    /// master instantiates its body prefab, applies the stored loadout, fills health, and reports
    /// body start, death and destruction. MasterSummon builds a master, sets its team, owner, items
    /// and loadout, then spawns its body.
    /// </summary>
    public enum TeamIndex : sbyte { None = -1, Neutral = 0, Player = 1, Monster = 2, Lunar = 3, Void = 4, Count = 5 }

    public partial struct TeamMask
    {
        public byte a;
        public static readonly TeamMask none = default;
        public static readonly TeamMask all = new TeamMask { a = 31 };
        public static readonly TeamMask allButNeutral = AllExcept(TeamIndex.Neutral);
        public bool HasTeam(TeamIndex t) => t >= 0 && t < TeamIndex.Count && (a & (1 << (int)t)) != 0;
        public void AddTeam(TeamIndex t) { if (t >= 0 && t < TeamIndex.Count) a |= (byte)(1 << (int)t); }
        public void RemoveTeam(TeamIndex t) { if (t >= 0 && t < TeamIndex.Count) a &= (byte)~(1 << (int)t); }
        public static TeamMask AllExcept(TeamIndex t) { var m = all; m.RemoveTeam(t); return m; }
        public static TeamMask GetEnemyTeams(TeamIndex t) { var m = AllExcept(t); m.RemoveTeam(TeamIndex.Neutral); return m; }
    }

    public partial class TeamComponent : MonoBehaviour
    {
        public bool hideAllyCardDisplay;
        TeamIndex _teamIndex = TeamIndex.None;
        public TeamIndex teamIndex { get => _teamIndex; set => _teamIndex = value; }
        public CharacterBody body => GetComponent<CharacterBody>();
    }

    public enum ItemIndex { None = -1 }
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier, VoidTier1, VoidTier2, VoidTier3, VoidBoss }
    public enum EquipmentIndex { None = -1 }

    public partial class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public ItemTier tier = ItemTier.NoTier;
        public bool hidden;
        public string nameToken;
        public GameObject pickupModelPrefab;
        public Sprite pickupIconSprite;
    }

    public static partial class ItemCatalog
    {
        static readonly List<ItemDef> defs = new List<ItemDef>();
        public static IEnumerable<ItemDef> allItemDefs => defs;
        public static int itemCount => defs.Count;
        public static ItemDef GetItemDef(ItemIndex i) => i >= 0 && (int)i < defs.Count ? defs[(int)i] : null;
        public static void StandInRegister(ItemDef d) { if (d && !defs.Contains(d)) { d.itemIndex = (ItemIndex)defs.Count; defs.Add(d); } }
    }

    public partial struct PickupIndex
    {
        public int value;
        public PickupIndex(int value) { this.value = value; }
        public static readonly PickupIndex none = new PickupIndex(-1);
        public bool isValid => value >= 0;
        public static bool operator ==(PickupIndex a, PickupIndex b) => a.value == b.value;
        public static bool operator !=(PickupIndex a, PickupIndex b) => a.value != b.value;
        public override bool Equals(object o) => o is PickupIndex p && p.value == value;
        public override int GetHashCode() => value;
    }

    public partial class PickupDef
    {
        public PickupIndex pickupIndex;
        public ItemIndex itemIndex = ItemIndex.None;
        public string nameToken;
        public Color baseColor = Color.white;
        public GameObject displayPrefab;
        public UnityEngine.AddressableAssets.AssetReferenceGameObject displayPrefabReference;
    }

    public static partial class PickupCatalog
    {
        public static int pickupCount => ItemCatalog.itemCount;
        /// <summary>
        /// Pickup indices equal item indices in this stub, so equipment and other pickups have no
        /// index, unlike the real catalog.
        /// </summary>
        public static PickupIndex FindPickupIndex(ItemIndex i) => i == ItemIndex.None ? PickupIndex.none : new PickupIndex((int)i);
        public static PickupDef GetPickupDef(PickupIndex p)
        {
            var d = ItemCatalog.GetItemDef((ItemIndex)p.value);
            return d ? new PickupDef { pickupIndex = p, itemIndex = d.itemIndex, nameToken = d.nameToken, displayPrefab = d.pickupModelPrefab } : null;
        }
    }

    public partial class GenericPickupController : MonoBehaviour
    {
        public PickupIndex pickupIndex = PickupIndex.none;
    }

    public partial class Inventory : NetworkBehaviour
    {
        readonly Dictionary<ItemIndex, int> items = new Dictionary<ItemIndex, int>();
        public EquipmentIndex currentEquipmentIndex = EquipmentIndex.None;
        public event Action onInventoryChanged;
        public int GetItemCount(ItemIndex i) => items.TryGetValue(i, out int n) ? n : 0;
        public int GetItemCount(ItemDef d) => d ? GetItemCount(d.itemIndex) : 0;
        public void GiveItem(ItemIndex i, int count = 1)
        {
            if (i == ItemIndex.None) return;
            int n = Mathf.Max(0, GetItemCount(i) + count);
            if (n == 0) items.Remove(i); else items[i] = n;
            onInventoryChanged?.Invoke();
        }
        public void GiveItem(ItemDef d, int count = 1) { if (d) GiveItem(d.itemIndex, count); }
        public void RemoveItem(ItemIndex i, int count = 1) => GiveItem(i, -count);
        public void CopyItemsFrom(Inventory other)
        {
            items.Clear();
            if (other) foreach (var kv in other.items) items[kv.Key] = kv.Value;
            onInventoryChanged?.Invoke();
        }
    }

    public partial class MinionOwnership : NetworkBehaviour
    {
        public CharacterMaster ownerMaster { get; private set; }
        public NetworkInstanceId ownerMasterId => ownerMaster ? ownerMaster.netId : NetworkInstanceId.Invalid;
        public void SetOwner(CharacterMaster newOwner) => ownerMaster = newOwner;
    }

    public partial class Loadout
    {
        public partial class BodyLoadoutManager
        {
            readonly Dictionary<(BodyIndex, int), uint> variants = new Dictionary<(BodyIndex, int), uint>();
            readonly Dictionary<BodyIndex, uint> skins = new Dictionary<BodyIndex, uint>();
            public uint GetSkillVariant(BodyIndex body, int slot) => variants.TryGetValue((body, slot), out uint v) ? v : 0u;
            public void SetSkillVariant(BodyIndex body, int slot, uint variant) => variants[(body, slot)] = variant;
            public uint GetSkinIndex(BodyIndex body) => skins.TryGetValue(body, out uint v) ? v : 0u;
            public void SetSkinIndex(BodyIndex body, uint skin) => skins[body] = skin;
            public void Copy(BodyLoadoutManager dst)
            {
                dst.variants.Clear(); dst.skins.Clear();
                foreach (var kv in variants) dst.variants[kv.Key] = kv.Value;
                foreach (var kv in skins) dst.skins[kv.Key] = kv.Value;
            }
        }
        public readonly BodyLoadoutManager bodyLoadoutManager = new BodyLoadoutManager();
        public void Copy(Loadout dst) => bodyLoadoutManager.Copy(dst.bodyLoadoutManager);
    }

    public partial class CharacterMaster : NetworkBehaviour
    {
        static readonly List<CharacterMaster> instancesList = new List<CharacterMaster>();
        public static readonly ReadOnlyCollection<CharacterMaster> readOnlyInstancesList = instancesList.AsReadOnly();

        public GameObject bodyPrefab;
        public bool destroyOnBodyDeath, isBoss, preventGameOver = true;
        public uint money;
        TeamIndex _teamIndex = TeamIndex.Neutral;
        [NonSerialized] public Loadout loadout = new Loadout();
        GameObject bodyInstanceObject;

        public event Action<CharacterBody> onBodyStart, onBodyDeath, onBodyDestroyed;

        public TeamIndex teamIndex
        {
            get => _teamIndex;
            set
            {
                _teamIndex = value;
                var b = GetBody();
                if (b && b.teamComponent) b.teamComponent.teamIndex = value;
            }
        }
        public Inventory inventory => GetComponent<Inventory>();
        public MinionOwnership minionOwnership => GetComponent<MinionOwnership>();
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();
        public bool hasBody => bodyInstanceObject;
        public bool lostBodyToDeath { get; private set; }

        void Awake() { if (loadout == null) loadout = new Loadout(); }
        void OnEnable() { if (!instancesList.Contains(this)) instancesList.Add(this); }
        void OnDisable() => instancesList.Remove(this);

        public CharacterBody GetBody() => bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;
        public GameObject GetBodyObject() => bodyInstanceObject ? bodyInstanceObject : null;

        /// <summary>
        /// Bodies are only instantiated here, not spawned over the network as the real server-side
        /// SpawnBody does.
        /// </summary>
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (!bodyPrefab) return null;
            if (bodyInstanceObject) return GetBody();
            var go = Instantiate(bodyPrefab, position, rotation);
            var body = go.GetComponent<CharacterBody>();
            bodyInstanceObject = go;
            lostBodyToDeath = false;
            if (!body) return null;
            body.masterObject = gameObject;
            if (body.teamComponent) body.teamComponent.teamIndex = _teamIndex;
            body.bodyIndex = BodyCatalog.FindBodyIndex(bodyPrefab);
            ApplyLoadout(body);
            body.RecalculateStats();
            if (body.healthComponent) body.healthComponent.health = body.maxHealth;
            var esm = EntityStateMachine.FindByCustomName(go, "Body");
            if (esm && body.preferredInitialStateType.stateType != null && esm.state == null)
                esm.initialStateType = body.preferredInitialStateType;
            onBodyStart?.Invoke(body);
            return body;
        }

        void ApplyLoadout(CharacterBody body)
        {
            var lm = loadout?.bodyLoadoutManager;
            if (lm == null) return;
            var skills = body.GetComponents<GenericSkill>();
            for (int i = 0; i < skills.Length; i++)
            {
                var s = skills[i];
                uint v = lm.GetSkillVariant(body.bodyIndex, i);
                if (!s || v == 0 || !s.skillFamily || v >= s.skillFamily.variants.Length) continue;
                s.SetBaseSkill(s.skillFamily.variants[v].skillDef);
            }
            var model = body.modelLocator ? body.modelLocator.modelTransform : null;
            var msc = model ? model.GetComponent<ModelSkinController>() : null;
            uint skin = lm.GetSkinIndex(body.bodyIndex);
            if (msc) msc.ApplySkin((int)skin);
        }

        public CharacterBody Respawn(Vector3 footPosition, Quaternion rotation, bool wasRevivedMidStage = false)
        {
            DestroyBody();
            float up = 0f;
            var cap = bodyPrefab ? bodyPrefab.GetComponent<CapsuleCollider>() : null;
            if (cap) up = cap.height * 0.5f - cap.center.y;
            return SpawnBody(footPosition + Vector3.up * up, rotation);
        }

        public void DestroyBody()
        {
            if (bodyInstanceObject) { var b = GetBody(); Destroy(bodyInstanceObject); onBodyDestroyed?.Invoke(b); }
            bodyInstanceObject = null;
        }

        public bool TryReviveOnBodyDeath(CharacterBody body) => On.RoR2.CharacterMaster.Call_TryReviveOnBodyDeath((s, b) => s.TryReviveImpl(b), this, body);

        /// <summary>
        /// Revival always fails in this stub, while the real master can revive a dead body through
        /// revival items.
        /// </summary>
        bool TryReviveImpl(CharacterBody body) => false;

        public void OnBodyDeath(CharacterBody body)
        {
            if (!body || body.gameObject != bodyInstanceObject) return;
            lostBodyToDeath = true;
            onBodyDeath?.Invoke(body);
            if (TryReviveOnBodyDeath(body)) return;
            if (destroyOnBodyDeath) Destroy(gameObject, 1f);
        }
    }

    public partial class MasterSummon
    {
        public GameObject masterPrefab, summonerBodyObject;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public bool ignoreTeamMemberLimit, useAmbientLevel = true;
        public TeamIndex? teamIndexOverride;
        public Loadout loadout;
        public Inventory inventoryToCopy;
        public Action<CharacterMaster> preSpawnSetupCallback;

        /// <summary>
        /// ignoreTeamMemberLimit and useAmbientLevel are ignored here, so no team cap is checked
        /// and no ambient level is given, unlike the real summon.
        /// </summary>
        public CharacterMaster Perform()
        {
            if (!masterPrefab) return null;
            var summoner = summonerBodyObject ? summonerBodyObject.GetComponent<CharacterBody>() : null;
            var go = UnityEngine.Object.Instantiate(masterPrefab, position, rotation);
            var m = go.GetComponent<CharacterMaster>();
            if (!m) { UnityEngine.Object.Destroy(go); return null; }
            var team = teamIndexOverride ?? (summoner && summoner.teamComponent ? summoner.teamComponent.teamIndex : m.teamIndex);
            m.teamIndex = team;
            var mo = m.minionOwnership;
            if (!mo) mo = go.AddComponent<MinionOwnership>();
            if (summoner && summoner.master) mo.SetOwner(summoner.master);
            if (inventoryToCopy && m.inventory) m.inventory.CopyItemsFrom(inventoryToCopy);
            if (loadout != null) loadout.Copy(m.loadout);
            preSpawnSetupCallback?.Invoke(m);
            m.SpawnBody(position, rotation);
            return m;
        }
    }
}
