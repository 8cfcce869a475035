/*
 * Places and maintains a "Cosmetic" text label above the cosmetic slot group inside the inventory
 * panel. Update is called from the player-grid GUI postfix in LookButtons with the grid's
 * elements. It measures the bounds of the visible cosmetic elements in the panel's local space and
 * places the label at their top centre, creating it on first use. When the plugin or title is off,
 * Layout has not placed the group, or no element qualifies, an existing label is deactivated
 * rather than destroyed. An exception disables the title permanently through _failed.
 */
using ExtraSlots;
using HarmonyLib;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace CosmeticArmor
{
    /// "Cosmetic" title above the group, so the slots do not read as armor ExtraSlots forgot.
    /// It lives inside the panel, a pixel above the top edge of the cosmetic slots.
    internal static class Title
    {
        private const string TitleName = "CosmeticArmor_Title";
        internal const string Text = "Cosmetic";
        internal const float Lift = 1f;
        internal const float BoxHeight = 18f;

        private static bool _failed;
        /// <summary>
        /// A buffer for GetWorldCorners, reused on every call instead of allocating a new array.
        /// </summary>
        private static readonly Vector3[] Corners = new Vector3[4];

        /// Bottom-centre pivot, halfway between the columns: the text grows upwards
        /// and into neither column.
        internal static Vector2 Spot(float left, float right, float top)
            => new((left + right) / 2f, top + Lift);

        internal static void Update(List<InventoryElement> elements)
        {
            if (_failed) return;
            try
            {
                var panel = Layout.Background;
                if (panel == null) return;
                // Looked up by name each pass, so the label is created once and then reused.
                var existing = panel.Find(TitleName);

                if (!Plugin.Enabled.Value || !Plugin.ShowTitle.Value || !Layout.GroupPlaced
                    || !GroupEdges(panel, elements, out var left, out var right, out var top, out var font))
                {
                    if (existing != null && existing.gameObject.activeSelf) existing.gameObject.SetActive(false);
                    return;
                }

                if (existing == null) existing = Create(panel, font);
                if (!existing.gameObject.activeSelf) existing.gameObject.SetActive(true);

                var rect = (RectTransform)existing;
                // Local coordinates from InverseTransformPoint are measured from the panel's
                // pivot. Anchoring there makes anchoredPosition use the same origin.
                rect.anchorMin = rect.anchorMax = panel.pivot; // the panel's own corner, whatever ExtraSlots made its pivot
                // The box is as wide as the group and 18 units tall.
                rect.sizeDelta = new Vector2(right - left, BoxHeight);
                rect.anchoredPosition = Spot(left, right, top);
                existing.SetAsLastSibling();
            }
            catch (Exception e)
            {
                _failed = true;
                Plugin.Log.LogError($"cosmetic title switched off: {e}");
            }
        }

        /// Horizontal and top edge of the cosmetic element boxes, in the panel's own space.
        private static bool GroupEdges(RectTransform panel, List<InventoryElement> elements,
            out float left, out float right, out float top, out TMP_FontAsset font)
        {
            // These extremes make the first corner replace them. If no element qualifies, they
            // stay as set and the false result tells the caller to ignore them.
            left = float.MaxValue;
            right = float.MinValue;
            top = float.MinValue;
            font = null;
            var any = false;
            foreach (var part in CosmeticSlots.Parts)
            {
                var slot = API.FindSlot(CosmeticSlots.SlotId(part));
                if (slot == null || !slot.IsActive) continue;
                var element = LookButtons.ElementAt(elements, slot.GridPosition);
                // Inactive elements would add bounds that are not on screen.
                if (element == null || !element.gameObject.activeInHierarchy) continue;

                ((RectTransform)element.transform).GetWorldCorners(Corners);
                foreach (var c in Corners)
                {
                    var p = panel.InverseTransformPoint(c);
                    left = Mathf.Min(left, p.x);
                    right = Mathf.Max(right, p.x);
                    // Only the top edge is kept vertically; the label sits above it, so the bottom
                    // does not matter.
                    top = Mathf.Max(top, p.y);
                }
                // Uses the first qualifying element's quality font so the title matches the slot
                // text.
                if (font == null && element.m_quality != null) font = element.m_quality.font;
                any = true;
            }
            return any;
        }

        private static Transform Create(RectTransform panel, TMP_FontAsset font)
        {
            var go = new GameObject(TitleName, typeof(RectTransform));
            var rect = (RectTransform)go.transform;
            rect.SetParent(panel, false);
            // A bottom-centre pivot makes the point from Spot the label's bottom middle.
            rect.pivot = new Vector2(0.5f, 0f);

            var text = go.AddComponent<TextMeshProUGUI>();
            if (font != null) text.font = font;
            text.text = Text;
            text.fontSize = 16f;
            text.fontStyle = FontStyles.Bold;
            text.color = new Color(0.96f, 0.80f, 0.45f, 1f);
            text.alignment = TextAlignmentOptions.Bottom;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            // Overflow lets text larger than the 18-unit box draw past it instead of being cut.
            text.overflowMode = TextOverflowModes.Overflow;
            text.raycastTarget = false;
            return go.transform;
        }
    }
}
