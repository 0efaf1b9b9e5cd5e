/*
 * Runs the owning player's form switching. Awake fills the shared FormController's six slots from
 * NarutoTuning. FixedUpdate unlocks forms as total mastery crosses thresholds, tells the mastery
 * tracker which form earns XP and drains chakra. Update turns the bound key into either a tap
 * toggle or a held radial wheel, which OnGUI draws. Every path ends in forms.Request, so the
 * FormController holds the actual form state and this class only reads ActiveForm back. While the
 * Kurama avatar is active, only forms 4 and 5 can be chosen, as its two versions. The option order
 * built by OpenWheel is shared by WheelPick and OnGUI, which both put slot 0 at the top and go
 * clockwise.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using SurvivorFramework.Forms;
using SurvivorFramework.Mastery;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.Components
{
    /// <summary>Forms are requested here (attribute patches kept out of the survivor assembly); this controller also hosts the
    /// unlock/input/HUD glue so it all compiles into the mod assembly.</summary>
    [RequireComponent(typeof(FormController))]
    public class NarutoFormController : MonoBehaviour
    {
        /// <summary>
        /// Indexed by form number, with 0 as base; used for FormDef names, unlock messages, wheel
        /// labels and glyphs.
        /// </summary>
        public static readonly string[] Names = { "Base", "Nine-Tails Chakra", "Sage Mode", "Kyuubi Chakra Mode", "Kyuubi Mode 2", "Six Paths Sage Mode" };

        CharacterBody body;
        public FormController forms { get; private set; }
        SurvivorFramework.Resources.ResourcePool chakra;
        MasteryTracker mastery;
        /// <summary>
        /// lastForm keeps the most recent non-base form so a tap can return to it; seenForm is the
        /// form last reported to the mastery tracker, so SetActiveForm is called only when it
        /// changes.
        /// </summary>
        int lastForm, seenForm;
        /// <summary>
        /// Earliest Time.time at which FixedUpdate may again ask for the avatar's preferred
        /// version, which spaces those requests half a second apart.
        /// </summary>
        float nextVersionAsk;

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            forms = GetComponent<FormController>();
            chakra = GetComponent<SurvivorFramework.Resources.ResourcePool>();
            mastery = GetComponent<MasteryTracker>();
            while (forms.forms.Count < 6) forms.forms.Add(null);
            foreach (var f in NarutoTuning.Forms)
            {
                var fi = f; // tuning can change at runtime, so read it through the closures below
                // Each form is stored at its order slot, the same numbering used by Names, the
                // buff tables and mastery; every slot's drain delegate calls CurrentDrain, which
                // prices whichever form is active when it is called.
                forms.forms[fi.order] = new FormDef
                {
                    id = fi.id, displayName = Names[fi.order], buff = NarutoBuffs.formBuffs[fi.order], color = NarutoBuffs.FormColors[fi.order],
                    drainPerSecond = () => CurrentDrain(),
                    damage = () => fi.damage, speed = () => fi.speed, attackSpeed = () => fi.attackSpeed, armor = () => fi.armor, regen = () => fi.regen,
                };
            }
        }

        /// <summary>
        /// Only the client with authority over this body runs unlocks, input, drain and chat
        /// messages.
        /// </summary>
        bool Owner => body && body.hasEffectiveAuthority;

        /// <summary>Effective drain after mastery reduction, at the current level.</summary>
        public float CurrentDrain()
        {
            int activeForm = Active;
            if (activeForm <= 0) return 0;
            // Clamped to at least 2 so the divisor lvl - 1 is never zero.
            float lvl = Mathf.Max(2, NarutoTuning.MasteryDrainZeroAtLevel.Value);
            // Linear falloff from full drain at level 1 to none at the configured level: with lvl
            // 5, level 3 gives 1 - 2/4 = 0.5, and levels past lvl go negative and are floored to 0
            // below.
            float scale = 1f - (mastery.GetLevel(activeForm) - 1) / (lvl - 1f);
            // The tuning list holds only the non-base forms, so activeForm is at index activeForm - 1.
            return NarutoTuning.Forms[activeForm - 1].baseDrain * Mathf.Max(0f, scale);
        }

        void FixedUpdate()
        {
            if (!Owner) return;
            CheckUnlocks();
            int activeForm = Active;
            // Kurama avatar: it counts as its own form for mastery
            var av = NarutoKuramaAvatar.Of(gameObject);
            bool inAvatar = av && av.Active;
            // While the avatar is up but a non-avatar form is active, the preferred version is
            // re-requested at most every 0.5 s until the FormController reports 4 or 5.
            if (inAvatar && activeForm != 4 && activeForm != 5 && forms.ActiveForm == activeForm && Time.time >= nextVersionAsk)
            { nextVersionAsk = Time.time + 0.5f; forms.Request(av.PreferredVersion); }
            // Inside the avatar, mastery XP goes to the avatar's own form number instead of the
            // active form.
            int masteryForm = inAvatar ? av.MasteryForm : activeForm;
            if (activeForm > 0 && activeForm != lastForm) lastForm = activeForm;
            if (masteryForm != seenForm) { seenForm = masteryForm; mastery.SetActiveForm(masteryForm); }
            // Regen is paused only while transformed, and only when the tuning flag disallows
            // regen in forms.
            chakra.regenPaused = activeForm > 0 && !NarutoTuning.FormChakraRegenInForms.Value;
            // Drain while in a form (not in the Kurama avatar); running out of chakra ends the form.
            if (activeForm > 0 && !inAvatar)
            {
                // Drain is added to the pool's rate for this tick; current is not reduced here.
                chakra.pendingRateThisTick -= CurrentDrain();
                // The 0.01 margin treats a nearly empty pool as empty; a form whose drain has
                // reached zero through mastery is never ended by low chakra.
                if (chakra.current <= 0.01f && CurrentDrain() > 0f) forms.Request(0);
            }
        }

        /// <summary>
        /// Reads 0 when the FormController is missing, so callers treat that case as base form.
        /// </summary>
        public int Active => forms ? forms.ActiveForm : 0;

        static int Threshold(int form) => NarutoTuning.Forms[form - 1].unlockMastery;

        void CheckUnlocks()
        {
            // Unlock-all needs both the testing flag and debug mode.
            if (NarutoTuning.FormUnlockAllForTesting.Value && NarutoTuning.DebugMode.Value)
                for (int f = 1; f <= 5; f++) TryUnlock(f, true);
            else
            {
                // Runs every physics tick; TryUnlock skips forms already unlocked, so each unlock
                // happens once.
                int total = mastery.totalMastery;
                TryUnlock(2, total >= Threshold(2)); // Sage Mode
                // Form 1 has no threshold check of its own and unlocks only together with form 3.
                if (total >= Threshold(3)) { TryUnlock(1, true); TryUnlock(3, true); } // Nine-Tails + Kyuubi Chakra (always together)
                TryUnlock(4, total >= Threshold(4)); // Kyuubi Mode 2 (alt view)
                TryUnlock(5, total >= Threshold(5)); // Six Paths Sage Mode (alt view)
            }
        }

        void TryUnlock(int form, bool cond) { if (cond && !mastery.IsUnlocked(form)) Unlock(form); }

        public void Unlock(int form)
        {
            if (mastery.IsUnlocked(form)) return;
            // New forms start at the configured level instead of level 1, which also sets their
            // first drain through CurrentDrain.
            mastery.Unlock(form, NarutoTuning.MasteryNewFormStartLevel.Value);
            if (form == 1) NarutoRevive.TellServerNineTailsUnlocked(body);
            Notify($"<color=#{ColorUtility.ToHtmlStringRGB(NarutoBuffs.FormColors[form])}>{Names[form]} unlocked!</color> Tap <b>{NarutoTuning.InputFormWheel.Value.MainKey}</b> to transform, hold it for the form wheel.");
            // Gives the first tap a target when nothing has been transformed into yet.
            if (lastForm == 0) lastForm = form;
        }

        /// <summary>
        /// Chat lines appear only on the owning client.
        /// </summary>
        void Notify(string msg) { if (Owner) Chat.AddMessage(msg); }

        // ---- input & wheel ----

        float keyDownAt = -1f;
        bool wheelOpen;
        /// <summary>
        /// -1 means no option is under the cursor; otherwise this holds a form number, not a slot
        /// index.
        /// </summary>
        int wheelChoice = -1;
        /// <summary>
        /// Form numbers in clockwise slot order, rebuilt each time the wheel opens.
        /// </summary>
        int[] wheelForms = Array.Empty<int>();
        /// <summary>
        /// The event system whose cursor count OpenWheel raised, kept so CloseWheel lowers that
        /// same one.
        /// </summary>
        MPEventSystem cursorSystem;

        /// <summary>
        /// Any false result counts as a release in Update, so pausing or switching bodies mid-hold
        /// ends the press.
        /// </summary>
        bool KeyHeld()
        {
            var localUser = LocalUserManager.GetFirstLocalUser();
            // UI focus doesn't count while the wheel itself is open; another body or a pause does.
            if (localUser == null || (!wheelOpen && localUser.isUIFocused) || (localUser.cachedBody && localUser.cachedBody != body) || PauseManager.isPaused) return false;
            return Input.GetKey(NarutoTuning.InputFormWheel.Value.MainKey);
        }

        void Update()
        {
            // When the body is dead or not owned, the wheel closes and any press is forgotten, so
            // no toggle fires on a later release.
            if (!Owner || !body.healthComponent || !body.healthComponent.alive) { CloseWheel(); keyDownAt = -1f; return; }
            bool held = KeyHeld();
            // Unscaled time keeps hold timing independent of the game's time scale.
            if (held && keyDownAt < 0) keyDownAt = Time.unscaledTime;
            // With a 0.3 s hold, releasing at 0.2 s toggles and holding to 0.3 s opens the wheel;
            // with nothing unlocked the wheel never opens and release falls back to Toggle.
            if (held && !wheelOpen && keyDownAt >= 0 && Time.unscaledTime - keyDownAt >= NarutoTuning.FormWheelHoldSeconds.Value && UnlockedCount() > 0)
                OpenWheel();
            if (wheelOpen) wheelChoice = WheelPick();
            if (!held && keyDownAt >= 0)
            {
                // Releasing inside the dead zone closes the wheel without changing form.
                if (wheelOpen) { if (wheelChoice >= 0) Choose(wheelChoice); CloseWheel(); }
                else Toggle();
                keyDownAt = -1f;
            }
        }

        int UnlockedCount() { int n = 0; for (int f = 1; f <= 5; f++) if (mastery.IsUnlocked(f)) n++; return n; }

        // ---- toggling / picking (in and out of the avatar) ----

        static bool AvatarVersion(int f) => f == 4 || f == 5;
        /// <summary>
        /// Looked up on every use, so avatar state is never cached here.
        /// </summary>
        bool InAvatar { get { var av = NarutoKuramaAvatar.Of(gameObject); return av && av.Active; } }

        void Toggle()
        {
            if (InAvatar)
            {
                // In the avatar the same key flips between its two versions
                int target = Active == 5 ? 4 : 5;
                // Any active form other than 5 flips to 5, and 5 flips to 4; a locked target
                // leaves the form unchanged.
                if (mastery.IsUnlocked(target)) Choose(target);
                return;
            }
            // Outside the avatar a tap releases any form; otherwise it transforms into lastForm if
            // that is still unlocked, else the lowest unlocked form, and does nothing when none is
            // unlocked.
            if (Active > 0) forms.Request(0);
            else
            {
                int f = lastForm > 0 && mastery.IsUnlocked(lastForm) ? lastForm : FirstUnlocked();
                if (f > 0) Choose(f);
            }
        }

        int FirstUnlocked() { for (int f = 1; f <= 5; f++) if (mastery.IsUnlocked(f)) return f; return 0; }

        void Choose(int form)
        {
            // Inside the avatar only versions 4 and 5 are accepted.
            if (InAvatar && !AvatarVersion(form)) return;
            // The preference is stored before the same-form check, so FixedUpdate's re-request
            // uses it even when that version is already active.
            if (InAvatar) { var av = NarutoKuramaAvatar.Of(gameObject); if (av) av.PreferredVersion = form; }
            if (form == Active) return;
            // Base (0) is always allowed; other forms need to be unlocked and need more than 1
            // chakra.
            if (form > 0 && (!mastery.IsUnlocked(form) || chakra.current <= 1f)) return;
            forms.Request(form);
        }

        void OpenWheel()
        {
            var list = new List<int>();
            if (InAvatar)
            {
                // The avatar wheel lists only its unlocked versions and has no base option.
                foreach (int f in new[] { 4, 5 }) if (mastery.IsUnlocked(f)) list.Add(f);
            }
            else
            {
                // Base comes first, so it takes the top slot, followed by unlocked forms in number
                // order.
                list.Add(0);
                for (int f = 1; f <= 5; f++) if (mastery.IsUnlocked(f)) list.Add(f);
            }
            wheelForms = list.ToArray();
            wheelOpen = true;
            wheelChoice = -1;
            // Show the cursor while the wheel is open.
            cursorSystem = LocalUserManager.GetFirstLocalUser()?.eventSystem;
            // Raising the opener count shows the cursor; CloseWheel undoes exactly one increment.
            if (cursorSystem) cursorSystem.cursorOpenerCount++;
        }

        void CloseWheel()
        {
            // The guard makes repeated calls harmless, which Update relies on every frame while
            // dead.
            if (!wheelOpen) return;
            wheelOpen = false;
            // Clamped at 0 so the count never goes negative.
            if (cursorSystem) { cursorSystem.cursorOpenerCount = Mathf.Max(0, cursorSystem.cursorOpenerCount - 1); cursorSystem = null; }
        }

        /// <summary>Which wheel option the mouse points at — clockwise from the top, 0=Base, then unlocked forms in order, matching the ring.</summary>
        int WheelPick()
        {
            Vector2 center = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            // Input.mousePosition has y pointing up, so a positive d.y is above the centre.
            Vector2 d = (Vector2)Input.mousePosition - center;
            // The dead zone is 6% of screen height, a 64.8 px radius at 1080 px.
            if (d.magnitude < Screen.height * 0.06f || wheelForms.Length == 0) return -1; // dead zone: pick nothing
            float angle = Mathf.Atan2(d.x, d.y) * Mathf.Rad2Deg; // 0 at top, increasing clockwise
            if (angle < 0) angle += 360f;
            float step = 360f / wheelForms.Length;
            // Adding half a step centres each slot on its angle: with 4 options (step 90), 350°
            // gives floor(395/90) = 4, which the modulo wraps to slot 0 at the top, and 50° gives
            // slot 1.
            int idx = Mathf.FloorToInt((angle + step * 0.5f) / step) % wheelForms.Length;
            return wheelForms[idx];
        }

        // ---- wheel drawing ----

        static Texture2D texDisc, texRing, texGlow, texPixel;
        /// <summary>
        /// Builds a white n×n alpha mask that is tinted later through GUI.color: a soft disc, a
        /// ring when inner &gt; 0, or a squared radial falloff when radialFade is set.
        /// </summary>
        static Texture2D MakeCircle(int n, float inner, float softness, bool radialFade)
        {
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            var px = new Color32[n * n];
            float center = (n - 1) * 0.5f;
            for (int y = 0; y < n; y++) for (int x = 0; x < n; x++)
            {
                float r = Mathf.Sqrt((x - center) * (x - center) + (y - center) * (y - center)) / center; // 0 center .. 1 edge
                // The edge fades over the outer softness fraction: with softness 0.04, r = 0.98
                // gives 0.02 / 0.04 = 0.5 alpha, and corners past r = 1 clamp to 0.
                float a = Mathf.Clamp01((1f - r) / softness);
                if (inner > 0f) a *= Mathf.Clamp01((r - inner) / softness); // ring: also fade on the inside
                // radialFade replaces the edge shaping entirely; at r = 0.5 the alpha is 0.25.
                if (radialFade) a = Mathf.Pow(Mathf.Clamp01(1f - r), 2f);
                px[y * n + x] = new Color32(255, 255, 255, (byte)(a * 255f));
            }
            t.SetPixels32(px);
            t.Apply();
            return t;
        }

        GUIStyle sName, sSmall, sCenterName, sCenterSmall;
        /// <summary>
        /// Called from OnGUI because GUI.skin is only usable there; the textures are shared statics
        /// and are rebuilt if Unity has destroyed them.
        /// </summary>
        void EnsureGui()
        {
            if (!texDisc) texDisc = MakeCircle(128, 0f, 0.04f, false);
            if (!texRing) texRing = MakeCircle(128, 0.86f, 0.04f, false);
            if (!texGlow) texGlow = MakeCircle(128, 0f, 1f, true);
            if (!texPixel) { texPixel = new Texture2D(1, 1); texPixel.SetPixel(0, 0, Color.white); texPixel.Apply(); }
            // Fonts scale with screen height: at 1080 px fs is 21, giving 17 for small text, 26
            // for the centre name and 19 for centre small text.
            int fs = Mathf.RoundToInt(Screen.height / 52f);
            if (sName == null)
            {
                sName = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.UpperCenter, fontStyle = FontStyle.Bold, richText = true, wordWrap = true };
                sSmall = new GUIStyle(sName) { fontStyle = FontStyle.Normal };
                sCenterName = new GUIStyle(sName) { alignment = TextAnchor.MiddleCenter };
                sCenterSmall = new GUIStyle(sSmall) { alignment = TextAnchor.MiddleCenter };
            }
            // Sizes are reapplied on every call, so a resolution change takes effect.
            sName.fontSize = fs; sSmall.fontSize = Mathf.RoundToInt(fs * 0.8f);
            sCenterName.fontSize = Mathf.RoundToInt(fs * 1.25f); sCenterSmall.fontSize = Mathf.RoundToInt(fs * 0.9f);
        }

        static void Draw(Texture2D t, Vector2 c, float r, Color col)
        {
            // GUI.color stays set after this call, so later draws must set their own colour.
            GUI.color = col;
            GUI.DrawTexture(new Rect(c.x - r, c.y - r, r * 2, r * 2), t);
        }

        // Text in GUI.Label uses its own style color, so fading the wheel has to go through GUI.color or the labels stay solid.
        static void Shadowed(Rect r, string text, GUIStyle st)
        {
            var prev = GUI.color;
            GUI.color = new Color(0, 0, 0, 0.8f * prev.a);
            // The shadow copy drops colour tags and sits 1.5 px down-right, with its alpha scaled
            // by the caller's alpha so faded labels get faded shadows.
            GUI.Label(new Rect(r.x + 1.5f, r.y + 1.5f, r.width, r.height), StripColor(text), st);
            GUI.color = prev;
            GUI.Label(r, text, st);
        }
        static string StripColor(string s) => System.Text.RegularExpressions.Regex.Replace(s, "<color=[^>]*>|</color>", "");

        /// <summary>Hover pop-out animation, on unscaled time.</summary>
        float hoverAnim;

        void OnGUI()
        {
            if (!wheelOpen || wheelForms.Length == 0) return;
            EnsureGui();
            float H = Screen.height;
            Vector2 center = new Vector2(Screen.width * 0.5f, H * 0.5f);
            // All sizes are fractions of screen height, so the wheel keeps its proportions at any
            // resolution.
            float ring = H * 0.235f, disc = H * 0.058f, hub = H * 0.115f;

            // A change of hover restarts the pop-out; lastHover starts at -2, so the first frame
            // always resets it.
            if (wheelChoice != lastHover) { lastHover = wheelChoice; hoverAnim = 0f; }
            // Rises at 8 per second and reaches 1 after 0.125 s.
            hoverAnim = Mathf.MoveTowards(hoverAnim, 1f, Time.unscaledDeltaTime * 8f);

            // Focus the game behind the wheel: dim everything around it and add a dark halo.
            GUI.color = new Color(0, 0, 0, 0.35f);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, H), texPixel);
            Draw(texGlow, center, ring + disc * 2.4f, new Color(0, 0, 0, 0.75f));
            Draw(texRing, center, ring + 1.5f, new Color(1, 1, 1, 0.12f));
            // Selection beam from the centre to the hovered slot
            float step = 360f / wheelForms.Length;
            // slot is -1 when nothing is hovered, and then no beam is drawn.
            int slot = Array.IndexOf(wheelForms, wheelChoice);
            if (slot >= 0)
            {
                var ac = NarutoBuffs.FormColors[wheelChoice];
                var ob = GUI.matrix;
                // Rotating by the slot's angle lets one vertical bar point at any slot; the bar
                // runs from the top slot's inner edge down to the hub edge.
                GUIUtility.RotateAroundPivot(slot * step, center);
                GUI.color = new Color(ac.r, ac.g, ac.b, 0.55f * hoverAnim);
                GUI.DrawTexture(new Rect(center.x - 2, center.y - ring + disc, 4, ring - disc - hub), texPixel);
                // Restored so the discs below are drawn unrotated.
                GUI.matrix = ob;
            }

            for (int i = 0; i < wheelForms.Length; i++)
            {
                int form = wheelForms[i];
                float a = i * step * Mathf.Deg2Rad;
                // GUI y grows downward, so -cos puts slot 0 at the top and the slots go clockwise,
                // the same layout WheelPick reads from the mouse angle.
                Vector2 p = center + new Vector2(Mathf.Sin(a), -Mathf.Cos(a)) * ring;
                Color ac = NarutoBuffs.FormColors[form];
                bool hover = form == wheelChoice, active = form == Active;
                // The hovered disc grows by up to 18% as the pop-out runs.
                float r = disc * (hover ? Mathf.Lerp(1f, 1.18f, hoverAnim) : 1f);
                if (hover) Draw(texGlow, p, r * 2.1f, new Color(ac.r, ac.g, ac.b, 0.55f * hoverAnim));
                Draw(texDisc, p, r, new Color(0.06f, 0.06f, 0.09f, 0.95f));
                Draw(texDisc, p, r * 0.78f, new Color(ac.r * 0.35f, ac.g * 0.35f, ac.b * 0.35f, 0.9f));
                Draw(texRing, p, r, new Color(ac.r, ac.g, ac.b, hover ? 1f : 0.7f));
                if (active) Draw(texRing, p, r * 1.16f, new Color(1, 1, 1, 0.9f));
                GUI.color = Color.white;
                // The glyph is the initials of the form name's words, cut to at most two letters:
                // Six Paths Sage Mode gives SP and Nine-Tails Chakra gives NC.
                string glyph = form == 0 ? "B" : string.Concat(Array.ConvertAll(Names[form].Split(' '), w => w.Length > 0 && char.IsLetterOrDigit(w[0]) ? w.Substring(0, 1) : "")).Substring(0, Mathf.Min(2, Names[form].Split(' ').Length));
                Shadowed(new Rect(p.x - r, p.y - r * 0.45f, r * 2, r), $"<color=#{ColorUtility.ToHtmlStringRGB(Color.Lerp(ac, Color.white, 0.4f))}>{glyph}</color>", sCenterName);
                GUI.color = hover ? Color.white : new Color(1, 1, 1, 0.75f);
                Shadowed(new Rect(p.x - disc * 2f, p.y + r + 2, disc * 4f, H * 0.03f), Names[form], sName);
                if (form > 0) Shadowed(new Rect(p.x - disc * 2f, p.y + r + H * 0.026f, disc * 4f, H * 0.03f), active ? $"Lv {mastery.GetLevel(form)}  -  ACTIVE" : $"Lv {mastery.GetLevel(form)}", sSmall);
            }

            // Centre hub: current hover detail
            Draw(texDisc, center, hub, new Color(0.04f, 0.04f, 0.07f, 0.92f));
            int show = wheelChoice >= 0 ? wheelChoice : Active;
            Color c = NarutoBuffs.FormColors[show];
            Draw(texRing, center, hub, new Color(c.r, c.g, c.b, 0.8f));
            GUI.color = Color.white;
            // Hovering base while transformed reads as releasing the form.
            string name = show == 0 ? (Active == 0 ? "Base" : "Release form") : Names[show];
            Shadowed(new Rect(center.x - hub, center.y - hub * 0.62f, hub * 2, hub * 0.50f), $"<color=#{ColorUtility.ToHtmlStringRGB(c)}>{name}</color>", sCenterName);
            if (show > 0)
            {
                float lvl = Mathf.Max(2, NarutoTuning.MasteryDrainZeroAtLevel.Value);
                // Same formula as CurrentDrain, applied to the shown form instead of the active
                // one, so the hub previews the upkeep of the hovered form.
                float drain = NarutoTuning.Forms[show - 1].baseDrain * Mathf.Max(0f, 1f - (mastery.GetLevel(show) - 1) / (lvl - 1f));
                // Drains at or below 0.01 are shown as no drain.
                Shadowed(new Rect(center.x - hub, center.y - hub * 0.12f, hub * 2, hub * 0.30f), $"Lv {mastery.GetLevel(show)}   {(drain > 0.01f ? $"-{drain:0.0} chakra/s" : "no drain")}", sCenterSmall);
                // level progress bar
                float bw = hub * 1.3f, bh = Mathf.Max(4f, H * 0.006f);
                var bar = new Rect(center.x - bw * 0.5f, center.y + hub * 0.32f, bw, bh);
                GUI.color = new Color(1, 1, 1, 0.15f);
                GUI.DrawTexture(bar, texPixel);
                GUI.color = c;
                // The fill width is the XP fraction clamped to 0..1.
                GUI.DrawTexture(new Rect(bar.x, bar.y, bar.width * Mathf.Clamp01(mastery.GetXpFraction(show)), bh), texPixel);
                GUI.color = new Color(1, 1, 1, 0.7f);
                Shadowed(new Rect(center.x - hub, bar.yMax + 2, hub * 2, hub * 0.30f), $"{mastery.GetXpFraction(show) * 100f:0}% to Lv {mastery.GetLevel(show) + 1}", sCenterSmall);
            }
            else
            {
                GUI.color = new Color(1, 1, 1, 0.75f);
                // When base is shown, the hub lists total mastery in place of level and drain.
                Shadowed(new Rect(center.x - hub, center.y - hub * 0.05f, hub * 2, hub * 0.50f), $"Mastery {mastery.totalMastery}", sCenterSmall);
            }
            GUI.color = Color.white;
        }

        int lastHover = -2;
        /// <summary>
        /// Closing on disable gives back the cursor count the wheel took.
        /// </summary>
        void OnDisable() => CloseWheel();
    }
}
