using RoR2;
using RoR2.UI;
using SurvivorFramework.Forms;
using SurvivorFramework.Mastery;
using SurvivorFramework.Resources;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.Components
{
    [RequireComponent(typeof(FormController))]
    public class NarutoFormController : MonoBehaviour
    {
        private CharacterBody body;
        public FormController forms { get; private set; }
        private ResourcePool chakra;
        private MasteryTracker mastery;

        // Indexed by form id; 0 is Base.
        public static readonly string[] Names =
        {
            "Base",
            "Nine-Tails Chakra",
            "Sage Mode",
            "Kyuubi Chakra Mode",
            "Kyuubi Mode 2",
            "Six Paths Sage Mode",
        };

        private int lastForm; // last non-base form, the one a tap springs back to
        private int seenForm; // what we last handed to mastery, to spot changes

        // =============================================================
        // Awake / setup
        // =============================================================
        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            forms = GetComponent<FormController>();
            chakra = GetComponent<ResourcePool>();
            mastery = GetComponent<MasteryTracker>();

            while (forms.forms.Count < 6) forms.forms.Add(null);

            foreach (var f in NarutoTuning.Forms)
            {
                var ff = f;
                forms.forms[ff.order] = new FormDef
                {
                    id = ff.id,
                    displayName = Names[ff.order],
                    buff = NarutoBuffs.formBuffs[ff.order],
                    color = NarutoBuffs.FormColors[ff.order],
                    // Read live so level-ups reflect immediately.
                    drainPerSecond = () => CurrentDrain(),
                    damage = () => ff.damage,
                    speed = () => ff.speed,
                    attackSpeed = () => ff.attackSpeed,
                    armor = () => ff.armor,
                    regen = () => ff.regen,
                };
            }
        }

        public float CurrentDrain()
        {
            // Level 1 costs the full baseDrain; MasteryDrainZeroAtLevel costs nothing.
            int a = Active;
            if (a <= 0) return 0f;
            float zeroAt = Mathf.Max(2f, NarutoTuning.MasteryDrainZeroAtLevel.Value);
            float frac = 1f - (mastery.GetLevel(a) - 1) / (zeroAt - 1f);
            return NarutoTuning.Forms[a - 1].baseDrain * Mathf.Max(0f, frac);
        }
        private static int Threshold(int paths) { return NarutoTuning.Forms[paths - 1].unlockMastery; }

        private bool Owner { get { return body && body.hasEffectiveAuthority; } }
        public int Active { get { return forms ? forms.ActiveForm : 0; } }

        // =============================================================
        // FixedUpdate: unlocks and drain, authority only.
        // =============================================================
        private void FixedUpdate()
        {
            if (!Owner) return;

            CheckUnlocks();

            // Tell mastery which form is up whenever it changes.
            int actual = Active;
            if (actual != seenForm)
            {
                seenForm = actual;
                if (actual > 0) lastForm = actual;
                mastery.SetActiveForm(actual);
            }

            // Regen is paused while a form is up, unless the config allows it.
            chakra.regenPaused = actual > 0 && !NarutoTuning.FormChakraRegenInForms.Value;

            if (actual > 0)
            {
                chakra.pendingRateThisTick -= CurrentDrain();

                // Chakra ran out: fall back to Base.
                if (chakra.current <= 0.01f && CurrentDrain() > 0f) forms.Request(0);
            }
        }

        // Sage Mode, Kyuubi Mode 2 and Six Paths unlock at their own mastery thresholds.
        // Nine-Tails Chakra has no own gate; it comes with Kyuubi Chakra Mode at that one's threshold.
        private void CheckUnlocks()
        {
            if (NarutoTuning.FormUnlockAllForTesting.Value && NarutoTuning.DebugMode.Value)
            {
                for (int f = 1; f <= 5; f++) TryUnlock(f, true);
                return;
            }

            int m = mastery.totalMastery;
            TryUnlock(2, m >= Threshold(2));
            if (m >= Threshold(3))
            {
                TryUnlock(1, true);
                TryUnlock(3, true);
            }
            TryUnlock(4, m >= Threshold(4));
            TryUnlock(5, m >= Threshold(5));
        }

        private void TryUnlock(int form, bool cond)
        {
            if (!cond || mastery.IsUnlocked(form)) return;
            Unlock(form);
        }

        public void Unlock(int form)
        {
            if (mastery.IsUnlocked(form)) return;
            mastery.Unlock(form, NarutoTuning.MasteryNewFormStartLevel.Value);

            // The server needs to know when Nine-Tails Chakra unlocks.
            if (form == 1)
                NarutoRevive.TellServerNineTailsUnlocked(body);
            Notify($"<color=#{ColorUtility.ToHtmlStringRGB(NarutoBuffs.FormColors[form])}>{Names[form]} unlocked!</color>"
                 + $" Tap <b>{NarutoTuning.InputFormWheel.Value.MainKey}</b> to transform, hold it for the form wheel.");

            if (lastForm == 0) lastForm = form;
        }

        private void Notify(string msg) { if (Owner) Chat.AddMessage(msg); }

        // =============================================================
        // Hold the form key to open a wheel; a quick tap toggles, like before.
        // =============================================================
        private float keyDownAt = -1f;
        private int wheelChoice = -1;   // cursor pick, -1 for none
        private int[] wheelForms = new int[0];
        private int lastHover = -2;

        private bool KeyHeld()
        {
            LocalUser u = LocalUserManager.GetFirstLocalUser();
            // Still counts as held while the wheel is up, because the key it opened is the one holding it up.
            if (u == null || (!wheelOpen && u.isUIFocused)
                || (u.cachedBody && u.cachedBody != body) || PauseManager.isPaused) return false;
            return Input.GetKey(NarutoTuning.InputFormWheel.Value.MainKey);
        }

        private bool wheelOpen;
        private MPEventSystem cursorSystem;

        private void Update()
        {
            if (!Owner || !body.healthComponent || !body.healthComponent.alive) { CloseWheel(); keyDownAt = -1f; return; }

            bool held = KeyHeld();
            if (held && keyDownAt < 0f) keyDownAt = Time.unscaledTime;

            if (held && !wheelOpen && keyDownAt >= 0f
             && Time.unscaledTime - keyDownAt >= NarutoTuning.FormWheelHoldSeconds.Value
             && UnlockedCount() > 0)
                OpenWheel();

            if (wheelOpen) wheelChoice = WheelPick();

            if (!held && keyDownAt >= 0f)
            {
                if (wheelOpen)
                {
                    // Pick under the cursor; letting go over Base stands down, over nothing does nothing.
                    if (wheelChoice >= 0) Choose(wheelChoice);
                    CloseWheel();
                }
                else
                {
                    Toggle();
                }
                keyDownAt = -1f;
            }
        }

        private int UnlockedCount()
        {
            int n = 0;
            for (int f = 1; f <= 5; f++) if (mastery.IsUnlocked(f)) n++;
            return n;
        }

        // lastForm is 0 when nothing is unlocked yet; tapping should not request form 0.
        private void Toggle()
        {
            if (Active > 0) { forms.Request(0); return; }
            int f = lastForm > 0 && mastery.IsUnlocked(lastForm) ? lastForm : FirstUnlocked();
            if (f > 0) Choose(f);
        }

        private int FirstUnlocked()
        {
            for (int f = 1; f <= 5; f++) if (mastery.IsUnlocked(f)) return f;
            return 0;
        }

        // Picking needs the form unlocked and chakra to hold it; Base is always available.
        private void Choose(int form)
        {
            if (form == Active) return;
            if (form > 0 && (!mastery.IsUnlocked(form) || chakra.current <= 1f)) return;
            forms.Request(form);
        }

        // =============================================================
        // The wheel itself. IMGUI so it needs no assets or prefab chrome to render.
        // =============================================================
        private void OpenWheel()
        {
            var list = new List<int> { 0 };
            for (int f = 1; f <= 5; f++) if (mastery.IsUnlocked(f)) list.Add(f);
            wheelForms = list.ToArray();
            wheelOpen = true;
            wheelChoice = -1;

            // Open the game's own cursor so the pick is a real clickable point.
            // eventSystem is null mid-scene-load, hence the guards.
            cursorSystem = LocalUserManager.GetFirstLocalUser()?.eventSystem;
            if (cursorSystem) cursorSystem.cursorOpenerCount++;
        }

        private void CloseWheel()
        {
            if (!wheelOpen) return;
            wheelOpen = false;
            if (cursorSystem)
            {
                cursorSystem.cursorOpenerCount = Mathf.Max(0, cursorSystem.cursorOpenerCount - 1);
                cursorSystem = null;
            }
        }

        // Form under the cursor, or -1 inside the dead zone at the centre.
        private int WheelPick()
        {
            Vector2 ctr = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            Vector2 off = (Vector2)Input.mousePosition - ctr;
            if (off.magnitude < Screen.height * 0.06f || wheelForms.Length == 0) return -1;

            // Clockwise from straight up, matching the order the chips are drawn in.
            float ang = Mathf.Atan2(off.x, off.y) * Mathf.Rad2Deg;
            if (ang < 0) ang += 360f;
            float step = 360f / wheelForms.Length;
            int i = Mathf.FloorToInt((ang + step * 0.5f) / step) % wheelForms.Length;
            return wheelForms[i];
        }

        private static Texture2D texDisc, texRing, texGlow, texPixel;

        private GUIStyle sName, sSmall, sCenterName, sCenterSmall;

        // Eased toward the choice, so the centre and highlight swell instead of snapping.
        private float hoverAnim;

        private static Texture2D MakeCircle(int n, float inner, float softness, bool radialFade)
        {
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp;
            t.filterMode = FilterMode.Bilinear;
            var px = new Color32[n * n];
            float c = (n - 1) * 0.5f;
            for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
            {
                float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c;
                // 0 outside, 1 in the disc, softened toward the edge.
                float a = Mathf.Clamp01((1f - d) / softness);
                if (inner > 0f) a *= Mathf.Clamp01((d - inner) / softness);  // ring = disc minus hole
                if (radialFade) a = Mathf.Pow(Mathf.Clamp01(1f - d), 2f);    // glow falls off out to the rim
                px[y * n + x] = new Color32(255, 255, 255, (byte)(a * 255f));
            }
            t.SetPixels32(px);
            t.Apply();
            return t;
        }

        private void EnsureGui()
        {
            if (!texDisc)  texDisc  = MakeCircle(128, 0f, 0.04f, false);
            if (!texRing)  texRing  = MakeCircle(128, 0.86f, 0.04f, false);
            if (!texGlow)  texGlow  = MakeCircle(128, 0f, 1f, true);
            if (!texPixel) { texPixel = new Texture2D(1, 1); texPixel.SetPixel(0, 0, Color.white); texPixel.Apply(); }

            // Size from the screen each draw so it tracks resolution.
            int h = Mathf.RoundToInt(Screen.height / 52f);
            if (sName == null)
            {
                sName = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.UpperCenter, fontStyle = FontStyle.Bold, richText = true, wordWrap = true };
                sSmall = new GUIStyle(sName) { fontStyle = FontStyle.Normal };
                sCenterName = new GUIStyle(sName) { alignment = TextAnchor.MiddleCenter };
                sCenterSmall = new GUIStyle(sSmall) { alignment = TextAnchor.MiddleCenter };
            }
            sName.fontSize = h;
            sSmall.fontSize = Mathf.RoundToInt(h * 0.8f);
            sCenterName.fontSize = Mathf.RoundToInt(h * 1.25f);
            sCenterSmall.fontSize = Mathf.RoundToInt(h * 0.9f);
        }

        private static void Draw(Texture2D t, Vector2 c, float r, Color col)
        {
            GUI.color = col;
            GUI.DrawTexture(new Rect(c.x - r, c.y - r, r * 2f, r * 2f), t);
        }

        // Drawn slightly offset in black first so the label reads against a busy background.
        private static void Shadowed(Rect r, string text, GUIStyle st)
        {
            Color saved = GUI.color;
            GUI.color = new Color(0f, 0f, 0f, 0.8f * saved.a);
            // Colour tags are dropped so the shadow stays black.
            GUI.Label(new Rect(r.x + 1.5f, r.y + 1.5f, r.width, r.height), StripColor(text), st);
            GUI.color = saved;
            GUI.Label(r, text, st);
        }

        private static string StripColor(string s)
        {
            return Regex.Replace(s, "<color=[^>]*>|</color>", "");
        }

        private void OnGUI()
        {
            if (!wheelOpen || wheelForms.Length == 0) return;
            EnsureGui();

            // Everything is measured from the height so the wheel is the same size at any resolution.
            float h = Screen.height;
            Vector2 ctr = new Vector2(Screen.width * 0.5f, h * 0.5f);
            float orbit = h * 0.235f;
            float chip = h * 0.058f;
            float center = h * 0.115f;

            if (wheelChoice != lastHover) { lastHover = wheelChoice; hoverAnim = 0f; }
            hoverAnim = Mathf.MoveTowards(hoverAnim, 1f, Time.unscaledDeltaTime * 8f);

            GUI.color = new Color(0f, 0f, 0f, 0.35f);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, h), texPixel);

            Draw(texGlow, ctr, orbit + chip * 2.4f, new Color(0f, 0f, 0f, 0.75f));
            Draw(texRing, ctr, orbit + 1.5f, new Color(1f, 1f, 1f, 0.12f));

            float seg = 360f / wheelForms.Length;

            int pick = System.Array.IndexOf(wheelForms, wheelChoice);
            if (pick >= 0)
            {
                Color pc = NarutoBuffs.FormColors[wheelChoice];
                var savedMatrix = GUI.matrix;
                GUIUtility.RotateAroundPivot(pick * seg, ctr);
                GUI.color = new Color(pc.r, pc.g, pc.b, 0.55f * hoverAnim);
                GUI.DrawTexture(new Rect(ctr.x - 2f, ctr.y - orbit + chip, 4f, orbit - chip - center), texPixel);
                GUI.matrix = savedMatrix;
            }

            for (int i = 0; i < wheelForms.Length; i++)
            {
                int f = wheelForms[i];
                float a = i * seg * Mathf.Deg2Rad;
                Vector2 p = ctr + new Vector2(Mathf.Sin(a), -Mathf.Cos(a)) * orbit;
                Color c = NarutoBuffs.FormColors[f];
                bool picked = f == wheelChoice;
                bool active = f == Active;
                float r = chip * (picked ? Mathf.Lerp(1f, 1.18f, hoverAnim) : 1f);

                if (picked) Draw(texGlow, p, r * 2.1f, new Color(c.r, c.g, c.b, 0.55f * hoverAnim));

                Draw(texDisc, p, r, new Color(0.06f, 0.06f, 0.09f, 0.95f));
                Draw(texDisc, p, r * 0.78f, new Color(c.r * 0.35f, c.g * 0.35f, c.b * 0.35f, 0.9f));
                Draw(texRing, p, r, new Color(c.r, c.g, c.b, picked ? 1f : 0.7f));
                if (active) Draw(texRing, p, r * 1.16f, new Color(1f, 1f, 1f, 0.9f));

                // One letter per word, at most two.
                GUI.color = Color.white;
                string init = f == 0 ? "B"
                    : string.Concat(System.Array.ConvertAll(Names[f].Split(' '), w => w.Length > 0 && char.IsLetterOrDigit(w[0]) ? w.Substring(0, 1) : ""))
                        .Substring(0, Mathf.Min(2, Names[f].Split(' ').Length));
                Shadowed(new Rect(p.x - r, p.y - r * 0.45f, r * 2f, r), "<color=#" + ColorUtility.ToHtmlStringRGB(Color.Lerp(c, Color.white, 0.4f)) + ">" + init + "</color>", sCenterName);

                GUI.color = picked ? Color.white : new Color(1f, 1f, 1f, 0.75f);
                Shadowed(new Rect(p.x - chip * 2f, p.y + r + 2f, chip * 4f, h * 0.03f), Names[f], sName);
                if (f > 0)
                    Shadowed(new Rect(p.x - chip * 2f, p.y + r + h * 0.026f, chip * 4f, h * 0.03f),
                        active ? $"Lv {mastery.GetLevel(f)}  -  ACTIVE" : $"Lv {mastery.GetLevel(f)}", sSmall);
            }

            Draw(texDisc, ctr, center, new Color(0.04f, 0.04f, 0.07f, 0.92f));
            int showing = wheelChoice >= 0 ? wheelChoice : Active;
            Color mc = NarutoBuffs.FormColors[showing];
            Draw(texRing, ctr, center, new Color(mc.r, mc.g, mc.b, 0.8f));

            GUI.color = Color.white;
            string head = showing == 0 ? (Active == 0 ? "Base" : "Release form") : Names[showing];
            Shadowed(new Rect(ctr.x - center, ctr.y - center * 0.62f, center * 2f, center * 0.5f), "<color=#" + ColorUtility.ToHtmlStringRGB(mc) + ">" + head + "</color>", sCenterName);

            if (showing > 0)
            {
                float zeroAt = Mathf.Max(2f, NarutoTuning.MasteryDrainZeroAtLevel.Value);
                float cost = NarutoTuning.Forms[showing - 1].baseDrain * Mathf.Max(0f, 1f - (mastery.GetLevel(showing) - 1) / (zeroAt - 1f));
                Shadowed(new Rect(ctr.x - center, ctr.y - center * 0.12f, center * 2f, center * 0.3f),
                    $"Lv {mastery.GetLevel(showing)}   {(cost > 0.01f ? $"-{cost:0.0} chakra/s" : "no drain")}", sCenterSmall);

                float bw = center * 1.3f, bh = Mathf.Max(4f, h * 0.006f);
                Rect bar = new Rect(ctr.x - bw * 0.5f, ctr.y + center * 0.32f, bw, bh);
                GUI.color = new Color(1f, 1f, 1f, 0.15f);
                GUI.DrawTexture(bar, texPixel);
                GUI.color = mc;
                GUI.DrawTexture(new Rect(bar.x, bar.y, bar.width * Mathf.Clamp01(mastery.GetXpFraction(showing)), bh), texPixel);

                GUI.color = new Color(1f, 1f, 1f, 0.7f);
                Shadowed(new Rect(ctr.x - center, bar.yMax + 2f, center * 2f, center * 0.3f),
                    $"{mastery.GetXpFraction(showing) * 100f:0}% to Lv {mastery.GetLevel(showing) + 1}", sCenterSmall);
            }
            else
            {
                GUI.color = new Color(1f, 1f, 1f, 0.75f);
                Shadowed(new Rect(ctr.x - center, ctr.y - center * 0.05f, center * 2f, center * 0.5f), "Mastery " + mastery.totalMastery, sCenterSmall);
            }

            GUI.color = Color.white;
        }

        // Never leave the cursor open behind a disabled controller.
        private void OnDisable() { CloseWheel(); }
    }
}
