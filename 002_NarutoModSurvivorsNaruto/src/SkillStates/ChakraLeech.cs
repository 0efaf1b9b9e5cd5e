/*
 * Grants an attacker resource per enemy hit, scaled by its pool maximum; clones and calls with no
 * hits gain nothing.
 */
using EntityStates;
using UnityEngine;
using RoR2;
using SurvivorFramework.Resources;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
	public static class ChakraLeech
	{
		public static void OnHits(GameObject attacker, int enemiesHit)
		{
			if (!attacker || enemiesHit <= 0 || Clones.NarutoClones.IsClone(attacker)) return;

			ResourcePool pool = attacker.GetComponent<ResourcePool>();
			// With a max of 100 and a leech of 0.02, three hits add 6.
			if (pool) pool.Add(pool.max * NarutoTuning.M1ChakraLeech.Value * enemiesHit);
		}
	}
}
