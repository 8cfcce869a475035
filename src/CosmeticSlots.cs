/*
 * Registers one cosmetic slot per Part with ExtraSlots and keeps, per part, which look the player
 * wants: the cosmetic item, the worn armor or hidden. Register gives ExtraSlots a label, fit test
 * and enabled check for each part, and ItemIn later reads a slot's item back by its id. Looks are
 * saved as one comma-separated string of numbers in the local player's custom data and parsed into
 * a cached array. Cycle joins these steps: it reads the shown look, picks the next one, saves it
 * and refreshes the visuals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExtraSlots;
using HarmonyLib;
using UnityEngine;

namespace CosmeticArmor
{
    internal static class CosmeticSlots
    {
        /// <summary>
        /// SlotId and the cached looks index arrays by (int)part, so each Part must sit here at the
        /// index equal to its numeric value.
        /// </summary>
        internal static readonly Part[] Parts = { Part.Helmet, Part.Chest, Part.Legs, Part.Cape, Part.Utility, Part.Trinket };

        private static readonly string[] SlotIds = Parts.Select(p => "CosmeticArmor_" + p).ToArray();

        internal static string SlotId(Part part)
        {
            return SlotIds[(int)part];
        }

        internal static ItemDrop.ItemData.ItemType TypeOf(Part part)
        {
            switch (part)
            {
                case Part.Helmet: return ItemDrop.ItemData.ItemType.Helmet;
                case Part.Chest: return ItemDrop.ItemData.ItemType.Chest;
                case Part.Legs: return ItemDrop.ItemData.ItemType.Legs;
                case Part.Utility: return ItemDrop.ItemData.ItemType.Utility;
                case Part.Trinket: return ItemDrop.ItemData.ItemType.Trinket;
                // Cape has no item type of its own here and falls to the default, so cape slots
                // take Shoulder items.
                default: return ItemDrop.ItemData.ItemType.Shoulder;
            }
        }

        /// <summary>
        /// The slot's label: the short part name once the group is placed,
        /// the full name otherwise.
        /// </summary>
        internal static string SlotName(Part part)
        {
            return Layout.GroupPlaced ? part.ToString() : NameOf(part);
        }

        internal static string NameOf(Part part)
        {
            switch (part)
            {
                case Part.Helmet: return "Cosmetic helmet";
                case Part.Chest: return "Cosmetic chest";
                case Part.Legs: return "Cosmetic legs";
                case Part.Utility: return "Cosmetic utility";
                case Part.Trinket: return "Cosmetic trinket";
                default: return "Cosmetic cape";
            }
        }

        /// <summary>
        /// An item the player is wearing is rejected, so one piece cannot be equipped as armor and
        /// held in a cosmetic slot at once. A null item or one without shared data never fits.
        /// </summary>
        internal static bool Fits(Part part, ItemDrop.ItemData item)
        {
            return item?.m_shared != null
                && item.m_shared.m_itemType == TypeOf(part)
                && !IsWorn(item);
        }

        internal static void Register()
        {
            foreach (Part part in Parts)
            {
                // ExtraSlots runs these lambdas later. foreach gives each lambda its own copy of
                // part, and the label and enabled state are read again on every call, so config
                // changes apply without registering again.
                bool added = API.AddSlot(
                    SlotId(part),
                    () => SlotName(part),
                    item => Fits(part, item),
                    () => Plugin.Enabled.Value);
                if (!added)
                {
                    Plugin.Log.LogWarning("ExtraSlots refused the slot " + SlotId(part) + ", check its free custom slots");
                }
            }
        }

        internal static Func<Part, ItemDrop.ItemData> SlotItem = part => API.FindSlot(SlotId(part))?.Item;

        internal static ItemDrop.ItemData ItemIn(Part part)
        {
            // Any exception from the lookup reads as an empty slot, so callers only need a null
            // check.
            try { return SlotItem(part); }
            catch { return null; }
        }

        internal static bool IsCosmeticItem(ItemDrop.ItemData item)
        {
            if (item?.m_shared == null)
            {
                return false;
            }
            ItemDrop.ItemData.ItemType type = item.m_shared.m_itemType;
            foreach (Part part in Parts)
            {
                // Each part maps to its own item type, so the first match is the only candidate.
                // The test compares references with the item in that slot.
                if (TypeOf(part) == type)
                {
                    return ItemIn(part) == item;
                }
            }
            return false;
        }

        internal static List<ItemDrop.ItemData> CosmeticItems()
        {
            return Parts.Select(ItemIn).Where(i => i != null).ToList();
        }

        internal const string LooksKey = "CosmeticArmor_Looks";

        internal static Func<Dictionary<string, string>> SavedData = () => Player.m_localPlayer?.m_customData;

        internal static Func<ItemDrop.ItemData, bool> IsWorn = item => Player.m_localPlayer?.IsItemEquiped(item) ?? false;

        private static readonly Look[] Parsed = new Look[Parts.Length];

        private static string _parsedFrom;

        internal static Look GetLook(Part part)
        {
            Dictionary<string, string> data = SavedData();
            string raw;
            // With no saved data, or no key yet, every part reads as Cosmetic.
            if (data == null || !data.TryGetValue(LooksKey, out raw))
            {
                return Look.Cosmetic;
            }
            // parse only when the stored text changes
            if (raw != _parsedFrom)
            {
                string[] parts = (raw ?? "").Split(',');
                for (int i = 0; i < Parsed.Length; i++)
                {
                    int value;
                    // Entries are positional, and a missing, unparsable or out-of-range entry
                    // becomes Cosmetic. For example, "1,x,5" gives (Look)1 for the first part and
                    // Cosmetic for all the others.
                    Parsed[i] = i < parts.Length && int.TryParse(parts[i], out value) && value >= 0 && value <= 2
                        ? (Look)value
                        : Look.Cosmetic;
                }
                // The cache is keyed on the raw text, so new text written by SetLook makes the
                // next read parse again.
                _parsedFrom = raw;
            }
            return Parsed[(int)part];
        }

        internal static void SetLook(Part part, Look look)
        {
            Dictionary<string, string> data = SavedData();
            if (data == null)
            {
                return;
            }
            // All looks are rebuilt from the current values, so parts that were never stored are
            // written out as Cosmetic and not dropped.
            Look[] all = Parts.Select(GetLook).ToArray();
            all[(int)part] = look;
            data[LooksKey] = string.Join(",", all.Select(l => ((int)l).ToString()));
        }

        /// <summary>
        /// What the game shows right now. A Cosmetic look on a slot that holds
        /// no item shows the worn armor instead.
        /// </summary>
        internal static Look Shown(Part part)
        {
            Look stored = GetLook(part);
            if (stored != Look.Cosmetic || ItemIn(part) != null)
            {
                return stored;
            }
            return Look.Armor;
        }

        /// <summary>
        /// Next stop in the cycle, pure so it can be tested.
        /// Cosmetic is skipped while the slot holds no cosmetic item, or the
        /// click would store a state that already looks like Armor.
        /// </summary>
        internal static Look Next(Look shown, bool hasItem)
        {
            switch (shown)
            {
                case Look.Cosmetic:
                    return Look.Armor;
                case Look.Armor:
                    return Look.Hidden;
                default:
                    return hasItem ? Look.Cosmetic : Look.Armor;
            }
        }

        internal static void Cycle(Part part)
        {
            // Cycle starts from Shown and not from the stored look. An empty slot stored as
            // Cosmetic appears as Armor, so its first click moves it to Hidden.
            Look look = Next(Shown(part), ItemIn(part) != null);
            SetLook(part, look);
            if (Plugin.LogLooks.Value)
            {
                Plugin.Log.LogInfo(part + " look set to " + look);
            }
            Looks.Refresh();
        }
    }
}
