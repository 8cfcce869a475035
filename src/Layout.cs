/*
 * Rearranges the ExtraSlots equipment panel so the cosmetic slots sit in their own columns to the
 * right of the armor. Patch finds the panel's members by reflection and adds two postfixes. After
 * slot positions are set, AfterSlotsPositions collects the active slots and gets new positions
 * from the pure Plan method. It writes them through a field reference and records how much wider
 * and taller the panel must be. After the background is sized, AfterBackground stores that base
 * size. ApplySize always adds the recorded deltas to this base, so repeated calls from either
 * postfix never add up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExtraSlots;
using HarmonyLib;
using UnityEngine;

namespace CosmeticArmor
{
    /// <summary>
    /// Moves the cosmetic slots into a group of columns to the right of the
    /// other equipment slots, shifts the slots beyond them to close the gap,
    /// and grows the panel background to fit.
    /// </summary>
    internal static class Layout
    {
        internal const float Gap = 0.2f;

        internal const float TitleHeight = 20f;

        private const float DefaultPitch = 70f;

        /// <summary>
        /// GroupPlaced is set only when Plan moved at least one cosmetic slot. SlotName reads it to
        /// switch to the short labels.
        /// </summary>
        internal static bool GroupPlaced;

        private static float _widthDelta;

        private static float _heightDelta;

        private static string _lastLog;

        internal static bool IsOurs(string id)
        {
            return id != null && (id.StartsWith("CosmeticArmor_") || id.StartsWith("CustomCosmeticArmor_"));
        }

        internal struct SlotPos
        {
            public string Id;
            public Vector2 Pos;
            public bool Equipment;
        }

        /// <summary>
        /// Column width, taken from the panel's own equipment grid so the group
        /// matches the armor; the fallback when no two slots line up.
        /// </summary>
        internal static float Pitch(List<SlotPos> equipment, float fallback)
        {
            // Pitch takes the smallest nonzero spacing between two slots that share a column or a
            // row. For slots at (0,0), (0,-70) and (70,0), both aligned pairs give 70, the
            // diagonal pair is ignored, and the pitch is 70.
            float pitch = float.MaxValue;
            for (int i = 0; i < equipment.Count; i++)
            {
                for (int j = i + 1; j < equipment.Count; j++)
                {
                    Vector2 d = equipment[i].Pos - equipment[j].Pos;
                    float dx = Mathf.Abs(d.x);
                    float dy = Mathf.Abs(d.y);
                    if (dx < 0.5f && dy > 0.5f)
                    {
                        pitch = Mathf.Min(pitch, dy);
                    }
                    if (dy < 0.5f && dx > 0.5f)
                    {
                        pitch = Mathf.Min(pitch, dx);
                    }
                }
            }
            return pitch < float.MaxValue ? pitch : fallback;
        }

        /// <summary>
        /// Positions for the slots that are moving, kept pure so it can be
        /// tested without the game. Empty when there is nothing to do, the
        /// equipment is off the grid, or two slots would share a cell.
        /// </summary>
        internal static Dictionary<string, Vector2> Plan(List<SlotPos> slots, float tile, out float widthDelta)
        {
            Dictionary<string, Vector2> moves = new Dictionary<string, Vector2>();
            widthDelta = 0f;
            List<SlotPos> equipment = slots.Where(s => s.Equipment).ToList();
            List<SlotPos> ours = equipment.Where(s => IsOurs(s.Id)).ToList();
            if (ours.Count == 0 || tile <= 0f)
            {
                return moves;
            }

            List<SlotPos> vanilla = equipment.Where(s => !IsOurs(s.Id)).ToList();
            tile = Pitch(equipment, tile);
            float x0 = equipment.Min(s => s.Pos.x);
            Func<Vector2, int> col = p => Mathf.RoundToInt((p.x - x0) / tile);
            // If any equipment slot is more than a tenth of a tile off a column, the grid is
            // irregular and nothing moves.
            if (equipment.Any(s => Mathf.Abs((s.Pos.x - x0) / tile - col(s.Pos)) > 0.1f))
            {
                return moves;
            }
            // Example with tile 70: armor sits in two rows at x 0 and 70, cosmetic slots at x 140
            // and a food slot at x 210. Columns are 0 to 3 and currentLast is 2. The kept slots
            // end at column 1, so one column is freed, and the food slot moves from 210 to 140,
            // which becomes the edge.
            int currentLast = equipment.Max(s => col(s.Pos));
            // The vanilla armor slots are kept, along with other slots inside the equipment
            // columns. Only slots beyond the last equipment column shift left.
            List<SlotPos> kept = vanilla.Concat(slots.Where(s => !s.Equipment && col(s.Pos) <= currentLast)).ToList();
            int lastKept = kept.Count > 0 ? kept.Max(s => col(s.Pos)) : -1;
            int freed = Math.Max(0, currentLast - lastKept);
            // the columns the group lands in may hold other mods' slots too,
            // so the backpack edge is wherever the group actually ends up
            float edge = x0 + lastKept * tile;
            foreach (SlotPos s in slots.Where(s => !s.Equipment && col(s.Pos) > currentLast))
            {
                Vector2 to = new Vector2(s.Pos.x - freed * tile, s.Pos.y);
                moves[s.Id] = to;
                edge = Mathf.Max(edge, to.x);
            }

            List<SlotPos> basis = vanilla.Count > 0 ? vanilla : equipment;
            // Row spacing is the smallest vertical gap over 1 px between the basis slots. If they
            // all share one row, it falls back to the tile.
            List<float> ys = basis.Select(s => s.Pos.y).OrderByDescending(y => y).ToList();
            float top = ys[0];
            float stride = 0f;
            for (int i = 1; i < ys.Count; i++)
            {
                float gap = ys[i - 1] - ys[i];
                if (gap > 1f && (stride == 0f || gap < stride))
                {
                    stride = gap;
                }
            }
            float rowStep = stride > 0f ? -stride : -tile;
            // At least two rows are used. The cosmetic slots fill column by column, so six slots
            // in two rows take three columns.
            int rows = Math.Max(2, basis.Select(s => Mathf.RoundToInt((s.Pos.y - top) / rowStep)).Distinct().Count());
            int columns = (ours.Count + rows - 1) / rows;
            // The group starts one tile and the Gap past the edge.
            float stripX = edge + tile * (1f + Gap);
            for (int i = 0; i < ours.Count; i++)
            {
                // In the example, stripX is 140 + 70 × 1.2 = 224. Slot i lands at x 224 + (i / 2)
                // × 70, on row i % 2 below the top.
                moves[ours[i].Id] = new Vector2(stripX + (i / rows) * tile, top + (i % rows) * rowStep);
            }

            // no two slots on a grid cell, or clicks would land on both
            var boxes = slots.Select(s => moves.TryGetValue(s.Id, out Vector2 m) ? m : s.Pos).Select(p => (Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y))).ToList();
            // Positions are rounded to whole pixels before comparing, so near-equal cells count as
            // one. Any clash cancels every move.
            if (boxes.Distinct().Count() != boxes.Count)
            {
                moves.Clear();
                return moves;
            }
            // The panel widens by the new columns plus the gap, minus the freed columns: 70 × (3 +
            // 0.2 − 1) = 154 in the example.
            widthDelta = tile * (columns + Gap - freed);
            return moves;
        }

        /// <summary>
        /// Grows the background by the given size and shifts it by its pivot,
        /// so its lower left corner stays where it was.
        /// </summary>
        internal static void Grow(Vector2 size, Vector2 pos, Vector2 pivot, float width, float height, out Vector2 newSize, out Vector2 newPos)
        {
            newSize = size + new Vector2(width, height);
            newPos = pos + new Vector2(width * pivot.x, height * pivot.y);
        }

        internal static RectTransform Background
        {
            get { return _background?.GetValue(null) as RectTransform; }
        }

        private static AccessTools.FieldRef<ExtraSlots.Slots.Slot, Vector2> _position;

        private static FieldInfo _background;

        private static FieldInfo _selectedFrame;

        private static Vector2 _baseSize;

        private static Vector2 _basePos;

        private static bool _hasBase;

        internal static void Patch(Harmony harmony)
        {
            var panelType = AccessTools.TypeByName("ExtraSlots.EquipmentPanel");
            MethodInfo positions = panelType == null ? null : AccessTools.Method(panelType, "SetSlotsPositions");
            MethodInfo background = panelType == null ? null : AccessTools.Method(panelType, "UpdateBackground");
            _background = panelType == null ? null : AccessTools.Field(panelType, "equipmentBackground");
            _selectedFrame = panelType == null ? null : AccessTools.Field(panelType, "selectedFrame");
            if (AccessTools.Field(typeof(ExtraSlots.Slots.Slot), "_position")?.FieldType == typeof(Vector2))
            {
                _position = AccessTools.FieldRefAccess<ExtraSlots.Slots.Slot, Vector2>("_position");
            }
            // If the positions method, background method, position field or background field is
            // missing, no patch is made and the slots keep the ExtraSlots layout. The selection
            // frame is optional.
            if (positions == null || background == null || _position == null || _background == null)
            {
                Plugin.Log.LogWarning("this ExtraSlots version has another panel layout, the cosmetic slots stay in the armor grid");
                return;
            }
            harmony.Patch(positions, postfix: new HarmonyMethod(typeof(Layout), nameof(AfterSlotsPositions)));
            harmony.Patch(background, postfix: new HarmonyMethod(typeof(Layout), nameof(AfterBackground)));
        }

        private static void AfterSlotsPositions()
        {
            // The deltas are reset first, so turning the mod off or choosing the ExtraSlots layout
            // shrinks the background back to its base size.
            _widthDelta = 0f;
            _heightDelta = 0f;
            GroupPlaced = false;
            if (!Plugin.Enabled.Value || Plugin.UseExtraSlotsLayout.Value)
            {
                ApplySize();
                return;
            }
            try
            {
                List<ExtraSlots.Slots.Slot> equipment = API.GetEquipmentSlots().Where(s => s != null && s.IsActive).ToList();
                // Slots already in the equipment list are left out of the others, and Distinct
                // drops slots returned by more than one query.
                List<ExtraSlots.Slots.Slot> other = API.GetFoodSlots()
                    .Concat(API.GetAmmoSlots()).Concat(API.GetMiscSlots()).Concat(API.GetQuickSlots())
                    .Where(s => s != null && s.IsActive && !equipment.Contains(s)).Distinct().ToList();
                List<ExtraSlots.Slots.Slot> all = equipment.Concat(other).ToList();
                Dictionary<string, Vector2> moves = Plan(
                    all.Select(s => new SlotPos { Id = s.ID, Pos = s.Position, Equipment = equipment.Contains(s) }).ToList(),
                    DefaultPitch,
                    out _widthDelta);
                foreach (ExtraSlots.Slots.Slot slot in all)
                {
                    if (moves.TryGetValue(slot.ID, out Vector2 to))
                    {
                        _position(slot) = to;
                    }
                }
                GroupPlaced = moves.Keys.Any(IsOurs);
                _heightDelta = GroupPlaced && Plugin.ShowTitle.Value ? TitleHeight : 0f;
                string msg = string.Format(
                    "layout: {0} armor slots, {1} others, moved {2}, panel {3:+0;-0;0} px wider, {4:0} px taller",
                    equipment.Count, other.Count, moves.Count, _widthDelta, _heightDelta);
                // The summary is logged only when look logging is on and the text differs from the
                // last one.
                if (Plugin.LogLooks.Value && msg != _lastLog)
                {
                    Plugin.Log.LogInfo(msg);
                }
                _lastLog = msg;
                ApplySize();
            }
            catch (Exception e)
            {
                // On failure the panel returns to its base size and full slot names, but positions
                // already written are not undone.
                _widthDelta = 0f;
                _heightDelta = 0f;
                GroupPlaced = false;
                ApplySize();
                Plugin.Log.LogWarning("could not place the cosmetic group: " + e.Message);
            }
        }

        private static void AfterBackground()
        {
            RectTransform rect = _background.GetValue(null) as RectTransform;
            if (rect == null)
            {
                return;
            }
            // The size ExtraSlots just computed becomes the base, so ApplySize grows from it and
            // never from its own earlier growth.
            _baseSize = rect.sizeDelta;
            _basePos = rect.anchoredPosition;
            _hasBase = true;
            ApplySize();
        }

        private static void ApplySize()
        {
            // The extra null test uses Unity's equality, which also catches a destroyed object
            // that the type pattern lets through.
            if (!_hasBase || !(_background.GetValue(null) is RectTransform rect) || rect == null)
            {
                return;
            }
            // Example: base (300, 400), pivot (0.5, 0.5) and deltas 154 and 20 give size (454,
            // 420) and a position shifted by (77, 10).
            Grow(_baseSize, _basePos, rect.pivot, _widthDelta, _heightDelta, out Vector2 size, out Vector2 pos);
            rect.sizeDelta = size;
            rect.anchoredPosition = pos;
            // the selection frame matches the background by hand
            if (_selectedFrame?.GetValue(null) is RectTransform frame && frame != null)
            {
                // The frame stays 26 px larger than the background on each axis and shares its
                // position.
                frame.sizeDelta = size + (Vector2.one * 26f);
                frame.anchoredPosition = pos;
            }
        }
    }
}
