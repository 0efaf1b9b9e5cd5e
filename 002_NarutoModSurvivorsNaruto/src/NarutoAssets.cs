/*
 * Loads the character's effects, sound events and projectiles from an asset bundle and keeps them
 * in static fields for other code to read. Init stores the bundle, registers a sword-hit sound,
 * and builds effects before projectiles, because the bomb's impact effect is the explosion effect.
 * Both projectiles are cloned from a vanilla grenade, stripped of gravity and spin, and given new
 * impact behaviour. Speed, radius and lifetime come from ApplyKunaiTuning, which can be called
 * again later to push changed tuning values onto the existing prefabs.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using NarutoMod.Modules;
using SurvivorFramework.Effects;

namespace NarutoMod.Survivors.Naruto
{
    public static class NarutoAssets
    {
        public static GameObject swordSwingEffect;
        public static GameObject swordHitImpactEffect;
        public static GameObject bombExplosionEffect;

        public static NetworkSoundEventDef swordHitSoundEvent;

        public static GameObject bombProjectilePrefab;
        public static GameObject kunaiProjectilePrefab;

        /// <summary>
        /// The create methods load effect and ghost assets by name from this bundle, so Init must
        /// set it before they run.
        /// </summary>
        private static AssetBundle _assetBundle;

        public static void Init(AssetBundle assetBundle)
        {
            _assetBundle = assetBundle;

            swordHitSoundEvent = Content.CreateAndAddNetworkSoundEventDef("HenrySwordHit");

            CreateEffects();
            CreateProjectiles();
        }

        #region effects
        private static void CreateEffects() 
        {
            CreateBombExplosionEffect();
            swordSwingEffect = Modules.Asset.LoadEffect(_assetBundle, "HenrySwordSwingEffect", true);
            swordHitImpactEffect = Modules.Asset.LoadEffect(_assetBundle, "ImpactHenrySlash");
        }

        private static void CreateBombExplosionEffect()
        {
            bombExplosionEffect = Modules.Asset.LoadEffect(_assetBundle, "BombExplosionEffect", "HenryBombExplosion");

            if (!bombExplosionEffect) return;
            
            foreach (Renderer renderer in bombExplosionEffect.GetComponentsInChildren<Renderer>(true)) {
                Material mat = renderer.sharedMaterial;
                // A renderer counts as broken if its material or shader is missing or unsupported,
                // its shader is the error shader, its material has a default name, or its object
                // is named Shockwave.
                bool broken = mat == null || mat.shader == null || !mat.shader.isSupported
                              || mat.shader.name.Contains("InternalErrorShader")
                              || mat.name.StartsWith("Default-") || renderer.gameObject.name == "Shockwave";
                // The effect's root object is never disabled, even when its own renderer matches.
                if (broken && renderer.gameObject != bombExplosionEffect) {
                    ParticleSystem particles = renderer.GetComponent<ParticleSystem>();
                    // Emission is switched off as well, so the particle system stops emitting
                    // particles that the hidden renderer would have drawn.
                    if (particles) { var em = particles.emission; em.enabled = false; }
                    renderer.enabled = false;
                }
            }

            // Camera shake of amplitude 1 at 40 Hz for 0.5 s, decaying over time and reaching 200
            // units however the effect is scaled.
            ShakeEmitter shakeEmitter = bombExplosionEffect.AddComponent<ShakeEmitter>();
            shakeEmitter.amplitudeTimeDecay = true;
            shakeEmitter.duration = 0.5f;
            shakeEmitter.radius = 200f;
            shakeEmitter.scaleShakeRadiusWithLocalScale = false;

            shakeEmitter.wave = new Wave
            {
                amplitude = 1f,
                frequency = 40f,
                cycleOffset = 0f
            };
        }
        #endregion

        #region projectiles
        private static void CreateProjectiles() 
        {
            // The bomb is built first because the plain kunai falls back to the bomb's ghost
            // prefab.
            CreateBombProjectile();
            Content.AddProjectilePrefab(bombProjectilePrefab);
            CreateKunaiProjectile();
            Content.AddProjectilePrefab(kunaiProjectilePrefab);
        }

        private static void CreateBombProjectile()
        {
            bombProjectilePrefab = Modules.Asset.CloneProjectilePrefab("CommandoGrenadeProjectile", "NarutoKunaiProjectile");

            // remove their ProjectileImpactExplosion component and start from scratch
            Object.DestroyImmediate(bombProjectilePrefab.GetComponent<ProjectileImpactExplosion>());
            ProjectileImpactExplosion bombImpactExplosion = bombProjectilePrefab.AddComponent<ProjectileImpactExplosion>();
            // This radius of 0 is replaced with KunaiRadius when ApplyKunaiTuning runs at the end
            // of this method.
            bombImpactExplosion.blastRadius = 0f;
            bombImpactExplosion.blastDamageCoefficient = 1f;
            bombImpactExplosion.falloffModel = RoR2.BlastAttack.FalloffModel.None;
            // Explodes on first contact with an enemy or world geometry, or when its 4 s lifetime
            // runs out, and plays the separate sound when that lifetime expires.
            bombImpactExplosion.destroyOnEnemy = true;
            bombImpactExplosion.destroyOnWorld = true;
            bombImpactExplosion.lifetime = 4f;
            bombImpactExplosion.impactEffect = bombExplosionEffect;
            bombImpactExplosion.lifetimeExpiredSound = Content.CreateAndAddNetworkSoundEventDef("HenryBombExplosion");
            bombImpactExplosion.timerAfterImpact = false;

            // Gravity and the start-up torque are removed so the projectile flies straight and
            // does not spin.
            Rigidbody rigidbody = bombProjectilePrefab.GetComponent<Rigidbody>();
            if (rigidbody) rigidbody.useGravity = false;

            ApplyTorqueOnStart torque = bombProjectilePrefab.GetComponent<ApplyTorqueOnStart>();
            if (torque) Object.Destroy(torque);

            ProjectileController controller = bombProjectilePrefab.GetComponent<ProjectileController>();

            // Ghost choice in order: the bundle's NarutoKunaiGhost, then what VanillaEffects.Find
            // returns for the listed paths, then the bundle's HenryBombGhost; if none is found,
            // the grenade's own ghost stays.
            var kunaiGhost = _assetBundle.LoadAsset<GameObject>("NarutoKunaiGhost")
                                ? Modules.Asset.CreateProjectileGhostPrefab(_assetBundle, "NarutoKunaiGhost")
                                : VanillaEffects.Find("Kunai ghost", "Prefabs/ProjectileGhosts/Bandit2ShivGhostReal", "Prefabs/ProjectileGhosts/ArrowGhost", "Prefabs/ProjectileGhosts/FMJGhost");
            if (kunaiGhost) controller.ghostPrefab = kunaiGhost;
            else if (_assetBundle.LoadAsset<GameObject>("HenryBombGhost") != null)
                controller.ghostPrefab = Modules.Asset.CreateProjectileGhostPrefab(_assetBundle, "HenryBombGhost");

            controller.startSound = "";

            ClearGhostAddress(controller);
            // On the first Init the plain kunai does not exist yet, so this call tunes only the
            // bomb.
            ApplyKunaiTuning();
        }

        // Plain kunai: single-target impact, no explosion, with its own kunai ghost.
        private static void CreateKunaiProjectile()
        {
            kunaiProjectilePrefab = Modules.Asset.CloneProjectilePrefab("CommandoGrenadeProjectile", "NarutoPlainKunaiProjectile");

            Object.Destroy(kunaiProjectilePrefab.GetComponent<ProjectileImpactExplosion>());
            // Hits a single target instead of exploding, and is destroyed when it hits the world
            // or is no longer alive.
            var single = kunaiProjectilePrefab.AddComponent<ProjectileSingleTargetImpact>();
            single.destroyOnWorld = true;
            single.destroyWhenNotAlive = true;
            single.impactEffect = VanillaEffects.Find("Kunai hit spark", "Prefabs/Effects/ImpactEffects/HitsparkCommando", "Prefabs/Effects/HitsparkCommando", "Prefabs/Effects/ImpactEffects/Hitspark");

            Rigidbody rb = kunaiProjectilePrefab.GetComponent<Rigidbody>();
            if (rb) rb.useGravity = false;
            ApplyTorqueOnStart torque = kunaiProjectilePrefab.GetComponent<ApplyTorqueOnStart>();
            if (torque) Object.Destroy(torque);

            ProjectileController controller = kunaiProjectilePrefab.GetComponent<ProjectileController>();
            // If the bundle has no plain kunai ghost, it reuses whichever ghost the bomb ended up
            // with.
            controller.ghostPrefab = _assetBundle.LoadAsset<GameObject>("NarutoPlainKunaiGhost")
                ? Modules.Asset.CreateProjectileGhostPrefab(_assetBundle, "NarutoPlainKunaiGhost")
                : bombProjectilePrefab.GetComponent<ProjectileController>().ghostPrefab;
            controller.startSound = "";

            ClearGhostAddress(controller);
            // Runs again so the now-created plain kunai gets its speed and lifetime.
            ApplyKunaiTuning();
        }
        #endregion

        internal static void ClearGhostAddress(ProjectileController pc)
        {
            if (!pc) return;
            // The field is looked up by reflection, so if ProjectileController has no such public
            // field the method simply returns.
            var f = typeof(ProjectileController).GetField("ghostPrefabAddress");
            if (f == null) return;
            // The field is replaced with a new instance of its own type, built from an empty
            // string; any failure only logs a warning.
            try { f.SetValue(pc, System.Activator.CreateInstance(f.FieldType, "")); }
            catch (System.Exception e) { Log.Warning("ghost address clear failed: " + e.Message); }
        }

        // (Re)apply tunable stats to the kunai projectiles.
        public static void ApplyKunaiTuning()
        {
            if (kunaiProjectilePrefab)
            {
                // The plain kunai uses ThrowSpeed, while the bomb uses KunaiSpeed and KunaiRadius;
                // both get a 4 s lifetime, matching the bomb's impact lifetime.
                var p = kunaiProjectilePrefab.GetComponent<ProjectileSimple>();
                if (p) { p.desiredForwardSpeed = NarutoTuning.ThrowSpeed.Value; p.lifetime = 4f; }
            }
            if (!bombProjectilePrefab) return;
            var impact = bombProjectilePrefab.GetComponent<ProjectileImpactExplosion>();
            if (impact) impact.blastRadius = NarutoTuning.KunaiRadius.Value;
            var simple = bombProjectilePrefab.GetComponent<ProjectileSimple>();
            if (simple) { simple.desiredForwardSpeed = NarutoTuning.KunaiSpeed.Value; simple.lifetime = 4f; }
        }
    }
}
