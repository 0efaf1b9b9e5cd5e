// Stand-in for Risk of Rain 2 (CharacterMotor: velocity, gravity, ground and walls from the scene colliders), written for this project from its callers.
using System;
using KinematicCharacterController;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial struct CharacterGravityParameters
    {
        public int environmentalAntiGravityGranterCount, antiGravityNeutralizerCount, channeledAntiGravityGranterCount;
        public bool CheckShouldUseGravity() => antiGravityNeutralizerCount > 0 || environmentalAntiGravityGranterCount <= 0 && channeledAntiGravityGranterCount <= 0;
    }

    public partial struct CharacterFlightParameters
    {
        public int channeledFlightGranterCount;
        public bool CheckShouldUseFlight() => channeledFlightGranterCount > 0;
    }

    [DefaultExecutionOrder(50)]
    public partial class CharacterMotor : NetworkBehaviour
    {
        public partial struct HitGroundInfo { public Vector3 velocity, position; public bool isValidForEffect; }
        public partial struct MovementHitInfo { public Vector3 velocity; public Collider hitCollider; }
        public delegate void HitGroundDelegate(ref HitGroundInfo hitGroundInfo);
        public delegate void MovementHitDelegate(ref MovementHitInfo movementHitInfo);

        public KinematicCharacterMotor Motor;
        public Vector3 velocity, rootMotion, moveDirection;
        public float mass = 100f, airControl = 0.25f, walkSpeedPenaltyCoefficient = 1f;
        public int jumpCount;
        public bool disableAirControlUntilCollision, muteWalkMotion, generateParametersOnAwake = true;
        public Rigidbody[] ignoredRigidbodies;
        public Run.FixedTimeStamp lastGroundedTime = Run.FixedTimeStamp.negativeInfinity;
        public CharacterGravityParameters gravityParameters { get; set; }
        public CharacterFlightParameters flightParameters { get; set; }
        public Vector3 estimatedGroundNormal { get; private set; } = Vector3.up;
        public bool isGrounded { get; private set; }

        public event HitGroundDelegate onHitGroundServer, onHitGroundAuthority;
        public event MovementHitDelegate onMovementHit;

        const float Skin = 0.02f;
        CharacterBody _body;
        public CharacterBody body { get { if (!_body) _body = GetComponent<CharacterBody>(); return _body; } }
        /// <summary>
        /// Always true in this stub, so every motor acts as if it held authority; in the game this
        /// follows the object's network authority.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public bool useGravity => gravityParameters.CheckShouldUseGravity();
        public bool isFlying => flightParameters.CheckShouldUseFlight();
        public float walkSpeed => body ? body.moveSpeed * walkSpeedPenaltyCoefficient : 7f;
        public CapsuleCollider capsuleCollider => Motor && Motor.Capsule ? Motor.Capsule : GetComponent<CapsuleCollider>();
        public float capsuleRadius => capsuleCollider ? capsuleCollider.radius : 0.5f;
        public float capsuleHeight => capsuleCollider ? capsuleCollider.height : 2f;
        public bool atRest => velocity.sqrMagnitude < 0.0001f && isGrounded;

        void Awake()
        {
            if (!Motor) Motor = GetComponent<KinematicCharacterMotor>();
        }

        public void Jump(float horizontalMultiplier, float verticalMultiplier, bool vault = false)
        {
            Vector3 v = moveDirection * walkSpeed * horizontalMultiplier;
            velocity = new Vector3(v.x, body ? body.jumpPower * verticalMultiplier : 15f, v.z);
            ForceUnground();
            jumpCount++;
        }

        void ForceUnground(float t = 0.1f)
        {
            if (Motor) Motor.ForceUnground(t);
            else ungroundTimer = t;
            isGrounded = false;
        }
        float ungroundTimer;

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            if (mass <= 0f) return;
            Vector3 dv = force / mass;
            if (isGrounded && !alwaysApply && dv.y < 6f) dv.y = 0f;
            if (dv.y > 0f) ForceUnground();
            velocity += dv;
            if (disableAirControlUntilCollision) this.disableAirControlUntilCollision = true;
        }

        /// <summary>
        /// The game lets KinematicCharacterMotor carry out movement and ground detection through
        /// its controller callbacks; this stub casts its own capsule and sphere against the world
        /// layer instead, then copies the result back into Motor's velocity and grounding status.
        /// </summary>
        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (dt <= 0f) return;
            if (Motor) { if (Motor.ungroundTimer > 0f) Motor.ungroundTimer -= dt; }
            if (ungroundTimer > 0f) ungroundTimer -= dt;
            Vector3 v = velocity;
            UpdateVelocity(ref v, dt);
            velocity = v;
            Vector3 delta = velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            Move(delta);
            if (Motor)
            {
                Motor.BaseVelocity = velocity;
                Motor.LastGroundingStatus = Motor.GroundingStatus;
                Motor.GroundingStatus.IsStableOnGround = Motor.GroundingStatus.FoundAnyGround = isGrounded;
                Motor.GroundingStatus.GroundNormal = estimatedGroundNormal;
            }
        }

        public void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
            => On.RoR2.CharacterMotor.Call_UpdateVelocity((CharacterMotor s, ref Vector3 cv, float d) => s.UpdateVelocityImpl(ref cv, d), this, ref currentVelocity, deltaTime);

        void UpdateVelocityImpl(ref Vector3 v, float dt)
        {
            Vector3 target = moveDirection * walkSpeed;
            float accel = body ? body.acceleration : 80f;
            if (!isGrounded) accel *= disableAirControlUntilCollision ? 0f : airControl;
            if (isFlying) { v = Vector3.MoveTowards(v, target, accel * dt); return; }
            Vector3 h = Vector3.MoveTowards(new Vector3(v.x, 0f, v.z), new Vector3(target.x, 0f, target.z), accel * dt);
            v.x = h.x; v.z = h.z;
            if (useGravity && !isGrounded) v.y += Physics.gravity.y * dt;
            else if (isGrounded && v.y < 0f) v.y = 0f;
        }

        float Unground => Motor ? Motor.ungroundTimer : ungroundTimer;

        void Move(Vector3 delta)
        {
            var cap = capsuleCollider;
            float r = cap ? cap.radius : 0.5f, halfH = Mathf.Max(cap ? cap.height * 0.5f : 1f, r);
            Vector3 c = transform.position + transform.rotation * (cap ? cap.center : Vector3.zero);
            int mask = LayerIndex.world.mask;
            bool wasGrounded = isGrounded;
            Vector3 h = new Vector3(delta.x, 0f, delta.z);
            float step = Motor ? Motor.MaxStepHeight : 0.3f;
            for (int i = 0; i < 3 && h.sqrMagnitude > 1e-10f; i++)
            {
                float dist = h.magnitude;
                Vector3 dir = h / dist;
                float lowY = -(halfH - r) + Mathf.Min(step, halfH - r);
                Vector3 p1 = c + Vector3.up * lowY, p2 = c + Vector3.up * (halfH - r);
                if (!Physics.CapsuleCast(p1, p2, r * 0.95f, dir, out var hit, dist + Skin, mask, QueryTriggerInteraction.Ignore)) { c += h; break; }
                float travel = Mathf.Max(0f, hit.distance - Skin);
                c += dir * travel;
                Vector3 n = new Vector3(hit.normal.x, 0f, hit.normal.z);
                if (n.sqrMagnitude < 1e-6f) n = -dir; else n.Normalize();
                Vector3 left = dir * (dist - travel);
                h = left - n * Vector3.Dot(left, n);
                float into = Vector3.Dot(velocity, n);
                if (into < 0f) velocity -= n * into;
                disableAirControlUntilCollision = false;
                var info = new MovementHitInfo { velocity = velocity, hitCollider = hit.collider };
                onMovementHit?.Invoke(ref info);
            }
            float dy = delta.y, inner = halfH - r * 0.9f;
            bool grounded = false;
            if (dy > 0f)
            {
                if (Physics.SphereCast(c, r * 0.9f, Vector3.up, out var hit, inner + dy + Skin, mask, QueryTriggerInteraction.Ignore))
                {
                    c.y += Mathf.Clamp(hit.distance - inner - Skin, 0f, dy);
                    if (velocity.y > 0f) velocity.y = 0f;
                }
                else c.y += dy;
            }
            else
            {
                float probe = Unground > 0f ? 0f : wasGrounded ? step : 0.05f;
                if (Physics.SphereCast(c, r * 0.9f, Vector3.down, out var hit, inner - dy + probe, mask, QueryTriggerInteraction.Ignore))
                {
                    float gap = hit.distance - inner;
                    bool walkable = hit.normal.y >= Mathf.Cos((Motor ? Motor.MaxStableSlopeAngle : 55f) * Mathf.Deg2Rad);
                    if (walkable && Unground <= 0f || gap <= -dy)
                    {
                        c.y -= Mathf.Max(gap, -inner);
                        grounded = walkable;
                        if (walkable) estimatedGroundNormal = hit.normal;
                    }
                    else c.y += dy;
                }
                else c.y += dy;
            }
            transform.position = c - transform.rotation * (cap ? cap.center : Vector3.zero);
            if (grounded)
            {
                if (!wasGrounded)
                {
                    var info = new HitGroundInfo { velocity = velocity, position = c - Vector3.up * halfH, isValidForEffect = velocity.y < -5f };
                    onHitGroundServer?.Invoke(ref info);
                    onHitGroundAuthority?.Invoke(ref info);
                }
                jumpCount = 0;
                disableAirControlUntilCollision = false;
                if (velocity.y < 0f) velocity.y = 0f;
                lastGroundedTime = Run.FixedTimeStamp.now;
            }
            else estimatedGroundNormal = Vector3.up;
            isGrounded = grounded;
        }
    }
}
