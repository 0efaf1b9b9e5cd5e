// Stand-in for R2API (PrefabAPI: template clones kept out of the scene), written for this project from its callers.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API
{
    public static partial class PrefabAPI
    {
        public const string PluginGUID = "com.bepis.r2api.prefab";
        public static readonly List<GameObject> StandInNetworkPrefabs = new List<GameObject>();
        static GameObject holder;

        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            if (!holder)
            {
                holder = new GameObject("ModdedPrefabs");
                StandInHost.MarkPrefab(holder);
                holder.SetActive(false);
            }
            var copy = Object.Instantiate(g, holder.transform, false);
            StandInHost.MarkPrefab(copy);
            copy.transform.SetParent(null, false);
            copy.name = nameToSet;
            foreach (var ni in copy.GetComponentsInChildren<NetworkIdentity>(true)) ni.StandInMakePrefab();
            // With registerNetwork, the copy is only added to StandInNetworkPrefabs. Nothing here
            // registers it with UnityEngine.Networking for spawning.
            if (registerNetwork)
            {
                if (!copy.GetComponent<NetworkIdentity>()) copy.AddComponent<NetworkIdentity>();
                StandInNetworkPrefabs.Add(copy);
            }
            return copy;
        }
    }
}
