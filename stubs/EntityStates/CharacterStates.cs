// Stand-in for Risk of Rain 2 (EntityStates: character main and death states), written for this project from its callers.
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public partial class BaseCharacterMain : BaseState
    {
        public struct SmoothingParameters
        {
            public float walkMagnitudeSmoothDamp, walkAngleSmoothDamp, forwardSpeedSmoothDamp, rightSpeedSmoothDamp, intoJumpTransitionTime;
        }

        public SmoothingParameters smoothingParameters = new SmoothingParameters
        {
            walkMagnitudeSmoothDamp = 0.2f, walkAngleSmoothDamp = 0.1f, forwardSpeedSmoothDamp = 0.1f, rightSpeedSmoothDamp = 0.1f, intoJumpTransitionTime = 0.05f
        };
        public Animator modelAnimator;
        public Vector3 estimatedVelocity;
        Vector3 previousPosition;
        Vector2 walkParams;

        public override void OnEnter()
        {
            base.OnEnter();
            modelAnimator = GetModelAnimator();
            previousPosition = transform.position;
        }

        public override void Update()
        {
            base.Update();
            float dt = Time.deltaTime;
            if (dt > 0f)
            {
                Vector3 p = transform.position;
                estimatedVelocity = (p - previousPosition) / dt;
                previousPosition = p;
            }
            UpdateAnimationParameters();
        }

        public virtual void UpdateAnimationParameters()
        {
            if (!modelAnimator) return;
            CharacterBody b = characterBody;
            CharacterMotor m = characterMotor;
            InputBankTest ib = inputBank;
            Vector3 move = ib ? ib.moveVector : Vector3.zero;
            bool moving = move.sqrMagnitude > 1e-4f && b && b.moveSpeed > Mathf.Epsilon;
            Vector3 fwd = characterDirection ? characterDirection.animatorForward : transform.forward;
            fwd.y = 0f;
            if (fwd.sqrMagnitude < 1e-4f) fwd = Vector3.forward;
            fwd.Normalize();
            Vector3 right = Vector3.Cross(Vector3.up, fwd);
            Vector2 target = moving ? new Vector2(Vector3.Dot(move, fwd), Vector3.Dot(move, right)) : Vector2.zero;
            float dt = Time.deltaTime;
            walkParams.x = Mathf.Lerp(walkParams.x, target.x, dt / Mathf.Max(dt, smoothingParameters.forwardSpeedSmoothDamp + dt));
            walkParams.y = Mathf.Lerp(walkParams.y, target.y, dt / Mathf.Max(dt, smoothingParameters.rightSpeedSmoothDamp + dt));
            modelAnimator.SetBool(AnimationParameters.isMoving, moving);
            modelAnimator.SetFloat(AnimationParameters.forwardSpeed, walkParams.x);
            modelAnimator.SetFloat(AnimationParameters.rightSpeed, walkParams.y);
            if (b)
            {
                modelAnimator.SetFloat(AnimationParameters.walkSpeed, b.moveSpeed);
                modelAnimator.SetBool(AnimationParameters.isSprinting, b.isSprinting);
            }
            if (m)
            {
                modelAnimator.SetBool(AnimationParameters.isGrounded, m.isGrounded);
                modelAnimator.SetFloat(AnimationParameters.upSpeed, m.velocity.y);
            }
        }
    }

    public partial class GenericCharacterMain : BaseCharacterMain
    {
        public Vector3 moveVector;
        public Vector3 aimDirection;
        public bool jumpInputReceived;
        public bool sprintInputReceived;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            GatherInputs();
            HandleMovements();
            PerformInputs();
        }

        public virtual void GatherInputs()
        {
            InputBankTest ib = inputBank;
            if (!ib) return;
            moveVector = ib.moveVector;
            aimDirection = ib.aimDirection;
            jumpInputReceived |= ib.jump.justPressed;
            sprintInputReceived |= ib.sprint.down;
        }

        public virtual void HandleMovements()
        {
            if (characterMotor) characterMotor.moveDirection = moveVector;
            if (characterDirection) characterDirection.moveVector = moveVector;
            ProcessJump();
        }

        public virtual void ProcessJump()
        {
            CharacterMotor m = characterMotor;
            CharacterBody b = characterBody;
            if (!jumpInputReceived || !m || !b) return;
            if (m.jumpCount >= b.maxJumpCount) return;
            bool bonus = m.jumpCount >= b.baseJumpCount;
            if (modelAnimator)
            {
                int layer = modelAnimator.GetLayerIndex("Body");
                if (layer >= 0) modelAnimator.CrossFadeInFixedTime(m.jumpCount == 0 ? "Jump" : "BonusJump", smoothingParameters.intoJumpTransitionTime, layer);
            }
            m.Jump(bonus ? 1.5f : 1f, bonus ? 1.5f : 1f);
        }

        public virtual void PerformInputs()
        {
            if (isAuthority)
            {
                CharacterBody b = characterBody;
                if (b)
                {
                    Vector3 flatAim = new Vector3(aimDirection.x, 0f, aimDirection.z);
                    bool forward = moveVector.sqrMagnitude > 0.01f && ((b.bodyFlags & CharacterBody.BodyFlags.SprintAnyDirection) != 0
                        || flatAim.sqrMagnitude < 1e-6f || Vector3.Dot(moveVector.normalized, flatAim.normalized) > 0.5f);
                    if (!forward) b.isSprinting = false;
                    else if (sprintInputReceived) b.isSprinting = true;
                }
                SkillLocator sl = skillLocator;
                InputBankTest ib = inputBank;
                if (sl && ib)
                {
                    HandleSkill(sl.primary, ib.skill1);
                    HandleSkill(sl.secondary, ib.skill2);
                    HandleSkill(sl.utility, ib.skill3);
                    HandleSkill(sl.special, ib.skill4);
                }
            }
            jumpInputReceived = false;
            sprintInputReceived = false;
        }

        void HandleSkill(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (!skill || !skill.skillDef) return;
            if (!(skill.mustKeyPress ? button.justPressed : button.down)) return;
            if (CanExecuteSkill(skill)) skill.ExecuteIfReady();
        }

        public virtual bool CanExecuteSkill(GenericSkill skillSlot) => true;

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }

    public partial class GenericCharacterDeath : BaseState
    {
        public static float bodyPreservationDuration = 4f;
        public Transform cachedModelTransform;

        public virtual bool shouldAutoDestroy => true;

        public override void OnEnter()
        {
            base.OnEnter();
            cachedModelTransform = modelLocator ? modelLocator.modelTransform : null;
            if (isAuthority)
                foreach (EntityStateMachine esm in gameObject.GetComponents<EntityStateMachine>())
                    if (esm != outer) esm.SetNextState(new Idle());
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            PlayDeathSound();
            PlayDeathAnimation();
            CreateDeathEffects();
        }

        /// <summary>
        /// Empty here, so a death plays no sound, while RoR2 plays the body's death sound from its
        /// SfxLocator.
        /// </summary>
        public virtual void PlayDeathSound() { }

        public virtual void PlayDeathAnimation(float crossfadeDuration = 0.1f)
        {
            Animator a = GetModelAnimator();
            if (!a) return;
            int layer = a.GetLayerIndex("Body");
            if (layer >= 0) a.CrossFadeInFixedTime("Death", crossfadeDuration, layer);
        }

        public virtual void CreateDeathEffects() { }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (NetworkServer.active && shouldAutoDestroy && fixedAge >= bodyPreservationDuration) DestroyBodyAsapServer();
        }

        public void DestroyModel()
        {
            if (cachedModelTransform) Destroy(cachedModelTransform.gameObject);
            cachedModelTransform = null;
        }

        public void DestroyBodyAsapServer()
        {
            if (gameObject) Destroy(gameObject);
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
