using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.Clones
{
	/// <summary>
	/// The recent path of each leader (the owner, or a teammate the clones guard): spots the leader
	/// really stood on, so a clone that is stuck or left far behind can reappear on it, behind him.
	/// </summary>
	public static class OwnerTrail
	{
		const int MaxPoints = 32;
		const float Spacing = 1.5f;
		static readonly Dictionary<CharacterBody, List<Vector3>> trails = new Dictionary<CharacterBody, List<Vector3>>();

		/// <summary>Adds the leader's feet to his path once he has moved on far enough; only on the ground or in flight.</summary>
		public static void Record(CharacterBody leader)
		{
			if (!leader) return;
			bool grounded = leader.characterMotor && leader.characterMotor.isGrounded;
			if (!grounded && !NarutoClones.OwnerFlying(leader)) return;
			List<Vector3> path;
			if (!trails.TryGetValue(leader, out path))
			{
				if (trails.Count > 16)
				{
					var dead = new List<CharacterBody>();
					foreach (var key in trails.Keys) if (!key) dead.Add(key);
					foreach (var key in dead) trails.Remove(key);
				}
				trails[leader] = path = new List<Vector3>();
			}
			var foot = leader.footPosition;
			if (path.Count > 0 && (path[path.Count - 1] - foot).sqrMagnitude < Spacing * Spacing) return;
			path.Add(foot);
			if (path.Count > MaxPoints) path.RemoveAt(0);
		}

		/// <summary>
		/// The spot on the leader's path about <paramref name="distance"/> metres behind him (walked
		/// along the path), or null when the path is empty or leads further away than <paramref name="maxAway"/>.
		/// </summary>
		public static Vector3? Behind(CharacterBody leader, float distance, float maxAway)
		{
			List<Vector3> path;
			if (!leader || !trails.TryGetValue(leader, out path) || path.Count == 0) return null;
			var here = leader.footPosition;
			var prev = here;
			float walked = 0f;
			for (int i = path.Count - 1; i >= 0; i--)
			{
				walked += Vector3.Distance(prev, path[i]);
				prev = path[i];
				if (walked >= distance) break;
			}
			return (prev - here).sqrMagnitude <= maxAway * maxAway ? prev : (Vector3?)null;
		}

		/// <summary>Forget every path (stage start).</summary>
		public static void Clear() { trails.Clear(); }
	}
}
