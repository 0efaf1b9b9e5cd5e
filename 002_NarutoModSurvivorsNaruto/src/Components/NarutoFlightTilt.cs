/*
 * Tilts a character model while a flight animation plays. InstallHooks must be called once: it
 * hooks ModelLocator.UpdateModelTransform, so Apply runs right after each placement of the model.
 * Apply estimates velocity from frame-to-frame position changes and reads the pose from the
 * Animator's "FullBody, Override" layer. It then derives a target pitch and roll, eases toward
 * them, and rotates the model about the body's core position.
 */
using System;
using System.Linq;
using BepInEx;
using EntityStates;
using On.RoR2.Skills;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.Components
{
    public class NarutoFlightTilt : MonoBehaviour
    {
        CharacterBody body;
        Animator anim;
        /// <summary>
        /// Holds a placeholder until the Animator is found; GetLayerIndex gives -1 when the layer
        /// is missing, and FlightPose then reports None.
        /// </summary>
        int layer = -2;
        float pitch, roll;
        Vector3 lastPos, vel;
        bool hasLast;

        void Awake() { body = GetComponent<CharacterBody>(); }

        enum Pose { None, Hover, Fast }
        Pose FlightPose() {
            // The Animator is looked up lazily because the model may not exist yet at Awake, and
            // the layer index is cached along with it.
            if (!anim) { var ml = body ? body.modelLocator : null; anim = ml && ml.modelTransform ? ml.modelTransform.GetComponent<Animator>() : null; if (!anim) return Pose.None; layer = anim.GetLayerIndex("FullBody, Override"); }
            if (layer < 0) return Pose.None;
            // During a transition the destination state is checked, so the tilt starts as soon as
            // blending into a flight state begins.
            AnimatorStateInfo s = anim.IsInTransition(layer) ? anim.GetNextAnimatorStateInfo(layer) : anim.GetCurrentAnimatorStateInfo(layer);
            if (s.IsName("FlyFast")) return Pose.Fast;
            if (s.IsName("FlyHover")) return Pose.Hover;
            return Pose.None;
        }

        // The tilt is applied right after ModelLocator has placed the model.
        static void RefreshModel(On.RoR2.ModelLocator.orig_UpdateModelTransform orig, ModelLocator self, float dt) {
            orig(self, dt);
            NarutoFlightTilt t = self ? self.GetComponent<NarutoFlightTilt>() : null;
            if (t) t.Apply(self.modelTransform, dt);
        }
        internal static void InstallHooks() {
            On.RoR2.ModelLocator.UpdateModelTransform += RefreshModel;
        }

        void Apply(Transform model, float dt) {
            if (!model || !body || dt <= 0f) return;

            Vector3 pos = body.transform.position;
            if (hasLast) {
                Vector3 vraw = (pos - lastPos) / dt;
                // Jumps faster than 200 units/s, such as teleports, are ignored. Otherwise
                // velocity is smoothed with weight 1-exp(-10·dt), which is about 0.15 at dt=0.016.
                if (vraw.sqrMagnitude < 200f * 200f) vel = Vector3.Lerp(vel, vraw, 1f - Mathf.Exp(-10f * dt));
            }
            lastPos = pos; hasLast = true;

            Pose pose = FlightPose();
            float tgtPitch = 0f, tgtRoll = 0f;
            if (pose != Pose.None) {
                Vector3 fwd = Vector3.ProjectOnPlane(model.forward, Vector3.up);
                // A model facing straight up or down has almost no horizontal forward, so the
                // character direction is used instead.
                if (fwd.sqrMagnitude < 1e-4f) fwd = body.characterDirection ? body.characterDirection.forward : transform.forward;
                fwd.Normalize();
                Vector3 right = Vector3.Cross(Vector3.up, fwd);
                float vfwd = Vector3.Dot(vel, fwd), vright = Vector3.Dot(vel, right);
                // The floor of 4 keeps the divisions below away from zero. For example, with
                // maxVel 10 and a sideways speed of 5, Fast gives a roll of 0.5·40 = 20 degrees.
                float maxVel = Mathf.Max(4f, body.moveSpeed * NarutoTuning.FlightSpeedMult.Value * (pose == Pose.Fast ? NarutoTuning.FlightSprintMult.Value : 1f));
                if (pose == Pose.Fast) {
                    // Pitch follows the flight direction, or the aim when barely moving.
                    float hspd = new Vector2(vfwd, vright).magnitude;
                    // For example, vel.y=5 with horizontal speed 5 gives 45 degrees. Purely
                    // vertical flight reaches about 90 degrees, which the clamp limits to 85.
                    if (vel.magnitude > 3f) tgtPitch = Mathf.Atan2(vel.y, Mathf.Max(0.01f, hspd)) * Mathf.Rad2Deg;
                    else if (body.inputBank) tgtPitch = Mathf.Asin(Mathf.Clamp(body.inputBank.aimDirection.y, -1f, 1f)) * Mathf.Rad2Deg;
                    tgtPitch = Mathf.Clamp(tgtPitch, -85f, 85f);
                    tgtRoll = Mathf.Clamp(vright / maxVel, -1f, 1f) * 40f;
                } else {
                    // Hover leans in proportion to forward speed, up to 25 degrees of pitch and 20
                    // degrees of roll at maxVel.
                    tgtPitch = -Mathf.Clamp(vfwd / maxVel, -1f, 1f) * 25f;
                    tgtRoll = Mathf.Clamp(vright / maxVel, -1f, 1f) * 20f;
                }
            }
            // Ease the tilt toward the target.
            float blend = 1f - Mathf.Exp(-8f * dt);
            pitch = Mathf.LerpAngle(pitch, tgtPitch, blend);
            roll = Mathf.LerpAngle(roll, tgtRoll, blend);

            // Once eased back under 0.05 degrees, the model keeps exactly the placement
            // ModelLocator gave it.
            if (Mathf.Abs(pitch) < 0.05f && Mathf.Abs(roll) < 0.05f) return;
            Vector3 pivot = body.corePosition;
            Quaternion q = Quaternion.AngleAxis(-pitch, model.right) * Quaternion.AngleAxis(-roll, model.forward);
            // Position and rotation are both rotated about corePosition, so the model pivots
            // around the body's center rather than its own origin.
            model.position = pivot + q * (model.position - pivot);
            model.rotation = q * model.rotation;
        }

    }
}
