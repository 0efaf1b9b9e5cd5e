/*
 * Throws Count tailed-beast balls one Interval apart. Each ball visual is created Lead seconds
 * before its launch time, grown in Update from 20% to full size over that lead, then swapped for a
 * projectile through KuramaBeastBomb.FireBomb. Only one ball visual exists at a time, and the
 * authority ends the state half a second after the last scheduled throw.
 */
using EntityStates;
using R2API;
using RoR2;
using UnityEngine;
using Util = RoR2.Util;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    /// <summary>Chakra Bomb Barrage — 4 tailed-beast balls thrown in quick succession along your aim.</summary>
    public class KuramaBombBarrage : KuramaAvatarSkill, IFormTechnique, IRooted
    {
        private const int Count = 4;
        private const float ReleaseLen = 1.3666667f;   // Tail_Beast_Ball_Release animation length
        private const float Lead = 0.18f;      // each ball forms in the hand just before it's thrown
        private GameObject ball;               // the ball currently forming/held in the hand
        private float ballAt = -1f;
        private int fired;
        /// <summary>
        /// Floored at 0.1 s so that consecutive balls never share a launch time.
        /// </summary>
        private float Interval => Mathf.Max(0.1f, NarutoTuning.AvatarBarrageInterval.Value);

        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound("Play_voidman_m2_chargeUp", gameObject);
        }

        private float Diameter => KuramaBeastBomb.FullDiameter * 0.7f;   // each ball is smaller than the held bomb

        public override void Update()
        {
            base.Update();
            if (!ball) return;
            float k = Mathf.Clamp01((fixedAge - ballAt) / Lead);          // each ball forms in the hand just before it's thrown
            ball.transform.localScale = Vector3.one * Diameter * Mathf.Lerp(0.2f, 1f, k) / 0.9f;
            ball.transform.position = KuramaBeastBomb.MouthPoint(this, Diameter);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            FaceAim();
            if (fired < Count)
            {
                // Ball n launches at n * Interval. With Interval 0.3 that is 0, 0.3, 0.6 and 0.9
                // s, and the next visual appears 0.18 s earlier, at 0.12, 0.42 and 0.72 s.
                float at = fired * Interval;
                if (!ball && fixedAge >= at - Lead)
                {
                    ball = KuramaBeastBomb.MakeBall();
                    ballAt = fixedAge;
                    Anim("Skill3", 0.82f, 1.7f);                       // each throw reads as a fast little snap
                }
                if (ball && fixedAge >= at)
                {
                    var from = ball.transform.position;
                    Destroy(ball); ball = null;
                    Util.PlaySound("Play_voidman_m2_shoot", gameObject);
                    // A fixed frac of 0.7 gives each ball 88% of the charge damage range and force
                    // 0.7, further scaled by the barrage multiplier.
                    if (isAuthority) KuramaBeastBomb.FireBomb(this, from, 0.7f, NarutoTuning.AvatarBarrageDamageMult.Value);
                    fired++;
                }
            }
            else if (isAuthority && fixedAge >= (Count - 1) * Interval + 0.5f) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // Clears a ball visual left in the hand when the state ends between forming it and
            // throwing it.
            if (ball) Destroy(ball);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Skill; }
    }
}
