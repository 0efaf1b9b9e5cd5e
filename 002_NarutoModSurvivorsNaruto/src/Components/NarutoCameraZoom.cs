/*
 * Lets several moves ask for a camera zoom-out at once, each under its own key with a factor and
 * an expiry time. Every frame on the authoritative client it drops expired requests, takes the
 * largest remaining factor capped at 3.5, and replaces the camera params override only when that
 * value has moved enough or zoom is turning on or off. Requests lapse after 0.5s unless Set
 * refreshes them or Hold extends them.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.Components
{
    public class NarutoCameraZoom : MonoBehaviour
    {
        private CharacterBody body;
        private CameraTargetParams ctp;
        private CameraTargetParams.CameraParamsOverrideHandle handle;
        private bool active;
        private readonly Dictionary<string, (float factor, float expires)> wants = new Dictionary<string, (float factor, float expires)>();
        private readonly List<string> expired = new List<string>();
        private float applied = 1f;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            ctp = GetComponent<CameraTargetParams>();
        }

        public static NarutoCameraZoom Of(GameObject go)
        {
            return go ? go.GetComponent<NarutoCameraZoom>() : null;
        }

        // want zoom out (factor > 1) until timed out. states refresh to stay
        public void Set(string key, float factor)
        {
            // Factors at or below 1.001 withdraw the request instead of storing it.
            if (factor <= 1.001f) { wants.Remove(key); return; }   // > 1, not > 0
            float until = Time.time + 0.5f;
            // A refresh never shortens an expiry: if Hold pushed it 2s ahead, Set keeps that
            // instead of 0.5s.
            if (wants.TryGetValue(key, out var cur) && cur.expires > until) until = cur.expires;
            wants[key] = (factor, until);
        }

        public void Hold(string key, float seconds)
        {
            // Hold only extends an existing request; an unknown key is ignored.
            if (wants.TryGetValue(key, out var cur))
                wants[key] = (cur.factor, Mathf.Max(cur.expires, Time.time + seconds));
        }

        private void Update()
        {
            if (!ctp || !body || !body.hasEffectiveAuthority) return;

            // strongest wanted factor, capped at AvatarCameraMax
            float want = 1f;
            expired.Clear();
            foreach (var kv in wants)
            {
                if (Time.time > kv.Value.expires) expired.Add(kv.Key);
                else want = Mathf.Max(want, kv.Value.factor);
            }
            foreach (var k in expired) wants.Remove(k);
            want = Mathf.Min(want, NarutoTuning.AvatarCameraMax.Value);
            // Hysteresis: changes under 0.08, such as 2.0 to 2.05, are skipped unless zoom is
            // switching on or off.
            if (Mathf.Abs(want - applied) < 0.08f && (want > 1.001f) == active) return;
            Apply(want);
        }

        // swap the override with a 0.5s blend
        private void Apply(float f)
        {
            if (active) { ctp.RemoveParamsOverride(handle, 0.5f); active = false; }
            applied = f;
            if (f <= 1.001f || !ctp.cameraParams) return;

            var data = ctp.cameraParams.data;
            data.idealLocalCameraPos = data.idealLocalCameraPos.value * f;   // distance
            // Example: at factor 2 the camera sits twice as far back and the pivot offset rises
            // 1.5 times.
            data.pivotVerticalOffset = data.pivotVerticalOffset.value * Mathf.Lerp(1f, f, 0.5f);
            handle = ctp.AddParamsOverride(new CameraTargetParams.CameraParamsOverrideRequest
            {
                cameraParamsData = data,
                priority = 0.4f
            }, 0.5f);
            active = true;
        }

        private void OnDisable()
        {
            wants.Clear();
            // Clears all requests and state so a re-enabled component starts from no zoom.
            if (active && ctp) ctp.RemoveParamsOverride(handle, 0.2f);
            active = false;
            applied = 1f;
        }
    }
}
