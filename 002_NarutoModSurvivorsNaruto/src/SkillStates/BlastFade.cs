/*
 * On its first Update it derives a lifetime from the rasenshuriken tick settings, caches the child
 * WindSpinner and ChakraModelSpin parts and records the full size. Every frame after that it eases
 * the scale up, pushes one shared alpha into all cached parts, and destroys the object when the
 * lifetime ends.
 */
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using EntityStates;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    public class BlastFade : UnityEngine.MonoBehaviour
    {
        float age;
        float duration;

        WindSpinner[] parts;
        ChakraModelSpin[] discs;
        private UnityEngine.Vector3 full;
        private bool started;

        void Update()
        {
            if (!started)
            {
                started = true;
                // The extra 0.35s is the fade tail, so the blast stays fully visible for the whole
                // tick run; for example, 4 ticks at 0.25s live 1.35s.
                duration = NarutoTuning.RasenshurikenTicks.Value * NarutoTuning.RasenshurikenTickInterval.Value + 0.35f;
                parts = GetComponentsInChildren<WindSpinner>();
                discs = GetComponentsInChildren<ChakraModelSpin>();
                // remember the spawner's full (burst-scaled) size, then scale in by hand
                var ec = GetComponent<RoR2.EffectComponent>();
                full = UnityEngine.Vector3.one * ((ec != null && ec.effectData != null && ec.effectData.scale > 0f) ? ec.effectData.scale : transform.localScale.x);
            }

            age += Time.deltaTime;
            // grow over the windup, then hold
            float grow = Mathf.Clamp01(age / 0.12f);
            // Ease-out curve: at age 0.06s grow is 0.5 and the curve gives 0.75, so the scale is
            // 0.8125 of full.
            transform.localScale = full * Mathf.Lerp(0.25f, 1f, 1f - (1f - grow) * (1f - grow));
            // fade out over the last 0.35s
            float alpha = 1f - Mathf.Clamp01((age - (duration - 0.35f)) / 0.35f);
            foreach (var p in parts) if (p) p.groupAlpha = alpha;
            foreach (var d in discs) if (d) d.alpha = alpha;

            if (age >= duration) Destroy(gameObject);
        }
    }
}
