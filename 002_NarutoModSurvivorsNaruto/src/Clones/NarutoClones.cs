using System.Collections.Generic;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.CharacterAI;
using SurvivorFramework.Effects;
using SurvivorFramework.Resources;
using EntityStates;
using NarutoMod.Modules;
using NarutoMod.Survivors.Naruto.Components;
using NarutoMod.Survivors.Naruto.SkillStates;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.Clones
{
    public static class NarutoClones
    {
        public static GameObject bodyPrefab;
        public static GameObject masterPrefab;
		/// <summary>Reused list for squad queries.</summary>
		static readonly List<CharacterMaster> scratch = new List<CharacterMaster>();

		/// <summary>Mid-fight attacker on each player — the squad's GUESS until the player hits something.</summary>
		static readonly Dictionary<CharacterBody, GameObject> lastAttacker = new Dictionary<CharacterBody, GameObject>();

		/// <summary>The player's REAL current target, observed off their own damage events (server).</summary>
		struct Hit { public GameObject target; public float time; }
		static readonly Dictionary<CharacterBody, Hit> playerTarget = new Dictionary<CharacterBody, Hit>();

		/// <summary>An owner's most recent input snapshot, keyed by the owner's netId.</summary>
		internal static readonly Dictionary<NetworkInstanceId, MimicInput> mimic =
			new Dictionary<NetworkInstanceId, MimicInput>();

		/// <summary>Owners who are flying right now — following clones track the owner's height
		/// while the owner is in this set.</summary>
		static readonly HashSet<CharacterBody> flyingOwners = new HashSet<CharacterBody>();

		public const byte BtnPrimary = 1, BtnSecondary = 2, BtnSpecial = 8, BtnSprint = 32;

        public static void CreatePrefabs(GameObject narutoBody, string tokenPrefix)
        {
            bodyPrefab = narutoBody.InstantiateClone("NarutoCloneBody", true);
            Strip<NarutoCloneController>();
            Strip<NarutoFormController>();
            Strip<NarutoChakraController>();
            Strip<SurvivorFramework.Forms.FormController>();
            Strip<SurvivorFramework.Mastery.MasteryTracker>();
            Strip<ResourcePool>();
            Strip<SurvivorFramework.Defense.SubstitutionController>();
            Strip<NarutoSageSense>();
            Strip<NarutoDisguise>();
            Strip<NarutoCameraZoom>();
            Strip<RasenshurikenDetonator>();
            Strip<NarutoFormAbility>();
            Strip<NarutoKuramaAvatar>();
            // Ragdolls inside the copied model are not wanted on a clone
            var ml = bodyPrefab.GetComponent<ModelLocator>();
            if (ml && ml.modelTransform)
                foreach (var rc in ml.modelTransform.GetComponentsInChildren<RagdollController>(true))
                    Object.DestroyImmediate(rc);

            bodyPrefab.AddComponent<NarutoCloneMarker>();

            var cb = bodyPrefab.GetComponent<CharacterBody>();
            cb.baseNameToken = tokenPrefix + "CLONE_NAME";
            cb.subtitleNameToken = tokenPrefix + "CLONE_SUBTITLE";
            ApplyPrefabStats();

            // The Body machine starts straight in its main state.
            foreach (var machine in bodyPrefab.GetComponents<EntityStateMachine>())
            {
                if (machine.customName == "Body")
                    machine.initialStateType = machine.mainStateType;
            }
            cb.preferredInitialStateType = new SerializableEntityStateType(typeof(NarutoMod.Survivors.Naruto.SkillStates.NarutoMain));

            // A clone's DEATH is the disappearing act, NOT an avatar death.
            var cdb = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (cdb) cdb.deathState = new SerializableEntityStateType(typeof(CloneDeath));

            Content.AddCharacterBodyPrefab(bodyPrefab);

            // ---- master ----
            masterPrefab = Prefabs.CreateBlankMasterPrefab(bodyPrefab, "NarutoCloneMaster");
            var cm = masterPrefab.GetComponent<CharacterMaster>();
            cm.destroyOnBodyDeath = true; // a return-kill removes body AND master together

            var ai = masterPrefab.GetComponent<BaseAI>();
            ai.fullVision = true;
            ai.neverRetaliateFriendlies = true;
            // Follow the owner's target.
            ai.copyLeaderTarget = true;
            ai.aimVectorDampTime = 0.05f;
            ai.aimVectorMaxSpeed = 720f;

            // ---- drivers ----
            // ORDER MATTERS: BaseAI iterates skillDrivers front-to-back.
            AddDrivers(masterPrefab);

            masterPrefab.AddComponent<NarutoCloneBrain>();
        }

		static void Strip<T>() where T : Component
		{
			foreach (var c in bodyPrefab.GetComponents<T>())
				Object.DestroyImmediate(c);
		}

        // ============================ prefab baseline ============================

        /// <summary>
		/// The clone PREFAB's own CharacterBody stats — applied both at creation and on every settings
		/// change.
		/// </summary>
		internal static void ApplyPrefabStats()
		{
			if (!bodyPrefab) return;
			var cb = bodyPrefab.GetComponent<CharacterBody>();
			// HP is its own formula; regen/armour are zero and damage is a fraction of the player's.
			cb.baseMaxHealth = NarutoTuning.CloneHpBase.Value;
			cb.levelMaxHealth = NarutoTuning.CloneHpPerLevel.Value;
			cb.baseRegen = 0f; cb.levelRegen = 0f;
			cb.baseArmor = 0f; cb.levelArmor = 0f;
			cb.baseDamage = NarutoTuning.BodyDamage.Value * NarutoTuning.CloneDamageFraction.Value;

			// Fall immunity only when the setting asks for it.
			if (NarutoTuning.BodyNoFallDamage.Value) cb.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
			else cb.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
			cb.levelDamage = 0f;
		}

		static void AddDrivers(GameObject master)
		{
			// FOLLOW — stay with the owner, fight what he fights
			Driver(master, "F_Return", SkillSlot.None, AISkillDriver.TargetType.CurrentLeader, AISkillDriver.MovementType.ChaseMoveTarget, AISkillDriver.AimType.MoveDirection, true);
			Driver(master, "F_Strike", SkillSlot.Primary, AISkillDriver.TargetType.CurrentEnemy, AISkillDriver.MovementType.ChaseMoveTarget, AISkillDriver.AimType.AtCurrentEnemy, false);
			Driver(master, "F_Chase", SkillSlot.None, AISkillDriver.TargetType.CurrentEnemy, AISkillDriver.MovementType.ChaseMoveTarget, AISkillDriver.AimType.AtCurrentEnemy, true);
			Driver(master, "F_Follow", SkillSlot.None, AISkillDriver.TargetType.CurrentLeader, AISkillDriver.MovementType.ChaseMoveTarget, AISkillDriver.AimType.MoveDirection, true);
			Driver(master, "F_Idle", SkillSlot.None, AISkillDriver.TargetType.CurrentLeader, AISkillDriver.MovementType.Stop, AISkillDriver.AimType.MoveDirection, false);

			// SQUAD — stack on your target, beat it down, return to your feet
			Driver(master, "S_Return", SkillSlot.None, AISkillDriver.TargetType.Custom, AISkillDriver.MovementType.ChaseMoveTarget, AISkillDriver.AimType.MoveDirection, true);
			Driver(master, "S_Strike", SkillSlot.Primary, AISkillDriver.TargetType.CurrentEnemy, AISkillDriver.MovementType.ChaseMoveTarget, AISkillDriver.AimType.AtCurrentEnemy, false);
			Driver(master, "S_Chase", SkillSlot.None, AISkillDriver.TargetType.CurrentEnemy, AISkillDriver.MovementType.ChaseMoveTarget, AISkillDriver.AimType.AtCurrentEnemy, false);
			Driver(master, "S_Idle", SkillSlot.None, AISkillDriver.TargetType.Custom, AISkillDriver.MovementType.Stop, AISkillDriver.AimType.AtCurrentEnemy, false);

			// ASSAULT — swarm the target, throw your weight in
			Driver(master, "A_Strike", SkillSlot.Primary, AISkillDriver.TargetType.Custom, AISkillDriver.MovementType.ChaseMoveTarget, AISkillDriver.AimType.AtMoveTarget, false);
			Driver(master, "A_Chase", SkillSlot.None, AISkillDriver.TargetType.Custom, AISkillDriver.MovementType.ChaseMoveTarget, AISkillDriver.AimType.AtMoveTarget, true);
		}

		static void Driver(GameObject master, string name, SkillSlot slot,
			AISkillDriver.TargetType target, AISkillDriver.MovementType move, AISkillDriver.AimType aim, bool sprint)
		{
			var d = master.AddComponent<AISkillDriver>();
			d.customName = name;
			d.skillSlot = slot;
			d.requireSkillReady = false;
			d.requireEquipmentReady = false;
			// Unconditional: no health gate on either the clone or its target.
			d.minUserHealthFraction = float.NegativeInfinity;
			d.maxUserHealthFraction = float.PositiveInfinity;
			d.minTargetHealthFraction = float.NegativeInfinity;
			d.maxTargetHealthFraction = float.PositiveInfinity;
			d.minDistance = 0f;
			d.maxDistance = float.PositiveInfinity;
			d.selectionRequiresTargetLoS = false;
			d.selectionRequiresOnGround = false;
			d.selectionRequiresAimTarget = false;
			d.maxTimesSelected = -1;
			d.moveTargetType = target;
			d.activationRequiresTargetLoS = false;
			d.activationRequiresAimTargetLoS = false;
			d.activationRequiresAimConfirmation = false;
			d.movementType = move;
			d.moveInputScale = 1f;
			d.aimType = aim;
			d.ignoreNodeGraph = false;
			d.shouldSprint = sprint;
			d.shouldFireEquipment = false;
			d.buttonPressType = AISkillDriver.ButtonPressType.Hold;
			d.driverUpdateTimerOverride = -1f;
			d.resetCurrentEnemyOnNextDriverSelection = false;
			d.noRepeat = false;
			d.nextHighPriorityOverride = null;
		}

		// ============================ queries ============================

		/// <summary>Any clone OBJECT, even between summons — needs no living master.</summary>
		public static bool IsClone(GameObject go) =>
			go && go.GetComponent<NarutoCloneMarker>();

		public static bool IsClone(CharacterBody b) => b && b.GetComponent<NarutoCloneMarker>();

		public static bool IsCloneMaster(CharacterMaster m) =>
			m && masterPrefab && bodyPrefab && m.bodyPrefab == bodyPrefab;

		public static CharacterMaster OwnerMaster(CharacterMaster clone) =>
			clone && clone.minionOwnership ? clone.minionOwnership.ownerMaster : null;

		public static CharacterBody OwnerBody(GameObject cloneBody)
		{
			var b = cloneBody ? cloneBody.GetComponent<CharacterBody>() : null;
			var m = b && b.master ? OwnerMaster(b.master) : null;
			return m ? m.GetBody() : null;
		}

		/// <summary>
		/// Whoever's Chakra pool pays for this agent: itself if it IS the player,
		/// its owner if it's a clone, null if it's an enemy.
		/// </summary>
		public static NarutoChakraController ChakraSource(GameObject go)
		{
			if (!go) return null;
			var own = go.GetComponent<NarutoChakraController>();
			if (own) return own;
			if (!IsClone(go)) return null;
			var o = OwnerBody(go);
			return o ? o.GetComponent<NarutoChakraController>() : null;
		}

		/// <summary>Every live clone master owned by <paramref name="owner"/>, reusing one scratch list.</summary>
		public static void ClonesOf(CharacterMaster owner, List<CharacterMaster> into)
		{
			into.Clear();
			if (!owner) return;
			foreach (var m in CharacterMaster.readOnlyInstancesList)
			{
				if (!IsCloneMaster(m) || OwnerMaster(m) != owner) continue;
				// A body that's dead is a corpse, not a fighter — never hold a squad slot, never be
				// ordered, never counted.
				var bd = m.GetBody();
				if (bd && bd.healthComponent && !bd.healthComponent.alive) continue;
				into.Add(m);
			}
		}

		/// <summary>Total clone master instances in the world (not only those owned by one person).</summary>
		public static int CountAll()
		{
			int n = 0;
			foreach (var m in CharacterMaster.readOnlyInstancesList) if (IsCloneMaster(m)) n++;
			return n;
		}

		/// <summary>Effective squad size for this owner — grows with mastery, hard-bounded.</summary>
		public static int CapFor(int totalMastery) =>
			Mathf.Clamp(NarutoTuning.CloneBaseCap.Value
				+ NarutoTuning.CloneCapPerMastery.Value * Mathf.Max(0, totalMastery - 1),
				0, NarutoTuning.CloneHardCap.Value);

		static GameObject smokeEffect;
		internal static GameObject Smoke()
		{
			if (FormFx.smokeEffect) return FormFx.smokeEffect;
			if (!smokeEffect) smokeEffect = VanillaEffects.Find("Shadow clone smoke",
				"Prefabs/Effects/ImpactEffects/Bandit2SmokeBomb",
				"Prefabs/Effects/SmokescreenEffect",
				"Prefabs/Effects/ImpactEffects/CharacterLandImpact");
			return smokeEffect;
		}

		// ============================ summon (SERVER) ============================

		/// <summary>
		/// Server-side squad growth, clamped to the per-owner cap AND the global cap.
		/// Returns how many were actually spawned so the rejected remainder can be refunded.
		/// </summary>
		public static int ServerSummon(CharacterBody owner, int requested)
		{
			if (!NetworkServer.active || !owner || !owner.master || !masterPrefab || requested <= 0) return 0;
			// Dead owner → no squad.
			if (!owner.healthComponent || !owner.healthComponent.alive) return 0;

			ClonesOf(owner.master, scratch);
			int room = Mathf.Min(requested,
				NarutoTuning.CloneHardCap.Value - scratch.Count,
				NarutoTuning.CloneGlobalCap.Value - CountAll());
			if (room <= 0) return 0;

			var loadout = BuildLoadout(owner);

			// Clones are spread evenly around a random starting angle, each at a short random distance.
			float rise = Mathf.Max(0.5f, owner.corePosition.y - owner.footPosition.y);
			float startDeg = Random.Range(0f, 360f);
			int made = 0;
			for (int i = 0; i < room; i++)
			{
				// Even spacing with a little jitter so one volley doesn't land as a perfect ring.
				float rad = (startDeg + i * (360f / room) + Random.Range(-12f, 12f)) * Mathf.Deg2Rad;
				// Large squads alternate between an inner and an outer ring.
				float distance = Random.Range(1.6f, 3.2f) + (room > 10 ? 1.2f : 0f) * (i % 2);
				var spot = SpawnSpot(owner, new Vector3(Mathf.Sin(rad), 0f, Mathf.Cos(rad)) * distance);

                var facingRot = Quaternion.LookRotation(owner.characterDirection ? owner.characterDirection.forward
                    : owner.transform.forward);

                var cloneMaster = new MasterSummon
				{
					masterPrefab = masterPrefab,
                    position = spot + Vector3.up * rise, rotation = facingRot,
					summonerBodyObject = owner.gameObject,
					ignoreTeamMemberLimit = true,
					useAmbientLevel = false,
					loadout = loadout,
					inventoryToCopy = NarutoTuning.CloneInheritItems.Value && owner.inventory ? owner.inventory : null,
				}.Perform();

				if (!cloneMaster) continue;
				made++;
				var brain = cloneMaster.GetComponent<NarutoCloneBrain>();
				if (brain) brain.RefreshStatsNow();
				VanillaEffects.Spawn(Smoke(), spot + Vector3.up * 0.6f, 1.2f, true);
			}
			return made;
		}

		/// <summary>
		/// Ground point at <paramref name="offset"/> from the owner's feet. Falls back to the owner's feet
		/// when a wall is in the way, or when no ground is found under a grounded owner.
		/// </summary>
		static Vector3 SpawnSpot(CharacterBody owner, Vector3 offset)
		{
			var foot = owner.footPosition;
			var want = foot + offset;
			if (Physics.Linecast(owner.corePosition, want + Vector3.up, LayerIndex.world.mask))
				return foot;
			RaycastHit hit;
			if (Physics.Raycast(want + Vector3.up * 2f, Vector3.down, out hit, 6f, LayerIndex.world.mask))
				return hit.point;
			if (!owner.characterMotor || owner.characterMotor.isGrounded)
				return foot;
			return want;
		}

		/// <summary>
		/// The avatar's skill variants AND skin, copied onto every clone.
		/// </summary>
		static Loadout BuildLoadout(CharacterBody owner)
		{
			var l = new Loadout();
			try
			{
				var src = owner.master && owner.master.loadout != null ? owner.master.loadout.bodyLoadoutManager : null;
				var dst = l.bodyLoadoutManager;
				// Read from the SOURCE body's own index, write to the clone body's index.
				var srcIndex = owner.bodyIndex;
				var cloneIndex = RoR2.BodyCatalog.FindBodyIndex(bodyPrefab);
				if (src != null && cloneIndex != BodyIndex.None)
				{
					int slots = owner.skillLocator ? owner.skillLocator.skillSlotCount : 0;
					for (int s = 0; s < slots; s++)
						dst.SetSkillVariant(cloneIndex, s, src.GetSkillVariant(srcIndex, s));
					dst.SetSkinIndex(cloneIndex, src.GetSkinIndex(srcIndex));
				}
			}
			catch (System.Exception e)
			{
				UnityEngine.Debug.LogWarning("[Naruto] clone loadout copy failed: " + e.Message);
			}
			return l;
		}

		// ============================ commands ============================

		/// <summary>SERVER: apply a command to one clone, or to every clone the owner has.</summary>
		public static void ServerCommand(CharacterBody owner, CloneCommand cmd, NetworkInstanceId one, GameObject target)
		{
			if (!NetworkServer.active || !owner || !owner.master) return;
			bool all = one == NetworkInstanceId.Invalid || one.IsEmpty();
			ClonesOf(owner.master, scratch);
			foreach (var m in scratch)
			{
				if (!all && m.netId != one) continue;
				// Dismiss actually REMOVES the agent; the other commands keep it alive under new orders.
				if (cmd == CloneCommand.Dismiss) { Kill(m); continue; }
				var b = m.GetComponent<NarutoCloneBrain>();
				if (b) b.SetCommand(cmd, target);
			}
		}

		/// <summary>Whether the GameObject carries a living body.</summary>
		internal static bool Alive(GameObject go)
		{
			var b = go ? go.GetComponent<CharacterBody>() : null;
			return b && b.healthComponent && b.healthComponent.alive;
		}

		/// <summary>Any networked object by netId — server or client scene.</summary>
		internal static GameObject Find(NetworkInstanceId id)
		{
			if (id.IsEmpty()) return null;
			return NetworkServer.active ? NetworkServer.FindLocalObject(id) : ClientScene.FindLocalObject(id);
		}

		/// <summary>Remove one clone: kill its living body, or destroy the master if it has none.</summary>
		internal static void Kill(CharacterMaster m)
		{
			if (!m) return;
			var b = m.GetBody();
			if (b && b.healthComponent && b.healthComponent.alive)
				b.healthComponent.Suicide();
			else if (m) NetworkServer.Destroy(m.gameObject);
		}

		/// <summary>SERVER: destroy ALL of one owner's clones at once — the return-kill.</summary>
		public static void ServerDismissAll(CharacterMaster owner)
		{
			if (!NetworkServer.active) return;
			ClonesOf(owner, scratch);
			foreach (var m in scratch)
				Kill(m);
		}

		/// <summary>The attacker GameObject that last hit <paramref name="owner"/> — or null.</summary>
		public static GameObject LastAttacker(CharacterBody owner)
		{
			GameObject g;
			return owner && lastAttacker.TryGetValue(owner, out g) ? g : null;
		}

		/// <summary>The player's current target — what every clone should converge on. Recorded from ANY
		/// damage the player deals to an enemy. Null if the player hasn't hit anything within the last
		/// few seconds or that enemy is gone.</summary>
		public static GameObject PlayerTarget(CharacterBody player)
		{
			Hit h;
			if (!player || !playerTarget.TryGetValue(player, out h)) return null;
			if (Time.time - h.time > 4f || !Alive(h.target)) return null;
			return h.target;
		}

		static void OnDamageDealt(DamageReport r)
		{
			if (!NetworkServer.active || r == null || !r.victimBody || !r.attackerBody || r.attackerBody == r.victimBody) return;

			if (r.attackerBody.isPlayerControlled
				&& r.attackerBody.teamComponent && r.victimBody.teamComponent
				&& r.attackerBody.teamComponent.teamIndex != r.victimBody.teamComponent.teamIndex)
			{
				if (playerTarget.Count > 16)
				{
					var dead = new List<CharacterBody>();
					foreach (var key in playerTarget.Keys) if (!key) dead.Add(key);
					foreach (var key in dead) playerTarget.Remove(key);
				}
				playerTarget[r.attackerBody] = new Hit { target = r.victimBody.gameObject, time = Time.time };
			}

			if (!r.victimBody.isPlayerControlled && !r.victimBody.GetComponent<NarutoCloneController>()) return;
			if (r.attackerBody.teamComponent && r.victimBody.teamComponent
				&& r.attackerBody.teamComponent.teamIndex == r.victimBody.teamComponent.teamIndex) return;

			// Bounded: destroyed victims are swept out once the table grows.
			if (lastAttacker.Count > 16)
			{
				var dead = new List<CharacterBody>();
				foreach (var key in lastAttacker.Keys) if (!key) dead.Add(key);
				foreach (var key in dead) lastAttacker.Remove(key);
			}
			lastAttacker[r.victimBody] = r.attackerBody.gameObject;
		}

		/// <summary>
		/// The newest mirrored input from one owner. False once it's old enough that the clones would
		/// rather act on their own than keep playing back a finished movement.
		/// </summary>
		public static bool TryGetMimic(CharacterBody owner, out MimicInput input)
		{
			input = default;
			return owner && mimic.TryGetValue(owner.netId, out input) && Time.time - input.time < 1f;
		}

		/// <summary>CLIENT: ask the server to summon; SERVER: do it directly.</summary>
		public static void RequestSummon(CharacterBody owner, int count, float paid)
		{
			if (!owner) return;
			if (NetworkServer.active) HandleSummon(owner, count, paid);
			else new CloneSummonMessage(owner.netId, count, paid).Send(NetworkDestination.Server);
		}

		internal static void HandleSummon(CharacterBody owner, int count, float paid)
		{
			int made = ServerSummon(owner, count);
			// Refund what the cap refused. The pool lives with the owner's authority, so route it
			// back the same way it was taken.
			if (made < count && count > 0 && paid > 0f)
			{
				float refund = paid * (count - made) / count;
				if (owner.hasEffectiveAuthority)
					owner.GetComponent<ResourcePool>()?.Add(refund);
				else new CloneRefundMessage(owner.netId, refund).Send(NetworkDestination.Clients);
			}
		}

		public static void RequestCommand(CharacterBody owner, CloneCommand cmd, NetworkInstanceId one, GameObject target)
		{
			if (!owner) return;
			if (NetworkServer.active) ServerCommand(owner, cmd, one, target);
			else new CloneCommandMessage(owner.netId, cmd, one,
				target && target.GetComponent<NetworkIdentity>() ? target.GetComponent<NetworkIdentity>().netId : NetworkInstanceId.Invalid)
				.Send(NetworkDestination.Server);
		}

		public static void RequestMove(CharacterBody owner, CloneMove kind, Vector3 velocity)
		{
			if (!owner) return;
			if (NetworkServer.active) ServerMove(owner, kind, velocity);
			else new CloneMoveMessage(owner.netId, kind, velocity).Send(NetworkDestination.Server);
		}
		static readonly Dictionary<CharacterMotor, Rigidbody[]> baseIgnored = new Dictionary<CharacterMotor, Rigidbody[]>();
		static readonly List<Rigidbody> cloneRbs = new List<Rigidbody>();
		static readonly List<Rigidbody> teamRbs = new List<Rigidbody>();
		static readonly List<Rigidbody> tmpRbs = new List<Rigidbody>();
		static float collisionAt;

        /// <summary>Whether this owner is currently flagged as flying.</summary>
        public static bool OwnerFlying(CharacterBody owner) => owner && flyingOwners.Contains(owner);

        /// <summary>
        /// SERVER: toggle the owner's flying flag, or push a movement to every following clone
        /// within coordinate range of the owner.
        /// </summary>
        public static void ServerMove(CharacterBody owner, CloneMove kind, Vector3 velocity)
		{
			if (!NetworkServer.active || !owner || !owner.master) return;
			if (kind == CloneMove.FlyOn) { flyingOwners.RemoveWhere(b => !b); flyingOwners.Add(owner); return; }
			if (kind == CloneMove.FlyOff) { flyingOwners.Remove(owner); return; }
			float radius = NarutoTuning.CloneCoordinateRange.Value;
			float rr = radius * radius;
			ClonesOf(owner.master, scratch);
			foreach (var m in scratch)
			{
				if (!m) continue;
				var b = m.GetComponent<NarutoCloneBrain>();
				if (!b || !b.IsFollowing) continue;
				var body = m.GetBody();
				if (!body) continue;
				if ((body.corePosition - owner.corePosition).sqrMagnitude > rr) continue;
				b.QueueMove(kind, velocity);
			}
		}

		/// <summary>One snapshot of the owner's input for the clones to mirror.</summary>
		public struct MimicInput { public byte buttons; public Vector3 aimPoint; public Vector3 move; public float time; }

		/// <summary>SERVER: store the owner's input locally; CLIENT: send it to the server.</summary>
		public static void SendMimic(CharacterBody owner, MimicInput input)
		{
			if (!owner) return;
			if (NetworkServer.active)
			{
				input.time = Time.time;
				mimic[owner.netId] = input;
			}
			else new CloneMimicMessage(owner.netId, input).Send(NetworkDestination.Server);
		}

		// ============================ safety + hooks ============================

		public static void InstallHooks()
		{
			NetworkingAPI.RegisterMessageType<CloneSummonMessage>();
			NetworkingAPI.RegisterMessageType<CloneCommandMessage>();
			NetworkingAPI.RegisterMessageType<CloneMimicMessage>();
			NetworkingAPI.RegisterMessageType<CloneRefundMessage>();
			NetworkingAPI.RegisterMessageType<CloneMoveMessage>();

			// Clean up a squad when its owner dies.
			GlobalEventManager.onCharacterDeathGlobal += report =>
			{
				if (!NetworkServer.active || report == null || !report.victimBody || !report.victimMaster) return;

				if (report.victimBody.GetComponent<NarutoCloneController>())
				{
					ServerDismissAll(report.victimMaster);
					return;
				}

			};

			// Track what each player is hitting and what last hit them.
			GlobalEventManager.onServerDamageDealt += OnDamageDealt;

			// Stage change → wipe the tracked state and every clone master; the holder re-summons fresh.
			RoR2.Stage.onServerStageBegin += stage =>
			{
				mimic.Clear();
				OwnerTrail.Clear();
				flyingOwners.Clear();
				lastAttacker.Clear();
				playerTarget.Clear();
				var gone = new List<CharacterMaster>();
				foreach (var m in CharacterMaster.readOnlyInstancesList)
					if (IsCloneMaster(m)) gone.Add(m);
				foreach (var m in gone)
					if (m) NetworkServer.Destroy(m.gameObject);
			};

			// Bodies with a NarutoCloneController pay for secondary and special at the mimic rate.
			SurvivorFramework.Skills.ResourceSkillDef.costMultiplier = slot =>
			{
				var body = slot ? slot.characterBody : null;
				var cloneCtl = body ? body.GetComponent<NarutoCloneController>() : null;
				if (!cloneCtl || !body.skillLocator) return 1f;

				return (slot == body.skillLocator.secondary || slot == body.skillLocator.special)
					? cloneCtl.MimicCostMult : 1f;
			};

			NarutoTuning.Changed += ApplyPrefabStats;

			// Keep clones from colliding with their teammates.
			RoR2.RoR2Application.onFixedUpdate += CollisionTick;
		}

		/// <summary>
		/// Keep every clone ignoring its TEAMMATES (player, other clones, summons) while
		/// keeping every rigidbody the motor had ignored before. Updates at most every 0.5s.
		/// </summary>
		static void CollisionTick()
		{
            if (Time.fixedTime < collisionAt || !bodyPrefab) return;
			collisionAt = Time.fixedTime + 0.5f;
			try
			{
				cloneRbs.Clear(); teamRbs.Clear();
				foreach (var body in CharacterBody.readOnlyInstancesList)
				{
					if (!body || !body.teamComponent || body.teamComponent.teamIndex != TeamIndex.Player) continue;
					var rb = body.GetComponent<UnityEngine.Rigidbody>();
					if (!rb) continue;
					teamRbs.Add(rb);
					if (IsClone(body)) cloneRbs.Add(rb);
				}
				if (cloneRbs.Count == 0 && baseIgnored.Count == 0) return;
				foreach (var body in CharacterBody.readOnlyInstancesList)
				{
					if (!body || !body.hasEffectiveAuthority || !body.characterMotor
						|| !body.teamComponent || body.teamComponent.teamIndex != TeamIndex.Player) continue;
					var motor = body.characterMotor;
					if (!baseIgnored.TryGetValue(motor, out var baseIgnoredRbs))
					{
						baseIgnoredRbs = motor.ignoredRigidbodies ?? new Rigidbody[0];
						baseIgnored[motor] = baseIgnoredRbs;
					}
					var own = body.GetComponent<UnityEngine.Rigidbody>();
					tmpRbs.Clear();
					tmpRbs.AddRange(baseIgnoredRbs);
					foreach (var o in IsClone(body) ? teamRbs : cloneRbs)
					{
						if (!o || o == own || tmpRbs.Contains(o)) continue;
						tmpRbs.Add(o);
					}
					motor.ignoredRigidbodies = tmpRbs.ToArray();
				}
				if (baseIgnored.Count > 64)
				{
					var stale = new List<CharacterMotor>();
					foreach (var key in baseIgnored.Keys) if (!key) stale.Add(key);
					foreach (var key in stale) baseIgnored.Remove(key);
				}
			}
			catch (System.Exception e) { Debug.LogWarning("[Naruto] clone collision update: " + e.Message); }
		}
	}
}
