/*
 * Draws a radial menu centred on the screen with Unity IMGUI and turns the mouse position into a
 * hovered item. Items sit on a ring, evenly spaced by index or at per-item angles, and one item
 * may instead be the centre button. Open and Close raise and lower the cursor-opener count of the
 * first local user's event system, so the game cursor shows while the menu is open. Each frame,
 * UpdatePick sets hover and Draw reads it; a hover change restarts the highlight animation.
 * Textures and text styles are static, built on first use and shared by every menu.
 */
using RoR2.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Text.RegularExpressions;

namespace SurvivorFramework.UI;

public class RadialMenu
{
    /// <summary>
    /// label goes under a ring button (or on the centre button), sub is a second line, initials
    /// fill the button's chip, and detail is shown in the centre readout or info panel. A disabled
    /// item is drawn grey and never becomes hover.
    /// </summary>
    public struct Item { public string label, sub, initials, detail; public Color color; public bool disabled; }
    public Item[] items = new Item[0];
    /// Optional per-item angles (degrees). If set and sized to items,
    /// overrides the even spacing — lets a menu put more room between a
    /// couple of far-apart items while the rest stay even.
    public float[] angles;
    /// <summary>
    /// Index of the item drawn as the centre button instead of on the ring; -1, or any index
    /// outside items, means there is no centre button.
    /// </summary>
    public int centerItem = -1;
    /// <summary>
    /// Degrees clockwise from straight up. Example: five items with centerItem 2 give RingCount 4,
    /// so item 3 has ring index 2 and sits at 180°. angles is indexed by item index, so it must
    /// also hold an unused entry for the centre item.
    /// </summary>
    private float AngleOf(int i) { return angles != null && angles.Length == items.Length ? angles[i] : RingIndex(i) * 360f / Mathf.Max(1, RingCount); }
    private int RingCount { get { return items.Length - (centerItem >= 0 && centerItem < items.Length ? 1 : 0); } }
    /// <summary>
    /// Items after the centre item shift down one ring slot, so the ring has no gap where the
    /// centre item would be.
    /// </summary>
    private int RingIndex(int i) { return centerItem < 0 || i <= centerItem ? i : i - 1; }
    /// <summary>
    /// -1 means nothing is hovered. Only Open and UpdatePick set it.
    /// </summary>
    public int hover { get; private set; } = -1;
    public string idleTitle = "", idleDetail = "";
    public Color idleColor = Color.white;
    /// UI slots to blend in under the detail box while this menu is open
    public System.Action<float> drawUnder;
    public float underHeight;
    /// Optional content for the side panel: (panel center, outer radius).
    public System.Action<Vector2, float> drawSide;
    public bool drawCursor = true;
    /// <summary>
    /// The event system whose cursor count Open raised. It is kept so Close lowers the same count
    /// even if the first local user changes.
    /// </summary>
    private MPEventSystem cursorSystem;

    public bool isOpen { get; private set; }
    /// <summary>
    /// A second Open is a no-op, so each open raises the cursor count by exactly one.
    /// </summary>
    public void Open() { if (isOpen) return; isOpen = true; hover = -1; cursorSystem = RoR2.LocalUserManager.GetFirstLocalUser()?.eventSystem; if (cursorSystem) cursorSystem.cursorOpenerCount++; }
    /// <summary>
    /// The count is clamped at zero, so it can never go negative.
    /// </summary>
    public void Close() { if (!isOpen) return; isOpen = false; if (cursorSystem) { cursorSystem.cursorOpenerCount = Mathf.Max(0, cursorSystem.cursorOpenerCount - 1); cursorSystem = null; } }

    /// Hover follows the mouse only.
    public int UpdatePick()
    {
        // Hover is cleared first, so a closed or empty menu returns -1 and leaves no stale
        // highlight.
        hover = -1;
        if (!isOpen || items.Length == 0) return -1;
        Vector2 c = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        Vector2 off = (Vector2)Input.mousePosition - c;
        bool hasCenter = centerItem >= 0 && centerItem < items.Length;
        // Dead zone around the centre: 10% of screen height with a centre button, 6% without. On a
        // 1080 px screen that is 108 px or about 65 px. Inside it, the result is the centre item
        // if it is enabled, otherwise -1.
        if (off.magnitude < Screen.height * (hasCenter ? 0.1f : 0.06f))
        {
            if (hasCenter && !items[centerItem].disabled) hover = centerItem;
            return hover;
        }
        // Atan2(x, y) measures clockwise from straight up. Input.mousePosition y grows upward, so
        // this matches the ring layout; a mouse straight to the right gives 90°.
        float ang = Mathf.Atan2(off.x, off.y) * Mathf.Rad2Deg;
        if (ang < 0) ang += 360f;
        // snap to the angularly closest ring item, with headroom: each is
        // reachable across a slice centered on it, not just its wedge
        int best = -1; float bestD = 999f;
        for (int i = 0; i < items.Length; i++)
        {
            if (i == centerItem) continue;
            // DeltaAngle wraps around, so 350° against an item at 0° counts as 10°. The nearest
            // item wins at any angle, so every point outside the dead zone maps to some item. On a
            // tie the lower index is kept because the test is strict.
            float d = Mathf.Abs(Mathf.DeltaAngle(ang, AngleOf(i)));
            if (d < bestD) { bestD = d; best = i; }
        }
        // Only reached when the centre item is the sole item.
        if (best < 0) return -1;
        // A disabled nearest item gives no hover; the next-nearest item is not tried.
        hover = items[best].disabled ? -1 : best;
        return hover;
    }

    // --- pretty IMGUI drawing -------------------------------------------
    private float hoverAnim;
    /// <summary>
    /// Checked with Unity's object bool, so textures that Unity has destroyed are rebuilt on the
    /// next draw.
    /// </summary>
    private static Texture2D texDisc, texRing, texGlow, texPixel;
    private static GUIStyle sName, sSmall, sCenterName, sCenterSmall;
    /// <summary>
    /// Starts at -2, a value hover never takes, so the first DrawBody counts as a hover change and
    /// resets the animation.
    /// </summary>
    private int lastHover = -2;

    /// <summary>
    /// Builds a white square whose alpha forms a disc. r is the distance from the centre normalised
    /// to 1 at the edge, and alpha fades to zero over softness at the outer edge. inner &gt; 0 cuts
    /// a hole: for inner 0.86 and softness 0.04, alpha is full only for r between 0.90 and 0.96.
    /// radialFade replaces all of this with a quadratic falloff from the centre.
    /// </summary>
    private static Texture2D MakeCircle(int n, float inner, float softness, bool radialFade)
    {
        // filtered bilinear so scaled-down ring textures stay antialiased
        var t = new Texture2D(n, n, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
        var px = new Color32[n * n];
        float c = (n - 1) * 0.5f;
        for (int y = 0; y < n; y++)
        for (int x = 0; x < n; x++)
        {
            float r = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c;
            float a = Mathf.Clamp01((1f - r) / softness);
            if (inner > 0f) a *= Mathf.Clamp01((r - inner) / softness);
            if (radialFade) a = Mathf.Pow(Mathf.Clamp01(1f - r), 2f);
            px[y * n + x] = new Color32(255, 255, 255, (byte)(a * 255f));
        }
        t.SetPixels32(px);
        t.Apply();
        return t;
    }

    private static void EnsureGui()
    {
        // higher res than the UI scales: avoids shimmer when they shrink
        if (!texDisc) texDisc = MakeCircle(128, 0f, 0.04f, false);
        if (!texRing) texRing = MakeCircle(128, 0.86f, 0.04f, false);
        if (!texGlow) texGlow = MakeCircle(128, 0f, 1f, true);
        if (!texPixel) { texPixel = new Texture2D(1, 1); texPixel.SetPixel(0, 0, Color.white); texPixel.Apply(); }
        // At 1080 px height, 1080/52 ≈ 20.8 rounds to 21. Font sizes are reapplied on every call,
        // so a change of resolution takes effect.
        int fs = Mathf.RoundToInt(Screen.height / 52.0f);
        // GUI.skin is read here, so the first call has to happen inside an OnGUI pass.
        if (sName == null)
        {
            sName = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.UpperCenter, fontStyle = FontStyle.Bold, richText = true, wordWrap = true };
            sSmall = new GUIStyle(sName) { fontStyle = FontStyle.Normal };
            sCenterName = new GUIStyle(sName) { alignment = TextAnchor.MiddleCenter };
            sCenterSmall = new GUIStyle(sSmall) { alignment = TextAnchor.MiddleCenter };
        }
        // font size scales with screen height
        sName.fontSize = fs;
        sSmall.fontSize = Mathf.RoundToInt(fs * 0.8f);
        sCenterName.fontSize = Mathf.RoundToInt(fs * 1.15f);
        sCenterSmall.fontSize = Mathf.RoundToInt(fs * 0.85f);
    }
    /// <summary>
    /// Leaves GUI.color set to col; callers reset it before drawing text.
    /// </summary>
    private static void Disc(Texture2D t, Vector2 c, float r, Color col)
    {
        GUI.color = col;
        GUI.DrawTexture(new Rect(c.x - r, c.y - r, r * 2f, r * 2f), t);
    }

    /// <summary>
    /// The shadow is drawn 1.5 px down-right in black, at 80% of the current alpha. Its copy of the
    /// text has the color tags stripped, because rich-text colors would otherwise override the
    /// black tint. GUI.color is restored before the real label is drawn.
    /// </summary>
    public static void Shadowed(Rect r, string text, GUIStyle st)
    {
        Color prev = GUI.color;
        GUI.color = new Color(0, 0, 0, 0.8f * prev.a);
        GUI.Label(new Rect(r.x + 1.5f, r.y + 1.5f, r.width, r.height), Regex.Replace(text, "<color=[^>]*>|</color>", ""), st);
        GUI.color = prev;
        GUI.Label(r, text, st);
    }

    /// One centered text slot with the ring's house drop-shadow, sized as a
    /// fraction of screen height.
    public static void Label(Rect r, string text, float sizeOfHeight, TextAnchor anchor)
    {
        // Builds the shared textures and styles itself, because this public method can be called
        // without the menu drawing first.
        EnsureGui();
        // Builds a new style on each call. Example: sizeOfHeight 0.02 at 1080 px gives 21.6, which
        // rounds to 22.
        var st = new GUIStyle(sSmall) { alignment = anchor, fontSize = Mathf.RoundToInt(Screen.height * sizeOfHeight), wordWrap = false };
        GUI.color = Color.white;
        Shadowed(r, text, st);
    }

    public void Draw()
    {
        if (!isOpen || items.Length == 0) return;
        // Draw order is the ring body, then the side panel, then the pointer, so the pointer sits
        // above everything.
        DrawBody();
        float H = Screen.height;
        // The radius passed is R + 2.4r, the same as the dark glow disc in DrawBody; at 1080 px
        // that is about 396 px.
        if (drawSide != null)
        {
            GUI.color = Color.white;
            // screen center and the ring's outer radius
            drawSide.Invoke(new Vector2(Screen.width * 0.5f, H * 0.5f),
                H * 0.235f + H * 0.055f * 2.4f);
        }
        if (drawCursor) DrawPointer();
        GUI.color = Color.white;
    }
    private static Texture2D texPointer;
    /// <summary>
    /// Returns a signed distance that is negative inside the polygon. Each edge that crosses the
    /// horizontal ray to the right of p flips inside. The distance is taken to the nearest point on
    /// each edge, using a projection clamped to the segment. The Max guard stops a division by zero
    /// when two vertices coincide.
    /// </summary>
    private static float PolyDist(Vector2[] v, Vector2 p)
    {
        // even-odd fill test plus distance to the nearest edge
        bool inside = false;
        float dist = float.MaxValue;
        for (int i = 0, j = v.Length - 1; i < v.Length; j = i++)
        {
            if ((v[i].y > p.y) != (v[j].y > p.y) &&
                p.x < (v[j].x - v[i].x) * (p.y - v[i].y) / (v[j].y - v[i].y) + v[i].x)
                inside = !inside;
            Vector2 e = v[i] - v[j];
            float t = Mathf.Clamp01(Vector2.Dot(p - v[j], e) / Mathf.Max(0.00001f, e.sqrMagnitude));
            dist = Mathf.Min(dist, (v[j] + e * t - p).magnitude);
        }
        return inside ? -dist : dist;
    }
    public static void DrawPointer()
    {
        // The arrow is rasterised once into a 32×32 texture. Pixels more than 1.6 inside are
        // white. From there out to 0.6 outside is a dark outline whose alpha is clamp01(0.6 - d):
        // full up to d = -0.4, fading to zero at 0.6.
        if (!texPointer)
        {
            // crisp SDF arrow (classic pointer) with edge antialiasing
            texPointer = new Texture2D(32, 32, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
            Vector2[] arrow = { new Vector2(1, 1f), new Vector2(1, 24f), new Vector2(7f, 18.5f),
                                new Vector2(11f, 28f), new Vector2(15f, 26.5f), new Vector2(11f, 17.5f), new Vector2(19, 17.5f) };
            var px = new Color32[32 * 32];
            for (int y = 0; y < 32; y++)
            for (int x = 0; x < 32; x++)
            {
                Vector2 p = new Vector2(x + 0.5f, y + 0.5f);
                float d = PolyDist(arrow, p);
                Color32 c = new Color32(0, 0, 0, 0);
                if (d < -1.6f) c = new Color32(255, 255, 255, 255);
                else if (d < 0.6f) c = new Color32(20, 20, 24, (byte)(255f * Mathf.Clamp01(0.6f - d)));
                // Rows are flipped because SetPixels32 stores the bottom row first, while the
                // arrow points use y downward; this puts the tip at (1, 1) top-left.
                px[(31 - y) * 32 + x] = c;
            }
            texPointer.SetPixels32(px);
            texPointer.Apply();
        }
        Vector2 m = Input.mousePosition;
        // The pointer is at least 20 px; otherwise it is H/34, about 32 px at 1080.
        float s = Mathf.Max(20f, Screen.height / 34f);
        GUI.color = Color.white;
        // Input.mousePosition measures y from the bottom and GUI measures from the top, hence H -
        // m.y. The small offset places the arrow tip on the mouse point.
        GUI.DrawTexture(new Rect(m.x - s * 0.03f, Screen.height - m.y - s * 0.03f, s, s), texPointer);
    }
    private void DrawBody()
    {
        EnsureGui();
        float H = Screen.height;
        Vector2 c = new Vector2(Screen.width * 0.5f, H * 0.5f);
        // R is the ring radius, r a ring button's radius and centreR the centre disc's radius. At
        // 1080 px these are about 254, 59 and 119.
        float R = H * 0.235f, r = H * 0.055f, centreR = H * 0.11f;
        if (hover != lastHover) { lastHover = hover; hoverAnim = 0f; }
        // Rises from 0 to 1 in 1/8 s of unscaled time, so the highlight still animates when the
        // game's time scale is changed.
        hoverAnim = Mathf.MoveTowards(hoverAnim, 1f, Time.unscaledDeltaTime * 8f);

        // dim the whole screen behind the ring
        GUI.color = new Color(0, 0, 0, 0.35f);
        GUI.DrawTexture(new Rect(0, 0, Screen.width, H), texPixel);
        Disc(texGlow, c, R + r * 2.4f, new Color(0, 0, 0, 0.75f));
        Disc(texRing, c, R + 1.5f, new Color(1, 1, 1, 0.12f));

        bool hasCenter = centerItem >= 0 && centerItem < items.Length;
        // The spoke is drawn only toward a ring item, never toward the centre button.
        if (hover >= 0 && hover != centerItem)
        {
            // selector spoke from the center button to the highlighted button
            Color acc = items[hover].color;
            var prev = GUI.matrix;
            // The GUI matrix is rotated about the centre by the item's angle, so a bar drawn
            // straight up points at the item. The bar runs from the button's inner edge, R - r
            // from the centre, down to the centre disc's edge at centreR. The matrix is restored
            // afterwards.
            GUIUtility.RotateAroundPivot(AngleOf(hover), c);
            GUI.color = new Color(acc.r, acc.g, acc.b, 0.55f * hoverAnim);
            GUI.DrawTexture(new Rect(c.x - 2f, c.y - R + r, 4f, R - r - centreR), texPixel);
            GUI.matrix = prev;
        }

        for (int i = 0; i < items.Length; i++)
        {
            if (i == centerItem) continue;
            Item it = items[i];
            float a = AngleOf(i) * Mathf.Deg2Rad;
            // Sin for x and -Cos for y put 0° above the centre in GUI space, where y runs down;
            // 90° lands R to the right.
            Vector2 p = c + new Vector2(Mathf.Sin(a), -Mathf.Cos(a)) * R;

            Color acc = it.disabled ? new Color(0.45f, 0.45f, 0.45f) : it.color;
            bool h = i == hover;
            // The hovered button grows by up to 18% as hoverAnim reaches 1.
            float rr = r * (h ? Mathf.Lerp(1f, 1.18f, hoverAnim) : 1f);

            // glow halo + accent ring, dark inner fill, colored initials chip
            if (h) Disc(texGlow, p, rr * 2.1f, new Color(acc.r, acc.g, acc.b, 0.55f * hoverAnim));
            Disc(texDisc, p, rr, new Color(0.06f, 0.06f, 0.09f, 0.95f));
            Disc(texDisc, p, rr * 0.78f, new Color(acc.r * 0.35f, acc.g * 0.35f, acc.b * 0.35f, 0.9f));
            Disc(texRing, p, rr, new Color(acc.r, acc.g, acc.b, h ? 1f : 0.7f));
            GUI.color = Color.white;
            // Initials are tinted 40% of the way from the accent toward white.
            string hex = ColorUtility.ToHtmlStringRGB(Color.Lerp(acc, Color.white, 0.4f));
            Shadowed(new Rect(p.x - rr, p.y - rr * 0.45f, rr * 2f, rr), "<color=#" + hex + ">" + it.initials + "</color>", sCenterName);

            // label below
            GUI.color = h ? Color.white : new Color(1, 1, 1, it.disabled ? 0.45f : 0.75f);
            Shadowed(new Rect(p.x - r * 2.2f, p.y + rr + 2f, r * 4.4f, H * 0.03f), it.label, sName);
            if (!string.IsNullOrEmpty(it.sub))
                Shadowed(new Rect(p.x - r * 2.2f, p.y + rr + H * 0.026f, r * 4.4f, H * 0.03f), it.sub, sSmall);
        }

        // With a centre item, the centre button and its info panel replace the centre readout.
        if (hasCenter) { DrawCenterButton(c, centreR, H); return; }

        // center readout: the name of the hovered item (idle prompt otherwise)
        Disc(texDisc, c, centreR, new Color(0.04f, 0.04f, 0.07f, 0.92f));
        // When nothing is hovered, the idle title, detail and color are shown.
        Color tc = hover >= 0 ? items[hover].color : idleColor;
        Disc(texRing, c, centreR, new Color(tc.r, tc.g, tc.b, 0.8f));
        GUI.color = Color.white;
        string title = hover >= 0 ? items[hover].label : idleTitle;
        string detail = hover >= 0 ? items[hover].detail : idleDetail;
        Shadowed(new Rect(c.x - centreR, c.y - centreR * 0.55f, centreR * 2f, centreR * 0.5f), "<color=#" + ColorUtility.ToHtmlStringRGB(tc) + ">" + title + "</color>", sCenterName);
        if (!string.IsNullOrEmpty(detail))
        {
            GUI.color = new Color(1, 1, 1, 0.8f);
            Shadowed(new Rect(c.x - centreR * 0.85f, c.y - centreR * 0.05f, centreR * 1.7f, centreR * 0.8f), detail, sCenterSmall);
        }
        GUI.color = Color.white;
    }

    private void DrawCenterButton(Vector2 c, float centreR, float H)
    {
        Item it = items[centerItem];
        bool h = hover == centerItem;
        Color acc = it.disabled ? new Color(0.45f, 0.45f, 0.45f) : it.color;
        // The centre button is 82% of centreR and grows by up to 10% on hover.
        float rr = centreR * 0.82f * (h ? Mathf.Lerp(1f, 1.1f, hoverAnim) : 1f);

        if (h) Disc(texGlow, c, rr * 2f, new Color(acc.r, acc.g, acc.b, 0.5f * hoverAnim));
        Disc(texDisc, c, rr, new Color(0.05f, 0.05f, 0.08f, 0.95f));
        Disc(texDisc, c, rr * 0.84f, new Color(acc.r * 0.3f, acc.g * 0.3f, acc.b * 0.3f, h ? 0.95f : 0.8f));
        Disc(texRing, c, rr, new Color(acc.r, acc.g, acc.b, h ? 1f : 0.65f));
        Disc(texRing, c, rr * 0.86f, new Color(acc.r, acc.g, acc.b, 0.18f));
        GUI.color = Color.white;
        string hex = ColorUtility.ToHtmlStringRGB(Color.Lerp(acc, Color.white, 0.35f));
        Shadowed(new Rect(c.x - rr, c.y - rr * 0.5f, rr * 2f, rr * 0.55f), "<color=#" + hex + ">" + it.label + "</color>", sCenterName);
        if (!string.IsNullOrEmpty(it.sub))
        {
            GUI.color = new Color(1, 1, 1, 0.75f);
            Shadowed(new Rect(c.x - rr * 0.9f, c.y + rr * 0.05f, rr * 1.8f, rr * 0.45f), it.sub, sCenterSmall);
        }

        // info panel under the ring: the hovered item's name in its own
        // accent on top and its description beneath, sized to the text
        float hubR = H * 0.235f, orbitR = H * 0.055f;
        float panelW = H * 0.46f;
        // hubR and orbitR repeat DrawBody's R and r, so the panel starts 7.5% of screen height
        // below the outer edge of the ring buttons. At 1080 px that is about 540 + 254 + 59 + 81 =
        // 934.
        float top = c.y + hubR + orbitR + H * 0.075f;
        if (drawUnder != null)
        {
            GUI.color = Color.white;
            drawUnder(top);
            top += underHeight;
        }
        Color tint = hover >= 0 ? items[hover].color : idleColor;
        string detail = hover >= 0 ? items[hover].detail : idleDetail;
        // The body is measured with sSmall at 94% of the panel width, so the box grows with
        // wrapped text.
        float bodyH = string.IsNullOrEmpty(detail) ? 0f
            : sSmall.CalcHeight(new GUIContent(detail), panelW * 0.94f);
        // Example: 1080 px with 60 px of body gives boxH about 107.5, so top is capped at 1080 -
        // 107.5 - 10.8 ≈ 962.
        float boxH = H * 0.044f + bodyH;
        // never run off the bottom of the screen
        top = Mathf.Min(top, H - boxH - H * 0.01f);
        GUI.color = new Color(0, 0, 0, 0.6f);
        GUI.DrawTexture(new Rect(c.x - panelW * 0.5f, top, panelW, boxH), texPixel);
        GUI.color = new Color(tint.r, tint.g, tint.b, 0.85f);
        // A 2 px strip in the hovered item's color runs along the top of the panel.
        GUI.DrawTexture(new Rect(c.x - panelW * 0.5f, top, panelW, 2f), texPixel);
        GUI.color = Color.white;
        string title = hover >= 0 ? items[hover].label : idleTitle;
        Shadowed(new Rect(c.x - panelW * 0.5f, top + H * 0.006f, panelW, H * 0.03f),
                 "<color=#" + ColorUtility.ToHtmlStringRGB(tint) + ">" + title + "</color>", sName);
        if (!string.IsNullOrEmpty(detail))
        {
            GUI.color = new Color(1, 1, 1, 0.82f);
            Shadowed(new Rect(c.x - panelW * 0.47f, top + H * 0.034f, panelW * 0.94f, boxH - H * 0.036f), detail, sSmall);
        }
        GUI.color = Color.white;
    }
}
