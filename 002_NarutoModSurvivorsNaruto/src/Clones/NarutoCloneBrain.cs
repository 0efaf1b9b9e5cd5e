using System.Collections.Generic;
using System.Linq;
using EntityStates;
using NarutoMod.Survivors.Naruto.SkillStates;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using SurvivorFramework.Effects;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.Clones
{
	/// <summary>
	/// The clone AI on the clone master (server). Each AI tick it picks the AISkillDriver group the
	/// BaseAI may use (F_* follow, S_* hold a post, A_* assault), sets their ranges from the Clone
	/// settings and adds what drivers can't do: stats that follow the owner, dodges, leaps, the odd
	/// Rasengan, kunai from the post, smoke teleports back to the leader, mimicking the owner's input,
	/// charging chakra and the owner's relayed jumps.
	/// </summary>
	public class NarutoCloneBrain : MonoBehaviour
	{
		struct QueuedMove { public CloneMove kind; public Vector3 velocity; public float at; }

		CharacterMaster master;
		BaseAI ai;
		AISkillDriver[] drivers;
		/// <summary>Follow drivers that move on the leader; they move on customTarget while guarding a teammate.</summary>
		readonly List<AISkillDriver> leaderDrivers = new List<AISkillDriver>();
		readonly List<QueuedMove> moves = new List<QueuedMove>();
		static readonly List<CharacterMaster> squad = new List<CharacterMaster>();
		static ProjectileController[] projectiles = new ProjectileController[0];
		static float projectilesAt = -1f;

		CloneCommand command = CloneCommand.Follow;
		GameObject orderTarget;   // the attack target, or the teammate to guard
		GameObject prey;          // what an attacking clone is after right now
		GameObject post;          // marker on a staying clone's post
		CharacterBody leaderBody;
		bool engaged, brokeOff, flying, mimicRasengan;
		float tickTimer, stagger, lastHealth = -1f, stuckSince, bestDistance = float.MaxValue;
		float nextDodgeAt, dodgeAt = -1f, dodgeUntil, nextLeapAt, nextRasenganAt, holdSecondaryUntil, nextKunaiAt;
		Vector3 dodgeDir, rasenganSpot;
		int ringIndex, ringCount = 1;

		/// <summary>Following the owner (or a teammate) or mimicking him: these clones copy his jumps and leaps.</summary>
		public bool IsFollowing => command == CloneCommand.Follow || command == CloneCommand.FollowFight || command == CloneCommand.Mimic;

		void Awake()
		{
			master = GetComponent<CharacterMaster>();
			ai = GetComponent<BaseAI>();
			drivers = GetComponents<AISkillDriver>();
			foreach (var d in drivers)
				if (d.moveTargetType == AISkillDriver.TargetType.CurrentLeader) leaderDrivers.Add(d);
			stagger = Random.Range(0f, 0.08f);
		}

		void OnDestroy()
		{
			if (post) Destroy(post);
		}

		CharacterBody Owner
		{
			get { var m = NarutoClones.OwnerMaster(master); return m ? m.GetBody() : null; }
		}

		/// <summary>
		/// The clone's stats follow the owner: HP is Hp Base plus Hp Per Level for each owner level,
		/// damage a fraction of the owner's final damage, crit copied. Recalculates only on a change.
		/// </summary>
		public void RefreshStatsNow()
		{
			var body = master ? master.GetBody() : null;
			var owner = Owner;
			if (!body || !owner) return;
			float hp = NarutoTuning.CloneHpBase.Value + NarutoTuning.CloneHpPerLevel.Value * Mathf.Max(0f, owner.level - 1f);
			float damage = owner.damage * NarutoTuning.CloneDamageFraction.Value;
			if (Mathf.Approximately(body.baseMaxHealth, hp) && Mathf.Approximately(body.baseDamage, damage)
				&& Mathf.Approximately(body.baseCrit, owner.crit) && body.levelMaxHealth == 0f) return;
			body.baseMaxHealth = hp; body.levelMaxHealth = 0f;
			body.baseDamage = damage; body.levelDamage = 0f;
			body.baseCrit = owner.crit; body.levelCrit = 0f;
			body.RecalculateStats();
		}

		/// <summary>SERVER: a new order. Dismiss is NarutoClones' (it kills the clone).</summary>
		public void SetCommand(CloneCommand cmd, GameObject target)
		{
			if (cmd == CloneCommand.Dismiss) return;
			var body = master ? master.GetBody() : null;
			if (command == CloneCommand.Charge && cmd != CloneCommand.Charge && body)
			{
				var weapon = EntityStateMachine.FindByCustomName(body.gameObject, "Weapon");
				if (weapon && weapon.state is CloneChargeChakra) weapon.SetNextStateToMain();
			}
			ai.enabled = cmd != CloneCommand.Mimic; // a mimic drives its own inputs
			command = cmd == CloneCommand.FollowFight ? CloneCommand.Follow : cmd;
			orderTarget = target;
			prey = null;
			brokeOff = false;
			holdSecondaryUntil = 0f;
			bestDistance = float.MaxValue;
			stuckSince = Time.time;
			if (command == CloneCommand.Stay && post) { Destroy(post); post = null; } // the next tick posts it here
			if (command == CloneCommand.Attack)
				nextRasenganAt = Time.time + Random.Range(1f, NarutoTuning.CloneRasenganIntervalMin.Value);
			tickTimer = 0f;
		}

		/// <summary>SERVER: copy one of the owner's moves (jump, air jump, leap charge, leap) on the clone's Body machine.</summary>
		public void QueueMove(CloneMove kind, Vector3 velocity)
		{
			if (kind == CloneMove.FlyOn || kind == CloneMove.FlyOff || moves.Count > 8) return;
			moves.Add(new QueuedMove { kind = kind, velocity = velocity, at = Time.time + stagger });
		}

		void FixedUpdate()
		{
			if (!NetworkServer.active) return;
			var body = master ? master.GetBody() : null;
			var owner = Owner;
			if (!body || !owner || !body.healthComponent || !body.healthComponent.alive) return;
			tickTimer -= Time.fixedDeltaTime;
			if (tickTimer <= 0f)
			{
				tickTimer = NarutoTuning.CloneAiTickSeconds.Value;
				RefreshStatsNow();
				Tick(body, owner);
			}
			RunMoves(body);
			// Inputs the drivers can't give, pushed over the BaseAI's for this frame.
			var bank = body.inputBank;
			if (!bank) return;
			float now = Time.time;
			if (command == CloneCommand.Mimic) Mimic(body, owner, bank);
			if (now < holdSecondaryUntil) { bank.skill1.PushState(false); bank.skill2.PushState(true); }
			if (dodgeAt > 0f && now >= dodgeAt) { bank.skill3.PushState(true); dodgeUntil = now + 0.1f; dodgeAt = -1f; }
			if (now < dodgeUntil) bank.moveVector = dodgeDir;
			if (flying && leaderBody)
			{
				// Flight goes where the aim points: look at the leader unless fighting or mimicking.
				Vector3 to = leaderBody.corePosition - bank.aimOrigin;
				if (!engaged && command != CloneCommand.Mimic && to.sqrMagnitude > 1f) bank.aimDirection = to.normalized;
				bank.jump.PushState(to.y > 1.5f);
			}
		}

		void Tick(CharacterBody body, CharacterBody owner)
		{
			foreach (var d in drivers) d.enabled = false;
			engaged = false;
			leaderBody = owner;
			if (command == CloneCommand.Follow && orderTarget && orderTarget != owner.gameObject && NarutoClones.Alive(orderTarget))
				leaderBody = orderTarget.GetComponent<CharacterBody>();
			switch (command)
			{
				case CloneCommand.Charge: Charge(body); break;
				case CloneCommand.Mimic: Ring(); break;
				case CloneCommand.Stay: Hold(body); break;
				case CloneCommand.Attack: Assault(body, owner); break;
				default: Follow(body, leaderBody, owner); break;
			}
			if (IsFollowing)
			{
				OwnerTrail.Record(leaderBody);
				CheckTeleport(body, leaderBody);
			}
			SetFlight(body, IsFollowing && leaderBody == owner && NarutoClones.OwnerFlying(owner));
			if (command != CloneCommand.Charge) CheckDodge(body);
			lastHealth = body.healthComponent.health;
		}

		/// <summary>Enables one driver of the group with these distance limits to its move target.</summary>
		void Drive(string name, float min = 0f, float max = float.PositiveInfinity)
		{
			foreach (var d in drivers)
			{
				if (d.customName != name) continue;
				d.enabled = true;
				d.minDistance = min;
				d.maxDistance = max;
			}
		}

		// ============================ orders ============================

		/// <summary>
		/// F_*: return past the leash, strike in range of the enemy the leader fights, chase it, follow
		/// to the follow distance, idle. The enemy is what the leader hits, else what last hit him,
		/// else the enemy nearest to him within the engage range.
		/// </summary>
		void Follow(CharacterBody body, CharacterBody lead, CharacterBody owner)
		{
			float leash = NarutoTuning.CloneLeashDistance.Value, near = NarutoTuning.CloneFollowDistance.Value;
			float d = Vector3.Distance(body.footPosition, lead.footPosition);
			if (d > leash) brokeOff = true;
			else if (d < near * 2f) brokeOff = false;
			bool guard = lead != owner;
			foreach (var l in leaderDrivers)
				l.moveTargetType = guard ? AISkillDriver.TargetType.Custom : AISkillDriver.TargetType.CurrentLeader;
			ai.customTarget.gameObject = guard ? lead.gameObject : null;
			GameObject enemy = null;
			if (!brokeOff)
			{
				enemy = NarutoClones.PlayerTarget(lead);
				if (!Within(enemy, lead.corePosition, leash)) enemy = NarutoClones.LastAttacker(lead);
				if (!Within(enemy, lead.corePosition, leash)) enemy = Nearest(lead.corePosition, NarutoTuning.CloneEngageRange.Value, Team(body));
			}
			Drive("F_Return", leash);
			if (enemy)
			{
				engaged = true;
				ai.currentEnemy.gameObject = enemy;
				Drive("F_Strike", 0f, NarutoTuning.CloneStrikeRange.Value);
				Drive("F_Chase");
			}
			Drive("F_Follow", near);
			Drive("F_Idle");
		}

		/// <summary>S_*: fight enemies inside the stay radius of the post, return to it, kunai at enemies further out.</summary>
		void Hold(CharacterBody body)
		{
			if (!post)
			{
				post = new GameObject("NarutoCloneStayPost");
				post.transform.position = body.footPosition;
			}
			ai.customTarget.gameObject = post;
			Vector3 at = post.transform.position;
			float radius = NarutoTuning.CloneStayRadius.Value;
			var enemy = Nearest(at, radius, Team(body));
			if (enemy)
			{
				engaged = true;
				ai.currentEnemy.gameObject = enemy;
				Drive("S_Return", radius + NarutoTuning.CloneStrikeRange.Value);
				Drive("S_Strike", 0f, NarutoTuning.CloneStrikeRange.Value);
				Drive("S_Chase");
			}
			else
			{
				Drive("S_Return", 1.5f);
				var far = Nearest(at, NarutoTuning.CloneStayKunaiRange.Value, Team(body));
				if (far && Time.time >= nextKunaiAt && Vector3.Distance(body.footPosition, at) < 3f) Throw(body, far);
			}
			Drive("S_Idle");
		}

		void Throw(CharacterBody body, GameObject enemy)
		{
			var hand = EntityStateMachine.FindByCustomName(body.gameObject, "Weapon2");
			if (!hand || !hand.IsInMainState() || !body.inputBank) return;
			nextKunaiAt = Time.time + NarutoTuning.CloneStayKunaiInterval.Value;
			ai.currentEnemy.gameObject = enemy; // S_Idle keeps aiming at it
			var dir = Center(enemy) - body.inputBank.aimOrigin;
			if (dir.sqrMagnitude > 0.01f) body.inputBank.aimDirection = dir.normalized;
			hand.SetNextState(new ThrowKunai());
		}

		/// <summary>
		/// A_*: swarm the ordered target, or hunt the enemy nearest to the clone within the hunt range
		/// (and the next one when it dies); leap at prey above, a Rasengan now and then. Nothing to
		/// hunt: follow the owner meanwhile.
		/// </summary>
		void Assault(CharacterBody body, CharacterBody owner)
		{
			if (!NarutoClones.Alive(prey))
				prey = NarutoClones.Alive(orderTarget) ? orderTarget : Nearest(body.corePosition, NarutoTuning.CloneHuntRange.Value, Team(body));
			if (!prey) { Follow(body, owner, owner); return; }
			engaged = true;
			ai.customTarget.gameObject = prey;
			ai.currentEnemy.gameObject = prey;
			Drive("A_Strike", 0f, NarutoTuning.CloneStrikeRange.Value);
			Drive("A_Chase");
			float now = Time.time;
			Vector3 to = Center(prey) - body.footPosition;
			var flat = new Vector3(to.x, 0f, to.z);
			var motor = body.characterMotor;
			if (to.y > 3f && flat.magnitude < 30f && motor && motor.isGrounded && now >= nextLeapAt)
			{
				// Charge-jump: coil, then a leap whose apex reaches the prey's height.
				nextLeapAt = now + NarutoTuning.CloneLeapCooldown.Value;
				float g = Mathf.Max(1f, -Physics.gravity.y * NarutoTuning.JumpLeapGravity.Value);
				float vy = Mathf.Sqrt(2f * g * (to.y + 1.5f));
				var v = Vector3.ClampMagnitude(flat / Mathf.Max(0.3f, vy / g) + Vector3.up * vy, NarutoTuning.JumpLeapSpeedCap.Value);
				moves.Add(new QueuedMove { kind = CloneMove.ChargeStart, at = now });
				moves.Add(new QueuedMove { kind = CloneMove.Leap, velocity = v, at = now + 0.35f });
			}
			else if (to.magnitude < 25f && now >= nextRasenganAt)
			{
				float min = NarutoTuning.CloneRasenganIntervalMin.Value;
				holdSecondaryUntil = now + Random.Range(0.3f, 1.2f);
				nextRasenganAt = now + Random.Range(min, Mathf.Max(min, NarutoTuning.CloneRasenganIntervalMax.Value));
			}
		}

		void Charge(CharacterBody body)
		{
			var weapon = EntityStateMachine.FindByCustomName(body.gameObject, "Weapon");
			if (weapon && !(weapon.state is CloneChargeChakra))
				weapon.SetInterruptState(new CloneChargeChakra(), InterruptPriority.Any);
		}

		/// <summary>This clone's place in the ring of the owner's mimicking clones.</summary>
		void Ring()
		{
			NarutoClones.ClonesOf(NarutoClones.OwnerMaster(master), squad);
			ringIndex = 0;
			ringCount = 0;
			foreach (var m in squad)
			{
				var b = m.GetComponent<NarutoCloneBrain>();
				if (!b || b.command != CloneCommand.Mimic) continue;
				if (m == master) ringIndex = ringCount;
				ringCount++;
			}
		}

		/// <summary>
		/// Replays the owner's buttons, aims at his aim point (the Rasengan at a spot of its own around
		/// it) and copies his movement while keeping this clone's place in the ring around him.
		/// </summary>
		void Mimic(CharacterBody body, CharacterBody owner, InputBankTest bank)
		{
			NarutoClones.MimicInput input;
			bool live = NarutoClones.TryGetMimic(owner, out input);
			byte buttons = live ? input.buttons : (byte)0;
			bool rasengan = (buttons & NarutoClones.BtnSecondary) != 0;
			Vector3 aimAt = live ? input.aimPoint
				: bank.aimOrigin + (owner.inputBank ? owner.inputBank.aimDirection : bank.aimDirection) * 60f;
			if (rasengan && !mimicRasengan)
			{
				float spread = NarutoTuning.CloneMimicRasenganSpread.Value;
				float r = spread > 0f ? Mathf.Clamp(Vector3.Distance(bank.aimOrigin, aimAt) * spread, 1.5f, 10f) : 0f;
				float a = Random.Range(0f, 2f * Mathf.PI);
				rasenganSpot = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * r;
			}
			mimicRasengan = rasengan;
			var dir = aimAt + (rasengan ? rasenganSpot : Vector3.zero) - bank.aimOrigin;
			if (dir.sqrMagnitude > 0.01f) bank.aimDirection = dir.normalized;
			bank.skill1.PushState((buttons & NarutoClones.BtnPrimary) != 0);
			bank.skill2.PushState(rasengan);
			bank.skill3.PushState(false);
			bank.skill4.PushState((buttons & NarutoClones.BtnSpecial) != 0);
			bank.sprint.PushState((buttons & NarutoClones.BtnSprint) != 0);

			// Rings of up to 8, each row one spacing further out.
			float spacing = NarutoTuning.CloneMimicSpacing.Value;
			int row = ringIndex / 8, perRow = Mathf.Clamp(ringCount - row * 8, 1, 8);
			float angle = (360f * (ringIndex % 8) / perRow + row * 22.5f) * Mathf.Deg2Rad;
			var slot = owner.footPosition + new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle)) * spacing * (row + 1);
			var toSlot = slot - body.footPosition;
			toSlot.y = 0f;
			var move = live ? input.move : Vector3.zero;
			if (toSlot.sqrMagnitude > 0.25f) move += toSlot.normalized * Mathf.Clamp01(toSlot.magnitude / spacing);
			bank.moveVector = Vector3.ClampMagnitude(move, 1f);
		}

		// ============================ movement ============================

		void RunMoves(CharacterBody body)
		{
			if (moves.Count == 0) return;
			var machine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
			var main = machine ? machine.state as NarutoMain : null;
			float now = Time.time;
			for (int i = 0; i < moves.Count; i++)
			{
				var m = moves[i];
				if (m.at > now) continue;
				moves.RemoveAt(i--);
				if (main == null) continue;
				switch (m.kind)
				{
					case CloneMove.Jump: main.PuppetJump(); break;
					case CloneMove.AirJump: main.PuppetAirJump(); break;
					case CloneMove.ChargeStart: main.PuppetCharge(true); break;
					case CloneMove.ChargeCancel: main.PuppetCharge(false); break;
					case CloneMove.Leap: main.PuppetLeap(m.velocity); break;
				}
			}
		}

		/// <summary>
		/// Past the teleport distance, or far behind and no closer for the stuck time (not while
		/// fighting): vanish in smoke and reappear behind the leader, on his recorded path.
		/// </summary>
		void CheckTeleport(CharacterBody body, CharacterBody lead)
		{
			float now = Time.time, d = Vector3.Distance(body.footPosition, lead.footPosition);
			float far = Mathf.Max(2f * NarutoTuning.CloneFollowDistance.Value, 8f);
			if (command == CloneCommand.Mimic) far += NarutoTuning.CloneMimicSpacing.Value * (ringCount / 8 + 1);
			if (d <= far || engaged || d < bestDistance - 1f) { bestDistance = d; stuckSince = now; }
			if (d <= NarutoTuning.CloneTeleportDistance.Value && now - stuckSince <= NarutoTuning.CloneStuckSeconds.Value) return;
			float near = NarutoTuning.CloneFollowDistance.Value;
			var back = lead.characterDirection ? -lead.characterDirection.forward : -lead.transform.forward;
			var spot = OwnerTrail.Behind(lead, near + 1f, NarutoTuning.CloneTeleportDistance.Value * 0.5f) ?? lead.footPosition + back * near;
			VanillaEffects.Spawn(NarutoClones.Smoke(), body.corePosition, 1.2f, true);
			TeleportHelper.TeleportBody(body, spot);
			VanillaEffects.Spawn(NarutoClones.Smoke(), spot + Vector3.up * 0.6f, 1.2f, true);
			bestDistance = float.MaxValue;
			stuckSince = now;
		}

		/// <summary>Following clones fly while their owner flies (NarutoMain's flight reads the aim and jump).</summary>
		void SetFlight(CharacterBody body, bool on)
		{
			if (on == flying || !body.characterMotor) return;
			flying = on;
			NarutoAirFlags.Of(body.gameObject).SetFlying(body.characterMotor, on);
			if (!on && body.inputBank) body.inputBank.jump.PushState(false);
		}

		/// <summary>Just hit, or an enemy projectile closing in: dodge-dash sideways after a reaction delay.</summary>
		void CheckDodge(CharacterBody body)
		{
			float now = Time.time;
			bool hit = lastHealth >= 0f && body.healthComponent.health < lastHealth - 0.01f;
			if (!NarutoTuning.CloneDodgeEnabled.Value || now < nextDodgeAt || dodgeAt > 0f) return;
			var enemy = ai.currentEnemy.gameObject;
			var threat = hit ? (enemy ? body.corePosition - Center(enemy) : body.transform.forward) : IncomingProjectile(body);
			threat.y = 0f;
			if (threat.sqrMagnitude < 1e-4f) { if (!hit) return; threat = body.transform.forward; }
			dodgeDir = Vector3.Cross(Vector3.up, threat.normalized) * (Random.value < 0.5f ? 1f : -1f);
			float react = NarutoTuning.CloneDodgeReactMin.Value;
			dodgeAt = now + Random.Range(react, Mathf.Max(react, NarutoTuning.CloneDodgeReactMax.Value));
			nextDodgeAt = dodgeAt + NarutoTuning.CloneDodgeCooldown.Value;
		}

		/// <summary>Velocity of an enemy projectile within 8 m heading at the body, or zero.</summary>
		static Vector3 IncomingProjectile(CharacterBody body)
		{
			if (Time.time - projectilesAt > 0.1f || Time.time < projectilesAt)
			{
				projectiles = Object.FindObjectsOfType<ProjectileController>();
				projectilesAt = Time.time;
			}
			var team = Team(body);
			foreach (var p in projectiles)
			{
				if (!p || (p.teamFilter && p.teamFilter.teamIndex == team)) continue;
				var rb = p.GetComponent<Rigidbody>();
				var v = rb ? rb.velocity : p.transform.forward;
				var to = body.corePosition - p.transform.position;
				if (to.sqrMagnitude < 64f && Vector3.Dot(v.normalized, to.normalized) > 0.6f) return v;
			}
			return Vector3.zero;
		}

		// ============================ queries ============================

		static TeamIndex Team(CharacterBody body) => body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;

		static Vector3 Center(GameObject go)
		{
			var b = go.GetComponent<CharacterBody>();
			return b ? b.corePosition : go.transform.position;
		}

		static bool Within(GameObject go, Vector3 from, float range) =>
			NarutoClones.Alive(go) && (Center(go) - from).sqrMagnitude <= range * range;

		/// <summary>The living enemy of <paramref name="team"/> nearest to a point, within range.</summary>
		static GameObject Nearest(Vector3 from, float range, TeamIndex team)
		{
			var search = new BullseyeSearch
			{
				teamMaskFilter = TeamMask.GetEnemyTeams(team),
				filterByLoS = false,
				searchOrigin = from,
				maxDistanceFilter = range,
				sortMode = BullseyeSearch.SortMode.Distance,
			};
			search.RefreshCandidates();
			var hb = search.GetResults().FirstOrDefault();
			return hb && hb.healthComponent ? hb.healthComponent.gameObject : null;
		}
	}
}
