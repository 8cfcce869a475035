/*
 * Adds a clickable state button to each active cosmetic slot in the player's inventory grid and
 * keeps its label, colour and tooltip in line with what that slot currently shows. A Harmony
 * postfix on the grid's GUI update first refreshes the group title, then calls UpdateButton for
 * every cosmetic part. UpdateButton finds the slot's element by grid position, reuses or creates
 * the button under it, and caches the references in a per-part Tag. Clicking calls
 * CosmeticSlots.Cycle, and a later GUI update picks up the new state. One exception turns the
 * buttons off through _failed, which nothing here resets.
 */
using ExtraSlots;
using HarmonyLib;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CosmeticArmor
{
    /// A button on each cosmetic slot showing what it currently displays (Show / Armor / Hide),
    /// clicking switches to the next state. The colour tells the state apart at a glance, and
    /// the slot's own icon is faded while the cosmetic item is not shown.
    internal static class LookButtons
    {
        /// <summary>
        /// Used both to create the button and to find it again under an element, so a button made
        /// earlier is reused instead of duplicated.
        /// </summary>
        private const string ButtonName = "CosmeticArmor_Look";

        /// <summary>
        /// Gives direct access to the grid's private element list, which is searched by grid
        /// position to reach each slot's element.
        /// </summary>
        private static readonly AccessTools.FieldRef<InventoryGrid, List<InventoryElement>> ElementsRef =
            AccessTools.FieldRefAccess<InventoryGrid, List<InventoryElement>>("m_elements");

        /// <summary>
        /// One cache entry per part, indexed by (int)part and filled lazily by UpdateButton.
        /// </summary>
        private static readonly Tag[] Tags = new Tag[CosmeticSlots.Parts.Length];
        /// <summary>
        /// Once set, the postfix skips all button work, while the title keeps updating.
        /// </summary>
        private static bool _failed;

        // The faded icon behind a cosmetic that is not shown - enough to see what is still there.
        private const float FadedIcon = 0.35f;

        /// <summary>
        /// Any value other than Cosmetic or Armor, Hidden included, reads "Hide".
        /// </summary>
        internal static string Label(Look shown) => shown switch
        {
            Look.Cosmetic => "Show",
            Look.Armor => "Armor",
            _ => "Hide",
        };

        internal static string Tooltip(Part part, Look shown)
        {
            var state = shown switch
            {
                Look.Cosmetic => "shows the cosmetic item",
                Look.Armor => "shows your worn armor",
                _ => "shows nothing",
            };
            // For example, a slot in the Armor state yields its slot name, then ": shows your worn
            // armor.", a line break, and the fixed line describing the cycle.
            return CosmeticSlots.NameOf(part) + ": " + state + ".\n"
                + "Click to switch: Show (the cosmetic item), Armor (your worn armor), Hide (nothing).";
        }

        /// <summary>
        /// The alpha is 0.95 in every state; only the RGB differs, and Hidden takes the default
        /// arm.
        /// </summary>
        internal static Color ColorOf(Look shown) => shown switch
        {
            Look.Cosmetic => new Color(0.85f, 0.62f, 0.10f, 0.95f),
            Look.Armor => new Color(0.20f, 0.42f, 0.70f, 0.95f),
            _ => new Color(0.62f, 0.14f, 0.12f, 0.95f),
        };

        /// <summary>
        /// Linear search that returns the first non-null element at the position, or null when none
        /// sits there.
        /// </summary>
        internal static InventoryElement ElementAt(List<InventoryElement> elements, Vector2i position)
        {
            foreach (var e in elements) if (e != null && e.Position == position) return e;
            return null;
        }

        /// The button follows the slot's element: created once per element and reused,
        /// which also puts it back after any re-layout.
        private static void UpdateButton(InventoryGrid grid, Part part)
        {
            // An unknown or inactive slot gets no work this pass.
            var slot = API.FindSlot(CosmeticSlots.SlotId(part));
            if (slot == null || !slot.IsActive) return;

            var element = ElementAt(ElementsRef(grid), slot.GridPosition);
            if (element == null) return;

            var tag = Tags[(int)part] ?? (Tags[(int)part] = new Tag());
            // Rebinds when the grid has a different element at the slot or the cached Transform
            // compares equal to null, as destroyed Unity objects do.
            if (tag.Element != element || tag.Button == null)
            {
                var existing = element.transform.Find(ButtonName);
                if (existing == null) existing = Create(element, part);
                tag.Element = element;
                tag.Button = existing;
                tag.Text = existing.GetComponentInChildren<TMP_Text>(true);
                tag.Background = existing.GetComponent<Image>();
                tag.Tooltip = existing.GetComponent<UITooltip>();
                // -1 matches no Look value, so the block below always runs once after a rebind and
                // writes to the fresh references.
                tag.Shown = (Look)(-1);
            }

            var shown = CosmeticSlots.Shown(part);
            // Label, colour and tooltip are rewritten only when the state changes, not on every
            // GUI update.
            if (shown != tag.Shown)
            {
                tag.Shown = shown;
                if (tag.Text != null) tag.Text.text = Label(shown);
                if (tag.Background != null) tag.Background.color = ColorOf(shown);
                if (tag.Tooltip != null) tag.Tooltip.m_text = Tooltip(part, shown);
            }

            // Keeps the icon's RGB and lowers only its alpha. This runs on every pass while the
            // slot shows Armor or Hidden. In the Cosmetic state the icon colour is left untouched.
            if (element.m_icon != null && element.m_icon.enabled && shown != Look.Cosmetic)
            {
                var color = element.m_icon.color;
                color.a = FadedIcon;
                element.m_icon.color = color;
            }

            // Later siblings draw on top in Unity UI, so this keeps the button above anything the
            // grid added to the element.
            tag.Button.SetAsLastSibling();
        }

        private static Transform Create(InventoryElement element, Part part)
        {
            // The Image is the coloured background and the Button receives clicks. Both sit on the
            // same object that UpdateButton later reads them from.
            var go = new GameObject(ButtonName, typeof(RectTransform), typeof(Image), typeof(Button));
            var rect = (RectTransform)go.transform;
            rect.SetParent(element.transform, false);
            // A strip across the element's bottom edge, spanning 6% to 94% of its width, 17 units
            // tall and 2 units above the bottom.
            rect.anchorMin = new Vector2(0.06f, 0f);
            rect.anchorMax = new Vector2(0.94f, 0f);
            rect.pivot = new Vector2(0.5f, 0f);
            rect.anchoredPosition = new Vector2(0f, 2f);
            rect.sizeDelta = new Vector2(0f, 17f);

            var button = go.GetComponent<Button>();
            // The lambda captures part, so each button cycles only its own slot.
            button.onClick.AddListener(() => CosmeticSlots.Cycle(part));

            var textGo = new GameObject("Label", typeof(RectTransform));
            var textRect = (RectTransform)textGo.transform;
            textRect.SetParent(rect, false);
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.offsetMin = textRect.offsetMax = Vector2.zero;

            var text = textGo.AddComponent<TextMeshProUGUI>();
            // Borrows the font of the element's quality text so the label matches; without it,
            // TextMeshPro keeps its default font.
            if (element.m_quality != null) text.font = element.m_quality.font;
            text.fontSize = 13f;
            text.fontStyle = FontStyles.Bold;
            text.color = Color.white;
            text.alignment = TextAlignmentOptions.Center;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            // With raycasts off, clicks on the label land on the button's Image.
            text.raycastTarget = false;

            // The tooltip prefab is copied from the element. Without one, no UITooltip is added,
            // tag.Tooltip stays null, and UpdateButton skips the tooltip text.
            if (element.m_tooltip != null)
            {
                var tooltip = go.AddComponent<UITooltip>();
                tooltip.m_tooltipPrefab = element.m_tooltip.m_tooltipPrefab;
                tooltip.m_topic = "Cosmetic Armor";
            }

            go.transform.SetAsLastSibling();
            return go.transform;
        }

        /// Runs after ExtraSlots' own update, for the player's inventory grid only.
        [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
        [HarmonyAfter(Plugin.ExtraSlotsGuid)]
        private static class AddButtons
        {
            private static void Postfix(InventoryGrid __instance)
            {
                // Only the player's grid is handled. Title.Update runs before the Enabled and
                // _failed checks because it hides the title itself when needed.
                if (InventoryGui.instance == null || __instance != InventoryGui.instance.m_playerGrid) return;
                Title.Update(ElementsRef(__instance));
                if (_failed || !Plugin.Enabled.Value) return;
                // A throw for any part aborts the remaining parts this pass and disables the
                // buttons afterwards.
                try { foreach (var part in CosmeticSlots.Parts) UpdateButton(__instance, part); }
                catch (Exception e)
                {
                    _failed = true;
                    Plugin.Log.LogError($"look buttons switched off: {e}");
                }
            }
        }

        /// <summary>
        /// Caches per-part references so that Find and GetComponent run only after a rebind, not on
        /// every update.
        /// </summary>
        private class Tag
        {
            internal InventoryElement Element;
            internal Transform Button;
            internal TMP_Text Text;
            internal Image Background;
            internal UITooltip Tooltip;
            /// <summary>
            /// The last state written to the button, compared on each pass to detect a change.
            /// </summary>
            internal Look Shown;
        }
    }
}
