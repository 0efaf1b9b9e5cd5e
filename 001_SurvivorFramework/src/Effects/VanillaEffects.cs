using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace SurvivorFramework.Effects
{
    /// <summary>
    /// Finds a vanilla effect prefab by a list of fallback paths, and spawns effects without
    /// caring whether one was found.
    /// </summary>
    public static class VanillaEffects
    {
        // by label, misses included (as null), so each label is looked up and reported once;
        // a prefab destroyed since is looked up again
        static readonly Dictionary<string, GameObject> found = new Dictionary<string, GameObject>();

        /// <summary>The first of the paths that loads, else null.</summary>
        public static GameObject Find(string label, params string[] paths)
        {
            GameObject prefab;
            if (found.TryGetValue(label, out prefab) && (prefab || (object)prefab == null))
            {
                return prefab;
            }
            foreach (string path in paths)
            {
                prefab = LegacyResourcesAPI.Load<GameObject>(path);
                if (prefab)
                {
                    break;
                }
            }
            if (!prefab)
            {
                Debug.LogWarning("[SurvivorFramework] no vanilla effect for " + label + ": " + string.Join(", ", paths));
            }
            found[label] = prefab;
            return prefab;
        }

        public static void Spawn(GameObject prefab, Vector3 origin, float scale, bool transmit)
        {
            if (!prefab)
            {
                return;
            }
            EffectManager.SpawnEffect(prefab, new EffectData { origin = origin, scale = scale }, transmit);
        }
    }
}
