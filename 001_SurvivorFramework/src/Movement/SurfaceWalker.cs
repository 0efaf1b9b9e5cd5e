using SurvivorFramework.Net;
using R2API.Networking;
using R2API.Networking.Interfaces;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;

namespace SurvivorFramework.Movement
{
    /// <summary>
    /// Gives an airborne character a wall to stand on.
    /// </summary>
    [DisallowMultipleComponent]
    public class SurfaceWalker : MonoBehaviour
    {
        /// <summary>Whether walls exist for this character.</summary>
        public bool wallEnabled = true;
        /// <summary>Whether water holds this character up.</summary>
        public bool waterEnabled = true;

        public enum Mode : byte { None, Wall, Water }
        public Mode mode { get; private set; }

        /// <summary>
        /// Which way is up on the current surface.
        /// </summary>
        public Vector3 surfaceNormal { get; private set; } = Vector3.up;
        public bool onWall => mode == Mode.Wall;

        /// <summary>Multiplier on move speed along the surface.</summary>
        public float runSpeedMult = 1f;
        public float climbBoostMult = 1.5f;
        /// <summary>Vertical momentum carried onto the wall fades out over this long after attaching.</summary>
        public float maxSlideSeconds = 0.4f;
        /// <summary>How much extra room beyond the character's own collider to look for a wall.</summary>
        public float attachProbeExtra = 0.6f;
        /// <summary>A surface counts as a wall when its normal is within this of horizontal.</summary>
        public float maxWallNormalY = 0.35f;
        /// <summary>Pull toward the wall per second. Keeps them in contact over corners and steps.</summary>
        public float stickSpeed = 2f;
        public float reattachCooldown = 0.25f;
        /// <summary>How fast the tilt settles. Higher snaps, lower floats.</summary>
        public float modelTiltSpeed = 18f;
        /// <summary>How long a wall can go unfound before letting go.</summary>
        public float lostWallGrace = 0.2f;

        Vector3 visualNormal = Vector3.up;
        Quaternion visualRotation = Quaternion.identity;
        Quaternion surfaceRot = Quaternion.identity;

        CharacterBody body;
        CharacterMotor motor;
        InputBankTest inputBank;
        ModelLocator modelLocator;

        Vector3 wallVelocity;          // our override in wall mode, along the surface
        float slideTimer;
        float cooldownTimer;
        float verticalBoost;
        float lostWallTimer;
        bool visualInitialized;
        Vector3 lastWallFeet;          // position of the feet last seen on a wall
        float visualBlend;    // 0 on the ground, 1 on a wall — how much the body has tilted
        Vector3 lastWallForward; // last direction of travel along the surface

        static int worldMask, waterMask;

        public bool hold;

        static readonly float[] probeOffsets = { 0f, 0.6f, -0.6f };

        // ---- hooks ----
        // These are on the motor and the model locator. Both do nothing for bodies without a
        // SurfaceWalker.

        internal static void InstallHooks()
        {
            On.RoR2.CharacterMotor.UpdateVelocity += CharacterMotor_UpdateVelocity;
            On.RoR2.ModelLocator.UpdateModelTransform += ModelLocator_UpdateModelTransform;
        }

        static void ModelLocator_UpdateModelTransform(On.RoR2.ModelLocator.orig_UpdateModelTransform orig, ModelLocator self, float deltaTime)
        {
            orig(self, deltaTime);
            var walker = self.GetComponent<SurfaceWalker>();
            if (walker)
                walker.ApplyVisualTilt(self.modelTransform, deltaTime);
        }

        static void CharacterMotor_UpdateVelocity(On.RoR2.CharacterMotor.orig_UpdateVelocity orig, CharacterMotor self, ref Vector3 currentVelocity, float deltaTime)
        {
            Vector3 before = currentVelocity;
            orig(self, ref currentVelocity, deltaTime);
            var walker = self.GetComponent<SurfaceWalker>();
            if (walker && walker.mode == Mode.Wall && self.hasEffectiveAuthority)
            {
                currentVelocity = walker.wallVelocity;
                self.velocity = walker.wallVelocity;
            }
            else if (walker && walker.mode == Mode.Water && self.hasEffectiveAuthority && !self.isFlying)
            {
                // On water: the ground's grip along the surface, and nothing pulls them under it.
                Vector3 target = self.moveDirection * self.walkSpeed;
                Vector3 along = Vector3.MoveTowards(new Vector3(before.x, 0f, before.z),
                    new Vector3(target.x, 0f, target.z), walker.body.acceleration * deltaTime);
                currentVelocity = new Vector3(along.x, Mathf.Max(currentVelocity.y, 0f), along.z);
                self.velocity = currentVelocity;
            }
        }

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            inputBank = GetComponent<InputBankTest>();
            modelLocator = GetComponent<ModelLocator>();
            if (worldMask == 0) worldMask = LayerIndex.world.mask;
            if (waterMask == 0) waterMask = LayerIndex.water.mask;
        }

        bool HasAuthority => body && body.hasEffectiveAuthority;

        float CapsuleRadius => motor ? motor.capsuleRadius : 0.5f;

        Vector3 Center
        {
            get
            {
                if (!motor) return transform.position;
                return motor.Motor.TransientPosition + motor.Motor.CharacterTransformToCapsuleCenter;
            }
        }

        // ---- tick ----

        public void Tick(float dt)
        {
            if (!HasAuthority || !motor) return;
            if (cooldownTimer > 0f) cooldownTimer -= dt;

            if (mode == Mode.Wall)
            {
                if (runOnGrace > 0f) runOnGrace -= dt;

                // Landing on the ground ends wall mode, unless on a ceiling or just after
                // running onto the wall.
                if (!wallEnabled || (motor.isGrounded && surfaceNormal.y > -0.2f && runOnGrace <= 0f))
                {
                    Detach(wallVelocity);
                    return;
                }

                // The surface the feet are standing on, ahead. A floor stops you. A surface of a
                // different angle is a transition, and you walk onto it rather than vanishing off
                // a cliff edge.
                if (SurfaceAhead(out var ahead))
                {
                    if (ahead.y >= FloorNormalY) { Detach(wallVelocity); return; }
                    SetSurface(ahead);
                    StartLatch();
                }

                if (!WallStillThere(out var normal))
                {
                    // Losing the wall whilst moving up it hops you off the top.
                    bool rising = Vector3.Dot(wallVelocity, SurfaceUp()) > 0.5f && surfaceNormal.y > -0.3f;
                    Detach(rising ? Vector3.up * body.jumpPower * 0.6f - surfaceNormal * 3f : wallVelocity);
                    return;
                }

                SetSurface(normal);
                ComputeWallVelocity(dt);
            }
            else if (wallEnabled && !motor.isGrounded && cooldownTimer <= 0f && FindWall(out var wallNormal))
            {
                Attach(wallNormal, wallNormal.y < -0.7f);
            }
            else if (wallEnabled && motor.isGrounded && cooldownTimer <= 0f && RunOnto(out var runNormal))
            {
                Attach(runNormal);
                slideTimer = 0f;
                // Still grounded for a moment, so don't let that detach straight away.
                runOnGrace = 0.35f;
                motor.Motor.ForceUnground(0.1f);
                wallVelocity = Vector3.up * Mathf.Max(2f, body.moveSpeed * runSpeedMult * 0.6f) - runNormal * stickSpeed;
            }
            else if (waterEnabled && motor.velocity.y <= 0f && FindWater(out float waterY))
            {
                StandOnWater(waterY);
            }
            else if (mode == Mode.Water)
            {
                // Jumped, or walked off the water.
                Detach(motor.velocity);
            }
        }

        /// <summary>
        /// Jump off the wall. Returns true if we were on one, telling the caller not to also jump.
        /// </summary>
        public bool JumpOff()
        {
            if (!HasAuthority || mode != Mode.Wall) return false;
            var n = surfaceNormal;
            Detach(n * body.jumpPower * 0.9f + Vector3.up * body.jumpPower * (n.y < -0.5f ? 0f : 0.7f));
            return true;
        }

        /// <summary>
        /// Finds the world-space input direction that, mapped onto the current surface, moves
        /// along the given world direction.
        /// </summary>
        public Vector3 InputFor(Vector3 worldDir)
        {
            if (mode != Mode.Wall) { worldDir.y = 0f; return worldDir; }
            Vector3 projected = Vector3.ProjectOnPlane(worldDir, surfaceNormal);
            if (projected.sqrMagnitude < 1e-6f) return Vector3.zero;
            projected.Normalize();
            Vector3 bestDir = Vector3.zero;
            float bestDot = -2f;
            // Try every 15 degrees around the vertical and keep the best match.
            for (int i = 0; i < 24; i++)
            {
                Vector3 test = Quaternion.Euler(0f, i * 15f, 0f) * Vector3.forward;
                Vector3 mapped = MapInput(test, surfaceNormal).normalized;
                float dot = Vector3.Dot(mapped, projected); // projected already normalized
                if (dot > bestDot)
                {
                    bestDot = dot;
                    bestDir = test;
                }
            }
            return bestDir * worldDir.magnitude;
        }

        public void Release(Vector3 velocity)
        {
            if (mode == Mode.Wall) Detach(velocity);
        }

        public bool TryHandleJump() => JumpOff();

        /// <summary>
        /// Maps a horizontal input onto a surface with this normal. Input pressing into the
        /// surface becomes movement up it.
        /// </summary>
        public static Vector3 MapInput(Vector3 input, Vector3 n)
        {
            input.y = 0f;
            float strength = Mathf.Min(1f, input.magnitude);
            if (strength < 0.0001f) return Vector3.zero;

            Vector3 d = Vector3.ProjectOnPlane(input, n);
            Vector3 up = Vector3.ProjectOnPlane(Vector3.up, n);
            float verticalness = Mathf.Clamp01((n.y + 0.35f) / 0.35f);
            if (up.sqrMagnitude > 0.0001f && verticalness > 0f)
                d += up.normalized * -Vector3.Dot(input, n) * verticalness;

            if (d.sqrMagnitude <= 0.000001f) return Vector3.zero;
            return d.normalized * strength;
        }

        Vector3 Map(Vector3 input, Vector3 n)
        {
            // Player characters map input relative to the camera; everything else uses world
            // directions.
            if (body && body.isPlayerControlled && inputBank)
                return MapInputAim(input, n, inputBank.aimDirection);
            return MapInput(input, n);
        }

        /// <summary>
        /// Camera-relative version of <see cref="MapInput"/>: forward input follows the aim
        /// projected onto the surface, sideways input follows camera-right.
        /// </summary>
        public static Vector3 MapInputAim(Vector3 input, Vector3 n, Vector3 aim)
        {
            input.y = 0f;
            float strength = Mathf.Min(1f, input.magnitude);
            if (strength < 0.0001f || aim.sqrMagnitude < 1e-6f)
                return strength < 0.0001f ? Vector3.zero : MapInput(input, n);

            aim = aim.normalized;
            Vector3 horizAim = new Vector3(aim.x, 0f, aim.z);
            if (horizAim.sqrMagnitude < 1e-6f) return MapInput(input, n);
            horizAim.Normalize();
            Vector3 right = Vector3.Cross(Vector3.up, horizAim).normalized;
            Vector3 camUp = Vector3.Cross(aim, right).normalized;

            float rightIn = Vector3.Dot(input, right);
            float fwdIn = Vector3.Dot(input, horizAim);

            // Blend towards the projected camera-up when the aim points almost straight into
            // the surface.
            Vector3 alongOnSurface = Vector3.ProjectOnPlane(aim, n);
            Vector3 upSurf = Vector3.ProjectOnPlane(camUp, n);
            float g = Mathf.Clamp01(alongOnSurface.magnitude / 0.3f);
            Vector3 axis = (alongOnSurface.sqrMagnitude > 1e-6f ? alongOnSurface.normalized * g : Vector3.zero)
                         + (upSurf.sqrMagnitude > 1e-6f ? upSurf.normalized * (1f - g) : Vector3.zero);
            if (axis.sqrMagnitude < 1e-6f) return MapInput(input, n);
            axis.Normalize();

            // Camera-right across the travel axis, orthogonal to it.
            Vector3 vaxis = Vector3.ProjectOnPlane(Vector3.ProjectOnPlane(right, n), axis);
            if (vaxis.sqrMagnitude < 0.0001f) vaxis = Vector3.Cross(n, axis);
            vaxis.Normalize();

            Vector3 d = axis * fwdIn + vaxis * rightIn;
            if (d.sqrMagnitude <= 0.000001f) return Vector3.zero;
            return d.normalized * strength;
        }

        // ---- mounting ----

        /// <summary>A surface whose normal Y is at least this is floor and stops you rather than carrying you on.</summary>
        const float FloorNormalY = 0.7f;

        /// <summary>
        /// Direction of travel locked in at a transition. It holds while the same input stays
        /// pressed, for up to three seconds, and turns with the surface at each transition.
        /// </summary>
        Vector3 latchDir;
        Vector3 latchInput;
        float latchUntil;
        float runOnGrace;
        bool worldInput;
        Vector3 slideFacing;
        Vector3 dashVelocity;
        float dashUntil = -1f;

        void SetSurface(Vector3 n)
        {
            n.Normalize();
            if (Vector3.Angle(n, surfaceNormal) < 0.01f) return;

            bool turning = Vector3.Angle(n, surfaceNormal) > 20f;
            var delta = Quaternion.FromToRotation(surfaceNormal, n);
            surfaceRot = delta * surfaceRot;

            // The velocity is along the surface, so swing its direction around with the surface.
            // Rebuilding it from ProjectOnPlane instead would throw away what direction you were
            // travelling in the moment you reach the new surface.
            Vector3 along = Vector3.ProjectOnPlane(wallVelocity, surfaceNormal);
            wallVelocity = delta * along - n * stickSpeed;
            if (latchDir.sqrMagnitude > 0.01f)
                latchDir = Vector3.ProjectOnPlane(delta * latchDir, n).normalized;

            surfaceNormal = n;
            if (turning) Broadcast();
        }

        Vector3 SurfaceUp()
        {
            // Up the surface: world up laid onto it; on a flat ceiling, the carried frame's forward.
            Vector3 up = Vector3.ProjectOnPlane(Vector3.up, surfaceNormal);
            return up.sqrMagnitude > 0.01f ? up.normalized : (surfaceRot * Vector3.forward).normalized;
        }

        /// <summary>Locks the current direction of travel while the same input stays held.</summary>
        void StartLatch()
        {
            Vector3 i = MoveInput();
            Vector3 along = Vector3.ProjectOnPlane(wallVelocity, surfaceNormal);
            if (i.sqrMagnitude < 0.04f || along.sqrMagnitude < 0.25f)
            {
                latchDir = Vector3.zero;
                return;
            }
            latchDir = along.normalized;
            latchInput = i.normalized;
            latchUntil = Time.fixedTime + 3f;
        }

        /// <summary>Whether the locked direction still applies to this input; releases it if not.</summary>
        bool Latched(Vector3 input)
        {
            if (latchDir.sqrMagnitude < 0.01f) return false;
            if (input.sqrMagnitude < 0.04f || Vector3.Dot(input.normalized, latchInput) < 0.75f
                || Time.fixedTime > latchUntil)
            {
                latchDir = Vector3.zero;
                return false;
            }
            return true;
        }

        /// <summary>Horizontal move input from the input bank.</summary>
        Vector3 MoveInput()
        {
            Vector3 i = inputBank ? inputBank.moveVector : Vector3.zero;
            i.y = 0f;
            return i;
        }

        bool FindCeiling(out Vector3 normal)
        {
            normal = Vector3.zero;
            Vector3 v = motor.velocity;
            // Only look for a ceiling while moving upward.
            if (v.y < 0.5f) return false;
            foreach (var dir in new[] { v.normalized, Vector3.up })
            {
                if (Physics.SphereCast(Center, CapsuleRadius * 0.9f, dir, out var hit,
                    attachProbeExtra + CapsuleRadius * 0.6f, worldMask, QueryTriggerInteraction.Ignore)
                    && hit.normal.y < -maxWallNormalY && Vector3.Dot(dir, hit.normal) < -0.3f)
                {
                    normal = hit.normal;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Running along the ground towards a wall continues it such that you
        /// walk up the face. A wall jump is a separate path because that one triggers mid-air.
        /// </summary>
        bool RunOnto(out Vector3 normal)
        {
            normal = Vector3.zero;
            Vector3 i = MoveInput();
            if (i.sqrMagnitude < 0.25f) return false;
            i.Normalize();

            Vector3 vel = motor.velocity;
            vel.y = 0f;
            if (vel.magnitude < body.moveSpeed * 0.35f && motor.velocity.sqrMagnitude > 0.01f
                && Vector3.Dot(vel.normalized, i) > 0.5f)
                return false;

            float reach = attachProbeExtra;

            if (!Physics.SphereCast(Center, CapsuleRadius * 0.9f, i, out var hit,
                    reach + CapsuleRadius * 0.1f, worldMask, QueryTriggerInteraction.Ignore)) return false;
            if (Mathf.Abs(hit.normal.y) > maxWallNormalY || Vector3.Dot(i, -hit.normal) < 0.75f) return false;

            // The wall must also continue above the character, not be a low step.
            if (!Physics.Raycast(Center + Vector3.up * 1.1f, -hit.normal, out var above,
                    reach + CapsuleRadius * 1.5f, worldMask, QueryTriggerInteraction.Ignore)
                || Mathf.Abs(above.normal.y) > maxWallNormalY) return false;

            normal = hit.normal;
            return true;
        }

        /// <summary>
        /// Probe for the thing being pressed against, preferring the direction of input over
        /// the direction of travel.
        /// </summary>
        bool FindWall(out Vector3 normal)
        {
            // Ceilings take priority.
            if (FindCeiling(out normal)) return true;

            normal = Vector3.zero;

            Vector3 dir = MoveInput();
            Vector3 vel = motor.velocity;
            vel.y = 0f;
            if (dir.sqrMagnitude < 0.01f) dir = vel;
            if (dir.sqrMagnitude < 0.01f) return false;
            dir.Normalize();

            float reach = attachProbeExtra;
            if (Physics.SphereCast(Center, CapsuleRadius * 0.9f, dir, out var hit,
                    reach + CapsuleRadius * 0.1f, worldMask, QueryTriggerInteraction.Ignore)
                && Mathf.Abs(hit.normal.y) <= maxWallNormalY && Vector3.Dot(dir, hit.normal) < -0.3f)
            {
                normal = hit.normal;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A surface at a clearly different angle ahead, in the direction of travel along the
        /// current one.
        /// </summary>
        bool SurfaceAhead(out Vector3 normal)
        {
            normal = surfaceNormal;
            Vector3 along = Vector3.ProjectOnPlane(wallVelocity, surfaceNormal);
            if (along.sqrMagnitude < 0.25f) return false;

            Vector3 dir = along.normalized;
            if (Physics.SphereCast(Center, CapsuleRadius * 0.6f, dir, out var hit,
                    CapsuleRadius + 0.45f, worldMask, QueryTriggerInteraction.Ignore)
                && Vector3.Angle(hit.normal, surfaceNormal) > 30f && Vector3.Dot(dir, hit.normal) < -0.2f)
            {
                normal = hit.normal;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the next face when walking off the edge of the current one around an outside
        /// corner.
        /// </summary>
        bool WrapAround(out Vector3 normal)
        {
            normal = surfaceNormal;
            Vector3 along = Vector3.ProjectOnPlane(wallVelocity, surfaceNormal);
            if (along.sqrMagnitude < 0.25f) return false;

            // Cast back from a point past the edge and behind the surface to find the face
            // around the corner.
            Vector3 dir = along.normalized;
            Vector3 from = Center - surfaceNormal * (CapsuleRadius + 0.5f) + dir * (CapsuleRadius + 0.2f);
            if (Physics.SphereCast(from, CapsuleRadius * 0.4f, -dir, out var hit,
                    CapsuleRadius * 2.5f, worldMask, QueryTriggerInteraction.Ignore)
                // Not a floor.
                && hit.normal.y < FloorNormalY
                && Vector3.Angle(hit.normal, surfaceNormal) > 20f
                && Vector3.Angle(hit.normal, surfaceNormal) < 120f)
            {
                normal = hit.normal;

                // Move halfway towards standing on the new face.
                if (motor) motor.Motor.SetPosition(motor.Motor.TransientPosition
                    + (hit.point + hit.normal * (CapsuleRadius + 0.02f) - Center) * 0.5f, true);
                lostWallTimer = 0f;
                StartLatch();
                return true;
            }

            return false;
        }

        /// <summary>
        /// A water surface at or just below the feet: between the middle of the body and a little
        /// under the feet.
        /// </summary>
        bool FindWater(out float surfaceY)
        {
            surfaceY = 0f;
            if (!Physics.Raycast(Center, Vector3.down, out var hit, motor.capsuleHeight * 0.5f + attachProbeExtra,
                    waterMask, QueryTriggerInteraction.Collide) || hit.normal.y < FloorNormalY) return false;
            surfaceY = hit.point.y;
            return true;
        }

        /// <summary>
        /// Puts the feet on the water surface. Stepping onto it counts as landing.
        /// </summary>
        void StandOnWater(float surfaceY)
        {
            if (mode != Mode.Water)
            {
                mode = Mode.Water;
                surfaceNormal = Vector3.up;
                motor.jumpCount = 0;
                // Off any bottom under the water, so the motor doesn't hold them down to it.
                motor.Motor.ForceUnground(0.1f);
                Broadcast();
            }
            Vector3 p = motor.Motor.TransientPosition;
            p.y += surfaceY - (Center.y - motor.capsuleHeight * 0.5f);
            motor.Motor.SetPosition(p);
        }

        bool WallStillThere(out Vector3 normal)
        {
            normal = surfaceNormal;

            Vector3 sum = Vector3.zero;
            int hits = 0;
            float reach = CapsuleRadius + attachProbeExtra + 0.3f;

            Vector3 up = SurfaceUp();
            foreach (float v in probeOffsets)
                if (Physics.SphereCast(Center + up * v, CapsuleRadius * 0.5f, -surfaceNormal,
                    out var hit, reach, worldMask, QueryTriggerInteraction.Ignore)
                    && hit.normal.y < FloorNormalY && Vector3.Angle(hit.normal, surfaceNormal) < 50f)
                { sum += hit.normal; hits++; }

            if (hits > 0)
            {
                // Move halfway from the old normal towards the averaged hit normal.
                Vector3 prev = surfaceNormal;
                Vector3 avg = sum / hits;
                avg = Vector3.Slerp(prev, avg.normalized, 0.5f);
                normal = avg.normalized;
                lostWallTimer = 0f;
                return true;
            }
            // Nothing under the feet: try the face around the corner.
            if (WrapAround(out normal)) return true;

            // Keep the old normal for a short grace period before letting go.
            lostWallTimer += Time.fixedDeltaTime;
            return lostWallTimer < lostWallGrace;
        }

        void Attach(Vector3 normal, bool worldInputMode = false)
        {
            worldInput = worldInputMode;
            surfaceNormal = normal;
            surfaceRot = Quaternion.FromToRotation(Vector3.up, normal);
            mode = Mode.Wall;
            slideTimer = maxSlideSeconds;
            lostWallTimer = 0f;
            verticalBoost = 0f;
            hold = false;

            // Keep only downward vertical speed.
            wallVelocity = new Vector3(0f, Mathf.Min(motor.velocity.y, 0f), 0f);

            Vector3 fwd = body && body.characterDirection ? body.characterDirection.forward : transform.forward;
            slideFacing = Vector3.ProjectOnPlane(fwd, normal);
            lastWallForward = Vector3.zero;

            motor.jumpCount = 0;  // so the next press jumps off instead of doing a ground jump
            Broadcast();
        }

        void Detach(Vector3 exitVelocity)
        {
            mode = Mode.None;
            worldInput = false;
            hold = false;
            cooldownTimer = reattachCooldown;
            motor.velocity = exitVelocity;
            // Only unground when leaving upward.
            if (exitVelocity.y > 0f)
                motor.Motor.ForceUnground(0.1f);
            // Leave at least one air jump.
            if (motor.jumpCount < 1) motor.jumpCount = 1;

            Broadcast();
        }

        /// <summary>
        /// Take over wall movement for a moment, overriding momentum and input entirely until
        /// the dash ends.
        /// </summary>
        public void Dash(Vector3 velocity, float seconds)
        {
            dashVelocity = velocity;
            dashUntil = Time.fixedTime + seconds;
        }

        /// <summary>
        /// End a dash early, before its timer runs out.
        /// </summary>
        public void EndDash() { dashUntil = -1f; }

        public bool Dashing => Time.fixedTime < dashUntil;

        /// <summary>
        /// Velocity for the given input at the given speed: flat when not attached, mapped onto
        /// the surface when on a wall.
        /// </summary>
        public Vector3 SurfaceVelocity(Vector3 moveInput, float speed)
        {
            moveInput.y = 0f;
            if (mode != Mode.Wall) return moveInput.normalized * speed;
            Vector3 v = Map(moveInput, surfaceNormal);
            return v.sqrMagnitude > 1e-6f ? v.normalized * speed : Vector3.zero;
        }

        void ComputeWallVelocity(float dt)
        {
            Vector3 n = surfaceNormal;
            // A dash replaces the input mapping rather than adding to it.
            if (Dashing)
            {
                wallVelocity = Vector3.ProjectOnPlane(dashVelocity, n) - n * stickSpeed;
                slideTimer = 0f;
                return;
            }

            Vector3 input = MoveInput();

            float speed = body.moveSpeed * runSpeedMult;
            Vector3 target = Latched(input)
                ? latchDir * Mathf.Min(1f, input.magnitude) * speed
                : Map(input, n) * speed;

            if (hold)
            {
                wallVelocity = -n * stickSpeed;
                slideTimer = 0f;
                return;
            }

            // Vertical momentum from attaching fades out over the slide time, projected onto
            // whatever the wall is now.
            if (slideTimer > 0f)
            {
                slideTimer -= dt;
                float t = Mathf.Clamp01(slideTimer / Mathf.Max(maxSlideSeconds, 0.01f));
                target += Vector3.ProjectOnPlane(Vector3.up * wallVelocity.y * t, n);
            }

            Vector3 blended = Vector3.MoveTowards(Vector3.ProjectOnPlane(wallVelocity, n), target, body.acceleration * dt);
            wallVelocity = blended - n * stickSpeed; // stick pull stays perpendicular
        }

        // ---- multiplayer ----
        // Someone watching has no motor to consult, so the model stays upright for them and
        // their view of you on a wall is simply wrong until this is sent.

        void Broadcast()
        {
            if (!body) return;
            if (NetworkingAvailable())
                new SurfaceStateMessage(body.netId, mode, surfaceNormal).Send(NetworkDestination.Clients);
        }

        static bool NetworkingAvailable() => NetworkServer.active || NetworkClient.active;

        /// <summary>Applies state received for a body this client doesn't control.</summary>
        public void ApplyRemoteState(Mode newMode, Vector3 normal)
        {
            if (HasAuthority) return;
            mode = newMode;
            surfaceNormal = normal;
        }

        void ApplyVisualTilt(Transform model, float dt)
        {
            if (!model) return;

            float target = mode == Mode.Wall ? 1f : 0f;
            float k = 1f - Mathf.Exp(-modelTiltSpeed * dt);
            visualBlend = Mathf.Lerp(visualBlend, target, k);

            Quaternion ground = model.rotation;

            if (mode == Mode.Wall)
            {
                Vector3 normal = surfaceNormal;

                // Face the direction of travel while walking; otherwise the last direction seen,
                // then the facing from attaching, then up the surface.
                Vector3 vel = motor ? Vector3.ProjectOnPlane(motor.velocity, normal) : Vector3.zero;
                bool walking = MoveInput().sqrMagnitude > 0.01f && vel.sqrMagnitude > 0.25f;

                Vector3 forward;
                if (walking)
                {
                    forward = vel.normalized;
                    lastWallForward = forward;
                }
                else
                {
                    forward = Vector3.ProjectOnPlane(lastWallForward.sqrMagnitude > 0.01f
                        ? lastWallForward : slideFacing, normal);
                    if (forward.sqrMagnitude < 0.01f)
                        forward = Vector3.ProjectOnPlane(Vector3.up, normal);
                    if (forward.sqrMagnitude < 0.01f) forward = surfaceRot * Vector3.forward;
                    forward.Normalize();
                }

                Quaternion wall = Quaternion.LookRotation(forward, normal);
                visualRotation = visualInitialized
                    ? Quaternion.Slerp(visualRotation, wall, k)
                    : wall;
                visualInitialized = true;

                lastWallFeet = Center - normal * CapsuleRadius;
            }

            if (visualBlend < 0.01f) { visualInitialized = false; return; }

            Quaternion rot = Quaternion.Slerp(ground, visualRotation, visualBlend);
            model.SetPositionAndRotation(Vector3.Lerp(model.position, lastWallFeet, visualBlend), rot);
        }
    }
}
