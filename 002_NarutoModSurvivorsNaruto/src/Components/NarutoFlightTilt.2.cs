using RoR2;
using R2API;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.Components
{
    /// <summary>
    /// Naruto's flight lean. It is visual only.
    ///
    /// While the "FullBody, Override" layer plays FlyFast or FlyHover, the model is pitched and
    /// rolled about the body's core position. The amount comes from the body's smoothed velocity.
    /// The physics body is untouched, so hitboxes and camera stay where the game puts them. The
    /// velocity is derived from the body's position delta from frame to frame.
    /// </summary>
    public class NarutoFlightTilt : MonoBehaviour
    {
        enum Pose { None, Hover, Fast }
        CharacterBody body;
        Animator anim;
        float pitch, roll;
        Vector3 lastPos, vel;
        bool hasLast;

        void Awake() { body = GetComponent<CharacterBody>(); }

        // The lean runs after ModelLocator has placed the model for the frame, so it is applied
        // on top of that placement.
        internal static void InstallHooks()
        {
            On.RoR2.ModelLocator.UpdateModelTransform += (orig, self, dt) =>
            {
                orig(self, dt);
                var t = self ? self.GetComponent<NarutoFlightTilt>() : null;
                if (t) t.Apply(self.modelTransform, dt);
            };
        }

        int layer = -2;
        // During a transition the next state is read, so the pose follows where the layer is heading.
        Pose FlightPose()
        {
            if (!anim)
            {
                var ml = body ? body.modelLocator : null;
                anim = ml && ml.modelTransform ? ml.modelTransform.GetComponent<Animator>() : null;
                if (!anim) return Pose.None;
                layer = anim.GetLayerIndex("FullBody, Override");
            }
            if (layer < 0) return Pose.None;
            AnimatorStateInfo s = anim.IsInTransition(layer) ? anim.GetNextAnimatorStateInfo(layer) : anim.GetCurrentAnimatorStateInfo(layer);
            if (s.IsName("FlyFast")) return Pose.Fast;
            if (s.IsName("FlyHover")) return Pose.Hover;
            return Pose.None;
        }

        void Apply(Transform model, float dt)
        {
            if (!model || !body || dt <= 0f) return;

            Vector3 pos = body.transform.position;
            if (hasLast)
            {
                // Ledge blocks, floor seams and multiplayer resyncs are teleports, not speed.
                Vector3 d = (pos - lastPos) / dt;
                if (d.sqrMagnitude < 200f * 200f)
                    vel = Vector3.Lerp(vel, d, 1f - Mathf.Exp(-10f * dt));
            }
            lastPos = pos; hasLast = true;

            Pose pose = FlightPose();
            float wantPitch = 0f, wantRoll = 0f;
            if (pose != Pose.None)
            {
                // The lean is measured against the model's horizontal facing.
                Vector3 facing = Vector3.ProjectOnPlane(model.forward, Vector3.up);
                if (facing.sqrMagnitude < 0.0001f) facing = body.characterDirection ? body.characterDirection.forward : transform.forward;
                facing.Normalize();
                Vector3 side = Vector3.Cross(Vector3.up, facing);
                float fwd = Vector3.Dot(vel, facing), str = Vector3.Dot(vel, side);
                float max = Mathf.Max(4f, body.moveSpeed * NarutoTuning.FlightSpeedMult.Value
                    * (pose == Pose.Fast ? NarutoTuning.FlightSprintMult.Value : 1f));
                if (pose == Pose.Fast)
                {
                    float h = new Vector2(fwd, str).magnitude;
                    if (vel.magnitude > 3f)
                        wantPitch = Mathf.Atan2(vel.y, Mathf.Max(0.01f, h)) * Mathf.Rad2Deg;
                    else if (body.inputBank)
                        wantPitch = Mathf.Asin(Mathf.Clamp(body.inputBank.aimDirection.y, -1f, 1f)) * Mathf.Rad2Deg;
                    wantPitch = Mathf.Clamp(wantPitch, -85f, 85f);
                    wantRoll = Mathf.Clamp(str / max, -1f, 1f) * 40f;
                }
                else
                {
                    wantPitch = -Mathf.Clamp(fwd / max, -1f, 1f) * 25f;
                    wantRoll = Mathf.Clamp(str / max, -1f, 1f) * 20f;
                }
            }

            float k = 1f - Mathf.Exp(-8f * dt);
            pitch = Mathf.LerpAngle(pitch, wantPitch, k);
            roll = Mathf.LerpAngle(roll, wantRoll, k);
            if (Mathf.Abs(pitch) < 0.05f && Mathf.Abs(roll) < 0.05f) return;

            // Rotate about the body's core position.
            Vector3 pivot = body.corePosition;
            Quaternion rot = Quaternion.AngleAxis(-pitch, model.right) * Quaternion.AngleAxis(-roll, model.forward);
            model.position = pivot + rot * (model.position - pivot);
            model.rotation = rot * model.rotation;
        }
    }
}
