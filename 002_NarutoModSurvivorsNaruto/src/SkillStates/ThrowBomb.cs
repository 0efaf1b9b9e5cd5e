/*
 * Throws the explosive kunai: a quarter into the state the projectile leaves along the aim for
 * Damage times the body's damage, and the state ends after Duration (both shortened by attack
 * speed). A subclass swaps the projectile, the damage, the duration and the throw gesture.
 */
using EntityStates;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    public class ThrowBomb : GenericProjectileBaseState
    {
        protected virtual GameObject Projectile { get { return NarutoAssets.bombProjectilePrefab; } }
        protected virtual float Damage { get { return NarutoTuning.KunaiDamage.Value; } }
        protected virtual float Duration { get { return 0.65f; } }

        public override void OnEnter()
        {
            projectilePrefab = Projectile;
            damageCoefficient = Damage;
            baseDuration = Duration;
            baseDelayBeforeFiringProjectile = 0.25f * Duration;
            attackSoundString = "HenryBombThrow";
            base.OnEnter();
        }

        public override void PlayAnimation(float duration)
        {
            PlayCrossfade("Gesture, Override", "RasenshurikenThrow", "Slash.playbackRate", duration, 0.05f);
        }
    }
}
