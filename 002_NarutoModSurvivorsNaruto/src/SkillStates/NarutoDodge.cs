using EntityStates;
using RoR2;
using SurvivorFramework.Effects;
using SurvivorFramework.Forms;
using SurvivorFramework.Movement;
using UnityEngine;
using UnityEngine.Networking;
using SurvivorFramework.Net;
namespace NarutoMod.Survivors.Naruto.SkillStates
{
    public class NarutoDodge : BaseSkillState
    {
        private Vector3 dir;
        private float duration;
        private bool flash;            // faster dodge with a flash effect in higher forms
        private bool endFx;
        private bool onSurface;        // dodge glides along the wall instead of pushing off it
        private SurfaceWalker walker;
        private Vector3 start;          // origin for the speed-line burst sweep
        private float Speed => NarutoTuning.DodgeTravelSpeed.Value * (flash ? NarutoTuning.DodgeFlashSpeedMult.Value : 1f);
        private float Carry => flash ? NarutoTuning.DodgeFlashCarry.Value : NarutoTuning.DodgeFlashCarry.Value * 0.6f;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = Mathf.Max(0.1f, NarutoTuning.DodgeFlipTime.Value);

            var form = GetComponent<FormController>();
            flash = form && form.ActiveForm >= NarutoTuning.DodgeFlashForm.Value;

            // Dodge direction: movement input, or backwards from the flattened camera aim without input.
            var aim = GetAimRay().direction;
            aim.y = 0f;
            aim = aim.sqrMagnitude > 0.001f ? aim.normalized : transform.forward;
            var move = inputBank ? inputBank.moveVector : Vector3.zero;
            move.y = 0f;
            dir = move.sqrMagnitude > 0.01f ? move.normalized : -aim;

            // Play the flip stretched over the dodge window.
            StartAimMode(duration + 0.2f);
            PlayCrossfade("FullBody, Override", "DodgeF", "Slash.playbackRate",
                duration * 22f / 14f, 0.05f);

            // On a wall, dash along it when there is input along the surface; otherwise push off it.
            walker = GetComponent<SurfaceWalker>();
            if (isAuthority && walker && walker.onWall)
            {
                var mv = inputBank ? inputBank.moveVector : Vector3.zero;
                var along = walker.SurfaceVelocity(mv, Speed);
                if (along.sqrMagnitude > 0.01f)
                {
                    onSurface = true;
                    walker.Dash(along, duration);
                    dir = along.normalized;
                }
                else
                {
                    walker.Release(walker.surfaceNormal * Speed + Vector3.up * NarutoTuning.DodgeHop.Value);
                    dir = walker.surfaceNormal;
                }
            }
            else if (isAuthority && characterMotor)
            {
                characterMotor.Motor.ForceUnground();
                characterMotor.velocity = dir * Speed;
            }
            start = characterBody ? characterBody.corePosition : transform.position;

            // VFX: a flash in higher forms, speed lines along the travel path otherwise
            Fx(start, null);
            FormFx.Vanish.For(characterBody, 0.03f, duration * 0.8f);
            if (NetworkServer.active && NarutoTuning.DodgeInvulnerable.Value)
                characterBody.AddTimedBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility, duration);
        }

        private void Fx(Vector3 at, Vector3? from)
        {
            if (flash) FormFx.Flash(at, FormFx.FlashYellow, 1f, false, from);
            else if (from.HasValue) FormFx.SpeedLines(from.Value, at, at - from.Value);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!endFx && fixedAge >= duration * 0.8f)
            {
                endFx = true;
                Fx(characterBody ? characterBody.corePosition : transform.position, start);
            }
            if (!isAuthority) return;
            if (onSurface && walker)
            {
                // Glide along the surface while still on the wall.
                if (walker.onWall) walker.Tick(GetDeltaTime());
                else onSurface = false;
            }
            else if (characterMotor)
            {
                var vy = characterMotor.velocity;
                var v = dir * Speed;
                characterMotor.velocity = new Vector3(v.x, Mathf.Max(0f, vy.y * 0.5f), v.z);
            }
            if (fixedAge >= duration)
            {
                // Finishing mid-air: hand over straight to the fall pose.
                if (characterMotor && !characterMotor.isGrounded)
                {
                    AnimSync.Play(characterBody, "FullBody, Override", "FallIdle", 0.2f);
                    NarutoAirFlags.Of(gameObject).fallPoseRequested = true;
                }
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            if (onSurface && walker) walker.EndDash();
            if (isAuthority && characterMotor)
            {
                // On the wall the walker keeps its own momentum.
                if (walker && walker.onWall) { base.OnExit(); return; }
                // Carry the dodge momentum horizontally, keep the vertical speed
                var v = dir * Speed * Carry;
                var vy = characterMotor.velocity;
                characterMotor.velocity = new Vector3(v.x, vy.y, v.z);
                if (characterMotor.isGrounded) characterMotor.Motor.ForceUnground();
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
