/*
 * A clone death that skips the usual animation and sound, removes the model at once, spawns smoke
 * at the body's core, and has the server destroy the body promptly.
 */
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
	public class CloneDeath : GenericCharacterDeath
	{
		public override void PlayDeathAnimation(float crossfadeDuration = 0.1f) { }
		public override void PlayDeathSound() { }
		public override void CreateDeathEffects()
		{
			GameObject smoke = Clones.NarutoClones.Smoke();
			// Nothing spawns if either the smoke prefab or the body is missing.
			if (smoke && base.characterBody) EffectManager.SpawnEffect(smoke, new EffectData { origin = base.characterBody.corePosition, scale = 1.2f }, false);
		}
		public override void OnEnter()
		{
			base.OnEnter();
			base.DestroyModel();
			// Only the server destroys the body; clients just drop the model locally.
			if (NetworkServer.active) base.DestroyBodyAsapServer();
		}
	}
}
