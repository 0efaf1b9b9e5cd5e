/*
 * Runs on the client that has authority over a Naruto body, and turns the summon key, the wheel
 * key and mouse clicks into summon and command requests for that body's Shadow Clones. Each
 * FixedUpdate, Refresh rebuilds the clone list, recounts mimic and charge clones from the locally
 * kept orders and passes the selected order on to newly seen clones; charging clones then add to
 * the chakra pool and mimic clones receive the player's buttons and aim point. Update drives the
 * timed summon and the command wheel, and Issue resolves an order for all clones or for one picked
 * clone, records it per clone net id and sends it through NarutoClones.RequestCommand. OnGUI draws
 * the wheel, the summon preview, toasts and a status line, and a static hook clears Naruto's
 * attack inputs while BlockAttacks holds.
 */
using System.Collections.Generic;
using NarutoMod.Survivors.Naruto.Clones;
using NarutoMod.Survivors.Naruto.SkillStates;
using RoR2;
using SurvivorFramework.Net;
using SurvivorFramework.Resources;
using SurvivorFramework.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.Components
{
    /// <summary>Naruto's Shadow Clones. Hold the summon key to call clones, one per configured interval
    /// while the chakra holds out; each clone keeps a share of chakra reserved. Hold the command key to
    /// open a command wheel. Left click gives an order to all of the clones, or to a single clone after a
    /// right click switches modes. Follow/Stay toggles. Looking at a friendly player makes the clones
    /// follow that player instead. Dismiss releases the clones.</summary>
    [RequireComponent(typeof(NarutoChakraController))]
    public class NarutoCloneController : MonoBehaviour
    {
        /// <summary>
        /// Refilled by NarutoClones.ClonesOf on every Refresh and read by nearly every other
        /// method; entries can be destroyed between refreshes, which is why loops test each master
        /// before use.
        /// </summary>
        readonly List<CharacterMaster> clones = new List<CharacterMaster>();
        /// <summary>
        /// The order this side last gave each clone, keyed by its net id. A clone with no entry
        /// reads as Follow in OrderOf, Dismiss removes the entry, and Prune drops entries for
        /// clones that are gone.
        /// </summary>
        readonly Dictionary<NetworkInstanceId, CloneCommand> orders = new Dictionary<NetworkInstanceId, CloneCommand>();
        /// <summary>
        /// Attack target per clone. A null value means the clone hunts whatever is nearest, and an
        /// Attack order with no entry here reads as Follow in OrderOf.
        /// </summary>
        readonly Dictionary<NetworkInstanceId, GameObject> targets = new Dictionary<NetworkInstanceId, GameObject>();
        /// <summary>
        /// Teammate a clone follows. A missing or dead leader means the clone counts as following
        /// Naruto himself in FollowingMe and in the Follow toggle.
        /// </summary>
        readonly Dictionary<NetworkInstanceId, GameObject> leaders = new Dictionary<NetworkInstanceId, GameObject>();
        /// <summary>
        /// Clone that took the most recent single-clone order; PriorityList ranks it right after
        /// the clones following Naruto.
        /// </summary>
        NetworkInstanceId lastCommanded = NetworkInstanceId.Invalid;
        /// <summary>
        /// Net ids in the order clones were first seen, oldest first. Priority walks it backwards
        /// so the newest clone comes first, and the side panel draws icons in this order.
        /// </summary>
        readonly List<NetworkInstanceId> summonOrder = new List<NetworkInstanceId>();

        /// <summary>
        /// Parallel to WheelNames and to the items built in BuildWheel; wheel.hover indexes all
        /// three, so the three must keep the same order and length.
        /// </summary>
        static readonly CloneCommand[] WheelCmds = { CloneCommand.Follow, CloneCommand.Attack, CloneCommand.Mimic, CloneCommand.Dismiss, CloneCommand.Charge };
        static readonly string[] WheelNames = { "Follow / Stay", "Attack", "Mimic me", "Dismiss", "Charge chakra" };

        CharacterBody body;
        NarutoChakraController chakraCtl;
        ResourcePool pool;
        float summonStart;
        /// <summary>
        /// Unscaled time the wheel key went down, or -1 while no press is being timed.
        /// </summary>
        float wheelKeyDownAt = -1f;
        readonly RadialMenu wheel = new RadialMenu();
        CloneCommand lastCommand = CloneCommand.Follow;
        float specialPulseUntil;
        bool singleMode;                    // right click toggles all clones / one clone
        bool closeOnMouseUp;                // wheel opened by a click: close on release
        bool wheelConsumed;                 // ignore the wheel key until it is released
        bool clickedThisOpen;               // clicks made this time the wheel was open
        CharacterMaster previewPick;        // who gets the next single-clone order, shown in the side panel
        string toast;
        float toastUntil;
        /// <summary>
        /// Compared against the buttons built in SendMimic; a send is skipped only when they match
        /// and the resend timer has not run out.
        /// </summary>
        byte lastButtons = 255;
        /// <summary>
        /// Counts down by the fixed step in SendMimic and is reset to 0.1 s after each send.
        /// </summary>
        float mimicSendTimer;
        EntityStateMachine weaponMachine;
        /// <summary>
        /// Makes the cap toast show once per blocked attempt run; it is cleared when a summon gets
        /// past the cap check.
        /// </summary>
        bool capWarned;
        /// <summary>
        /// Ids that were already handed the inherited order, so each clone gets it once; trimmed to
        /// living clones once it grows past 64.
        /// </summary>
        readonly HashSet<NetworkInstanceId> seenClones = new HashSet<NetworkInstanceId>();
        CloneCommand? chainCmd;             // last single-clone order given
        /// <summary>
        /// Clones already picked in the current single-clone chain, so repeated Attack orders move
        /// on to other clones before starting over.
        /// </summary>
        readonly HashSet<NetworkInstanceId> chainDone = new HashSet<NetworkInstanceId>();
        CloneCommand? fsDir;                      // next single follow/stay direction for this chain
        // Silhouette used for the clone icons in the side panel.
        const string SilhouettePng = "iVBORw0KGgoAAAANSUhEUgAAADAAAABQCAYAAABf9vbdAAAHxElEQVR4nNWba8hlUxjHf+e8xzAXZsa4Fq/BMIgYt5gPyiVKUooo84mQb75IuSSlKKSQlOIDQnyQW4lGbokoyXViMIYG78w78868mHnnnL8Paz3t9a53X9beZ5/Bv05777XXftbzPOtZz7PWs9bpSGJIdIEB0PHPRnDMl58LLABe83X7wbcd/xsM03hTGMOHALfiGO8G5fiyO4A1/j58N+bLBkCvMReSmv46/rpEDg/5556kMX+/yr/bKGm+L+v6OkhaKukeSQdFNJN/dZnuBY3Ydamk3z2j9/uyvf31JWW40Atm310gab2kDwPBaisytWJMPNTyUkmbJfU9ow/68lMlDSTt8uWP+/LFkh4OBLsxoFlbgBTb63p7vQWYAJ4C/g7seMzbdheYAW4CpoDjIps/H7gMuAdY6W1/ALxj1hzQ2t3mGDDtr/RaXifpdknLffk8SVu8NgdBT8QYBPc7/fUr/32e9pN6JLWrzFzWBExsl/SEnG1PREz2I4YVlPclzfjn+4I25ktaLeluSY9K2kcJ46IjJceBnu/al4FLIvMYUM8lm9+/Hpj29FYDR/ryc4D3cCbVn/N1iMQeMFPqShqXtM1rcleBplMwkPR3Tvltmt3rrfSABagBbrBdATwfaL5T/Gkl+v63F/AZcCZZgKtkLjUCWpcvwHX31bTDfBi9BVyHM1OL0pWoEsDmKmfgtH4pcExDZovo93EM3wx8CuwN7EolUDXwTLvHAjfgmO/XaSABpv3VwInATrKYUI2EgWKhf7GkB5S5wN0NB28eLHZMSbpT2byp9TiApNMlveUbbOqBqrBJ0pVywaw0FtSJAx3frRbmH8BNG9K7u8AIgC3ABuA74HPgJ+B74GOcyRYyWUcAgy1UhBvcbwH7MXe+X8W01b0Y+MgLURtNBAA3+I2JX3CLmiYCzADjwCYyd2o0bLJXyUgT2BJSwHqywJMK09pGYDKg1ceZ6O5UesMsKa0X1gYMpMKY+wDnNo1WbTQ1IcgW8+PAN8A80iKzabqHG0OfkDJpK2GiKQa+4Q3Avf5+JuG7GRzzTzIk88BQi3oLcmPeVz/rfXhZgLN3b0taqNlr5Ea/YQUwIez3iGdwoLlBzqLt8575MMr/KwJ0NDtDYRHzYkl/BkKEwlwTfR/Tqf1rMohtoPaDZ8gGbw/4FdifzLPYu3H/ztYWeXRqZenqZsTM8wAs8s9TUZ1FFHui+cwdsDGdsI0khlJhWjsaeA74FlgHvAqcjdP4Un8tEmCJr7MMOMnTWRfQOZWa6+s6S0rhFt3vA4fm1Jk0msBi8oXYRqbdfZlrAdPAebhJXJJ7TRXAiL0AXI6LnvP8O4sHTdAn0/aMp/kxcBaJWesUAWyasAg3xT0wKDfERIpMqKyevevjVn4/kjAe6gziLi5zkDfvSZ2FVtXreJ6S+UoZLJY5mALe9WWNNyQq2gG3sP+BxAli6mi3euuixtqEKWU92dhoTQAjfrK/DpMLquLlBLIAV9lOigDmDcZwMcDK2kYYrZelflQnkB0CHBY11ibM5vcFlqe2kyKA1TkKlzULdyTbhgWulVHbhUg1IXA7LjAaDxTj+NSKdUzohAaMNIW11YoXMo2bVkZlPpDxYwnkSk+Uktw1D7QiKBsVjPYRwAEpH6Sa0Kg9kKG2J6oSYE96IEMtT5RiQh0y+98THshgEbkUqZO5Y6OyAcPkcuYiLw+60rdd6onKBLAB3MNtexIQW4tL6oZlw2AKeD14FnAabg1S6onKBLDFxF24FGC4etoIvOLvh+kJ+3Yt8KW/N8UtBx6r4rPohc0GFwDXkqXDrf5FuPWt1S1DSg9txO0TGD2bSl+F836h8mYhxQv1yOzTErMLcUs+qF4Pp3it73DKsh6xdL2tAksZzINtG+0AXiQ7RWLbTG8DL5HtVjYdB9b+m55e3M4bVK2NK1KHXUmLJD0taVruaMBrkg6WtEDSZJALVXS/SdIpcqdcvojyo/E3R8ntTD4TtXNolLYcKjd6uKQjg+dlmn3MxmBMfh3UtV3NMHMdfnN8STuledOU1b916c9Bt5dtKZk5bSE7MjARvYthEX4saCc+BZmLFAEsmHSj5yrsIBuU2xPbCdOKSVG/Tl7ICKa6zT+Cst8btJOEYbaYqrCl4L5VjFKAzQX3rWJP90DrU/FRCjAZ3G/11/+FAEYzHLgTwbtW05KjEMC0vCMo+4u0PeTaaFuA8MBHOHC34nZfWseoxsA0WfDqAH+STb//8yYE7mx1qPGdOCFaxyhMCJy2bQxYG5ujOq1gVD2wnblr2W0FdYfCqHogDFwmRNWMtBFG1QNb/TXsgcmcekNjVD0QbnobRjIfaipAaBp5+C2n7I+cslR6hWgqgCiPrFsTywwzNBwbTQVYjEt/F2ltmizdYtH5r5I2l+EOgdTvhRqLessMjEv6TS4jEf9fxhbqOyStCL5dImlDzmLeMOkTBGf6+kl/fpBU+7gNuGMyB+GOzhR9v5DZy1U7wVKEJbgeOD1qqxJ11sRGdBVu3bqbuVkzFdzj6xclBOxPD6tq8APUE8AaPo0s5RhrqkxzYdYtj48OmQDJCeNUASzZ28Ntt86Qf7IqnE7Hmt5F5m1iIaxsOc45TJB42KPuob8ebgcxNWFruVPbJExJBH9P9k/BSvwDAw04FT9XyxEAAAAASUVORK5CYII=";
        /// <summary>
        /// Shared by every instance and created on first use in Sil.
        /// </summary>
        static Texture2D silTex;
        /// <summary>
        /// One white pixel, tinted through GUI.color to draw the panel background and its accent
        /// bar.
        /// </summary>
        static Texture2D pxTex;
        const int StripPerRow = 15;

        /// <summary>
        /// Set by Refresh; it also feeds the chakra reserve, the cap checks and the wheel title.
        /// </summary>
        public int aliveCount { get; private set; }
        public int mimicCount { get; private set; }
        public int chargeCount { get; private set; }
        public bool isSummoning { get; private set; }
        /// <summary>
        /// Set by BlockAttacks while the wheel is open and kept until both mouse buttons are up.
        /// </summary>
        bool suppressUntilRelease;

        /// <summary>Jutsu costs multiply by this, rising with each Mimic clone.</summary>
        public float MimicCostMult
        {
            // Linear in the mimic clone count: with a per-clone value of 0.1 and three mimic
            // clones the multiplier is 1.3; with none it is 1.
            get { return 1f + NarutoTuning.CloneMimicCostPerClone.Value * mimicCount; }
        }

        /// <summary>
        /// Input, GUI and fixed-step work run only where the body has effective authority, so other
        /// clients never send orders for it.
        /// </summary>
        bool Owner { get { return body && body.hasEffectiveAuthority; } }

        /// <summary>
        /// Wires two callbacks. The reserve provider reads aliveCount each time it is called, so
        /// the reserve tracks the clone count without further updates; with a reserve of 25 and
        /// four clones, 100 chakra is held back. The skill callback opens a 0.2 s window after the
        /// special skill fires so SendMimic can pass a tap of it on to the mimic clones.
        /// </summary>
        void Awake()
        {
            body = GetComponent<CharacterBody>();
            chakraCtl = GetComponent<NarutoChakraController>();
            pool = GetComponent<ResourcePool>();
            if (pool)
                pool.reserveProvider = () => NarutoTuning.ChakraCloneReserve.Value * aliveCount;
            if (body)
                body.onSkillActivatedAuthority += (skill) =>
                {
                    if (skill && body.skillLocator && skill == body.skillLocator.special)
                        specialPulseUntil = Time.time + 0.2f;
                };
        }

        /// <summary>
        /// Mastery total from the chakra controller, or 1 when there is no controller or mastery
        /// component, converted to a clone cap by NarutoClones.CapFor.
        /// </summary>
        int Cap { get { return NarutoClones.CapFor(chakraCtl && chakraCtl.mastery ? chakraCtl.mastery.totalMastery : 1); } }

        /// <summary>Most Shadow Clones this player can have out at once.</summary>
        public int CloneCap { get { return Cap; } }

        /// <summary>
        /// Rebuilds the clone list and the derived counts. It must run before anything reads
        /// aliveCount, mimicCount or chargeCount in a step, which is why FixedUpdate and Issue both
        /// call it.
        /// </summary>
        void Refresh()
        {
            NarutoClones.ClonesOf(body.master, clones);
            aliveCount = clones.Count;
            // Counts go through OrderOf, so an Attack entry with no targets entry counts as Follow
            // here, and FollowFight never counts as either.
            int m = 0, c = 0;
            foreach (var master in clones)
            {
                CloneCommand o = OrderOf(master);
                if (o == CloneCommand.Mimic) m++;
                else if (o == CloneCommand.Charge) c++;
            }
            mimicCount = m;
            chargeCount = c;
            // New clones are handled before any pruning so a fresh clone is added to summonOrder
            // in the same step it first appears.
            GiveNewClonesSelectedOrder();
            // Pruning is lazy: with 3 clones alive it waits until orders holds at least 12
            // entries.
            if (orders.Count > aliveCount + 8) Prune();
        }

        /// <summary>
        /// Hands lastCommand to clones seen for the first time, so a clone summoned while Attack,
        /// Mimic, Charge or Stay is selected starts with that order instead of following.
        /// </summary>
        void GiveNewClonesSelectedOrder()
        {
            // Keeps the set from growing without bound across many summons by dropping ids of
            // clones that no longer exist.
            if (seenClones.Count > 64)
                seenClones.RemoveWhere(id => !clones.Exists(m => m && m.netId == id));
            // Runs only when the list has more ids than living clones, which is the case after any
            // clone is gone.
            if (summonOrder.Count > aliveCount)
                summonOrder.RemoveAll(id => !clones.Exists(m => m && m.netId == id));
            foreach (var m in clones)
            {
                // HashSet.Add returns false for an id already present, so each clone passes this
                // point once in its life.
                if (!m || !seenClones.Add(m.netId)) continue;
                summonOrder.Add(m.netId);
                switch (lastCommand)
                {
                    case CloneCommand.Follow:
                    case CloneCommand.FollowFight: continue;   // new clones follow by default
                    case CloneCommand.Dismiss: continue;       // nothing to pass on
                }
                orders[m.netId] = lastCommand;
                // A null target makes an inherited Attack hunt the nearest enemy instead of one
                // chosen by the crosshair.
                if (lastCommand == CloneCommand.Attack) targets[m.netId] = null;
                NarutoClones.RequestCommand(body, lastCommand, m.netId, null);
            }
        }

        /// <summary>
        /// Effective order of a clone as the rest of this class sees it: missing orders,
        /// FollowFight and untracked attacks all fold into Follow.
        /// </summary>
        CloneCommand OrderOf(CharacterMaster m)
        {
            if (!m) return CloneCommand.Follow;
            CloneCommand c;
            if (!orders.TryGetValue(m.netId, out c)) return CloneCommand.Follow;
            if (c == CloneCommand.FollowFight) return CloneCommand.Follow; // folded away
            if (c == CloneCommand.Attack)
            {
                GameObject t;
                if (!targets.TryGetValue(m.netId, out t)) return CloneCommand.Follow;
                if (t == null) return CloneCommand.Attack; // hunting whatever is nearest
            }
            return c;
        }

        /// <summary>
        /// Removes order, target and leader entries for every id no longer in the clone list; the
        /// three maps share keys, so they are cleared together.
        /// </summary>
        void Prune()
        {
            var alive = new HashSet<NetworkInstanceId>();
            foreach (var m in clones) if (m) alive.Add(m.netId);
            var drop = new List<NetworkInstanceId>();
            foreach (var id in orders.Keys) if (!alive.Contains(id)) drop.Add(id);
            foreach (var id in drop) { orders.Remove(id); targets.Remove(id); leaders.Remove(id); }
        }

        /// <summary>
        /// Per-step authority work: recount, feed chakra from charging clones, stream input to
        /// mimic clones and adjust the camera.
        /// </summary>
        void FixedUpdate()
        {
            if (!Owner || !body.master) return;
            Refresh();
            // Charging clones feed the chakra pool.
            if (chargeCount > 0 && pool)
                pool.pendingRateThisTick += NarutoTuning.ChakraChargeCloneRate.Value * chargeCount;
            // Mimic input is sent only while at least one clone mimics.
            if (mimicCount > 0) SendMimic();
            // Pull the camera back to fit the mimic clones in view.
            var zoom = NarutoCameraZoom.Of(gameObject);
            if (zoom)
            {
                // Planned clones count toward the zoom only while summoning with Mimic selected.
                // Example: 2 mimic clones and 3 planned gives reach 5, rows ceil(5/8) = 1, and
                // with a spacing of 2.5 the factor is 1.25 + 0.22 = 1.47; with no reach it goes
                // back to 1.
                var reach = Mathf.Max(mimicCount, isSummoning && lastCommand == CloneCommand.Mimic ? PlannedCount() + mimicCount : 0);
                var rows = Mathf.CeilToInt(reach / 8f);
                zoom.Set("mimic", reach > 0 ? 1.25f + 0.22f * NarutoTuning.CloneMimicSpacing.Value * rows / 2.5f : 1f);
            }
        }

        // =================================================================
        //  Summoning and the command wheel
        // =================================================================

        bool KeyHeld(KeyCode key)
        {
            // UI focus is ignored while the wheel is open, so the wheel's own cursor focus does
            // not cut off the key that holds it.
            var user = LocalUserManager.GetFirstLocalUser();
            // Ignore keys while a menu has focus, while paused or while controlling another body.
            if (user == null || (!wheel.isOpen && user.isUIFocused) || (user.cachedBody != null && user.cachedBody != body) || PauseManager.isPaused)
                return false;
            // Only after those checks does the raw key state count, so every key read by the
            // summon and the wheel goes through the same filter.
            return Input.GetKey(key);
        }

        /// <summary>
        /// A dead body cancels a summon without casting, which still releases the skill lock, and
        /// resets the wheel so nothing is left open after death.
        /// </summary>
        void Update()
        {
            if (!Owner) return;
            if (!body.healthComponent || !body.healthComponent.alive)
            {
                if (isSummoning) EndSummon(false);
                wheel.Close();
                wheelKeyDownAt = -1f;
                return;
            }
            // Summon input is handled before the wheel each frame; the two use separate keys and
            // separate state.
            UpdateSummon();
            UpdateWheel();
        }

        void UpdateSummon()
        {
            // GetKeyDown is required as well as held, so a key already held from before (such as
            // through a menu) does not start a summon.
            bool held = KeyHeld(NarutoTuning.InputCloneSummon.Value.MainKey);
            if (!isSummoning && held && Input.GetKeyDown(NarutoTuning.InputCloneSummon.Value.MainKey))
            {
                // No summon starts while another skill holds the chakra lock or chakra is
                // charging.
                if (chakraCtl && (chakraCtl.skillLock > 0 || chakraCtl.isCharging)) return;
                // At the cap the attempt stops here with one toast; the flag keeps repeated
                // presses from stacking toasts.
                if (aliveCount >= Cap) { if (!capWarned) Toast("Clone limit reached (" + Cap + ")"); capWarned = true; return; }
                capWarned = false;
                isSummoning = true;
                summonStart = Time.time;
                // The lock is held for the whole summon and is released once by EndSummon or
                // OnDisable, never going below zero.
                if (chakraCtl) chakraCtl.skillLock++;
                AnimSync.Play(body, "Arms, Override", "ChakraCharge", 0.12f);
            }
            else if (isSummoning && !held)
            {
                // Releasing the key casts whatever PlannedCount allows at that moment.
                EndSummon(true);
            }
        }

        /// <summary>How many clones the summon in progress will produce.</summary>
        public int PlannedCount()
        {
            // Clones planned from hold time, capped by free slots and by affordable chakra.
            // Example: interval 0.5 s held for 1.2 s gives 1 + 2 = 3; cap 10 with 8 alive lowers
            // it to 2; cost 20 with 30 chakra lowers it to 1. The first clone is planned the
            // moment the key goes down.
            if (!isSummoning) return 0;
            // The 0.05 s floor keeps a zero or negative setting from dividing by zero or producing
            // a negative interval.
            float interval = Mathf.Max(0.05f, NarutoTuning.CloneSummonSecondsPerClone.Value);
            int n = 1 + Mathf.FloorToInt((Time.time - summonStart) / interval);
            n = Mathf.Min(n, Cap - aliveCount);
            float cost = NarutoTuning.CloneSummonCostPerClone.Value;
            if (cost > 0f && pool) n = Mathf.Min(n, Mathf.FloorToInt(pool.current / cost));
            // Alive above the cap would give a negative slot count, which becomes 0 here.
            return Mathf.Max(0, n);
        }

        void EndSummon(bool cast)
        {
            // Read before isSummoning is cleared, because PlannedCount returns 0 once it is false.
            int count = cast ? PlannedCount() : 0;
            isSummoning = false;
            if (chakraCtl) chakraCtl.skillLock = Mathf.Max(0, chakraCtl.skillLock - 1);
            AnimSync.Play(body, "Arms, Override", "BufferEmpty", 0.15f);
            // A cancel only undoes the lock and animation; no chakra was spent during the hold.
            if (!cast) return;
            // Zero planned clones means either no free slot or too little chakra, and the toast
            // tells which.
            if (count <= 0) { Toast(aliveCount >= Cap ? "Clone limit reached (" + Cap + ")" : "Not enough chakra"); return; }
            float total = count * NarutoTuning.CloneSummonCostPerClone.Value;
            // Chakra is taken up front for all clones at once; if TrySpend fails no summon is
            // requested.
            if (pool && total > 0f && !pool.TrySpend(total)) { Toast("Not enough chakra"); return; }
            NarutoClones.RequestSummon(body, count, total);
        }

        /// <summary>
        /// Wheel key state machine. A hold past CloneWheelHoldSeconds opens the wheel, where left
        /// click issues the hovered order and right click switches between all and one clone; a
        /// shorter tap issues the selected order directly.
        /// </summary>
        void UpdateWheel()
        {
            KeyCode key = NarutoTuning.InputCloneWheel.Value.MainKey;
            bool held = KeyHeld(key);

            // While the wheel stays open only to close on mouse release, every other wheel
            // handling waits.
            if (wheel.isOpen && closeOnMouseUp)
            {
                if (!Input.GetMouseButton(0)) { wheel.Close(); closeOnMouseUp = false; }
                return;
            }
            // After the key is marked used, nothing happens until it is released, which also ends
            // the timed press.
            if (wheelConsumed)
            {
                if (!held) { wheelConsumed = false; wheelKeyDownAt = -1f; }
                return;
            }
            // Unscaled time keeps pause or slow motion from changing how long the hold takes.
            if (held && wheelKeyDownAt < 0f) wheelKeyDownAt = Time.unscaledTime;
            if (held && !wheel.isOpen && wheelKeyDownAt >= 0f && Time.unscaledTime - wheelKeyDownAt >= NarutoTuning.CloneWheelHoldSeconds.Value)
            {
                BuildWheel();
                wheel.Open();
                clickedThisOpen = false;
            }

            if (wheel.isOpen)
            {
                wheel.UpdatePick();
                // Switching mode breaks any single-clone chain and rebuilds the items so the side
                // panel and texts match the new mode.
                if (Input.GetMouseButtonDown(1))
                {
                    singleMode = !singleMode;
                    chainCmd = null;
                    BuildWheel();
                }
                // In one-clone mode the panel highlights who would take the hovered order, or
                // lastCommand when nothing is hovered; the pick is a peek and changes no chain
                // state.
                previewPick = singleMode ? PreviewSingle(wheel.hover >= 0 ? WheelCmds[wheel.hover] : lastCommand) : null;
                if (Input.GetMouseButtonDown(0))
                {
                    if (wheel.hover >= 0)
                    {
                        CloneCommand c = WheelCmds[wheel.hover];
                        // Picking a different command than the running chain starts a new chain in
                        // PickSingle.
                        if (chainCmd != null && chainCmd != c) chainCmd = null;
                        Issue(c, singleMode);
                        clickedThisOpen = true;
                        // Rebuilt after each order so the counts under the items update while the
                        // wheel stays open.
                        BuildWheel();
                    }
                }
            }
            // Key release ends the press: close an open wheel, or issue the selected order if the
            // wheel never opened.
            if (!held && wheelKeyDownAt >= 0f)
            {
                if (wheel.isOpen)
                {
                    int pick = wheel.hover;
                    wheel.Close();
                    // When a click already gave an order, releasing the key only closes the wheel
                    // and selects nothing.
                    if (clickedThisOpen)
                    {
                        clickedThisOpen = false;
                        wheelKeyDownAt = -1f;
                        return; // a click was the order, the key just closed it
                    }
                    // Releasing over an item without clicking only selects it; the order goes out
                    // on the next short tap.
                    if (pick >= 0)
                    {
                        lastCommand = WheelCmds[pick];
                        Toast(WheelNames[pick] + " selected: tap " + key + " to give the order");
                    }
                }
                else Issue(lastCommand, singleMode);
                wheelKeyDownAt = -1f;
            }
        }

        /// <summary>
        /// Without an input bank the body's facing stands in for the aim.
        /// </summary>
        Ray AimRay()
        {
            if (!body.inputBank) return new Ray(body.corePosition, body.transform.forward);
            return body.inputBank.GetAimRay();
        }

        bool Charging(CharacterMaster m) { return OrderOf(m) == CloneCommand.Charge; }

        /// <summary>
        /// Linear scan of the current clone list; returns null for an id whose clone is gone.
        /// </summary>
        CharacterMaster CloneById(NetworkInstanceId id)
        {
            foreach (var m in clones) if (m && m.netId == id) return m;
            return null;
        }

        /// <summary>Clones ahead of the queue: the one under your crosshair, then the ones following you
        /// and the one you last gave an order to. After that every clone gets a turn, last summoned
        /// first. Charging clones are left out.</summary>
        List<CharacterMaster> PriorityList(Ray aim, out CharacterMaster looked)
        {
            // The list holds each clone once; the Contains checks keep later passes from adding a
            // clone again.
            var list = new List<CharacterMaster>();
            looked = LookedAtClone(aim);
            if (looked) list.Add(looked);
            // Clones still following Naruto come first, newest summon first.
            for (int i = summonOrder.Count - 1; i >= 0; i--)
            {
                var m = CloneById(summonOrder[i]);
                if (m && !Charging(m) && FollowingMe(m) && !list.Contains(m)) list.Add(m);
            }
            var last = CloneById(lastCommanded);
            if (last && !Charging(last) && !list.Contains(last)) list.Add(last);
            for (int i = summonOrder.Count - 1; i >= 0; i--)
            {
                var m = CloneById(summonOrder[i]);
                if (m && !Charging(m) && !list.Contains(m)) list.Add(m);
            }
            // Clones missing from summonOrder still get a place at the end.
            foreach (var m in clones) if (m && !Charging(m) && !list.Contains(m)) list.Add(m);
            return list;
        }

        /// <summary>Following you, i.e. not holding and not following a teammate.</summary>
        bool FollowingMe(CharacterMaster m)
        {
            // OrderOf already folds FollowFight into Follow, so only Follow can match for a
            // tracked clone.
            CloneCommand c = OrderOf(m);
            GameObject lead;
            return (c == CloneCommand.Follow || c == CloneCommand.FollowFight)
                && (!leaders.TryGetValue(m.netId, out lead) || !NarutoClones.Alive(lead));
        }

        /// <summary>True if this clone already carries a single-clone command the new one would repeat.</summary>
        bool AlreadyHas(CharacterMaster m, CloneCommand cmd, GameObject target, CharacterBody ally)
        {
            // Follow counts as a repeat only when a teammate is given and the clone already
            // follows that same teammate; Attack only when the clone already attacks the same
            // target, where null means nearest.
            CloneCommand c = OrderOf(m);
            switch (cmd)
            {
                case CloneCommand.Follow:
                    GameObject lead;
                    return ally && c == CloneCommand.Follow && leaders.TryGetValue(m.netId, out lead) && lead == ally.gameObject;
                case CloneCommand.Attack:
                    GameObject t;
                    return c == CloneCommand.Attack && targets.TryGetValue(m.netId, out t) && t == target;
                case CloneCommand.Mimic:
                case CloneCommand.Charge:
                    return c == cmd;
                default:
                    return false;
            }
        }

        /// <summary>Who gets the next single-clone order, with how a Follow or Stay resolves for them.</summary>
        CharacterMaster PickSingle(CloneCommand cmd, GameObject target, CharacterBody ally, Ray aim, bool peek, out CloneCommand resolved)
        {
            // Shared by Issue and PreviewSingle. With peek set it changes no chain state, so
            // preview and the real order agree as long as nothing else changes in between.
            resolved = cmd;
            var list = PriorityList(aim, out CharacterMaster looked);
            // The clone under the crosshair takes the order first.
            if (looked && (cmd != CloneCommand.Charge || !Charging(looked)))
            {
                // A plain Follow on the looked-at clone toggles it: following Naruto becomes Stay,
                // otherwise Follow.
                if (cmd == CloneCommand.Follow && !ally) resolved = FollowingMe(looked) ? CloneCommand.Stay : CloneCommand.Follow;
                if (!peek) { chainCmd = cmd; chainDone.Add(looked.netId); }
                return looked;
            }
            // A chain continues only when the same command is given again; any other command
            // resets the direction.
            bool same = chainCmd == cmd;
            CloneCommand? dir = same ? fsDir : null; // the next clone resolves this chain's way
            CharacterMaster pick = null;
            switch (cmd)
            {
                // Following a teammate: the first clone not already following them.
                case CloneCommand.Follow when ally:
                    pick = list.Find(m => !AlreadyHas(m, cmd, target, ally));
                    break;
                case CloneCommand.Follow:
                    // Call back an attacking clone first, then a charging one.
                    pick = list.Find(m => OrderOf(m) == CloneCommand.Attack);
                    if (!pick)
                    {
                        // Charging clones are left out of the priority list, so they are searched
                        // here by id: the last commanded one first, then the newest charging
                        // clone.
                        var last = CloneById(lastCommanded);
                        if (last && Charging(last)) pick = last;
                        for (int i = summonOrder.Count - 1; i >= 0 && !pick; i--)
                        {
                            var m = CloneById(summonOrder[i]);
                            if (m && Charging(m)) pick = m;
                        }
                    }
                    // Waking a charging clone sends Follow and does not touch the Follow/Stay
                    // direction.
                    if (pick) resolved = CloneCommand.Follow; // waking a charging clone, not a direction
                    else
                    { {
                        // The first Follow of a chain picks its way from the clones: Stay while
                        // any clone follows Naruto, otherwise Follow.
                        if (!dir.HasValue) dir = list.Exists(FollowingMe) ? CloneCommand.Stay : CloneCommand.Follow;
                        // Keep going the chain's way; when no clone is left for it, turn the other way.
                        for (int loop = 0; loop < 2 && !pick; loop++)
                        {
                            if (dir == CloneCommand.Stay)
                            {
                                pick = list.Find(FollowingMe);
                                if (pick) resolved = CloneCommand.Stay; else dir = CloneCommand.Follow;
                            }
                            else
                            {
                                pick = list.Find(m => OrderOf(m) == CloneCommand.Stay);
                                if (pick) resolved = CloneCommand.Follow; else dir = CloneCommand.Stay;
                            }
                        }
                    }
                    }
                    break;
                case CloneCommand.Attack:
                    // Attack first goes to a clone not yet attacking; once all attack, it goes to
                    // one with a different target not yet picked in this chain, and when the chain
                    // has used them all it clears and starts over.
                    pick = list.Find(m => OrderOf(m) != CloneCommand.Attack);
                    if (!pick)
                    {
                        System.Predicate<CharacterMaster> other = m => !AlreadyHas(m, cmd, target, ally);
                        pick = list.Find(m => other(m) && (!same || !chainDone.Contains(m.netId)));
                        if (!pick && same) { chainDone.Clear(); pick = list.Find(other); }
                    }
                    break;
                case CloneCommand.Mimic:
                case CloneCommand.Charge: // the first clone not already doing it
                    // Only clones not already doing it qualify; when none is left the pick is null
                    // and Issue shows a toast.
                    pick = list.Find(m => OrderOf(m) != cmd);
                    break;
                default:
                    // Dismiss and any other command go to the top of the priority list.
                    pick = list.Count > 0 ? list[0] : null;
                    break;
            }
            // A real pick stores the chain state; a new command clears the picked set before
            // adding this pick.
            if (!peek)
            {
                if (!same) chainDone.Clear();
                chainCmd = cmd;
                fsDir = dir;
                if (pick) chainDone.Add(pick.netId);
            }
            return pick;
        }

        /// <summary>
        /// Finds the target and teammate the same way Issue does, then asks PickSingle for a peek
        /// so the side panel can show who is next.
        /// </summary>
        CharacterMaster PreviewSingle(CloneCommand cmd)
        {
            var aim = AimRay();
            GameObject target = null;
            if (cmd == CloneCommand.Attack)
            {
                // Enemy search along the aim with a 150 unit range; the target is the hit body's
                // health object.
                var hb = RasenganTargeting.Find(gameObject, body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player, aim, 150f);
                target = hb && hb.healthComponent ? hb.healthComponent.gameObject : null;
            }
            CharacterBody ally = cmd == CloneCommand.Follow ? LookedAtAlly(aim) : null;
            return PickSingle(cmd, target, ally, aim, true, out _);
        }

        /// <summary>
        /// Counts by effective order, so untracked attacks count as Follow and Stay needs an
        /// explicit entry.
        /// </summary>
        int CountWith(CloneCommand c)
        {
            int n = 0;
            foreach (var m in clones) if (m && OrderOf(m) == c) n++;
            return n;
        }

        /// <summary>
        /// Rebuilt on open, on mode change and after each click, since the item texts embed live
        /// counts and tuning values.
        /// </summary>
        void BuildWheel()
        {
            var followColor = new Color(0.35f, 0.75f, 1f);
            Color attackRed = new Color(1f, 0.35f, 0.25f);
            Color mimicColor = new Color(1f, 0.75f, 0.2f);
            Color cloneBlue = NarutoChakraController.ChakraBlue;
            Color gray = new Color(0.7f, 0.7f, 0.75f);
            float chargeRate = NarutoTuning.ChakraChargeCloneRate.Value;
            wheel.items = new RadialMenu.Item[]
            {
                FollowStayItem(followColor),
                Item("Attack", "At", attackRed, CountWith(CloneCommand.Attack), "attacking",
                    "All clones go after the enemy under your crosshair; with none, each goes for the enemy nearest to it. They keep hunting new enemies until you call them back (Follow). They leap at flyers and use the odd Rasengan."),
                Item("Mimic me", "Mi", mimicColor, CountWith(CloneCommand.Mimic), "mimicking",
                    "Copy your attacks at your crosshair. Your chakra jutsu cost +" + (NarutoTuning.CloneMimicCostPerClone.Value * 100f).ToString("0") + "% per clone."),
                Item("Dismiss", "X", gray, 0, null, "Release every clone (frees their reserved chakra)."),
                Item("Charge chakra", "Ch", cloneBlue, CountWith(CloneCommand.Charge), "charging",
                    "Clones stand still and charge your chakra, +" + chargeRate.ToString("0.#") + "/s each. Charging clones ignore other orders given to all; give Charge again to stop them."),
            };
            wheel.angles = null;
            wheel.centerItem = 0;
            wheel.idleTitle = aliveCount + " / " + Cap + " clones";
            // IndexOf returns -1 for a command not on the wheel, such as Stay, and the title shows
            // a dash.
            int sel = System.Array.IndexOf(WheelCmds, lastCommand);
            wheel.idleDetail = (NarutoTuning.ChakraCloneReserve.Value * aliveCount).ToString("0") + " chakra reserved\nSelected: " + (sel >= 0 ? WheelNames[sel] : "-");
            wheel.idleColor = followColor;
            wheel.drawUnder = null;
            wheel.underHeight = 0f;
            // The side panel is drawn by the wheel through this callback, with the wheel centre
            // and outer ring radius.
            wheel.drawSide = DrawSidePanel;
        }

        RadialMenu.Item FollowStayItem(Color c)
        {
            int f = CountWith(CloneCommand.Follow);
            int s = CountWith(CloneCommand.Stay);
            // With 2 following and 1 holding the subtitle reads "2 following, 1 holding"; with
            // neither it is null.
            string sub = f > 0 && s > 0 ? f + " following, " + s + " holding" : f > 0 ? f + " following" : s > 0 ? s + " holding" : null;
            return new RadialMenu.Item
            {
                label = "Follow / Stay", initials = "FS", color = c, sub = sub,
                detail = "Toggles: following clones hold this spot (fight what comes close, kunai further out, then return); holding ones come back and follow you. Look at a teammate to have the clones follow and guard them.",
            };
        }

        /// <summary>
        /// The subtitle is left empty when no clone carries the order or when no verb is given.
        /// </summary>
        static RadialMenu.Item Item(string label, string initials, Color c, int count, string verb, string detail)
        {
            return new RadialMenu.Item
            {
                label = label, initials = initials, color = c, detail = detail,
                sub = count > 0 && verb != null ? count + " " + verb : null
            };
        }

        /// <summary>
        /// Resolves and sends one order. In single mode PickSingle chooses the clone and may turn
        /// Follow into Stay; in all mode it applies toggles: Follow flips to Stay when most clones
        /// follow, and repeating an order most already carry calls them back. Then it updates the
        /// local maps, sends requests and refreshes.
        /// </summary>
        public void Issue(CloneCommand cmd, bool one)
        {
            if (aliveCount <= 0) { Toast("No clones"); return; }
            var aim = AimRay();
            GameObject target = null;
            if (cmd == CloneCommand.Attack)
            {
                var hb = RasenganTargeting.Find(gameObject, body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player, aim, 150f);
                target = hb && hb.healthComponent ? hb.healthComponent.gameObject : null;
            }
            CharacterBody ally = cmd == CloneCommand.Follow ? LookedAtAlly(aim) : null;
            // Looking at a teammate makes the clones follow, or protect, that player.
            if (ally) target = ally.gameObject;

            var affected = new List<CharacterMaster>();
            if (one)
            {
                var picked = PickSingle(cmd, target, ally, aim, false, out CloneCommand resolved);
                // The toast names why no clone qualified: all charging, all mimicking, or none
                // left for the order.
                if (!picked) { Toast(cmd == CloneCommand.Charge ? "All clones are charging" : cmd == CloneCommand.Mimic ? "All clones are mimicking" : "No clone left to give that order"); return; }
                affected.Add(picked);
                lastCommanded = picked.netId;
                // From here on the single order uses the resolved command, so a toggled clone is
                // recorded and told Stay.
                cmd = resolved;
            }
            else
            { foreach (var m in clones) if (m)
            {
                // Only Dismiss and Charge reach charging clones, so Charge given again can stop
                // them and Dismiss releases all.
                bool reachesCharging = cmd == CloneCommand.Dismiss || cmd == CloneCommand.Charge;
                if (reachesCharging || !Charging(m)) affected.Add(m);
            }
            if (affected.Count == 0) { Toast("Every clone is charging chakra"); return; }
            }
            // Follow toggles: if most clones are following you, they hold here instead.
            if (!one && cmd == CloneCommand.Follow && !ally)
            {
                int following = 0;
                foreach (var m in affected)
                {
                    CloneCommand c = OrderOf(m);
                    GameObject lead;
                    bool leadAlive = leaders.TryGetValue(m.netId, out lead) && NarutoClones.Alive(lead);
                    if ((c == CloneCommand.Follow || c == CloneCommand.FollowFight) && !leadAlive) following++;
                }
                if (following * 2 > affected.Count) cmd = CloneCommand.Stay;
            }
            // Giving all clones an order most of them already carry calls them back, unless an
            // attack is aimed at a new enemy.
            if (!one && (cmd == CloneCommand.Attack || cmd == CloneCommand.Mimic || cmd == CloneCommand.Charge))
            {
                int alreadyDoing = 0;
                bool newEnemy = false;
                foreach (var m in affected)
                {
                    if (OrderOf(m) != cmd) continue;
                    alreadyDoing++;
                    if (cmd == CloneCommand.Attack && target)
                    {
                        GameObject t;
                        if (!targets.TryGetValue(m.netId, out t) || t != target) newEnemy = true;
                    }
                }
                if (alreadyDoing * 2 > affected.Count && !newEnemy) { cmd = CloneCommand.Follow; target = null; }
            }
            foreach (var m in affected)
            {
                // Dismiss forgets the order only; targets and leaders stay until Prune, and the
                // dismissed clone reads as Follow meanwhile.
                if (cmd == CloneCommand.Dismiss) { orders.Remove(m.netId); continue; }
                orders[m.netId] = cmd;
                // Any non-Attack order clears the target, and anything but a teammate Follow
                // clears the leader, keeping the three maps consistent.
                if (cmd == CloneCommand.Attack) targets[m.netId] = target; else targets.Remove(m.netId);
                if (cmd == CloneCommand.Follow && ally) leaders[m.netId] = ally.gameObject; else leaders.Remove(m.netId);
            }
            // When every clone is affected, one request with an invalid id stands for all;
            // otherwise each clone gets its own request.
            if (!one && affected.Count == clones.Count)
            {
                NarutoClones.RequestCommand(body, cmd, NetworkInstanceId.Invalid, target);
            }
            else
            {
                foreach (var m in affected) NarutoClones.RequestCommand(body, cmd, m.netId, target);
            }
            // Refreshed at once so counts, the wheel rebuild and the status line reflect the new
            // order before the next step.
            Refresh();
            Toast(ally ? (one ? "Clone" : "Clones") + ": follow " + RoR2.Util.GetBestBodyName(ally.gameObject) + "!" : ToastFor(cmd, one));
        }

        /// <summary>The player standing under the crosshair on your team, if there is one.</summary>
        CharacterBody LookedAtAlly(Ray aim)
        {
            // First tries a ray against the world and precise hurtboxes: the nearest hurtbox on
            // the line must be a living teammate, and self or clones are looked through.
            TeamIndex team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;
            var hits = Physics.RaycastAll(aim, 150f, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            // RaycastAll does not order its hits, so they are sorted nearest first before the
            // walk.
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var h in hits)
            {
                if (!h.collider) continue;
                var hb = h.collider.GetComponent<HurtBox>();
                if (!hb) break; // something in the way is not a person
                var hit = hb.healthComponent ? hb.healthComponent.body : null;
                // Naruto himself and clones do not stop the search, so a teammate behind a clone
                // can still be picked.
                if (!hit || hit == body || NarutoClones.IsClone(hit)) continue;
                if (hit.teamComponent && hit.teamComponent.teamIndex == team && hit.healthComponent.alive)
                    return hit;
                break; // an enemy, or a body with no team
            }
            // The ray can slip past a player, so fall back to a narrow look cone.
            CharacterBody best = null;
            // Fallback cone of 3 degrees within 150 units, limited to living player-controlled
            // teammates with a clear world line; the smallest angle wins.
            float bestAngle = 3f;
            foreach (var other in CharacterBody.readOnlyInstancesList)
            {
                if (!other || other == body || NarutoClones.IsClone(other)) continue;
                if (!other.isPlayerControlled || !other.teamComponent || other.teamComponent.teamIndex != team) continue;
                if (!other.healthComponent || !other.healthComponent.alive) continue;
                Vector3 to = other.corePosition - aim.origin;
                if (to.magnitude > 150f) continue;
                float a = Vector3.Angle(aim.direction, to);
                if (a >= bestAngle) continue;
                if (Physics.Linecast(aim.origin, other.corePosition, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                bestAngle = a; best = other;
            }
            return best;
        }

        /// <summary>
        /// Any command not listed, such as Dismiss, gets the released message.
        /// </summary>
        static string ToastFor(CloneCommand c, bool one)
        {
            switch (c)
            {
                case CloneCommand.Follow: return one ? "Clone: with me!" : "Clones: with me!";
                case CloneCommand.Stay: return one ? "Clone: hold here!" : "Clones: hold here!";
                case CloneCommand.Attack: return one ? "Clone: attack!" : "Clones: attack!";
                case CloneCommand.Mimic: return one ? "Clone: copy me!" : "Clones: copy me!";
                case CloneCommand.Charge:
                    return one ? "Clone: charge my chakra!" : "Clones: charge my chakra!";
                default: return one ? "Clone released" : "Clones released";
            }
        }

        /// <summary>The clone under the crosshair, for single-clone orders.</summary>
        CharacterMaster LookedAtClone(Ray aim)
        {
            // Only the first hurtbox along a 120 unit ray counts: a clone of Naruto is returned,
            // anything else ends the search with null, and a non-hurtbox hit blocks the look.
            var hits = Physics.RaycastAll(aim, 120f, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var h in hits)
            {
                if (!h.collider) continue;
                var hb = h.collider.GetComponent<HurtBox>();
                if (!hb) return null;
                var hit = hb.healthComponent ? hb.healthComponent.body : null;
                if (!hit || hit == body) continue;
                foreach (var m in clones) if (m && m == hit.master) return m;
                return null;
            }
            return null;
        }

        /// <summary>
        /// Prefers the clone with the smallest angle inside 25 degrees of the aim; with none
        /// inside, it falls back to the clone closest to the aim origin by squared distance.
        /// </summary>
        CharacterMaster NearestToCrosshair(Ray aim)
        {
            CharacterMaster best = null;
            float bestAngle = 25f;
            CharacterMaster nearest = null;
            float nearestDist = float.MaxValue;
            foreach (var m in clones)
            {
                if (!m) continue;
                var b = m.GetBody();
                if (!b) continue;
                Vector3 to = b.corePosition - aim.origin;
                float a = Vector3.Angle(aim.direction, to);
                if (a < bestAngle) { bestAngle = a; best = m; }
                float d = to.sqrMagnitude;
                if (d < nearestDist) { nearestDist = d; nearest = m; }
            }
            return best ?? nearest;
        }

        // =================================================================
        //  Mimic
        // =================================================================

        void SendMimic()
        {
            // Packs Naruto's current actions into button bits and streams them, with an aim point
            // and move vector, to the mimic clones.
            var bank = body.inputBank;
            if (!bank) return;
            byte buttons = 0;
            // While summoning, no attack bits are sent; only sprint can still pass.
            if (!isSummoning)
            {
                if (bank.skill1.down) buttons |= NarutoClones.BtnPrimary;
                // The weapon state machine is looked up once and cached.
                if (!weaponMachine) weaponMachine = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
                // Holding the Rasengan charge state counts as the secondary button, and the short
                // pulse after the special skill or holding a Rasenshuriken charge counts as
                // special.
                if (weaponMachine && weaponMachine.state is RasenganCharge) buttons |= NarutoClones.BtnSecondary;
                if (Time.time < specialPulseUntil) buttons |= NarutoClones.BtnSpecial;
                if (weaponMachine && weaponMachine.state is RasenshurikenCharge rc && rc.Holding) buttons |= NarutoClones.BtnSpecial;
            }
            if (body.isSprinting) buttons |= NarutoClones.BtnSprint;
            mimicSendTimer -= Time.fixedDeltaTime;
            // Sends only on a change of buttons or every 0.1 s, since this runs each fixed step.
            if (buttons == lastButtons && mimicSendTimer > 0f) return;
            lastButtons = buttons;
            mimicSendTimer = 0.1f;
            var aim = bank.GetAimRay();
            // the first thing under the crosshair past Naruto himself and his clones
            Vector3 point = aim.GetPoint(60f);
            var hits = Physics.RaycastAll(aim, 200f, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore);
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var h in hits)
            {
                var hb = h.collider ? h.collider.GetComponent<HurtBox>() : null;
                var hit = hb && hb.healthComponent ? hb.healthComponent.body : null;
                // Naruto and his clones are skipped so mimic clones do not aim at themselves or at
                // him.
                if (hit && (hit == body || NarutoClones.IsClone(hit))) continue;
                point = h.point;
                break;
            }
            NarutoClones.SendMimic(body, new NarutoClones.MimicInput
            {
                buttons = buttons,
                aimPoint = point,
                move = bank.moveVector,
            });
        }

        // =================================================================
        //  User interface
        // =================================================================

        void Toast(string msg) { toast = msg; toastUntil = Time.unscaledTime + 1.6f; }

        /// <summary>
        /// Draws only for the owner: the wheel, the summon preview with cost and resulting total, a
        /// timed toast, and a status line while the wheel is closed.
        /// </summary>
        void OnGUI()
        {
            if (!Owner) return;
            wheel.Draw();
            float w = Screen.width, h = Screen.height;
            if (isSummoning)
            {
                int n = PlannedCount();
                float cost = n * NarutoTuning.CloneSummonCostPerClone.Value;
                RadialMenu.Label(new Rect(0f, h * 0.56f, w, h * 0.04f), "<b>Shadow Clone Jutsu</b>  x" + n, 0.026f, TextAnchor.MiddleCenter);
                // Total shown is alive plus planned, against the cap.
                RadialMenu.Label(new Rect(0f, h * 0.595f, w, h * 0.03f), "<color=#9cc9ff>-" + cost.ToString("0") + " chakra</color>   " + (aliveCount + n) + " / " + Cap, 0.019f, TextAnchor.MiddleCenter);
            }
            if (toast != null && Time.unscaledTime < toastUntil)
                RadialMenu.Label(new Rect(0f, h * 0.64f, w, h * 0.03f), toast, 0.021f, TextAnchor.MiddleCenter);
            // Small count on screen while the wheel is closed, to see where things stand at a glance.
            if (aliveCount > 0 && !wheel.isOpen)
            {
                string line = "<b>" + aliveCount + "</b>/" + Cap + " clones";
                int f = CountWith(CloneCommand.Follow), st = CountWith(CloneCommand.Stay), at = CountWith(CloneCommand.Attack);
                if (f > 0) line += "   " + f + " follow";
                if (st > 0) line += "   " + st + " stay";
                if (at > 0) line += "   <color=#ff7a66>" + at + " attack</color>";
                if (mimicCount > 0) line += "   <color=#ffc84a>" + mimicCount + " mimic</color>";
                if (chargeCount > 0) line += "   <color=#7fb3ff>" + chargeCount + " charging</color>";
                int cur = System.Array.IndexOf(WheelCmds, lastCommand);
                // The hint names the wheel key, the selected order and the current mode; it is
                // left out when the selected command is not on the wheel.
                if (cur >= 0) line += "      <color=#cfd6e6>[" + NarutoTuning.InputCloneWheel.Value.MainKey + "] " + WheelNames[cur] + " (" + (singleMode ? "one clone" : "all clones") + ")</color>";
                RadialMenu.Label(new Rect(0f, h * 0.86f, w, h * 0.03f), line, 0.018f, TextAnchor.MiddleCenter);
            }
        }

        /// <summary>
        /// The image is decoded once into a shared texture; LoadImage resizes the 2 by 2
        /// placeholder to the image size.
        /// </summary>
        static Texture2D Sil()
        {
            if (!silTex) { silTex = new Texture2D(2, 2, TextureFormat.RGBA32, false); silTex.wrapMode = TextureWrapMode.Clamp; silTex.filterMode = FilterMode.Bilinear; silTex.LoadImage(System.Convert.FromBase64String(SilhouettePng)); }
            return silTex;
        }

        /// <summary>
        /// Side panel to the right of the ring with a header and one icon per clone, in summon
        /// order.
        /// </summary>
        void DrawSidePanel(Vector2 c, float ringOuter)
        {
            float w = Screen.width, h = Screen.height;
            if (!pxTex) { pxTex = new Texture2D(1, 1); pxTex.SetPixel(0, 0, Color.white); pxTex.Apply(); }
            float panelX = c.x + ringOuter + h * 0.02f;
            float panelW = Mathf.Min(h * 0.34f, w - panelX - h * 0.02f);
            // The panel is skipped when less than 0.12 of screen height is left beside the wheel.
            if (panelW < h * 0.12f) return;
            var ordered = new List<CharacterMaster>();
            foreach (var id in summonOrder) { var m = CloneById(id); if (m) ordered.Add(m); }
            foreach (var m in clones) if (m && !ordered.Contains(m)) ordered.Add(m); // clones not in the summon order
            float icon = h * 0.05f, space = icon * 0.6f, gap = space * 0.4f;
            float pad = h * 0.014f;
            // Example at 1080 high: icon 54, space 32.4, gap 12.96, pad 15.12; a 367.2 wide panel
            // fits floor(349.92 / 45.36) = 7 icons per row, so 10 clones take 2 rows.
            int perRow = Mathf.Max(1, Mathf.FloorToInt((panelW - pad * 2f + gap) / (space + gap)));
            int rows = Mathf.Max(1, Mathf.CeilToInt(ordered.Count / (float)perRow));
            float headers = h * 0.03f + h * 0.026f + h * 0.022f;
            float panelH = pad + headers + rows * (icon + gap) + pad;
            float panelY = c.y - panelH * 0.5f;
            Color accent = singleMode ? new Color(1f, 0.84f, 0.37f) : new Color(0.56f, 0.82f, 1f);
            GUI.color = new Color(0f, 0f, 0f, 0.6f);
            GUI.DrawTexture(new Rect(panelX, panelY, panelW, panelH), pxTex);
            GUI.color = new Color(accent.r, accent.g, accent.b, 0.85f);
            GUI.DrawTexture(new Rect(panelX, panelY, panelW, 2f), pxTex);
            float y = panelY + pad;
            RadialMenu.Label(new Rect(panelX + pad, y, panelW - pad * 2f, h * 0.03f),
                "<b>" + aliveCount + "</b> / " + Cap + " clones", 0.02f, TextAnchor.MiddleLeft);
            y += h * 0.03f;
            RadialMenu.Label(new Rect(panelX + pad, y, panelW - pad * 2f, h * 0.026f),
                "<b><color=#" + ColorUtility.ToHtmlStringRGB(accent) + ">" + (singleMode ? "ONE CLONE" : "ALL CLONES") + "</color></b>", 0.019f, TextAnchor.MiddleLeft);
            y += h * 0.026f;
            RadialMenu.Label(new Rect(panelX + pad, y, panelW - pad * 2f, h * 0.022f),
                "<color=#9aa0aa>Right click: " + (singleMode ? "all clones" : "one at a time") + "   Left click: order</color>", 0.014f, TextAnchor.MiddleLeft);
            y += h * 0.022f + gap * 0.5f;
            if (ordered.Count == 0) { GUI.color = Color.white; return; }
            var tex = Sil();
            Color blue = NarutoChakraController.ChakraBlue;
            float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 7f);
            for (int i = 0; i < ordered.Count; i++)
            {
                var m = ordered[i];
                int row = i / perRow, col = i % perRow;
                Rect r = new Rect(panelX + pad + col * (space + gap), y + row * (icon + gap), space, icon);
                bool charging = Charging(m);
                // In one-clone mode only the next pick is outlined; in all mode every non-charging
                // clone is, since all-clone orders skip charging clones.
                bool hi = singleMode ? m == previewPick : !charging;
                if (hi)
                {
                    float o = Mathf.Max(1.5f, icon * 0.045f);
                    GUI.color = new Color(accent.r, accent.g, accent.b, singleMode ? 0.95f : 0.6f);
                    foreach (var d in new[] { new Vector2(o, 0f), new Vector2(-o, 0f), new Vector2(0f, o), new Vector2(0f, -o) })
                        GUI.DrawTexture(new Rect(r.x + d.x, r.y + d.y, r.width, r.height), tex);
                }
                if (charging)
                {
                    // Charging clones get a pulsing blue outline and fill driven by a sine of
                    // unscaled time.
                    GUI.color = new Color(blue.r, blue.g, blue.b, 0.25f + 0.55f * pulse);
                    float o = icon * 0.06f;
                    foreach (var d in new[] { new Vector2(o, 0f), new Vector2(-o, 0f), new Vector2(0f, o), new Vector2(0f, -o) })
                        GUI.DrawTexture(new Rect(r.x + d.x, r.y + d.y, r.width, r.height), tex);
                    GUI.color = Color.Lerp(new Color(0f, 0f, 0f, 0.45f), new Color(blue.r, blue.g, blue.b, 0.95f), pulse);
                }
                else GUI.color = new Color(0f, 0f, 0f, hi ? 0.85f : 0.3f);
                GUI.DrawTexture(r, tex);
            }
            // GUI.color is global GUI state and is reset so later GUI drawing is not tinted.
            GUI.color = Color.white;
        }

        /// <summary>True while the wheel is open, and afterwards until both mouse buttons are released.</summary>
        public bool BlockAttacks
        {
            get
            {
                // The getter has a side effect: reading it while the wheel is open arms the hold,
                // and reading it later releases the hold once both mouse buttons are up.
                if (wheel.isOpen) { suppressUntilRelease = true; return true; }
                if (suppressUntilRelease && !Input.GetMouseButton(0) && !Input.GetMouseButton(1)) suppressUntilRelease = false;
                return suppressUntilRelease;
            }
        }

        /// <summary>Stops Naruto's own attacks (attack1 and attack2) while the clone wheel is open, and stops a
        /// wheel click from firing them afterwards.</summary>
        internal static void InstallInputHook()
        {
            // Runs after the original update so the cleared primary and secondary inputs overwrite
            // what the player controller just set; down and wasDown are both cleared so a wheel
            // click does not fire an attack. Exceptions inside the hook are swallowed.
            On.RoR2.PlayerCharacterMasterController.FixedUpdate += (orig, self) =>
            {
                orig(self);
                try
                {
                    var b = self && self.master ? self.master.GetBody() : null;
                    if (!b || !b.hasEffectiveAuthority || !b.inputBank) return;
                    var cc = b.GetComponent<NarutoCloneController>();
                    if (!cc || !cc.BlockAttacks) return;
                    var bank = b.inputBank;
                    bank.skill1.down = false; bank.skill1.wasDown = false;
                    bank.skill2.down = false; bank.skill2.wasDown = false;
                }
                catch { }
            };
        }

        /// <summary>
        /// A summon cut short by disabling releases its skill lock; no chakra needs returning
        /// because it is spent only when a summon is cast.
        /// </summary>
        void OnDisable()
        {
            wheel.Close();
            if (isSummoning && chakraCtl)
            {
                chakraCtl.skillLock = Mathf.Max(0, chakraCtl.skillLock - 1);
                isSummoning = false;
            }
        }
    }
}
