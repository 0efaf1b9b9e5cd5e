/*
 * Loads the mod's materials from its bundle and puts them on the game's standard shader
 * (HGStandard), which keeps the values the two shaders share (textures, colour), so the callers
 * can set that shader's keywords and properties. Each material is prepared once and shared by
 * name.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace NarutoMod.Modules
{
    public static class Materials
    {
        private static readonly Dictionary<string, Material> cachedMaterials = new Dictionary<string, Material>();
        private static Shader hgStandard;

        public static Material LoadMaterial(AssetBundle assetBundle, string materialName)
        {
            if (cachedMaterials.TryGetValue(materialName, out Material cached)) return cached;

            Material material = assetBundle.LoadAsset<Material>(materialName);
            if (!material)
            {
                Log.Warning("material " + materialName + " missing from the bundle");
                return null;
            }

            if (!hgStandard) hgStandard = LegacyResourcesAPI.Load<Shader>("Shaders/Deferred/HGStandard");
            material.shader = hgStandard;

            cachedMaterials[materialName] = material;
            return material;
        }
    }
}
