using System;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using SurvivorFramework.Net;
using UnityEngine;
using UnityEngine.Networking;

namespace SurvivorFramework.Mastery
{
    /// <summary>
    /// Per-form mastery of the owning player: time in a form and kills made in it earn that form
    /// XP. Progress lives in a MasteryStore on the master, so it survives respawns.
    /// </summary>
    [DisallowMultipleComponent]
    public class MasteryTracker : MonoBehaviour
    {
        // level 1 to 2 costs xpBase; each later level costs xpGrowth times the previous one
        public Func<float> xpBaseProvider = () => 150f;
        public Func<float> xpGrowthProvider = () => 1.3f;
        public Func<float> xpPerSecond = () => 1f;
        public Func<float> xpPerKill = () => 4f;
        public Func<float> eliteKillMult = () => 2f;
        public Func<float> bossKillMult = () => 10f;
        // level the base form starts at, read when the master's store is first made
        public Func<int> startLevelProvider = () => 1;

        CharacterBody body;
        MasteryStore store;

        void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        MasteryStore Store
        {
            get
            {
                if (store)
                {
                    return store;
                }
                CharacterMaster master = body ? body.master : null;
                GameObject holder = master ? master.gameObject : gameObject;
                MasteryStore found = holder.GetComponent<MasteryStore>();
                if (!found)
                {
                    found = holder.AddComponent<MasteryStore>();
                    found.forms[0] = new MasteryStore.FormProgress { level = startLevelProvider() };
                }
                if (found.owner != this)
                {
                    // a new body starts in its base form
                    found.owner = this;
                    found.activeForm = 0;
                }
                if (master)
                {
                    store = found;
                }
                return found;
            }
        }

        MasteryStore.FormProgress Progress(int form)
        {
            MasteryStore.FormProgress progress;
            return Store.forms.TryGetValue(form, out progress) ? progress : null;
        }

        float Cost(int level)
        {
            return Mathf.Max(1f, xpBaseProvider() * Mathf.Pow(Mathf.Max(1f, xpGrowthProvider()), Mathf.Max(0, level - 1)));
        }

        /// <summary>0 while the form is locked.</summary>
        public int GetLevel(int form)
        {
            MasteryStore.FormProgress progress = Progress(form);
            return progress != null ? progress.level : 0;
        }

        /// <summary>Progress toward the next level, 0 to 1.</summary>
        public float GetXpFraction(int form)
        {
            MasteryStore.FormProgress progress = Progress(form);
            return progress != null ? Mathf.Clamp01(progress.xp / Cost(progress.level)) : 0f;
        }

        /// <summary>Sum of the levels of every unlocked form, base included.</summary>
        public int totalMastery
        {
            get
            {
                int total = 0;
                foreach (MasteryStore.FormProgress progress in Store.forms.Values)
                {
                    total += progress.level;
                }
                return total;
            }
        }

        public bool IsUnlocked(int form)
        {
            return Progress(form) != null;
        }

        public void Unlock(int form, int startLevel)
        {
            if (!IsUnlocked(form))
            {
                Store.forms[form] = new MasteryStore.FormProgress { level = startLevel };
            }
        }

        /// <summary>The form that earns XP from now on.</summary>
        public void SetActiveForm(int form)
        {
            Store.activeForm = form;
        }

        public void ReceiveKillCredit(bool elite, bool boss)
        {
            AddXp(xpPerKill() * (elite ? eliteKillMult() : 1f) * (boss ? bossKillMult() : 1f));
        }

        void AddXp(float amount)
        {
            MasteryStore.FormProgress progress = Progress(Store.activeForm);
            if (progress == null || amount <= 0f)
            {
                return;
            }
            progress.xp += amount;
            for (float cost = Cost(progress.level); progress.xp >= cost; cost = Cost(progress.level))
            {
                progress.xp -= cost;
                progress.level++;
            }
        }

        void FixedUpdate()
        {
            if (body && body.hasEffectiveAuthority)
            {
                AddXp(xpPerSecond() * Time.fixedDeltaTime);
            }
        }

        // The server credits every kill to the killer's owner (a minion's kills go to its owner).
        internal static void InstallHooks()
        {
            GlobalEventManager.onCharacterDeathGlobal += report =>
            {
                if (!NetworkServer.active || report == null || !report.victimBody || !report.attackerMaster)
                {
                    return;
                }
                CharacterMaster killer = report.attackerMaster;
                if (killer.minionOwnership && killer.minionOwnership.ownerMaster)
                {
                    killer = killer.minionOwnership.ownerMaster;
                }
                CharacterBody killerBody = killer.GetBody();
                if (!killerBody || killerBody == report.victimBody || !killerBody.GetComponent<MasteryTracker>())
                {
                    return;
                }
                new KillCreditMessage(killerBody.netId, report.victimBody.isElite, report.victimBody.isBoss).Send(NetworkDestination.Clients);
            };
        }
    }
}
