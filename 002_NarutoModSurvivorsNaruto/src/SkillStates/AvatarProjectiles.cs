/*
 * Builds the Avatar-form projectile prefabs by cloning the base Tailed Beast Ball and
 * Rasenshuriken prefabs and ghosts, raising their size multipliers and colliders, and registering
 * each clone with Content. The static fields stay null when the base prefabs are absent, and the
 * skill states check them before launching. Init must therefore run after the base prefabs exist.
 */
using NarutoMod.Modules;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    /// <summary>The Avatar-form projectiles: bigger clones of the base ones. The tailed-beast bomb reuses the base Tailed Beast Ball projectile and ghost; the Rasenshuriken keeps its own model in three variants (plain, Yin purple, Yang white).</summary>
    internal static class AvatarProjectiles
    {
        public static GameObject tbb, rs, yin, yang;

        public static void Init()
        {
            // Both multipliers are floored at 1, so the Avatar versions are never smaller than the
            // base ones.
            float tbbMult = Mathf.Max(1f, NarutoTuning.AvatarBombScale.Value);
            float rsMult = Mathf.Max(1f, NarutoTuning.AvatarRsScale.Value);

            // the mid-air bomb is the base projectile and ghost (FormFx.tbbProjectile/tbbGhost): clone it bigger
            if (FormFx.tbbProjectile && FormFx.tbbGhost)
            {
                // Ghosts are cloned without network registration and projectiles with it, and each
                // projectile clone points at its own new ghost, leaving the base projectile's
                // ghost untouched.
                var ghost = PrefabAPI.InstantiateClone(FormFx.tbbGhost, "NarutoAvatarTbbGhost", false);
                var gs = ghost.GetComponent<FormFx.TbbGhostSize>(); if (gs) gs.sizeMult = tbbMult;
                tbb = PrefabAPI.InstantiateClone(FormFx.tbbProjectile, "NarutoAvatarTbbProjectile", true);
                var c = tbb.GetComponent<ProjectileController>(); if (c) c.ghostPrefab = ghost;
                var dp = tbb.GetComponent<FormFx.TbbProjectile>(); if (dp) dp.sizeMult = tbbMult;
                // The collider grows more slowly than the visual: a multiplier of 2 gives a radius
                // 1.2 times the base.
                var sc = tbb.GetComponent<SphereCollider>(); if (sc) sc.radius *= tbbMult * 0.6f;
                Content.AddProjectilePrefab(tbb);
            }

            rs = MakeRs("NarutoAvatarRasenshuriken", rsMult, null);
            yin = MakeRs("NarutoAvatarYinRasenshuriken", rsMult, KuramaYinYangRasenshuriken.YinTint);
            yang = MakeRs("NarutoAvatarYangRasenshuriken", rsMult, KuramaYinYangRasenshuriken.YangTint);

            // yin and yang are not checked here because they are null exactly when rs is; all
            // three need the same base prefabs.
            if (!tbb || !rs) Log.Warning("Kurama Avatar projectiles missing (base Tailed Beast Ball / Rasenshuriken not built)");
        }

        private static GameObject MakeRs(string name, float scale, Color? tint)
        {
            if (!RasenshurikenVisuals.projectilePrefab || !RasenshurikenVisuals.ghostPrefab) return null;
            var ghost = PrefabAPI.InstantiateClone(RasenshurikenVisuals.ghostPrefab, name + "Ghost", false);
            ghost.transform.localScale *= scale;
            // The plain variant passes null and keeps the base ghost's colours.
            if (tint.HasValue)
                foreach (var spin in ghost.GetComponentsInChildren<ChakraModelSpin>(true)) spin.tint = tint.Value;
            var p = PrefabAPI.InstantiateClone(RasenshurikenVisuals.projectilePrefab, name + "Projectile", true);
            var ctrl = p.GetComponent<ProjectileController>(); if (ctrl) ctrl.ghostPrefab = ghost;
            var rp = p.GetComponent<RasenshurikenProjectile>(); if (rp) rp.sizeMult = scale;
            var sc = p.GetComponent<SphereCollider>(); if (sc) sc.radius *= scale * 0.6f;   // the collider scales with the ball
            Content.AddProjectilePrefab(p);
            return p;
        }
    }
}
