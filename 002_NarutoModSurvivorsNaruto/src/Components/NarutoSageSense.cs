/*
 * Once every SenseTickSeconds, the owning instance strips last tick's outlines. If the active form
 * senses, it then runs a distance-sorted enemy search that ignores line of sight and appends the
 * outline material to the renderers of the nearest results' models. The outlined list remembers
 * those renderers so Clear can strip the pass on the next tick or on disable.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using SurvivorFramework.Forms;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.Components
{
    /// <summary>
    /// Sage sensing: while the active form senses (sage, six paths), the local owner sees the nearest
    /// enemies within SenseRange outlined, at most SenseMaxOutlines of them, refreshed every
    /// SenseTickSeconds. The outline is an extra material pass on the enemy model's renderers.
    /// </summary>
    public class NarutoSageSense : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance; if the bundle is missing or lacks the asset it stays null and
        /// FixedUpdate outlines nothing.
        /// </summary>
        static Material outline;
        public static void LoadAssets(AssetBundle bundle) { outline = bundle ? bundle.LoadAsset<Material>("matNarutoSenseOutline") : null; }

        CharacterBody body;
        FormController forms;
        float timer;
        readonly List<Renderer> outlined = new List<Renderer>();

        void Awake() { body = GetComponent<CharacterBody>(); forms = GetComponent<FormController>(); }

        void FixedUpdate()
        {
            if (!body || !body.hasEffectiveAuthority) return;
            timer -= Time.fixedDeltaTime;
            if (timer > 0f) return;
            // The timer resets before the checks below, so a failed check still waits a full tick
            // before trying again.
            timer = NarutoTuning.SenseTickSeconds.Value;
            Clear();
            int form = forms ? forms.ActiveForm : 0;
            // With no FormController the form is 0, which only senses if some tuned form with
            // order 0 is flagged sensing.
            if (!outline || !NarutoTuning.Forms.Any(f => f.order == form && f.sensing) || !body.teamComponent) return;
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(body.teamComponent.teamIndex),
                searchOrigin = body.corePosition,
                maxDistanceFilter = NarutoTuning.SenseRange.Value,
                sortMode = BullseyeSearch.SortMode.Distance,
                filterByDistinctEntity = true,
                filterByLoS = false
            };
            search.RefreshCandidates();
            foreach (var hb in search.GetResults().Take(NarutoTuning.SenseMaxOutlines.Value))
            {
                var model = hb.healthComponent && hb.healthComponent.body && hb.healthComponent.body.modelLocator && hb.healthComponent.body.modelLocator.modelTransform
                    ? hb.healthComponent.body.modelLocator.modelTransform.GetComponent<CharacterModel>() : null;
                if (!model || model.baseRendererInfos == null) continue;
                foreach (var info in model.baseRendererInfos)
                {
                    // Skips renderers already outlined this tick, so a model reached twice never
                    // gets a second pass.
                    if (!info.renderer || outlined.Contains(info.renderer)) continue;
                    info.renderer.sharedMaterials = info.renderer.sharedMaterials.Append(outline).ToArray();
                    outlined.Add(info.renderer);
                }
            }
        }

        void Clear()
        {
            foreach (var r in outlined)
                if (r) r.sharedMaterials = r.sharedMaterials.Where(m => m != outline).ToArray();
            outlined.Clear();
        }

        void OnDisable() => Clear();
    }
}
