/*
 * Loads assets: the mod's bundle (the file beside the plug-in), vanilla crosshairs, effects from
 * the bundle made ready for the effect manager and added to the content pack, projectile ghosts
 * from the bundle, and clones of vanilla projectiles (added to the content pack by the callers,
 * after they have reworked them).
 */
using System.IO;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace NarutoMod.Modules
{
    public static class Asset
    {
        internal static AssetBundle LoadAssetBundle(string bundleName)
        {
            string pluginFolder = Path.GetDirectoryName(typeof(Asset).Assembly.Location);
            return AssetBundle.LoadFromFile(Path.Combine(pluginFolder, bundleName));
        }

        public static GameObject LoadCrosshair(string crosshairName)
        {
            return LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + crosshairName + "Crosshair");
        }

        public static GameObject LoadEffect(AssetBundle assetBundle, string resourceName, bool parentToTransform = false)
        {
            return LoadEffect(assetBundle, resourceName, "", parentToTransform);
        }

        // null when the bundle has no such effect
        public static GameObject LoadEffect(AssetBundle assetBundle, string resourceName, string soundName, bool parentToTransform = false)
        {
            GameObject effect = assetBundle.LoadAsset<GameObject>(resourceName);
            if (!effect)
            {
                Log.Warning("effect " + resourceName + " missing from the bundle");
                return null;
            }

            VFXAttributes vfx = effect.GetComponent<VFXAttributes>();
            if (!vfx) vfx = effect.AddComponent<VFXAttributes>();
            vfx.vfxPriority = VFXAttributes.VFXPriority.Always;
            vfx.vfxIntensity = VFXAttributes.VFXIntensity.Medium;

            EffectComponent effectComponent = effect.GetComponent<EffectComponent>();
            if (!effectComponent) effectComponent = effect.AddComponent<EffectComponent>();
            effectComponent.applyScale = false;
            effectComponent.parentToReferencedTransform = parentToTransform;
            effectComponent.positionAtReferencedTransform = true;
            effectComponent.soundName = soundName;

            Content.CreateAndAddEffectDef(effect);
            return effect;
        }

        public static GameObject CreateProjectileGhostPrefab(AssetBundle assetBundle, string ghostName)
        {
            GameObject ghost = assetBundle.LoadAsset<GameObject>(ghostName);
            if (!ghost.GetComponent<ProjectileGhostController>()) ghost.AddComponent<ProjectileGhostController>();
            if (!ghost.GetComponent<VFXAttributes>()) ghost.AddComponent<VFXAttributes>();
            return ghost;
        }

        public static GameObject CloneProjectilePrefab(string prefabName, string newPrefabName)
        {
            return PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/" + prefabName), newPrefabName, true);
        }
    }
}
