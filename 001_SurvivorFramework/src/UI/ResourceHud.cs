/*
 * Adds a resource bar to each HUD. A hook on HUD.Awake attaches one component per HUD, and its
 * LateUpdate builds the row the first time the HUD's target has a ResourcePool. After that it
 * shows or hides the row as the target changes, and while shown it fits the row to the skill icons
 * through Place and Span. It also refreshes the fill, reserved part, glow, label and status line
 * each frame. Components register extra icons and the status text through the static members.
 */
using System;
using System.Collections.Generic;
using RoR2.UI;
using SurvivorFramework.Resources;
using UnityEngine;
using UnityEngine.UI;

namespace SurvivorFramework.UI
{
    /// <summary>
    /// The resource row of a HUD: a bar over the skill icons for the HUD target's ResourcePool
    /// (name, current / max, reserved part, glow), and a status line above it. The row spans the
    /// stock icons plus every extra skill icon that is shown, so those sit in the row's own slots.
    /// </summary>
    public class ResourceHud : MonoBehaviour
    {
        /// <summary>
        /// Filled only by the extraSkillIcon setter and polled each frame by Place; entries are
        /// never removed, and a provider returning null is skipped.
        /// </summary>
        static readonly List<Func<RectTransform>> extraIcons = new List<Func<RectTransform>>();

        /// <summary>
        /// An extra skill icon placed in the row (null while hidden). Each assignment adds one
        /// more, so every component that sets it keeps its own slot.
        /// </summary>
        public static Func<RectTransform> extraSkillIcon
        {
            // Write-only; assigning null is ignored.
            set
            {
                if (value != null)
                {
                    extraIcons.Add(value);
                }
            }
        }

        /// <summary>The status line for the HUD's target body; null or empty hides it.</summary>
        public static Func<GameObject, string> statusLine;

        HUD hud;
        RectTransform row, fill, reserve;
        Image fillImage, glowImage;
        HGTextMeshProUGUI label, status;

        internal static void InstallHooks()
        {
            On.RoR2.UI.HUD.Awake += (orig, self) =>
            {
                orig(self);
                // Builds nothing here; the row waits until LateUpdate sees a target with a pool.
                self.gameObject.AddComponent<ResourceHud>().hud = self;
            };
        }

        static RectTransform NewRect(string name, Transform parent)
        {
            RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.gameObject.layer = parent.gameObject.layer;
            rect.SetParent(parent, false);
            // Anchors at the parent's corners with zero size make each new rect fill its parent;
            // callers override what differs.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            rect.anchoredPosition = Vector2.zero;
            return rect;
        }

        static Image NewImage(string name, Transform parent, Color color)
        {
            Image image = NewRect(name, parent).gameObject.AddComponent<Image>();
            image.color = color;
            return image;
        }

        static HGTextMeshProUGUI NewText(string name, RectTransform rect)
        {
            return NewRect(name, rect).gameObject.AddComponent<HGTextMeshProUGUI>();
        }

        // Built on first use, beside the stock icons but outside their layout group.
        void Build()
        {
            // With no stock icon yet, row stays null and LateUpdate tries again next frame.
            if (hud.skillIcons == null || hud.skillIcons.Length == 0 || !hud.skillIcons[0])
            {
                return;
            }
            row = NewRect("ResourceRow", hud.skillIcons[0].transform.parent);
            // ignoreLayout keeps the icons' layout group from positioning the row; Place sizes and
            // moves it by hand.
            row.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            RectTransform first = (RectTransform)hud.skillIcons[0].transform;
            row.anchorMin = first.anchorMin;
            row.anchorMax = first.anchorMax;
            // A bottom-left pivot makes localPosition the row's left edge and base, matching what
            // Place computes.
            row.pivot = Vector2.zero;
            NewImage("Back", row, new Color(0f, 0f, 0f, 0.55f));
            fillImage = NewImage("Fill", row, Color.white);
            fill = (RectTransform)fillImage.transform;
            // As a child of Fill, the glow covers only the filled part.
            glowImage = NewImage("Glow", fill, Color.white);
            reserve = (RectTransform)NewImage("Reserved", row, new Color(0.4f, 0.4f, 0.45f, 0.9f)).transform;
            label = NewText("Label", row);
            status = NewText("Status", row);
            RectTransform line = (RectTransform)status.transform;
            // Anchored along the row's top edge with a bottom-centre pivot, the status line sits
            // just above the bar at the row's width.
            line.anchorMin = new Vector2(0f, 1f);
            line.pivot = new Vector2(0.5f, 0f);
        }

        void LateUpdate()
        {
            if (!hud)
            {
                return;
            }
            GameObject target = hud.targetBodyObject;
            ResourcePool pool = target ? target.GetComponent<ResourcePool>() : null;
            if (pool && !row)
            {
                Build();
            }
            if (!row)
            {
                return;
            }
            // Compared first so SetActive is called only on a change.
            if (row.gameObject.activeSelf != (bool)pool)
            {
                row.gameObject.SetActive(pool);
            }
            if (!pool)
            {
                return;
            }
            Place();

            float max = pool.max;
            // The fill stretches from the left edge: a fraction of 0.4 covers the left 40%.
            fill.anchorMax = new Vector2(pool.fraction, 1f);
            // The reserved part fills the right end: 25 reserved of 100 gives 0.75, the last
            // quarter; a max of 0 gives 1, zero width.
            reserve.anchorMin = new Vector2(max > 0f ? 1f - pool.reserved / max : 1f, 0f);
            fillImage.color = pool.barColor;
            bool glowing = pool.glowProvider != null && pool.glowProvider();
            glowImage.gameObject.SetActive(glowing);
            if (glowing)
            {
                // Alpha swings between 0.05 and 0.45 about every 0.79 s, on unscaled time so it
                // keeps pulsing when time scale is zero.
                glowImage.color = new Color(1f, 1f, 1f, 0.25f + 0.2f * Mathf.Sin(Time.unscaledTime * 8f));
            }
            // Current is floored and max rounded: 37.8 of 99.6 with 20 reserved shows "name  37 /
            // 100  (20 reserved)".
            label.text = pool.displayName + "  " + Mathf.FloorToInt(pool.current) + " / " + Mathf.RoundToInt(max)
                + (pool.reserved > 0f ? "  (" + Mathf.RoundToInt(pool.reserved) + " reserved)" : "");

            string line = statusLine != null ? statusLine(target) : null;
            status.gameObject.SetActive(!string.IsNullOrEmpty(line));
            status.text = line ?? "";
        }

        // Spans the stock icons and the shown extra icons, just above their top edge.
        void Place()
        {
            // If no icon counts, left stays above right and Place returns, leaving the row where
            // it was.
            float left = float.MaxValue, right = float.MinValue, top = float.MinValue, height = 0f;
            foreach (SkillIcon icon in hud.skillIcons)
            {
                if (icon)
                {
                    Span((RectTransform)icon.transform, ref left, ref right, ref top, ref height);
                }
            }
            foreach (Func<RectTransform> extra in extraIcons)
            {
                RectTransform icon = extra();
                // Only siblings of the row share its coordinate space, so icons under another
                // parent are left out.
                if (icon && icon.parent == row.parent)
                {
                    Span(icon, ref left, ref right, ref top, ref height);
                }
            }
            if (left > right)
            {
                return;
            }
            // Sizes follow the tallest icon: at height 100 the bar is 20 tall, 6 above the icons,
            // with 16 and 18 point text and a 25-tall status line.
            row.sizeDelta = new Vector2(right - left, height * 0.2f);
            row.localPosition = new Vector3(left, top + height * 0.06f, 0f);
            label.fontSize = height * 0.16f;
            status.fontSize = height * 0.18f;
            ((RectTransform)status.transform).sizeDelta = new Vector2(0f, height * 0.25f);
        }

        static void Span(RectTransform icon, ref float left, ref float right, ref float top, ref float height)
        {
            // Edges come from position, pivot and scaled size: x 50, width 80, pivot 0.5 spans 10
            // to 90.
            float w = icon.sizeDelta.x * icon.localScale.x;
            float h = icon.sizeDelta.y * icon.localScale.y;
            float x = icon.localPosition.x - icon.pivot.x * w;
            left = Mathf.Min(left, x);
            right = Mathf.Max(right, x + w);
            top = Mathf.Max(top, icon.localPosition.y + (1f - icon.pivot.y) * h);
            height = Mathf.Max(height, h);
        }

        void OnDestroy()
        {
            if (row)
            {
                // The row hangs under the icons' parent rather than this object, so it has to be
                // destroyed explicitly.
                Destroy(row.gameObject);
            }
        }
    }
}
